/*
 * Serializable record of where an input takes its value: source block name, optional order, source
 * leg name and optional bend points of the drawn line. The string constructor parses the legacy
 * combined form.
 */
using System.Runtime.Serialization;
using System.Windows;

namespace Configurator.NewModel
{
    /// <summary>
    ///     Связь входа с выходом ФБ-источника в файле конфигурации
    /// </summary>
    [DataContract]
    public class Link
    {
        public Link()
        {
        }

        public Link(string fbName, double? fbOrder, string legName)
            : this(fbName, fbOrder, legName, null)
        {
        }

        public Link(string fbName, double? fbOrder, string legName, Point[] path)
        {
            SourceFbName = fbName;
            SourceFbOrder = fbOrder;
            SourceLegName = legName;
            PathPoints = path;
        }

        /// <summary>
        /// Из старого формата Input.Output: "ФБ¦Выход"
        /// </summary>
        public Link(string legacy)
        {
            // Text without the separator gives only the block name and a null leg; "A¦B¦C" keeps A
            // and B. Order and path stay null.
            var parts = legacy.Split('¦');
            SourceFbName = parts[0];
            SourceLegName = parts.Length > 1 ? parts[1] : null;
        }

        [DataMember]
        public string SourceFbName { get; set; }
        [DataMember]
        public double? SourceFbOrder { get; set; }
        [DataMember]
        public string SourceLegName { get; set; }
        [DataMember]
        public Point[] PathPoints { get; set; }
    }
}
