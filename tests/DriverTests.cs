/*
 * Host plays the host's part for one driver. It initializes MivotorMwComDriver with a COM node for
 * the Device's port and collects every reported value and node change in locked lists. It hands
 * the driver sources branches of root, controller and network-variables nodes, then polls the
 * lists until a wanted entry appears or time runs out. DriverTests read, write and set the clock
 * through it. DriverPartsTests check the rotor's batching, the driver's timer and TaskCache
 * without a device. RegistrationTests wait for an unregistered device to be offered as a new
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MELVINO.Model;
using MIVOTOR.Model;
using MivotorMinoVel_Tcp;
using Xunit;

namespace Configurator.Tests
{
  // The MinoVel host's part: MivotorMwComDriver on the device's port, a sources branch, the values and node changes
  // the driver reports.
  public sealed class Host : IDisposable
  {
    public readonly Device Device;
    public readonly MivotorMwComDriver Driver = new MivotorMwComDriver();
    public readonly Node Root = new Node { Id = Guid.NewGuid(), DisplayName = "Источники" };
    /// <summary>
    /// Filled from driver events and read by the polling waits, so every access takes the list's
    /// lock.
    /// </summary>
    private readonly List<PropertyValue> values = new List<PropertyValue>();
    private readonly List<NodeChange> changes = new List<NodeChange>();

    public Host(Device device)
    {
      Device = device;
      Driver.VariablesChanged += (s, e) => { lock (values) values.AddRange(e.PropertyValues); };
      Driver.SourcesChanged += (s, e) => { lock (changes) changes.AddRange(e.Data); };
      Driver.Initialize(new NodeHierarchy(new Node
      {
        Id = Guid.NewGuid(),
        DisplayName = "COM",
        Properties = new[] { Prop(null, "COM Name", device.PortName), Prop(null, "Baud Rate", "115200") }
      }));
    }

    public static NodeProperty Prop(string tag, string name, string value)
    {
      return new NodeProperty { Id = Guid.NewGuid(), DisplayName = name, Tags = tag == null ? new Tag[0] : new Tag[] { tag }, Value = value };
    }

    public static NodeProperty NetVar(ushort index, string type, ushort size = 1)
    {
      var p = new NodeProperty { Id = Guid.NewGuid(), DisplayName = "NV" + index, DataType = type };
      // Index, type and array size are stored as attributes of the property, not as its value.
      p.TrySetAttrValue("NetVarIndex", index);
      p.TrySetAttrValue("Type", type);
      p.TrySetAttrValue("ArraySize", size);
      return p;
    }

    // Gives the driver the sources branch with this controller (and its network variables) and subscribes to them.
    public Node AddController(Node ctrl, params NodeProperty[] netVars)
    {
      var nvs = new Node { Id = Guid.NewGuid(), DisplayName = "Сетевые переменные", Tags = new Tag[] { "NetworkVariables" }, ParentId = ctrl.Id, Properties = netVars };
      // Parenting the controller under Root lets CreateHierarchy, started at Root.Id, reach the
      // controller and, through nvs.ParentId, its variables.
      ctrl.ParentId = Root.Id;
      Driver.SetSources(NodeHierarchy.CreateHierarchy(new[] { Root, ctrl, nvs }, Root.Id));
      Driver.SetSubscription(netVars.Select(p => p.Id).ToList());
      return ctrl;
    }

    public Node AddController(ushort address, params NodeProperty[] netVars)
    {
      return AddController(Controller(address), netVars);
    }

    public static Node Controller(ushort address, params NodeProperty[] more)
    {
      // Address and timeout carry the Address and Timeout tags; extra properties such as
      // WaitPeriod are appended after them.
      return new Node
      {
        Id = Guid.NewGuid(),
        DisplayName = "Мега12",
        Tags = new Tag[] { "ChannelAddresser" },
        Properties = new[] { Prop("Address", "Адрес", address.ToString()), Prop("Timeout", "Таймаут", "500") }.Concat(more).ToArray()
      };
    }

    public void Clear()
    {
      // Only values are cleared; node changes stay, so WaitChange can still see earlier ones.
      lock (values) values.Clear();
    }

    // The first value reported for the property (since the last Clear) that passes the check; null when none came.
    public string WaitValue(Guid propertyId, Func<string, bool> check = null, int seconds = 15)
    {
      // Values stay in report order, so this returns the earliest match; with no check, every
      // value matches.
      return Wait(() => { lock (values) return values.Where(v => v.PropertyId == propertyId).Select(v => v.Value).FirstOrDefault(check ?? (v => true)); }, seconds);
    }

    public NodeChange WaitChange(Func<NodeChange, bool> check, int seconds)
    {
      return Wait(() => { lock (changes) return changes.FirstOrDefault(check); }, seconds);
    }

    private static T Wait<T>(Func<T> get, int seconds) where T : class
    {
      // Calls get every 50 ms until it returns non-null or the deadline passes. With seconds 0,
      // get runs exactly once, so the answer must already be there.
      var until = DateTime.Now.AddSeconds(seconds);
      T found;
      while ((found = get()) == null && DateTime.Now < until)
        Thread.Sleep(50);
      return found;
    }

    public void Dispose()
    {
      Driver.Dispose();
      Device.Dispose();
    }
  }

  // The driver plugged into the host polls, writes and sets the clock of a controller.
  public class DriverTests
  {
    [Fact]
    public void PollsTheSubscribedValues() // with a WaitPeriod, values never read are polled at once
    {
      using (var host = new Host(new Device()))
      {
        // With 0 seconds the check is made once, so Initialize must already have reported a node
        // edit carrying a StateInfo property.
        Assert.NotNull(host.WaitChange(c => c.NodeChangeType == "NodeEdited" && c.Node.Properties.Any(p => p.HasTag("StateInfo")), 0));
        var lvl = Host.NetVar(0, "UInt16");
        var cnt = Host.NetVar(1, "Int32");
        var temp = Host.NetVar(2, "Single");
        var setp = Host.NetVar(3, "UInt16", 4);
        var ctrl = host.AddController(Host.Controller(3, Host.Prop("WaitPeriod", "Период опроса", "2000")), lvl, cnt, temp, setp);
        Assert.Contains(ctrl.Properties, p => p.HasTag("AllowReadNetVars"));
        Assert.Equal("120", host.WaitValue(lvl.Id));
        Assert.Equal("100000", host.WaitValue(cnt.Id));
        Assert.Equal(21.5f.ToString(), host.WaitValue(temp.Id));
        // The four UInt16 elements of index 3 come back as one space-separated string.
        Assert.Equal("10 20 30 40", host.WaitValue(setp.Id));
      }
    }

    [Fact]
    public void WritesValues()
    {
      using (var host = new Host(new Device()))
      {
        var lvl = Host.NetVar(0, "UInt16");
        var ctrl = host.AddController(3, lvl);
        // Writing waits until the controller's NVCRC has been reported.
        Assert.NotNull(host.WaitValue(ctrl.Properties.Single(p => p.HasTag("MivotorMwNvCrc")).Id)); // NVCRC known
        Assert.Equal("120", host.WaitValue(lvl.Id));
        host.Driver.ChangeDataValues(new[] { new PropertyValue("777", lvl.Id) });
        // The first value reported after the write may still be the old 120, so this looks for 777
        // among all the values reported.
        Assert.NotNull(host.WaitValue(lvl.Id, v => v == "777"));
        // After Clear, a value from a later poll must still be 777, which shows the write reached
        // the device.
        host.Clear();
        Assert.Equal("777", host.WaitValue(lvl.Id));
      }
    }

    [Fact]
    public void SetsTheControllersClock()
    {
      using (var host = new Host(new Device()))
      {
        var year = Host.NetVar(7, "Byte");
        var day = Host.NetVar(9, "Byte");
        host.AddController(3, year, day);
        // Index 7 holds the year counted from 1970, in one byte.
        var expected = (DateTime.Now.Year - 1970).ToString();
        Assert.Equal(expected, host.WaitValue(year.Id, v => v == expected, 25)); // the sync waits for seconds 6..54
        host.Clear();
        Assert.Equal(DateTime.Now.Day.ToString(), host.WaitValue(day.Id));
      }
    }
  }

  // The driver's parts without the device: the rotor's read batches, the driver's timer, the cache of first-ordered tasks.
  public class DriverPartsTests
  {
    [Fact]
    public void BatchesReadsWithinTheControllersMaxDataLen() // 1 + 4, then 4 + 2 each, of at most 20
    {
      var rotor = new MivotorMwRotor_Com();
      var root = new Node { Id = Guid.NewGuid(), DisplayName = "Источники" };
      var ctrl = Host.Controller(3);
      ctrl.ParentId = root.Id;
      var netVars = Enumerable.Range(0, 4).Select(i => Host.NetVar((ushort)i, "Int32")).ToArray();
      var nvs = new Node { Id = Guid.NewGuid(), DisplayName = "Сетевые переменные", Tags = new Tag[] { "NetworkVariables" }, ParentId = ctrl.Id, Properties = netVars };
      rotor.SetSources(NodeHierarchy.CreateHierarchy(new[] { root, ctrl, nvs }, root.Id));
      rotor.Subscribe(netVars.Select(p => p.Id).ToList());
      // Using the costs in the test name, 1 + 4 + 4 + 2 + 4 + 2 = 17 fits in 20, while a fourth
      // variable would make 23, so the first batch holds three of the four Int32 variables.
      Assert.Equal(3, ((ChangedVarsInfo<ComSettings>)rotor.GetNextQueueCommand().TaskData).NetVars.Count());
    }

    [Fact]
    public void StopsItsTimerWhenDisposed()
    {
      var driver = new MivotorMwComDriver();
      driver.Dispose();
      var raised = false;
      // The handler is attached after Dispose, and a stopped timer must raise no ChannelChanged
      // during the 1.5 s sleep.
      driver.ChannelChanged += (s, e) => raised = true;
      Thread.Sleep(1500);
      Assert.False(raised);
    }

    private static MivotorMwComTask Task(M12Controller<ComSettings> controller)
    {
      return new MivotorMwComTask { Id = Guid.NewGuid(), Controller = controller };
    }

    [Fact]
    public void CacheListsTheInitialTasksByController()
    {
      var ctrl = M12Controller<ComSettings>.CreateFakeController(3, null);
      var task = Task(ctrl);
      Assert.Equal(new[] { task }, new TaskCache<ComSettings>(task).GetComtrollerTasks(ctrl));
    }

    [Fact]
    public void CacheKeepsATaskAddedAgainOnce()
    {
      var ctrl = M12Controller<ComSettings>.CreateFakeController(3, null);
      var cache = new TaskCache<ComSettings>();
      var task = Task(ctrl);
      cache.AddTask(task);
      // The second AddTask of the same task keeps one entry, so a single RemoveTask empties the
      // controller's list.
      cache.AddTask(task);
      cache.RemoveTask(task);
      Assert.Empty(cache.GetComtrollerTasks(ctrl));
    }

    [Fact]
    public void CacheListsAControllersTasksApartFromLaterChanges()
    {
      var ctrl = M12Controller<ComSettings>.CreateFakeController(3, null);
      var cache = new TaskCache<ComSettings>();
      cache.AddTask(Task(ctrl));
      // Adding while enumerating must not throw, so GetComtrollerTasks returns a copy; the loop
      // runs once over the one task, giving 2.
      foreach (var t in cache.GetComtrollerTasks(ctrl))
        cache.AddTask(Task(ctrl));
      Assert.Equal(2, cache.GetComtrollerTasks(ctrl).Count());
    }
  }

  // A new controller asks to be registered in second 59 of a minute.
  public class RegistrationTests
  {
    [Fact]
    public void RegistersANewController()
    {
      // An unregistered device with two MAC values, while the driver knows no controller yet.
      using (var host = new Host(new Device(unregistered: true, mac1: "0A0B0C0D0E0F", mac2: "1A1B1C1D1E1F")))
      {
        // A branch with only the root, so the device can be offered as a new controller.
        host.Driver.SetSources(NodeHierarchy.CreateHierarchy(new[] { host.Root }, host.Root.Id));
        // 64 s covers a full minute until second 59, plus a few seconds for the answer.
        var added = host.WaitChange(c => c.NodeChangeType == "NodeAdded" && c.Node.HasTag("ChannelAddresser"), 64);
        Assert.NotNull(added);
        // The name lists both MAC values byte by byte.
        Assert.Equal("Мега12 (0A 0B 0C 0D 0E 0F 1A 1B 1C 1D 1E 1F)", added.Node.DisplayName);
        // The new controller is given address 1.
        Assert.Equal("1", added.Node.Properties.Single(p => p.HasTag("Address")).GetValue());
        var address = Host.NetVar(15, "UInt16");
        host.AddController(added.Node, address);
        Assert.Equal("1", host.WaitValue(address.Id)); // the device answers at its new address
      }
    }
  }
}
