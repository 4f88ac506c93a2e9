/*
 * Plain repository record with a required name and display name, active and deleted flags and
 * audit fields; its id is a non-nullable int, so an unassigned record reads 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Services.Common;

namespace VALRITO.Libraries.Model.Config
{
    [Serializable]
    [DataServiceKey("RepositoryId")]
    public class Repository
    {
        public Repository() {}

        public int RepositoryId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }
        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }
        public DateTime Changed { get; set; }
    }
}
