/*
 * Gives newly created assignment instances their class's default release status.
 */
using AlfaCore;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class Assignment_ClassHandler: AlfaExecutable
    {
        public Assignment_ClassHandler() : base() { }

        #region Event and function
        [AlfaMethod("ClassHandler", "OnAfterCreateInstance")]
        public virtual void OnAfterCreateInstance(AlfaInstance anInst)
        {
            SetDefaultReleaseStatus(anInst);
        }
        #endregion 

        #region Helper method

        /// <summary>
        /// Status is written only if the class defines a global Status property and the
        /// release-status manager returns a non-empty default; otherwise the instance is left
        /// unchanged.
        /// </summary>
        private void SetDefaultReleaseStatus(AlfaInstance anInst)
        {
            if (anInst.Class.GlobalProperties.Find("Status") != null)
            {
                var status = Cntx.ModelSource.ReleaseStatusManager.GetObjectDefaultStatus(anInst.Class.Name);
                if (status != "")
                {
                    anInst.PutValue("Status", status);
                }
            }
        }

        #endregion 
    }
}
