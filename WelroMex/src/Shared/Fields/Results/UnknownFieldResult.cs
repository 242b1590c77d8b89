/*
 * Raw string values for a field id with no typed result. The converter emits fewer than two as a
 * single item and more as a collection.
 */
namespace WelroMex.Shared.Fields.Results
{
	internal class UnknownFieldResult : IFieldResult
	{
		public UnknownFieldResult(string id, string[] values)
		{
			Id = id;
			Values = values;
		}
		public string Id { get; }
		public string[] Values { get; }
	}
}
