/*
 * Turns any bound object into its ToString text for one-way bindings, using one instance cached by
 * ProvideValue. ArrayExt adds ToStringF, which joins an array's elements with commas.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;

namespace Renlenor.Arm.Converters
{
    /// <summary>
    /// Преобразует любой объект в его строковое представление.
    /// </summary>
    public class ObjectToStringConverter : MarkupExtension, IValueConverter
    {
        private static ObjectToStringConverter _converter = null;

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new ObjectToStringConverter());
        }

        #endregion

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Value must not be null, since ToString is called on it directly.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public static class ArrayExt
    {
        public static string ToStringF(this Array a)
        {
            var sb = new System.Text.StringBuilder();
            // The index is advanced inside Append, so i == a.Length marks the element just added
            // as the last, and no separator follows it. {1, 2, 3} gives "1, 2, 3", and an empty
            // array appends nothing.
            for (int i = 0; i < a.Length; )
                sb.Append(a.GetValue(i++).ToString() + (i == a.Length ? "" : ", "));
            return sb.ToString();
        } 
    }
}
