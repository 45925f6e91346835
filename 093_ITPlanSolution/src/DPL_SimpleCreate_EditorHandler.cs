/*
 * Prepares a new deployment for an object, lets the user choose a stack for it, and on confirmed
 * exit creates the stack and deployment elements that match that choice. OnEnterView stores the
 * object reference and its display name in fields. OnGetStacks stores the names of the existing
 * stacks and adds two placeholder rows whose references carry instance ids 1 and 2. OnExitView
 * branches on the chosen reference's InstanceId: create a new uniquely named stack, deploy without
 * a stack but with the object's parts, or link an existing stack.
 */
namespace ITPlanSolution
{
    using System;
    using QuanoLix;
    using PrideRen;
    using AlfaCore;

    [AlfaClass("EditorHandler")]
    public class DPL_SimpleCreate_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// objRef and name are filled by OnEnterView; stackNames is filled by OnGetStacks and read
        /// by CreateUniqueStackName, so it stays empty if the stack list was never loaded.
        /// </summary>
        private AlfaReference objRef = AlfaReference.Empty;
        private string name = "";
        private AlfaStrArray stackNames = new AlfaStrArray();

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                this.objRef = this.Cntx.GetRefValue(aView.BaseReference, "Object");
                var dsRef = this.Cntx.GetDataSet(this.objRef, "Name,Version,StartDate,EndDate", "");
                // The display name joins the object's Name and Version with " v." and is reused
                // for the deployment, stack and element names.
                this.name = dsRef.GetCombinedString(0, "Name,Version", " v.", true);

                // The deployment is named after the object plus the translated word for
                // deployment, and inherits the object's start and end dates.
                this.Cntx.PutValue(aView.BaseReference, "Name", this.name + " " + SolTr.Translate("Deployment"));
                this.Cntx.PutValue(aView.BaseReference, "StartDate", dsRef.GetDate(0, "StartDate"));
                this.Cntx.PutValue(aView.BaseReference, "EndDate", dsRef.GetDate(0, "EndDate"));
                this.Cntx.PutValue(aView.BaseReference, "ObjectState", ObjectStateManager.GetPlanStateName(this.Cntx));
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStacks(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                var sql = new AlfaSql("Stack", "Name", "Name");
                // Only stacks whose Owner contains this object are listed; the reference is turned
                // into text by string concatenation.
                sql.Where = "Owner CONTAINS '" + this.objRef + "'";

                var ds = this.Cntx.GetDataSet(sql);
                // The names are taken before the placeholder rows are inserted, so the two labels
                // never affect stack-name uniqueness.
                this.stackNames = ds.GetColumnStrArray("Name", false);

                // Both rows are inserted at index 0, so "Without Stack" (id 2) ends up in row 0
                // and "New Stack" (id 1) in row 1, above the real stacks.
                ds.InsertRow(0);
                ds[0].Reference = new AlfaReference(1, 1, 0);
                ds[0][0].Set(SolTr.Translate("--- New Stack ---"));

                ds.InsertRow(0);
                ds[0].Reference = new AlfaReference(1, 2, 0);
                ds[0][0].Set(SolTr.Translate("--- Without Stack ---"));

                var sRef = this.Cntx.GetRefValue(aView.BaseReference, "Stack");
                int row = ds.Rows.IndexOf(sRef);
                // A stack already stored on the deployment stays selected; otherwise row 0 is
                // selected and its id-2 reference is written back, so the exit handler defaults to
                // the without-stack branch.
                if (row != -1)
                {
                    ds.Select(sRef, true);

                }
                else
                {
                    ds.Select(0, true);
                    this.Cntx.PutValue(aView.BaseReference, "Stack", ds[0].Reference);
                }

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
            // The base handler runs first, and nothing is created if it reported an error or if
            // the view was cancelled.
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;

            if (!bRes)
                return;

            try
            {
                AlfaInstance newDepl = this.Cntx.GetInstance(aView.BaseReference);
                AlfaReference objRef = this.Cntx.GetRefValue(newDepl, "Object");
                AlfaReference stackRef = this.Cntx.GetRefValue(newDepl, "Stack");

                // Id 1 is the placeholder reference, not a stored stack.
                if (stackRef.InstanceId == 1)        // 'New Stack'
                {
                    AlfaInstance newStack = this.Cntx.CreateInstance("Stack");

                    // The new stack gets version "1" and the deployment's dates, and its real
                    // reference replaces the placeholder on the deployment.
                    var stackName = this.CreateUniqueStackName(this.name);
                    newStack.PutValue("Name", stackName);
                    newStack.PutValue("Owner", objRef);
                    newStack.PutValue("StartDate", newDepl.GetValue("StartDate"));
                    newStack.PutValue("EndDate", newDepl.GetValue("EndDate"));
                    newStack.PutValue("Version", "1");

                    stackRef = newStack.Reference;

                    // One element links the deployment to the object itself; the same element is
                    // also created in the other two branches.
                    AlfaInstance depEl = this.Cntx.CreateInstance("DeploymentElement");
                    depEl.PutValue("Deployment", newDepl.Reference);
                    depEl.PutValue("Component", objRef);
                    depEl.PutValue("Object", objRef);
                    depEl.PutValue("Name", this.name);

                    newDepl.PutValue("Stack", stackRef);
                }
                else if (stackRef.InstanceId == 2)  // 'Without Stack'
                {
                    // Clearing removes the id-2 placeholder so that it is not stored as the stack.
                    newDepl.ClearValue("Stack", false);

                    AlfaInstance depEl = this.Cntx.CreateInstance("DeploymentElement");
                    depEl.PutValue("Deployment", newDepl.Reference);
                    depEl.PutValue("Component", objRef);
                    depEl.PutValue("Object", objRef);
                    depEl.PutValue("Name", this.name);

                    string className = this.Cntx.GetClassName(objRef);
                    // For applications and components, each local component and, when a platform
                    // is set, each item the platform consists of gets its own element. Object
                    // still points to the top object, while Component points to the part.
                    if (className.Equals("Application") || className.Equals("Component"))
                    {
                        AlfaRefArray local = ApplicationManager.GetLocalComponents(this.Cntx, objRef);
                        AlfaReference platformRef = this.Cntx.GetRefValue(objRef, "Platform");
                        if (!platformRef.IsEmpty)
                        {
                            // if platform is attached to app, dependet components are in consists of in that platform
                            local.Adjoin(this.Cntx.GetRefArrayValue(platformRef, "ConsistsOf"));
                        }

                        if (local.Count > 0)
                        {
                            var ds = this.Cntx.GetDataSet(local, "Name,Version", "");
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaInstance depEl1 = this.Cntx.CreateInstance("DeploymentElement");
                                depEl1.PutValue("Deployment", newDepl.Reference);
                                depEl1.PutValue("Component", ds[i].Reference);
                                depEl1.PutValue("Object", objRef);
                                depEl1.PutValue("Name", ds.GetCombinedString(i, "Name,Version", " v.", true));
                            }
                        }
                    }

                    // A standard platform instead adds its platform elements together with its own
                    // ConsistsOf items.
                    if (className.Equals("StandardPlatform"))
                    {
                        AlfaRefArray local = StandardPlatformManager.GetPlatformElements(this.Cntx, objRef);
                        local.Adjoin(this.Cntx.GetRefArrayValue(objRef, "ConsistsOf"));
                        if (local.Count > 0)
                        {
                            var ds = this.Cntx.GetDataSet(local, "Name,Version", "");
                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaInstance depEl1 = this.Cntx.CreateInstance("DeploymentElement");
                                depEl1.PutValue("Deployment", newDepl.Reference);
                                depEl1.PutValue("Component", ds[i].Reference);
                                depEl1.PutValue("Object", objRef);
                                depEl1.PutValue("Name", ds.GetCombinedString(i, "Name,Version", " v.", true));
                            }
                        }
                    }
                }
                else if (stackRef.InstanceId > 0)     // sets stack ref
                {
                    newDepl.PutValue("Stack", stackRef);

                    AlfaInstance depEl = this.Cntx.CreateInstance("DeploymentElement");
                    depEl.PutValue("Deployment", newDepl.Reference);
                    depEl.PutValue("Component", objRef);
                    depEl.PutValue("Object", objRef);
                    depEl.PutValue("Name", this.name);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Appends " Stack 1", " Stack 2" and so on until the name is not in stackNames; e.g. with
        /// "X Stack 1" and "X Stack 2" already taken, it returns "X Stack 3".
        /// </summary>
        private string CreateUniqueStackName(string aName)
        {
            string stName = aName + " Stack 1";
            int i = 2;
            while (true)
            {
            	if (!stackNames.Contains(stName)) {
                    break;
                }

                stName = aName + " Stack " + i.ToString();
                i++;
            }

            return stName;
        }
    }
}
