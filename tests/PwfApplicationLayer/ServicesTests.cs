/*
 * Tests the PWF application layer services. SecurityService is checked for its configured state by
 * seat type and for its permission answers cached per user, against DriveFixture.
 * SynchroContextTool should post event handlers through an initialized SynchronizationContext and
 * run them on another thread otherwise. SdFileTaskAdequacy compares a file record with the
 * repository's current one. The task collections fill from TasksManager and the repositories
 * above, and a single shared dispatcher thread delivers their changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Enterprise.Tests.SmfDrive;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.PWF.ApplicationLayer;
using Sage.PL.PWF.ApplicationLayer.TasksManagement;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;
using Xunit;

namespace Enterprise.Tests.PwfApplicationLayer
{
    public class SecurityServiceTests
    {
        /// <summary>
        /// Sender user and password are set, but only the receiver user is, with no receiver
        /// password. That gap makes a receiver seat count as unconfigured below unless false is
        /// passed.
        /// </summary>
        private static ConfigInfo Config(string user = "admin@firma.pl") => new ConfigInfo
        {
            SDriveConfig = new SDriveConfig
            {
                Company = new SDriveCompany { CompanyName = "Firma" },
                SmfSenderUser = "s", SmfSenderPassword = "p", SmfReceiverUser = "r",
                LoggedUser = user, IsUserLogged = true
            }
        };

        [Fact]
        public void IsSdConfigured_DependsOnSeatType()
        {
            var f = new DriveFixture(false);
            Assert.True(new SecurityService(f.Drive, Config(), SeatTypes.SmfSender).IsSdConfigured());
            Assert.False(new SecurityService(f.Drive, Config(), SeatTypes.SmfReceiver).IsSdConfigured());
            // With false a receiver seat counts as configured. A site console seat stays
            // unconfigured even so, and an empty ConfigInfo is never configured.
            Assert.True(new SecurityService(f.Drive, Config(), SeatTypes.SmfReceiver).IsSdConfigured(false));
            Assert.False(new SecurityService(f.Drive, Config(), SeatTypes.SmfReceiver).IsPasswordEntered());
            Assert.False(new SecurityService(f.Drive, Config(), SeatTypes.SiteConsole).IsSdConfigured(false));
            Assert.False(new SecurityService(f.Drive, new ConfigInfo(), SeatTypes.SmfSender).IsSdConfigured());
            var service = new SecurityService(f.Drive, Config(), SeatTypes.SmfSender);
            Assert.Equal("Firma", service.GetFirm());
            Assert.True(service.IsLoggedIn());
            Assert.True(service.IsSdInitialised());
        }

        [Fact]
        public void CheckPermisions_CachesUserIdsAndResults_UntilClear()
        {
            var f = new DriveFixture();
            // The email differs from the admin's only in case and still passes. Clear runs at the
            // start and the end, so cached answers from one test do not reach another.
            var service = new SecurityService(f.Drive, Config("Admin@Firma.pl"), SeatTypes.SmfSender);
            service.Clear();
            Assert.True(service.CheckPermisions(true));
            // The permission is taken away on the drive: the cached answer stays until asked without cache.
            f.Drive.EditUser(f.AdminId, new long[0]);
            Assert.True(service.CheckPermisions(true));
            Assert.False(service.CheckPermisions(false));
            // An unknown user gets false even when a cached answer is allowed.
            Assert.False(service.CheckPermisions(true, "nieznany@firma.pl"));
            f.Drive.CommunicationSuspended = true;
            // With communication suspended, an uncached check gives false.
            Assert.False(service.CheckPermisions(false));
            service.Clear();
        }

        [Fact]
        public void CheckPermisions_CachesEachCheckedUserApart()
        {
            var f = new DriveFixture();
            f.Server.AddLogin("inny@firma.pl", "x", false, Permission.BasicAccess);
            var service = new SecurityService(f.Drive, Config(), SeatTypes.SmfSender);
            service.Clear();
            Assert.True(service.CheckPermisions(true));
            // Each user's answer is cached apart, so a false for the other user leaves the logged
            // user's cached true in place.
            Assert.False(service.CheckPermisions(true, "inny@firma.pl"));
            Assert.True(service.CheckPermisions(true));
            service.Clear();
        }
    }

    public class SynchroContextToolTests
    {
        private class CountingContext : SynchronizationContext
        {
            public int Posts;
            /// <summary>
            /// Post runs the callback at once on the calling thread and counts it, so the test can
            /// assert straight after posting.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { Posts++; d(state); }
        }

        [Fact]
        public void Handlers_RunThroughContext_OrAsynchronouslyWithout()
        {
            object sender = null;
            var done = new ManualResetEvent(false);
            EventHandler<EventArgs> handler = (s, e) => { sender = s; done.Set(); };
            // No context is initialized on this thread, so the handler runs elsewhere. The wait
            // allows up to five seconds, and the sender it receives is int.MinValue.
            handler.BeginInvokeHandlers(EventArgs.Empty);
            Assert.True(done.WaitOne(5000));
            Assert.Equal(int.MinValue, sender);

            var thread = new Thread(() =>
            {
                var context = new CountingContext();
                SynchroContextTool.Initialize(context, new SessionParameters { SessionId = 5 });
                // A second Initialize while one is active throws.
                Assert.Throws<Exception>(() => SynchroContextTool.Initialize(new CountingContext(), null));
                handler.BeginInvokeHandlers(EventArgs.Empty);
                int ran = 0;
                SynchroContextTool.InvokeAction(() => ran++);
                // The two posts are one from BeginInvokeHandlers and one from InvokeAction. The
                // handler receives the context itself as its sender.
                Assert.Equal(2, context.Posts);
                Assert.Equal(1, ran);
                Assert.Same(context, sender);
                SynchroContextTool.Deinitialize();
            });
            thread.Start();
            thread.Join();
        }
    }

    public class SdFileTaskAdequacyTests
    {
        [Fact]
        public void Check_FailsWhenTheFileChanged()
        {
            var files = new MemoryFileRepository();
            // The record passed in and the repository's copy are separate objects with equal
            // values. Check fails once the repository's AcceptedVersion of 2 differs from the
            // record's 1, and again when the record is gone.
            var record = new SdFileRecord { Id = 1, Version = 2, AcceptedVersion = 1, InternalState = (short)InternalState.AcceptedInState };
            files.Records.Add(new SdFileRecord { Id = 1, Version = 2, AcceptedVersion = 1, InternalState = (short)InternalState.AcceptedInState });
            var adequacy = new SdFileTaskAdequacy(files, record);
            Assert.True(adequacy.Check());
            files.Records[0].AcceptedVersion = 2;
            Assert.False(adequacy.Check());
            files.Records.Clear();
            Assert.False(adequacy.Check());

            // Outside AcceptedInState the accepted version does not matter.
            files.Records.Add(new SdFileRecord { Id = 3, Version = 1, AcceptedVersion = 5 });
            Assert.True(new SdFileTaskAdequacy(files, new SdFileRecord { Id = 3, Version = 1 }).Check());
        }
    }

    public class TasksCollectionsTests
    {
        /// <summary>One dispatcher thread for all the tests: Mono's dispatchers do not run side by side.</summary>
        private static readonly Lazy<Dispatcher> uiDispatcher = new Lazy<Dispatcher>(CreateDispatcher);

        private static Dispatcher StartDispatcher() => uiDispatcher.Value;

        private static Dispatcher CreateDispatcher()
        {
            Dispatcher dispatcher = null;
            var ready = new ManualResetEvent(false);
            // The dispatcher is captured on its own thread before Dispatcher.Run blocks that
            // thread, and the ready event makes the caller wait for it. The thread is a background
            // thread, so it does not keep the test process alive.
            var thread = new Thread(() => { dispatcher = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
            thread.Start();
            ready.WaitOne();
            return dispatcher;
        }

        private static bool WaitFor(Func<bool> condition) => TasksManagerTests.WaitFor(condition);

        [Fact]
        public void CurrentSession_FillsFromRepositoryAndLiveEvents()
        {
            var tasks = new MemoryTaskRepository();
            var files = new MemoryFileRepository();
            files.Records.Add(new SdFileRecord { Id = 4 });
            var session = new SessionParameters { CompanyId = 1, SessionId = 2 };
            // The session has two stored records: a faulted one tied to file 4 and a completed one
            // with no file.
            tasks.SaveRecord(new PwfTaskRecord { GuidId = Guid.NewGuid(), CompanyId = 1, SessionId = 2, State = TaskState.Faulted, SdFileId = 4, StartDate = DateTime.Now });
            tasks.SaveRecord(new PwfTaskRecord { GuidId = Guid.NewGuid(), CompanyId = 1, SessionId = 2, State = TaskState.Completed, StartDate = DateTime.Now });
            var manager = new TasksManager();
            manager.Initialize();
            manager.Run(tasks, files, session);
            var dispatcher = StartDispatcher();

            var collection = new CurrentSessionTasksCollection(manager, dispatcher);
            // At load only the faulted record is listed, with its file record 4 taken from the
            // file repository.
            Assert.Equal(4, collection.Single().FileRecord.Id);

            var gate = new ManualResetEvent(false);
            // The gate holds the action in work until the InWork state has been seen in the
            // collection.
            manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("a", n => gate.WaitOne()));
            Assert.True(WaitFor(() => collection.Any(p => p.TaskRecord.State == TaskState.InWork)));
            gate.Set();
            // The finished live task leaves the list and is counted in CompletedCount, so the one
            // item left is the faulted record. Cancelling that item empties the list and clears
            // the manager's faulted flag.
            Assert.True(WaitFor(() => collection.Count == 1 && collection.CompletedCount == 1));

            collection.CancelTasks(collection.ToArray());
            Assert.Empty(collection);
            Assert.False(manager.CurrenSessionFaultedTaskExists);
            collection.Dispose();
            manager.Stop();
        }

        private static TasksManager RunManager()
        {
            var manager = new TasksManager();
            manager.Initialize();
            manager.Run(new MemoryTaskRepository(), new MemoryFileRepository(), new SessionParameters { CompanyId = 1, SessionId = 2 });
            return manager;
        }

        [Fact]
        public void FaultedTask_StaysListedWithItsFault()
        {
            var manager = RunManager();
            var collection = new CurrentSessionTasksCollection(manager, StartDispatcher());
            var gate = new ManualResetEvent(false);
            manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("b", n => { gate.WaitOne(); throw new InvalidOperationException("zepsute"); }));
            Assert.True(WaitFor(() => collection.Any(p => p.TaskRecord.State == TaskState.InWork)));
            gate.Set();
            Assert.True(WaitFor(() => collection.Any(p => p.TaskRecord.State == TaskState.Faulted)));
            // The list's timer runs twice meanwhile.
            Thread.Sleep(2500);
            // The faulted task's Description carries the thrown exception's message.
            Assert.Equal((TaskState.Faulted, "zepsute"), (collection.Single().TaskRecord.State, collection.Single().TaskRecord.Description));
            collection.Dispose();
            manager.Stop();
        }

        [Fact]
        public void TwoListsAndTwoHandlers_AllGetTheNotices()
        {
            var manager = RunManager();
            var dispatcher = StartDispatcher();
            // Two collections share one dispatcher, and two handlers are attached to the manager's
            // event. Every one of them must see the task in work.
            var lists = new[] { new CurrentSessionTasksCollection(manager, dispatcher), new CurrentSessionTasksCollection(manager, dispatcher) };
            bool first = false, second = false;
            manager.TaskStateChanged += (s, e) => first = true;
            manager.TaskStateChanged += (s, e) => second = true;
            var gate = new ManualResetEvent(false);
            manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("c", n => gate.WaitOne()));
            Assert.True(WaitFor(() => first && second && lists.All(l => l.Any(p => p.TaskRecord.State == TaskState.InWork))));
            // The gate is released before the collections are disposed and the manager stops, so
            // the held action can finish.
            gate.Set();
            Array.ForEach(lists, l => l.Dispose());
            manager.Stop();
        }

        [Fact]
        public void OtherSessions_ShowsLiveTasksOfOtherSessions()
        {
            var tasks = new MemoryTaskRepository();
            var files = new MemoryFileRepository();
            files.Records.Add(new SdFileRecord { Id = 4 });
            var now = DateTime.Now;
            // There are three records: two of session 9, which differ in state and in an EndDate
            // 40 seconds back, and one of the own session 2.
            tasks.SaveRecord(new PwfTaskRecord { GuidId = Guid.NewGuid(), CompanyId = 1, SessionId = 9, State = TaskState.InWork, SdFileId = 4, StartDate = now, EndDate = now });
            tasks.SaveRecord(new PwfTaskRecord { GuidId = Guid.NewGuid(), CompanyId = 1, SessionId = 2, State = TaskState.InWork, SdFileId = 4, StartDate = now, EndDate = now });
            tasks.SaveRecord(new PwfTaskRecord { GuidId = Guid.NewGuid(), CompanyId = 1, SessionId = 9, State = TaskState.Blocked, SdFileId = 4, StartDate = now, EndDate = now.AddSeconds(-40) });
            var pwf = new Pwf(tasks, files, new SessionParameters { CompanyId = 1, SessionId = 2 });

            var collection = new OtherSessionsTasksCollection(pwf, StartDispatcher());
            collection.Loaded();
            // Only one record is listed, and it belongs to session 9, so the own session's record
            // is excluded.
            Assert.True(WaitFor(() => collection.Count == 1));
            Assert.Equal(9, collection.Single().TaskRecord.SessionId);
            // The Pwf instance is deinitialized before the collection's Closing runs.
            pwf.Deinitialize();
            collection.Closing();
        }
    }
}
