/*
 * A FIFO of task registrations that limits how many may be dequeued within a sliding time window.
 * The threshold object supplies the count limit and the window length. The queue itself is
 * concurrent, while the list of dequeue timestamps is guarded by locking on the list. Canceled
 * registrations bypass the limit and are not counted. The type list, when not empty, restricts
 * which task types may be enqueued.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    internal class LimitedTaskQueue
    {
        private PWF.Defs.TypeTask[] associatedTaskTypes;
        /// <summary>
        /// Despite the name, this holds the time of each non-canceled dequeue, and TryDequeue
        /// counts these times against the threshold.
        /// </summary>
        private List<DateTime> enqueueTimes = new List<DateTime>();
        private TasksThreshold tThreshold = new TasksThreshold();
        private ConcurrentQueue<TaskRegistration> registrationsQueue = new ConcurrentQueue<TaskRegistration>();


        internal LimitedTaskQueue()
        {
            // An empty type list makes EnqueueTask accept registrations of any type.
            associatedTaskTypes = new PWF.Defs.TypeTask[] { };
        }

        internal LimitedTaskQueue(PWF.Defs.TypeTask[] associatedTaskTypes, TasksThreshold tThreshold)
        {
            if (associatedTaskTypes == null)
                throw new ArgumentNullException("associatedTaskTypes");

            if (tThreshold == null)
                throw new ArgumentNullException("tThreshold");

            this.associatedTaskTypes = associatedTaskTypes;
            this.tThreshold = tThreshold;
        }

        internal void EnqueueTask(TaskRegistration taskReg)
        {
            if (taskReg == null)
                throw new ArgumentNullException("taskReg");

            if (associatedTaskTypes.Length > 0)
            {
                if (associatedTaskTypes.Any(at => at == taskReg.TypeTask) == false)
                    throw new Exception("Typ zadania nie jest zgodny z typami obslugiwanymi przez kolejkę.");
            }

            registrationsQueue.Enqueue(taskReg);
        }

        internal bool TryDequeue(out TaskRegistration taskReg)
        {
            taskReg = null;

            if (registrationsQueue.TryPeek(out taskReg) == false)
                return false;

            DateTime now = DateTime.Now;
            TimeSpan limitSpan = TimeSpan.FromSeconds(tThreshold.Seconds);

            // Only the head is peeked, so a limited head blocks every item behind it. Example:
            // with Threshold 3 and Seconds 10, dequeues 2, 5 and 8 seconds ago give a count of 3,
            // which is more than 2, so this returns false.
            if (taskReg.RegistrationCanceled == false && (tThreshold.IsEmpty == false))
            {
                taskReg = null;
                lock (enqueueTimes)
                    if (enqueueTimes.Count(t => (now.Ticks - t.Ticks) < limitSpan.Ticks) >(tThreshold.Threshold - 1))
                        return false;
            }

            if (registrationsQueue.TryDequeue(out taskReg))
            {
                if (taskReg.RegistrationCanceled == false)
                    lock (enqueueTimes)
                    {
                        // Old timestamps are pruned only once the list is longer than the
                        // threshold, which bounds its growth without scanning on every dequeue.
                        if (tThreshold.IsEmpty == false)
                            if (enqueueTimes.Count > tThreshold.Threshold)
                                enqueueTimes.RemoveAll(t => (now.Ticks - t.Ticks) > limitSpan.Ticks);

                        enqueueTimes.Add(DateTime.Now);
                    }

                return true;
            }

            return false;
        }

        internal PWF.Defs.TypeTask[] AssociatedTaskTypes
        {
            get
            {
                return associatedTaskTypes;
            }
        }

        internal IEnumerable<TaskRegistration> GetAllTasks()
        {
            List<TaskRegistration> result = new List<TaskRegistration>();

            // Enumerating a ConcurrentQueue walks a point-in-time snapshot, so the copy is
            // unaffected by concurrent enqueues and dequeues.
            foreach (TaskRegistration task in registrationsQueue)
                result.Add(task);

            return result;
        }

        public int Count
        {
            get
            {
                return registrationsQueue.Count;
            }
        }

        internal void DecreaseTaskThreshold()
        {
            // Lowers the count limit step by step down to 1, then lengthens the window instead.
            // Example: Threshold 3 and Seconds 10 become 2/10, then 1/10, then 1/11 and 1/12.
            if (tThreshold != null)
                if (tThreshold.Threshold > 1)
                    tThreshold.Threshold -= 1;
                else
                    tThreshold.Seconds += 1;
        }
    }
}
