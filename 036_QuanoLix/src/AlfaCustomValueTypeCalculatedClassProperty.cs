namespace QuanoLix
{
    /// <summary>
    /// Hesaplanan sınıf özellikleri için kullanılabilen veri tipleri.
    /// </summary>
    public enum AlfaCustomValueTypeCalculatedClassProperty : byte
    {
        /// <summary>
        /// Uses the same numbers as AlfaCustomValueType, without ReferenceArray, so a value can be
        /// cast between the two.
        /// </summary>
        Boolean = 1,
        Date = 2,
        DateTime = 3,
        Integer = 5,
        Picture = 6,
        Real = 7,
        Reference = 8,
        String = 9,
        Text = 10,
        Time = 11,
        Url = 12,
        Email = 15,
        StringArray = 110
    }
}
