// Stand-in for the maker's MinoVel framework (MinoVel.Entities, served nowhere): only the members the driver and the
// configurator call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MinoVel.Entities
{
    [Flags]
    public enum Quality
    {
        Good = 1,
        Bad = 2,
        JustCreated = 4
    }

    public class Tag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid SourceId { get; set; }

        public static implicit operator Tag(string name)
        {
            return new Tag { Id = Guid.NewGuid(), Name = name };
        }
    }

    /// <summary>
    /// Значение свойства: строка, время создания, качество и Id свойства.
    /// </summary>
    public class PropertyValue
    {
        public PropertyValue(string value) : this(value, DateTime.UtcNow, Quality.Good, Guid.Empty) { }

        public PropertyValue(object value, Guid propertyId)
            : this(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture), DateTime.UtcNow, Quality.Good, propertyId) { }

        public PropertyValue(string value, Guid propertyId) : this(value, DateTime.UtcNow, Quality.Good, propertyId) { }

        public PropertyValue(string value, DateTime creationTime, Quality quality) : this(value, creationTime, quality, Guid.Empty) { }

        public PropertyValue(string value, DateTime creationTime, Quality quality, Guid propertyId)
        {
            Value = value;
            CreationTime = creationTime;
            Quality = quality;
            PropertyId = propertyId;
        }

        public string Value { get; private set; }
        public Guid PropertyId { get; private set; }
        public DateTime CreationTime { get; private set; }
        public Quality Quality { get; private set; }

        /// <summary>
        /// То же значение с плохим качеством.
        /// </summary>
        public PropertyValue SetFail_()
        {
            return new PropertyValue(Value, DateTime.UtcNow, Quality.Bad, PropertyId);
        }

        public static implicit operator PropertyValue(string value)
        {
            return new PropertyValue(value);
        }
    }

    public class AttributeValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class AttributeContainer
    {
        private readonly List<AttributeValue> _attributes = new List<AttributeValue>();

        public Guid Id { get; set; }

        public IEnumerable<AttributeValue> Attributes { get { return _attributes; } }

        public void TrySetAttrValue(string name, object value)
        {
            var a = _attributes.FirstOrDefault(x => x.Name == name);
            if (a == null)
                _attributes.Add(new AttributeValue { Name = name, Value = value });
            else
                a.Value = value;
        }

        public string GetAttrValue(string name, string defaultValue)
        {
            var a = _attributes.FirstOrDefault(x => x.Name == name);
            return a == null || a.Value == null ? defaultValue : Convert.ToString(a.Value, CultureInfo.InvariantCulture);
        }

        public T? GetAttrValue<T>(string name) where T : struct
        {
            var a = _attributes.FirstOrDefault(x => x.Name == name);
            if (a == null || a.Value == null) return null;
            if (a.Value is T) return (T)a.Value;
            var s = Convert.ToString(a.Value, CultureInfo.InvariantCulture);
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), s);
            return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class NodeProperty : AttributeContainer
    {
        private PropertyValue _value;

        public NodeProperty()
        {
            Tags = new Tag[0];
        }

        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public IEnumerable<Tag> Tags { get; set; }
        public Guid SourceId { get; set; }

        /// <summary>
        /// Значение; присвоенное без Id свойства получает Id этого свойства.
        /// </summary>
        public PropertyValue Value
        {
            get
            {
                if (_value != null && _value.PropertyId == Guid.Empty && Id != Guid.Empty)
                    _value = new PropertyValue(_value.Value, _value.CreationTime, _value.Quality, Id);
                return _value;
            }
            set { _value = value; }
        }

        public bool HasValue()
        {
            return Value != null && !string.IsNullOrEmpty(Value.Value);
        }

        public string GetValue()
        {
            return Value == null ? null : Value.Value;
        }

        public bool HasTag(string tag)
        {
            return Tags.Any(t => t.Name == tag);
        }

        public bool HasAllTags(string[] tags)
        {
            return tags.All(HasTag);
        }
    }

    public class Node
    {
        public Node()
        {
            Tags = new Tag[0];
            Properties = new NodeProperty[0];
        }

        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public IEnumerable<Tag> Tags { get; set; }
        public Guid? ParentId { get; set; }
        public IEnumerable<NodeProperty> Properties { get; set; }

        public bool HasTag(string tag)
        {
            return Tags.Any(t => t.Name == tag);
        }

        /// <summary>
        /// Свойство с тегом tag, иначе defaultValue.
        /// </summary>
        public object GetProperty(object defaultValue, string tag)
        {
            return (object)Properties.FirstOrDefault(p => p.HasTag(tag)) ?? defaultValue;
        }

        public object Clone()
        {
            var n = (Node)MemberwiseClone();
            n.Tags = Tags.ToArray();
            n.Properties = Properties.ToArray();
            return n;
        }
    }

    public static class EntityHelper
    {
        public static bool HasTag(Node node, string tag)
        {
            return node.HasTag(tag);
        }

        public static string GetValue(NodeProperty property)
        {
            return property.GetValue();
        }
    }
}
