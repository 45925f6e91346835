using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlfaCore.Providers.Bridge;
using QuanoLix;

namespace AlfaCore.ClassModelDefs
{
    /// <summary>
    /// Design-time manager of the class model of one model source: it tracks which classes and
    /// enums were changed or deleted since the model source was attached (or last saved), compares
    /// class definitions, renames tables and columns in place, and saves the class model.
    /// </summary>
    public partial class AlfaClassModelDesignManager
    {
        private AlfaModelSource modelSource;

        // State of the class model when the model source was attached or last saved, by guid.
        private readonly Dictionary<string, AlfaClass> savedClasses = new Dictionary<string, AlfaClass>();
        private readonly Dictionary<string, string> savedTableNames = new Dictionary<string, string>();
        private readonly Dictionary<string, AlfaEnum> savedEnums = new Dictionary<string, AlfaEnum>();

        private readonly List<AlfaClass> changedClasses = new List<AlfaClass>();

        /// <summary>
        /// The model source whose class model is designed. Setting it takes a snapshot of its
        /// classes and enums, against which deletions and renames are found.
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get { return modelSource; }
            set
            {
                modelSource = value;
                TakeSnapshot();
            }
        }

        /// <summary>Set when anything in the class model was changed.</summary>
        public bool Changed { get; set; }

        /// <summary>Set when an enumeration was changed.</summary>
        public bool EnumChanged { get; set; }

        /// <summary>Set when a class definition was changed.</summary>
        public bool ClassChanged { get; set; }

        /// <summary>True when a change was flagged or a class or enum was deleted since the snapshot.</summary>
        public bool IsChanged
        {
            get
            {
                return Changed || EnumChanged || ClassChanged || changedClasses.Count > 0
                    || GetDeletedClassesGuid().Count > 0 || GetDeletedEnumsGuid().Count > 0;
            }
        }

        /// <summary>
        /// Works directly on the given model source (no copy is made): the same as setting
        /// <see cref="ModelSource"/>.
        /// </summary>
        public void SetSameModelSource(AlfaModelSource aMS)
        {
            ModelSource = aMS;
        }

        /// <summary>
        /// Creates a class named <paramref name="aClassName"/> derived from the class named
        /// <paramref name="aParentName"/>, with a new guid and a table, adds it to the model source
        /// and flags it changed. Throws an <see cref="AlfaException"/> when the parent is unknown
        /// or the name is taken.
        /// </summary>
        public AlfaClass CreateChildClass(string aParentName, string aClassName)
        {
            if (modelSource == null)
                throw new AlfaException("No model source to create the class '" + aClassName + "' in.");
            if (string.IsNullOrEmpty(aClassName))
                throw new AlfaException("A class needs a name.");
            AlfaClass parent = modelSource.FindClassByName(aParentName);
            if (parent == null)
                throw new AlfaException("The parent class '" + aParentName + "' has not been found.");
            if (modelSource.FindClassByName(aClassName) != null)
                throw new AlfaException("The class '" + aClassName + "' exists already.");

            int id = 0;
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
                id = Math.Max(id, classes[i].Id);

            AlfaClass aClass = new AlfaClass(aClassName, id + 1);
            aClass.Guid = AlfaGuid.New();
            aClass.HasTable = true;
            aClass.AddParent(parent);
            classes.Add(aClass);
            modelSource.SourceManager.AddClassInHash(aClass);
            aClass.RescanProperties(false);
            ClassChanged = true;
            SetClassChanged(aClass);
            return aClass;
        }

        /// <summary>
        /// Adds a new property named <paramref name="aPropName"/> (a persistent string by default,
        /// with a new guid) to the class, rebuilds the class's properties and those of its
        /// descendants, and flags the class changed. Returns the property; an existing own property
        /// of that name is returned unchanged.
        /// </summary>
        public AlfaProperty CreateProperties(AlfaClass aClass, string aPropName)
        {
            if (aClass == null || string.IsNullOrEmpty(aPropName))
                return null;
            for (int i = 0; i < aClass.Properties.Count; i++)
            {
                if (string.Equals(aClass.Properties[i].Name, aPropName, StringComparison.OrdinalIgnoreCase))
                    return aClass.Properties[i];
            }
            AlfaProperty prop = new AlfaProperty(aPropName);
            prop.Type = AlfaValueType.String;
            prop.IsPersistent = true;
            prop.CreateGuid();
            aClass.AddProperty(prop);
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
            return prop;
        }

        /// <summary>
        /// Checks that every class with a table has its table (and, when audited, its audit
        /// table) in the database; each missing table adds a line to <paramref name="errors"/>.
        /// </summary>
        public void CheckMetaModelToDatabaseConsistency(AlfaStrArray errors)
        {
            AlfaDatabase db = modelSource?.DB;
            if (db == null)
            {
                errors.Add("No database to check the class model against.");
                return;
            }
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaClass aClass = classes[i];
                if (!aClass.HasTable)
                    continue;
                string table = db.GetClassTableName(aClass);
                if (!db.IsTableInDatabase(table))
                    errors.Add("Class '" + aClass.Name + "': the table '" + table + "' is missing in the database.");
                else if (aClass.Audit && !db.IsTableInDatabase(aClass.AuditTableName))
                    errors.Add("Class '" + aClass.Name + "': the audit table '" + aClass.AuditTableName + "' is missing in the database.");
            }
        }

        /// <summary>Flags a class as changed, so it is written with the next save.</summary>
        public void SetClassChanged(AlfaClass aClass)
        {
            if (aClass == null)
                return;
            aClass.Changed = true;
            if (!changedClasses.Contains(aClass))
                changedClasses.Add(aClass);
        }

        /// <summary>Guids of the classes of the snapshot that the model source no longer holds.</summary>
        public AlfaStrArray GetDeletedClassesGuid()
        {
            AlfaStrArray result = new AlfaStrArray();
            foreach (string guid in GetDeletedClasses().Select(c => c.Guid))
                result.Add(guid);
            return result;
        }

        /// <summary>Guids of the enums of the snapshot that the model source no longer holds.</summary>
        public AlfaStrArray GetDeletedEnumsGuid()
        {
            AlfaStrArray result = new AlfaStrArray();
            if (modelSource == null)
                return result;
            HashSet<string> current = new HashSet<string>();
            AlfaEnumArray enums = modelSource.EnumManager.Enums;
            for (int i = 0; i < enums.Count; i++)
            {
                if (!string.IsNullOrEmpty(enums[i].Guid))
                    current.Add(enums[i].Guid);
            }
            foreach (string guid in savedEnums.Keys)
            {
                if (!current.Contains(guid))
                    result.Add(guid);
            }
            return result;
        }

        /// <summary>
        /// Checks the class model before it is saved: every class needs a name and a guid, and
        /// neither names nor table names of classes with a table may repeat (case ignored).
        /// Throws an <see cref="AlfaException"/> naming the first conflict.
        /// </summary>
        public void CheckBeforeSave()
        {
            if (modelSource == null)
                return;
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaClass aClass = classes[i];
                if (string.IsNullOrEmpty(aClass.Name))
                    throw new AlfaException("A class without a name cannot be saved.");
                if (string.IsNullOrEmpty(aClass.Guid))
                    aClass.Guid = AlfaGuid.New();
                if (!names.Add(aClass.Name))
                    throw new AlfaException("The class name '" + aClass.Name + "' is used more than once.");
                if (aClass.HasTable && !tables.Add(aClass.DBTableName))
                    throw new AlfaException("The table name '" + aClass.DBTableName + "' is used by more than one class.");
            }
        }

        /// <summary>
        /// Brings the database tables in line with the class model (drops the tables of deleted
        /// classes, renames the tables of renamed classes, creates the tables of new classes),
        /// then writes classes, enums and property groups through the meta-model storage. A table
        /// operation that fails becomes a warning and the save goes on. Returns the warnings.
        /// </summary>
        public AlfaStrArray SaveIntoDatabase()
        {
            AlfaStrArray warnings = new AlfaStrArray();
            if (modelSource == null)
            {
                warnings.Add("No model source to save the class model into.");
                return warnings;
            }

            AlfaDatabase db = modelSource.DB;
            if (db != null)
            {
                foreach (AlfaClass deleted in GetDeletedClasses())
                {
                    if (deleted.HasTable)
                        RunTableOperation(warnings, deleted, () => db.DeleteInstanceTable(deleted));
                }

                AlfaClassArray classes = modelSource.Classes;
                for (int i = 0; i < classes.Count; i++)
                {
                    AlfaClass aClass = classes[i];
                    if (!aClass.HasTable)
                        continue;
                    string oldTable;
                    if (aClass.Guid == null || !savedTableNames.TryGetValue(aClass.Guid, out oldTable) || oldTable == null)
                    {
                        RunTableOperation(warnings, aClass, () => db.CreateInstanceTable(aClass));
                    }
                    else if (!string.Equals(oldTable, aClass.DBTableName, StringComparison.OrdinalIgnoreCase))
                    {
                        RunTableOperation(warnings, aClass, () => db.RenameTable(oldTable, aClass.DBTableName));
                    }
                }
            }

            IAlfaMMStorageManagerBridge storage = modelSource.MMStorageManagerBridge;
            if (storage == null)
            {
                warnings.Add("No meta-model storage: the class model was not written.");
                return warnings;
            }
            storage.WriteClasses(modelSource.Classes, "Classes");
            storage.WriteEnumerations(modelSource.EnumManager.Enums, "Enumerations");
            storage.WritePropertyGroups(modelSource.ClassModelManager.PropertyGroups, "PropertyGroups");

            for (int i = 0; i < modelSource.Classes.Count; i++)
                modelSource.Classes[i].Changed = false;
            Changed = false;
            EnumChanged = false;
            ClassChanged = false;
            TakeSnapshot();
            return warnings;
        }

        /// <summary>
        /// True when both classes have the same definition: names, table, flags, parents and
        /// properties (see <see cref="CompareClassProperties"/>).
        /// </summary>
        public bool CompareClasses(AlfaClass aClass1, AlfaClass aClass2)
        {
            if (aClass1 == null || aClass2 == null)
                return ReferenceEquals(aClass1, aClass2);
            if (aClass1.Name != aClass2.Name
                || aClass1.TechName != aClass2.TechName
                || aClass1.DBTableName != aClass2.DBTableName
                || aClass1.CaptionRealValue != aClass2.CaptionRealValue
                || aClass1.CaptionPlural != aClass2.CaptionPlural
                || aClass1.Comment != aClass2.Comment
                || aClass1.Hint != aClass2.Hint
                || aClass1.IDPrefix != aClass2.IDPrefix
                || aClass1.RightsPath != aClass2.RightsPath
                || aClass1.AssemblyName != aClass2.AssemblyName
                || aClass1.AssemblyClass != aClass2.AssemblyClass
                || aClass1.HasTable != aClass2.HasTable
                || aClass1.Audit != aClass2.Audit
                || aClass1.HasMandates != aClass2.HasMandates
                || aClass1.EnableInstanceTranslation != aClass2.EnableInstanceTranslation)
            {
                return false;
            }
            if (!SameNames(aClass1.Parents, aClass2.Parents))
                return false;
            return CompareClassProperties(aClass1, aClass2);
        }

        /// <summary>
        /// True when both classes have the same properties, matched by guid: same name, technical
        /// name, type, size, persistence, static flag, back reference and target classes.
        /// </summary>
        public static bool CompareClassProperties(AlfaClass aClass1, AlfaClass aClass2)
        {
            if (aClass1 == null || aClass2 == null)
                return ReferenceEquals(aClass1, aClass2);
            AlfaPropertyArray props1 = aClass1.Properties;
            AlfaPropertyArray props2 = aClass2.Properties;
            if (props1.Count != props2.Count)
                return false;
            for (int i = 0; i < props1.Count; i++)
            {
                AlfaProperty p1 = props1[i];
                AlfaProperty p2 = aClass2.GetPropertyByGuid(p1.Guid);
                if (p2 == null)
                    return false;
                if (p1.Name != p2.Name
                    || p1.TechName != p2.TechName
                    || p1.Type != p2.Type
                    || p1.Size != p2.Size
                    || p1.IsPersistent != p2.IsPersistent
                    || p1.IsStatic != p2.IsStatic
                    || p1.BackReference != p2.BackReference)
                {
                    return false;
                }
                IEnumerable<string> types1 = p1.TypeInfo ?? new AlfaStrArray();
                IEnumerable<string> types2 = p2.TypeInfo ?? new AlfaStrArray();
                if (!types1.SequenceEqual(types2))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Records the relations of the model source by guid: for each reference or relation
        /// property (key "classGuid|propertyGuid") the guids of its target classes. Class names may
        /// change afterwards; <see cref="ApplyRelationInfoHash"/> writes the current names back.
        /// </summary>
        public Hashtable CreateRelationInfoHash(AlfaModelSource aMS)
        {
            Hashtable hash = new Hashtable();
            if (aMS == null)
                return hash;
            AlfaClassArray classes = aMS.Classes;
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaClass aClass = classes[i];
                AlfaPropertyArray props = aClass.Properties;
                for (int j = 0; j < props.Count; j++)
                {
                    AlfaProperty prop = props[j];
                    if (prop == null || !prop.IsReference() || prop.TypeInfo == null)
                        continue;
                    List<string> targets = new List<string>();
                    foreach (string className in prop.TypeInfo)
                    {
                        AlfaClass target = aMS.FindClassByName(className);
                        if (target != null && !string.IsNullOrEmpty(target.Guid))
                            targets.Add(target.Guid);
                    }
                    hash[aClass.Guid + "|" + prop.Guid] = targets;
                }
            }
            return hash;
        }

        /// <summary>
        /// Writes the relations recorded by <see cref="CreateRelationInfoHash"/> back into the
        /// classes of the model source: each recorded property gets the current names of its
        /// target classes. Classes, properties or targets that no longer exist are skipped.
        /// </summary>
        public void ApplyRelationInfoHash(Hashtable aHash)
        {
            if (aHash == null || modelSource == null)
                return;
            foreach (DictionaryEntry entry in aHash)
            {
                string[] key = ((string)entry.Key).Split('|');
                if (key.Length != 2)
                    continue;
                AlfaClass aClass = modelSource.FindClassByGuid(key[0]);
                AlfaProperty prop = aClass?.GetPropertyByGuid(key[1]);
                if (prop == null || prop.TypeInfo == null)
                    continue;
                AlfaStrArray names = new AlfaStrArray();
                foreach (string guid in (List<string>)entry.Value)
                {
                    AlfaClass target = modelSource.FindClassByGuid(guid);
                    if (target != null)
                        names.Add(target.Name);
                }
                if (names.Count == 0)
                    continue;
                prop.TypeInfo.Clear();
                foreach (string name in names)
                    prop.TypeInfo.Add(name);
            }
        }

        /// <summary>
        /// Renames the table of the class (and its audit table) in the database and gives the
        /// class the new table name.
        /// </summary>
        public void ChangeClassTechNameIntegrated(AlfaClass aClass, string aNewTableName)
        {
            if (aClass == null || string.IsNullOrEmpty(aNewTableName) || aClass.DBTableName == aNewTableName)
                return;
            string oldTable = aClass.DBTableName;
            string oldAuditTable = aClass.AuditTableName;
            aClass.DBTableName = aNewTableName;
            AlfaDatabase db = modelSource?.DB;
            if (db != null && aClass.HasTable)
            {
                db.RenameTable(oldTable, aClass.DBTableName);
                if (aClass.Audit && oldAuditTable != aClass.AuditTableName)
                    db.RenameTable(oldAuditTable, aClass.AuditTableName);
            }
            if (aClass.Guid != null && savedTableNames.ContainsKey(aClass.Guid))
                savedTableNames[aClass.Guid] = aClass.DBTableName;
            SetClassChanged(aClass);
        }

        /// <summary>
        /// Renames the column of the property in the class table and gives the property the new
        /// technical (field) name.
        /// </summary>
        public void ChangePropertyTechNameIntegrated(AlfaClass aClass, AlfaProperty aProp, string aNewFieldName)
        {
            if (aClass == null || aProp == null || string.IsNullOrEmpty(aNewFieldName))
                return;
            string oldField = aClass.DBFieldName(aProp);
            if (oldField == aNewFieldName)
                return;
            AlfaDatabase db = modelSource?.DB;
            if (db != null && aClass.HasTable && aProp.IsPersistent && !aProp.IsStatic)
                db.RenameColumn(aClass.DBTableName, oldField, aNewFieldName);
            aProp.TechName = aNewFieldName;
            SetClassChanged(aClass);
        }

        private IEnumerable<AlfaClass> GetDeletedClasses()
        {
            if (modelSource == null)
                yield break;
            // The class array is scanned, not the guid hash: a removed class may still stand in the hash.
            HashSet<string> current = new HashSet<string>();
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
            {
                if (!string.IsNullOrEmpty(classes[i].Guid))
                    current.Add(classes[i].Guid);
            }
            foreach (KeyValuePair<string, AlfaClass> saved in savedClasses)
            {
                if (!current.Contains(saved.Key))
                    yield return saved.Value;
            }
        }

        private void TakeSnapshot()
        {
            savedClasses.Clear();
            savedTableNames.Clear();
            savedEnums.Clear();
            changedClasses.Clear();
            if (modelSource == null)
                return;
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
            {
                AlfaClass aClass = classes[i];
                if (string.IsNullOrEmpty(aClass.Guid))
                    continue;
                savedClasses[aClass.Guid] = aClass;
                savedTableNames[aClass.Guid] = aClass.HasTable ? aClass.DBTableName : null;
            }
            AlfaEnumArray enums = modelSource.EnumManager.Enums;
            for (int i = 0; i < enums.Count; i++)
            {
                if (!string.IsNullOrEmpty(enums[i].Guid))
                    savedEnums[enums[i].Guid] = enums[i];
            }
        }

        private static void RunTableOperation(AlfaStrArray warnings, AlfaClass aClass, Action operation)
        {
            try
            {
                operation();
            }
            catch (Exception ex)
            {
                warnings.Add("Table of class '" + aClass.Name + "': " + ex.Message);
            }
        }

        private static bool SameNames(AlfaClassArray left, AlfaClassArray right)
        {
            int leftCount = left == null ? 0 : left.Count;
            int rightCount = right == null ? 0 : right.Count;
            if (leftCount != rightCount)
                return false;
            for (int i = 0; i < leftCount; i++)
            {
                if (left[i].Name != right[i].Name)
                    return false;
            }
            return true;
        }
    }
}
