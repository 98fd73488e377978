/*
 * Keeps a live list of the current session's tasks in step with a task manager. It starts from
 * faulted records in the repository plus tasks already registered with the manager. Change events
 * then take one of two paths: newly created tasks go into a buffer that is inserted in batches,
 * and other changes are refreshed at once or queued when the list is busy. A one-second timer
 * drains the buffer and the queue, and marks stale in-work tasks as canceled. CancelTasks sets a
 * flag that pauses inserting and queue draining while faulted tasks are removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class CurrentSessionTasksCollection : WorkingTasksCollection
    {
        #region Fields

        private TasksManager tasksManager;
        private System.Timers.Timer removeOldTasks;
        /// <summary>
        /// Completed count at construction, used as a baseline so that CompletedCount reports only
        /// completions since this collection was created.
        /// </summary>
        private int initCompletedTotalCount;
        /// <summary>
        /// While true, injectCreatedFromBuf does nothing and taskStateChanged leaves queued changes
        /// unprocessed.
        /// </summary>
        private bool cancelling = false;
        private ConcurrentQueue<PwfTaskEventArgs> changesQueue = new ConcurrentQueue<PwfTaskEventArgs>();
        #endregion

        #region Constructors
        /// <summary>
        /// The conditional arguments avoid dereferencing a null manager while the base call's
        /// arguments are evaluated, so the explicit null check below can report it.
        /// </summary>
        public CurrentSessionTasksCollection(TasksManager tasksManager, Dispatcher dispatcher) : base(tasksManager == null ? null : tasksManager.TaskReposiotry, tasksManager == null ? null : tasksManager.FileRepository, tasksManager == null ? null : tasksManager.SessionParameters, dispatcher)
        {

            if (tasksManager == null)
                throw new ArgumentNullException("tasksManager");

            this.tasksManager = tasksManager;

            tasksManager.DotNetTaskStateChanged += new EventHandler<PwfTaskEventArgs>(taskStateChanged);

            initCompletedTotalCount = tasksManager.GetSessionTotalCompletedCount();

            // Pobranie wszystkich rejestracji
            List<TaskRecordsPair> initialRawRecords = new List<TaskRecordsPair>();
            // Only faulted records from the repository are listed; every other record kind enters
            // only through the manager's registrations or later change events.
            IEnumerable<PwfTaskRecord> taskRecords = taskRepository.GetRecords(sessionParams.CompanyId, sessionParams.SessionId);

            if (taskRecords != null)
            {
                // File records are fetched only for the distinct file ids of faulted tasks. The
                // left join below then pairs each faulted task with its file, or with null when no
                // file record matches.
                SdFileRecord[] fileRecords = fileRepository.GetRecords(sessionParams.CompanyId, taskRecords.Where(r => r.State == TaskState.Faulted)
                                                                                   .Select(r => r.SdFileId)
                                                                                   .Distinct())
                                                     .ToArray();

                // Pobranie kartotek, rekordy kartotek pobrane osobnym zapytaniem do SQL co jest wydajniejsze niż LINQ JOIN kiedy jest kartotek mało, a zadań dużo
                foreach (var pair in from task in taskRecords
                                     join file in fileRecords on task.SdFileId equals file.Id into taskGroup
                                     from item in taskGroup.DefaultIfEmpty()
                                     where task.State == TaskState.Faulted
                                     let c = new { task = task, file = item }
                                     select new { Task = c.task, File = c.file })
                    initialRawRecords.Add(new TaskRecordsPair(pair.Task, pair.File));
            }

            // Pobranie zadań zarejestrowanych w aktywnej sesji, ale wcześniej, a nie uruchomionych jeszcze w aktywnej wrapperze.
            initialRawRecords.AddRange(tasksManager.GetAllRegisteredTasks().Select(tr => new TaskRecordsPair(tr.TaskRecord, tr.FileRecord)));

            populate(initialRawRecords);

            StartRemoveOldTimer();
        }

        private void StartRemoveOldTimer()
        {
            // Runs every 1000 ms on a thread-pool thread, so removeOldTasksHandler can run at the
            // same time as event handlers; the list check below is done under lockObj.
            removeOldTasks = new System.Timers.Timer(1000);
            removeOldTasks.Elapsed += new System.Timers.ElapsedEventHandler(removeOldTasksHandler);
            removeOldTasks.Start();
        }
        #endregion

        #region Properties
        public override int CompletedCount
        {
            get
            {
                // Example: 40 completed at construction and 47 now gives 7.
                return tasksManager.GetSessionTotalCompletedCount() - initCompletedTotalCount;
            }
        }

        public override int WaitingCount
        {
            get
            {
                return tasksManager.GetSessionRegisteredCount();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Metoda timera usuwająca zadania o wartości StartTime większej niż 30 sek spośród zadań robiących za "Working", a niemających żadnej instancji pracującej
        /// </summary>
        private void removeOldTasksHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Nothing listed, buffered or queued means there is nothing to drain or expire.
            if (this.Count == 0 && changesQueue.Count == 0 && createdTasks.Count == 0)
                return;

            // Przetworzenie zaległych zmian
            injectCreatedFromBuf(true);
            // Processes at most 11 queued changes, because the counter is checked before it is
            // decremented. It also stops after any change that carries more than 10 registrations.
            processQueuedChange(10);

            DateTime now = DateTime.Now;

            lock (lockObj)
            {
                // A task counts as stale when it has been InWork for more than 30 seconds by its
                // StartDate and its GuidId is not among the manager's currently working tasks.
                TaskRecordsPair[] fakes = this.Where(t => t.TaskRecord.State == TaskState.InWork && (now - t.TaskRecord.StartDate).TotalSeconds > 30).ToArray();

                if (fakes.Length > 0)
                {
                    // Lista zadań znajdujących się w kolejkach w procesowanym wątku
                    IEnumerable<TaskRegistration> currentlyRunning = tasksManager.GetWorkingTasks();

                    foreach (TaskRecordsPair task in fakes)
                        if (currentlyRunning.Any(t => t.TaskRecord.GuidId == task.TaskRecord.GuidId) == false)
                            task.TaskRecord.State = TaskState.Canceled;
                }
            }

            // Odswież (zgłoś zmiany)
            refresh(false, new TaskRecordsPair[0]);
        }
        public override void Closing()
        {
            // The timer is stopped first so the elapsed handler no longer drains into a collection
            // that is closing.
            removeOldTasks.Enabled = false;

            if (tasksManager != null)
                tasksManager.DotNetTaskStateChanged -= new EventHandler<PwfTaskEventArgs>(taskStateChanged);

            // Pozostałości w kolejce do dodania
            while (createdTasks.Count > 0)
                createdTasks.TryDequeue(out _);

            base.Closing();
        }

        protected override void _disposing()
        {
            base._disposing();
            Closing();
        }

        public override void CancelTasks(TaskRecordsPair[] toCancel)
        {
            // Anuluj w menadżerze zadań
            if (tasksManager != null)
                tasksManager.CancelRegisteredTasks(toCancel.Where(pair => pair.TaskRecord.State != TaskState.Faulted).Select(pair => pair.TaskRecord));

            // Do tego w tej chwili "skolejkowane" - dodajemy wszystkie, a potem przetwarzamy wszystko 
            injectCreatedFromBuf(true);

            // I dopiero teraz z zawieszonych jeden po drugim, bo są w Processing
            if (taskRepository == null || toCancel.Any(pair => pair != null && pair.TaskRecord != null && pair.TaskRecord.State == TaskState.Faulted) == false)
                return;

            try
            {
                cancelling = true;

                // Repository removal runs in the background while the same pairs are removed from
                // the list. Wait then surfaces any failure as an AggregateException, which is
                // traced and absorbed.
                Task removeFaulted = Task.Factory.StartNew
                    (
                        () =>
                        {
                            tasksManager.RemoveFaultedTasks(toCancel.Where(pair => pair != null && pair.TaskRecord != null && pair.TaskRecord.State == TaskState.Faulted).Select(pair => pair.TaskRecord));
                        }
                    );

                // Usunięcie z listy
                foreach (TaskRecordsPair pair in toCancel.Where(pair => pair != null && pair.TaskRecord != null && pair.TaskRecord.State == TaskState.Faulted))
                    Remove(pair);

                removeFaulted.Wait();
            }
            catch (AggregateException aex)
            {
                aex.Handle(x =>
                {
                    NetworkTools.TraceError(x);
                    return true;
                });
            }
            finally
            {
                // Cleared in finally, so a failed removal does not leave inserting and queue
                // draining paused.
                cancelling = false;
            }
        }
        #endregion

        #region Private methods
        private void injectCreatedFromBuf(bool now)
        {
            if (cancelling)
                return;

            List<TaskRecordsPair> toAdd = new List<TaskRecordsPair>();
            // Without the now flag, a batch is inserted only when more than 200 tasks are buffered
            // or fewer than 50 are listed.
            if (now == true || createdTasks.Count > 200 || Count < 50)
            {
                // w trakcie odtwarzania danych po ew zmianie zakresu stron nic nie dodajemy
                if (createdCount > 100)
                    return;

                // Buffered pairs whose GuidId is already processed are dequeued and dropped. At
                // most 100 new pairs go in per call. Example: with 250 buffered, one call inserts
                // up to 100, and the rest wait for the next call or timer tick.
                while (createdTasks.TryDequeue(out var buffOut))
                {
                    // tylko nowe
                    if (processed.ContainsKey(buffOut.TaskRecord.GuidId) == false)
                        toAdd.Add(buffOut);

                    // co sto lub do końca
                    if (toAdd.Count >= 100)
                        break;
                }

                // Wstawienie
                if (toAdd.Count > 0)
                    insert(toAdd);
            }
        }

        private void taskStateChanged(object sender, PwfTaskEventArgs inArgs)
        {
            // jeśli jakieś czekają - dodaj (szybko)
            injectCreatedFromBuf(false);

            // Nie ma w archiwum oczekujących na odświeżenie
            if (changesQueue.Count == 0 && Count < 100 && inArgs.TaskRegistrations.Count() < 10)
            {
                processChange(inArgs);
                return;
            }

            // jednak nie - dodaj w kolejce    
            changesQueue.Enqueue(inArgs);

            // While a refresh or cancel is running, the queued change waits for the next event or
            // timer tick.
            if (refreshing || cancelling)
                return;

            // Drains at most 6 changes, by the same counting as in the timer handler.
            processQueuedChange(5);
        }

        private void processQueuedChange(byte maxChanges)
        {
            while (changesQueue.TryDequeue(out var args))
            {
                processChange(args);
                if (args.TaskRegistrations.Count() > 10)
                    break;

                if (maxChanges == 0)
                    break;

                maxChanges--;
            }
        }


        private void processChange(PwfTaskEventArgs args)
        {
            // Nowe doczepiamy w dodawarce
            if (args.Removed == false && args.TaskRegistrations.Any(tr => tr.TaskRecord.State == TaskState.Created))
            {
                // nowe trafiają do przedpokoju
                foreach (TaskRecordsPair pair in args.TaskRegistrations.Where(tr => tr.TaskRecord.State == TaskState.Created).Select(tr => new TaskRecordsPair(tr.TaskRecord, tr.FileRecord)))
                    createdTasks.Enqueue(pair);

                // no chyba, że nie sa w wyświetlanym przedziale
                if (args.TaskRegistrations.Count(tr => tr.TaskRecord.State == TaskState.Created) != args.TaskRegistrations.Count())
                {
                    refresh(args.Removed, args.TaskRegistrations.Where(tr => tr.TaskRecord.State != TaskState.Created).Select(tr => new TaskRecordsPair(tr.TaskRecord, tr.FileRecord)));
                }
                return;
            }

            // reszta grzecznie czeka na swoją kolej
            refresh(args.Removed, args.TaskRegistrations.Select(tr => new TaskRecordsPair(tr.TaskRecord, tr.FileRecord)));
        }
        #endregion

    }

}
