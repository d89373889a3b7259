namespace BrivoRia.Shared.Models.Requests
{
    /// <summary>
    /// A complaint sent by a family member.
    /// </summary>
    public class MessageRequest
    {
        public string PersonCode { get; set; }
        public string ComplaintInformation { get; set; }
    }
}
