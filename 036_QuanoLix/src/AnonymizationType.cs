namespace QuanoLix
{
    /// <summary>
    /// Byte-backed; 0 (the default) leaves data unchanged.
    /// </summary>
    public enum AnonymizationType: byte
    {
        ToBeLeftUnchanged = 0,
        ToBeReplacedByKey = 1,
        ToBeNullified = 2,
        ToBeRandomized = 3,
        None = 4,
        UseId = 5,
        Random = 6,
        Delete = 7,
        Anonymize = 8,
        DoNotAnonymize = 9,
        refs = 10,
        empty = 11,
        RandomChars = 12,
        Portion = 13,
        NoAnonym = 14,
        All = 15,
    }
}
