namespace PrideRen
{
    public partial class AlfaPresentationObject
    {
        /// <summary>
        /// The first explorer among the object's parents (the one NavigateToExplorerNode moves);
        /// null when the object is not shown in an explorer.
        /// </summary>
        public AlfaPresentationExplorer GetParentExplorer()
        {
            PresentationObjectArray parents = new PresentationObjectArray();
            GetParentObjects(parents);
            for (int i = 0; i < parents.Count; i++)
            {
                if (parents[i] is AlfaPresentationExplorer)
                    return (AlfaPresentationExplorer)parents[i];
            }
            return null;
        }
    }
}
