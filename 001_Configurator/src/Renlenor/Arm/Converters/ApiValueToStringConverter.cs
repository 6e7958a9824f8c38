/*
 * Shows a Variant in WPF bindings as its AsString text and wraps edited values back into a new
 * Variant. ProvideValue hands XAML one shared instance kept in a static field.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using Configurator.Model;

namespace Renlenor.Arm.Converters
{
    /// <summary>
    /// Конвертер значения типа Variant в строку и обратно.
    /// </summary>
    public class ApiValueToStringConverter : MarkupExtension, IValueConverter
    {
        private static ApiValueToStringConverter _converter = null;

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Created on the first ProvideValue call and returned on every later one.
            return _converter ?? (_converter = new ApiValueToStringConverter());
        }

        #endregion

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var variant = value as Variant;
            // Any value that is not a Variant, null included, converts to null.
            if (variant != null)
                return variant.AsString;
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new Variant(value);
        }

        #endregion
    }
}
