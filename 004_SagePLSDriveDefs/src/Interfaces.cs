using System;
using System.Collections.Generic;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// Attributes of a file that travel with it as serialized content
    /// </summary>
    public interface IAttributes
    {
    }

    /// <summary>
    /// Stores exceptions of the drive client
    /// </summary>
    public interface ILogRepository
    {
        void SaveException(Exception exception);
    }

    /// <summary>
    /// Repository of file records
    /// </summary>
    public interface ISdFileRepository
    {
        /// <summary>
        /// The record with the given id, null when there is none
        /// </summary>
        SdFileRecord GetRecord(int id);
        /// <summary>
        /// The company's records with the given ids
        /// </summary>
        IEnumerable<SdFileRecord> GetRecords(int companyId, IEnumerable<int> ids);
    }
}
