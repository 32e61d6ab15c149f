using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A request of the active patient that is on the waiting list.
    /// </summary>
    public class PendingRequest
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
    }

    public class PendingRequestsResponse : DefaultResponse
    {
        public List<PendingRequest> PendingRequests { get; set; }
    }
}
