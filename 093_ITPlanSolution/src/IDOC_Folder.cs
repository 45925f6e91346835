/*
 * Two view editor handlers are registered under the EditorHandler role. The first shows a document
 * folder's rights mask as six checkboxes when its view opens. On a confirmed close it writes the
 * boxes back as the mask, then either creates the folder or, if the name changed, rewrites the
 * stored paths of everything under it. OnEnterView must run before OnExitView on the same handler,
 * because OnExitView reads the instance and original name it keeps. The second handler switches
 * its owner pickers on or off, rebinds the From/To relations when an owner is submitted, and fits
 * StartDate/EndDate into the owners' date ranges.
 */
using System;
using System.Linq;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    //--------------------------------------------------

    [AlfaClass("EditorHandler")]
    public class IDOC_Folder_EditotHandler : AlfaExecutable
    {
        /// <summary>
        /// Set in OnEnterView from the view's base reference; OnExitView reads NAME and Id from it,
        /// so it is null if the view is left without entering.
        /// </summary>
        AlfaInstance folderInst;
        /// <summary>
        /// NAME as it was when the view opened; OnExitView compares it with the current NAME to
        /// decide whether stored paths must be rewritten.
        /// </summary>
        string oldName = "";
        public IDOC_Folder_EditotHandler()
        {

        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                folderInst = Cntx.GetInstance(aView.BaseReference);
                
                oldName = Cntx.GetStrValue(folderInst, "NAME");

                // When RIGHTS_MASK equals int.MinValue, the full default set on the next line is
                // kept. Any other value is cut to its low byte before the cast, so 0x1FF is read
                // as 0xFF.
                int checkboxesMask = Cntx.GetIntValue(folderInst, "RIGHTS_MASK");
                IDocRights rights = IDocRights.Visible | IDocRights.ListItems | IDocRights.Modify | IDocRights.ManageItems | IDocRights.OpenItems | IDocRights.EditItems;
                if (checkboxesMask != int.MinValue)
                    rights = (IDocRights)((byte)checkboxesMask);

                // Each set flag ticks its checkbox. A cleared flag leaves the box as the view
                // loaded it, and a missing control is skipped.
                if (((int)rights & (int)IDocRights.Visible) != 0)
                {
                    IAlfaControl visibleCtrl = aView.FindControl("cbxVisible");
                    if (visibleCtrl != null)
                        visibleCtrl.Data = "True";
                }
                if (((int)rights & (int)IDocRights.ListItems) != 0)
                {
                    IAlfaControl ctrl = aView.FindControl("cbxListItems");
                    if (ctrl != null)
                        ctrl.Data = "True";
                }
                if (((int)rights & (int)IDocRights.Modify) != 0)
                {
                    IAlfaControl ctrl = aView.FindControl("cbxModify");
                    if (ctrl != null)
                        ctrl.Data = "True";
                }
                if (((int)rights & (int)IDocRights.ManageItems) != 0)
                {
                    IAlfaControl ctrl = aView.FindControl("cbxManageItems");
                    if (ctrl != null)
                        ctrl.Data = "True";
                }
                if (((int)rights & (int)IDocRights.OpenItems) != 0)
                {
                    IAlfaControl ctrl = aView.FindControl("cbxOpenItems");
                    if (ctrl != null)
                        ctrl.Data = "True";
                }
                if (((int)rights & (int)IDocRights.EditItems) != 0)
                {
                    IAlfaControl ctrl = aView.FindControl("cbxEditItems");
                    if (ctrl != null)
                        ctrl.Data = "True";
                }
            }
            catch (Exception Ex)
            {
                // Failures are recorded on the view's error state rather than thrown, so the view
                // decides how to report them.
                aView.ErrorState.Set(Ex, AppError.Error);
            }

        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // A cancelled close writes nothing: no mask, no creation, no rename.
                if (!bRes) return;

                // The parent folder comes from the view globals. It is needed for the name checks
                // and for building paths, so the method stops with an error when it is absent.
                DocNodeInfo parentFolder = aView.Globals["IDocFolder"] as DocNodeInfo;
                if (parentFolder == null)
                    throw new Exception(SolTr.Translate("The global variable IDocFolder is not defined."));

                string name = Cntx.GetStrValue(folderInst, "NAME");

                // The mask is rebuilt from zero, so a flag survives only if its checkbox exists
                // and its Data is exactly "True". A missing control clears that flag.
                IDocRights rights = 0;
                IAlfaControl ctrl = aView.FindControl("cbxVisible");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.Visible;
                    else
                        rights = rights & (~IDocRights.Visible);
                }
                ctrl = aView.FindControl("cbxListItems");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.ListItems;
                    else
                        rights = rights & (~IDocRights.ListItems);
                }
                ctrl = aView.FindControl("cbxModify");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.Modify;
                    else
                        rights = rights & (~IDocRights.Modify);
                }
                ctrl = aView.FindControl("cbxManageItems");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.ManageItems;
                    else
                        rights = rights & (~IDocRights.ManageItems);
                }
                ctrl = aView.FindControl("cbxOpenItems");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.OpenItems;
                    else
                        rights = rights & (~IDocRights.OpenItems);
                }
                ctrl = aView.FindControl("cbxEditItems");
                if (ctrl != null)
                {
                    if (ctrl.Data.Equals("True"))
                        rights = rights | IDocRights.EditItems;
                    else
                        rights = rights & (~IDocRights.EditItems);
                }
                // The mask is stored before any creation or rename, so a later failure there still
                // leaves the new rights on the instance.
                Cntx.PutValue(aView.BaseReference, "RIGHTS_MASK", (int)rights);



                // A negative Id takes the creation path. A rename is only handled for an instance
                // whose Id is zero or more.
                if (folderInst.Id < 0)
                {
                    CheckNewNodeName(parentFolder, name);
                    // Under a SharePoint parent the name is still checked, but no folder is
                    // created here.
                    if (!parentFolder.IsSharePointNode)
                    {
                        // A virtual-root parent is passed as null. When a folder comes back, the
                        // view is rebound to its reference so later handling works on the created
                        // node.
                        DocNodeInfo folder = Cntx.ModelSource.DocManager.CreateFolder(parentFolder.IsVirtualRoot ? null : parentFolder, folderInst);
                        if (folder != null)
                            ((AlfaView)aView).SetBaseReference(folder.Reference);
                    }
                }
                else if (!oldName.Equals(name))
                {
                    // The name is checked only when it differs from oldName, so saving an
                    // unchanged name never fails as a duplicate of itself.
                    CheckNewNodeName(parentFolder, name);
                    string newPath = "";
                    string oldPath = "";
                    // Both paths end with the directory separator, so the LIKE prefix match cannot
                    // catch a sibling whose name starts the same way. For example, with parent
                    // path "\Docs\" and a rename from "A" to "B", the old prefix is "\Docs\A\" and
                    // the new one is "\Docs\B\". "\Docs\AB\x" does not match, and "\Docs\A\x"
                    // becomes "\Docs\B\x".
                    if (parentFolder.IsVirtualRoot)
                    {
                        newPath = AlfaDocMan.PathRoot + name + System.IO.Path.DirectorySeparatorChar;
                        oldPath = AlfaDocMan.PathRoot + oldName + System.IO.Path.DirectorySeparatorChar;
                    }
                    else
                    {
                        newPath = parentFolder.Path + name + System.IO.Path.DirectorySeparatorChar;
                        oldPath = parentFolder.Path + oldName + System.IO.Path.DirectorySeparatorChar;
                    }
                    // The folder's own PATH is set on the instance, while the two SQL statements
                    // below rewrite the stored rows of documents and folders under the old prefix.
                    folderInst.PutValue("PATH", newPath);
                    // Both path values pass through AlfaSql.GetSqlString before they are placed
                    // inside the N'...' literals.
                    AlfaNativeSql sqlObj = new AlfaNativeSql(string.Format(
                            "UPDATE ALFA_IDOCUMENT SET PATH = REPLACE(PATH, N'{0}', N'{1}') WHERE PATH LIKE N'{0}%'",
                            AlfaSql.GetSqlString(oldPath), AlfaSql.GetSqlString(newPath)));

                    sqlObj.ExecutionType = AQLExecutionType.DBMS;
                    Cntx.ModelSource.ExecuteCommandSql(sqlObj);

                    sqlObj = new AlfaNativeSql(string.Format(
                            "UPDATE ALFA_IDOC_FOLDER SET PATH = REPLACE(PATH, N'{0}', N'{1}') WHERE PATH LIKE N'{0}%'",
                            AlfaSql.GetSqlString(oldPath), AlfaSql.GetSqlString(newPath)));

                    sqlObj.ExecutionType = AQLExecutionType.DBMS;
                    Cntx.ModelSource.ExecuteCommandSql(sqlObj);
                }
            }
            catch (Exception Ex)
            {
                aView.ErrorState.Set(Ex, AppError.Error);
            }            
        }
        

        /// <summary>
        /// Throws AlfaSolutionException when the name is blank after trimming, fails AlfaDocMan's
        /// path-name check, or matches an existing folder or document under the parent. A
        /// virtual-root parent is searched as null.
        /// </summary>
        void CheckNewNodeName(DocNodeInfo aParent, string aName)
        {
            if (aName.Trim() == "")
                throw new AlfaSolutionException(Tr.Translate("The name of the node may not be an empty string."));

            AlfaDocMan.CheckPathNameValidity(aName);

            DocNodeInfo info = null;
            // For a SharePoint parent, info stays null in both lookups, so only the blank and
            // validity checks apply.
            if (!aParent.IsSharePointNode)
            {
                info = Cntx.ModelSource.DocManager.FindFolderByName((aParent.IsVirtualRoot ? null : aParent), aName);
            }
            if (info != null)
                throw new AlfaSolutionException(Tr.Translate(string.Format("Folder with the name {0} already exists", aName)));

            if (!aParent.IsSharePointNode)
            {
                info = Cntx.ModelSource.DocManager.FindDocumentByName((aParent.IsVirtualRoot ? null : aParent), aName);
            }
            if (info != null)
                throw new AlfaSolutionException(Tr.Translate(string.Format("Document with the name {0} already exists", aName)));


        }

    }
    //-----------------

    [AlfaClass("EditorHandler")]
    public class IF_APP_EditorHandler : IF_EditorHandler
    {
        /// <summary>
        /// Read from the "ActionContext" view global in OnEnterView. The owner pickers are enabled
        /// only when it equals the context passed to CheckOwnerControls.
        /// </summary>
        protected string actionContext = "";

        public IF_APP_EditorHandler()
        {

        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            // The base setup runs first. If it already recorded an error, nothing else is done.
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError)
                return;
            try
            {
                // The cast yields null when the global holds null. A non-string value throws, and
                // the catch records it on the view.
                this.actionContext = (string)aView.Globals["ActionContext"];

                CheckOwnerControls(aView);
            }
            catch (Exception Ex)
            {
                aView.ErrorState.Set(Ex, AppError.Error);
            }
        }

        /// <summary>
        /// Runs only when the submitted FromOwner differs from the one cached on ifObject, so
        /// submitting the same owner again changes nothing.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitFromOwner(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference source = Cntx.GetRefValue(aView.BaseReference, "FromOwner");
                if (!source.Equals(ifObject.FromOwner))
                {
                    ifObject.FromOwner = source;

                    // The old "From" relation is removed before the new one is added, so the
                    // object keeps at most the new source. An empty owner just clears it.
                    AlfaReference from = Cntx.GetRefValue(aView.BaseReference, "From");
                    if (!from.IsEmpty)
                        Cntx.RemoveRelation(aView.BaseReference, "From", from);

                    if (!source.IsEmpty)
                        Cntx.AddRelation(aView.BaseReference, "From", source);

                    ClearInterfaceObject(aView, ifObject.Source);

                    ifObject.From = source;

                    // The to-owner is passed empty so that AlignStarEndDate reads the stored
                    // ToOwner from the instance.
                    AlignStarEndDate(source, AlfaReference.Empty, aView.BaseReference);
                }
            }
            catch (Exception Ex)
            {
                aView.ErrorState.Set(Ex, AppError.Error);
            }
        }

        /// <summary>
        /// Mirrors OnSubmitFromOwner for the target side, using ToOwner, the "To" relation and
        /// ifObject.Target.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSubmitToOwner(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaReference target = Cntx.GetRefValue(aView.BaseReference, "ToOwner");
                if (!target.Equals(ifObject.ToOwner))
                {
                    ifObject.ToOwner = target;


                    AlfaReference to = Cntx.GetRefValue(aView.BaseReference, "To");
                    if (!to.IsEmpty)
                        Cntx.RemoveRelation(aView.BaseReference, "To", to);

                    if (!target.IsEmpty)
                        Cntx.AddRelation(aView.BaseReference, "To", target);

                    ClearInterfaceObject(aView, ifObject.Target);

                    ifObject.To = target;

                    // The from-owner is passed empty so that AlignStarEndDate reads the stored
                    // FromOwner from the instance.
                    AlignStarEndDate(AlfaReference.Empty, target, aView.BaseReference);
               }
            }
            catch (Exception Ex)
            {
                aView.ErrorState.Set(Ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // The base exit logic runs only on a confirmed close.
            if (!bRes) return;
            base.OnExitView(aView, bRes);
        }

        /// <summary>
        /// Fits the object's StartDate/EndDate inside its owners' ranges. An empty owner argument
        /// falls back to the owner stored on the instance. DateTime.MinValue marks a date that is
        /// not set.
        /// </summary>
        protected void AlignStarEndDate(AlfaReference aFromOwner, AlfaReference aToOwner, AlfaReference anIFRef)
        {
            AlfaInstance ifInst = Cntx.GetInstance(anIFRef);
            DateTime fromStartDate = DateTime.MinValue;
            DateTime fromEndDate = DateTime.MinValue;
            DateTime toStartDate = DateTime.MinValue;
            DateTime toEndDate = DateTime.MinValue;
            DateTime ifStartDate = Cntx.GetDateTimeValue(ifInst, "StartDate");
            DateTime ifEndDate = Cntx.GetDateTimeValue(ifInst, "EndDate");

            if (aFromOwner.IsEmpty)
                aFromOwner = Cntx.GetRefValue(ifInst, "FromOwner");

            if (!aFromOwner.IsEmpty)
            {
                fromStartDate = Cntx.GetDateTimeValue(aFromOwner, "StartDate");
                fromEndDate = Cntx.GetDateTimeValue(aFromOwner, "EndDate");
            }

            if (aToOwner.IsEmpty)
                aToOwner = Cntx.GetRefValue(ifInst, "ToOwner");

            if (!aToOwner.IsEmpty)
            {
                toStartDate = Cntx.GetDateTimeValue(aToOwner, "StartDate");
                toEndDate = Cntx.GetDateTimeValue(aToOwner, "EndDate");
            }

            // The to-owner's range is preferred. The from-owner's range is used when either
            // to-owner date is unset, and with no complete range nothing is changed.
            DateTime commonStartDate = toStartDate;
            DateTime commonEndDate = toEndDate;

            if ((commonStartDate == DateTime.MinValue) || (commonEndDate == DateTime.MinValue))
            {
                commonStartDate = fromStartDate;
                commonEndDate = fromEndDate;
            }

            if ((commonStartDate == DateTime.MinValue) || (commonEndDate == DateTime.MinValue))
                return;

            // With a single owner, each date is clamped on its own and written only if it falls
            // outside the range. For example, with range day 10 to day 50 and the object at day 5
            // to day 40, only the start moves, to day 10.
            if (aFromOwner.IsEmpty || aToOwner.IsEmpty)
            {
                if (ifStartDate < commonStartDate || ifStartDate > commonEndDate)
                    Cntx.PutValue(ifInst, "StartDate", commonStartDate);

                if (ifEndDate < commonStartDate || ifEndDate > commonEndDate)
                    Cntx.PutValue(ifInst, "EndDate", commonEndDate);

                return;
            }

            // With two owners, the range becomes their intersection: the later start and the
            // earlier end, ignoring an unset from-end. For example, from day 1–60 and to day 20–90
            // give day 20–60, and an object at day 10–70 becomes day 20–60.
            if (fromStartDate > toStartDate)
                commonStartDate = fromStartDate;

            if (fromEndDate != DateTime.MinValue && fromEndDate < toEndDate)
                commonEndDate = fromEndDate;

            // When the owners' ranges do not overlap, the dates are left as they are.
            if (commonStartDate > commonEndDate)
                return;

            if ((ifStartDate < commonStartDate) || (ifStartDate > commonEndDate))
                ifStartDate = commonStartDate;

            if ((ifEndDate < commonStartDate) || (ifEndDate > commonEndDate))
                ifEndDate = commonEndDate;

            // Each date was clamped separately, so the start can still be after the end. Swapping
            // them keeps the written pair in order.
            if (ifStartDate > ifEndDate)
            {
                DateTime tmp = ifStartDate;
                ifStartDate = ifEndDate;
                ifEndDate = tmp;
            }

            Cntx.PutValue(ifInst, "StartDate", ifStartDate);
            Cntx.PutValue(ifInst, "EndDate", ifEndDate);
        }

        protected virtual void CheckOwnerControls(IAlfaView aView)
        {
            int clsApp = Cntx.GetClassId("Application");
            int clsPeriph = Cntx.GetClassId("Peripheral");
            // Class id 0 is listed together with the Application and Peripheral class ids as
            // accepted owner classes for the CaptureIF context.
            int[] array = [0, clsApp, clsPeriph];

            CheckOwnerControls(aView, "CaptureIF", array);
        }

        /// <summary>
        /// Each picker that is found gets the same state. Both are enabled only when the action
        /// context matches, both pickers exist, and both cached owners' class ids are in ids;
        /// otherwise they are disabled.
        /// </summary>
        protected void CheckOwnerControls(IAlfaView aView, string anActionContext, int[] ids)
        {
            IAlfaControl edtsSource = aView.FindControl("edtsSourceOwner");
            IAlfaControl edtsTarget = aView.FindControl("edtsTargetOwner");

            bool enable = false;

            if ((actionContext == anActionContext) && edtsSource != null && edtsTarget != null)
            {
                int moduleClassID = Cntx.GetClassId("Application");
                int peripheralClassID = Cntx.GetClassId("Peripheral");

                if (ids.Contains(ifObject.FromOwner.ClassId) && ids.Contains(ifObject.ToOwner.ClassId))
                    enable = true;

            }

            if (edtsSource != null)
                edtsSource.Enabled = enable;
            if (edtsTarget != null)
                edtsTarget.Enabled = enable;
        }
    }
}
