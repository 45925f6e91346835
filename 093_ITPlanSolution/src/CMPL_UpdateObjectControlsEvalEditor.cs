/*
 * Drives an editor view that evaluates one compliance control against one object as a step in a
 * sequence. OnEnterView creates the managers and calls InitHeader. InitHeader reads the evaluated
 * control ("Aspect") and object ("Object") from the view's base object, publishes both as global
 * variables, and builds the header texts from the "CMPL_Steps" global list. OnGetHeader later
 * turns those texts into HTML. The document grids are shown on entry and then hidden again in
 * OnInitComplete when they have no rows. OnGetIndicatorValue fills the value combo, and OnExitView
 * writes the chosen value back through evalMan, so both depend on OnEnterView having run first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CMPL_UpdateObjectControlsEvalEditor : AlfaExecutable
    {
        /// <summary>
        /// Created in OnEnterView from the context through SolutionFactory.
        /// </summary>
        protected ComplianceManager cmplMan;

        /// <summary>
        /// Created in OnEnterView and used by OnGetIndicatorValue and OnExitView; until then it is
        /// null, and their calls fail into the view's error state.
        /// </summary>
        protected ComplianceEvaluationManager evalMan;
        /// <summary>
        /// InitHeader fills this and the two step fields, and OnGetHeader reads all three.
        /// InitHeader swallows its exceptions, so a field whose assignment was not reached keeps
        /// its previous value, which is empty at first.
        /// </summary>
        protected string baseObjectImage = "";
        protected string stepInfo = "";
        protected string stepDescription = "";

        /// <summary>
        /// Replaced in InitHeader by the "CMPL_Steps" global array; its order gives the step number
        /// and its Count gives the total.
        /// </summary>
        protected AlfaRefArray steps = new AlfaRefArray();

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                cmplMan = SolutionFactory.CreateComplianceManager(this.Cntx);
                evalMan = new ComplianceEvaluationManager(this.Cntx);
                evalMan.ManagerCompliance = true;
                InitHeader(aView);
                CheckDataSetsVisibility(aView, true);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
        /// <summary>
        /// Showing a control always shows its page too. Hiding a control hides the page only when
        /// that page holds one control or none, so a page shared with other controls stays visible.
        /// </summary>
        void SetControlVisible(AlfaControl aControl, bool bVisible)
        {
            aControl.Visible = bVisible;
            AlfaControl pageCtrl = aControl.GetPageFromControl();
            if (pageCtrl != null)
                if (bVisible)
                    pageCtrl.Visible = true;                
                else if (pageCtrl.Controls.Count <= 1)
                    pageCtrl.Visible = false;

        }

        /// <summary>
        /// Looks through all view controls for those bound to either document source. With bEnable
        /// true, every match is made visible. With false, a match is hidden only when its
        /// presentation object is a data set with no data set or zero rows; other presentation
        /// types keep their state. For example, if the object grid has rows and the control grid
        /// has none, only the control grid and its single-control page are hidden.
        /// </summary>
        private void CheckDataSetsVisibility(IAlfaView aView, bool bEnable)
        {

            // Comma-separated list of the two sources; its Count of 2 is the limit for the early
            // exit below.
            AlfaStrArray ctrlsStr = new AlfaStrArray("CMPL_EvalObjectDocuments,CMPL_EvalControlDocuments", ",");
            int found = 0;
            AlfaControlArray ctrls = (aView as AlfaView).GetAllControls();


            for (int i = 0; i < ctrls.Count; i++)
            {
                AlfaControl ctrl = ctrls[i];
                if (string.IsNullOrEmpty(ctrl.Source) || !ctrlsStr.Contains(ctrl.Source))
                    continue;

                found++;

                if (bEnable)
                {
                    SetControlVisible(ctrl, true);
                }
                else
                {
                    AlfaPresentationDataSet ds = ctrl.PresentationObject as AlfaPresentationDataSet;
                    if (ds != null)

                        if (ds.DataSet == null || ds.DataSet.Count == 0)
                            SetControlVisible(ctrl, false);
                }

                // Stops after as many matches as there are names. If the same source is bound to
                // two controls, those two use up the count and a control bound to the other source
                // is never reached.
                if (found >= ctrlsStr.Count)
                    break;

            }
        }

        /// <summary>
        /// Second pass after initialisation: OnEnterView made the document grids visible, and now
        /// those whose data came back empty are hidden.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public virtual void OnInitComplete(IAlfaView aView)
        {
            try
            {
                CheckDataSetsVisibility(aView, false);

            }
            catch (Exception e)
            {

                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Any exception here is caught and dropped, so the view still opens with partly filled
        /// header texts.
        /// </summary>
        protected virtual void InitHeader(IAlfaView aView)
        {
            try
            {
                AlfaReference evalControlRef = Cntx.GetRefValue(aView.BaseReference, "Aspect");

                string currStepName = GetObjectImage(evalControlRef);
                ComplianceManager.AddGlobalVar(Cntx, "CMPL_EvalControl", evalControlRef);
                steps = (AlfaRefArray)ComplianceManager.GetGlobalVar(Cntx, "CMPL_Steps");
                AlfaReference evalObjectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                baseObjectImage = GetObjectImage(evalObjectRef);
                ComplianceManager.AddGlobalVar(Cntx, "CMPL_EvalObject", evalObjectRef);
                string controlCaption = CommonUtil.GetClassTrCaption(Cntx, "ComplianceControl");
                // IndexOf is zero-based, so it gets one added. For example, a control at index 2
                // of a five-entry list gives "3 of 5"; a control missing from the list gives step
                // 0.
                int stepNumber = steps.IndexOf(evalControlRef) + 1;

                stepInfo = string.Format(SolTr.Translate("{0} {1} of {2} : '{3}'"), 
                controlCaption, stepNumber, steps.Count, currStepName);

                stepDescription = Cntx.GetStrValue(evalControlRef, "Description");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores a value only when the view is confirmed (bRes true) and the combo has a
        /// selection; it uses the first selected row's column 0 as the stored string.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (bRes)
                {
                    IAlfaControl cmbValue = aView.FindControl("cmbValue");
                    if (cmbValue != null)
                    {
                        AlfaIntArray selIndexes = cmbValue.DataSet.SelectedIndexes;
                        if (selIndexes.Count > 0)
                        {
                            int row = selIndexes[0];
                            string sVal = cmbValue.DataSet[row].GetString(0, false);
                            evalMan.PutComplianceIndicatorValue(aView.BaseReference, sVal);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the combo's list of allowed indicator values for the base object and preselects
        /// the row matching the stored "SemanticValue" string.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIndicatorValue(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = evalMan.CreateComplianceIndicatorValueDataSet(aView.BaseReference);


                string val = Cntx.GetStrValue(aView.BaseReference, "SemanticValue", false);

                aCtrl.DataSet.Select(val, true);


            }
            catch (Exception e)
            {

                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Builds a small HTML page with three lines: the object image in the caption colour, the
        /// step text in the wizard step font, and the control description in the wizard comments
        /// font. Each text is HTML-encoded. On failure the error goes to the view and the literal
        /// "Error" is returned; the memory stream is closed in every case.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public virtual string OnGetHeader(AlfaView aView)
        {
            MemoryStream mstr = new MemoryStream(1024);
            try
            {
                StreamWriter sw = new StreamWriter(mstr, Encoding.UTF8);
                sw.WriteLine("<html>");
                string bodyHeader = "<body>";
                sw.WriteLine(bodyHeader);
                sw.WriteLine(@"<head>");
                sw.WriteLine(@"</head>");
                TextAttributes txtAttr = new TextAttributes(this.Cntx.ModelSource.GuiScheme.AppFont);
                txtAttr.Color = this.Cntx.ModelSource.GuiScheme.ViewCaptionFontColor;
                sw.WriteLine("<span style=\"" + txtAttr.ToHtmlStyleString() + "\">");
                sw.WriteLine(WebUtility.HtmlEncode(baseObjectImage));
                sw.WriteLine("</span>");
                sw.WriteLine("<br/>");

                sw.WriteLine("<span style=\"" + Cntx.ModelSource.GuiScheme.WizardStepFont.ToHtmlStyleString() + "\">");
                sw.WriteLine(WebUtility.HtmlEncode(stepInfo));
                sw.WriteLine("</span>");
                sw.WriteLine("<br/>");

                sw.WriteLine("<span style=\"" + Cntx.ModelSource.GuiScheme.WizardCommentsFont.ToHtmlStyleString() + "\">");
                sw.WriteLine(WebUtility.HtmlEncode(stepDescription));
                sw.WriteLine("</span>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                // Pushes the writer's buffered text into the memory stream; without it the reader
                // could get an incomplete page.
                sw.Flush();
                // Rewinds the stream so ReadToEnd starts at the first written byte rather than at
                // the end.
                mstr.Position = 0;
                StreamReader sh = new StreamReader(mstr, Encoding.UTF8);


                return sh.ReadToEnd();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
                return "Error";
            }
            finally
            {

                mstr.Close();
            }
        }

        /// <summary>
        /// Produces a display text for any object from its class's format string. The first entry
        /// of the parsed format is used as the field list for a one-row data set, and the second
        /// entry, if present, is translated and used as the pattern. When the format yields no
        /// entries or the data set has no row, the object's "Name" is returned instead.
        /// </summary>
        protected string GetObjectImage(AlfaReference aRef)
        {
            string className = Cntx.GetClassName(aRef);
            string format = Cntx.ModelSource.Solution.GetClassFormatString(className);
            // Classes without their own format fall back to showing ID and Name.
            if (format == "")
                format = "ID,Name\r\n{ID}\t{Name}";

            AlfaStrArray strs = new AlfaStrArray();
            strs.Set(format);
            if (strs.Count == 0)
            {
                return Cntx.GetStrValue(aRef, "Name");
            }
            AlfaRefArray refs = new AlfaRefArray(aRef);
            string header = "";
            if (strs.Count > 1)
            {
                header = strs[1];
                header = Tr.TranslateMM(header);
            }
            AlfaDataSet ds = Cntx.ModelSource.GetTransactionalDataSet(refs, strs[0], "");
            if (ds.Count == 0)
            {
                return Cntx.GetStrValue(aRef, "Name");
            }
            return ds.GetFormatImage(0, ds.Columns, header);



        }
    }
}
