/*
 * Wraps a ConfiguratorDriver and a channel-logic object that is created at runtime from an
 * assembly held as a base64 string in the root node's ChannelLogics property. Node changes are
 * merged into a shared NodeStorage. Merging drops cached values of removed nodes, re-initialises
 * when the root changed, recounts statistics and passes cloned sources to the channel logic.
 * Events from the channel logic update event counters and the per-property value cache. The timer
 * handler turns those counters into rate and count strings and keeps only values that differ from
 * the last ones sent. Storage work is locked on _storage and cache work on _currentValues, taken
 * in that order when nested.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver;
using Configurator.Model.M12;
using Configurator.NewTransport;
using Timer = System.Timers.Timer;

namespace MinoVel.Suppliers.Core.Channel
{
  // Класс переводчика драйвера
  public sealed class ConfiguratorChannel : IDisposable
  {
		#region Переменные

    /// <summary>
    /// Root of the node hierarchy: used to build NodeHierarchy objects and assigned as parent to
    /// parentless nodes in UpdateChanges.
    /// </summary>
    private Guid _rootNodeId;
    /// <summary>
    /// Also the lock object for every read and merge of stored nodes.
    /// </summary>
    private readonly NodeStorage _storage = new NodeStorage();
    /// <summary>
    /// Null whenever no logic has been created or it has been disposed; UpdateDriver recreates it
    /// on the next call.
    /// </summary>
    private IChannelLogics _channelLogics;

    private ConfiguratorDriver _driver = new ConfiguratorDriver();
    private Guid? _objectFldId;
    private Guid? _templateId;

    #region Статистика

    private readonly DateTime _startTime = DateTime.UtcNow;
    /// <summary>
    /// Stays null until RegisterStatistic finds an EventCount property; the event handler adds to
    /// it only when it has a value.
    /// </summary>
    private long? _allEvents;
    /// <summary>
    /// Reset to zero on each timer tick, while _sessionCountEvents keeps growing for the whole
    /// lifetime.
    /// </summary>
    private long _intervalCountEvents;
    private long _sessionCountEvents;
    #endregion
    /// <summary>
    /// Hash of the last loaded base64 assembly string; Stop sets it to 0 so the next UpdateDriver
    /// counts any string as new and reloads.
    /// </summary>
    private int _driverHash;
    private Assembly _currentChannelAssembly;

    /// <summary>
    /// Latest value per property id, locked on itself.
    /// </summary>
    private readonly Dictionary<Guid, PropertyValue> _currentValues =
      new Dictionary<Guid, PropertyValue>();
    private readonly List<Guid> _subscribedVars = new List<Guid>();

    #region Guid-ы свойств узла источника данных
    /// <summary>
    /// Each id is filled by RegisterStatistic; while an id is null, its statistic is simply not
    /// produced.
    /// </summary>
    private Guid? _eventCountId;
    private Guid? _sourceCountId;
    private Guid? _networkVarCountId;
    private Guid? _usedNetworkVarCountId;
    private Guid? _averageRateEventId;
    private Guid? _rateEventId;
    private Guid? _channelNameId;
    private Guid? _isStartedPropId;
    private Guid? _channelLogicsPropId;
    private Guid? _statePropId;
    #endregion
    /// <summary>
    /// The timer handler reports state "0" when more than 10 seconds have passed since this time.
    /// </summary>
    private DateTime _lastUpdateTime = DateTime.MinValue;

    #region Кэш последних значений диагностических переменных
    /// <summary>
    /// Last value sent per property id, so SendStatistics passes on only new or changed values.
    /// </summary>
    private Dictionary<Guid, string> _lastStatisticsValue = new Dictionary<Guid, string>();
    #endregion

    public IChannelLogics ChannelLogics { get { return _channelLogics; } }

    /// <summary>
    /// id шаблона по которому создается объект поля
    /// </summary>
    public Guid? TemplateId { get { return _templateId; } }

    #endregion

    #region Методы

    public void ReadNetVarsList(Action<IEnumerable<NetworkVariableVer0>> callback)
    {
      ConfiguratorRotor.Instance.DoReadNetVars(callback);
    }

    /// <summary>
    /// Subscribes to the driver at construction; Dispose later disposes the driver.
    /// </summary>
    public ConfiguratorChannel()
    {
      _driver.ChannelChanged += _driver_ChannelChanged;
      _driver.SourcesChanged += _driver_SourcesChanged;
      _driver.StatisticsChanged += _driver_StatisticsChanged;
      _driver.VariablesChanged += _driver_VariablesChanged;
    }

    private void _driver_VariablesChanged(object sender, ValuesEventArgs e)
    {
    }

    private void _driver_StatisticsChanged(object sender, ValuesEventArgs e)
    {
    }

    private void _driver_SourcesChanged(object sender, NodesChangedEventArgs e)
    {
    }

    private void _driver_ChannelChanged(object sender, ChannelStateEventArgs e)
    {
    }

    /// <summary>
    /// Delegates to the driver and always returns true; NodesChanged also calls it when the root
    /// node has changed.
    /// </summary>
    public bool Initialize(NodeHierarchy prefNode)
    {
      _driver.Initialize(prefNode);
      return true;
		}
	
		/// <summary>
		/// Null or empty counts as started; only "false" in any letter case stops it, e.g. "False"
		/// gives false and "0" gives true.
		/// </summary>
		private bool CheckIsStartedProp(string value)
    {
      if (string.IsNullOrEmpty(value))
        return true;
      return value.ToLower() != "false";
    }

		private void Start(NodeHierarchy prefNode = null)
		{
			try
			{
				// Without a supplied hierarchy, one is rebuilt from all stored nodes under the
				// storage lock.
				if (prefNode == null)
				{
					lock (_storage)
					{
						prefNode = NodeHierarchy.CreateHierarchy(_storage.GetNodes(false, false), _rootNodeId);
					}
				}
				UpdateDriver(prefNode);
			}
			catch (Exception e)
			{
			}
		}

    private void Stop()
    {
      try
      {
        // Disposes the logic and clears the hash, so a later UpdateDriver loads the assembly
        // again.
        if (_channelLogics != null)
        {
          _channelLogics.Dispose();
          _channelLogics = null;
          _driverHash = 0;
        }
      }
      catch (Exception e)
      {
      }
    }
		#endregion

		/// <summary>
		/// Регистрирует в драйвере узлы источника данных, являющимися диагностическими свойствами
		/// </summary>
		/// <param name="prefNode"></param>
		private void RegisterStatistic(Node prefNode)
		{
			// Each lookup that does not yield a NodeProperty leaves the previously stored id
			// unchanged.
			var propSourceCount = prefNode.GetProperty(null, "SourceCount");
			var sourceCount = propSourceCount as NodeProperty;
			if (sourceCount != null)
				_sourceCountId = sourceCount.Id;

			var propNetVarCount = prefNode.GetProperty(null, "NetworkVarCount");
			var netVarCount = propNetVarCount as NodeProperty;
			if (netVarCount != null)
				_networkVarCountId = netVarCount.Id;

			var propUsedNetVarCount = prefNode.GetProperty(null, "UsedNetworkVarCount");
			var usedNetVarCount = propUsedNetVarCount as NodeProperty;
			if (usedNetVarCount != null)
				_usedNetworkVarCountId = usedNetVarCount.Id;

			var propEventCount = prefNode.GetProperty(null, "EventCount");
			var eventCount = propEventCount as NodeProperty;
			if (eventCount != null)
			{
				_eventCountId = eventCount.Id;
				long l;
				// Seeds the running total from the stored value, e.g. "125" gives 125; a null or
				// unparsable value starts it at 0 instead of leaving it null.
				if (eventCount.Value != null && long.TryParse(eventCount.Value.Value, out l))
					_allEvents = l;
				else
					_allEvents = 0;
			}

			var propRateEventCount = prefNode.GetProperty(null, "RateEvent");
			var rateEventCount = propRateEventCount as NodeProperty;
			if (rateEventCount != null)
				_rateEventId = rateEventCount.Id;

			var propChannelState = prefNode.GetProperty(null, "ChannelChanged");
			var channelState = propChannelState as NodeProperty;
			if (channelState != null)
				_statePropId = channelState.Id;

			var propRateAverageEvent = prefNode.GetProperty(null, "AverageRateEvent");
			var rateAvgEvent = propRateAverageEvent as NodeProperty;
			if (rateAvgEvent != null)
				_averageRateEventId = rateAvgEvent.Id;

			var propDriverChannelName = prefNode.GetProperty(null, "DriverName");
			var channelName = propDriverChannelName as NodeProperty;
			if (channelName != null)
				_channelNameId = channelName.Id;

			var propIsStarted = prefNode.GetProperty(null, "IsStarted");
			var isStarted = propIsStarted as NodeProperty;
			if (isStarted != null)
				_isStartedPropId = isStarted.Id;

			var propChannelLogics = prefNode.GetProperty(null, "ChannelLogics");
			var channelLogics = propChannelLogics as NodeProperty;
			if (channelLogics != null)
				_channelLogicsPropId = channelLogics.Id;
		}

		/// <summary>
		/// Регистрирует шаблоны для создания объекта
		/// </summary>
		/// <param name="templates"></param>
		public void RegisterTemplates(IEnumerable<NodeHierarchy> templates)
		{
			// Finds nothing while _templateId is unset.
			var tmp = templates.FirstOrDefault(t => _templateId.HasValue && t.Id == _templateId.Value);
		}

		private void NodeDescriptionsChanged(object sender, NodeDescriptionsChangedEventArgs e)
		{
      // Only entries of type NodeAdded are merged.
      AddAndSubscribe(e.Data.Where(d => d.NodeChangeType == "NodeAdded"));
		}

		/// <summary>
		/// Добавляет новые узлы в хранилище
		/// </summary>
    private void AddAndSubscribe(IEnumerable<NodeDescriptionChange> newItems)
    {
      lock (_storage)
      {
        if (!_storage.MergeChanges(newItems)) return;
				_storage.GetLastAdded();
      }
    }

		/// <summary>
		/// Добавляет в хранилище новые или удаляет из хранилища удаленные узлы 
		/// </summary>
		private void NodesChanged(object sender, NodesChangedEventArgs e)
		{
			var data = e.Data;
			// An empty batch returns before the storage lock is taken.
			if (!data.Any()) return;
      lock (_storage)
      {
        if (!_storage.MergeChanges(data)) return;
        var removedNodes = _storage.GetLastRemoved();

        // Properties of removed nodes are evicted from the value cache, so stale values of deleted
        // nodes are not kept.
        lock (_currentValues) { removedNodes.SelectMany(n => n.Properties).ToList().ForEach(p => _currentValues.Remove(p.Id));} 

        var allNodes = _storage.GetNodes(false, false);
        // Re-initialisation needs the root still present and a non-empty last change recorded for
        // it.
        if (allNodes.Any(n => n.Id == _rootNodeId) &&
            !string.IsNullOrEmpty(_storage.GetLastChange(_rootNodeId)))
        {
            Initialize(NodeHierarchy.CreateHierarchy(allNodes, _rootNodeId));
        }
				// Counts all properties of nodes tagged NetworkVariables, e.g. two such nodes with
				// 3 and 5 properties give 8; connections are nodes tagged ChannelAddresser.
				var allNetVars = (uint)allNodes.Where(n => n.HasTag("NetworkVariables")).SelectMany(nvs => nvs.Properties).Count();
				var allConnections = (uint)allNodes.Count(n => n.HasTag("ChannelAddresser"));
				UpdateStatistic(allConnections, allNetVars, null);

        if (_channelLogics != null)
        {
					if (allNodes != null && allNodes.Length > 0)
					{
						try
						{
							// The logic receives clones rather than the stored node objects; its
							// exceptions are swallowed so the merge still completes.
							_channelLogics.SetSources(NodeHierarchy.CreateHierarchy(allNodes.Select(n => (n.Clone() as Node)), _rootNodeId));
						}
						catch (Exception e1)
						{
						}
					}
        }

        // Nodes added by this merge are read after all other processing.
        var addedNodes = _storage.GetLastAdded();
        CreateLinkedObject(addedNodes.ToArray());
      }
		}

		private void CreateLinkedObject(Node[] nodes)
		{
			// Linked objects need both an object folder and a template id.
			if (nodes == null || !_objectFldId.HasValue || !_templateId.HasValue)
				return;

			// Only direct children of the root become hierarchies, each built from the nodes of
			// this batch alone.
			var addedItems = nodes.Where(n => n.ParentId == _rootNodeId).Select(n => NodeHierarchy.CreateHierarchy(nodes, n.Id)).ToList();
			if (!addedItems.Any())
				return;

			var changes = new List<NodeChange>();
			foreach (var hierarchy in addedItems)
			{
				var objName = "Объект для " + hierarchy.Node.DisplayName;
			}
			if (!changes.Any())
				return;
		}

		/// <summary>
		/// Maps each FbLegTemplate property id of the template's TaskGroup to the id of the source
		/// property whose DisplayName is among its NetVarsNames.
		/// </summary>
		private static Dictionary<Guid, Guid> GetAliases(NodeHierarchy objTemplate, Node channelSource)
		{
			var aliases = new Dictionary<Guid, Guid>();
			if (objTemplate == null || channelSource == null)
				return aliases;

			var taskGroup = objTemplate.FindNodeHierarchy("TaskGroup");
			if (taskGroup == null)
				return aliases;

			foreach (var group in taskGroup.Items)
			{
				foreach (var template in group.Node.Properties.Where(p => p.HasTag("FbLegTemplate")))
				{
					var names = template.GetAttrValue("NetVarsNames", null as string);
					if (string.IsNullOrEmpty(names))
						continue;
					// Names are separated by ';' and trimmed, e.g. "Temp; Press" matches a
					// property named "Temp" or "Press"; the first matching source property wins.
					string[] namesArr = names.Split(';');
					if (namesArr.Length == 0) namesArr = new[] { names };

					for (var i = 0; i < namesArr.Length; i++) namesArr[i] = namesArr[i].Trim();
					var src = channelSource.Properties.FirstOrDefault(p => namesArr.Contains(p.DisplayName));
					if (src == null)
						continue;
					// Dictionary.Add throws if the same template id is met twice.
					aliases.Add(template.Id, src.Id);
				}
			}

			return aliases;
		}

		private void RegisterObjFld(NodeChange[] changes)
		{
			// A deleted folder is forgotten first, so one batch that deletes the folder and adds a
			// new Unsorted node switches to the new one.
			if (_objectFldId.HasValue && changes.Any(c => c.NodeChangeType == "NodeDeleted" && c.NodeId == _objectFldId.Value))
				_objectFldId = null;
			if (!_objectFldId.HasValue)
			{
				var fld = changes.FirstOrDefault(c => c.Node != null && c.Node.HasTag("Unsorted"));
				if (fld != null)
					_objectFldId = fld.Node.Id;
			}
		}

		#region Диагностические данные
		private void SendStatistics(IEnumerable<PropertyValue> statistics)
		{
			var newData = new List<PropertyValue>();
			foreach (var statistic in statistics)
			{
				string value;
				// Values are compared as strings; any text difference counts as a change.
				if (_lastStatisticsValue.TryGetValue(statistic.PropertyId, out value))
				{
					if (value != statistic.Value)
						newData.Add(statistic);
				}
				else
					newData.Add(statistic);
			}

			// The cache is updated only with values that passed the filter.
			if (newData.Any())
				newData.ForEach(p =>
				{
					_lastStatisticsValue.AddOrUpdate(p.PropertyId, p.Value);
				});
		}

		private void StatisticTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Divides by 60, e.g. 300 events give 5; it is a per-second rate when ticks are 60
			// seconds apart.
			var rateEvent = _intervalCountEvents / 60d;
			_intervalCountEvents = 0;

			var timeSpent = DateTime.UtcNow - _startTime;
			// Average over the whole lifetime, e.g. 1200 events in 600 seconds give 2.
			var currentEventRate = _sessionCountEvents / timeSpent.TotalSeconds;
			var statistic = new List<PropertyValue>();

			if (_averageRateEventId.HasValue)
				statistic.Add(new PropertyValue(currentEventRate.ToString("0.##"), _averageRateEventId.Value));

			if (_rateEventId.HasValue)
				statistic.Add(new PropertyValue(rateEvent.ToString("0.##"), _rateEventId.Value));

			if (_eventCountId.HasValue)
				statistic.Add(new PropertyValue(_allEvents.ToString(), _eventCountId.Value));

			// Если давно не было событий (10 сек), то меняем рабочее состояние
			if ((DateTime.UtcNow - _lastUpdateTime).TotalSeconds > 10 && _statePropId.HasValue)
			{
				var state = 0.ToString();
				statistic.Add(new PropertyValue(state, _statePropId.Value));
			}
			SendStatistics(statistic);
		}

    /// <summary>
    /// Adds an entry only when both the property id and its count are present; a null count leaves
    /// that statistic out.
    /// </summary>
    private void UpdateStatistic(uint? srcCount, uint? netVarsCount, uint? usedNetVarsCount)
    {
      var stats = new List<PropertyValue>();
      if (_sourceCountId.HasValue && srcCount.HasValue)
        stats.Add(new PropertyValue(srcCount.Value, _sourceCountId.Value));
      if (_networkVarCountId.HasValue && netVarsCount.HasValue)
        stats.Add(new PropertyValue(netVarsCount.Value, _networkVarCountId.Value));
      if (_usedNetworkVarCountId.HasValue && usedNetVarsCount.HasValue)
        stats.Add(new PropertyValue(usedNetVarsCount.Value, _usedNetworkVarCountId.Value));
    }
    #endregion

		private void UpdateDriver(NodeHierarchy prefNode)
		{
				// The logic assembly is found by the ChannelLogics tag; when it is missing or has
				// no value, an existing logic is kept and no logic is created.
				var driverProp = prefNode.Node.Properties.FirstOrDefault(p => p.HasTag("ChannelLogics"));
				if (driverProp == null || driverProp.Value == null)
				{
					if (_channelLogics == null)
						return;
				}
				var dllBase64 = driverProp == null ? null : driverProp.GetValue();
				if (string.IsNullOrEmpty(dllBase64))
					return;

				// Only compared within this process to spot a changed assembly string.
				var hash = dllBase64.GetHashCode();
				var newHash = _driverHash != hash;
				if (newHash || _channelLogics == null)
				{
					// A failed load returns early, keeping the old logic and old hash; with an
					// unchanged hash and no logic, the already loaded assembly is reused.
					if (newHash && !TryLoadAssembly(dllBase64)) return;
					_driverHash = hash;
					// The old logic is disposed before the new one is created; if creation throws,
					// _channelLogics stays null and the next call retries.
					DisposeChannelLogics();
					try
					{
						CreateNewChannelLogics();
					}
					catch (Exception e1)
					{
					}
				}

				try
				{
					if (_channelLogics != null)
					{
						// Runs on every call, even when the logic was not replaced.
						_channelLogics.Initialize(prefNode);
					}
				}
				catch (Exception e1)
				{
				}
		}

		private void CreateNewChannelLogics()
		{
			try
			{
        // A failure here is caught, and the null check below turns it into an exception that
        // UpdateDriver catches.
        _channelLogics = AssemblyHelper.GetObject<IChannelLogics>(_currentChannelAssembly);
			}
			catch (Exception e)
			{
			}
			if (_channelLogics == null)
				throw new Exception("Не удалось создать экземпляр логики канала");

			// These subscriptions are removed in DisposeChannelLogics before the logic is
			// disposed.
			_channelLogics.VariablesChanged += _transactor_VariablesChanged;
			_channelLogics.StatisticsChanged += _transactor_StatisticsChanged;
			_channelLogics.SourcesChanged += _transactor_SettingsChanged;
		}

		private void DisposeChannelLogics()
		{
			if (_channelLogics == null)
				return;
			_channelLogics.VariablesChanged -= _transactor_VariablesChanged;
			_channelLogics.StatisticsChanged -= _transactor_StatisticsChanged;
			_channelLogics.SourcesChanged -= _transactor_SettingsChanged;

			_channelLogics.Dispose();
			_channelLogics = null;
		}

		private bool TryLoadAssembly(string dllBase64)
		{
			try
			{
				_currentChannelAssembly = AssemblyHelper.LoadAssembly(dllBase64);
			}
			catch (Exception e)
			{
				return false;
			}
			if (_currentChannelAssembly == null)
				return false;
			return true;
		}

		private void _transactor_SettingsChanged(object sender, NodesChangedEventArgs e)
		{
			// Values of deleted nodes and of changes without a node are not cached.
			if (e.Data == null || !e.Data.Any()) return;

      RequestCreateSources(e.Data);

      lock (_currentValues)
      {
        foreach (var change in e.Data)
        {
          if (change.NodeChangeType == "NodeDeleted" || change.Node == null)
            continue;

          var node = change.Node;
          foreach (var prop in node.Properties)
          {
            if (prop.Value != null)
              _currentValues.AddOrUpdate(prop.Id, prop.Value);
          }
        }
      }
		}
   /// <summary>
   /// Отправляем запрос на создание источников данных
   /// </summary>
   /// <param name="sources"></param>
    private void RequestCreateSources(NodeChange[] sources)
    {
      var changes = new List<NodeChange>();

      // Parentless nodes in the changes are given the root as parent.
      changes.AddRange(UpdateChanges(sources, _rootNodeId));
    }
		
		private void _transactor_StatisticsChanged(object sender, ValuesEventArgs e)
		{
		}

    private static IEnumerable<NodeChange> UpdateChanges(IEnumerable<NodeChange> changes, Guid? fldId)
    {
      var changesResult = new List<NodeChange>();
      if (changes == null) return changesResult;
      foreach (var ch in changes)
      {
        if (ch.Node != null)
        {
          var node = ch.Node;
          // Nodes are changed in place; the root node itself is never made its own parent.
          if (!node.ParentId.HasValue)
            if (node.Id != fldId) node.ParentId = fldId;
        }
        changesResult.Add(ch);
      }
      return changesResult;
    }

		private void _transactor_VariablesChanged(object sender, ValuesEventArgs e)
		{
			if (e == null || e.PropertyValues == null || !e.PropertyValues.Any())
				return;
			// The batch size is added to the interval, session and, when set, total counters read
			// by the timer handler.
			var count = e.PropertyValues.Count();
			_intervalCountEvents += count;
			if (_allEvents.HasValue)
				_allEvents += count;
			_sessionCountEvents += count;

      _storage.MergeDataChanges(e.PropertyValues);
      // When a batch repeats a property id, the last value in the batch wins.
      lock (_currentValues) { e.PropertyValues.ToList().ForEach(c => _currentValues.AddOrUpdate(c.PropertyId, c)); }
		}

		#region IDisposable Members

		/// <summary>
		/// The driver is disposed first, then the channel logic is unsubscribed and disposed.
		/// </summary>
		public void Dispose()
		{
			if (_driver != null)
				_driver.Dispose();
			DisposeChannelLogics();
		}

		#endregion
	}
}
