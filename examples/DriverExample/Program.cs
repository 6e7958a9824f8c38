/*
 * Builds a three-level source tree (a root, a controller holding the address from the second
 * argument, and a node of three typed network variables), passes it with port settings to the
 * driver, and subscribes to the variables. Value changes are printed as the event reports them for
 * three seconds; then one variable is written and the program watches for three more seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MinoVel.Entities;
using MinoVel.Infrastructure.Common;
using MivotorMinoVel_Tcp;

namespace DriverExample
{
    // The MinoVel host's part for MivotorMinoVel_COM: a controller's network variables polled over a COM port, then one written.
    // Usage: DriverExample <port> <controller address>
    internal static class Program
    {
        /// <summary>
        /// A null tag gives an empty Tags array, so the port settings carry no tag while the
        /// controller address is tagged "Address".
        /// </summary>
        private static NodeProperty Prop(string tag, string name, string value)
        {
            return new NodeProperty { Id = Guid.NewGuid(), DisplayName = name, Tags = tag == null ? new Tag[0] : new Tag[] { tag }, Value = value };
        }

        /// <summary>
        /// The index and the type are stored as attributes, and the type is also stored as
        /// DataType.
        /// </summary>
        private static NodeProperty NetVar(ushort index, string type, string name)
        {
            var p = new NodeProperty { Id = Guid.NewGuid(), DisplayName = name, DataType = type };
            p.TrySetAttrValue("NetVarIndex", index);
            p.TrySetAttrValue("Type", type);
            return p;
        }

        /// <summary>
        /// args[0] is the port name and args[1] the controller address; with fewer than two
        /// arguments, reading args[1] throws IndexOutOfRangeException before the driver is created.
        /// </summary>
        private static void Main(string[] args)
        {
            var netVars = new[] { NetVar(0, "UInt16", "Уровень"), NetVar(1, "Int32", "Счётчик"), NetVar(2, "Single", "Температура") };
            var root = new Node { Id = Guid.NewGuid(), DisplayName = "Источники" };
            var ctrl = new Node { Id = Guid.NewGuid(), DisplayName = "Контроллер", ParentId = root.Id, Tags = new Tag[] { "ChannelAddresser" }, Properties = new[] { Prop("Address", "Адрес", args[1]) } };
            var vars = new Node { Id = Guid.NewGuid(), DisplayName = "Сетевые переменные", ParentId = ctrl.Id, Tags = new Tag[] { "NetworkVariables" }, Properties = netVars };

            // Maps each variable's property Id to its display name, both to filter events down to
            // these three variables and to label the output.
            var names = netVars.ToDictionary(p => p.Id, p => p.DisplayName);
            // Holds the last printed value per property; the lock around it keeps concurrent
            // raises of the event from interleaving their reads and writes.
            var last = new Dictionary<Guid, string>();
            using (var driver = new MivotorMwComDriver())
            {
                driver.VariablesChanged += (s, e) =>
                {
                    foreach (var v in e.PropertyValues.Where(v => names.ContainsKey(v.PropertyId)))
                        lock (last)
                            if (!last.ContainsKey(v.PropertyId) || last[v.PropertyId] != v.Value) // only changes
                                Console.WriteLine("{0:HH:mm:ss} {1} = {2}", DateTime.Now, names[v.PropertyId], last[v.PropertyId] = v.Value);
                };
                // The channel is a one-node hierarchy with untagged properties: the port name from
                // the first argument and a baud rate fixed at 115200.
                driver.Initialize(new NodeHierarchy(new Node { Id = Guid.NewGuid(), DisplayName = "COM", Properties = new[] { Prop(null, "COM Name", args[0]), Prop(null, "Baud Rate", "115200") } }));
                driver.SetSources(NodeHierarchy.CreateHierarchy(new[] { root, ctrl, vars }, root.Id));
                driver.SetSubscription(netVars.Select(p => p.Id).ToList());
                // The main thread only waits; output comes from the VariablesChanged handler
                // during this time.
                Thread.Sleep(3000);

                Console.WriteLine("Уровень <- 777");
                // The value is passed as the string "777" to the UInt16 variable at index 0.
                driver.ChangeDataValues(new[] { new PropertyValue("777", netVars[0].Id) });
                // The using block disposes the driver after this second wait.
                Thread.Sleep(3000);
            }
        }
    }
}
