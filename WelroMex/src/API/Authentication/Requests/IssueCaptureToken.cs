using MediatR;

namespace WelroMex.API.Authentication.Requests
{
    /// <summary>
    /// Asks for the access token of the capture device with this serial, registering the device
    /// when it is new. The answer is null when no token can be issued.
    /// </summary>
    public class IssueCaptureToken : IRequest<string>
    {
        public IssueCaptureToken(string serial)
        {
            Serial = serial;
        }

        public string Serial { get; }
    }
}
