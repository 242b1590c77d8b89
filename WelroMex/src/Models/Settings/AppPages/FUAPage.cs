/*
 * Settings for the FUA page type: sessions and completed directories, its fields and optional
 * limits on file type, size and count. The constructor sets the offered field types and turns the
 * type restriction off; Fields stays null until assigned.
 */
using System.Collections.Generic;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Core.Types;
using WelroMex.Util;

namespace WelroMex.Models.Settings.AppPages
{
    public class FUAPage : AppPage, IFieldedPage
    {
        public FUAPage()
        {
            AvailableFields = new AvailableFieldModel[]
            {
                new AvailableFieldModel("CustomField"),
                new AvailableFieldModel("LookupField"),
                new AvailableFieldModel("BrowseField"),
                new AvailableFieldModel("ConnectorSearchField"),
                new AvailableFieldModel("ConnectorLookupField")
            };

            PageType = PageType.FUA;
            RestrictFileTypes = false;
        }

        public string SessionsDirectory { get; set; }

        public string CompletedDirectory { get; set; }

        public List<Field> Fields { get; set; }
        public IEnumerable<AvailableFieldModel> AvailableFields { get; }
        
        /// <summary>
        /// Each limit pairs a flag with a value: RestrictFileTypes with a regex string,
        /// RestrictFileSize with a long amount and RestrictFileCount with an int amount.
        /// </summary>
        public bool RestrictFileTypes { get; set; }
        public string RestrictFileTypesRegex { get; set; }
        public bool RestrictFileSize { get; set; }
        public long RestrictFileSizeAmount { get; set; }
        public bool RestrictFileCount { get; set; }
        public int RestrictFileCountAmount { get; set; }
        public bool KeepFileNameOnOutput { get; set; }
    }
}
