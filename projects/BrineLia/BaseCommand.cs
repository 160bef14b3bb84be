using System;
using System.Windows.Input;

namespace BrineLia
{
    /// <summary>ICommand over an action, with or without the command parameter.</summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> m_execute;
        private readonly Func<bool> m_canExecute;

        public BaseCommand(Action execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute)
        {
        }

        public BaseCommand(Action<object> execute, Func<bool> canExecute = null)
        {
            m_execute = execute;
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return m_canExecute == null || m_canExecute();
        }

        public void Execute(object parameter)
        {
            m_execute(parameter);
        }
    }
}
