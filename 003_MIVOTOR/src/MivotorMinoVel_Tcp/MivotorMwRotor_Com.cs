/*
 * Replaces a normal outgoing query with a wait-only task whenever the default timeout would run
 * past the end of the current minute.
 */
namespace MivotorMinoVel_Tcp
{
    using MIVOTOR.Model;
    using MELVINO.Model;
    using System;
    using System.Diagnostics;

    public class MivotorMwRotor_Com : MivotorMwRotor<MivotorMwComTask, ComSettings>
    {
        protected override MivotorMwComTask DoSendQuery()
        {
            var now = DateTime.Now;
            // Example: at second 55 with a 10-second timeout, 55 + 10 = 65 reaches 60, so a
            // silence task is returned.
            if (now.Second + _defaultTimeout.TotalSeconds >= 60)
            {
                Debug.WriteLine("===It's silence time");
                // Its timeout lasts until one second past the minute boundary; at second 55 that
                // is 60 - 55 + 1 = 6 seconds.
                return new MivotorMwComTask()
                {
                    Controller = M12Controller<ComSettings>.Empty,
                    Error = null,
                    Id = Guid.NewGuid(),
                    Instruction = EMivotorMwInstruction.WaitControllerRegisterRequest,
                    Retries = 1,
                    TaskData = new SilenceTaskInfo(),
                    TaskType = EMivotorMwTaskType.RegisterRequest,
                    Timeout = new TimeSpan(0,0,60-now.Second+1)
                };
            }
            // The timeout ends within the current minute, so the base class's query is sent.
            return base.DoSendQuery();
        }
    }
}
