/*
 * Loads an instance together with every instance it depends on, serializes such sets to XML and
 * back, and reconciles an incoming set against the stored one. LoadInstanceCascade follows
 * integrity reference properties forward and uses GetReferencesViaClassIntegrity to query for
 * instances that point back. Optional CacheClassEntry rules, registered by
 * CreateSolutionArchitectureClassEntries, narrow which links are followed. MergeInstances fills
 * the pending insert, update and delete lists and a table of valid references. ExecuteUpdating
 * must run after it, applying inserts, then updates through CopyInstance, then deletes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for InstanceCacheManager.
    /// </summary>
    public class InstanceCacheManager
    {
        private AlfaModelSource ms = null;
        private AlfaInstArray instanceCache = new AlfaInstArray();
        /// <summary>
        /// Set of references known to exist, either because they arrived in a merged set or because
        /// a store query found them. CopyInstance adds a relation only to a reference held here.
        /// </summary>
        private Hashtable validRefHash = new Hashtable();
        private AlfaInstArray toInsert = new AlfaInstArray();
        private AlfaInstArray toDelete = new AlfaInstArray();
        /// <summary>
        /// Keys are incoming instances and values are the matching stored instances they will be
        /// copied into.
        /// </summary>
        private Hashtable updateInstHash = new Hashtable();
        /// <summary>
        /// Stays empty until CreateSolutionArchitectureClassEntries is called; until then every
        /// class takes the unrestricted path in the cascade.
        /// </summary>
        private CacheClassEntryArray classEntries = new CacheClassEntryArray();

        public InstanceCacheManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        public AlfaInstArray InstanceCache
        {
            get { return instanceCache; }
        }

        /// <summary>
        /// Searches a set of properties which are defined to be contained in 
        /// the direction opposite to their definition
        /// Query by name only, nothing can be avoided
        /// </summary>
        public AlfaRefArray GetReferencesViaClassIntegrity(AlfaInstance anInst, CacheClassEntry aClassEntry)
        {
            // An instance whose class cannot be found yields an empty result rather than an error.
            AlfaRefArray refArray = new AlfaRefArray();
            AlfaClass thisClass = ms.FindClassById(anInst.ClassId);
            if (thisClass == null) return refArray; 
            IntegrityInfoArray integrityEntries = null;
            // Without a class entry, integrity infos are gathered from every class that
            // GetAllParents returns. With an entry, only that entry's own infos are used.
            if (aClassEntry == null)
            {
                AlfaClassArray parentsArray = new AlfaClassArray();
                thisClass.GetAllParents(parentsArray);
                integrityEntries = new IntegrityInfoArray();
                for (int j = 0; j < parentsArray.Count; j++)
                {
                    thisClass = parentsArray[j];
                    for (int i = 0; i < thisClass.IntegrityInfo.Count; i++)
                    {
                        integrityEntries.Adjoin(thisClass.IntegrityInfo[i]);
                    }
                }
            }
            else
            {
                integrityEntries = aClassEntry.IntegrityInfo;
            }
            for (int i = 0; i < integrityEntries.Count; i++)
            {
                IntegrityInfo integrityInfo = integrityEntries[i];
                AlfaClass propertyClass = ms.FindClassByName(integrityInfo.ClassName);
                if (propertyClass == null) continue;
                // One query per integrity info: instances of the named class in which any listed
                // reference property (after the first, for model infos) contains this instance's reference.
                AlfaSql viaSql = new AlfaSql(integrityInfo.ClassName, "");
                int nInfoCount = 0;
                string propName = "";
                AlfaDataSet set;
                for (int j = (aClassEntry == null) ? 1 : 0; j < integrityInfo.PropNames.Count; j++) //model infos: skip the first as this is a central property
                {
                    propName = integrityInfo.PropNames[j];
                    AlfaProperty iprop = propertyClass.GetProperty(propName);
                    if (iprop != null && iprop.Type == AlfaValueType.Reference)
                    {
                        viaSql.Where += " " + propName + " Contains '" + anInst.Reference.ToString() + "' ";
                        nInfoCount++;
                    }
                }
                // The OR wrapper is needed only for two or more conditions. For properties A and B
                // the clause becomes "(OR  A Contains '<ref>'  B Contains '<ref>' )". An info with
                // no usable reference property causes no query.
                if (nInfoCount != 0)
                {
                    if (nInfoCount > 1)
                    {
                        viaSql.Where = "(OR " + viaSql.Where + ")";
                    }
                    set = this.ms.GetDataSet(viaSql);
                    refArray.Adjoin(set.GetRowsReferences());
                }
            }
            return refArray;
        }

        /// <summary>
        /// Checks if the passed instance is not in cache already
        /// Add instance to cache
        /// Get all the references from the instance
        /// Using the references from the instance, load their respective cascaded objects
        /// starting the loop again until no instances are loaded
        /// </summary>
        public AlfaInstArray LoadInstanceCascade(AlfaReference aRef, bool bForUpdate)
        {
            // Works breadth-first: iruRefArray is the queue and refArray records references
            // already dequeued. The result holds instances in visit order, starting with the
            // requested one.
            AlfaInstArray instArray = new AlfaInstArray(100);
            AlfaInstRef iref = new AlfaInstRef(aRef);
            AlfaInstRefArray iruArray = new AlfaInstRefArray(1);
            iruArray.Add(iref);
            if (bForUpdate == true)
            {
                ms.GetInstancesForUpdate(iruArray);
            }
            else
            {
                ms.GetActualInstances(iruArray);
            }
            // A reference that cannot be loaded gives an empty array, so callers need not handle
            // null.
            if (iruArray.Count == 0 || iruArray[0].Instance == null) return instArray;
            AlfaRefArray refArray = new AlfaRefArray();
            AlfaInstRefArray iruRefArray = new AlfaInstRefArray();
            iruRefArray.Add(iruArray[0]);
            while (iruRefArray.Count > 0)
            {
                AlfaInstRef iRef = iruRefArray[0];
                iruRefArray.RemoveAt(0);
                AlfaInstance instance = iRef.Instance;
                refArray.Adjoin(instance.Reference);
                CacheClassEntry classEntry = classEntries.Find(instance.Class.Name);
                // Values are paired with properties by index, so this relies on Properties being
                // in the same order as Class.GlobalProperties.
                AlfaPropertyArray propArray = instance.Class.GlobalProperties;
                AlfaValArray valArray = instance.Properties;
                for (int j = 0; j < valArray.Count; j++)
                {
                    AlfaValue value = valArray[j];
                    AlfaProperty prop = propArray[j];
                    if (prop.IsReference() && value.Defined() && prop.IsIntegrity)
                    {
                        // With no class entry every defined integrity reference is followed; with
                        // an entry only its listed properties are. For example, an Application
                        // entry lists only Platform.
                        if (classEntry == null || classEntry.IntegrityProperties.Contains(prop.Name))
                        {
                            AlfaInstRefArray integrityRefs = value.GetIReferences();
                            if (integrityRefs.Count != 0)
                            {
                                // Forward targets are loaded with GetActualInstances even when
                                // bForUpdate is true. Targets that fail to load are dropped before
                                // queuing.
                                ms.GetActualInstances(integrityRefs);
                                integrityRefs.RemoveNullInstances();
                                for (int i = 0; i < integrityRefs.Count; i++)
                                {
                                    if (refArray.IndexOf(integrityRefs[i]) == -1)
                                    {
                                        iruRefArray.Adjoin(integrityRefs[i]);
                                    }
                                }
                            }
                        }
                    }
                }
                // Instances that point back at this one are found by query and queued with the
                // same visited check. They are loaded for update when bForUpdate is set.
                AlfaRefArray viaProps = GetReferencesViaClassIntegrity(instance, classEntry);
                if (viaProps.Count > 0)
                {
                    AlfaInstRefArray viaPropsRef = new AlfaInstRefArray(viaProps);
                    if (bForUpdate == true)
                    {
                        ms.GetInstancesForUpdate(viaPropsRef);
                    }
                    else
                    {
                        ms.GetActualInstances(viaPropsRef);
                    }
                    viaPropsRef.RemoveNullInstances();
                    for (int i = 0; i < viaPropsRef.Count; i++)
                    {
                        if (refArray.IndexOf(viaPropsRef[i]) == -1)
                        {
                            iruRefArray.Adjoin(viaPropsRef[i]);
                        }
                    }
                }
                instArray.Add(instance);
            }
            return instArray;
        }

        public string Instances2XmlString(AlfaInstArray instArray)
        {
            // Writes all instances under one AlfaInstances root, each with all of its global
            // property names, into an in-memory UTF-8 stream.
            MemoryStream s = new MemoryStream(1024);
            AlfaXmlWriter w = null;
            try
            {
                w = new AlfaXmlWriter(s, System.Text.Encoding.UTF8);
                w.WriteStartElement("AlfaInstances");
                for (int i = 0; i < instArray.Count; i++)
                {
                    AlfaInstance inst = instArray[i];
                    AlfaStrArray allPropNames = inst.Class.GetGlobalPropertiesNames();
                    inst.WriteXml(w, allPropNames, true);
                }
                w.WriteEndElement();
                w.Flush();
            }
            catch (Exception)
            {
                if (w != null) w.Close();
                return "";
            }
            // The stream is rewound so the reader starts at the first byte written.
            s.Position = 0;
            System.IO.StreamReader reader = new StreamReader(s, Encoding.UTF8);
            string xmlString = reader.ReadToEnd();
            reader.Close();
            return xmlString;

        }


        public AlfaInstArray LoadFromXml(string aXml)
        {
            AlfaInstArray instArray = new AlfaInstArray(100);
            if (aXml == "") return instArray;
            XmlTextReader reader = null;
            StringReader sreader = null;
            try
            {
                sreader = new StringReader(aXml);
                reader = new XmlTextReader(sreader);
                // A document containing a DTD makes Read throw, and no external resource is
                // resolved.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only elements named AlfaInstance are read. A missing or non-numeric
                            // ClassId, or an unknown class id, silently skips the element.
                            if (reader.Name == "AlfaInstance")
                            {
                                string attr = reader.GetAttribute("ClassId");
                                int iClassId = -1;
                                try
                                {
                                    iClassId = Int32.Parse(attr);
                                }
                                catch (Exception)
                                {
                                }
                                if (iClassId != -1)
                                {
                                    AlfaClass aClass = ms.FindClassById(iClassId);
                                    if (aClass != null)
                                    {
                                        // The new instance is created with id -1 and then
                                        // populated by ReadXml from the reader positioned on its
                                        // element.
                                        AlfaInstance inst = aClass.CreateInstance(-1);
                                        inst.ReadXml(reader);
                                        instArray.Add(inst);
                                    }
                                }
                            }
                            break;
                        case XmlNodeType.EndElement:
                            break;
                    }
                }
            }
            finally
            {
                if (sreader != null) sreader.Close();
                if (reader != null) reader.Close();
            }
            return instArray;
        }

        public void ExecuteUpdating()
        {
            // Each pending insert gets a raw instance of the same class carrying over the id,
            // class id, guid, company id and property values.
            for (int i = 0; i < toInsert.Count; i++)
            {
                AlfaInstance inst = toInsert[i];
                AlfaInstance newInst = ms.CreateInstanceRaw(inst.Class, -1);
                newInst.Id = inst.Id;
                newInst.ClassId = inst.ClassId;
                newInst.Guid = inst.Guid;
                newInst.CompanyId = inst.CompanyId;
                newInst.Properties.Set(inst.Properties);
            }
            // Updates copy each incoming instance onto its stored counterpart, so relation changes
            // are checked against validRefHash.
            IDictionaryEnumerator enumerator = updateInstHash.GetEnumerator();
            AlfaInstance inst1, inst2;
            while (enumerator.MoveNext())
            {
                inst1 = (AlfaInstance)enumerator.Key;
                inst2 = (AlfaInstance)enumerator.Value;
                CopyInstance(inst1, inst2);
            }
            // Deletes run last and only on stored instances that had no match in the incoming set.
            for (int i = 0; i < toDelete.Count; i++)
            {
                AlfaInstance inst = toDelete[i];
                ms.DeleteInstance(inst.Reference);
            }
        }

        public void MergeInstances(AlfaInstArray realArray, AlfaInstArray overArray)
        {
            // Gathers every reference that the incoming instances point to, so their existence can
            // be checked in one pass after the loop.
            AlfaRefArray allRefs = new AlfaRefArray(100);
            for (int i = 0; i < overArray.Count; i++)
            {
                AlfaInstance oinst = overArray[i];
                AlfaInstance rinst = realArray.Find(oinst.Reference);
                if (rinst != null)
                {
                    // Hashtable.Add throws if the same incoming instance object appears twice in
                    // overArray.
                    updateInstHash.Add(oinst, rinst);
                }
                else
                {
                    toInsert.Add(oinst);
                }
                // Every incoming instance counts as valid, so relations to new instances in the
                // same set are kept.
                if (validRefHash[oinst.Reference] == null)
                {
                    validRefHash.Add(oinst.Reference, oinst.Reference);
                }
                GetInstanceRelationReferences(oinst, allRefs);
            }
            CheckValidReferences(allRefs);
            // Example: stored {A, B} merged with incoming {B, C} gives update B, insert C and
            // delete A.
            for (int i = 0; i < realArray.Count; i++)
            {
                AlfaInstance inst = realArray[i];
                if (overArray.Find(inst.Reference) == null)
                {
                    toDelete.Add(inst);
                }
            }
        }

        public void GetInstanceRelationReferences(AlfaInstance fromInst, AlfaRefArray toRefs)
        {
            // Collects the references held by every defined reference value across all global
            // properties of the instance into toRefs.
            AlfaStrArray propNames = fromInst.Class.GetGlobalPropertiesNames();
            for (int i = 0; i < propNames.Count; i++)
            {
                AlfaValue value = fromInst.GetValue(propNames[i]);
                if (value != null)
                {
                    if (value.Defined() && value.IsRefValue())
                    {
                        AlfaRefArray refs = value.GetReferences();
                        toRefs.Adjoin(refs);
                    }
                }
            }
        }

        public void CopyInstance(AlfaInstance fromInst, AlfaInstance toInst)
        {
            // Changes to reference properties go through RemoveRelation and AddRelation on the
            // stored owner instead of setting the value directly.
            AlfaReference ownerRef = toInst.Reference;
            AlfaStrArray propNames = new AlfaStrArray();
            foreach (AlfaProperty prop in fromInst.Class.GlobalProperties)
            {
                // A property is skipped only when it is both hidden and a shadow.
                if (prop.Accessibility != AlfaAccessibility.Hidden || prop.IsShadow == false)
                {
                    propNames.Add(prop.Name);
                }
            }
            for (int i = 0; i < propNames.Count; i++)
            {
                AlfaValue valueF = fromInst.GetValue(propNames[i]);
                if (valueF != null)
                {
                    AlfaValue valueT = toInst.GetValue(propNames[i]);
                    // Properties missing on either side, or whose value types differ, are left
                    // untouched.
                    if (valueT != null && valueF.Type == valueT.Type)
                    {
                        if (valueF.Defined() == false)
                        {
                            // An undefined source clears a plain value. For a reference value it
                            // removes every existing relation of the target property.
                            if (valueF.IsRefValue() == false)
                            {
                                valueT.Clear();
                            }
                            else
                            {
                                AlfaRefArray toRefs = valueT.GetReferences();
                                for (int j = 0; j < toRefs.Count; j++)
                                {
                                    ms.RemoveRelation(ownerRef, propNames[i], toRefs[j]);
                                }
                            }
                        }
                        else
                        {
                            if (valueF.IsRefValue() == false)
                            {
                                valueT.Set(valueF);
                            }
                            else
                            {
                                // Reconciles reference sets. Targets absent from the source are
                                // removed, and source references absent from the target are added
                                // only if known valid. Source {X, Y} against target {Y, Z} removes
                                // Z and adds X if X is valid.
                                AlfaRefArray froRefs = valueF.GetReferences();
                                AlfaRefArray toRefs = valueT.GetReferences();
                                for (int j = 0; j < toRefs.Count; j++)
                                {
                                    if (froRefs.IndexOf(toRefs[j]) == -1)
                                    {
                                        ms.RemoveRelation(ownerRef, propNames[i], toRefs[j]);
                                    }
                                }
                                for (int j = 0; j < froRefs.Count; j++)
                                {
                                    AlfaReference aRef = froRefs[j];
                                    if (toRefs.IndexOf(aRef) == -1 && validRefHash[aRef] != null)
                                    {
                                        ms.AddRelation(ownerRef, propNames[i], aRef);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void CheckValidReferences(AlfaRefArray refs)
        {
            // Only references not yet known valid are checked; if none remain, no query runs.
            AlfaRefArray todoRefs = new AlfaRefArray(refs.Count);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference aRef = refs[i];
                if (validRefHash[aRef] == null)
                {
                    todoRefs.Add(aRef);
                }
            }
            if (todoRefs.Count == 0) return;
            while (todoRefs.Count > 0)
            {
                AlfaRefArray classbasedRefs = new AlfaRefArray();
                int nClassId = SortReferencesByClass(todoRefs, classbasedRefs);
                if (nClassId != 0)
                {
                    AlfaClass aClass = ms.FindClassById(nClassId);
                    // If the class id cannot be resolved, that group is dropped without any of its
                    // references being marked valid.
                    if (aClass != null)
                    {
                        // Builds one query per class of the form "(OR  RefStr = r1  RefStr = r2
                        // )". Any reference returned by the store is marked valid; the rest stay
                        // unmarked.
                        AlfaSql sql = new AlfaSql(aClass.Name, "", "");
                        string rrsstring = "";
                        for (int i = 0; i < classbasedRefs.Count; i++)
                        {
                            rrsstring += " RefStr = " + classbasedRefs[i].ToSqlString();
                        }
                        if (classbasedRefs.Count > 1)
                        {
                            rrsstring = "(OR " + rrsstring + " )";
                        }
                        sql.Where = rrsstring;
                        AlfaDataSet dset = ms.GetDataSet(sql);
                        for (int i = 0; i < dset.Count; i++)
                        {
                            AlfaReference refe = dset[i].Reference;
                            if (validRefHash[refe] == null)
                            {
                                validRefHash.Add(refe, refe);
                            }
                        }
                    }
                }
            }
        }

        public int SortReferencesByClass(AlfaRefArray references, AlfaRefArray pool)
        {
            // Moves every reference sharing the first reference's class id from references into
            // pool and returns that id, or 0 for an empty input. The backward scan keeps indices
            // valid while removing; pool ends up in reverse order.
            int nCount = references.Count;
            int classId = 0;
            if (nCount == 0) return classId;
            classId = references[0].ClassId;
            pool.Clear();
            for (int i = nCount - 1; i >= 0; i--)
            {
                if (classId == references[i].ClassId)
                {
                    pool.Add(references[i]);
                    references.RemoveAt(i);
                }
            }

            return classId;
        }

        public void CreateSolutionArchitectureClassEntries()
        {
            // Registers cascade rules per class. AddIntegrityProperties lists forward reference
            // properties to follow. AddIntegrityInfo(C, P) pulls in instances of class C whose
            // property P contains the current instance's reference.
            CacheClassEntry centry = new CacheClassEntry("Application");
            centry.AddIntegrityProperties("Platform");
            centry.AddIntegrityInfo("BusinessService", "Object");
            centry.AddIntegrityInfo("LocalComponent", "Owner");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            centry.AddIntegrityInfo("BusinessDataUsage", "Object");

            centry.AddIntegrityInfo("ServiceMapping", "Object");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("Component");
            centry.AddIntegrityProperties("Platform,Services");
            centry.AddIntegrityInfo("BusinessService", "Object");
            centry.AddIntegrityInfo("LocalComponent", "Owner");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            centry.AddIntegrityInfo("BusinessDataUsage", "Object");

            centry.AddIntegrityInfo("ServiceMapping", "Object");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("InformationFlow");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            centry.AddIntegrityInfo("BusinessDataUsage", "Object");
            centry.AddIntegrityInfo("InterfaceSystem", "InformationFlow");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("LocalComponent");
            centry.AddIntegrityProperties("Services");
            centry.AddIntegrityInfo("BusinessService", "Object");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            centry.AddIntegrityInfo("BusinessDataUsage", "Object");

            centry.AddIntegrityInfo("ServiceMapping", "Object");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("BusinessService");
            centry.AddIntegrityInfo("BusinessDataUsage", "Object");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            // An entry with no properties and no infos stops the cascade at that class: nothing is
            // followed forward and no reverse query runs.
            centry = new CacheClassEntry("Platform");
            classEntries.Add(centry);

            centry = new CacheClassEntry("BusinessSupport");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("Service");
            centry.AddIntegrityProperties("Operations");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("Peripheral");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            classEntries.Add(centry);

            centry = new CacheClassEntry("Device");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");

            centry.AddIntegrityInfo("TimeStatus", "Owner");
            classEntries.Add(centry);

            centry = new CacheClassEntry("StandardPlatform");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            centry.AddIntegrityInfo("TimeStatus", "Owner");
            centry.AddIntegrityInfo("PlatformElement", "Owner");

            centry.AddIntegrityInfo("PlatformInformationFlow", "Platform");
            classEntries.Add(centry);

            centry = new CacheClassEntry("PlatformElement");
            centry.AddIntegrityInfo("PlatformElementDependency", "Element");
            classEntries.Add(centry);

            centry = new CacheClassEntry("PlatformElementDependency");
            classEntries.Add(centry);

            centry = new CacheClassEntry("PlatformInformationFlow");
            centry.AddIntegrityInfo("ALFA_URI", "OBJECT");
            classEntries.Add(centry);

            centry = new CacheClassEntry("TimeStatus");
            classEntries.Add(centry);

            centry = new CacheClassEntry("InterfaceSystem");
            classEntries.Add(centry);
        }
    }

    /// <summary>
    /// Cascade rule for one class, matched by exact class name in CacheClassEntryArray.Find.
    /// </summary>
    public class CacheClassEntry
    {
        private string className = "";
        private AlfaStrArray integrityProps = new AlfaStrArray();
        private IntegrityInfoArray integrityInfo = new IntegrityInfoArray();

        public CacheClassEntry(string aClassName)
        {
            className = aClassName;
        }

        public string ClassName
        {
            get { return className; }
            set { className = value; }
        }

        public AlfaStrArray IntegrityProperties
        {
            get { return integrityProps; }
        }

        public IntegrityInfoArray IntegrityInfo
        {
            get { return integrityInfo; }
        }

        public void AddIntegrityProperties(string aPropNames)
        {
            // The input is split on commas, so "Platform,Services" adds two property names.
            AlfaStrArray sarray = new AlfaStrArray(aPropNames, ',');
            integrityProps.Adjoin(sarray);
        }

        public void AddIntegrityInfo(string aClassName, string aPropNames)
        {
            // The comma-split names all go into one IntegrityInfo. Because a class entry exists
            // here, the cascade reads them from index 0, without skipping the first.
            AlfaStrArray sarray = new AlfaStrArray(aPropNames, ',');
            IntegrityInfo info = new IntegrityInfo();
            info.ClassName = aClassName;
            info.PropNames.Add(sarray);
            integrityInfo.Add(info);
        }
    }

    public class CacheClassEntryArray : AlfaObjectArray
    {
        public CacheClassEntryArray() : base(4)
        {
        }

        public CacheClassEntryArray(int aSize) : base(aSize)
        {
        }

        public new CacheClassEntry this[int index]
        {
            get { return (CacheClassEntry)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Linear search returning the first entry whose name matches exactly, with case
        /// significant, or null if none does.
        /// </summary>
        public CacheClassEntry Find(string aClassName)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((string)this[i].ClassName == aClassName)
                {
                    return this[i];
                }
            }
            return null;
        }
    }
}
