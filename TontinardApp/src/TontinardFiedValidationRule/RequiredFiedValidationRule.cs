/*
 * WPF binding validation rule. Any value that is not a string, or is null, empty or only
 * whitespace, fails with a French required-field message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace TontinardApp.TontinardFiedValidationRule
{
    /// <summary>
    /// Refuses a null, empty or blank text.
    /// </summary>
    public class RequiredFiedValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return new ValidationResult(false, "Ce champ est obligatoire.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
