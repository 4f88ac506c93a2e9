/*
 * Runs DataAnnotations validation on one entity and wraps the collected results. Passing true
 * checks every validation attribute on its properties, not only Required.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Utils.Validation
{
    public class EntityValidator<T> where T : class
    {
        public EntityValidationResult Validate(T entity)
        {
            var results = new List<ValidationResult>();
            var vc = new ValidationContext(entity, null, null);
            var isValid = Validator.TryValidateObject(entity, vc, results, true);
            return new EntityValidationResult(results);
        }
    }
}
