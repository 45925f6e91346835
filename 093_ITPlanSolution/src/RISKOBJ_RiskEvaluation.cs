/*
 * Shows and edits the risks of one risk object. CreateDataSet lists the object's Risk rows,
 * turning damage and probability (raw and mitigated) into translated semantic strings and bolding
 * the rows that match the object's current result indicators. It also collects the template risk
 * sets that fit the object. It keeps the risk object, its group, its artifact and the template
 * list in fields that the other handlers read, so OnGetData must have run on this instance before
 * create, copy or select actions work on the right object. After risks are copied, edited or
 * deleted, RiskManager recomputes the object's result indicators.
 */
using System;
using System.Collections.Generic;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;
using ObdaLix;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISKOBJ_RiskEvaluation : AlfaExecutable
    {
        public RISKOBJ_RiskEvaluation() { }

        bool bInitialized = false;

        RiskManager riskMngr;
        EvaluationManager evMngr;

        /// <summary>
        /// The fields below are filled by CreateDataSet and read by the action handlers; until then
        /// they hold AlfaReference.Empty or null.
        /// </summary>
        AlfaReference riskObjRef = AlfaReference.Empty;

        AlfaInstance riskObjInst;
        AlfaReference artifactRef = AlfaReference.Empty;
        AlfaReference riskGroup = AlfaReference.Empty;

        /// <summary>
        /// Risk sets that fit the artifact's class and the group's template, rebuilt on each
        /// CreateDataSet; it drives the CopyFromRiskSet button and selector.
        /// </summary>
        AlfaDataSet dsTemplate;

        /// <summary>
        /// riskMngr and evMngr stay null until the first CreateDataSet, and the edit, copy and
        /// delete handlers rely on that call having happened.
        /// </summary>
        void Init()
        {
            if (bInitialized) return;

            bInitialized = true;

            this.riskMngr = new RiskManager(this.Cntx);
            this.evMngr = new EvaluationManager(this.Cntx);
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                anObject.DataSet = this.CreateDataSet(anObject.BaseReference);

                // dsTemplate has just been rebuilt, so the CopyFromRiskSet button is disabled
                // whenever no risk set fits the current object.
                if (dsTemplate.Count == 0)
                {
                    anObject.EnableButton("CopyFromRiskSet", false);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        public AlfaDataSet CreateDataSet(AlfaReference aRiskObj)
        {
            this.Init();

            this.riskObjRef = aRiskObj;
            this.riskObjInst = this.Cntx.ModelSource.GetInstance(riskObjRef);
            if (this.riskObjInst == null)
                return null;

            // Group supplies both the risk template and the sibling objects offered for copying;
            // Object is the artifact that new risks are attached to.
            this.riskGroup = Cntx.GetRefValue(riskObjInst, "Group");

            this.artifactRef = this.Cntx.GetRefValue(riskObjInst, "Object");

            ////////////////////////////////

            this.CreateTemplateDataSet();

            /////////////////////////////////////

            AlfaSql anSql = new AlfaSql("Risk", "Position,Name,Description,Damage,Probability,Mitigation,Damage_M,Probability_M", "Position,Name");

            // The query sorts by Position and then Name, and Position is removed afterwards, so
            // the order survives without the column being shown.
            anSql.Where = "RiskObject CONTAINS '" + aRiskObj + "'";

            AlfaDataSet ds = this.Cntx.GetDataSet(anSql);
            ds.RemoveColumn("Position");

            ///////////////////////////////////////////

            AlfaReference impactTypeRef = AlfaReference.Empty;
            AlfaReference probabilityTypeRef = AlfaReference.Empty;

            // Fills both references through ref parameters; the code below handles a null
            // IndicatorType for either, leaving that type's string columns unfilled.
            this.riskMngr.GetRiskIndicatorTypesForObject(aRiskObj, ref impactTypeRef, ref probabilityTypeRef);

            IndicatorType damageType = this.evMngr.GetIndicatorType(impactTypeRef);
            IndicatorType probabilityType = this.evMngr.GetIndicatorType(probabilityTypeRef);

            // The string columns are added even when a type is null, so the GetColIndex calls
            // below always find them.
            ds.AddColumn("DamageStr", AlfaValueType.Reference);
            ds.AddColumn("ProbabilityStr", AlfaValueType.Reference);

            ds.AddColumn("DamageStr_M", AlfaValueType.Reference);
            ds.AddColumn("ProbabilityStr_M", AlfaValueType.Reference);

            for (int i = 0; i < ds.Count; i++)
            {
                if (damageType != null)
                {
                    double aVal = ds.GetReal(i, "Damage");
                    ds.PutValue(i, "DamageStr", damageType.GetSemanticValueTr(aVal));

                    aVal = ds.GetReal(i, "Damage_M");
                    ds.PutValue(i, "DamageStr_M", damageType.GetSemanticValueTr(aVal));
                }

                if (probabilityType != null)
                {
                    double aVal = ds.GetReal(i, "Probability");
                    ds.PutValue(i, "ProbabilityStr", probabilityType.GetSemanticValueTr(aVal));

                    aVal = ds.GetReal(i, "Probability_M");
                    ds.PutValue(i, "ProbabilityStr_M", probabilityType.GetSemanticValueTr(aVal));
                }
            }

            ///////////////////////////////////////////

            anSql = new AlfaSql("Indicator", "Value,Aspect,IndicatorType");
            // Reads this object's own non-null indicator values of the two types; rows without an
            // Aspect hold the unmitigated result, rows with one hold the mitigated result.
            anSql.Where = "(AND Value IS NOT NULL Object CONTAINS '" + aRiskObj + "' (OR IndicatorType CONTAINS '" + impactTypeRef + "' IndicatorType CONTAINS '" + probabilityTypeRef + "'))";

            AlfaDataSet aDS = this.Cntx.GetDataSet(anSql);

            if (aDS.Count > 0)
            {
                // double.MinValue stands for "not found"; when several rows feed the same slot,
                // the last one read wins.
                double aImpact = double.MinValue;
                double aProbability = double.MinValue;

                double aImpactM = double.MinValue;
                double aProbabilityM = double.MinValue;

                for (int i = 0; i < aDS.Count; i++)
                {
                    double aVal = aDS.GetReal(i, "Value");

                    AlfaReference aType = aDS.GetReference(i, "IndicatorType");
                    AlfaReference anAspect = aDS.GetReference(i, "Aspect");

                    if (aType.Equals(impactTypeRef))
                    {
                        if (anAspect.IsEmpty == true)
                            aImpact = aVal;
                        else
                            aImpactM = aVal;
                    }

                    if (aType.Equals(probabilityTypeRef))
                    {
                        if (anAspect.IsEmpty == true)
                            aProbability = aVal;
                        else
                            aProbabilityM = aVal;
                    }
                }

                for (int i = 0; i < ds.Count; i++)
                {
                    double aDIm = ds.GetReal(i, "Damage");
                    double aPr = ds.GetReal(i, "Probability");

                    // For example, if the object's impact is 3 and its probability is 2, every
                    // risk row with Damage 3 and Probability 2 gets bold DamageStr and
                    // ProbabilityStr cells; the mitigated pair is compared separately against
                    // aImpactM and aProbabilityM.
                    if (aDIm == aImpact && aPr == aProbability)
                    {
                        ds.CreateCellInfo(i, ds.GetColIndex("DamageStr"), true).Font = ds.GetFont(DSStyle.BoldFont);
                        ds.CreateCellInfo(i, ds.GetColIndex("ProbabilityStr"), true).Font = ds.GetFont(DSStyle.BoldFont);
                    }

                    aDIm = ds.GetReal(i, "Damage_M");
                    aPr = ds.GetReal(i, "Probability_M");

                    if (aDIm == aImpactM && aPr == aProbabilityM)
                    {
                        ds.CreateCellInfo(i, ds.GetColIndex("DamageStr_M"), true).Font = ds.GetFont(DSStyle.BoldFont);
                        ds.CreateCellInfo(i, ds.GetColIndex("ProbabilityStr_M"), true).Font = ds.GetFont(DSStyle.BoldFont);
                    }
                }
            }


            // Captions and widths are set only for Name, Description, the string columns and
            // Mitigation; the raw Damage, Probability and _M columns receive none.
            ds.Info = new AlfaDataSetInfo();

            ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 20);
            ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("Description"), 20);

            // The unmitigated damage caption needs damageType, and the probability caption needs
            // both types; in the mitigated pair, both need probabilityType and the damage caption
            // also needs damageType.
            if (damageType != null)
            {
                ds.Info.CreateColInfo(Tr.TranslateMM(damageType.Name), ds.GetColIndex("DamageStr"), 10);
                if (probabilityType != null)
                    ds.Info.CreateColInfo(Tr.TranslateMM(probabilityType.Name), ds.GetColIndex("ProbabilityStr"), 10);
            }

            ds.Info.CreateColInfo(SolTr.Translate("Suggested Mitigation Actions"), ds.GetColIndex("Mitigation"), 20);

            if (probabilityType != null)
            {
                if (damageType != null)
                    ds.Info.CreateColInfo(Tr.TranslateMM(damageType.Name) + " " + SolTr.Translate("(Mitigated)"), ds.GetColIndex("DamageStr_M"), 10);
                ds.Info.CreateColInfo(Tr.TranslateMM(probabilityType.Name) + " " + SolTr.Translate("(Mitigated)"), ds.GetColIndex("ProbabilityStr_M"), 10);
            }

            return ds;
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new Risk is tied to the risk object and artifact remembered by the last
                // CreateDataSet.
                AlfaInstance anInstance = anInfo.Instance;

                anInstance.PutValue("RiskObject", this.riskObjRef);
                anInstance.PutValue("Object", this.artifactRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {

                String aCommandName = anInfo.Name;
                switch (aCommandName)
                {
                    case "CopyFromRiskSet":
                        {
                            // anInfo.Reference is the risk set chosen in the selector built by
                            // OnGetSelector.
                            riskMngr.CreateObjectRisksFromRiskSet(this.riskObjRef, this.artifactRef, anInfo.Reference);
                            riskMngr.CreateRiskObjectResultIndicators(this.riskObjRef);

                            break;
                        }
                    case "CopyFromObject":
                        {
                            // anInfo.Reference is the sibling risk object picked from the group
                            // list.
                            riskMngr.CreateObjectRisksFromObject(this.riskObjRef, this.artifactRef, anInfo.Reference);
                            riskMngr.CreateRiskObjectResultIndicators(this.riskObjRef);

                            break;
                        }
                    case "CopyFromThreat":
                        {
                            // Nothing is saved here: a new Risk is prepared with the selected
                            // threat's name and links, then handed back through anInfo.Instance.
                            AlfaInstance anInfoInst = this.Cntx.CreateInstance("Risk");
                            anInfoInst.PutValue("Name", this.Cntx.GetStrValue(anInfo.Reference, "Name"));
                            anInfoInst.PutValue("RiskObject", this.riskObjRef);
                            anInfoInst.PutValue("Object", this.artifactRef);
                            anInfoInst.PutValue("Threat", anInfo.Reference);
                            anInfo.Instance = anInfoInst;

                            break;
                        }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, Boolean bRes)
        {
            try
            {
                // Any edit to a risk can change its damage or probability, so the object's result
                // indicators are recomputed after every edit.
                riskMngr.CreateRiskObjectResultIndicators(this.riskObjRef);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "DeleteAction")
                {
                    AlfaRefArray anArray = anObject.GetSelection();
                    // An empty selection returns before any transaction is opened.
                    if (anArray.Count == 0)
                        return;

                    Cntx.StartTransaction();

                    // bSucceeded becomes true only after every delete. If any delete throws, the
                    // finally block passes false to EndTransaction, and the exception then reaches
                    // the outer catch.
                    bool bSucceeded = false;
                    try
                    {
                        for (int i = 0; i < anArray.Count; i++)
                        {
                            Cntx.DeleteInstance(anArray[i]);
                        }

                        bSucceeded = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bSucceeded);
                    }

                    if (bSucceeded)
                    {
                        // Indicators are recomputed only after all deletes succeeded.
                        riskMngr.CreateRiskObjectResultIndicators(this.riskObjRef);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                String aCommandName = anInfo.Name;
                switch (aCommandName)
                {
                    case "CopyFromRiskSet":
                        {
                            // With no template risk sets, the selector is left unset and the
                            // method returns without an error.
                            if (AlfaDataSet.IsNullOrEmpty(this.dsTemplate))
                            {
                                return;
                            }

                            anInfo.SelectorInfo.DataSet = dsTemplate;
                            anInfo.SelectorInfo.Caption = SolTr.Translate("Select Risk Set To Be Copied");
                            anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

                            break;
                        }
                    case "CopyFromObject":
                        {
                            AlfaSql anSql = new AlfaSql("RiskObject", "Name", "Name");
                            // Lists the risk objects in this object's group; the current object is
                            // then removed so it is not offered as its own source.
                            anSql.Where = "Group CONTAINS '" + riskGroup + "'";

                            AlfaDataSet dsGroup = this.Cntx.GetDataSet(anSql);
                            dsGroup.Rows.Remove(riskObjRef);

                            if (AlfaDataSet.IsNullOrEmpty(dsGroup))
                            {
                                // Thrown so that the outer catch records it as the handler's error
                                // state.
                                throw new AlfaSolutionException(SolTr.Translate("No objects have been found in the current group."));
                            }

                            anInfo.SelectorInfo.DataSet = dsGroup;
                            anInfo.SelectorInfo.Caption = SolTr.Translate("Select Object(s) with Risks To Be Copied");
                            anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;

                            break;
                        }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        void CreateTemplateDataSet()
        {
            // Risk sets are matched through RiskClassSetting on the artifact's
            // class-and-stereotype name and on the risk template of the object's group.
            String aClass = Cntx.ModelSource.GetClassAndStereotypeName(artifactRef);

            AlfaReference templReference = Cntx.GetRefValue(riskGroup, "RiskTemplate");
            AlfaSql anSql = new AlfaSql("RiskSet", "RiskSet.Name", "RiskSet.Name");
            anSql.Join = "INNERJOIN RiskClassSetting ON RiskSet.RiskClassSetting = RiskClassSetting.REFSTR";
            anSql.Where = "(AND RiskClassSetting.ClassName = '" + aClass + "' RiskClassSetting.Template CONTAINS '" + templReference + "')";

            this.dsTemplate = this.Cntx.GetDataSet(anSql);

            dsTemplate.Info = new AlfaDataSetInfo();
            dsTemplate.Info.CreateColInfo(SolTr.Translate("Risk Sets"), dsTemplate.GetColIndex("RiskSet.Name"));
        }
    }
}
