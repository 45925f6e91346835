namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Field names of the ARIS REST answers (models, objects, attributes) the data getter reads.
    /// </summary>
    public static class BriritorARISConstants
    {
        public const string _Guid = "guid";
        public const string _Apiname = "apiname";
        public const string _Value = "value";
        public const string _attributes = "attributes";
        public const string _modelobjects = "modelobjects";
        public const string _ParentGroup = "parentgroup";
        /// <summary>The ARIS attribute "Last change" of an item.</summary>
        public const string _ATLastChng2 = "AT_LAST_CHNG_2";
    }
}
