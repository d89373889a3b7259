/*
 * Success body with a code string and a readable message.
 */
namespace BrivoRia.Models.Responses
{
    public class SuccessResponse
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
