namespace AlfaCore
{
    /// <summary>
    /// An application link shown in the personal info topic of a guide pages project (the user's
    /// personal page).
    /// </summary>
    public partial class GPPersonalInfoLink : GPAppLink
    {
        public GPPersonalInfoLink(GPProject aProject) : base(aProject)
        {
        }
    }
}
