using QuanoLix;
using AlfaCore;
 
using System;

namespace ITPlanSolution
{

    [AlfaClass("ClassHandler")]
    public class BusinessProcessModel_ClassHandler : AlfaExecutable
    {
        public BusinessProcessModel_ClassHandler() : base() { }

        /// <summary>
        /// When a model's mandates change, every BusinessProcess whose Model contains the model
        /// reference gets the same mask in one direct update. Errors stop the update and reach the caller.
        /// </summary>
        [AlfaMethod("ClassHandler", "OnChangeMandates")]
        public void OnChangeMandates(QuanoLix.AlfaReference aRef, int aMask)
        {
            //BusinessProcess 
            try
            {
                AlfaUpdateSql instUp = new AlfaUpdateSql("BusinessProcess");
                instUp.StrongCheck = false;
                instUp.Where = "Model CONTAINS '" + aRef + "'";
                instUp.Update = "MANDATEMASK = " + aMask.ToString();
                Cntx.ModelSource.ExecuteCommandSqlDirect(instUp, false);                
            }
            catch (Exception e)
            {
                string s = e.Message;
                throw;
            }
        }
    }
}
