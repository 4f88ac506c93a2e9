namespace VALRITO.Libraries.Common.ProductSecurity
{
    /// <summary>
    /// The product ids a product key is checked against.
    /// </summary>
    public static class ProductCategory
    {
        /// <summary>The whole suite (ProductName.Gallerel).</summary>
        public const int EntireSuite = 3;

        /// <summary>The core product alone (the former ProductName.IntegrationManager).</summary>
        public const int GallerelCore = 1;
    }
}
