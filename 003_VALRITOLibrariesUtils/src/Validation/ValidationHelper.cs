/*
 * Static shortcut that builds a fresh EntityValidator<T> for each call and returns its result
 * unchanged.
 */
namespace VALRITO.Libraries.Utils.Validation
{
    public class ValidationHelper
    {
        public static EntityValidationResult ValidateEntity<T>(T entity) where T : class
        {
            var entityValidator = new EntityValidator<T>();
            var entityValidatorResult = entityValidator.Validate(entity);

            return entityValidatorResult;
        }
    }
}
