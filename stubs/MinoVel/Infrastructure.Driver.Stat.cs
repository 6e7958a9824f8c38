// Stand-in for the maker's MinoVel framework (MinoVel.Infrastructure.Driver.Stat, served nowhere): task and
// statistics types the driver uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MinoVel.Infrastructure.Driver.Stat
{
    public interface IEmpty
    {
    }

    public interface ITaskInfo<T>
    {
        Guid Id { get; }
        bool Succeeded();
    }

    /// <summary>
    /// Уровни отладки (два поколения имён).
    /// </summary>
    public enum DebugLevels
    {
        Error = 0,
        Standart = 1,
        Verbose = 2,
        VerboseDetails = 3,
        Metrix = 4,
        ADDITIONAL = Verbose,
        DETAIL = VerboseDetails
    }

    /// <summary>
    /// Формат значения статистики (два поколения имён).
    /// </summary>
    public enum FormatType
    {
        NotAValue = 0,
        Integer = 1,
        UnknownFormat = 2,
        String = 3,
        HEX = 4,
        INTEGER = Integer,
        REGULAR = String
    }

    public class StatInfo
    {
        public string ParamID { get; set; }
        public string FormatType { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Параметр статистики: значение, качество, время.
    /// </summary>
    public class StatRecord<T>
    {
        public StatRecord(string paramId, FormatType formatType) : this(paramId, formatType, DebugLevels.Standart) { }

        public StatRecord(string paramId, FormatType formatType, DebugLevels debugLevel)
        {
            ParamID = paramId;
            FormatType = formatType;
            DebugLevel = debugLevel;
        }

        public string ParamID { get; private set; }
        public FormatType FormatType { get; private set; }
        public DebugLevels DebugLevel { get; private set; }
        public T Value { get; private set; }
        public string Quality { get; private set; }
        public DateTime Time { get; private set; }

        public void SetVQT(T value, string quality)
        {
            Value = value;
            Quality = quality;
            Time = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Владелец параметров статистики: изменения значений сообщаются событием InfoChanged.
    /// </summary>
    public abstract class StatisticsOwner
    {
        public event EventHandler<InfoChangedEventArgs> InfoChanged;

        protected abstract IReadOnlyCollection<StatRecord<string>> DoGetStatInfos();

        public IReadOnlyCollection<StatRecord<string>> GetStatInfos()
        {
            return DoGetStatInfos();
        }

        protected void FireStatValues(object task, StatRecord<string> record, object value)
        {
            record.SetVQT(value == null ? null : value.ToString(), string.Empty);
            RaiseInfoChanged(new[] { record });
        }

        protected void FireStatValues(object task, string paramId, object value)
        {
            var record = DoGetStatInfos().FirstOrDefault(r => r.ParamID == paramId);
            if (record != null) FireStatValues(task, record, value);
        }

        /// <summary>
        /// Итог задачи: сообщает снимок всех параметров.
        /// </summary>
        protected void FireTaskResult(object task, bool succeeded)
        {
            RaiseInfoChanged(DoGetStatInfos());
        }

        private void RaiseInfoChanged(IEnumerable<StatRecord<string>> records)
        {
            var handler = InfoChanged;
            if (handler != null) handler(this, new InfoChangedEventArgs { stateRecords = records });
        }
    }
}
