/*
 * Defines a query for a paged, sortable list of a page's queue that returns an IndexingListModel.
 * It defaults to page 1, ordered by timestamp with OrderByAscending false. Its validator requires
 * a page id and a positive page number.
 */
using WelroMex.MVC.Models.RIA;
using MediatR;
using FluentValidation;

namespace WelroMex.MVC.Commands.RIA
{
	public class ListMvcQuery : IRequest<IndexingListModel>
	{
        public ListMvcQuery(string pageId, string queueId)
        {
            PageId = pageId;
            QueueId = queueId;
        }

        public string PageId { get; }
        public string QueueId { get; }

        public int PageNumber { get; set; } = 1;
        public ListOrderBy OrderBy { get; set; } = ListOrderBy.Timestamp;
        public bool OrderByAscending { get; set; }

		public enum ListOrderBy
		{
			Name,
			Timestamp,
			Size
		}
	}

    internal class ListMvcQueryValidator : AbstractValidator<ListMvcQuery>
    {
        public ListMvcQueryValidator()
        {
            RuleFor(command => command.PageId).NotEmpty().WithSeverity(Severity.Error).WithMessage("Page Id Must be have a value.");
            // Page numbers start at 1, so 0 or any negative value fails.
            RuleFor(command => command.PageNumber).GreaterThan(0);
        }
    }
}
