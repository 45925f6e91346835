/*
 * Shows a project's business case either as an HTML report or as a data set grid, depending on the
 * presentation type. OnGetData names or hides the TransferFromSubordinates button from the
 * project's stereotype hierarchy and looks up the business case. It then restores two aggregation
 * toggles from the context instance, builds a BusinessCaseManager into a field and fills the
 * presentation. OnExecuteAction depends on that field: the transfer actions and the editor choice
 * use the manager from the last OnGetData that found a business case. The toggle actions flip and
 * store a flag, then ask the view to update so the next data fetch reads it back.
 */
using System;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for PRJ_BusinessCase.    
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_BusinessCase : AlfaExecutable
    {
        /// <summary>
        /// Assigned only after OnGetData finds a business case. Until then, and after a later call
        /// finds none, it keeps its earlier value, possibly null.
        /// </summary>
        private BusinessCaseManager manager = null;
        /// <summary>
        /// Mirrors the context instance's AggregateTreeCosts value; it is read in OnGetData and
        /// flipped by the action.
        /// </summary>
        private bool bAggregateTreeCosts = false;
        /// <summary>
        /// Mirrors AggregateProjectCosts the same way and chooses between the single and the
        /// summary data set.
        /// </summary>
        private bool bAggregateProjectCosts = false;

        public PRJ_BusinessCase() : base()
        {
        }

        /// <summary>
        /// Onvoke the GetData method of the BusinessCaseManager
        /// </summary>
        /// <param name="anObject">The presentation object invoking the method.</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationObject anObject)
        {
            try
            {
                // The project manager is initialized here only to look up the stereotype that
                // follows the project's own.
                ProjectManager aProjectManager = new ProjectManager(Cntx);
                aProjectManager.Init();

                AlfaButton aButton = anObject.FindButtonByName("TransferFromSubordinates");
                // The button caption depends on the project's stereotype. If no following
                // stereotype is found, the button is hidden.
                if (aButton != null)
                {
                string aStereotype = Cntx.GetStrValue(anObject.BaseReference, "Stereotype");
                ProjectStereotypeArray aSubordinateArray = aProjectManager.GetNextStereotypes(aStereotype);
                    if (aSubordinateArray != null)
                    {
                // The placeholder receives the plural caption of the following stereotypes, giving
                // a caption such as "Transfer from Subordinate" followed by that plural.
                string aCaption = SolTr.Translate("Transfer from Subordinate {0}");
                        aCaption = String.Format(aCaption, aSubordinateArray.GetCaptionPlural());
                        aButton.Caption = aCaption;
                    }
                    else
                    {
                        aButton.Visible = false;
                    }
                }
                AlfaReference aBusinessCase = BusinessCaseManager.GetBusinessCaseObject(Cntx, anObject.BaseReference);
                // Without a business case, the method returns after the button setup and the
                // presentation gets no data from this call.
                if (aBusinessCase.IsEmpty)
                {
                    return;
                }
                // Both toggles are read from ContextReference rather than BaseReference, so they
                // belong to the context instance and not to the project.
                bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
                aButton = anObject.FindButtonByName("AggregateTreeCosts");
                if (aButton != null)
                {
                    aButton.Checked = bAggregateTreeCosts;
                }
                bAggregateProjectCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateProjectCosts");
                aButton = anObject.FindButtonByName("AggregateProjectCosts");
                if (aButton != null)
                {
                    aButton.Checked = bAggregateProjectCosts;
                }

                manager = new BusinessCaseManager(Cntx);
                // The parameter "Simple" turns off calculated values. This also picks the simple
                // editor view in EditBusinessCase.
                if (anObject.Parameters == "Simple")
                {
                    manager.UseCalculatedValues = false;
                }
                // Init must come before TaxRate and CostOfCapital are read below.
                manager.Init(aBusinessCase);
                manager.InitContextCommentManager();
                
                // The rates the manager resolved are written back to the business case instance.
                Cntx.PutValue(aBusinessCase, "TaxRate", manager.TaxRate);
                Cntx.PutValue(aBusinessCase, "CostOfCapital", manager.CostOfCapital);

                // HTML presentations get a report and data set presentations get a grid; any other
                // presentation type gets nothing.
                if (anObject is AlfaPresentationHtml)
                {
                    ((AlfaPresentationHtml)anObject).HtmlText = manager.CreateReport(aBusinessCase);
                }
                else if (anObject is AlfaPresentationDataSet)
                {
                    AlfaDataSet aDataSet = null;
                    /* Modified tree handling:
                     * Assuming the just opened context as the first ancestor, calculate the monetary value subtotals of the 
                     * context and its subordinate Business Cases devided by its currency.
                     */
                    if (!bAggregateProjectCosts)
                    {
                        // With tree aggregation on, values are first converted to the default
                        // currency so that summing rows later adds amounts in a single currency.
                        if (bAggregateTreeCosts)
                        {
                            manager.MonetaryManager.ConvertValuesToCurrency(manager.Values, manager.DefaultCurrency.Reference);
                        }
                        aDataSet = manager.CreatePresentationDataSet(true, true);
                    }
                    else
                    {
                        // Build tree of the projects up to the first ancestor
                        AlfaDataTree aTree = new AlfaDataTree();
                        // The tree is filled from the base project using the Project class entry.
                        // Each node carries its BusinessCase reference, which is collected below.
                        aTree.AddClassEntry("Project", "Project:Parent", "BusinessCase");
                        Cntx.GetDataTree(anObject.BaseReference, aTree);
                        // Create a ref array of the business cases from the project tree
                        AlfaDataTreeNodeArray aSearchResult = aTree.GetAllNodes();
                        AlfaRefArray aBusinessCases = new AlfaRefArray();
                        for (int i = 0; i < aSearchResult.Count; i++)
                        {
                            AlfaReference aBCase = ((AlfaDataValueGetter)aSearchResult[i]).GetReference("BusinessCase");
                            // Projects in the tree without a business case are left out of the
                            // summary.
                            if (!aBCase.IsEmpty)
                            {
                                aBusinessCases.Add(aBCase);
                            }
                        }
                        aDataSet = manager.CreateSummaryPresentationDataSet(aBusinessCases, true);
                    }
                    // The order matters: the legend first, then Calculate, then the summary rows,
                    // and tree aggregation only after those rows exist.
                    manager.CreateLegend(((AlfaPresentationDataSet)anObject));
                    manager.Calculate(aDataSet);
                    // budget report rows, checks availablitiy of monetary types
                    manager.AddReportSummaryRows(aDataSet);
                    if (bAggregateTreeCosts)
                    {
                        // Runs after the summary rows have been added to the set.
                        MonetaryManager.AggregateTreeCosts(aDataSet);
                    }
                    ((PageableDataSetBasedPO)anObject).DataSet = aDataSet;
                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Unknown action names fall through the switch and do nothing; they are not passed
                // to a base handler.
                string aName = anInfo.Name;
                switch (aName)
                {
                    case "EditBusinessCase":
                        AlfaReference anInstanceRef = anInfo.Reference;
                        AlfaReference aBusinessCase = BusinessCaseManager.GetBusinessCaseObject(Cntx, anInstanceRef);
                        if (!aBusinessCase.IsEmpty)
                        {
                            anInfo.NextOperation = ButtonOperation.Navigate;
                            // The editor view follows the mode chosen by the last OnGetData:
                            // "Simple" leads to PRJ_BusinessCaseEditorSimple.
                            anInfo.View = manager.UseCalculatedValues ? "PRJ_BusinessCaseEditor" : "PRJ_BusinessCaseEditorSimple";
                            anInfo.Reference = aBusinessCase;
                        }
                        else
                        {
                            // The navigation is cancelled and a message is shown instead.
                            anInfo.NextOperation = ButtonOperation.None;
                            anInfo.Message = SolTr.Translate("The business case cannot be opened.");
                        }
                        break;

                    case "TransferFromSkillRequests":
                        // Without a manager from OnGetData, the transfer is refused with a
                        // message.
                        if (manager == null)
                        {
                            anInfo.NextOperation = ButtonOperation.None;
                            anInfo.Message = SolTr.Translate("The business case cannot be opened.");
                            break;
                        }
                        AlfaReference aProjectRef = anInfo.Reference;
                        // Costs are transferred into the business case that was loaded in
                        // OnGetData, and then its values are recalculated.
                        manager.TransferCostsFromResources(aProjectRef);
                        manager.RecalculateBCValues();
                        break;

                    case "TransferFromSubordinates":
                        if (manager == null)
                        {
                            anInfo.NextOperation = ButtonOperation.None;
                            anInfo.Message = SolTr.Translate("The business case cannot be opened.");
                            break;
                        }
                        AlfaReference aProject = anInfo.Reference;
                        // Values come from the subordinate projects of anInfo.Reference and are
                        // recalculated afterwards.
                        manager.TransferFromSubordinates(aProject);
                        manager.RecalculateBCValues();
                        break;

                    case "AggregateTreeCosts":
                        // The flag is flipped and stored on the context instance, then
                        // UpdateContextInstance lets the next OnGetData read the new value.
                        bAggregateTreeCosts = !bAggregateTreeCosts;
                        Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
                        // get new data from presentation (number of columns)
                        anObject.View.UpdateContextInstance();
                        break;
                    case "AggregateProjectCosts":
                        // Works the same way for project aggregation, which switches the grid
                        // between the single and the summary data set.
                        bAggregateProjectCosts = !bAggregateProjectCosts;
                        Cntx.PutValue(anObject.ContextReference, "AggregateProjectCosts", bAggregateProjectCosts);
                        // get new data from presentation (number of columns)
                        anObject.View.UpdateContextInstance();
                        break;

                }
            }
            catch (Exception anEx)
            {
                anObject.ErrorState.Set(anEx, AppError.Error);
            }
        }
    }
}
