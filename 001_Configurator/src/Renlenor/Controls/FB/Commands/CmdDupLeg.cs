/*
 * Two commands duplicate a selected item and then select the copy. CmdDupFB copies the
 * FBTemplateVM selected in a DataGrid into the СправочникФБ that is the grid's data context.
 * CmdDupLeg copies the SelectedLeg of an FBTemplateVM back into that template. Both show the
 * application busy state while they work.
 */
using System.Windows.Controls;
using Renlenor.Controls.SchemeEditor;

namespace Renlenor.Controls.FB.Commands
{
    public class CmdDupFB : EventedNamedUserCommand  
    {
        public CmdDupFB() {
            this.Caption = "Дублировать";
        }

        /// <summary>
        /// Always enabled, so a parameter of the wrong type makes OnExecute do nothing rather than
        /// disabling the command.
        /// </summary>
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter) {
            if (parameter is DataGrid) {
                if ((parameter as DataGrid).DataContext is Configurator.Model.СправочникФБ)
                {
                    var db = (Configurator.Model.СправочникФБ)(parameter as DataGrid).DataContext;
                    // The busy state is cleared in finally, so it ends even if duplicating or
                    // adding throws.
                    Configurator.App.SetBusy();
                    try
                    {
                        if ((parameter as DataGrid).SelectedItem is FBTemplateVM)
                        {
                            var fb_orig = ((parameter as DataGrid).SelectedItem as FBTemplateVM);
                            var fb = fb_orig.Duplicate();
                            db.AddFbTemplate(fb);
                            (parameter as DataGrid).SelectedItem = fb;
                            (parameter as DataGrid).ScrollIntoView(fb);
                        }
                    }
                    finally
                    {
                        Configurator.App.Unbusy();
                    }
                }
            }
        }
    }

    public class CmdDupLeg : EventedNamedUserCommand
    {
        public CmdDupLeg()
        {
            this.Caption = "Дублировать";
        }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            Configurator.App.SetBusy();
            // Only an FBTemplateVM with a selected leg is changed; the busy state is set and
            // cleared either way.
            if (parameter is FBTemplateVM) {
                var fb = parameter as FBTemplateVM;
                if (fb.SelectedLeg != null)
                {
                    var leg = fb.SelectedLeg.Duplicate();
                    fb.AddExistLeg(leg);
                    fb.SelectedLeg = leg;
                }
            }
            Configurator.App.Unbusy();
        }
    }

}
