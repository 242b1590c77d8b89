/*
 * Gives a new queue's name and the Guid of its type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class CreateQueueRequestModel
    {
        public Guid TypeId { get; set; }

        public string Name { get; set; }
    }
}
