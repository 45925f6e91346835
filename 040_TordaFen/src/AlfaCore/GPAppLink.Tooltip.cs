namespace AlfaCore
{
    public partial class GPAppLink
    {
        private string tooltip = "";

        /// <summary>
        /// Tooltip of the link. Not written to nor read from the project's XML.
        /// </summary>
        public string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value ?? ""; }
        }
    }
}
