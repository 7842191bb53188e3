using System;
using System.Collections.Generic;

namespace JobObjectModel
{
    // This class extends Dictionary<Guid, Process> class
    // The purpose of this class is to support deferred processing for processes.
    // Currently it is used to delay setting AvgProcess/StdDevProcess in processes
    // since stage statistics are not generated before processing entire profile
    // which contains vertex level execution stats.
    public class JobProcesses : Dictionary<Guid, Process>
    {
        /// <summary>
        /// Replaces an existing entry instead of throwing, then runs the actions queued for this
        /// guid in queue order and drops them, so each runs once. Calls through a
        /// Dictionary&lt;Guid, Process&gt; reference reach the base Add instead, which runs no
        /// queued action and throws on a duplicate key.
        /// </summary>
        public void Add(Guid processGuid, Process process)
        {
            // Add to dictionary and process any deferred actions
            this[processGuid] = process;

            List<Action<Process>> actions;
            if (_delayedActions.TryGetValue(processGuid, out actions))
            {
                actions.ForEach(action => action(process));
                _delayedActions.Remove(processGuid);
            }
        }

        /// <summary>
        /// A created process goes through Add, so any actions queued for its guid run on it.
        /// </summary>
        public Process GetOrCreateProcessByGuid(Guid processGuid)
        {
            Process p;
            if (!TryGetValue(processGuid, out p))
            {
                p = new Process();
                p.Guid = processGuid;
                Add(processGuid, p);
            }
            return p;
        }

        /// <summary>
        /// True while some queued action still waits for a process that was never added.
        /// </summary>
        public bool HasDeferredActions { get { return _delayedActions.Count > 0; } }

        public void ExecuteDeferred(Guid processGuid, Action<Process> action)
        {
            Process process;
            if (TryGetValue(processGuid, out process))
            {
                // Process already exists, call to execute
                action(process);
            }
            else
            {
                // Queue it up to be done when process is added by Guid
                QueueAction(processGuid, action);
            }
        }

        private void QueueAction(Guid processGuid, Action<Process> action)
        {
            List<Action<Process>> actions;
            if (!_delayedActions.TryGetValue(processGuid, out actions))
            {
                actions = new List<Action<Process>>();
                _delayedActions.Add(processGuid, actions);
            }
            // Actions for one guid run in the order they were queued.
            actions.Add(action);
        }

        private Dictionary<Guid, List<Action<Process>>> _delayedActions = new Dictionary<Guid, List<Action<Process>>>();
    }
}
