/*
 * Declares completion callbacks for two HTML control types, each receiving the control.
 */
namespace BellaTra
{
    public delegate void AlfaHtmlControlCompleteHandler(AlfaHtmlControl aCtrl);

    public delegate void AlfaHtmlControlCompleteHandlerEX(AlfaHtmlControlEX aCtrl);
}
