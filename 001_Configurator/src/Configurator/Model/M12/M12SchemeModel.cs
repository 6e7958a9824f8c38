using System.Collections.Generic;
using Configurator.NewModel;

namespace Configurator.Model.M12
{
    /// <summary>
    /// Содержимое файла M12: бинарная конфигурация, сетевые переменные и схема
    /// </summary>
    public class M12SchemeModel
    {
        public byte[] CfgBin { get; set; }
        public List<NetworkVariableVer0> NetVars { get; set; }
        public NewSchemeModel VisualModel { get; set; }
    }
}
