/*
 * Turns the files posted with the current HTTP request into a business-layer DFA upload command,
 * then reports the first uploaded file's name and id. Handle collects every posted file as an
 * UploadFileEntity holding its file name and input stream. It adds them to a new UploadFileCommand
 * built from the message's session and page id, and sends that through the mediator. The validator
 * requires a non-empty page id and session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json;
using WelroMex.New_Business.Commands.Pages.DFA;
using FluentValidation;

using System.Collections.Generic;
using System.Linq;
using System.Web;


namespace WelroMex.MVC.Commands.DFA
{
	public class UploadFileResponse
	{
		[JsonProperty(PropertyName = "uploadedId")] public string UploadId { get; set; }
		[JsonProperty(PropertyName = "fileName")] public string FileName { get; set; }
	}

	public class UploadFileCommandValidator : AbstractValidator<UploadFileCommand>
	{
		public UploadFileCommandValidator()
		{
			RuleFor(command => command.PageId).NotEmpty().WithSeverity(Severity.Error).WithMessage("PageId must be provided");
            RuleFor(command => command.Session).NotEmpty().WithSeverity(Severity.Error).WithMessage("Session must be provided");
		}
	}

	public class UploadFileCommandHandler : IRequestHandler<UploadFileCommand, UploadFileResponse>
	{
		private readonly HttpRequestBase _request;
		private readonly IMediator _mediator;

		public UploadFileCommandHandler(HttpRequestBase request, IMediator mediator)
		{
			_request = request;
			_mediator = mediator;
		}

		public async Task<UploadFileResponse> Handle(UploadFileCommand message, CancellationToken cancellationToken)
		{
			var inputFiles = GetInputFiles();

			var uploadFileCommand = new New_Business.Commands.Pages.DFA.UploadFileCommand(message.Session, message.PageId);
			foreach (var inputFile in inputFiles)
            {
                uploadFileCommand.Files.Add(inputFile);
			}

			var result = await _mediator.Send(uploadFileCommand, cancellationToken);

			// First() throws if Uploaded is empty, and when several files were uploaded only the
			// first is reported back.
			var response = result.Uploaded.First();
			return new UploadFileResponse
			{
				FileName = response.Name,
				UploadId = response.Id
			};
		}

		private IEnumerable<UploadFileEntity> GetInputFiles()
		{
			// The query is lazy, so it runs when the foreach in Handle walks it; a key whose file
			// lookup returns null throws ArgumentNullException at that point.
			return from object key in _request.Files select (string) key into key let file = _request.Files.Get(key) ?? throw new ArgumentNullException() select new UploadFileEntity { Name = file.FileName, Content = file.InputStream };
		}
	}
}
