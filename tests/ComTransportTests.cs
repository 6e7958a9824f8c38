using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Configurator.FbCompiler;
using Configurator.HardWorks;
using Configurator.Properties;
using Xunit;

namespace Configurator.Tests
{
  // The 0x7E register protocol (MIVOTOR, COMConnection, ComTransport) against the device stand-in.
  public class ComTransportTests
  {
    // A configuration file as "Добавить CRC" leaves it: 66 bytes, then their CRC16 low byte first (68 bytes, so the
    // last 892 window carries 4 bytes, the size of an M12 length answer).
    private static readonly byte[] Config = WithCrc(Enumerable.Range(0, 66).Select(i => (byte)(i * 7)).ToArray());

    /// <summary>
    /// The CRC16 is appended low byte first: a CRC of 0x1234 adds 0x34, then 0x12.
    /// </summary>
    private static byte[] WithCrc(byte[] data)
    {
      var crc = data.CalcCRC16(data.Length);
      return data.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
    }

    // What ChannelSendWindow and CompileResultWindow store before a transfer; ComTransport reads them from there.
    private static void UsePort(Device device, int address = 3, int timeout = 1000)
    {
      // Settings.Default is process-wide and ComTransport.Instance is a single shared object. Each
      // test therefore sets the port, address and timeout before it sends.
      Settings.Default.ComPort = device.PortName;
      Settings.Default.BaudRate = "115200";
      Settings.Default.WriteAddress = address.ToString();
      Settings.Default.WriteTimeout = timeout.ToString();
    }

    // Runs an exchange the way the program's answer handlers do (ControllersSchemeControl, DebuggingVM): each answer
    // goes through Unwrap; on success the follow-up frames are queued and the next frame is sent, otherwise it stops.
    // Returns each answer's status with its data bytes (after the register, before the CRC).
    private static List<Tuple<EStatus, byte[]>> Exchange(ComTransport t, Action<ConnectionEventHandler> start)
    {
      var answers = new List<Tuple<EStatus, byte[]>>();
      var done = new ManualResetEvent(false);
      // The handler is declared before it is assigned so that the lambda can hand itself to
      // Finalize.
      ConnectionEventHandler handler = null;
      handler = (s, e) =>
      {
        List<byte[]> more;
        var result = t.Protocol.Unwrap(e.Message, e.SendMessage, t.Command, t.RouteList, t.ReadConfigStream, out more);
        // Skip(11) passes the frame up to and including the register (bytes 9 and 10). The last 3
        // bytes are the CRC and the closing 0x7E. An 18-byte answer gives 4 data bytes; anything
        // of 14 bytes or fewer gives none.
        answers.Add(Tuple.Create(result, e.Message.Skip(11).Take(Math.Max(0, e.Message.Length - 14)).ToArray()));
        // Only the two success statuses let the exchange go on. Any other status is recorded, and
        // the exchange then ends.
        if (result == EStatus.READ_SUCCESFUL || result == EStatus.WRITE_SUCCESFUL)
        {
          if (more != null) t.ComConnect.AddPacketForSend(more);
          if (!t.ComConnect.isSendFinished)
          {
            t.ComConnect.Send();
            return;
          }
        }
        t.Finalize(handler);
        done.Set();
      };
      start(handler);
      // The pump has to run for the whole wait; without it, no answer reaches the handler.
      using (Device.PumpDataReceived(t.ComConnect))
        Assert.True(done.WaitOne(30000), "the exchange did not finish");
      return answers;
    }

    // The configuration written as CompileResultWindow.configWrite does: window frames, then CRC (56, 58),
    // apply (50) and the error flags (300).
    private static EStatus[] WriteConfig(Device device, byte[] config)
    {
      var protocol = new HardWorks.MIVOTOR();
      var routeList = new List<RouteItem> { new RouteItem(3, null, 0) };
      var packets = protocol.Wrap(config, new Description(EAction.WRITE, new MIVOTORProperty(888, 2)), routeList);
      var channel = new COMConnection(3, new Dictionary<string, string> { { "Name", device.PortName }, { "BaudRate", "115200" } });
      channel.InitializeForSend(packets, 1000);
      var results = new List<EStatus>();
      var done = new ManualResetEvent(false);
      channel.connectionEvent += (s, e) =>
      {
        List<byte[]> more;
        results.Add(protocol.Unwrap(e.Message, e.SendMessage, config, routeList, null, out more));
        // The exchange ends on the first answer that is not a success, or after the last queued
        // frame has been answered.
        if (results.Last() != EStatus.READ_SUCCESFUL && results.Last() != EStatus.WRITE_SUCCESFUL || channel.isSendFinished)
          done.Set();
        else
          channel.Send();
      };
      channel.IsCompletePacket = protocol.IsCompletePacket;
      using (Device.PumpDataReceived(channel))
      {
        channel.Send();
        Assert.True(done.WaitOne(30000));
      }
      channel.Finalize();
      return results.ToArray();
    }

    [Fact]
    public void WritesAConfigurationAndReadsItBack()
    {
      using (var device = new Device())
      {
        // 2 data frames, write 56, read 58 (CRC accepted), write 50, read 300 (error flags 0000)
        Assert.Equal(new[] { EStatus.WRITE_SUCCESFUL, EStatus.WRITE_SUCCESFUL, EStatus.WRITE_SUCCESFUL, EStatus.READ_SUCCESFUL, EStatus.WRITE_SUCCESFUL, EStatus.WRITE_SUCCESFUL }, WriteConfig(device, Config));

        UsePort(device);
        var t = ComTransport.Instance;
        var answers = Exchange(t, h => t.Send(EAction.READ, 888, null, h, true));
        // window 0, length; window 0 again, a 64-byte window and the last partial one (4 bytes)
        Assert.Equal(new[] { EStatus.WRITE_SUCCESFUL, EStatus.READ_SUCCESFUL, EStatus.WRITE_SUCCESFUL, EStatus.READ_SUCCESFUL, EStatus.READ_SUCCESFUL }, answers.Select(a => a.Item1).ToArray());
        // The bytes read back include the appended CRC, so they must equal the whole 68-byte file.
        Assert.Equal(Config, t.ReadConfigStream.ToArray());
      }
    }

    [Fact]
    public void RunsAndReadsRamWhileDebugging()
    {
      using (var device = new Device())
      {
        UsePort(device);
        var t = ComTransport.Instance;
        // DebuggingVM.WrapPacket(Play): the command to register 54, then the state and RAM windows at 1024 + address;
        // WriteRegisterValue: a value written at 1024 + 10, then read back.
        var packets = t.CreatePackets(EAction.WRITE, 54, BitConverter.GetBytes(0xFFFF & 5601), true)
          .Concat(t.CreatePackets(EAction.READ, 254, new byte[] { 1 }, true))
          .Concat(t.CreatePackets(EAction.WRITE, 1024 + 10, BitConverter.GetBytes((ushort)0x1234), true))
          .Concat(t.CreatePackets(EAction.READ, 1024 + 8, new byte[] { 4 }, true)).ToList();
        // The first packet's data is BitConverter.GetBytes of an int. The mask leaves 5601 as it
        // is, so 4 bytes go to register 54.
        var answers = Exchange(t, h => t.Send(packets, Config, h));
        Assert.Equal(new[] { EStatus.WRITE_SUCCESFUL, EStatus.READ_SUCCESFUL, EStatus.WRITE_SUCCESFUL, EStatus.READ_SUCCESFUL }, answers.Select(a => a.Item1).ToArray());
        Assert.Equal(new byte[] { 1 }, answers[1].Item2); // logic running
        // Addresses count bytes: reading 4 bytes from 1024 + 8 covers 8 to 11, so the value
        // written at 10 appears in positions 2 and 3, low byte first.
        Assert.Equal(new byte[] { 0, 0, 0x34, 0x12 }, answers[3].Item2);
      }
    }
  

    [Fact]
    public void WrapsTheFramesOfAWrite() // JOBS.md: a write of 70 bytes to address 3
    {
      var data = Enumerable.Range(0, 70).Select(i => (byte)i).ToArray();
      var packets = new HardWorks.MIVOTOR().Wrap(data, new Description(EAction.WRITE, new MIVOTORProperty(888, 2)), new List<RouteItem> { new RouteItem(3, null, 0) });
      Assert.Equal(6, packets.Count);
      // Bytes 9 and 10 hold the register low byte first (888 = 0x0378). 60 data bytes follow the
      // 15-byte header, and the frame ends with 0xA3, 0x6F, 0x7E.
      Assert.Equal(new byte[] { 0x7E, 0x11, 0xF0, 0x4C, 0x00, 0x46, 0x53, 0x03, 0x00, 0x78, 0x03, 0x00, 0x00, 0x00, 0x00 }
        .Concat(data.Take(60)).Concat(new byte[] { 0xA3, 0x6F, 0x7E }), packets[0]);
      // Register 56 (0x38, 0x00) and register 50 (0x32, 0x00) follow the 2 data frames.
      Assert.Equal(new byte[] { 0x38, 0x00, 0x44, 0x16 }, packets[2].Skip(9).Take(4));
      Assert.Equal(new byte[] { 0x32, 0x00, 0x18, 0x15 }, packets[4].Skip(9).Take(4));
    }

    [Fact]
    public void StopsOnErrorAnswers()
    {
      using (var device = new Device())
      {
        // ToArray copies the array, so the shared static Config stays intact for the other tests.
        var badCrc = Config.ToArray();
        // Flipping one bit of the data leaves the appended CRC stale.
        badCrc[0] ^= 1;
        Assert.Equal(EStatus.WRONG_CONFIG_CRC, WriteConfig(device, badCrc).Last()); // reg 58 differs from the file's CRC

        var t = ComTransport.Instance;
        UsePort(device);
        // Register 777 is refused as an address; writing 1234 to register 54 is refused as a
        // value.
        Assert.Equal(EStatus.ILLEGAL_DATA_ADDRESS, Exchange(t, h => t.Send(EAction.READ, 777, new byte[] { 2 }, h, true)).Single().Item1);
        Assert.Equal(EStatus.ILLEGAL_DATA_VALUE, Exchange(t, h => t.Send(EAction.WRITE, 54, BitConverter.GetBytes(1234), h, true)).Single().Item1);
        UsePort(device, address: 4, timeout: 200); // no controller there: three tries, then a timeout
        // Three tries of 200 ms each pass before CONTROLLER_TIMEOUT is reported.
        Assert.Equal(EStatus.CONTROLLER_TIMEOUT, Exchange(t, h => t.Send(EAction.READ, 254, new byte[] { 1 }, h, true)).Single().Item1);
      }
    }
  }
}
