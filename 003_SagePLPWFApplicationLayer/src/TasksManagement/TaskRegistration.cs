/*
 * Bundles a task record with the action that performs it and the adequacy check used after it. The
 * main constructor passes the same record object to the action's Init, so the registration and the
 * action share one record. The copy constructor gives the copy its own record but shares the
 * action and the adequacy. Cancelling only sets a flag that queue users read, and duplicates are
 * found by equal task codes.
 */
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class TaskRegistration
    {
        private TypeTask typeTask;
        private PwfTaskRecord taskRecord;
        private ITaskAction action;
        private ITaskAdequacy adequacy;      
        private bool registrationCanceled;

        public TaskRegistration()
        {
        }

        public TaskRegistration( TypeTask typeTask, PwfTaskRecord taskRecord, ITaskAction action, ITaskAdequacy adequacy)
        {
            this.typeTask = typeTask;
            this.taskRecord = taskRecord;
            this.action = action;
            this.adequacy = adequacy;
            if (action != null)
                action.Init(this.taskRecord);
        }

        public TaskRegistration(TaskRegistration source) {
            // A null source leaves every field at its default, so TaskRecord is then null.
            if (source == null)
                return;

            typeTask = source.TypeTask;
            taskRecord = new PwfTaskRecord(source.TaskRecord);
            registrationCanceled = source.RegistrationCanceled;
            action = source.action;
            adequacy = source.adequacy;
        }

        public TypeTask TypeTask
        {
            get { return typeTask; }            
        }
        public PwfTaskRecord TaskRecord
        {
            get { return taskRecord; }            
        }
        /// <summary>
        /// Only actions that implement ISdFileTaskAction carry a file record; for any other action,
        /// or for none, this is null.
        /// </summary>
        public SdFileRecord FileRecord
        {
            get {
                var sdFileTaskAction = action as ISdFileTaskAction;
                if (sdFileTaskAction == null)
                    return null;
                else
                    return sdFileTaskAction.FileRecord;
            }            
        }
        
        public ITaskAction Action
        {
            get { return action; }           
        }
        public ITaskAdequacy Adequacy
        {
            get { return adequacy; }            
        }

        public void CancelRegistration() {
            registrationCanceled = true;
        }
        public bool RegistrationCanceled {
            get { return registrationCanceled; }
        }

        /// <summary>
        /// Compares task codes with string equality, so two records whose codes are both null count
        /// as duplicates.
        /// </summary>
        public bool IsDuplicate(TaskRegistration source) {
            return taskRecord.TaskCode == source.TaskRecord.TaskCode;
        }
    }
}
