/*
 * Holds the name of the scheme to create, along with an Error text that is empty when the name is
 * valid.
 */
namespace Configurator.MainControls
{
    /// <summary>
    /// Имя схемы, в которую преобразуется конфигурация
    /// </summary>
    public class SettingModel
    {
        public SettingModel(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string Error
        {
            // An empty string means valid; a null, empty or whitespace name gives the message.
            get { return string.IsNullOrWhiteSpace(Name) ? "Не указано имя схемы" : string.Empty; }
        }
    }
}
