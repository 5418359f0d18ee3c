// Stand-in for AsyncAwaitBestPractices.MVVM's commands (the package is not served here): only the
// members CapPerformer calls.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();

        void RaiseCanExecuteChanged();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);

        void RaiseCanExecuteChanged();
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<object, bool> _canExecute;
        private readonly Action<Exception> _onException;
        private readonly bool _continueOnCapturedContext;

        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null,
            Action<Exception> onException = null, bool continueOnCapturedContext = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _onException = onException;
            _continueOnCapturedContext = continueOnCapturedContext;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) =>
            ExecuteAsync((T)parameter).SafeFireAndForget(_onException, _continueOnCapturedContext);

        public Task ExecuteAsync(T parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null,
            Action<Exception> onException = null, bool continueOnCapturedContext = false)
            : base(_ => execute(), canExecute, onException, continueOnCapturedContext)
        {
        }

        public Task ExecuteAsync() => ExecuteAsync(null);
    }
}
