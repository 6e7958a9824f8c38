/*
 * Binding converter that ignores its input and returns the names of six DataType values, from BIT
 * to TIME, as a list of strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Windows.Data;
using Configurator.Enums;

namespace Renlenor.Controls.FB.Converters
{
    public class SimpleArgumentTypes : MarkupExtension, IValueConverter
    {
        #region MarkupExtension Members

        /// <summary>
        /// One shared instance, created on first use, serves every markup use.
        /// </summary>
        static SimpleArgumentTypes _converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
                _converter = new SimpleArgumentTypes();
            return _converter;
        }

        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new list is built on each call, so changes a consumer makes to it don't carry over
            // to later conversions.
            return new List<string>() {
                DataType.BIT.ToString(),
                DataType.UINT_08.ToString(),
                DataType.UINT_16.ToString(),
                DataType.UINT_32.ToString(),
                DataType.FLOAT.ToString(),
                DataType.TIME.ToString()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back throws NotImplementedException, so only bindings that never write
            // back can use this converter.
            throw new NotImplementedException();
        }

        #endregion
    }
}
