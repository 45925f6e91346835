namespace AlfaCore
{
    /// <summary>
    /// Culture ids with a special meaning for data cultures. All is the invariant culture id
    /// (127): a view or control in it shows the values of every culture, not of one language.
    /// </summary>
    public enum AlfaCulture
    {
        All = 127
    }
}
