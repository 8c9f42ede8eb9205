/*
 * Validation rule that accepts only a string of one or two digits. The digits may be followed by a
 * dot or comma and one decimal digit.
 */
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Globalization;
using Jalmebex.Util;

namespace Jalmebex.View.Validators
{
    public class EyePressureValidationRule : ValidationRule
    {
        private static Localizer loc = new Localizer();

        public override ValidationResult Validate(
            object value, CultureInfo cultureInfo)
        {
            // For example, "7", "15" and "15,5" pass, while "100", "15.25" and "" fail. Non-string
            // values always fail.
            Regex eyepressure4ActualFormat = new Regex(@"^([0-9]{1,2})((\.|\,)[0-9]){0,1}$");

            if ((value is string) && eyepressure4ActualFormat.IsMatch(value as string))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, null);
        }
    }
}
