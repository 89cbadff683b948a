using System;
using System.Windows.Input;

namespace MELTAZA.LANLEBEX.Core.Utilities
{
    /// <summary>
    /// A command that runs an action; it can always execute.
    /// </summary>
    public class OBRelayCommand : ICommand
    {
        private readonly Action execute;

        public OBRelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();
    }

    /// <summary>
    /// A command that runs an action with the command parameter; it can always execute.
    /// </summary>
    public class OBRelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public OBRelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute(parameter is T t ? t : default(T));
    }
}
