namespace BrivoRia.Shared.Models.Responses
{
    /// <summary>
    /// Reply to a complaint; Code "200" means it was stored.
    /// </summary>
    public class MessageResponse
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
