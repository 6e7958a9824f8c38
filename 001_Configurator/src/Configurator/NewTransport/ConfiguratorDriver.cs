/*
 * Closes the generic UniversalDriver over one fixed set of COM-port types: rotor, CallbackTask,
 * packers, protocol, ComPortChannel, ComSettings and M12Controller. This gives the configurator a
 * concrete driver that adds no behaviour of its own.
 */
using MinoVel.Entities;
using Microsoft.Win32.SafeHandles;
using MIVOTOR.Model;
using MELVINO.Model;
using MivotorMinoVel_Tcp;
using System.IO.Ports;
using System.Windows;

namespace Configurator.NewTransport
{
    public class ConfiguratorDriver : UniversalDriver<
        ConfiguratorRotor,
        CallbackTask,
        MivotorMwDPacker<ComSettings>,
        IMivotorMwData<ComSettings>,
        MivotorMwComPacker,
        IMivotorMwProto<ComSettings>,
        ComPortChannel,
        ComSettings,
        M12Controller<ComSettings>>
    {
        public ConfiguratorDriver()
            : base()
        {
            
        }
    }
}
