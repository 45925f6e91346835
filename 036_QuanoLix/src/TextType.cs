/*
 * Byte-backed text formats numbered 0 to 3, with Plain as the default.
 */
namespace QuanoLix
{
    #region TextType

    public enum TextType : byte
    {
        Plain = 0,
        Html = 1,
        Rtf = 2,
        Xml = 3
    }

    #endregion
}
