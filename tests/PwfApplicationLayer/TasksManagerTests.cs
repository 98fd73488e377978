/*
 * Runs the task manager end to end against an in-memory drive and in-memory task and file
 * repositories. The first test registers upload, unique, plain, duplicate, skipped and throwing
 * tasks. A shared work callback records when each named task starts and how many overlap, so the
 * test can check the concurrency limit, the spacing of tasks, how faults are recorded, the
 * diagnostic counters, the back-off after an HTTP 429, and stopping and restarting. The second
 * test checks that a registration cancelled while the manager is paused never runs. Tasks run on
 * background threads, so every check on their results polls through WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Tests.SmfDrive;
using Sage.PL.PWF.ApplicationLayer;
using Sage.PL.PWF.ApplicationLayer.TasksManagement;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;
using Xunit;

namespace Enterprise.Tests.PwfApplicationLayer
{
    public class TasksManagerTests
    {
        /// <summary>
        /// Checks the condition before each 100 ms sleep, so a condition that is already true
        /// returns at once. With the default 30 seconds it polls about 300 times at most, then
        /// returns false so the caller can assert on the result instead of hanging.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // The deadline is checked only after a failed poll, so a condition that turns true
                // just after the deadline is still reported as false.
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Builds a DriveException around a real WebException for HTTP 429 by sending one request
        /// to a local test server that answers once with that status.
        /// </summary>
        private static DriveException TooManyRequests()
        {
            string url = $"http://127.0.0.1:{TestServer.FreePort()}/";
            using (TestServer.AnswerOnce(url, 429))
            {
                try { WebRequest.Create(url).GetResponse().Dispose(); }
                catch (WebException ex) { return new DriveException(ex); }
            }
            // Reached only if the request did not throw a WebException.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Reads a private instance field by reflection. GetField returns null for an unknown name,
        /// so a renamed field makes GetValue throw a NullReferenceException.
        /// </summary>
        private static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void Run_RegisteredTasks_RunWithLimitsDuplicatesFaultsAndBackOff()
        {
            // The fixture gives a logged-in drive with a group and a temporary folder that is
            // deleted on dispose.
            using (var drive = new DriveFixture())
            {
                var tasks = new MemoryTaskRepository();
                var files = new MemoryFileRepository();
                var pwf = new Pwf(tasks, files, new SessionParameters { CompanyId = 7, SessionId = 1, UserLogin = "jan" });
                var manager = new TasksManager();
                manager.Initialize();
                manager.Run(pwf);

                // running counts the callbacks in progress and maxRunning keeps its peak. started
                // keeps one start time per name, so its keys are the set of names that ran.
                int running = 0, maxRunning = 0;
                var started = new ConcurrentDictionary<string, DateTime>();
                Action<string> work = name =>
                {
                    started[name] = DateTime.Now;
                    // The atomic increment returns this callback's own count, and the lock keeps
                    // two threads from overwriting each other's peak.
                    int now = Interlocked.Increment(ref running);
                    lock (started) maxRunning = Math.Max(maxRunning, now);
                    // Holding each callback for 300 ms makes overlapping runs observable.
                    Thread.Sleep(300);
                    Interlocked.Decrement(ref running);
                };

                var record = DriveFixture.Record("a.pdf", "A1");
                record.Id = 12;
                files.Records.Add(record);
                var path = Path.Combine(drive.Folder, "a.pdf");
                File.WriteAllText(path, "abc");
                string committed = null;
                // The commit callback stores "name:state", which is later expected to read
                // "a.pdf:Sent".
                var upload = new SdFileTaskAction(record, InternalState.Sent, (r, t) => drive.Drive.UploadFile(path, r), (name, state) => committed = name + ":" + state);
                var record2 = DriveFixture.Record("b.pdf", "B1");
                record2.Id = 13;
                files.Records.Add(record2);
                // Describes b.pdf with the same name, number, date and kind as record2.
                var iFile = new Sage.PL.SmfDrive.SmfFileInfo { FileName = "b.pdf", DocumentNumber = "B1", DocumentDate = record2.DocumentDate, DocumentKind = (Sage.PL.SDrive.Defs.DocumentKind)record2.DocumentKind, Version = 1 };
                // The action uploads the content at path under record2's labels, so the drive ends
                // up with two archives.
                var upload2 = new SdFileIFileTaskAction(record2, iFile, (r, f, t) => drive.Drive.UploadFile(path, r));

                // The adequacy check refers to record, which is in the file repository, so this
                // upload is expected to run.
                manager.RegisterTask(TypeTask.UploadFile, upload, new SdFileTaskAdequacy(files, record));
                manager.RegisterTasks(TypeTask.DownloadFile, new[] { Tuple.Create<ITaskAction, ITaskAdequacy>(upload2, null) });
                manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("fin1", n => work("fin1")));
                manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("fin2", n => work("fin2")));
                manager.RegisterTask(TypeTask.IMPORT, new TaskAction(t => work("import")));
                // Same task code as the queued one: cancelled at once.
                manager.RegisterTask(TypeTask.IMPORT, new TaskAction(t => work("duplicate")));
                // The adequacy check refers to Id 99, which is not in the repository, so this task
                // is expected to be skipped: "skipped" never appears in started, and the report
                // counts one skipped task.
                manager.RegisterTask(TypeTask.KUMULACJA, new TaskAction(t => work("skipped")), new SdFileTaskAdequacy(files, new SdFileRecord { Id = 99 }));
                manager.RegisterTask(TypeTask.EKSPORT, new TaskAction(t => { throw new InvalidOperationException("zepsute"); }));
                // Checked right after registration, while the queued tasks are still pending or
                // working.
                Assert.True(manager.CurrenSessionActiveTaskExists);

                // Waits until the EKSPORT task has faulted and no task of the session is still
                // active.
                Assert.True(WaitFor(() => tasks.All.Count(r => r.State == TaskState.Faulted) == 1 && !manager.CurrenSessionActiveTaskExists));
                // Completed records are expected to leave the repository, so only the faulted one
                // stays. The failure message lists whatever records are left.
                Assert.True(WaitFor(() => tasks.All.Count == 1), string.Join(";", tasks.All.Select(r => r.TypeTask + "/" + r.State + "/" + r.Description)));

                Assert.Equal(2, drive.Drive.GetAllFilesForGroup().Count());
                Assert.Equal("a.pdf:Sent", committed);
                // The duplicate and the skipped task never started, and "again" is not registered
                // yet.
                Assert.Equal(new[] { "fin1", "fin2", "import" }, started.Keys.OrderBy(k => k));
                // Expects at most two callbacks running at once.
                Assert.True(maxRunning <= 2, "max " + maxRunning);
                // One FIN or EKSPORT task per two seconds; the shared queue runs in between.
                Assert.True((started["fin2"] - started["fin1"]).TotalSeconds >= 1.9, (started["fin2"] - started["fin1"]).ToString());
                var faulted = tasks.All.Single();
                Assert.Equal("zepsute", faulted.Description);
                Assert.Equal((short)TypeTask.EKSPORT, faulted.TypeTask);
                Assert.True(manager.CurrenSessionFaultedTaskExists);
                var report = manager.GetDiagnosticsReport();
                Assert.Contains("SkippedRunningTasks: 1", report);
                Assert.Contains("RegisteredTasks: 7", report);
                // Five completed tasks: the two uploads, fin1, fin2 and import. The registered
                // count of 7 also includes the duplicate and the skipped task.
                Assert.Equal(5, manager.GetSessionTotalCompletedCount());
                Assert.Contains("Faulted: 1", report);

                // Removing the faulted record clears the session's faulted flag.
                manager.RemoveFaultedTasks(new[] { faulted });
                Assert.False(manager.CurrenSessionFaultedTaskExists);

                // HTTP 429 lowers the limit of the configured queue.
                var finQueue = ((System.Collections.IEnumerable)Field(Field(manager, "tasksRegistry"), "taskQueues")).Cast<object>().First();
                // A unique FIN task that fails with a DriveException carrying HTTP 429.
                manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("429", n => { throw TooManyRequests(); }));
                Assert.True(WaitFor(() => tasks.All.Any(r => r.State == TaskState.Faulted)));
                // The stored description is a fixed message, not the text of the exception.
                Assert.Equal("Wystąpił problem z dostępem do usługi. Ponów operację.", tasks.All.Single().Description);
                // Polls the first queue's tThreshold until its seconds reach 3.
                Assert.True(WaitFor(() => (ushort)Field(Field(finQueue, "tThreshold"), "seconds") == 3));

                manager.Stop();
                // After Stop, registering a task throws. Assert.Throws requires the exact type
                // Exception.
                Assert.Throws<Exception>(() => manager.RegisterTask(TypeTask.FIN, new TaskAction(t => { })));
                Assert.True(WaitFor(() => manager.State == TaskManagerState.Ready));
                Assert.Empty(manager.GetAllRegisteredTasks());
                // This Run overload takes the repositories and session parameters directly instead
                // of a Pwf.
                manager.Run(tasks, files, pwf.SessionParameters);
                // The gate keeps the "again" task working until it is set, so the second Run finds
                // it still active.
                var gate = new ManualResetEventSlim();
                manager.RegisterTask(TypeTask.IMPORT, new TaskAction(t => { work("again"); gate.Wait(); }));
                Assert.True(WaitFor(() => started.ContainsKey("again")));
                // A second Run while the runner is active keeps its working tasks.
                manager.Run(tasks, files, pwf.SessionParameters);
                Assert.Single(manager.GetWorkingTasks());
                // Releases the blocked task so it can finish before the manager is stopped and
                // deinitialized.
                gate.Set();
                manager.Stop();
                manager.Deinitialize();
            }
        }

        [Fact]
        public void PausedManager_CancelledRegistrations_AreNotRun()
        {
            var tasks = new MemoryTaskRepository();
            var manager = new TasksManager();
            // Before Initialize, the list of registered tasks is already empty rather than
            // failing.
            Assert.Empty(manager.GetAllRegisteredTasks());
            manager.Initialize();
            // Pausing before Run keeps the next registration queued instead of started.
            manager.IsManagerPaused = true;
            manager.Run(tasks, new MemoryFileRepository(), new SessionParameters { CompanyId = 1, SessionId = 2 });
            bool ran = false;
            manager.RegisterTask(TypeTask.FIN, new UniqueTaskAction("x", n => ran = true));
            var queued = manager.GetAllRegisteredTasks().Single();
            Assert.Equal(1, manager.GetSessionRegisteredCount());
            // Cancels the queued record while the manager is still paused.
            manager.CancelRegisteredTasks(new[] { queued.TaskRecord });
            manager.IsManagerPaused = false;
            // Once the manager is unpaused, the cancelled registration leaves the session's
            // registered count.
            Assert.True(WaitFor(() => manager.GetSessionRegisteredCount() == 0));
            // Gives a task that was wrongly started half a second to set ran before the check.
            Thread.Sleep(500);
            Assert.False(ran);
            Assert.Contains("CanceledRegistrations: 1", manager.GetDiagnosticsReport());
            manager.Stop();
        }
    }
}
