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

        /// <summary>
        /// Fills in the login of the model source: its user, current profile, current mandate (by name;
        /// none when the user works in all mandates or none) and data culture, so that the call runs on
        /// behalf of the one who makes it.
        /// </summary>
        public void SetCurrentUserData(AlfaModelSource ms)
        {
            AlfaUser user = ms.User;
            if (user == null)
                return;
            CurrentUser = user.Name;
            CurrentProfile = user.CurrentProfile != null ? user.CurrentProfile.Name : "";
            AlfaMandate mandate = user.CurrentMandate >= 1 ? ms.MandateManager.GetMandateByID(user.CurrentMandate) : null;
            CurrentMandate = mandate != null ? mandate.Name : "";
            CurrentCulture = ms.DataCulture;
        }
    }
}
