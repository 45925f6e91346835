/*
 * Shows any model object as an attribute/value list that is built once when the view opens and
 * handed out unchanged on each presentation request. The first two rows hold the class and the
 * reference, then one row follows for each global property with a non-empty value.
 */
using System;
using QuanoLix;
using AlfaCore;

using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("EditorHandler")]
    public class ARIS_GenericEditor : AlfaExecutable
   {
        /// <summary>
        /// Built in OnEnterView; it stays null if entry failed before creating it, and
        /// OnGetAttributeData then hands out null.
        /// </summary>
        AlfaDataSet dsAttr;

        public ARIS_GenericEditor()
        { }
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
                dsAttr = Cntx.CreateDataSet();
                dsAttr.AddColumn("ATTR", AlfaValueType.String, true);
                dsAttr.AddColumn("VALUE", AlfaValueType.String, true);
                dsAttr.AddEmptyRow();
                dsAttr.PutValue(dsAttr.Count - 1, "ATTR", "BRIRITOR_CLASS");
                string sClassName = inst.Class.Name;
                // When the helper maps class name C to a different display name D, the value
                // becomes "D (C)"; otherwise only the class name is shown.
                string sDisplayClass = AlfaCore.ArisHelper.GetTypeName(sClassName);
                if (sDisplayClass != sClassName)
                  sClassName = sDisplayClass + " (" + sClassName + ")";
                dsAttr.PutValue(dsAttr.Count - 1, "VALUE", sClassName);
                dsAttr.AddEmptyRow();
                dsAttr.PutValue(dsAttr.Count - 1, "ATTR", "BRIRITOR_REF");
                dsAttr.PutValue(dsAttr.Count - 1, "VALUE", inst.Reference.ToString());
                // Walks the class's global property list and reads the instance value at the same
                // index, so the two must line up; null or empty values add no row.
                for (int i = 0; i < inst.Class.GlobalProperties.Count; ++i)
                {
                    AlfaValue val = inst.Properties[i];
                    if (!AlfaValue.IsNullOrEmpty(val))
                    {
                        dsAttr.AddEmptyRow();
                        // Property names also pass through GetTypeName for display.
                        string attr = AlfaCore.ArisHelper.GetTypeName(inst.Class.GlobalProperties[i].Name);
                        dsAttr.PutValue(dsAttr.Count - 1, "ATTR", attr);
                        dsAttr.PutValue(dsAttr.Count - 1, "VALUE", val.ToString());
                    }
                }

                dsAttr.Info = new AlfaDataSetInfo();
                dsAttr.Info.CreateColInfo(SolTr.Translate("Attribute"), dsAttr.GetColIndex("ATTR"));
                dsAttr.Info.CreateColInfo(SolTr.Translate("Value"), dsAttr.GetColIndex("VALUE"));
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e);
            }
        }
    
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetAttributeData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Returns the list built on entry without rebuilding it, so values changed after
                // entry show only when the view is entered again.
                anObject.DataSet = dsAttr;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
   }
}
