/*
 * Fixes the type arguments of the generic packer and UniversalDriver to COM-port types such as
 * ComSettings and ComPortChannel. Neither class adds members, so all behaviour comes from the base
 * types.
 */
namespace MivotorMinoVel_Tcp
{
    using MIVOTOR.Model;
    using Configurator.Model.M12;
    using MELVINO.Model;

    public class MivotorMwComPacker : MivotorMwProtoPackerBase<ComSettings>
    {
    }

    public class MivotorMwComDriver : UniversalDriver<MivotorMwRotor_Com, MivotorMwComTask, MivotorMwDPacker<ComSettings>, IMivotorMwData<ComSettings>, MivotorMwComPacker, IMivotorMwProto<ComSettings>, ComPortChannel, ComSettings, M12Controller<ComSettings>>
    {
    }

}
