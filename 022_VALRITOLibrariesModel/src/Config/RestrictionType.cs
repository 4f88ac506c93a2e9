namespace VALRITO.Libraries.Model.Config
{
    public enum RestrictionType
    {
        /// <summary>
        /// Unrestricted is 0, the default.
        /// </summary>
        Unrestricted = 0,
        Restricted = 1,

        /// <summary>
        /// Filter groups a log view offers as search fields, and those it always applies.
        /// </summary>
        SearchField = Unrestricted,
        Restriction = Restricted,
    }
}
