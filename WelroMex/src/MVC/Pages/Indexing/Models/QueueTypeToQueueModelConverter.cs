/*
 * AutoMapper converter that fills a QueueModel's Type from an IQueueType by delegating to the
 * mapper's IQueueType-to-QueueTypeModel mapping.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class QueueTypeToQueueModelConverter : ITypeConverter<IQueueType, QueueModel>
    {
        public QueueModel Convert(IQueueType source, QueueModel destination, ResolutionContext context)
        {
            // No null fallback here: the destination must already exist, or this line throws.
            destination.Type = context.Mapper.Map<QueueTypeModel>(source);
            return destination;
        }
    }
}
