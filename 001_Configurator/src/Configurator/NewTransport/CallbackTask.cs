/*
 * Task type that adds a settable callback which receives the task itself.
 */
using MivotorMinoVel_Tcp;

namespace Configurator.NewTransport
{
    public class CallbackTask : MivotorMwComTask
    {
        public System.Action<CallbackTask> Callback { get; set; }
    }
}
