/*
 * Collects validation errors for an entity. HasError is true only when the list holds at least one
 * entry. The constructor replaces a missing list with an empty one, and because the setter is
 * private, the list cannot be swapped out afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Models.Generic.Validation
{
    public class EntityValidationResult
    {
        public List<ValidationResult> Errors { get; private set; }
        public bool HasError
        {
            get
            {
                return Errors != null && Errors.Count > 0;
            }
        }

        public EntityValidationResult(List<ValidationResult> errors = null)
        {
            Errors = errors ?? new List<ValidationResult>();
        }
    }
}
