/*
 * Carries one upload task between the UploadTasks table and callers. GetUploadTasks fills Events
 * from the joined event rows.
 */
using System.Collections.Generic;

namespace WelroMex.New_Business.Services
{
    public class UploadTaskDTO
    {
        public string Id { get; set; }

        public string Status { get; set; }

        public IEnumerable<UploadTaskEventDTO> Events { get; set; }

        public string IntegrationServiceId { get; set; }

        public string UserId { get; set; }

        public string Payload { get; set; }
    }
}
