/*
 * Internal factory that creates temporary file handles.
 */
namespace WelroMex.New_Business.Types.Form.Bundle
{
    internal interface ITemporaryFileStrategy
    {
        ITemporaryFileHandle CreateHandle();
    }
}
