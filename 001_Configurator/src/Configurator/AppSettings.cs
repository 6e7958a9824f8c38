/*
 * Plain settings holder: three folder paths, a user name and three on/off flags, with no logic or
 * defaults of its own.
 */
namespace Configurator
{
    public class AppSettings
    {
        public string TemplatesPath { get; set; }
        public string SchemesPath { get; set; }
        public string ControllersPath { get; set; }
        public string UserName { get; set; }
        public bool AutoLoadBackups { get; set; }
        public bool ShowDescriptions { get; set; }
        public bool ScaleAtMousePosition { get; set; }
    }
}
