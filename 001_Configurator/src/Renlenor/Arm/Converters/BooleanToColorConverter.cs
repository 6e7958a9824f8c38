/*
 * Picks one of two colors by a boolean binding value. The pair comes as the converter parameter,
 * either as an array or as a string parsed by StringToColorConverter.StringToColorArray.
 * ProvideValue caches one shared instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using Configurator.Model;
using System.Windows.Media;
using System.Windows;

namespace Renlenor.Arm.Converters
{
    public class BooleanToColorConverter : MarkupExtension, IValueConverter
    {
        private static BooleanToColorConverter _converter = null;

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter == null ? (_converter = new BooleanToColorConverter()) : _converter;
        }

        #endregion

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(parameter is string)
            {
                var p = parameter as string;
                // Converting the string first lets the selection below handle both parameter forms
                // the same way.
                parameter = StringToColorConverter.StringToColorArray(p);    
            }
            // True takes element 0 and false takes element 1. A missing element or a non-array
            // parameter yields default(Color), so a one-element array gives default(Color) for
            // false.
            return parameter is Array
                       ? (bool)(value)
                             ? (((Array)parameter).Length > 0 ? ((Array)parameter).GetValue(0) : default(Color))
                             : (((Array)parameter).Length > 1 ? ((Array)parameter).GetValue(1) : default(Color))
                       : default(Color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
