/*
 * Pairs any object with a Selected flag that starts true unless the constructor gets false; the
 * flag is a plain stored value.
 */
namespace Configurator
{
    /// <summary>
    /// Обёртка над элемнтом списка
    /// </summary>
    public class SelectionItem
    {
        private bool _sel;
        public SelectionItem(object item, bool defaultState = true)
        {
            Selected = defaultState;
            Item = item;
        }
        public bool Selected
        {
            get { return _sel; }
            set
            {
                _sel = value;
            }
        }
        public object Item { get; set; }
    }
}
