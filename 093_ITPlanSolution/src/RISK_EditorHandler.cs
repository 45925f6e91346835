/*
 * Edits two indicator values of a risk, labelled Damage and Probability, each with an "_M" twin
 * control. OnEnterView resolves the two indicator types from the risk's RiskObject and captions
 * the controls. OnGetIndicatorDataSet fills each control with a copy of its type's range list,
 * selecting the stored value. OnExitView reads the selected entries back and writes each as a
 * number plus semantic text. Writing happens only after at least one control received a range
 * list, as recorded in bFullInitialized.
 */
using System;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
#pragma warning disable CS0168
namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class RISK_EditorHandler : AlfaExecutable
    {
        private RiskManager riskMngr;
        private EvaluationManager evMngr;
        private IndicatorType indType1;
        private IndicatorType indType2;
        /// <summary>
        /// Reset on each view entry and set once a control dataset is filled. It keeps OnExitView
        /// from writing when no control ever showed a range list.
        /// </summary>
        private bool bFullInitialized;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                bFullInitialized = false;
                riskMngr = new RiskManager(Cntx);
                evMngr = new EvaluationManager(Cntx);

                AlfaReference riskObjRef = Cntx.GetRefValue(aView.BaseReference, "RiskObject");
                AlfaReference indTypeRef1 = AlfaReference.Empty, indTypeRef2 = AlfaReference.Empty;
                // Both references are filled by the risk manager from the risk object. A null type
                // returned below makes every later step skip that pair of controls.
                riskMngr.GetRiskIndicatorTypesForObject(riskObjRef, ref indTypeRef1, ref indTypeRef2);

                indType1 = evMngr.GetIndicatorType(indTypeRef1);
                indType2 = evMngr.GetIndicatorType(indTypeRef2);

                if (indType1 != null)
                {
                    // The plain control shows the type name as it is, while the _M control shows
                    // it through Tr.TranslateMM.
                    IAlfaControl ctrl = aView.FindControl("Damage");
                    if (ctrl != null)
                        ctrl.Caption = indType1.Name;

                    ctrl = aView.FindControl("Damage_M");
                    if (ctrl != null)
                        ctrl.Caption = Tr.TranslateMM(indType1.Name);
                }

                if (indType2 != null)
                {
                    IAlfaControl ctrl2 = aView.FindControl("Probability");
                    if (ctrl2 != null)
                        ctrl2.Caption = indType2.Name;
                    ctrl2 = aView.FindControl("Probability_M");
                    if (ctrl2 != null)
                        ctrl2.Caption = Tr.TranslateMM(indType2.Name);
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetIndicatorDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // The control name doubles as the property name on the risk, so both the stored
                // value and its later write use "Damage", "Damage_M" and so on. A value of
                // double.MinValue means nothing is stored.
                double indValue = Cntx.GetRealValue(aView.BaseReference, aCtrl.Name);

                switch (aCtrl.Name)
                {
                    case "Damage":
                    case "Damage_M":
                        // A missing type or an empty range list leaves the control without data,
                        // and does not set bFullInitialized.
                        if (indType1 == null || AlfaDataSet.IsNullOrEmpty(indType1.RangeDataSet))
                            break;

                        // Selection is made on a fresh copy rather than on the indicator type's
                        // own RangeDataSet.
                        AlfaDataSet ds = Cntx.CreateDataSet();
                        ds.CopyFrom(indType1.RangeDataSet);
                        aCtrl.DataSet = ds;
                        bFullInitialized = true;

                        if (indValue != double.MinValue)
                        {
                            string indValueTxt = indType1.GetSemanticValue(indValue);
                            aCtrl.DataSet.Select(indValueTxt, true);
                        }
                        else aCtrl.DataSet.Select(aCtrl.DataSet.Count - 1, true);
                        break;

                    case "Probability":
                    case "Probability_M":
                        if (indType2 == null || AlfaDataSet.IsNullOrEmpty(indType2.RangeDataSet))
                            break;

                        AlfaDataSet ds2 = Cntx.CreateDataSet();
                        ds2.CopyFrom(indType2.RangeDataSet);
                        aCtrl.DataSet = ds2;
                        bFullInitialized = true;

                        if (indValue != double.MinValue)
                        {
                            string indValueTxt = indType2.GetSemanticValue(indValue);
                            aCtrl.DataSet.Select(indValueTxt, true);
                        }
                        else aCtrl.DataSet.Select(aCtrl.DataSet.Count - 1, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Returns the numeric value of the first column's text in the first selected row. It
        /// returns double.MinValue when the control has no dataset or nothing is selected, and
        /// callers take that to mean the property is left unchanged.
        /// </summary>
        private double GetPropertyValue(IAlfaView aView, string aName, IndicatorType anIndType)
        {
            AlfaDataSet ds = aView.GetControlDataSet(aName);
            if (ds != null)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds[i].IsSelected == true)
                    {
                        string val = ds[i].GetString(0, false);
                        return anIndType.GetNumericValue(val);
                    }
                }
            }

            return double.MinValue;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
                return;

            // With no control filled by OnGetIndicatorDataSet, leaving the view writes nothing.
            if (bFullInitialized == false)
                return;

            try
            {
                AlfaInstance riskInst = Cntx.GetInstance(aView.BaseReference);

                // Damage
                if (indType1 != null)
                {
                    string prpName = "Damage";
                    double prpValue = GetPropertyValue(aView, prpName, indType1);
                    if (prpValue != double.MinValue)
                    {
                        // The number is stored under the control's name, and its semantic text
                        // under that name plus "_SemValue", such as "Damage_SemValue". The text is
                        // regenerated from the number, not copied from the control.
                        riskInst.PutValue(prpName, prpValue);
                        riskInst.PutValue(prpName + "_SemValue", indType1.GetSemanticValue(prpValue));
                    }

                    prpName = "Damage_M";
                    prpValue = GetPropertyValue(aView, prpName, indType1);
                    if (prpValue != double.MinValue)
                    {
                        riskInst.PutValue(prpName, prpValue);
                        riskInst.PutValue(prpName + "_SemValue", indType1.GetSemanticValue(prpValue));
                    }
                }

                // Probability
                if (indType2 != null)
                {
                    string prpName = "Probability";
                    double prpValue = GetPropertyValue(aView, prpName, indType2);
                    if (prpValue != double.MinValue)
                    {
                        riskInst.PutValue(prpName, prpValue);
                        riskInst.PutValue(prpName + "_SemValue", indType2.GetSemanticValue(prpValue));
                    }

                    prpName = "Probability_M";
                    prpValue = GetPropertyValue(aView, prpName, indType2);
                    if (prpValue != double.MinValue)
                    {
                        riskInst.PutValue(prpName, prpValue);
                        riskInst.PutValue(prpName + "_SemValue", indType2.GetSemanticValue(prpValue));
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
#pragma warning restore CS0168
