using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Renlenor.Arm.Display.Converters
{
    /// <summary>
    /// A TypeConverter that converts a PathGeometry to its string representation.
    /// </summary>
    internal class GeometryTypeConverter : TypeConverter
    {
        /// <summary>
        /// A singleton instance of this custom type converter.
        /// </summary>
        public static TypeConverter Instance { get; private set; }

        /// <summary>
        /// Static constructor to allow the singleton instance to be instantiated lazily when it is first referenced.
        /// </summary>
        static GeometryTypeConverter()
        {
            Instance = new GeometryTypeConverter();
        }

        #region Methods

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType.Equals(typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value.GetType().Equals(typeof(PathGeometry)))
                return string.Format(culture, "{0}", value);
            else
                throw new ArgumentException();
        }

        #endregion
    }
}
