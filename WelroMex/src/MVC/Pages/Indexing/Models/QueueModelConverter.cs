/*
 * AutoMapper converter from QueueDto to QueueModel that sets only Id, as the source id's string
 * form.
 */
using AutoMapper;
using System.Web;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Models.RIA;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class QueueModelConverter : ITypeConverter<QueueDto, QueueModel>
    {
        public QueueModel Convert(QueueDto source, QueueModel destination, ResolutionContext context)
        {
            // Keeps any destination AutoMapper supplies, leaving its other fields untouched.
            destination = destination ?? new QueueModel();
            destination.Id = source.Id.ToString();

            return destination;
        }
    }
}
