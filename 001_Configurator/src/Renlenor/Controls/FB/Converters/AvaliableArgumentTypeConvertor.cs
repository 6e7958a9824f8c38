/*
 * Provides a one-way WPF value converter that also works as a XAML markup extension. It turns a
 * ConnectionPointVM into a comma-separated text of its acceptable data types, sorted by their enum
 * order and written by enum name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Configurator.Enums;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Converters
{
public class AvaliableArgumentTypeConvertor : MarkupExtension, IValueConverter
{
    private static AvaliableArgumentTypeConvertor _converter;

    /// <summary>
    /// Every XAML use shares one cached instance, created on first request.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (_converter == null)
            _converter = new AvaliableArgumentTypeConvertor();
        return _converter;
    }
    public object Convert(object value, Type targetType,  object parameter, CultureInfo culture)
    {
        if (value == null) return null;
        // A null or empty AcceptableDataTypes yields an empty string; the Count check matters
        // because Aggregate without a seed fails on an empty sequence. Two types give "A, B".
        return ((ConnectionPointVM) value).AcceptableDataTypes != null
                   && ((ConnectionPointVM) value).AcceptableDataTypes.Count() > 0
                   ? ((ConnectionPointVM) value).AcceptableDataTypes.OrderBy(s => s)
                         .Select(s => s.ToString())
                         .Aggregate((accum, next) => accum + ", " + next)
                   : string.Empty;
    }

    /// <summary>
    /// Returns null, so changes made in the view are not written back to the source.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
}
