/*
 * Holds a success flag and a message about a request.
 */
namespace VALRITO.Libraries.Model.Api.v2
{
    public class RequestStatus
    {
        public bool StatusOk { get; set; }
        public string Message { get; set; }
    }
}
