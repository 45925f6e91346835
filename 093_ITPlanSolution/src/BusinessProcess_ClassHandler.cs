/*
 * Gives a BusinessProcess the mandate mask of its BusinessProcessModel, found by reading the
 * process's Model property.
 */
using System;
using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class BusinessProcess_ClassHandler: ClassHandler_Standard 
    {
        public const string CLSOPER_CREATE = "CreateBusinessProcess";

        public BusinessProcess_ClassHandler() : base()
        {
        }

        #region Event and function

        [AlfaMethod("ClassHandler", "OnGetMandateMask")]
        public int GetMandateMask(AlfaClass aClass, AlfaReference aRef)
        {

            //BusinessProcess 
            try
            {
                // Any dead end returns 1: no process row, an empty Model, no model row, a MinValue
                // mask, or an exception, which is caught and dropped. Example: a model with
                // MANDATEMASK 6 returns 6, and a model without a mask returns 1.
                AlfaSelectSql sql = new AlfaSelectSql(aClass.Name, aRef, "Model");
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                if (ds.Count == 0) return 1;

                AlfaReference mRef = ds.GetReference(0, "Model");
                if (mRef.IsEmpty) return 1;

                sql = new AlfaSelectSql("BusinessProcessModel", mRef, "MANDATEMASK"); //*2024/4/2 MASK to MANDATEMASK
                ds = Cntx.GetDataSet(sql);
                if (ds.Count == 0) return 1;

                var mask = ds.GetInt(0, "MANDATEMASK");
                if (mask != Int32.MinValue) 
                    return mask;
            }
            catch (Exception e)
            {
                string s = e.Message;                
            }

            return 1;
        }

        #endregion
    }

}
