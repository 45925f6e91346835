/*
 * Manages domain planning projects that copy part of an inventory domain tree into a project as
 * SolutionDomain instances, record planned reassignments of objects as SolutionDomainOperation
 * instances, and compute how much of a domain has been reassigned. CheckOutProject first rejects a
 * request when another active project already targets one of the domain's path nodes, then mirrors
 * the domain subtree into new SolutionDomain instances linked to the project. DeleteDomain,
 * CreateOperations, DeleteOperations and MoveOperation then edit the project's domains and
 * operations, and CheckIn hands the project to DomainPlanCheckInProcessor. Use cases map between
 * display captions (UseCases) and enum names (GetUseCase, GetUseCaseStr), and custom domain
 * reference properties are found by a model scan that is cached in customDomainprops and shared by
 * UseCases, GetCustomDomainProp and GetReassignStatistic.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DataStructures;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution
{
    [AlfaClass("SolutionManagerHandler")]
    public class DomainPlanManager : SolutionManager
    {
        /// <summary>
        /// Use-case kinds; their names are used as plain strings in queries and lookups, and most
        /// are also tried as model class names in UseCases, so renaming a member changes both.
        /// Unknown is returned for captions that are not found, and CustomReferences stands for
        /// every entry built from a custom domain property.
        /// </summary>
        public enum UseCaseTypes
        {
            Unknown,
            FunctionalModule,
            BusinessProcess,
            BusinessFunction,
            BusinessObject,
            ICTObject,
            Application,
            Component,
            StandardPlatform,
            VendorProduct,
            MarketProduct,
            Demand,
            ITStrategyMap,
            ITMasterPlanMap,
            BusinessSupport,
            Project,
            Role,
            ITSolutionMap,
            StrategicBusinessSupport,
            TacticalBusinessSupport,
            ValueNode,
            CustomReferences,
            AffectingPolicies,
            ImplementedPolicies,
            BusinessAppraisal,
            UserGroup
        }

        public const string CopyDomainProps = "ShotName,LevelID,LevelIDNum";
        /// <summary>
        /// Builds a new caption-to-name table on every read, with no caching, so GetUseCase and
        /// GetUseCaseStr each rebuild it. Keys are display captions and values are enum names or
        /// prefixed custom keys. Hashtable.Add throws when two entries produce the same caption.
        /// </summary>
        public Hashtable UseCases
        {
            get
            {
                Hashtable hashtable = new Hashtable();
                foreach (string value in Enum.GetNames(typeof(UseCaseTypes)))
                {
                    // Unknown is a sentinel and CustomReferences is never listed itself; its
                    // entries come one per property from the custom-property loop below.
                    if (value != UseCaseTypes.Unknown.ToString() && value != UseCaseTypes.CustomReferences.ToString())
                    {
                        // These three use cases get fixed captions passed through SolTr.Translate
                        // instead of a model class caption.
                        if (value == UseCaseTypes.ImplementedPolicies.ToString())
                        {
                            hashtable.Add(SolTr.Translate("Implemented Policies"), value);
                        }
                        else if (value == UseCaseTypes.AffectingPolicies.ToString())
                        {
                            hashtable.Add(SolTr.Translate("Affecting Policies"), value);
                        }
                        else if (value == UseCaseTypes.UserGroup.ToString())
                        {
                            hashtable.Add(SolTr.Translate("Authorized User Groups"), value);
                        }
                        else
                        {
                            // For the other members the enum name is looked up as a model class;
                            // when no such class exists, the name itself is translated and used as
                            // the caption.
                            AlfaClass alfaClass = Cntx.FindClassByName(value);
                            if (alfaClass == null)
                            {
                                hashtable.Add(Tr.TranslateMM(value), value);
                                continue;
                            }
                            // Caption order of preference is CaptionPlural, then Caption, then the
                            // class Name, so a class with a plural caption lists under its plural
                            // form.
                            string text = alfaClass.Name;
                            if (!string.IsNullOrEmpty(alfaClass.CaptionPlural))
                            {
                                text = alfaClass.CaptionPlural;
                            }
                            else if (!string.IsNullOrEmpty(alfaClass.Caption))
                            {
                                text = alfaClass.Caption;
                            }
                            hashtable.Add(Tr.TranslateMM(text), value);
                        }
                    }
                }
                // Each custom key has the form "ClassName,PropertyName". With key
                // "Application,Owner", the caption becomes "<translated class caption> -
                // <translated property caption>" and the value becomes
                // "CustomReferences_Application,Owner".
                foreach (KeyValuePair<string, AlfaProperty> customDomainProp in GetCustomDomainProps())
                {
                    string text2 = customDomainProp.Key;
                    AlfaStrArray alfaStrArray = new AlfaStrArray(text2, ",");
                    AlfaClass alfaClass2 = Cntx.FindClassByName(alfaStrArray[0]);
                    if (alfaClass2 != null)
                    {
                        string text3 = "";
                        string text4 = customDomainProp.Value.Caption;
                        text3 = ((!string.IsNullOrEmpty(alfaClass2.Caption)) ? alfaClass2.Caption : alfaClass2.Name);
                        text3 = Tr.TranslateMM(text3);
                        text4 = alfaClass2.GetPropertyCaption(alfaStrArray[1], true);
                        text4 = Tr.TranslateMM(text4);
                        text2 = text3 + " - " + text4;
                    }
                    // When the class in the key is not found, the raw "ClassName,PropertyName" key
                    // is used as the caption.
                    hashtable.Add(text2, CustomReference_Prefix + customDomainProp.Key);
                }
                return hashtable;
            }
        }

        /// <summary>
        /// Marks use-case strings that refer to a custom domain property. GetCustomDomainProp
        /// strips it and GetUseCase tests for it.
        /// </summary>
        public const string CustomReference_Prefix = "CustomReferences_";
        /// <summary>
        /// Cache shared by GetCustomDomainProp, GetCustomDomainProps, UseCases and
        /// GetReassignStatistic. It is null until the first scan and is not reset anywhere in this
        /// class.
        /// </summary>
        private Dictionary<string, AlfaProperty> customDomainprops;

        /// <summary>
        /// Accepts a key with or without the CustomReference_Prefix and returns the matching
        /// property, or null when none is found. The scan runs first if the cache is still empty.
        /// string.Replace removes every occurrence of the prefix in the key, not only the leading
        /// one.
        /// </summary>
        public AlfaProperty GetCustomDomainProp(string aKey)
        {
            if (customDomainprops == null)
            {
                customDomainprops = GetCustomDomainProps();
            }

            if (aKey.StartsWith(CustomReference_Prefix))
            {
                aKey = aKey.Replace(CustomReference_Prefix, "");
            }
            AlfaProperty value;
            if (customDomainprops.TryGetValue(aKey, out value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// Scans all classes that are not hidden and collects each global property that is public,
        /// not hidden, of type Reference or ReferenceArray, and whose TypeInfo contains "Domain".
        /// Each property is keyed "ClassName,PropertyName". The field is assigned before the scan,
        /// so if an exception is logged, the entries collected up to that point stay cached and are
        /// returned on every later call.
        /// </summary>
        public Dictionary<string, AlfaProperty> GetCustomDomainProps()
        {
            if (customDomainprops != null)
            {
                return customDomainprops;
            }
            customDomainprops = new Dictionary<string, AlfaProperty>();
            try
            {
                AlfaModelSource modelSource = Cntx.ModelSource;
                for (int i = 0; i < modelSource.Classes.Count; i++)
                {
                    AlfaClass alfaClass = modelSource.Classes[i];
                    if (alfaClass.Visibility == Visibility.Hidden)
                    {
                        continue;
                    }
                    for (int j = 0; j < alfaClass.GlobalProperties.Count; j++)
                    {
                        AlfaProperty alfaProperty = alfaClass.GlobalProperties[j];
                        // All five conditions must pass. A null TypeInfo is checked before
                        // Contains so it is skipped rather than dereferenced.
                        if (alfaProperty.Accessibility != AlfaAccessibility.Public || alfaProperty.Visibility == Visibility.Hidden || (alfaProperty.Type != AlfaValueType.Reference && alfaProperty.Type != AlfaValueType.ReferenceArray) || alfaProperty.TypeInfo == null || !alfaProperty.TypeInfo.Contains("Domain"))
                        {
                            continue;
                        }
                        customDomainprops.Add(alfaClass.Name + "," + alfaProperty.Name, alfaProperty);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.General, ex.Message, ex);
            }
            return customDomainprops;
        }
        /// <summary>
        /// Maps a display caption back to a use case. A caption missing from UseCases yields
        /// Unknown. Any prefixed custom value yields CustomReferences, because the part after the
        /// prefix is not an enum member and Enum.Parse would throw on it.
        /// </summary>
        public UseCaseTypes GetUseCase(string aValue)
        {
            string text = (string)UseCases[aValue];
            if (text == null)
            {
                return UseCaseTypes.Unknown;
            }
            if (text.StartsWith(CustomReference_Prefix))
            {
                return UseCaseTypes.CustomReferences;
            }
            return (UseCaseTypes)Enum.Parse(typeof(UseCaseTypes), text);
        }
        /// <summary>
        /// Like GetUseCase, but returns the raw stored string, so custom references keep their full
        /// "CustomReferences_Class,Property" form. Unknown captions return "Unknown".
        /// </summary>
        public string GetUseCaseStr(string aValue)
        {
            string text = (string)UseCases[aValue];
            if (text == null)
            {
                return UseCaseTypes.Unknown.ToString();
            }
            return text;
        }
        /// <summary>
        /// The SolutionDomain model class, resolved once in the constructor and used by
        /// CreateSolutionDomain to create instances.
        /// </summary>
        private AlfaClass slndomClass;
        /// <summary>
        /// Release status definition for SolutionDomainProject. Its editable and approved statuses
        /// decide which existing projects count as active in CheckOutProject.
        /// </summary>
        private AlfaReleaseStatusDef statusDef;
        /// <summary>
        /// Throws AlfaSolutionException when the SolutionDomain class or the SolutionDomainProject
        /// release status definition is missing, so the other methods can use both fields without
        /// null checks.
        /// </summary>
        public DomainPlanManager(IAlfaContext aCntx)
            : base(aCntx)
        {
            this.slndomClass = base.Cntx.FindClassByName("SolutionDomain");
            if (this.slndomClass == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} not found"), "SolutionDomain"));
            }
            this.statusDef = base.Cntx.ReleaseStatusManager.GetReleaseStatusDef("SolutionDomainProject");
            if (this.statusDef == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The release status definition has not been defined for the class {0}."), CommonUtil.GetClassTrCaption(base.Cntx, "SolutionDomainProject")));
            }
        }

        /// <summary>
        /// Takes the named lock first, so the conflict check and the creation below run under it.
        /// It then loads the Domain hierarchy through BelongsTo, finds topDomainRef anywhere in it,
        /// and collects the references of that node's path nodes. It throws if the domain is
        /// missing or if any SolutionDomainProject in an editable or approved status already
        /// contains one of those domains. Otherwise it mirrors the subtree and stores both the
        /// domain and the new root SolutionDomain on the project.
        /// </summary>
        public void CheckOutProject(AlfaReference prjRef, AlfaReference topDomainRef)
        {
            base.Cntx.SetTrLock("CheckOutSolutionDomainProject");
            DataTree dataTree = new DataTree(base.Cntx.ModelSource, 100);
            ClassEntry item = new ClassEntry("Domain", "BelongsTo");
            dataTree.Classes.Add(item);
            dataTree.GetByParentProperty("Domain");
            DataTreeNode dataTreeNode = dataTree.RootNodes.Find(topDomainRef, aRecurseChilds: true);
            if (dataTreeNode == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("The domain has not been found."));
            }
            DataTreeNodeCollection dataTreeNodeCollection = new DataTreeNodeCollection();
            dataTreeNode.GetAllPathNodes(dataTreeNodeCollection);
            AlfaRefArray refArray = new AlfaRefArray();
            dataTreeNodeCollection.GetAllReferences(refArray);
            // The status filter is the comma-separated editable set plus the approved status. For
            // example, "Draft,InWork" with approved status "Approved" produces an OR over three
            // Status values.
            AlfaStrArray values = new AlfaStrArray(this.statusDef.EditableStatusSet, ',');
            values.Adjoin(this.statusDef.ApprovedStatus);
            string equalORSql = AlfaSql.GetEqualORSql("Status", values);
            AlfaSql alfaSql = new AlfaSql("SolutionDomainProject");
            // The domain CONTAINSOR condition and the status OR condition are combined inside one
            // AND group, so a project must match both to block the checkout.
            alfaSql.Where = "(AND Domain CONTAINSOR " + refArray.ToSqlString() + equalORSql + ")";
            if (base.Cntx.GetDataSet(alfaSql).Count > 0)
            {
                throw new AlfaSolutionException(SolTr.Translate("A parent domain is already targeted by an active domain planning project."));
            }
            // The root solution domain is created with an empty parent, so it gets no BelongsTo
            // relation; every descendant is linked to its copied parent.
            AlfaInstance alfaInstance = this.CreateSolutionDomain(prjRef, dataTreeNode, AlfaReference.Empty);
            base.Cntx.PutValue(prjRef, "Domain", dataTreeNode.Reference);
            base.Cntx.PutValue(prjRef, "SolutionDomain", alfaInstance.Reference);
        }
        /// <summary>
        /// Copies one domain node depth-first. The new instance gets BaseDomain pointing to the
        /// inventory domain, Project set to prjRef, BelongsTo set to aParent when it is not empty,
        /// the artifact properties, and Stereotype, LevelID and LevelIDNum. The method then
        /// recurses into each child node. It returns the instance created for aDomain, which is the
        /// root when called from CheckOutProject.
        /// </summary>
        private AlfaInstance CreateSolutionDomain(AlfaReference prjRef, DataTreeNode aDomain, AlfaReference aParent)
        {
            AlfaInstance alfaInstance = base.Cntx.ModelSource.CreateInstance(this.slndomClass);
            if (alfaInstance == null)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Cannot create {0} instance"), this.slndomClass.Name));
            }
            AlfaReference reference = alfaInstance.Reference;
            base.Cntx.PutValue(reference, "BaseDomain", aDomain.Reference);
            base.Cntx.PutValue(reference, "Project", prjRef);
            if (!aParent.IsEmpty)
            {
                base.Cntx.AddRelation(reference, "BelongsTo", aParent);
            }
            ArtifactManager.CopyArtifactProperties(base.Cntx, aDomain.Reference, reference);
            base.Cntx.CopyInstance(aDomain.Reference, reference, "Stereotype,LevelID,LevelIDNum");
            for (int i = 0; i < aDomain.Nodes.Count; i++)
            {
                this.CreateSolutionDomain(prjRef, aDomain.Nodes[i], reference);
            }
            return alfaInstance;
        }
        private void CopyDomainToSolutionDomain(AlfaReference srcSolDom, AlfaReference trgInvDom)
        {
        }
        /// <summary>
        /// Reads the project of aSolDomain, then handles each object that GetAllObjectsRecursive
        /// returns over ConsistsOf. An object without a BaseDomain is deleted outright. An object
        /// copied from the inventory is kept and flagged Deleted. For every object, Targets links
        /// to it from the project's solution domains are removed, and operations whose Target is
        /// that object are deleted.
        /// </summary>
        public void DeleteDomain(AlfaReference aSolDomain)
        {
            AlfaReference refValue = base.Cntx.GetRefValue(aSolDomain, "Project");
            AlfaSql alfaSql = new AlfaSql("SolutionDomain", "Targets");
            alfaSql.Where = "Project CONTAINS " + refValue.ToSqlString();
            // The project's SolutionDomain rows and their Targets are loaded once before the loop,
            // so each row's Targets array shows the state before any removals in this call.
            AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
            AlfaRefArray allObjectsRecursive = base.Cntx.GetAllObjectsRecursive(aSolDomain, "ConsistsOf");
            for (int i = 0; i < allObjectsRecursive.Count; i++)
            {
                if (base.Cntx.GetRefValue(allObjectsRecursive[i], "BaseDomain").IsEmpty)
                {
                    base.Cntx.DeleteInstance(allObjectsRecursive[i]);
                }
                else
                {
                    base.Cntx.GetInstanceForUpdate(allObjectsRecursive[i]);
                    base.Cntx.PutValue(allObjectsRecursive[i], "Deleted", true);
                }
                for (int j = 0; j < dataSet.Count; j++)
                {
                    if (dataSet.GetRefArray(j, "Targets").Contains(allObjectsRecursive[i]))
                    {
                        base.Cntx.RemoveRelation(dataSet[j].Reference, "Targets", allObjectsRecursive[i]);
                    }
                }
                // An empty source limits DeleteOperations to matching on Target alone.
                this.DeleteOperations(refValue, AlfaReference.Empty, allObjectsRecursive[i]);
            }
        }
        /// <summary>
        /// Loads the project's existing operations for useCase. For each object, an existing
        /// operation is kept unless bReplaceTarget is set and its Target differs from aTarget; in
        /// that case it is deleted and recreated. Objects with no operation get a new one holding
        /// UseCase, the row's Category, and Project, Source, Target and Object relations.
        /// FindRowByValue returns one row per object, so at most one existing operation is checked.
        /// </summary>
        public void CreateOperations(AlfaReference prjRef, AlfaReference aSource, AlfaReference aTarget, AlfaDataSetRowArray objs, bool bReplaceTarget, string useCase)
        {
            AlfaSql alfaSql = new AlfaSql("SolutionDomainOperation", "Object,Target");
            // Single quotes are doubled so the use case stays one string literal in the condition,
            // and a null use case is matched as an empty string.
            alfaSql.Where = "(AND Project CONTAINS " + prjRef.ToSqlString() + " UseCase LIKE '" + (useCase ?? "").Replace("'", "''") + "')";
            AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
            for (int i = 0; i < objs.Count; i++)
            {
                AlfaDataSetRow alfaDataSetRow = dataSet.FindRowByValue("Object", objs[i].Reference);
                if (alfaDataSetRow != null)
                {
                    // When bReplaceTarget is false, an existing operation is left as it is, even
                    // if it points to a different target.
                    if (!bReplaceTarget || alfaDataSetRow.GetReference(dataSet.GetColIndex("Target")).Equals(aTarget))
                    {
                        continue;
                    }
                    base.Cntx.DeleteInstance(alfaDataSetRow.Reference);
                }
                AlfaInstance alfaInstance = base.Cntx.CreateInstance("SolutionDomainOperation");
                alfaInstance.PutValue("UseCase", useCase);
                alfaInstance.PutValue("Category", objs[i].Category);
                base.Cntx.AddRelation(alfaInstance.Reference, "Project", prjRef);
                base.Cntx.AddRelation(alfaInstance.Reference, "Source", aSource);
                base.Cntx.AddRelation(alfaInstance.Reference, "Target", aTarget);
                base.Cntx.AddRelation(alfaInstance.Reference, "Object", objs[i].Reference);
            }
        }
        /// <summary>
        /// Deletes every SolutionDomainOperation matching the given filters. Each non-empty
        /// reference adds one CONTAINS condition, and the conditions are wrapped in a single AND
        /// group.
        /// </summary>
        public void DeleteOperations(AlfaReference prjRef, AlfaReference aSource, AlfaReference aTagret)
        {
            AlfaSql alfaSql = new AlfaSql("SolutionDomainOperation");
            if (!aSource.IsEmpty)
            {
                alfaSql.Where += " Source CONTAINS " + aSource.ToSqlString();
            }
            if (!aTagret.IsEmpty)
            {
                alfaSql.Where += " Target CONTAINS " + aTagret.ToSqlString();
            }
            if (alfaSql.Where != "")
            {
                alfaSql.Where = "(AND " + alfaSql.Where + ")";
            }
            AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
            for (int i = 0; i < dataSet.Count; i++)
            {
                base.Cntx.DeleteInstance(dataSet[i].Reference);
            }
        }
        /// <summary>
        /// Changes the Target of one operation with a single update command through
        /// ExecuteCommandSql, matching the operation by REFSTR, instead of writing values instance
        /// by instance.
        /// </summary>
        public void MoveOperation(AlfaReference operRef, AlfaReference aTarget)
        {
            AlfaUpdateSql alfaUpdateSql = new AlfaUpdateSql("SolutionDomainOperation");
            ((AlfaSql)alfaUpdateSql).Where = "REFSTR CONTAINS " + operRef.ToSqlString();
            alfaUpdateSql.Update = "Target = " + aTarget.ToSqlString();
            base.Cntx.ModelSource.ExecuteCommandSql(alfaUpdateSql);
        }
        /// <summary>
        /// Check-in itself is done by DomainPlanCheckInProcessor for the given project.
        /// </summary>
        public void CheckIn(AlfaReference prjRef)
        {
            DomainPlanCheckInProcessor domainPlanCheckInProcessor = new DomainPlanCheckInProcessor(Cntx, prjRef);
            domainPlanCheckInProcessor.CheckIn();
        }
        /// <summary>
        /// Returns the project's operations whose Source is solDomain as a whole-number percentage
        /// of the objects counted for the domain across all use cases and custom references. For
        /// example, 30 operations against 120 objects gives 30 / (120 / 100.0) = 25. The result is
        /// 0 when there are no operations and 100 when there are operations but no objects. It can
        /// exceed 100: 5 operations against 4 objects gives 125.
        /// </summary>
        public int GetReassignStatistic(DomainManager invManager, AlfaReference solPrj, AlfaReference solDomain, AlfaReference invDomain, string aStereotype)
        {
            AlfaSql alfaSql = new AlfaSql("SolutionDomainOperation", "Object,Target,Category");
            alfaSql.Where = "(AND Project CONTAINS " + solPrj.ToSqlString() + " Source CONTAINS " + solDomain.ToSqlString() + ")";
            AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
            int num = 0;
            // The AllowAssociatedObjects flag comes from the stereotype found recursively by name
            // and is passed to every count query below.
            bool allowAssociatedObjects = invManager.Stereotypes.Find(aStereotype, bRecursive: true).GetBoolProperty("AllowAssociatedObjects");
            AlfaDataSet domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.Application.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.BusinessFunction.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.BusinessObject.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.BusinessProcess.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.Component.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.FunctionalModule.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ICTObject.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.StandardPlatform.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.VendorProduct.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.MarketProduct.ToString(), allowAssociatedObjects);
            num += domainObjectsDataSet.Count;
            // From here the overload that also takes solDomain is used, and a null data set counts
            // as zero.
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.Demand.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ITStrategyMap.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ITMasterPlanMap.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.BusinessSupport.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            // Role is counted on solDomain rather than invDomain, and UserGroup below is counted
            // the same way.
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(solDomain, UseCaseTypes.Role.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ITSolutionMap.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.StrategicBusinessSupport.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.TacticalBusinessSupport.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ValueNode.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.AffectingPolicies.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.ImplementedPolicies.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, UseCaseTypes.BusinessAppraisal.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            domainObjectsDataSet = invManager.GetDomainObjectsDataSet(solDomain, UseCaseTypes.UserGroup.ToString(), allowAssociatedObjects, solDomain);
            if (domainObjectsDataSet != null)
            {
                num += domainObjectsDataSet.Count;
            }
            // Each custom domain property is counted under its prefixed key, and the property is
            // passed along with it.
            foreach (KeyValuePair<string, AlfaProperty> customDomainProp in GetCustomDomainProps())
            {
                domainObjectsDataSet = invManager.GetDomainObjectsDataSet(invDomain, CustomReference_Prefix + customDomainProp.Key, allowAssociatedObjects, solDomain, customDomainProp.Value);
                if (domainObjectsDataSet != null)
                {
                    num += domainObjectsDataSet.Count;
                }
            }
            int result = 100;
            if (dataSet.Count != 0 && num != 0)
            {
                // The cast to int truncates toward zero. For example, 1 operation against 3
                // objects gives 33.33, which becomes 33.
                result = (int)((double)dataSet.Count / ((double)num / 100.0));
            }
            else if (dataSet.Count == 0)
            {
                result = 0;
            }
            return result;
        }
    }
}
