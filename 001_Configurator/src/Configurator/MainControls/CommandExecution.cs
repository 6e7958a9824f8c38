namespace Configurator.MainControls
{
    /// <summary>
    /// Последнее действие с конфигурацией (Settings.LastAction): 1 - сохранение в файл, 2 - запись в контроллер
    /// </summary>
    public enum CommandExecution
    {
        READ = 0,
        WRITE = 2
    }
}
