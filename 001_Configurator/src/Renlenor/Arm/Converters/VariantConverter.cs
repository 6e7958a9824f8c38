using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;
using Configurator.Model;

namespace Renlenor.Arm.Converters
{
    /// <summary>
    /// Преобразователь типа Variant к запрошенному типу, точнее вызывает у значения метод AsType.
    /// Если запрашивается значение числа,
    /// то преобразователь должен быть параметризован для того,
    /// чтобы получить значение нужного типа числа (например, ushort)
    /// </summary>
    public class VariantConverter : MarkupExtension, IValueConverter
    {
        private static VariantConverter _converter = null;

        #region Overrides of MarkupExtension

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new VariantConverter());
        }

        #endregion

        #region Implementation of IValueConverter

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (parameter == null)
                    return null;

                System.TypeCode code;
                if (Enum.TryParse(parameter.ToString(), out code))
                {
                    var variant = value as Variant;
                    if (variant != null)
                        return variant.AsType(code);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                System.TypeCode code;
                if (parameter != null && System.Enum.TryParse(parameter.ToString(), out code))
                    return new Variant(value, code);
                else
                    return new Variant(value);
            }
            catch
            {
                return null;
            }
		} 
		
		#endregion Implementation of IValueConverter
	}
}
