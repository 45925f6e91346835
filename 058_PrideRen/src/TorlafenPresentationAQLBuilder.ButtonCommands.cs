using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;
using PrideRen.NextGen;

namespace PrideRen
{
    public partial class AlfaPresentationAQLBuilder
    {
        /// <summary>
        /// Opens the dialog editor anEditorName (button aBtnName) for a builder command: the
        /// current event is kept as a pending event and stopped, so that the dialog opens first
        /// and the command goes on through the pending event when the dialog returns.
        /// </summary>
        private void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName)
        {
            ev.PendingEvent = new PresentationEvent(ev);
            ev.Stop = true;
            CreateEditEvent(ModelSource, ev.PendingEvent, aBtnName, anEditorName, true);
        }

        /// <summary>
        /// Class navigation button: turns the event into the designer event that opens the class
        /// navigator view "ClassNavigatorView" for the button's class (inferred from the web app's
        /// OpenClassNavigator, which opens Design_CustomizeClassNavigator=ClassNavigatorView for it).
        /// </summary>
        private void OpenClassNavigator(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.Design_CustomizeClassNavigator;
            ev.Arg = "ClassNavigatorView";
        }

        /// <summary>
        /// Class documentation button: opens the meta-model help page of the button's class,
        /// MetaModel_Help/MetaModel_&lt;class&gt;.html under the help path, in a new tab (inferred from
        /// the web app's OpenClassDocumentation and the Navigate_ExternalUrl handling).
        /// </summary>
        private void OpenClassDocumentation(PresentationEvent ev)
        {
            string className = ev.ActionInfo.Button.ClassName;
            string strUrl = System.IO.Path.Combine(AlfaHelpManager.GetHelpPath(ModelSource, true), "MetaModel_Help\\MetaModel_" + className + ".html").Replace("\\", "/");
            ev.Arg = strUrl;
            ev.SubType = ButtonOperation.NavigateToExternalUrl;
            ev.NavigationTarget = NavigationTargetOptions.NewTab;
            ev.ResponseParts.Add(NavigateUrlModelFactory.Create(null, ev.NavigationTarget, strUrl, NavigateUrlModel.NavigationUrlNature.Normal));
        }
    }
}
