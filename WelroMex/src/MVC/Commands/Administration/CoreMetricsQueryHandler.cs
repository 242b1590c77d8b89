/*
 * Declares an empty metrics request and response pair for MediatR, plus a handler that keeps the
 * MetricsReport it is constructed with.
 */
using MediatR;
using Metrics.Reporters;

namespace WelroMex.MVC.Commands.Administration
{
	public class MetricsQuery : IRequest<MetricsResponseModel>
	{
	}

	public class MetricsResponseModel
	{
	}

	public partial class MetricsQueryHandler : IRequestHandler<MetricsQuery,MetricsResponseModel>
	{
		private readonly MetricsReport _report;

		public MetricsQueryHandler(MetricsReport report)
		{
			_report = report;
		}
	}
}
