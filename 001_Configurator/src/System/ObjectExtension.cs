namespace System
{
    public static class ObjectExtension
    {
        /// <summary>
        /// ToString(), а для null — ifNull
        /// </summary>
        public static string ToStringNullSafe(this object value, string ifNull = "")
        {
            return value == null ? ifNull : value.ToString();
        }

        /// <summary>
        /// Тип по его коду (для TypeCode.Empty — null)
        /// </summary>
        public static Type GetTypeObject(this TypeCode typeCode)
        {
            return typeCode == TypeCode.Empty ? null : Type.GetType("System." + typeCode);
        }
    }
}
