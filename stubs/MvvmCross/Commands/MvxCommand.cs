// Stand-in for MvvmCross: commands (always executable).
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>A command a view can run without a parameter.</summary>
    public interface IMvxCommand : ICommand
    {
        /// <summary>Runs the command with no parameter.</summary>
        void Execute();
    }

    /// <summary>Common part of the commands: always executable.</summary>
    public abstract class MvxCommandBase : IMvxCommand
    {
        /// <inheritdoc/>
        public event EventHandler CanExecuteChanged { add { } remove { } }
        /// <inheritdoc/>
        public bool CanExecute(object parameter) => true;
        /// <inheritdoc/>
        public abstract void Execute(object parameter);
        /// <inheritdoc/>
        public void Execute() => Execute(null);
    }

    /// <summary>Runs an action; a null action does nothing.</summary>
    public class MvxCommand : MvxCommandBase
    {
        private readonly Action _execute;
        /// <summary>Wraps <paramref name="execute"/>.</summary>
        public MvxCommand(Action execute) => _execute = execute;
        /// <inheritdoc/>
        public override void Execute(object parameter) => _execute?.Invoke();
    }

    /// <summary>Runs an action with the parameter cast to <typeparamref name="T"/>.</summary>
    public class MvxCommand<T> : MvxCommandBase
    {
        private readonly Action<T> _execute;
        /// <summary>Wraps <paramref name="execute"/>.</summary>
        public MvxCommand(Action<T> execute) => _execute = execute;
        /// <inheritdoc/>
        public override void Execute(object parameter) => _execute?.Invoke((T)parameter);
    }

    /// <summary>Starts an asynchronous action without waiting for it.</summary>
    public class MvxAsyncCommand : MvxCommandBase
    {
        private readonly Func<Task> _execute;
        /// <summary>Wraps <paramref name="execute"/>.</summary>
        public MvxAsyncCommand(Func<Task> execute) => _execute = execute;
        /// <inheritdoc/>
        public override void Execute(object parameter) => _execute?.Invoke();
    }
}
