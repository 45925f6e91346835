/*
 * Fills the editor's class-list control from the EnvironmentDefClasses enum, showing each class
 * name with its translated caption. Class names already stored in the edited object's
 * ApplyToClasses are then marked as selected. The enter and exit handlers do nothing, and
 * exceptions are reported to the view's error state instead of being thrown.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    ///<summary>
    ///EditorHandler for the EnvironmentDef class
    ///<summary>
    ///</summary>

    [AlfaClass("EditorHandler")]
    public class ENVDEF_EditorHandler : AlfaExecutable
    {
        protected AlfaReference boRef = null;
        protected AlfaDataSet dsObjects = null;

		//<summary>ENVDEF_EditorHandler constructor</summary>
        public ENVDEF_EditorHandler()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // If the enum is not defined in the model, the method returns and the control gets
                // no data set.
                AlfaEnum e = Cntx.ModelSource.EnumManager.FindEnum("EnvironmentDefClasses");
                if (e == null)
                    return;
                AlfaStrArray arr = e.Content;
                AlfaDataSet ds = Cntx.CreateDataSet("Enum", "Enum");
                for (int i = 0; i < arr.Count; i++)
                {
                    string className = arr[i];
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    // Each row keeps the raw class name as its value. Only a non-empty name gets a
                    // translated caption, so an empty enum entry still produces a row, but with no
                    // translation.
                    AlfaStrValue val = new AlfaStrValue(className);
                    if (!string.IsNullOrEmpty(className))
                    {
                        string trClassName = CommonUtil.GetClassTrCaption(Cntx, className);
                        val.TranslatedDatum = trClassName;
                    }
                    row[0].Set(val);
                }

                // Selection runs only after every row exists. It matches the stored class names
                // against the row values built above.
                AlfaStrArray applyToClasses = Cntx.GetStrArrayValue(aView.BaseReference, "ApplyToClasses");

                for (int i = 0; i < applyToClasses.Count; i++)
                {
                    ds.Select(applyToClasses[i], true);
                }

                aCtrl.DataSet = ds;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {

            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

    }

}
