/*
 * Provides a one-way WPF converter, usable as a XAML markup extension, that expands a
 * ConnectionPointVM into a fixed list of tuples. The list has one tuple per DataType listed in
 * Convert. Each tuple holds whether the point accepts that type, the type's name and the value
 * itself. A view can then show all of these types and tell which ones the point allows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using Configurator.Enums;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Converters
{
    public class AvaliableArgumentTypes : MarkupExtension, IValueConverter
    {
        private static AvaliableArgumentTypes _converter;

        /// <summary>
        /// Every XAML use shares one cached instance, created on first request.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (_converter == null)
                _converter = new AvaliableArgumentTypes();
            return _converter;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // Any non-null value that is not a ConnectionPointVM makes this cast throw.
            var cpVm = (ConnectionPointVM) value;
            var resList = new List<Tuple<bool, string, DataType>>();
            bool isEnaled;
            // Item1 is true only when AcceptableDataTypes is non-null and contains the type, so a
            // null collection marks all six as not allowed; the rows keep this fixed order rather
            // than the collection's order.
            resList.Add(new Tuple<bool, string, DataType>(isEnaled=cpVm.AcceptableDataTypes!=null && cpVm.AcceptableDataTypes.Contains(DataType.BIT), DataType.BIT.ToString(), DataType.BIT));
            resList.Add(new Tuple<bool, string, DataType>(isEnaled = cpVm.AcceptableDataTypes != null && cpVm.AcceptableDataTypes.Contains(DataType.FLOAT), DataType.FLOAT.ToString(), DataType.FLOAT));
            resList.Add(new Tuple<bool, string, DataType>(isEnaled = cpVm.AcceptableDataTypes != null && cpVm.AcceptableDataTypes.Contains(DataType.TIME), DataType.TIME.ToString(), DataType.TIME));
            resList.Add(new Tuple<bool, string, DataType>(isEnaled = cpVm.AcceptableDataTypes != null && cpVm.AcceptableDataTypes.Contains(DataType.UINT_08), DataType.UINT_08.ToString(), DataType.UINT_08));
            resList.Add(new Tuple<bool, string, DataType>(isEnaled = cpVm.AcceptableDataTypes != null && cpVm.AcceptableDataTypes.Contains(DataType.UINT_16), DataType.UINT_16.ToString(), DataType.UINT_16));
            resList.Add(new Tuple<bool, string, DataType>(isEnaled = cpVm.AcceptableDataTypes != null && cpVm.AcceptableDataTypes.Contains(DataType.UINT_32), DataType.UINT_32.ToString(), DataType.UINT_32));
            // Always six entries, even when AcceptableDataTypes is null or empty, whereas a null
            // input returns null instead of a list.
            return resList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
