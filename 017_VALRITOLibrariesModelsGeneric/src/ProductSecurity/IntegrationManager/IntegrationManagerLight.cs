/*
 * Obsolete flag set of feature rights, with one bit for each feature.
 */
using System;

namespace VALRITO.Libraries.Models.Generic.ProductSecurity.IntegrationManager
{
	/// <summary>
	/// OBSOLETE
	/// </summary>
	/// <remarks>This enum is obsolete - see Gallerel limitations for Starter</remarks>
	[Flags]
    public enum IntegrationManagerLight
    {
        None = 0,
        Log = 1,
        Monitor = 2,
        Repository_Integrations = 4,
        Repository_ServicesAndSystems = 8,
        Repository_EndPointAndMessageType = 16,
        Repository_Extention = 32,
        Test_64 = 64,
        Test_128 = 128,
        /// <summary>
        /// Repository adds the four distinct repository bits, 4 + 8 + 16 + 32 = 60, which is the
        /// same as OR-ing them.
        /// </summary>
        Repository = Repository_Integrations + Repository_ServicesAndSystems + Repository_EndPointAndMessageType + Repository_Extention
    }
}
