using System.Collections.Generic;

namespace NorvaTec.Models
{
    /// <summary>
    /// A waiting room the device follows: Type "QUI" (surgery) or "URG" (emergencies), Reference
    /// its id, Fullname the patient's name.
    /// </summary>
    public class WaitingRoomSubscription
    {
        public string Type { get; set; }
        public string Reference { get; set; }
        public string Fullname { get; set; }
        public bool Selected { get; set; }
    }

    public class WaitingRoomSubscriptionsResponse : DefaultResponse
    {
        public List<WaitingRoomSubscription> Subscriptions { get; set; }
    }

    /// <summary>
    /// One step of a patient's stay: the emergencies timeline shows Title, TimeIn, TextOut (HTML),
    /// StepImage, StepNumber and CardHeight; the surgery timeline shows the times of each stage.
    /// </summary>
    public class WaitingRoomTimeline
    {
        public string Title { get; set; }
        public int StepNumber { get; set; }
        public string StepImage { get; set; }
        public double CardHeight { get; set; }
        public string TimeIn { get; set; }
        public string TimeStart { get; set; }
        public string TextFamilyNotice { get; set; }
        public string TimeFamilyNotice { get; set; }
        public string TextFamilyEntry { get; set; }
        public string TimeFamilyEntry { get; set; }
        public string TimeBeforeOut { get; set; }
        public string TextOut { get; set; }
        public string TimeOut { get; set; }
    }

    public class WaitingRoomTimelineRequest
    {
        public string ReferenceId { get; set; }
    }

    public class WaitingRoomTimelineResponse : DefaultResponse
    {
        public List<WaitingRoomTimeline> Timelines { get; set; }
    }

    public class WaitingRoomSubscribeRequest
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// CodeIsValid tells whether the code exists; ReferenceId is then the room's reference.
    /// </summary>
    public class WaitingRoomSubscribeResponse : DefaultResponse
    {
        public bool CodeIsValid { get; set; }
        public string ReferenceId { get; set; }
    }
}
