/*
 * Binding converter that returns every value unchanged in both directions, so inserting it leaves
 * a binding's behaviour as it was.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Renlenor.Arm.Converters
{
    public class DebugConverter : MarkupExtension, IValueConverter
    {
        #region MarkupExtension Members

        /// <summary>
        /// ProvideValue hands out this one shared instance, created on first use, whenever the
        /// converter is used as a markup extension.
        /// </summary>
        static DebugConverter _converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
                _converter = new DebugConverter();
            return _converter;
        }

        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
