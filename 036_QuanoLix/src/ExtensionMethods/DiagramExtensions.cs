namespace QuanoLix.ExtensionMethods;

/// <summary>
/// Diagram ile ilgili extension metotlar
/// </summary>
public static class DiagramExtensions
{
    /// <summary>
    /// DiagramItemOperations değerinde yer alan <paramref name="aFlag"/> var mı?
    /// </summary>
    public static bool Check(this DiagramItemOperations thisObj, DiagramItemOperations aFlag) => (thisObj & aFlag) != 0;

    /// <summary>
    /// DiagramItemOperations değerinde yer alan <paramref name="aFlag"/> değerini değiştir-ekle.
    /// </summary>
    public static DiagramItemOperations Set(this DiagramItemOperations thisObj, DiagramItemOperations aFlag,
        bool bValue)
    {
        // Returns a new value; the value passed in is not changed.
        DiagramItemOperations objTemp = thisObj;

        // True adds the flag bits, false removes them; other bits stay as they are.
        if (bValue)
            objTemp |= aFlag;
        else
            objTemp &= ~aFlag;

        return objTemp;
    }
}
