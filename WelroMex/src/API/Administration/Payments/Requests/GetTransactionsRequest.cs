/*
 * Holds the paging, ordering and filter options for the transaction list. The properties are
 * settable so the controller can fill them from the query string, and a null Skip, Take, OrderBy
 * or Filter means the caller gave no value.
 */
using System;
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetTransactionsRequest : IRequest<GetTransactionsResponse>
    {
        public int? Skip { get; set; }
        public int? Take { get; set; }
        public bool Ascending { get; set; } = false;
        public string OrderBy { get; set; } = null;
        public Guid? Filter { get; set; } = null;
    }
}
