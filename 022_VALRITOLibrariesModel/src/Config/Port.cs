/*
 * Plain record of a port package: name, description, binary data and version, the source customer
 * and environment, size, processed and deleted flags, and created and changed audit fields.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("PortId")]
    public class Port 
    {
        public int? PortId { get; set; }

        [Required]
        public String Name { get; set; }
        public String Description { get; set; }
        public Byte[] Data { get; set; }
        public String Version { get; set; }

        //Extra information about the source port
        public String SourceCustomer { get; set; }
        public String SourceEnvironment { get; set; }

        /// <summary>
        /// DefaultValue is metadata for designers and serializers; it does not initialize the
        /// property, whose defaults here already come from the CLR.
        /// </summary>
        [DefaultValue(null)]
        public int? Size { get; set; }

        [DefaultValue(false)]
        public Boolean IsProcessed { get; set; }

        [DefaultValue(false)]
        public Boolean IsDeleted { get; set; }

        public String CreatedBy { get; set; }
        public DateTime Created { get; set; }

        public String ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
