using System;
using System.Windows;
using System.Windows.Input;
using Configurator;
using Configurator.Properties;

namespace Renlenor.Controls.FB.Commands
{
    public class ClearFbTemplates : ICommand
    {
        public bool CanExecute(Object parameter)
        {
            return true;
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(Object parameter)
        {
            if (MessageBox.Show("Вы выбрали действие \"Очистить справочник ФБ\"" + Environment.NewLine +
                                @"Данное действие приведёт к удалению всех ФБ из всех схем контроллеров. Продолжаем?",
                "Внимание",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
                return;

            App.FbTemplates.Clear();
        }
    }
}
