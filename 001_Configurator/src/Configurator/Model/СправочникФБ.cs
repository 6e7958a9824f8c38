using Renlenor.Controls.SchemeEditor;

namespace Configurator.Model
{
    /// <summary>
    /// Справочник шаблонов ФБ (вкладка "Шаблоны"): шаблоны приложения и выбранный шаблон
    /// </summary>
    public class СправочникФБ : PropertyChangedEventFirer
    {
        private FBTemplateVM _currentFb;

        public FBTemplateVM CurrentFb
        {
            get { return _currentFb; }
            // Raises the notification on every assignment, even of the same template.
            set
            {
                _currentFb = value;
                Fire("CurrentFb");
            }
        }

        /// <summary>
        /// Adds to the application-wide list; CurrentFb is not changed.
        /// </summary>
        public void AddFbTemplate(FBTemplateVM fb)
        {
            App.FbTemplates.Add(fb);
        }
    }
}
