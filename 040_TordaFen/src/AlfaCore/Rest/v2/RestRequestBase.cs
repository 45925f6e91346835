namespace AlfaCore.Rest.v2
{
    /// <summary>
    /// Common part of the REST request bodies: the user, profile, mandate and data culture on whose
    /// behalf the call runs. Empty strings keep the caller's own login; a culture of 127 means that
    /// no culture is given and the current one stays.
    /// </summary>
    public class RestRequestBase
    {
        public const int NoCulture = 127;

        public string CurrentUser { get; set; } = "";

        public string CurrentProfile { get; set; } = "";

        public string CurrentMandate { get; set; } = "";

        public int CurrentCulture { get; set; } = NoCulture;
    }
}
