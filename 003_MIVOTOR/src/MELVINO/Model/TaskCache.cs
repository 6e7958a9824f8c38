/*
 * Keeps pending tasks in a thread-shared store with two views: by task id and by owning
 * controller. Both dictionaries are changed only under a lock on _allTasks, so they stay
 * consistent with each other. Adding a task whose id is already present replaces the old entry in
 * both views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTOR.Model;

namespace MELVINO.Model
{
    internal class TaskCache <IChannelData> where IChannelData : class, IChannelDataBase, new()
    {
        /// <summary>
        /// A null or empty argument gives an empty cache. Any invalid task makes the constructor
        /// throw through AddTask.
        /// </summary>
        public TaskCache(params MivotorMwTaskBase<IChannelData>[] initTasks)
        {
            if (initTasks == null || !initTasks.Any()) return;
            
            foreach (var task in initTasks)
            {
                AddTask(task); 
            }
        }
        
        /// <summary>
        /// Returns null when the id is unknown.
        /// </summary>
        public MivotorMwTaskBase<IChannelData> GetTask(Guid taskId) 
        { 
            MivotorMwTaskBase<IChannelData> res;
            lock (_allTasks) 
                _allTasks.TryGetValue(taskId, out res);
            return res; 
        }

        /// <summary>
        /// Returns a snapshot copy, so callers can enumerate it while other threads add or remove
        /// tasks. Returns null for a controller that never had a task.
        /// </summary>
        public IEnumerable<MivotorMwTaskBase<IChannelData>> GetComtrollerTasks(M12Controller<IChannelData> controller)
        {
            List<MivotorMwTaskBase<IChannelData>> res;
            lock (_allTasks)
            {
                _controllerTasks.TryGetValue(controller, out res);
                return res == null ? null : res.ToList(); 
            }
        }

        /// <summary>
        /// A task must have a controller and a non-empty id. Otherwise an exception is thrown
        /// before anything is stored.
        /// </summary>
        public void AddTask(MivotorMwTaskBase<IChannelData> task) 
        {
            if (task == null) throw new NullReferenceException("task");
            if (task.Controller == null) throw new NullReferenceException("task.Controller");
            if (task.Id == Guid.Empty) throw new ArgumentException("task.Id is Empty");

            lock (_allTasks)
            {
                MivotorMwTaskBase<IChannelData> old;
                // RemoveTask takes the same lock again. The C# lock is reentrant, so this call
                // does not block, and the old entry is also dropped from its controller's list.
                if (_allTasks.TryGetValue(task.Id, out old)) RemoveTask(old);
                _allTasks[task.Id] = task;

                List<MivotorMwTaskBase<IChannelData>> controllerTasks;
            
                if (!_controllerTasks.TryGetValue(task.Controller, out controllerTasks)) 
                    _controllerTasks[task.Controller] = controllerTasks = new List<MivotorMwTaskBase<IChannelData>>(); 
            
                controllerTasks.Add(task);
            }
        }
        
        public void RemoveTask(MivotorMwTaskBase<IChannelData> task)
        {
            if (task == null) throw new NullReferenceException("task");
            if (task.Controller == null) throw new NullReferenceException("task.Controller");
            if (task.Id == Guid.Empty) throw new ArgumentException("task.Id is Empty");
            
            lock (_allTasks)
            {
                // Removing an id that is not stored changes nothing. A controller's list stays in
                // the dictionary even after it becomes empty.
                _allTasks.Remove(task.Id); 
            
                List<MivotorMwTaskBase<IChannelData>> controllerTasks;
                if (_controllerTasks.TryGetValue(task.Controller, out controllerTasks))
                {
                    controllerTasks.Remove(task);
                }
            }
        }

        /// <summary>
        /// Returns whichever task the dictionary enumerates first, or null when the cache is empty.
        /// </summary>
        public MivotorMwTaskBase<IChannelData> NextTask() {lock (_allTasks) return _allTasks.Values.FirstOrDefault();}

        private Dictionary<Guid, MivotorMwTaskBase<IChannelData>> _allTasks = new Dictionary<Guid, MivotorMwTaskBase<IChannelData>>();
        private Dictionary<M12Controller<IChannelData>, List<MivotorMwTaskBase<IChannelData>>> _controllerTasks = new Dictionary<M12Controller<IChannelData>, List<MivotorMwTaskBase<IChannelData>>>();
    }
}
