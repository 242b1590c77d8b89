/*
 * Carries a client request to create an upload target, and fails validation when the page id
 * inside that request is null, empty or whitespace.
 */
using WelroMex.WebAPI.Models.Page.Request;
using WelroMex.WebAPI.Models.Pages.RIA.Response;
using FluentValidation;
using MediatR;

namespace WelroMex.WebAPI.Commands.Pages.RIA
{
    public class PostCreateUploadCommandValidator : AbstractValidator<PostCreateUploadCommand>
    {
        public PostCreateUploadCommandValidator()
        {
            RuleFor(c => c.Request.PageId).NotEmpty();
        }
    }

    public class PostCreateUploadCommand : IRequest<PostCreateUploadResponseModel>
    {
        public PostCreateUploadRequestModel Request { get; }

        public PostCreateUploadCommand(PostCreateUploadRequestModel request)
        {
            Request = request;
        }
    }
}
