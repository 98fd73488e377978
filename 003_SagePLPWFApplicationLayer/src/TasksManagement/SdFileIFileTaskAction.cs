/*
 * Task action bound to one file record and to an IFile of the same document. Init stamps the task
 * record with the file id and a code built from task type, company, file id and file version. Work
 * hands the record, the IFile and the token to the work delegate. Commit passes the file name and
 * the new internal state to the commit delegate, unless committing was switched off or no delegate
 * was given.
 */
using System;
using System.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class SdFileIFileTaskAction : ITaskAction, ISdFileTaskAction
    {
        private SdFileRecord fileRecord;
        public IFile iFile;
        public InternalState newInternalState;
        public Action<SdFileRecord, IFile, CancellationToken> work;
        public Action<String, InternalState> commit;
        private Boolean doNotCommit;

        public SdFileRecord FileRecord
        {
            get { return this.fileRecord; }
        }

        public SdFileIFileTaskAction(SdFileRecord fileRecord, IFile iFile, InternalState newInternalState
            , Action<SdFileRecord, IFile, CancellationToken> work, Action<String, InternalState> commit = null)
        {
            if (fileRecord == null)
                throw new ArgumentNullException("fileRecord");
            if (iFile == null)
                throw new ArgumentNullException("iFile");
            if (work == null)
                throw new ArgumentNullException("work");
            // IsCopiedFrom decides whether the record and the IFile describe the same document; if
            // not, ArgumentException is thrown before any field is set.
            if (!fileRecord.IsCopiedFrom(iFile))
                throw new ArgumentException("Argumenty fileRecord i iFile reprezentują inne dokumenty");

            this.fileRecord = fileRecord;
            this.iFile = iFile;
            this.newInternalState = newInternalState;
            this.work = work;
            this.commit = commit;
        }
        /// <summary>
        /// Passes 0 as the internal state and marks the action as non-committing, so Commit returns
        /// without calling anything.
        /// </summary>
        public SdFileIFileTaskAction(SdFileRecord fileRecord, IFile iFile, Action<SdFileRecord, IFile, CancellationToken> work)
            : this(fileRecord, iFile, 0, work, null)
        {
            this.doNotCommit = true;
        }

        public void Init(PwfTaskRecord taskRecord)
        {
            taskRecord.SdFileId = fileRecord.Id;
            // The code has the form type_company_fileId_version, so the same task type on a newer
            // version of the file gets a different code.
            taskRecord.TaskCode = String.Format("{0}_{1}_{2}_{3}", taskRecord.TypeTask, taskRecord.CompanyId, fileRecord.Id, fileRecord.Version);
        }
        public void Work(CancellationToken cancellationToken)
        {
            this.work(this.fileRecord, this.iFile, cancellationToken);
        }
        public void Commit()
        {
            // Nothing is committed for actions built by the three-argument constructor, or when
            // commit is null.
            if (doNotCommit || this.commit == null)
                return;

            this.commit(fileRecord.FileName, newInternalState);
        }
    }
}
