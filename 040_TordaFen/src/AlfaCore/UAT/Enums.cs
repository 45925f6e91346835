namespace AlfaCore.UAT
{
    /// <summary>
    /// None is the default value zero.
    /// </summary>
    public enum LicenseModels
    {
        None,
        Old,
        New,
        /// New members: licence models that the evaluation tells apart and that none of the existing
        /// members means (new values, so that no evaluation or check matches them by accident).
        LicenseModelUsage = 3, LicenseModelEnvironment_Combined = 4, Planningit = 5, Briritor = 6,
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
