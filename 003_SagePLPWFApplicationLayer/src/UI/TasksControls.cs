using System.Windows.Controls;
using Sage.PL.PWF.ApplicationLayer.TasksManagement;

namespace Sage.PL.PWF.UI.Task
{
    /// <summary>
    /// List of the tasks of one collection.
    /// </summary>
    public class TasksList : ListBox
    {
        private WorkingTasksCollection workingTasksCollection;

        public WorkingTasksCollection WorkingTasksCollection
        {
            get { return this.workingTasksCollection; }
            set
            {
                this.workingTasksCollection = value;
                this.ItemsSource = value;
                this.DisplayMemberPath = "TaskRecord.Description";
                value?.Loaded();
            }
        }
    }

}

namespace Sage.PL.PWF.UI.UserControls
{
    using Sage.PL.PWF.UI.Task;

    /// <summary>
    /// Tasks of the current session.
    /// </summary>
    public class TasksControl : UserControl
    {
        public TasksControl()
        {
            this.Content = this.MySessionTasks = new TasksList();
        }

        public TasksList MySessionTasks { get; private set; }
    }

    /// <summary>
    /// Tasks of the current session and of the other sessions.
    /// </summary>
    public class TasksAllSessionsControl : UserControl
    {
        public TasksAllSessionsControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(this.MySessionTasks = new TasksList());
            panel.Children.Add(this.OtherSessionsTasks = new TasksList());
            this.Content = panel;
        }

        public TasksList MySessionTasks { get; private set; }
        public TasksList OtherSessionsTasks { get; private set; }
    }
}
