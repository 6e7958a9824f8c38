// Stand-in for the maker's MinoVel framework (MinoVel.Infrastructure.Driver, served nowhere): the host <-> driver
// contract and the channel base the driver uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver.Stat;

namespace MinoVel.Infrastructure.Driver
{
    /// <summary>
    /// Логика канала (драйвер), подключаемая хостом MinoVel.
    /// </summary>
    public interface IChannelLogics : IDisposable
    {
        event EventHandler<ValuesEventArgs> VariablesChanged;
        event EventHandler<ValuesEventArgs> StatisticsChanged;
        event EventHandler<NodesChangedEventArgs> SourcesChanged;
        event EventHandler<ChannelStateEventArgs> ChannelChanged;

        void Initialize(NodeHierarchy preference);
        void SetSources(NodeHierarchy branch);
        void SetSubscription(IEnumerable<Guid> netVars);
        IEnumerable<PropertyValue> ChangeDataValues(IEnumerable<PropertyValue> settings);
        void RegisterStatistics(NodeHierarchy dstat);
    }

    /// <summary>
    /// Канал связи: запись кадра, чтение с таймаутом, завершение обмена.
    /// </summary>
    public abstract class Channel<TChannelData> : StatisticsOwner, IDisposable
    {
        public abstract void Initialize(NodeHierarchy settings);

        public abstract void Write(byte[] data);

        /// <summary>
        /// Байты, пришедшие за время timeout (пустой массив, если ничего не пришло).
        /// </summary>
        public abstract byte[] Read(TimeSpan timeout);

        /// <summary>
        /// Конец обмена: канал может закрыть линию, если не держит её постоянно.
        /// </summary>
        public abstract void Release();

        public abstract void Dispose();
    }

    public class InfoChangedEventArgs : EventArgs
    {
        public IEnumerable<StatRecord<string>> stateRecords;
    }

    public static class AssemblyHelper
    {
        public static Assembly LoadAssembly(string base64)
        {
            return Assembly.Load(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Экземпляр первого открытого неабстрактного типа сборки, реализующего T.
        /// </summary>
        public static T GetObject<T>(Assembly assembly)
        {
            var type = assembly.GetExportedTypes().FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null);
            return type == null ? default(T) : (T)Activator.CreateInstance(type);
        }
    }
}
