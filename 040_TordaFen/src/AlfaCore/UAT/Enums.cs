namespace AlfaCore.UAT
{
    /// <summary>
    /// None is the default value zero.
    /// </summary>
    public enum LicenseModels
    {
        None,
        Old,
        New
    }

    /// <summary>
    /// Stored as a byte, which holds at most 256 values.
    /// </summary>
    public enum ObjectTypes : byte
    {
        //ONLY Add new ones at the end on the list otherwise the IUser.Profile might break!
        Profile,
        Function,
        Report,
    }
}
