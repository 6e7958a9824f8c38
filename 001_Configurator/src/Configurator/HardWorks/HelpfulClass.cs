/*
 * Plain data holders for the configurator: a communication type with id, name and code, a
 * read/write action paired with connection settings, event data for one exchange with sent and
 * received bytes plus timing, and a route entry with address, communication type and position.
 * Every constructor just stores its arguments, and every value stays publicly settable afterwards.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

namespace Configurator.HardWorks
{
    public class CommType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Kod { get; set; }

        /// <summary>
        /// Arguments are stored as given, with no check for an empty Guid, a null name or a
        /// duplicate code.
        /// </summary>
        public CommType(Guid _id, string _name, int _kod)
        {
            Id = _id;
            Name = _name;
            Kod = _kod;
        }
    }
    /// <summary>
    /// Класс описывает конфигурацию продукта.
    /// action - тип действия - чтение/запись
    /// setting - экземпляр класса,описывающего параметры коммуникации(рту/модбас-рту,виртуалкомпорт/модбас-плюс)
    /// </summary>
    public class Description
    {
        public EAction action;
        public ISetting setting;
        public Description(EAction _action, ISetting _setting)
        {
            action = _action;
            setting = _setting;
        }

    }
    public class ConnectionEventArgs : EventArgs
    {
        byte[] message;
        byte[] sendMessage;
        TimeSpan duration;
        DateTime responseTime;
        /// <summary>
        /// Both byte arrays are kept by reference, so a caller that later changes its buffer
        /// changes what handlers see.
        /// </summary>
        public ConnectionEventArgs(byte[] _message, byte[] _sendMessage, TimeSpan _duration, DateTime _responseTime)
        {// конструктор 
            message = _message;
            sendMessage = _sendMessage;
            duration = _duration;
            responseTime = _responseTime;
        }
        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public byte[] Message
        {
            get { return message; }
            set { message = value; }
        }
        public byte[] SendMessage
        {
            get { return sendMessage; }
            set { sendMessage = value; }
        }
        public DateTime ResponseTime
        {
            get { return responseTime; }
            set { responseTime = value; }
        }
    }
    public class RouteItem
    {
        /// <summary>
        /// Nothing checks address or position ranges, and a null connection type is stored as is.
        /// </summary>
        public RouteItem(int _address, CommType connection_type, int position)
        {
            Address = _address;
            ConnectionType = connection_type;
            Position = position;
        }
        public int Address { get; set; }
        public CommType ConnectionType { get; set; }
        public int Position { get; set; }
    }


}
