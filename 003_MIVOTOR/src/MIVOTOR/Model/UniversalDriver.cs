/*
 * Runs one communication channel by combining four generic parts: a rotor of polling tasks, a data
 * packer, a protocol packer and a channel. Each part is built with its parameterless constructor
 * and configured from the same NodeHierarchy. Initialize first makes sure the node carries the
 * driver's service properties, then configures the parts in a fixed order. SetSources and
 * SetSubscription pass tasks and subscribed variable guids to the rotor and the data packer. Once
 * both state and source descriptions are written, the parts' InfoChanged events are serialized
 * into StateValues; statistics, node edits and channel state leave through the public events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver;
using Newtonsoft.Json;
using MIVOTOR.Model.Utils;
using MinoVel.Infrastructure.Driver.Stat;

namespace MIVOTOR.Model
{
    /// <summary>
    /// Базовый класс для классов-реализаций драйверов высокоуровневой части коммуникационного канала.
    /// </summary>
    public partial class UniversalDriver<TRotor, TCmdData, TDataPacker, ICmdData, TProtoPacker, ICmdProto, TChannel, IChannelData, TCtrl> : IChannelLogics, IDisposable where TRotor : Rotor<TCmdData, TCtrl>, new()
            where TCmdData : class, ICmdProto, ICmdData, IChannelInfo<IChannelData>
            where TDataPacker : DataPacker<ICmdData, TCtrl>, new() 
            where ICmdData : MinoVel.Infrastructure.Driver.Stat.ITaskInfo<NetworkVariable>, ICtrlData<TCtrl> 
            where TProtoPacker : ProtoPacker<ICmdProto, IChannelData>, new() 
            where ICmdProto : IBaseProtoData, MinoVel.Infrastructure.Driver.Stat.ITaskInfo<NetworkVariable> 
            where TChannel : Channel<IChannelData>, new()
            where IChannelData : class, IChannelDataBase, new()
            where TCtrl : class, IController
    {
        /// <summary>
        /// The four parts are created once in the constructor and live as long as the driver; every
        /// public call fans out to some of them.
        /// </summary>
        private TRotor RotorInternal;
        private TDataPacker DataPacker;
        private TProtoPacker ProtoPacker;
        private TChannel Channel;
        
        /// <summary>
        /// The first four properties, plus DriverState, are filled by CreateNecessaryProps through
        /// out arguments and stay null until Initialize has run on a node.
        /// </summary>
        private NodeProperty StateInfo;   // Информация прибора о состоянии выполнения запросов
        private NodeProperty StateValues; // Значения прибора о состоянии выполнения запросов
        private NodeProperty SourcesInfo;   // Описание задач опроса
        private NodeProperty CurrentTaskInfo; // Текущая задача
        
        private NodeProperty DebugLevel; // Уровень отладки
        private NodeProperty DriverState; // Состояние драйвера. Может содержать сообщения об ошибке.
        
        /// <summary>
        /// InternalInfoChanged writes StateValues only when this flag and SourcesInited are both
        /// true. This flag is set in DoRegisterStatistics and SourcesInited in SetSources.
        /// </summary>
        private bool StatesInited = false; // признак, что состояния инициализированы
        private bool SourcesInited = false; // признак, что источники инициализированы
        private NodeHierarchy _channelBranch;
        private DebugLevels _debugLevel = DebugLevels.Standart;
        
        internal const string TimeoutsPropID = "Driver.Timeouts";
        internal int _Timeouts = 0;
        
        public event EventHandler<ValuesEventArgs> VariablesChanged;
        public event EventHandler<ValuesEventArgs> StatisticsChanged;
        public event EventHandler<ChannelStateEventArgs> ChannelChanged;
        public event EventHandler<NodesChangedEventArgs> SourcesChanged;
        
        private Stopwatch _thinkingWatch = new Stopwatch();
        private Stopwatch _workingWatch = new Stopwatch();
        
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(1000);
        
        /// <summary>
        /// Reported at Verbose level and always listed first by GetStatInfos, ahead of the parts'
        /// own records.
        /// </summary>
        internal StatRecord<string> TimeoutsProp = new StatRecord<string>(TimeoutsPropID, FormatType.String, DebugLevels.Verbose);

        /// <summary>
        /// Инициализирует новый экземпляр драйвера.
        /// </summary>
        public UniversalDriver()
        {
            // The parts must exist before their InfoChanged and PropertyChanged events can be
            // wired below.
            RotorInternal = new TRotor();
            DataPacker = new TDataPacker();
            ProtoPacker = new TProtoPacker();
            Channel = new TChannel();

            // The main work thread starts here, so it runs before Initialize has supplied any
            // configuration.
            var ht = new Thread(DoExec) { Name = "UniversalRotorMainThread" };
            ht.Start();

            RotorInternal.InfoChanged += InternalInfoChanged;
            DataPacker.InfoChanged += InternalInfoChanged;
            ProtoPacker.InfoChanged += InternalInfoChanged;
            Channel.InfoChanged += InternalInfoChanged;

            RotorInternal.PropertyChanged += RotorInternal_PropertyChanged;

            // Every 1000 ms the timer raises ChannelChanged with Ready, whatever the parts are
            // doing.
            _timer.Elapsed += TimerOnElapsed;
            _timer.Start();
        }

        /// <summary>
        /// Rotor property changes are forwarded unchanged as driver statistics.
        /// </summary>
        private void RotorInternal_PropertyChanged(object sender, ValuesEventArgs e)
        {
            DoChangeStats(e);
        }


        /// <summary>
        /// Shared by all four parts: each state report replaces the whole StateValues JSON. Reports
        /// that arrive before the flags are set are dropped, not queued.
        /// </summary>
        private void InternalInfoChanged(object sender, InfoChangedEventArgs args)
        {
            if (StateValues != null && StatesInited && SourcesInited)
            {
                StateValues.Value = JsonConvert.SerializeObject(args.stateRecords);
            }
        }

        /// <summary>
        /// Освобождает все ресурсы, использованные драйвером.
        /// </summary>
        public void Dispose()
        {
            // Terminated is set before the timer and parts are disposed, so a reader of the flag
            // sees shutdown started.
            Terminated = true;
            _timer.Dispose();

            ProtoPacker.Dispose();
            Channel.Dispose();
        }

        /// <summary>
        /// Регистрирует статистические параметры для драйвера.
        /// </summary>
        public void RegisterStatistics(NodeHierarchy dstat)
        {
        }

        // регистрирует статистические параметры для драйвера.
        private void DoRegisterStatistics(NodeHierarchy dstat)
        {
            // Creating properties and describing statistics are exclusive. If any property had to
            // be created, only a NodeEdited change is published and StateInfo stays undescribed,
            // so StatesInited becomes true only on a call where all six properties already exist.
            if (dstat == null) return;

            var changes = new List<NodeChange>();
            changes.AddRange(CreateNecessaryProps(dstat.Node)); // Создаем необходимые свойства.

            if (changes.Any())
                DoChangeSetts(changes.Select(d => d.ToDynamic()).ToList());
            else
            {
                if (StateInfo != null)
                {
                    // Each record from GetStatInfos becomes one JSON entry whose Title repeats its
                    // ParamID, with the format type written as its enum name.
                    StateInfo.Value = JsonConvert.SerializeObject(GetStatInfos().Select(si => new StatInfo() { ParamID = si.ParamID, FormatType = si.FormatType.ToString(), Title = si.ParamID }));
                    StatesInited = true;
                }
                if (DebugLevel != null)
                {
                    if (DebugLevel.HasValue())
                    {
                        int dl;
                        // A stored value that is not an integer falls back to level 0. For example
                        // "2" gives (DebugLevels)2 and "abc" gives (DebugLevels)0.
                        _debugLevel = (DebugLevels) (int.TryParse(DebugLevel.GetValue(), out dl) ? dl : 0);
                    }
                }
            }
        }

        private IEnumerable<NodeChange> CreateNecessaryProps(Node ObjNode)
        {
            // Each call yields the property through its out argument whether it was found or
            // created. The non-short-circuit |= makes all six calls run even after one reports a
            // change.
            var changed = ObjNode.AssurePropExist(new[] { "StateInfo", "DisableSubscribe" }, String.Format("Описание событий"), "Json",
                    String.Empty, out StateInfo);

            changed |= ObjNode.AssurePropExist(new[] { "StateValues", "DisableSubscribe" }, String.Format("События"), "Json",
                    String.Empty, out StateValues);

            changed |= ObjNode.AssurePropExist(new[] { "SourceInfo", "DisableSubscribe" }, String.Format("Описание источников"), "Json",
                    String.Empty, out SourcesInfo);

            changed |= ObjNode.AssurePropExist(new[] { "CurrentTaskInfo", "DisableSubscribe" }, String.Format("Текущая задача"), "Json",
                    String.Empty, out CurrentTaskInfo);

            changed |= ObjNode.AssurePropExist(new[] { "DebugLevel" }, String.Format("Уровень отладки"), "Int",
                    0.ToString(), out DebugLevel);

            changed |= ObjNode.AssurePropExist(new[] { "DriverState" }, String.Format("Состояние драйвера"), "Json",
                    String.Empty, out DriverState);

            // However many properties were added, the node is reported as edited once.
            if (changed)
                return new[] { new NodeChange(ObjNode, "NodeEdited") };
            return new NodeChange[0];
        }

        /// <summary>
        /// Initializes the с заданной конфигурацией
        /// </summary>
        /// <param name="preference">A configuration.</param>
        public virtual void Initialize(NodeHierarchy preference)
        {
            DoRegisterStatistics(preference);
            
            // Removing before adding keeps a repeated Initialize from attaching the handler twice.
            RotorInternal.SourcesChanged -= RotorSourcesChanged;
            RotorInternal.SourcesChanged += RotorSourcesChanged;
            
            // Runs after DoRegisterStatistics, so the service properties are already bound when
            // the parts configure themselves.
            RotorInternal.Initialize(preference);
            DataPacker.Initialize(preference);
            ProtoPacker.Initialize(preference);
            Channel.Initialize(preference);
            _channelBranch = preference; // последним: цикл DoExec берёт задачи только после настройки канала
        }

        private void RotorSourcesChanged(object sender, NodesChangedEventArgs e)
        {
            // Node changes raised by the rotor are passed out as the driver's own SourcesChanged,
            // going through DynamicData and back.
            DoChangeSetts(e.Data.Select(d => d.ToDynamic()).ToList());
        }


        /// <summary>
        /// Устанавливает задачи опроса.
        /// </summary>
        /// <param name="branch">Объект NodeHierarchy задач опроса.</param>
        public virtual void SetSources(NodeHierarchy branch)
        {
            // The rotor and the data packer both receive the same task branch. The sources
            // description is then taken from the rotor's structure.
            RotorInternal.SetSources(branch);
            DataPacker.SetSources(branch);
            if (SourcesInfo != null)
            {
                SourcesInfo.Value = JsonConvert.SerializeObject(RotorInternal.GetSourcesStruct());
                DoChangeStats(new ValuesEventArgs(new[] {SourcesInfo.Value}));
                SourcesInited = true;
            }
            else if (DriverState != null)
            {
                // Used only when the node lacks the sources-description property; the message
                // names the channel node stored by Initialize.
                DriverState.Value = "Внимание: Отсутствует свойство \"Описание источников\" в канале '" +
                                    _channelBranch.Node.DisplayName + "'";
                DoChangeStats(new ValuesEventArgs(new[] {DriverState.Value}));
            }
            else
                Debug.WriteLine("Внимание!!! Отсутствуют свойства ни для описания источников, ни для сигнализирования о неисправностях самого канала.");
        }

        /// <summary>
        /// Подписка на изменение значений.
        /// </summary>
        /// <param name="netVars">Guids NetVar.</param>
        public virtual void SetSubscription(IEnumerable<Guid> netVars)
        {
            RotorInternal.Subscribe(netVars);
            DataPacker.Subscribe(netVars);
        }

        /// <summary>
        /// Метод получения значений.
        /// </summary>
        public IEnumerable<PropertyValue> ChangeDataValues(IEnumerable<PropertyValue> settings)
        {
            // A property with an empty Id is never matched against settings, so the debug level is
            // read only when it is really bound.
            if (DebugLevel != null && DebugLevel.Id != Guid.Empty)
            {
                var v = settings.FirstOrDefault(s => s.PropertyId == DebugLevel.Id);
                if (v != null)
                {
                    int i;
                    // The debug-level entry is not removed: the whole settings list, including it,
                    // still goes to the rotor.
                    _debugLevel = int.TryParse(v.Value, out i) ? (DebugLevels)i : 0;
                }
            }
            return RotorInternal.SetChangedValues(settings);
        }


        /// <summary>
        /// Raises the <see cref="VariablesChanged"/> event.
        /// </summary>
        /// <param name="args">The <see cref="ValuesEventArgs"/> instance containing the event data.</param>
        private void DoChangeVars(ValuesEventArgs args)
        {
            // Copying the delegate to a local first stops a handler removed on another thread
            // between the null check and the call from causing a NullReferenceException.
            var variablesChanged = VariablesChanged;
            if (variablesChanged != null)
                variablesChanged(this, args);
        }

        /// <summary>
        /// Raises the <see cref="StatisticsChanged"/> event.
        /// </summary>
        /// <param name="args">The <see cref="ValuesEventArgs"/> instance containing the event data.</param>
        private void DoChangeStats(ValuesEventArgs args)
        {
            var statisticsChanged = StatisticsChanged;
            if (statisticsChanged != null)
                statisticsChanged(this, args);
        }

        /// <summary>
        /// Raises the <see cref="ChannelChanged"/> event.
        /// </summary>
        /// <param name="e">The state.</param>
        private void DoChangeChannelState(EChannelState e)
        {
            var channelChanged = ChannelChanged;
            if (channelChanged != null)
                channelChanged(this, new ChannelStateEventArgs { ChannelState = e });
        }

        /// <summary>
        /// Raises the <see cref="SourcesChanged"/> event.
        /// </summary>
        /// <param name="args">The changes.</param>
        private void DoChangeSetts(IEnumerable<DynamicData> args)
        {
            var sourcesChanged = SourcesChanged;
            if (sourcesChanged != null)
                sourcesChanged(this, new NodesChangedEventArgs(args.Select(NodeChange.FromDynamic).ToArray()));
        }


        /// <summary>
        /// Gets a value indicating whether the foreground thread is terminated.
        /// </summary>
        /// <value><c>true</c> if the foreground thread is terminated; <c>false</c> otherwise.</value>
        public bool Terminated { get; private set; }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            RaiseChannelChanged(EChannelState.Ready);
        }

        /// <summary>
        /// An empty guid means the statistic has no bound property and nothing is sent; a null
        /// value is sent as the text "Null".
        /// </summary>
        private void DoStatChanged(object Value, Guid propId)
        {
            if (propId != Guid.Empty)
                DoChangeStats(new ValuesEventArgs(new[] { new PropertyValue(Value == null ? "Null" : Value.ToString(), propId) }));
        }

        private void DoStatChanged(object Value, string propId)
        {
            // Single expects exactly one record with this ParamID across the driver and all four
            // parts; the value is stored with an empty quality.
            GetStatInfos().Single(s => s.ParamID == propId).SetVQT(Value.ToString(), "");
        }

        protected void RaiseChannelChanged(EChannelState e)
        {
            var channelChanged = ChannelChanged;
            if (channelChanged != null)
                channelChanged(this, new ChannelStateEventArgs { ChannelState = e });
        }

        /// <summary>
        /// Order is the driver's TimeoutsProp, then rotor, data packer, protocol packer and
        /// channel. ToArray takes a snapshot, so each call rebuilds the list.
        /// </summary>
        public IReadOnlyCollection<StatRecord<string>> GetStatInfos()
        {
            return DoGetStatInfos()
                .Concat(RotorInternal.GetStatInfos())
                .Concat(DataPacker.GetStatInfos())
                .Concat(ProtoPacker.GetStatInfos())
                .Concat(Channel.GetStatInfos())
                .ToArray();
        }

        private IReadOnlyCollection<StatRecord<string>> DoGetStatInfos()
        {
            return new StatRecord<string>[] {TimeoutsProp};
        }
    }
}
