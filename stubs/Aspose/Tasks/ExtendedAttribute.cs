// Stand-in for Aspose.Tasks extended attributes (paid licence, not to use): custom field definitions and values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Tasks
{
    public class ExtendedAttributeDefinition
    {
        private ExtendedAttributeDefinition(CustomFieldType type, ExtendedAttributeTask field, string alias)
        {
            CfType = type;
            FieldName = field.ToString();
            FieldId = ((int)field + FirstTaskFieldId).ToString();
            Alias = alias;
        }

        public CustomFieldType CfType { get; }

        /// <summary>Task custom fields are numbered from this id on, in the order of ExtendedAttributeTask.</summary>
        private const int FirstTaskFieldId = 188743731;

        public string FieldName { get; }

        public string FieldId { get; }

        public string Alias { get; set; }

        public static ExtendedAttributeDefinition CreateTaskDefinition(CustomFieldType customFieldType, ExtendedAttributeTask attribute, string alias) =>
            new ExtendedAttributeDefinition(customFieldType, attribute, alias);

        public ExtendedAttribute CreateExtendedAttribute() => new ExtendedAttribute(this);

        public ExtendedAttribute CreateExtendedAttribute(string value) => new ExtendedAttribute(this) { TextValue = value };
    }

    public class ExtendedAttribute
    {
        internal ExtendedAttribute(ExtendedAttributeDefinition definition)
        {
            AttributeDefinition = definition;
        }

        public ExtendedAttributeDefinition AttributeDefinition { get; }

        public string TextValue { get; set; }

        public double NumericValue { get; set; }

        public bool FlagValue { get; set; }

        public System.DateTime DateValue { get; set; }
    }

    public class ExtendedAttributeCollection : IEnumerable<ExtendedAttribute>
    {
        private readonly List<ExtendedAttribute> items = new List<ExtendedAttribute>();

        public int Count => items.Count;

        public ExtendedAttribute this[int index] => items[index];

        public void Add(ExtendedAttribute item) => items.Add(item);

        public void RemoveAt(int index) => items.RemoveAt(index);

        public List<ExtendedAttribute> ToList() => items.ToList();

        public IEnumerator<ExtendedAttribute> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ExtendedAttributeDefinitionCollection : IEnumerable<ExtendedAttributeDefinition>
    {
        private readonly List<ExtendedAttributeDefinition> items = new List<ExtendedAttributeDefinition>();

        public int Count => items.Count;

        public void Add(ExtendedAttributeDefinition item) => items.Add(item);

        public IEnumerator<ExtendedAttributeDefinition> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
