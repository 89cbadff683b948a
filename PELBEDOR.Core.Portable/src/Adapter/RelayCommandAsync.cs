using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PELBEDOR.Core.Portable.Adapter
{
    /// <summary>
    /// RelayCommand is a command which can be associated with any actions in order
    /// to avoid code duplication, it also provides a way to predicate if the command can be
    /// executed.It can be associated with a button in a view using Command Binding.
    /// </summary>
    public class RelayCommandAsync : ICommand
    {
        /// <summary>
        /// Store the name of the method which we want to perform in a delegate.
        /// </summary>
        private readonly Func<Task> executedMethod;

        /// <summary>
        ///  Store the name of the method which we want to perform in a delegate and
        /// provide if the command can be executed.
        /// </summary>
        private readonly Func<Task<bool>> canExecuteMethod;

        /// <summary>
        /// Executes whenever we perform any action or task in our application, it would
        /// be automatically triggered.
        /// With the help of this event we can notify CanExecuteChanged method.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// </summary>
        public RelayCommandAsync(Func<Task> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Object"/> class.
        /// Create the instance of RelayCommand and initilize executedMethod and
        ///  canExecuteMethod delegate which stores the name of an particular method 
        ///  to perform in an application.
        /// </summary>
        /// <param name="execute">The async execute method to pass </param>
        public RelayCommandAsync(Func<Task> execute, Func<Task<bool>> canExecute)
        {
            // A null execute delegate throws at construction, not when the command runs.
            this.executedMethod = execute ?? throw new ArgumentNullException("execute");
            this.canExecuteMethod = canExecute;
        }

        /// <summary>
        /// Determines whether this instance can execute the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // Returns true when no canExecute delegate was supplied, else the delegate's result.
            if (this.canExecuteMethod == null)
            {
                return true;
            }
            else
            {
                return this.canExecuteMethod().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// This Method takes care of Asynchronous Action which needs to be performed.
        /// When we call the Execute() method in CallBack, it would further call 
        ///  this method too.
        /// </summary>
        /// <returns></returns>
        public async Task Execute()
        {
            // Awaitable overload. Exceptions from the delegate reach the caller that awaits it.
            await this.executedMethod();
        }

        /// <summary>
        /// Will be called by the System to allow to execute an asynchronous command.
        /// </summary>
        /// <param name="parameter"></param>
        public async void Execute(object parameter)
        {
            await this.executedMethod();
        }

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged"/> event.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // Raised only when this method is called. The class raises it nowhere else.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
