/*
 * Gives each test its own serial line: socat links a pty pair into a fresh temp directory, the
 * Python controller script runs on one end, and the program opens the other end as its COM port.
 * The constructor waits for both links and then for the script to print "ready". If either wait
 * fails, it disposes whatever started and throws. PumpDataReceived runs a polling thread beside an
 * exchange, and Dispose kills both processes and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Tests
{
  // The device for a test: a socat pty pair with the controller stand-in (stubs/controller/controller.py) on DIR/dev;
  // the program opens PortName (DIR/host) as its COM port. Dispose stops both.
  public class Device : IDisposable
  {
    private readonly string dir;
    private readonly Process socat;
    private readonly Process controller;

    public string PortName { get; }

    public Device(string table = null, int address = 3, bool unregistered = false, string mac1 = null, string mac2 = null)
    {
      var script = Path.Combine(RepositoryRoot(), "stubs", "controller", "controller.py");
      dir = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      PortName = Path.Combine(dir, "host");
      var dev = Path.Combine(dir, "dev");
      socat = Start("socat", $"pty,raw,echo=0,link={PortName} pty,raw,echo=0,link={dev}");
      // Polls up to 100 times at 50 ms, about 5 s in all, for socat to create both links.
      for (var i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(dev)); i++)
        Thread.Sleep(50);
      if (!File.Exists(PortName) || !File.Exists(dev))
      {
        // controller is still null here, and Stop skips a null process, so Dispose only stops
        // socat and removes the directory.
        Dispose();
        throw new InvalidOperationException("socat made no pty pair in " + dir);
      }

      var args = $"\"{script}\" --port \"{dev}\" --address {address}";
      // The table and MAC options and the unregistered flag are passed only when set; the address
      // is always passed.
      if (table != null)
        args += $" --table \"{table}\"";
      if (unregistered)
        args += " --unregistered";
      if (mac1 != null)
        args += " --mac1 " + mac1;
      if (mac2 != null)
        args += " --mac2 " + mac2;
      controller = Start("python3", args, true);
      // ReadLine blocks, so it runs on a task that Wait can give up on after 10 s. Result is read
      // only after the wait succeeded.
      var ready = Task.Run(() => controller.StandardOutput.ReadLine());
      if (!ready.Wait(10000) || ready.Result != "ready")
      {
        Dispose();
        throw new InvalidOperationException("the controller stand-in did not start");
      }
    }

    private static Process Start(string file, string args, bool readOutput = false)
    {
      return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = readOutput });
    }

    private static string RepositoryRoot()
    {
      var d = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(Device).Assembly.CodeBase).LocalPath)); // not the shadow copy
      // Walks up from the test assembly's directory until a directory holds Configurator.sln.
      while (d != null && !File.Exists(Path.Combine(d.FullName, "Configurator.sln")))
        d = d.Parent;
      return d?.FullName ?? throw new InvalidOperationException("no Configurator.sln above the test assembly");
    }

    private static void Stop(Process p)
    {
      try
      {
        // A process that exits between the check and Kill makes Kill throw
        // InvalidOperationException, which is ignored.
        if (p != null && !p.HasExited)
        {
          p.Kill();
          p.WaitForExit(5000);
        }
      }
      catch (InvalidOperationException) { }
    }

    // Mono's SerialPort never raises DataReceived (nothing in its System.dll calls OnDataReceived). While the result
    // is not disposed, this raises it for the SerialPort that portOwner is or holds in a field (e.g. a COMConnection)
    // whenever bytes wait in the port (also when a whole answer arrived while the handler ran).
    public static IDisposable PumpDataReceived(object portOwner)
    {
      // Throws at once if the owner has no SerialPort field. The field is read again on every
      // pass, so a port opened or replaced later is still found.
      var field = portOwner is SerialPort ? null : portOwner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .First(f => f.FieldType == typeof(SerialPort));
      var raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
      // One args object with SerialData.Chars, built through the non-public constructor, serves
      // every raise.
      var args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
      var pump = new Pump();
      new Thread(() =>
      {
        while (!pump.Stopped)
        {
          // Errors in a pass, such as a closed port or a failing handler, are dropped, so the pump
          // keeps running until disposed.
          try
          {
            var port = (SerialPort)(field == null ? portOwner : field.GetValue(portOwner));
            if (port != null && port.IsOpen && port.BytesToRead > 0)
              raise.Invoke(port, new object[] { args });
          }
          catch (Exception) { }
          Thread.Sleep(5);
        }
      }) { IsBackground = true }.Start();
      return pump;
    }

    private class Pump : IDisposable
    {
      /// <summary>
      /// volatile, so the polling thread sees the write made by Dispose.
      /// </summary>
      public volatile bool Stopped;
      public void Dispose() { Stopped = true; }
    }

    public void Dispose()
    {
      Stop(controller);
      Stop(socat);
      try { Directory.Delete(dir, true); } catch (IOException) { }
    }
  }
}
