/*
 * Holds the state shared by device connections: a queue of outgoing packets, timing and retry
 * counters, a busy flag, and a connection event that subclasses raise when a reply or a failure is
 * ready. Subclasses implement InitializeForSend, Send and Finalize. Callers fill the queue through
 * AddPacketForSend, and the delegate supplied through IsCompletePacket decides when the received
 * bytes form a whole reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Configurator.HardWorks
{
    public abstract class BaseConnection : IConnection
    {
        public BaseConnection(int _countTry)
        {
            sendMessage = new Queue<List<byte>>();
            countTryLimit = _countTry;
        }

        protected int id;
        /// <summary>
        /// Each entry is a copy of one outgoing packet; isSendFinished reports true once the queue
        /// is empty.
        /// </summary>
        protected System.Collections.Generic.Queue<System.Collections.Generic.List<byte>> sendMessage;
        protected System.Threading.Timer timeoutTimer;

        protected event ConnectionEventHandler _connectionEvent;

        /// <summary>
        /// Raises the event only when at least one handler is subscribed, so subclasses can call it
        /// without checking.
        /// </summary>
        protected void GenerateConnectionEvent(object o, ConnectionEventArgs args)
        {
            if (_connectionEvent != null)
                _connectionEvent(o, args);
        }


        public bool NeedDestroy { get; set; }

        protected int timeout;
        protected DateTime _timeSending;
        /// <summary>
        /// Attempts made for the current packet, starting at 1; subclasses compare it with
        /// countTryLimit, which is set by the constructor.
        /// </summary>
        protected int countTry = 1;
        protected int countTryLimit;
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        protected bool isBusy;
        protected bool wait;

        protected byte[] currentSend;

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
            }
        }
        public event Configurator.HardWorks.ConnectionEventHandler connectionEvent
        {
            add
            {
                _connectionEvent += value;
            }
            remove
            {
                _connectionEvent -= value;
            }

        }
        protected HardWorks.isCompletePacketDelegate isCompletePacket;
        /// <summary>
        /// Write-only; the stored delegate is called with the bytes received so far, so it must be
        /// set before any data arrives.
        /// </summary>
        public isCompletePacketDelegate IsCompletePacket
        {
            set
            {
                isCompletePacket = value;
            }
        }
        public abstract void Send();
        public abstract bool Finalize();
        public abstract void InitializeForSend(System.Collections.Generic.List<byte[]> packet, int timeout);
        public virtual void AddPacketForSend(System.Collections.Generic.List<byte[]> message)
        {
            // ToList copies each array, so later changes to the caller's arrays do not reach the
            // queue.
            for (int i = 0; i < message.Count; i++)
                sendMessage.Enqueue(message[i].ToList());
        }
        public virtual bool isSendFinished
        {
            get
            {
                return sendMessage.Count == 0;
            }
        }
        protected bool onDebug;
        /// <summary>
        /// Writes each byte as two uppercase hex digits followed by a space, so {0x01, 0xAB} gives
        /// "01 AB "; null gives an empty string.
        /// </summary>
        public virtual string SendToString(byte[] sendMessage)
        {
            if (sendMessage == null)
                return String.Empty;

            StringBuilder strbld = new StringBuilder();
            for (int i = 0; i < sendMessage.Length; i++)
                strbld.AppendFormat("{0:X2} ", sendMessage[i]);
            return strbld.ToString();
        }
        public virtual string ReceiveToString(List<byte> receiveMessage)
        {
            if (receiveMessage == null)
                return String.Empty;

            StringBuilder strbld = new StringBuilder();
            for (int i = 0; i < receiveMessage.Count; i++)
                strbld.AppendFormat("{0:X2} ", receiveMessage[i]);
            return strbld.ToString();
        }
    }
}
