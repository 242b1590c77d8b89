/*
 * Summary of a form with id, name, creation and last-access times; setters are assembly-internal.
 */
using System;

namespace WelroMex.API.Pages.Forms.Models
{
    public class FormSummary
    {
        public Guid Id { get; internal set; }
        public DateTimeOffset Created { get; internal set; }
        public DateTimeOffset LastAccessed { get; internal set; }
        public string Name { get; internal set; }
    }
}
