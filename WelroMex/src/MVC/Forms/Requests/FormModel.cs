/*
 * Form identity, token and submission time carried in a review response.
 */
using System;

namespace WelroMex.MVC.Forms.Requests
{
    public class FormModel
    {
        public Guid Id { get; set; }
        public string Token { get; set; }
        public DateTimeOffset SubmissionTimestamp { get; set; }
    }
}
