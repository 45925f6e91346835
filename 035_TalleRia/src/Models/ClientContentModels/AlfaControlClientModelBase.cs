namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// Common fields of every control the server sends; the client dispatches on Type.
    /// </summary>
    public abstract class AlfaControlClientModelBase
    {
        /// <summary>
        /// Preferred way to find the host element, ahead of ContainerCssSelector.
        /// </summary>
        public string? ContainerId { get; set; }

        // ! use this only as fallback because in many controls it contains an array of
        // selectors so is not a valid css selector itself but itssplit on the client js code.
        public string? ContainerCssSelector { get; set; }

        /// <summary>
        /// Each subclass sets this in its constructor, and the client dispatches on it, so renaming
        /// a value breaks rendering.
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Nullable, so an unset value is left for the client to decide.
        /// </summary>
        public bool? Submit { get; set; }

        /// <summary>
        /// Not nullable, so it is always sent and defaults to false.
        /// </summary>
        public bool Mandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible.
        /// </summary>
        public bool? Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a presentation object is disabled.
        /// </summary>
        public bool? Disabled { get; set; }

        /// <summary>
        /// Gets or sets the events owner ID.
        /// used with the help of ui-area-view.js
        /// </summary>
        public string? EventsOwnerId { get; set; }

        /// <summary>
        /// Gets or sets the parent container id (refers to a presentation container, a view or an area)
        /// This used to update the presentation object title (etc) when things in that parent container happens (branch selected, refresh presentation object).
        /// </summary>
        public string? ParentContainerId { get; set; }

        /// <summary>
        /// If used contains the id of the the html button element that what created this
        /// (for example toolbar command, current tree node (in case of explorer), content area item itemdot context menu)
        /// could be used for returning a smaller set of parameters for a server event the same way that when the client request a type of event from server has.
        /// </summary>
        public string? EventsButtonId { get; set; }

        /// <summary>
        /// Free-form extra argument for the control.
        /// </summary>
        public string? Arg { get; set; }

    }




}
