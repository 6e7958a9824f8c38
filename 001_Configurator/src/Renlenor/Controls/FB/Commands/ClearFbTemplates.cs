/*
 * Command that asks for a Yes confirmation, then strips template function blocks from every loaded
 * scheme. It then moves each template to the deleted store and empties the template list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Configurator;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Commands
{
    public class ClearFbTemplates : ICommand
    {
        public bool CanExecute(Object parameter)
        {
            return true;
        }

        /// <summary>
        /// The accessors are empty, so handlers are dropped and no change notification is ever
        /// raised; CanExecute always returns true anyway.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(Object parameter)
        {
            // Cancel is the default button; No, Cancel and closing the dialog all leave everything
            // unchanged.
            if (MessageBox.Show("Вы выбрали действие \"Очистить справочник ФБ\"" + Environment.NewLine +
                                @"Данное действие приведёт к удалению всех ФБ из всех схем контроллеров. Продолжаем?",
                "Внимание",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
                return;

            foreach (var scheme in App.Schemes.Cast<Fb32SchemeVM>())
                scheme.RemoveTemplateFbs(null);
            // Iterates a copy because the template list is cleared right after the loop.
            foreach (var template in App.FbTemplates.ToList())
                App.MoveToDeleted(template);
            App.FbTemplates.Clear();
        }
    }
}
