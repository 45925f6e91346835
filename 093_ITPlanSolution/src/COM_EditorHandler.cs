/*
 * Component editor that keeps related data consistent when a component is saved. On entry it
 * records the component's name, version and ICT object. For a "LocalComponent" it also hides the
 * Standard checkbox unless the object is linked to a component or is marked standard. On a
 * confirmed exit it validates the domain and, for components that already existed, updates local
 * components and platform elements. It renames when the name or version differs from the recorded
 * values, and switches the ICT object when that reference changed.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COM_EditorHandler : ArtifactEditorHandler
    {
        ComponentManager _compMngr = null;
        /// <summary>
        /// Created on first use from the context and reused for the rest of the editor's life.
        /// </summary>
        ComponentManager ComponentMngr
        {
            get
            {
                if (_compMngr == null)
                    _compMngr = SolutionFactory.CreateComponentManager(this.Cntx);
                return _compMngr;
            }
        }
        /// <summary>
        /// Name and version as they were on entry; OnExitView compares them with the saved values
        /// to decide whether to rename.
        /// </summary>
        private AlfaValue oldName;
        private string oldVersion = "";
        private string releaseStatus = "";
        /// <summary>
        /// ICT object reference on entry; a different reference on exit triggers ChangeICTObject.
        /// </summary>
        private AlfaReference ictObject = AlfaReference.Empty;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                oldName = Cntx.GetValue(aView.BaseReference, "Name").GetCopy();
                oldVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
                releaseStatus = Cntx.GetStrValue(aView.BaseReference, "Status", false);
                ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                if (Cntx.GetClassName(aView.BaseReference) == "LocalComponent")
                {
                    IAlfaControl std = aView.FindControl("cbxStandard");
                    if (std != null)
                    {
                        AlfaReference compReference = Cntx.GetRefValue(aView.BaseReference, "Component");
                        bool isStandardLocal = Cntx.GetBoolValue(aView.BaseReference, "Standard");

                        // The checkbox stays visible for a local component that has a component
                        // link or is already marked standard.
                        if (compReference.IsEmpty && !isStandardLocal)
                            std.Visible = false;
                    }
                }



            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled view skips the base handling and every update below.
            if (!bRes)
                return;

            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                ValidateObjectDomain(aView);
                // The update and rename steps apply only to components that already existed; new
                // ones skip them, but the ICT object check below still runs.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    ComponentMngr.UpdateLocalComponents(aView.BaseReference);
                    ComponentMngr.UpdatePlatformElements(aView.BaseReference);
                    AlfaValue name = Cntx.GetValue(aView.BaseReference, "Name");
                    string ver = Cntx.GetStrValue(aView.BaseReference, "Version");
                    // A change in either name or version is enough to trigger renaming.
                    if (!AlfaTrValue.CompareValues(name, oldName) || ver != oldVersion)
                        ComponentManager.ChangeComponentName(Cntx, aView.BaseReference);
                }
                AlfaReference newictObj = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
                if (!this.ictObject.Equals(newictObj))
                    ICTObjectVersionManager.ChangeICTObject(Cntx, aView.BaseReference, newictObj);

               

            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

    }

}
