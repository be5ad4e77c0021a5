/*
 * Holds the error page's request ID; ShowRequestId is false when null or empty.
 */
namespace API.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
