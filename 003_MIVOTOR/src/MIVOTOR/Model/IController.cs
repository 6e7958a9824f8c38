/*
 * Declares what driver code needs from a controller: connection tag, failure counting, connect
 * flag, wait period and last access time. Also declares an accessor that ties data to its
 * controller.
 */
namespace MIVOTOR.Model
{
    using MinoVel.Entities;
    using MinoVel.Infrastructure.Common;
    using Newtonsoft.Json;
    using System;

    public interface IController
    {
        NodeProperty        ConnectionTag                               { get; }
        /// <summary>
        /// Counts one more failure and checks the total against MaxVal; Succeeded is the matching
        /// call after a good exchange.
        /// </summary>
        bool                CountOneFailMoreAndCheckIsEnough(int MaxVal);
        void                Succeeded();
        bool                ShouldConnect                               { get; }
        string              GetReadableName();
        TimeSpan            WaitPeriod                                  { get; }
        DateTime            LastAccessTime                              { get; set; }
    }

    public interface ICtrlData<T> where T:IController 
    {
        T Controller { get; }
    }

}
