/*
 * Rules that EntryValidator runs on entry text; each one passes or fails a value and carries the
 * message for failure.
 */
using System.Text.RegularExpressions;

namespace BRADETO.XamarinFormsUtils.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }

    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            // Whitespace-only strings fail; for other types, only null fails.
            return value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
        }
    }

    public class EmailRule : IValidationRule<string>
    {
        private static readonly Regex email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string ValidationMessage { get; set; }

        public bool Check(string value)
        {
            return value != null && email.IsMatch(value.Trim());
        }
    }
}
