/*
 * Turns color names and hex or decimal text into WPF Color values, and supplies two binding
 * converters built on that parsing. StringToColor is the single parser. StringToColorArray maps
 * each listed entry through it, the tracking converter uses it for a string parameter, and the
 * color-to-string converter uses it to turn text back into a Color. Each converter is handed out
 * as one cached instance whenever XAML asks for the markup extension.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using Renlenor.Interfaces.Client;


namespace Renlenor.Arm.Converters
{
    public static class StringToColorConverter
    {
        public static object StringToColorArray(string s)
        {
            // Commas and spaces both separate entries and empty pieces are dropped, so "red,
            // #00FF00" yields two colors and an empty string yields an empty Color array.
            string[] parts = s.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Select(ss => StringToColor(ss)).ToArray();

        }
        public static Color StringToColor(string s)
        {
            // Names match regardless of case; s must not be null because ToLower is called on it.
            switch(s.ToLower())
            {
                case "black":
                    return Colors.Black;
                case "blue":
                    return Colors.Blue;
                case "brown":
                    return Colors.Brown;
                case "cyan":
                    return Colors.Cyan;
                case "darkgray":case "darkgrey":
                    return Colors.DarkGray;
                case "gray":case "grey":
                    return Colors.Gray;
                case "green":
                    return Colors.Green;
                case "lightgreen":
                    return new Color { A = 255, R = 0xC0, G = 0xFF, B = 0xC0 };
                case "lightgrey":case "lightgray":
                    return Colors.LightGray;
                case "magenta":
                    return Colors.Magenta;
                case "orange":
                    return Colors.Orange;
                case "purple":
                    return Colors.Purple;
                case "red":
                    return Colors.Red;
                case "transparent":case "none":
                    return Colors.Transparent;
                case "white":
                    return Colors.White;
                case "yellow":
                    return Colors.Yellow;
                default:
                    UInt32 ARGB = 0; // we assume a transparent black color
                    // Text of two or more characters is read as hex after an optional '#', '$',
                    // '&' or "0x" prefix, while a single character is read as a decimal digit, so
                    // "5" gives B=5 with alpha 0.
                    if (s.Length > 1)
                    {
                        if (s[0] == '#' || s[0] == '$' || s[0] == '&') s = s.Substring(1);
                        else if (s.Substring(0,2) == "0x") s = s.Substring(2);
                        // Exactly six hex digits get full alpha forced in, so "#FF0000" becomes
                        // 0xFFFF0000, opaque red; "80FF0000" keeps its own alpha 0x80; other
                        // lengths are used as parsed, so "F00" gives G=0x0F with alpha 0, and
                        // unparsable text falls back to 0, transparent black.
                        ARGB = UInt32.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out ARGB) ? (s.Length == 6 ? ARGB | 0xFF000000 : ARGB) : 0;
                    }
                    else
                    {
                        UInt32.TryParse(s, out ARGB);
                    }
                    return new Color { A = (byte)(ARGB >> 24), R = (byte)(ARGB >> 16), G = (byte)(ARGB >> 8), B = (byte)ARGB };
            }
        }

    }

    public class TrackingStateColorConverter : MarkupExtension, IValueConverter
    {
        #region MarkupExtension Members

        /// <summary>
        /// Created on the first ProvideValue and handed to every later XAML use; the converter has
        /// no instance fields, so sharing it is harmless.
        /// </summary>
        static TrackingStateColorConverter _converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
                _converter = new TrackingStateColorConverter();
            return _converter;
        }

        #endregion

        #region IValueConverter Members

        /// <summary>
        /// Unchanged uses the parameter, given either as a Color or as text parsed by
        /// StringToColor, or black when it is neither; Created is green; every other state is
        /// orange. value must be a boxed ETrackingInfo for the cast to succeed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tkv = (ETrackingInfo)value;
            if (tkv == ETrackingInfo.Unchanged)
            {
                Color c = Colors.Black;
                if (parameter is Color) c = (Color)parameter;
                else if (parameter is string) c = StringToColorConverter.StringToColor((string)parameter);
                return c;
            }
            else if (tkv == ETrackingInfo.Created)
                return Colors.Green;
            return Colors.Orange;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class ColorToStringConverter : MarkupExtension, IValueConverter
    {
        #region MarkupExtension Members

        static ColorToStringConverter _converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
                _converter = new ColorToStringConverter();
            return _converter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For an ordinary sRGB color, Color.ToString gives "#AARRGGBB", which the eight-digit
            // branch of StringToColor reads back with its alpha intact.
            return ((Color)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return StringToColorConverter.StringToColor((string)value);
        }
        #endregion
    }
}
