/*
 * Reports a payment's status together with the id of its transaction.
 */
using System;
using PriraTor.WebApps.Forms.Domain.Entities;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class PaymentModel
    {
	    public Guid TransactionId { get; set; }

        public PaymentStatus Status { get; set; }
    }
}
