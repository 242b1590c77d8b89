using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Reporting.Models;
using MediatR;

namespace WelroMex.API.Administration.Reporting.Requests
{
    public static class GetReport
    {
        public class Request : IRequest<ReportSheet>
        {
        }
        
        
        public class Handler : IRequestHandler<Request, ReportSheet>
        {
            public async Task<ReportSheet> Handle(Request request, CancellationToken cancellationToken)
            {
                return new ReportSheet()
                {
                    Count = 100,
                    FromDate = DateTimeOffset.Now.AddMonths(-1),
                    ToDate = DateTimeOffset.Now,
                    Items = getDummyResults(100)
                        .OrderByDescending(model => model.Timestamp)
                        .ToArray()              
                };
            }
            
            private IEnumerable<PageReportItem> getDummyResults(int results)
            {
                var random = new Random();
                foreach (var _ in Enumerable.Range(1, results))
                {
                    yield return new PageReportItem()
                    {
                        Id = Guid.NewGuid(),
                        EventType = "RIA",
                        EventValue = "Submitted",
                        PageId = Guid.NewGuid(),
                        PageName = "Raid page name",
                        QueueId = Guid.NewGuid(),
                        QueueName = "QueueName",
                        ItemId = Guid.NewGuid(),
                        ItemName = "wut.jpg",
                        ItemType = "File?",
                        User = "j.doe@mail.example",
                        Timestamp = DateTimeOffset.UtcNow - TimeSpan.FromMinutes(random.Next(0,100000))
                    };
                }
            }

        }
    }
}
