/*
 * Validates that a bound value parses as an int lying between MinimumNumber and MaximumNumber,
 * both inclusive; any other input is reported with ErrorMessage.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MAMP.Validators
{
    public class TextBoxNumberValidation: ValidationRule
    {
        private int _minimumNumber = -1;
        private int _maximumNumber = -1;
        private string _errorMessage;

        public int MinimumNumber
        {
            get { return _minimumNumber; }
            set { _minimumNumber = value; }
        }

        public int MaximumNumber
        {
            get { return _maximumNumber; }
            set { _maximumNumber = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }      

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The result starts as a failure and is replaced only when both parsing and the range
            // check succeed.
            ValidationResult result = new ValidationResult(false, ErrorMessage);
            int parsedValue = 0;
            if (int.TryParse((string)value, out parsedValue))
            {
                // Example with bounds 1 and 65535: "80" passes, while "0", "70000" and "abc" fail.
                if (parsedValue >= MinimumNumber && parsedValue <= MaximumNumber)
                {
                    result = new ValidationResult(true, null);
                }
            }
            return result;
        }
    }
}
