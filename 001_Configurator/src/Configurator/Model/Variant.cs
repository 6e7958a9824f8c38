/*
 * Wraps a single untyped value and converts it on demand to a string, number, bool, time or typed
 * array. Every numeric conversion goes through AsDouble, which parses strings in the current
 * culture and then in the invariant one, and the clamping getters and AsType build on it. ToArray
 * splits the string form into elements and converts each through a fresh Variant. Equality and
 * hashing compare only the string form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Configurator.Model
{
    /// <summary>
    /// Значение ноги ФБ (по умолчанию, текущее).
    /// Строки читаются в текущей культуре, а если не вышло — в инвариантной;
    /// элементы массива разделяются пробелами или ';'.
    /// </summary>
    public class Variant
    {
        private readonly object _value;

        public Variant(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Значение, приведённое к типу с кодом typeCode
        /// </summary>
        public Variant(object value, TypeCode typeCode)
        {
            // Conversion happens once here, and the stored value is the converted object.
            _value = new Variant(value).AsType(typeCode);
        }

        public static Variant EmptyValue()
        {
            return new Variant(null);
        }

        public string AsString
        {
            // Null stays null; other values are formatted in the current culture, so 1.5 becomes
            // 1,5 under a culture with a comma decimal separator.
            get { return _value == null ? null : Convert.ToString(_value, CultureInfo.CurrentCulture); }
        }

        public double AsDouble
        {
            get
            {
                var s = _value as string;
                if (s == null)
                    return _value is IConvertible ? Convert.ToDouble(_value, CultureInfo.InvariantCulture) : 0;
                double d;
                // The current culture is tried first and then the invariant one, so under a
                // comma-decimal culture both 1,5 and 1.5 give 1.5.
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                    || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                bool b;
                // A string that is not a number gives 1 for true in any case, and 0 for anything
                // else.
                return bool.TryParse(s, out b) && b ? 1 : 0;
            }
        }

        public int AsInt
        {
            // The value is clamped to the int range before the cast, so 1e12 gives int.MaxValue,
            // and fractions are truncated.
            get { return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, AsDouble)); }
        }

        public uint AsUInt
        {
            // Negative values become 0, e.g. -5 gives 0.
            get { return (uint)Math.Max(0, Math.Min(uint.MaxValue, AsDouble)); }
        }

        public bool AsBool
        {
            // A stored bool is used as it is; anything else is true when its number is non-zero,
            // so true and 2 are true while abc is false.
            get { return _value is bool ? (bool)_value : AsDouble != 0; }
        }

        /// <summary>
        /// Значение, приведённое к типу с кодом typeCode (время — из строки или из секунд с 1970 года)
        /// </summary>
        public object AsType(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                case TypeCode.Object:
                    return _value;
                case TypeCode.String:
                    return AsString;
                case TypeCode.Boolean:
                    return AsBool;
                // A DateTime is kept and a parsable string is parsed; anything else is clamped to
                // unsigned seconds and added to the base time, so 86400 gives one day later.
                case TypeCode.DateTime:
                    DateTime t;
                    if (_value is DateTime)
                        return _value;
                    if (_value is string && DateTime.TryParse((string)_value, out t))
                        return t;
                    return new DateTime(1970, 1, 1).AddSeconds(AsUInt);
                default:
                    // Other numeric codes convert from AsDouble: Convert rounds to the nearest
                    // value with ties to even, and throws OverflowException when out of range, so
                    // 2.5 as Byte gives 2 and 300 as Byte throws.
                    return Convert.ChangeType(AsDouble, typeCode, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Элементы массива: count значений типа T, недостающие — default(T)
        /// </summary>
        public IEnumerable<T> ToArray<T>(ushort count)
        {
            // Elements are split on spaces, tabs and semicolons but never on commas, so a comma
            // decimal separator stays inside its number.
            var parts = (AsString ?? string.Empty).Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var typeCode = Type.GetTypeCode(typeof(T));
            // The result has exactly count elements, with missing ones as default(T) and extra
            // parts ignored; e.g. 1;2 with count 4 gives 1, 2, 0, 0. ToList converts at once, so
            // conversion errors surface in this call.
            return Enumerable.Range(0, count)
                .Select(i => i < parts.Length ? (T)new Variant(parts[i]).AsType(typeCode) : default(T))
                .ToList();
        }

        public override string ToString()
        {
            return AsString ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Variant;
            // Two values are equal when their string forms match, so the number 1 and the string 1
            // are equal, and GetHashCode hashes that same string.
            return other != null && AsString == other.AsString;
        }

        public override int GetHashCode()
        {
            return (AsString ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(Variant a, Variant b)
        {
            // Two nulls are equal, a single null is not, and neither case throws.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Variant a, Variant b)
        {
            return !(a == b);
        }

        public static implicit operator Variant(string value)
        {
            return new Variant(value);
        }

        public static implicit operator string(Variant value)
        {
            // A null Variant converts to a null string rather than throwing.
            return ReferenceEquals(value, null) ? null : value.AsString;
        }

        public static explicit operator Variant(double value)
        {
            return new Variant(value);
        }
    }
}
