/*
 * Response for an index item: its data as a temporary file, plus a MIME type.
 */
using WelroMex._Helpers.Filesystem;

namespace WelroMex.WebAPI.Commands.Page.RIA
{
    internal interface IGetIndexItemResponse
    {
        ITemporaryFile Data { get; }
        string Mime { get; }
    }
}
