/*
 * Lists the instruction and task kinds of an exchange. Declares the task data interface that binds
 * a task to its M12Controller together with its instruction, error text, payload and received
 * packets.
 */
namespace MELVINO.Model
{
    using MinoVel.Infrastructure.Driver.Stat;
    using MIVOTOR.Model;
    using MivotorMinoVel_Tcp;
    using System.Collections.Generic;

    public enum EMivotorMwInstruction:int
    {
        /// <summary>
        /// With -1 here and no zero member, a default-initialized instruction equals no named
        /// value.
        /// </summary>
        WaitControllerRegisterRequest   = -1,
        ReadNvInfo                      = 1,
        ReadNvValues                    = 2,
        WriteNvValues                   = 3,
    }

    public enum EMivotorMwTaskType
    {
        ReadValues = 0,
        NetVarInfo = 1,
        RegisterRequest = 2,
        RegisterResponse = 3,
        SyncTime = 4,
        WriteValues = 5,
    }

    public enum EMivotorMwUserCommands
    {
        ReadNetVars = 0,
    }

    /// <summary>
    /// The class and new() constraint lets generic code create channel data with new().
    /// </summary>
    public interface IMivotorMwData<IChannelData> : ITaskInfo<NetworkVariable>, ICtrlData<M12Controller<IChannelData>>
        where IChannelData : class, IChannelDataBase, new()
    {
        EMivotorMwTaskType      TaskType            { get;}
        EMivotorMwInstruction   Instruction         { get; }
        string              Error               { get; set; }
        TaskDataBase        TaskData            { get; set; }
        IEnumerable<byte[]> ReceivedPacket      { get; set; }
    }
}
