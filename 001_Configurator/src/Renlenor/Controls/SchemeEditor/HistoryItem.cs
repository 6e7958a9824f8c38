/*
 * Wraps one SchemeItemVM as a history entry; FB is set once in the constructor and is read-only
 * outside the class.
 */
namespace Renlenor.Controls.SchemeEditor
{
    public class HistoryItem
    {
        public HistoryItem(Configurator.ImportExport.SchemeItemVM fb)
        {
            this.FB = fb;
        }

        public Configurator.ImportExport.SchemeItemVM FB { get; private set; }
    }
}
