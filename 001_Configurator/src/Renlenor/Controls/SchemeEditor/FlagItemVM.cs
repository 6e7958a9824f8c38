/*
 * Notifying model for one flag: its bit number, display name and set state.
 */
namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Один бит байта флагов выхода
    /// </summary>
    public class FlagItemVM : PropertyChangedEventFirer
    {
        private bool _isSet;

        public int BitNumber { get; set; }

        public string FlagName { get; set; }

        public bool IsSet
        {
            get { return _isSet; }
            set
            {
                // Only a real change fires "IsSet", so setting an equal value raises no
                // notification and does not mark the object changed.
                if (_isSet != value)
                {
                    _isSet = value;
                    Fire("IsSet");
                }
            }
        }
    }
}
