using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Sage.PL.PWF.ApplicationLayer.TasksManagement;

namespace Sage.PL.PWF.UI.Task
{
    /// <summary>
    /// List of the tasks of one collection; Delete hands the selected tasks to the collection to cancel or
    /// remove, and the collection is closed when the list is unloaded.
    /// </summary>
    public class TasksList : ListBox
    {
        private WorkingTasksCollection workingTasksCollection;

        public TasksList()
        {
            this.SelectionMode = SelectionMode.Extended;
            this.Unloaded += (s, e) => this.workingTasksCollection?.Closing();
            this.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Delete && this.workingTasksCollection != null)
                    this.workingTasksCollection.CancelTasks(this.SelectedItems.Cast<TaskRecordsPair>().ToArray());
            };
        }

        public WorkingTasksCollection WorkingTasksCollection
        {
            get { return this.workingTasksCollection; }
            set
            {
                this.workingTasksCollection = value;
                this.ItemsSource = value;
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
