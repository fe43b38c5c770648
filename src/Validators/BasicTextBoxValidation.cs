/*
 * Validates a bound text value by its character length only: a value is valid unless it is shorter
 * than MinimumLength or, when MaximumLength is positive, longer than it.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MAMP.Validators
{
    public class BasicTextBoxValidation: ValidationRule
    {
        /// <summary>
        /// Both limits default to -1. With -1 the minimum check always passes and the maximum check
        /// is skipped.
        /// </summary>
        private int _minimumLength = -1;
        private int _maximumLength = -1;
        private string _errorMessage;

        public int MinimumLength
        {
            get { return _minimumLength; }
            set { _minimumLength = value; }
        }

        public int MaximumLength
        {
            get { return _maximumLength; }
            set { _maximumLength = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {

            ValidationResult result = new ValidationResult(true, null);
            // A null value becomes an empty string, so it is judged as length 0.
            string inputString = (value ?? string.Empty).ToString();

            // Example with MinimumLength 3 and MaximumLength 10: "ab" (2) fails, "abcdefghijk"
            // (11) fails, and "abcde" passes.
            if (inputString.Length < MinimumLength ||
                ((MaximumLength > 0) && inputString.Length > MaximumLength))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }
}
