namespace QuanoLix
{
    using System;

    /// <summary>
    /// Byte-backed, so codes must stay within 0..255. Scalar types use 0..15 and array types start
    /// at 101.
    /// </summary>
    public enum AlfaValueType : byte
    {
        Unknown = 0,
        Boolean = 1,
        Date = 2,
        DateTime = 3,
        Bindata = 4,
        Integer = 5,
        Picture = 6,
        Real = 7,
        Reference = 8,
        String = 9,
        Text = 10, 
        Time = 11,
        Url = 12,
        RefImage = 13,
        POSIX = 14, 
        Email = 15, 
        /// <summary>
        /// The array codes are not a fixed offset from the scalar codes. DateArray 102 matches Date
        /// 2 plus 100, but TimeArray is 106 while Time is 11, so map them explicitly.
        /// </summary>
        ByteArray = 101,
        DateArray = 102,
        DateTimeArray = 103,
        BindataArray = 104,
        IntegerArray = 105,
        TimeArray = 106,
        PropertySet = 107,
        RealArray = 108,
        ReferenceArray = 109,
        StringArray = 110,
        UrlArray = 111,
        RefImageArray = 112, 
    }
}
