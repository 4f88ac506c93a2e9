/*
 * Carries the results of a validation run. A null list becomes an empty one, so Errors is never
 * null, and HasError is true exactly when at least one result exists.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Utils.Validation
{
    public class EntityValidationResult
    {
        public IList<ValidationResult> Errors { get; private set; }

        public bool HasError
        {
            get { return Errors.Count > 0; }
        }

        public EntityValidationResult(IList<ValidationResult> errors = null)
        {
            Errors = errors ?? new List<ValidationResult>();
        }
    }
}
