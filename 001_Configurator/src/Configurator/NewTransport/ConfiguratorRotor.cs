/*
 * Reads a controller's network variables through a task queue that this rotor drains.
 * DoReadNetVars builds a one-off controller from the saved write address and timeout and enqueues
 * a read of the variable count. That task's callback enqueues a second request for the info of
 * every index below the count. The base class returns each finished task through DoGetCurrentTask,
 * which runs its callback and then dequeues the next task, so the two requests run one after
 * another. The caller's callback gets the parsed variables, or null on any failure, with errors
 * shown in message boxes; the other overrides do nothing or return empty results.
 */
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using Newtonsoft.Json.Linq;
using MIVOTOR.Model;
using MELVINO.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Configurator.Model.M12;

namespace Configurator.NewTransport
{
    public class ConfiguratorRotor : TypedRotor<CallbackTask, MivotorMwNetVar<ComSettings>, M12Controller<ComSettings>, ComSettings>
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently constructed rotor.
        /// </summary>
        public static ConfiguratorRotor Instance { get; private set; }

        /// <summary>
        /// Pending tasks in first-in, first-out order; DoReadNetVars and its first callback add to
        /// it, and only DoGetCurrentTask takes from it.
        /// </summary>
        Queue<CallbackTask> _queries = new Queue<CallbackTask>();

        public ConfiguratorRotor() : base()
        {
            Instance = this;
        }

        /// <summary>
        /// The finished task's callback runs before the dequeue, so a task it enqueues, as the
        /// count-read callback does, can be returned by this same call; null means nothing is
        /// pending.
        /// </summary>
        protected override CallbackTask DoGetCurrentTask(CallbackTask finishedCommand)
        {
            if (finishedCommand != null && finishedCommand.Callback != null)
            {
                finishedCommand.Callback(finishedCommand);
            }
            return _queries.Count > 0 ? _queries.Dequeue() : null;
        }
        /// <summary>
        /// No queued command is ever derived from a network variable here.
        /// </summary>
        protected override CallbackTask DoGetNextQueueCommand(MivotorMwNetVar<ComSettings> task)
        {
            return null;
        }
        protected override object DoGetSourcesStruct()
        {
            return null;
        }
        protected override void DoInitialize(MinoVel.Infrastructure.Common.NodeHierarchy preferences)
        {
        }
        /// <summary>
        /// Returns an empty array whatever values are passed in, and the values themselves are not
        /// used.
        /// </summary>
        protected override IEnumerable<MinoVel.Entities.PropertyValue> DoSetChangedValues(IEnumerable<MinoVel.Entities.PropertyValue> values)
        {
            return new MinoVel.Entities.PropertyValue[] { };
        }
        protected override IEnumerable<MinoVel.Infrastructure.Common.NodeChange> DoSetSources(MinoVel.Infrastructure.Common.NodeHierarchy srcBranch)
        {
            return new MinoVel.Infrastructure.Common.NodeChange[] { };
        }
        protected override void DoSetSubscription(IEnumerable<Guid> networkVariables)
        {
        }

        #region Запросы контроллеру

        /// <summary>
        /// Запросить сетевые переменные контроллера.
        /// </summary>
        /// <param name="callback">Кому надо вернуть. Если этого метода нет - параметр надо задавать анонимкой.</param>
        public void DoReadNetVars(Action<IEnumerable<NetworkVariableVer0>> callback)
        {
            // With no callback, only a message is shown and nothing is enqueued.
            if (callback == null)
            {
                MessageBox.Show("Запросили сетевые переменные, но они оказались никому не нужны: callback is null");
                return;
            }
            int timeout;
            // An unparsable or missing timeout setting falls back to 1000 ms, so "abc" gives a
            // one-second timeout for both tasks.
            if (!int.TryParse(Properties.Settings.Default.WriteTimeout, out timeout))
            {
                timeout = 1000;
            }

            TimeSpan tmt = TimeSpan.FromMilliseconds(timeout);
            ushort address;
            // The address must parse as 0 to 65535; otherwise the caller gets null at once and no
            // task is queued.
            if (!ushort.TryParse(Properties.Settings.Default.WriteAddress, out address))
            {
                MessageBox.Show("Не задан адрес контроллера");
                callback(null);
                return;
            }
            // One controller per call, shared by both tasks and by the variable being read.
            M12Controller<ComSettings> ctrl = new M12Controller<ComSettings>(null,
                address: address,
                maxCmdDataLen: 64,
                timeout: tmt,
                retries: 3,
                sources: null,
                settings: null,
                routes: new Route[] { });

            // The first task reads a single UInt16 at NetVarsCountIndex, whose value is taken as
            // the number of network variables.
            _queries.Enqueue(new CallbackTask()
            {
                Controller = ctrl,
                Id = Guid.NewGuid(),
                Instruction = EMivotorMwInstruction.ReadNvValues,
                IsAnswerToSlave = false,
                IsBroadcast = false,
                NeedAnswer = true,
                Retries = 3,
                TaskData = new ChangedVarsInfo<ComSettings>
                {
                    NetVars = new MivotorMwNetVar<ComSettings>[]
                    {
                        new MivotorMwNetVar<ComSettings>
                        {
                            ArrayLength = 1, 
                            Controller = ctrl, 
                            DataType = "UInt16", 
                            NetVarIndex = M12Controller<ComSettings>.NetVarsCountIndex
                        }
                    }
                },
                TaskType = EMivotorMwTaskType.ReadValues,
                Timeout = tmt,
                Callback = (ct) =>
                {
                    // The answer is expected in the task's own TaskData as a ChangedVarsInfo with
                    // the value filled in.
                    ChangedVarsInfo<ComSettings> answer = ct.TaskData as ChangedVarsInfo<ComSettings>;
                    if (answer == null)
                    {
                        MessageBox.Show("Ошибка при взаимодействии с контроллером: пропал таск!");
                        callback(null);
                        return;
                    }
                    MivotorMwNetVar<ComSettings> count = answer.NetVars.FirstOrDefault(); 
                    if (count == null)
                    {
                        MessageBox.Show("Ошибка при взаимодействии с контроллером: контроллер не отдаёт значения сетевых переменных!");
                        callback(null);
                        return;
                    }
                    ushort netVarCount;
                    // A missing value, text that is not a ushort, or a count of zero all end the
                    // read with null.
                    if (count.Value == null || !ushort.TryParse(count.Value.Value, out netVarCount) || netVarCount == 0)
                    {
                        MessageBox.Show("Ошибка при взаимодействии с контроллером: не удалось выяснить количество сетевых переменных!");
                        callback(null);
                        return;
                    }
                    List<ushort> indexes = new List<ushort>();
                    // Requests indexes 0 to count minus 1; a count of 3 gives 0, 1 and 2.
                    for (ushort i = 0; i < netVarCount; i++)
                    {
                        indexes.Add(i);
                    }
                    // Enqueued from inside the callback, so DoGetCurrentTask returns this task
                    // right after the count read finishes.
                    _queries.Enqueue(new CallbackTask()
                    {
                        Controller = ctrl,
                        Id = Guid.NewGuid(),
                        Instruction = EMivotorMwInstruction.ReadNvInfo,
                        IsAnswerToSlave = false,
                        IsBroadcast = false,
                        NeedAnswer = true,
                        Retries = 3,
                        TaskData = new NetVarInfo
                        {
                            NetVarCount = netVarCount,
                            NetVarIndexes = indexes.ToArray(),
                        },
                        TaskType = EMivotorMwTaskType.NetVarInfo,
                        Timeout = tmt,
                        Callback = (ct2) =>
                        {
                            NetVarInfo answer2 = ct2.TaskData as NetVarInfo;
                            if (answer2 == null)
                            {
                                MessageBox.Show("Ошибка при взаимодействии с контроллером: пропал таск!");
                                callback(null);
                                return;
                            }
                            // Each entry is the raw description of one variable; none at all ends
                            // the read with null.
                            List<byte[]> netVarInfos = answer2.NetVarInfos;
                            if (netVarInfos == null || netVarInfos.Count == 0)
                            {
                                MessageBox.Show("Ошибка при взаимодействии с контроллером: контроллер не отдаёт сетевые переменные");
                                callback(null);
                                return;
                            }

                            List<NetworkVariableVer0> vars = new List<NetworkVariableVer0>();
                            foreach (byte[] bytes in netVarInfos)
                            {
                                // Each description is parsed from offset 0, and any that parse to
                                // null are dropped before the callback.
                                vars.Add(NetworkVariableVer0.FromBytes(bytes, 0));
                            }
                            // Exceptions thrown while filtering or by the caller's callback are
                            // shown in a message box rather than leaving this callback; the
                            // earlier callback(null) calls are not wrapped.
                            try
                            {
                                callback(vars.Where(v => v != null).ToList());
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("Ошибка при обработке сетевых переменных: " + e.Message);
                            }
                        }
                    });
                }
            });
        }
        #endregion
    }
}
