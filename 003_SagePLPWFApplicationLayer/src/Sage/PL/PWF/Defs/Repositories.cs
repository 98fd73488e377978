using System;
using System.Collections.Generic;

namespace Sage.PL.PWF.Defs
{
    /// <summary>
    /// Repository of task records
    /// </summary>
    public interface IPwfTaskRepository
    {
        /// <summary>
        /// Saves the record; a new record (Id 0) gets its Id
        /// </summary>
        void SaveRecord(PwfTaskRecord record);
        void RemoveRecord(int id);
        bool ExistsRecord(int companyId, int sessionId, short state);
        PwfTaskRecord GetByTaskCode(int companyId, string taskCode);
        /// <summary>
        /// Marks the session's running records as alive now
        /// </summary>
        void KickRunningRecords(int companyId, int sessionId);
        IEnumerable<PwfTaskRecord> GetRecords(int companyId, int sessionId);
        IEnumerable<PwfTaskRecord> GetRecordsStartedAfterDate(int companyId, DateTime date);
        IEnumerable<PwfTaskRecord> GetRecordsStartedBeforeDate(int companyId, DateTime date);
    }
}
