// Stand-in for Syncfusion DocIO's WTextFormField (not served by NuGet): a text form field.
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public class WTextFormField : WFormField
    {
        public WTextFormField(IWordDocument document) : base((WordDocument)document)
        {
            DefaultText = string.Empty;
        }

        public override EntityType EntityType => EntityType.TextFormField;

        public TextFormFieldType Type { get; set; }

        public string DefaultText { get; set; }

        public int MaximumLength { get; set; }

        public string StringFormat { get; set; }
    }
}
