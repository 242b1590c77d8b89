using System;

namespace WelroMex.Controllers
{
    /// <summary>
    ///     Supplies common controller data for the <see cref="EwaMvcController.ErrorPage()"/>
    /// </summary>
    public class ErrorPageModel
    {
        /// <summary>
        ///     Defaults only
        /// </summary>
        internal ErrorPageModel()
        {
        }

        /// <summary>
        ///     Prepares supplimentary error page data as the specified exception
        /// </summary>
        /// <param name="e"></param>
        internal ErrorPageModel(Exception e)
        {
            // Message and Data come straight from the exception; Data is the stack trace, which is
            // null for an exception that was never thrown.
            Title = "An internal error has occured. Please contact support for assistance";
            Message = e.Message;
            Data = e.StackTrace;
        }

        /// <summary>
        ///     The title of the page
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        ///     The custom error for the context of the error
        /// </summary>
        public string ErrorContext { get; internal set; }

        /// <summary>
        /// The body text of the page, set by both ErrorPage overloads that pass a model.
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        ///     The debug data of the error
        /// </summary>
        public string Data { get; internal set; }
    }
}
