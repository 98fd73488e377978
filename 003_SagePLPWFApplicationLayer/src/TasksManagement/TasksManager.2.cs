using System;
using System.Configuration;
using Sage.PL.PWF.Defs;
using Sage.PL.PWF.UI;
using Sage.PL.SDrive.Defs;
using Sage.PL.SmfDrive;
using System.Collections.Generic;
using System.Linq;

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
        private int created;
        private int ranToCompletion;
        private int canceled;
        private int faulted;
        private int skippedRunningTasks;
        private int registeredTasks;
        private int canceledRegistrations;

        public string Report()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Created: {created}");
            sb.AppendLine($"RanToCompletion: {ranToCompletion}");
            sb.AppendLine($"Canceled: {canceled}");
            sb.AppendLine($"Faulted: {faulted}");
            sb.AppendLine($"SkippedRunningTasks: {skippedRunningTasks}");
            sb.AppendLine($"RegisteredTasks: {registeredTasks}");
            sb.AppendLine($"CanceledRegistrations: {canceledRegistrations}");

            return sb.ToString();
        }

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
            if (Int32.MaxValue - val <= canceledRegistrations)
                canceledRegistrations = 0;
            else
                Interlocked.Add(ref canceledRegistrations, val);
        }

        
    }
    //============TASK REGISTRATION==========
    public class TaskRegistration
    {
        private TypeTask typeTask;
        private PwfTaskRecord taskRecord;
        private ITaskAction action;
        private ITaskAdequacy adequacy;      
        private bool registrationCanceled;

        public TaskRegistration()
        {
        }

        /// <summary>
        /// Init on the action runs here at registration, before any Work or Commit call.
        /// </summary>
        public TaskRegistration( TypeTask typeTask, PwfTaskRecord taskRecord, ITaskAction action, ITaskAdequacy adequacy)
        {
            this.typeTask = typeTask;
            this.taskRecord = taskRecord;
            this.action = action;
            this.adequacy = adequacy;
            if (action != null)
                action.Init(this.taskRecord);
        }

        /// <summary>
        /// Copy constructor: the task record is copied, but action and adequacy are shared with the
        /// source. A null source gives an empty registration.
        /// </summary>
        public TaskRegistration(TaskRegistration source) {
            if (source == null)
                return;

            typeTask = source.TypeTask;
            taskRecord = new PwfTaskRecord(source.TaskRecord);
            registrationCanceled = source.RegistrationCanceled;
            action = source.action;
            adequacy = source.adequacy;
        }

        public TypeTask TypeTask
        {
            get { return typeTask; }            
        }
        public PwfTaskRecord TaskRecord
        {
            get { return taskRecord; }            
        }
        /// <summary>
        /// Null unless the action also implements ISdFileTaskAction.
        /// </summary>
        public SdFileRecord FileRecord
        {
            get {
                var sdFileTaskAction = action as ISdFileTaskAction;
                if (sdFileTaskAction == null)
                    return null;
                else
                    return sdFileTaskAction.FileRecord;
            }            
        }
        
        public ITaskAction Action
        {
            get { return action; }           
        }
        public ITaskAdequacy Adequacy
        {
            get { return adequacy; }            
        }

        public void CancelRegistration() {
            registrationCanceled = true;
        }
        public bool RegistrationCanceled {
            get { return registrationCanceled; }
        }

        /// <summary>
        /// Two registrations are duplicates when they have the same TaskCode; type and GuidId are
        /// not compared.
        /// </summary>
        public bool IsDuplicate(TaskRegistration source) {
            return taskRecord.TaskCode == source.TaskRecord.TaskCode;
        }
    }

    //====END TASK REGISTRATION ======
    //====TASKS REGISTRY=========
    class TasksRegistry {
        private List<LimitedTaskQueue> taskQueues;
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
        /// Reads every appSettings key starting with "LimitedTaskQueue". The value is a comma list
        /// mixing task type names and numbers: the first number above zero becomes the start
        /// threshold, the second the stop threshold, and any further numbers are ignored. For
        /// example "UploadFile,DownloadFile,2,5" gives a queue for two types with thresholds 2 and
        /// 5.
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
                            var task = new TypeTask();
                            ushort tint = 0;
                            //najpirw spróbuję potraktować jako nrTasku
                            if (!ushort.TryParse(tTypeStr, out tint))
                                //albo typTasku (jest różnica)
                                if (Enum.TryParse(tTypeStr, out task))
                                {
                                    taskTypes.Add(task);
                                }

                            // An SD task type may appear in only one configured queue. A type
                            // already used in an earlier key makes the whole current entry empty,
                            // so that queue is dropped.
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

                            // If an entry fails to parse as a number, tint stays zero, so that
                            // entry never sets a threshold.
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

                    // A queue is created only with at least one type and both thresholds above
                    // zero; otherwise the key is silently skipped.
                    if (taskTypes.Count > 0 && userStart > 0 && userStop > 0)
                        yield return new LimitedTaskQueue(taskTypes.ToArray(), new TasksThreshold(userStart, userStop));
                }
            }
        }

        /// <summary>
        /// Each type goes to the first configured queue that lists it, and to the shared queue when
        /// none does. A registration whose TaskCode is already queued is marked canceled and not
        /// enqueued.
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

                // Duplicates are checked only against tasks already in the queue, not against
                // others in the same batch.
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
        /// Round robin: moves on to the next queue on every call, then keeps going through the
        /// following queues until one yields a task. Returns null after one full pass finds every
        /// queue empty.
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
        /// Returns copies, so callers can change them without touching the queued registrations.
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
        /// Matches registrations by record GuidId in every queue and only marks them canceled; they
        /// stay in their queues. Returns the number marked.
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

        /// <summary>
        /// Lowers the threshold of every configured queue; the shared queue is included only if it
        /// is also in taskQueues.
        /// </summary>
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
    //====END TASKS REGISTRY=====
    
    internal class WorkingTask
    {
        private IPwfTaskRepository taskReposiotry;
        private TaskRegistration regRecord;
        internal Task work;
        
        //do tworzenia w sprawdzaniu duplikatów
        internal WorkingTask(){}

        /// <summary>
        /// Upload and download tasks must carry a file record, that is, an action implementing
        /// ISdFileTaskAction.
        /// </summary>
        internal WorkingTask(IPwfTaskRepository taskReposiotry, TaskRegistration regRecord)
        {
            if (taskReposiotry == null)
                throw new ArgumentNullException("taskReposiotry");
            if (regRecord == null)
                throw new ArgumentNullException("regRecord");
            if (regRecord.TaskRecord.TypeTask == (short)TypeTask.UploadFile || regRecord.TaskRecord.TypeTask == (short)TypeTask.DownloadFile)
                if (regRecord.FileRecord == null)
                    throw new ArgumentNullException("regRecord.FileRecord");
            this.taskReposiotry = taskReposiotry;
            this.regRecord = regRecord;
        }
        internal TaskRegistration RegTaskRecord
        {
            get { return regRecord; }
        }
        
        /// <summary>
        /// Starts the work only once; later calls do nothing while work is set. The Created state
        /// is saved before the task starts, so the store shows the task even if starting fails.
        /// </summary>
        internal void Run(CancellationToken cancelToken, Action<WorkingTask> afterStart)
        {
            if (work == null)
            {
                regRecord.TaskRecord.Description = String.Empty;
                regRecord.TaskRecord.Progress = 0;
                regRecord.TaskRecord.State = (short)TaskStatus.Created;
                regRecord.TaskRecord.CreationDate = DateTime.Now;
                taskReposiotry.SaveRecord(regRecord.TaskRecord);

                
                try
                {
                    regRecord.TaskRecord.State = (short)TaskStatus.Running;
                    // StartNew with a token already canceled gives a canceled task without running
                    // runMethod.
                    work = Task.Factory.StartNew(() => runMethod(cancelToken), cancelToken);
                    // afterStart runs right after scheduling and may overlap with runMethod
                    // already running.
                    if (afterStart != null)
                        afterStart(this);
                }
                catch (AggregateException ex)
                {
                    ex.Handle((x) =>
                    {
                        return true;
                    });
                    NetworkTools.TraceError(ex);
                    //let task manager to handle
                }
                catch (Exception ex)
                {
                    NetworkTools.TraceError(ex);
                    //let task manager to handle
                }
            }
           
        }

        /// <summary>
        /// Disposes only when the task has finished; a task still running is left alone.
        /// </summary>
        internal void DisposeWork()
        {
            if (work != null)
                if (work.Status == TaskStatus.Canceled || work.Status == TaskStatus.RanToCompletion || work.Status == TaskStatus.Faulted)
                    work.Dispose();
        }

        /// <summary>
        /// Every outcome is saved in finally and then rethrown, so the Task itself ends as Canceled
        /// or Faulted too.
        /// </summary>
        private void runMethod(CancellationToken cancelToken)
        {
            TaskStatus status = TaskStatus.RanToCompletion;
            try
            {
                //run action
                regRecord.TaskRecord.State = (short)TaskStatus.Running;
                regRecord.TaskRecord.StartDate = DateTime.Now;
                taskReposiotry.SaveRecord(regRecord.TaskRecord);

                cancelToken.ThrowIfCancellationRequested();

                regRecord.Action.Work(cancelToken);                
                regRecord.TaskRecord.EndDate = DateTime.Now;

                status = TaskStatus.RanToCompletion;
            }
            catch (System.OperationCanceledException ex)
            {
                regRecord.TaskRecord.Description = ex.Message;
                status = TaskStatus.Canceled;
                NetworkTools.TraceError(ex);
                throw;
            }
            catch (DriveException ex)
            {
                String description = String.Empty;

                // Connection and name resolution failures, and HTTP 429, are shown with a fixed
                // user-facing message in place of the exception text.
                if (ex.Status == System.Net.WebExceptionStatus.ConnectFailure ||
                    ex.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    description = "Brak połączenia z Internetem.";
                else if (ex.StatusCode == (System.Net.HttpStatusCode)429)
                    description = "Wystąpił problem z dostępem do usługi. Ponów operację.";
                else
                    description = ex.Message;
                
                regRecord.TaskRecord.Description = description;
                status = TaskStatus.Faulted;
                NetworkTools.TraceError(ex);
                throw;
            }
            catch (Exception ex)
            {                
                regRecord.TaskRecord.Description = ex.Message;
                status = TaskStatus.Faulted;
                NetworkTools.TraceError(ex);
                throw;
            }
            finally
            {
                regRecord.TaskRecord.State = (short)status;
                regRecord.TaskRecord.EndDate = DateTime.Now;
             
                taskReposiotry.SaveRecord(regRecord.TaskRecord);
                
                // Commit runs only after a successful Work and when the adequacy check passes; a
                // throw from Commit comes after the state was already saved as RanToCompletion.
                if (status == TaskStatus.RanToCompletion && regRecord.Adequacy.Check())
                {
                    regRecord.Action.Commit();
                }
            }
        }

        /// <summary>
        /// Created until Run has assigned work.
        /// </summary>
        internal TaskStatus Status
        {
            get
            {
                if (work != null)
                return work.Status;
                else return TaskStatus.Created;
            }
        }
    }
}
