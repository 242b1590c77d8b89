/*
 * AutoMapper converter from IQueueType to QueueTypeModel that copies the id and the name.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class QueueTypeModelConverter : ITypeConverter<IQueueType, QueueTypeModel>
    {
        public QueueTypeModel Convert(IQueueType source, QueueTypeModel destination, ResolutionContext context)
        {
            // Builds a fresh model on each call and ignores the destination argument. The id is
            // formatted with the "D" specifier.
            return new QueueTypeModel()
            {
                Id = source.Id.ToString("D"),
                Name = source.Name
            };
        }
    }
}
