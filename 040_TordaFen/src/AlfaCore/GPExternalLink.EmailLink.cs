namespace AlfaCore
{
    public partial class GPExternalLink
    {
        private bool bEmailLink;
        private string email = "";

        /// <summary>
        /// True when the link sends a mail to Email instead of opening Url. Not written to nor
        /// read from the project's XML.
        /// </summary>
        public bool EmailLink
        {
            get { return bEmailLink; }
            set { bEmailLink = value; }
        }

        /// <summary>
        /// The mail address of an email link. Not written to nor read from the project's XML.
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value ?? ""; }
        }
    }
}
