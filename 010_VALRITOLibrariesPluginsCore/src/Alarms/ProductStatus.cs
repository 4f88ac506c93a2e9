using System;

namespace VALRITO.Libraries.Plugins.Core.Alarms
{
    /// <summary>
    /// Statusinformationen des Produktes mit Gültigkeit
    /// </summary>
    public class ProductStatus
    {
        /// <summary>
        /// Ist ein Triallizens
        /// </summary>
        public bool IsTrial { get; set; }
        /// <summary>
        /// Ablaufdatum des Lizenz
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
    }

}
