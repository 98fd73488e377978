// Stand-in for Prism: the module contract that the shell calls and working delegate commands.
using System;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module of the shell, initialized once when the shell loads it.</summary>
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>Command running a handler with its parameter cast to T.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecuteMethod == null || canExecuteMethod((T)parameter);

        public void Execute(object parameter) => executeMethod((T)parameter);
    }

    /// <summary>Command running a handler without a parameter.</summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
            : base(p => executeMethod(), canExecuteMethod == null ? (Func<object, bool>)null : p => canExecuteMethod())
        {
        }
    }
}
