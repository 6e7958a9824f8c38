/*
 * An observable list of function block templates that adds no members of its own.
 */
using System.Collections.ObjectModel;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.SchemeEditor.VMs
{
    public class FBListVM : ObservableCollection<FBTemplateVM>
    {
    }
}
