/*
 * Wraps an asynchronous delegate as a WPF ICommand that will not start again while an earlier run
 * is still being awaited. Execute or ExecuteAsync first checks CanExecute, then sets IsExecuting
 * and creates a fresh CancellationTokenSource whose token is passed to the delegate. A finally
 * block disposes that source and clears IsExecuting. Each change of IsExecuting asks
 * CommandManager to requery, so bound controls call CanExecute again and see false while a run is
 * in progress. Cancel signals only the current run's token, and the generic form works the same
 * way but passes a typed parameter to both delegates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands
{
    /// <summary>
    /// Async delegate command: the async-capable counterpart of RelayCommand.
    /// Tracks IsExecuting and disables re-entrant execution while the task runs.
    /// </summary>
    public class AsyncRelayCommand : ICommand
    {
        /// <summary>
        /// Receives the token of the current run's CancellationTokenSource; stopping early is up to
        /// the delegate observing that token.
        /// </summary>
        private readonly Func<CancellationToken, Task> _execute;
        private readonly Func<bool> _canExecute;
        /// <summary>
        /// Non-null only between the start of a run and its finally block, which is what lets
        /// Cancel reach the current run and nothing else.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _isExecuting;

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested rather than stored here, so
        /// RaiseCanExecuteChanged works by invalidating that global requery.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            private set
            {
                // Raising only on an actual change keeps repeated assignments of the same value
                // from triggering extra requeries.
                if (_isExecuting != value)
                {
                    _isExecuting = value;
                    RaiseCanExecuteChanged();
                }
            }
        }

        public AsyncRelayCommand(Func<CancellationToken, Task> execute)
            : this(execute, null)
        {
        }

        public AsyncRelayCommand(Func<CancellationToken, Task> execute, Func<bool>? canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute!;
        }

        public bool CanExecute(object? parameter)
        {
            if (IsExecuting)
            {
                return false;
            }

            // With no predicate the command is enabled whenever it is idle.
            return _canExecute?.Invoke() ?? true;
        }

        public async void Execute(object? parameter)
        {
            // The parameter is ignored; ExecuteAsync is awaited so the reset in its finally block
            // has happened before this method completes.
            await ExecuteAsync();
        }

        public async Task ExecuteAsync()
        {
            // Checking again here covers direct callers of ExecuteAsync as well as UI bindings: a
            // second call while IsExecuting is true returns at once without running the delegate.
            if (!CanExecute(null))
                return;

            IsExecuting = true;
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                await _execute(_cancellationTokenSource.Token);
            }
            finally
            {
                // Runs even when the delegate throws or is cancelled, and the exception still
                // reaches the awaiting caller after the reset. IsExecuting is cleared last so
                // that, when its requery fires, the source is already disposed and nulled and a
                // new run can create its own.
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
                IsExecuting = false;
            }
        }

        public void Cancel()
        {
            // Does nothing when idle; while running it only signals the token.
            _cancellationTokenSource?.Cancel();
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Typed async delegate command.
    /// </summary>
    public class AsyncRelayCommand<T> : ICommand
    {
        private readonly Func<T, CancellationToken, Task> _execute;
        private readonly Predicate<T>? _canExecute;
        private CancellationTokenSource? _cancellationTokenSource;
        private bool _isExecuting;

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            private set
            {
                if (_isExecuting != value)
                {
                    _isExecuting = value;
                    RaiseCanExecuteChanged();
                }
            }
        }

        public AsyncRelayCommand(Func<T, CancellationToken, Task> execute)
            : this(execute, null)
        {
        }

        public AsyncRelayCommand(Func<T, CancellationToken, Task> execute, Predicate<T>? canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter)
        {
            if (IsExecuting)
            {
                return false;
            }

            // The parameter is cast to T only when a predicate exists; a parameter of another type
            // makes the cast throw InvalidCastException.
            return _canExecute?.Invoke((T)parameter!) ?? true;
        }

        public async void Execute(object? parameter)
        {
            // Unlike in CanExecute, this cast happens on every call, predicate or not.
            await ExecuteAsync((T)parameter!);
        }

        public async Task ExecuteAsync(T parameter)
        {
            // Same re-entry guard as the untyped command, here also passing the parameter to the
            // predicate.
            if (!CanExecute(parameter))
                return;

            IsExecuting = true;
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                await _execute(parameter, _cancellationTokenSource.Token);
            }
            finally
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
                IsExecuting = false;
            }
        }

        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
