namespace PrideRen
{
    /// <summary>
    /// Names of the common properties (and data-set columns) that CommonUtil reads and stamps on
    /// instances; each value is the property name after the "Name_" prefix of its constant.
    /// </summary>
    public static class CommonNames
    {
        public const string Name_CreatedByUser = "CreatedByUser";
        public const string Name_CreationDate = "CreationDate";
        public const string Name_Date = "Date";
        public const string Name_Description = "Description";
        public const string Name_LevelID = "LevelID";
        public const string Name_LevelIDNum = "LevelIDNum";
        public const string Name_Name = "Name";
        public const string Name_ObjectID = "ObjectID";
        public const string Name_ObjectState = "ObjectState";
        public const string Name_Status = "Status";
        public const string Name_Text = "Text";
        public const string Name_Type = "Type";
        public const string Name_UpdateDate = "UpdateDate";
        public const string Name_Version = "Version";
    }
}
