/*
 * Contract for an object that supplies a start page and holds a source start page id.
 */
namespace AlfaCore
{
    public interface IGPCanGetPage
    {
        string SourceStartPageId { get; set; }
        GPStartPage GetStartPage();
    }
}
