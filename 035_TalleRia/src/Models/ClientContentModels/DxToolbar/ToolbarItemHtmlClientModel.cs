/*
 * Toolbar item made of raw Html instead of a widget, so Widget returns null. ClickedEventName is
 * meant to hold one of the two constants.
 */
namespace TalleRia.Models.ClientContentModels.DxToolbar
{
    public class ToolbarItemHtmlClientModel : ToolbarItemBaseClientModel
    {
        public const string ClickedEventName_DesignInfo_Show = "DesignInfo_Show";
        public const string ClickedEventName_Action = "Action";

        public string Html { get; set; }

        public override string Widget => null;

        public string ClickedEventName { get; set; }

        public string Id { get; set; }
    }
}
