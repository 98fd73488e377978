/*
 * Runs the task manager against in-memory repositories. Each file in the folder becomes an
 * SdFileRecord in FileRepository and an upload task whose action calls SmerfDrive.UploadFile. Main
 * polls until no active task of the session is left, waits a further four seconds and stops the
 * manager. It then prints the finished and remaining task records, the group's files and the
 * diagnostics report. TaskRepository moves removed records into Finished so they can still be
 * printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Sage.PL.Puchatek.AppClient;
using Sage.PL.Puchatek.AppClient.Users;
using Sage.PL.PWF.ApplicationLayer;
using Sage.PL.PWF.ApplicationLayer.TasksManagement;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;
using Sage.PL.SmfDrive;

namespace TasksExample
{
    /// <summary>
    /// Does the caller's part: simple repositories, a Pwf and a drive on the replacement; runs the
    /// task manager, uploads the files of a folder as tasks and prints the task records.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Every access to records takes the same lock, including the queries through Where, so no
        /// read overlaps a save or remove.
        /// </summary>
        private class TaskRepository : IPwfTaskRepository
        {
            private readonly List<PwfTaskRecord> records = new List<PwfTaskRecord>();
            public readonly List<PwfTaskRecord> Finished = new List<PwfTaskRecord>();

            public void SaveRecord(PwfTaskRecord record)
            {
                lock (records)
                {
                    // A record with Id 0 gets the next id after all current and finished records.
                    // With two current and one finished record it gets 4, and the id is written
                    // into the caller's object.
                    if (record.Id == 0)
                        record.Id = records.Count + Finished.Count + 1;
                    // Removes any record with the same id before adding, so saving serves as both
                    // insert and update.
                    records.RemoveAll(r => r.Id == record.Id);
                    records.Add(new PwfTaskRecord(record));
                }
            }

            public void RemoveRecord(int id)
            {
                lock (records)
                {
                    // Removed records are kept in Finished for the final printout; an unknown id
                    // changes nothing.
                    Finished.AddRange(records.Where(r => r.Id == id));
                    records.RemoveAll(r => r.Id == id);
                }
            }

            /// <summary>
            /// Returns a list built under the lock, so callers can enumerate it after the lock is
            /// released.
            /// </summary>
            private List<PwfTaskRecord> Where(Func<PwfTaskRecord, bool> match) { lock (records) return records.Where(match).ToList(); }
            /// <summary>
            /// None of these queries filters by companyId; only the session, state, task code or
            /// start date narrow the result.
            /// </summary>
            public bool ExistsRecord(int companyId, int sessionId, short state) => Where(r => r.SessionId == sessionId && r.State == state).Any();
            public PwfTaskRecord GetByTaskCode(int companyId, string taskCode) => Where(r => r.TaskCode == taskCode).FirstOrDefault();
            /// <summary>
            /// Does nothing, so no stored record changes when this is called.
            /// </summary>
            public void KickRunningRecords(int companyId, int sessionId) { }
            public IEnumerable<PwfTaskRecord> GetRecords(int companyId, int sessionId) => Where(r => r.SessionId == sessionId);
            public IEnumerable<PwfTaskRecord> GetRecordsStartedAfterDate(int companyId, DateTime date) => Where(r => r.StartDate > date);
            public IEnumerable<PwfTaskRecord> GetRecordsStartedBeforeDate(int companyId, DateTime date) => Where(r => r.StartDate < date);
        }

        /// <summary>
        /// Records is filled directly by Main and not locked; GetRecord returns null for an unknown
        /// id.
        /// </summary>
        private class FileRepository : ISdFileRepository
        {
            public readonly List<SdFileRecord> Records = new List<SdFileRecord>();
            public SdFileRecord GetRecord(int id) => Records.FirstOrDefault(r => r.Id == id);
            public IEnumerable<SdFileRecord> GetRecords(int companyId, IEnumerable<int> ids) => Records.Where(r => ids.Contains(r.Id));
        }

        private class ConsoleLog : ILogRepository
        {
            public void SaveException(Exception exception) => Console.WriteLine("Błąd: " + exception.Message);
        }

        private static int Main(string[] args)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("Użycie: TasksExample <folder z plikami do wysłania>");
                return 1;
            }
            const string apiUrl = "http://localhost/drive/api/";
            int adminId = PuchatekService.Server(apiUrl).AddLogin("admin@firma.pl", "haslo", true, Permission.BasicAccess, Permission.ArchivePermission);
            var drive = new SmerfDrive("admin@firma.pl", "haslo", apiUrl, new RegistrationData { NIP = "1234567890" }, new ConsoleLog());
            drive.CreateGroup(new[] { adminId });

            var tasks = new TaskRepository();
            var files = new FileRepository();
            // Company 1 and session 1 are the values that the final GetRecords(1, 1) reads back.
            var pwf = new Pwf(tasks, files, new SessionParameters { CompanyId = 1, SessionId = 1, UserLogin = "admin@firma.pl" });
            var manager = new TasksManager();
            // Initialize comes before Run with the Pwf; at the end, Stop and then Deinitialize
            // close it down.
            manager.Initialize();
            manager.Run(pwf);

            foreach (var path in Directory.GetFiles(args[0]))
            {
                // The id and the document number both come from the count before Add. The first
                // file gets id 1 and number 1, the second id 2 and number 2.
                var record = new SdFileRecord
                {
                    Id = files.Records.Count + 1,
                    FileName = Path.GetFileName(path),
                    DocumentNumber = $"FV/{files.Records.Count + 1}/2026",
                    DocumentDate = DateTime.Today,
                    Version = 1
                };
                files.Records.Add(record);
                // The action's first lambda uploads the file at path for the record it is given,
                // with path captured anew on each pass of the foreach. The second lambda prints
                // the name and state it receives. The adequacy object is built from the same
                // repository and record.
                manager.RegisterTask(TypeTask.UploadFile,
                    new SdFileTaskAction(record, InternalState.Sent, (r, token) => drive.UploadFile(path, r),
                        (name, state) => Console.WriteLine($"Zatwierdzono {name}: {state}")),
                    new SdFileTaskAdequacy(files, record));
            }

            // Polls every 200 ms until the manager reports no active task for the current session,
            // then waits four more seconds before Stop.
            while (manager.CurrenSessionActiveTaskExists)
                Thread.Sleep(200);
            Thread.Sleep(4000);
            manager.Stop();

            // Finished holds the removed records and GetRecords(1, 1) the ones still stored for
            // session 1, so together they cover both.
            foreach (var r in tasks.Finished.Concat(tasks.GetRecords(1, 1)))
                Console.WriteLine($"Zadanie {r.Id} {r.TaskCode}: stan {r.State} {r.Description}");
            Console.WriteLine($"Pliki w archiwum: {string.Join(", ", drive.GetAllFilesForGroup().Select(f => f.FileName))}");
            Console.Write(manager.GetDiagnosticsReport());
            manager.Deinitialize();
            return 0;
        }
    }
}
