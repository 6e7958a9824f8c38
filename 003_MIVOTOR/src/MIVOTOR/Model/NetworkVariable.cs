using System;
using MinoVel.Entities;

namespace MIVOTOR.Model
{
    /// <summary>
    /// Сетевая переменная источника: свойство узла, значение которого читает драйвер.
    /// </summary>
    public class NetworkVariable
    {
        public NetworkVariable()
        {
        }

        public NetworkVariable(NodeProperty p)
        {
            Fill(p);
        }

        protected virtual void Fill(NodeProperty p)
        {
            Id = p.Id;
            Name = p.DisplayName;
            Value = p.Value;
        }

        /// <summary>
        /// Порядок опроса: раньше опрашиваются переменные с более старым значением.
        /// </summary>
        public virtual double NvMetricDbl
        {
            get { return Value == null ? 0 : Value.CreationTime.Ticks; }
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public PropertyValue Value { get; set; }

        /// <summary>
        /// Период опроса (0 - опрашивать без пауз).
        /// </summary>
        public TimeSpan WaitPeriod { get; set; }

        public string GetValue()
        {
            return Value == null ? null : Value.Value;
        }

        public bool HasValue()
        {
            return Value != null && !string.IsNullOrEmpty(Value.Value);
        }
    }
}
