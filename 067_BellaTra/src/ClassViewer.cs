/*
 * Declares two event delegates: one passes a string, the other ClassViewerEventArgs.
 */
namespace BellaTra
{
    public delegate void ClassGtmlDocumentHandler(object sender, string aStr);

    public delegate void ClassViewerEventHandler(object sender, ClassViewerEventArgs e);
}
