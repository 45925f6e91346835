// Stand-in for Syncfusion DocIO's DocumentProperty (not served by NuGet): one custom property.
namespace Syncfusion.DocIO.DLS
{
    public class DocumentProperty
    {
        internal DocumentProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }

        public string Text => Value?.ToString() ?? string.Empty;
    }
}
