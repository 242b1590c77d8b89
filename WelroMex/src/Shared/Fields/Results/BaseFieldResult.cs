/*
 * Gives every typed result an Id copied from its field's FieldName, which the converter uses to
 * pair results with fields.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public abstract class BaseFieldResult<TField> : IFieldResult<TField>
		where TField : Field
	{
		protected BaseFieldResult(TField field)
		{
			Id = field.FieldName;
		}

		public string Id { get; }
	}
}
