/*
 * Runs a debug session against a controller over the shared COM transport and writes the values it
 * reads back into the scheme's function-block legs and connection points. WrapPacket builds an
 * address table and a list of read packets the first time it runs, then keeps reusing them, so
 * later changes to the scheme's addresses are not picked up by this instance. Each send names one
 * of three callbacks. A callback unwraps the reply, decodes payload bytes from offset 11, and
 * either starts the next queued send and returns, or calls Finalize with itself. Device register
 * numbers are leg addresses plus 1024 throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Renlenor.Controls.SchemeEditor;
using Configurator.Model;
using Configurator.Enums;
using Configurator.HardWorks;
using Configurator.Interfaces;
using System.Windows;
using Configurator.ImportExport;
using Configurator.ImportExport.ConfigReverse;

namespace Configurator.NewModel
{
    public class DebuggingVM
    {
        #region Static defString

        /// <summary>
        /// The masks leave these values unchanged, since each is below 0xFFFF.
        /// BitConverter.GetBytes of an int still yields four bytes in platform byte order.
        /// </summary>
        public static byte[] Stop = BitConverter.GetBytes(0xFFFF & 5600);
        public static byte[] Play = BitConverter.GetBytes(0xFFFF & 5601);
        public static byte[] Pause = BitConverter.GetBytes(0xFFFF & 5603);
        public static byte[] OneRunConfig = BitConverter.GetBytes(0xFFFF & 5604);
        public static byte[] IncludeAll = BitConverter.GetBytes(0xFFFF & 5605);
        /// <summary>
        /// Register that WrapPacket writes its extra command to. channel_connection skips payload
        /// decoding for replies to requests sent to this register.
        /// </summary>
        public static ushort Debugging = 0xFFFF & 54;
        /// <summary>
        /// Register whose reply channel_connectionEvent turns into a controller-state message box.
        /// </summary>
        public static ushort Service = 0xFFFF & 254;

        #endregion

        #region Private fields

        /// <summary>
        /// Read groups built once by WrapPacket. Each one holds the sorted leg addresses it covers,
        /// a byte length and the first address.
        /// </summary>
        private List<Packet> packets = new List<Packet>();
        /// <summary>
        /// Maps one connection point to each distinct address. When two legs share an address, the
        /// first one found keeps it.
        /// </summary>
        private Dictionary<ConnectionPointVM, int> adressDictionary = new Dictionary<ConnectionPointVM, int>();
        //Транспорт
        private ComTransport comTransport = ComTransport.Instance;
        /// <summary>
        /// The configuration bytes passed with every Send call.
        /// </summary>
        private byte[] config;
        private ISchemeVM model;
        #endregion

        public DebuggingVM(byte[] config, ISchemeVM model)
        {
            this.config = config;
            this.model = model;
        }

        public ISchemeVM Model
        {
            get { return this.model; }
        }

        /// <summary>
        /// Возвращает структуру проекта
        /// </summary>
        public byte[] CompileConfiguration
        {
            get
            {
                return config;
            }
        }

        /// <summary>
        /// Builds the polling request set and sends it as one batch. The optional command is
        /// written first, then one read goes out per cached packet. Replies go to
        /// channel_connection.
        /// </summary>
        public void WrapPacket(byte[] additionalCommand)
        {
            App.SetBusy("Считывание адресов");
            List<byte[]> transSend = new List<byte[]>();
            // Only filled while empty, so a second call reuses the table from the first.
            if (adressDictionary.Count == 0)
            {
                foreach (var fb in this.model.FBs)
                {
                    foreach (var legInput in fb.Inputs)
                    {
                        // Constants and Variable-type registers are not polled.
                        if (!legInput.IsConst && legInput.RegisterType != RegType.Variable)
                        {
                            // Address.Value is read without a null check for inputs. Outputs below
                            // skip legs that have no address.
                            if (!adressDictionary.Values.Contains(legInput.Adress.Value))
                            {
                                adressDictionary.Add(legInput , legInput.Adress.Value);
                            }
                        }
                    }

                    foreach (var legOut in fb.Outputs)
                    {
                        if (!legOut.IsConst && legOut.RegisterType != RegType.Variable)
                        {
                            if (legOut.Adress != null)
                            {
                                if (!adressDictionary.Values.Contains(legOut.Adress.Value))
                                {
                                    adressDictionary.Add(legOut, legOut.Adress.Value);
                                }
                            }
                        }
                    }

                }
            }
            // Groups sorted addresses into reads whose span, from the group's first address to the
            // end of the latest item, is at most 62 bytes.
            if (packets.Count == 0)
            {
                var sortedAdress = adressDictionary.OrderBy(v => v.Value);
                var old = new List<int>();

                var k = 0;
                foreach (var a in sortedAdress)
                {
                    // Byte width of the item: BIT and UINT_08 take 1 byte, UINT_16 takes 2, and
                    // any other type takes 4.
                    int b = 0;
                    switch (a.Key.DataType)
                    {
                        case DataType.BIT: b = 1; break;
                        case DataType.UINT_08: b = 1; break;
                        case DataType.UINT_16: b = 2; break;
                        default: b = 4; break;
                    }
                    if (old.Count != 0)
                    {
                        // Span from the group start through this item. For example, if the start
                        // is 0 and this is a 4-byte item at 10, then 10 - 0 + 4 = 14, which fits.
                        // If the next is a 4-byte item at 60, the span is 64, so group [0,10]
                        // closes with length 14 and 60 starts a new group.
                        var temp = a.Value - old.First() + b;
                        if (temp <= 62)
                        {
                            k = temp;
                        }
                        else
                        {
                            packets.Add(new Packet(old.ToArray(), k, old.First()));
                            // The new group starts at this item, so its length is just this item's
                            // width. The address itself is added to old just below.
                            k = b;
                            old.Clear();
                        }
                    }
                    else
                    {
                        // Reached only for the very first item, when k is still 0.
                        k += b;
                    }
                    old.Add(a.Value);
                }
                // Flushes the last open group, which the loop never closes itself.
                if (old.Count != 0)
                {
                    packets.Add(new Packet(old.ToArray(), k, old.First()));
                }
            }
            // The command goes ahead of the reads, so its reply arrives first.
            if (additionalCommand != null)
            {
                var packAdd = this.comTransport.CreatePackets(EAction.WRITE, Debugging, additionalCommand, true);
                foreach (var p in packAdd)
                {
                    transSend.Add(p);
                }
            }
            foreach (var p in packets)
            {
                // The device register is the packet start plus 1024. The single payload byte is
                // the number of bytes to read, which fits because lengths never exceed 62.
                var packSend = this.comTransport.CreatePackets(EAction.READ, (ushort)(p.StartAdress + 1024), new byte[] { (byte)p.Length }, true);
                foreach (var p1 in packSend)
                {
                    transSend.Add(p1);
                }
            }
            comTransport.Send(transSend, this.CompileConfiguration, this.channel_connection);
        }

        /// <summary>
        /// Sends one request outside the polling batch. Its reply is handled by
        /// channel_connectionEvent.
        /// </summary>
        public void SendCommand(EAction action, ushort register, byte[] bytes)
        {
            comTransport.Send(action, register, bytes, this.channel_connectionEvent, true);
        }

        /// <summary>
        /// Writes a register and then reads the same register back in the same batch, so the
        /// callback can refresh the displayed value. Here register is a device register, which is
        /// the connection point address plus 1024.
        /// </summary>
        public void WriteRegisterValue(ushort register,  byte[] bytes)
        {
            var packs = this.comTransport.CreatePackets(EAction.WRITE, register, bytes, true);
           var cp = model.ConnectionPoints.FirstOrDefault(v => v.Adress == register - 1024 && v.Adress != null);

            ushort len = 0;

            // Types not listed leave len at 0. The read-back then asks for zero bytes.
            switch (cp.DataType)
            {
                case DataType.BIT: len = 1; break;
                case DataType.UINT_08: len = 1; break;
                case DataType.UINT_16: len = 2; break;
                case DataType.UINT_32: len = 4; break;
                case DataType.FLOAT: len = 4; break;
                case DataType.TIME: len = 4; break;
            }
            var packs1 = comTransport.CreatePackets(EAction.READ, register, new byte[] { (byte)len }, true);
            foreach (var p1 in packs1)
            {
                packs.Add(p1);
            }
            comTransport.Send(packs, config, WriteRegisterValueCallback);
        }

        /// <summary>
        /// Handles replies to WriteRegisterValue. Only READ_SUCCESFUL replies change data, so the
        /// write's reply just advances the queue.
        /// </summary>
        private void WriteRegisterValueCallback(object sender, ConnectionEventArgs e)
        {
            EStatus result = EStatus.UNKNOWN_ERROR;
            List<byte[]> morePackets = null;
            // The unwrap and the value updates run on the UI thread. result is read after Invoke
            // returns.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //Пришел ответ - нужна его проверка: Если ошибка - выводим, если ок.
                result = comTransport.Protocol.Unwrap(e.Message, e.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out morePackets);
                if (result == EStatus.READ_SUCCESFUL)
                {
                    var data = new List<byte>();
                    // The payload runs from offset 11 up to the last three bytes, which are
                    // excluded. A 16-byte reply gives indices 11 and 12, which is 2 bytes and is
                    // decoded as a UInt16.
                    for (var i = 11; i < e.Message.Length - 3; i++)
                    {
                        data.Add(e.Message[i]);
                    }
                    uint current = 0;
                    switch (data.Count)
                    {
                        case 1:
                            current = data[0];
                            break;
                        case 2:
                            current = BitConverter.ToUInt16(data.ToArray(), 0);
                            break;
                        case 4:
                            current = BitConverter.ToUInt32(data.ToArray(), 0);
                            break;
                        // Payload sizes other than 1, 2 or 4 store 0.
                        default:
                            break;
                    }
                    // Bytes 9 and 10 of the reply hold the register, which is matched against
                    // connection point addresses after subtracting 1024.
                    var register = BitConverter.ToUInt16(e.Message, 9);
                    foreach (var cp in model.ConnectionPoints)
                    {
                        if(cp.Adress != null && cp.Adress == register - 1024)
                        {
                            cp.CurrentValue = (Variant)current;
                        }
                    }
                }
            }));
            // Any extra packets that Unwrap returns are not queued in this callback, unlike in the
            // other two.
            if (result == EStatus.READ_SUCCESFUL || result == EStatus.WRITE_SUCCESFUL)
            {
                if (!comTransport.ComConnect.isSendFinished)
                {
                    // More packets are pending, so this callback stays attached and Finalize is
                    // skipped.
                    comTransport.ComConnect.Send();
                    return;
                }
            }
            else
            {
                MessageBox.Show("Ошибка при взаимодействии с контроллером: \n " + result.ToString());
            }
            // Reached when the batch is complete or after an error has been shown.
            comTransport.Finalize(this.WriteRegisterValueCallback);
        }

        /// <summary>
        /// Handles each reply in the WrapPacket batch. Read replies are spread over every
        /// function-block leg whose address falls inside the packet.
        /// </summary>
        private void channel_connection(object sender, ConnectionEventArgs e)
        {
            EStatus result = EStatus.UNKNOWN_ERROR;
            List<byte[]> morePackets = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                //Пришел ответ - нужна его проверка: Если ошибка - выводим, если ок.
                result = comTransport.Protocol.Unwrap(e.Message, e.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out morePackets);
                // The address comes from the request, not the reply. It is the register this reply
                // answers.
                var adress = BitConverter.ToUInt16(new byte[] {
                                        e.SendMessage[9],
                                        e.SendMessage[10]
                                    }, 0);
                if (adress != (Debugging))
                {
                    try
                    {
                        // Packets are located by start address, so two packets must never share
                        // one. Grouping sorted, deduplicated addresses ensures this.
                        var p = this.packets.FirstOrDefault(v => v.StartAdress == (adress - 1024));
                        if (p.IsInit)
                        {
                            var bytes = new List<byte>();
                            var bytesDictionary = new Dictionary<ushort, byte>();
                            // Takes p.Length payload bytes from offset 11 and keys each one by its
                            // absolute address. For a packet starting at 10, byte 11 of the
                            // message maps to address 10, byte 12 to address 11, and so on.
                            for (var i = 11; i < 11 + p.Length; i++)
                            {
                                bytes.Add(e.Message.ElementAt(i));
                            }
                            //Разобрать полученный массив по реальным адресам
                            int address = 0;
                            foreach (var b in bytes)
                            {
                                bytesDictionary.Add((ushort)(p.StartAdress + address), b);
                                ++address;
                            }
                            //Связать те, которые есть
                            foreach (var addF in p.ArrayAdress)
                            {
                                foreach (var go in model.FBs)
                                {
                                    foreach (var gleg in go.AllLegs)
                                    {
                                        if (gleg.Adress == addF)
                                        {
                                            long temp = 0;
                                            byte b3 = 0, b4 = 0;

                                            // Values are assembled from consecutive addresses. If
                                            // a leg at 10 is UINT_16 and bytes 10 and 11 are 0x34
                                            // and 0x12, the value is 0x1234, which is 4660.
                                            switch (gleg.DataType)
                                            {
                                                case DataType.BIT: temp = bytesDictionary.Single(v => v.Key == addF).Value; break;
                                                case DataType.UINT_08: temp = bytesDictionary.Single(v => v.Key == addF).Value; break;
                                                case DataType.UINT_16:
                                                    var b1 = bytesDictionary.Single(v => v.Key == addF).Value;
                                                    var b2 = bytesDictionary.Single(v => v.Key == addF + 1).Value;
                                                    temp = BitConverter.ToUInt16(new byte[] { b1, b2 }, 0);
                                                    break;
                                                // Four bytes are needed for any other type. Single
                                                // throws if one of them lies outside the bytes read,
                                                // and the catch below reports that.
                                                default:
                                                    var b11 = bytesDictionary.Single(v => v.Key == addF).Value;
                                                    var b22 = bytesDictionary.Single(v => v.Key == addF + 1).Value;
                                                    b3 = bytesDictionary.Single(v => v.Key == addF + 2).Value;
                                                    b4 = bytesDictionary.Single(v => v.Key == addF + 3).Value;
                                                    temp = BitConverter.ToUInt32(new byte[] { b11, b22, b3, b4 }, 0);
                                                    break;
                                            }
                                            // The tooltip action is created before CurrentValue is
                                            // assigned but runs after it, so it shows the new
                                            // value.
                                            Action b = new Action(() =>
                                            {
                                                gleg.Visual.ToolTip = "Тип данных : " + gleg.DataTypeString + "\nТекущее значение : " + gleg.CurrentValue;
                                            });
                                            gleg.CurrentValue = (Variant)Convert.ToDouble(temp);
                                            App.DoItSync(b);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Any decoding exception is shown in full and does not stop the reply
                        // handling below.
                        MessageBox.Show(ee.ToString());
                    }
                }
            }));
            if (result == EStatus.READ_SUCCESFUL || result == EStatus.WRITE_SUCCESFUL)
            {
                // Extra packets produced by Unwrap are queued before deciding whether the batch
                // has finished.
                if (morePackets != null)
                {
                    this.comTransport.ComConnect.AddPacketForSend(morePackets);
                }
                if (!comTransport.ComConnect.isSendFinished)
                {
                    comTransport.ComConnect.Send();
                    return;
                }
                else
                {
                    // The batch is complete, so the busy indicator set in WrapPacket is cleared.
                    App.Unbusy();
                }
            }
            else
            {
                if (result != EStatus.READ_SUCCESFUL && result != EStatus.WRITE_SUCCESFUL)
                {
                    // On failure the busy state is cleared before the error is shown.
                    App.Unbusy();
                    MessageBox.Show("Ошибка при взаимодействии с контроллером: \n " + result.ToString());
                }
            }
            // Detaches this handler once the batch ends, whether by completion or by error.
            comTransport.Finalize(this.channel_connection);
        }

        /// <summary>
        /// Handles replies to SendCommand. Unlike the other callbacks it unwraps on the calling
        /// thread and marshals only the message boxes through App.DoItSync.
        /// </summary>
        private void channel_connectionEvent(object sender, ConnectionEventArgs e)
        {
            List<byte[]> morePackets = null;
            EStatus result = EStatus.UNKNOWN_ERROR;
            //Пришел ответ - нужна его проверка: Если ошибка - выводим, если ок.
            result = comTransport.Protocol.Unwrap(e.Message, e.SendMessage, comTransport.Command, comTransport.RouteList, comTransport.ReadConfigStream, out morePackets);
            if (result == EStatus.READ_SUCCESFUL || result == EStatus.WRITE_SUCCESFUL)
            {
                if (morePackets != null)
                {
                    comTransport.ComConnect.AddPacketForSend(morePackets);
                }
                if (!comTransport.ComConnect.isSendFinished)
                {
                    comTransport.ComConnect.Send();
                    return;
                }
                else
                {
                    Action b = new Action(() =>
                    {
                        // The register is taken from the request bytes 9 and 10, as in
                        // channel_connection.
                        ushort register = BitConverter.ToUInt16(new byte[] {
                                                        e.SendMessage[9],
                                                        e.SendMessage[10]
                                                    }, 0);
                        if (register == Service)
                        {
                            string text = "";
                            // The first payload byte gives the controller state. Values 0, 1 and 3
                            // each have their own text, and any other value shows the error text.
                            switch (e.Message[11])
                            {
                                case 0:
                                    text = "Выключено все";
                                    break;
                                case 1:
                                    text = "Остановлен межмодуль, включено исполнение логики";
                                    break;
                                case 3:
                                    text = "Включено все";
                                    break;
                                default: text = "Ошибка"; break;
                            }
                            MessageBox.Show(text, "Состояние контроллера");
                        }
                    });
                    App.DoItSync(b);
                }
            }
            else
            {
                if (result != EStatus.READ_SUCCESFUL && result != EStatus.WRITE_SUCCESFUL)
                {
                    App.DoItSync(new Action(() =>
                    {
                        MessageBox.Show("Ошибка при взаимодействии с контроллером: \n " + result.ToString());
                    }));
                }
            }

            // Runs after completion or error. It is skipped while more packets are still pending.
            comTransport.Finalize(this.channel_connectionEvent);
        }
    }
}
