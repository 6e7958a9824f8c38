using System;
using System.Windows.Input;

namespace Renlenor.Controls.SchemeEditor
{

    /// <summary>
    ///     Реализует абстрактный класс ICommand для UserCommands
    /// </summary>
    public abstract class UserCommand : ICommand
    {
        private bool _canExecute;

        /// <summary>
        ///     Метод-обработчик выполнения команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр выполнения
        /// </param>
        protected abstract void OnExecute(object parameter);

        #region ICommand

        /// <summary>
        ///     Возвращает информацию о возможности выполнения команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр
        /// </param>
        /// <returns>
        ///     Результат
        /// </returns>
        public bool CanExecute(object parameter)
        {
            bool tmp = OnCanExecute(parameter);

            if (tmp != _canExecute)
            {
                _canExecute = tmp;
                EventHandler canExecuteChanged = CanExecuteChanged;
                if (canExecuteChanged != null) canExecuteChanged(this, new EventArgs());
            }

            return _canExecute;
        }

        /// <summary>
        ///     Метод-обработчик проверки возможности выполнения команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр
        /// </param>
        /// <returns>
        ///     Результат
        /// </returns>
        protected virtual bool OnCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        ///     Событие, файрится при изменении возможности выполнения команды
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        ///     Обработчик запуска команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр
        /// </param>
        public void Execute(object parameter)
        {
            OnExecute(parameter);
        }
        #endregion
    }
}
