/*
 * A MediatR request that carries a metadata collection; sending it returns an
 * IGeneratePdfResponse.
 */
using PriraTor.WebApps.Core.Metadata;
using MediatR;

namespace WelroMex.New_Business.Commands.Metadata
{
    public class GeneratePdfCommand : IRequest<IGeneratePdfResponse>
    {
        public GeneratePdfCommand(IMetadataCollection metadata)
        {
            Metadata = metadata;
        }

        public IMetadataCollection Metadata { get; }
    }
}
