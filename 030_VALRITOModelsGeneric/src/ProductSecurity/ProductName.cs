/*
 * Product identifiers. The obsolete names still compile with warnings, and BizTalkLDAPAdapter
 * shares the value 2 with LDAPAdapter.
 */
using System;

namespace VALRITO.Models.Generic.ProductSecurity
{
  public enum ProductName
  {
    [Obsolete("Use Gallerel instead")]
    IntegrationManager = 1,

    [Obsolete("Use LDAPAdapter instead")]
    BizTalkLDAPAdapter = 2,

    LDAPAdapter = 2,

    Gallerel = 3
  }
}
