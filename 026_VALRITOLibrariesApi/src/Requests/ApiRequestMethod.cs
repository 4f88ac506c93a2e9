namespace VALRITO.Libraries.Api.Requests
{
    /// <summary>
    /// HTTP method of an IApiRequest.
    /// </summary>
    public enum ApiRequestMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}
