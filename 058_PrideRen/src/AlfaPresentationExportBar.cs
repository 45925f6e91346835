/*
 * Action bar that takes its export formats from ConsoleReportExport, delegates toolbar ownership
 * to its view and leaves out the collaboration button.
 */
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
	public class AlfaPresentationExportBar : AlfaPresentationActionBar
	{
        public AlfaPresentationExportBar(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            DelegatingToolbarOwner = aView;
            // A toolbar of its own is shown only when the control has no source.
            if (aControl.Source.IsEmptyOrNull())
                HasToolBar = true;
        }

		protected override void AddCollaborationButton() { }

        protected override AlfaStrArray GetExportFormatTypes()
        {
            return ConsoleReportExport.GetExportFormatTypes();
        }

        /// <summary>
        /// Visible when the control has a toolbar owner and either no presentation object or one
        /// whose web export rendering is not None.
        /// </summary>
        public static bool IsExportBarVisible(AlfaControl aControl)
        {
            return aControl.ToolBarOwner != null && (aControl.PresentationObject == null || aControl.PresentationObject.RenderForWebExport != WebExportRenderingOptions.None);
        }
    }
}
