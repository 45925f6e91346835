/*
 * Text formats: none, plain text or HTML.
 */
namespace AlfaCore
{
    public enum TextFormat {
        None, 
        PlainText, 
        HTML 
    }
}
