/*
 * Error body pairing a code string with the exception text reported to the caller.
 */
namespace BrivoRia.Models.Responses
{
    public class ErrorResponse
    {
        public string Code { get; set; }

        public string Exception { get; set; }
    }
}
