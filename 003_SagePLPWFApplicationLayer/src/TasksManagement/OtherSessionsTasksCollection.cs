/*
 * Watches tasks that other sessions of the same company are running and feeds them into the base
 * collection. Once Loaded has been called, a System.Timers.Timer fires every 8 seconds. Each tick
 * reads recent task records, drops this session's own tasks and long-finished ones, loads the
 * matching file records, keeps the pairs whose state and EndDate are fresh enough, and passes them
 * to refresh. Closing, disposal or the Pwf Deinitializing event stop the timer and detach its
 * handler.
 */
using System;
using System.Linq;
using System.Timers;
using System.Windows.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class OtherSessionsTasksCollection : WorkingTasksCollection
    {
        /// <summary>
        /// Each constructor creates this timer stopped, and only Loaded enables it. Its Elapsed
        /// handler runs read on a thread-pool thread, not on the dispatcher thread.
        /// </summary>
        private System.Timers.Timer readTimer;
        private Pwf pwfInstance;

        #region Constructors

        /// <summary>
        /// Tworzy kolekcję obserwującą zadania wykonywane w innych sesjach.
        /// </summary>
        /// <param name="pwfInstance">instancja głównej aplikacji zapewniająca dostęp do repozytorium zadań</param>
        /// <param name="dispatcher">dyspozytor wątku interfejsu</param>
        public OtherSessionsTasksCollection(Pwf pwfInstance, Dispatcher dispatcher)
            : base(pwfInstance == null ? null : pwfInstance.TaskRepository, pwfInstance == null ? null : pwfInstance.FileRepository, pwfInstance == null ? null : pwfInstance.SessionParameters, dispatcher)
        {
            if (pwfInstance == null)
                throw new ArgumentNullException("pwfInstance");

            this.pwfInstance = pwfInstance;
            // Lets the collection stop polling when the application deinitializes; Closing and
            // _disposing detach this handler again.
            this.pwfInstance.Deinitializing += this.pwfDeinitializing;

            readTimer = new System.Timers.Timer();
            readTimer.Interval = 8000d;
            readTimer.Elapsed += read;
        }
        /// <summary>
        /// Tworzy kolekcję obserwującą zadania wykonywane w innych sesjach.
        /// </summary>
        /// <param name="taskRepository">repozytorium zadań</param>
        /// <param name="fileRepository">repozytorium plików</param>
        /// <param name="sessionParameters">parametry sesji</param>
        /// <param name="dispatcher">dyspozytor wątku interfejsu</param>
        public OtherSessionsTasksCollection(IPwfTaskRepository taskRepository, ISdFileRepository fileRepository, SessionParameters sessionParameters, Dispatcher dispatcher)
            : base(taskRepository, fileRepository, sessionParameters, dispatcher)
        {
            // This constructor does not set pwfInstance, so no Deinitializing subscription exists
            // and only Closing or disposal stop the timer.
            readTimer = new System.Timers.Timer();
            readTimer.Interval = 8000d;
            readTimer.Elapsed += read;
        }

        #endregion

        public override void Loaded()
        {
            readTimer.Enabled = true;
        }

        private void disableRead()
        {
            // Because of the Enabled check, a repeated call does nothing, so the Elapsed handler
            // is removed at most once.
            if (readTimer.Enabled)
            {
                readTimer.Enabled = false;
                readTimer.Elapsed -= read;
            }
        }
        private void pwfDeinitializing(object sender, EventArgs arg)
        {
            disableRead();
        }
        protected override void _disposing()
        {
            this.disableRead();
            if (this.pwfInstance != null)
                this.pwfInstance.Deinitializing -= this.pwfDeinitializing;
        }
        public override void Closing()
        {
            this.disableRead();
            if (this.pwfInstance != null)
                this.pwfInstance.Deinitializing -= this.pwfDeinitializing;
        }
        private void read(object sender, ElapsedEventArgs e)
        {
            if (readTimer.Enabled)
            {
                // Only tasks started in the last 30 minutes are fetched. Tasks from this session
                // are dropped, and the rest are kept if EndDate is before StartDate or falls
                // within the last 30 seconds.
                var d = DateTime.Now - TimeSpan.FromMinutes(30d);
                var thirtySecondsAgo = DateTime.Now - TimeSpan.FromSeconds(30d);
                var taskRecords = taskRepository.GetRecordsStartedAfterDate(sessionParams.CompanyId, d).Where(t => t.SessionId != sessionParams.SessionId
                    && (t.EndDate < t.StartDate || t.EndDate > thirtySecondsAgo)).ToArray();
                SdFileRecord[] fileRecords = null;

                // Closing or deinitialization may have disabled the timer while the task query
                // ran, so the tick stops here before it queries files or refreshes.
                if (!readTimer.Enabled)
                    return;
                if (taskRecords.Length == 0)
                    fileRecords = new SdFileRecord[0];
                else
                    fileRecords = fileRepository.GetRecords(sessionParams.CompanyId, taskRecords.Select(t => t.SdFileId).Distinct()).ToArray();

                // With no tasks, or no matching files, the collection is refreshed with an empty
                // set.
                if (taskRecords.Length == 0 || fileRecords == null || fileRecords.Length == 0)
                {
                    refresh(false, new TaskRecordsPair[] { });
                    return;
                }

                // Select is deferred, so the join runs during refresh. Any exception from the join
                // or from refresh is swallowed, and the next tick tries again.
                try
                {
                    // One timestamp ages every pair against the same instant. Example: an InWork
                    // task whose EndDate is 20 seconds old passes the 30-second filter above but
                    // fails the 16-second limit here. A Blocked task of the same age is kept
                    // (limit 32). Waiting and LostConnection tasks are kept at any age.
                    long nowTicks = DateTime.Now.Ticks;
                    var pairs = taskRecords.Join(fileRecords, t => t.SdFileId, f => f.Id, (t, f) => new
                    {
                        t,
                        f
                    }).Where(c => (c.t.State == TaskState.InWork && new TimeSpan(nowTicks - c.t.EndDate.Ticks).TotalSeconds < 16d)
                        || (c.t.State == TaskState.Blocked && new TimeSpan(nowTicks - c.t.EndDate.Ticks).TotalSeconds < 32d)
                        || (c.t.State == TaskState.Resumed && new TimeSpan(nowTicks - c.t.EndDate.Ticks).TotalSeconds < 24d)
                        || c.t.State == TaskState.Waiting
                        || c.t.State == TaskState.LostConnection)
                    .Select(c => new TaskRecordsPair(c.t, c.f));
                    this.refresh(false, pairs);
                }
                catch
                {
                }
            }
        }
    }
}
