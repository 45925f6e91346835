/*
 * A presentation handler for question sets shown under a category. Adding a set moves it into the
 * category unless an approved questionnaire uses it. Creating, moving or deleting a set reruns an
 * equal weight split when the category has EqualDistribution switched on. Loading data resets the
 * move counter, hides the weighting button under equal distribution, and enables Delete only when
 * no questionnaire uses a question of the category; every handler records its exceptions in
 * ErrorState.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Linq;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Data class for 'QuestionSets'.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]      
    public class QUESS_DataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Counts the sets moved in since OnGetData last reset it to zero. Each move increments it
        /// before passing it to AfterMoveQuestionSet, so the first move passes 1 and the second
        /// passes 2.
        /// </summary>
        int numMoved;
        /// <summary>
        /// Constructor
        /// </summary>
        public QUESS_DataSet()
        {}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Relates every reference in RefBlock to each selected row. Any other add action
                // is treated as moving the set in anInfo.Reference into this category.
                if (anInfo.Name == "AddUserProfiles")
                {
                    AlfaDataSet aDataSet = ((AlfaPresentationDataSet)anObject).DataSet;
                    for (int i = 0; i < aDataSet.Count; i++)
                    {
                        if (aDataSet[i].IsSelected)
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
                    // The check runs before the base add, so a set used by an approved
                    // questionnaire throws with its Name in the message and is neither added nor
                    // reassigned.
                    if (!CanMoveQuestionSet(anInfo.Reference))
                    {
                        string name = Cntx.GetStrValue(anInfo.Reference, "Name");
                        throw new AlfaSolutionException(String.Format(SolTr.Translate("The selected question set '{0}' cannot be moved because it is used in an active questionnaire."), name));
                    }

                    base.OnAddInstance(anObject, anInfo);
                    // After the base add, the set's QuestionSetCategory is pointed at this view's
                    // base reference. The move is then counted and reported, and the weights are
                    // redistributed as an insert.
                    Cntx.PutValue(anInfo.Reference, "QuestionSetCategory", anObject.BaseReference);

                    numMoved++;
                    QuestionnaireIndicatorManager.AfterMoveQuestionSet(Cntx, anInfo.Reference, false, numMoved);

                    RunEqualDistribution(anObject.BaseReference, anInfo.Reference, true);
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
                // The base creation comes first, followed by the sort number and the category's
                // equal split; neither of those runs if the base call throws.
                base.OnCreateInstance(anObject, anInfo);
                // Increment sort number. 
                QuestionnaireIndicatorManager.UpdateQuestionSortNumber(Cntx, anInfo.Reference);
                RunEqualDistribution(anObject.BaseReference, anInfo.Reference, true);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);

            }
        }

        /// <summary>
        /// Does nothing unless the instance behind aRef exists, its class declares the global
        /// property EqualDistribution, and that value is true. It reads the category's question
        /// sets, then adds a row for aSelectedRef after an insert or removes that row after a
        /// delete, so the count reflects the change. Each row gets 100/count rounded to two
        /// decimals with the last rounded up, so four sets get 25 each and three get 33.33, 33.33
        /// and 33.34.
        /// </summary>
        private void RunEqualDistribution(AlfaReference aRef, AlfaReference aSelectedRef, bool bAfterInsert)
        {
            AlfaInstance anInstance = this.Cntx.GetInstance(aRef);
            if (anInstance != null && anInstance.Class.GlobalProperties.Contains("EqualDistribution"))
            { 
                if(this.Cntx.GetBoolValue(anInstance, "EqualDistribution"))
                {
                    AlfaSql aSQL = new AlfaSql("QuestionSet", "Weight", "");
                    aSQL.Where = " QuestionSetCategory = " + aRef.ToSqlString();
                    var aDataSet = Cntx.GetDataSet(aSQL);
                    if(bAfterInsert)
                        aDataSet.AddEmptyRow().Reference = aSelectedRef;
                    else
                        aDataSet.RemoveRow(aSelectedRef);
                    int count = aDataSet.Count;

                    // After the last set is deleted the count can be zero, and then no weight is
                    // written.
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            double weight = 100.0 / count;
                            int digits = 2;
                            var multiplier = Math.Pow(10, digits);
                            if (i < count - 1)
                            {
                                weight = Math.Floor(weight * multiplier) / multiplier;
                            }
                            else
                            {
                                weight = Math.Ceiling(weight * multiplier) / multiplier;
                            }

                            Cntx.GetInstanceForUpdate(aDataSet[i].Reference).PutValue("Weight", weight);
                        }
                    }
                }
            }
        }


        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string aName = anInfo.Name;
                switch (aName)
                {
                    // Selected rows lose every current UserProfiles relation, as in the category
                    // handler.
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
                    // Navigation goes to the sort-order editor only when vx has entries; otherwise
                    // only the instance and Navigate are set.
                    case "DefineSortOrder":
                        anInfo.Instance = anObject.View.BaseInstance;
                        anInfo.NextOperation = ButtonOperation.Navigate;
                        if (vx.Entries.Count > 0)
                            anInfo.View = "SortOrder_Configurator_Editor";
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

        [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The base delete runs before redistribution, which passes false so the removed
                // set's row is dropped before the weights are recomputed.
                base.OnDeleteInstance(anObject, anInfo);
                RunEqualDistribution(anObject.BaseReference, anInfo.Reference, false);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The move counter is reset at each data load, before the definition and buttons
                // are prepared and the base collects data.
                numMoved = 0;
                // Read definition and adjust view
                ReadDefinition(anObject);
                // Enable buttons
                EnableButtons(anObject);
                // First do basic data collection
                base.OnGetData(anObject);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        private void EnableButtons(AlfaPresentationObject anObject)
        {
            // EditWeighting is hidden when the base instance's EqualDistribution is true;
            // otherwise its visibility is left as it was.
            AlfaInstance anInstance = this.Cntx.GetInstance(anObject.BaseReference);
            if (anInstance != null && Cntx.GetBoolValue(anInstance, "EqualDistribution"))
            {
                AlfaButton editWeightBtn = anObject.FindButtonByName("EditWeighting");
                if (editWeightBtn != null)
                    editWeightBtn.Visible = false;
            }


            // Delete stays enabled only when no questionnaire, whatever its status, has an
            // indicator on a question from a set in this category. EXISTS counts each
            // questionnaire once, however many matching indicators it has.
            AlfaButton delBtn = anObject.FindButtonByName("Delete");
            if (delBtn != null)
            {
                string anSql = " SELECT COUNT(1) AS TOTAL ";
                anSql += " FROM QUESTIONARY Q1 ";
                anSql += " WHERE EXISTS (SELECT 1 ";
                anSql += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU, QUESTIONSET QSET ";
                anSql += "   WHERE Q.REFSTR = I.QUESTIONARY ";
                anSql += "   AND QU.REFSTR = I.QUESTION ";
                anSql += "   AND QU.QUESTIONSET = QSET.REFSTR  ";
                anSql += "   AND QSET.QUESTIONSETCATEGORY = '" + anObject.BaseReference.ToString().Replace("'", "''") + "' ";
                anSql += "   AND Q1.REFSTR = Q.REFSTR) ";

                // Check if any questionnaire uses a question of this category
                AlfaDataSet aDataSet = Cntx.ModelSource.GetDataSetSql(anSql);
                // Zero matching questionnaires means the button is enabled.
                bool bEnabled = aDataSet.GetInt(0, "TOTAL") == 0;


                if (delBtn != null)
                    delBtn.Enabled = bEnabled;
            }
        }

        /// <summary>
        /// Returns true only when no questionnaire in the approved status of the "Questionary"
        /// release definition has an indicator on a question of this set. The status falls back to
        /// an empty string when the definition or its ApprovedStatus is missing.
        /// </summary>
        private bool CanMoveQuestionSet(AlfaReference aQuestionSetRef)
        {
            AlfaReleaseStatusDef releaseStatusDef = Cntx.ModelSource.ReleaseStatusManager.GetReleaseStatusDef("Questionary");

            string SOApprovedStatus = "";
            if (releaseStatusDef != null && !String.IsNullOrEmpty(releaseStatusDef.ApprovedStatus))
            {
                SOApprovedStatus = releaseStatusDef.ApprovedStatus;
            }

            string anSql = " SELECT COUNT(1) AS TOTAL ";
            anSql += " FROM QUESTIONARY Q1 ";
            anSql += " WHERE EXISTS (SELECT 1 ";
            anSql += " FROM QUESTIONARYINDICATOR I, QUESTIONARY Q, QUESTION QU ";
            anSql += "   WHERE Q.REFSTR = I.QUESTIONARY ";
            anSql += "   AND QU.REFSTR = I.QUESTION ";
            anSql += "   AND Q.STATUS = '" + SOApprovedStatus.Replace("'", "''") + "' ";
            // Both the status and the set reference sit in quoted literals with single quotes
            // doubled.
            anSql += "   AND QU.QUESTIONSET = '" + aQuestionSetRef.ToString().Replace("'", "''") + "' ";
            anSql += "   AND Q1.REFSTR = Q.REFSTR) ";
            AlfaDataSet aDataSet = Cntx.ModelSource.GetDataSetSql(anSql);
            return aDataSet.GetInt(0, "TOTAL") == 0;
        }
    }
}
