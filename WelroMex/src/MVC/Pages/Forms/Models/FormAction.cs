using WelroMex.Models.Shared;
using Newtonsoft.Json;

namespace WelroMex.MVC.Pages.Forms.Models
{
	/// <summary>
	/// options for server side saving/submitting forms
	/// </summary>
	public class FormAction
	{

		
		/// <summary>
		/// id that can be returned from form
		/// </summary>
		public string? Id { get; set; }

        /// <summary>
        /// Name may be null; nothing here requires it to be set.
        /// </summary>
        public string? Name { get; set; }



	}
}
