/*
* Description: 
* This code is the eadiotor handler for CopyFrom process of the Application object of the ITPlan solution
* The process is used to create a new application using the desired properties of an other application
*/
using System;
using System.Collections;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class APP_CopyFrom_EditorHandler : APP_MergeEditorHandler
    {
        /// <summary>
        /// Created on first use by the ArtifactMngr property, then reused for the rest of this
        /// handler's life.
        /// </summary>
        private ArtifactManager _artMngr = null;
        /// <summary>
        /// Created on first use by the ComponentMngr property; ExecuteCopy uses it only to copy a
        /// component's business services.
        /// </summary>
        private ComponentManager _compMngr = null;
        //------------------------------------------ Constructor ------------------------------------------
        public APP_CopyFrom_EditorHandler()
        {
        }
        //------------------------------------------ ArtifactMngr ------------------------------------------
        private ArtifactManager ArtifactMngr
        {
            // Builds the manager from the current Cntx on first access only. Later calls return
            // the same object, even if Cntx changes.
            get
            {
                if (_artMngr == null)
                {
                    _artMngr = SolutionFactory.CreateArtifactManager(Cntx);
                }
                return _artMngr;
            }
        }

        private ComponentManager ComponentMngr
        {
            get
            {
                // Same lazy pattern as ArtifactMngr: the first access creates the manager from
                // Cntx, and later accesses reuse it.
                if (_compMngr == null)
                {
                    _compMngr = SolutionFactory.CreateComponentManager(Cntx);
                }
                return _compMngr;
            }
        }

        //------------------------------------------ EntrerView ------------------------------------------
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            IAlfaControl ctrl = null;
            // The base handler runs first. If it has already recorded an error on the view, none
            // of the source fields are filled in.
            base.OnEnterView(aView);
            if (aView.ErrorState.IsError) return;
            try
            {
                // Shows the ID, Name and Version of the source instance fromInst on the view. A
                // control that is missing from the layout is skipped, not treated as an error.
                ctrl = aView.FindControl("edtFromID");
                if (ctrl != null) ctrl.Data = Cntx.GetStrValue(fromInst, "ID");
                ctrl = aView.FindControl("edtFromName");
                if (ctrl != null) ctrl.Data = Cntx.GetStrValue(fromInst, "Name");
                ctrl = aView.FindControl("edtFromVersion");
                if (ctrl != null) ctrl.Data = Cntx.GetStrValue(fromInst, "Version");
                // The pageBS page is hidden whenever the target instance is not of class
                // Application.
                if (baseInst.Class.Name != "Application")
                {
                    ctrl = aView.FindControl("pageBS");
                    if (ctrl != null) ctrl.Visible = false;
                }
            }
            catch (Exception err)
            {
                // Errors are put into the view's error state instead of being thrown to the
                // caller.
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        //---------------------------------------------- OnExit ----------------------------------------------
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing happens unless the view is being left with a positive result, and there must
            // also be a source instance to copy from.
            if (!bRes) return;
            try
            {
                if (fromInst == null) return;
                // The copy takes two passes. On the first confirmed exit ConfirmMessage is empty,
                // so PrepareCopy collects warnings. If there are any, they are stored in
                // ConfirmMessage and nothing is copied on that call. A later call that finds
                // ConfirmMessage set runs ExecuteCopy straight away, without checking again.
                if (aView.ConfirmMessage != "") ExecuteCopy(aView); // A question and answer has been completed
                else
                {
                    string msg = PrepareCopy(aView); // Check if a question/confirmation is needed
                    if (msg == "") ExecuteCopy(aView);
                    else aView.ConfirmMessage = msg;
                }
            }
            catch (Exception err)
            {
                aView.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// Returns an empty string when every selected information flow can be copied cleanly.
        /// Otherwise it returns the warning text that OnExitView stores in ConfirmMessage.
        /// </summary>
        string PrepareCopy(IAlfaView aView)
        {
            string res = "";
            // Only components selected in dsComp will be copied, so any LocalComponent a flow
            // points to outside this selection will not have a copy to attach to.
            AlfaRefArray selComps = dsComp.Selection; // Selected components
            string msg = SolTr.Translate("The information flow {0} references components that have not been selected to be copied.");
            int classLC = Cntx.GetClassId("LocalComponent"); // Class id of LocalComponent

            // Scan the information flows
            for (int i = 0; i < dsIF.Count; i++)
            {
                // Each selected flow adds at most one warning line. If the source side is flagged,
                // continue skips the target side. The target side adds a line only if its To
                // reference is unflagged but its TargetInterface is flagged, or if To itself is
                // flagged. For example, two flagged flows give two lines, then the note, a blank
                // line and the question.
                if (dsIF[i].IsSelected)
                {
                    // The source side is checked only when the flow starts at fromInst. Flows that
                    // start elsewhere keep their From and SourceInterface when copied, so they
                    // cannot be left dangling.
                    if (dsIF.GetReference(i, "FromOwner").Equals(fromInst.Reference)) // Flow from the object to be copied
                    {
                        AlfaReference fromRef = dsIF.GetReference(i, "From");
                        // A From that is not a LocalComponent is not checked, because ExecuteCopy
                        // replaces it with the target instance anyway.
                        if (fromRef.ClassId == classLC && !selComps.Contains(fromRef))
                        {
                            res += string.Format(msg, dsIF.GetString(i, "Name")) + "\r\n";
                            continue;
                        }
                        fromRef = dsIF.GetReference(i, "SourceInterface");
                        if (fromRef.ClassId == classLC && !selComps.Contains(fromRef))
                        {
                            res += string.Format(msg, dsIF.GetString(i, "Name")) + "\r\n";
                            continue;
                        }
                    }
                    // The target side follows the same rule as the source side, but uses To and
                    // TargetInterface.
                    if (dsIF.GetReference(i, "ToOwner").Equals(fromInst.Reference)) // Flow to the object to be copied
                    {
                        AlfaReference toRef = dsIF.GetReference(i, "To");
                        if (toRef.ClassId == classLC && !selComps.Contains(toRef)) res += string.Format(msg, dsIF.GetString(i, "Name")) + "\r\n";
                        else
                        {
                            toRef = dsIF.GetReference(i, "TargetInterface");
                            if (toRef.ClassId == classLC && !selComps.Contains(toRef)) res += string.Format(msg, dsIF.GetString(i, "Name")) + "\r\n";
                        }
                    }
                }
            }
            // Create message/question
            if (res != "") res += SolTr.Translate("If you decide to proceed, information flows with missing components will be attached directly to the application.") + "\r\n";
            if (res != "")
            {
                res += "\r\n";
                res += SolTr.Translate("Would you like to proceed?");
            }
            // The attach note and the final question are added only when at least one flow was
            // flagged. This keeps the result empty in the clean case, which OnExitView relies on.
            return res;
        }

        /// <summary>
        /// Copies everything selected from fromInst to baseInst. htIDs maps each source reference
        /// to the reference of its new copy. Components and business services must be copied before
        /// flows and business support, because those later steps look up their new targets in
        /// htIDs.
        /// </summary>
        void ExecuteCopy(IAlfaView aView)
        {
            AlfaModelSource source = Cntx.ModelSource;
            Hashtable htIDs = new Hashtable();
            // The target's ObjectState is read once here. It is later stamped on each new
            // information flow and business support. Copied components do not receive it.
            string state = Cntx.GetStrValue(baseInst, "ObjectState", false);
            // Get valid tiers and layers from current application
            AlfaRefArray tiers = new AlfaRefArray();
            AlfaRefArray layers = new AlfaRefArray();
            AlfaReference refPlatform = Cntx.GetRefValue(baseInst, "Platform");
            if (!refPlatform.IsEmpty)
            {
                AlfaReference refTemplate = Cntx.GetRefValue(refPlatform, "PlatformTemplate");
                if (!refTemplate.IsEmpty)
                {
                    AlfaDataSet dsTier = Cntx.GetDataSet(refTemplate, "Tiers,Layers", "");
                    if (dsTier.Count > 0)
                    {
                        // Collects the template's Tiers and Layers columns. These are the only
                        // values a copied component may keep.
                        tiers = dsTier.GetColumnRefArray("Tiers");
                        layers = dsTier.GetColumnRefArray("Layers");
                    }
                }
            }
            // Copy components
            for (int i = 0; i < dsComp.Count; i++)
            {
                if (!dsComp[i].IsSelected) continue;
                AlfaInstance comp = Cntx.GetInstance(dsComp[i].Reference);
                AlfaInstance newComp = Cntx.CreateInstance("LocalComponent");
                // Hashtable.Add throws on a duplicate key, so each source component must be mapped
                // only once.
                htIDs.Add(comp.Reference, newComp.Reference);
                // The new component is owned by the target instance, not by fromInst.
                newComp.PutValue("Owner", baseInst.Reference);
                ArtifactManager.CopyArtifactProperties(Cntx, comp, newComp, true);

                source.CopyInstance(comp, newComp, "ShortName,StartDate,EndDate,Version,Visible,Standard,Component,Type,Processes,AssignedPlatforms,StandardPlatform,IsMandatory,Stereotype");
                // htIDs is passed in so the component's business services can be copied along with
                // it.
                ComponentMngr.CopyBusinessServices(comp, newComp, htIDs);
                BusinessObjectManager.CopyObjectData(Cntx, comp, newComp);
                AlfaReference refTier = Cntx.GetRefValue(comp, "Tier");
                AlfaReference refLayer = Cntx.GetRefValue(comp, "Layer");
                // Tier and Layer are checked separately against the template lists. If either one
                // is missing from its list, the copy gets neither value.
                if (tiers.Contains(refTier) && layers.Contains(refLayer)) // Valid pair
                {
                    newComp.PutValue("Tier", refTier);
                    newComp.PutValue("Layer", refLayer);
                }
            }
            // Copy Assigned components
            for (int i = 0; i < dsComp.Count; i++)
            {
                if (!dsComp[i].IsSelected) continue;
                AlfaInstance comp = Cntx.GetInstance(dsComp[i].Reference);
                if (comp == null) continue;
                AlfaReference newcompRef = (AlfaReference)htIDs[comp.Reference];
                if (newcompRef == null) continue;
                AlfaRefArray assComp = Cntx.GetRefArrayValue(comp, "AssignedComponents");
                for (int j = 0; j < assComp.Count; j++)
                {
                    AlfaReference assCompRef = (AlfaReference)htIDs[assComp[j]];
                    if (assCompRef == null) continue;
                    Cntx.AddRelation(newcompRef, "AssignedComponents", assCompRef);
                }
            }
            // This is the same class id as classLC in PrepareCopy. It is used to tell component
            // references apart from other owners.
            int classComp = Cntx.GetClassId("LocalComponent");

            // Copy business services
            for (int i = 0; i < dsBServ.Count; i++)
            {
                if (!dsBServ[i].IsSelected) continue;
                AlfaInstance serv = Cntx.GetInstance(dsBServ[i].Reference);
                AlfaInstance newServ = Cntx.CreateInstance("BusinessService");
                // The copied service gets the target instance both as its Provider and as its
                // Object.
                newServ.PutValue("Provider", baseInst.Reference);
                newServ.PutValue("Object", baseInst.Reference);
                BusinessServiceManager.CopyBusinessService(Cntx, serv, newServ, true, true);
                // The service is mapped after the copy, so flows, interface services and business
                // support created later can point to the new service.
                htIDs.Add(serv.Reference, newServ.Reference);
            }

            //Add relations to provided services if any
            AlfaDataSet ds = BusinessServiceManager.GetObjectProvidedServices(Cntx, fromInst.Reference);
            // This step only looks at the source's provided services whose Object is a
            // LocalComponent. If such a service has a copy in htIDs, the copy also gets baseInst
            // as a Provider.
            for (int i = 0; i < ds.Count; i++)
            {
                int cls = ds.GetReference(i, "Object").ClassId;
                if (cls == classComp)
                {
                    AlfaReference newRef = (AlfaReference)htIDs[ds[i].Reference];
                    if (newRef != null) Cntx.AddRelation(newRef, "Provider", baseInst.Reference);
                }
            }

            // Copy information flows
            for (int i = 0; i < dsIF.Count; i++)
            {
                if (dsIF[i].IsSelected)
                {
                    AlfaReference fromRef = dsIF.GetReference(i, "From");
                    AlfaReference toRef = dsIF.GetReference(i, "To");
                    AlfaReference fromOwner = dsIF.GetReference(i, "FromOwner");
                    AlfaReference toOwner = dsIF.GetReference(i, "ToOwner");
                    AlfaReference sourceInterface = dsIF.GetReference(i, "SourceInterface");
                    AlfaReference targetInterface = dsIF.GetReference(i, "TargetInterface");

                    // Example: a flow from component C1 of fromInst to system X. FromOwner becomes
                    // baseInst, and From becomes the copy of C1 if C1 was selected, or baseInst if
                    // not, as the PrepareCopy warning says. A From that is not a component always
                    // becomes baseInst. The To side keeps pointing to X.
                    if (fromOwner.Equals(fromInst.Reference))
                    {
                        fromOwner = baseInst.Reference;
                        if (fromRef.ClassId == classComp)
                        {
                            // Context is changed; replace source
                            fromRef = (AlfaReference)htIDs[fromRef];
                            if (fromRef == null) fromRef = baseInst.Reference;
                        }
                        else fromRef = baseInst.Reference;

                        // An interface reference that has no copied component is cleared instead
                        // of being moved to the target instance.
                        if (sourceInterface.ClassId == classComp)
                        {
                            // Replace if found, else clear
                            sourceInterface = (AlfaReference)htIDs[sourceInterface];
                            if (sourceInterface == null) sourceInterface = AlfaReference.Empty;
                        }
                    }
                    // The target side mirrors the source side. A flow between two components of
                    // fromInst is remapped at both ends.
                    if (toOwner.Equals(fromInst.Reference))
                    {
                        toOwner = baseInst.Reference;
                        if (toRef.ClassId == classComp)
                        {
                            // Context is changed; replace target
                            toRef = (AlfaReference)htIDs[toRef];
                            if (toRef == null) toRef = baseInst.Reference;
                        }
                        else toRef = baseInst.Reference;

                        if (targetInterface.ClassId == classComp)
                        {
                            // Replace if found, else clear
                            targetInterface = (AlfaReference)htIDs[targetInterface];
                            if (targetInterface == null) targetInterface = AlfaReference.Empty;
                        }
                    }

                    AlfaInstance inf = Cntx.GetInstance(dsIF[i].Reference);
                    // Create new flow
                    AlfaInstance newInf = Cntx.CreateInstance("InformationFlow");
                    // The four endpoint relations are set before the properties are copied.
                    // CreateName runs after the interface information is copied, presumably so it
                    // can use the final endpoints.
                    Cntx.AddRelation(newInf.Reference, "From", fromRef);
                    Cntx.AddRelation(newInf.Reference, "FromOwner", fromOwner);
                    Cntx.AddRelation(newInf.Reference, "To", toRef);
                    Cntx.AddRelation(newInf.Reference, "ToOwner", toOwner);
                    // Copy other properties
                    source.CopyInstance(inf, newInf, "ShortName,Version,StartDate,EndDate,Description,NameSuffix");
                    source.CopyInstance(inf, newInf, "Data,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
                    // htIDs lets the interface information point to copied components instead of
                    // the originals.
                    InformationFlowManager.CopyIFInterfaceInfo(Cntx, inf.Reference, newInf.Reference, htIDs);
                    InformationFlowManager.CopyInterfaceSystems(Cntx, inf.Reference, newInf.Reference);
                    source.CopyInstancePublicProperties(inf, newInf);
                    ArtifactMngr.CopyAttachments(inf, newInf);
                    ArtifactMngr.CopyRoles(inf, newInf);
                    InformationFlowManager.CreateName(Cntx, newInf);
                    newInf.PutValue("ObjectState", state);

                    // Copy interface services
                    AlfaReference servRef = Cntx.GetRefValue(inf, "TargetService"); // OTHER SIDE
                    if (!servRef.IsEmpty)
                    {
                        AlfaInstance servInst = Cntx.GetInstance(servRef);
                        if (servInst != null)
                        {
                            AlfaReference busRef = Cntx.GetRefValue(servInst, "Service");
                            busRef = (AlfaReference)htIDs[busRef];
                            if (busRef != null)
                            {
                                // The new service instance has the same class as the original. It
                                // is linked both ways with the new flow, and only its Operations
                                // are copied from the original.
                                AlfaInstance newServInst = Cntx.CreateInstance(servInst.Class.Name);
                                newInf.PutValue("TargetService", newServInst.Reference);
                                newServInst.PutValue("InformationFlow", newInf.Reference);
                                newServInst.PutValue("Service", busRef);
                                Cntx.ModelSource.CopyInstance(servInst, newServInst, "Operations");
                            }
                        }
                    }
                }
            }
            // Copy business support
            if (dsBS != null)
            {
                for (int i = 0; i < dsBS.Count; i++)
                {
                    if (!dsBS[i].IsSelected) continue;
                    AlfaInstance supp = Cntx.GetInstance(dsBS[i].Reference);
                    AlfaInstance newSupp = Cntx.CreateInstance("BusinessSupport");
                    ArtifactMngr.CopyArtifactProperties(supp, newSupp, false);
                    source.CopyInstance(supp, newSupp, "StartDate,EndDate,XObject,YObject,Aspects,Relevance");
                    // The copy is attached to baseInst, and ObjectLifeCycleManager copies its life
                    // cycle.
                    source.AddRelation(newSupp, "Object", baseInst);
                    ObjectLifeCycleManager.CopyLifeCycle(Cntx, supp.Reference, newSupp.Reference);
                    newSupp.PutValue("ObjectState", state);
                    AlfaRefArray servs = Cntx.GetRefArrayValue(supp, "BusinessServices");
                    // Only business services that were copied in this run are linked to the new
                    // support. Links to services that were not copied are dropped.
                    for (int j = 0; j < servs.Count; j++)
                    {
                        AlfaReference busref = (AlfaReference)htIDs[servs[j]];
                        if (busref != null) Cntx.AddRelation(newSupp.Reference, "BusinessServices", busref);
                    }
                }
            }
            // Copy business objects
            AlfaRefArray selObjs = dsData.Selection;
            if (selObjs.Count > 0)
            {
                // All selected business objects are copied in one call, directly from fromInst to
                // baseInst.
                BusinessObjectManager.CopyObjectData(Cntx, fromInst, baseInst, selObjs);
            }

            // Copy attachments
            if (aView.GetControlValue("cbxAttachments", true).ToUpperInvariant() == "TRUE")
            {
                AlfaRefArray appAtt = Cntx.GetRefArrayValue(baseInst, "Documents");
                AlfaRefArray fromAtt = Cntx.GetRefArrayValue(fromInst, "Documents");
                for (int i = 0; i < fromAtt.Count; i++)
                {
                    // Each document of fromInst that is not yet in baseInst's Documents is added
                    // as a relation. The document itself is shared, not duplicated.
                    if (appAtt.IndexOf(fromAtt[i]) == -1) Cntx.AddRelation(baseInst.Reference, "Documents", fromAtt[i]);
                }
                AlfaDataSet dsAppAtt = ArtifactManager.GetUrlDataSet(Cntx, baseInst.Reference, "NAME,LINK");
                AlfaDataSet dsFromAtt = ArtifactManager.GetUrlDataSet(Cntx, fromInst.Reference, "NAME,LINK");
                // A URL entry of the source is copied only when the target has no entry with the
                // same NAME and the same LINK. It is copied as a new ALFA_URI instance that points
                // to baseInst.
                for (int i = 0; i < dsFromAtt.Count; i++)
                {
                    string fromName = dsFromAtt.GetString(i, "NAME");
                    string fromLink = dsFromAtt.GetString(i, "LINK");
                    bool bFound = false;
                    for (int j = 0; j < dsAppAtt.Count; j++)
                    {
                        string appName = dsAppAtt.GetString(j, "NAME");
                        string appLink = dsAppAtt.GetString(j, "LINK");
                        if (fromName == appName && fromLink == appLink)
                        {
                            bFound = true;
                            break; // Already an attachment; no copy
                        }
                    }
                    if (!bFound)
                    {
                        AlfaInstance inst = Cntx.CreateInstance("ALFA_URI");
                        inst.PutValue("NAME", fromName);
                        inst.PutValue("LINK", fromLink);
                        inst.PutValue("OBJECT", baseInst.Reference);
                    }
                }
            }

            // Copy Roles
            if (aView.GetControlValue("cbxRoles", true).ToUpperInvariant() == "TRUE")
            {
                // Loads the roles already on the target and the roles of the source. Each has
                // RoleType and Responsible, so they can be compared.
                AlfaSql sql = new AlfaSql("Role", "RoleType,Responsible");
                sql.Where = "Object Contains '" + baseInst.Reference + "'";
                AlfaDataSet appDs = Cntx.GetDataSet(sql);

                sql = new AlfaSql("Role", "RoleType,Responsible");
                sql.Where = "Object Contains '" + fromInst.Reference + "'";
                AlfaDataSet fromDs = Cntx.GetDataSet(sql);

                for (int i = 0; i < fromDs.Count; i++)
                {
                    AlfaReference fromResp = fromDs.GetReference(i, "Responsible");
                    AlfaReference fromType = fromDs.GetReference(i, "RoleType");
                    // Scan existing role instances
                    bool bFound = false;
                    for (int j = 0; j < appDs.Count; j++)
                    {
                        AlfaReference appResp = appDs.GetReference(j, "Responsible");
                        AlfaReference appType = appDs.GetReference(j, "RoleType");
                        // Two roles count as the same when both Responsible and RoleType are
                        // equal. In that case the source role is not copied.
                        if (fromResp.Equals(appResp) && fromType.Equals(appType))
                        {
                            bFound = true;
                            break; // We have to leave the loop
                        }
                    }
                    if (!bFound) // We have to copy the role instance
                    {
                        AlfaInstance roleInst = Cntx.GetInstance(fromDs[i].Reference);
                        if (roleInst != null)
                        {
                            AlfaInstance newRoleInst = Cntx.CreateInstance("Role");
                            newRoleInst.PutValue("Object", baseInst.Reference);
                            // The new role is attached to baseInst before RoleManager copies the
                            // rest of its data from the source role.
                            RoleManager.CopyObjectRole(Cntx, roleInst, newRoleInst);
                        }
                    }
                }
            }
        }
    }
}
