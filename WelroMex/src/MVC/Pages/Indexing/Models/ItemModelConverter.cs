/*
 * AutoMapper converter from ItemDto to ItemModel that fills only Id, using the string form of the
 * source id.
 */
using AutoMapper;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Models.RIA;
using ItemModel = WelroMex.Models.RIA.ItemModel;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class ItemModelConverter : ITypeConverter<ItemDto, ItemModel>
    {
        public ItemModel Convert(ItemDto source, ItemModel destination, ResolutionContext context)
        {
            // Reuses a destination that AutoMapper passes in, otherwise creates one, so other
            // fields on a reused model are left as they were.
            destination = destination ?? new ItemModel();
            destination.Id = source.Id.ToString();

            return destination;
        }
    }
}
