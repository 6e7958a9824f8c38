/*
 * Task class parameterised by ComSettings, exposing those settings as ChannelData, which only code
 * inside this class can assign.
 */
using MIVOTOR.Model;
using MELVINO.Model;

namespace MivotorMinoVel_Tcp
{
    public class MivotorMwComTask : MivotorMwTaskBase<ComSettings>, IChannelInfo<ComSettings>
    {
        public ComSettings ChannelData { get; private set; }
    }
}
