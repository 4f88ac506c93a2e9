using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using VALRITO.Libraries.Models.Generic.Validation;

namespace VALRITO.Libraries.Common.Validation
{
    public static class EntityValidator
    {
        /// <summary>
        /// Checks every validation attribute of the entity, not only Required. A null entity
        /// throws.
        /// </summary>
        public static EntityValidationResult Validate<T>(T entity) where T : class
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(entity, new ValidationContext(entity, null, null), results, true);
            return new EntityValidationResult(results);
        }
    }
}
