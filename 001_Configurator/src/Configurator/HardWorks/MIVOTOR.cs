/*
 * Builds and parses frames for the MIVOTOR serial protocol, which reads and writes device
 * registers, including a multi-step configuration exchange on register 888. Wrap turns one request
 * into a list of frames delimited by 0x7E. It uses createDatagramm to split data so each frame
 * fits the 80-byte limit, and createPacket to add the header, the route addresses and the CRC. For
 * a configuration write it also appends frames that calculate the CRC, read it back, apply the
 * configuration and read the error flags. The caller sends each frame, uses IsCompletePacket to
 * decide when a reply has fully arrived, and passes the reply to Unwrap, which unpacks it, maps it
 * to an EStatus, waits after slow commands and appends read data to a stream. A configuration read
 * runs in two stages: Wrap only requests the length register, and Unwrap's handling of that reply
 * returns, through morePackets, the read frames built by wrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.IO;

namespace Configurator.HardWorks
{
    public class MIVOTOR
    {
        #region Константы
        /// <summary>
        /// Register that holds the configuration. A write to it makes Wrap append the four
        /// follow-up frames, and a read of it starts the length-then-data sequence.
        /// </summary>
        private const ushort CONFIG_REGISTER = 888;
        private const ushort APPLY_CONFIG_REGISTER = 50; //4м40 ~ 4.67с
        private const ushort CALC_CRC_CONFIG_REGISTER = 56;//1м20    
        private const ushort CONFIG_CRC_READ_REGISTER = 58;
        private const ushort CONFIG_ERROR_FLAGS_REGISTER = 300;//0 0 - норм  другое - ошибка
        private const ushort LENGTH_CONFIG_REGISTER = 892;
        /// <summary>
        /// A reply whose first two data bytes decode to this address carries an error code in its
        /// third byte instead of register data.
        /// </summary>
        private const ushort ERROR_REGISTER = 0xFFFF;        
        private const ushort CALC_CRC_CONFIG_COMMAND = 0x1644;   // = 5700
        private const ushort APPLY_CONFIG_COMMAND = 0x1518;     // = 5400
        #endregion
        #region Команды
        private static string WRITE_COMMAND = "FS";
        private static string READ_COMMAND = "FR";
        #endregion
        /// <summary>
        /// Upper bound for one whole frame, 0x7E pilots included. It sets how many data bytes each
        /// frame built by Wrap can carry.
        /// </summary>
        static byte MAX_PACKET_LENGTH = 80;      //  макс длина пакета MIVOTOR для ФБ
        /// <summary>
        /// BitConverter gives the bytes in the host's order. On a little-endian machine that is low
        /// byte first, which matches how createDatagramm and createPacket write addresses.
        /// </summary>
        static byte[] CALC_CRC_CONFIG_REGISTER_BYTES = BitConverter.GetBytes(CALC_CRC_CONFIG_REGISTER);
        static byte[] CALC_CRC_CONFIG_COMMAND_BYTES = BitConverter.GetBytes(CALC_CRC_CONFIG_COMMAND);

        static byte[] APPLY_CONFIG_COMMAND_BYTES = BitConverter.GetBytes(APPLY_CONFIG_COMMAND);
        static byte[] APPLY_CONFIG_REGISTER_BYTES = BitConverter.GetBytes(APPLY_CONFIG_REGISTER);

        static byte[] CONFIG_CRC_READ_REGISTER_BYTES = BitConverter.GetBytes(CONFIG_CRC_READ_REGISTER);

        static byte[] CONFIG_ERROR_FLAGS_REGISTER_BYTES = BitConverter.GetBytes(CONFIG_ERROR_FLAGS_REGISTER);

        public MIVOTOR()
        {
        }
        #region Методы упаковки, распаковки и проверки пакетов   
        /// <summary>
        /// Формирование пакета данных протокола MIVOTOR. В зависимоти от кол-ва данных в messageData создаётся несколько пакетов.
        /// При создании пакета MIVOTOR добавляется содержимое списка роута.
        /// </summary>
        /// <param name="data">Данные для отправки, без указания типа данных</param>
        /// <param name="desc">тип действия(чтение или запись)</param>
        /// <returns>Сформированный пакет MIVOTOR</returns>
        public List<byte[]> Wrap(byte[] data, Description desc, List<RouteItem> routeList)
        {
            MIVOTORProperty _setting = (MIVOTORProperty)desc.setting;
            List<byte[]> packetList = new List<byte[]>();

            byte[] datagramm;
            byte[] packet;
            uint numberOfPacket = 0;//используется в основном(не при взаимодействии с ЦСМ)            
            // Reserves 2*(routes+1)+10 bytes for framing. With one route: 80-(4+10)=66 bytes for
            // the datagram, which holds 2 address bytes plus up to 64 data bytes (60 for a
            // configuration write, which also carries a 4-byte offset).
            byte maxDatagrammLength = (byte)(MAX_PACKET_LENGTH - (2 * (routeList.Count + 1) + 6 + 2 + 2));//макс длина - выделение места под роут,адрес,длину и контр сумму                                          
            int bytesLength;

            //универсальный датаграмм для режима 24
            if ((_setting.RegisterAddress == CONFIG_REGISTER) && (desc.action == EAction.READ))
            {
                // Writes four zero bytes starting at register 0x0378 (888, low byte first).
                datagramm = new byte[] { (byte)(0x78), (byte)0x03, 0x00, 0x00, 0x00, 0x00 };
                packet = createPacket(routeList, datagramm, EAction.WRITE);//переключение окна
                packetList.Add(packet);
                // Reads from 0x037C (892, LENGTH_CONFIG_REGISTER): 2 bytes when IsFb32, otherwise
                // 4. Unwrap recognizes the reply by its data length of 4 or 6 and only then builds
                // the actual data reads.
                datagramm = new byte[] { (byte)(0x7C), (byte)0x03, (byte)(_setting.IsFb32 ? 0x02 : 0x04) };
                packet = createPacket(routeList, datagramm, EAction.READ);//запрос на чтение 
                packetList.Add(packet);
                return packetList;
            }


            // For a write, the amount is the whole data array. For a read, data[0] holds the
            // requested byte count. createDatagramm lowers bytesLength through its ref parameter
            // on each pass, so the loop ends once everything is covered.
            bytesLength = desc.action == EAction.WRITE ? data.Length : data[0];
            while (bytesLength > 0)
            {
                // numberOfPacket is passed by ref as the running byte offset into data, so each
                // following datagram starts where the previous one stopped.
                datagramm = createDatagramm(data, desc, maxDatagrammLength, ref numberOfPacket, ref bytesLength);
                packet = createPacket(routeList, datagramm, desc.action);
                packetList.Add(packet);
            }
            //пакеты в кол-ве 4х штук для отработки конфигурации
            if (_setting.RegisterAddress == CONFIG_REGISTER)
            {
                if (desc.action == EAction.WRITE)
                {
                    // The order of these four frames matters. The device first calculates the
                    // configuration CRC (5700 into register 56), then the CRC is read back from
                    // 58, then the configuration is applied (5400 into 50), and finally register
                    // 300 is read to check the error flags. Unwrap waits after the writes to 56
                    // and 50.
                    packet = createPacket(routeList, new byte[] { CALC_CRC_CONFIG_REGISTER_BYTES[0], CALC_CRC_CONFIG_REGISTER_BYTES[1], CALC_CRC_CONFIG_COMMAND_BYTES[0], CALC_CRC_CONFIG_COMMAND_BYTES[1] }, EAction.WRITE);
                    packetList.Add(packet);
                    packet = createPacket(routeList, new byte[] { CONFIG_CRC_READ_REGISTER_BYTES[0], CONFIG_CRC_READ_REGISTER_BYTES[1], 0x02 }, EAction.READ);
                    packetList.Add(packet);
                    packet = createPacket(routeList, new byte[] { APPLY_CONFIG_REGISTER_BYTES[0], APPLY_CONFIG_REGISTER_BYTES[1], APPLY_CONFIG_COMMAND_BYTES[0], APPLY_CONFIG_COMMAND_BYTES[1] }, EAction.WRITE);
                    packetList.Add(packet);
                    packet = createPacket(routeList, new byte[] { CONFIG_ERROR_FLAGS_REGISTER_BYTES[0], CONFIG_ERROR_FLAGS_REGISTER_BYTES[1], 0x02 }, EAction.READ);
                    packetList.Add(packet);
                }
            }
            return packetList;
        }


        /// <summary>
        /// Распаковка и проверка пакета MIVOTOR(для одного пакета с учетом ретрансляции)
        /// </summary>
        /// <param name="message">полный пакет,в котором проверяем CRC,старт/стоп байты etc</param>
        /// <param name="sendMessage">Отосланный пакет</param>
        /// <param name="data">Отосланные данные</param>
        /// <param name="routeList">Список роутера - для последующей генерации пакетов</param>
        /// <param name="readConfigStream">Поток для прочитанных данных</param>
        /// <param name="morePackets">пакеты, которые нужно отослать для вычитывания недостающего кол-ва данных по найденному размеру страницы</param>
        /// <returns>EStatus-Код ошибки(если по нулям-то все норм,иначе нет)</returns>
        public EStatus Unwrap(byte[] message, byte[] sendMessage, byte[] data, List<RouteItem> routeList, Stream readConfigStream, out List<byte[]> morePackets)
        {
            morePackets = null;
            try
            {
                // Steps run from cheap to expensive: an empty reply counts as a timeout, then size
                // and pilot bytes are checked before the frame is parsed. Any exception in the
                // later steps, such as indexing past a short data array, falls through to the
                // outer catch as UNKNOWN_ERROR.
                if (message == null || message.Length == 0)//пустой - таймаут
                    return EStatus.CONTROLLER_TIMEOUT;
                if (message.Length < 12 || message.Length > 90)//слишком маленький
                    return EStatus.SMALL_PACKET;
                if (message[0] != 0x7E || message[message.Length - 1] != 0x7E)//нет пилотов
                    return EStatus.NO_PILOT;

                int numberOfBytesAddress;
                MIVOTORPacket pack=unPack(message);
                if (pack == null)
                    return EStatus.BAD_PACKET;
                numberOfBytesAddress = 2;

                // The first two data bytes echo the register address, low byte first on a
                // little-endian host. The error, write, CRC and length branches below all choose
                // their result by this value.
                ushort regAddr = BitConverter.ToUInt16(new[] { pack.Data[0], pack.Data[1] }, 0);
                if (pack.Command == "??")
                    return EStatus.UNKNOWN_COMMAND;

                if (regAddr == ERROR_REGISTER)
                {
                    if (pack.Data.Length < 3)
                        return EStatus.UNKNOWN_ERROR;
                    // Codes 1 to 8 map one-to-one onto the EStatus names of the Modbus exception
                    // codes; any other value gives UNKNOWN_ERROR.
                    switch (pack.Data[2])
                    {
                            case 0x01:
                                return EStatus.ILLEGAL_FUNCTION;
                            case 0x02:
                                return EStatus.ILLEGAL_DATA_ADDRESS;
                            case 0x03:
                                return EStatus.ILLEGAL_DATA_VALUE;
                            case 0x04:
                                return EStatus.SLAVE_DEVICE_FAILURE;
                            case 0x05:
                                return EStatus.ACKNOWLEDGE;
                            case 0x06:
                                return EStatus.SLAVE_DEVICE_BUSY;
                            case 0x07:
                                return EStatus.NEGATIVE_ACKNOWLEDGE;
                            case 0x08:
                                return EStatus.MEMORY_PARITY_ERROR;
                            default:
                                return EStatus.UNKNOWN_ERROR;
                    }
                }

                // unPack always builds Command from two characters, so this substring test is true
                // only when the reply command is exactly "FS".
                if (WRITE_COMMAND.Contains(pack.Command))
                {
                    switch(regAddr)
                    {
                            //запись в регистр 50 - ожидание применения конфигурации
                            case APPLY_CONFIG_REGISTER:
                                // Blocks the calling thread so the device has time to apply the
                                // configuration before the next frame (the error-flag read) is
                                // sent. The 1-second wait below does the same for the CRC
                                // calculation.
                                Thread.Sleep(4 * 1000);
                                break;
                            //запись в регистр 56 - ожидание расчёта CRC
                            case CALC_CRC_CONFIG_REGISTER:
                                Thread.Sleep(1000);
                                break;
                            case CALC_CRC_CONFIG_REGISTER+1:
                                break;
                            case CONFIG_CRC_READ_REGISTER:
                                break;
                            case CONFIG_ERROR_FLAGS_REGISTER:
                                break;
                    }
                    return EStatus.WRITE_SUCCESFUL;
                }


                if (regAddr == CONFIG_CRC_READ_REGISTER)
                {
                    byte[] tmpData = data;//для проверки CRC
                    // Compares the last two bytes of the sent data with the CRC the device
                    // reports, accepting either byte order. For example, data ending in 0x12 0x34
                    // matches a reply of 34 12 or 12 34.
                    if ((tmpData[tmpData.Length - 1] == pack.Data[2] && tmpData[tmpData.Length - 2] == pack.Data[3]) ||
                       (tmpData[tmpData.Length - 1] == pack.Data[3] && tmpData[tmpData.Length - 2] == pack.Data[2]))
                        return EStatus.READ_SUCCESFUL;
                    else
                        return EStatus.WRONG_CONFIG_CRC;
                }

                if (regAddr == CONFIG_ERROR_FLAGS_REGISTER)
                {
                    // Register 300 is read as two bytes, and only 00 00 counts as success.
                    if (pack.Data[2] == 0x00 && pack.Data[3] == 0x00)
                        return EStatus.WRITE_SUCCESFUL;
                    else
                        return EStatus.ERROR_CONFIG;
                }

                //длина в 4х байтовом значении (длина - только пока ничего не прочитано: последний кусок данных бывает тех же размеров)
                if (regAddr == LENGTH_CONFIG_REGISTER && pack.Data.Length == 4 && readConfigStream.Length == 0)
                {
                    // The bytes are reversed before BitConverter reads them, so the length is
                    // taken as big-endian. For example, Data[2]=0x01 and Data[3]=0x2C give 300,
                    // which wrap turns into one window write plus reads of 64, 64, 64, 64 and 44
                    // bytes.
                    uint bytesLength = BitConverter.ToUInt16(new[] { pack.Data[numberOfBytesAddress + 1], pack.Data[numberOfBytesAddress] }, 0);
                    morePackets = wrap(routeList, bytesLength);
                    return EStatus.READ_SUCCESFUL;
                }

                //длина в 6и байтовом значении
                if (regAddr == LENGTH_CONFIG_REGISTER && pack.Data.Length == 6 && readConfigStream.Length == 0)
                {
                    // Same as above for a 4-byte length: Data[2] is the most significant byte and
                    // Data[5] the least.
                    uint bytesLength = BitConverter.ToUInt32(new[] { pack.Data[numberOfBytesAddress + 3], pack.Data[numberOfBytesAddress + 2], pack.Data[numberOfBytesAddress + 1], pack.Data[numberOfBytesAddress] }, 0);
                    morePackets = wrap(routeList, bytesLength);
                    return EStatus.READ_SUCCESFUL;
                }

                // Any other read reply is register data. Everything after the 2 address bytes is
                // appended to the stream, so replies must be passed in the order the read frames
                // were sent.
                byte[] regWindow = new byte[pack.Data.Length - 2];
                Array.Copy(pack.Data, 2, regWindow, 0, pack.Data.Length - numberOfBytesAddress);
                try
                {
                    // A failed stream write is swallowed and the reply still reports
                    // READ_SUCCESFUL.
                    readConfigStream.Write(regWindow, 0, pack.Data.Length - 2);
                }
                catch { }

                return EStatus.READ_SUCCESFUL;
            }
            catch
            {
                return EStatus.UNKNOWN_ERROR;
            }
        }
        /// <summary>
        /// Index 0 is the leading 0x7E, so index 2 holds the 0xF0 marker and index 3 the length
        /// byte. That length counts from the argument byte through the CRC, so the frame is
        /// complete when Count equals length+2 (the two pilots). For example, a length of 13
        /// completes at 15 bytes. Without the marker, a buffer is treated as complete only at the
        /// 80-byte maximum.
        /// </summary>
        public bool IsCompletePacket(List<byte> message)
        {
            if (message.Count < 4)
                return false;
            if (message[2] == 0xF0)
            {
                if (message[3] == message.Count - 2)
                    return true;
            }
            else if (message.Count == 80)
                return true;
            return false;
        }
        #endregion
        #region Методы вспомогательные
        /// <summary>
        /// Создаёт пакет MIVOTOR,вставляя в него аргумент пакета роута,длину пакета,командный байт датаграмма и контр. сумму.
        /// </summary>
        /// <param name="routeList">Список адресов роута для создания пакета</param>
        /// <param name="datagramm">Датаграмм данных</param>
        /// <returns>Пакет данных MIVOTOR</returns>
        private byte[] createPacket(List<RouteItem> routeList, byte[] datagramm, EAction action)
        {
            List<byte> packet = new List<byte>();
            // The low bits carry the number of route entries and 0x10 is set on top. unPack clears
            // that bit again to find how many address pairs to skip.
            packet.Add((byte)(routeList.Count | 0x10));//аргумент пакета
            //routelist adress
            packet.Add(0xF0);
            // Counts the 6 header bytes (argument, 0xF0, length, spare, 2 command chars), 2 per
            // route entry, the datagram and the 2 CRC bytes, but not the two 0x7E pilots. With one
            // route and a 3-byte datagram: 6+2+3+2=13.
            packet.Add((byte)(6 + (2 * routeList.Count) + datagramm.Length + 2));//длина пакета           
            packet.Add(0x00);//доп байт
            //присваивание команды пакета - в зависимости от записи или чтения
            if (action == EAction.WRITE)
            {
                packet.Add((byte)WRITE_COMMAND[0]);
                packet.Add((byte)WRITE_COMMAND[1]);
            }
            else
            {
                packet.Add((byte)READ_COMMAND[0]);
                packet.Add((byte)READ_COMMAND[1]);
            }


            int addr;
            // Every route entry except the last is written as its 16-bit address, low byte first,
            // with the connection type's Kod shifted into bits 4 to 6 of the high byte. The last
            // entry is written below as a plain address. At least one entry is needed because the
            // code reads routeList[Count-1].
            for (int route_item_index = 0; route_item_index < routeList.Count - 1; route_item_index++)//первый адрес в роуте - последний в 8ми битном значении
            {
                addr = routeList[route_item_index].Address;
                packet.Add((byte)(addr));
                packet.Add((byte)(((byte)(((addr & 0xFF00) >> 8)) | (byte)((routeList[route_item_index].ConnectionType.Kod) << 4 & 0x70))));
            }

            ushort addr2 = (ushort)routeList[routeList.Count - 1].Address;
            packet.Add((byte)addr2);
            packet.Add((byte)(addr2 >> 8));
            packet.AddRange(datagramm);
            // The CRC covers everything from the argument byte through the datagram. It is
            // computed before the pilots are added, so neither 0x7E is included, and it is
            // appended low byte first.
            ushort CRC = HardWorks.MIVOTOR.GetCRC(packet.ToArray());
            packet.Add((byte)(CRC));
            packet.Add((byte)(CRC >> 8));
            packet.Add(0x7E);
            // The leading pilot is inserted last so it stays outside the CRC.
            packet.Insert(0, 0x7E);
            return packet.ToArray();
        }

        /// <summary>
        /// Формирует датаграмм с учетом размера пакета MIVOTOR-80 байт
        /// </summary>
        /// <param name="data">данные,отсылаемые в ФБ не с учетом типа данных</param>
        /// <param name="desc">тип действия-чтение или запись</param>
        /// <param name="maxLength">максимальная длина пакета-вычисляется на основе кол-ва адресов в роуте</param>
        /// <param name="window_offset">смещение в данных для записи</param>
        /// <param name="bytesLength">остаток данных</param>
        /// <returns>Датаграмм для вставки в пакет MIVOTOR</returns>
        private byte[] createDatagramm(byte[] data, Description desc, byte maxLength, ref uint window_offset, ref int bytesLength)
        {
            MIVOTORProperty _setting = (MIVOTORProperty)desc.setting;
            List<byte> datagramm = new List<byte>();
            byte length = maxLength;
            //формируем байты адреса                    
            if (_setting.RegisterAddress == CONFIG_REGISTER && desc.action == EAction.READ)
            {
                // Moves the address to register+4, the same shift that turns 888 into the length
                // register 892.
                datagramm.Add((byte)(_setting.RegisterAddress + 4));
                datagramm.Add((byte)((_setting.RegisterAddress + 4) >> 8));
            }
            else
            {
                datagramm.Add((byte)(_setting.RegisterAddress));
                datagramm.Add((byte)((_setting.RegisterAddress) >> 8));
            }
            length -= 2;

            if (desc.action == EAction.WRITE)
            {
                //для конфигурации(регистр 888) 
                if (_setting.RegisterAddress == CONFIG_REGISTER)
                {                    
                    // The 32-bit offset is sent with its upper 16-bit half first and each half low
                    // byte first. Offset 0x00010002 becomes 01 00 02 00.
                    datagramm.Add((byte)(window_offset >> 16));
                    datagramm.Add((byte)(window_offset >> 24));
                    datagramm.Add((byte)(window_offset));
                    datagramm.Add((byte)(window_offset >> 8));
                    length -= 4;
                }
                // Takes the smallest of the array size, the room left in the datagram and the
                // bytes still unsent. With one route, a 150-byte configuration write gives chunks
                // of 60, 60 and 30 at offsets 0, 60 and 120.
                int tmp = Math.Min(Math.Min(data.Length, length), bytesLength);
                for (uint i = window_offset; i < window_offset + tmp; i++)
                {
                    datagramm.Add(data[i]);
                }
                bytesLength -= (ushort)tmp;
                window_offset += (ushort)tmp;
            }
            else
            {
                // A read datagram holds only the address and a count byte, so the count is capped
                // at maxLength-4. With one route (maxLength 66) a request for 100 bytes becomes
                // 62, then 38.
                ushort tmpByteLength = (ushort)(bytesLength < maxLength - 4 ? bytesLength : maxLength - 4);
                datagramm.Add((byte)(tmpByteLength));
                bytesLength -= tmpByteLength;
            }
            return datagramm.ToArray();
        }


        /// <summary>
        /// Распаковка принятого одиночного пакета
        /// </summary>
        /// <param name="message">Необрааботанный пакет данных</param>
        /// <returns>Распакованный пакет-command и data</returns>
        private MIVOTORPacket unPack(byte[] message)
        {
            int counterSize = 2;
            int initialByte = 0;
            int roundsCount = 0;
            // Byte 1 is the argument byte written by createPacket. Clearing the 0x10 flag leaves
            // the number of route entries, which fixes where the data starts.
            if ((message[1] & 0x10) != 0)
                roundsCount = (message[1] ^ 0x10);
            else
                roundsCount = message[1];
            
            // The data length is the frame length minus 6 header bytes, 2 per route entry, the 2
            // CRC bytes and the 2 pilots. Data starts after the leading pilot, the 6 header bytes
            // and the route bytes (7+2r), and the copy stops before the CRC and the closing pilot.
            // For a 15-byte frame with one route: data length 3, starting at index 9.
            byte dataLength = (byte)(message.Length - (6 + 2 * roundsCount + 2 + 2));
            initialByte = 7 + roundsCount * 2;
            counterSize = 5;
            MIVOTORPacket pack = new MIVOTORPacket(dataLength);
            // Bytes 5 and 6 (after the pilot, argument, 0xF0, length and spare byte) are the two
            // ASCII command characters.
            pack.Command = (((char)message[counterSize]).ToString() + ((char)message[counterSize + 1]).ToString());
            try
            {
                Array.Copy(message, initialByte, pack.Data, 0, message.Length - 3 - initialByte);
                return pack;
            }
            catch (Exception)
            {
                // A copy that falls outside the frame, as with a frame too short for its route
                // count, is reported as null, and Unwrap turns that into BAD_PACKET.
                return null;
            }
        }

        /// <summary>
        /// Формирование потока пакетов в случае размера потока данных > 64 байт
        /// </summary>
        /// <param name="routeList">Список роута</param>
        /// <param name="bytesLength">Размер данных</param>
        /// <returns>Поток пакетов</returns>
        private List<byte[]> wrap(List<RouteItem> routeList, uint bytesLength)
        {
            List<byte[]> packetList = new List<byte[]>();
            byte[] packet;
            //Пакет с переключением окна с 0 регистра-CONFIG_REGISTER на регистр LENGTH_CONFIG_REGISTER

            byte readLength = 0;

            byte[] datagramm;

            // Writes four zero bytes at register 0x0378 (888) before the data reads, as in the
            // read branch of Wrap.
            datagramm = new byte[] { (byte)(0x78), (byte)0x03, 0x00, 0x00, 0x00, 0x00 };
            packet = createPacket(routeList, datagramm, EAction.WRITE);//запрос на чтение всего регистра                            
            packetList.Add(packet);
            while (bytesLength > 0)
            {
                // Each read frame asks for at most 64 bytes from register 0x037C (892) until the
                // whole length is covered. A length of 0 gives only the window frame.
                readLength = (byte)(bytesLength < 64 ? bytesLength : 64);
                datagramm = new byte[] { (byte)(0x7C), (byte)0x03, readLength };
                packet = createPacket(routeList, datagramm, EAction.READ);
                packetList.Add(packet);
                bytesLength -= readLength;
            }
            return packetList;
        }

        /// <summary>
        /// Формирование контрольной суммы MIVOTOR HW-25.2.pdf 56 стр. 4.1.5. Контрольные суммы
        /// Пример расчета контрольной суммы: "7F 53 00 7E" = "53 00" (второй: "00 53")
        /// </summary>
        /// <param name="dataArray">Данные, по которым будет формироваться контрольная сумма, </param>
        /// <returns>Контрольная сумма</returns>
        private static ushort GetCRC(byte[] dataArray)
        {
            ushort crc = 0x0000;
            for (int i = 0; i < dataArray.Length; i++)
            {
                // Byte-at-a-time, table-free form of the CRC-16 with polynomial 0x1021, started
                // from 0. It swaps the bytes of the running value, mixes in the next byte, then
                // folds the shifted copies back in.
                crc = (ushort)((byte)(crc >> 8) | (crc << 8));
                crc ^= dataArray[i];
                crc ^= (ushort)(((byte)(crc & 0xFF)) >> 4);
                crc ^= (ushort)((crc << 8) << 4);
                crc ^= (ushort)(((crc & 0xFF) << 4) << 1);
            }
            return crc;
        }

        #endregion
    }
    /// <summary>
    /// Класс пакета MIVOTOR
    /// </summary>
    public class MIVOTORPacket
    {
        private byte[] data;
        private string command;
        private int adresat;

        public byte[] Data
        {
            get { return data; }
            set { data = value; }

        }
        public string Command
        {
            get { return command; }
            set { command = value; }
        }
        /// <summary>
        /// The data array is sized once here. unPack copies exactly this many bytes into it, so the
        /// length must match the frame's data length.
        /// </summary>
        public MIVOTORPacket(byte length)
        {
            data = new byte[length];
        }

        public int Adresat
        {
            get { return adresat; }
            set { adresat = value; }
        }
    }
    /// <summary>
    /// Класс с информацией конфигурационных данных для MIVOTOR протокола
    /// </summary>
    public class MIVOTORProperty : ISetting
    {
        /// <summary>
        /// Compared with CONFIG_REGISTER, this decides whether Wrap and createDatagramm use the
        /// configuration path.
        /// </summary>
        public ushort RegisterAddress;//стартовый адрес(index)        
        public ushort LengthBytes;//длина записи в регистр

        public byte recordIndex;
        public byte itemIndex;
        /// <summary>
        /// Chooses how many bytes Wrap requests from the length register: 2 when true (the
        /// default), 4 when false. Unwrap decodes the matching 16-bit or 32-bit length.
        /// </summary>
        public bool IsFb32=true;
        public MIVOTORProperty(ushort _register, ushort _LengthBytes)
        {
            RegisterAddress = _register;
            LengthBytes = _LengthBytes;
        }
        public MIVOTORProperty(ushort _register, ushort _LengthBytes, byte _recordIndex, byte _itemIndex)
        {
            RegisterAddress = _register;
            LengthBytes = _LengthBytes;
            recordIndex = _recordIndex;
            itemIndex = _itemIndex;


        }

        /// <summary>
        /// Orders by RegisterAddress: -1 when this register is lower than prop's, 1 when higher, 0
        /// when equal.
        /// </summary>
        public int Compare(MIVOTORProperty prop)
        {
            if (prop.RegisterAddress > RegisterAddress)
                return -1;
            else if (prop.RegisterAddress < RegisterAddress)
                return 1;
            else return 0;
        }

        /// <summary>
        /// The action argument is ignored. The result always has the same two entries, the register
        /// address and the length, as decimal strings.
        /// </summary>
        public Dictionary<string, string> toDictionary(EAction action)
        {
            return new Dictionary<string, string>
            {
                { "Byte", RegisterAddress.ToString() },
                { "Bytes", LengthBytes.ToString() }
            };
        }
    }
}
