/*
 * A named target location with display text and order, plus Update to copy another location's
 * values onto this one.
 */
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class MoveFileLocation
    {
        public MoveFileLocation()
        {
            // DisplayOrder is always 0 here, so new locations start at int.MaxValue until a value
            // is assigned.
            if (DisplayOrder == 0)
            {
                DisplayOrder = int.MaxValue;
            }
        }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Location { get; set; }
        public int DisplayOrder { get; set; }

        public MoveFileLocation Update(MoveFileLocation existingField)
        {
            Name = existingField.Name;
            DisplayName = existingField.DisplayName;
            Location = existingField.Location;
            DisplayOrder = existingField.DisplayOrder;
            return this;
        }
    }
}
