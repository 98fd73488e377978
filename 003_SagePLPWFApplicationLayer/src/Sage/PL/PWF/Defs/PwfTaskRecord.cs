using System;

namespace Sage.PL.PWF.Defs
{
    /// <summary>
    /// Stored record of a background task.
    /// </summary>
    public class PwfTaskRecord
    {
        public int Id { get; set; }
        public Guid GuidId { get; set; }
        public int CompanyId { get; set; }
        public int SessionId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// A <see cref="Defs.TypeTask"/> value
        /// </summary>
        public short TypeTask { get; set; }
        /// <summary>
        /// A <see cref="TaskState"/> value
        /// </summary>
        public short State { get; set; }
        public string TaskCode { get; set; }
        public int SdFileId { get; set; }
        public string Description { get; set; }
        public int Progress { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime UpdateDate { get; set; }

        public PwfTaskRecord()
        {
        }

        /// <summary>
        /// Copy of the source record
        /// </summary>
        public PwfTaskRecord(PwfTaskRecord source)
        {
            this.Id = source.Id;
            this.GuidId = source.GuidId;
            this.CompanyId = source.CompanyId;
            this.SessionId = source.SessionId;
            this.UserName = source.UserName;
            this.TypeTask = source.TypeTask;
            this.State = source.State;
            this.TaskCode = source.TaskCode;
            this.SdFileId = source.SdFileId;
            this.Description = source.Description;
            this.Progress = source.Progress;
            this.CreationDate = source.CreationDate;
            this.StartDate = source.StartDate;
            this.EndDate = source.EndDate;
            this.UpdateDate = source.UpdateDate;
        }
    }

    /// <summary>
    /// Types of background tasks
    /// </summary>
    public enum TypeTask : short
    {
        UploadFile = 1,
        DownloadFile = 2,
        FIN = 3,
        EKSPORT = 4,
        KUMULACJA = 5,
        IMPORT = 6
    }

    /// <summary>
    /// States of a task record. The first ones have the numbers of
    /// <see cref="System.Threading.Tasks.TaskStatus"/>, which the running task stores.
    /// </summary>
    public static class TaskState
    {
        public const short Created = (short)System.Threading.Tasks.TaskStatus.Created;
        public const short Waiting = (short)System.Threading.Tasks.TaskStatus.WaitingToRun;
        public const short InWork = (short)System.Threading.Tasks.TaskStatus.Running;
        public const short Completed = (short)System.Threading.Tasks.TaskStatus.RanToCompletion;
        public const short Canceled = (short)System.Threading.Tasks.TaskStatus.Canceled;
        public const short Faulted = (short)System.Threading.Tasks.TaskStatus.Faulted;
        public const short RegistrationCanceled = 8;
        public const short Blocked = 9;
        public const short Resumed = 10;
        public const short LostConnection = 11;
    }

    /// <summary>
    /// Parameters of the current session
    /// </summary>
    public class SessionParameters
    {
        public int CompanyId { get; set; }
        public int SessionId { get; set; }
        public string UserLogin { get; set; }
    }
}
