using System.Collections.Generic;
using System.IO;
using Configurator.Properties;

namespace Configurator.HardWorks
{
    /// <summary>
    /// Обмен с контроллером по COM-порту протоколом MIVOTOR.
    /// Порт, скорость, адрес и таймаут берутся из настроек (Settings.Default)
    /// </summary>
    public class ComTransport
    {
        private static ComTransport _instance;

        public static ComTransport Instance
        {
            get { return _instance ?? (_instance = new ComTransport()); }
        }

        private ComTransport()
        {
            Protocol = new MIVOTOR();
        }

        public MIVOTOR Protocol { get; private set; }

        /// <summary>
        /// Отосланные данные (по ним проверяется CRC конфигурации)
        /// </summary>
        public byte[] Command { get; private set; }

        public List<RouteItem> RouteList { get; private set; }

        /// <summary>
        /// Поток для прочитанных данных
        /// </summary>
        public MemoryStream ReadConfigStream { get; private set; }

        public COMConnection ComConnect { get; private set; }

        /// <summary>
        /// Пакеты MIVOTOR для чтения/записи регистра контроллера с адресом из настроек
        /// </summary>
        public List<byte[]> CreatePackets(EAction action, ushort register, byte[] data, bool isFb32)
        {
            RouteList = new List<RouteItem> { new RouteItem(int.Parse(Settings.Default.WriteAddress), null, 0) };
            var desc = new Description(action, new MIVOTORProperty(register, (ushort)(data == null ? 0 : data.Length)) { IsFb32 = isFb32 });
            return Protocol.Wrap(data, desc, RouteList);
        }

        public void Send(EAction action, ushort register, byte[] data, ConnectionEventHandler handler, bool isFb32)
        {
            Send(CreatePackets(action, register, data, isFb32), data, handler);
        }

        /// <summary>
        /// Отправка первого пакета; ответы приходят в handler, следующие пакеты отправляет он сам (ComConnect.Send)
        /// </summary>
        public void Send(List<byte[]> packets, byte[] data, ConnectionEventHandler handler)
        {
            Command = data;
            var timeout = int.Parse(Settings.Default.WriteTimeout);
            var par = new Dictionary<string, string>();
            par.Add("Name", Settings.Default.ComPort);
            par.Add("BaudRate", Settings.Default.BaudRate);
            ReadConfigStream = new MemoryStream();
            ComConnect = new COMConnection(3, par);
            ComConnect.InitializeForSend(packets, timeout);
            ComConnect.connectionEvent += handler;
            ComConnect.IsCompletePacket = Protocol.IsCompletePacket;
            ComConnect.Send();
        }

        /// <summary>
        /// Завершение обмена: отписка обработчика, закрытие порта (нет соединения - ошибка до него - нечего завершать)
        /// </summary>
        public void Finalize(ConnectionEventHandler handler)
        {
            if (ComConnect == null)
                return;
            ComConnect.connectionEvent -= handler;
            ComConnect.Finalize();
        }
    }
}
