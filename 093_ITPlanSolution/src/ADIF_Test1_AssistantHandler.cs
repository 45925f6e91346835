/*
 * Supplies the data and lifecycle callbacks for an assistant editor view. Entering the view only
 * calls Init. Two control-data callbacks fill controls with fixed string lists, and the second
 * list depends on the value currently chosen in the "string2" control. On exit, the handler builds
 * an import scheme that points at a code-based data class and reads several values from the view's
 * base reference.
 */
using System;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ADIF_Test1_AssistantHandler : ADIF_AssistantHandlerBase
    {
        /// <summary>
        /// Returns a new ErrorState and does not look at the scheme.
        /// </summary>
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            return new ErrorState();
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetString2Values(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray sArr = new();
                sArr.Add("option 1");
                sArr.Add("option 2");
                sArr.Add("option 3");

                // These three strings must match the case labels in OnGetString3Values exactly.
                // That method picks its list by comparing the "string2" control value against
                // them.
                AlfaDataSet ds = Cntx.CreateStringDataSet(sArr, false, false);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                // Exceptions are recorded on the view's ErrorState and are not rethrown, so the
                // control keeps whatever data set it had before.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetString3Values(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaStrArray sArr = new();
                // The comparison below is an exact string match. For example, "option 2" yields
                // config 2.1 to 2.3. Any other value, including an empty one, leaves sArr empty,
                // so the control receives an empty data set.
                string s = aView.GetControlValue("string2");

                switch (s)
                {
                    case "option 1":
                        sArr.Add("config 1.1");
                        sArr.Add("config 1.2");
                        sArr.Add("config 1.3");
                        break;
                    case "option 2":
                        sArr.Add("config 2.1");
                        sArr.Add("config 2.2");
                        sArr.Add("config 2.3");
                        break;
                    case "option 3":
                        sArr.Add("config 3.1");
                        sArr.Add("config 3.2");
                        sArr.Add("config 3.3");
                        break;

                }

                AlfaDataSet ds = Cntx.CreateStringDataSet(sArr, false, false);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            ADIF_ImportScheme scheme = new();
            scheme.AssemblyName = "ITPlan";
            scheme.AssemblyClass = "ITPlanSolution.ADIF_DataFromCode_Test";
            // The method entry is added only when the first item of the new scheme implements
            // ADIF_IMethodContainer. Otherwise the scheme keeps only its assembly settings.
            if(scheme.Items[0] is ADIF_IMethodContainer ims)
            {
                AlfaMethod method = new AlfaMethod();
                method.Name = "GetImportData";
                method.Type = "OnGetImportData";
                ims.Methods.Add(method);
            }

            string s = Cntx.GetStrValue(aView.BaseReference, "String1");
            string s2 = Cntx.GetStrValue(aView.BaseReference, "String2");
            string s3 = Cntx.GetStrValue(aView.BaseReference, "String3");
            bool b = Cntx.GetBoolValue(aView.BaseReference, "Bool1");
            AlfaStrArray sArr = Cntx.GetStrArrayValue(aView.BaseReference, "Strings");

            switch (s)
            {
                case "option 1":
                    break;
                case "option 2":
                    break;
                case "option 3":
                    break;

            }
        }
    }
}
