namespace QuanoLix
{
    /// <summary>
    /// The create actions of the user item and user link of a diagram object provider: the
    /// actions named "User Item" and "User Link" among those the provider offers (null when it
    /// offers none of that name), as the workflow designers look them up for their buttons.
    /// </summary>
    public static class AlfaDiagramObjectProviderExtensions
    {
        public static AlfaDiagramObjectImageAction GetUserItemCreateAction(this IAlfaDiagramObjectProvider aProvider)
        {
            return FindCreateAction(aProvider, AlfaDiagramUserItem.Name);
        }

        public static AlfaDiagramObjectImageAction GetUserLinkCreateAction(this IAlfaDiagramObjectProvider aProvider)
        {
            return FindCreateAction(aProvider, AlfaDiagramUserLink.Name);
        }

        private static AlfaDiagramObjectImageAction FindCreateAction(IAlfaDiagramObjectProvider aProvider, string aName)
        {
            AlfaDiagramObjectActionArray actions = new AlfaDiagramObjectActionArray();
            aProvider.GetObjectCreateActions(ref actions);
            return actions.FindByName(aName) as AlfaDiagramObjectImageAction;
        }
    }
}
