/*
 * Backs a portfolio report view whose objects arrive as the "ReportRefs" view global. OnEnterView
 * must run first: it stores those references, takes the class of the first one and records whether
 * that class has an ObjectState property, hiding the ObjectState control if it does not. Two
 * control-data handlers fill a portfolio picker and a state list, and keep their selections in the
 * view context. The presentation handler then reads those context values and draws the chosen
 * portfolio from the report objects, filtered by the chosen states.
 */
namespace ITPlanSolution
{
    using System;
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    [AlfaClass("ViewHandler")]
    public class ReportPortfolio_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Set only by OnEnterView; when it is null or empty, CreatePortfolio clears the graphic
        /// instead of drawing.
        /// </summary>
        protected AlfaRefArray reportRefs;
        /// <summary>
        /// Only ever set to true, and only when the first report object's class has an ObjectState
        /// property.
        /// </summary>
        protected bool bHasObjectState = false;

        /// <summary>
        /// Class and stereotype name of the first report reference, used as the key for portfolio
        /// configuration and class settings; it stays empty if the view has no report references.
        /// </summary>
        protected string baseClassName = "";

        protected string showProps = "";

        public ReportPortfolio_ViewHandler() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {

            try
            {
                reportRefs = aView.Globals["ReportRefs"] as AlfaRefArray;
                if (reportRefs != null && reportRefs.Count > 0)
                {
                    // Only the first reference decides the class; the remaining references are not
                    // checked.
                    baseClassName = Cntx.ModelSource.GetClassAndStereotypeName(reportRefs[0]);
                    string stereotype = "";
                    // The stereotype is split off into the ref argument, so the lookup below uses
                    // the bare class name.
                    string className = AlfaClass.ParseClassName(baseClassName, ref stereotype);
                    AlfaClass myClass = Cntx.ModelSource.FindClassByName(className);
                    if (myClass != null && myClass.HasProperty("ObjectState"))
                    {
                        bHasObjectState = true;
                    }
                    // If there are no report references at all, this block is skipped and the
                    // ObjectState control stays visible.
                    if (!bHasObjectState)
                    {
                        IAlfaControl ctrl = aView.FindControl("ObjectState");
                        if (ctrl != null)
                        {
                            ctrl.Visible = false;
                        }

                    }
                }

            }
            catch (Exception e)
            {
                // Failures are recorded on the view's error state rather than thrown to the
                // caller.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetPortfolios(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {

                AlfaRefArray  rortfolioRefs = new ClassConfigurationManager(Cntx).GetConfRefArray(baseClassName, "ITPortfolios");
                rortfolioRefs = PortfolioManager.FilterPotfoliosByUserProfiles(Cntx, rortfolioRefs);
                // With no portfolio left for this user, the context value is removed and the
                // control's data set is not assigned.
                if (rortfolioRefs.Count == 0)
                {
                    aView.RemoveCntxValue("ITPortfolio");
                    return;
                }
                AlfaDataSet ds = Cntx.GetDataSet(rortfolioRefs, "Name", "Name");
                if (ds.Count == 0)
                {
                    aView.RemoveCntxValue("ITPortfolio");
                    return;
                }
                AlfaReference curRef = aView.GetCntxRefValue("ITPortfolio");
                // A stored portfolio that is empty or missing from the rows is replaced. For
                // example, if it was filtered out for this user, row 0 is selected and written
                // back to the context.
                if (curRef.IsEmpty || ds.Rows.IndexOf(curRef) == -1)
                {
                    ds.Select(0, true);
                    aView.PutCntxValue("ITPortfolio", new AlfaRefValue(ds[0].Reference));
                }
                else
                {
                    ds.Select(curRef, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetObjectStateDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {

            try
            {
                AlfaStrArray result = ObjectStateManager.GetStateNames(Cntx);
                AlfaDataSet ds = null;
                // The calls differ only in the third argument, which is true just for ComboBox
                // controls.
                if (aCtrl.ControlDef.Type == "ComboBox")
                {
                    ds = Cntx.CreateStringDataSet(result, false, true, false);
                }
                else
                {
                    ds = Cntx.CreateStringDataSet(result, false, false, false);
                }
                // The current value is read as a comma-separated list under the control's name, so
                // "A,B" selects rows A and B.
                AlfaValue curVal = aView.GetCntxValue(aCtrl.Name);
                if (!AlfaValue.IsNullOrEmpty(curVal))
                {
                    result = new AlfaStrArray(curVal.ToString(), ',');
                    for (int i = 0; i < result.Count; i++)
                    {
                        ds.Select(result[i], true);
                    }
                }
                // Translation runs after the rows are selected.
                CommonUtil.TranslateMMDataSet(ds);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {

            try
            {
                CreatePortfolio(anObject);
            }
            catch (Exception e)
            {
                // Catches failures outside CreatePortfolio's own try block, such as translating
                // the caption, and shows them on the caption bar.
                anObject.CaptionBarException = e;
            }

        }

        void CreatePortfolio(AlfaPresentationBusinessGraphics anObject)
        {
            if (reportRefs == null || reportRefs.Count == 0)
            {
                anObject.GraphicObject = null;
                return;
            }
            AlfaReference curPortfolioRef = anObject.View.GetCntxRefValue("ITPortfolio");
            string filterObjectState = anObject.View.GetCntxStrValue("ObjectState");
            AlfaPortfolioGraphics resultPresentationObject = new AlfaPortfolioGraphics();
            ((AlfaSvgBusinessGraphic)resultPresentationObject).SelectionEnabled = true;
            // The translated view caption is a fallback header; it is replaced by the portfolio
            // name only after Init succeeds.
            resultPresentationObject.Header = Tr.TranslateMM(anObject.View.ViewDef.Caption);
            SolutionPortfolio wrk = null;
            try
            {
                wrk = new SolutionPortfolio(Cntx);
                wrk.Init(curPortfolioRef);
                resultPresentationObject.Header = wrk.Name;
                // Despite its name, emptyDS holds the report objects' rows after the state filter.
                AlfaDataSet emptyDS = GetObjectsDataSet(filterObjectState);
                AlfaDataSet psDS = wrk.CreatePortfolioDataSet(emptyDS, "");
                wrk.FillSvgPortfolio(resultPresentationObject, psDS);
                anObject.Legend = null;
                anObject.GraphicObject = resultPresentationObject;
            }
            catch (Exception e)
            {
                // On failure, GraphicObject is not assigned in this method.
                anObject.ErrorState.Set(e, AppError.Error);
            }
            finally
            {
                // The null-conditional call covers a failing constructor, where wrk is still null.
                wrk?.Dispose();
            }
        }
        protected AlfaDataSet GetObjectsDataSet(string aFilterObjectState)
        {
            AlfaDataSet resultDS = null;
            // "Name" is used for both lists when the class has no settings.
            string imagePropertyNames = "Name", sortPropertyNames = "Name";

            AlfaClassSettings classSettings = Cntx.GetClassSettings(baseClassName);
            if (classSettings is not null)
            {
                imagePropertyNames = classSettings.ImageProperties;
                sortPropertyNames = classSettings.SortProperties;
            }
            AlfaStrArray imagePropertyNamesArr = new AlfaStrArray(imagePropertyNames, ',');
            AlfaStrArray sortPropertyNamesArr = new AlfaStrArray(sortPropertyNames, ',');
            // Joining the sort properties makes the columns used for sorting part of the fetched
            // data.
            imagePropertyNamesArr.Adjoin(sortPropertyNamesArr);
            // The ObjectState column is fetched only when the class has that property and a filter
            // is given.
            if (bHasObjectState && aFilterObjectState != "")
            {
                imagePropertyNamesArr.Adjoin("ObjectState");
            }
            resultDS = Cntx.GetDataSet(reportRefs, imagePropertyNamesArr.ToCommaString(), sortPropertyNames);
            if (bHasObjectState && aFilterObjectState != "")
            {
                AlfaStrArray filterStates = new AlfaStrArray(aFilterObjectState, ',');
                // Rows are walked from the end, so RemoveAt never shifts a row that has not been
                // checked yet.
                for (int i = resultDS.Count - 1; i >= 0; i--)
                {
                    // Keeps only rows whose state equals one of the comma-separated filter values
                    // exactly.
                    if (!filterStates.Contains(resultDS.GetString(i, "ObjectState", false)))
                    {
                        resultDS.Rows.RemoveAt(i);
                    }
                }
            }
            // ObjectState serves only the filter above and is dropped before the data set is
            // returned.
            resultDS.RemoveColumn("ObjectState");
            return resultDS;
        }
    }


}
