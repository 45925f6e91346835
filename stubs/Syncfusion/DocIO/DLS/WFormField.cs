// Stand-in for Syncfusion DocIO's WFormField (not served by NuGet): the base of check box, drop-down
// and text form fields; only the members this product calls.
using Syncfusion.DocIO;

namespace Syncfusion.DocIO.DLS
{
    public abstract class WFormField : WField
    {
        protected WFormField(WordDocument document) : base(document, FieldType.FieldPage)
        {
            Enabled = true;
            StatusBarHelp = string.Empty;
        }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public string StatusBarHelp { get; set; }
    }
}
