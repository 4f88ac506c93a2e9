/*
 * Holds configuration connection string names; the older IMConfig name is obsolete, and any use of
 * it is a compile error.
 */
using System;

namespace VALRITO.Libraries.Core
{
    public static class Constants
    {
        [Obsolete("Use GallerelConfigDatabaseConnectionStringName", error: true)]
        public const string IMConfigConnectionStringName = "IMConfig";

        public const string GallerelConfigDatabaseConnectionStringName = "GallerelConfigDatabase";
    }
}
