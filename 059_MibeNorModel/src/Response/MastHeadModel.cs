namespace MibeNor.Model.Response
{
    /// <summary>
    /// Items is typed as the base class, so menus, buttons and other item kinds share one array.
    /// </summary>
    public class MastHeadModel : ResponseModelPart
    {
        // IsReducedHeight: in this case the header height is minimised.
        public bool IsReducedHeight { get; set; }

        // Items: the items we want to show in the masthead.
        public MastheadItemBase[] Items { get; set; }

        // MainToolbarActionEventName: the event to be generated when the toolbar menu is clicked
        public string MainToolbarActionEventName { get; set; }
    }
}
