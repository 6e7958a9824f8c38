/*
 * Runs the driver's worker loop. It asks the rotor for the next task, passing back the one just
 * handled, and packs the task into frames. Each frame is sent through Channel with retries, and
 * replies are accumulated in _rxBuff and parsed by ProtoPacker. The results are then unpacked,
 * success and connection state are updated, and value and stat changes are published. Exchange and
 * Receive share _rxBuff, which is cleared before each send or listen. Channel.Release runs after
 * every pass, even when the pass fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using Newtonsoft.Json;

namespace MIVOTOR.Model
{
    public partial class UniversalDriver<TRotor, TCmdData, TDataPacker, ICmdData, TProtoPacker, ICmdProto, TChannel, IChannelData, TCtrl>
    {
        // Столько неудачных команд подряд - и контроллер считается без связи.
        private const int FailsToLoseConnection = 3;

        // Принятые, но ещё не разобранные байты канала.
        private byte[] _rxBuff = new byte[0];

        /// <summary>
        /// Главный цикл драйвера: задача от ротора -> кадры -> канал -> ответы -> значения.
        /// </summary>
        private void DoExec()
        {
            // Holds the task handled in the previous pass, so GetCurrentTask can take it back; it
            // is null on the first pass.
            TCmdData finished = null;
            while (!Terminated)
            {
                if (_channelBranch == null) // ждём настроек канала
                {
                    Thread.Sleep(50);
                    continue;
                }
                TCmdData task = null;
                try
                {
                    _thinkingWatch.Restart();
                    task = RotorInternal.GetCurrentTask(finished);
                    _thinkingWatch.Stop();
                    finished = null;
                    if (task == null)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    _workingWatch.Restart();
                    ShowCurrentTask(task);
                    ExecuteTask(task);
                }
                catch (Exception e)
                {
                    // If the exchange throws, any partly assembled answer is dropped and the task
                    // is marked failed before it returns to the rotor.
                    if (task != null) task.OnProtoFail();
                    ShowDriverState(e.Message);
                    if (!Terminated) Thread.Sleep(50);
                }
                finally
                {
                    _workingWatch.Stop();
                    finished = task; // выполненная задача уходит в ротор ровно один раз, даже если GetCurrentTask бросил
                    // Errors from Release are swallowed so they cannot stop the loop.
                    try { Channel.Release(); } catch { }
                }
            }
        }

        private void ExecuteTask(TCmdData task)
        {
            var packets = new List<PacketBase>();
            // ToList makes Pack run once, although the frames are enumerated several times below.
            var frames = DataPacker.Pack(task).ToList();
            bool answered;
            if (!frames.Any()) // кадров нет - только слушаем (запросы регистрации)
            {
                _rxBuff = new byte[0];
                Receive(task, packets, true);
                answered = packets.Any();
            }
            else
            {
                // Every frame must be answered; the first unanswered frame stops the rest.
                answered = true;
                foreach (var data in frames)
                    if (!Exchange(task, ProtoPacker.Pack(task, data), packets))
                    {
                        answered = false;
                        break;
                    }
            }

            IReadOnlyCollection<PropertyValue> stats;
            // Unpacking runs even after a failure, using whatever packets were collected.
            var values = DataPacker.Unpack(task, packets, out stats).Select(nv => nv.Value).ToList();
            // Listen-only tasks, which have no frames, are counted neither as OK nor as failed.
            if (frames.Any())
            {
                if (task.Succeeded()) RotorInternal.IncOKs(task);
                else RotorInternal.IncFails(task);
            }
            if (task.NeedAnswer && frames.Any() && task.Controller != null)
            {
                task.Controller.LastAccessTime = DateTime.Now;
                // An answer always reports connectivity. A miss reports it only from the third
                // consecutive fail on, because the fail check keeps returning true once the count
                // reaches FailsToLoseConnection.
                if (answered || task.Controller.CountOneFailMoreAndCheckIsEnough(FailsToLoseConnection))
                    values.AddRange(DataPacker.ConnectivityChanged_(task, answered).Select(p => p.Value));
            }
            // Null values and values not bound to a property are dropped before publishing.
            values = values.Where(v => v != null && v.PropertyId != Guid.Empty).ToList();
            if (values.Any())
                DoChangeVars(new ValuesEventArgs(values));
            if (stats != null && stats.Any())
                DoChangeStats(new ValuesEventArgs(stats));
            RotorInternal.ReSort();
        }

        /// <summary>
        /// Отправляет кадр и ждёт ответ до task.Retries раз; false - ответа нет.
        /// </summary>
        private bool Exchange(TCmdData task, byte[] frame, List<PacketBase> packets)
        {
            if (frame == null)
            {
                task.OnProtoFail();
                return false;
            }
            // A Retries value of 0 still gives one attempt.
            for (var attempt = 0; attempt < Math.Max(1, (int)task.Retries); attempt++)
            {
                // Clearing here keeps bytes left over from an earlier reply from being parsed as
                // this reply.
                _rxBuff = new byte[0];
                Channel.Write(frame);
                // When no answer is expected, the first write counts as success.
                if (!task.NeedAnswer) return true;
                var res = Receive(task, packets, false);
                if (res == AcceptResult.OK) return true;
                // Error replies are retried but not counted as timeouts. Unknown, meaning the
                // deadline passed, is counted.
                if (res != AcceptResult.Error)
                {
                    _Timeouts++;
                    DoStatChanged(_Timeouts, TimeoutsPropID);
                }
            }
            task.OnProtoFail();
            return false;
        }

        /// <summary>
        /// Читает канал до task.Timeout: до ответа (OK) или ошибки; при listen - всё время, собирая все кадры.
        /// </summary>
        private AcceptResult Receive(TCmdData task, List<PacketBase> packets, bool listen)
        {
            // One deadline covers all reads of the attempt, so each read only gets the time that
            // remains.
            var deadline = DateTime.Now + task.Timeout;
            TimeSpan left;
            while ((left = deadline - DateTime.Now) > TimeSpan.Zero)
            {
                var chunk = Channel.Read(left);
                // An empty read means the read timed out; the loop ends once the deadline passes.
                if (chunk.Length == 0) continue;
                // Unparsed bytes from earlier reads go in front, so a frame split across reads is
                // parsed whole.
                var buff = _rxBuff.Concat(chunk).ToArray();
                task.RawReceivedBuff = buff;
                AcceptResult res;
                do
                {
                    IEnumerable<PacketBase> accepted;
                    string error;
                    // TryAccept receives buff by reference and leaves in it the bytes it did not
                    // consume.
                    res = ProtoPacker.TryAccept(task, ref buff, out accepted, out error);
                    if (res == AcceptResult.OK) packets.AddRange(accepted);
                } while (listen && res == AcceptResult.OK && buff.Length > 0);
                // The remainder is kept for the next read.
                _rxBuff = buff;
                if (!listen && (res == AcceptResult.OK || res == AcceptResult.Error)) return res;
            }
            // Unknown is returned when the deadline passes without OK or Error, and it is always
            // the result in listen mode.
            return AcceptResult.Unknown;
        }

        private void ShowCurrentTask(TCmdData task)
        {
            if (CurrentTaskInfo == null) return;
            // Publishes the task text, the time spent in the rotor's GetCurrentTask and the start
            // time, as JSON.
            CurrentTaskInfo.Value = JsonConvert.SerializeObject(new
            {
                Task = task.ToString(),
                ThinkingMs = _thinkingWatch.ElapsedMilliseconds,
                Started = DateTime.Now
            });
            DoChangeStats(new ValuesEventArgs(new[] { CurrentTaskInfo.Value }));
        }

        private void ShowDriverState(string state)
        {
            if (DriverState == null) return;
            DriverState.Value = state;
            DoChangeStats(new ValuesEventArgs(new[] { DriverState.Value }));
        }
    }
}
