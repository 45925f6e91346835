/*
 * Collects the pending changes of a designed model into an update object, carries that update
 * through XML, and applies it to another model: first to its database, then to its in-memory
 * definitions. Create copies changed classes with their parents, changed enums and changed
 * definition objects into this object's own model. It also records the guids of deleted classes
 * and enums, the references of removed objects, and a map from "container_name" keys to
 * references. WriteXml and ReadXml carry all of this in UpdateInfo and NameRefs elements.
 * UpdateDatabase runs the class, enum and object steps in one transaction and merges into the
 * target model only when all three finish, while SynchronizeUpdate checks the update against a
 * target model and throws once with every conflict found.
 */
using System;
using System.Collections;
using System.Text;

using QuanoLix;
using AlfaCore.ClassModelDefs;
using AlfaCore.DataWorkbench;

namespace AlfaCore {
    /// <summary>
    /// The update lives in two places: the classes, enums and containers reached through this.ms
    /// and the inherited managers, and the side lists and nameRefHash below. Every apply step reads
    /// that shared state, so Create or ReadXml has to fill it before UpdateDatabase,
    /// UpdateModelSource or SynchronizeUpdate is called.
    /// </summary>
    public class RemoteMetaModelUpdate : AlfaMetaModel {

        #region Properties

        /// <summary>
        /// When true, WriteUpdateInfo leaves out the DeletedRefs attribute, so a written update
        /// carries class and enum deletions but no deleted object references.
        /// </summary>
        protected bool bOnlyClassModel;
        /// <summary>
        /// When true, UpdateDefObjects adds no incoming object whose CachedDef is false, and
        /// afterwards removes every target object whose CachedDef is false.
        /// </summary>
        protected bool bCheckCachedDef;

        /// <summary>
        /// Guid strings of deleted classes. Create and ReadUpdateInfo replace this list,
        /// SynchronizeUpdate trims it, and UpdateDBClasses and UpdateClasses act on it.
        /// </summary>
        protected AlfaStrArray deletedClasses = new AlfaStrArray();
        /// <summary>
        /// References of removed definition objects, gathered from the view, workflow, report and
        /// publication managers. UpdateDBDefObjects deletes their database rows and
        /// UpdateDefObjects drops them from the target containers.
        /// </summary>
        protected AlfaRefArray deletedRefs = new AlfaRefArray();
        protected AlfaStrArray deletedEnums = new AlfaStrArray();
        /// <summary>
        /// Guids of the classes whose Changed flag was set when Create ran. Changed flags are not
        /// read back from XML, so SetClassChanged uses this list to set them again after reading.
        /// </summary>
        protected AlfaStrArray changedClasses = new AlfaStrArray();

        /// <summary>
        /// Maps keys built by GetHashKeyName ("group_name") to AlfaReference values. It is written
        /// as NameRefs and read back, then SetHashReferences uses it to give each read object its
        /// database reference again.
        /// </summary>
        protected Hashtable nameRefHash = new Hashtable();
        /// <summary>
        /// Maps a container key such as "Reports" to the type string that SaveIntoInstance and
        /// CreateObjectInstance switch on. It is filled only at the start of UpdateDatabase, so
        /// GetDefType finds nothing before that call.
        /// </summary>
        protected Hashtable defTypeHash = new Hashtable();

        /// <summary>
        /// this.ms receives a new AlfaModelSource and the report manager is bound to it. Create
        /// fills both with the update, and ReadXml fills them from XML.
        /// </summary>
        public RemoteMetaModelUpdate() {
            this.ms = new AlfaModelSource(true);
            this.reportManager = new AlfaReportManager(this.ms);
        }

        public bool OnlyClassModel {
            get { return bOnlyClassModel; }
            set { bOnlyClassModel = value; }
        }

        public bool CheckCachedDef {
            get { return bCheckCachedDef; }
            set { bCheckCachedDef = value; }
        }
        public AlfaStrArray DeletedClasses {
            get { return deletedClasses; }
        }
        public AlfaStrArray DeletedEnums {
            get { return deletedEnums; }
        }
        public AlfaRefArray DeletedRefs {
            get { return deletedRefs; }
        }
        public AlfaStrArray ChangedClasses {
            get { return this.changedClasses; }
        }
        #endregion

        /// <summary>
        /// Returns the container collection of the given model source with four more keyed entries.
        /// The key names matter: they are the first part of every "group_name" hash key and the
        /// keys of defTypeHash. Because both overloads use the same keys, a container here can be
        /// matched by name with the same container in another model.
        /// </summary>
        public AlfaNameObjectCollection GetAllContainers(AlfaModelSource aMS) {
            AlfaNameObjectCollection aHash = aMS.ViewManager.GetAllContainers();
            aHash.Add("WorkflowTemplates", aMS.WorkflowManager.DesignTimeTemplates);
            aHash.Add("Reports", aMS.ReportManager.Reports);
            aHash.Add("ReportFolders", aMS.ReportManager.ReportFolders);
            aHash.Add("Publications", aMS.PublicationManager.Publications);
            return aHash;
        }

        /// <summary>
        /// Gives this object's own containers the same keys as the other overload, so Create,
        /// UpdateDBDefObjects and UpdateDefObjects can pair each of them by key with a container of
        /// another model.
        /// </summary>
        public override AlfaNameObjectCollection GetAllContainers() {
            AlfaNameObjectCollection aHash = this.ms.ViewManager.GetAllContainers();
            aHash.Add("WorkflowTemplates", this.WorkflowManager.DesignTimeTemplates);
            aHash.Add("Reports", this.reportManager.Reports);
            aHash.Add("ReportFolders", this.reportManager.ReportFolders);
            aHash.Add("Publications", this.publicationManager.Publications);
            return aHash;
        }

        /// <summary>
        /// Copies every pending change from the design manager's model source into this object and
        /// returns whether there was any change. Each deleted class, enum or object reference, each
        /// changed class, each changed enum and each changed definition object adds one to
        /// changedCount. For example, one deleted class plus two changed reports gives 3, so the
        /// name map is built and the result is true. With nothing changed the result is false and
        /// nameRefHash keeps its earlier content.
        /// </summary>
        public bool Create(AlfaClassModelDesignManager mmManager) {
            AlfaModelSource refMS = mmManager.ModelSource;
            int changedCount = 0;

            // These assignments replace the lists rather than appending to them, so running Create
            // again discards the deletions recorded by an earlier run.
            this.deletedClasses = mmManager.GetDeletedClassesGuid();
            this.deletedEnums = mmManager.GetDeletedEnumsGuid();
            changedCount += this.deletedClasses.Count;
            changedCount += this.deletedEnums.Count;

            // Records the guids already copied during this call, so a parent shared by several
            // changed classes is added to this.ms only once.
            Hashtable classHash = new Hashtable();
            for (int i = 0; i < refMS.Classes.Count; i++) {
                AlfaClass refClass = refMS.Classes[i];
                // Only the changed class's guid goes into changedClasses. Its parents are copied
                // too, so the update contains a complete hierarchy, but they are not marked as
                // changed.
                if (refClass.Changed) {
                    this.changedClasses.Add(refClass.Guid);
                    AddUpdateClass(refClass, classHash);
                    changedCount++;
                }
            }
            for (int i = 0; i < refMS.EnumManager.Enums.Count; i++) {
                AlfaEnum refEnum = refMS.EnumManager.Enums[i];
                if (refEnum.Changed) {
                    // Changed enums are added as they are, with no parent handling and no
                    // duplicate check.
                    this.ms.EnumManager.Enums.Add(refEnum);
                    changedCount++;
                }
            }

            // The removed-object lists of all four managers are merged into one list, which is the
            // form DeletedRefs takes in XML.
            this.deletedRefs = new AlfaRefArray(refMS.ViewManager.RemovedObjects);
            this.deletedRefs.Add(refMS.WorkflowManager.RemovedObjects);
            this.deletedRefs.Add(refMS.ReportManager.RemovedObjects);
            this.deletedRefs.Add(refMS.PublicationManager.RemovedObjects);
            changedCount += this.deletedRefs.Count;

            AlfaNameObjectCollection refContainers = GetAllContainers(refMS);
            AlfaNameObjectCollection containers = GetAllContainers();

            // Walks the source containers by key. Each changed definition object is appended to
            // the container with the same key here. A source container with no matching key is
            // skipped, and any element that is not IDefAttributes is ignored.
            for (int j = 0; j < refContainers.Count; j++) {
                IList refArray = (IList)refContainers[j];
                String containerName = refContainers.GetKey(j);
                IList array = (IList)containers[containerName];
                if (array != null) {
                    for (int i = 0; i < refArray.Count; i++) {
                        if (refArray[i] is IDefAttributes defObj) {
                            if (defObj.Changed) {
                                array.Add(defObj);
                                changedCount++;
                            }
                        }
                    }
                }
            }
            // Only objects that already carry a reference get an entry in the name map. Objects
            // with an empty reference do not, so after a round trip through XML they still have no
            // reference.
            if (changedCount > 0) {
                FillNameRefHash();
            }
            return changedCount > 0;
        }

        /// <summary>
        /// Walks the array that GetAllParents fills for the class and adds each class in it to
        /// this.ms, unless classHash already holds its guid. The guid is stored in classHash as
        /// soon as the class is added, which also removes duplicates within a single hierarchy.
        /// </summary>
        private void AddUpdateClass(AlfaClass aClass, Hashtable classHash) {
            AlfaClassArray aParentArray = new AlfaClassArray();
            aClass.GetAllParents(aParentArray);
            for (int i = 0; i < aParentArray.Count; i++) {
                AlfaClass anAlfaClass = aParentArray[i];
                if (classHash[anAlfaClass.Guid] == null) {
                    this.ms.Classes.Add(anAlfaClass);
                    classHash[anAlfaClass.Guid] = anAlfaClass;
                }
            }
        }

        /// <summary>
        /// The base writer always gets an empty path, whatever aPath is. The UpdateInfo and
        /// NameRefs elements follow the base content, and ReadElement recognises them when the XML
        /// is read back.
        /// </summary>
        public override void WriteXml(AlfaXmlWriter xmlWriter, AlfaMetaModelInfo anInfo, String aPath = "") {
            base.WriteXml(xmlWriter, anInfo, "");
            WriteUpdateInfo(xmlWriter);
            WriteNameRefHash(xmlWriter);
        }

        /// <summary>
        /// Both steps after the base read depend on state that the base read leaves behind.
        /// SetHashReferences needs nameRefHash and the containers filled, and SetClassChanged needs
        /// changedClasses and this.ms.Classes. Calling them earlier would leave objects without
        /// references and classes without their Changed flag.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader) {
            base.ReadXml(reader);
            SetHashReferences();
            SetClassChanged();
        }

        /// <summary>
        /// The base reader goes first. Only when it returns null, meaning the element is not a
        /// definition object, are the two extra element names checked. Both return null because
        /// they only fill this object's lists and maps and produce no object.
        /// </summary>
        protected override IDefAttributes ReadElement(System.Xml.XmlReader reader) {
            IDefAttributes def = base.ReadElement(reader);
            if (def != null) {
                return def;
            }
            if (reader.Name == "UpdateInfo") {
                ReadUpdateInfo(reader);
                return null;
            }
            if (reader.Name == "NameRefs") {
                ReadNameRefHash(reader);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Writes one NameRef child with Ref and Name attributes for each map entry. The NameRefs
        /// element is written even when the map is empty, and the entries come out in Hashtable
        /// enumeration order, which is not defined.
        /// </summary>
        private void WriteNameRefHash(AlfaXmlWriter writer) {
            writer.WriteStartElement("NameRefs");
            IDictionaryEnumerator enumerator = this.nameRefHash.GetEnumerator();
            while (enumerator.MoveNext()) {
                string name = (string)enumerator.Key;
                AlfaReference reference = (AlfaReference)enumerator.Value;
                writer.WriteStartElement("NameRef");
                writer.WriteAttributeString("Ref", reference.ToRefString());
                writer.WriteAttributeString("Name", name);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// XML attributes must follow their start element directly, so the flag starts UpdateInfo
        /// just before the first non-empty list and never a second time. For example, with no
        /// deleted classes and two changed guids, a single UpdateInfo is written with only
        /// ChangedClasses. When all lists are empty, no element is written at all.
        /// </summary>
        private void WriteUpdateInfo(AlfaXmlWriter writer) {
            bool bStartElement = false;
            if (this.deletedClasses.Count > 0) {
                if (!bStartElement) {
                    writer.WriteStartElement("UpdateInfo");
                    bStartElement = true;
                }
                writer.WriteAttributeString("DeletedClasses", this.deletedClasses.ToCommaString());
            }
            if (this.changedClasses.Count > 0) {
                if (!bStartElement) {
                    writer.WriteStartElement("UpdateInfo");
                    bStartElement = true;
                }
                writer.WriteAttributeString("ChangedClasses", this.changedClasses.ToCommaString());
            }
            if (this.deletedEnums.Count > 0) {
                if (!bStartElement) {
                    writer.WriteStartElement("UpdateInfo");
                    bStartElement = true;
                }
                writer.WriteAttributeString("DeletedEnums", this.deletedEnums.ToCommaString());
            }
            // With OnlyClassModel set, deleted object references are not written even when the
            // list has entries.
            if (!this.bOnlyClassModel && this.deletedRefs.Count > 0) {
                if (!bStartElement) {
                    writer.WriteStartElement("UpdateInfo");
                    bStartElement = true;
                }
                writer.WriteAttributeString("DeletedRefs", this.deletedRefs.ToCommaString());
            }
            if (bStartElement) {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Each known attribute replaces its list with the comma-split value. An attribute that is
        /// absent leaves the list as it was, and unknown attribute names are ignored.
        /// </summary>
        private void ReadUpdateInfo(System.Xml.XmlReader reader) {
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "DeletedRefs") {
                    AlfaStrArray refStrArray = new AlfaStrArray(reader.Value, ',');
                    this.deletedRefs = new AlfaRefArray(refStrArray);
                    continue;
                }
                if (reader.Name == "DeletedClasses") {
                    this.deletedClasses = new AlfaStrArray(reader.Value, ',');
                    continue;
                }
                if (reader.Name == "DeletedEnums") {
                    this.deletedEnums = new AlfaStrArray(reader.Value, ',');
                    continue;
                }
                if (reader.Name == "ChangedClasses") {
                    this.changedClasses = new AlfaStrArray(reader.Value, ',');
                    continue;
                }
            }
            // MoveToElement brings the reader back from the last attribute to the element, which
            // IsEmptyElement needs. A non-empty UpdateInfo is then read up to its first end tag,
            // so the outer reader continues after this element.
            reader.MoveToElement();
            if (!reader.IsEmptyElement) {
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the NameRef children one by one and ignores any other element. ReadNameRef
        /// consumes the end tag of each non-empty NameRef, so the first end tag this loop sees
        /// belongs to NameRefs itself, and returning there leaves the reader after the element.
        /// </summary>
        private void ReadNameRefHash(System.Xml.XmlReader reader) {
            if (!reader.IsEmptyElement) {
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case System.Xml.XmlNodeType.Element:
                            if (reader.Name == "NameRef") {
                                ReadNameRef(reader);
                            }
                            break;
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the Ref and Name attributes. If a Ref string cannot be parsed, the exception is
        /// logged and the reference stays Empty, so that entry is dropped and the rest of the list
        /// is still read.
        /// </summary>
        private void ReadNameRef(System.Xml.XmlReader reader) {
            AlfaReference reference = AlfaReference.Empty;
            string name = "";
            for (int i = 0; i < reader.AttributeCount; i++) {
                reader.MoveToAttribute(i);
                if (reader.Name == "Ref") {
                    try {
                        reference = new AlfaReference(reader.Value);
                    }
                    catch (Exception ex) {
                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                    }
                    continue;
                }
                if (reader.Name == "Name") {
                    name = reader.Value;
                    continue;
                }
            }
            reader.MoveToElement();
            // Entries without a usable reference are not stored. If two entries share a name, the
            // later one replaces the earlier.
            if (!reference.IsEmpty) {
                this.nameRefHash[name] = reference;
            }
            // A non-empty NameRef is read up to its own end tag, so ReadNameRefHash does not
            // mistake that tag for the end of NameRefs.
            if (!reader.IsEmptyElement) {
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case System.Xml.XmlNodeType.EndElement:
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Changed flag again for each guid in changedClasses that is found in this.ms. A
        /// guid with no matching class is skipped.
        /// </summary>
        private void SetClassChanged() {
            for (int i = 0; i < this.changedClasses.Count; i++) {
                string guid = (string)this.changedClasses[i];
                AlfaClass aClass = this.ms.FindClassByGuid(guid);
                if (aClass != null) {
                    aClass.Changed = true;
                }
            }
        }

        /// <summary>
        /// Builds a "group_name" to object map of the containers just read and gives each object
        /// the reference stored under the same key. With no stored entries it returns at once. For
        /// example, a report named "Sales" has the key "Reports_Sales" and gets whatever reference
        /// is stored under that key.
        /// </summary>
        private void SetHashReferences() {
            if (this.nameRefHash.Count == 0) {
                return;
            }
            AlfaNameObjectCollection vmHash = GetAllContainers();
            IDictionaryEnumerator enumerator = CreateNameObjectHash(vmHash).GetEnumerator();
            while (enumerator.MoveNext()) {
                string name = (string)enumerator.Key;
                object obj = enumerator.Value;
                AlfaReference reference = (AlfaReference)this.nameRefHash[name];
                // Objects with no entry in nameRefHash keep the reference they already had.
                if (reference != null && obj is IDefAttributes) {
                    ((IDefAttributes)obj).Reference = (AlfaReference)this.nameRefHash[name];
                }
            }
        }

        /// <summary>
        /// Replaces the name map with a fresh one built from this object's current containers.
        /// Create calls it, and UpdateDBDefObjects calls it again after inserts so that newly
        /// assigned references are included.
        /// </summary>
        public void FillNameRefHash() {
            AlfaNameObjectCollection vmHash = GetAllContainers();
            this.nameRefHash = CreateNameRefHash(vmHash);
        }

        /// <summary>
        /// Key is GetHashKeyName(container key, object name), value is the object's reference.
        /// Objects with an empty reference are left out. If a container holds two objects with the
        /// same name, the later one wins.
        /// </summary>
        public Hashtable CreateNameRefHash(AlfaNameObjectCollection vmArrays) {
            Hashtable hashtable = new Hashtable();
            // Iterate around the different arrays containing various 
            // types of object.
            for (int i = 0; i < vmArrays.Count; i++) {
                // Every container is cast to AlfaObjectArray, so this method expects every value
                // of the collection to be of that type.
                AlfaObjectArray array = (AlfaObjectArray)vmArrays[i];
                string groupName = vmArrays.GetKey(i);
                // Iterate through all the objects found in one of the arrays.
                for (int j = 0; j < array.Count; j++) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes o = (IDefAttributes)array[j];
                        if (!o.Reference.IsEmpty) {
                            string name = GetHashKeyName(groupName, o.Name);
                            hashtable[name] = o.Reference;
                        }
                    }
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Same key scheme as CreateNameRefHash, but the values are the objects themselves and
        /// objects with empty references are included. Callers use this map to find an object by
        /// container and name when its reference is missing or unknown.
        /// </summary>
        public Hashtable CreateNameObjectHash(AlfaNameObjectCollection vmArrays) {
            Hashtable hashtable = new Hashtable();
            // Iterate around the different arrays containing various 
            // types of object.
            for (int i = 0; i < vmArrays.Count; i++) {
                AlfaObjectArray array = (AlfaObjectArray)vmArrays[i];
                string groupName = vmArrays.GetKey(i);
                // Iterate through all the objects found in one of the arrays.
                for (int j = 0; j < array.Count; j++) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes o = (IDefAttributes)array[j];
                        string name = GetHashKeyName(groupName, o.Name);
                        hashtable[name] = o;
                    }
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Keys are the AlfaReference values themselves, so callers look objects up by reference,
        /// whatever their name. Objects with an empty reference are left out, which keeps unsaved
        /// objects from matching each other.
        /// </summary>
        public Hashtable CreateRefObjectHash(AlfaNameObjectCollection vmArrays) {
            Hashtable hashtable = new Hashtable();
            // Iterate around the different arrays containing various 
            // types of object.
            for (int i = 0; i < vmArrays.Count; i++) {
                AlfaObjectArray array = (AlfaObjectArray)vmArrays[i];
                string groupName = vmArrays.GetKey(i);
                // Iterate through all the objects found in one of the arrays.
                for (int j = 0; j < array.Count; j++) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes o = (IDefAttributes)array[j];
                        if (!o.Reference.IsEmpty) {
                            hashtable[o.Reference] = o;
                        }
                    }
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Takes the part of a hash key before the first underscore and looks it up in defTypeHash.
        /// For example, "Reports_Sales" gives "Reports" and then "Report". A key with no
        /// underscore, one that starts with an underscore, or a prefix not in the table gives the
        /// fallback string, which sends the object down the default branch of SaveIntoInstance and
        /// CreateObjectInstance.
        /// </summary>
        private String GetDefType(string aName) {
            String defType = "Uknown";
            int index = aName.IndexOf('_');
            if (index > 0) {
                String type = aName.Substring(0, index);
                if (this.defTypeHash[type] != null) {
                    defType = (string)this.defTypeHash[type];
                }
            }
            return defType;
        }

        /// <summary>
        /// Joins a container key and an object name with an underscore. GetDefType depends on this
        /// layout when it splits a key.
        /// </summary>
        private String GetHashKeyName(string aGroupName, string aName) {
            return aGroupName + "_" + aName;
        }

        /// <summary>
        /// Starts from the view manager's type table and adds the four containers that
        /// GetAllContainers appends, so every container key can be mapped to a type string.
        /// Hashtable.Add throws if the view manager's table already has one of these keys.
        /// </summary>
        private Hashtable CreateDefTypeHash() {
            Hashtable typeHash = AlfaViewManager.CreateVMTypeHash();
            typeHash.Add("WorkflowTemplates", "WorkflowTemplate");
            typeHash.Add("Reports", "Report");
            typeHash.Add("ReportFolders", "ReportFolder");
            typeHash.Add("Publications", "Publication");

            return typeHash;
        }

        /// <summary>
        /// Writes the update into the target database inside one transaction, in this order:
        /// classes, then enums, then definition objects. Auditing is switched off for the writes
        /// and switched back on in the finally block even if a step throws. EndTransaction receives
        /// whether all three steps finished. The in-memory target is merged only in that case, so a
        /// failed step leaves targetMS unchanged, and the exception still propagates after the
        /// finally block.
        /// </summary>
        public void UpdateDatabase(AlfaModelSource targetMS) {
            // Must be built before UpdateDBDefObjects, because GetDefType reads this table.
            this.defTypeHash = CreateDefTypeHash();
            bool bEnableAudit = false;

            if (targetMS.IsAuditActive) {
                targetMS.EnableAudit(false);
                bEnableAudit = true;
            }

            AlfaDatabase db = targetMS.DB;
            db.StartTransaction();
            bool bCompleted = false;

            try {
                UpdateDBClasses(targetMS);
                UpdateDBEnums(targetMS);
                UpdateDBDefObjects(targetMS);
                bCompleted = true;
            }
            finally {
                db.EndTransaction(bCompleted);
                if (bEnableAudit) {
                    targetMS.EnableAudit(true);
                }
                if (bCompleted) {
                    UpdateModelSource(targetMS);
                }
            }
        }

        /// <summary>
        /// Applies the class changes to the database through a deep copy of the target model source
        /// that shares the target's database. The steps are: classify the incoming classes, delete,
        /// rename, rebuild, create and adjust tables, write the class definitions, then merge the
        /// classes into the copy and re-apply the relation info. targetMS itself is not changed
        /// here, so later lookups on it still see the old class definitions.
        /// </summary>
        public void UpdateDBClasses(AlfaModelSource targetMS) {
            // Nothing to do when the update holds no classes and no class deletions.
            if (this.ms.Classes.Count == 0 && this.deletedClasses.Count == 0) {
                return;
            }

            // All design-manager operations act on localMS. Because the copy shares targetMS.DB,
            // its table changes land in the same transaction that UpdateDatabase opened.
            AlfaModelSource localMS = new AlfaModelSource(true);
            targetMS.DeepCopy(localMS);
            localMS.EnableAudit(false);
            localMS.SourceManager.MultiCultureManager.Set(targetMS.MultiCultureManager);
            localMS.DB = targetMS.DB;

            AlfaClassModelDesignManager designManager = new AlfaClassModelDesignManager();
            designManager.SetSameModelSource(localMS);

            AlfaClassArray addClasses = new AlfaClassArray();
            AlfaClassArray updateClasses = new AlfaClassArray();
            AlfaClassArray updateClassNames = new AlfaClassArray();

            // Sorts each incoming class. Unknown guid: added. Definition differs in
            // CompareClasses: updated. Tech name differs: the old local class goes into
            // updateClassNames and the later tests are skipped. Different instance-translation
            // setting or different properties: the class goes into both lists. Otherwise a class
            // that is only flagged Changed is updated. updateClasses holds the incoming classes
            // and updateClassNames holds the old local ones.
            for (int i = this.ms.Classes.Count - 1; i >= 0; i--) {
                AlfaClass refClass = this.ms.Classes[i];
                AlfaClass aClass = localMS.FindClassByGuid(refClass.Guid);
                if (aClass == null) {
                    addClasses.Add(refClass);
                    continue;
                }
                if (!designManager.CompareClasses(refClass, aClass)) {
                    updateClasses.Adjoin(refClass);
                }
                if (aClass.TechName != refClass.TechName) {
                    updateClassNames.Adjoin(aClass);
                    continue;
                }
                if (aClass.EnableInstanceTranslation != refClass.EnableInstanceTranslation) {
                    updateClasses.Adjoin(refClass);
                    updateClassNames.Adjoin(aClass);
                    continue;
                }
                if (!AlfaClassModelDesignManager.CompareClassProperties(refClass, aClass)) {
                    updateClasses.Adjoin(refClass);
                    updateClassNames.Adjoin(aClass);
                    continue;
                }
                if (refClass.Changed) {
                    updateClasses.Adjoin(refClass);
                    continue;
                }
            }

            // Relation info is captured before any class is deleted or renamed, and designManager
            // re-applies it at the very end, after UpdateClasses has merged the new definitions.
            Hashtable relationsHash = designManager.CreateRelationInfoHash(localMS);
            AlfaDatabase db = localMS.DB;

            // Drops each deleted class's table data and removes the class from the copy. Guids not
            // present in the target are skipped.
            for (int i = 0; i < this.deletedClasses.Count; i++) {
                string guid = (string)this.deletedClasses[i];
                AlfaClass deleteClass = localMS.FindClassByGuid(guid);
                if (deleteClass != null) {
                    db.DeleteClass(deleteClass, deleteClass.HasTable, false);
                    localMS.Classes.Remove(deleteClass);
                }
            }
            // The same culture list is passed below as both the old and the new cultures, so
            // rebuilds keep the set of data cultures unchanged.
            AlfaIntArray dataCultures = localMS.MultiCultureManager.DataCultures;
            // Brings the database names in line with the incoming class. The table is renamed when
            // DBTableName differs. Then each persistent, non-static MLText property found by guid
            // in the incoming class has its field renamed when the field name differs. Other
            // properties, and properties with no counterpart, are left as they are.
            for (int i = 0; i < updateClassNames.Count; i++) {
                AlfaClass updateClass = updateClassNames[i];
                AlfaClass refClass = this.ms.FindClassByGuid(updateClass.Guid);
                if (refClass == null) {
                    continue;
                }
                if (refClass.DBTableName != updateClass.DBTableName) {
                    designManager.ChangeClassTechNameIntegrated(updateClass, refClass.DBTableName);
                }
                for (int j = 0; j < updateClass.Properties.Count; j++) {
                    AlfaProperty property = updateClass.Properties[j];
                    if (property == null || property.IsStatic || !property.IsPersistent || property.Type != AlfaValueType.MLText) {
                        continue;
                    }
                    AlfaProperty refProperty = refClass.GetPropertyByGuid(property.Guid);
                    if (refProperty == null) {
                        continue;
                    }
                    string oldFieldName = updateClass.DBFieldName(property);
                    string newFieldName = refClass.DBFieldName(refProperty);
                    if (newFieldName != oldFieldName) {
                        designManager.ChangePropertyTechNameIntegrated(updateClass, property, newFieldName);
                    }
                }
            }
            // Rebuilds the instance table of each renamed or restructured class from the old and
            // new definitions, and its audit table when both the old and the new class are
            // audited. A class that has a table on only one side is not rebuilt here.
            for (int i = 0; i < updateClassNames.Count; i++) {
                AlfaClass updateClass = updateClassNames[i];
                AlfaClass refClass = this.ms.FindClassByGuid(updateClass.Guid);
                if (updateClass.HasTable && refClass.HasTable) {
                    db.RebuildInstanceTable(updateClass, refClass, dataCultures, dataCultures);
                    if (updateClass.Audit && refClass.Audit) {
                        db.AuditManager.RebuildClassAuditTable(updateClass, refClass, dataCultures, dataCultures);
                    }
                }
            }

            // New classes that have a table get an instance table. Audited ones also get an audit
            // table, audit indexes and an audit trigger.
            for (int i = 0; i < addClasses.Count; i++) {
                AlfaClass addClass = addClasses[i];
                if (addClass.HasTable) {
                    db.CreateInstanceTable(addClass);
                    if (addClass.Audit) {
                        db.AuditManager.CreateClassAuditTable(addClass, addClass.AuditTableName, dataCultures, 99999999);
                        db.AuditManager.CreateAuditIndexes(addClass);
                        db.AuditManager.CreateClassAuditTrigger(addClass, dataCultures);
                    }
                }
            }
            // Compares each updated class with its old definition in targetMS, which is still
            // unchanged at this point. Table on both sides: an audit table, indexes and trigger
            // are created when auditing is switched on, and dropped when it is switched off. Table
            // only in the old definition: it is deleted. Table only in the new one: it is created,
            // with audit objects if audited.
            for (int i = 0; i < updateClasses.Count; i++) {
                AlfaClass updateClass = updateClasses[i];
                AlfaClass refClass = targetMS.FindClassByGuid(updateClass.Guid);
                if (refClass.HasTable && updateClass.HasTable) {
                    if (!refClass.Audit && updateClass.Audit) {
                        try {
                            db.AuditManager.CreateClassAuditTable(updateClass, updateClass.AuditTableName, dataCultures, 99999999);
                            db.AuditManager.CreateAuditIndexes(updateClass);
                            db.AuditManager.CreateClassAuditTrigger(updateClass, dataCultures);
                        }
                        catch (Exception ex) {
                            LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                            // The failure is logged and rethrown, so UpdateDatabase ends the
                            // transaction as not completed and does not merge into the in-memory
                            // model.
                            throw;
                        }
                    }
                    else if (refClass.Audit && !updateClass.Audit) {
                        db.AuditManager.DeleteClassAuditTable(refClass);
                        db.AuditManager.DeleteClassAuditTrigger(refClass);
                    }
                }
                else if (refClass.HasTable && !updateClass.HasTable) {
                    db.DeleteInstanceTable(refClass);
                }
                else if (!refClass.HasTable && updateClass.HasTable) {
                    db.CreateInstanceTable(updateClass);
                    if (updateClass.Audit) {
                        db.AuditManager.CreateClassAuditTable(updateClass, updateClass.AuditTableName, dataCultures, 99999999);
                        db.AuditManager.CreateAuditIndexes(updateClass);
                        db.AuditManager.CreateClassAuditTrigger(updateClass, dataCultures);
                    }
                }
            }
            // The definitions of added and updated classes go through one insert writer.
            // ChangeTechInfo runs on each class before it is written. ApplyChanges is reached only
            // when every write succeeded, and the writer is closed in the finally block either
            // way.
            if (addClasses.Count > 0 || updateClasses.Count > 0) {
                AlfaDbWriter writer = null;
                try {
                    writer = db.OpenClassWriter(DbWriteOperation.Insert);
                    for (int i = 0; i < addClasses.Count; i++) {
                        AlfaClass addClass = addClasses[i];
                        addClass.TechInfo.ChangeTechInfo();
                        db.WriteClassDef(writer, addClass);
                    }
                    for (int i = 0; i < updateClasses.Count; i++) {
                        AlfaClass updateClass = updateClasses[i];
                        updateClass.TechInfo.ChangeTechInfo();
                        db.WriteClassDef(writer, updateClass);
                    }
                    writer.ApplyChanges();
                }
                finally {
                    if (writer != null) {
                        writer.Close();
                    }
                }
            }
            // Merges the classes into the copy only after all database work for them is done. The
            // relation info captured at the start is then re-applied through the design manager
            // bound to the copy.
            UpdateClasses(localMS);
            designManager.ApplyRelationInfoHash(relationsHash);
        }

        /// <summary>
        /// Applies the enum changes to the ALFA_ENUM rows of the target database. Target enums are
        /// matched by guid, but rows are matched by name, through the NAME column. Every problem is
        /// collected first and thrown as one exception before anything is written, and then
        /// deletes, updates and inserts run in that order.
        /// </summary>
        private void UpdateDBEnums(AlfaModelSource targetMS) {
            AlfaStrArray errors = new AlfaStrArray();
            AlfaClass enumClass = targetMS.FindClassByName("ALFA_ENUM");
            Hashtable enumGuidHash = new Hashtable();
            for (int i = 0; i < targetMS.EnumManager.Enums.Count; i++) {
                AlfaEnum anEnum = targetMS.EnumManager.Enums[i];
                enumGuidHash[anEnum.Guid] = anEnum;
            }

            // Maps each row's NAME to its instance reference. If two rows have the same name, the
            // later one wins.
            AlfaSql sql = new AlfaSql("ALFA_ENUM", "NAME", "NAME");
            AlfaDataSet dataset = targetMS.GetDataSet(sql);
            Hashtable enumNameRefHash = new Hashtable();
            for (int i = 0; i < dataset.Count; i++) {
                string name = dataset.GetString(i, "NAME");
                enumNameRefHash[name] = dataset[i].Reference;
            }

            AlfaEnumArray addEnums = new AlfaEnumArray();
            AlfaEnumArray updateEnums = new AlfaEnumArray();

            // An incoming enum whose guid the target model does not know becomes an insert, and
            // every other incoming enum becomes an update.
            for (int i = 0; i < this.ms.EnumManager.Enums.Count; i++) {
                AlfaEnum anEnum = this.ms.EnumManager.Enums[i];
                if (enumGuidHash[anEnum.Guid] == null) {
                    addEnums.Add(anEnum);
                    continue;
                }
                updateEnums.Add(anEnum);
            }

            AlfaRefArray deleteEnumRefs = new AlfaRefArray();
            for (int i = 0; i < this.deletedEnums.Count; i++) {
                string guid = (string)this.deletedEnums[i];
                AlfaEnum deleteEnum = (AlfaEnum)enumGuidHash[guid];
                if (deleteEnum != null) {
                    // The row is looked up by the name the enum has in the target model. A deleted
                    // enum with no row of that name becomes an error.
                    AlfaReference enumRef = (AlfaReference)enumNameRefHash[deleteEnum.Name];
                    if (enumRef != null) {
                        deleteEnumRefs.Add(enumRef);
                    }
                    else {
                        string error = String.Format(Tr.Translate("Deleted enum {0} not found in the database."), deleteEnum.Name);
                        errors.Add(error);
                    }
                }
            }

            AlfaInstArray updateInstances = new AlfaInstArray();
            AlfaEnumArray updateRefEnums = new AlfaEnumArray();
            AlfaInstRefArray updateInstRefs = new AlfaInstRefArray();

            for (int i = 0; i < updateEnums.Count; i++) {
                AlfaEnum updateEnum = updateEnums[i];
                // The row is found by the target enum's current name, not the incoming one, so an
                // enum renamed in the update still reaches its old row before PutIntoInstance
                // writes the new content.
                AlfaEnum refEnum = (AlfaEnum)enumGuidHash[updateEnum.Guid];
                if (refEnum != null) {
                    AlfaReference enumRef = (AlfaReference)enumNameRefHash[refEnum.Name];
                    if (enumRef != null) {
                        updateInstRefs.Add(new AlfaInstRef(enumRef));
                        updateRefEnums.Add(updateEnum);
                    }
                    else {
                        string error = String.Format(Tr.Translate("Update enum {0} not found in database"), refEnum.Name);
                        errors.Add(error);
                    }
                }
            }
            // Reads the rows of all enums to update in one call and fills the Instance of each
            // reference that was found.
            if (updateInstRefs.Count > 0) {
                targetMS.DB.ReadInstances(enumClass, updateInstRefs);
            }
            // updateRefEnums and updateInstRefs were filled together, so index i pairs an enum
            // with its row. A reference with no Instance after the read becomes an error.
            for (int i = 0; i < updateInstRefs.Count; i++) {
                AlfaEnum updateEnum = updateRefEnums[i];
                AlfaInstRef instRef = updateInstRefs[i];
                if (instRef.Instance == null) {
                    string error = String.Format(Tr.Translate("Enumeration instance({0}) {1} not found in database"), instRef.ToRefString(), updateEnum.Name);
                    errors.Add(error);
                }
                else {
                    updateEnum.PutIntoInstance(instRef.Instance);
                    updateInstances.Add(instRef.Instance);
                }
            }
            // Throwing here, before any enum write, makes UpdateDatabase end the transaction as
            // not completed, so the class changes made earlier in it are not committed either.
            if (errors.Count > 0) {
                throw (new AlfaException(AlfaError.InvalidOperation_NoQuery, errors.ToText()));
            }
            // Each new enum gets a fresh instance with a reserved id before its content is written
            // into it.
            AlfaInstArray addInstances = new AlfaInstArray();
            for (int i = 0; i < addEnums.Count; i++) {
                AlfaEnum addEnum = addEnums[i];
                AlfaInstance aInst = CreateInstance(targetMS, enumClass);
                addEnum.PutIntoInstance(aInst);
                addInstances.Add(aInst);
            }
            if (deleteEnumRefs.Count > 0) {
                targetMS.DB.DeleteInstances(enumClass, deleteEnumRefs);
            }
            if (updateInstances.Count > 0) {
                targetMS.DB.UpdateInstances(updateInstances, false, false);
            }
            if (addInstances.Count > 0) {
                targetMS.DB.InsertInstances(enumClass, addInstances);
            }
        }
        /// <summary>
        /// Reserves one id and creates an instance with it. If the class has an ID prefix and a
        /// string ID property, that property gets prefix, hyphen and id: a prefix "P" with id 42
        /// gives "P-42". A class with stereotypes gets its first stereotype's name in Stereotype.
        /// </summary>
        private AlfaInstance CreateInstance(AlfaModelSource targetMS, AlfaClass aClass) {
            int idKey = targetMS.ReserveInstanceId(aClass, 1);
            AlfaInstance anInstance = aClass.CreateInstance(idKey);
            if (aClass.IDPrefix != "") {
                AlfaProperty aProperty = aClass.GetProperty("ID");
                if (aProperty != null && aProperty.Type == AlfaValueType.String) {
                    anInstance.PutValue("ID", aClass.IDPrefix + "-" + idKey.ToString());
                }
            }
            if (aClass.Stereotypes.Count != 0) {
                anInstance.PutValue("Stereotype", aClass.Stereotypes[0].Name);
            }
            return anInstance;
        }

        /// <summary>
        /// Groups the references by class id, reads each group with its class, and copies each
        /// Instance back to the position it had in iRefs, using a map from reference string to
        /// index. For example, refs [A1, B1, A2] are read as A:[A1, A2] and B:[B1], and A2's
        /// instance lands at index 2. References whose class id is unknown get no instance, and
        /// with duplicate reference strings only the last position receives one.
        /// </summary>
        private void ReadInstances(AlfaModelSource targetMS, AlfaInstRefArray iRefs) {
            Hashtable classHash = new Hashtable();
            Hashtable refHash = new Hashtable();
            for (int i = 0; i < iRefs.Count; i++) {
                AlfaInstRef instRef = iRefs[i];
                AlfaInstRefArray refArray = (AlfaInstRefArray)classHash[instRef.ClassId];
                if (refArray == null) {
                    refArray = new AlfaInstRefArray();
                    classHash.Add(instRef.ClassId, refArray);
                }
                refArray.Add(instRef);
                refHash[instRef.ToRefString()] = i;
            }
            IDictionaryEnumerator enumerator = classHash.GetEnumerator();
            while (enumerator.MoveNext()) {
                AlfaInstRefArray instRefs = (AlfaInstRefArray)enumerator.Value;
                int classId = (int)enumerator.Key;
                AlfaClass aClass = targetMS.FindClassById(classId);
                if (aClass != null) {
                    targetMS.DB.ReadInstances(aClass, instRefs);
                    for (int j = 0; j < instRefs.Count; j++) {
                        AlfaInstRef instRef = instRefs[j];
                        object objIndex = refHash[instRef.ToRefString()];
                        if (objIndex != null) {
                            iRefs[(int)objIndex].Instance = instRef.Instance;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The four manager-owned types write themselves into the instance. Every other type
        /// string, including the fallback from GetDefType, goes through the view manager's
        /// SaveInstance, which also receives the object's name and the type string.
        /// </summary>
        private void SaveIntoInstance(AlfaModelSource targetMS, AlfaInstance anInst, IDefAttributes anObj, string anObjType) {
            switch (anObjType) {
                case "WorkflowTemplate":
                    ((AlfaWorkflowTemplate)anObj).PutIntoInstance(anInst);
                    return;
                case "Report":
                    ((AlfaReport)anObj).PutIntoInstance(anInst);
                    return;
                case "ReportFolder":
                    ((AlfaReportFolder)anObj).PutIntoInstance(anInst);
                    return;
                case "Publication":
                    ((AlfaPublicationDef)anObj).PutIntoInstance(anInst);
                    return;
                default:
                    targetMS.ViewManager.SaveInstance(anInst, (AlfaObjectDef)anObj, anObj.Name, anObjType);
                    return;
            }
        }
        /// <summary>
        /// Picks the class by type string and creates a new instance of it. Every type without its
        /// own case, including the fallback string, gets an ALFA_GUIDEF instance.
        /// </summary>
        private AlfaInstance CreateObjectInstance(AlfaModelSource targetMS, IDefAttributes anObj, string anObjType) {
            AlfaInstance anInst = null;
            switch (anObjType) {
                case "WorkflowTemplate":
                    AlfaClass wfClass = targetMS.FindClassByName("WorkflowTemplate");
                    anInst = CreateInstance(targetMS, wfClass);
                    break;
                case "Report":
                    AlfaClass repClass = targetMS.FindClassByName("ALFA_REPORT");
                    anInst = CreateInstance(targetMS, repClass);
                    break;
                case "ReportFolder":
                    AlfaClass repFolderClass = targetMS.FindClassByName("ALFA_REPORTFOLDER");
                    anInst = CreateInstance(targetMS, repFolderClass);
                    break;
                case "Publication":
                    AlfaClass pubClass = targetMS.FindClassByName("ALFA_PUBLICATION_DEF");
                    anInst = CreateInstance(targetMS, pubClass);
                    break;
                default:
                    AlfaClass guiDefClass = targetMS.FindClassByName("ALFA_GUIDEF");
                    anInst = CreateInstance(targetMS, guiDefClass);
                    break;
            }
            return anInst;
        }
        /// <summary>
        /// All updated instances go to the database in a single call, whatever their class.
        /// </summary>
        private void UpdateInstances(AlfaModelSource targetMS, AlfaInstArray instances) {
            AlfaDatabase db = targetMS.DB;
            db.UpdateInstances(instances, false, false);
        }
        /// <summary>
        /// Groups the references by class id and deletes each group with its class. References
        /// whose class id is not found in targetMS are skipped.
        /// </summary>
        private void DeleteInstances(AlfaModelSource targetMS, AlfaRefArray refs) {
            Hashtable classHash = new Hashtable();
            for (int i = 0; i < refs.Count; i++) {
                AlfaReference aRef = refs[i];
                AlfaRefArray refArray = (AlfaRefArray)classHash[aRef.ClassId];
                if (refArray == null) {
                    refArray = new AlfaRefArray();
                    classHash.Add(aRef.ClassId, refArray);
                }
                refArray.Add(aRef);
            }
            IDictionaryEnumerator enumerator = classHash.GetEnumerator();
            while (enumerator.MoveNext()) {
                AlfaRefArray aRefs = (AlfaRefArray)enumerator.Value;
                int classId = (int)enumerator.Key;
                AlfaClass aClass = targetMS.FindClassById(classId);
                if (aClass != null) {
                    targetMS.DB.DeleteInstances(aClass, aRefs);
                }
            }
        }

        /// <summary>
        /// Groups the instances by class id and inserts each group with its class. Instances whose
        /// class id is not found in targetMS are skipped.
        /// </summary>
        private void InsertInstances(AlfaModelSource targetMS, AlfaInstArray instances) {
            Hashtable classHash = new Hashtable();
            for (int i = 0; i < instances.Count; i++) {
                AlfaInstance anInst = instances[i];
                AlfaInstArray instArray = (AlfaInstArray)classHash[anInst.ClassId];
                if (instArray == null) {
                    instArray = new AlfaInstArray();
                    classHash.Add(anInst.ClassId, instArray);
                }
                instArray.Add(anInst);
            }
            IDictionaryEnumerator enumerator = classHash.GetEnumerator();
            while (enumerator.MoveNext()) {
                AlfaInstArray insts = (AlfaInstArray)enumerator.Value;
                int classId = (int)enumerator.Key;
                AlfaClass aClass = targetMS.FindClassById(classId);
                if (aClass != null) {
                    targetMS.DB.InsertInstances(aClass, insts);
                }
            }
        }

        /// <summary>
        /// Applies the definition-object changes to the database. Incoming objects come from this
        /// object's containers and existing ones from targetMS. An incoming object whose reference
        /// is unknown in targetMS is inserted, one whose reference is known is updated, and each
        /// deletedRefs entry that exists in targetMS is deleted. Errors are thrown before any
        /// write.
        /// </summary>
        private void UpdateDBDefObjects(AlfaModelSource targetMS) {
            AlfaStrArray errors = new AlfaStrArray();
            // These locals use the opposite naming: targetVMHash and targetObjectHash hold this
            // object's incoming containers, while sourceVMHash, refObjectsHash and the other
            // hashes come from targetMS.
            AlfaNameObjectCollection targetVMHash = GetAllContainers();
            Hashtable targetObjectHash = CreateNameObjectHash(targetVMHash);
            AlfaNameObjectCollection sourceVMHash = GetAllContainers(targetMS);
            Hashtable nameObjectsHash = CreateNameObjectHash(sourceVMHash);
            Hashtable refObjectsHash = CreateRefObjectHash(sourceVMHash);
            Hashtable nameRefHash = CreateNameRefHash(sourceVMHash);
            AlfaStrArray addKeys = new AlfaStrArray();
            AlfaStrArray updateKeys = new AlfaStrArray();
            IDictionaryEnumerator enumerator = targetObjectHash.GetEnumerator();

            while (enumerator.MoveNext()) {
                string key = (string)enumerator.Key;
                object anObj = enumerator.Value;
                if (anObj is IDefAttributes) {
                    IDefAttributes defObj = (IDefAttributes)anObj;
                    // An empty or unknown reference finds nothing in the targetMS map, so that
                    // object is inserted as a new row.
                    if (refObjectsHash[defObj.Reference] == null) {
                        addKeys.Add(key);
                        continue;
                    }
                    updateKeys.Add(key);
                }
            }

            AlfaRefArray deleteKeys = new AlfaRefArray();
            for (int i = 0; i < this.deletedRefs.Count; i++) {
                AlfaReference aRef = this.deletedRefs[i];
                if (refObjectsHash[aRef] != null) {
                    deleteKeys.Add(aRef);
                }
            }
            AlfaInstArray updateInstances = new AlfaInstArray();
            AlfaStrArray refUpdateKeys = new AlfaStrArray();
            AlfaInstRefArray updateInstRefs = new AlfaInstRefArray();

            // Collects, for each object to update, a row reference and its hash key in parallel
            // lists. The membership check repeats the one used to classify the object. A miss
            // becomes an error.
            for (int i = 0; i < updateKeys.Count; i++) {
                string key = (string)updateKeys[i];
                object anObj = targetObjectHash[key];
                if (anObj is IDefAttributes) {
                    IDefAttributes defObj = (IDefAttributes)anObj;
                    if (refObjectsHash[defObj.Reference] != null) {
                        updateInstRefs.Add(new AlfaInstRef(defObj.Reference));
                        refUpdateKeys.Add(key);
                        continue;
                    }
                    string error = String.Format(Tr.Translate("Update object {0} ({1}) has not been found in the database."), defObj.Name, defObj.Reference);
                    errors.Add(error);
                }
            }
            if (updateInstRefs.Count > 0) {
                ReadInstances(targetMS, updateInstRefs);
            }
            // refUpdateKeys[i] belongs to updateInstRefs[i]. The object's type string comes from
            // its key prefix through GetDefType, and SaveIntoInstance writes the object into the
            // row that was read.
            for (int i = 0; i < updateInstRefs.Count; i++) {
                AlfaInstRef instRef = updateInstRefs[i];
                AlfaClass aClass = targetMS.FindClassById(instRef.ClassId);
                string key = (string)refUpdateKeys[i];
                object anObj = targetObjectHash[key];
                AlfaInstance anInst = instRef.Instance;
                if (anInst == null) {
                    string error = String.Format(Tr.Translate("Object instance({0}) '{1}' not found in database"), instRef.ToRefString(), aClass.Name);
                    errors.Add(error);
                    continue;
                }
                if (anObj is IDefAttributes) {
                    IDefAttributes defObj = (IDefAttributes)anObj;
                    string objType = GetDefType(key);
                    SaveIntoInstance(targetMS, anInst, defObj, objType);
                    updateInstances.Add(anInst);
                }
            }
            // Thrown before any delete, update or insert, so the whole UpdateDatabase transaction
            // ends as not completed.
            if (errors.Count > 0) {
                throw (new AlfaException(AlfaError.InvalidOperation_NoQuery, errors.ToText()));
            }
            AlfaInstArray addInstances = new AlfaInstArray();
            // The new row's reference is set on the object before its content is saved, so the
            // saved content, the in-memory object and the name map rebuilt after the insert all
            // carry the same reference.
            for (int i = 0; i < addKeys.Count; i++) {
                string key = (string)addKeys[i];
                object anObj = targetObjectHash[key];
                if (anObj is IDefAttributes) {
                    IDefAttributes defObj = (IDefAttributes)anObj;
                    string objType = GetDefType(key);
                    AlfaInstance anInst = CreateObjectInstance(targetMS, defObj, objType);
                    defObj.Reference = anInst.Reference;
                    SaveIntoInstance(targetMS, anInst, defObj, objType);
                    addInstances.Add(anInst);
                }
            }
            // Deletes run first, then updates, then inserts. The name map is rebuilt only when
            // something was inserted.
            if (deleteKeys.Count > 0) {
                DeleteInstances(targetMS, deleteKeys);
            }
            if (updateInstances.Count > 0) {
                UpdateInstances(targetMS, updateInstances);
            }
            if (addInstances.Count > 0) {
                InsertInstances(targetMS, addInstances);
                FillNameRefHash();
            }
        }

        /// <summary>
        /// Merges classes first, then enums, then definition objects. UpdateDatabase calls this
        /// only after its transaction step completed.
        /// </summary>
        public void UpdateModelSource(AlfaModelSource targetMS) {
            UpdateClasses(targetMS);
            UpdateEnums(targetMS);
            UpdateDefObjects(targetMS);
        }
        /// <summary>
        /// Removes the enums whose guids were deleted, copies each incoming enum onto the target
        /// enum with the same guid, or adds it when there is none, and clears the Changed flags.
        /// The result is true when a deleted enum was found or any incoming enum exists.
        /// </summary>
        private bool UpdateEnums(AlfaModelSource targetMS) {
            bool bChanged = false;
            for (int i = 0; i < this.deletedEnums.Count; i++) {
                string guid = (string)this.deletedEnums[i];
                AlfaEnum removeEnum = targetMS.EnumManager.FindEnumByGuid(guid);
                if (removeEnum != null) {
                    targetMS.EnumManager.Enums.RemoveObject(removeEnum);
                    bChanged = true;
                }
            }
            for (int i = 0; i < this.ms.EnumManager.Enums.Count; i++) {
                AlfaEnum refEnum = this.ms.EnumManager.Enums[i];
                AlfaEnum updateEnum = targetMS.EnumManager.FindEnumByGuid(refEnum.Guid);
                if (updateEnum != null) {
                    updateEnum.Set(refEnum);
                    updateEnum.Changed = false;
                }
                else {
                    targetMS.EnumManager.AddEnum(refEnum);
                    refEnum.Changed = false;
                }
                bChanged = true;
            }
            return bChanged;
        }
        /// <summary>
        /// Removes from the four managers' removed-object lists every reference whose deletion this
        /// update carries, since that deletion is now applied. Each loop runs backwards so RemoveAt
        /// does not shift entries that are still to be checked.
        /// </summary>
        private void CheckRemovedObjects(AlfaModelSource targetMS, RefHashArray deletedRefHash) {
            for (int i = targetMS.ViewManager.RemovedObjects.Count - 1; i >= 0; i--) {
                AlfaReference refObj = targetMS.ViewManager.RemovedObjects[i];
                if (deletedRefHash.Contains(refObj)) {
                    targetMS.ViewManager.RemovedObjects.RemoveAt(i);
                }
            }
            for (int i = targetMS.WorkflowManager.RemovedObjects.Count - 1; i >= 0; i--) {
                AlfaReference refObj = targetMS.WorkflowManager.RemovedObjects[i];
                if (deletedRefHash.Contains(refObj)) {
                    targetMS.WorkflowManager.RemovedObjects.RemoveAt(i);
                }
            }
            for (int i = targetMS.ReportManager.RemovedObjects.Count - 1; i >= 0; i--) {
                AlfaReference refObj = targetMS.ReportManager.RemovedObjects[i];
                if (deletedRefHash.Contains(refObj)) {
                    targetMS.ReportManager.RemovedObjects.RemoveAt(i);
                }
            }
            for (int i = targetMS.PublicationManager.RemovedObjects.Count - 1; i >= 0; i--) {
                AlfaReference refObj = targetMS.PublicationManager.RemovedObjects[i];
                if (deletedRefHash.Contains(refObj)) {
                    targetMS.PublicationManager.RemovedObjects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Merges the definition objects into the target model. It first removes objects whose
        /// references are being deleted. Each incoming object with a reference is then matched by
        /// reference, then by container and name. A match gets the incoming content and reference,
        /// and an unmatched object is added. With CheckCachedDef set, non-cached objects are kept
        /// out. The result reports whether anything changed.
        /// </summary>
        private bool UpdateDefObjects(AlfaModelSource targetMS) {
            bool bChanged = false;
            AlfaNameObjectCollection targetVMHash = GetAllContainers(targetMS);
            Hashtable refObjectsHash = CreateRefObjectHash(targetVMHash);
            Hashtable targetObjectHash = CreateNameObjectHash(targetVMHash);
            // The target lookup maps above are built before the removals below, and the deleted
            // references are wrapped once for repeated Contains checks.
            RefHashArray deletedRefHash = new RefHashArray(this.deletedRefs);

            CheckRemovedObjects(targetMS, deletedRefHash);
            for (int i = 0; i < targetVMHash.Count; i++) {
                AlfaObjectArray array = (AlfaObjectArray)targetVMHash[i];
                String groupName = targetVMHash.GetKey(i);
                for (int j = array.Count - 1; j >= 0; j--) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes defObj = (IDefAttributes)array[j];
                        // Objects with an empty reference are never removed here, and the loop
                        // runs backwards so RemoveAt keeps the remaining indexes valid.
                        if (!defObj.Reference.IsEmpty && deletedRefHash.Contains(defObj.Reference)) {
                            array.RemoveAt(j);
                            bChanged = true;
                        }
                    }
                }
            }

            // Walks this object's containers and pairs each with the target container of the same
            // key. Containers with no target counterpart are skipped, as are non-definition
            // elements and objects without a reference.
            AlfaNameObjectCollection refContainers = GetAllContainers();
            for (int i = 0; i < refContainers.Count; i++) {
                IList refArray = (IList)refContainers[i];
                String containerName = refContainers.GetKey(i);
                IList array = (IList)targetVMHash[containerName];
                if (array == null) {
                    continue;
                }
                for (int j = 0; j < refArray.Count; j++) {
                    if (!(refArray[j] is IDefAttributes)) {
                        continue;
                    }
                    IDefAttributes refObj = (IDefAttributes)refArray[j];
                    if (refObj.Reference.IsEmpty) {
                        continue;
                    }

                    // First try to update by comparing the reference objects. It will find an existing object 
                    // if the reference is changed (object name has been changed).
                    object targetObj = refObjectsHash[refObj.Reference];
                    if (targetObj == null) {
                        // If the reference object is not found, try to find an existing object
                        // by name comparision.
                        string key = GetHashKeyName(containerName, refObj.Name);
                        targetObj = targetObjectHash[key];
                        if (targetObj == null) {
                            // With CheckCachedDef set, an unmatched incoming object that is not
                            // cached is not added. The cleanup pass below would remove it anyway.
                            if (bCheckCachedDef && !refObj.CachedDef) {
                                continue;
                            }
                            // If no object has been found in the target model source, add the reference object.
                            array.Add(refObj);
                            refObj.Changed = false;
                            bChanged = true;
                            continue;
                        }
                    }
                    // A matched target object takes the incoming content through SetDefObject,
                    // then takes its reference, which turns a name match into a reference match.
                    // Its Changed flag is cleared.
                    if (targetObj is IDefAttributes) {
                        IDefAttributes updateObj = (IDefAttributes)targetObj;
                        SetDefObject(refObj, updateObj);
                        updateObj.Reference = refObj.Reference;
                        updateObj.Changed = false;
                        bChanged = true;
                    }
                }
            }
            // Drops every target object whose CachedDef is false, including objects that existed
            // before this update. It runs after the merge, so a merged object is judged by the
            // CachedDef value it has once SetDefObject has run.
            if (bCheckCachedDef) {
                for (int i = 0; i < targetVMHash.Count; i++) {
                    AlfaObjectArray array = (AlfaObjectArray)targetVMHash[i];
                    for (int j = array.Count - 1; j >= 0; j--) {
                        if (array[j] is IDefAttributes && !((IDefAttributes)array[j]).CachedDef) {
                            array.RemoveAt(j);
                            bChanged = true;
                        }
                    }
                }
            }
            // Called on every run, even when nothing changed.
            targetMS.ReportManager.ClearReportHash();

            return bChanged;
        }

        /// <summary>
        /// Copies the incoming object onto the target object. Type pairs are tested in the order
        /// listed and the first pair where both objects have that type wins. Most types are copied
        /// through XmlSerializableUtils.Copy with an element name, and a few use their own Set. A
        /// pair matching no case leaves the target unchanged.
        /// </summary>
        private void SetDefObject(IDefAttributes anObj, IDefAttributes aTargetObj) {
            if (anObj is AlfaAppDef && aTargetObj is AlfaAppDef) {
                XmlSerializableUtils.Copy(((AlfaAppDef)anObj), "AlfaApplication", ((AlfaAppDef)aTargetObj));
                return;
            }
            if (anObj is AlfaExplorerDef && aTargetObj is AlfaExplorerDef) {
                XmlSerializableUtils.Copy(((AlfaExplorerDef)anObj), "AlfaExplorer", ((AlfaExplorerDef)aTargetObj));
                return;
            }
            if (anObj is AlfaWorkSpaceDef && aTargetObj is AlfaWorkSpaceDef) {
                XmlSerializableUtils.Copy(((AlfaWorkSpaceDef)anObj), "AlfaWorkSpace", ((AlfaWorkSpaceDef)aTargetObj));
                return;
            }
            if (anObj is AlfaViewDef && aTargetObj is AlfaViewDef) {
                ((AlfaViewDef)aTargetObj).Set((AlfaViewDef)anObj);
                return;
            }
            if (anObj is AlfaClassSettings && aTargetObj is AlfaClassSettings) {
                ((AlfaClassSettings)aTargetObj).Set((AlfaClassSettings)anObj);
                return;
            }
            if (anObj is AlfaPresentationDef && aTargetObj is AlfaPresentationDef) {
                ((AlfaPresentationDef)aTargetObj).Set((AlfaPresentationDef)anObj);
                return;
            }
            if (anObj is AlfaStateMonitorDef && aTargetObj is AlfaStateMonitorDef) {
                XmlSerializableUtils.Copy(((AlfaStateMonitorDef)anObj), "AlfaStateMonitor", ((AlfaStateMonitorDef)aTargetObj));
                return;
            }
            if (anObj is AlfaStyleObject && aTargetObj is AlfaStyleObject) {
                XmlSerializableUtils.Copy(((AlfaStyleObject)anObj), "AlfaStyleObject", ((AlfaStyleObject)aTargetObj));
                return;
            }
            if (anObj is AlfaXmlObject && aTargetObj is AlfaXmlObject) {
                XmlSerializableUtils.Copy(((AlfaXmlObject)anObj), "AlfaXmlObject", ((AlfaXmlObject)aTargetObj));
                return;
            }
            if (anObj is AlfaBFunction && aTargetObj is AlfaBFunction) {
                XmlSerializableUtils.Copy(((AlfaBFunction)anObj), "AlfaBFunction", ((AlfaBFunction)aTargetObj));
                return;
            }
            if (anObj is AlfaObjectViewDef && aTargetObj is AlfaObjectViewDef) {
                XmlSerializableUtils.Copy(((AlfaObjectViewDef)anObj), "AlfaObjectView", ((AlfaObjectViewDef)aTargetObj));
                return;
            }
            if (anObj is AlfaTextTemplate && aTargetObj is AlfaTextTemplate) {
                XmlSerializableUtils.Copy(((AlfaTextTemplate)anObj), "AlfaTextTemplate", ((AlfaTextTemplate)aTargetObj));
                return;
            }
            if (anObj is AlfaIconGroupDef && aTargetObj is AlfaIconGroupDef) {
                XmlSerializableUtils.Copy(((AlfaIconGroupDef)anObj), "AlfaIconGroupDef", ((AlfaIconGroupDef)aTargetObj));
                return;
            }
            if (anObj is AlfaWizardDef && aTargetObj is AlfaWizardDef) {
                XmlSerializableUtils.Copy(((AlfaWizardDef)anObj), "AlfaWizard", ((AlfaWizardDef)aTargetObj));
                return;
            }
            if (anObj is DataWorkbenchDef && aTargetObj is DataWorkbenchDef) {
                XmlSerializableUtils.Copy(((DataWorkbenchDef)anObj), "AlfaDataWorkbench", ((DataWorkbenchDef)aTargetObj));
                return;
            }
            if (anObj is AlfaViewScheme && aTargetObj is AlfaViewScheme) {
                XmlSerializableUtils.Copy(((AlfaViewScheme)anObj), "AlfaViewScheme", ((AlfaViewScheme)aTargetObj));
                return;
            }
            if (anObj is AlfaSolutionManagerDef && aTargetObj is AlfaSolutionManagerDef) {
                ((AlfaSolutionManagerDef)aTargetObj).Set((AlfaSolutionManagerDef)anObj);
                return;
            }
            if (anObj is AlfaWorkflowTemplate && aTargetObj is AlfaWorkflowTemplate) {
                XmlSerializableUtils.Copy(((AlfaWorkflowTemplate)anObj), "AlfaWorkflowTemplate", ((AlfaWorkflowTemplate)aTargetObj));
                return;
            }
            if (anObj is AlfaReport && aTargetObj is AlfaReport) {
                XmlSerializableUtils.Copy(((AlfaReport)anObj), "AlfaReport", ((AlfaReport)aTargetObj));
                return;
            }
            if (anObj is AlfaReportFolder && aTargetObj is AlfaReportFolder) {
                XmlSerializableUtils.Copy(((AlfaReportFolder)anObj), "AlfaReportFolder", ((AlfaReportFolder)aTargetObj));
                return;
            }
            if (anObj is AlfaPublicationDef && aTargetObj is AlfaPublicationDef) {
                XmlSerializableUtils.Copy(((AlfaPublicationDef)anObj), "Publication", ((AlfaPublicationDef)aTargetObj));
                return;
            }
            if (anObj is AlfaSelectorDef && aTargetObj is AlfaSelectorDef) {
                XmlSerializableUtils.Copy(((AlfaSelectorDef)anObj), "AlfaSelectorDef", ((AlfaSelectorDef)aTargetObj));
                return;
            }
            if (anObj is DecisionTreeDef && aTargetObj is DecisionTreeDef) {
                XmlSerializableUtils.Copy(((DecisionTreeDef)anObj), "DecisionTreeDef", ((DecisionTreeDef)aTargetObj));
                return;
            }
            if (anObj is DataWorkbenchReportGroupDef && aTargetObj is DataWorkbenchReportGroupDef) {
                XmlSerializableUtils.Copy(((DataWorkbenchReportGroupDef)anObj), "DataWorkbenchReportGroup", ((DataWorkbenchReportGroupDef)aTargetObj));
                return;
            }
        }
        /// <summary>
        /// Removes deleted classes by guid. Each incoming class is either added, the incoming
        /// object itself going into the target list, or copied with Set onto the class with the
        /// same guid, and its Changed flag is cleared. If anything changed, parent and child links
        /// are rebuilt for the whole model.
        /// </summary>
        private bool UpdateClasses(AlfaModelSource targetMS) {
            bool bChanged = false;
            for (int i = 0; i < this.deletedClasses.Count; i++) {
                string guid = (string)this.deletedClasses[i];
                AlfaClass removeClass = targetMS.FindClassByGuid(guid);
                if (removeClass != null) {
                    targetMS.Classes.RemoveObject(removeClass);
                    bChanged = true;
                }
            }
            // Every incoming class counts as a change, so bChanged is true whenever this.ms holds
            // at least one class.
            for (int i = 0; i < this.ms.Classes.Count; i++) {
                AlfaClass refClass = this.ms.Classes[i];
                AlfaClass updateClass = targetMS.FindClassByGuid(refClass.Guid);
                if (updateClass == null) {
                    targetMS.Classes.Add(refClass);
                    refClass.Changed = false;
                    bChanged = true;
                    continue;
                }
                else {
                    updateClass.Set(refClass);
                    updateClass.Changed = false;
                    bChanged = true;
                    continue;
                }
            }
            if (bChanged) {
                // GetParentNames is called while the Parents list is still filled, then both link
                // lists are cleared, and RescanClasses runs over the whole class list. Classes
                // without parents keep their links untouched.
                for (int i = 0; i < targetMS.Classes.Count; i++) {
                    AlfaClass updateClass = targetMS.Classes[i];
                    if (updateClass.Parents.Count > 0) {
                        updateClass.GetParentNames();
                        updateClass.Parents.Clear();
                        updateClass.Children.Clear();
                    }
                }
                targetMS.RescanClasses();
            }
            return bChanged;
        }
        /// <summary>
        /// Synchronize the local meta model with this meta model.
        /// </summary>
        /// <param name="targetMS">The local meta model source</param>
        /// <param name="remoteMMInfo">Remote model update info</param>
        public void SynchronizeUpdate(AlfaModelSource targetMS, RemoteMMUpdateInfo remoteMMInfo) {
            // Collects every conflict first and throws once at the end, but the pruning of lists
            // and containers below has already happened by then.
            AlfaStrArray errors = new AlfaStrArray();
            // Deletions the remote side has already made are dropped from this update, and the
            // loop runs backwards for RemoveAt.
            for (int i = this.deletedClasses.Count - 1; i >= 0; i--) {
                string guid = (string)this.deletedClasses[i];
                if (remoteMMInfo.DeletedClasses[guid] != null) {
                    this.deletedClasses.RemoveAt(i);
                }
            }
            AlfaClassArray addClasses = new AlfaClassArray();
            // An incoming class deleted remotely is dropped. One whose guid the target already has
            // needs neither checks nor a new id. A new class whose name is already taken, or whose
            // comma-separated parent names are not all found in the target, becomes an error.
            // Classes with missing parents are still queued for an id.
            for (int i = this.ms.Classes.Count - 1; i >= 0; i--) {
                AlfaClass anAlfaClass = this.ms.Classes[i];
                if (remoteMMInfo.DeletedClasses[anAlfaClass.Guid] != null) {
                    this.ms.Classes.RemoveAt(i);
                    continue;
                }
                if (targetMS.FindClassByGuid(anAlfaClass.Guid) != null) {
                    continue;
                }
                if (targetMS.FindClassByName(anAlfaClass.Name) != null) {
                    string error = String.Format(Tr.Translate("Class {0} already exists."), anAlfaClass.Name);
                    errors.Add(error);
                    continue;
                }
                if (anAlfaClass.ParentNames != "") {
                    AlfaStrArray parentNames = new AlfaStrArray(anAlfaClass.ParentNames, ',');
                    for (int j = 0; j < parentNames.Count; j++) {
                        string name = (string)parentNames[j];
                        if (targetMS.FindClassByName(name) == null) {
                            string error = String.Format(Tr.Translate("Parent class {0} of class '{1}' has not been found."), name, anAlfaClass.Name);
                            errors.Add(error);
                        }
                    }
                }
                addClasses.Add(anAlfaClass);
                continue;
            }
            // Ids already used by the target are loaded into a table. GetFreeId marks each id it
            // hands out, so two new classes never receive the same id.
            AlfaIntArray usedIdIntArray = targetMS.GetUsedClassId;
            Hashtable usedIdHash = new Hashtable();
            for (int i = 0; i < usedIdIntArray.Count; i++) {
                int id = usedIdIntArray[i];
                usedIdHash.Add(id, id);
            }
            for (int i = 0; i < addClasses.Count; i++) {
                AlfaClass anAlfaClass = addClasses[i];
                int id = GetFreeId(usedIdHash);
                // A zero result means no free id was found. The error is recorded and the
                // remaining classes keep the ids they had.
                if (id == 0) {
                    string error = Tr.Translate("There are no free IDs available for new classes.");
                    errors.Add(error);
                    break;
                }
                anAlfaClass.Id = id;
            }
            // Enum deletions and incoming enums get the same pruning. A new enum whose name
            // already exists in the target is an error, and enums the target already knows by guid
            // are neither checked nor queued.
            for (int i = this.deletedEnums.Count - 1; i >= 0; i--) {
                string guid = (string)this.deletedEnums[i];
                if (remoteMMInfo.DeletedEnums[guid] != null) {
                    this.deletedEnums.RemoveAt(i);
                }
            }
            AlfaEnumArray addEnums = new AlfaEnumArray();
            for (int i = this.ms.EnumManager.Enums.Count - 1; i >= 0; i--) {
                AlfaEnum anAlfaEnum = this.ms.EnumManager.Enums[i];
                if (remoteMMInfo.DeletedEnums[anAlfaEnum.Guid] != null) {
                    this.ms.EnumManager.Enums.RemoveAt(i);
                }
                else if (targetMS.EnumManager.FindEnumByGuid(anAlfaEnum.Guid) == null) {
                    if (targetMS.EnumManager.FindEnum(anAlfaEnum.Name) != null) {
                        string error = String.Format(Tr.Translate("Enumeration {0} already exists."), anAlfaEnum.Name);
                        errors.Add(error);
                    }
                    else {
                        addEnums.Add(anAlfaEnum);
                    }
                }
            }

            // First pass, backwards for RemoveAt: objects whose references were deleted remotely
            // are removed. When an incoming object matches a target object by reference but has
            // another name, the target's old name key is cleared, because that name is being given
            // up. Second pass: each incoming object without a reference that hits a remaining name
            // key is an error. For example, target "Reports_Old" with reference R and incoming
            // "New" with R frees "Old", so a new report named "Old" passes.
            AlfaNameObjectCollection refVMHash = GetAllContainers();
            AlfaNameObjectCollection targetVMHash = GetAllContainers(targetMS);
            Hashtable targetNameObjectHash = CreateNameObjectHash(targetVMHash);
            Hashtable targetRefObjectHash = CreateRefObjectHash(targetVMHash);
            for (int i = 0; i < refVMHash.Count; i++) {
                IList array = (IList)refVMHash[i];
                string containerName = refVMHash.GetKey(i);
                for (int j = array.Count - 1; j >= 0; j--) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes defObj = (IDefAttributes)array[j];
                        if (defObj.Reference.IsEmpty) {
                            continue;
                        }
                        if (remoteMMInfo.DeletedRefs.Contains(defObj.Reference)) {
                            array.RemoveAt(j);
                            continue;
                        }
                        object anObj = targetRefObjectHash[defObj.Reference];
                        if (anObj == null || !(anObj is IDefAttributes)) {
                            continue;
                        }
                        IDefAttributes targetObj = (IDefAttributes)anObj;
                        if (defObj.Name == targetObj.Name) {
                            continue;
                        }
                        string key = GetHashKeyName(containerName, targetObj.Name);
                        targetNameObjectHash[key] = null;
                    }
                }
                for (int j = array.Count - 1; j >= 0; j--) {
                    if (array[j] is IDefAttributes) {
                        IDefAttributes defObj = (IDefAttributes)array[j];
                        if (!defObj.Reference.IsEmpty) {
                            continue;
                        }
                        string key = GetHashKeyName(containerName, defObj.Name);
                        if (targetNameObjectHash[key] != null) {
                            string error = String.Format(Tr.Translate("{0} '{1}' already exists"), containerName, defObj.Name);
                            errors.Add(error);
                        }
                    }
                }
            }
            // Points incoming reports and report folders at the target's folders. Each one with a
            // ParentName gets the reference of the target folder of that name as its Parent.
            // Errors in this step are logged and are not added to the conflict list.
            try {
                AlfaReportFolderArray targetFolders = (AlfaReportFolderArray)targetVMHash["ReportFolders"];
                if (targetFolders != null && targetFolders.Count > 0) {
                    AlfaReportArray reports = (AlfaReportArray)refVMHash["Reports"];
                    if (reports != null) {
                        for (int i = 0; i < reports.Count; i++) {
                            AlfaReport report = reports[i];
                            if (!String.IsNullOrEmpty(report.ParentName)) {
                                AlfaReportFolder parentFolder = targetFolders.Find(report.ParentName, false);
                                if (parentFolder != null) {
                                    report.Parent = parentFolder.Reference;
                                }
                            }
                        }
                    }
                    AlfaReportFolderArray folders = (AlfaReportFolderArray)refVMHash["ReportFolders"];
                    if (folders != null) {
                        for (int i = 0; i < folders.Count; i++) {
                            AlfaReportFolder folder = folders[i];
                            if (!String.IsNullOrEmpty(folder.ParentName)) {
                                AlfaReportFolder parentFolder = targetFolders.Find(folder.ParentName, false);
                                if (parentFolder != null) {
                                    folder.Parent = parentFolder.Reference;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
            }
            // All conflicts are reported in one exception, joined by ToText.
            if (errors.Count > 0) {
                throw (new AlfaException(AlfaError.InvalidOperation_NoQuery, errors.ToText()));
            }
        }

        /// <summary>
        /// Returns the lowest positive id not in the table and adds it there. For example, with
        /// used {1, 2, 4} it returns 3 and then 5. It returns 0 only when the loop runs out.
        /// </summary>
        private int GetFreeId(Hashtable usedHash) {
            for (int i = 1; i < int.MaxValue; i++) {
                if (usedHash[i] == null) {
                    usedHash.Add(i, i);
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// The view manager gets the rename only when the definition is an AlfaObjectDef. Every
        /// design-time template and every report gets the rename call, reports only when a report
        /// manager exists.
        /// </summary>
        public void RenameObject(IDefAttributes aDef, string aContName, string anOldName, string aNewName) {
            if (aDef is AlfaObjectDef) {
                this.ms.ViewManager.RenameObject((AlfaObjectDef)aDef, aContName, anOldName, aNewName);
            }
            for (int i = 0; i < this.wfManager.DesignTimeTemplates.Count; i++) {
                this.wfManager.DesignTimeTemplates[i].RenameObject(aDef, aContName, anOldName, aNewName);
            }
            if (this.reportManager != null) {
                for (int i = 0; i < this.reportManager.Reports.Count; i++) {
                    this.reportManager.Reports[i].RenameObject(aDef, aContName, anOldName, aNewName);
                }
            }
        }
        /// <summary>
        /// Passes the class rename to the view manager, then to every design-time template and
        /// every report. Templates and reports also receive targetMS, and reports only when a
        /// report manager exists.
        /// </summary>
        public void RenameClass(AlfaModelSource targetMS, string anOldName, string aNewName) {
            this.ms.ViewManager.RenameClass(anOldName, aNewName);
            for (int i = 0; i < this.wfManager.DesignTimeTemplates.Count; i++) {
                this.wfManager.DesignTimeTemplates[i].RenameClass(targetMS, anOldName, aNewName);
            }
            if (this.reportManager != null) {
                for (int i = 0; i < this.reportManager.Reports.Count; i++) {
                    this.reportManager.Reports[i].RenameClass(targetMS, anOldName, aNewName);
                }
            }
        }

        /// <summary>
        /// Changes EnumInfo on every property of every class in this.ms whose EnumInfo equals the
        /// old name exactly. Enums referred to in any other way are left unchanged.
        /// </summary>
        public void RenameEnum(string anOldName, string aNewName) {
            for (int i = 0; i < this.ms.Classes.Count; i++) {
                AlfaClass aClass = this.ms.Classes[i];
                for (int j = 0; j < aClass.Properties.Count; j++) {
                    AlfaProperty property = aClass.Properties[j];
                    if (property.EnumInfo == anOldName) {
                        property.EnumInfo = aNewName;
                    }
                }
            }
        }
    }
}
