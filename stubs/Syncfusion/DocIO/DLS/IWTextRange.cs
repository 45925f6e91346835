// Stand-in for Syncfusion DocIO's IWTextRange (not served by NuGet): only the members this product calls.
namespace Syncfusion.DocIO.DLS
{
    public interface IWTextRange : IEntity
    {
        string Text { get; set; }

        WCharacterFormat CharacterFormat { get; }

        WParagraph OwnerParagraph { get; }
    }
}
