/*
 * Validation attribute that applies the Required check only while a named boolean property of the
 * same object is true. It looks that property up by reflection at validation time. A missing
 * property, a non-bool value or false skips the check and reports success. A failed check returns
 * the formatted error message tied to the validated member.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VALRITO.Libraries.Model.Validation
{
    /// <summary>
    /// Makes a property required while another boolean property of the same object is true, e.g.
    /// [RequiredIf("FileChanged")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredIfAttribute : RequiredAttribute
    {
        public RequiredIfAttribute(string conditionPropertyName)
        {
            ConditionPropertyName = conditionPropertyName;
        }

        public string ConditionPropertyName { get; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // GetProperty returns null for a misspelled name, and the null-conditional then yields
            // null, which the bool pattern below rejects.
            var condition = validationContext.ObjectType.GetProperty(ConditionPropertyName)?.GetValue(validationContext.ObjectInstance);
            // E.g. [RequiredIf("FileChanged")] on File: FileChanged true with File null fails;
            // FileChanged false passes whatever File holds.
            if (condition is bool required && required && !base.IsValid(value))
            {
                // The member name lets the error attach to this property and not to the whole
                // object.
                return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
            }

            return ValidationResult.Success;
        }
    }
}
