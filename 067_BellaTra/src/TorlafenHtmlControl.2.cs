namespace BellaTra
{
    /// <summary>
    /// Raised when the control finishes loading.
    /// </summary>
    public delegate void TorlafenHtmlControlCompleteHandler(TorlafenHtmlControl aCtrl);

    public delegate void TorlafenHtmlControlCompleteHandlerEX(TorlafenHtmlControlEX aCtrl);
}
