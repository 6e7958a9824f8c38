/*
 * Holds one data item's data type, register type, array flag, order byte and numeric value, plus
 * an element count that is kept only for arrays. All of these are fixed by the constructor, and
 * Values is the one member that can be set afterwards.
 */
namespace Configurator.ImportExport.ConfigReverse
{
    public struct BodyLegs
    {
        private Enums.DataType dataType;
        private Enums.RegType regType;
        private bool isArray;
        private byte order;
        private double value;
        private int count;

        public BodyLegs(Enums.DataType dt, Enums.RegType rt, bool isArray, byte order, double value, int count)
        {
            this.dataType = dt;
            this.regType = rt;
            this.isArray = isArray;
            this.order = order;
            this.value = value;
            // Count is forced to 0 for non-arrays, so passing isArray false with count 5 still
            // gives Count 0. A default(BodyLegs) likewise has Count 0, and its Values is null.
            if (this.isArray)
                this.count = count;
            else
                this.count = 0;

        }

        public Enums.DataType DataType { get { return dataType; } }
        public Enums.RegType RegType { get { return regType; } }
        public bool IsArray { get { return isArray; } }
        public byte Order { get { return order; } }
        public double Value { get { return value; } }
        public int Count { get { return count; } }
        /// <summary>
        /// Значения массива-константы через пробел (как их читает Variant.ToArray)
        /// </summary>
        public string Values { get; set; }
    }
}
