/*
 * Runs ConfiguratorChannel and ConfiguratorDriver against a Device by pushing CallbackTask objects
 * straight into the private queue of the shared ConfiguratorRotor.Instance. Each task's Callback
 * runs on another thread when the task ends, so the tests block on a ManualResetEventSlim, and a
 * callback can queue the next task to chain reads. The remaining tests set the channel's private
 * logics field and invoke its private methods by reflection, to check how channel logics are kept,
 * replaced and disposed without loading an assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Configurator.NewTransport;
using MELVINO.Model;
using MinoVel.Entities;
using MinoVel.Infrastructure.Bus.Common;
using MinoVel.Infrastructure.Common;
using MinoVel.Infrastructure.Driver;
using MinoVel.Suppliers.Core.Channel;
using MIVOTOR.Model;
using Xunit;

namespace Configurator.Tests
{
  // The configurator's driver (ConfiguratorChannel -> ConfiguratorDriver -> ConfiguratorRotor) with the tasks
  // ConfiguratorRotor.DoReadNetVars queues; that method itself names MessageBox, which Mono cannot compile.
  public class ConfiguratorDriverTests
  {
    // The settings node of ControllerTypesDialog.GetSettingsHierarchy.
    private static NodeHierarchy Settings(string port)
    {
      return new NodeHierarchy(new Node
      {
        DisplayName = "Настройки",
        Id = Guid.NewGuid(),
        Properties = new[]
        {
          new NodeProperty { DisplayName = "COM Name", Id = Guid.NewGuid(), Value = port },
          new NodeProperty { DisplayName = "Baud Rate", Id = Guid.NewGuid(), Value = "115200" },
          new NodeProperty { DisplayName = "PersistentConnection", Id = Guid.NewGuid(), Value = false.ToString() }
        }
      });
    }

    /// <summary>
    /// The queue belongs to the single ConfiguratorRotor.Instance that every test shares; if the
    /// field is renamed, GetField returns null and GetValue throws NullReferenceException.
    /// </summary>
    private static void Enqueue(CallbackTask task)
    {
      var queries = (Queue<CallbackTask>)typeof(ConfiguratorRotor).GetField("_queries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ConfiguratorRotor.Instance);
      queries.Enqueue(task);
    }

    private static M12Controller<ComSettings> Controller(ushort address, int timeoutMs)
    {
      return new M12Controller<ComSettings>(null, address: address, maxCmdDataLen: 64, timeout: TimeSpan.FromMilliseconds(timeoutMs), retries: 3, sources: null, settings: null, routes: new Route[] { });
    }

    // DoReadNetVars' task 1: ReadNvValues of index 73 (the number of variables).
    private static CallbackTask ReadCount(M12Controller<ComSettings> ctrl, Action<CallbackTask> callback)
    {
      // The callback receives the finished task, whose single UInt16 variable then holds the count
      // read from index 73.
      return new CallbackTask
      {
        Controller = ctrl,
        Id = Guid.NewGuid(),
        Instruction = EMivotorMwInstruction.ReadNvValues,
        NeedAnswer = true,
        Retries = 3,
        TaskData = new ChangedVarsInfo<ComSettings>
        {
          NetVars = new[] { new MivotorMwNetVar<ComSettings> { ArrayLength = 1, Controller = ctrl, DataType = "UInt16", NetVarIndex = 73 } }
        },
        TaskType = EMivotorMwTaskType.ReadValues,
        Timeout = ctrl.Timeout,
        Callback = callback
      };
    }

    [Fact]
    public void ReadsTheNetVarDescriptors()
    {
      using (var device = new Device())
      using (var channel = new ConfiguratorChannel())
      {
        channel.Initialize(Settings(device.PortName));
        var ctrl = Controller(3, 1000);
        ushort count = 0;
        List<byte[]> descriptors = null;
        var done = new ManualResetEventSlim();
        Enqueue(ReadCount(ctrl, ct =>
        {
          // If parsing fails, count stays 0, the follow-up task asks for no indexes and the count
          // assertion below fails.
          ushort.TryParse(((ChangedVarsInfo<ComSettings>)ct.TaskData).NetVars.First().GetValue(), out count);
          // With the count 74, the second task asks for indexes 0 through 73, one descriptor each.
          Enqueue(new CallbackTask // DoReadNetVars' task 2: one ReadNvInfo per index
          {
            Controller = ctrl,
            Id = Guid.NewGuid(),
            Instruction = EMivotorMwInstruction.ReadNvInfo,
            NeedAnswer = true,
            Retries = 3,
            TaskData = new NetVarInfo { NetVarCount = count, NetVarIndexes = Enumerable.Range(0, count).Select(i => (ushort)i).ToArray() },
            TaskType = EMivotorMwTaskType.NetVarInfo,
            Timeout = ctrl.Timeout,
            Callback = ct2 => { descriptors = ((NetVarInfo)ct2.TaskData).NetVarInfos; done.Set(); }
          });
        }));
        Assert.True(done.Wait(30000));
        Assert.Equal(74, count);
        // Each descriptor begins with its own index as a UInt16 read by BitConverter, so the
        // descriptors must come back in order 0 to 73 with none lost.
        Assert.Equal(Enumerable.Range(0, 74), descriptors.Select(d => (int)BitConverter.ToUInt16(d, 0)));
        Assert.Equal(17, descriptors.Count(d => d.Length > 2)); // the table's variables; the other indexes are holes
      }
    }

    [Fact]
    public void RetriesAndCountsTimeoutsWhenNothingAnswers()
    {
      using (var device = new Device()) // at address 3: silent for address 7
      using (var driver = new ConfiguratorDriver())
      {
        driver.Initialize(Settings(device.PortName));
        CallbackTask finished = null;
        var done = new ManualResetEventSlim();
        var watch = Stopwatch.StartNew();
        // Address 7 gets no answer, so every 300 ms attempt runs out. Three attempts give the 900
        // ms lower bound below, and Driver.Timeouts counts one per attempt, hence "3".
        Enqueue(ReadCount(Controller(7, 300), ct => { finished = ct; done.Set(); }));
        Assert.True(done.Wait(10000));
        Assert.True(watch.ElapsedMilliseconds >= 900, watch.ElapsedMilliseconds + " ms");
        Assert.False(finished.Succeeded());
        // A failed read leaves the variable's value null rather than a default.
        Assert.Null(((ChangedVarsInfo<ComSettings>)finished.TaskData).NetVars.First().Value);
        Assert.Equal("3", driver.GetStatInfos().Single(s => s.ParamID == "Driver.Timeouts").Value);
      }
    }

    // The channel logics a ChannelLogics property would load.
    private class Logics : IChannelLogics
    {
      /// <summary>
      /// Set by Dispose, so a test can tell whether the channel disposed these logics.
      /// </summary>
      public bool Disposed;
      public event EventHandler<ValuesEventArgs> VariablesChanged;
      public event EventHandler<ValuesEventArgs> StatisticsChanged;
      public event EventHandler<NodesChangedEventArgs> SourcesChanged;
      public event EventHandler<ChannelStateEventArgs> ChannelChanged;
      public void Initialize(NodeHierarchy preference) { }
      public void SetSources(NodeHierarchy branch) { }
      public void SetSubscription(IEnumerable<Guid> netVars) { }
      public IEnumerable<PropertyValue> ChangeDataValues(IEnumerable<PropertyValue> settings) { return settings; }
      public void RegisterStatistics(NodeHierarchy dstat) { }
      public void Dispose() { Disposed = true; }
    }

    /// <summary>
    /// Read once for all tests; it is null if the channel's field is renamed, which makes SetValue
    /// throw.
    /// </summary>
    private static FieldInfo LogicsField = typeof(ConfiguratorChannel).GetField("_channelLogics", BindingFlags.Instance | BindingFlags.NonPublic);

    private static void Call(ConfiguratorChannel channel, string method, params object[] args)
    {
      // An exception inside the invoked method arrives wrapped in TargetInvocationException, which
      // is why the failure test uses ThrowsAny.
      typeof(ConfiguratorChannel).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(channel, args);
    }

    [Fact]
    public void ChannelStoresChangedNodes()
    {
      using (var channel = new ConfiguratorChannel())
      {
        // There is no assertion: the test passes as long as NodesChanged accepts a null sender and
        // a NodeAdded change without throwing.
        Call(channel, "NodesChanged", null, new NodesChangedEventArgs(new[] { new NodeChange { NodeChangeType = "NodeAdded", Node = new Node { Id = Guid.NewGuid() } } }));
      }
    }

    [Fact]
    public void ChannelKeepsItsLogicsWhenTheNodeNamesNone()
    {
      using (var channel = new ConfiguratorChannel())
      {
        var logics = new Logics();
        LogicsField.SetValue(channel, logics);
        // The node has no properties at all, so it names no new logics and the ones set above must
        // stay.
        Call(channel, "UpdateDriver", new NodeHierarchy(new Node { Id = Guid.NewGuid() }));
        Assert.Same(logics, channel.ChannelLogics);
      }
    }

    [Fact]
    public void ChannelDropsDisposedLogicsWhenNewOnesFail()
    {
      using (var channel = new ConfiguratorChannel())
      {
        LogicsField.SetValue(channel, new Logics());
        Call(channel, "DisposeChannelLogics");
        Assert.ThrowsAny<Exception>(() => Call(channel, "CreateNewChannelLogics")); // no assembly loaded
        // After a failed creation the field must be null, not the logics disposed just before, so
        // nothing can reach a disposed object.
        Assert.Null(channel.ChannelLogics);
      }
    }

    [Fact]
    public void ChannelDisposesItsLogics()
    {
      var logics = new Logics();
      using (var channel = new ConfiguratorChannel())
      {
        // Disposing the channel at the end of the using block must also dispose the logics it
        // holds.
        LogicsField.SetValue(channel, logics);
      }
      Assert.True(logics.Disposed);
    }
  }
}
