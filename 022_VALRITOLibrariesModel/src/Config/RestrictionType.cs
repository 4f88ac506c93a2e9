namespace VALRITO.Libraries.Model.Config
{
    public enum RestrictionType
    {
        /// <summary>
        /// Unrestricted is 0, the default.
        /// </summary>
        Unrestricted = 0,
        Restricted = 1,
    }
}
