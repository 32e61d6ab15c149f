using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// The emergency waiting times of every hospital; a page keeps those of its HospitalId.
    /// </summary>
    public class HospitalWaitingTimesResponse : DefaultResponse
    {
        public List<HospitalWaitingTime> WaitingTimes { get; set; }
    }

    public class HospitalWaitingTime
    {
        public string HospitalId { get; set; }
        public string Title { get; set; }
        public string Time { get; set; }
    }
}
