/*
 * Static helpers that keep business-object hierarchies, business-data usages and business-data
 * attributes consistent in the model store. ReadBusinessObjectStructure rebuilds the ISA tree in
 * memory, and the loop check and the descendant lookup both walk that tree. CopyBusinessData
 * flattens attributes that point through Reference chains into one list via the recursive
 * GetEndAttributes, which uses a stack of objects being expanded to stop cycles.
 * MergeBusinessObjects and MergeBusinessData fold source objects into a target by copying roles,
 * attributes and attachments, redirecting relations, usages and references in other classes, and
 * then deleting the sources. Queries mix AlfaSql and native SQL against tables such as RELATIONS
 * and BUSINESSDATAUSAGE, and several native updates are queued with OnTransactionEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Stateless: every member is static and takes the context to use, so nothing is cached between
    /// calls and each call re-reads the model.
    /// </summary>
    public class BusinessObjectManager
    {
        /// <summary>
        /// Guards against a second usage row for the same object/data pair. It throws when the
        /// query returns any row and returns silently when the result is null or empty. Both
        /// references are placed into the SQL text through their string form.
        /// </summary>
        public static void CheckExistingDataUsage(IAlfaContext aCntx, AlfaReference anObj, AlfaReference aData)
        {
            string sql = string.Format("SELECT REFSTR FROM BUSINESSDATAUSAGE WHERE OBJECT = '{0}' AND DATA = '{1}'", anObj, aData);
            if (!AlfaDataSet.IsNullOrEmpty(aCntx.ModelSource.GetDataSetSql(sql))) throw new AlfaSolutionException(
                SolTr.Translate("The business object/business data usage has already been defined for the object."));
        }

        /// <summary>
        /// Rejects making the given children subordinate to aParent when any child's subtree
        /// already holds an object from the list that parentBO.GetAllParents returns. The first
        /// match throws, so the check makes no changes and reports only one conflict.
        /// </summary>
        public static void CheckBusinessStructureLoop(IAlfaContext aCntx, AlfaReference aParent, AlfaRefArray children)
        {
            // Each root's descendants are collected into one flat array, so that Find can locate
            // any node by reference regardless of its depth.
            BusinessObjectArray allBOs = ReadBusinessObjectStructure(aCntx);
            BusinessObjectArray allChildrenBOs = new BusinessObjectArray();
            for (int i = 0; i < allBOs.Count; i++)
            {
                allBOs[i].GetAllChildren(allChildrenBOs);
            }            
            BusinessObject parentBO = allChildrenBOs.Find(aParent);
            if (parentBO == null) throw new AlfaSolutionException("Business Object is not found in array");
            // allBOs is reused here to hold the parent's ancestors, not the whole forest.
            allBOs = parentBO.GetAllParents();
            for (int i = 0; i < children.Count; i++)
            {
                // Both the parent and every child must exist in the flattened tree, or the method
                // throws before checking for loops.
                BusinessObject childBO = allChildrenBOs.Find(children[i]);
                if (childBO == null) throw new AlfaSolutionException("Business Object is not found in array");
                // For each child, every ancestor is tested against the child's full descendant
                // set. This costs children × ancestors lookups.
                BusinessObjectArray allChildren = childBO.GetAllChildren();
                for (int j = 0; j < allBOs.Count; j++)
                {
                    if (allChildren.IndexOfObject(allBOs[j]) != -1) throw new AlfaSolutionException(
                        SolTr.Translate("Attempt to create a loop in the business object hierarchy.") +
                        SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
                        SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object.") +
                        SolTr.Translate("Please select a subordinate object."));                    
                }                
            }
        }

        /// <summary>
        /// Builds a forest from each BusinessObject's ISA reference and returns only the roots,
        /// which are the objects whose ISA is empty. Two passes are needed because a row can come
        /// before the row of its parent. The first pass creates every node; the second links each
        /// node to its parent.
        /// </summary>
        public static BusinessObjectArray ReadBusinessObjectStructure(IAlfaContext aCntx)
        {
            BusinessObjectArray bos = new BusinessObjectArray();
            AlfaSql aql = new AlfaSql("BusinessObject", "Name,ISA", "Name");
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            // Maps reference to node so the second pass can resolve ISA in constant time.
            // Hashtable.Add throws if two rows share a reference.
            Hashtable htBOsByRef = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                BusinessObject bo = new BusinessObject();
                bo.Reference = ds[i].Reference;
                bo.Name = ds.GetString(i, "Name");
                htBOsByRef.Add(bo.Reference, bo);
            }
            for (int i = 0; i < ds.Count; i++)
            {
                // The cast works because the first pass added a node for every row. The null check
                // only matters if the lookup misses.
                BusinessObject bo = (BusinessObject)htBOsByRef[ds[i].Reference];
                if (bo != null)
                {
                    AlfaReference isaRef = ds.GetReference(i, "ISA");
                    if (!isaRef.IsEmpty)
                    {
                        BusinessObject parentBO = (BusinessObject)htBOsByRef[isaRef];
                        // A node whose ISA names an object that is not in the result set is
                        // neither linked nor returned as a root, so it and its subtree are missing
                        // from the forest.
                        if (parentBO != null) parentBO.AddChild(bo);
                    }
                    else
                    {
                        bos.Add(bo);
                    }
                }
            }
            return bos;
        }

        /// <summary>
        /// Returns the references of every descendant of aRef by searching each root's subtree in
        /// turn and stopping at the first one that contains it. If no subtree contains aRef, an
        /// empty array is returned.
        /// </summary>
        public static AlfaRefArray GetAllChildBusinessObjects(IAlfaContext aCntx, AlfaReference aRef)
        {
            BusinessObjectArray bos = ReadBusinessObjectStructure(aCntx);
            for (int i = 0; i < bos.Count; i++)
            {
                BusinessObject bo = bos[i].GetAllChildren().Find(aRef);
                if (bo != null)
                    return bo.GetAllChildren().GetReferences();
            }
            return new AlfaRefArray();
        }

        /// <summary>
        /// Fills toRef from fromRef. It copies artifact properties and ShortName, Version and Type,
        /// then builds one flattened attribute set on the target, then sets DataProviders. isData
        /// is true when the source's class is BusinessObject, and isBusiness is true when the
        /// target's class is BusinessData. These flags choose both the Type link and how
        /// DataProviders is filled.
        /// </summary>
        public static void CopyBusinessData(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
        {
            AlfaModelSource src = ((AlfaContext)aCntx).ModelSource;
            AlfaInstance boInst = src.GetActualInstance(fromRef);
            AlfaInstance datInst = src.GetActualInstance(toRef);
            ArtifactManager aMgr = SolutionFactory.CreateArtifactManager(aCntx);
            aMgr.CopyArtifactProperties(boInst, datInst, false);
            src.CopyInstance(boInst, datInst, "ShortName,Version,Type");
            bool isData = aCntx.GetClassName(boInst.Class.Id) == "BusinessObject";
            bool isBusiness = aCntx.GetClassName(datInst.Class.Id) == "BusinessData";
            // When the source is a BusinessObject, the target also gets a Type relation back to
            // that source.
            if (isData) src.AddRelation(datInst, "Type", boInst);
            // Attributes are created only if the model defines the BusinessDataAttribute class.
            // Otherwise the whole attribute step is skipped.
            AlfaClass bdaClass = src.FindClassByName("BusinessDataAttribute");
            if (bdaClass != null)
            {
                // Push onto the endless-recursion stack
                Stack aStack = new Stack();
                // The source goes on the stack first, so that an attribute chain that refers back
                // to the source is not expanded again. GetEndAttributes pushes only the referenced
                // objects, not the one it is called with.
                aStack.Push(boInst.Reference);

                // Create the new attributes in ordered non-duplicate named group
                AlfaInstRefArray endatts = GetEndAttributes(aCntx, boInst, aStack);
                // After the pop the stack is empty again, since GetEndAttributes pops everything
                // it pushes.
                aStack.Pop();
                // htNames collects the names given so far in this copy, so that duplicates coming
                // from different nested objects get suffixes.
                Hashtable htNames = new Hashtable();
                for (int i = 0; i < endatts.Count; i++)
                {
                    AlfaInstance refInst = endatts[i].Instance;
                    if (refInst != null)
                    {
                        AlfaInstance bdaInst = src.CreateInstance(bdaClass);
                        // Values are read from the source attribute instance. Source keeps a link
                        // to that original, and ColNum is rewritten to the 1-based position in the
                        // flattened list. For example, the third end attribute gets ColNum 3.
                        src.CopyInstance(refInst, bdaInst, "Name,Type,Size,ColNum,Index,Description,Reference,Cardinality");
                        src.CopyInstancePublicProperties(refInst, bdaInst);
                        src.AddRelation(datInst, "Attributes", bdaInst);
                        bdaInst.PutValue("ColNum", i + 1);
                        bdaInst.PutValue("Source", refInst.Reference);
                        string bdaName = aCntx.GetStrValue(bdaInst, "Name");
                        bdaName = GetUniqueName(htNames, bdaName);
                        bdaInst.PutValue("Name", bdaName);
                        // The Tag was set by GetEndAttributes to the object that directly owns
                        // this end attribute. For an attribute found two levels deep, SourceBO is
                        // therefore the nested object, not fromRef.
                        AlfaRefImage refImage = (AlfaRefImage)refInst.Tag;
                        if (refImage != null)
                        {
                            bdaInst.PutValue("SourceBO", refImage.Reference);
                            bdaInst.PutValue("SourceBOName", refImage.Image);
                        }
                    }
                }
            }
            // When a BusinessObject is copied into BusinessData, its DataProviders are turned into
            // the canonical BusinessData whose Type is one of those providers. For any other pair
            // of classes, the DataProviders value is copied unchanged.
            if ((isData) && (isBusiness))
            {
                AlfaRefArray dataProvs = aCntx.GetRefArrayValue(boInst, "DataProviders");
                if (dataProvs.Count > 0)
                {
                    AlfaSql aql = new AlfaSql("BusinessData", "", "");
                    aql.Join = "INNERJOIN BusinessObject ON BusinessObject.REFSTR = BusinessData.Type";
                    // The AQL Where clause uses prefix form, with the operator AND first, followed
                    // by its two conditions.
                    aql.Where = string.Format("( AND BusinessData.IsCanonical = TRUE BusinessData.Type IN {0} )", dataProvs.ToString_AQL());
                    AlfaDataSet ds = aCntx.GetDataSet(aql);
                    if (!AlfaDataSet.IsNullOrEmpty(ds)) aCntx.AddRelations(datInst.Reference, "DataProviders", ds.GetRowsReferences());
                }
            }
            else
            {
                src.CopyInstance(boInst, datInst, "DataProviders");
            }
        }

        /// <summary>
        /// Returns aName if it is not yet in names. Otherwise it tries baseName_1, baseName_2 and
        /// so on, and records whichever name it returns. The suffix is always added to the original
        /// name, so with "Id" and "Id_1" taken the result is "Id_2", not "Id_1_1".
        /// </summary>
        private static string GetUniqueName(Hashtable names, string aName)
        {
            string baseName = aName;
            int index = 1;            
            while (true)
            {
                if (!names.ContainsKey(aName))
                {
                    names[aName] = 1;
                    return aName;
                }
                aName = baseName + "_" + (index++).ToString();
            }
        }

        /// <summary>
        /// Recursively expands boInst's attributes depth-first and keeps their order. An attribute
        /// whose Reference is empty is an end attribute and is returned itself. An attribute with a
        /// Reference is replaced by the end attributes of the object it refers to. The stack holds
        /// the current expansion path and is checked before each descent. If the referenced object
        /// is already on the path or cannot be found, that attribute adds nothing. Example: A has x
        /// (plain) and y→B, and B has z and w→A. Expanding A with [A] on the stack gives x, then
        /// pushes B and gives z, skips w because A is on the stack, then pops B. The result is x,
        /// z.
        /// </summary>
        public static AlfaInstRefArray GetEndAttributes(IAlfaContext aCntx, AlfaInstance boInst, Stack aStack)
        {
            AlfaInstRefArray instArr = new AlfaInstRefArray();
            AlfaRefArray atts = aCntx.GetRefArrayValue(boInst, "Attributes");
            // With no attributes the method returns an empty array without loading any instances.
            if (atts.Count == 0) return instArr;
            AlfaInstRefArray refInstArr = new AlfaInstRefArray(atts);
            aCntx.ModelSource.GetActualInstances(refInstArr);
            string boName = aCntx.GetStrValue(boInst, "Name");
            for (int i = 0; i < refInstArr.Count; i++)
            {
                AlfaInstance refInst = refInstArr[i].Instance;
                if (refInst != null)
                {
                    // The owning object is stored in the Tag of each attribute instance so that
                    // callers can tell which object an end attribute came from.
                    refInst.Tag = new AlfaRefImage(boInst.Reference, boName);
                    AlfaReference bdaRef = aCntx.GetRefValue(refInst, "Reference");
                    if (AlfaReference.IsNullOrEmpty(bdaRef)) instArr.Add(refInstArr[i]);
                    else
                    {
                        AlfaInstance bdaInst = aCntx.ModelSource.GetActualInstance(bdaRef);
                        if ((bdaInst != null) && (!aStack.Contains(bdaInst.Reference)))
                        {
                            // The push and pop bracket only this descent. The same object can
                            // therefore be expanded again on a different branch; only repeats
                            // along the current path are blocked.
                            aStack.Push(bdaInst.Reference);
                            AlfaInstRefArray endatts = GetEndAttributes(aCntx, bdaInst, aStack);
                            for (int j = 0; j < endatts.Count; j++)
                            {
                                if (endatts[j].Instance != null) instArr.Add(endatts[j]);
                            }
                            aStack.Pop();
                        }
                    }
                }
            }
            return instArr;
        }

        /// <summary>
        /// Deletes every usage that links the object to the data. The prefix-form Where uses
        /// Contains on both properties. If no usage exists, nothing is deleted.
        /// </summary>
        public static void DetachBusinessData(IAlfaContext aCntx, AlfaReference anObjRef, AlfaReference aDataRef)
        {
            AlfaSql aql = new AlfaSql("BusinessDataUsage", "");
            aql.Where = "(AND Object Contains '" + anObjRef + "' Data Contains '" + aDataRef + "')";
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            for (int i = 0; i < ds.Count; i++)
            {
                aCntx.DeleteInstance(ds[i].Reference);
            }
        }

        /// <summary>
        /// Merges each source object into the target and deletes the sources. It opens its own
        /// transactions, so it throws if one is already active. The first transaction does all
        /// copying and redirecting. The sources are deleted in a second transaction, which starts
        /// only after the first has ended with commit. If anything in the first block throws, the
        /// exception leaves before the deletion starts.
        /// </summary>
        public static void MergeBusinessObjects(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs)
        {
            if (aCntx.ModelSource.GetActiveTransaction() != null) throw new AlfaSolutionException(
                SolTr.Translate("The merge action cannot be executed during an open transaction."));
            aCntx.StartTransaction();
            // commit stays false unless the block reaches its end, so the finally clause ends the
            // transaction with false when an exception escapes.
            bool commit = false;
            try
            {
                AlfaRefArray trgAttrs = aCntx.GetRefArrayValue(aTargetRef, "Attributes");
                // Only attribute names are loaded for the target, because MergeBOAttributes
                // matches attributes by Name alone.
                AlfaDataSet trgAttrDS = aCntx.GetDataSet(trgAttrs, "Name", "");
                AlfaSql aql = new AlfaSql("Role", "RoleType,Responsible");
                aql.Where = "Object = " + aTargetRef.ToSqlString();
                // The target's roles are loaded once. MergeBORoles appends each role it creates to
                // this dataset, so later sources see roles added by earlier ones.
                AlfaDataSet trgRoleDS = aCntx.GetDataSet(aql);
                ArtifactManager aMgr = SolutionFactory.CreateArtifactManager(aCntx);
                AlfaInstance trgInst = aCntx.GetInstance(aTargetRef);
                if (trgInst == null) throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
                for (int i = 0; i < aSrcRefs.Count; i++)
                {
                    AlfaReference srcRef = aSrcRefs[i];
                    AlfaInstance srcInst = aCntx.GetInstance(srcRef);
                    if (srcInst == null) throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
                    aMgr.CopyAttachments(srcInst, trgInst);
                    aql = new AlfaSql("Role", "RoleType,Responsible");
                    aql.Where = "Object = " + srcRef.ToSqlString();
                    AlfaDataSet srcRoleDS = aCntx.GetDataSet(aql);
                    MergeBORoles(aCntx, srcRef, srcRoleDS, aTargetRef, trgRoleDS);
                    AlfaRefArray srcAttrs = aCntx.GetRefArrayValue(srcRef, "Attributes");
                    AlfaDataSet srcAttrDS = aCntx.GetDataSet(srcAttrs, "Name,Type,Size,Index,ColNum", "");
                    MergeBOAttributes(aCntx, srcRef, srcAttrDS, aTargetRef, trgAttrDS);
                    // The target attributes are reloaded after each source, so a name added from
                    // one source counts as present for the next. For example, if S1 and S2 both
                    // have "Id" and the target has none, only S1's "Id" is created.
                    trgAttrDS = aCntx.GetDataSet(aCntx.GetRefArrayValue(aTargetRef, "Attributes"), "Name", "");
                }
                MergeBORelations(aCntx, aTargetRef, aSrcRefs);
                MergeBODataUsage(aCntx, aTargetRef, aSrcRefs);
                // These properties are updated through ReplaceBusinessObjectsDirect, which decides
                // per property whether a single reference is overwritten or the relation list is
                // edited.
                ReplaceBusinessObjectsDirect(aCntx, "Assignment", "BelongsTo", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFActivity", "ConsistsOf", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFAssociation", "From", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFAssociation", "To", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFFlow", "From", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFFlow", "To", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFMessageFlow", "From", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFMessageFlow", "To", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFSequenceFlow", "From", aTargetRef, aSrcRefs);
                ReplaceBusinessObjectsDirect(aCntx, "BFSequenceFlow", "To", aTargetRef, aSrcRefs);
                // These properties always go through the per-row remove/add path.
                ReplaceBusinessObjects(aCntx, "BusinessData", "Type", aTargetRef, aSrcRefs);
                ReplaceBusinessObjects(aCntx, "BusinessObject", "ISA", aTargetRef, aSrcRefs);
                ReplaceBusinessObjects(aCntx, "OperationParameter", "BusinessObject", aTargetRef, aSrcRefs);
                ProjectManager.MergeProjectArch(aCntx, aTargetRef, aSrcRefs);
                DemandManager.MergeDemandArch(aCntx, aTargetRef, aSrcRefs);
                commit = true;
            }
            finally
            {
                aCntx.EndTransaction(commit);
            }
            // The second transaction removes the source objects only after their relations, usages
            // and references have been moved in the first one.
            aCntx.StartTransaction();
            commit = false;
            try
            {
                for (int i = 0; i < aSrcRefs.Count; i++)
                {
                    aCntx.DeleteInstance(aSrcRefs[i]);
                }
                commit = true;
            }
            finally
            {
                aCntx.EndTransaction(commit);
            }
        }

        /// <summary>
        /// Performs the same merge steps as MergeBusinessObjects, but without opening a transaction
        /// of its own. It redirects only Assignment.BelongsTo among the referring classes and
        /// deletes the sources in the same sequence of calls. Unlike MergeBusinessObjects, it
        /// checks that the target exists before reading anything else.
        /// </summary>
        public static void MergeBusinessData(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs, bool bMergeUsages)
        {
            AlfaModelSource src = ((AlfaContext)aCntx).ModelSource;
            AlfaInstance trgInst = aCntx.GetInstance(aTargetRef);
            if (trgInst == null) throw new AlfaSolutionException(SolTr.Translate("Cannot find the target object."));
            ArtifactManager aMgr = SolutionFactory.CreateArtifactManager(aCntx);
            AlfaRefArray trgAttrs = aCntx.GetRefArrayValue(aTargetRef, "Attributes");
            AlfaDataSet trgAttrDS = aCntx.GetDataSet(trgAttrs, "Name", "");
            AlfaSql aql = new AlfaSql("Role", "RoleType,Responsible");
            aql.Where = "Object = " + aTargetRef.ToSqlString();
            AlfaDataSet trgRoleDS = aCntx.GetDataSet(aql);
            for (int i = 0; i < aSrcRefs.Count; i++)
            {
                AlfaReference srcRef = aSrcRefs[i];
                AlfaInstance srcInst = aCntx.GetInstance(srcRef);
                if (srcInst == null) throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
                aMgr.CopyAttachments(srcInst, trgInst);
                aql = new AlfaSql("Role", "RoleType,Responsible");
                aql.Where = "Object = " + srcRef.ToSqlString();
                AlfaDataSet srcRoleDS = aCntx.GetDataSet(aql);
                MergeBORoles(aCntx, srcRef, srcRoleDS, aTargetRef, trgRoleDS);
                AlfaRefArray srcAttrs = aCntx.GetRefArrayValue(srcRef, "Attributes");
                // Cardinality is loaded here as well. Either way, MergeBOAttributes copies the
                // values from the attribute instances, not from this dataset.
                AlfaDataSet srcAttrDS = aCntx.GetDataSet(srcAttrs, "Name,Type,Size,Index,ColNum,Cardinality", "");
                MergeBOAttributes(aCntx, srcRef, srcAttrDS, aTargetRef, trgAttrDS);
                trgAttrDS = aCntx.GetDataSet(aCntx.GetRefArrayValue(aTargetRef, "Attributes"), "Name", "");
            }
            MergeBORelations(aCntx, aTargetRef, aSrcRefs);
            MergeBODataUsage(aCntx, aTargetRef, aSrcRefs);
            ReplaceBusinessObjectsDirect(aCntx, "Assignment", "BelongsTo", aTargetRef, aSrcRefs);
            ProjectManager.MergeProjectArch(aCntx, aTargetRef, aSrcRefs);
            DemandManager.MergeDemandArch(aCntx, aTargetRef, aSrcRefs);
            for (int i = 0; i < aSrcRefs.Count; i++)
                aCntx.DeleteInstance(aSrcRefs[i]);
        }

        /// <summary>
        /// Moves 'Data' relations that point at any source so that they point at the target, and
        /// drops relations that would duplicate one the target already has. Relations already
        /// pointing at the target are keyed as FROMREF_TOREF. For each relation from F to a source,
        /// the method deletes it if F_target is already known. Otherwise it retargets the relation
        /// and records F_target. Example: F→S1 and F→S2 with no F→T. The first becomes F→T, and the
        /// second is deleted. Every statement is queued to run at transaction end.
        /// </summary>
        public static void MergeBORelations(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs)
        {
            string sql = string.Format("SELECT FROMREF, TOREF FROM RELATIONS WHERE TOREF = '{0}' AND PROPERTY = 'Data'", aTargetRef);
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
            Hashtable htTrgRelations = new Hashtable();
            for (int i = 0; i < ds.Count; i++)
            {
                string fromRef = ds.GetString(i, "FROMREF");
                string toRef = ds.GetString(i, "TOREF");
                htTrgRelations[fromRef + "_" + toRef] = i;
            }
            sql = string.Format("SELECT FROMREF, TOREF FROM RELATIONS WHERE TOREF IN {0} AND PROPERTY = 'Data'", aSrcRefs.ToString_NativeSql());
            ds = aCntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                string fromRef = ds.GetString(i, "FROMREF");
                string toRef = ds.GetString(i, "TOREF");
                // The key uses the target reference, not the source's TOREF, so it matches the
                // keys built from the target's own relations.
                string key = fromRef + "_" + aTargetRef;
                if (htTrgRelations.ContainsKey(key))
                {
                    sql = "DELETE FROM RELATIONS WHERE FROMREF = '{0}' AND PROPERTY = 'Data' AND TOREF = '{1}'";
                    sql = string.Format(sql, fromRef, toRef);
                    AlfaNativeSql aql = new AlfaNativeSql(sql);
                    aql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                    aCntx.ModelSource.ExecuteCommandSql(aql);
                }
                else
                {
                    sql = "UPDATE RELATIONS SET TOREF = '{0}' WHERE FROMREF = '{1}' AND PROPERTY = 'Data' AND TOREF = '{2}'";
                    sql = string.Format(sql, aTargetRef, fromRef, toRef);
                    AlfaNativeSql aql = new AlfaNativeSql(sql);
                    aql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                    aCntx.ModelSource.ExecuteCommandSql(aql);
                    htTrgRelations[fromRef + "_" + aTargetRef] = 1;                    
                }
            }
        }

        /// <summary>
        /// Moves usages of any source data to the target data, following the same pattern as
        /// MergeBORelations but keyed by OBJECT. A usage is deleted when its object already uses
        /// the target, either from the start or after an earlier usage was redirected. Otherwise
        /// its DATA is set to the target, and its object is recorded so that later duplicates are
        /// deleted.
        /// </summary>
        public static void MergeBODataUsage(IAlfaContext aCntx, AlfaReference aTargetRef, AlfaRefArray aSrcRefs)
        {
            string sql = string.Format("SELECT OBJECT, DATA FROM BUSINESSDATAUSAGE WHERE DATA = '{0}'", aTargetRef);
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sql);
            // Holds the objects that already use the target data, built from the OBJECT column.
            Hashtable htTrgObjects = ds.CreateHashTableForColumn("OBJECT");
            sql = string.Format("SELECT REFSTR, OBJECT, DATA FROM BUSINESSDATAUSAGE WHERE DATA IN {0}", aSrcRefs.ToString_NativeSql());
            ds = aCntx.ModelSource.GetDataSetSql(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                string obj = ds.GetString(i, "OBJECT");
                if (htTrgObjects.ContainsKey(obj))
                {
                    sql = "DELETE FROM BUSINESSDATAUSAGE WHERE REFSTR = '{0}'";
                    sql = string.Format(sql, ds.GetString(i, "REFSTR"));
                }
                else
                {
                    sql = "UPDATE BUSINESSDATAUSAGE SET DATA = '{0}' WHERE REFSTR = '{1}'";
                    sql = string.Format(sql, aTargetRef, ds.GetString(i, "REFSTR"));
                    htTrgObjects[obj] = i;
                }
                AlfaNativeSql aql = new AlfaNativeSql(sql);
                aql.ExecutionType = AQLExecutionType.OnTransactionEnd;
                aCntx.ModelSource.ExecuteCommandSql(aql);
            }
        }

        /// <summary>
        /// Returns the number of usages of the data if there are any. Only when there are none does
        /// it count the 'Data' relations pointing at it. It never adds the two: with 2 usages and 3
        /// relations the result is 2, and with 0 usages and 3 relations it is 3.
        /// </summary>
        public static int GetBusinessDataRefCount(IAlfaContext aCntx, AlfaReference aRef)
        {
            AlfaSql aql = new AlfaSql("BusinessDataUsage", "");
            aql.Where = "Data = '" + aRef + "'";
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            if (ds.Count > 0) return ds.Count;
            string sql = string.Format("SELECT FROMREF FROM RELATIONS WHERE TOREF = '{0}' AND PROPERTY = N'Data'", aRef);
            ds = aCntx.ModelSource.GetDataSetSql(sql);
            return ds.Count;
        }

        /// <summary>
        /// Removes every BusinessDataUsage whose Object is the given reference.
        /// </summary>
        public static void DeleteObjectData(IAlfaContext aCntx, AlfaReference anObjRef)
        {
            AlfaSql aql = new AlfaDeleteSql("BusinessDataUsage");
            aql.Where = "Object = " + anObjRef.ToSqlString();
            aCntx.ModelSource.ExecuteCommandSql(aql);
        }        

        /// <summary>
        /// Copies fromInst's usages to toInst, skipping any Data that toInst already uses, and
        /// returns how many usages were created. Each new usage receives the source usage's values
        /// through CopyInstance with an empty property list, after which its Object is set to
        /// toInst.
        /// </summary>
        public static int CopyObjectData(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
        {
            AlfaSql aql = new AlfaSql("BusinessDataUsage", "Data");
            aql.Where = "Object = '" + fromInst.Reference + "'";
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            aql = new AlfaSql("BusinessDataUsage", "Data");
            aql.Where = "Object = '" + toInst.Reference + "'";
            AlfaDataSet dsTrg = aCntx.GetDataSet(aql);
            Hashtable htData = new Hashtable();
            for (int i = 0; i < dsTrg.Count; i++)
            {
                // Indexes the Data references already used by the target, so each source usage is
                // checked with one hash lookup.
                htData[dsTrg.GetReference(i, "Data")] = i;
            }
            int count = 0;
            for (int i = 0; i < ds.Count;i++)
            {
                AlfaReference dataRef = ds.GetReference(i, "Data");
                if (!htData.ContainsKey(dataRef))
                {
                    // ds[i] is a usage row, so datInst is the source usage itself, not the data
                    // object it refers to.
                    AlfaInstance datInst = aCntx.GetInstance(ds[i].Reference);
                    if (datInst != null)
                    {
                        AlfaInstance usage = aCntx.CreateInstance("BusinessDataUsage");
                        aCntx.ModelSource.CopyInstance(datInst, usage, "");
                        usage.PutValue("Object", toInst.Reference);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Works like the overload above but copies only usages whose Data is in dataRefs. An empty
        /// dataRefs returns 0 before any query runs.
        /// </summary>
        public static int CopyObjectData(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaRefArray dataRefs)
        {
            if (dataRefs.Count == 0) return 0;
            AlfaSql aql = new AlfaSql("BusinessDataUsage", "Data");
            aql.Where = "Object = '" + fromInst.Reference + "'";
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            aql = new AlfaSql("BusinessDataUsage", "Data");
            aql.Where = "Object = '" + toInst.Reference + "'";
            AlfaDataSet dsTrg = aCntx.GetDataSet(aql);
            Hashtable htData = new Hashtable();
            for (int i = 0; i < dsTrg.Count; i++)
            {
                htData[dsTrg.GetReference(i, "Data")] = i;
            }
            int count = 0;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference dataRef = ds.GetReference(i, "Data");
                if ((!htData.ContainsKey(dataRef)) && (dataRefs.Contains(dataRef)))
                {
                    AlfaInstance datInst = aCntx.GetInstance(ds[i].Reference);
                    if (datInst != null)
                    {
                        AlfaInstance usage = aCntx.CreateInstance("BusinessDataUsage");
                        aCntx.ModelSource.CopyInstance(datInst, usage, "");
                        usage.PutValue("Object", toInst.Reference);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Copies only the listed usage fields. Properties not in the list are left unchanged on
        /// toData.
        /// </summary>
        public static void CopyBusinessDataUsage(IAlfaContext aCntx, AlfaInstance fromData, AlfaInstance toData)
        {
            aCntx.ModelSource.CopyInstance(fromData, toData,
                "Data,Read,Create,Update,Delete,Processing,IsInput,IsOutput,Description");
        }

        /// <summary>
        /// Points aClassName.aPropName at trgRef wherever it refers to any source. It throws if the
        /// class or property does not exist. A single-reference property is rewritten by one update
        /// queued for transaction end. Any other property type falls back to
        /// ReplaceBusinessObjects, which edits each row's relation list.
        /// </summary>
        private static void ReplaceBusinessObjectsDirect(IAlfaContext aCntx, string aClassName, string aPropName,
            AlfaReference trgRef, AlfaRefArray srcRefs)
        {
            AlfaClass classifClass = aCntx.ModelSource.FindClassByName(aClassName);
            if (classifClass == null) throw new AlfaSolutionException(String.Format(
                Tr.Translate("The class '{0}' has not been found."), aClassName));
            AlfaProperty classifProp = classifClass.GetProperty(aPropName);
            if (classifProp == null) throw new AlfaSolutionException(String.Format(
                Tr.Translate("Property '{0}' not found."), aClassName + "." + aPropName));
            if (classifProp.Type == AlfaValueType.Reference)
            {
                AlfaUpdateSql update = new AlfaUpdateSql(aClassName);
                update.ExecutionType = AQLExecutionType.OnTransactionEnd;
                update.Where = aPropName + " CONTAINS " + srcRefs.ToSqlString();
                update.Update = aPropName + " = " + trgRef.ToSqlString();
                aCntx.ModelSource.ExecuteCommandSql(update);                
            }
            else ReplaceBusinessObjects(aCntx, aClassName, aPropName, trgRef, srcRefs);
        }

        /// <summary>
        /// Creates on the target a copy of each source attribute whose Name is not found in
        /// trgAttrDS. It copies Name, Type, Size, Index, ColNum and Cardinality from the source
        /// attribute instance. Attributes with a matching name are skipped, with no comparison of
        /// their other fields.
        /// </summary>
        private static void MergeBOAttributes(IAlfaContext aCntx, AlfaReference srcRef, AlfaDataSet srcAttrDS,
            AlfaReference trgRef, AlfaDataSet trgAttrDS)
        {
            for (int i = 0; i < srcAttrDS.Count; i++)
            {
                string attrName = srcAttrDS.GetString(i, "Name");
                if (trgAttrDS.FindRowByValue("Name", attrName) == null)
                {
                    AlfaInstance attr = aCntx.CreateInstance("BusinessDataAttribute");
                    if (attr == null) throw new AlfaSolutionException(String.Format(
                        SolTr.Translate("The object '{0}' cannot be created."), "BusinessDataAttribute"));
                    aCntx.CopyInstance(srcAttrDS[i].Reference, attr.Reference, "Name,Type,Size,Index,ColNum,Cardinality");
                    aCntx.AddRelation(trgRef, "Attributes", attr.Reference);
                }
            }
        }
        /// <summary>
        /// Adds to the target a Role for each (RoleType, Responsible) pair in srcRoleDS that
        /// trgRoleDS lacks. The match needs both references to be equal, using static
        /// object.Equals, so a null Responsible matches only another null. New roles are appended
        /// to trgRoleDS, so a pair repeated within or across sources is created only once.
        /// </summary>
        private static void MergeBORoles(IAlfaContext aCntx, AlfaReference aSrcRef, AlfaDataSet srcRoleDS,
            AlfaReference aTrgRef, AlfaDataSet trgRoleDS)
        {
            for (int i = 0; i < srcRoleDS.Count; i++)
            {
                AlfaReference roleType = srcRoleDS.GetReference(i, "RoleType");
                AlfaReference resp = srcRoleDS.GetReference(i, "Responsible");
                AlfaDataSetRowArray rows = trgRoleDS.FindRowsByValue("RoleType", roleType);
                bool bFound = false;
                for (int j = 0; j < trgRoleDS.Count; j++)
                {
                    AlfaReference curResp = trgRoleDS.GetReference(j, "Responsible");
                    if (Equals(resp, curResp) && Equals(roleType, trgRoleDS.GetReference(j, "RoleType")))
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    AlfaInstance roleInst = aCntx.CreateInstance("Role");
                    if (roleInst == null) throw new AlfaSolutionException(String.Format(
                        SolTr.Translate("The object '{0}' cannot be created."), "Role"));
                    roleInst.PutValue("Object", aTrgRef);
                    roleInst.PutValue("Responsible", resp);
                    roleInst.PutValue("RoleType", roleType);
                    trgRoleDS.AddRow(roleInst);
                }
            }
        }

        /// <summary>
        /// Finds the rows whose aPropName refers to any source. In each row it removes every source
        /// reference present and adds trgRef. Each matching row gets one AddRelation call, even
        /// when it held several sources.
        /// </summary>
        private static void ReplaceBusinessObjects(IAlfaContext aCntx, string aClassName, string aPropName,
            AlfaReference trgRef, AlfaRefArray srcRefs)
        {
            AlfaSql aql = new AlfaSql(aClassName, aPropName, "");
            aql.Where = aPropName + " = " + srcRefs.ToSqlString();
            AlfaDataSet ds = aCntx.GetDataSet(aql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaRefArray csets = ds.GetRefArray(i, aPropName);
                for (int j = 0; j < srcRefs.Count; j++)
                {
                    if (csets.Contains(srcRefs[j])) aCntx.RemoveRelation(ds[i].Reference, aPropName, srcRefs[j]);
                }
                aCntx.AddRelation(ds[i].Reference, aPropName, trgRef);
            }
        }        

        /// <summary>
        /// Marks aDataRef as canonical and clears the flag on every other BusinessData whose A_TYPE
        /// is aBORef, all in one statement. At most one data item per object stays canonical, and
        /// none stays canonical if aDataRef's type is a different object.
        /// </summary>
        public static void SetCanonicalData(IAlfaContext aCntx, AlfaReference aBORef, AlfaReference aDataRef)
        {
            AlfaNativeSql aql = new AlfaNativeSql(string.Format(
                "UPDATE BUSINESSDATA SET ISCANONICAL = CASE WHEN (REFSTR = '{0}') THEN 1 ELSE 0 END WHERE A_TYPE = '{1}'",
                aDataRef.ToRefString(), aBORef.ToRefString()));
            aCntx.ModelSource.ExecuteCommandSql(aql);
        }
    }
}
