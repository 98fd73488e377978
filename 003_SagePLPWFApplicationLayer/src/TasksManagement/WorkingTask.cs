/*
 * Runs one registration as a Task and keeps its repository record in step. Run saves the record as
 * Created, starts runMethod and calls afterStart. runMethod saves the start, runs the action,
 * stores the outcome on every path, and commits only after success and a passing adequacy check.
 * Run creates work only once.
 */
using System;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;
using System.Threading;
using System.Threading.Tasks;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    internal class WorkingTask
    {
        private IPwfTaskRepository taskReposiotry;
        private TaskRegistration regRecord;
        internal Task work;
        
        //do tworzenia w sprawdzaniu duplikatów
        internal WorkingTask(){}

        internal WorkingTask(IPwfTaskRepository taskReposiotry, TaskRegistration regRecord)
        {
            if (taskReposiotry == null)
                throw new ArgumentNullException("taskReposiotry");
            if (regRecord == null)
                throw new ArgumentNullException("regRecord");
            // Upload and download tasks need a file record, which only ISdFileTaskAction actions
            // supply.
            if (regRecord.TaskRecord.TypeTask == (short)TypeTask.UploadFile || regRecord.TaskRecord.TypeTask == (short)TypeTask.DownloadFile)
                if (regRecord.FileRecord == null)
                    throw new ArgumentNullException("regRecord.FileRecord");
            this.taskReposiotry = taskReposiotry;
            this.regRecord = regRecord;
        }
        internal TaskRegistration RegTaskRecord
        {
            get { return regRecord; }
        }
        
        /// <summary>
        /// Does nothing once work exists. Exceptions from StartNew or from afterStart are traced
        /// and not rethrown.
        /// </summary>
        internal void Run(CancellationToken cancelToken, Action<WorkingTask> afterStart)
        {
            if (work == null)
            {
                regRecord.TaskRecord.Description = String.Empty;
                regRecord.TaskRecord.Progress = 0;
                regRecord.TaskRecord.State = (short)TaskStatus.Created;
                regRecord.TaskRecord.CreationDate = DateTime.Now;
                // By the repository contract, a new record with Id 0 gets its Id in this first
                // save.
                taskReposiotry.SaveRecord(regRecord.TaskRecord);

                
                try
                {
                    // Running is set only in memory. If cancelToken is already cancelled, StartNew
                    // returns a cancelled task that never runs runMethod, so the stored record
                    // stays Created.
                    regRecord.TaskRecord.State = (short)TaskStatus.Running;
                    work = Task.Factory.StartNew(() => runMethod(cancelToken), cancelToken);
                    if (afterStart != null)
                        afterStart(this);
                }
                catch (AggregateException ex)
                {
                    // Returning true marks every inner exception as handled, so Handle does not
                    // rethrow.
                    ex.Handle((x) =>
                    {
                        return true;
                    });
                    NetworkTools.TraceError(ex);
                    //let task manager to handle
                }
                catch (Exception ex)
                {
                    NetworkTools.TraceError(ex);
                    //let task manager to handle
                }
            }
           
        }

        /// <summary>
        /// Only finished tasks are disposed, because Task.Dispose throws for a task that is still
        /// running.
        /// </summary>
        internal void DisposeWork()
        {
            if (work != null)
                if (work.Status == TaskStatus.Canceled || work.Status == TaskStatus.RanToCompletion || work.Status == TaskStatus.Faulted)
                    work.Dispose();
        }

        /// <summary>
        /// Rethrowing lets work end as Faulted or Canceled; the finally block still saves the
        /// record.
        /// </summary>
        private void runMethod(CancellationToken cancelToken)
        {
            TaskStatus status = TaskStatus.RanToCompletion;
            try
            {
                //run action
                regRecord.TaskRecord.State = (short)TaskStatus.Running;
                regRecord.TaskRecord.StartDate = DateTime.Now;
                taskReposiotry.SaveRecord(regRecord.TaskRecord);

                // A cancellation requested after the start skips the action.
                cancelToken.ThrowIfCancellationRequested();

                regRecord.Action.Work(cancelToken);                
                regRecord.TaskRecord.EndDate = DateTime.Now;

                status = TaskStatus.RanToCompletion;
            }
            catch (System.OperationCanceledException ex)
            {
                regRecord.TaskRecord.Description = ex.Message;
                status = TaskStatus.Canceled;
                NetworkTools.TraceError(ex);
                throw;
            }
            catch (DriveException ex)
            {
                String description = String.Empty;

                // Connection failures, name resolution failures and HTTP 429 (too many requests)
                // get fixed Polish messages; other drive errors keep their own message.
                if (ex.Status == System.Net.WebExceptionStatus.ConnectFailure ||
                    ex.Status == System.Net.WebExceptionStatus.NameResolutionFailure)
                    description = "Brak połączenia z Internetem.";
                else if (ex.StatusCode == (System.Net.HttpStatusCode)429)
                    description = "Wystąpił problem z dostępem do usługi. Ponów operację.";
                else
                    description = ex.Message;
                
                regRecord.TaskRecord.Description = description;
                status = TaskStatus.Faulted;
                NetworkTools.TraceError(ex);
                throw;
            }
            catch (Exception ex)
            {                
                regRecord.TaskRecord.Description = ex.Message;
                status = TaskStatus.Faulted;
                NetworkTools.TraceError(ex);
                throw;
            }
            finally
            {
                regRecord.TaskRecord.State = (short)status;
                regRecord.TaskRecord.EndDate = DateTime.Now;
             
                taskReposiotry.SaveRecord(regRecord.TaskRecord);
                
                // The adequacy check runs only after completion. A failed check leaves the record
                // stored as completed, but without Commit.
                if (status == TaskStatus.RanToCompletion && regRecord.Adequacy.Check())
                {
                    regRecord.Action.Commit();
                }
            }
        }

        /// <summary>
        /// Created until Run has started work.
        /// </summary>
        internal TaskStatus Status
        {
            get
            {
                if (work != null)
                return work.Status;
                else return TaskStatus.Created;
            }
        }
    }
}
