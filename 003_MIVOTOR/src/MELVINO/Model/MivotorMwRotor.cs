/*
 * Drives the polling of M12 controllers. Each time a command finishes, its answer is handed on and
 * the next command to send is chosen. DoSetSources builds controllers from a settings tree and
 * keeps them in _controllers. DoSetSubscription fills the inherited Queue with the subscribed
 * network variables, and DoGetNextQueueCommand packs them into read commands that fit each
 * controller's data length limit. DoSendQuery either issues a broadcast time sync or alternates
 * between Queue and _firstOrderedCommands. Other helpers build nodes for newly registered
 * controllers, record their routes and merge freshly read variable descriptions into the stored
 * ones.
 */
using Configurator.Model.M12;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver.Stat;
using MIVOTOR.Model;
using MIVOTOR.Model.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Data;
namespace MELVINO.Model
{
/// <summary>
/// Стратегия работы с контроллерами М12 по Modbus.
/// </summary>
    public partial class MivotorMwRotor<TMivotorMwCommand,IChannelData> : TypedRotor<TMivotorMwCommand, MivotorMwNetVar<IChannelData>, M12Controller<IChannelData>,IChannelData>
        where TMivotorMwCommand : MivotorMwTaskBase<IChannelData>, new()
        where IChannelData : class, IChannelDataBase,new()
    {
        /// <summary>
        /// Default data-field length written into a new controller's settings node. DoSetSources
        /// falls back to 20, not this value, when a node has no MaxDataLen.
        /// </summary>
        protected const byte _defaltCmdDataLen = 15;
        /// <summary>
        /// Default retry count, used both for new controller nodes and as the fallback in
        /// DoSetSources.
        /// </summary>
        protected const ushort _defaultRetries = 3;
        private List<M12Controller<IChannelData>> _controllers = new List<M12Controller<IChannelData>>();
        /// <summary>
        /// DoSendQuery compares the current time against this; starting at MinValue makes the
        /// elapsed-time condition true on the first pass.
        /// </summary>
        private DateTime _lastSyncCommandTime = DateTime.MinValue;
        /// <summary>
        /// Second source of commands, served by DoSendQuery in turns with the inherited Queue.
        /// </summary>
        private TaskCache<IChannelData> _firstOrderedCommands = new TaskCache<IChannelData>();
        /// <summary>
        /// Holds settings node ids; DoSetSources removes a controller's id once its network
        /// variables have been loaded.
        /// </summary>
        private List<Guid> _pendingChanges = new List<Guid>();
        /// <summary>
        /// True means the last command came from _firstOrderedCommands, so Queue gets the next
        /// turn.
        /// </summary>
        private bool _wasImmediateCommand = false;
        /// <summary>
        /// One second; its millisecond count becomes the Timeout value of new controller nodes.
        /// </summary>
        protected readonly TimeSpan _defaultTimeout = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Ids of subscribed network variables; MergeProperties uses them to decide whether an
        /// outdated variable points to its replacement.
        /// </summary>
        private IEnumerable<Guid> SubscribedNetVars = new List<Guid>();
        private DateTime _lastSuccessCheckPass = DateTime.MinValue;


        #region Реализация AbstractRotor



        /// <summary>
        /// The finished command, or null when none has finished, is processed first, so any state
        /// its answer updates is current before the next command is chosen.
        /// </summary>
        protected override TMivotorMwCommand DoGetCurrentTask(TMivotorMwCommand finishedCommand)
        {
            if (finishedCommand != null)
                DoReceiveAnswer(finishedCommand);

            // At the Metrix debug level, statistics are published for the finished command.
            if (_lastDebugLevel == MinoVel.Infrastructure.Driver.Stat.DebugLevels.Metrix)
                FireStatValues(finishedCommand, DebugProp,"somedebug");

            return DoSendQuery();
        }

        #region Вычисление команды которую нужно отправить.
        /// <summary>
        /// A broadcast sync is chosen when the current second is between 6 and 54 and more than 239
        /// seconds (four minutes minus one) have passed since _lastSyncCommandTime. Otherwise the
        /// command comes from one of the two alternating sources.
        /// </summary>
        protected virtual TMivotorMwCommand DoSendQuery()
        {
            var now = DateTime.Now;
            var ts = now - _lastSyncCommandTime;

            // Example: at 12:00:30 with the last sync at 11:55:00, ts is 330 s, above 239, and
            // second 30 is inside the window, so a sync task is returned. At 12:00:03 the same gap
            // gives no sync.
            if (now.Second > 5 // первые пять секунд - фоновый опрос 
                && now.Second < 55// последние пять секунд - фоновый опрос 
                    && Math.Abs(ts.TotalSeconds) > (60d * 4d - 1))
                return GetSyncTask();
            else
            {
                // Second 44 is the only integer second between 43 and 45; during it, each
                // controller allowed to read network variables is checked. The lock keeps
                // DoSetSources from altering the list during the loop.
                lock (_controllers)
                    if (((DateTime.Now.Minute % 1) == 0) && (DateTime.Now.Second > 43 && DateTime.Now.Second < 45))
                    {
                        foreach (var c in _controllers.Where(ctrl => ctrl.AllowReadNetVars))
                            CheckControllerNetVars(c);
                    }

                MivotorMwTaskBase<IChannelData> mwCmd = null;
                
                // When the last pick came from _firstOrderedCommands, Queue gets this turn, and
                // the flag is cleared so the next call goes back to _firstOrderedCommands.
                if (_wasImmediateCommand == true)
                {
                    mwCmd = GetNextQueueCommand() as MivotorMwTaskBase<IChannelData>;
                    _wasImmediateCommand = false;
                }// если отложенных нет - выполняем команду из очереди:
                // Reached when it was not Queue's turn or Queue gave nothing. With both sources
                // busy, calls alternate ordered, queue, ordered; with Queue empty, every call
                // takes from _firstOrderedCommands.
                if (mwCmd == null)
                {
                    mwCmd = _firstOrderedCommands.NextTask() as TMivotorMwCommand;
                    _wasImmediateCommand = true;
                }

                // The as-cast yields null when neither source produced a command of the rotor's
                // type, meaning there is nothing to send on this pass.
                return mwCmd as TMivotorMwCommand;
            }
        }// DoSendQuery

        /// <summary>
        /// Builds a broadcast time-sync write with the Empty controller, one attempt, a zero
        /// timeout and no awaited answer; SyncTimeInfo gets no fields here.
        /// </summary>
        private static TMivotorMwCommand GetSyncTask()
        {
            return new TMivotorMwCommand
            {
                Controller = M12Controller<IChannelData>.Empty,
                Error = null,
                Id = Guid.NewGuid(),
                Instruction = EMivotorMwInstruction.WriteNvValues,
                Retries = 1,
                TaskData = new SyncTimeInfo
                {
                },
                TaskType = EMivotorMwTaskType.SyncTime,
                Timeout = new TimeSpan(),
                NeedAnswer = false,
                IsBroadcast = true
            };
        }
        #endregion

        #region Набор команд для чтения изменившихся сетевых переменных одного контроллера.
        /// <summary>
        /// Packs t and further queued variables of the same controller into one ReadNvValues
        /// command. The length starts at 1 for the index byte plus t's size; each extra variable
        /// costs its size plus 2. Example: with a limit of 15 and t taking 4 bytes, the total is 5;
        /// a 2-byte variable adds 4, giving 9; a 4-byte one adds 6, giving 15; anything after that
        /// stops the scan.
        /// </summary>
        protected override TMivotorMwCommand DoGetNextQueueCommand(MivotorMwNetVar<IChannelData> t)
        {
            var cmdDataLenth = 1; // Первый байт поля данных это индекс переменной.
            // Сразу добавляем в список команд переменную, с которой пришло сообщение.
            int netVarsNum = 1;
            int lengthNetVar =1;
            var cmdData = new List<MivotorMwNetVar<IChannelData>> { t };
            cmdDataLenth += TypeTools.GetTypeLength(t.DataType) * t.ArrayLength;// Изменения опишем притом, что для 8-ми битовых типов тоже выделяется 2 байта.
            // The limit is the controller's MaxCmdDataLen, taken from its settings node.
            var lengthControler = t.Controller.MaxCmdDataLen;
            // Основной цикл. Просматриваем всю очередь и формируем тело команды.
            lock (Queue)
                for (lengthNetVar = 1; cmdDataLenth <= lengthControler && netVarsNum < Queue.Count; netVarsNum += lengthNetVar)
                {
                    // Variables of other controllers are passed over and stay in Queue for their
                    // own commands.
                    if (Queue[netVarsNum].Controller == t.Controller)
                    {
                        var netVarLength = TypeTools.GetTypeLength(Queue[netVarsNum].DataType) * Queue[netVarsNum].ArrayLength + 2;
                        // A break rather than skipping means smaller variables further on are not
                        // tried, so queue order is preserved.
                        if (cmdDataLenth + netVarLength > lengthControler) break;
                        cmdData.Add(Queue[netVarsNum]);
                        cmdDataLenth += netVarLength;
                    }
                }
            // Формируем команду. 
            return new TMivotorMwCommand
            {
                TaskData = new ChangedVarsInfo<IChannelData> { NetVars = cmdData },
                Retries = t.Controller.Retries,
                Timeout = t.Controller.Timeout,
                Controller = t.Controller,
                Instruction = EMivotorMwInstruction.ReadNvValues,
                TaskType = EMivotorMwTaskType.ReadValues,
            };
        }
        #endregion

        #region Слияние списка переменных контроллера (хранимых в Preferences) 
        //   считанным в процессе работы

        private IEnumerable<NodeProperty> MergeProperties(IEnumerable<NodeProperty> existProps, IEnumerable<NodeProperty> newProps)
        {
            // With nothing stored yet, the new list is returned unchanged.
            if (existProps == null || !existProps.Any()) return newProps;

            var result = existProps.ToList();
            foreach (var np in newProps)
            {
                // Stored and new variables are paired by their NetVarIndex attribute strings; a
                // new variable with no partner is appended.
                var ep = result.FirstOrDefault(p => p.GetAttrValue("NetVarIndex", (string)null) == np.GetAttrValue("NetVarIndex", (string)null));

                if (ep == null)
                {
                    result.Add(np);
                    continue;
                }
                // Same index and equivalent type data: the stored variable stays and the new one
                // is dropped.
                if (IsNetVarsEquivalent(ep, np)) continue;


                // Otherwise both are kept: the new description is appended and the old one is
                // marked below.
                result.Add(np);

                if (SubscribedNetVars != null
                    && SubscribedNetVars.Any() // Если никого не интересует - то и делать ничего не нужно
                    && SubscribedNetVars.Contains(ep.Id))
                {
                    // A subscribed old variable gets a link to its replacement, a prefixed name
                    // and a copied value marked Bad | JustCreated. Without a new value, null is
                    // stored with the current UTC time.
                    ep.TrySetAttrValue("NewNetVarInstance", np.Id);

                    ep.DisplayName = "!!!Устарело_" + ep.DisplayName;

                    if (np.Value != null)
                        ep.Value = new PropertyValue(EntityHelper.GetValue(np), np.Value.CreationTime, Quality.Bad | Quality.JustCreated);
                    else
                        ep.Value = new PropertyValue(null, DateTime.UtcNow, Quality.Bad | Quality.JustCreated);
                }// Если нам об этой переменной известно - то заменяем старую новой. 
                else
                {
                    // An unsubscribed old variable is only renamed.
                    ep.DisplayName = "!!!Должно_было_быть_удалено_" + ep.DisplayName;
                }// В противном случае - переименовывем старую - она должна быть удалена.
            }// foreach (var np)

            return result;
        }

        private bool IsNetVarsEquivalent(NodeProperty ep, NodeProperty np)
        {
            // Compares DataType and the Type, ArraySize, StateFlags and ValueType attributes;
            // names and defaults are not compared, so a rename alone does not count as a change.
            return ep.DataType == np.DataType &&
                np.GetAttrValue("Type", (string)null) == ep.GetAttrValue("Type", (string)null) &&
                np.GetAttrValue("ArraySize", (string)null) == ep.GetAttrValue("ArraySize", (string)null) &&
                np.GetAttrValue("StateFlags", (string)null) == ep.GetAttrValue("StateFlags", (string)null) &&
                np.GetAttrValue("ValueType", (string)null) == ep.GetAttrValue("ValueType", (string)null);
        }
        #endregion

        /// <summary>
        /// Runs only when the request carries at least one retranslator. The Route child node is
        /// created when missing, and the change is reported as NodeAdded, or NodeEdited when the
        /// node already existed.
        /// </summary>
        private void TryAddControllerRoutes(RegisterRequest info, NodeHierarchy ctrlNode, List<NodeChange> changes)
        {
            if (info.Route != null
                && info.Route.Retranslators != null
                && info.Route.Retranslators.Any())
            {
                var tag = "NodeEdited";
                var routeNode = ctrlNode.FindNode("Route");

                if (routeNode == null)
                {
                    routeNode = new Node
                    {
                        Id = Guid.NewGuid(),
                        DisplayName = "Маршруты",
                        Tags = new[] { (Tag)"Route" },
                        ParentId = ctrlNode.Id
                    };
                    tag = "NodeAdded";
                }

                // Each hop becomes address:mark and hops are joined by '>'; for example, 3 over
                // COM0 then 7 over Gprs gives "3:0>7:G".
                var route = string.Join(">", info.Route.Retranslators.Select(rtr => rtr.address + ":" + GetRetranslationKindStringMark(rtr.retranslationKind)));

                // Stored routes are compared after trimming '>' from both ends; a known route adds
                // no property and records no change.
                if (!routeNode.Properties.Any(p => p.GetValue().Trim('>') == route))
                {
                    routeNode.Properties = routeNode.Properties.Concat(new[] {
                    new NodeProperty {
                        DataType = "String",
                        DisplayName = "Маршрут " + DateTime.Now.ToString(),
                        Id = Guid.NewGuid(),
                        Value = route,
                        SourceId =routeNode.Id
                    }});
                    changes.Add(new NodeChange { Node = routeNode, NodeChangeType = tag });
                }
            }
        }
        #region Создание ветви для нового контроллера.
        /// <summary>
        /// Builds the settings node for a newly registered controller, named by its two MACs in
        /// hex. Its tags match the properties DoSetSources reads back.
        /// </summary>
        private Node GetNewControllerNode(RegisterRequest info, ushort adr)
        {
            return new Node
            {
                Id = Guid.NewGuid(),
                DisplayName = "Мега12 (" + StringBuffConverter.ToHexStr(info.Mac1, "") + " " + StringBuffConverter.ToHexStr(info.Mac2, "") + ")",
                Tags = new[] { (Tag)"ChannelAddresser" },
                Properties =
                new[] {
                    new NodeProperty
                    {
                        // Address is the value DoSetSources reads through the Address tag; adr is
                        // supplied by the caller.
                        DataType="UInt16",
                        DisplayName="Адрес",
                        Id=Guid.NewGuid(),
                        Tags = new[]{ (Tag)"Address"},
                        Value=adr.ToString()
                    },
                    new NodeProperty
                    {
                        DataType="Byte",
                        DisplayName="Максимальная длина поля данных команды",
                        Id=Guid.NewGuid(),
                        Tags = new[]{(Tag)"MaxDataLen"},
                        Value=_defaltCmdDataLen.ToString()
                    },
                    new NodeProperty
                    {
                        DataType="UInt32",
                        DisplayName="Таймаут",
                        Id=Guid.NewGuid(),
                        Tags = new[]{(Tag)"Timeout"},
                        Value=_defaultTimeout.TotalMilliseconds.ToString()
                    },
                    new NodeProperty
                    {
                        DataType="UInt16",
                        DisplayName="Количество повторов",
                        Id=Guid.NewGuid(),
                        Tags = new[]{(Tag)"Retries"},
                        Value=_defaultRetries.ToString()
                    },
                    new NodeProperty
                    {
                        DataType = "String",
                        DisplayName = "Mac1",
                        Id = Guid.NewGuid(),
                        Tags = new[]{(Tag)"Mac1"},
                        Value = StringBuffConverter.ToHexStr(info.Mac1,"")
                    },
                    new NodeProperty
                    {
                        DataType = "String",
                        DisplayName = "Mac2",
                        Id = Guid.NewGuid(),
                        Tags = new[]{(Tag)"Mac2"},
                        Value = StringBuffConverter.ToHexStr(info.Mac2,"")
                    },
                    new NodeProperty
                    {
                        DataType="UInt16",
                        DisplayName="CRC сетевых переменных",
                        Id=Guid.NewGuid(),
                        Tags = new[]{(Tag)"NvCRC"},
                        Value=info.NvCrc.ToString()
                    },

                }
            };
        }
        #endregion

        #region Обработка запроса на регистрацию
        /// <summary>
        /// Removes duplicate registration requests according to RegisterRequest.Comparer, keeping
        /// the first of each, in original order.
        /// </summary>
        private List<RegisterRequest> DoDistinctRequests(IEnumerable<RegisterRequest> rtask)
        {
            return rtask.Distinct(RegisterRequest.Comparer).ToList();
        }

        /// <summary>
        /// One-character marks used in route strings; an unlisted kind gives an empty mark, leaving
        /// only "address:".
        /// </summary>
        private string GetRetranslationKindStringMark(RetranslatorKind kind)
        {
            switch (kind)
            {
                case RetranslatorKind.COM0: return "0";
                case RetranslatorKind.COM1: return "1";
                case RetranslatorKind.COMExt: return "X";
                case RetranslatorKind.Etnernet: return "E";
                case RetranslatorKind.FarRadio: return "F";
                case RetranslatorKind.Gprs: return "G";
                case RetranslatorKind.IntBus: return "I";
                case RetranslatorKind.Line: return "L";
                case RetranslatorKind.NearRadio: return "N";
                case RetranslatorKind.Sms: return "S";
                default: return "";
            }
        }
        #endregion

        /// <summary>
        /// Выдаёт первый свободный адрес
        /// </summary>
        /// <returns></returns>
        protected ushort GetFreeAddress()
        {
            // Linear search upward from 1; with addresses 1, 2 and 4 busy, it returns 3.
            var busyAddresses = _controllers.Select(c => c.Address).ToList();
            ushort freeAddress = 1;

            while (busyAddresses.Contains(freeAddress))
                freeAddress++;

            return freeAddress;
        }

        private NodeProperty CreateNodeProperty(byte[] nvBytes)
        {
            // Parses a variable description starting at offset 0; on a null result, no property is
            // created and null is returned.
            var nv = NetworkVariableVer0.FromBytes(nvBytes, 0);
            if (nv != null)
            {
                var prop = new NodeProperty
                {
                    DisplayName = nv.FullName,
                    Value = nv.DefaultValue,
                    Id = Guid.NewGuid(),
                    DataType = nv.GetTypeCodeString()
                };

                // These attributes are the values MergeProperties and IsNetVarsEquivalent later
                // match and compare.
                prop.TrySetAttrValue("NetVarIndex", nv.Index);
                prop.TrySetAttrValue("Type", nv.GetTypeCodeString());
                prop.TrySetAttrValue("IntName", nv.IntName);
                prop.TrySetAttrValue("DefaultValue", nv.DefaultValue);
                prop.TrySetAttrValue("ArraySize", nv.ArraySize);
                prop.TrySetAttrValue("StateFlags", nv.StateFlags);
                prop.TrySetAttrValue("ValueType", nv.ValueType);
                return prop;
            }
            return null;
        }
        /// <summary>
        /// The only setting read is CheckNetVarsPeriod, in minutes, applied to all controllers
        /// through a static. A missing, non-numeric or non-positive value leaves the period
        /// unchanged. A hierarchy without a node throws ArgumentException.
        /// </summary>
        protected override void DoInitialize(MinoVel.Infrastructure.Common.NodeHierarchy prefererences)
        {
            var node = prefererences.Node;

            if (node == null) throw new ArgumentException();
            var checkNetVarsPeriodNode = prefererences.Node.Properties.FirstOrDefault(p => p.HasTag("CheckNetVarsPeriod"));
            int checkNetVarsPeriod = -1;
            if (checkNetVarsPeriodNode != null && checkNetVarsPeriodNode.HasValue() &&
                int.TryParse(checkNetVarsPeriodNode.GetValue(), out checkNetVarsPeriod) && checkNetVarsPeriod > 0)
                M12Controller<IChannelData>.ControllerCheckNetVarsPeriod = TimeSpan.FromMinutes(checkNetVarsPeriod);


        }

        protected override IEnumerable<NodeChange> DoSetSources(NodeHierarchy srcBranch)
        {
            var changes = new List<NodeChange>();
            // A null branch returns null, not an empty list.
            if (srcBranch == null)
                return null;
            var eniter = srcBranch.ToList(null);

            // Every child tagged ChannelAddresser is a controller; the returned changes collect
            // the properties each one needs added.
            var ctrls = srcBranch.Items
                .Where(n => EntityHelper.HasTag(n.Node, "ChannelAddresser"))
                .ToList();

            foreach (var c in ctrls)
            {
                // Fallbacks per setting: address 0, data length 20, timeout 500 ms, retries 3,
                // port 502, no wait period, reading of network variables allowed.
                ushort adr = c.Node.GetPropVal<ushort>("Address", ushort.Parse, 0);
                byte maxCmdBytes = c.Node.GetPropVal<byte>("MaxDataLen", byte.Parse, 20);
                var timeOutMs = c.Node.GetPropVal<ushort>("Timeout", ushort.Parse, 500);
                var timeout = TimeSpan.FromMilliseconds(timeOutMs);
                var retriers = c.Node.GetPropVal<byte>("Retries", byte.Parse, (byte)_defaultRetries);
                ProtocolType ipProtocol = c.Node.GetPropVal<ProtocolType>("IPProtocol", (s) => (ProtocolType)Enum.Parse(typeof(ProtocolType), s), ProtocolType.IP);
                SocketType socketType = c.Node.GetPropVal<SocketType>("IPsocket", (s) => (SocketType)Enum.Parse(typeof(SocketType), s), SocketType.Stream);
                IPAddress ipAddres = c.Node.GetPropVal("IPAddress", IPAddress.Parse, IPAddress.None);
                ushort port = c.Node.GetPropVal<ushort>("IPport", ushort.Parse, 502);
                int waitPeriod = c.Node.GetPropVal<int>("WaitPeriod", int.Parse, 0);
                bool allowReadNetVars = c.Node.GetPropVal("AllowReadNetVars", bool.Parse, true);

                M12Controller<IChannelData> ctrl;
                lock (_controllers)
                {
                    // Controllers are matched by settings node id. A match keeps its runtime state
                    // and only takes the new settings; a new one gets routes parsed from its Route
                    // node, with unparsable ones dropped.
                    ctrl = _controllers.SingleOrDefault(ccc => ccc.Settings.Id == c.Id);

                    if (ctrl == null)
                    {
                        var r = c.FindNode("Route");
                        var rts = r != null ?
                            r.Properties.Select(n => Route.CreateRoute(n.Value.Value)).Where(rt => rt != null).ToArray() :
                            null;
                        _controllers.Add(ctrl = new M12Controller<IChannelData>(c.Id, adr, maxCmdBytes, timeout, retriers, srcBranch, c, rts));
                        if (waitPeriod != 0)
                            ctrl.WaitPeriod = TimeSpan.FromMilliseconds(waitPeriod);
                    }
                    else
                        ctrl.Settings = c;
                }
                // Reset on every pass and re-read from settings, so a changed AllowReadNetVars
                // takes effect without recreating the controller.
                ctrl.IsQueryNetVars = false;
                ctrl.AllowReadNetVars = allowReadNetVars;
                var netVarsNode = c.FindNode("NetworkVariables");
                changes.AddRange(ctrl.CreateNecessaryProps(c.Node, netVarsNode));      // Если контроллер только что добавлен - нужно добавить все связанные 
                // с ним свойства
                if (netVarsNode != null && netVarsNode.Properties != null)
                {
                    // Each stored property becomes a runtime variable bound to this controller;
                    // changes are reported through SendChangedProperty.
                    var netVars = netVarsNode.Properties.Select(p => new MivotorMwNetVar<IChannelData>(p) { Controller = ctrl })
                        .ToList();
                    ctrl.SetNetVars(
                        netVars,
                        (s) => SendChangedProperty(s));

                    lock (_pendingChanges)
                        _pendingChanges.Remove(ctrl.Settings.Id);


                    // Re-applying the current subscription rebuilds Queue from the new variable
                    // objects, so no queued item refers to a replaced one.
                    DoSetSubscription(SubscribedNetVars);
                }

                // Controllers allowed to read variables are checked right away instead of waiting
                // for second 44.
                if (ctrl.AllowReadNetVars)
                    CheckControllerNetVars(ctrl);
            }

            lock (_controllers)
            {
                // Controllers whose SourceID matches no ChannelAddresser node in this branch are
                // removed.
                var deletedControllers = _controllers.Where(c => !ctrls.Any(cc => cc.Node.Id == c.SourceID)).ToList();
            

                if (deletedControllers.Any())
                    _controllers.RemoveAll(c => deletedControllers.Contains(c));
            }
            return changes;
        }

        /// <summary>
        /// Replaces the subscription, with null meaning none. Queue is cleared and refilled with
        /// every subscribed variable of every controller, and the count is published as a
        /// statistic.
        /// </summary>
        protected override void DoSetSubscription(IEnumerable<Guid> networkVariables)
        {
            if (networkVariables == null)
                SubscribedNetVars = new List<Guid>();
            else SubscribedNetVars = networkVariables.ToList();

            var list = _controllers.SelectMany(nv => nv.NetVars).ToList();
            var netVars = list.Where(p => SubscribedNetVars.Contains(p.Id)).ToList();

            lock (Queue)
            {
                Queue.Clear();
                Queue.AddRange(netVars);
            }

            FireStatValues(null, TotalVariablesProp,netVars.Count.ToString());
        }

        protected override object DoGetSourcesStruct()
        {
            // Each controller gives its source id (an empty string when absent) and its variable
            // ids. The Select is not materialized, so it is evaluated when the result is
            // enumerated.
            return _controllers.Select(c => new
            {

                Id = c.SourceID.HasValue ? c.SourceID.Value.ToString() : string.Empty,
                NetVars = c.NetVars.Select(nv => nv.Id).ToArray()
            });
        }


        #endregion
    }
}
