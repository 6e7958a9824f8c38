using System.Text.RegularExpressions;

namespace System
{
    public static class StringExtension
    {
        public static bool IsGuid(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // Only the hyphenated 8-4-4-4-12 form matches; braces or missing hyphens fail.
            var rx = new Regex(@"^[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}$");
            return rx.IsMatch(value);
        } 
        /// <summary>
        /// Валидация имён в формуле/отображении. В имени не должно быть спецсимволов, а также не должно начинаться с цифры.
        /// </summary>
        public static bool IsValidName(this string value)
        {
            // Leading and trailing whitespace is allowed; inner spaces fail.
            var rx = new Regex(@"^\s*[a-zA-Z_][0-9a-zA-Z_]*\s*$");
            return rx.IsMatch(value);
        }

        public static T To<T>(this string from, T defValue = default(T))
        {
            try
            {
                // Any failed conversion returns defValue instead of throwing.
                return (T)Convert.ChangeType(from, typeof(T));
            }
            catch (Exception)
            {
                return defValue;
            }
        }
    }
}
