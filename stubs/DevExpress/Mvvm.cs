// Stand-in for the DevExpress MVVM library: working commands and the dialog command description.
using System;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    /// <summary>Command running an action with its parameter cast to T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter == null ? default(T) : (T)parameter);

        public void Execute(object parameter) => execute(parameter == null ? default(T) : (T)parameter);
    }

    /// <summary>Command running an action without a parameter.</summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(p => execute(), canExecute == null ? (Func<object, bool>)null : p => canExecute())
        {
        }
    }

    /// <summary>A button of a dialog: its caption, result and command.</summary>
    public class UICommand
    {
        public string Caption { get; set; }
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        public object Id { get; set; }
        public ICommand Command { get; set; }
    }
}

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>Base of the behaviors attached to an element.</summary>
    public abstract class Behavior : DependencyObject
    {
    }

    public class BehaviorCollection : System.Collections.ObjectModel.ObservableCollection<Behavior>
    {
    }

    /// <summary>Holds the behaviors attached to an element.</summary>
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>Dialog service behavior; the part declares it and calls none of its members.</summary>
    public class DialogService : DevExpress.Mvvm.UI.Interactivity.Behavior
    {
    }
}
