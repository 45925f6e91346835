/*
 * Provides two measure editors that build an evaluation grid through VMMeasureManager and write
 * the edited grid back on a confirmed close. VMOBJ_Measures_Editor works on a single object. The
 * Target and Rated globals switch on its plan and fact columns, and its measure types come from a
 * selection in the activating view or, failing that, from the object's MeasureTypes.
 * VM_FactMeasures_Editor starts from a measure category or type, shows only editable fact columns
 * and saves with an empty owner reference. In both, OnEnterView must run first, because it creates
 * the manager that the other handlers use.
 */
using System;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;
using System.Net;

namespace ITPlanSolution
{
    /// <summary>
    /// EditorHandler class VMOBJ_Measures_Editor
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class VMOBJ_Measures_Editor : AlfaExecutable
    {
        /// <summary>
        /// Created anew on each OnEnterView and configured further by OnGetMeasures.
        /// </summary>
        VMMeasureManager mngr;
        public VMOBJ_Measures_Editor()
            : base()
        {
        }
        #region Event Handlers
        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                mngr = new VMMeasureManager(Cntx);
                // The caption uses the translated caption of the edited object's class; an unknown
                // class leaves the caption unchanged.
                AlfaClass masterClass = Cntx.FindClassById(aView.BaseReference.ClassId);
                if (masterClass != null)
                    aView.Caption = string.Format(SolTr.Translate("Measures for {0}"), Tr.TranslateMM(masterClass.Caption));
                aView.CheckUniqueKey = false;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetPresentationData event handler method 
        /// </summary>
        /// <param name="anObject">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetMeasures(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A missing global counts as false, so these columns are switched on only when the
                // view passes the flag; otherwise the manager's settings from construction apply.
                if (anObject.Globals["Target"] != null && (bool)anObject.Globals["Target"])
                {
                    mngr.ShowPlan = true;
                    mngr.EditPlan = true;
                }
                if (anObject.Globals["Rated"] != null && (bool)anObject.Globals["Rated"])
                {
                    mngr.ShowFact = true;
                    mngr.EditFact = true;
                }
                AlfaRefArray measureRefs = new AlfaRefArray();
                // Reaches through the activating view to the selection of its first data set; any
                // failure along that chain is swallowed and leaves the list empty.
                try
                {
                    measureRefs = ((AlfaPresentationObject)((AlfaPresentationObject)anObject.View).Activator).View.GetFirstDataSet().Selection;
                }
                catch (Exception)
                {
                }
                // With no selection, the measures fall back to the MeasureTypes list of the edited
                // object.
                if (measureRefs.Count == 0)
                    measureRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "MeasureTypes");
                anObject.DataSet = mngr.CreateMeasuresDataSet(anObject.BaseReference, measureRefs);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public virtual string OnGetHeader(IAlfaView aView)
        {
            try
            {
                // Example: an object named Alpha whose class caption is Server gets the title
                // "Measures for Server: Alpha" (after translation), with its trimmed Description
                // below.
                string objRef = Cntx.GetStrValue(aView.BaseReference, "Name");
                string comm = Cntx.GetStrValue(aView.BaseReference, "Description").Trim();
                AlfaClass masterClass = Cntx.FindClassById(aView.BaseReference.ClassId);
                if (masterClass != null)
                    objRef = Tr.TranslateMM(masterClass.Caption) + ": " + objRef;

                objRef = string.Format(SolTr.Translate("Measures for {0}"), objRef);

                return GetHeaderHtml(objRef, comm);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                return "None";
            }
        }

        /// <summary>
        /// [EditorHandler] OnExitView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="bRes"> operation result</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled close saves nothing.
            if (!bRes)
                return;
            try
            {
                AlfaDataSet tableDs = null;

                AlfaControl ctrl = (AlfaControl)aView.FindControl("EvaluationTable");
                if (ctrl == null)
                    return;
                // The grid's data set is reached through the control's presentation object; a
                // missing control or an empty grid leaves nothing to save.
                tableDs = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)ctrl.PresentationObject).DataSet;
                if (AlfaDataSet.IsNullOrEmpty(tableDs))
                    return;

                // The edited object is passed as the owner, while the fact editor below saves with
                // an empty reference.
                mngr.UpdateEvaluation(aView.BaseReference, tableDs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the header page: the title in bold in the subcaption style and, when the
        /// description is not empty, a blank line and then the description in the same style at
        /// size 8; both texts are HTML-encoded.
        /// </summary>
        protected virtual string GetHeaderHtml(string anImage, string aDescr)
        {

            TextAttributes headerTextAttr = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
            headerTextAttr.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;

            string headerHtml = "<html>";
            headerHtml += "<body>\r\n";
            headerHtml += "<div style=\"width:100%;height:100%;overflow:auto;\">\r\n";

            headerHtml += "<p style=\"" + headerTextAttr.ToHtmlStyleString() + "\">";
            headerHtml += "<b>" + WebUtility.HtmlEncode(anImage) + "</b>\r\n";

            if (aDescr != "")
            {
                headerHtml += "<br/><br/>\r\n";
                headerTextAttr.Size = 8;
                headerHtml += "<span style=\"" + headerTextAttr.ToHtmlStyleString() + "\">";
                headerHtml += WebUtility.HtmlEncode(aDescr) + "\r\n";
                headerHtml += "</span>\r\n";
            }
            headerHtml += "</p>\r\n";

            headerHtml += "</div></body></html>";
            return headerHtml;
        }

        #endregion Event Handlers
    }

    /// <summary>
    /// Fact-only measure editor opened on a measure category or a measure type rather than on an
    /// evaluated object.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class VM_FactMeasures_Editor : AlfaExecutable
    {
        VMMeasureManager mngr;
        /// <summary>
        /// Class name captured in OnEnterView; it decides how OnGetMeasures picks the measure
        /// types, and any other class leaves both the caption and the data set unset.
        /// </summary>
        string baseClassName = "";
        public VM_FactMeasures_Editor()
            : base()
        {
        }
        #region Event Handlers
        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                mngr = new VMMeasureManager(Cntx);
                // Plan columns are hidden and read-only, and fact columns are shown and editable,
                // whatever the view's globals say.
                mngr.ShowPlan = false;
                mngr.EditPlan = false;
                
                mngr.ShowFact = true;
                mngr.EditFact = true;

                aView.CheckUniqueKey = false;

                baseClassName = Cntx.GetClassName(aView.BaseReference);
                switch (baseClassName)
                {
                    case "VMMeasureCategory":
                        aView.Caption = string.Format(SolTr.Translate("Measures for {0}"), Cntx.GetStrValue(aView.BaseReference, "Name"));
                        break;
                    case "VMMeasureType":
                        aView.Caption = string.Format(SolTr.Translate("Measures for {0}"), Cntx.GetStrValue(aView.BaseReference, "Name"));
                        break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetPresentationData event handler method 
        /// </summary>
        /// <param name="anObject">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetMeasures(AlfaPresentationDataSet anObject)
        {
            try
            {
                switch (baseClassName)
                {
                    case "VMMeasureCategory":
                        // For a category, every category reached backwards through Parent links is
                        // collected, and then all measure types whose Category contains any of
                        // them are loaded; the variable parents is reused to hold those types. The
                        // filter puts the collected references into one quoted, comma-separated
                        // string.
                        AlfaRefArray parents = Cntx.GetAllObjectsRecursiveBack(anObject.BaseReference, "Parent");
                        AlfaSql sql = new AlfaSql("VMMeasureType", "");
                        sql.Where = "Category CONTAINSOR '" + parents.ToCommaString() + "'";
                        parents = Cntx.GetDataSet(sql).GetRowsReferences();
                        // An empty reference is passed as the owner because this view is not tied
                        // to one evaluated object.
                        anObject.DataSet = mngr.CreateMeasuresDataSet(AlfaReference.Empty, parents);
                        break;
                    case "VMMeasureType":
                        // A measure type edits only itself.
                        AlfaRefArray measureRefs = new AlfaRefArray(anObject.BaseReference);
                        anObject.DataSet = mngr.CreateMeasuresDataSet(AlfaReference.Empty, measureRefs);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public virtual string OnGetHeader(IAlfaView aView)
        {
            try
            {
                // Same header as the object editor, but the title is the class caption and the
                // name without the "Measures for" prefix.
                string objRef = Cntx.GetStrValue(aView.BaseReference, "Name");
                string comm = Cntx.GetStrValue(aView.BaseReference, "Description").Trim();
                AlfaClass masterClass = Cntx.FindClassById(aView.BaseReference.ClassId);
                if (masterClass != null)
                    objRef = Tr.TranslateMM(masterClass.Caption) + ": " + objRef;
          
                return GetHeaderHtml(objRef, comm);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                return "None";
            }
        }

        /// <summary>
        /// [EditorHandler] OnExitView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="bRes"> operation result</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;
            try
            {
                AlfaDataSet tableDs = null;

                AlfaControl ctrl = (AlfaControl)aView.FindControl("EvaluationTable");
                if (ctrl == null)
                    return;
                tableDs = ((PageableDataSetBasedPO)(AlfaPresentationDataSet)ctrl.PresentationObject).DataSet;
                if (AlfaDataSet.IsNullOrEmpty(tableDs))
                    return;

                // Saved with an empty owner reference, matching how the grid was built.
                mngr.UpdateEvaluation(AlfaReference.Empty, tableDs);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        protected virtual string GetHeaderHtml(string anImage, string aDescr)
        {

            TextAttributes headerTextAttr = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
            headerTextAttr.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;

            string headerHtml = "<html>";
            headerHtml += "<body>\r\n";
            headerHtml += "<div style=\"width:100%;height:100%;overflow:auto;\">\r\n";

            headerHtml += "<p style=\"" + headerTextAttr.ToHtmlStyleString() + "\">";
            headerHtml += "<b>" + WebUtility.HtmlEncode(anImage) + "</b>\r\n";

            if (aDescr != "")
            {
                headerHtml += "<br/><br/>\r\n";
                headerTextAttr.Size = 8;
                headerHtml += "<span style=\"" + headerTextAttr.ToHtmlStyleString() + "\">";
                headerHtml += WebUtility.HtmlEncode(aDescr) + "\r\n";
                headerHtml += "</span>\r\n";
            }
            headerHtml += "</p>\r\n";

            headerHtml += "</div></body></html>";
            return headerHtml;
        }

        #endregion Event Handlers
    }
}
