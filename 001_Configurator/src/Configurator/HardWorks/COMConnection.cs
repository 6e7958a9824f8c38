/*
 * Sends queued packets over a serial port, collects each reply and retries on timeout. Send opens
 * the port if needed, writes the packet at the head of the queue and starts a one-shot timer. The
 * DataReceived handler appends incoming bytes until the completion delegate accepts them, then
 * removes the packet from the queue and raises the connection event. The timer callback either
 * resends, or, once the retry limit is reached, raises the event with whatever has arrived. The
 * wait flag and the buffers are shared by both callbacks and Finalize, and the AutoResetEvent m
 * guards them.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Configurator.HardWorks
{
    public class COMConnection : BaseConnection
    {
        SerialPort port;
        List<byte> receiveMessage;
        /// <summary>
        /// Starts signalled; each callback takes it with WaitOne and releases it with Set, so the
        /// timeout and receive handlers do not interleave.
        /// </summary>
        AutoResetEvent m = new AutoResetEvent(true);
        bool isKeep;
        string _errors;

        public COMConnection(int _countTry, Dictionary<string, string> settings)
            : base(_countTry)
        {
            receiveMessage = new List<byte>();
            isKeep = false;
            string name, baud;
            int bauds = -1;
            // Name and BaudRate are both required, and BaudRate must parse as an integer, or an
            // ArgumentException is thrown; an empty name or a baud rate of zero or less keeps the
            // SerialPort default.
            if (!settings.TryGetValue("Name", out name) || !settings.TryGetValue("BaudRate", out baud) || !int.TryParse(baud, out bauds))
                throw new System.ArgumentException("Некорректно указаны параметры соединения");
            port = new SerialPort();
            if (!String.IsNullOrEmpty(name))
                port.PortName = name;
            if (bauds > 0)
                port.BaudRate = bauds;
            port.DataReceived += new SerialDataReceivedEventHandler(serialPort1_DataReceived);

        }

        public override void InitializeForSend(List<byte[]> message, int _timeout)
        {
            timeout = _timeout;
            AddPacketForSend(message);
        }

        public override void Send()
        {
            timeoutTimer = new Timer(new TimerCallback(TimeoutEvent), null, timeout, 0);
            receiveMessage.Clear();
            try
            {
                if (!port.IsOpen)
                    port.Open();
                wait = true;
                // The packet is peeked, not dequeued, so a retry resends the same bytes; it leaves
                // the queue only when a complete reply arrives. With an empty queue, Send returns
                // without writing anything.
                if (sendMessage.Count > 0)
                    currentSend = sendMessage.Peek().ToArray();
                else
                    return;
                _timeSending = DateTime.Now;
                port.Write(currentSend, 0, currentSend.Length);
            }
            catch (Exception e)
            {
                _errors += e.Message;
                // A failed open or write is reported as an event with an empty reply, a zero
                // duration and DateTime.MinValue as the receive time.
                GenerateConnectionEvent(this, new ConnectionEventArgs(new byte[] { }, currentSend, new TimeSpan(), DateTime.MinValue));
            }
        }

        public override bool Finalize()
        {
            timeoutTimer.Dispose();
            if (!isKeep)
                port.Close();
            receiveMessage.Clear();
            sendMessage.Clear();
            isBusy = false;
            _errors = null;
            m.Set();
            // Returns true when the port has been closed.
            return !isKeep;
        }


        public string ComName
        {
            get
            {
                return port.PortName;
            }
            set
            {
                // Changing the name closes an open port first, and the next Send reopens it with
                // the new setting; BaudRate below works the same way.
                if (port.PortName != value)
                {
                    if (port.IsOpen)
                        port.Close();
                    port.PortName = value;
                }
            }
        }
        public int BaudRate
        {
            get
            {
                return port.BaudRate;
            }
            set
            {
                if (port.BaudRate != value)
                {
                    if (port.IsOpen)
                        port.Close();
                    port.BaudRate = value;
                }
            }
        }
        public static bool isListener()
        {
            return false;
        }
        private void TimeoutEvent(object source)
        {
            m.WaitOne();
            if (wait)
            {
                wait = false;
                // countTry starts at 1 and each retry adds one, so with countTryLimit 3 the packet
                // is sent at most three times before the timeout is reported.
                if (countTry < countTryLimit)
                {
                    Send();
                    countTry++;
                }
                else
                {
                    TimeSpan time = DateTime.Now - _timeSending;
                    // The event carries any partial reply and the time since the last send.
                    GenerateConnectionEvent(this, new ConnectionEventArgs(receiveMessage.ToArray(), currentSend, time, DateTime.MinValue));
                }
            }
            m.Set();
        }

        private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            m.WaitOne();
            if (wait)
            {
                // Any incoming chunk resets the retry count for the current exchange.
                countTry = 0;
                byte[] data = new byte[port.BytesToRead];
                port.Read(data, 0, data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    receiveMessage.Add(data[i]);
                }
                // Bytes accumulate across DataReceived calls until the delegate accepts the buffer
                // as a full reply.
                if (isCompletePacket(receiveMessage))
                {
                    wait = false;
                    SkipCurrentMessageToSend();
                    // wait is already cleared, so a timer callback that is already pending does
                    // nothing when it gets the lock.
                    timeoutTimer.Dispose();
                    DateTime timeReceive = DateTime.Now;
                    TimeSpan timeout = timeReceive - _timeSending;
                    GenerateConnectionEvent(this, new ConnectionEventArgs(receiveMessage.ToArray(), currentSend, timeout, timeReceive));
                }
            }
            m.Set();
        }

        public void SkipCurrentMessageToSend()
        {
            if (sendMessage.Count > 0)
                sendMessage.Dequeue();
        }

        /// <summary>
        /// Пакет, на который пришёл ответ (и который уже снят с очереди), - снова в начало очереди
        /// </summary>
        public void ReturnMessageToSend(byte[] message)
        {
            // Rebuilds the queue with message first, followed by the existing entries in their
            // current order.
            sendMessage = new Queue<List<byte>>(new[] { message.ToList() }.Concat(sendMessage));
        }
    }
}
