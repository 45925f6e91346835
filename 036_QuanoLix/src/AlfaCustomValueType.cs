/*
 * Custom-value data types with explicit numbers.
 */
namespace QuanoLix
{
    /// <summary>
    /// Özel değerlerin veri tipleri.
    /// </summary>
    public enum AlfaCustomValueType : byte
    {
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
        /// <summary>
        /// The numbering skips 4, 13 and 14 and jumps to 109 for the array kinds, so keep values as
        /// written.
        /// </summary>
        ReferenceArray = 109,
        StringArray = 110,
    }
}
