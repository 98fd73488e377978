/*
 * Wraps a cancellable delegate as a task action that has no file and nothing to commit.
 */
using System;
using System.Threading;
using Sage.PL.PWF.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class TaskAction : ITaskAction
    {
        public Action<CancellationToken> work;

        public TaskAction(Action<CancellationToken> work)
        {
            if (work == null)
                throw new ArgumentNullException("work");

            this.work = work;
        }

        public void Init(PwfTaskRecord taskRecord)
        {
            // The code holds only type and company, so every TaskAction of one type in one company
            // gets the same code.
            taskRecord.TaskCode = string.Format("{0}_{1}", taskRecord.TypeTask, taskRecord.CompanyId);
        }
        public void Work(CancellationToken cancellationToken)
        {
            this.work(cancellationToken);
        }
        public void Commit() { }
    }
}
