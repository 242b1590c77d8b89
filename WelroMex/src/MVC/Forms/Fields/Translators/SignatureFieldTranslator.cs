/*
 * Saves a posted signature, sent as a base64 PNG data URL, to a temporary file and returns a
 * result holding that path. An empty value gives a result with no path. A value without the
 * expected prefix throws, and so does a body that is not valid base64. File access goes through
 * the injected IFileSystem.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Serilog;
using System.IO.Abstractions;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class SignatureFieldTranslator : MvcFieldValueTranslator<SignatureField>
    {
        private readonly ILogger _logger;
        private readonly IFileSystem _filesystem;

        public SignatureFieldTranslator(ILogger logger, IFileSystem filesystem)
        {
            _logger = logger;
            _filesystem = filesystem;
        }

        protected override IFieldResult<SignatureField> Translate(string[] values, SignatureField field)
        {
            var itemValue = values.First();
            if (string.IsNullOrEmpty(itemValue))
            {
                return new SignatureFieldResult(field);
            }

            //validate src starts data:image  ;base64,
            var prefix = "data:image/png;base64,";

            // Only data URLs beginning with exactly this PNG prefix are accepted; a JPEG data URL,
            // for example, throws.
            if (!itemValue.StartsWith(prefix))
            {
                throw new Exception();
            }

            var suffix = itemValue.Substring(prefix.Length);

            var imageFilePath = _filesystem.Path.GetTempFileName();

            // GetTempFileName has already created an empty file, so it is opened with Truncate and
            // overwritten with the decoded bytes.
            using (Stream fs = _filesystem.FileStream.Create(imageFilePath, FileMode.Truncate))
            using (var ms = new MemoryStream(Convert.FromBase64String(suffix)))
            {
                ms.CopyTo(fs);
            }


            return new SignatureFieldResult(field)
            {
                Path = imageFilePath
            };
        }
    }
}
