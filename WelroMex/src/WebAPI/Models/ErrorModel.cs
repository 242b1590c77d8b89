using System;

namespace WelroMex.WebAPI.Models
{
    /// <summary>
    /// The body of a Web API error response: the kind of error, a message for the user and when it
    /// happened.
    /// </summary>
    public abstract class ErrorModel
    {
        public abstract string Type { get; }

        public virtual string Message { get; set; }

        public DateTime? Timestamp { get; set; }
    }
}
