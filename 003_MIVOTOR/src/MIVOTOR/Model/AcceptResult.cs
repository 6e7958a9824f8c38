/*
 * Result type of TryAcceptFunc; Unknown is 0, so an uninitialized value reads as Unknown.
 */
namespace MIVOTOR.Model
{
    using MinoVel.Entities;
    using MinoVel.Infrastructure.Common;

    public enum AcceptResult : int
    {
        Unknown         = 0,
        NeedMoreData    = 1,
        Error           = 2,
        OK              = 3,
    }
}
