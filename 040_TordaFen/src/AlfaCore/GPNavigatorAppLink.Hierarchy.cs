namespace AlfaCore
{
    public partial class GPNavigatorAppLink
    {
        /// <summary>
        /// Depth in the navigator: an application link stands directly in the navigator (see
        /// GPNavigator.AddAppLink), so it is always a top entry.
        /// </summary>
        public int Level
        {
            get { return 0; }
        }

        /// <summary>
        /// The id of the link (it has no ancestors among the navigator items), usable in html
        /// element ids like GPNavigatorItem.GetHierarchyString.
        /// </summary>
        public string GetHierarchyString()
        {
            return Id;
        }

        /// <summary>
        /// The id of the html element that renders the link.
        /// </summary>
        public string GetElementId()
        {
            return "navitem" + GetHierarchyString();
        }
    }
}
