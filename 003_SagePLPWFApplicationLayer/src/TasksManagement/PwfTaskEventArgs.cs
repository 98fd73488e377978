/*
 * Read-only event data holding a task status, the task registrations it concerns, and whether they
 * were removed. The two-argument constructor sets Removed to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class PwfTaskEventArgs : EventArgs
    {
        private TaskStatus status;
        private IEnumerable<TaskRegistration> taskRegs;
        private bool removed;

        public PwfTaskEventArgs(TaskStatus status, IEnumerable<TaskRegistration> taskRegs)
            : this(false, status, taskRegs)
        { }
        public PwfTaskEventArgs(bool removed, TaskStatus status, IEnumerable<TaskRegistration> taskRegs)
        {
            this.removed = removed;
            this.status = status;
            // The sequence is kept as passed, so a lazy sequence is evaluated again each time
            // TaskRegistrations is enumerated.
            this.taskRegs = taskRegs;
        }
        public TaskStatus Status
        {
            get { return status; }
        }
        public IEnumerable<TaskRegistration> TaskRegistrations
        {
            get { return taskRegs; }
        }
        public bool Removed
        {
            get { return removed; }
        }
    }
}
