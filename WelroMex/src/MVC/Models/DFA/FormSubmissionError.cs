/*
 * Submission error message plus a flag telling whether the form may be resubmitted.
 */
namespace WelroMex.MVC.Models.DFA
{
    public class FormSubmissionError
    {
        public string Message { get; set; }
        public bool CanResubmit { get; set; }
    }
}
