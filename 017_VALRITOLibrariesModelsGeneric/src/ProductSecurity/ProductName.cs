/*
 * Product and serial-key kinds; LDAPAdapter and its obsolete alias share the value 2, and
 * RailCloseCall and RoadCloseCall follow Gallerel as 4 and 5.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.ProductSecurity
{
	public enum ProductName
    {
        [Obsolete("Use Gallerel instead")]
        IntegrationManager = 1,
        [Obsolete("Use LDAPAdapter instead")]
        BizTalkLDAPAdapter = 2,
        LDAPAdapter = 2,
        Gallerel = 3,
        RailCloseCall,
        RoadCloseCall
    }

    public enum SerialKeyType
    {
        Trial,
        Full,
        Rental,
        Developer,
        Demo
    }
}
