/*
 * Editor for a stack element. It resolves the element's component, shows its name and version,
 * lists that component's stacks, and, when the chosen stack changes, updates the deployment
 * elements that use this stack element. OnEnterView must run first, because the stack list and the
 * exit logic read the component and stack it stores in fields.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class STK_Element_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// compRef is the resolved component whose stacks are listed. compStackRef is the stack
        /// held when the view opened, used to detect a change on exit.
        /// </summary>
        AlfaReference compRef = AlfaReference.Empty;
        AlfaReference compStackRef = AlfaReference.Empty;
        
        public STK_Element_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                compRef = Cntx.GetRefValue(aView.BaseReference, "Component");
                compStackRef = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                string compClass = Cntx.GetClassName(compRef);
                switch (compClass)
                {
                    case "PlatformElement":
                        // A platform element is replaced by the component it wraps.
                        compRef = Cntx.GetRefValue(compRef, "Component");
                        break;
                    case "LocalComponent":
                        AlfaDataSet ds = Cntx.GetDataSet(compRef, "Standard,Component", "");
                        // Without data for the local component, the method returns early and Name
                        // is not updated.
                        if (ds.Count == 0)
                        {
                            return;
                        }
                        AlfaReference standardComp = ds.GetReference(0, "Component");
                        bool isStandard = ds.GetBool(0, "Standard");
                        // A local component marked Standard and linked to a component uses that
                        // component's stacks. Otherwise its stack control is hidden.
                        if (!standardComp.IsEmpty & isStandard)
                        {
                            compRef = standardComp;
                        }
                        else
                        {
                            IAlfaControl statusCtrl = aView.FindControlByProperty("ComponentStack");
                            if (statusCtrl != null)
                            {
                                statusCtrl.Visible = false;
                            }
                        }
                        break;
                }

                AlfaDataSet objDs = Cntx.GetDataSet(compRef, "Name,Version", "");
                if (objDs.Count > 0)
                {
                    // Name becomes the name and version joined by " v."; for example, Tomcat with
                    // version 9 gives "Tomcat v.9".
                    Cntx.PutValue(aView.BaseReference, "Name", objDs.GetCombinedString(0, "Name,Version", " v.", true));
                }   
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetComponentStacks(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // With no component, the stack control receives no data.
                if (compRef.IsEmpty)
                {
                    return;
                }
                AlfaDataSet ds = StackManager.GetObjectStacksDataSet(Cntx, compRef);
                StackManager.FormatStackDataSet(ds);

                // The blank first row allows no stack to be chosen.
                ds.InsertRow(0);
                AlfaReference sref = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                if (!sref.IsEmpty)
                {
                    ds.Select(sref);
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                aCtrl.DataSet = ArtifactEditorHandler.CreateObjectStatesDataSet(Cntx, aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                AlfaReference newStackRef = Cntx.GetRefValue(aView.BaseReference, "ComponentStack");
                // Deployment elements are touched only when the stack differs from the one held on
                // entry.
                if (!newStackRef.Equals(compStackRef))
                {
                    if (newStackRef.IsEmpty)
                    {
                        // Clearing the stack also clears the stack and used deployment on every
                        // deployment element referencing this stack element.
                        AlfaUpdateSql sql2 = new AlfaUpdateSql("DeploymentElement");
                        sql2.Update = $"ComponentStack = NULL, UsedDeployment = NULL";
                        sql2.Where = "StackElement = '" + aView.BaseReference?.ToString() + "'";
                        Cntx.ModelSource.ExecuteCommandSql(sql2);
                    }
                    else
                    {
                        AlfaUpdateSql sql = new AlfaUpdateSql("DeploymentElement");
                        // A new stack is written to those deployment elements, and their
                        // UsedDeployment is reset.
                        sql.Update = $"ComponentStack = '{newStackRef}', UsedDeployment = NULL";
                        sql.Where = "StackElement = '" + aView.BaseReference?.ToString() + "'";
                        Cntx.ModelSource.ExecuteCommandSql(sql);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
