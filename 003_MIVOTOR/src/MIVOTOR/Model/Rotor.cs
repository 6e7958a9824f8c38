/*
 * Hands out polling tasks, counts command outcomes as statistics, and sends a base64 Excel
 * structure document to background parsing whose node changes are raised through SourcesChanged.
 * Each public method (Initialize, SetSources, Subscribe, SetChangedValues, GetCurrentTask,
 * GetSourcesStruct) wraps an abstract Do* hook that subclasses implement. TypedRotor adds a tag
 * list sorted by a double metric and looks only at its head, returning null when that tag's
 * controller should not connect or its wait period has not yet passed. Excel parsing shares
 * _lastExcelHash under a lock, so content whose hash matches the last parsed one is skipped until
 * the hash is reset to -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver.Stat;
using MIVOTOR.Model.Utils;

namespace MIVOTOR.Model {
  /// <summary>
  /// TCmdData is the task type handed to callers and carries a controller of type ICtrl; the Do*
  /// hooks below are what each subclass must supply.
  /// </summary>
  public abstract class Rotor<TCmdData, ICtrl> : StatisticsOwner where TCmdData : class, ITaskInfo<NetworkVariable>, ICtrlData<ICtrl> where ICtrl : IController {
    #region Статистика

    protected log4net.ILog _logger = log4net.LogManager.GetLogger("Rotor");
    internal const string ErrorPropID = "Rotor.Error";
    internal const string CurrentCtrlPropID = "Rotor.CurrentCtrl";
    internal const string TotalVariablesPropID = "Rotor.TotalVariables";
    internal const string DebugPropID = "Rotor.Debug";
    internal const string CommandsOKPropID = "Rotor.CommandsOk";
    internal const string CommandsFailPropID = "Rotor.CommandsFail";
    internal const string DebugLevelPropID = "Rotor.DebugLevel";

    private int __oks = 0;
    internal int _okCommandsCount { get { return __oks; } }
    /// <summary>
    /// Increments the counter and publishes the new total for the given task, so the first success
    /// publishes 1.
    /// </summary>
    internal void IncOKs(TCmdData task) { FireStatValues(task, CommandsOKProp, ++__oks); }

    private int __fails = 0;
    internal int _failCommandsCount { get { return __fails; } }
    internal void IncFails(TCmdData task) { FireStatValues(task, CommandsFailProp, ++__fails); }

    internal DebugLevels _lastDebugLevel = DebugLevels.ADDITIONAL;

    /// <summary>
    /// These seven records are the set that DoGetStatInfos reports; records with a DebugLevels
    /// argument also carry that level.
    /// </summary>
    internal StatRecord<string> ErrorProp = new StatRecord<string>(ErrorPropID, FormatType.HEX);
    internal StatRecord<string> CurrentCtrlProp = new StatRecord<string>(CurrentCtrlPropID, FormatType.REGULAR);
    internal StatRecord<string> TotalVariablesProp = new StatRecord<string>(TotalVariablesPropID, FormatType.INTEGER, DebugLevels.ADDITIONAL);
    internal StatRecord<string> DebugProp = new StatRecord<string>(DebugPropID, FormatType.REGULAR, DebugLevels.DETAIL);
    internal StatRecord<string> CommandsOKProp = new StatRecord<string>(CommandsOKPropID, FormatType.INTEGER, DebugLevels.ADDITIONAL);
    internal StatRecord<string> CommandsFailProp = new StatRecord<string>(CommandsFailPropID, FormatType.INTEGER, DebugLevels.ADDITIONAL);
    internal StatRecord<string> DebugLevelProp = new StatRecord<string>(DebugLevelPropID, FormatType.INTEGER, DebugLevels.ADDITIONAL);

    #endregion

    #region Struct-файл

    /// <summary>
    /// Хэш последнего разобранного экселя (или -1 для повторного разбора)
    /// </summary>
    private int _lastExcelHash = -1;

    /// <summary>
    /// Доступ к экселю из разных потоков
    /// </summary>
    private object _excelLocker = new object();

    /// <summary>
    /// Разбор экселя со структурой источников данных (или его отсутствия)
    /// </summary>
    /// <param name="excelData">excel-документ в base64 (или null / string.Empty / whitespaces)</param>
    private void ParseExcel(string excelData) {
      // Blank input returns before the lock and leaves the stored hash alone; SetChangedValues
      // resets the hash itself when it sees a blank value.
      if (string.IsNullOrWhiteSpace(excelData)) return;
      lock (_excelLocker) {
        var hash = excelData.GetHashCode();
        // Equal hashes are taken as the same document, so a different document whose string hash
        // collides is also skipped.
        if (hash == _lastExcelHash) return;
        _lastExcelHash = hash;
        // Parsing runs on a background thread, so the lock is held only while the thread is
        // started, and DoSettsChanged is passed as the callback for the extracted changes.
        new Thread(() => {
          ExcelTools.DoExtractExcelSourcesStruct(excelData, DoSettsChanged);
        }) { IsBackground = true }.Start();
      }
    }

    #endregion

    /// <summary>
    /// Set by SetSources before the subclass hook runs, so subclasses can read the last branch they
    /// were given.
    /// </summary>
    protected NodeHierarchy _lastKnownSourcesBranch = null;

    #region Общие методы для всех Rotor'ов

    protected abstract TCmdData DoGetCurrentTask(TCmdData finishedCommand);

    public TCmdData GetCurrentTask(TCmdData finishedCommand) {
      // finishedCommand is null when no task has finished yet, so no result is reported on that
      // call.
      if (finishedCommand != null) // Если задание завершилось, передаём его результат в статистику
        FireTaskResult(finishedCommand, finishedCommand.Succeeded());
      return DoGetCurrentTask(finishedCommand);
    }

    protected abstract void DoInitialize(NodeHierarchy preferences);

    private NodeProperty _structFileProp;

    public void Initialize(NodeHierarchy preferences) {
      // Only the first property tagged StructFile is used; if none exists, SetChangedValues later
      // treats the id as Guid.Empty and skips Excel handling.
      _structFileProp = preferences.Node.Properties.FirstOrDefault(p => p.HasTag("StructFile"));
      if (_structFileProp != null && _structFileProp.HasValue()) {
        ParseExcel(_structFileProp.GetValue());
        // After parsing starts, the property is set to a null value and that change is announced
        // to PropertyChanged subscribers.
        _structFileProp.Value = new PropertyValue((string)null);
        SendChangedProperty(_structFileProp.Value);
      }
      // The subclass hook runs after the struct-file handling, whether or not a document was
      // present.
      DoInitialize(preferences);
    }

    protected abstract IEnumerable<NodeChange> DoSetSources(NodeHierarchy srcBranch);

    #region Событие для MivotorEntries

    public event EventHandler<NodesChangedEventArgs> SourcesChanged;

    protected void DoSettsChanged(IEnumerable<NodeChange> args) {
      var handler = SourcesChanged;
      // An empty change set raises nothing; otherwise each change is copied into a new NodeChange
      // with the same type and node.
      if (handler != null && args.Any())
        handler(
          this,
          new NodesChangedEventArgs(
            args.Select(n => new NodeChange { NodeChangeType = n.NodeChangeType, Node = n.Node }).ToArray()
          )
        );
    }

    #endregion

    public void SetSources(NodeHierarchy srcBranch) {
      // Вбиваем последний переданный branch
      _lastKnownSourcesBranch = srcBranch;

      var changes = DoSetSources(srcBranch);
      // A null or empty result from the hook raises no event.
      if (changes != null && changes.Any()) {
        DoSettsChanged(changes);
      }
    }

    protected abstract void DoSetSubscription(IEnumerable<Guid> networkVariables);

    public void Subscribe(IEnumerable<Guid> subscriberNetVars) {
      DoSetSubscription(subscriberNetVars);
    }

    public abstract void ReSort();

    /// <summary>
    /// The base version only checks for null and registers nothing; subclasses override it.
    /// </summary>
    public virtual void RegisterStatistics(NodeHierarchy dstat, NodeProperty debugLevel) {
      if (dstat == null)
        return;
    }

    #region Параметры и события для Axis, подписавшегося на изменения свойств контроллера

    #region Событие для Axis

    public event EventHandler<ValuesEventArgs> PropertyChanged;

    protected void SendChangedProperty(PropertyValue prop) {
      // A null value is ignored rather than sent as an empty batch.
      if (prop != null) SendChangedProperties(new[] { prop });
    }

    protected void SendChangedProperties(IEnumerable<PropertyValue> props) {
      var handler = PropertyChanged;
      if (handler != null && props != null && props.Any())
        handler(this, new ValuesEventArgs(props));
    }

    #endregion

    protected abstract IEnumerable<PropertyValue> DoSetChangedValues(IEnumerable<PropertyValue> values);

    public IEnumerable<PropertyValue> SetChangedValues(IEnumerable<PropertyValue> values) {
      var excelId = Guid.Empty;
      if (_structFileProp != null) excelId = _structFileProp.Id;
      // If the struct-file value is present and not blank, it is parsed and replaced by a
      // null-valued entry with the same id at the end of the list. If it is blank, the hash goes
      // back to -1 so that the next upload is parsed even when identical. In both cases the hook
      // receives the values afterwards.
      if (excelId != Guid.Empty) {
        var excel = values.FirstOrDefault(v => v.PropertyId == excelId);
        if (excel != null)
          if (!string.IsNullOrWhiteSpace(excel.Value)) {
            ParseExcel(excel.Value);
            values = values.Where(v => v.PropertyId != excelId).Concat(new[] { new PropertyValue((object)null, excelId) }).ToList();
          } else _lastExcelHash = -1;
      }
      return DoSetChangedValues(values);
    }

    protected abstract object DoGetSourcesStruct();

    public object GetSourcesStruct() {
      return DoGetSourcesStruct();
    }

    /// <summary>
    /// A new array is built on each call, listing the seven records in declaration order.
    /// </summary>
    protected override IReadOnlyCollection<StatRecord<string>> DoGetStatInfos() {
      return new[] {
        ErrorProp,
        CurrentCtrlProp,
        TotalVariablesProp,
        DebugProp,
        CommandsOKProp,
        CommandsFailProp,
        DebugLevelProp
      };
    }

    #endregion

    #endregion
  }

  public abstract class TypedRotor<TCmdData, TTag, ICtrl, IChannelData> : Rotor<TCmdData, ICtrl> where TCmdData : class, ITaskInfo<NetworkVariable>, ICtrlData<ICtrl> where TTag : NetworkVariable, ICtrlData<ICtrl>, new() where ICtrl : IController where IChannelData : IChannelDataBase {
    /// <summary>
    /// The list is also the lock object for sorting and for reading the head.
    /// </summary>
    protected List<TTag> Queue = new List<TTag>();

    /// <summary>
    /// Orders by NvMetricDbl ascending, for example 1.5 against 2.0 gives -1, so smaller metrics
    /// come first; NaN compares as 0 with anything.
    /// </summary>
    protected int Compare(TTag n1, TTag n2) {
      double v1 = n1.NvMetricDbl;
      double v2 = n2.NvMetricDbl;
      if (v1 < v2) return -1;
      else if (v1 > v2) return 1;
      return 0;
    }

    public override void ReSort() {
      var sw = new Stopwatch();
      sw.Start();
      lock (Queue) {
        // List.Sort is not stable, so tags with equal metrics may change order between sorts.
        Queue.Sort((a,b) => Compare(a, b));
      }
      sw.Stop();
    }

    protected override TCmdData DoGetCurrentTask(TCmdData finishedCommand) {
      return GetNextQueueCommand();
    }

    #region Работа с очередью запросов

    public TCmdData GetNextQueueCommand() {
      _logger.DebugFormat("Получаем таск для опроса. Длина очереди: {0}", Queue.Count);
      TTag task;
      TCmdData command;
      lock (Queue) {
        task = Queue.FirstOrDefault();
        // Only the head is examined; a head whose controller should not connect blocks the rest of
        // the queue for this call.
        if (task == null || task.Controller == null || !task.Controller.ShouldConnect) {
          _logger.DebugFormat("В очереди нет тасков для опроса");
          return null;
        }
        //проверяем не вышел ли таймаут (для тех датчиков которые опрашиваем с периодом)
        if (task.WaitPeriod.TotalMilliseconds > 0) {
          // With WaitPeriod 5 s and a value created 3 s ago, creation plus 5 s is still in the
          // future, so null is returned; a tag with no value yet is always polled.
          if (task.Value != null && task.Value.CreationTime + task.WaitPeriod > DateTime.UtcNow) {
            _logger.DebugFormat("Для очередного опроса не пришло время");
            return null;
          }
        }
        // The subclass builds the command from the head tag while the lock is still held.
        command = DoGetNextQueueCommand(task);
        FireStatValues(command, CurrentCtrlProp, task.Controller.GetReadableName());
        _logger.DebugFormat("Нашёлся таск для опроса: {0}", command != null ? command.ToString() : "<null>");
      }
      return command;
    }

    protected abstract TCmdData DoGetNextQueueCommand(TTag task);

    #endregion
  }
}
