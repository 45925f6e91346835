/*
 * A presentation handler for question set categories that wraps the base ObjectRelationDataSet
 * handlers with its own steps. Loading data tags as deletable each row whose category no
 * questionnaire indicator references, and deleting runs the same CanDelete check before calling
 * the base. Actions add or clear user profile relations on selected rows, open a sort-order
 * editor, or spread weights equally over each category and over every question set in it. Every
 * handler catches its own exceptions and records them in ErrorState, so none propagate to the
 * caller.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using System;
using System.Runtime.CompilerServices;

namespace ITPlanSolution
{
    /// <summary>
    /// Data class for 'QuestionSetCategories'.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]      
    public class QUESSC_DataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QUESSC_DataSet()
        {}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // ReadDefinition and the base collection run first, and the Delete loop below then
            // walks anObject.DataSet as it stands after them.
            try
            {
                // Read definition and adjust view
                ReadDefinition(anObject);
                // First do basic data collection
                base.OnGetData(anObject);

                // Rows are tagged only when the view has a Delete button. ApplyToCategory ties the
                // button to rows carrying the category "CanDelete", so untagged rows are the ones
                // CanDelete rejects.
                AlfaButton delBtn = anObject.FindButtonByName("Delete");
                if (delBtn != null)
                {
                    delBtn.ApplyToCategory = "CanDelete";
                    if (anObject.DataSet != null)
                    {
                        // Runs one CanDelete SQL count per row, so a list of n categories costs n
                        // queries.
                        for (int i = 0; i < anObject.DataSet.Count; i++)
                        {
                            AlfaReference aRef = anObject.DataSet[i].Reference;
                           if(CanDelete(aRef))
                            {
                                anObject.DataSet[i].Category = "CanDelete";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
     

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // For "AddUserProfiles", every reference in RefBlock is related to every selected
                // row, so two selected categories and three profiles give six AddRelation calls.
                // Unselected rows are skipped, and any other action name goes to the base handler.
                if (anInfo.Name == "AddUserProfiles")
                {
                    AlfaDataSet aDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
                    for(int i = 0; i < aDataSet.Count; i++)
                    {
                        if(aDataSet[i].IsSelected)
                        {
                            AlfaReference aRef = aDataSet[i].Reference;
                            for (int j = 0; j < anInfo.RefBlock.Count; j++)
                            {
                                Cntx.AddRelation(aRef, "UserProfiles", anInfo.RefBlock[j]);
                            }
                        }
                    }
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
             }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base creation runs first, so an exception there skips the sort-number update
                // for anInfo.Reference.
                base.OnCreateInstance(anObject, anInfo);
                // Increment sort number. 
                QuestionnaireIndicatorManager.UpdateQuestionSetCategorySortNumber(Cntx, anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Dispatches on the action name, and names not handled here fall through to the
                // base handler.
                string aName = anInfo.Name;
                switch (aName)
                {
                    // Each selected row has its current UserProfiles references read and each of
                    // those relations removed, while unselected rows keep theirs.
                    case "ClearUserProfiles":
                        AlfaDataSet aDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
                        for (int i = 0; i < aDataSet.Count; i++)
                        {
                            if (aDataSet[i].IsSelected)
                            {
                                AlfaReference aRef = aDataSet[i].Reference;
                                AlfaRefArray aRefArray = Cntx.GetRefArrayValue(aRef, "UserProfiles");
                                for (int j = 0; j < aRefArray.Count; j++)
                                {
                                    Cntx.RemoveRelation(aRef, "UserProfiles", aRefArray[j]);
                                }
                            }
                        }
                        break;
                    // Navigates with the view's base instance. The target view is set to the
                    // sort-order editor only when vx has entries; otherwise anInfo.View is left
                    // unchanged.
                    case "DefineSortOrder":
                        anInfo.Instance = anObject.View.BaseInstance;
                        anInfo.NextOperation = ButtonOperation.Navigate;
                        if (vx.Entries.Count > 0)
                            anInfo.View = "SortOrder_Configurator_Editor";
                        break;  
                    // Unlike the profile actions, this loops over every row, selected or not. For
                    // each category it rewrites the weights returned by
                    // CreateQuestionSetWeightsDataSet, then does the same for each question set in
                    // that category, and finishes with a message and Close.
                    case "InitiateWeightsEqualDist":
                        AlfaDataSet aDataSetQI = ((AlfaPresentationDataSet)anObject).DataSet;
                        for (int i = 0; i < aDataSetQI.Count; i++)
                        {
                            AlfaDataSet aDataSet1 = QuestionnaireIndicatorManager.CreateQuestionSetWeightsDataSet(Cntx, aDataSetQI[i].Reference, true);
                            if (aDataSet1.Count > 0)
                            {
                                for (int j = 0; j < aDataSet1.Count; j++)
                                {
                                    // Each row gets an equal share rounded to two decimals: every
                                    // row but the last is floored and the last is rounded up. For
                                    // example, three rows give 100/3 = 33.333..., so 33.33, 33.33
                                    // and 33.34.
                                    double weight = 100.0 / aDataSet1.Count;
                                    int digits = 2;
                                    var multiplier = Math.Pow(10, digits);
                                    if (j < aDataSet1.Count - 1)
                                    {
                                        weight = Math.Floor(weight * multiplier) / multiplier;
                                    }
                                    else
                                    {
                                        weight = Math.Ceiling(weight * multiplier) / multiplier;
                                    }

                                    Cntx.GetInstanceForUpdate(aDataSet1[j].Reference).PutValue("Weight", weight);
                                }
                            }

                            AlfaSql anSql = null;
                            anSql = new AlfaSql("QuestionSet", "");
                            // Selects the question sets whose QuestionSetCategory equals this
                            // row's reference, with single quotes doubled inside the quoted
                            // literal.
                            anSql.Where = "QuestionSetCategory = '" + aDataSetQI[i].Reference?.ToString().Replace("'", "''") + "'";
                            AlfaDataSet aQuestionSetDataSet = Cntx.ModelSource.GetDataSet(anSql);

                            for (int j = 0; j < aQuestionSetDataSet.Count; j++)
                            {
                                // Applies the same two-decimal equal split to each question set's
                                // own weights data set.
                                aDataSet1 = QuestionnaireIndicatorManager.CreateQuestionSetWeightsDataSet(Cntx, aQuestionSetDataSet[j].Reference, true);
                                if (aDataSet1.Count > 0)
                                {
                                    for (int k = 0; k < aDataSet1.Count; k++)
                                    {
                                        double weight = 100.0 / aDataSet1.Count;
                                        int digits = 2;
                                        var multiplier = Math.Pow(10, digits);
                                        if (k < aDataSet1.Count - 1)
                                        {
                                            weight = Math.Floor(weight * multiplier) / multiplier;
                                        }
                                        else
                                        {
                                            weight = Math.Ceiling(weight * multiplier) / multiplier;
                                        }

                                        Cntx.GetInstanceForUpdate(aDataSet1[k].Reference).PutValue("Weight", weight);
                                    }
                                }
                            }

                        }
                        // Reached only after every row has been processed; the translated message
                        // is shown and the next operation closes the view.
                        anInfo.Message = SolTr.Translate("Weights have been successfully updated.");
                        anInfo.NextOperation = ButtonOperation.Close;
                        break;  
                    default:
                        base.OnExecuteAction(anObject, anInfo);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Not an override, but bound through the attribute. For the sort-order action it stores
        /// the class name under "DefineSortOrder_CurrentClass" in the object's Globals, where later
        /// steps that share Globals can read it.
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DefineSortOrder")
                {
                    anObject.Globals["DefineSortOrder_CurrentClass"] = "QuestionSetCategory";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The exception thrown for a used category is caught just below and turned into
                // the error state, so the base delete is skipped instead of failing outward.
                if (!CanDelete(anInfo.Reference))
                {
                    throw new AlfaSolutionException(SolTr.Translate("The selected question set category cannot be deleted because it is used in an active questionnaire."));
                }
                base.OnDeleteInstance(anObject, anInfo);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns true only when no questionnaire indicator points to a question whose question
        /// set belongs to this category. The reference is embedded as a quoted literal with single
        /// quotes doubled, and a null reference throws on ToString, which the calling handlers
        /// catch.
        /// </summary>
        private bool CanDelete(AlfaReference aQuestionSetCategory)
        {
            string anSql = " SELECT COUNT(1) AS TOTAL ";
            anSql += " FROM QUESTIONARYINDICATOR I, QUESTION QU, QUESTIONSET QSET ";
            anSql += " WHERE QU.REFSTR = I.QUESTION ";
            anSql += "   AND QU.QUESTIONSET = QSET.REFSTR  ";
            anSql += "   AND QSET.QUESTIONSETCATEGORY = '" + aQuestionSetCategory.ToString().Replace("'", "''") + "' ";

            // Check if any questionnaire indicator uses a question of this category
            AlfaDataSet aDataSet = Cntx.ModelSource.GetDataSetSql(anSql);
            // COUNT without GROUP BY yields one row, so row 0 holds the total.
            return aDataSet.GetInt(0, "TOTAL") == 0;
        }
    }
}
