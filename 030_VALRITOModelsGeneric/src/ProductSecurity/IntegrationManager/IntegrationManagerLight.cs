using System;

namespace VALRITO.Models.Generic.ProductSecurity.IntegrationManager
{
  /// <summary>
  /// Gallerel Light - not public
  /// </summary>
  [Flags]
  public enum IntegrationManagerLight
  {
    /// <summary>
    /// Each right is one bit, so rights combine with |, e.g. Log | Monitor is 3. Repository is 4 |
    /// 8 | 16 | 32 = 60, so HasFlag(Repository) is true only when all four registry rights are set.
    /// </summary>
    None = 0,

    /// <summary>
    /// Access to Log
    /// </summary>
    Log = 1 << 0,

    /// <summary>
    /// Access to Monitor
    /// </summary>
    Monitor = 1 << 1,

    /// <summary>
    /// Access to Registry - Integrations
    /// </summary>
    Repository_Integrations = 1 << 2,

    /// <summary>
    /// Access to Registry - Services and Systems
    /// </summary>
    Repository_ServicesAndSystems = 1 << 3,

    /// <summary>
    /// Access to Registry - EndPoints and Message Types
    /// </summary>
    Repository_EndPointAndMessageType = 1 << 4,

    /// <summary>
    /// Extentions
    /// </summary>
    Repository_Extention = 1 << 5,

    Test_64 = 1 << 6,

    Test_128 = 1 << 7,


    /// <summary>
    /// Request Repository - Includes
    /// * Repository_Integrations
    /// * Repository_ServicesAndSystems
    /// * Repository_EndPointAndMessageType
    /// * Repository_Extention
    /// </summary>
    Repository = Repository_Integrations | Repository_ServicesAndSystems | Repository_EndPointAndMessageType | Repository_Extention
  }
}
