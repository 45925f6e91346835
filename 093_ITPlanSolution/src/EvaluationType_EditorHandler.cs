/*
 * Backs the EvaluationType editor. It lists icon groups from the ALFA_GUIDEF rows of type
 * IconGroupDef, lists grouped widgets for the GroupWidgetName field, and builds the icon
 * visualization data set for the selected IconGroup. That data set is cached in dsVis along with
 * its group name in currIconGroup, so it is rebuilt only when the group changes. On exit the
 * cached set is written as text into Icons, or Icons is cleared when no group is chosen, and
 * EvaluationManager is then reset.
 */
using System;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Widgets;
using PrideRen;

namespace ITPlanSolution
{
    ///<summary>
    ///EditorHandler for the EvaluationType class
    ///<summary>
    ///</summary>

    [AlfaClass("EditorHandler")]
    public class EvaluationType_EditorHandler : AlfaExecutable
    {
		/// <summary>
		/// Filled by OnGetVisualization and serialized by OnExitView. It stays null until a
		/// non-empty group has been shown, and an empty group sets it back to null.
		/// </summary>
		private AlfaDataSet dsVis = null;
        private string currIconGroup = "";

		//<summary>EvaluationType_EditorHandler constructor</summary>
        public EvaluationType_EditorHandler()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public virtual void OnGetVisualization(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared first, so an empty group or an exception leaves the
                // presentation with no data.
                anObject.DataSet = null;
                string grpName = Cntx.GetStrValue(anObject.BaseReference, "IconGroup");
                if (grpName == "")
                {
                    dsVis = null;
                    currIconGroup = "";
                    return;
                }

                // Example: switching IconGroup from A to B rebuilds dsVis and stores B, while a
                // later refresh on B reuses the same instance without reading the reference again.
                if(grpName != currIconGroup)
                {
                    EvaluationType et = new EvaluationType();
                    et.ReadFromReference(Cntx, anObject.BaseReference);
                    dsVis = ((IndicatorVisualization)et).GetIconDataSet(Cntx.ModelSource, grpName);
                    currIconGroup = grpName;
                }
                 anObject.DataSet = dsVis;
            }

            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetIconGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql sql = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
                sql.Where = "TYPE ='IconGroupDef'"; 
                AlfaDataSet dsGrp = Cntx.GetDataSet(sql);
                // The inserted first row gives the list an empty choice, which matches the empty
                // IconGroup case handled in the other methods.
                dsGrp.InsertRow(0);
                string currGrp = Cntx.GetStrValue(aView.BaseReference, "IconGroup");
                dsGrp.Select(currGrp, true);

                aCtrl.DataSet = dsGrp;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetGroupVisualizationWidgets(IAlfaView aView, AlfaControl aCtrl)
        {
            var wdgs = from wdg in Cntx.ModelSource.ViewManager.GetWidgetsOfType(AlfaWidget.Types.Grouped, false)
                       select new { Name = wdg.Name, Hint = Tr.TranslateMM(wdg.Hint), Caption = Tr.TranslateMM(wdg.Caption) };
             var sortedWdgs = wdgs.OrderBy(n => n.Name);

            AlfaStrArray cols = new AlfaStrArray();
            cols.Add("Caption");
            cols.Add("Hint");
            cols.Add("Name");

            AlfaDataSet ds = new AlfaDataSet(cols);
            // The leading empty row gives an empty choice ahead of the widgets, which are added in
            // name order. A widget with an empty caption is shown under its name instead.
            ds.AddEmptyRow();
            foreach (var val in sortedWdgs)
            {
                AlfaDataSetRow row = ds.AddEmptyRow();
                row[0].Set(string.IsNullOrEmpty(val.Caption) ? val.Name : val.Caption);
                row[1].Set(val.Hint);
                row[2].Set(val.Name);
            }
            string wdgName = Cntx.GetStrValue(aView.BaseReference, "GroupWidgetName");
            // Selection is by row index from an exact Name match. A result of -1 means the stored
            // widget is not listed, so nothing is selected.
            int selRowIdx = ds.FindRowIndexByValue("Name", wdgName);
            if(selRowIdx != -1)
                ds.Select(selRowIdx, true);

            aCtrl.DataSet = ds;
        }


        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            // Nothing is written when the view already holds an error, for example one raised by
            // another handler during this exit.
            if (aView.ErrorState.IsError)
                return;

            try
            {
                string grpName = Cntx.GetStrValue(aView.BaseReference, "IconGroup");

                if (grpName != "")
                {
                    // If a group is set but dsVis was never built in this handler, Icons keeps its
                    // stored text. The reset below still runs.
                    if (dsVis != null)
                    {
                        string txt = IndicatorVisualization.GetIconDataSetText(dsVis);
                        Cntx.PutValue(aView.BaseReference, "Icons", txt);
                    }
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "Icons");
                }
                EvaluationManager.Reset(Cntx);
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}
