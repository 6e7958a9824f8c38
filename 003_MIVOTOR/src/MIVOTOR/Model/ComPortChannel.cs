/*
 * Reads serial port settings from node properties and drives one SerialPort through the channel
 * calls. Settings are found by property display name, on the controller node first and then on the
 * root node. Initialize closes the port and applies the new name and baud rate. Write and Read
 * open the port when needed, and Release closes it unless the connection is persistent. Every port
 * access locks the port object, so calls from different threads do not interleave on the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver;
using MinoVel.Infrastructure.Driver.Stat;

namespace MIVOTOR.Model
{
    /// <summary>
    /// Настройки COM-порта: свойства "COM Name", "Baud Rate", "PersistentConnection" (по DisplayName).
    /// </summary>
    public class ComSettings : IChannelDataBase
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public bool PersistentConnection { get; set; }

        /// <summary>
        /// Свойства узла ctrl, а каких нет - узла root.
        /// </summary>
        public void Fill(NodeHierarchy root, Node ctrl)
        {
            // The controller's properties come first, so FirstOrDefault below prefers its value
            // over the root's. A null root leaves only the controller's properties.
            var props = ctrl.Properties.Concat(root == null ? new NodeProperty[0] : root.Node.Properties).ToList();
            // Properties without a value are skipped; if no property matches, the result is null.
            Func<string, string> get = name => props.Where(p => p.DisplayName == name && p.HasValue()).Select(p => p.GetValue()).FirstOrDefault();
            int baud;
            bool persistent;
            // A missing or unparsable value keeps the previous setting. For example, a Baud Rate
            // of "abc" leaves BaudRate unchanged.
            PortName = get("COM Name") ?? PortName;
            if (int.TryParse(get("Baud Rate"), out baud)) BaudRate = baud;
            if (bool.TryParse(get("PersistentConnection"), out persistent)) PersistentConnection = persistent;
        }

        public void Fill(IChannelDataBase src)
        {
            // src must be a ComSettings; the cast throws for any other type.
            var s = (ComSettings)src;
            PortName = s.PortName;
            BaudRate = s.BaudRate;
            PersistentConnection = s.PersistentConnection;
        }
    }

    /// <summary>
    /// Канал через COM-порт; без PersistentConnection порт закрывается после каждого обмена.
    /// </summary>
    public class ComPortChannel : Channel<ComSettings>
    {
        private readonly SerialPort _port = new SerialPort();
        private readonly ComSettings _settings = new ComSettings();

        public override void Initialize(NodeHierarchy settings)
        {
            // The same node is passed as both root and controller, so only its own properties
            // count.
            _settings.Fill(settings, settings.Node);
            lock (_port)
            {
                // SerialPort does not allow changing PortName while open, so the port is closed
                // first; the next Write or Read reopens it.
                if (_port.IsOpen) _port.Close();
                if (!string.IsNullOrEmpty(_settings.PortName)) _port.PortName = _settings.PortName;
                if (_settings.BaudRate > 0) _port.BaudRate = _settings.BaudRate;
            }
        }

        public override void Write(byte[] data)
        {
            lock (_port)
            {
                if (!_port.IsOpen) _port.Open();
                _port.Write(data, 0, data.Length);
            }
        }

        public override byte[] Read(TimeSpan timeout)
        {
            lock (_port)
            {
                if (!_port.IsOpen) _port.Open();
                // Read timeouts are whole milliseconds with a floor of 1. For example, 0.4 ms left
                // becomes 0 and is raised to 1.
                _port.ReadTimeout = Math.Max(1, (int)timeout.TotalMilliseconds);
                var buff = new byte[1024];
                try
                {
                    // Read returns as soon as any bytes are available, up to 1024, so one frame
                    // may arrive across several calls.
                    var n = _port.Read(buff, 0, buff.Length);
                    return buff.Take(n).ToArray();
                }
                catch (TimeoutException)
                {
                    // A timeout is reported as an empty array, which the receive loop skips.
                    return new byte[0];
                }
            }
        }

        public override void Release()
        {
            // With PersistentConnection the port stays open between tasks.
            lock (_port)
                if (!_settings.PersistentConnection && _port.IsOpen) _port.Close();
        }

        public override void Dispose()
        {
            lock (_port)
                _port.Dispose();
        }

        protected override IReadOnlyCollection<StatRecord<string>> DoGetStatInfos()
        {
            return new StatRecord<string>[0];
        }
    }
}
