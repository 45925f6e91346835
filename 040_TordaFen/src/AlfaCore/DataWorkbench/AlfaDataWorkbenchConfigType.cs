namespace AlfaCore.DataWorkbench
{
    /// <summary>
    /// Kinds of column a data workbench configuration can show. The member names are the values
    /// of AlfaQueryProperty.Type ("Property", "GenericAttribute", "Indicator", "RoleType"), so
    /// callers compare against ToString() and a rename breaks stored configs.
    /// </summary>
    public enum AlfaDataWorkbenchConfigType
    {
        Property,
        GenericAttribute,
        Indicator,
        RoleType
    }
}
