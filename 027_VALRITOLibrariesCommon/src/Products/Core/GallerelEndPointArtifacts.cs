namespace VALRITO.Libraries.Common.Products.Core
{
    /// <summary>
    /// The names of the product's service endpoints, as configured in the services' config files.
    /// </summary>
    public enum GallerelEndPointArtifacts
    {
        LoggingServiceEndPoint
    }
}
