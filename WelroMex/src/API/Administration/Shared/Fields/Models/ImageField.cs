/*
 * Image field whose bytes and content type sit inline in Data, which ImageFieldVisitor fills and
 * reads.
 */
using WelroMex.API.Util;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class ImageField : Field
	{
		public const string TypeId = "image";

		public override string Type { get; } = TypeId;

		public UriData Data { get; set; }
	}
}
