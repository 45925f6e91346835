// Stand-in for Syncfusion DocIO's WDropDownFormField (not served by NuGet): a drop-down form field.
namespace Syncfusion.DocIO.DLS
{
    public class WDropDownFormField : WFormField
    {
        public WDropDownFormField(IWordDocument document) : base((WordDocument)document)
        {
            DropDownItems = new WDropDownCollection();
        }

        public override EntityType EntityType => EntityType.DropDownFormField;

        public WDropDownCollection DropDownItems { get; private set; }

        public int DropDownSelectedIndex { get; set; }

        /// <summary>The text of the selected item.</summary>
        public string DropDownValue => DropDownSelectedIndex >= 0 && DropDownSelectedIndex < DropDownItems.Count ? DropDownItems[DropDownSelectedIndex].Text : string.Empty;

        public override string FieldValue => DropDownValue;

        protected override Entity CloneImpl()
        {
            var copy = (WDropDownFormField)base.CloneImpl();
            copy.DropDownItems = new WDropDownCollection();
            foreach (WDropDownItem item in DropDownItems)
            {
                copy.DropDownItems.Add(item.Text);
            }
            return copy;
        }
    }
}
