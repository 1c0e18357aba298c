/*
 * Wraps a parameterless view-model action as an ICommand; the command parameter is ignored in both
 * CanExecute and Execute.
 */
using System;
using System.Windows.Input;

namespace QuanoDex.Commands
{
    /// <summary>
    /// Command that runs a view-model method; WPF asks canExecute again whenever it requeries.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers join CommandManager.RequerySuggested, so WPF re-asks CanExecute on its own
        /// input and focus changes; with no canExecute given, the answer is always true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
