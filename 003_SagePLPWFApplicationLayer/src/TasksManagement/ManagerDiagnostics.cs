/*
 * Counts task manager events in seven int fields that only the internal methods below change. Each
 * single-step counter uses the same pattern: check for Int32.MaxValue, then either reset to zero
 * or call Interlocked.Increment. Increment maps a TaskStatus to one of four of these counters. The
 * counts are read through properties or all together as text from Report.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    /// <summary>
    /// Run counters for the task manager; each one wraps back to zero once it reaches
    /// Int32.MaxValue instead of overflowing.
    /// </summary>
    public class ManagerDiagnostics
    {
        /// <summary>
        /// Outside this class the counters can only be read, through the properties and Report.
        /// </summary>
        private int created;
        private int ranToCompletion;
        private int canceled;
        private int faulted;
        private int skippedRunningTasks;
        private int registeredTasks;
        private int canceledRegistrations;

        /// <summary>
        /// Each field is read separately, so while other threads are incrementing, the lines may
        /// come from slightly different moments rather than one consistent snapshot.
        /// </summary>
        public string Report()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Created: {created}");
            sb.AppendLine($"RanToCompletion: {ranToCompletion}");
            sb.AppendLine($"Canceled: {canceled}");
            sb.AppendLine($"Faulted: {faulted}");
            sb.AppendLine($"SkippedRunningTasks: {skippedRunningTasks}");
            sb.AppendLine($"RegisteredTasks: {registeredTasks}");
            // CanceledRegistrations has no property, so this line is the only way its value is
            // seen outside the class.
            sb.AppendLine($"CanceledRegistrations: {canceledRegistrations}");

            return sb.ToString();
        }

        /// <summary>
        /// These getters are plain int reads: atomic, so never torn, but a value may lag an
        /// increment happening at the same time on another thread.
        /// </summary>
        public int Created
        {
            get { return created; }            
        }
        public int RanToCompletion
        {
            get { return ranToCompletion; }
            
        }
        public int Canceled
        {
            get { return canceled; }            
        }
        public int Faulted
        {
            get { return faulted; }            
        }
        public int SkippedRunningTasks
        {
            get { return skippedRunningTasks; }
        }
        public int RegisteredTasks
        {
            get { return registeredTasks; }
        }

        /// <summary>
        /// Only Canceled, Created, Faulted and RanToCompletion are counted; every other status is
        /// ignored.
        /// </summary>
        internal void Increment(TaskStatus status)
        {
            // For example, a task finishing with TaskStatus.Faulted bumps only faulted, and
            // Running bumps nothing.
            switch (status)
            {
                case TaskStatus.Canceled:
                    IncrementCanceled();
                    break;
                case TaskStatus.Created:
                    IncrementCreated();
                    break;
                case TaskStatus.Faulted:
                    IncrementFaulted();
                    break;
                case TaskStatus.RanToCompletion:
                    IncrementRanToCompletion();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The MaxValue check and the change are two separate steps, so a concurrent caller can
        /// slip in between them; the wrap to zero is approximate under contention.
        /// </summary>
        internal void IncrementCreated()
        {
            // Worked sequence: at 2147483646 the next call gives 2147483647, and the call after
            // that stores 0 instead of overflowing to a negative number.
            if (created == Int32.MaxValue)
                Interlocked.Exchange(ref created, 0);
            else
                Interlocked.Increment(ref created);
        }
        internal void IncrementRanToCompletion()
        {
            if (ranToCompletion == Int32.MaxValue)
                Interlocked.Exchange(ref ranToCompletion, 0);
            else
                Interlocked.Increment(ref ranToCompletion);
        }
        internal void IncrementCanceled()
        {
            if (canceled == Int32.MaxValue)
                Interlocked.Exchange(ref canceled, 0);
            else
                Interlocked.Increment(ref canceled);
        }
        internal void IncrementFaulted()
        {
            if (faulted == Int32.MaxValue)
                Interlocked.Exchange(ref faulted, 0);
            else
                Interlocked.Increment(ref faulted);
        }
        internal void IncrementSkippedRunningTasks()
        {
            if (skippedRunningTasks == Int32.MaxValue)
                Interlocked.Exchange(ref skippedRunningTasks, 0);
            else
                Interlocked.Increment(ref skippedRunningTasks);
        }
        internal void IncrementRegisteredTasks() {
            if (registeredTasks == Int32.MaxValue)
                Interlocked.Exchange(ref registeredTasks, 0);
            else
                Interlocked.Increment(ref registeredTasks);
        }
        internal void IncrementCanceledRegistrations() {
            if (canceledRegistrations == Int32.MaxValue)
                Interlocked.Exchange(ref canceledRegistrations, 0);
            else
                Interlocked.Increment(ref canceledRegistrations);
        }
        /// <summary>
        /// Adds a batch in one step; if the sum would reach Int32.MaxValue the counter is reset to
        /// zero rather than wrapped.
        /// </summary>
        internal void CanceledRegistrationsAdd(int val) {
            // For example, with canceledRegistrations at Int32.MaxValue - 5 and val 5, the test is
            // 5 <= 5, so the counter resets to 0 even though the sum would exactly equal MaxValue.
            if (Int32.MaxValue - val <= canceledRegistrations)
                canceledRegistrations = 0;
            else
                Interlocked.Add(ref canceledRegistrations, val);
        }

        
    }
}
