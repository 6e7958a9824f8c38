/*
 * Command whose behaviour comes from subscribers to DoExecute and DoCanExecute rather than from
 * overriding. Each handler receives the command itself as sender, plus the parameter.
 */
using System;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    ///     Реализует комманду с именем, отображением и контекстом
    /// </summary>
    public class EventedNamedUserCommand : NamedUserCommand
    {

        /// <summary>
        /// Parameterless form for subclasses and for attaching handlers later.
        /// </summary>
        public EventedNamedUserCommand()
        {
        }

        public EventedNamedUserCommand(string caption, Action<Object, Object> execute)
        {
            DoExecute = execute;
            Caption = caption;
        }

        public EventedNamedUserCommand(string caption, Action<Object, Object> execute, Func<Object, Object, Boolean> canExecute)
        {
            DoExecute = execute;
            Caption = caption;
            DoCanExecute = canExecute;
        }

        /// <summary>
        ///     Обработчик проверки возможности выполнения команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр
        /// </param>
        protected override bool OnCanExecute(object parameter)
        {
            var handler = DoCanExecute;
            // Without a DoCanExecute handler the base class decides. With several handlers, only
            // the last handler's result is returned, as with any multicast delegate.
            return handler != null ? handler(this, parameter) : base.OnCanExecute(parameter);
        }

        /// <summary>
        ///     Обработчик запуска команды
        /// </summary>
        /// <param name="parameter">
        ///     Параметр
        /// </param>
        protected override void OnExecute(object parameter)
        {
            var handler = DoExecute;
            // With no DoExecute handler, executing does nothing.
            if (handler != null)
                handler(this, parameter);
        }

        public event Action<Object, Object> DoExecute;
        public event Func<Object, Object, Boolean> DoCanExecute;

    }
}
