/*
 * Task action bound to one file record, with no IFile. Init writes the file id and a
 * type_company_fileId_version code into the task record. Work passes the record and the
 * cancellation token to the work delegate. Commit reports the file name and the new internal state
 * unless committing is off.
 */
using System;
using System.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class SdFileTaskAction : ITaskAction, ISdFileTaskAction
    {
        private SdFileRecord fileRecord;
        public InternalState newInternalState;
        public Action<SdFileRecord, CancellationToken> work;
        public Action<String, InternalState> commit;
        private Boolean doNotCommit;

        public SdFileRecord FileRecord
        {
            get { return this.fileRecord; }
        }

        public SdFileTaskAction(SdFileRecord fileRecord, InternalState newInternalState
            , Action<SdFileRecord, CancellationToken> work, Action<String, InternalState> commit = null)
        {
            if (fileRecord == null)
                throw new ArgumentNullException("fileRecord");
            if (work == null)
                throw new ArgumentNullException("work");

            this.fileRecord = fileRecord;
            this.newInternalState = newInternalState;
            this.work = work;
            this.commit = commit;
        }
        /// <summary>
        /// Uses 0 as the internal state and sets doNotCommit, so Commit never calls the delegate.
        /// </summary>
        public SdFileTaskAction(SdFileRecord fileRecord, Action<SdFileRecord, CancellationToken> work) 
            : this(fileRecord, 0, work, null) 
        {
            this.doNotCommit = true;
        }

        public void Init(PwfTaskRecord taskRecord)
        {
            taskRecord.SdFileId = fileRecord.Id;
            // A new file version changes the code even when type and company stay the same.
            taskRecord.TaskCode = String.Format("{0}_{1}_{2}_{3}", taskRecord.TypeTask, taskRecord.CompanyId, fileRecord.Id, fileRecord.Version);
        }
        public void Work(CancellationToken cancellationToken)
        {
            this.work(this.fileRecord, cancellationToken);
        }
        public void Commit()
        {
            // Returns early for the two-argument constructor or a missing commit delegate.
            if (doNotCommit || this.commit == null)
                return;

            this.commit(fileRecord.FileName, newInternalState);
        }
    }
}
