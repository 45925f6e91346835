using System;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.ClassModelDefs
{
    /// <summary>
    /// The editing operations of the class model that the meta-model design manager and the
    /// design scripts call: classes (create, copy, rename, delete, parents, properties, keys),
    /// enums and property groups, and the exchange of whole class models.
    /// </summary>
    public partial class AlfaClassModelDesignManager
    {
        /// <summary>Set when a property group was added, changed or deleted.</summary>
        public bool PropertyGroupChanged { get; set; }

        /// <summary>
        /// Creates a class without parents named <paramref name="aClassName"/>, with a new guid and
        /// a table, adds it to the model source and flags it changed. Throws an
        /// <see cref="AlfaException"/> when the name is taken.
        /// </summary>
        public AlfaClass CreateRootClass(string aClassName)
        {
            if (modelSource == null)
                throw new AlfaException("No model source to create the class '" + aClassName + "' in.");
            if (string.IsNullOrEmpty(aClassName))
                throw new AlfaException("A class needs a name.");
            if (modelSource.FindClassByName(aClassName) != null)
                throw new AlfaException("The class '" + aClassName + "' exists already.");

            int id = 0;
            AlfaClassArray classes = modelSource.Classes;
            for (int i = 0; i < classes.Count; i++)
                id = Math.Max(id, classes[i].Id);

            AlfaClass aClass = new AlfaClass(aClassName, id + 1);
            aClass.Guid = AlfaGuid.New();
            aClass.HasTable = true;
            classes.Add(aClass);
            modelSource.SourceManager.AddClassInHash(aClass);
            aClass.RescanProperties(false);
            ClassChanged = true;
            SetClassChanged(aClass);
            return aClass;
        }

        /// <summary>
        /// Removes the class named <paramref name="aClassName"/> from the model source and from its
        /// parents' children; its children lose it as parent. Throws when there is no such class.
        /// </summary>
        public void DeleteClass(string aClassName)
        {
            AlfaClass aClass = modelSource?.FindClassByName(aClassName);
            if (aClass == null)
                throw new AlfaException("The class '" + aClassName + "' has not been found.");

            for (int i = 0; i < aClass.Parents.Count; i++)
                aClass.Parents[i].Children.Remove(aClass);
            AlfaClassArray children = new AlfaClassArray();
            children.AddRange(aClass.Children);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Parents.Remove(aClass);
                children[i].RescanProperties(true);
                SetClassChanged(children[i]);
            }
            modelSource.Classes.Remove(aClass);
            modelSource.SourceManager.RemoveClassFromHash(aClass);
            changedClasses.Remove(aClass);
            ClassChanged = true;
        }

        /// <summary>
        /// Copies the definition of <paramref name="aSrcClass"/> (a class of another model source)
        /// onto the class of the same name of this model source, with its keys, audit keys, local
        /// settings and operations; the parents are linked by name to the classes of this model
        /// source. Returns the class; throws when this model source has no class of that name.
        /// </summary>
        public AlfaClass CopyClass(AlfaClass aSrcClass)
        {
            AlfaClass aClass = modelSource?.FindClassByName(aSrcClass.Name);
            if (aClass == null)
                throw new AlfaException("The class '" + aSrcClass.Name + "' has not been found.");

            int id = aClass.Id;
            aClass.Set(aSrcClass);
            if (id != 0)
                aClass.Id = id;
            aClass.Keys = new AlfaClassKeyArray();
            aClass.Keys.AddRange(aSrcClass.Keys);
            aClass.AuditKeys = new AlfaAuditKeyArray();
            aClass.AuditKeys.AddRange(aSrcClass.AuditKeys);
            aClass.PropertyLocalSettings = aSrcClass.PropertyLocalSettings;
            aClass.Operations = aSrcClass.Operations;

            string parentNames = aSrcClass.ParentNames;
            for (int i = 0; i < aClass.Parents.Count; i++)
                aClass.Parents[i].Children.Remove(aClass);
            aClass.Parents.Clear();
            AddParents(aClass, parentNames);
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
            return aClass;
        }

        /// <summary>
        /// Links the class to the parents named in the comma-separated list; names of unknown classes
        /// are skipped.
        /// </summary>
        public void AddParents(AlfaClass aClass, string aParents)
        {
            AlfaStrArray names = new AlfaStrArray(aParents ?? "", new char[] { ',', ' ' });
            for (int i = 0; i < names.Count; i++)
            {
                AlfaClass parent = modelSource.FindClassByName(names[i]);
                if (parent != null && parent != aClass)
                    aClass.AddParent(parent);
            }
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
        }

        /// <summary>Unlinks the class from the parents named in the comma-separated list.</summary>
        public void RemoveParents(AlfaClass aClass, string aParents)
        {
            AlfaStrArray names = new AlfaStrArray(aParents ?? "", new char[] { ',', ' ' });
            for (int i = 0; i < names.Count; i++)
            {
                for (int j = aClass.Parents.Count - 1; j >= 0; j--)
                {
                    AlfaClass parent = aClass.Parents[j];
                    if (string.Equals(parent.Name, names[i], StringComparison.OrdinalIgnoreCase))
                    {
                        aClass.Parents.RemoveAt(j);
                        parent.Children.Remove(aClass);
                    }
                }
            }
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
        }

        /// <summary>Unlinks the class from all its parents.</summary>
        public void MakeClassAsRoot(AlfaClass aClass)
        {
            RemoveParents(aClass, aClass.ParentNames);
        }

        /// <summary>
        /// Renames an own property of the class; throws when the class has no such own property or
        /// the new name is taken.
        /// </summary>
        public void RenameProperty(AlfaClass aClass, string anOldName, string aNewName)
        {
            if (aClass == null)
                throw new AlfaException("No class to rename the property '" + anOldName + "' in.");
            AlfaProperty prop = aClass.Properties.Find(anOldName);
            if (prop == null)
                throw new AlfaException("Property does not exist " + aClass.Name + ":" + anOldName);
            if (aClass.GlobalProperties.Find(aNewName) != null)
                throw new AlfaException("The property '" + aNewName + "' exists already in the class '" + aClass.Name + "'.");
            prop.Name = aNewName;
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
        }

        /// <summary>
        /// Adds the properties to the class as its own: an own property of the same name is replaced,
        /// an inherited one is overridden. Null entries are skipped.
        /// </summary>
        public void AddOverrideClassProperties(AlfaClass aClass, AlfaPropertyArray aProps)
        {
            for (int i = 0; i < aProps.Count; i++)
            {
                AlfaProperty prop = aProps[i];
                if (prop == null)
                    continue;
                int index = aClass.Properties.FindIndex(p => string.Equals(p.Name, prop.Name, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    aClass.Properties[index] = prop;
                else
                    aClass.AddProperty(prop);
            }
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
        }

        /// <summary>Removes the own properties named in the comma-separated list from the class.</summary>
        public void DeleteClassProperties(AlfaClass aClass, string aPropNames)
        {
            AlfaStrArray names = new AlfaStrArray(aPropNames ?? "", ',');
            for (int i = 0; i < names.Count; i++)
            {
                AlfaProperty prop = aClass.Properties.Find(names[i].Trim());
                if (prop != null)
                    aClass.Properties.Remove(prop);
            }
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
        }

        /// <summary>
        /// Takes a class whose name was changed on the object: the model source finds it under the
        /// new name, and it is saved with the next save.
        /// </summary>
        public void RenameClass(AlfaClass aClass)
        {
            modelSource.SourceManager.RebuildClassesHash();
            SetClassChanged(aClass);
            ClassChanged = true;
        }

        /// <summary>Takes a class whose definition was changed: its properties are rebuilt and it is saved with the next save.</summary>
        public void UpdateClass(AlfaClass aClass)
        {
            aClass.RescanProperties(true);
            SetClassChanged(aClass);
            ClassChanged = true;
        }

        /// <summary>Throws an <see cref="AlfaException"/> when the name is empty or another enum has it.</summary>
        public void CheckEnumName(string aName)
        {
            if (string.IsNullOrWhiteSpace(aName))
                throw new AlfaException(Tr.Translate("An enumeration needs a name."));
            if (modelSource.EnumManager.FindEnum(aName) != null)
                throw new AlfaException(string.Format(Tr.Translate("The enum name {0} is already used."), aName));
        }

        /// <summary>Throws an <see cref="AlfaException"/> when the name is empty or another property group has it.</summary>
        public void CheckPropGroupName(string aName)
        {
            if (string.IsNullOrWhiteSpace(aName))
                throw new AlfaException(Tr.Translate("A property group needs a name."));
            if (modelSource.ClassModelManager.PropertyGroupExists(aName))
                throw new AlfaException(string.Format(Tr.Translate("The property group name {0} is already used."), aName));
        }

        /// <summary>Adds the enum to the model source (its name must be new).</summary>
        public void AddEnum(AlfaEnum anEnum)
        {
            modelSource.EnumManager.AddEnum(anEnum);
            EnumChanged = true;
        }

        /// <summary>Deletes the enum of that name from the model source (it must exist).</summary>
        public void DeleteEnum(string anEnumName)
        {
            modelSource.EnumManager.DeleteEnum(anEnumName);
            EnumChanged = true;
        }

        /// <summary>Adds the property group to the model source (its name must be new).</summary>
        public void AddPropertyGroup(AlfaPropertyGroup aGroup)
        {
            modelSource.ClassModelManager.AddPropertyGroup(aGroup);
            PropertyGroupChanged = true;
        }

        /// <summary>Deletes the property group of that name from the model source (it must exist).</summary>
        public void DeletePropertyGroup(string aName)
        {
            modelSource.ClassModelManager.DeletePropertyGroup(aName);
            PropertyGroupChanged = true;
        }

        /// <summary>Creates a new key of the class, with a name unique in the class, and adds it.</summary>
        public AlfaClassKey CreateClassKey(AlfaClass aClass)
        {
            AlfaClassKey key = new AlfaClassKey();
            key.Name = UniqueKeyName(aClass.Keys, "Key");
            aClass.Keys.Add(key);
            SetClassChanged(aClass);
            return key;
        }

        /// <summary>Creates a new audit-table key of the class, with a name unique in the class, and adds it.</summary>
        public AlfaAuditKey CreateAuditKey(AlfaClass aClass)
        {
            AlfaAuditKey key = new AlfaAuditKey();
            List<AlfaClassKey> keys = new List<AlfaClassKey>(aClass.AuditKeys);
            key.Name = UniqueKeyName(keys, "AuditKey");
            aClass.AuditKeys.Add(key);
            SetClassChanged(aClass);
            return key;
        }

        private static string UniqueKeyName(List<AlfaClassKey> keys, string aPrefix)
        {
            for (int n = keys.Count + 1; ; n++)
            {
                string name = aPrefix + n;
                if (!keys.Exists(k => string.Equals(k.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return name;
            }
        }

        /// <summary>
        /// Replaces the class model of the model source (classes, enums and property groups) with
        /// that of <paramref name="aNewMS"/>; the classes are then linked and rebuilt.
        /// </summary>
        public void SubstituteMetaModel(AlfaModelSource aNewMS)
        {
            modelSource.Classes.Clear();
            modelSource.Classes.AddRange(aNewMS.Classes);
            modelSource.EnumManager.Enums.Clear();
            modelSource.EnumManager.Enums.AddRange(aNewMS.EnumManager.Enums);
            modelSource.ClassModelManager.PropertyGroups.Clear();
            modelSource.ClassModelManager.PropertyGroups.AddRange(aNewMS.ClassModelManager.PropertyGroups);
            modelSource.SourceManager.RebuildClassesHash();
            for (int i = 0; i < modelSource.Classes.Count; i++)
                SetClassChanged(modelSource.Classes[i]);
            Changed = true;
            ClassChanged = true;
            EnumChanged = true;
            PropertyGroupChanged = true;
        }

        /// <summary>
        /// Removes the configuration's own definitions (the private classes, enums and property
        /// groups) from the class model, so that merging <paramref name="aConfigMS"/> brings back
        /// only those it still holds.
        /// </summary>
        public void RemoveConfiguration(AlfaModelSource aConfigMS)
        {
            AlfaClassArray classes = modelSource.Classes;
            for (int i = classes.Count - 1; i >= 0; i--)
            {
                if (classes[i].IsPrivate())
                    DeleteClass(classes[i].Name);
            }
            AlfaEnumArray enums = modelSource.EnumManager.Enums;
            for (int i = enums.Count - 1; i >= 0; i--)
            {
                if (enums[i].IsPrivate())
                {
                    enums.RemoveAt(i);
                    EnumChanged = true;
                }
            }
            if (modelSource.ClassModelManager.PropertyGroups.RemoveAll(g => g.IsPrivate()) > 0)
                PropertyGroupChanged = true;
        }

        /// <summary>
        /// Merges the class model of <paramref name="aConfigMS"/> into this one: a class or enum
        /// that is missing is added, one that stands here and is not private here is replaced by the
        /// configuration's definition; the property groups are merged by name.
        /// </summary>
        public void MergeMetaModel(AlfaModelSource aConfigMS)
        {
            AlfaClassArray srcClasses = aConfigMS.Classes;
            // the classes first, so that the parents are there when the definitions are copied
            for (int i = 0; i < srcClasses.Count; i++)
            {
                if (modelSource.FindClassByName(srcClasses[i].Name) == null)
                    CreateRootClass(srcClasses[i].Name);
            }
            for (int i = 0; i < srcClasses.Count; i++)
            {
                AlfaClass stndClass = modelSource.FindClassByName(srcClasses[i].Name);
                if (!stndClass.IsPrivate())
                    CopyClass(srcClasses[i]);
            }

            AlfaEnumArray srcEnums = aConfigMS.EnumManager.Enums;
            for (int i = 0; i < srcEnums.Count; i++)
            {
                AlfaEnum stndEnum = modelSource.EnumManager.FindEnum(srcEnums[i].Name);
                if (stndEnum != null)
                {
                    if (stndEnum.IsPrivate())
                        continue;
                    DeleteEnum(stndEnum.Name);
                }
                AddEnum(srcEnums[i]);
            }

            if (modelSource.ClassModelManager.MergeContent(aConfigMS.ClassModelManager.PropertyGroups, false))
                PropertyGroupChanged = true;
        }
    }
}
