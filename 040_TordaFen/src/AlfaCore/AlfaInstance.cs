/*
 * Holds one stored object: its identity (instance id, class id, company id and guid), a mandate
 * mask, and an array of values whose slots line up by index with the owning class's
 * GlobalProperties. Callers read and write slots by property name. Each write first copies the old
 * value, and CheckValueChanged then marks the slot changed and, for qualifying classes, records
 * property names and earlier reference values for data-quality checks; IsDirty is raised as well.
 * Instances move in and out of binary buffers and streams, XML and JSON, and each reader must meet
 * fields in the order its writer produced them. InitValues or one of the Complete readers has to
 * fill the value array before name-based access finds anything.
 */
using QuanoLix;
using AlfaCore.DataQualityRules;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace AlfaCore
{
    public partial class AlfaInstance : IComparable, IAlfaInstance, IAlfaJsonSerializable
    {
        /// <summary>
        /// Property names that CreateUpdateInfo, GetUpdateString and GetLastUpdate look up in the
        /// owning class. When a class lacks one of them, the lookup returns a negative index and
        /// that step is skipped with no error.
        /// </summary>
        public static string CreationDateProperty = "CREATION_DATE";
        public static string CreationUserProperty = "CREATION_USER";
        public static string LastUpdateProperty = "LAST_UPDATE";
        public static string LastUpdateUserProperty = "LAST_UPDATE_USER";
        public static string UpdateHistoryProperty = "UPDATE_HISTORY";
        /// <summary>
        /// The triple of id, classId and companyId is the identity. Equals, GetHashCode (through
        /// Reference) and the CompareTo overloads use these three only, never guid or property
        /// values.
        /// </summary>
        internal int id;
        internal int classId;
        internal int companyId;
        /// <summary>
        /// Only stored and exposed through IsClone; no member of this class reads it.
        /// </summary>
        private bool bClone = false;

        private string guid = "";

        /// <summary>
        /// Schema for the value array: properties[i] holds the value of owner.GlobalProperties[i].
        /// Most members use it without a null check, so it must be set before names are resolved.
        /// </summary>
        private AlfaClass owner = null;
        /// <summary>
        /// Positional value store. InitValues and the Complete readers replace or fill it, and
        /// ReadXml with a model source sets it to null before rebuilding it.
        /// </summary>
        private AlfaValArray properties = new AlfaValArray();
        /// <summary>
        /// Starts at 1 for a new instance. It is serialized as an int, and the XML writers omit the
        /// attribute when it is 0; an absent attribute leaves the field unchanged when reading.
        /// </summary>
        private int mandates = 1;
        /// <summary>
        /// Raised by the value writers and by the Mandates setter; no member of this class lowers
        /// it.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Separate from the LAST_UPDATE property value. It is used only by LastUpdate,
        /// Equals(DateTime) and CompareTo(DateTime).
        /// </summary>
        private DateTime lastUpdate = System.DateTime.MinValue;

        /// <summary>
        /// It is used to track the properties that are changed during a session.
        /// </summary>
        private AlfaStrArray _dataQualityChangedProperties = new AlfaStrArray();

        /// <summary>
        /// It is used to track the old ref values before the instance was saved that do not exist in the current session.
        /// Key = Name of the property.
        /// Value = AlfaRefValue
        /// </summary>
        private Hashtable _dataQualityOldRefValues = new Hashtable();

        #region Creator

        /// <summary>
        /// Produces an instance with all-zero identity, an empty guid, no owner and an empty value
        /// array. IsTemp is therefore true until an id above 0 is assigned.
        /// </summary>
        public AlfaInstance()
            : base()
        {
            id = 0;
            classId = 0;
            companyId = 0;
            guid = "";
            owner = null;
        }

        /// <summary>
        /// Copies identity, guid, owner and mandates, and fills the value array through
        /// properties.Set. It does not assign dirty, bClone, lastUpdate, Tag or the data-quality
        /// tracking, so those keep their defaults on the new instance.
        /// </summary>
        public AlfaInstance(AlfaInstance anInstance)
            : this()
        {
            id = anInstance.id;
            classId = anInstance.classId;
            companyId = anInstance.companyId;
            guid = anInstance.guid;
            owner = anInstance.owner;
            mandates = anInstance.mandates;
            properties.Set(anInstance.properties);
        }
        #endregion

        #region Equal

        /// <summary>
        /// Equality depends on identity alone, so an instance equals an AlfaReference or
        /// AlfaInstRef with the same class, instance and company ids. Any other type, null
        /// included, gives false. Two instances with different values but the same ids are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlfaReference)
            {
                AlfaReference aRef = (AlfaReference)obj;
                if (id == aRef.InstanceId && classId == aRef.ClassId && companyId == aRef.CompanyId)
                    return true;
                else return false;
            }
            if (obj is AlfaInstRef)
            {
                AlfaInstRef aRef = (AlfaInstRef)obj;
                if (id == aRef.InstanceId && classId == aRef.ClassId && companyId == aRef.CompanyId)
                    return true;
                else return false;
            }

            if (obj is AlfaInstance)
            {
                AlfaInstance anInst = (AlfaInstance)obj;
                if (id == anInst.id && classId == anInst.classId && companyId == anInst.companyId)
                    return true;
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Hashes a freshly built AlfaReference of the same three ids, so instances that compare
        /// equal by identity land in the same hash bucket as long as AlfaReference hashes
        /// consistently.
        /// </summary>
        public override int GetHashCode()
        {
            return Reference.GetHashCode();
        }
        #endregion

        #region DataQuality

        /// <summary>
        /// Rebuilds the changed-name list from the per-value changed flags, using the index match
        /// between Properties and GlobalProperties. It only runs when the class is supported by the
        /// data-quality configuration and has a table; otherwise the list is left as it is. Any
        /// exception is logged at debug level and swallowed, which can leave the list partly
        /// rebuilt.
        /// </summary>
        public void RefreshDataQualityChangedProperties()
        {
            try
            {
                if (DataQualityRulesManager.IsClassSupportedInDQRConfiguration(this.Class) && this.Class.HasTable)
                {
                    this._dataQualityChangedProperties.Clear();
                    for (int i = 0; i < this.Properties.Count; i++)
                    {
                        if (this.Properties[i].IsChanged())
                        {
                            string name = this.Class.GlobalProperties[i].Name;
                            this._dataQualityChangedProperties.Add(name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes to it change this instance's tracking.
        /// </summary>
        public AlfaStrArray DataQualityChangedProperties
        {
            get { return _dataQualityChangedProperties; }
        }

        /// <summary>
        /// Gives the value a reference property held before its most recent tracked change. The
        /// Hashtable indexer returns null for a name that was never recorded.
        /// </summary>
        public AlfaRefValue DataQualityOldRefValues(string aKey)
        {
            return (AlfaRefValue)_dataQualityOldRefValues[aKey];
        }

        /// <summary>
        /// Resets both kinds of data-quality tracking together. The per-value changed flags are not
        /// touched; ClearChangedValueFlag handles those.
        /// </summary>
        public void ClearDataQualityChangedProperties()
        {
            this._dataQualityChangedProperties.Clear();
            this._dataQualityOldRefValues.Clear();
        }

        #endregion DataQuality

        #region Relation

        /// <summary>
        /// Resolves the name against the owning class. An unknown name returns without adding
        /// anything, and the work is passed to the index overload.
        /// </summary>
        public void GetPropertyAsRelArray(string aPropName, AlfaRelationArray aRels)
        {
            int propIndex = owner.GetPropertyIndex(aPropName);
            if (propIndex < 0) return;
            GetPropertyAsRelArray(propIndex, aRels);
        }

        /// <summary>
        /// Appends one relation per target to the caller's array and never clears it. An undefined
        /// or missing value adds nothing. Each relation copies IsIntegrity from the property
        /// definition. For example, a reference array holding three targets adds three relations
        /// that share the same source index.
        /// </summary>
        public void GetPropertyAsRelArray(int anIndex, AlfaRelationArray aRels)
        {
            AlfaProperty oProp = owner.GlobalProperties[anIndex];
            AlfaValue oVal = properties[anIndex];
            if (oVal == null || !oVal.Defined()) return;

            // Reference arrays are cast to AlfaRefCValue and walked by Size(), one relation per
            // element.
            if (oVal.Type == AlfaValueType.ReferenceArray)
            {
                for (int i = 0; i < oVal.Size(); i++)
                {
                    AlfaRelation aRel = new AlfaRelation(this, anIndex);
                    aRel.ToRef = ((AlfaRefCValue)oVal).Datum[i];
                    aRel.IsIntegrity = oProp.IsIntegrity;
                    aRels.Add(aRel);
                }
            }

            // A single reference gives at most one relation. Values of any other type fall through
            // both checks and add nothing.
            if (oVal.Type == AlfaValueType.Reference)
            {
                AlfaRelation aRel = new AlfaRelation(this, anIndex);
                aRel.ToRef = ((AlfaRefValue)oVal).Datum;
                aRel.IsIntegrity = oProp.IsIntegrity;
                aRels.Add(aRel);
            }
        }
        #endregion

        #region UpdateInfo

        /// <summary>
        /// Stamps bookkeeping properties before a save. For a new instance the creation date,
        /// creation user and creation user reference are filled only when still undefined, so an
        /// imported creation stamp survives. When the thread's "Anonymization" data slot holds an
        /// IAlfaAnonymizationManager, the method returns before the last-update fields are touched.
        /// An error while reading the slot is logged and the stamping goes on.
        /// </summary>
        public void CreateUpdateInfo(string aUserName, AlfaReference oUserReference, DateTime aTime, bool bNew)
        {
            int index = -1;

            if (bNew == true)
            {
                // set the creation date at first save
                index = owner.GetPropertyIndex(CreationDateProperty);
                if (index >= 0 && !properties[index].Defined())
                    properties[index].Set(aTime);

                // set the creation user name at first save
                index = owner.GetPropertyIndex(CreationUserProperty);
                if (index >= 0 && !properties[index].Defined())
                    properties[index].Set(aUserName);

                // set the creation user reference at first save
                index = owner.GetPropertyIndex("CREATION_USER_REF");
                if (index >= 0 && !properties[index].Defined())
                    properties[index].Set(oUserReference);
            }

            try
            {
                // On anonymization there is a risk to trigger a SaveToDB which modifies the LastUpdate.
                if (System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("Anonymization")) is IAlfaAnonymizationManager)
                    return;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Server, "Error on CreateUpdateInfo - " + ex.Message + ".");
            }


            // Unlike the creation fields, last-update date and user are overwritten on every call
            // that reaches here, whether or not the instance is new.
            index = owner.GetPropertyIndex(LastUpdateProperty);
            if (index >= 0)
                properties[index].Set(aTime);

            index = owner.GetPropertyIndex(LastUpdateUserProperty);
            if (index >= 0)
                properties[index].Set(aUserName);
        }

        /// <summary>
        /// Builds a short status line. Last-update information wins over creation information. For
        /// example, with both dates set it returns "last update &lt;date&gt; by user &lt;name&gt;".
        /// With only a creation date it returns "created &lt;date&gt; by user &lt;name&gt;". With
        /// neither, or when the class lacks those properties, it returns an empty string. Dates
        /// come from each value's own ToString.
        /// </summary>
        public string GetUpdateString()
        {
            string createDate = "";
            string lastUpdateDate = "";
            string createUser = "";
            string lastUpdateUser = "";

            int index = owner.GetPropertyIndex(CreationDateProperty);
            if (index >= 0)
                createDate = properties[index].ToString();

            index = owner.GetPropertyIndex(LastUpdateProperty);
            if (index >= 0)
                lastUpdateDate = properties[index].ToString();

            index = owner.GetPropertyIndex(CreationUserProperty);
            if (index >= 0)
                createUser = properties[index].ToString();

            index = owner.GetPropertyIndex(LastUpdateUserProperty);
            if (index >= 0)
                lastUpdateUser = properties[index].ToString();


            // An undefined property value can still yield text here, since the check is only on
            // the ToString result being non-empty.
            if (lastUpdateDate != "")
            {
                return "last update " + lastUpdateDate + " by user " + lastUpdateUser;
            }

            if (createDate != "")
            {
                return "created " + createDate + " by user " + createUser;
            }

            return "";
        }

        /// <summary>
        /// Returns a 14-digit sortable stamp in the yyyyMMddHHmmss format. The last-update date is
        /// used when set, and the creation date otherwise. A datum that is null or not a DateTime
        /// is caught and treated as DateTime.MinValue. When both end up as MinValue, the method
        /// returns MinValue in the same format rather than an empty string.
        /// </summary>
        public string GetLastUpdate()
        {
            DateTime dtCreate = DateTime.MinValue;
            DateTime dtUpdate = DateTime.MinValue;
            int index;

            index = owner.GetPropertyIndex(CreationDateProperty);
            try
            {
                if (index >= 0)
                {
                    object oTemp = this.Properties[index].Datum;
                    if (oTemp != null)
                        dtCreate = (DateTime)oTemp;
                }
            }
            catch (Exception)
            {
                dtCreate = DateTime.MinValue;
            }

            index = owner.GetPropertyIndex(LastUpdateProperty);
            try
            {
                if (index >= 0)
                {
                    object oTemp = this.Properties[index].Datum;
                    if (oTemp != null)
                        dtUpdate = (DateTime)oTemp;
                }
            }
            catch (Exception)
            {
                dtUpdate = DateTime.MinValue;
            }

            if (dtUpdate != DateTime.MinValue)
                return dtUpdate.ToString("yyyyMMddHHmmss");

            return dtCreate.ToString("yyyyMMddHHmmss");
        }
        #endregion UpdateInfo

        #region Compare

        /// <summary>
        /// Orders by identity only, through AlfaReference.CompareTo on a freshly built reference.
        /// </summary>
        public int CompareTo(AlfaReference aRef)
        {
            return Reference.CompareTo(aRef);
        }

        /// <summary>
        /// Accepts an AlfaReference or an AlfaInstance. Any other object type throws
        /// InvalidCastException from the cast, and null throws NullReferenceException when
        /// Reference is read from the null result.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is AlfaReference)
                return CompareTo((AlfaReference)obj);

            AlfaReference aRef = ((AlfaInstance)(obj)).Reference;
            return CompareTo(aRef);
        }
        #endregion

        #region Set

        /// <summary>
        /// Overwrites identity, guid, values, owner and mandates from another instance, as the copy
        /// constructor does. Dirty state, the clone flag, lastUpdate, Tag and data-quality tracking
        /// stay as they were.
        /// </summary>
        public void Set(AlfaInstance anInstance)
        {
            id = anInstance.id;
            classId = anInstance.classId;
            companyId = anInstance.companyId;
            guid = anInstance.guid;
            properties.Set(anInstance.properties);
            owner = anInstance.owner;
            mandates = anInstance.mandates;
        }

        /// <summary>
        /// Replaces any existing guid. Nothing else in this class creates one; the XML and binary
        /// readers only copy a guid in.
        /// </summary>
        public void CreateGuid()
        {
            guid = AlfaGuid.New();
        }
        #endregion

        #region Properties
        public int Id { get { return id; } set { id = value; } }

        public int ClassId { get { return classId; } set { classId = value; } }

        public int CompanyId { get { return companyId; } set { companyId = value; } }

        public object Tag { get; set; }

        /// <summary>
        /// The setter raises IsDirty only when the mask really changes, so assigning the current
        /// value leaves the dirty state alone.
        /// </summary>
        public int Mandates
        {
            get { return mandates; }
            set
            {
                if (mandates != value)
                {
                    mandates = value;
                    IsDirty = true;
                }
            }
        }//Mandate: 513 AlfaCore

        public bool IsClone { get { return bClone; } set { bClone = value; } }

        public string Guid { get { return guid; } set { guid = value; } }

        public AlfaValArray Properties { get { return properties; } }

        /// <summary>
        /// Sets the owner only. The value array is not rebuilt, so a new class should be followed
        /// by InitValues to keep slots and properties aligned.
        /// </summary>
        public AlfaClass Class { get { return owner; } set { owner = value; } }

        /// <summary>
        /// Builds a new AlfaReference on each read from the current ids, so later changes to Id,
        /// ClassId or CompanyId are not reflected in a reference taken earlier.
        /// </summary>
        public AlfaReference Reference { get { return new AlfaReference(classId, id, companyId); } }

        public bool IsDirty { get { return dirty; } set { dirty = value; } }

        /// <summary>
        /// An id of 0 or below counts as temporary. A default-constructed instance with id 0 is
        /// temporary, and id 1 is not.
        /// </summary>
        public bool IsTemp { get { if (id > 0) return false; else return true; } }

        /// <summary>
        /// Builds a new five-name array on each call, so callers may change the result without
        /// affecting one another.
        /// </summary>
        public static AlfaStrArray ChangeInfoProperties
        {
            get
            {
                AlfaStrArray oStrs = new AlfaStrArray();
                oStrs.Add(CreationDateProperty);
                oStrs.Add(CreationUserProperty);
                oStrs.Add(LastUpdateProperty);
                oStrs.Add(LastUpdateUserProperty);
                oStrs.Add(UpdateHistoryProperty);
                return oStrs;
            }
        }

        public DateTime LastUpdate { get { return lastUpdate; } set { lastUpdate = value; } }
        #endregion

        #region Equal

        /// <summary>
        /// Compares against the lastUpdate field, not the LAST_UPDATE property value.
        /// </summary>
        public bool Equals(DateTime curStamp)
        {
            if (lastUpdate.Equals(curStamp))
                return true;
            else return false;
        }
        #endregion

        #region Compare

        /// <summary>
        /// Orders the lastUpdate field against the given time with DateTime.CompareTo: negative
        /// when the field is earlier, zero when equal, positive when later.
        /// </summary>
        public int CompareTo(DateTime curTime)
        {
            return lastUpdate.CompareTo(curTime);
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Replaces the value array with one fresh value per global property, in the same order,
        /// which sets up the index match the rest of the class relies on. A null class leaves an
        /// empty array. Properties with a default get a copy of it, and the others get an empty
        /// value of their type from AlfaValue.MakeValue.
        /// </summary>
        public void InitValues(AlfaClass aClass)
        {
            if (aClass == null)
            {
                properties = new AlfaValArray();
                return;
            }
            AlfaPropertyArray aProps = aClass.GlobalProperties;
            properties = new AlfaValArray(aProps.Count);

            if (aProps.Count != 0)
            {
                properties = new AlfaValArray(aProps.Count);
                for (int i = 0; i < aProps.Count; ++i)
                {
                    AlfaProperty prop = aProps[i];
                    if (prop.DefaultValue != null)
                    {
                        // The default is copied so that later edits do not alter the class's
                        // shared default value. Its changed flag is cleared so a fresh instance
                        // reports no changes.
                        AlfaValue oVal = prop.DefaultValue.GetCopy();
                        oVal.ClearChanged();
                        properties.Add(oVal);
                    }
                    else
                    {
                        AlfaValue aVal = AlfaValue.MakeValue(aProps[i].Type);
                        aVal.ClearChanged();
                        properties.Add(aVal);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the stereotype to the class name when the class uses stereotypes and the
        /// "Stereotype" string value is defined. For example, class "Req" with stereotype "Func"
        /// gives "Req:Func". Without a defined stereotype it gives just "Req".
        /// </summary>
        public string ClassAndStereotypeName
        {
            get
            {
                string sClassStereotype = owner.Name;
                if (owner.HasStereotypes)
                {
                    AlfaStrValue niceValue = GetStrValue("Stereotype");
                    if (niceValue is AlfaStrValue && niceValue.Defined())
                        sClassStereotype = sClassStereotype + ":" + niceValue.Datum;
                }
                return sClassStereotype;
            }
        }

        /// <summary>
        /// Returns the defined "Stereotype" value, or an empty string when the class has no
        /// stereotypes or the value is missing, undefined or not a string.
        /// </summary>
        public string StereotypeName
        {
            get
            {
                if (owner.HasStereotypes)
                {
                    AlfaStrValue niceValue = GetStrValue("Stereotype");
                    if (niceValue is AlfaStrValue && niceValue.Defined())
                        return niceValue.Datum;
                }
                return "";
            }
        }
        #endregion

        #region Write
        /// <summary>
        /// Writes values only, with no identity or mandates. It pairs with GetFromBuffer, which
        /// expects the same layout.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            properties.PutIntoBuffer(aBuffer);
        }

        public void PutIntoStream(BinaryWriter aWriter)
        {
            properties.PutIntoStream(aWriter);
        }
        #endregion

        #region Read
        /// <summary>
        /// Empties the array before reading, so the result holds only the values from the buffer.
        /// Identity fields are left unchanged.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            properties.Clear();
            properties.GetFromBuffer(aBuffer);
        }

        /// <summary>
        /// Stream counterpart of GetFromBuffer: clears, then reads values only.
        /// </summary>
        public void GetFromStream(BinaryReader aReader)
        {
            properties.Clear();
            properties.GetFromStream(aReader);
        }
        #endregion

        #region Write
        /// <summary>
        /// Full layout: id, classId, companyId, guid, values, then mandates as an int.
        /// GetFromBufferComplete reads the same sequence, so the two must change together.
        /// </summary>
        public void PutIntoBufferComplete(AlfaBuffer aBuffer)
        {
            aBuffer.Put(id);
            aBuffer.Put(classId);
            aBuffer.Put(companyId);
            aBuffer.Put(guid);
            properties.PutIntoBuffer(aBuffer);
            aBuffer.Put(mandates);//Mandate: 513 AlfaCore
        }

        /// <summary>
        /// Stream form of the same full layout, read back by GetFromStreamComplete.
        /// </summary>
        public void PutIntoStreamComplete(BinaryWriter aWriter)
        {
            aWriter.Write(id);
            aWriter.Write(classId);
            aWriter.Write(companyId);
            aWriter.Write(guid);
            properties.PutIntoStream(aWriter);
            aWriter.Write(mandates);//Mandate: 513 AlfaCore
        }

        /// <summary>
        /// Falls back to the plain full write unless both the class is marked for anonymization and
        /// the caller asks for it. Only the value section changes: the values receive the anonymize
        /// flag, while identity and mandates are written as usual.
        /// </summary>
        public void PutIntoStreamComplete(BinaryWriter aWriter, bool bAnonymize)
        {
            if (!(Class.ShouldBeAnonymized && bAnonymize))
            {
                PutIntoStreamComplete(aWriter);
                return;
            }
            aWriter.Write(id);
            aWriter.Write(classId);
            aWriter.Write(companyId);
            aWriter.Write(guid);
            properties.PutIntoStream(aWriter, null, bAnonymize);
            aWriter.Write(mandates);//Mandate: 513 AlfaCore
        }
        #endregion

        #region Read
        /// <summary>
        /// Reads the full layout in writer order. A null value array is replaced before reading.
        /// </summary>
        public void GetFromBufferComplete(AlfaBuffer aBuffer)
        {
            id = aBuffer.GetInt();
            classId = aBuffer.GetInt();
            companyId = aBuffer.GetInt();
            guid = aBuffer.GetString();
            if (properties == null)
                properties = new AlfaValArray();

            properties.GetFromBuffer(aBuffer);
            // The trailing field depends on AlfaRunTimeEnv.AdbVersion. Below 516 a single byte is
            // read and thrown away and mandates keep their current value. From 516 on, the
            // mandates int is read. The two checks cover every version between them, so exactly
            // one branch runs.
            if (AlfaRunTimeEnv.AdbVersion < 516) //Mandate: 513 AlfaCore
                aBuffer.GetByte(); //Deleted
            if (AlfaRunTimeEnv.AdbVersion >= 516) //Mandate: 513 AlfaCore
                mandates = aBuffer.GetInt();
        }

        /// <summary>
        /// Stream counterpart of GetFromBufferComplete, with the same field order and the same
        /// version switch for the trailing field.
        /// </summary>
        public void GetFromStreamComplete(BinaryReader aReader)
        {
            id = aReader.ReadInt32();
            classId = aReader.ReadInt32();
            companyId = aReader.ReadInt32();
            guid = aReader.ReadString();
            if (properties == null)
                properties = new AlfaValArray();

            properties.GetFromStream(aReader);
            if (AlfaRunTimeEnv.AdbVersion < 516) //Mandate: 513 AlfaCore
                aReader.ReadByte(); //Deleted
            if (AlfaRunTimeEnv.AdbVersion >= 516) //Mandate: 513 AlfaCore
                mandates = aReader.ReadInt32();
        }
        #endregion

        #region Others
        /// <summary>
        /// Example: class 12, instance 345, company 1 and guid "g" give "12-345-1 g". With an empty
        /// guid the text ends in a trailing space.
        /// </summary>
        public override string ToString()
        {
            return classId.ToString() + "-" + id.ToString() + "-" + companyId.ToString() + " " + guid;
        }

        /// <summary>
        /// Picks a display label by fallback. First the raw value of "Name", "NAME" or "ShortName".
        /// Then the first defined String property, then DateTime, Time, Date, Integer and Real
        /// properties in that order, each shown as "Prop: value". Finally the reference text. For
        /// example, with no string or date values and an Integer "Count" of 5, the result is
        /// "Count: 5".
        /// </summary>
        public string GetDefaultImage()
        {
            AlfaStrValue strVal;
            strVal = GetStrValue("Name");
            if (strVal != null)
                if (strVal.Defined())
                    return strVal.Datum;

            strVal = GetStrValue("NAME");
            if (strVal != null)
                if (strVal.Defined())
                    return strVal.Datum;

            strVal = GetStrValue("ShortName");
            if (strVal != null)
                if (strVal.Defined())
                    return strVal.Datum;

            int i;
            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.String)
                {
                    strVal = GetStrValue(oProp.Name);
                    if (strVal != null)
                        if (strVal.Defined())
                            return oProp.Name + ": " + strVal.Datum;
                }
            }

            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.DateTime)
                {
                    AlfaValue v = GetValue(oProp.Name);
                    if (v != null)
                        if (v.Defined())
                            return oProp.Name + ": " + v.Datum.ToString();
                }
            }

            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.Time)
                {
                    AlfaValue v = GetValue(oProp.Name);
                    if (v != null)
                        if (v.Defined())
                            return oProp.Name + ": " + v.Datum.ToString();
                }
            }

            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.Date)
                {
                    AlfaValue v = GetValue(oProp.Name);
                    if (v != null)
                        if (v.Defined())
                            return oProp.Name + ": " + v.Datum.ToString();
                }
            }

            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.Integer)
                {
                    AlfaValue v = GetValue(oProp.Name);
                    if (v != null)
                        if (v.Defined())
                            return oProp.Name + ": " + v.Datum.ToString();
                }
            }

            for (i = 0; i < Class.GlobalProperties.Count; i++)
            {
                AlfaProperty oProp = Class.GlobalProperties[i];
                if (oProp.Type == AlfaValueType.Real)
                {
                    AlfaValue v = GetValue(oProp.Name);
                    if (v != null)
                        if (v.Defined())
                            return oProp.Name + ": " + v.Datum.ToString();
                }
            }

            return Reference.ToString();
        }
        #endregion

        #region Values
        public AlfaValue GetValue(int anIndex)
        {
            return properties[anIndex];
        }

        /// <summary>
        /// Marks the stored slot changed when the old and new values differ by
        /// EqualsPrimaryNotDefined; translations are compared only when the flag asks for it. For
        /// classes with an "Artifact" parent and a table, it also adds the name once to the changed
        /// list. For reference properties with type information, it records the old value.
        /// Exceptions are logged at debug level and swallowed, so a failed comparison never stops
        /// the write.
        /// </summary>
        private void CheckValueChanged(AlfaValue initialValue, AlfaValue finalValue, string aName, bool bCheckValueTranslationsForCopy = false)
        {
            try
            {
                if (!initialValue.EqualsPrimaryNotDefined(finalValue, bCheckValueTranslationsForCopy))
                {
                    // Resolves the name again because pseudo-names such as REFSTR return -1 here,
                    // which ends tracking for values that have no slot.
                    int i = owner.GetPropertyIndex(aName);
                    if (i == -1)
                        return;

                    AlfaValue propValue = properties[i];
                    propValue.SetChanged();
                    if (Class.HasParent("Artifact") && Class.HasTable)
                    {
                        //RF-0008230
                        if (!_dataQualityChangedProperties.Contains(aName))
                            _dataQualityChangedProperties.Add(aName);

                        //RF-0008311
                        AlfaProperty prop = Class.GlobalProperties.Find(aName);
                        if (prop != null &&
                            prop.Type == AlfaValueType.Reference &&
                            prop.TypeInfo.Count > 0)
                        {
                            // The entry is overwritten on each tracked change, so it holds the
                            // value from just before the most recent change. For example, after A
                            // is changed to B and then to C, the entry holds B.
                            if (propValue is AlfaRefValue || initialValue is AlfaRefValue)
                                _dataQualityOldRefValues[aName] = initialValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Two names bypass the schema. "REFSTR", in any case, returns a new string value of the
        /// reference. "MANDATEMASK", only in exact upper case, returns a new int value of Mandates.
        /// Neither is backed by the value array. Any other unknown name gives null.
        /// </summary>
        public AlfaValue GetValue(string aName)
        {
            if (aName.ToUpperInvariant() == "REFSTR")
                return new AlfaStrValue(Reference.ToString()); //AlfaReference.ToString
            if (aName == "MANDATEMASK") //Mandate: 513 AlfaCore
                return new AlfaIntValue(Mandates);
            int i = owner.GetPropertyIndex(aName);
            if (i == -1) return null;
            return properties[i];
        }

        /// <summary>
        /// Unknown names are skipped, so the result can be shorter than the request and positions
        /// can drift. For example, ["A","X","B"] with X unknown gives two values, for A and B.
        /// </summary>
        public AlfaValArray GetValues(AlfaStrArray aPropNames)
        {
            AlfaValArray oArr = new AlfaValArray();
            for (int i = 0; i < aPropNames.Count; i++)
            {
                string sPropName = aPropNames[i];
                AlfaValue oVal = GetValue(sPropName);
                if (oVal != null)
                    oArr.Add(oVal);
            }
            return oArr;
        }

        /// <summary>
        /// Each typed getter returns the stored value object itself or null. It is null when the
        /// name is unknown or the value's Type is not the expected one, so the cast after the check
        /// matches the type.
        /// </summary>
        public AlfaStrValue GetStrValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.String)
                return null;
            return (AlfaStrValue)aVal;
        }

        public AlfaIntValue GetIntValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Integer) return null;
            return (AlfaIntValue)aVal;
        }

        public AlfaRealValue GetRealValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Real) return null;
            return (AlfaRealValue)aVal;
        }

        public AlfaBoolValue GetBoolValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Boolean) return null;
            return (AlfaBoolValue)aVal;
        }

        /// <summary>
        /// Date, DateTime and Time values are all accepted here, because each is handled as
        /// AlfaDateTimeValue.
        /// </summary>
        public AlfaDateTimeValue GetDateTimeValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Date &&
                aVal.Type != AlfaValueType.DateTime &&
                aVal.Type != AlfaValueType.Time) return null;
            return (AlfaDateTimeValue)aVal;
        }

        public AlfaRefValue GetRefValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Reference) return null;
            return (AlfaRefValue)aVal;


        }

        public AlfaBindataValue GetBindataValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Bindata) return null;
            return (AlfaBindataValue)aVal;
        }

        public AlfaUrlValue GetUrlValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Url) return null;
            return (AlfaUrlValue)aVal;
        }

        public AlfaEmailValue GetEmailValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Email) return null;
            return (AlfaEmailValue)aVal;
        }

        public AlfaBufferValue GetByteCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.ByteArray) return null;
            return (AlfaBufferValue)aVal;
        }

        public AlfaRefCValue GetRefCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.ReferenceArray) return null;
            return (AlfaRefCValue)aVal;
        }

        public AlfaStrCValue GetStrCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.StringArray) return null;
            return (AlfaStrCValue)aVal;
        }

        public AlfaBindataCValue GetBindataCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.BindataArray) return null;
            return (AlfaBindataCValue)aVal;
        }

        public AlfaTextValue GetTextValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.Text) return null;
            return (AlfaTextValue)aVal;
        }

        public AlfaIntCValue GetIntCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.IntegerArray) return null;
            return (AlfaIntCValue)aVal;
        }

        public AlfaRealCValue GetRealCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.RealArray) return null;
            return (AlfaRealCValue)aVal;
        }

        public AlfaDateTimeCValue GetDateTimeCValue(string aName)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return null;
            if (aVal.Type != AlfaValueType.DateTimeArray) return null;
            return (AlfaDateTimeCValue)aVal;
        }

        /// <summary>
        /// Clears by position without copying the old value, so no changed flag or data-quality
        /// entry is produced; only IsDirty is raised. An out-of-range index fails in the array
        /// indexer.
        /// </summary>
        public void ClearValue(int anIndex)
        {
            properties[anIndex].Clear();
            IsDirty = true;
        }

        /// <summary>
        /// Copies the value before clearing so the change can be detected. With the translation
        /// flag the copy keeps translations, so clearing a value that only had translations still
        /// counts as a change. An unknown name does nothing.
        /// </summary>
        public void ClearValue(string aName, bool bCheckValueTranslationsForCopy = false)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
            {
                AlfaValue oOldVal = aVal.GetCopy(bCheckValueTranslationsForCopy);
                aVal.Clear();
                CheckValueChanged(oOldVal, aVal, aName, bCheckValueTranslationsForCopy);
                IsDirty = true;
            }
        }

        /// <summary>
        /// The string form goes to whatever type the slot has, and AlfaValue.Set(string) handles
        /// the conversion. The old value is copied first so CheckValueChanged can compare.
        /// </summary>
        public void PutValue(string aName, string aStr)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
            {
                AlfaValue oOldVal = aVal.GetCopy();
                aVal.Set(aStr);

                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Only numeric slots accept an int; for other slot types the call does nothing and the
        /// dirty state is unchanged.
        /// </summary>
        public void PutValue(string aName, int anInt)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
                if (aVal.IsNumeric())
                {
                    AlfaValue oOldVal = aVal.GetCopy();
                    aVal.Set(anInt);
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                }
        }

        /// <summary>
        /// Same rule as the int overload: applied only when the slot reports IsNumeric.
        /// </summary>
        public void PutValue(string aName, double aDouble)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
                if (aVal.IsNumeric())
                {
                    AlfaValue oOldVal = aVal.GetCopy();
                    aVal.Set(aDouble);

                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                }
        }

        /// <summary>
        /// Accepted by Date, DateTime and Time slots only; the value's own Set decides how much of
        /// the DateTime it keeps.
        /// </summary>
        public void PutValue(string aName, DateTime aDate)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
                if (aVal.Type == AlfaValueType.Date ||
                    aVal.Type == AlfaValueType.DateTime ||
                    aVal.Type == AlfaValueType.Time)
                {
                    AlfaValue oOldVal = aVal.GetCopy();
                    aVal.Set(aDate);
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                }
        }

        /// <summary>
        /// Applied to Boolean slots only.
        /// </summary>
        public void PutValue(string aName, bool aBool)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null && aVal.Type == AlfaValueType.Boolean)
            {
                AlfaValue oOldVal = aVal.GetCopy();
                aVal.Set(aBool);

                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// For Reference and ReferenceArray slots the reference is passed to Set. For other types
        /// nothing is set, yet the comparison still runs and IsDirty is raised.
        /// </summary>
        public void PutValue(string aName, AlfaReference aRef)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
            {
                AlfaValue oOldVal = aVal.GetCopy();
                if (aVal.Type == AlfaValueType.Reference)
                {
                    aVal.Set(aRef);
                }
                if (aVal.Type == AlfaValueType.ReferenceArray)
                {
                    aVal.Set(aRef);
                }
                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Replaces a whole reference array and applies only to ReferenceArray slots.
        /// AdjoinRefValue and RemoveRefValue change one element at a time.
        /// </summary>
        public void PutValue(string aName, AlfaRefArray aRefArray)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null && aVal.Type == AlfaValueType.ReferenceArray)
            {
                AlfaValue oOldVal = aVal.GetCopy();
                aVal.Set(aRefArray);
                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// A string list is accepted by Text, StringArray and BindataArray slots, each of which
        /// interprets it through its own Set.
        /// </summary>
        public void PutValue(string aName, AlfaStrArray anArray)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
                if (aVal.Type == AlfaValueType.Text ||
                    aVal.Type == AlfaValueType.StringArray ||
                    aVal.Type == AlfaValueType.BindataArray)
                {
                    AlfaValue oOldVal = aVal.GetCopy();
                    aVal.Set(anArray);
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                }
        }

        /// <summary>
        /// Applied only to IntegerArray slots; other slot types are left unchanged.
        /// </summary>
        public void PutValue(string aName, AlfaIntArray anArray)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null && aVal.Type == AlfaValueType.IntegerArray)
            {
                AlfaValue oOldVal = aVal.GetCopy();
                aVal.Set(anArray);
                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Applied only to RealArray slots; other slot types are left unchanged.
        /// </summary>
        public void PutValue(string aName, AlfaRealArray anArray)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal != null)
                if (aVal.Type == AlfaValueType.RealArray)
                {
                    AlfaValue oOldVal = aVal.GetCopy();
                    aVal.Set(anArray);
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                }
        }

        /// <summary>
        /// Copies the content of the given value into the existing slot object, so the slot keeps
        /// its identity within the value array.
        /// </summary>
        public void PutValue(string aName, AlfaValue aVal)
        {
            AlfaValue oVal = GetValue(aName);
            if (oVal != null)
            {
                AlfaValue oOldVal = oVal.GetCopy();
                oVal.Set(aVal);

                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Untyped form: the slot's Set(object) handles conversion, and any exception it throws is
        /// not caught here.
        /// </summary>
        public void PutValue(string aName, object aVal)
        {
            AlfaValue oVal = GetValue(aName);
            if (oVal != null)
            {
                AlfaValue oOldVal = oVal.GetCopy();
                oVal.Set(aVal);

                CheckValueChanged(oOldVal, oVal, aName);
                IsDirty = true;
            }
        }
        #endregion

        #region PropertyHandling
        /// <summary>
        /// Returns null for an unknown name; otherwise the slot decides what translation to return
        /// for the culture.
        /// </summary>
        public AlfaTrValue GetValueTranslation(string aName, int culture)
        {
            AlfaValue oVal = GetValue(aName);
            if (oVal != null) //Mandate
                return oVal.GetTranslation(culture);
            return null;
        }

        /// <summary>
        /// The translation flag makes both the copy and the comparison include translations, so
        /// changing only one culture's text still marks the slot changed and dirty.
        /// </summary>
        public void PutValueTranslation(string aName, string strVal, int culture)
        {
            bool bCheckValueTranslationsForCopy = true;
            AlfaValue oVal = GetValue(aName);
            if (oVal != null)
            {
                AlfaValue oOldVal = oVal.GetCopy(bCheckValueTranslationsForCopy);
                oVal.PutTranslation(strVal, culture);

                CheckValueChanged(oOldVal, oVal, aName, bCheckValueTranslationsForCopy);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Applies only when the slot is an AlfaTextValue. The comparison runs without the
        /// translation flag.
        /// </summary>
        public void PutValueRichText(string aName, string strVal, int culture, int defaultMMCulture)
        {
            AlfaValue oVal = GetValue(aName);
            if (oVal != null && oVal is AlfaTextValue)
            {
                AlfaValue oOldVal = oVal.GetCopy();
                (oVal as AlfaTextValue).PutRichTextTrValue(strVal, culture, defaultMMCulture);

                CheckValueChanged(oOldVal, oVal, aName);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Compares with translations included, so removing one culture's text is detected as a
        /// change. IsDirty is not set here.
        /// </summary>
        public void ClearValueTranslation(string aName, int culture)
        {
            bool bCheckValueTranslationsForCopy = true;
            AlfaValue oVal = GetValue(aName);
            if (oVal != null)
            {
                AlfaValue oOldVal = oVal.GetCopy(bCheckValueTranslationsForCopy);
                oVal.ClearTranslation(culture);

                CheckValueChanged(oOldVal, oVal, aName, bCheckValueTranslationsForCopy);
            }
        }
        #endregion

        #region RefValue
        /// <summary>
        /// Adds one reference and returns where it went. An undefined array is set to hold just
        /// that reference and 0 is returned. Otherwise the reference is appended and its index is
        /// returned: with two entries already present, it returns 2. The method returns -1 for an
        /// unknown name, a reference already present, the same single reference already set, or a
        /// slot of any other type.
        /// </summary>
        public int AdjoinRefValue(string aName, AlfaReference aRef)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null)
                return -1;

            AlfaValue oOldVal = aVal.GetCopy();
            if (aVal.Type == AlfaValueType.ReferenceArray)
            {
                if (!aVal.Defined())
                {
                    aVal.Set(aRef);
                    IsDirty = true;
                    CheckValueChanged(oOldVal, aVal, aName);

                    return 0;
                }
                else
                {
                    // Duplicates are found by IndexOf, so the array never holds the same reference
                    // twice through this method.
                    if (((AlfaRefCValue)aVal).Datum.IndexOf(aRef) != -1)
                        return -1;

                    int count = ((AlfaRefCValue)aVal).Datum.Count;
                    ((AlfaRefCValue)aVal).Datum.Add(aRef);
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                    return count;
                }
            }
            // For a single-reference slot, any different reference replaces the current one and
            // the call returns 0.
            if (aVal.Type == AlfaValueType.Reference)
            {
                if (aVal.Defined() && ((AlfaRefValue)aVal).Datum.Equals(aRef))
                    return -1;

                aVal.Set(aRef);
                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Removes one reference and returns the index it held. For example, removing B from
        /// [A,B,C] returns 1 and leaves [A,C]. It returns -1 when the name is unknown, the slot is
        /// undefined, the reference is absent or the type does not hold references. A single
        /// reference that matches is cleared and the call returns 0.
        /// </summary>
        public int RemoveRefValue(string aName, AlfaReference aRef)
        {
            AlfaValue aVal = GetValue(aName);
            if (aVal == null) return -1;
            AlfaValue oOldVal = aVal.GetCopy();
            if (aVal.Type == AlfaValueType.ReferenceArray)
            {
                if (!aVal.Defined()) return -1;
                int i = ((AlfaRefCValue)aVal).Datum.IndexOf(aRef);
                if (i == -1)
                    return -1;

                ((AlfaRefCValue)aVal).Datum.RemoveAt(i);
                // Removing the last element clears the value, so an emptied array counts as
                // undefined rather than as an empty list.
                if (((AlfaRefCValue)aVal).Datum.Count == 0)
                    aVal.Clear();
                CheckValueChanged(oOldVal, aVal, aName);
                IsDirty = true;
                return i;
            }
            if (aVal.Type == AlfaValueType.Reference)
            {
                if (!aVal.Defined()) return -1;
                if (((AlfaRefValue)aVal).Datum.Equals(aRef))
                {
                    aVal.Clear();
                    CheckValueChanged(oOldVal, aVal, aName);
                    IsDirty = true;
                    return 0;
                }
                return -1;
            }
            return -1;
        }
        #endregion

        #region Debug
        /// <summary>
        /// Builds a multi-line dump: the reference, guid and class, then one line per value.
        /// Undefined parts show as "&lt;undefined&gt;". Property names are printed only when an
        /// owner exists. Text and string-array values are split into entries, each printed on its
        /// own doubly indented line.
        /// </summary>
        public string DebugImage()
        {
            string printStr = Reference.ToString();

            if (!string.IsNullOrEmpty(guid))
                printStr += " Guid = " + guid;
            else
                printStr += " Guid = <undefined>";

            if (owner != null)
                printStr += " Class = " + owner.Name;
            else
                printStr += " Class = <undefined>";
            printStr += "\r\n";

            if (properties == null)
                printStr += "Properties = <undfined>\r\n";
            else
            {
                string sTab = "   ";

                for (int i = 0; i < properties.Count; i++)
                {
                    if (owner != null)
                        printStr += sTab + owner.GlobalProperties[i].Name + " = ";
                    if (properties[i].Defined())
                    {
                        switch (properties[i].Type)
                        {
                            case AlfaValueType.Text:
                                {
                                    AlfaStrArray aStrArr = new AlfaStrArray();
                                    aStrArr.Set(properties[i].ToString());
                                    printStr += sTab + "\r\n";
                                    for (int j = 0; j < aStrArr.Count; j++)
                                        printStr += sTab + sTab + aStrArr[j] + "\r\n";
                                }
                                break;
                            case AlfaValueType.StringArray:
                                {
                                    printStr += sTab + "\r\n";
                                    AlfaStrCValue aStrValue = (AlfaStrCValue)properties[i];
                                    for (int j = 0; j < aStrValue.Datum.Count; j++)
                                        printStr += sTab + sTab + aStrValue.Datum[j] + "\r\n";
                                }
                                break;
                            default:
                                printStr += properties[i].ToString() + "\r\n";
                                break;
                        }
                    }
                    else
                    {
                        printStr += "<undefined>" + "\r\n";
                    }
                }
            }
            return printStr;
        }
        #endregion

        #region ValueChanged

        /// <summary>
        /// True as soon as any slot reports IsChanged; an empty array gives false.
        /// </summary>
        public bool HasChangedValues()
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].IsChanged())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clears every slot's changed flag but leaves IsDirty and the data-quality lists
        /// untouched.
        /// </summary>
        public void ClearChangedValueFlag()
        {
            for (int i = 0; i < properties.Count; i++)
                properties[i].ClearChanged();
        }
        #endregion

        #region ReadXml

        /// <summary>
        /// Reads an AlfaInstance element. The flag chooses which attribute resolves the class
        /// during the attribute pass: "NAME", "GUID" or "ID". An attribute that names an unknown
        /// class throws AlfaCoreException. Then each AlfaPropertyValue child is read into the
        /// rebuilt values, and the method returns at the first end element the reader reaches.
        /// </summary>
        public void ReadXml(XmlReader reader, AlfaModelSource ms, string flag)
        {
            // Any earlier values are discarded here and rebuilt only if a class is found further
            // down.
            properties = null;
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "ClassName")
                {
                    if (flag == "NAME")
                    {
                        string sClassName = reader.Value;
                        owner = ms.FindClassByName(sClassName);
                        if (owner == null)
                            throw new AlfaCoreException(Tr.Translate("Class ") + sClassName + Tr.Translate(" has not been found."));
                    }
                }
                else if (reader.Name == "ClassGuid")
                {
                    if (flag == "GUID")
                    {
                        string sClassName = reader.Value;
                        owner = ms.FindClassByGuid(reader.Value);
                        if (owner == null)
                            throw new AlfaCoreException(Tr.Translate("Class ") + sClassName + Tr.Translate(" has not been found."));
                    }
                }
                else if (reader.Name == "ClassId")
                {
                    classId = Convert.ToInt32(reader.Value);
                    if (flag == "ID")
                    {
                        owner = ms.FindClassById(classId);
                        if (owner == null)
                            throw new AlfaCoreException(Tr.Translate("Class ") + classId.ToString() + Tr.Translate(" has not been found."));
                    }
                }
                else if (reader.Name == "Id")
                {
                    id = Convert.ToInt32(reader.Value, 10);
                }
                else if (reader.Name == "Guid")
                    guid = reader.Value;
                else if (reader.Name == "Mandates") //Mandate: 513 AlfaCore
                    mandates = Convert.ToInt32(reader.Value, 10);
            }
            reader.MoveToElement();

            // After the attributes, the owner is looked up again by classId whatever the flag was,
            // and the values are reset to that class's defaults before any child values are
            // applied.
            owner = ms.FindClassById(classId);
            if (owner != null)
                InitValues(owner);

            // An empty element has no children or end tag, so reading stops after the attributes.
            if (!reader.IsEmptyElement)
                while (reader.Read()) // read until end 
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            if (reader.Name == "AlfaPropertyValue")
                                ReadPropertyValueXml(reader);
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
        }

        /// <summary>
        /// Reads identity and mandates from attributes without resolving a class. Owner and values
        /// must already be in place for the child property values to find their slots. CompanyId is
        /// parsed with AlfaValueConverter.StrToInt, while Id and ClassId use XmlConvert.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Guid")
                    guid = reader.Value;
                else if (reader.Name == "Id")
                    id = XmlConvert.ToInt32(reader.Value);
                else if (reader.Name == "ClassId")
                    classId = XmlConvert.ToInt32(reader.Value);
                else if (reader.Name == "CompanyId")
                    companyId = AlfaValueConverter.StrToInt(reader.Value);
                else if (reader.Name == "Mandates") //Mandate: 513 AlfaCore
                    mandates = Convert.ToInt32(reader.Value, 10);
            }
            reader.MoveToElement();

            if (!reader.IsEmptyElement)
                while (reader.Read()) // read until end
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // The node is an element.
                            if (reader.Name == "AlfaPropertyValue")
                                ReadPropertyValueXml(reader);
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
        }

        /// <summary>
        /// Reads a Name/Val attribute pair into the named value through the string PutValue. Val is
        /// only applied when Name has already been seen, so with Val listed before Name the value
        /// is ignored. The rest of the element is skipped up to its end tag.
        /// </summary>
        public void ReadValueXml(XmlReader reader)
        {
            string sName = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    sName = reader.Value;
                else if (reader.Name == "Val")
                    if (properties != null)
                        if (sName != "")
                            PutValue(sName, reader.Value);
            }
            reader.MoveToElement();

            if (!reader.IsEmptyElement)
                while (reader.Read()) // read until end
                {
                    if (reader.NodeType == XmlNodeType.EndElement)
                        break;
                }
        }

        /// <summary>
        /// Parses one AlfaPropertyValue element into a new value of the declared type, then copies
        /// it into the named slot and marks that slot changed. A missing Type leaves the type at 0
        /// and throws; an unknown type name makes Enum.Parse throw. For an unknown property name
        /// the datum is still read and then dropped. This path neither raises IsDirty nor fills the
        /// data-quality lists.
        /// </summary>
        public void ReadPropertyValueXml(XmlReader reader)
        {
            string sName = "";
            AlfaValueType aType = 0;

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                    sName = reader.Value;
                else if (reader.Name == "Type")
                    aType = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), reader.Value);
            }

            if (aType == 0)
                throw new AlfaCoreException(Tr.Translate("Unknown AlfaValue type."));

            AlfaValue propVal = AlfaValue.MakeValue(aType);
            propVal.ReadXmlDatum(reader);

            AlfaValue oVal = GetValue(sName);
            if (oVal != null)
            {
                oVal.Set(propVal);
                oVal.SetChanged();
            }
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Writes all global properties, leaving reference properties out, through the full
        /// overload.
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            AlfaStrArray strProps = Class.GetGlobalPropertiesNames();
            WriteXml(xmlWriter, strProps, false);
        }

        /// <summary>
        /// Shorter form that writes only the class name, the reference text and mandates as
        /// attributes, without the separate ids or guids. Values are filtered the same way as in
        /// the full writer.
        /// </summary>
        public virtual void WriteXmlLight(AlfaXmlWriter xmlWriter, AlfaStrArray propsToWrite, bool bWriteRefs)
        {
            xmlWriter.WriteStartElement("AlfaInstance");

            xmlWriter.WriteAttributeString("ClassName", Class.Name);
            xmlWriter.WriteAttributeString("Reference", Reference.ToString());

            // A mask of 0 is left out, so a reader keeps whatever mandates it already had.
            if (mandates != 0)
                xmlWriter.WriteAttributeString("Mandates", mandates.ToString());
            if (properties != null)
            {
                if (owner != null)
                {
                    for (int i = 0; i < properties.Count; i++)
                    {
                        AlfaProperty oProp = Class.GlobalProperties[i];
                        if (propsToWrite.IndexOf(oProp.Name) != -1)
                        {
                            // Because && binds tighter than ||, a defined value is written when it
                            // is not a reference type or when bWriteRefs is true. With bWriteRefs
                            // false, Reference and ReferenceArray values are always left out.
                            if (properties[i].Defined())
                                if (oProp.Type != AlfaValueType.Reference &&
                                    oProp.Type != AlfaValueType.ReferenceArray ||
                                    bWriteRefs)
                                    WritePropertyValue(xmlWriter, owner.GlobalProperties[i].Name, properties[i]);
                        }
                    }
                }
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Full form that writes class id, instance id, company id and guid, plus class name and
        /// class guid. That way each of the three ReadXml class-lookup flags has the attribute it
        /// needs. Only defined values named in propsToWrite are written, in GlobalProperties order.
        /// </summary>
        public virtual void WriteXml(AlfaXmlWriter xmlWriter, AlfaStrArray propsToWrite, bool bWriteRefs)
        {
            xmlWriter.WriteStartElement("AlfaInstance");
            xmlWriter.WriteAttributeString("ClassId", XmlConvert.ToString(classId));
            xmlWriter.WriteAttributeString("Id", XmlConvert.ToString(id));
            xmlWriter.WriteAttributeString("CompanyId", XmlConvert.ToString(companyId));
            xmlWriter.WriteAttributeString("Guid", guid);

            xmlWriter.WriteAttributeString("ClassName", Class.Name);
            xmlWriter.WriteAttributeString("ClassGuid", Class.Guid);

            if (mandates != 0)
                xmlWriter.WriteAttributeString("Mandates", mandates.ToString());
            if (properties != null)
            {
                if (owner != null)
                {
                    for (int i = 0; i < properties.Count; i++)
                    {
                        AlfaProperty oProp = Class.GlobalProperties[i];
                        if (propsToWrite.IndexOf(oProp.Name) != -1)
                        {
                            if (properties[i].Defined())
                                if (oProp.Type != AlfaValueType.Reference &&
                                    oProp.Type != AlfaValueType.ReferenceArray ||
                                    bWriteRefs)
                                    WritePropertyValue(xmlWriter, owner.GlobalProperties[i].Name, properties[i]);
                        }
                    }
                }
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one value as an AlfaPropertyValue element with Name and Type attributes, which is
        /// the shape ReadPropertyValueXml reads back.
        /// </summary>
        public void WritePropertyValue(AlfaXmlWriter xmlWriter, string aPropName, AlfaValue aVal)
        {
            xmlWriter.WriteStartElement("AlfaPropertyValue");
            xmlWriter.WriteAttributeString("Name", aPropName);
            xmlWriter.WriteAttributeString("Type", aVal.TypeToString());
            aVal.WriteXmlDatum(xmlWriter);
            xmlWriter.WriteEndElement();
        }
        #endregion WriteXml

        #region Json
        /// <summary>
        /// Write the json representation of an AlfaInstance.
        /// </summary>
        public void WriteJson(AlfaJsonWriter aWriter)
        {
            aWriter.WriteStartObject();
            aWriter.WriteProperty("class_name", Class.Name);
            aWriter.WriteProperty("refstr", Reference.ToRefString());
            var sTemp = Class.GetGlobalPropertiesNames();
            // Names are sorted so that the key order in the output does not depend on the order of
            // properties in the class.
            sTemp.Sort();
            for (var k = 0; k < sTemp.Count; k++)
            {
                var prop = Class.GetProperty(sTemp[k]);
                AlfaValue oPropVal = GetValue(prop.Name);
                // A value is skipped when it is missing or has neither a primary datum nor a
                // translation. When the writer asks for empty values, the string "null" is written
                // under the name instead.
                if (oPropVal == null ||
                    (!oPropVal.Defined() && !oPropVal.TranslationDefined()))
                {
                    if (aWriter.WriteEmptyValues)
                        aWriter.WriteProperty(prop.Name, "null");
                    continue;
                }

                switch (oPropVal.Type)
                {
                    case AlfaValueType.DateTime:
                    case AlfaValueType.Date:
                    case AlfaValueType.Time:
                        {
                            aWriter.WriteProperty(prop.Name, ((AlfaDateTimeValue)oPropVal).Datum);
                        }
                        break;
                    case AlfaValueType.String:
                    case AlfaValueType.Text:
                        {
                            // For string and text values the translated datum takes priority; the
                            // primary datum is used only when no translation is defined.
                            if (oPropVal.TranslationDefined())
                                aWriter.WriteProperty(prop.Name, (string)oPropVal.TranslatedDatum);
                            else
                                aWriter.WriteProperty(prop.Name, (string)oPropVal.Datum);
                        }
                        break;
                    case AlfaValueType.Reference:
                        {
                            // References are written as their ref string, and reference arrays as
                            // the comma-joined form of the array.
                            aWriter.WriteProperty(prop.Name, ((AlfaRefValue)oPropVal).Datum.ToRefString());
                        }
                        break;
                    case AlfaValueType.ReferenceArray:
                        {
                            aWriter.WriteProperty(prop.Name, ((AlfaRefCValue)oPropVal).Datum.ToCommaString());
                        }
                        break;
                    default:
                        aWriter.WriteProperty(prop.Name, oPropVal.Datum);
                        break;
                }
            }
            aWriter.WriteEndObject();
        }

        /// <summary>
        /// JSON input is not supported; every call throws NotSupportedException.
        /// </summary>
        public void ReadJson(AlfaJsonReader aReader)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        #region IAlfaInstance Members

        /// <summary>
        /// Reports an empty name instead of throwing when no owner is set.
        /// </summary>
        string IAlfaInstance.ClassName
        {
            get { return (owner != null ? owner.Name : ""); }
        }

        #endregion
        /// <summary>
        /// Compares values slot by slot and ignores identity, so two instances with different ids
        /// can match. The check needs the same class object. Strings and text go through
        /// AlfaTrValue.CompareValues with the final flag set, and all other types use Equals.
        /// </summary>
        public bool HasEqualValues(AlfaInstance anInst)
        {
            if (anInst.Class != Class)
                return false;
            for (int i = 0; i < this.Properties.Count; i++)
            {
                AlfaValue val1 = this.Properties[i];
                AlfaValue val2 = anInst.Properties[i];

                if (val1.Type == AlfaValueType.String || val1.Type == AlfaValueType.Text)
                {
                    if (!AlfaTrValue.CompareValues(val1, val2, null, null, true))
                        return false;
                }
                else
                {
                    if (!val1.Equals(val2))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the stereotype and, when the class uses stereotypes and has a string "ID" property,
        /// rebuilds ID from a prefix and the instance id. The stereotype's prefix is used, with the
        /// class prefix as fallback. For example, prefix "REQ" and id 42 give "REQ-42"; with no
        /// prefix at all, ID is set to an empty string. The invariant culture keeps the digits free
        /// of local formatting.
        /// </summary>
        public void SetStereotypeAndID(string aStereotype)
        {
            PutValue("Stereotype", aStereotype);
            if (!string.IsNullOrEmpty(aStereotype) && Class != null && Class.HasStereotypes)
            {
                AlfaProperty prop = Class.GetProperty("ID");
                if (prop != null && prop.Type == AlfaValueType.String)
                {
                    AlfaStereotype alfaStereotype = Class.Stereotypes.Find(aStereotype);
                    if (alfaStereotype != null)
                    {
                        string idPrefix = !string.IsNullOrEmpty(alfaStereotype.IDPrefix) ? alfaStereotype.IDPrefix : Class.IDPrefix;
                        string newID = !string.IsNullOrEmpty(idPrefix) ? idPrefix + "-" + id.ToString(CultureInfo.InvariantCulture) : "";
                        PutValue("ID", newID);
                    }
                }
            }
        }
    }
}
