/*
 * Mutable record linking an app to a variable with its value, description and Init text; strings
 * may be null.
 */
namespace MAMP.Model
{
    public class AppPredefinedDefault
    {
        public long id { get; set; }
        public string? app { get; set; }
        public string? Variable { get; set; }
        public string? Value { get; set; }
        public string? Description { get; set; }
        public string? Init { get; set; }
    }
}
