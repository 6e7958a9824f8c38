/*
 * Commands for the function block editor: delete one leg, delete the legs in the selected grid
 * rows, and create a new template. Each overrides OnExecute directly, so the delegate events of
 * the base command go unused. Each also returns true from OnCanExecute.
 */
using System.Linq;
using System.Windows.Controls;
using Configurator;
using Configurator.Model;
using Configurator.Properties;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Commands
{
    public class CmdDeleteLeg : EventedNamedUserCommand
    {

        public CmdDeleteLeg() { Caption = "Удалить"; }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            var cp = parameter as ConnectionPointVM;
            // Does nothing unless the parameter is a connection point attached to a block.
            if (cp != null && cp.FB != null)
                cp.FB.RemoveLeg(cp);

        }
    }

    public class CmdDeleteLegs : EventedNamedUserCommand
    {

        public CmdDeleteLegs() { Caption = "Удалить выделенные"; }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            var grid = parameter as DataGrid;
            if (grid != null)
            {
                var ifb = grid.DataContext as СправочникФБ;
                if (ifb == null) return;
                // Several selected cells in one row share an item, so Distinct keeps one entry per
                // row. The list is built before any removal, so the loop does not enumerate the
                // live selection.
                var cps =
                    ((grid.SelectedCells.Select(c => c.Item)).Distinct().OfType<ConnectionPointVM>()).ToList();
                foreach (var cp in cps)
                    ifb.CurrentFb.RemoveLeg(cp);
            }
        }
    }

    public class CmdAddFbTemplate : EventedNamedUserCommand
    {

        public CmdAddFbTemplate() { Caption = "Создать"; }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            var grid = parameter as DataGrid;
            if (grid != null)
            {
                var fbl = grid.DataContext as СправочникФБ;
                if (fbl == null) return;
                // The finally block restores the cursor even if creating or adding the template
                // throws.
                App.SetBusy(); //делаем час-иглу
                try
                {
                    var fb = new FBTemplateVM(new Configurator.NewModel.TemplateFB { Name = "Новый шаблон ФБ" });
                    fbl.AddFbTemplate(fb);
                    // Selects and scrolls to the new row so it can be edited at once.
                    grid.SelectedItem = fb;
                    grid.ScrollIntoView(fb);
                }
                finally
                {
                    App.Unbusy();
                }
            }
        }
    }
}
