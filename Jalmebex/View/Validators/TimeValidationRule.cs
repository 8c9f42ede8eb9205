/*
 * Validation rule that passes a string only when Internationalization.IsValidTime accepts it; any
 * other value, null included, fails with no error content.
 */
using Jalmebex.Util;
using System.Windows.Controls;

namespace Jalmebex.View.Validators
{
    public class TimeValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value is string)
            {
                return new ValidationResult(Internationalization.IsValidTime(value as string), null);
            }

            return new ValidationResult(false, null);
        }
    }
}
