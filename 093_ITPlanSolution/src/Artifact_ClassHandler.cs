/*
 * When an artifact is created, it gets its default object state, then its default release status,
 * then its default responsibility, in that order. BaselineObject_ClassHandler inherits this
 * behaviour.
 */
using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
    [AlfaClass("ClassHandler")]
    public class Artifact_ClassHandler: AlfaExecutable
    {
        public Artifact_ClassHandler() : base() { }

        #region Event and function
        [AlfaMethod("ClassHandler", "OnAfterCreateInstance")]
        public virtual void OnAfterCreateInstance(AlfaInstance anInst)
        {
            ObjectStateManager.SetDefaultState(Cntx, anInst);
            ArtifactManager.SetDefaultReleaseStatus(Cntx, anInst);
            ArtifactManager.CreateDefaultResponisibility(Cntx, anInst);


        }

        [AlfaMethod("ClassHandler", "OnUpdateFromExternalRefData")]
        public virtual void OnUpdateFromExternalRefData(AlfaCore.AlfaInstance anInst)
        {
            Cntx.IsInstanceNew(anInst.Reference);
        }
        

        #endregion
    }
}
