using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A survey users can take; Link opens it.
    /// </summary>
    public class Survey
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
    }

    public class SurveysResponse : DefaultResponse
    {
        public List<Survey> Surveys { get; set; }
    }
}
