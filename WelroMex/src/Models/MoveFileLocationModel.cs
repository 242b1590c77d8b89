/*
 * Converts a move-file location between its data object and a form model.
 */
using System.ComponentModel.DataAnnotations;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Models
{
    public class MoveFileLocationModel
    {
        public MoveFileLocationModel()
        {
        }

        /// <summary>
        /// Maps the data object's Name to Id and its DisplayName to Name, while Location is copied
        /// as is.
        /// </summary>
        public MoveFileLocationModel(MoveFileLocation moveFileLocation)
        {
            Id = moveFileLocation.Name;
            Location = moveFileLocation.Location;
            Name = moveFileLocation.DisplayName;
        }

        /// <summary>
        /// Reverses the constructor's mapping, so Id goes back to Name and Name to DisplayName,
        /// which allows a round trip.
        /// </summary>
        public MoveFileLocation ToDataObject()
        {
            return new MoveFileLocation
            {
                DisplayName = Name, Location = Location, Name = Id
            };
        }

        [Required]
        public string Id { get; set; }
        [Required]
        public string Location { get; set; }
        [Required]
        public string Name { get; set; }
    }
}
