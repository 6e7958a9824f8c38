/*
 * Command that deletes one function block template after confirmation. The message lists the
 * schemes that use the template, and its blocks are removed from those schemes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Configurator;
using Configurator.Interfaces;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Commands
{
    public class DeleteFbTemplate : ICommand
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
            var templates = new List<string>();
            // The parameter must be an FBTemplateVM; any other type throws InvalidCastException.
            var fbtvm = (FBTemplateVM)parameter;
            // The affected schemes are collected once and used both for the message and for the
            // removal.
            var schemes =
                App.Schemes.Cast<Fb32SchemeVM>().Where(c => c.UsesTemplate(fbtvm)).ToList();
            templates.AddRange(schemes.Select(c => c.Name));

            // Aggregate without a seed throws on an empty list, so the names are joined only when
            // Count > 0. Schemes A and B produce A, a comma and a newline, then B.
            if (MessageBox.Show("Вы выбрали действие \"Удалить шаблонный ФБ\"" + Environment.NewLine +
                                (templates.Count > 0
                                     ? (@"Данное действие приведёт к удалению ФБ со следующих схем:" +
                                        Environment.NewLine +
                                        templates.Aggregate(
                                            (tmp, nw) => tmp + "," + Environment.NewLine + nw)) + Environment.NewLine
                                     : String.Empty) +
                                @"Продолжаем?",
                "Внимание",
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) != MessageBoxResult.Yes)
                return;

            // Blocks are removed from the schemes before the template is moved to the deleted
            // store and dropped from the list.
            foreach (var scheme in schemes)
                scheme.RemoveTemplateFbs(fbtvm);
            App.MoveToDeleted(fbtvm);
            App.FbTemplates.Remove(fbtvm);
        }
    }
}
