// Stand-in for Syncfusion DocIO's WTextRange (not served by NuGet): a run of text with one character format.
namespace Syncfusion.DocIO.DLS
{
    public class WTextRange : ParagraphItem, IWTextRange
    {
        public WTextRange(IWordDocument document) : base((WordDocument)document)
        {
            CharacterFormat = new WCharacterFormat(document);
            Text = string.Empty;
        }

        public override EntityType EntityType => EntityType.TextRange;

        public string Text { get; set; }

        public WCharacterFormat CharacterFormat { get; private set; }

        public void ApplyCharacterFormat(WCharacterFormat format)
        {
            if (format != null)
            {
                CharacterFormat = format.Clone();
            }
        }

        protected override Entity CloneImpl()
        {
            var copy = (WTextRange)MemberwiseClone();
            copy.CharacterFormat = CharacterFormat.Clone();
            return copy;
        }
    }
}
