/*
 * Extends the Resource model with a note on why a resource is left out and an optional point in
 * time tied to that exclusion.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Config.Interfaces;

namespace VALRITO.Libraries.Model.Config
{
    public class ResourceExcluded : Resource
    {
        /// <summary>
        /// Excluded Resources: A note for why a resource has been excluded
        /// </summary>
        public string ExcludeNote { get; set; }

        /// <summary>
        /// Excluded Resources: The DateTime limit at which the resource should be INCLUDED
        /// </summary>
        public DateTime? ExcludeUntilDateTime { get; set; }
    }

}
