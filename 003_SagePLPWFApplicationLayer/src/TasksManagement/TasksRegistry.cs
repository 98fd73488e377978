/*
 * Keeps waiting tasks in queues: one for each appSettings entry whose key starts with
 * LimitedTaskQueue, plus a shared queue for every other type. A registration goes to its type's
 * queue unless a queued task has the same task code. GetNextTask serves the queues round-robin,
 * and cancelling only flags registrations.
 */
using System;
using System.Configuration;
using Sage.PL.PWF.Defs;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    class TasksRegistry {
        /// <summary>
        /// Configured queues in appSettings key order, with allTypesQueue always last.
        /// </summary>
        private List<LimitedTaskQueue> taskQueues;
        /// <summary>
        /// Queue index that GetNextTask served last. It starts at 0, so with several queues the
        /// first call begins at index 1.
        /// </summary>
        private ushort lastEnqueuedQueueIndex;
        private LimitedTaskQueue allTypesQueue;

        /// <summary>
        /// Builds the queues configured in appSettings and the shared queue for all other types.
        /// </summary>
        internal TasksRegistry()
        {
            taskQueues = ConfigLimits().ToList();
            allTypesQueue = new LimitedTaskQueue();
            taskQueues.Add(allTypesQueue);
        }
        
        /// <summary>
        /// Each value mixes type names and numbers, separated by commas. The first two positive
        /// numbers become the threshold, in that order. For example "FIN,EKSPORT,2,5" gives a queue
        /// for FIN and EKSPORT with TasksThreshold(2, 5). A value with no known type name, or with
        /// fewer than two positive numbers, yields no queue.
        /// </summary>
        private IEnumerable<LimitedTaskQueue> ConfigLimits()
        {
            List<TypeTask> usedTypes = new List<TypeTask>();
            foreach (String key in ConfigurationManager.AppSettings.Keys)
            {
                if (key.StartsWith("LimitedTaskQueue"))
                {
                    var value = ConfigurationManager.AppSettings[key];
                    var taskTypes = new List<TypeTask>();
                    ushort userStart = 0;
                    ushort userStop = 0;
                    
                    try
                    {
                        foreach (string tTypeStr in value.Split(','))
                        {
                            // A token read as a number, or one that is not a known name, leaves
                            // task at 0. That is no TypeTask member, so such a token adds no type.
                            var task = new TypeTask();
                            ushort tint = 0;
                            //najpirw spróbuję potraktować jako nrTasku
                            if (!ushort.TryParse(tTypeStr, out tint))
                                //albo typTasku (jest różnica)
                                if (Enum.TryParse(tTypeStr, out task))
                                {
                                    taskTypes.Add(task);
                                }

                            // An upload or download type may belong to only one queue. A second
                            // claim, even within the same value, empties this value's types, so
                            // the whole queue is dropped.
                            if (HelperEnums.IsSDTask(task))
                            {
                                if (usedTypes.Contains(task))
                                {
                                    taskTypes.Clear();
                                    break;
                                }
                                else
                                {
                                    usedTypes.Add(task);
                                }
                                //taski SD być wystypowały tylko w jednej kolejce!
                            }

                            // Numbers after the first two positive ones are ignored; zero is
                            // skipped.
                            if (tint > 0 && userStart == 0)
                            {
                                userStart = tint;
                                continue;
                            }
                            if (tint > 0 && userStop == 0)
                            {
                                userStop = tint;
                                continue;
                            }
                        }
                    }
                    catch
                    {
                        taskTypes.Clear();
                    }

                    if (taskTypes.Count > 0 && userStart > 0 && userStop > 0)
                        yield return new LimitedTaskQueue(taskTypes.ToArray(), new TasksThreshold(userStart, userStop));
                }
            }
        }

        /// <summary>
        /// Each type group goes to the first queue whose AssociatedTaskTypes contains the type, or
        /// else to allTypesQueue. A task whose TaskCode matches one from that queue's GetAllTasks
        /// (read once per group) is flagged cancelled and is not enqueued.
        /// </summary>
        internal void RegisterTasks(IEnumerable<TaskRegistration> taskRegs)
        {
            //pogrupuj taski
            foreach (var group in taskRegs.GroupBy(t => t.TypeTask))
            {
                LimitedTaskQueue taskQueue = null;

                //znajdź kolejkę rezerwowaną tylko dla niektórych typów
                if (taskQueues.Any(q => q.AssociatedTaskTypes.Contains(group.Key)))
                {
                    taskQueue = taskQueues.First(q => q.AssociatedTaskTypes.Contains(group.Key));
                }
                
                //a jeśłi nie znaleziono to:
                if (taskQueue == null)
                {
                    //weź kolejkę globalną
                    taskQueue = allTypesQueue;
                }

                var validTaskRecords = taskQueue.GetAllTasks();
                foreach (var tr in group)
                {
                    //Dodaj wyłącznie nieduplikujące się taski
                    if (validTaskRecords.Any(inTr => inTr.IsDuplicate(tr)))
                    {
                        tr.CancelRegistration();
                        continue;
                    }

                    taskQueue.EnqueueTask(tr);
                }
            }
        }

        /// <summary>
        /// Moves to the next queue, wrapping to 0 after the last, then tries each queue in turn
        /// until one gives a task or a full cycle has passed. With three queues and index 2, the
        /// index resets to 0. If queues 0 and 1 are empty, the task from queue 2 is returned and
        /// the index stays 2.
        /// </summary>
        internal TaskRegistration GetNextTask()
        {
            //Kolejkę bieżącą wybiera się na przemian
            if (lastEnqueuedQueueIndex == ushort.MaxValue || lastEnqueuedQueueIndex >= taskQueues.Count - 1)
                lastEnqueuedQueueIndex = 0;
            else
                lastEnqueuedQueueIndex++;

            //jeśli pusta to się przesuwa i sia ściąga taski do skutku, w big lecim 
            var startIdx = lastEnqueuedQueueIndex;
            TaskRegistration ret = null;
            while(!taskQueues[lastEnqueuedQueueIndex].TryDequeue(out ret))
            {
                lastEnqueuedQueueIndex++;

                if (lastEnqueuedQueueIndex >= taskQueues.Count)
                    lastEnqueuedQueueIndex = 0;

                if (lastEnqueuedQueueIndex == startIdx)
                    break;                                      
            }
            return ret;
        }

        /// <summary>
        /// Each copy has its own task record, so changes to a copy do not reach the queued record;
        /// action and adequacy stay shared.
        /// </summary>
        internal IEnumerable<TaskRegistration> GetAllRegisteredTasks() {
            var ret = new List<TaskRegistration>();
            foreach (var queue in taskQueues) {
                foreach (var task in queue.GetAllTasks()) {
                    ret.Add(new TaskRegistration(task));
                }
            }
            return ret;
        }

        /// <summary>
        /// Flags every registration whose GuidId matches, but leaves it in its queue. A GUID given
        /// twice is counted twice.
        /// </summary>
        internal int CancelRegisteredTasks(IEnumerable<Guid> recordsGuids) {
            var cancacledRegs = 0;
            foreach (var queue in taskQueues) {
                var toRemove = recordsGuids.Join(queue.GetAllTasks(), g => g, reg => reg.TaskRecord.GuidId, (g, reg) => reg).ToArray();
                if (toRemove != null && toRemove.Length > 0) {
                    cancacledRegs += toRemove.Length;
                    foreach (var reg in toRemove) {
                        reg.CancelRegistration();
                    }
                }
            }
            return cancacledRegs;
        }

        internal int Count {
            get {
                return taskQueues.Sum(queue => queue.Count);
            }
        }

        internal void DecreaseTaskComunicationLimit()
        {
            if (taskQueues != null && taskQueues.Count > 0)
            {
                foreach (LimitedTaskQueue ltq in taskQueues)
                {
                    ltq.DecreaseTaskThreshold();
                }
            }
        }

    }
}
