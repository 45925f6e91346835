// Stand-in for Syncfusion DocIO's TextBodyPart (not served by NuGet): a detached run of paragraphs
// and tables, as read from or written into a bookmark.
namespace Syncfusion.DocIO.DLS
{
    public class TextBodyPart
    {
        private readonly WTextBody body;

        public TextBodyPart(IWordDocument document)
        {
            body = new WTextBody((WordDocument)document);
        }

        public EntityCollection BodyItems => body.ChildEntities;
    }
}
