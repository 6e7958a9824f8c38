using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media.Animation;

namespace Renlenor.Arm.Display.Converters
{
    /// <summary>
    /// A TypeConverter that converts any value to its string representation.
    /// </summary>
    internal class ToStringTypeConverter : TypeConverter
    {
        /// <summary>
        /// A singleton instance of this custom type converter.
        /// </summary>
        public static TypeConverter Instance { get; private set; }

        /// <summary>
        /// Static constructor to allow the singleton instance to be instantiated lazily when it is first referenced.
        /// </summary>
        static ToStringTypeConverter()
        {
            Instance = new ToStringTypeConverter();
        }

        #region Methods

        /// <summary>
        /// Разрешает конвертацию типов
        /// </summary>
        /// <param name="context">The context for the conversion.</param>
        /// <param name="destinationType">The type to which convert.</param>
        /// <returns>Returns true if conversion is possible, false otherwise.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType.Equals(typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return string.Format(culture, "{0}", value);
        }

        #endregion
    }
}
