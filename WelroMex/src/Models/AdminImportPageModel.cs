/*
 * Carries the two action values an admin import page form must post, both required by model
 * validation.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;

namespace WelroMex.Models
{
    public class AdminImportPageModel
    {
        [Required]
        public string SubmitAction { get; set; }
        [Required]
        public string CancelAction { get; set; }
    }
}
