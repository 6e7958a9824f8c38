/*
 * Represents a function block instance in the form written to the configuration file, built from a
 * TemplateFB. The template constructor copies the name, visibility bytes and template id, and
 * creates one Input, Output and Variable per template entry, each given the template's id. The
 * template itself is held in a private readonly field with no DataMember, so GetTemplate returns
 * it only for blocks made by that constructor; a deserialized block leaves it null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Configurator.NewModel
{
    /// <summary>
    ///     Ф.Б. в том виде как мы его сериализуем в файл конфигурации.
    /// </summary>
    [DataContract]
    public class FB
    {
        /// <summary>
        /// Обязательно для десериализации.
        /// </summary>
        [Obsolete("Только для использования JsonConverter")]
        public FB()
        {

        }

        public FB(TemplateFB template)
        {
            if (template == null)
            {
                throw new NullReferenceException("TemplateFB");
            }
            _template = template;

            BaseAddress = null;
            // ToList fixes the created inputs once; a lazy Select would build new Input objects,
            // each with a new Id, on every enumeration.
            Inputs = template.Inputs.Select(ti => new Input(ti,template.Id)).ToList();
            Name = template.Name;
            // New blocks start at double.MaxValue, so an ascending sort by Order places them after
            // every block with a smaller value.
            Order = Double.MaxValue;
            Outputs = template.Outputs.Select(to => new Output(to, template.Id)).ToList();
            TemplateId = template.Id;
            Variables = template.Variables.Select(tv => new Variable(tv, template.Id)).ToList();
            VisibleInputs = template.VisibleInputs;
            VisibleOutputs = template.VisibleOutputs;
        }

        #region No wrap

        private readonly TemplateFB _template;

        public TemplateFB GetTemplate()
        {
            return _template;
        }
        #endregion

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid SchemeId { get; set; }

        [DataMember]
        public Guid TemplateId { get; set; }

        [DataMember]
        public string BaseAddress { get; set; }

        [DataMember]
        public double PositionX { get; set; }

        [DataMember]
        public double PositionY { get; set; }

        [DataMember]
        public string UserNote { get; set; }

        [DataMember]
        public double? Order { get; set; }

        [DataMember]
        public byte VisibleInputs { get; set; }

        [DataMember]
        public byte VisibleOutputs { get; set; }

        [DataMember]
        public IEnumerable<Input> Inputs { get; set; }

        [DataMember]
        public IEnumerable<Output> Outputs { get; set; }

        [DataMember]
        public IEnumerable<Variable> Variables { get; set; }
    }
}
