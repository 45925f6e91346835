/*
 * Keeps a list of property groups that are stored as XML text in instances of the ALFA_CLASS_EXT
 * class of a model source, and answers a few questions about back-references and shadow
 * properties. ReadFromDatabase fills PropertyGroups from rows whose TYPE is AlfaPropertyGroup.
 * Callers then edit that list in memory through the add, delete and merge methods, and queue
 * references to drop with RemoveObject. SaveIntoDatabase checks the storage class with CheckModel
 * and empties its instance table. It then writes one new instance per kept group inside an
 * in-memory transaction, prunes the queued groups and resets Changed flags once the transaction
 * succeeds. A separate comparer orders AlfaClass objects by Name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// MS is set once in the constructor and used by the read, save and back-property methods;
    /// GetShadowProperties and GetGroupGenericAttributes work on a model source passed in instead.
    /// </summary>
    public class AlfaClassModelManager
    {
        /// <summary>
        /// CheckModel requires this class to have a String TYPE property and a Text CONTENT
        /// property.
        /// </summary>
        public const string CLASS_NAME = "ALFA_CLASS_EXT";

        /// <summary>
        /// JsonIgnore keeps the model source out of JSON output, while the two public array fields
        /// below are serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public AlfaModelSource MS { get; private set; }

        public AlfaPropertyGroupArray PropertyGroups = new AlfaPropertyGroupArray();
        /// <summary>
        /// SaveIntoDatabase skips groups whose Reference is listed here, removes them from
        /// PropertyGroups and then clears this list.
        /// </summary>
        public AlfaRefArray RemovedObjects = new AlfaRefArray();

        public AlfaClassModelManager(AlfaModelSource aMS)
        {
            MS = aMS;
        }

        /// <summary>
        /// The checks run in a fixed order: class, TYPE present, TYPE is String, CONTENT present,
        /// CONTENT is Text. The first one that fails throws AlfaCoreException with a translated
        /// message, so only one problem is reported per call.
        /// </summary>
        public AlfaClass CheckModel()
        {
            AlfaClass anAlfaClass = MS.FindClassByName(CLASS_NAME);

            if (anAlfaClass == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize ALFA_CLASS_EXT because: Class '{0}' has not been found."), CLASS_NAME));
            }

            AlfaProperty anTypeProperty = anAlfaClass.GetProperty("TYPE");
            AlfaProperty anContentProperty = anAlfaClass.GetProperty("CONTENT");

            if (anTypeProperty == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize ALFA_CLASS_EXT because: Property '{0}' has not been found."), "TYPE"));
            }
            if (anTypeProperty.Type != AlfaValueType.String)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize ALFA_CLASS_EXT because: Invalid Property '{0}' type."), "TYPE"));
            }
            if (anContentProperty == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize ALFA_CLASS_EXT because: Property '{0}' has not been found."), "CONTENT"));
            }
            if (anContentProperty.Type != AlfaValueType.Text)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize ALFA_CLASS_EXT because: Invalid Property '{0}' type."), "CONTENT"));
            }

            return anAlfaClass;
        }
        public void ReadFromDatabase()
        {
            // Clearing first means a missing database or class leaves an empty list rather than
            // stale groups; unlike CheckModel, a missing class here returns quietly.
            PropertyGroups.Clear();

            if (MS == null || MS.DB == null) return;

            AlfaClass anAlfaClass = MS.FindClassByName(AlfaClassModelManager.CLASS_NAME); 

            if (anAlfaClass == null)
            {
                return;
            }

            AlfaStrArray anProps = new AlfaStrArray(); 
            anProps.Add("TYPE");
              anProps.Add("CONTENT");



            AlfaSql sql = new AlfaSql(anAlfaClass.Name, anProps.ToCommaString(), "");
            AlfaDataSet ds = MS.GetDataSet(sql);

            for (int i=0;i<ds.Count;i ++)
            {
                string anXml = ds.GetString(i, "CONTENT");
                // Only rows of this TYPE are parsed; SaveIntoDatabase writes obj.XmlElementTag
                // into TYPE, so groups reload only while that tag equals this string.
                if (ds.GetString(i, "TYPE") == "AlfaPropertyGroup")
                {
                    try
                    {
                        AlfaPropertyGroup anPropertyGroup = new AlfaPropertyGroup();
                        QuanoLix.XmlSerializableUtils.ReadXml(anPropertyGroup, anXml);
                        // The row's reference is attached so that RemoveObject and the
                        // RemovedObjects matching in SaveIntoDatabase can find loaded groups.
                        anPropertyGroup.Reference = ds[i].Reference;
                                        
                        PropertyGroups.Add(anPropertyGroup);

                    }
                    catch(Exception ex)
                    {
                        // A row whose XML fails to parse is logged and skipped, and loading goes
                        // on with the next row.
                        QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.General, "ClassModel.ReadFromDatabase", ex, false); 
                    }
                }

            }                 
        }
      
        public void SaveIntoDatabase()
        {
            AlfaClass myClass = CheckModel();

            // The table is emptied before the in-memory transaction starts, and every kept group
            // then gets a brand-new instance and so a new Reference.
            MS.DB.EmptyInstanceTable(myClass, true, true);

            MS.StartInMemoryTransaction(true);

            // The flag becomes true only after every step in the try block has run; the finally
            // block uses it to end the transaction and to decide whether Changed flags are reset,
            // and any exception still propagates.
            bool bTransactionSuccess = false;

            try
            {
                MS.FlushClassInstances(myClass);

                for (int Counter = 0; Counter < PropertyGroups.Count; Counter++)
                {
                    
                    // Example: with groups A, B and C where B's reference is queued, only A and C
                    // get instances.
                    if (!RemovedObjects.Contains(PropertyGroups[Counter].Reference))
                    {
                        SaveIntoDatabase(PropertyGroups[Counter]);
                    }

                }

                // Written groups received new references inside SaveIntoDatabase(obj), so this
                // pruning matches the skipped groups, which kept their old references.
                foreach (QuanoLix.AlfaReference anRef in RemovedObjects)
                {
                    PropertyGroups.RemoveAll(item => item.Reference.Equals(anRef));
                }

                RemovedObjects.Clear(); 
                  
                bTransactionSuccess = true;
            }
            finally
            {
                MS.EndInMemoryTransaction(bTransactionSuccess, false);

                if (bTransactionSuccess)
                {
                    // Changed flags are cleared only after a successful transaction, so a failed
                    // save leaves them set.
                    PropertyGroups.ForEach(item => {
                        item.Changed = false;
                        return;

                    });

                }
            }

        }
        /// <summary>
        /// Called for each kept group by the overload above, inside its transaction. It overwrites
        /// obj.Reference with the new instance's reference and stores the name, the XML element tag
        /// as TYPE, and the serialized XML as CONTENT.
        /// </summary>
        public void SaveIntoDatabase(AlfaPropertyGroup obj)
        {  
            AlfaInstance anInstance = null;
            anInstance = MS.Context.CreateInstance(CLASS_NAME);
            obj.Reference = anInstance.Reference;

            anInstance.PutValue("NAME", obj.Name);
            anInstance.PutValue("TYPE", obj.XmlElementTag);

            string s = QuanoLix.XmlSerializableUtils.WriteXml(obj);
            anInstance.PutValue("CONTENT", s);
        }

        public void AddPropertyGroup(AlfaPropertyGroup anPropGroup)
        {
            // The duplicate test uses whatever equality the group type gives Contains, while the
            // message reports the name.
            if (PropertyGroups.Contains(anPropGroup))
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("The property group name {0} is already used."), anPropGroup.Name));
            }
            PropertyGroups.Add(anPropGroup);
        }

        /// <summary>
        /// The name is matched ignoring case and the first match is removed. Nothing is queued in
        /// RemovedObjects; the deletion reaches the database because a save empties the table and
        /// rewrites only the groups still in the list.
        /// </summary>
        public void DeletePropertyGroup(string aName)
        {
            AlfaPropertyGroup anPropGroup = PropertyGroups.Find(item => string.Equals(aName, item.Name, StringComparison.OrdinalIgnoreCase));
            if (anPropGroup == null)
            {
                throw new AlfaCoreException(string.Format(Tr.Translate("Property group '{0}' not found"), aName));
            }

            PropertyGroups.Remove(anPropGroup);
        }
        public bool PropertyGroupExists(string aName)
        {
            bool bExists = false;
            // The whole list is scanned; the result is true if any name matches aName ignoring
            // case.
            PropertyGroups.ForEach(item => { if (string.Equals(item.Name, aName, StringComparison.OrdinalIgnoreCase)) { bExists = true; } return; });

            return bExists;
        }
        /// <summary>
        /// A destination group whose name matches a source group, ignoring case, takes the source
        /// values through Set. Otherwise the source object itself is added to the list, not a copy,
        /// and either way the group is marked Changed. bChanged becomes true as soon as the source
        /// has any group, even if Set alters nothing.
        /// </summary>
        public bool MergeContent(AlfaPropertyGroupArray srcPropGrps, bool bSubstitute)
        {
             bool bChanged = false;
             srcPropGrps.ForEach(iSrc =>
             {
                 AlfaPropertyGroup anSrcPropGrp = iSrc;
                 AlfaPropertyGroup anDstPropGrp = PropertyGroups.Find(item => string.Equals(iSrc.Name, item.Name, StringComparison.OrdinalIgnoreCase));

                 bChanged = true;
                 if (anDstPropGrp != null)
                 {
                     anDstPropGrp.Set(anSrcPropGrp);
                     anDstPropGrp.Changed = true;
                 }
                 else
                 {
                     PropertyGroups.Add(anSrcPropGrp);
                     anSrcPropGrp.Changed = true;
                 }

             });
             if (!bSubstitute)
             {
                 return bChanged;
             }
             // This runs only with bSubstitute. Example: destination {A, B} and source {b, C}
             // gives B updated from b, C added, A removed, so the list is {B, C} and true is
             // returned. The loop runs backwards so RemoveAt does not shift entries not yet
             // visited.
             for (int i = PropertyGroups.Count - 1; i >= 0; i--)
             {
                 AlfaPropertyGroup anPropGrp = PropertyGroups[i];
                 AlfaPropertyGroup  anSrcPropGrp = srcPropGrps.Find(item => string.Equals(anPropGrp.Name, item.Name, StringComparison.OrdinalIgnoreCase));
                 if (anSrcPropGrp == null)
                 {
                     PropertyGroups.RemoveAt(i);
                     bChanged = true;
                 }
             }

             return bChanged;
        }
        /// <summary>
        /// RemovedObjects is left untouched here.
        /// </summary>
        internal void Clear()
        {
            PropertyGroups.Clear();
        }
        #region Get Prop/Enum Groups

        /// <summary>
        /// Builds a new array on each get with the same content as GetPropGroupNames; JsonIgnore
        /// keeps it out of serialized output.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public AlfaStrArray PropGroupNames
        {
            get
            {
                AlfaStrArray names = new AlfaStrArray();

                PropertyGroups.ForEach(item => { names.Add(item.Name); return; });

                return names;
            }

        }
        public AlfaStrArray GetPropGroupNames()
        {
            AlfaStrArray anGrpNames = new AlfaStrArray();
            PropertyGroups.ForEach(item => { anGrpNames.Add(item.Name); return; });

            return anGrpNames;
        }
        /// <summary>
        /// The scan does not stop at a match, so if several names match ignoring case, the last one
        /// wins; null is returned when none matches.
        /// </summary>
        public AlfaPropertyGroup FindbyPropGrpName(string sPropName)
        {
            AlfaPropertyGroup foundGrp = null;
            PropertyGroups.ForEach(item =>
            {
                if (string.Equals(item.Name, sPropName, StringComparison.OrdinalIgnoreCase))
                {
                    foundGrp = item;
                }
                return;
            });

            return foundGrp;
        }
        #endregion

        /// <summary>
        /// Each group writes its own XML into the shared writer, in list order.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {  
            PropertyGroups.ForEach(item => item.WriteXml(writer));
        }
         
        /// <summary>
        /// Uses neither MS nor PropertyGroups; it delegates to a GenericAttributeManager built on
        /// the given model source.
        /// </summary>
        public List<GenericAttribute> GetGroupGenericAttributes(QuanoLix.AlfaReference ownerRef, string group, AlfaModelSource ms)
        {
            GenericAttributeManager anGenAttrMngr = new GenericAttributeManager(ms);

            return anGenAttrMngr.GetAttributes(ownerRef, group);

        }

        /// <summary>
        /// Only queues the reference; the group stays in PropertyGroups until the next
        /// SaveIntoDatabase.
        /// </summary>
        public void RemoveObject(QuanoLix.AlfaReference anRefToRemove)
        {
            RemovedObjects.Add(anRefToRemove);  
        }

        /// <summary>
        /// Walks the class names in TypeInfo, skips names MS cannot resolve, and returns the first
        /// global property named by BackReference. Example: for TypeInfo [X, Y] where only Y has
        /// it, Y's property is returned; null is returned for null input or no match.
        /// </summary>
        public AlfaProperty GetBackProperty(AlfaProperty aProp)
        {
            AlfaProperty aBackProperty = null;

            if (aProp == null)
            {
                return aBackProperty;
            }
            for (int Counter = 0; Counter < aProp.TypeInfo.Count; Counter++)
            {
                AlfaClass anAlfaClass = MS.FindClassByName(aProp.TypeInfo[Counter]);
                if (anAlfaClass == null)
                {
                    continue;
                }

                aBackProperty = anAlfaClass.GlobalProperties.Find(aProp.BackReference);
                if (aBackProperty != null)
                {
                    break;
                }

            }
            return aBackProperty;
        }
        /// <summary>
        /// Same search as GetBackProperty, but it collects every class that has the back-reference
        /// property instead of stopping at the first; null input gives an empty array.
        /// </summary>
        public AlfaClassArray GetBackPropertyClasses(AlfaProperty aProp)
        {
            AlfaClassArray aRetClasses = new AlfaClassArray();

            if (aProp == null)
            {
                return aRetClasses;
            }
            for (int Counter = 0; Counter < aProp.TypeInfo.Count; Counter++)
            {
                AlfaClass anAlfaClass = MS.FindClassByName(aProp.TypeInfo[Counter]);
                if (anAlfaClass == null)
                {
                    continue;
                }  

                if (anAlfaClass.GlobalProperties.Find(aProp.BackReference) != null)
                {
                    aRetClasses.Add(anAlfaClass);
                }
            }
            return aRetClasses;
        }
        /// <summary>
        /// Maps each referenced object's AlfaReference to the names of shadow reference properties
        /// in that object's class that point back to the referring property. It works only in
        /// WebService mode with a class and a non-empty pool, and otherwise returns an empty table.
        /// Errors are logged at debug level and whatever was collected so far is returned.
        /// </summary>
        public Hashtable GetShadowProperties(AlfaClass aClass, AlfaRefArray pool, AlfaModelSource aMs)
        {
            Hashtable anShadowProps = new Hashtable();
            try
            {
                if (AlfaRunTimeEnv.AlfaMode != AlfaMode.WebService)
                {
                    return anShadowProps;
                }
                if (aClass == null)
                {
                    return anShadowProps;
                }

                if (pool == null || pool.Count == 0)
                {
                    return anShadowProps;
                }

                List<AlfaProperty> anProps = aClass.GlobalProperties.FindAll(p => p.Type == AlfaValueType.Reference && p.TypeInfo.Count > 0);
                AlfaPropertyArray anFinalProps = new AlfaPropertyArray();

                // A reference property is kept once if any of its target classes has at least one
                // shadow reference property; the break stops it from being added again.
                foreach (AlfaProperty aProp in anProps)
                {
                    foreach (string aClassName in aProp.TypeInfo)
                    {
                        AlfaClass anAlfaClass = aMs.FindClassByName(aClassName);
                        if (anAlfaClass == null)
                        {
                            continue;
                        }

                        List<AlfaProperty> anShadowProp_= anAlfaClass.GlobalProperties.FindAll(p => p.Type == AlfaValueType.Reference && p.IsShadow);

                        if (anShadowProp_ != null && anShadowProp_.Count > 0)
                        {
                            anFinalProps.Add(aProp);
                            break; 
                        }

                    }
                }
                
                if (anFinalProps.Count > 0)
                {
                    string query = "";
                    // Example: with kept properties whose TechNames are T1 and T2, the query
                    // becomes " SELECT T1 AS A_VAL0, T2 AS A_VAL1 FROM table WHERE REFSTR IN ";
                    // alias index i equals the index in anFinalProps.
                    for (int i = 0; i < anFinalProps.Count; i++) {
                        if (string.IsNullOrEmpty(query))
                        {
                            query = $" SELECT {anFinalProps[i].TechName} AS A_VAL{i}";
                        }
                        else
                        {
                            query += $", {anFinalProps[i].TechName} AS A_VAL{i}";
                        }

                    }
                    query += " FROM " + aClass.DBTableName + " WHERE REFSTR IN ";
                     
                    AlfaDataSet anDs = null;
                    // The pool is split into chunks sized by the database layer for the IN list,
                    // each chunk's rows are merged into the first dataset.
                    foreach(IEnumerable<AlfaReference> c in aMs.DB.GetSizeAwareSequenceChunksForInExpression(pool))
                    {
                        AlfaRefArray aRefPool = new AlfaRefArray(c);

                        string withPool = " " + query + " " + aRefPool.ToString_AQL();
                        AlfaDataSet aTmpDs = aMs.GetDataSetSql(withPool);  
                        if(anDs == null)
                        {
                            anDs = aTmpDs;
                        }
                        else
                        {
                            anDs.MergeDataSet(aTmpDs, true); 
                        }
                    } 
                    if (anDs is not null)
                    {
                        for (int Counter = 0; Counter < anDs.Count; Counter++)
                        {
                            // Column i is read as anFinalProps[i], which relies on the columns
                            // coming back in select order.
                            for (int i=0;i < anDs.Columns.Count;i ++)
                            {
                                int c = i;
                                AlfaReference anRef = anDs.GetReference(Counter, anDs.Columns[i]);
                                if (AlfaReference.IsNullOrEmpty(anRef))
                                {
                                    continue;
                                }

                                // The Hashtable indexer gives null for a missing key, so names
                                // build up across all rows and columns for the same referenced
                                // object, and duplicates are then removed.
                                AlfaStrArray anShadowAttrs = (AlfaStrArray)anShadowProps[anRef];
                                if (anShadowAttrs == null)
                                {
                                    anShadowAttrs = new AlfaStrArray();
                                }
                                AlfaProperty anActProp = anFinalProps[c];
                                
                                AlfaClass anAlfaClass = aMs.FindClassById(anRef.ClassId);
                                if (anAlfaClass != null) 
                                {
                                    // Shadow properties are matched by a BackReference equal to
                                    // the referring property's Name, not its TechName.
                                    List<AlfaProperty> aProps = anAlfaClass.GlobalProperties.FindAll(p => p.IsShadow == true &&
                                    p.Type == AlfaValueType.Reference && p.BackReference == anActProp.Name);
                                    for(int sC = 0;sC < aProps.Count;sC ++)
                                    {
                                        anShadowAttrs.Add(aProps[sC].Name);
                                    }

                                    anShadowAttrs.RemoveDuplications();
                                    anShadowProps[anRef] = anShadowAttrs; 
                                }

                            }
                        }
                    }
                   
                }
            }
            catch(Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);            
            }

            return anShadowProps;
        }
    }
    /// <summary>
    /// Casts both arguments to AlfaClass and compares their Name values with string.CompareTo,
    /// which is culture-sensitive.
    /// </summary>
    public class AlfaClassNameComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object aClass1, object aClass2)
        {
            return ((AlfaClass)aClass1).Name.CompareTo(((AlfaClass)aClass2).Name);
        }

        #endregion
    }
}
