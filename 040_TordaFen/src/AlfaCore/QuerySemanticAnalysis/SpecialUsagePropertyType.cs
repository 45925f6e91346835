namespace AlfaCore.QuerySemanticAnalysis
{
    /// <summary>
    /// The values have gaps, such as 4, 10 and 15, so they must stay as written when stored.
    /// </summary>
    public enum SpecialUsagePropertyType
    {
        None = 0,
        Stereotype = 1,
        Enumeration = 4 /* Attribute could be enum, ref, EnmRef */ ,
        ObjectName = 10,
        Boolean = 15
    }
}
