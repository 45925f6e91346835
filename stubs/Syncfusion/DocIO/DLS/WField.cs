// Stand-in for Syncfusion DocIO's WField (not served by NuGet): a field (page number, hyperlink)
// with its code and shown text.
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public class WField : ParagraphItem
    {
        public WField(IWordDocument document, FieldType fieldType) : base((WordDocument)document)
        {
            FieldType = fieldType;
            Text = string.Empty;
        }

        public override EntityType EntityType => EntityType.Field;

        public FieldType FieldType { get; }

        public string FieldCode { get; set; }

        public string Text { get; set; }

        /// <summary>The value the field shows.</summary>
        public virtual string FieldValue => Text;

        internal string Link { get; set; }
    }
}
