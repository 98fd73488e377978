/*
 * Task action identified by a name. Init appends the name to the task code, and Work passes the
 * name to the delegate.
 */
using System;
using System.Threading;
using Sage.PL.PWF.Defs;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    public class UniqueTaskAction : ITaskAction
    {
        public String name;
        public Action<String> work;

        public UniqueTaskAction(String name, Action<String> work)
        {
            // An empty name is also rejected, with ArgumentNullException.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (work == null)
                throw new ArgumentNullException("work");

            this.name = name;
            this.work = work;
        }

        public void Init(PwfTaskRecord taskRecord)
        {
            // The code has the form type_company_name, so two actions of one type in one company
            // differ only by name.
            taskRecord.TaskCode = String.Format("{0}_{1}_{2}", taskRecord.TypeTask, taskRecord.CompanyId, name);
        }
        public void Work(CancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so the delegate cannot observe cancellation
            // through it.
            this.work(name);
        }
        public void Commit() { }
    }
}
