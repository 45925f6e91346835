/*
 * Copies the in-memory metamodel into rows of thirteen metamodel classes. It covers visible
 * classes with their capabilities, stereotypes, properties, reference relations, operations,
 * integrity rules, keys and audit keys, plus class settings, enums and cultures. Each target class
 * has two dictionaries: one maps a comma-joined natural key to a row reference and is filled by
 * ReadFromDB, the other maps that reference to the loaded instance. GetInstance resolves a key
 * through both dictionaries, creates and registers a new instance when nothing matches, and
 * records the result in Created or Updated. Every block takes a before-image when CheckInstance
 * allows, puts fresh values, and lets CheckInstanceChanges queue real differences in UpdateInDB;
 * CheckToBeDeleted then removes every row whose key no block reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Holds all lookup and tracking state for one synchronization run. UpdateInDatabase drives the
    /// run, and the private helpers share the dictionaries and the three instance lists declared
    /// below.
    /// </summary>
    public class AlfaMMInfoGenerator
    {
        private AlfaModelSource ms;

        /// <summary>
        /// Each RefBy dictionary maps a natural key to the reference of its row. The key is the
        /// values of the key columns given to ReadFromDB, joined with commas in that order.
        /// GetInstance adds keys for new instances, and CheckToBeDeleted walks every entry of each
        /// dictionary.
        /// </summary>
        private Dictionary<string, AlfaReference> RefByClass = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByStereotype = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByCapability = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByIntegrity = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByProperty = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByRelation = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByEnum = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByCulture = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByClassKey = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByAuditKey = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByGenOps = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByCSProps = new Dictionary<string, AlfaReference>();
        private Dictionary<string, AlfaReference> RefByCSGenOps = new Dictionary<string, AlfaReference>();

        /// <summary>
        /// Each InstBy dictionary maps a row reference from the matching RefBy dictionary to its
        /// loaded or newly created instance. A reference whose instance came back null from the
        /// database read is not added here.
        /// </summary>
        private Dictionary<AlfaReference, AlfaInstance> InstByClass = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByStereotype = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByCapability = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByIntegrity = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByProperty = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByRelation = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByEnum = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByCulture = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByClassKey = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByAuditKey = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByGenOps = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByCSProps = new Dictionary<AlfaReference, AlfaInstance>();
        private Dictionary<AlfaReference, AlfaInstance> InstByCSGenOps = new Dictionary<AlfaReference, AlfaInstance>();

        /// <summary>
        /// Updated holds existing instances that GetInstance returned in this run, each only once.
        /// UpdateInDB is the part of them whose values differ after the refresh, and Created holds
        /// instances made for keys that had no row. Nothing clears the three lists, so they keep
        /// their contents from one UpdateInDatabase call to the next.
        /// </summary>
        private AlfaInstArray Updated = new AlfaInstArray();
        private AlfaInstArray UpdateInDB = new AlfaInstArray();
        private AlfaInstArray Created = new AlfaInstArray();

        /// <summary>
        /// Only stores ms; all reading and writing of rows happens in UpdateInDatabase.
        /// </summary>
        public AlfaMMInfoGenerator(AlfaModelSource ms)
        {
            this.ms = ms;
        }

        /// <summary>
        /// True for an existing instance that this run has already handed out but not yet queued
        /// for update, which is the state in which a before-image is worth taking. A created
        /// instance is never in Updated, so it gives false. An instance already in UpdateInDB also
        /// gives false, because a second comparison could add nothing.
        /// </summary>
        private bool CheckInstance(AlfaReference aRef)
        {
            return Updated.Contains(aRef) && !UpdateInDB.Contains(aRef);
        }

        /// <summary>
        /// Compares every property of newInstance's class between the before-image and the
        /// refreshed instance. On the first difference it queues newInstance in UpdateInDB and
        /// stops, so one call queues the instance at most once.
        /// </summary>
        private void CheckInstanceChanges(AlfaInstance oldInstance, AlfaInstance newInstance)
        {
            // A created instance is inserted in any case, so comparing it could only put it into
            // the update batch as well.
            if (Created.Contains(newInstance.Reference))
                return;
            // The try sits inside the loop, so a property that fails to read or compare is logged
            // and skipped while the remaining properties are still checked.
            for (int i = 0; i < newInstance.Class.Properties.Count; i++)
                try
                {
                    AlfaValue oldValue = oldInstance.GetValue(newInstance.Class.Properties[i].Name);
                    AlfaValue newValue = newInstance.GetValue(newInstance.Class.Properties[i].Name);

                    // Trailing whitespace is trimmed from defined string and text values, and the
                    // trimmed text is set back into the new instance, so both the stored value and
                    // the comparison use it. For example, a new caption "Order  " compared with a
                    // stored "Order" gives no difference.
                    if ((newValue is AlfaStrValue) || (newValue is AlfaTextValue))
                    {
                        if (newValue.Defined())
                        {
                            string s = (string)newValue.Datum;
                            s = s.TrimEnd();
                            newValue.Set(s);
                        }
                    }

                    // Any CompareTo result other than zero counts as a change. One difference is
                    // enough to rewrite the row, hence the break.
                    if (oldValue.CompareTo(newValue) != 0)
                    {
                        UpdateInDB.Add(newInstance);
                        break;
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, "CheckInstanceChanges " + e.Message, e);
                }
        }

        /// <summary>
        /// Syncs the metamodel into the TORLAFEN_MM_* and TORLAFEN_CS_* tables. Step order: read
        /// existing rows, fill or create instances in memory, insert the new ones, update the
        /// changed ones, delete the ones not touched, then rebuild the keys of those tables. It
        /// does nothing when there is no database or when any of the thirteen target classes is
        /// missing.
        /// </summary>
        public void UpdateInDatabase()
        {
            // Without a database there are no rows to compare against, so the method returns
            // before any lookup or tracking state is filled.
            if (ms.DB == null)
                return;

            LogHelper.WriteDebug(LogSubjects.Database, "AlfaMMInfoGenerator.UpdateInDatabase START");

            AlfaClass clsClassInfo = ms.FindClassByName("ALFA_MM_CLASS_INFO");
            AlfaClass clsStereotypeInfo = ms.FindClassByName("ALFA_MM_STEREOTYPE_INFO");
            AlfaClass clsPropInfo = ms.FindClassByName("ALFA_MM_PROP_INFO");
            AlfaClass clsEnumInfo = ms.FindClassByName("ALFA_MM_ENUM_INFO");
            AlfaClass clsRelInfo = ms.FindClassByName("ALFA_MM_RELATION_INFO");
            AlfaClass clsCapInfo = ms.FindClassByName("ALFA_MM_CAPABILITY");
            AlfaClass clsIntegr = ms.FindClassByName("ALFA_MM_INTEGRITY_INFO");
            AlfaClass clsCulture = ms.FindClassByName("ALFA_MM_CULTURE_INFO");
            AlfaClass clsClassKey = ms.FindClassByName("ALFA_MM_CLASSKEY_INFO");
            AlfaClass clsAuditKey = ms.FindClassByName("ALFA_MM_AUDITKEY_INFO");
            AlfaClass clsGenOps = ms.FindClassByName("ALFA_MM_GENOPS_INFO");
            AlfaClass clsCSGenOps = ms.FindClassByName("ALFA_CS_CLASSSETTINGS_GENOPS");
            AlfaClass clsCSProps = ms.FindClassByName("ALFA_CS_CLASSSETTINGS_PROP");

            if ((clsClassInfo == null) || (clsStereotypeInfo == null) || (clsPropInfo == null) ||
                (clsEnumInfo == null) || (clsRelInfo == null) || (clsCapInfo == null) || 
                (clsIntegr == null) || (clsCulture == null) || (clsClassKey == null) ||
                (clsAuditKey == null) || (clsGenOps == null) || (clsCSProps == null) || 
                (clsCSGenOps == null))
                return;

            // classes lists the same thirteen classes again; after the transaction it drives the
            // key rebuild and WriteClasses.
            AlfaClassArray classes = new AlfaClassArray()
                {clsClassInfo, clsStereotypeInfo, clsPropInfo, clsEnumInfo, clsRelInfo, clsCapInfo,
                    clsIntegr, clsCulture, clsClassKey, clsAuditKey, clsGenOps, clsCSGenOps, clsCSProps};

            // The second argument names the key columns, and ReadFromDB joins their values with
            // commas. That string must match the key built for the same table in the loops below;
            // for example, "CLASS_NAME,NAME" for properties pairs with lClass.Name + "," +
            // aProp.Name. Changing only one side makes every row look unmatched, so every row
            // would be created anew and the old rows deleted.
            ReadFromDB(clsClassInfo.Name, "NAME", RefByClass, InstByClass);
            ReadFromDB(clsStereotypeInfo.Name, "CLASS_NAME,NAME", RefByStereotype, InstByStereotype);
            ReadFromDB(clsCapInfo.Name, "CLASS_NAME,NAME", RefByCapability, InstByCapability);
            // Integrity rows have a three-part key, master class, destination class and property,
            // which matches the key string built in the integrity block.
            ReadFromDB(clsIntegr.Name, "MASTER_CLASS_NAME,CLASS_NAME,PROPERTY_NAME", RefByIntegrity, InstByIntegrity);
            ReadFromDB(clsPropInfo.Name, "CLASS_NAME,NAME", RefByProperty, InstByProperty);
            ReadFromDB(clsRelInfo.Name, "SOURCE_CLASS,TARGET_CLASS,RELATION", RefByRelation, InstByRelation);
            ReadFromDB(clsEnumInfo.Name, "ENUM_NAME,ITEM_NAME", RefByEnum, InstByEnum);
            ReadFromDB(clsCulture.Name, "NAME,CODE", RefByCulture, InstByCulture);
            ReadFromDB(clsClassKey.Name, "CLASS_NAME,NAME", RefByClassKey, InstByClassKey);
            ReadFromDB(clsAuditKey.Name, "CLASS_NAME,NAME", RefByAuditKey, InstByAuditKey);
            ReadFromDB(clsGenOps.Name, "CLASS_NAME,NAME", RefByGenOps, InstByGenOps);
            ReadFromDB(clsCSGenOps.Name, "CS_NAME,NAME", RefByCSGenOps, InstByCSGenOps);
            ReadFromDB(clsCSProps.Name, "CS_NAME,NAME", RefByCSProps, InstByCSProps);

            AlfaClassArray pubClasses = new AlfaClassArray();

            // Only classes whose Visibility is Visible get rows. Rows of any other class are never
            // reached by GetInstance, so CheckToBeDeleted removes them at the end.
            for (int i = 0; i < ms.Classes.Count; i++)
                if (ms.Classes[i].Visibility == Visibility.Visible)
                    pubClasses.Add(ms.Classes[i]);

            // Sorting fixes the processing order, and with it the order in which new instances
            // enter Created and are inserted.
            pubClasses.Sort();

            // All puts below happen inside this in-memory transaction. completed becomes true only
            // after the delete step, so EndInMemoryTransaction is told whether the whole sequence
            // ran without an exception.
            ms.StartInMemoryTransaction(true);

            bool completed = false;

            try
            {
                AlfaClass lClass;
                AlfaInstance instClass;
                bool userChanges;
                AlfaInstance localInstance;

                // First pass: class rows only. It runs over every public class before any
                // dependent row is built. As a result, RefByClass already holds a reference for
                // each public class, old or new, when the second pass fills CLASS_REF and the
                // relation and integrity references.
                for (int i = 0; i < pubClasses.Count; i++)
                {
                    lClass = pubClasses[i];
                    instClass = GetInstance(RefByClass, InstByClass, clsClassInfo, lClass.Name);

                    userChanges = false;
                    localInstance = null;
                    // The before-image must be built from instClass before the PutValue calls
                    // below; taken later, the comparison would see the new values on both sides.
                    if (CheckInstance(instClass.Reference))
                    {
                        localInstance = new AlfaInstance(instClass);
                        userChanges = true;
                    }

                    ms.Context.PutValue(instClass, "NAME", lClass.Name);
                    ms.Context.PutValue(instClass, "TECH_NAME", lClass.DBTableName);
                    ms.Context.PutValue(instClass, "ID_PREFIX", lClass.IDPrefix);
                    ms.Context.PutValue(instClass, "CAPTION", lClass.CaptionRealValue);
                    ms.Context.PutValue(instClass, "CAPTIONPLURAL", lClass.CaptionPlural);
                    ms.Context.PutValue(instClass, "COMMENTS", lClass.Comment);
                    ms.Context.PutValue(instClass, "HINT", lClass.Hint);
                    // Only Parents[0] is recorded in PARENT.
                    if (lClass.Parents.Count > 0)
                        ms.Context.PutValue(instClass, "PARENT", lClass.Parents[0].Name);
                    ms.Context.PutValue(instClass, "HASTABLE", lClass.HasTable);
                    ms.Context.PutValue(instClass, "HASMANDATES", lClass.HasMandates);
                    ms.Context.PutValue(instClass, "HASAUDIT", lClass.Audit);
                    // Stereotype names and capabilities are stored as single comma-joined strings
                    // through ToCommaString.
                    ms.Context.PutValue(instClass, "STEREOTYPES", lClass.Stereotypes.GetNames().ToCommaString());
                    ms.Context.PutValue(instClass, "CAPABILITIES", lClass.Capabilities.ToCommaString());
                    ms.Context.PutValue(instClass, "CLASS_ID", lClass.Id);
                    ms.Context.PutValue(instClass, "ACCESSIBILITY", lClass.Accessibility.ToString());
                    ms.Context.PutValue(instClass, "VISIBILITY", lClass.Visibility.ToString());
                    ms.Context.PutValue(instClass, "ENABLEDATATRANSLATION", lClass.EnableInstanceTranslation);
                    ms.Context.PutValue(instClass, "ENABLEAUTOMATEDDATATRANSLATION", lClass.IsInstanceAutoTranslatable);
                    ms.Context.PutValue(instClass, "ALFABOTANALYSISMODE", lClass.AnalysisIntentMode.ToString());

                    // Class settings are looked up by the bare class name here, while the
                    // stereotype block uses "Class:Stereotype". The icon is written only when the
                    // picture is not blank.
                    AlfaClassSettings classSettings = ms.ViewManager.GetDefaultClassSettings(lClass.Name);

                    if ((classSettings != null) && (!String.IsNullOrWhiteSpace(classSettings.Picture)))
                        ms.Context.PutValue(instClass, "Icon", classSettings.Picture);

                    // Runs after all values are put, comparing the before-image with the refreshed
                    // instance.
                    if (userChanges)
                        CheckInstanceChanges(localInstance, instClass);
                }

                // Second pass: dependent rows for each public class. Every block repeats the same
                // steps: GetInstance by key, a before-image when CheckInstance allows, the puts,
                // then the comparison.
                for (int i = 0; i < pubClasses.Count; i++)
                {
                    lClass = pubClasses[i];

                    if (lClass.Capabilities.Count > 0)
                    {
                        for (int j = 0; j < lClass.Capabilities.Count; j++)
                        {
                            // The key "Class,Capability" matches the "CLASS_NAME,NAME" columns
                            // read for this table.
                            AlfaInstance instCap = GetInstance(RefByCapability, InstByCapability, clsCapInfo, 
                                lClass.Name + "," + lClass.Capabilities[j]);

                            bool changes = false;
                            AlfaInstance loc = null;
                            if (CheckInstance(instCap.Reference))
                            {
                                loc = new AlfaInstance(instCap);
                                changes = true;
                            }

                            ms.Context.PutValue(instCap, "NAME", lClass.Capabilities[j]);
                            ms.Context.PutValue(instCap, "CLASS_NAME", lClass.Name);
                            ms.Context.PutValue(instCap, "CLASS_CAPTION", lClass.Caption);

                            AlfaReference aRef;
                            // CLASS_REF is set only when RefByClass has the class, which the first
                            // pass ensures for every public class.
                            if (RefByClass.TryGetValue(lClass.Name, out aRef))
                                ms.Context.PutValue(instCap, "CLASS_REF", aRef);

                            if (changes)
                                CheckInstanceChanges(loc, instCap);
                        }
                    }

                    if (lClass.HasStereotypes)
                    {
                        for (int j = 0; j < lClass.Stereotypes.Count; j++)
                        {
                            AlfaStereotype aStereotype = lClass.Stereotypes[j];

                            // The key "Class,Stereotype" matches the "CLASS_NAME,NAME" columns
                            // read for stereotype rows.
                            AlfaInstance instStereotype = GetInstance(RefByStereotype, InstByStereotype, clsStereotypeInfo,
                                lClass.Name + "," + aStereotype.Name);

                            bool changes = false;
                            AlfaInstance loc = null;
                            if (CheckInstance(instStereotype.Reference))
                            {
                                loc = new AlfaInstance(instStereotype);
                                changes = true;
                            }

                            ms.Context.PutValue(instStereotype, "CLASS_NAME", lClass.Name);
                            ms.Context.PutValue(instStereotype, "CLASS_CAPTION", lClass.Caption);
                            ms.Context.PutValue(instStereotype, "NAME", aStereotype.Name);
                            ms.Context.PutValue(instStereotype, "CAPTION", aStereotype.Caption);
                            ms.Context.PutValue(instStereotype, "COMMENTS", aStereotype.Comment);
                            ms.Context.PutValue(instStereotype, "DESCRIPTION", aStereotype.Description);
                            ms.Context.PutValue(instStereotype, "HASMANDATES", aStereotype.HasMandates);
                            ms.Context.PutValue(instStereotype, "ID_PREFIX", aStereotype.IDPrefix);


                            // Stereotype settings use the name "Class:Stereotype"; for example,
                            // class Order with stereotype Urgent looks up "Order:Urgent".
                            AlfaClassSettings classSettings = ms.ViewManager.GetDefaultClassSettings(lClass.Name + ":" + aStereotype.Name);

                            if ((classSettings != null) && (!String.IsNullOrWhiteSpace(classSettings.Picture)))
                                ms.Context.PutValue(instStereotype, "Icon", classSettings.Picture);

                            AlfaReference aRef;
                            if (RefByClass.TryGetValue(lClass.Name, out aRef))
                                ms.Context.PutValue(instStereotype, "CLASS_REF", aRef);

                            if (changes)
                                CheckInstanceChanges(loc, instStereotype);
                        }
                    }

                    // Each entry of GlobalProperties gets one row keyed "Class,Property".
                    AlfaPropertyArray currProps = lClass.GlobalProperties;                    
                    for (int j = 0; j < currProps.Count; j++)
                    {
                        AlfaProperty aProp = currProps[j];

                        AlfaInstance instProp = GetInstance(RefByProperty, InstByProperty, clsPropInfo,
                            lClass.Name + "," + aProp.Name);

                        bool changes = false;
                        AlfaInstance loc = null;
                        if (CheckInstance(instProp.Reference))
                        {
                            loc = new AlfaInstance(instProp);
                            changes = true;
                        }

                        ms.Context.PutValue(instProp, "CLASS_NAME", lClass.Name);
                        ms.Context.PutValue(instProp, "CLASS_CAPTION", lClass.Caption);

                        AlfaReference aRef;
                        if (RefByClass.TryGetValue(lClass.Name, out aRef))
                            ms.Context.PutValue(instProp, "CLASS_REF", aRef);

                        ms.Context.PutValue(instProp, "NAME", aProp.Name);
                        ms.Context.PutValue(instProp, "TECH_NAME", lClass.DBFieldName(aProp));
                        ms.Context.PutValue(instProp, "CAPTION", lClass.GetPropertyCaption(aProp, false));
                        ms.Context.PutValue(instProp, "COMMENTS", aProp.Comment);
                        ms.Context.PutValue(instProp, "HINT", aProp.Hint);
                        ms.Context.PutValue(instProp, "PROP_TYPE", AlfaValue.GetTypePrintName(aProp.Type));
                        ms.Context.PutValue(instProp, "PROP_TYPE_INFO", aProp.TypeInfo.ToString(","));
                        ms.Context.PutValue(instProp, "PROP_SIZE", aProp.Size);
                        ms.Context.PutValue(instProp, "PROP_ENUM", aProp.EnumInfo);
                        ms.Context.PutValue(instProp, "PROP_MANDATORY", aProp.Mandatory);

                        // DEF_VALUE is written only when a default is set; otherwise the row keeps
                        // the value it already held.
                        if (!AlfaValue.IsNullOrEmpty(aProp.DefaultValue))
                            ms.Context.PutValue(instProp, "DEF_VALUE", aProp.DefaultValue.ToString());
                        
                        ms.Context.PutValue(instProp, "ENABLEDATATRANSLATION", aProp.DataTranslation.ToString());
                        ms.Context.PutValue(instProp, "TRANSLATABLE_MM", aProp.TranslatableMM);

                        ms.Context.PutValue(instProp, "ACCESSIBILITY", aProp.Accessibility.ToString());
                        ms.Context.PutValue(instProp, "VISIBILITY", aProp.Visibility.ToString());
                        ms.Context.PutValue(instProp, "PERSISTENT", aProp.IsPersistent);
                        ms.Context.PutValue(instProp, "SEARCHABLE", aProp.Searchable);
                        ms.Context.PutValue(instProp, "HTMLCONTENT", lClass.GetEffectiveHasRichText(aProp));


                        ms.Context.PutValue(instProp, "ACCESS_IN_USER_INTERFACE", aProp.AccessRight.ToString());
                        ms.Context.PutValue(instProp, "PROPERTY_GROUP", aProp.Group.ToString(","));
                   
                        // Local settings are matched by property name. When one exists,
                        // LS_PROPERTY_GROUP is always written, and LS_ACCESS_IN_USER_INTERFACE
                        // only when its AccessRight is not null.
                        if (lClass.PropertyLocalSettings != null)
                        {
                            AlfaPropertyLocalSettings pls =
                                lClass.PropertyLocalSettings.Find(i => i.Name == aProp.Name);
                            if (pls != null)
                            {
                                if (pls.AccessRight != null)
                                    ms.Context.PutValue(instProp, "LS_ACCESS_IN_USER_INTERFACE", pls.AccessRight.ToString());
                                ms.Context.PutValue(instProp, "LS_PROPERTY_GROUP", pls.Group.ToString(","));
                            }
                        }
                        

                        ms.Context.PutValue(instProp, "IS_SHADOW", aProp.IsShadow);

                        // BACK_REFERENCE is cleared when the property has none, so a back
                        // reference removed from the model does not stay in the row.
                        if (!String.IsNullOrEmpty(aProp.BackReference))
                            ms.Context.PutValue(instProp, "BACK_REFERENCE", aProp.BackReference);
                        else
                            ms.Context.ClearValue(instProp, "BACK_REFERENCE");

                        // The property row is compared before any relation row is built; the
                        // relation rows reuse changes and loc for their own before-images.
                        if (changes)
                            CheckInstanceChanges(loc, instProp);

                        // For a property where IsReference() holds, every class named in TypeInfo
                        // yields one relation row keyed "Source,Target,Property". Names that
                        // resolve to no class are skipped, so they produce no row.
                        if ((aProp.IsReference()) && (aProp.TypeInfo.Count != 0))
                        {
                            for (int ri = 0; ri < aProp.TypeInfo.Count; ri++)
                            {
                                AlfaClass aRefClass = ms.FindClassByName(aProp.TypeInfo[ri]);
                                if (aRefClass == null)
                                    continue;

                                AlfaInstance instRel = GetInstance(RefByRelation, InstByRelation, clsRelInfo,
                                    lClass.Name + "," + aRefClass.Name + "," + aProp.Name);

                                changes = false;
                                loc = null;
                                if (CheckInstance(instRel.Reference))
                                {
                                    loc = new AlfaInstance(instRel);
                                    changes = true;
                                }

                                ms.Context.PutValue(instRel, "SOURCE_CLASS", lClass.Name);
                                ms.Context.PutValue(instRel, "TARGET_CLASS", aRefClass.Name);

                                ms.Context.PutValue(instRel, "SOURCE_CLASS_CAPTION", lClass.Caption);
                                ms.Context.PutValue(instRel, "TARGET_CLASS_CAPTION", aRefClass.Caption);

                                ms.Context.PutValue(instRel, "RELATION", aProp.Name);
                                ms.Context.PutValue(instRel, "CAPTION", lClass.GetPropertyCaption(aProp, false));
                                ms.Context.PutValue(instRel, "COMMENTS", aProp.Comment);
                                ms.Context.PutValue(instRel, "HINT", lClass.GetPropertyHint(aProp));

                                if (RefByClass.TryGetValue(lClass.Name, out aRef))
                                    ms.Context.PutValue(instRel, "SOURCE_CLASS_REF", aRef);

                                // TARGET_CLASS_REF is set only when RefByClass has the target
                                // class.
                                if (RefByClass.TryGetValue(aRefClass.Name, out aRef))
                                    ms.Context.PutValue(instRel, "TARGET_CLASS_REF", aRef);

                                // CARDINALITY is written as target/source. The target side is "1"
                                // for a single Reference property and "N" otherwise. The source
                                // side starts at "N" and becomes "1" only when the back-reference
                                // property on the target class is a single Reference. Example:
                                // Order.Customer of type Reference, with back reference
                                // Customer.Orders of type ReferenceArray, gives "1/N". A
                                // ReferenceArray property whose back reference is a Reference
                                // gives "N/1".
                                string source_cardinality = "N";
                                string target_cardinality = aProp.Type == AlfaValueType.Reference ? "1" : "N";

                                if (!String.IsNullOrEmpty(aProp.BackReference))
                                {
                                    AlfaProperty p = aRefClass.GetProperty(aProp.BackReference);
                                    if (p != null)
                                    {
                                        if (p.Type == AlfaValueType.Reference)
                                            source_cardinality = "1";
                                        if (p.Type == AlfaValueType.ReferenceArray)
                                            source_cardinality = "N";
                                    }
                                }

                                ms.Context.PutValue(instRel, "CARDINALITY", target_cardinality + "/" + source_cardinality);

                                if (changes)
                                    CheckInstanceChanges(loc, instRel);
                            }
                        }
                    }

                    // Operation rows are keyed "Class,Operation", matching "CLASS_NAME,NAME".
                    if (lClass.Operations.Count > 0)
                    {
                        ClassOperations a = lClass.Operations;
                        for (int j = 0; j < a.Count; j++)
                        {
                            ClassOperation gens = a[j];

                            AlfaInstance instGen = GetInstance(RefByGenOps, InstByGenOps, clsGenOps,
                                lClass.Name + "," + gens.Name);

                            bool changes = false;
                            AlfaInstance loc = null;
                            if (CheckInstance(instGen.Reference))
                            {
                                loc = new AlfaInstance(instGen);
                                changes = true;
                            }

                            ms.Context.PutValue(instGen, "CLASS_NAME", lClass.Name);

                            AlfaReference aRef;
                            if (RefByClass.TryGetValue(lClass.Name, out aRef))
                                ms.Context.PutValue(instGen, "CLASS_REF", aRef);

                            ms.Context.PutValue(instGen, "NAME", gens.Name);
                            ms.Context.PutValue(instGen, "CAPTION", gens.Caption);
                            ms.Context.PutValue(instGen, "COMMENT", gens.Comment);
                            ms.Context.PutValue(instGen, "ACCESS_IN_USER_INTERFACE", gens.Access.ToString());
                            ms.Context.PutValue(instGen, "CONTEXT_CLASS", gens.ContextClass);
                            ms.Context.PutValue(instGen, "RELATION_CLASS", gens.RelationClass);
                            ms.Context.PutValue(instGen, "RELATION_PROPERTY", gens.RelationProp);
                            ms.Context.PutValue(instGen, "SOURCE_CLASS", gens.SourceClass);
                            ms.Context.PutValue(instGen, "TARGET_CLASS", gens.TargetClass);
                            ms.Context.PutValue(instGen, "NEEDS_TRANSACTION", gens.Transaction);
                            ms.Context.PutValue(instGen, "OPER_TYPE", gens.Type.ToString());
                            ms.Context.PutValue(instGen, "OBJECT_BASED_MODE", gens.ObjectBasedMode.ToString());
                            ms.Context.PutValue(instGen, "SELECTION_BASED_MODE", gens.SelectionBasedMode.ToString());
                            ms.Context.PutValue(instGen, "VIEW", gens.View);
                            ms.Context.PutValue(instGen, "ACCESSIBILITY", gens.Accessibility.ToString());
                            ms.Context.PutValue(instGen, "VISIBILITY", gens.Visibility.ToString());

                            if (changes)
                                CheckInstanceChanges(loc, instGen);
                        }
                    }

                    if (lClass.IntegrityInfo.Count > 0)
                    {
                        for (int j = 0; j < lClass.IntegrityInfo.Count; j++)
                        {
                            IntegrityInfo info = lClass.IntegrityInfo[j];

                            // A blank MasterClassName means the rule belongs to lClass itself; any
                            // other name is resolved through ms.Context.
                            AlfaClass masterClass = String.IsNullOrWhiteSpace(info.MasterClassName) ? lClass :
                                ms.Context.FindClassByName(info.MasterClassName);
                            AlfaClass destinationClass = ms.Context.FindClassByName(info.ClassName);

                            // A rule whose master or destination cannot be found, or whose
                            // destination is hidden or not in pubClasses, produces no row, so an
                            // earlier row for it is deleted at the end.
                            if ((masterClass == null) || (destinationClass == null) || 
                                (destinationClass.Visibility == Visibility.Hidden))
                                continue;

                            if (!pubClasses.Contains(destinationClass))
                                continue;

                            // A master with its own table is used directly; otherwise
                            // GetAllChildren fills masterClasses, and the check in the loop drops
                            // hidden or table-less children. Example: a table-less parent Document
                            // with table-backed children Invoice and Letter gives the keys
                            // "Invoice,Dest,Prop" and "Letter,Dest,Prop".
                            AlfaClassArray masterClasses = new AlfaClassArray();
                            if (masterClass.HasTable)
                                masterClasses.Add(masterClass);
                            else
                                masterClass.GetAllChildren(masterClasses);

                            // PropNames that the destination class does not know are skipped.
                            for (int n = 0; n < info.PropNames.Count; n++)
                            {
                                AlfaProperty aProp = destinationClass.GetProperty(info.PropNames[n]);
                                if (aProp == null)
                                    continue;

                                foreach (var mClass in masterClasses)
                                {
                                    if (mClass.Visibility == Visibility.Hidden || !mClass.HasTable)
                                        continue;

                                    // The same key can come up from several rules or classes.
                                    // GetInstance then returns the instance registered earlier in
                                    // this run, so the row is shared rather than duplicated.
                                    string key = mClass.Name + "," + destinationClass.Name + "," + aProp.Name;

                                    AlfaInstance instIntegr = GetInstance(RefByIntegrity, InstByIntegrity, clsIntegr, key);

                                    bool changes = false;
                                    AlfaInstance loc = null;
                                    if (CheckInstance(instIntegr.Reference))
                                    {
                                        loc = new AlfaInstance(instIntegr);
                                        changes = true;
                                    }

                                    ms.Context.PutValue(instIntegr, "MASTER_CLASS_NAME", mClass.Name);

                                    AlfaReference aRef;
                                    if (RefByClass.TryGetValue(mClass.Name, out aRef))
                                        ms.Context.PutValue(instIntegr, "MASTER_CLASS_REF", aRef);

                                    ms.Context.PutValue(instIntegr, "CLASS_NAME", destinationClass.Name);

                                    if (RefByClass.TryGetValue(destinationClass.Name, out aRef))
                                        ms.Context.PutValue(instIntegr, "CLASS_REF", aRef);

                                    ms.Context.PutValue(instIntegr, "PROPERTY_NAME", aProp.Name);

                                    if (changes)
                                        CheckInstanceChanges(loc, instIntegr);
                                }
                            }
                        }
                    }

                    // pubClasses[i] is lClass here; each class key gets a row keyed
                    // "Class,KeyName".
                    for (int j = 0; j < pubClasses[i].Keys.Count; j++)
                    {
                        AlfaClassKey aKey = pubClasses[i].Keys[j];

                        AlfaInstance instKey = GetInstance(RefByClassKey, InstByClassKey, clsClassKey,
                            lClass.Name + "," + aKey.Name);

                        bool changes = false;
                        AlfaInstance loc = null;
                        if (CheckInstance(instKey.Reference))
                        {
                            loc = new AlfaInstance(instKey);
                            changes = true;
                        }

                        ms.Context.PutValue(instKey, "NAME", aKey.Name);
                        ms.Context.PutValue(instKey, "CLASS_NAME", lClass.Name);

                        AlfaReference aRef;
                        if (RefByClass.TryGetValue(lClass.Name, out aRef))
                            ms.Context.PutValue(instKey, "CLASS_REF", aRef);

                        ms.Context.PutValue(instKey, "ACCESSIBILITY", aKey.Accessibility.ToString());
                        ms.Context.PutValue(instKey, "VISIBILITY", aKey.Visibility.ToString());
                        ms.Context.PutValue(instKey, "STRICT_NULL_HANDLING", aKey.AllowNulls);
                        ms.Context.PutValue(instKey, "IS_UNIQUE", aKey.Unique);
                        ms.Context.PutValue(instKey, "ACTIVATED", aKey.IsActivated);
                        ms.Context.PutValue(instKey, "TECH_NAME", aKey.TechName);

                        // Properties is split on commas into an AlfaStrArray, which is put
                        // directly on the instance rather than through ms.Context. An empty
                        // Properties string leaves INDEX_PROPERTIES as it was.
                        if (!String.IsNullOrEmpty(aKey.Properties))
                        {
                            AlfaStrArray arr = new AlfaStrArray(aKey.Properties, ",");
                            instKey.PutValue("INDEX_PROPERTIES", arr);
                        }

                        if (changes)
                            CheckInstanceChanges(loc, instKey);
                    }

                    // Audit key rows are built by ScanAuditKeyInfo with the same steps as the
                    // blocks above.
                    ScanAuditKeyInfo(lClass, clsAuditKey);
                }

                // Class settings rows come from every entry of ClassSettingsArray, not from
                // pubClasses. They are keyed by the settings name plus the property or operation
                // name, matching "CS_NAME,NAME".
                foreach (var classSettings in ms.ViewManager.ClassSettingsArray)
                {
                    foreach (var propertySettings in classSettings.Properties)
                    {
                        AlfaInstance instCSProp = GetInstance(RefByCSProps, InstByCSProps, clsCSProps,
                            classSettings.Name + "," + propertySettings.PropName);

                        bool changes = false;
                        AlfaInstance loc = null;
                        if (CheckInstance(instCSProp.Reference))
                        {
                            loc = new AlfaInstance(instCSProp);
                            changes = true;
                        }

                        ms.Context.PutValue(instCSProp, "CS_NAME", classSettings.Name);
                        ms.Context.PutValue(instCSProp, "CLASS_NAME_AND_STEREOTYPE", classSettings.ClassNameAndStereotype);

                        AlfaReference aRef;
                        // CLASS_REF is looked up by the settings' ClassName, not by its Name.
                        if (RefByClass.TryGetValue(classSettings.ClassName, out aRef))
                            ms.Context.PutValue(instCSProp, "CLASS_REF", aRef);

                        ms.Context.PutValue(instCSProp, "NAME", propertySettings.PropName);
                        ms.Context.PutValue(instCSProp, "ACCESS_IN_USER_INTERFACE", propertySettings.AccessRight.ToString());
                        ms.Context.PutValue(instCSProp, "CAPTION", propertySettings.Caption);
                        ms.Context.PutValue(instCSProp, "HINT", propertySettings.Hint);
                        // A missing EnableForDataCaptureTemplates value is stored as false.
                        ms.Context.PutValue(instCSProp, "ENABLE_FOR_DATA_CAPTURE", 
                            propertySettings.EnableForDataCaptureTemplates.GetValueOrDefault(false));
                        ms.Context.PutValue(instCSProp, "PROPERTY_GROUP", propertySettings.Group.ToString());
                        ms.Context.PutValue(instCSProp, "SELECTOR_DEFINITION", propertySettings.Selector);

                        // Condition names are comma-joined, so conditions A and B give "A,B". With
                        // no conditions the field is cleared, so no old list stays in the row.
                        if (propertySettings.VisibilityConditions.Count > 0)
                        {
                            string conditions = string.Join(",", propertySettings.VisibilityConditions.Select(i => i.Name));
                            ms.Context.PutValue(instCSProp, "VISIBILITY_CONDITIONS", conditions);
                        }
                        else
                            ms.Context.ClearValue(instCSProp, "VISIBILITY_CONDITIONS");

                        ms.Context.PutValue(instCSProp, "SELECTABLE_CLASSES", propertySettings.SelectableClasses.ToString(","));
                        ms.Context.PutValue(instCSProp, "RANGE_AS_AQL", propertySettings.RangeAsBriritorQuery);
                        ms.Context.PutValue(instCSProp, "RANGE_AS_NATIVE_SQL", propertySettings.RangeAsNativeQuery);
                                    
                        if (changes)
                            CheckInstanceChanges(loc, instCSProp);                        
                    }

                    foreach (var genOpSettings in classSettings.Operations)
                    {
                        AlfaInstance instCSGen = GetInstance(RefByCSGenOps, InstByCSGenOps, clsCSGenOps,
                            classSettings.Name + "," + genOpSettings.OperName);

                        bool changes = false;
                        AlfaInstance loc = null;
                        if (CheckInstance(instCSGen.Reference))
                        {
                            loc = new AlfaInstance(instCSGen);
                            changes = true;
                        }

                        ms.Context.PutValue(instCSGen, "CS_NAME", classSettings.Name);
                        ms.Context.PutValue(instCSGen, "CLASS_NAME_AND_STEREOTYPE", classSettings.ClassNameAndStereotype);

                        AlfaReference aRef;
                        if (RefByClass.TryGetValue(classSettings.ClassName, out aRef))
                            ms.Context.PutValue(instCSGen, "CLASS_REF", aRef);

                        ms.Context.PutValue(instCSGen, "NAME", genOpSettings.OperName);
                        ms.Context.PutValue(instCSGen, "CAPTION", genOpSettings.Caption);
                        ms.Context.PutValue(instCSGen, "ACCESS_IN_USER_INTERFACE", genOpSettings.AccessRight.ToString());
                        ms.Context.PutValue(instCSGen, "SELECTOR_DEFINITION", genOpSettings.Selector);
                        ms.Context.PutValue(instCSGen, "DEFAULT_EDITOR", genOpSettings.View);
                        ms.Context.PutValue(instCSGen, "READONLY_CONDITION", genOpSettings.ReadOnlyCondition.Name);

                        // Same rule as for property settings: joined names when conditions exist,
                        // otherwise the field is cleared.
                        if (genOpSettings.VisibilityConditions.Count > 0)
                        {
                            string conditions = string.Join(",", genOpSettings.VisibilityConditions.Select(i => i.Name));
                            ms.Context.PutValue(instCSGen, "VISIBILITY_CONDITIONS", conditions);
                        }
                        else
                            ms.Context.ClearValue(instCSGen, "VISIBILITY_CONDITIONS");

                        if (changes)
                            CheckInstanceChanges(loc, instCSGen);
                    }
                }

                // Each enum item with a non-blank NativeValue gets a row keyed "Enum,NativeValue".
                // Blank items are skipped, so any earlier rows for them are deleted with the other
                // untouched rows.
                for (int i = 0; i < ms.EnumManager.Enums.Count; i++)
                {
                    AlfaEnum aEnum = ms.EnumManager.Enums[i];

                    for (int j = 0; j < aEnum.Items.Count; j++)
                    {
                        if (String.IsNullOrWhiteSpace(aEnum.Items[j].NativeValue))
                            continue;

                        AlfaInstance instEnum = GetInstance(RefByEnum, InstByEnum, clsEnumInfo,
                            aEnum.Name + "," + aEnum.Items[j].NativeValue);

                        bool changes = false;
                        AlfaInstance loc = null;
                        if (CheckInstance(instEnum.Reference))
                        {
                            loc = new AlfaInstance(instEnum);
                            changes = true;
                        }

                        ms.Context.PutValue(instEnum, "ENUM_NAME", aEnum.Name);
                        ms.Context.PutValue(instEnum, "ENUM_CAPTION", aEnum.Caption);
                        ms.Context.PutValue(instEnum, "COMMENTS", aEnum.Comment);
                        ms.Context.PutValue(instEnum, "HINT", aEnum.Hint);
                        ms.Context.PutValue(instEnum, "ITEM_NAME", aEnum.Items[j].NativeValue);
                        ms.Context.PutValue(instEnum, "ITEM_HINT", aEnum.Items[j].Hint);
                        ms.Context.PutValue(instEnum, "ACCESSIBILITY", aEnum.Accessibility.ToString());
                        ms.Context.PutValue(instEnum, "VISIBILITY", aEnum.Visibility.ToString());
                        ms.Context.PutValue(instEnum, "TRANSLATABLE", aEnum.ExtractForTranslation);
                        ms.Context.PutValue(instEnum, "ENABLEGENATTRIBUTE", aEnum.EnabledForGenericAttribute);

                        if (changes)
                            CheckInstanceChanges(loc, instEnum);
                    }
                }

                for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; i++)
                {
                    AlfaMMCulture lCulture = ms.MultiCultureManager.MMCultures[i];

                    // The key "Name,BaseCulture" matches the "NAME,CODE" columns read for culture
                    // rows.
                    AlfaInstance instCulture = GetInstance(RefByCulture, InstByCulture, clsCulture,
                        lCulture.Name + "," + lCulture.BaseCulture);

                    bool changes = false;
                    AlfaInstance loc = null;
                    if (CheckInstance(instCulture.Reference))
                    {
                        loc = new AlfaInstance(instCulture);
                        changes = true;
                    }

                    ms.Context.PutValue(instCulture, "NAME", lCulture.Name);
                    ms.Context.PutValue(instCulture, "CODE", lCulture.BaseCulture);
                    ms.Context.PutValue(instCulture, "IS_DEFAULT", lCulture.IsDefault);
                    ms.Context.PutValue(instCulture, "DATA_TRANSLATION", lCulture.IsInstTrans);
                    ms.Context.PutValue(instCulture, "CAPTION", lCulture.DisplayName);

                    if (changes)
                        CheckInstanceChanges(loc, instCulture);
                }

                // One timestamp serves the whole run: every inserted row gets equal CREATION_DATE
                // and LAST_UPDATE, and every updated row shares the same LAST_UPDATE.
                DateTime dt = DateTime.Now;

                LogHelper.WriteDebug(LogSubjects.Database, "Store Created ALFA_MM_* instances: " + Created.Count);

                // Created instances are inserted in batches of 500. stor is flushed whenever it
                // reaches 500 and once more for the remainder, so 1203 new rows give inserts of
                // 500, 500 and 203.
                AlfaInstArray stor = new AlfaInstArray();
                int k = 0;
                while (k < Created.Count)
                {
                    AlfaInstance lInst = Created[k++];
                    lInst.PutValue("CREATION_DATE", dt);
                    lInst.PutValue("LAST_UPDATE", dt);
                    stor.Add(lInst);
                    if (stor.Count >= 500)
                    {
                        ms.InsertInstancesIntoDatabase(stor);
                        stor.Clear();
                    }
                }

                if (stor.Count > 0)
                    ms.InsertInstancesIntoDatabase(stor);

                // stor is emptied so the update batches start clean; after an exact multiple of
                // 500 it is already empty.
                stor.Clear();

                k = 0;

                LogHelper.WriteDebug(LogSubjects.Database, "Store Updated ALFA_MM_* instances: " + UpdateInDB.Count);

                // Only instances in UpdateInDB are written, in the same 500-sized batches.
                // Existing rows whose values did not change get no update.
                while (k < UpdateInDB.Count)
                {
                    AlfaInstance lInst = UpdateInDB[k++];
                    lInst.PutValue("LAST_UPDATE", dt);

                    stor.Add(lInst);
                    if (stor.Count >= 500)
                    {
                        ms.UpdateInstancesDirect(stor, false);
                        stor.Clear();
                    }
                }

                if (stor.Count > 0)
                    ms.UpdateInstancesDirect(stor, false);

                LogHelper.WriteDebug(LogSubjects.Database, "Check ALFA_MM_* instances to delete");

                // Runs after the inserts and updates. By then Created and Updated mark every key
                // this run touched, so every other entry in each dictionary is a row the model no
                // longer describes.
                CheckToBeDeleted(RefByClass);
                CheckToBeDeleted(RefByStereotype);
                CheckToBeDeleted(RefByCapability);
                CheckToBeDeleted(RefByIntegrity);
                CheckToBeDeleted(RefByProperty);
                CheckToBeDeleted(RefByRelation);
                CheckToBeDeleted(RefByEnum);
                CheckToBeDeleted(RefByCulture);
                CheckToBeDeleted(RefByClassKey);
                CheckToBeDeleted(RefByAuditKey);
                CheckToBeDeleted(RefByGenOps);
                CheckToBeDeleted(RefByCSGenOps);
                CheckToBeDeleted(RefByCSProps);

                completed = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(completed, false);
            }

            LogHelper.WriteDebug(LogSubjects.Database, "Recreate ALFA_MM_* class Keys");

            // Key rebuild and WriteClasses run only when no exception left the try block, because
            // an exception propagates past the finally. Each class's keys are dropped before they
            // are created again.
            foreach (AlfaClass aClass in classes)
            {
                ms.DB.DropClassKeys(aClass);
                ms.DB.CreateClassKeys(aClass, false);
            }

            ms.DB.WriteClasses(classes);

            LogHelper.WriteDebug(LogSubjects.Database, "AlfaMMInfoGenerator.UpdateInDatabase END");
        }

        /// <summary>
        /// Loads all rows of one target class. It fills refs with key-to-reference entries and
        /// insts with reference-to-instance entries. Example: with keyProps "CLASS_NAME,NAME", a
        /// row with CLASS_NAME Order and NAME Status gives the key "Order,Status".
        /// </summary>
        private void ReadFromDB(string aClassName, string keyProps, Dictionary<string, AlfaReference> refs, Dictionary<AlfaReference, AlfaInstance> insts)
        {
            AlfaSql sql = new AlfaSql(aClassName, keyProps, keyProps);

            AlfaDataSet data = ms.GetDataSet(sql);

            for (int i = 0; i < data.Count; i++)
            {
                string key = data.GetCombinedString(i, keyProps, ",", true);
                // When two rows share a key, only the first row's reference is kept.
                if (!refs.ContainsKey(key))
                    refs.Add(key, data[i].Reference);
            }

            // The instances for all row references are then read in one call.
            AlfaInstRefArray instances = new AlfaInstRefArray(data.GetRowsReferences());
            ms.ReadInstancesFromDatabaseDirect(instances);
            for (int i = 0; i < instances.Count; i++)
            {
                AlfaInstance instance = instances[i].Instance;
                // Rows whose instance came back null are skipped, as are references already
                // present in insts.
                if (instance != null)
                    if (!insts.ContainsKey(instances[i]))
                        insts.Add(instance.Reference, instance);
            }            
        }

        /// <summary>
        /// Returns the instance for aKey in one target table. An existing instance is added to
        /// Updated on its first return only; for a key with no match, a new instance is created and
        /// added to Created.
        /// </summary>
        private AlfaInstance GetInstance(Dictionary<string, AlfaReference> refs, Dictionary<AlfaReference, AlfaInstance> 
            insts, AlfaClass aClass, string aKey)
        {
            AlfaInstance result = null;

            AlfaReference aRef;
            if (refs.TryGetValue(aKey, out aRef))
                insts.TryGetValue(aRef, out result);

            // A new id is reserved from ms for the class before the instance is created. The key
            // and the reference go into both dictionaries at once, so a later call with the same
            // key returns this instance instead of creating another.
            if (result == null)
            {
                long id = ms.ReserveInstanceId(aClass.Id, 1);
                result = aClass.CreateInstance(id);

                refs.Add(aKey, result.Reference);
                insts.Add(result.Reference, result);

                Created.Add(result);
            }
            else if (!Updated.ContainsObject(result))
                Updated.Add(result);

            return result;
        }

        /// <summary>
        /// Deletes, in one DeleteInstances call, every reference in refs that is in neither Created
        /// nor Updated; toSkip collects those references. The keys are copied to an array first. No
        /// call is made when nothing is left over.
        /// </summary>
        private void CheckToBeDeleted(Dictionary<string, AlfaReference> refs)
        {
            String[] keys = refs.Keys.ToArray();

            AlfaRefArray toSkip = new AlfaRefArray();

            for (int i = 0; i < keys.Length; i++)
            {
                AlfaReference aRef = refs[keys[i]];
                if (!Created.Contains(aRef) && (!Updated.Contains(aRef)))
                    toSkip.Add(aRef);
            }

            if (toSkip.Count > 0)
                ms.DeleteInstances(toSkip);
        }

        /// <summary>
        /// Audit keys come from two sources: the class's own AuditKeys and the system indexes that
        /// DBAuditManager returns for it. Both use the key "Class,Name", so equal names share one
        /// row. An exception is logged as an error and ends the scan for this class only; rows it
        /// did not reach are deleted with the other untouched rows.
        /// </summary>
        private void ScanAuditKeyInfo(AlfaClass aClass, AlfaClass clsAuditKey)
        {
            try
            {
                ScanAuditKeys(aClass.AuditKeys, aClass, clsAuditKey);
                ScanAuditKeys(DBAuditManager.GetSystemIndexes(aClass), aClass, clsAuditKey);
            }
            catch (Exception e)
            {
                LogHelper.WriteError(LogSubjects.Database, e.Message, e);
            }
        }

        /// <summary>
        /// Follows the same steps as the blocks in UpdateInDatabase: fetch or create by key, a
        /// before-image when CheckInstance allows, the puts, then the comparison.
        /// </summary>
        private void ScanAuditKeys(AlfaAuditKeyArray auditKeys, AlfaClass aClass, AlfaClass clsAuditKey)
        {
            foreach (AlfaAuditKey auditKey in auditKeys)
            {
                AlfaInstance instAuditKey = GetInstance(RefByAuditKey, InstByAuditKey, clsAuditKey,
                                        aClass.Name + "," + auditKey.Name);

                bool changes = false;
                AlfaInstance loc = null;
                if (CheckInstance(instAuditKey.Reference))
                {
                    loc = new AlfaInstance(instAuditKey);
                    changes = true;
                }

                ms.Context.PutValue(instAuditKey, "NAME", auditKey.Name);
                ms.Context.PutValue(instAuditKey, "CLASS_NAME", aClass.Name);

                AlfaReference aRef;
                if (RefByClass.TryGetValue(aClass.Name, out aRef))
                    ms.Context.PutValue(instAuditKey, "CLASS_REF", aRef);

                ms.Context.PutValue(instAuditKey, "ACCESSIBILITY", auditKey.Accessibility.ToString());
                ms.Context.PutValue(instAuditKey, "VISIBILITY", auditKey.Visibility.ToString());
                ms.Context.PutValue(instAuditKey, "ACTIVATED", auditKey.IsActivated);
                ms.Context.PutValue(instAuditKey, "TECH_NAME", auditKey.TechName);
                // Properties is split on commas into INDEX_COLUMNS and put directly on the
                // instance. An empty string leaves the stored value as it was.
                if (!String.IsNullOrEmpty(auditKey.Properties))
                {
                    AlfaStrArray arr = new AlfaStrArray(auditKey.Properties, ",");
                    instAuditKey.PutValue("INDEX_COLUMNS", arr);
                }

                if (changes)
                    CheckInstanceChanges(loc, instAuditKey);
            }
        }
    }
}
