/*
 * XAML converter that maps true to Visible and false to Collapsed and back, and is usable directly
 * as a markup extension.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;

namespace Renlenor.Arm.Converters
{
    /// <summary>
    /// Конвертирует логическое значение выражения в значение Visibility.
    /// Если выражение истино, то вернет Visibility.Visible, иначе вернет Visibility.Collapsed.
    /// </summary>
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static BooleanToVisibilityConverter _converter = null;

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every markup use receives the same static instance, which is created on first
            // request.
            return _converter == null ? (_converter = new BooleanToVisibilityConverter()) : _converter;
        }

        #endregion

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires a boxed bool; null or any other type throws.
            return (bool) value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            // Only Visible maps back to true; both Hidden and Collapsed give false.
            return (Visibility)value == Visibility.Visible;
        } 

        #endregion
    }
}
