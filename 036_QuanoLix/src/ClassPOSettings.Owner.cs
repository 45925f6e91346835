namespace QuanoLix
{
    public partial class ClassPOSettings
    {
        private string ownerType = "";
        private string ownerName = "";

        /// <summary>
        /// The kind of owner (report, view ...) the settings were made for, as the button settings
        /// have it; "" (never null) for settings that apply to every owner.
        /// </summary>
        public string OwnerType
        {
            get { return ownerType; }
            set { ownerType = value ?? ""; }
        }

        /// <summary>
        /// The name of the owner the settings were made for; "" (never null) for settings that
        /// apply to every owner.
        /// </summary>
        public string OwnerName
        {
            get { return ownerName; }
            set { ownerName = value ?? ""; }
        }
    }
}
