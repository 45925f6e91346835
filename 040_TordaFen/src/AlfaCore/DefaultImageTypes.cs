namespace AlfaCore
{
    /// <summary>
    /// The built-in icon kinds a property may name as its DefaultIcon: a reference to its owner
    /// (OWNER) or to the current user's own object (ME), and a reference array of owners (OWNERS)
    /// or of owned objects (OWNED). The value stored in the property's XML is the constant's name.
    /// </summary>
    public static class DefaultImageTypes
    {
        public const string INT_BRIRITOR_IMAGETYPE_OWNER = "INT_BRIRITOR_IMAGETYPE_OWNER";
        public const string INT_BRIRITOR_IMAGETYPE_ME = "INT_BRIRITOR_IMAGETYPE_ME";
        public const string INT_BRIRITOR_IMAGETYPE_OWNERS = "INT_BRIRITOR_IMAGETYPE_OWNERS";
        public const string INT_BRIRITOR_IMAGETYPE_OWNED = "INT_BRIRITOR_IMAGETYPE_OWNED";
    }
}
