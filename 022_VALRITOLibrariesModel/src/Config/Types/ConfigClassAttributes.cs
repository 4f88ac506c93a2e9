using System;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config.Types
{
    /// <summary>
    /// Attribute used to stick to a config class that implements the (in Model namespace) visible interface IsDeleted
    /// Use this attribute so you can do type casting when XML serializing another, undefined, interface
    /// </summary>
    /// <example>
    /// <code> 
    /// [ImplementsIsDeleted]
    /// public abstract class MonitorFilter : StandardNoneIsDeletedItem
    /// {
    /// </code>
    /// </example>
    public class ImplementsIsDeletedAttribute : Attribute
    {
        /// <summary>
        /// Constructor for the ImplementsIsDeleted-Attribute
        /// </summary>
        public ImplementsIsDeletedAttribute()
        {
        }
    }
}
