/*
 * Lists questionnaires with their configured columns and adds one text column per configured
 * QuestionPolicy property, gathering the values of every policy linked to each questionnaire. It
 * also fills in previous and next version numbers and tags each row by whether indicators point at
 * it. Duplication with the CreateNewVersion action turns the new instance into the successor of
 * the source: properties are copied, the two are linked as NextVersion and PreviousVersion, and
 * the version strings on both are updated. The remaining handlers only call the base class and
 * route exceptions into the presentation object's ErrorState.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;
using System.Linq;
using ZendeLin;


namespace ITPlanSolution
{
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class QUESY_DataSet : ObjectRelationDataSet
    {
        public QUESY_DataSet() : base()
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);

                string lStrClsPropsForShow = vx.GetClassShowProps("Questionary");
                string lStrClsPropsForSort = vx.GetClassSortProps("Questionary");
                string lStrQesPlcPropsForShow = vx.GetClassShowProps("QuestionPolicy");
                string lStrQesPlcPropsForSort = vx.GetClassSortProps("QuestionPolicy");
                string lStrShowSql = "";
                string[] lStrArray = null;

                if (!string.IsNullOrEmpty(lStrClsPropsForShow))
                {
                    lStrArray = lStrClsPropsForShow.Split(',');
                    for (int i = 0; i < lStrArray.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(lStrShowSql))
                            lStrShowSql += ",";
                        lStrShowSql += "Questionary." + lStrArray[i].Trim();
                    }
                }

                string lStrSortSql = "";
                if (!string.IsNullOrEmpty(lStrClsPropsForSort))
                {
                    lStrArray = lStrClsPropsForSort.Split(',');
                    for (int i = 0; i < lStrArray.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(lStrSortSql))
                            lStrSortSql += ",";
                        lStrSortSql += "Questionary." + lStrArray[i].Trim();
                    }
                }

                // The class prefix added above is stripped again, so the query receives the plain
                // Questionary property names.
                lStrShowSql = lStrShowSql.Replace("Questionary.", "");
                lStrSortSql = lStrSortSql.Replace("Questionary.", "");

                AlfaSql lSql = new AlfaSql("Questionary", lStrShowSql, lStrSortSql);
                lSql.AutoDSInfo = true;
                AlfaDataSet lDataSetView = Cntx.GetDataSet(lSql);

                // Info must exist before the policy columns below add their column infos.
                if (lDataSetView.Info == null)
                    lDataSetView.Info = new AlfaDataSetInfo();

                if (!string.IsNullOrEmpty(lStrQesPlcPropsForShow))
                {
                    AlfaClass lClsPlc = Cntx.FindClassByName("QuestionPolicy");
                    lStrArray = lStrQesPlcPropsForShow.Split(',');
                    for (int i = 0; i < lStrArray.Length; i++)
                    {
                        // Each policy property becomes an extra column named
                        // "QuestionPolicy.<property>" that the query does not fill; the third
                        // argument is true when the QuestionPolicy sort list contains the property
                        // name as a substring.
                        lDataSetView.AddColumn("QuestionPolicy" + "." + lStrArray[i], AlfaValueType.Unknown, lStrQesPlcPropsForSort.Contains(lStrArray[i]));   //add calculated property
                        // The caption is the translated class caption, or the class name when the
                        // caption is empty, then a space and the translated property caption.
                        string lStrClsCaption = lClsPlc.Caption;
                        if (string.IsNullOrEmpty(lStrClsCaption))
                            lStrClsCaption = lClsPlc.Name;
                        lStrClsCaption = Tr.TranslateMM(lStrClsCaption);
                        string lStrPropCaption = lClsPlc.GetPropertyCaption(lStrArray[i], true);
                        lStrPropCaption = Tr.TranslateMM(lStrPropCaption);
                        lDataSetView.Info.CreateColInfo(lStrClsCaption + " " + lStrPropCaption, lDataSetView.GetColIndex("QuestionPolicy" + "." + lStrArray[i]));
                    }
                    //calculate values
                    for (int i = 0; i < lDataSetView.Count; i++)
                    {
                        // Rows without a reference get no policy values.
                        AlfaReference lQuestionnnairesRef = lDataSetView[i].Reference;
                        if (!AlfaReference.IsNullOrEmpty(lQuestionnnairesRef))
                        {
                            AlfaRefArray lRefArray = Cntx.GetRefArrayValue(lQuestionnnairesRef, "Policy");
                            AlfaSql lSql1 = new AlfaSql("QuestionPolicy", lStrQesPlcPropsForShow, lStrQesPlcPropsForSort);
                            lSql.Join = "LeftJoin Questionary ON Questionary.Policy = QuestionPolicy.RefStr";
                            lSql.Where = "Questionary.RefStr = '" + lQuestionnnairesRef + "'";
                            lSql1.AutoDSInfo = true;
                            AlfaDataSet lMyDS = Cntx.GetDataSet(lSql1);
                            // Rows of the QuestionPolicy query that are not in this
                            // questionnaire's Policy array are removed, leaving only its policies;
                            // the references are taken first, so removing rows does not disturb
                            // the loop.
                            AlfaRefArray lConRefArray = lMyDS.GetRowsReferences();
                            for (int j = 0; j < lConRefArray.Count; j++)
                            {
                                if (!lRefArray.Contains(lConRefArray[j]))
                                {
                                    lMyDS.RemoveRow(lConRefArray[j]);
                                }
                            }
                            // For each property, the values of all kept policies are joined into
                            // the cell, earlier text first with " \r\n" between; policies with
                            // values A then B give "A \r\nB".
                            for (int l = 0; l < lStrArray.Length; l++)
                            {
                                for (int k = 0; k < lMyDS.Count; k++)
                                {
                                    string lStrRuleValue = Cntx.GetStrValue(lMyDS[k].Reference, lStrArray[l]);

                                    string lStrRuleValue1 = lDataSetView.GetString(i, "QuestionPolicy." + lStrArray[l]);
                                    if (!string.IsNullOrEmpty(lStrRuleValue1))
                                    {
                                        lStrRuleValue = lStrRuleValue1 + " \r\n" + lStrRuleValue;
                                    }

                                    lDataSetView.PutValue(i, "QuestionPolicy." + lStrArray[l], lStrRuleValue);
                                }
                            }
                        }
                    }
                }

                // PreviousVersionValue is refreshed only when it is among the shown properties,
                // using the Version of the PreviousVersion reference; rows without one keep the
                // stored value.
                if (lStrShowSql.Contains("PreviousVersionValue"))
                {
                    for (int i = 0; i < lDataSetView.Count; i++)
                    {
                        AlfaReference lConditionGroupRef = lDataSetView[i].Reference;
                        if (!AlfaReference.IsNullOrEmpty(lConditionGroupRef))
                        {
                            AlfaReference lConditionsGroupRef = Cntx.GetRefValue(lConditionGroupRef, "PreviousVersion");
                            if (!AlfaReference.IsNullOrEmpty(lConditionsGroupRef))
                            {
                                string lStrRuleValue = Cntx.GetStrValue(lConditionsGroupRef, "Version");
                                lDataSetView.PutValue(i, "PreviousVersionValue", lStrRuleValue);
                            }
                        }
                    }

                }

                // The same applies to NextVersionValue, read from the NextVersion reference.
                if (lStrShowSql.Contains("NextVersionValue"))
                {
                    for (int i = 0; i < lDataSetView.Count; i++)
                    {
                        AlfaReference lConditionGroupRef = lDataSetView[i].Reference;
                        if (!AlfaReference.IsNullOrEmpty(lConditionGroupRef))
                        {
                            AlfaReference lConditionsGroupRef = Cntx.GetRefValue(lConditionGroupRef, "NextVersion");
                            if (!AlfaReference.IsNullOrEmpty(lConditionsGroupRef))
                            {
                                string lStrRuleValue = Cntx.GetStrValue(lConditionsGroupRef, "Version");
                                lDataSetView.PutValue(i, "NextVersionValue", lStrRuleValue);
                            }
                        }
                    }

                }

                if (lDataSetView.Info != null)
                {
                    lDataSetView.Info.FixedColCount = vx.NumberOfFixedColumns;
                }

                //check if there are indicators
                for (int i = 0; i < lDataSetView.Count; i++)
                {
                    // Every row starts as HasIndicators and becomes NoIndicators when the
                    // QuestionaryIndicator query returns no row for it; this runs one query per
                    // questionnaire.
                    lDataSetView[i].Category = "HasIndicators";

                    lSql = new AlfaSql("QuestionaryIndicator", "Questionary");
                    lSql.Where = "Questionary = '" + lDataSetView[i].Reference + "'";
                    if (Cntx.GetDataSet(lSql).Count == 0)
                        lDataSetView[i].Category = "NoIndicators";
                }

                anObject.DataSet = lDataSetView;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }

        }
         /// <summary>
         /// Only wraps the base add, so an exception is stored in ErrorState instead of
         /// propagating.
         /// </summary>
         [AlfaMethodAttribute("PresentationObjectHandler", "OnAddInstance")]
         public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
         {
             try
             {
                 base.OnAddInstance(anObject, anInfo);
             }
             catch (Exception e)
             {
                 anObject.ErrorState.Set(e, AppError.Error);
             }
         }

         /// <summary>
         /// fromRef is the existing questionnaire, read for update, and toRef the duplicate already
         /// created; both must exist, and fromRef must not have a NextVersion yet, so each
         /// questionnaire gets at most one successor.
         /// </summary>
         public void CreateNewVersion(AlfaReference fromRef, AlfaReference toRef)
         {
             AlfaModelSource lModelSrc = Cntx.ModelSource;
             AlfaInstance lInstance = lModelSrc.GetInstanceForUpdate(fromRef);
             AlfaInstance lToInstance = lModelSrc.GetActualInstance(toRef);

             if (lInstance == null || lToInstance == null)
                 throw new AlfaSolutionException(SolTr.Translate("The selected questionnaire does not exist. You cannot create the new questionnaire."));

             if (!Cntx.GetRefValue(lInstance, "NextVersion").IsEmpty)
                 throw new AlfaSolutionException(SolTr.Translate("The questionnaire already has a next version. You cannot create the new questionnaire."));

             string lNewVersion = "";
             // An empty result from CreateNextVersionString falls back to version "1".
             lNewVersion = CommonUtil.CreateNextVersionString(Cntx, lInstance);
             if (string.IsNullOrEmpty(lNewVersion))
                 lNewVersion = "1";

             ArtifactManager lArtifactManager = SolutionFactory.CreateArtifactManager(Cntx);
             // Artifact properties are copied first, then the listed properties; Version and
             // TargetDate come over with them and are overwritten or cleared below.
             lArtifactManager.CopyArtifactProperties(lInstance, lToInstance, false);
             // properties copying
             lModelSrc.CopyInstance(lInstance, lToInstance, "Name,Policy,Description,TargetDate,Version,Propagate,IsCollaborative");
             // relations
             lModelSrc.AddRelation(lInstance, "NextVersion", lToInstance);
             // The link is set in both directions, and the version strings are mirrored: the copy
             // gets the new Version and the source's version as PreviousVersionValue, and the
             // source gets the new one as NextVersionValue.
             lModelSrc.AddRelation(lToInstance, "PreviousVersion", lInstance);

             Cntx.PutValue(lToInstance, "Version", lNewVersion);
             Cntx.PutValue(lToInstance, "PreviousVersionValue", Cntx.GetStrValue(lInstance, "Version"));
             Cntx.PutValue(lInstance, "NextVersionValue", lNewVersion);
             // excluded questions
             lModelSrc.CopyInstance(lInstance, lToInstance, "ExcludedQuestions");
             // question set
             lModelSrc.CopyInstance(lInstance, lToInstance, "QuestionSets");
             // target date
             Cntx.ClearValue(lToInstance, "TargetDate");
             // Status is set after all copying, to the default release status defined for the
             // source's class.
             AlfaReleaseStatusDef statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(lInstance.Class.Name);
             lToInstance.PutValue("Status", statusDef.DefaultStatus);
         }

         [AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
         public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
         {
             try
             {
                 // Only CreateNewVersion is handled: versioning runs before the base handler, then
                 // the view refreshes with a message; other duplication names reach neither step.
                 if (anInfo.Name == "CreateNewVersion")
                 {
                    CreateNewVersion(aSrcRef, anInfo.Reference);
                    base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

                    anInfo.NextOperation = QuanoLix.ButtonOperation.Refresh;
                    anInfo.Message = SolTr.Translate("A new version of the questionnaire was created.");
                }
             }
             catch (Exception e)
             {
                 anObject.ErrorState.Set(e, AppError.Error);
             }
         }

         /// <summary>
         /// Like the add and delete handlers, this only routes base exceptions into ErrorState.
         /// </summary>
         [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
         public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
         {
             try
             {
                 base.OnExecuteAction(anObject, anInfo);
             }
             catch (Exception e)
             {
                 anObject.ErrorState.Set(e, AppError.Error);
             }
         }

         [AlfaMethodAttribute("PresentationObjectHandler", "OnDeleteInstance")]
         public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
         {
             try
             {
                 base.OnDeleteInstance(anObject, anInfo);
             }
             catch (Exception e)
             {
                 anObject.ErrorState.Set(e, AppError.Error);
             }
         }
    }
}
