/*
 * Converts image fields between the API model, which carries bytes and content type inline, and
 * the settings field, which stores only an image id in a repository; loading copies the stored
 * file in, and saving writes a new entry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Util;
using ImageField = WelroMex.API.Administration.Shared.Fields.Models.ImageField;

namespace WelroMex.API.Administration.Shared.Fields
{
	public class ImageFieldVisitor : IFieldMapVisitor<ImageField, PriraTor.WebApps.Administration.Fields.ImageField>
	{
		private readonly IImageFieldRepository _repository;

		public ImageFieldVisitor(IImageFieldRepository repository)
		{
			_repository = repository;
		}

		public Task Visit(PriraTor.WebApps.Administration.Fields.ImageField from, ImageField to)
		{
			// A missing or non-Guid image id leaves to.Data unchanged, and so do missing details
			// below.
			if (!Guid.TryParse(from.ImageId, out var imageId))
			{
				return Task.CompletedTask;
			}

			var details = _repository.GetDetails(imageId);

			if (details == null)
			{
				return Task.CompletedTask;
			}

			using (var ms = new MemoryStream())
			using (var fs = _repository.Open(imageId, false))
			{
				fs.CopyTo(ms);

				to.Data = new UriData
					          {
						          Bytes = ms.ToArray(),
						          ContentType = details.Mime
					          };
			}

			return Task.CompletedTask;
		}

		public Task Visit(ImageField from, PriraTor.WebApps.Administration.Fields.ImageField to)
		{
			// Each save creates a new entry, so saving the same image twice yields two different
			// ids.
			var id = _repository.Create(from.Data.ContentType);

			using (var fs = _repository.Open(id, true))
			{
				fs.Write(from.Data.Bytes, 0, from.Data.Bytes.Length);
			}

			// The D format is hyphenated hex, which Guid.TryParse in the load direction accepts.
			to.ImageId = id.ToString("D");

			return Task.CompletedTask;
		}
	}
}
