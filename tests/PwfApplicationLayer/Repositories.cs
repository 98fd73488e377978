/*
 * In-memory task and file repositories for the PWF tests. The task repository guards its list with
 * a lock and hands out copies made with the record's copy constructor. This way, worker threads
 * and test assertions never share a record object with the store. The file repository returns its
 * stored objects directly, so a test can change a record after handing the repository over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Enterprise.Tests.PwfApplicationLayer
{
    /// <summary>The caller's task repository, in memory.</summary>
    public class MemoryTaskRepository : IPwfTaskRepository
    {
        private readonly List<PwfTaskRecord> records = new List<PwfTaskRecord>();
        private int lastId;
        /// <summary>
        /// Removed keeps the records deleted by RemoveRecord so tests can check them.
        /// </summary>
        public readonly List<PwfTaskRecord> Removed = new List<PwfTaskRecord>();

        public List<PwfTaskRecord> All { get { lock (records) return records.Select(r => new PwfTaskRecord(r)).ToList(); } }

        public void SaveRecord(PwfTaskRecord record)
        {
            lock (records)
            {
                // Id 0 marks a new record, which gets the next id starting at 1. The id is written
                // into the caller's object. Saving an existing id replaces the stored record.
                if (record.Id == 0)
                    record.Id = ++lastId;
                records.RemoveAll(r => r.Id == record.Id);
                record.UpdateDate = DateTime.Now;
                // A copy is stored, so later changes the caller makes to its own object do not
                // reach the repository.
                records.Add(new PwfTaskRecord(record));
            }
        }

        public void RemoveRecord(int id)
        {
            lock (records)
            {
                Removed.AddRange(records.Where(r => r.Id == id));
                records.RemoveAll(r => r.Id == id);
            }
        }

        public bool ExistsRecord(int companyId, int sessionId, short state) => Where(r => r.CompanyId == companyId && r.SessionId == sessionId && r.State == state).Any();
        public PwfTaskRecord GetByTaskCode(int companyId, string taskCode) => Where(r => r.CompanyId == companyId && r.TaskCode == taskCode).FirstOrDefault();
        /// <summary>
        /// This stamps EndDate on the stored InWork records of the session but leaves their state
        /// as InWork.
        /// </summary>
        public void KickRunningRecords(int companyId, int sessionId) { lock (records) records.Where(r => r.SessionId == sessionId && r.State == TaskState.InWork).ToList().ForEach(r => r.EndDate = DateTime.Now); }
        public IEnumerable<PwfTaskRecord> GetRecords(int companyId, int sessionId) => Where(r => r.CompanyId == companyId && r.SessionId == sessionId);
        public IEnumerable<PwfTaskRecord> GetRecordsStartedAfterDate(int companyId, DateTime date) => Where(r => r.CompanyId == companyId && r.StartDate > date);
        public IEnumerable<PwfTaskRecord> GetRecordsStartedBeforeDate(int companyId, DateTime date) => Where(r => r.CompanyId == companyId && r.StartDate < date);

        /// <summary>
        /// Every query returns copies taken under the lock, so the caller can iterate and change
        /// them after the lock is released.
        /// </summary>
        private List<PwfTaskRecord> Where(Func<PwfTaskRecord, bool> match) { lock (records) return records.Where(match).Select(r => new PwfTaskRecord(r)).ToList(); }
    }

    public class MemoryFileRepository : ISdFileRepository
    {
        public readonly List<SdFileRecord> Records = new List<SdFileRecord>();
        /// <summary>
        /// The stored objects are returned without copies. SdFileTaskAdequacyTests relies on this
        /// when it changes Records[0] and expects the change to show in the next check.
        /// </summary>
        public SdFileRecord GetRecord(int id) => Records.FirstOrDefault(r => r.Id == id);
        public IEnumerable<SdFileRecord> GetRecords(int companyId, IEnumerable<int> ids) => Records.Where(r => ids.Contains(r.Id)).ToList();
    }
}
