using System;

namespace WelroMex.MVC.Shared.Models
{
    /// <summary>
    /// Simple model to populate error messages
    /// </summary>
    public class ErrorPageModel
    {
        /// <summary>
        /// Friendly summary of problem
        /// </summary>
        public string Title { get; internal set; }

        /// <summary>
        /// Describes what where when something went why. Should provide enough 
        /// context to express what has occurred.
        /// </summary>
        public string ErrorContext { get; internal set; }

        /// <summary>
        /// message of exception that has been thrown
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// Additional data for further enlightenment
        /// </summary>
        public string Data { get; internal set; }

        /// <summary>
        /// empty
        /// </summary>
        internal ErrorPageModel() { }

        /// <summary>
        /// Instantiate a ErrorPageModel from an exception
        /// </summary>
        /// <param name="e">Exception to create model from</param>
        internal ErrorPageModel(Exception e)
        {
            // The title is fixed, so it never carries exception details. The message and stack
            // trace go into Message and Data instead.
            Title = "An internal error has occured. Please contact support for assistance";
            Message = e.Message;
            Data = e.StackTrace;
        }
    }
}
