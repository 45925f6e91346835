// Stand-in for Syncfusion DocIO's WCheckBox (not served by NuGet): a check box form field.
namespace Syncfusion.DocIO.DLS
{
    public class WCheckBox : WFormField
    {
        public WCheckBox(IWordDocument document) : base((WordDocument)document)
        {
        }

        public override EntityType EntityType => EntityType.CheckBox;

        public bool Checked { get; set; }

        /// <summary>Box size in points; 0 lets the font size decide.</summary>
        public int CheckBoxSize { get; set; }
    }
}
