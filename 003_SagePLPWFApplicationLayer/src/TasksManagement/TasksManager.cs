using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.PWF.UI.UserControls;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    //====================================================================
    /// <summary>
    /// Menedżer zadań systemu PWF uruchamianych w tle
    /// </summary>
    public class TasksManager
    {
        private IPwfTaskRepository taskReposiotry;
        private ISdFileRepository fileRepository;
        private SessionParameters sessionParameters;

        /// <summary>
        /// Built once per process from every InternalState value for which Helpers.IsLockingFile
        /// returns true, stored as short values.
        /// </summary>
        private static short[] lockingFileStates = (from InternalState v in Enum.GetValues(typeof(InternalState))
                                                    where Helpers.IsLockingFile( v )
                                                    select (short)v).ToArray();

        private TasksRegistry tasksRegistry = new TasksRegistry();
        private List<WorkingTask> workingTasks;
        private List<Int32> tasksReady2Delete = new List<Int32>();

        private CancellationTokenSource mainCancelTokenSource;
        private Task mainWork;
        private object mainLockObj = new object();
        private TaskManagerState mainState = TaskManagerState.Ready;

        private ManagerDiagnostics mDiagnostics = new ManagerDiagnostics();

        private Pwf pwfInstance;
        private bool tooManyRequests;
        private int tooManyRequestsCount;

        //Czekanie na zadanie w trybie running
        private Int32 runnerWait4Task = 3000;
        //Czekanie na moznosc uruchomienia nowego zadania
        private Int32 runnerWait4CanRunNextTask = 3000;
        //Liczba jednocześnie wykonywanych zadań
        private Byte maxWorkingTasks = 2;

        private DateTime lastTooManyRequestsErrorDate = DateTime.Now;
        private DateTime tooManyRequestsStartDate = DateTime.MinValue;
        /// <summary>
        /// 72 h = 72 * 3,600,000 ms = 259,200,000 ms. This is the upper limit for a single backoff
        /// sleep in runner.
        /// </summary>
        private const double maxTooManyRequestsWaitInterval = 72 * 60 * 60 * 1000; // 72h w [ms]

        //====================================================================
        /// <summary>
        /// Konstruktor
        /// </summary>
        public TasksManager() { }
        //====================================================================
        /// <summary>
        /// Inicjalizuje obiekt
        /// wywołanie musi być jako pierwsze ze względu na rejestrację zdarzenia TaskScheduler.UnobservedTaskException
        /// </summary>
        public void Initialize()
        {
            //Wymagane w netfxie
            TaskScheduler.UnobservedTaskException += tsUnobservedTaskException;
            // Initialize must run before Run so the unobserved-exception handler is in place and
            // maxWorkingTasks is read before any task starts.
            GetMaxWorkingTasksFromConfig();
        }
        //====================================================================
        /// <summary>
        /// Deinicjalizuje obiekt
        /// wywołanie musi być jako ostatnie ze względu na wyrejestrowanie zdarzenia TaskScheduler.UnobservedTaskException
        /// </summary>
        public void Deinitialize()
        {
            //Wymagane w netfxie
            TaskScheduler.UnobservedTaskException -= tsUnobservedTaskException;
        }
        //====================================================================
        /// <summary>
        /// Odczytuje z konfiguracji maksymalną liczbę jednocześnie wykonywanych zadań
        /// </summary>
        private void GetMaxWorkingTasksFromConfig()
        {
            // Read once in Initialize. Changing the setting later has no effect on a running
            // manager.
            string configValue = ConfigurationManager.AppSettings["MaxWorkingTasks"];
            if ( !string.IsNullOrEmpty( configValue ) )
            {
                // Byte.TryParse accepts only whole numbers 0..255. Anything else keeps the default
                // of 2. A value of 0 means canRunNextTask is never true, so no task ever starts.
                Byte value = 0;
                if ( Byte.TryParse( configValue.Trim(), out value ) )
                    this.maxWorkingTasks = value;
            }//eof if
        }//eof GetMaxWorkingTasksFromConfig
        //====================================================================
        /// <summary>
        /// Metoda osługi błędu który nie został obsłużony po stronie zadania 
        /// UWAGA! dostępna tylko w wersjach .Net Framework 4.5 i wyższych
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void tsUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // Marking the exception as observed stops a faulted, never-awaited task from ending
            // the process when its finalizer runs.
            args.SetObserved();//Powoduje że zwolnij token i nie przerywa pracy całej aplikacji
        }
        //====================================================================
        /// <summary>
        /// Uzyskuje raport diagnostyczny w postaci czytelnej dla człowieka
        /// </summary>
        /// <returns>Czytelny dla człowieka raport diagnostyczny</returns>
        public string GetDiagnosticsReport()
        {
            return this.mDiagnostics.Report();
        }
        //====================================================================
        /// <summary>
        /// Uzyskuje informację czy w bieżącej sesji istnieje jakiekolwiek zadanie 
        /// oczekujące, w trakcie wykonywania lub oczekujące na usunięcie
        /// </summary>
        /// <returns>Informacja czy w bieżącej sesji istnieje jakiekolwiek zadanie 
        /// oczekujące, w trakcie wykonywania lub oczekujące na usunięcie</returns>
        public bool CurrenSessionActiveTaskExists
        {
            get
            {
                // Counts queued registrations and in-progress tasks together. Either being null
                // counts as zero, because runner nulls both when it stops.
                return ( this.tasksRegistry != null ? this.tasksRegistry.Count : 0 ) +
                     ( this.workingTasks != null ? this.workingTasks.Count : 0 ) > 0;
            }//eof get
        }//eof CurrenSessionActiveTaskExists
        //====================================================================
        /// <summary>
        /// Uzyskuje informację czy w bieżącej sesji istnieje jakiekolwiek zadanie w stanie 
        /// Faulted i oczekujące do usunięcia
        /// </summary>
        /// <returns>Informacja czy w bieżącej sesji istnieje jakiekolwiek zadanie w stanie 
        /// Faulted i oczekujące do usunięcia</returns>
        public bool CurrenSessionFaultedTaskExists
        {
            get
            {
                if ( this.taskReposiotry == null )
                    return false;
                if ( this.sessionParameters == null )
                    return false;
                // Asks the repository rather than memory, since faulted records stay stored until
                // RemoveFaultedTasks deletes them.
                return this.taskReposiotry.ExistsRecord( this.sessionParameters.CompanyId,
                                                         this.sessionParameters.SessionId,
                                                         TaskState.Faulted );
            }//eof get
        }//eof CurrenSessionFaultedTaskExists
        //====================================================================
        /// <summary>
        /// Uzyskuje dostęp do repozytorium
        /// </summary>
        internal IPwfTaskRepository TaskReposiotry
        {
            get
            {
                return this.taskReposiotry;
            }//eof get
        }//eof TaskReposiotry
        //====================================================================   
        /// <summary>
        /// Uzyskuje dostęp do repozytorium
        /// </summary>
        internal ISdFileRepository FileRepository
        {
            get
            {
                return this.fileRepository;
            }//eof get
        }//eof TaskReposiotry
        //====================================================================   
        /// <summary>
        /// Uzyskjue dostęp do parametrów sesji
        /// </summary>
        internal SessionParameters SessionParameters
        {
            get
            {
                return this.sessionParameters;
            }//eof get
        }//eof SessionParameters
        //====================================================================
        /// <summary>
        /// Uzyskuje liczbę wykonanych w bieżącej sesji zadań
        /// </summary>
        /// <returns></returns>
        public Int32 GetSessionTotalCompletedCount()
        {
            if ( this.mDiagnostics == null ) return 0;
            return this.mDiagnostics.RanToCompletion;
        }//eof GetSessionTotalCompletedCount
        //====================================================================
        /// <summary>
        /// Uzyskuje liczbę wszytkich zadań zarejstrowanych w bieżącej sesji (lub w kolejce do rejestracji)
        /// </summary>
        /// <returns>Liczba wszytkich zadań zarejstrowanych w bieżącej sesji (lub w kolejce do rejestracji)</returns>
        public Int32 GetSessionRegisteredCount()
        {
            if ( this.tasksRegistry == null ) return 0;
            return this.tasksRegistry.Count;
        }//eof GetSessionRegisteredCount
        //====================================================================
        /// <summary>
        /// Uzyskuje kolejkę aktywnych zadań
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaskRegistration> GetWorkingTasks()
        {
            // workingTasks is null before Run and after runner ends, so an empty array is returned
            // then.
            var working = this.workingTasks;
            if ( working == null ) return new TaskRegistration[0];
            lock (this.mainLockObj)
            {
                // The copy is made under the lock so the caller never enumerates the list while
                // runner adds or removes entries.
                return working
                           .Where( wt => wt.RegTaskRecord != null )
                           .Select( wt => new TaskRegistration( wt.RegTaskRecord ) )
                           .ToArray();
            }//lock
        }//GetWorkingTasks
        //====================================================================
        /// <summary>
        /// Uzyskuje informację o stanie menadżera
        /// </summary>
        public TaskManagerState State
        {
            get
            {
                lock ( this.mainLockObj )
                {
                    return this.mainState;
                }//lock
            }//eof get
            private set
            {
                lock ( this.mainLockObj )
                {
                    this.mainState = value;
                }//lock
            }//eof set
        }//eof State
        //====================================================================
        /// <summary>
        /// Uruchamia menedżera
        /// </summary>
        /// <param name="pwfInstance"></param>
        public void Run(Pwf pwfInstance)
        {
            if ( pwfInstance == null )
                throw new ArgumentNullException( "pwfInstance" );
            this.pwfInstance = pwfInstance;

            // Only this overload sets pwfInstance. GetTaskAllSessionsListControl needs it for
            // other sessions' tasks.
            Run( this.pwfInstance.TaskRepository, 
                 this.pwfInstance.FileRepository, 
                 this.pwfInstance.SessionParameters );
        }//eof Run
        //====================================================================
        /// <summary>
        /// Uruchamia menedżera
        /// </summary>
        /// <param name="taskRepository">Repozytorium wykorzystywane do przechowywania informacji o zdniach</param>
        /// <param name="fileRepository">Repozytorium plików</param>
        /// <param name="sessionParameters"></param>
        public void Run(IPwfTaskRepository taskRepository, ISdFileRepository fileRepository, SessionParameters sessionParameters )
        {
            if ( taskRepository == null )
                throw new ArgumentNullException( "taskReposiotry" );
            if ( fileRepository == null )
                throw new ArgumentNullException( "fileRepository" );
            if ( sessionParameters == null )
                throw new ArgumentNullException( "sessionParameters" );

            this.taskReposiotry = taskRepository;
            this.fileRepository = fileRepository;
            this.sessionParameters = sessionParameters;

            if ( this.tasksRegistry == null ) this.tasksRegistry = new TasksRegistry();

            lock ( this.mainLockObj )
            {
                // Only one runner at a time. A second Run while Running or Stopping only swaps
                // repositories and session parameters.
                if ( this.State == TaskManagerState.Ready 
                     && this.mainWork == null )
                {
                    // Working tasks and diagnostics start fresh with each new runner. The registry
                    // is kept if it still exists, so registrations made before Run are not lost.
                    this.workingTasks = new List<WorkingTask>();
                    this.mDiagnostics = new ManagerDiagnostics();
                    this.mainCancelTokenSource = new CancellationTokenSource();
                    // The same token is passed to StartNew and to runner, so a cancel before the
                    // task starts moves it straight to Canceled.
                    this.mainWork = Task.Factory.StartNew( () => runner( this.mainCancelTokenSource.Token ), this.mainCancelTokenSource.Token );
                    // Faults from runner are marked handled so they are not raised later as
                    // unobserved.
                    this.mainWork.ContinueWith( t => Handle( t.Exception ), TaskContinuationOptions.OnlyOnFaulted );
                }//eof if
            }//lock

            // Runs on every Run call, even when a runner is already active.
            this.removeMatureTaskRecords();

        }//eofRun
        //====================================================================
        /// <summary>
        /// Powoduje przejście menedżera w stan Stopping
        /// </summary>
        public void Stop()
        {
            lock ( this.mainLockObj )
            {
                // Only a Running manager is stopped. The runner's while condition sees Stopping,
                // and ThrowIfCancellationRequested ends a loop that is mid-wait.
                if ( this.State == TaskManagerState.Running )
                {
                    if ( this.mainCancelTokenSource != null
                         && this.mainCancelTokenSource.IsCancellationRequested == false )
                    {
                        this.mainCancelTokenSource.Cancel();
                    }//eof if
                    this.State = TaskManagerState.Stopping;
                }//eof if
            }//lock
        }///eof Stop
        //====================================================================
        /// <summary>
        /// Obsługa błędów
        /// </summary>
        /// <param name="aExc"></param>
        private void Handle( AggregateException aExc )
        {
            if ( aExc == null )
                return;
            // Returning true for every inner exception means nothing is rethrown. All failures are
            // swallowed.
            aExc.Handle( x =>
            {
                return true;
            } );
        }//eof Handle
        //====================================================================
        /// <summary>
        /// Rejestruje zadanie asynchroniczne
        /// </summary>
        /// <param name="type">Typ zadania</param>
        /// <param name="action">Akcja do wykonania</param>
        /// <param name="adequacy">Służy do ewentualnego anulowania zdania bezpośrednio przed wykonaniem
        /// </param>
        public void RegisterTask( TypeTask type, ITaskAction action, ITaskAdequacy adequacy = null )
        {
            // Once Stop has cancelled the token, registering throws until runner finishes and a
            // new Run makes a new token source.
            if ( this.mainCancelTokenSource != null
                 && this.mainCancelTokenSource.IsCancellationRequested )
                throw new Exception( "Wykonywanie zadań w tle zostało anulowane" );

            if ( action == null )
                throw new ArgumentNullException( "action" );

            // A null adequacy is replaced with a default TaskAdequacy so runRegTask can always
            // call Check.
            if ( adequacy == null )
                adequacy = new TaskAdequacy();

            List<TaskRegistration> regTasks = new List<TaskRegistration>();
            // The record is only created here. It is saved to the repository later in runRegTask,
            // when the task is really started.
            var rec = new PwfTaskRecord()
            {
                GuidId = Guid.NewGuid(),
                CompanyId = this.sessionParameters.CompanyId,
                State = TaskState.Created,
                TypeTask = (Int16)type,
                SessionId = this.sessionParameters.SessionId,
                UserName = this.sessionParameters.UserLogin,
                CreationDate = DateTime.Now
            };
            TaskRegistration tr = new TaskRegistration( type, rec, action, adequacy );
            regTasks.Add( tr );
            this.tasksRegistry.RegisterTasks( regTasks );

            // The registry may cancel the registration straight away. Then no Created notification
            // is sent and it is not counted.
            if ( tr.RegistrationCanceled == false )
            {
                //Powiadomienia
                if ( this.TaskStateChanged != null )
                    this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Created, regTasks ) );
                if ( this.DotNetTaskStateChanged != null )
                    this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Created, regTasks ) );

                this.mDiagnostics.IncrementRegisteredTasks();
            }//eof if

        }//eof RegisterTasks
        //====================================================================
        /// <summary>
        /// Rejestruje listę zadań asynchronicznych
        /// </summary>
        /// <param name="type">Typ zadania</param>
        /// <param name="action_adequacy">
        /// Lista krotek z zawartością akcji do wykonania oraz obiektem służącym do ewentualnego anulowania zadania bezpośrednio przed jego wykonaniem. 
        /// Ewentualne anulowanie zadania następuje jeżeli wartością właściwości Adequacy jest false gdy jego wartością jest null to zadaniei nie jest anulowane
        /// </param>
        public void RegisterTasks( TypeTask type, IEnumerable<Tuple<ITaskAction, ITaskAdequacy>> action_adequacy )
        {
            if ( this.mainCancelTokenSource != null
                 && this.mainCancelTokenSource.IsCancellationRequested )
                throw new Exception( "Wykonywanie zadań w tle zostało anulowane" );

            List<TaskRegistration> regTasks = new List<TaskRegistration>();
            //Tworzenie rejestracji
            foreach ( Tuple<ITaskAction, ITaskAdequacy> rk in action_adequacy )
            {
                // Tuples with a null action are skipped silently rather than throwing as
                // RegisterTask does.
                if ( rk.Item1 == null ) continue;
                var rec = new PwfTaskRecord()
                              {
                                  GuidId = Guid.NewGuid(),
                                  CompanyId = this.sessionParameters.CompanyId,
                                  State = TaskState.Created,
                                  TypeTask = (Int16)type,
                                  SessionId = this.sessionParameters.SessionId,
                                  UserName = this.sessionParameters.UserLogin,
                                  CreationDate = DateTime.Now
                              };
                TaskRegistration tr = new TaskRegistration( type, rec,
                                                            rk.Item1 ,
                                                            rk.Item2 != null ? rk.Item2 : new TaskAdequacy() );
                regTasks.Add( tr );

            }//eof foreach

            //Rejestracja
            this.tasksRegistry.RegisterTasks( regTasks );

            //Powiadomienia
            TaskRegistration[] okRegTasks = regTasks
                .Where( r => r.RegistrationCanceled == false )
                .ToArray();
            if ( this.TaskStateChanged != null )
                this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Created, okRegTasks ) );

            if ( this.DotNetTaskStateChanged != null )
                this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Created, okRegTasks ) );

            //Powiadomienia o liczbie zadań
            for ( int i = 0; i < okRegTasks.Length; i++ )
                this.mDiagnostics.IncrementRegisteredTasks();

        }//eof RegisterTasks
        //====================================================================
        /// <summary>
        /// Anuluje rejestracje zadań zawartych w repozytorium
        /// </summary>
        /// <param name="records"></param>
        public void CancelRegisteredTasks( IEnumerable<PwfTaskRecord> records )
        {
            // Returns the number of queued registrations actually cancelled. Tasks already running
            // are not affected.
            if ( records == null ) return;
            Int32 howMany = this.tasksRegistry
                                .CancelRegisteredTasks( records.Select( r => r.GuidId ) );
            if ( howMany > 0 )
            {
                this.mDiagnostics.CanceledRegistrationsAdd( howMany );
            }//eof if
        }//eof CancelRegisteredTasks
        //====================================================================
        /// <summary>
        /// Usuwa zadania w stanie Faulted na prośbę użytkownika
        /// </summary>
        /// <param name="records">Zadania do przetworzenia</param>
        public void RemoveFaultedTasks( IEnumerable<PwfTaskRecord> records )
        {
            if ( this.taskReposiotry == null ) return;
            if ( records == null ) return;
            // Only faulted records of the current session are removed. Records of other sessions
            // or in other states are ignored.
            PwfTaskRecord[] faultedRecords = records
                                                .Where( rec => rec != null && 
                                                               rec.SessionId == this.sessionParameters.SessionId &&
                                                               rec.State == TaskState.Faulted )
                                                .ToArray();
            if ( faultedRecords == null || faultedRecords.Length == 0 )
                return;

            //Usunięcie zgodnie z zadaniem
            foreach ( var rec in faultedRecords )
            {
                this.taskReposiotry.RemoveRecord( rec.Id );
            }//eof foreach

            //Powiadomienia
            if ( this.TaskStateChanged != null )
                this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[0] ) );
            if ( this.DotNetTaskStateChanged != null )
                this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[0] ) );
        }//eof RemoveFaultedTasks
        //====================================================================
        /// <summary>
        /// Uzyskuje listę wszystkich rekordów zadań aktualnie zarejestrowanych
        /// w tym zarejestrowanych w bieżącej instancji oraz już wykonanych w bieżącej instancji
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaskRegistration> GetAllRegisteredTasks()
        {
            List<TaskRegistration> lst = new List<TaskRegistration>();
            // Both are null after the runner stops, and workingTasks before the first Run.
            var registry = this.tasksRegistry;
            if ( registry != null )
                foreach ( var reg in registry.GetAllRegisteredTasks() )
                    lst.Add( new TaskRegistration( reg ) );//Celowo nadmiarowo
            lock ( this.mainLockObj )
            {
                // Working tasks are added after the registry snapshot. A task moving from the
                // queue to running between the two may appear twice or not at all.
                var working = this.workingTasks;
                if ( working != null )
                    lst.AddRange( working
                                      .Select( wt => new TaskRegistration( wt.RegTaskRecord ) ) );
            }//lock
            return lst;
        }//eof GetAllRegisteredTasks
        //====================================================================
        /// <summary>
        /// Występuje przy każdej zmianie stanu zadań
        /// </summary>
        public event EventHandler<PwfTaskEventArgs> TaskStateChanged;
        //====================================================================
        /// <summary>
        /// To samo co TaskStateChanged ale pracuje z innym wątkiem co wymagane w .Net Framework < 4
        /// </summary>
        public event EventHandler<PwfTaskEventArgs> DotNetTaskStateChanged;
        //====================================================================
        /// <summary>
        /// Procedura o działaniu w tle 
        /// </summary>
        private void runner( CancellationToken cancelToken )
        {
            //Tryb pracy roboczej
            this.State = TaskManagerState.Running;
            // Used only for the random pause between task starts.
            Random r = new Random();
            try
            {


                //Pętla do dyspozycji w trybie Running
                while ( this.State == TaskManagerState.Running )
                {
                    //Czy anulowane
                    cancelToken.ThrowIfCancellationRequested();
                    //Zarządzanie bieżącymi zadaniami
                    this.managecurrentTasks();

                    if ( tooManyRequests )
                    {
                        // Backoff starts only once the first counted 429 is more than one second
                        // old. Until then the loop keeps going without starting new tasks, because
                        // dequeueing below is skipped while tooManyRequests is true.
                        if ( ( DateTime.Now - tooManyRequestsStartDate ).TotalMilliseconds > 1000 )
                        {
                            // The registry is also told to lower its communication limit before
                            // the wait, so fewer requests follow once tasks resume.
                            this.tasksRegistry.DecreaseTaskComunicationLimit();
                            // Backoff grows with the count of separate 429 bursts: (2^n - 1) / 2 *
                            // 100 ms. For example, n = 1 gives 50 ms, n = 3 gives 350 ms and n =
                            // 10 gives 51,150 ms. The result is capped at
                            // maxTooManyRequestsWaitInterval. tooManyRequestsCount is never reset
                            // here, so later bursts in the same manager instance wait longer.
                            var sleepFor = Math.Min(( ( Math.Pow(2, this.tooManyRequestsCount) - 1 ) / 2 ) * 100, maxTooManyRequestsWaitInterval);
                            Sleep( cancelToken, TimeSpan.FromMilliseconds( sleepFor ) );
                            // The flag and start date are cleared only after the full wait, so the
                            // next 429 starts a new one-second window.
                            this.tooManyRequests = false;
                            this.tooManyRequestsStartDate = DateTime.MinValue;
                        }
                    }

                    //Obsługa pauzy
                    this.PauseManager( cancelToken );

                    // No task is started while a 429 backoff is pending, even one that is still in
                    // its first second.
                    if ( this.tooManyRequests == false )
                    {
                        //Pobierz zarejstrowane i skierowane do uruchomienia zadanie
                        if ( this.tasksRegistry.Count == 0 )
                        {
                            // Plain Thread.Sleep does not watch the token, so Stop can take up to
                            // three seconds to be noticed here.
                            Thread.Sleep( this.runnerWait4Task );
                        }//eof if
                        else if ( this.canRunNextTask == false )//Czy można uruchomić
                        {
                            Thread.Sleep( this.runnerWait4CanRunNextTask );
                        }//eof 
                        else
                        {
                            TaskRegistration regTask = this.dequeueRegistrationInRunner();
                            if ( regTask == null )//Zbyt szybko wszystko zostało anulowane
                            {
                                // Every queued registration turned out to be cancelled, so wait
                                // briefly before checking again.
                                Thread.Sleep( 500 );
                            }
                            else
                            {
                                //Uruchom zadanie
                                this.runRegTask( regTask, cancelToken );
                                //Mini odpoczynek
                                Thread.Sleep( r.Next( 400, 800 ) );
                            }//eof if                       
                        }//eof if
                    }
                }//eof while

            }//eof try
            finally
            {
                //Kiedy wszystkie zadania wykonane oczyszczenie bieżącej sesji
                lock ( this.mainLockObj )
                {
                    // Cleanup runs in the Stopping state. managecurrentTasks then skips the
                    // repository keep-alive and deletes queued records in its final pass.
                    if ( this.State == TaskManagerState.Ready )
                        this.State = TaskManagerState.Stopping;
                }//lock
                // Must run before the fields below are nulled, because it uses workingTasks, the
                // registry and the repository.
                this.runnerFinally();

                this.taskReposiotry = null;
                this.fileRepository = null;
                this.sessionParameters = null;
                this.tasksRegistry = null;
                this.workingTasks = null;
                this.pwfInstance = null;

                lock ( this.mainLockObj )
                {
                    // Back to Ready with mainWork cleared, so a later Run can start a new runner.
                    // Run then has to supply new repositories and session parameters.
                    this.State = TaskManagerState.Ready;
                }//lock
                this.mainWork = null;
                // The token source is disposed here, but mainCancelTokenSource still holds it.
                // RegisterTask and canRunNextTask read its IsCancellationRequested until the next
                // Run replaces it.
                this.mainCancelTokenSource.Dispose();
            }//eof try
            //================================================================================

        }//eof runner
        //====================================================================
        /// <summary>
        /// Usypia wątek z powtarzającym się sprawdzaniem tokena
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <param name="sleepTime"></param>
        private void Sleep( CancellationToken cancelToken, TimeSpan sleepTime )
        {
            // The wait is cut into naps of at most one second so a cancel is noticed within about
            // a second. The loop checks elapsed time only between naps, so it can run up to one
            // nap past sleepTime. For example, 2.5 s sleeps about 3 s.
            var st = Math.Min( 1000, sleepTime.TotalMilliseconds );
            var start = DateTime.Now;
            while ( DateTime.Now - start < sleepTime )
            {
                // Czy anulowane
                cancelToken.ThrowIfCancellationRequested();
                Thread.Sleep( TimeSpan.FromMilliseconds( st ) );
            }
        }
        //====================================================================
        /// <summary>
        /// Pauza robocza
        /// </summary>
        private void PauseManager( CancellationToken cancelToken )
        {
            while ( this.IsManagerPaused )
            {
                cancelToken.ThrowIfCancellationRequested();
                Thread.Sleep( 1000 );
            }//eof while
        }//eof PauseManager
        //====================================================================
        /// <summary>
        /// Uzyskuje obiekt rejestracji zadania z kolejki w procedurze runner
        /// </summary>
        /// <returns>Null oznacza anulowanie rejestracji</returns>
        private TaskRegistration dequeueRegistrationInRunner()
        {
            TaskRegistration regTask = null;
            try
            {
                List<TaskRegistration> lstCancel = new List<TaskRegistration>();
                // Loops over cancelled registrations, marking each one closed, until a live one is
                // found or the registry is empty.
                while ( regTask == null ) //Szukanie
                {
                    regTask = this.tasksRegistry.GetNextTask();
                    if ( regTask == null )
                        break;
                    if ( regTask.RegistrationCanceled ) //Pusta rejestr lub wykryto zarejestrowanie anulowane
                    {
                        {
                            // Cancelled registrations were never saved, so setting state and end
                            // date here only changes the copy passed to listeners.
                            regTask.TaskRecord.EndDate = DateTime.Now;
                            regTask.TaskRecord.State = TaskState.RegistrationCanceled;
                            //Lista zadań anulowanych
                            lstCancel.Add( regTask );
                            regTask = null;
                        }                        
                    }//eof if
                }//eof while
                //Powiadom o anulowaniu
                if ( lstCancel.Count > 0 )
                {
                    if ( this.TaskStateChanged != null )
                        this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Canceled, lstCancel ) );
                    if ( this.DotNetTaskStateChanged != null )
                        this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Canceled, lstCancel ) );
                }//eof if
            }
            catch { }
            return regTask;
        }//eof dequeueTaskInRunner
        //====================================================================
        /// <summary>
        /// Procedura finally dla runnera
        /// </summary>
        private void runnerFinally()
        {
            //Anulowanie również wszystkich zarejestorwanych
            try
            {
                try
                {
                    try
                    {
                        // Waits for every running task to finish before the final pass. A task
                        // that ignores the token can block shutdown for as long as it runs.
                        if ( this.workingTasks.Count > 0 )
                            Task.WaitAll( this.workingTasks.Where( wt => wt.work != null ).Select( wt => wt.work ).ToArray() );
                        // This last pass moves finished tasks out and deletes the records of
                        // completed ones while the repository is still set.
                        this.managecurrentTasks();
                    }
                    catch ( AggregateException ae )
                    {
                        // WaitAll throws once every task has ended if any was cancelled or
                        // faulted, so the final pass still runs here.
                        this.Handle( ae );
                        this.managecurrentTasks();
                    }//eof try
                }
                finally
                {
                    //Wyczyszczenie kolejek zarejestrowanych zadań inicjujących usunięcie w procedurze naturalnej bez wykonania
                    this.clearRegostrationQueue();
                }//eof try
            }
            catch { }
        }//eof runnerFinally
        //====================================================================
        /// <summary>
        /// Czyści w repozytorium zadania z rekestracji
        /// </summary>
        private void clearRegostrationQueue()
        {
            if ( this.taskReposiotry == null ) return;
            try
            {
                // Only registrations whose records were saved (Id > 0) have anything to delete.
                foreach ( TaskRegistration rt in this.tasksRegistry
                                                     .GetAllRegisteredTasks()
                                                     .Where( rt => rt.TaskRecord != null &&
                                                                   rt.TaskRecord.Id > 0 ) )
                {
                    this.taskReposiotry.RemoveRecord( rt.TaskRecord.Id );
                }//eof foreach
            }
            catch { }
        }//eof clearRegostrationQueue
        //====================================================================
        /// <summary>
        /// Czy można bezpiecznie wystartować z nowym zadaniam
        /// </summary>
        private Boolean canRunNextTask
        {
            get
            {
                // After a cancel no new task may start, whatever the number of running tasks.
                if ( this.mainCancelTokenSource == null
                     || this.mainCancelTokenSource.IsCancellationRequested )
                    return false;//Bezwzględny zakaz bo anulowane

                lock ( this.mainLockObj )
                {
                    // Only tasks in Running count towards the limit. Tasks still waiting to be
                    // scheduled do not.
                    return this.workingTasks
                               .Where( wt => wt.Status == TaskStatus.Running )
                               .Count() < this.maxWorkingTasks;
                }//lock
            }
        }//eof canRunNextTask
        //====================================================================
        /// <summary>
        /// Wymuszenie pauzy
        /// </summary>
        public Boolean IsManagerPaused { get; set; }
        //====================================================================
        /// <summary>
        /// Uruchomienie zadania rejestrowanego
        /// </summary>
        /// <param name="regTaskRecord"></param>
        private void runRegTask( TaskRegistration regTaskRecord, CancellationToken cancelToken )
        {
            // The repository is null after runner cleanup. The registration is then dropped
            // without notice.
            if ( this.taskReposiotry == null ) return;
            //Sprawdzanie zgodności zadania
            try
            {

                //Ostateczne sprawdzenie adekwatności wykonania zadania
                if ( regTaskRecord.Adequacy.Check() == false )//Nie wykonuj bez dalszej analizy
                {
                    this.mDiagnostics.IncrementSkippedRunningTasks();
                    // The record is not saved here. A skipped task leaves nothing in the
                    // repository.
                    regTaskRecord.TaskRecord.State = TaskState.RegistrationCanceled;
                    //Powiadomienie
                    if ( this.TaskStateChanged != null )
                        this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[] { regTaskRecord } ) );
                    if ( this.DotNetTaskStateChanged != null )
                        this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[] { regTaskRecord } ) );
                    return;
                }//eof if

                // A record with the same TaskCode in the company means a matching task already
                // exists, possibly in another session. The new one runs only if that record can be
                // removed as stale.
                var existingTaskRecord = this.taskReposiotry.GetByTaskCode( this.sessionParameters.CompanyId, regTaskRecord.TaskRecord.TaskCode );
                if ( existingTaskRecord != null )
                {
                    // If canRemoveWorkingTask returns false, the new registration is cancelled
                    // instead of running beside the existing one.
                    if ( this.canRemoveWorkingTask( existingTaskRecord ) )
                    {
                        this.taskReposiotry.RemoveRecord( existingTaskRecord.Id );
                    }
                    else
                    {
                        //Zadanie anulowane ponieważ zadanie podobne już istnieje, czyli jest wykonywane
                        regTaskRecord.TaskRecord.EndDate = DateTime.Now;
                        regTaskRecord.TaskRecord.State = TaskState.RegistrationCanceled;
                        //Powiadomienie
                        if ( this.TaskStateChanged != null )
                            this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[] { regTaskRecord } ) );
                        if ( this.DotNetTaskStateChanged != null )
                            this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Canceled, new TaskRegistration[] { regTaskRecord } ) );
                        return;
                    }
                }

                // CreationDate is reset to the real start time, because a task can wait in the
                // queue long after registration.
                regTaskRecord.TaskRecord.CreationDate = DateTime.Now;
                // The record is saved before the task starts, so other sessions can see it through
                // GetByTaskCode.
                this.taskReposiotry.SaveRecord( regTaskRecord.TaskRecord );

                WorkingTask workTask = new WorkingTask( this.taskReposiotry, regTaskRecord );

                //Uruchomienie
                lock ( this.mainLockObj )
                {
                    // Added under the lock because the UI-facing getters read workingTasks from
                    // other threads.
                    this.workingTasks.Add( workTask );
                }//lock

                // publishTaskEvent is passed as the callback so state changes inside the task
                // reach listeners and diagnostics.
                workTask.Run( cancelToken, this.publishTaskEvent );

                this.mDiagnostics.IncrementCreated();
            }
            catch ( Exception ex )
            {
                mDiagnostics.IncrementFaulted();

                regTaskRecord.TaskRecord.EndDate = DateTime.Now;
                regTaskRecord.TaskRecord.State = TaskState.Faulted;
                regTaskRecord.TaskRecord.Description = ex.Message;
                // A failure saving the faulted state is ignored so the notification below is still
                // sent.
                try { this.taskReposiotry.SaveRecord( regTaskRecord.TaskRecord ); } catch { }
                //Powiadomienie
                try
                {
                    if ( this.TaskStateChanged != null )
                        this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( false, TaskStatus.Faulted, new TaskRegistration[] { regTaskRecord } ) );
                    if ( this.DotNetTaskStateChanged != null )
                        this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( false, TaskStatus.Faulted, new TaskRegistration[] { regTaskRecord } ) );
                }
                catch { }
            }//eof try
        }//eof
        //====================================================================
        private Boolean canRemoveWorkingTask( PwfTaskRecord taskRecord )
        {
            if ( taskRecord.TypeTask == (Int16)TypeTask.FIN ||
                 taskRecord.TypeTask == (Int16)TypeTask.EKSPORT ||
                 taskRecord.TypeTask == (Int16)TypeTask.KUMULACJA ||
                 taskRecord.TypeTask == (Int16)TypeTask.IMPORT )
            {
                // A record of these four types is treated as abandoned when UpdateDate is more
                // than 90 s (1.5 * 60) old. Its record may then be deleted and the new task run in
                // its place. Every other type is never replaced.
                return ( DateTime.Now - taskRecord.UpdateDate ).TotalSeconds > 1.5 * 60; //90s
            }
            return false;
        }
        //====================================================================
        /// <summary>
        /// Zarządzanie bieżącymi zadaniami
        /// </summary>
        private void managecurrentTasks()
        {
            //Sprawdzanie statusu zadań
            if ( this.State == TaskManagerState.Running )
                this.updateRunningTasks();
            //W pętli w trybie running
            this.procesTasksReady2Delete();
            //Kojarzenie zakończonych
            this.removeCompletedTasks();
            //Poza trybem running
            if ( this.State != TaskManagerState.Running )
                this.procesTasksReady2Delete();
        }//eof managecurrentTasks
        //====================================================================
        /// <summary>
        /// Usuwa zarejestrowane zadania oczekujące na usunięcie po zakończonej pracy
        /// </summary>
        private void procesTasksReady2Delete()
        {
            // tasksReady2Delete is kept if a RemoveRecord fails, and the whole list is retried on
            // the next pass. Ids already removed are sent again.
            if ( this.taskReposiotry == null ) return;
            //Zadanie w trakcie wykonania
            if ( this.tasksReady2Delete.Count == 0 ) return;
            try
            {
                foreach ( Int32 id in this.tasksReady2Delete )
                {
                    this.taskReposiotry.RemoveRecord( id );
                }//eof foreach

                this.tasksReady2Delete.Clear();
            }
            catch { }
        }//eof procesTasksReady2Delete
        //====================================================================
        /// <summary>
        /// Usuwa zakończone zadania
        /// </summary>
        private void removeCompletedTasks()
        {
            try
            {
                WorkingTask[] completed = null;

                lock ( this.mainLockObj )
                {
                    // Only finished statuses are taken. The snapshot is made under the lock and
                    // handled outside it.
                    completed = this.workingTasks
                                    .Where( wt =>
                                            wt.Status == TaskStatus.Canceled ||
                                            wt.Status == TaskStatus.Faulted ||
                                            wt.Status == TaskStatus.RanToCompletion )
                                            .ToArray();
                }//lock

                if ( completed == null || completed.Length == 0 )
                    return;//nie ma zadań do usunięcia z rejestru pracujących

                this.removeTasks( completed );

            }
            catch { }
        }//eof removeCompletedTasks
        //====================================================================
        /// <summary>
        /// Aktualizuje repozytorium oznaczeniem użyszkodnienia środowiska pracy
        /// tak aby inne instancje wiedziały,że ich środowisko jet wystarczająco nie użyszkodzone aby spróbować wykonań zadania
        /// </summary>
        private void updateRunningTasks()
        {
            if ( this.taskReposiotry == null ) return;
            try
            {
                //Wszystkie aktywne
                if ( this.workingTasks
                         .Any( wt =>
                                wt.Status == TaskStatus.Running ||
                                wt.Status == TaskStatus.WaitingForActivation ||
                                wt.Status == TaskStatus.WaitingForChildrenToComplete ||
                                wt.Status == TaskStatus.WaitingToRun
                            ) )
                {
                    // Runs on every loop pass while any task is active, marking this session's
                    // running records in the repository.
                    this.taskReposiotry.KickRunningRecords( this.sessionParameters.CompanyId,
                                                            this.sessionParameters.SessionId );
                }//eof if
            }
            catch { }
        }//eof updateRunningTasks
        //====================================================================
        /// <summary>
        /// Procedura umożliwiająca usuwanie zadań z kolekcji
        /// </summary>
        /// <param name="tasks2Remove"></param>
        private void removeTasks( WorkingTask[] tasks2Remove )
        {
            if ( tasks2Remove == null || tasks2Remove.Length == 0 )
                return;
            //Usunie pracujące i zwolni repozytorium
            try
            {
                // Listeners get the removal notice only during normal running. During shutdown the
                // tasks are removed without it.
                if ( this.State == TaskManagerState.Running )//Tylko włąściwe w trakcie normalnej pracy
                    this.publishTaskEvent( tasks2Remove, true );


                //===============
                lock ( this.mainLockObj )
                {
                    foreach ( var wtsk in tasks2Remove )
                    {
                        this.workingTasks.Remove( wtsk );

                        //Zarządzanie too many requests
                        var aggregatedException = wtsk.work.Exception;
                        if ( aggregatedException != null )
                        {
                            // Only DriveException inner exceptions with HTTP status 429 switch on
                            // throttling. Any other failure, or a clean finish, clears
                            // tooManyRequests. So the last task removed in this pass decides the
                            // flag.
                            var driveInnerExceptions = aggregatedException.InnerExceptions.Where( x => x is DriveException ).Cast<DriveException>();
                            if ( driveInnerExceptions != null && driveInnerExceptions.Count() > 0 )
                            {
                                if ( driveInnerExceptions.Any( x => x.StatusCode == (HttpStatusCode)429 ) )
                                {
                                    this.tooManyRequests = true;
                                    // 429s less than one second apart count as one burst. This
                                    // keeps parallel tasks failing together from raising the
                                    // backoff exponent several times.
                                    if ( DateTime.Now - this.lastTooManyRequestsErrorDate > TimeSpan.FromMilliseconds( 1000 ) )
                                    {
                                        this.tooManyRequestsCount++;
                                        this.lastTooManyRequestsErrorDate = DateTime.Now;
                                        // The start date is set only for the first burst after a
                                        // reset. runner measures its one-second delay from it.
                                        if ( this.tooManyRequestsStartDate == DateTime.MinValue )
                                            this.tooManyRequestsStartDate = this.lastTooManyRequestsErrorDate;
                                    }
                                }
                                else
                                {
                                    this.tooManyRequests = false;
                                }
                            }
                            else
                            {
                                this.tooManyRequests = false;
                            }
                            // Marks the task's exception as observed so it is not raised again
                            // when the task is collected.
                            this.Handle( aggregatedException );
                        }
                        else
                        {
                            this.tooManyRequests = false;
                        }

                        //Dispose
                        wtsk.DisposeWork();

                        //Usuwanie po wykonaniu
                        if ( wtsk.Status == TaskStatus.RanToCompletion &&
                             wtsk.RegTaskRecord != null &&
                             wtsk.RegTaskRecord.TaskRecord != null &&
                             wtsk.RegTaskRecord.TaskRecord.Id > 0 )
                        {
                            // Only successful tasks are queued for deletion. Faulted and cancelled
                            // records stay so the user can see them.
                            this.tasksReady2Delete.Add( wtsk.RegTaskRecord.TaskRecord.Id );
                        }//eof if
                    }//eof foreach
                }
            }

            catch { }
        }//eof removeTasks

        private void removeMatureTaskRecords()
        {
            if ( this.taskReposiotry == null ) return;
            try
            {
                //Wyszukiwanie rekordów dolegych
                var records = this.taskReposiotry
                                    .GetRecordsStartedBeforeDate( this.sessionParameters.CompanyId, DateTime.Now.Subtract( TimeSpan.FromHours( 48 ) ) );
                if ( records != null )
                {
                    foreach ( var rec in records.Where( r => r != null ) )
                    {
                        this.taskReposiotry.RemoveRecord( rec.Id );
                    }//eof foreach
                }//records
            }
            catch { }
        }//eof removeMatureTaskRecords
        //====================================================================
        /// <summary>
        /// Uniwersalny publikator
        /// </summary>
        /// <param name="wts"></param>
        private void publishTaskEvent( WorkingTask wts )
        {
            this.publishTaskEvent( new WorkingTask[] { wts }, false );
        }//eof publishTaskEvent
        //====================================================================
        /// <summary>
        /// Uniwersalny publikator
        /// </summary>
        private void publishTaskEvent( IEnumerable<WorkingTask> wts )
        {
            this.publishTaskEvent( wts, false );
        }//eof publishTaskEvent
        //====================================================================
        /// <summary>
        /// Uniwersalny publikator
        /// </summary>
        /// <param name="wts"></param>
        /// <param name="removed"></param>
        private void publishTaskEvent( IEnumerable<WorkingTask> wts, Boolean removed )
        {
            try
            {
                //Wszystkie
                // A final state is counted once, when the task's removal is published.
                foreach ( var wt in wts )
                {
                    TaskStatus status = wt.Status;
                    if ( removed || ( status != TaskStatus.RanToCompletion && status != TaskStatus.Canceled && status != TaskStatus.Faulted ) )
                        this.mDiagnostics.Increment( status );
                }//eof foreach

                //Powiadomienia .Net Framework < 4
                if ( this.DotNetTaskStateChanged != null )
                {
                    foreach ( var wt in wts )
                    {
                        // Rechecked for each task because a subscriber can detach while the loop
                        // runs.
                        if ( this.DotNetTaskStateChanged == null ) break;
                        // Delegate BeginInvoke runs the handlers on a thread-pool thread, so
                        // listeners must marshal to their own UI thread.
                        this.beginDotNetTaskStateChanged( new PwfTaskEventArgs( removed, wt.Status, new TaskRegistration[] { new TaskRegistration( wt.RegTaskRecord ) } ) );
                    }//eof foreach
                }//eof if

                if ( this.TaskStateChanged != null )
                {
                    foreach ( var wt in wts )
                    {
                        if ( this.TaskStateChanged == null ) break;
                        this.TaskStateChanged.BeginInvokeHandlers( new PwfTaskEventArgs( removed,
                                                                                         wt.Status,
                                                                                         new TaskRegistration[] { new TaskRegistration( wt.RegTaskRecord ) } ) );
                    }//eof foreach
                }//eof if
            }
            catch
            {

            }

        }//eof publishTaskEvent
        //====================================================================
        /// <summary>
        /// Begins each handler of DotNetTaskStateChanged on a thread-pool thread; Delegate.BeginInvoke
        /// takes a delegate with a single target only.
        /// </summary>
        private void beginDotNetTaskStateChanged( PwfTaskEventArgs args )
        {
            foreach ( EventHandler<PwfTaskEventArgs> handler in this.DotNetTaskStateChanged.GetInvocationList() )
                handler.BeginInvoke( null, args, null, null );
        }//eof beginDotNetTaskStateChanged
        //====================================================================
        /// <summary>
        /// Uzyskuje kontrolę wyświetlającą listę zadań z bieżąc sesji
        /// </summary>
        /// <returns></returns>
        public TasksControl GetTaskListControl()
        {
            //Przygotowanie kontrolki
            var result = new TasksControl();
            // The control's Dispatcher is passed so the collection can update on the control's UI
            // thread.
            result.MySessionTasks.WorkingTasksCollection = new CurrentSessionTasksCollection( this, result.Dispatcher );
            return result;
        }//eof GetTaskListControl
        //====================================================================
        /// <summary>
        /// Uzyskuje kontrolę wyświetlającą listę zadań z bieżąc sesji oraz innych sesji
        /// </summary>
        /// <returns></returns>
        public TasksAllSessionsControl GetTaskAllSessionsListControl()
        {
            //Przygotowanie kontrolki
            var result = new TasksAllSessionsControl();
            result.MySessionTasks.WorkingTasksCollection = new CurrentSessionTasksCollection( this, result.Dispatcher );
            // pwfInstance is null unless Run(Pwf) was used and the runner is active. It is cleared
            // when the runner stops.
            result.OtherSessionsTasks.WorkingTasksCollection = new OtherSessionsTasksCollection( this.pwfInstance, result.Dispatcher );
            return result;
        }//eof GetTaskListControl
        //====================================================================
    }//eof Manager
    //====================================================================   
}//eof Sage.PL.PWF.ApplicationLayer.TasksManagement
