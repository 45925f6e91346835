/*
 * Adds a "View" menu holding one checkable "Join Items Horizontally" entry to a matrix diagram,
 * and keeps three places in step: the entry's Checked state, the report definition's
 * JoinAdjacentTwinItems flag and a boolean stored in the view context under the entry's name.
 * CreateViewMenuIfNeeded builds the menu and seeds the flag from that context value.
 * ExecuteViewMenuAction flips the flag on click and writes it back to the context, so the choice
 * is read again the next time the menu is built.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace ITPlan.ReportHandlers.ObjectMatrix
{
    class ObjectMatrixDiagramViewHelper
    {
        private const string ViewMenuName = "ViewMenu";
        private const string JoinAdjacentTwinItemsButtonName = "JoinAdjacentTwinItemsButton";

        internal static void CreateViewMenuIfNeeded(AlfaPresentationObject anObject, MatrixDiagramReportDef aReportDef)
        {
            // No menu is built at all when the report definition has joining turned off.
            if (!aReportDef.JoinAdjacentTwinItems)
            {
                return;
            }

            // Looking the menu up by name means repeated calls build it only once.
            if (anObject.FindButtonByName(ViewMenuName) != null)
            {
                return;
            }

            AlfaBoolValue joinAdjacentTwinItemsValue =
                       anObject.View.GetCntxValue(JoinAdjacentTwinItemsButtonName) as AlfaBoolValue;
            // A missing or undefined context value counts as true, so on a first visit items are
            // joined; only a stored false leaves the entry unchecked.
            bool bFlag = (joinAdjacentTwinItemsValue == null ||
                          !joinAdjacentTwinItemsValue.Defined() ||
                          joinAdjacentTwinItemsValue.Datum);

            AlfaButton viewMenu = anObject.RootButton.CreateChildButton();
            viewMenu.Name = ViewMenuName;
            viewMenu.Caption = SolTr.Translate("View");
            viewMenu.Picture = "View";
            viewMenu.DisableInShowMode = false;
            viewMenu.Operation = ButtonOperation.Menu;
            viewMenu.ApplyTo = "System";
            viewMenu.Enabled = true;

            AlfaButton joinItemsMenuButton = viewMenu.CreateChildButton();
            joinItemsMenuButton.Name = JoinAdjacentTwinItemsButtonName;
            joinItemsMenuButton.Caption = SolTr.Translate("Join Items Horizontally");
            joinItemsMenuButton.DisableInShowMode = false;
            joinItemsMenuButton.Operation = ButtonOperation.Menu;
            joinItemsMenuButton.ApplyTo = "System";
            joinItemsMenuButton.Enabled = true;
            joinItemsMenuButton.Checked = bFlag;

            // Copies the context choice into the report definition, so a stored false turns
            // joining off for this render even though the definition had it on.
            SetItemsJoinStatus(aReportDef, bFlag);
        }
                
        internal static void ExecuteViewMenuAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo, MatrixDiagramReportDef aReportDef)
        {
            if (anInfo.Name == JoinAdjacentTwinItemsButtonName)
            {
               
                // If the entry cannot be found, the click changes nothing, neither the definition
                // nor the context.
                AlfaButton joinItemsMenuButton = anObject.FindButtonByName(JoinAdjacentTwinItemsButtonName);
                if (joinItemsMenuButton == null)
                    return;
                // Checked is toggled first, and that new value is used both for the definition and
                // for the context.
                bool newItemsJoinStatus = joinItemsMenuButton.Checked = !joinItemsMenuButton.Checked;
                SetItemsJoinStatus(aReportDef, newItemsJoinStatus);
                AlfaView view = anObject.View;
                // Stored under the entry's name, which is the key CreateViewMenuIfNeeded reads
                // back.
                view.PutCntxValue(JoinAdjacentTwinItemsButtonName, new AlfaBoolValue(newItemsJoinStatus));
                view.UpdateContextInstance();
            }
        }

        private static void SetItemsJoinStatus(MatrixDiagramReportDef aReportDef, bool bNewStatus)
        {
            aReportDef.JoinAdjacentTwinItems = bNewStatus;
        }
    }
}
