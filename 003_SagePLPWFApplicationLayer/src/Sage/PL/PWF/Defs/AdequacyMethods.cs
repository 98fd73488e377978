/*
 * Decides whether a task is still valid to run. TaskAdequacy always passes, while
 * SdFileTaskAdequacy snapshots a file's version, accepted version and internal state when
 * constructed, then on each Check reloads the record by id and compares it with that snapshot.
 */
using System;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.Defs
{
   
    public class TaskAdequacy: ITaskAdequacy
    {
        public TaskAdequacy()
        {
        }

       
        public bool Check()
        {
            return true;
        }
       
    }

    public class SdFileTaskAdequacy: ITaskAdequacy
    {
        private ISdFileRepository fileRepository;

        private int FileId { get; set; }

        private short Version { get; set; }

        private short AcceptedVersion { get; set; }

        private InternalState EnterState { get; set; }

        public SdFileTaskAdequacy(ISdFileRepository fileRepository, SdFileRecord file)
        {
            if (fileRepository == null)
                throw new ArgumentNullException(nameof(fileRepository));
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            this.fileRepository = fileRepository;
            this.FileId = file.Id;
            this.Version = file.Version;
            this.AcceptedVersion = file.AcceptedVersion;
            this.EnterState = (InternalState)file.InternalState;
        }

        private bool Validate(SdFileRecord file)
        {
            // A missing record fails; the accepted version is compared only when the snapshot
            // state was AcceptedInState, so in other states a changed accepted version still
            // passes.
            return file != null && file.Version == Version && file.InternalState == (short)EnterState 
                && (EnterState != InternalState.AcceptedInState || file.AcceptedVersion == AcceptedVersion);
        }

        public bool Check()
        {
            // Reads the repository on every call, so the result reflects the record as it is now.
            SdFileRecord record = fileRepository.GetRecord(FileId);

            return Validate(record);
        }
    }
}
