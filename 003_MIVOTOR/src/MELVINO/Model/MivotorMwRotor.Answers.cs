/*
 * Handles finished commands of the rotor and queues follow-up commands in _firstOrderedCommands.
 * DoReceiveAnswer dispatches by task type: register requests become new controller nodes plus a
 * response to each requester, and a controller check runs as a chain. In that chain,
 * CheckControllerNetVars queues a read of the CRC and variable count, ReadNetVarsIfChanged then
 * queues a read of every description, and MergeControllerNetVars writes those descriptions into
 * the controller's settings node. The controller's IsQueryNetVars flag marks a chain in flight,
 * and _controllers and _pendingChanges are shared across methods and touched only under their
 * locks. DoSetChangedValues turns changed values into one write command per controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MIVOTOR.Model.Utils;

namespace MELVINO.Model
{
    public partial class MivotorMwRotor<TMivotorMwCommand, IChannelData>
    {
        #region Обработка выполненных команд

        private void DoReceiveAnswer(TMivotorMwCommand finished)
        {
            // Commands queued by this class are looked up by Id. A hit means the answer belongs to
            // one of them, and it is removed from the queue. The flag is kept so the check chain's
            // ReadValues answer can be told apart from other reads.
            var ordered = _firstOrderedCommands.GetTask(finished.Id) != null;
            if (ordered)
                _firstOrderedCommands.RemoveTask(finished);

            switch (finished.TaskType)
            {
                case EMivotorMwTaskType.SyncTime:
                    if (finished.Succeeded())
                        _lastSyncCommandTime = DateTime.Now;
                    break;

                case EMivotorMwTaskType.RegisterRequest:
                    // A missing or empty request list is ignored; the rest are passed through
                    // DoDistinctRequests before registration.
                    var silence = finished.TaskData as SilenceTaskInfo;
                    if (silence != null && silence.Requests != null && silence.Requests.Any())
                        RegisterControllers(DoDistinctRequests(silence.Requests));
                    break;

                case EMivotorMwTaskType.ReadValues:
                    if (ordered) // Чтение CRC и количества сетевых переменных (CheckControllerNetVars)
                        ReadNetVarsIfChanged(finished);
                    break;

                case EMivotorMwTaskType.NetVarInfo:
                    // Runs whether or not the command was ordered; MergeControllerNetVars handles
                    // a failed answer itself.
                    MergeControllerNetVars(finished);
                    break;
            }
        }

        // Новые контроллеры: узлы с первыми свободными адресами и ответы на их запросы.
        private void RegisterControllers(IEnumerable<RegisterRequest> requests)
        {
            // Changes for all requests go into one list that DoSettsChanged publishes once at the
            // end.
            var changes = new List<NodeChange>();
            foreach (var info in requests)
            {
                // The same address is used for the node, the controller added below and the
                // response sent to the requester.
                var adr = GetFreeAddress();
                var node = GetNewControllerNode(info, adr);
                // Without a known sources branch, the node keeps whatever ParentId
                // GetNewControllerNode gave it.
                if (_lastKnownSourcesBranch != null)
                    node.ParentId = _lastKnownSourcesBranch.Id;
                var ctrlNode = new NodeHierarchy(node);
                changes.Add(new NodeChange(node, "NodeAdded"));
                // Route changes go into the same list, after the NodeAdded entry for this
                // controller.
                TryAddControllerRoutes(info, ctrlNode, changes);
                // _controllers is also read by DoSetChangedValues, so additions happen under its
                // lock. A request without a route gets a null route list instead of an array
                // holding null.
                lock (_controllers)
                    _controllers.Add(new M12Controller<IChannelData>(node.Id, adr, _defaltCmdDataLen, _defaultTimeout, (byte)_defaultRetries,
                        _lastKnownSourcesBranch, ctrlNode, info.Route == null ? null : new[] { info.Route }));

                // The response goes to a fake controller built from the request's old address and
                // route, not to the controller just registered. It echoes the CRC and MAC fields
                // of the request, carries the new address and stays in the request's transaction.
                _firstOrderedCommands.AddTask(new TMivotorMwCommand
                {
                    Controller = M12Controller<IChannelData>.CreateFakeController(info.OldAddress, info.Route),
                    Id = Guid.NewGuid(),
                    Instruction = EMivotorMwInstruction.WriteNvValues,
                    TaskType = EMivotorMwTaskType.RegisterResponse,
                    TaskData = new RegisterResponseInfo
                    {
                        NvCrcIndex = info.NvCrcIndex,
                        NvCrc = info.NvCrc,
                        Mac1Index = info.Mac1Index,
                        Mac1 = info.Mac1,
                        Mac2Index = info.Mac2Index,
                        Mac2 = info.Mac2,
                        Address = adr
                    },
                    Retries = _defaultRetries,
                    Timeout = _defaultTimeout,
                    IsAnswerToSlave = true,
                    Transaction = info.Transaction
                });
            }
            // One notification covers every node and route added in this batch.
            DoSettsChanged(changes);
        }

        #endregion

        #region Проверка CRC и описаний сетевых переменных контроллера

        /// <summary>
        /// Ставит в очередь чтение CRC и количества сетевых переменных контроллера;
        /// описания читаются, если CRC не совпал с CRC известных описаний.
        /// </summary>
        private void CheckControllerNetVars(M12Controller<IChannelData> ctrl)
        {
            // The flag blocks a second check while one is in flight; it is set before queuing and
            // cleared where the chain ends, in ReadNetVarsIfChanged or MergeControllerNetVars.
            if (ctrl.IsQueryNetVars) return;
            // A controller whose merged descriptions are still in _pendingChanges is skipped, so
            // they are not read again before that entry is gone.
            lock (_pendingChanges)
                if (_pendingChanges.Contains(ctrl.Settings.Id)) return;
            // A check is queued when the descriptions are stale or the last CRC update is older
            // than ControllerCheckNetVarsPeriod; with a 10-minute period, current descriptions and
            // an update 3 minutes ago, nothing is queued.
            if (IsNetVarsActual(ctrl) && DateTime.Now - ctrl.LastUpdateCrcTime < M12Controller<IChannelData>.ControllerCheckNetVarsPeriod) return;

            ctrl.IsQueryNetVars = true;
            // The CRC variable gets NVCRCID as its Id and the count variable gets none, so
            // ReadNetVarsIfChanged finds the count by NetVarsCountIndex instead.
            _firstOrderedCommands.AddTask(new TMivotorMwCommand
            {
                Controller = ctrl,
                Id = Guid.NewGuid(),
                Instruction = EMivotorMwInstruction.ReadNvValues,
                TaskType = EMivotorMwTaskType.ReadValues,
                TaskData = new ChangedVarsInfo<IChannelData>
                {
                    NetVars = new[]
                    {
                        new MivotorMwNetVar<IChannelData> { Id = new Guid(ctrl.NVCRCID), Controller = ctrl, DataType = "UInt16", NetVarIndex = M12Controller<IChannelData>.NetVarsCRCIndex },
                        new MivotorMwNetVar<IChannelData> { Controller = ctrl, DataType = "UInt16", NetVarIndex = M12Controller<IChannelData>.NetVarsCountIndex }
                    }
                },
                Retries = ctrl.Retries,
                Timeout = ctrl.Timeout
            });
        }

        // Описания есть и прочитаны при текущем CRC контроллера (свойство с тегом "NvCRC").
        private static bool IsNetVarsActual(M12Controller<IChannelData> ctrl)
        {
            var netVarsNode = ctrl.Settings.FindNode("NetworkVariables");
            // The stored CRC is read as text (null when absent), so the comparison below is a
            // string comparison with ctrl.NVCRC.
            var known = ctrl.Settings.Node.GetPropVal("NvCRC", s => s, null);
            // False when the node is missing or has no properties, when the controller has no CRC,
            // or when the stored text differs, e.g. stored "100" against current "101".
            return netVarsNode != null && netVarsNode.Properties.Any() && !string.IsNullOrEmpty(ctrl.NVCRC) && known == ctrl.NVCRC;
        }

        private void ReadNetVarsIfChanged(TMivotorMwCommand finished)
        {
            var ctrl = finished.Controller;
            // First throws if no variable has NetVarsCountIndex; the command queued by
            // CheckControllerNetVars includes one.
            var count = ((ChangedVarsInfo<IChannelData>)finished.TaskData).NetVars
                .First(nv => nv.NetVarIndex == M12Controller<IChannelData>.NetVarsCountIndex);
            ushort netVarCount;
            // The chain ends here on failure, an unparsable or zero count, or descriptions that
            // are already current, and in each case the flag is cleared.
            if (!finished.Succeeded() || !ushort.TryParse(count.GetValue(), out netVarCount) || netVarCount == 0 || IsNetVarsActual(ctrl))
            {
                ctrl.IsQueryNetVars = false;
                return;
            }
            // The flag stays set, and MergeControllerNetVars clears it when this answer arrives.
            // Enumerable.Range requests indexes 0 to count-1, so a count of 3 gives {0, 1, 2}.
            _firstOrderedCommands.AddTask(new TMivotorMwCommand
            {
                Controller = ctrl,
                Id = Guid.NewGuid(),
                Instruction = EMivotorMwInstruction.ReadNvInfo,
                TaskType = EMivotorMwTaskType.NetVarInfo,
                TaskData = new NetVarInfo
                {
                    NetVarCount = netVarCount,
                    NetVarIndexes = Enumerable.Range(0, netVarCount).Select(i => (ushort)i).ToArray()
                },
                Retries = ctrl.Retries,
                Timeout = ctrl.Timeout
            });
        }

        // Прочитанные описания сливаются со свойствами узла "NetworkVariables" контроллера.
        private void MergeControllerNetVars(TMivotorMwCommand finished)
        {
            var ctrl = finished.Controller;
            var nvi = (NetVarInfo)finished.TaskData;
            // Descriptions that CreateNodeProperty returns as null are dropped; if none remain or
            // the command failed, nothing is merged.
            var props = nvi.NetVarInfos.Select(CreateNodeProperty).Where(p => p != null).ToList();
            if (!finished.Succeeded() || !props.Any())
            {
                ctrl.IsQueryNetVars = false;
                return;
            }

            var changes = new List<NodeChange>();
            var changeType = "NodeEdited";
            var netVarsNode = ctrl.Settings.FindNode("NetworkVariables");
            // A controller without a NetworkVariables child gets a new one, tagged so FindNode and
            // IsNetVarsActual can find it, and it is reported as added instead of edited.
            if (netVarsNode == null)
            {
                netVarsNode = new Node
                {
                    Id = Guid.NewGuid(),
                    DisplayName = "Сетевые переменные",
                    Tags = new[] { (Tag)"NetworkVariables" },
                    ParentId = ctrl.Settings.Id
                };
                changeType = "NodeAdded";
            }
            // Each new property is tied to the net-vars node through SourceId before merging.
            foreach (var p in props)
                p.SourceId = netVarsNode.Id;
            netVarsNode.Properties = MergeProperties(netVarsNode.Properties, props).ToList();
            changes.Add(new NodeChange(netVarsNode, changeType));

            NodeProperty nvCrc;
            // The value is assigned again after AssurePropExist so that an existing property also
            // takes the current CRC, which is what IsNetVarsActual compares against.
            ctrl.Settings.Node.AssurePropExist(new[] { "NvCRC" }, "CRC сетевых переменных", "UInt16", ctrl.NVCRC, out nvCrc);
            nvCrc.Value = ctrl.NVCRC;
            changes.Add(new NodeChange(ctrl.Settings.Node, "NodeEdited"));

            // While the id stays in _pendingChanges, CheckControllerNetVars skips this controller.
            lock (_pendingChanges)
                _pendingChanges.Add(ctrl.Settings.Id);
            ctrl.IsQueryNetVars = false;
            DoSettsChanged(changes);
        }

        #endregion

        #region Запись значений

        /// <summary>
        /// Значения сетевых переменных контроллеров уходят командами записи (по одной на контроллер);
        /// остальные значения возвращаются.
        /// </summary>
        protected override IEnumerable<PropertyValue> DoSetChangedValues(IEnumerable<PropertyValue> values)
        {
            // The net-var list is copied under the lock, so the matching below runs without
            // holding _controllers.
            List<MivotorMwNetVar<IChannelData>> netVars;
            lock (_controllers)
                netVars = _controllers.SelectMany(c => c.NetVars).ToList();

            var others = new List<PropertyValue>();
            var writes = new Dictionary<M12Controller<IChannelData>, List<KeyValuePair<MivotorMwNetVar<IChannelData>, byte[]>>>();
            foreach (var value in values)
            {
                // Values are matched to net vars by property Id, and values with no match are
                // returned to the caller as they are.
                var nv = netVars.FirstOrDefault(n => n.Id == value.PropertyId);
                if (nv == null)
                {
                    others.Add(value);
                    continue;
                }
                var typeCode = TypeTools.GetTypeCode(nv.DataType);
                // The text is split on spaces and each part is converted with the variable's type
                // code, with the results joined in order. For a UInt16, "1 2" yields the bytes of
                // 1 followed by those of 2, and null or blank text yields an empty array.
                var bytes = (value.Value ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .SelectMany(s => s.GetValueBytes(typeCode)).ToArray();
                // Grouping by controller gives each one a single command that holds all its values
                // in input order.
                if (!writes.ContainsKey(nv.Controller))
                    writes[nv.Controller] = new List<KeyValuePair<MivotorMwNetVar<IChannelData>, byte[]>>();
                writes[nv.Controller].Add(new KeyValuePair<MivotorMwNetVar<IChannelData>, byte[]>(nv, bytes));
            }

            foreach (var w in writes)
            {
                ushort nvCrc;
                // A missing or unparsable CRC leaves nvCrc at 0, and the write is still queued
                // with that value.
                ushort.TryParse(w.Key.NVCRC, out nvCrc);
                _firstOrderedCommands.AddTask(new TMivotorMwCommand
                {
                    Controller = w.Key,
                    Id = Guid.NewGuid(),
                    Instruction = EMivotorMwInstruction.WriteNvValues,
                    TaskType = EMivotorMwTaskType.WriteValues,
                    TaskData = new WriteValuesInfo<IChannelData> { NVCRC = nvCrc, ValuesToSend = w.Value },
                    Retries = w.Key.Retries,
                    Timeout = w.Key.Timeout
                });
            }
            // Only the values that matched no controller net var are returned; the writes are just
            // queued here.
            return others;
        }

        #endregion
    }
}
