/*
 * Base response envelope: an error collection that starts empty and cannot be replaced, plus an
 * optional typed Model.
 */
using System.Collections.Generic;
using WelroMex.WebAPI.Models.Account.Templates;

namespace WelroMex.WebAPI.Commands.Shared
{
    public class ApiResponseBase
    {
        public ICollection<IApiError> Errors { get; } = new List<IApiError>();
    }

    public class ApiResponseBase<TModel>: ApiResponseBase
    {
        public TModel Model { get; set; }
    }
}
