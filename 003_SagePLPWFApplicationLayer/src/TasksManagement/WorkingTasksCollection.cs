using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    /// <summary>
    /// A task record with the file record it works on.
    /// </summary>
    public class TaskRecordsPair
    {
        public TaskRecordsPair(PwfTaskRecord taskRecord, SdFileRecord fileRecord)
        {
            this.TaskRecord = taskRecord;
            this.FileRecord = fileRecord;
        }

        public PwfTaskRecord TaskRecord { get; private set; }
        public SdFileRecord FileRecord { get; private set; }

        private static readonly Dictionary<short, string> stateNames = new Dictionary<short, string>
        {
            { TaskState.Created, "oczekuje" }, { TaskState.Waiting, "oczekuje" }, { TaskState.InWork, "w trakcie" },
            { TaskState.Completed, "zakończone" }, { TaskState.Canceled, "anulowane" }, { TaskState.Faulted, "błąd" },
            { TaskState.RegistrationCanceled, "anulowane" }, { TaskState.Blocked, "wstrzymane" },
            { TaskState.Resumed, "wznowione" }, { TaskState.LostConnection, "brak połączenia" }
        };

        /// <summary>
        /// The row of the task lists: the task's file name, or its task code where it has no file, its state
        /// and the description of a fault.
        /// </summary>
        public override string ToString()
        {
            string state = stateNames.TryGetValue(this.TaskRecord.State, out var name) ? name : this.TaskRecord.State.ToString();
            string text = $"{this.FileRecord?.FileName ?? this.TaskRecord.TaskCode}: {state}";
            return string.IsNullOrEmpty(this.TaskRecord.Description) ? text : $"{text} ({this.TaskRecord.Description})";
        }
    }

    /// <summary>
    /// Observable list of tasks shown to the user; every change is applied on the dispatcher's thread.
    /// </summary>
    public class WorkingTasksCollection : ObservableCollection<TaskRecordsPair>, IDisposable
    {
        protected IPwfTaskRepository taskRepository;
        protected ISdFileRepository fileRepository;
        protected SessionParameters sessionParams;
        protected readonly object lockObj = new object();
        /// <summary>
        /// Tasks that have left the Created state or the list, by GuidId
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, TaskRecordsPair> processed = new ConcurrentDictionary<Guid, TaskRecordsPair>();
        /// <summary>
        /// Created tasks waiting to be inserted into the list
        /// </summary>
        protected readonly ConcurrentQueue<TaskRecordsPair> createdTasks = new ConcurrentQueue<TaskRecordsPair>();
        /// <summary>
        /// Number of listed tasks in the Created state
        /// </summary>
        protected int createdCount;
        protected volatile bool refreshing;
        private readonly Dispatcher dispatcher;

        public WorkingTasksCollection(IPwfTaskRepository taskRepository, ISdFileRepository fileRepository, SessionParameters sessionParameters, Dispatcher dispatcher)
        {
            this.taskRepository = taskRepository;
            this.fileRepository = fileRepository;
            this.sessionParams = sessionParameters;
            this.dispatcher = dispatcher;
        }

        public virtual int CompletedCount => 0;

        public virtual int WaitingCount => this.createdCount;

        public virtual void Loaded()
        {
        }

        public virtual void Closing()
        {
        }

        public virtual void CancelTasks(TaskRecordsPair[] toCancel)
        {
        }

        public void Dispose()
        {
            this._disposing();
        }

        protected virtual void _disposing()
        {
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it
        /// </summary>
        private void onDispatcher(Action action)
        {
            if (this.dispatcher == null || this.dispatcher.CheckAccess())
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                this.dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }));
                done.WaitOne();
            }
            if (error != null)
                throw error;
        }

        private int indexOf(Guid guid)
        {
            for (int i = 0; i < this.Count; i++)
                if (this[i].TaskRecord.GuidId == guid)
                    return i;
            return -1;
        }

        private void countCreated()
        {
            this.createdCount = this.Count(p => p.TaskRecord.State == TaskState.Created);
        }

        /// <summary>
        /// Fills the list anew
        /// </summary>
        protected void populate(IEnumerable<TaskRecordsPair> pairs)
        {
            var list = pairs.ToList();
            onDispatcher(() =>
            {
                lock (lockObj)
                {
                    this.Clear();
                    list.ForEach(this.Add);
                    countCreated();
                }
            });
        }

        /// <summary>
        /// Adds the tasks that are not listed yet
        /// </summary>
        protected void insert(IEnumerable<TaskRecordsPair> pairs)
        {
            var list = pairs.ToList();
            onDispatcher(() =>
            {
                lock (lockObj)
                {
                    foreach (var pair in list.Where(p => indexOf(p.TaskRecord.GuidId) < 0))
                        this.Add(pair);
                    countCreated();
                }
            });
        }

        /// <summary>
        /// Applies changed tasks: removed ones leave the list (faulted ones stay, with their faulted record,
        /// until the user removes them), others replace their entry or are added. Then finished tasks of this
        /// session, and tasks of other sessions that are not among the pairs, leave the list.
        /// </summary>
        protected void refresh(bool removed, IEnumerable<TaskRecordsPair> pairs)
        {
            this.refreshing = true;
            try
            {
                var list = pairs.ToList();
                onDispatcher(() =>
                {
                    lock (lockObj)
                    {
                        foreach (var pair in list)
                        {
                            this.processed[pair.TaskRecord.GuidId] = pair;
                            int index = indexOf(pair.TaskRecord.GuidId);
                            if (removed && pair.TaskRecord.State != TaskState.Faulted)
                            {
                                if (index >= 0)
                                    this.RemoveAt(index);
                            }
                            else if (index >= 0)
                                this[index] = pair;
                            else
                                this.Add(pair);
                        }
                        int sessionId = this.sessionParams == null ? 0 : this.sessionParams.SessionId;
                        for (int i = this.Count - 1; i >= 0; i--)
                        {
                            var record = this[i].TaskRecord;
                            bool finished = record.State == TaskState.Completed || record.State == TaskState.Canceled || record.State == TaskState.RegistrationCanceled;
                            bool gone = record.SessionId != sessionId && !list.Any(p => p.TaskRecord.GuidId == record.GuidId);
                            if (finished || gone)
                                this.RemoveAt(i);
                        }
                        countCreated();
                    }
                });
            }
            finally
            {
                this.refreshing = false;
            }
        }

        protected override void RemoveItem(int index)
        {
            onDispatcher(() =>
            {
                this.processed[this[index].TaskRecord.GuidId] = this[index];
                base.RemoveItem(index);
            });
        }
    }
}
