/*
 * Defines license policy items and their sub-items, and moves them between XML attributes, rows of
 * an AlfaDataSet and values put into an AlfaInstance. Each XML-visible value is kept as a string.
 * A typed XmlIgnore property parses that string on every read and falls back to 0, None, false or
 * DateTime.MaxValue.Date when the text does not parse. The plain ReadFromDataSet and
 * SaveIntoInstance pass counts, dates and the active flag through those typed properties. The
 * ForTemplate variants copy the stored strings instead, so text that does not parse survives the
 * round trip unchanged. AlfaLicenseItemContent overrides all four transfer methods, and
 * AlfaSubLicenseItem entries hang off an item through its AlfaSubLicenseItems array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// XmlInclude lets an AlfaLicenseItemContent be serialized and read back where an
    /// AlfaLicenseItem is declared, so the derived type's extra attributes are not lost.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AlfaLicenseItemContent))]
    public class AlfaLicenseItem
    {
        public AlfaLicenseItem()
        {
            // Reference is XmlIgnore, so an item built by XML deserialization keeps this Empty
            // value rather than null.
            Reference = AlfaReference.Empty;
        }

        [XmlIgnore]
        public AlfaReference Reference { get; set; }
        [XmlIgnore]
        public AlfaReference ParentReference { get; set; }

        /// <summary>
        /// Name holds the plain text. XML reads and writes it only through sName, whose setter runs
        /// the attribute text through LicenseCommon.ToReplaceXmlAtrrString and whose getter runs it
        /// back through ToReplaceStringXmlAtrr.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string sName
        {
            get 
            {
                // A null or whitespace-only name is written as an empty attribute, so the
                // replacement helper never receives it.
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(Name, true);
            }
            set { Name = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string Description { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("Description")]
        public string description
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(Description))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(Description, true);
            }
            set { Description = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        /// <summary>
        /// MaxCount parses this text on each read and returns 0 for empty, non-numeric or
        /// overflowing input. For example "12" gives 12, while "abc" and "99999999999" both give 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("MaxCount")]
        public string sMaxCount { get; set; } = string.Empty;
        [XmlIgnore]
        public int MaxCount
        {
            get
            {
                if(int.TryParse(sMaxCount, out int maxCount))
                    return maxCount;

                return 0;
            }
            set { sMaxCount = value.ToString(); }
        }
        /// <summary>
        /// ValidFrom reads this string back with DateTime.TryParse under the current culture. Its
        /// setter writes it through GetFormattedDateString.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ValidFrom")]
        public string sValidFrom { get; set; } = string.Empty;
        [XmlIgnore]
        public DateTime ValidFrom
        {
            get
            {
                if (DateTime.TryParse(sValidFrom, out DateTime validFrom))
                    return validFrom;

                // An empty or unparsable date reads as the last representable day, so an item with
                // no start date reports a start far in the future.
                return DateTime.MaxValue.Date; 
            }
            set { sValidFrom = LicenseCommon.GetFormattedDateString(value); }
        }
        [System.Xml.Serialization.XmlAttribute("ValidTo")]
        public string sValidTo { get; set; } = string.Empty;
        [XmlIgnore]
        public DateTime ValidTo
        {
            get
            {
                if (DateTime.TryParse(sValidTo, out DateTime validTo))
                    return validTo;

                return DateTime.MaxValue.Date;
            }
            set { sValidTo = LicenseCommon.GetFormattedDateString(value); }
        }

        /// <summary>
        /// The "true" default makes a newly constructed item active. IsActive accepts "true" or
        /// "false" in any letter case and treats any other text as false.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Active")]
        public string Active { get; set; } = "true";
        [XmlIgnore]
        public bool IsActive
        {
            get 
            {
                if (bool.TryParse(Active, out bool isActive))
                    return isActive;

                return false;
            }
            // bool.ToString gives "True" or "False", so the setter lowercases the result to keep
            // the attribute as "true" or "false".
            set { Active = value.ToString().ToLower(); }
        }

        /// <summary>
        /// This is a public field rather than a property, and it is still written as the Type
        /// attribute. Enum.TryParse also accepts numeric text, and null, empty or unknown text
        /// makes Type read as LicenseItemType.None.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Type")]
        public string sType;
        [XmlIgnore]
        public LicenseItemType Type
        {
            get
            {
                if (Enum.TryParse(sType, out LicenseItemType type))
                    return type;

                return LicenseItemType.None;
            }
            set { sType = value.ToString(); }
        }

        [System.Xml.Serialization.XmlAttribute("RenewalDays")]
        public string sRenewalDays { get; set; } = string.Empty;
        [XmlIgnore]
        public int RenewalDays
        {
            get
            {
                if (int.TryParse(sRenewalDays, out int renewalDays))
                    return renewalDays;

                return 0;
            }
            set { sRenewalDays = value.ToString(); }
        }

        /// <summary>
        /// EnforcementLevel works like Type. Any text that does not parse as an EnforcementLevel
        /// reads as EnforcementLevel.None.
        /// </summary>
        [XmlAttribute("EnforcementLevel")]
        public string sEnforcementLevel { get; set; } = string.Empty;
        [XmlIgnore]
        public EnforcementLevel EnforcementLevel
        {
            get
            {
                if(Enum.TryParse(sEnforcementLevel, out EnforcementLevel enforcementLevel))
                    return enforcementLevel;

                return EnforcementLevel.None;
            }
            set { sEnforcementLevel = value.ToString(); }
        }

        /// <summary>
        /// ClassNames is stored and serialized as-is, without the replacement helpers that Name and
        /// the queries use. Null or whitespace reads as an empty string.
        /// </summary>
        [XmlIgnore]
        private string sClassNames;
        [System.Xml.Serialization.XmlAttribute("ClassNames")]
        public string ClassNames 
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sClassNames))
                    return string.Empty;

                return sClassNames;
            }
            set { sClassNames = value; }
        }
        [XmlIgnore]
        private string sUserProfileName;
        [System.Xml.Serialization.XmlAttribute("UserProfileNames")]
        public string UserProfileNames 
        { 
            get 
            {
                if (string.IsNullOrWhiteSpace(sUserProfileName))
                    return string.Empty;

                return sUserProfileName;
            }
            set { sUserProfileName = value; }
        }

        /// <summary>
        /// Both the backing field and TriggerEvent are XmlIgnore, so this value never reaches the
        /// XML. None of the transfer methods in this file read or write it either.
        /// </summary>
        [XmlIgnore]
        private string sTriggerEvent;
        [XmlIgnore]
        public string TriggerEvent
        {
            get
            {
                if (string.IsNullOrWhiteSpace(sTriggerEvent))
                    return string.Empty;

                return sTriggerEvent;
            }
            set { sTriggerEvent = value; }
        }
        /// <summary>
        /// The s-prefixed query properties hold the plain text that the data set methods read and
        /// write directly. The paired XML attribute property applies the replacement helpers in
        /// each direction.
        /// </summary>
        [XmlIgnore]
        public string sUserQuery { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("UserQuery")]
        public string UserQuery
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sUserQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sUserQuery, true);
            }
            set { sUserQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string sUserProfileQuery { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("UserProfileQuery")]
        public string UserProfileQuery 
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sUserProfileQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sUserProfileQuery, true);
            }
            set { sUserProfileQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string sConsumptionQuery { get; set; } = string.Empty;
        /// <summary>
        /// In XML this value appears under the attribute name CounterQuery. The data set and
        /// instance use the name ConsumptionQuery.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("CounterQuery")]
        public string ConsumptionQuery
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sConsumptionQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sConsumptionQuery, true);
            }
            set { sConsumptionQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        /// <summary>
        /// Each sub-item becomes a repeated unqualified AlfaSubLicenseItem element directly inside
        /// the item, with no wrapper element. A null array produces no such elements.
        /// </summary>
        [XmlElement("AlfaSubLicenseItem", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaSubLicenseItem[] AlfaSubLicenseItems { get; set; }

        /// <summary>
        /// Priority is XmlIgnore and starts at -1. Only the ForTemplate methods read or write it.
        /// </summary>
        [XmlIgnore]
        public int Priority { get; set; } = -1;
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Builds the comma-separated list of column names that ReadFromDataSet expects, with
        /// LicenseItemType and PolicyGroup feeding sType and ParentReference. The list is empty
        /// when the class cannot be found.
        /// </summary>
        public static string GetClassProperties(AlfaModelSource ms, string sClassName)
        {
            string propsString = "Name,Description,ValidFrom,ValidTo,MaxCount,RenewalDays,IsActive,ClassNames,UserProfileNames,UserQuery,UserProfileQuery" +
                                        ",ConsumptionQuery,LicenseItemType,EnforcementLevel,PolicyGroup";

            AlfaClass cl = ms.FindClassByName(sClassName);
            if (cl == null)
                return "";
            // Priority is appended only when the class defines it. For such a class the list ends
            // in ",PolicyGroup,Priority".
            if (cl.Properties.Contains("Priority"))
                propsString += ",Priority";

            return propsString;
        }

        /// <summary>
        /// The row's own Reference is preferred. The REFSTR column is used only when that Reference
        /// is null or empty.
        /// </summary>
        public virtual void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.Description = ds.GetString(index, "Description");

            DateTime dtValidFrom = ds.GetDate(index, "ValidFrom");
            // An invalid date leaves sValidFrom untouched, which is empty on a fresh item.
            // ValidFrom then reads as the MaxValue fallback, and SaveIntoInstance skips writing
            // it.
            if (LicenseCommon.IsDateValid(dtValidFrom))
                this.sValidFrom = LicenseCommon.GetFormattedDateString(dtValidFrom);

            DateTime dtValidTo = ds.GetDate(index, "ValidTo");
            if (LicenseCommon.IsDateValid(dtValidTo))
                this.sValidTo = LicenseCommon.GetFormattedDateString(dtValidTo);

            // Going through the typed setters stores the counts as digit strings and the active
            // flag as lowercase "true" or "false".
            this.MaxCount = ds.GetInt(index, "MaxCount");
            this.RenewalDays = ds.GetInt(index, "RenewalDays");
            this.IsActive = ds.GetBool(index, "IsActive");
            this.ClassNames = ds.GetString(index, "ClassNames");
            this.UserProfileNames = ds.GetString(index, "UserProfileNames");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.sConsumptionQuery = ds.GetString(index, "ConsumptionQuery");

            // The raw type text is stored, and Type parses it lazily, so unknown text reads as
            // None rather than failing here.
            this.sType = ds.GetString(index, "LicenseItemType");
            this.ParentReference = ds.GetReference(index, "PolicyGroup");
            // EnforcementLevel is assigned only when the text parses, so otherwise the value the
            // item already held is kept.
            if (Enum.TryParse(ds.GetString(index, "EnforcementLevel"), out EnforcementLevel enforcementLevel))
                this.EnforcementLevel = enforcementLevel;
        }

        /// <summary>
        /// Copies the stored text for dates, counts and the active flag without parsing.
        /// Placeholder or partial values therefore stay exactly as stored, and Priority is read as
        /// well.
        /// </summary>
        public virtual void ReadFromDataSetForTemplate(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.Description = ds.GetString(index, "Description");

            this.sValidFrom = ds.GetString(index, "ValidFrom");
            this.sValidTo = ds.GetString(index, "ValidTo");

            this.sMaxCount = ds.GetString(index, "MaxCount");
            this.sRenewalDays = ds.GetString(index, "RenewalDays");
            this.Active = ds.GetString(index, "IsActive");
            this.ClassNames = ds.GetString(index, "ClassNames");
            this.UserProfileNames = ds.GetString(index, "UserProfileNames");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.sConsumptionQuery = ds.GetString(index, "ConsumptionQuery");

            this.sType = ds.GetString(index, "LicenseItemType");
            this.ParentReference = ds.GetReference(index, "PolicyGroup");
            this.Priority = ds.GetInt(index, "Priority");
            if (Enum.TryParse(ds.GetString(index, "EnforcementLevel"), out EnforcementLevel enforcementLevel))
                this.EnforcementLevel = enforcementLevel;
        }

        /// <summary>
        /// Reference is taken from the instance before the try block, so it is updated even if a
        /// later PutValue throws.
        /// </summary>
        public virtual void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("Description", Description);
                anInst.PutValue("PolicyGroup", ParentReference);
                // Dates are written only when their text is present, so a missing date is not
                // stored as the DateTime.MaxValue.Date fallback. Text that is present but
                // unparsable still writes that fallback.
                if (!string.IsNullOrWhiteSpace(this.sValidFrom))
                    anInst.PutValue("ValidFrom", ValidFrom);
                if (!string.IsNullOrWhiteSpace(this.sValidTo))
                    anInst.PutValue("ValidTo", ValidTo);
                anInst.PutValue("MaxCount", this.MaxCount);
                anInst.PutValue("RenewalDays", this.RenewalDays);
                // The active flag goes out as the stored string, not as the parsed bool.
                anInst.PutValue("IsActive", this.Active);
                anInst.PutValue("ClassNames", this.ClassNames);
                anInst.PutValue("UserProfileNames", this.UserProfileNames);
                anInst.PutValue("UserQuery", this.sUserQuery);
                anInst.PutValue("LicenseItemType", this.Type);
                anInst.PutValue("UserProfileQuery", this.sUserProfileQuery);
                anInst.PutValue("ConsumptionQuery", this.sConsumptionQuery);
                anInst.PutValue("EnforcementLevel", this.EnforcementLevel);
            }
            catch (Exception exc)
            {
                // Any failing PutValue is only logged at debug level. The fields after it stay
                // unwritten and the caller gets no signal.
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }

        /// <summary>
        /// Unlike SaveIntoInstance, this writes the date and count strings even when they are
        /// empty, and it also writes Priority.
        /// </summary>
        public virtual void SaveIntoInstanceForTemplate(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("Description", Description);
                anInst.PutValue("PolicyGroup", ParentReference);
                anInst.PutValue("ValidFrom", this.sValidFrom);
                anInst.PutValue("ValidTo", this.sValidTo);
                anInst.PutValue("MaxCount", this.sMaxCount);
                anInst.PutValue("RenewalDays", this.sRenewalDays);
                anInst.PutValue("IsActive", this.Active);
                anInst.PutValue("ClassNames", this.ClassNames);
                anInst.PutValue("UserProfileNames", this.UserProfileNames);
                anInst.PutValue("UserQuery", this.sUserQuery);
                anInst.PutValue("LicenseItemType", this.Type);
                anInst.PutValue("UserProfileQuery", this.sUserProfileQuery);
                anInst.PutValue("ConsumptionQuery", this.sConsumptionQuery);
                anInst.PutValue("EnforcementLevel", this.EnforcementLevel);
                anInst.PutValue("Priority", this.Priority);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }

        /// <summary>
        /// Removes the licence sub item from collection
        /// </summary>
        /// <param name="sName">name of the item</param>
        /// <param name="anReference">torlafen reference of the item to remove from</param>
        /// <returns></returns>
        public bool RemoveLicenseSubItem(string sName, AlfaReference anReference)
        {
            // This becomes true if at least one sub-item matched and was left out.
            bool bRet = false;

            // Create new list for the container
            List<AlfaSubLicenseItem> lstNewAlfaLicSubItems = new List<AlfaSubLicenseItem>();

            // Copy to the new list except sub-license items specified as sName & anReference parameter
            if (AlfaSubLicenseItems != null)
            {
                (AlfaSubLicenseItems.ToList()).ForEach(item =>
                {
                    // A sub-item matches only when both the case-insensitive name and the
                    // Reference agree. The same name under another Reference is kept.
                    if (String.Equals(item.Name, sName, StringComparison.OrdinalIgnoreCase)
                        && item.Reference.Equals(anReference))
                    {
                        // The loop does not stop at the first match, so every matching sub-item is
                        // removed. For example, removing ("A", r1) from [A/r1, a/r1, A/r2] leaves
                        // [A/r2] and returns true.
                        bRet = true;
                    }
                    else
                    {
                        lstNewAlfaLicSubItems.Add(item);
                    }
                });
            }

            //Replace the whole list
            AlfaSubLicenseItems = lstNewAlfaLicSubItems.ToArray();
            // A null sub-item array is replaced by an empty one even when nothing matched and the
            // result is false.
            return bRet;
        }
        /// <summary>
        /// Method to convert the Objects to XML representation
        /// </summary>
        /// <returns>Returns XML String of the Public Variable Declarations of an Object</returns>
        public string WriteXml()
        {
            // Reference, ParentReference, Priority and TriggerEvent are marked XmlIgnore, so they
            // do not appear among the attributes written here.
            return QuanoLix.XmlSerializableUtils.SerializeToXml(this, Encoding.UTF8);
        }
    }

    /// <summary>
    /// Adds PolicyReference and PreviousPoliciesReference as extra XML attributes. It swaps in its
    /// own versions of the data set and instance transfer methods.
    /// </summary>
    [Serializable]
    public class AlfaLicenseItemContent : AlfaLicenseItem
    {
        public AlfaLicenseItemContent()
        {
            Reference = AlfaReference.Empty;
        }

        /// <summary>
        /// The implicit base constructor has already set Reference to Empty. ParentReference,
        /// Priority and the two reference attributes are not copied, so they stay null, -1 and
        /// null.
        /// </summary>
        public AlfaLicenseItemContent(AlfaLicenseItem objAlfaLicItem)
        {
            this.Name = objAlfaLicItem.Name;
            this.Description = objAlfaLicItem.Description;
            // MaxCount, RenewalDays and Type go through their typed properties, so unparsable
            // source text arrives as "0" or "None" rather than the original string.
            this.MaxCount = objAlfaLicItem.MaxCount;

            // Dates are copied as raw strings, so their text is kept exactly even when it does not
            // parse.
            this.sValidFrom = objAlfaLicItem.sValidFrom;
            this.sValidTo = objAlfaLicItem.sValidTo;

            this.Active = objAlfaLicItem.Active;
            this.Type = objAlfaLicItem.Type;
            this.RenewalDays = objAlfaLicItem.RenewalDays;
            this.EnforcementLevel = objAlfaLicItem.EnforcementLevel;
            this.ClassNames = objAlfaLicItem.ClassNames;
            this.UserProfileNames = objAlfaLicItem.UserProfileNames;

            // Array assignment shares the same sub-item array with the source item, so changing an
            // element in place shows up in both.
            this.AlfaSubLicenseItems = objAlfaLicItem.AlfaSubLicenseItems;
            // Reassigning IsActive after Active rewrites the flag as lowercase "true" or "false".
            // For example "TRUE" becomes "true" and "yes" becomes "false".
            this.IsActive = objAlfaLicItem.IsActive;
            this.sUserProfileQuery = objAlfaLicItem.sUserProfileQuery;
            this.sUserQuery = objAlfaLicItem.sUserQuery;
            this.sConsumptionQuery = objAlfaLicItem.sConsumptionQuery;
        }

        /// <summary>
        /// With no name given, these attributes are written under their property names. None of
        /// this class's transfer methods read or write them.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string PolicyReference { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string PreviousPoliciesReference { get; set; }

        /// <summary>
        /// Hides the base list rather than overriding it. This list has no LicenseItemType or
        /// Priority column, and Priority is never added even if the class defines it.
        /// </summary>
        public static new string GetClassProperties(AlfaModelSource ms, string sClassName)
        {
            string propsString = "Name,ValidFrom,ValidTo,MaxCount,RenewalDays,IsActive,ClassNames,UserProfileNames,UserQuery,UserProfileQuery" +
                                    ",ConsumptionQuery,EnforcementLevel,PolicyGroup, Description";

            AlfaClass cl = ms.FindClassByName(sClassName);
            if (cl == null)
                return "";

            return propsString;
        }

        /// <summary>
        /// Unlike the base version, dates go through the typed setters with no IsDateValid check
        /// and the active text is copied raw. LicenseItemType is not read, so Type keeps its prior
        /// value, which is None on a new object.
        /// </summary>
        public override void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.Description = ds.GetString(index, "Description");
            this.ValidFrom = ds.GetDate(index, "ValidFrom");
            this.ValidTo = ds.GetDate(index, "ValidTo");
            this.MaxCount = ds.GetInt(index, "MaxCount");
            this.RenewalDays = ds.GetInt(index, "RenewalDays");
            this.Active = ds.GetString(index, "IsActive");
            this.ClassNames = ds.GetString(index, "ClassNames");
            this.UserProfileNames = ds.GetString(index, "UserProfileNames");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.sConsumptionQuery = ds.GetString(index, "ConsumptionQuery");
            if (Enum.TryParse(ds.GetString(index, "EnforcementLevel"), out EnforcementLevel enforcementLevel))
                this.EnforcementLevel = enforcementLevel;

            this.ParentReference = ds.GetReference(index, "PolicyGroup");
        }

        public override void ReadFromDataSetForTemplate(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.Description = ds.GetString(index, "Description");
            this.sValidFrom = ds.GetString(index, "ValidFrom");
            this.sValidTo = ds.GetString(index, "ValidTo");
            this.sMaxCount = ds.GetString(index, "MaxCount");
            this.sRenewalDays = ds.GetString(index, "RenewalDays");
            this.Active = ds.GetString(index, "IsActive");
            this.ClassNames = ds.GetString(index, "ClassNames");
            this.UserProfileNames = ds.GetString(index, "UserProfileNames");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.sConsumptionQuery = ds.GetString(index, "ConsumptionQuery");
            this.Priority = ds.GetInt(index, "Priority");
            if (Enum.TryParse(ds.GetString(index, "EnforcementLevel"), out EnforcementLevel enforcementLevel))
                this.EnforcementLevel = enforcementLevel;

            this.ParentReference = ds.GetReference(index, "PolicyGroup");
        }

        /// <summary>
        /// Dates are written through the typed getters with no emptiness check, so a missing date
        /// is stored as DateTime.MaxValue.Date. LicenseItemType is not written.
        /// </summary>
        public override void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("Description", Description);
                anInst.PutValue("ValidFrom", this.ValidFrom);
                anInst.PutValue("ValidTo", this.ValidTo);
                anInst.PutValue("MaxCount", this.MaxCount);
                anInst.PutValue("RenewalDays", this.RenewalDays);
                anInst.PutValue("IsActive", this.Active);
                anInst.PutValue("ClassNames", this.ClassNames);
                anInst.PutValue("UserProfileNames", this.UserProfileNames);
                anInst.PutValue("UserQuery", this.sUserQuery);
                anInst.PutValue("UserProfileQuery", this.sUserProfileQuery);
                anInst.PutValue("ConsumptionQuery", this.sConsumptionQuery);
                anInst.PutValue("EnforcementLevel", this.EnforcementLevel);
                anInst.PutValue("PolicyGroup", ParentReference);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }

        }

        /// <summary>
        /// Matches the base template save except that LicenseItemType is not written.
        /// </summary>
        public override void SaveIntoInstanceForTemplate(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("Description", Description);
                anInst.PutValue("ValidFrom", this.sValidFrom);
                anInst.PutValue("ValidTo", this.sValidTo);
                anInst.PutValue("MaxCount", this.sMaxCount);
                anInst.PutValue("RenewalDays", this.sRenewalDays);
                anInst.PutValue("IsActive", this.Active);
                anInst.PutValue("ClassNames", this.ClassNames);
                anInst.PutValue("UserProfileNames", this.UserProfileNames);
                anInst.PutValue("UserQuery", this.sUserQuery);
                anInst.PutValue("UserProfileQuery", this.sUserProfileQuery);
                anInst.PutValue("ConsumptionQuery", this.sConsumptionQuery);
                anInst.PutValue("EnforcementLevel", this.EnforcementLevel);
                anInst.PutValue("PolicyGroup", ParentReference);
                anInst.PutValue("Priority", this.Priority);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }
    }

    /// <summary>
    /// Uses the same string-backed pattern as the license item: typed properties parse their string
    /// on every read, and XmlIgnore plain-text fields sit behind XML attribute properties that
    /// apply the replacement helpers.
    /// </summary>
    public class AlfaSubLicenseItem
    {
        public AlfaSubLicenseItem()
        {
            Reference = AlfaReference.Empty;
        }

        [XmlIgnore]
        public AlfaReference Reference { get; set; }

        /// <summary>
        /// Weight parses this text on each read and returns 0 when it is empty, non-numeric or
        /// overflowing.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Weight")]
        public string sWeight { get; set; } = string.Empty;
        [XmlIgnore]
        public int Weight
        {
            get 
            { 
                if(int.TryParse(sWeight, out int weight))
                    return weight;

                return 0;
            }
            set { sWeight = value.ToString(); }
        }

        [XmlIgnore]
        private string sClassName;
        [XmlAttribute("ClassName")]
        public string ClassName
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sClassName))
                    return string.Empty;

                return sClassName;
            }
            set { sClassName = value; }
        }
        /// <summary>
        /// In the data set and instance, the parent link is the PolicyItem column rather than
        /// PolicyGroup.
        /// </summary>
        [XmlIgnore]

        public AlfaReference ParentReference { get; set; }

        /// <summary>
        /// Name has no initializer and is null on a new sub-item. The sName getter still yields an
        /// empty attribute for it.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        [XmlAttribute("Name")]
        public string sName
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(Name, true);
            }
            set { Name = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string sQuery { get; set; } = string.Empty;
        /// <summary>
        /// With no name given, the attribute is written as Query.
        /// </summary>
        [XmlAttribute]
        public string Query
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sQuery, true);
            }
            set { sQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string sUserQuery { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("UserQuery")]
        public string UserQuery
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sUserQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sUserQuery, true);
            }
            set { sUserQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        public string sUserProfileQuery { get; set; } = string.Empty;
        [System.Xml.Serialization.XmlAttribute("UserProfileQuery")]
        public string UserProfileQuery
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sUserProfileQuery))
                    return string.Empty;

                return LicenseCommon.ToReplaceStringXmlAtrr(sUserProfileQuery, true);
            }
            set { sUserProfileQuery = LicenseCommon.ToReplaceXmlAtrrString(value); }
        }

        [XmlIgnore]
        private string sFunctionalities;
        [XmlAttribute("Functionalities")]
        public string Functionalities
        {
            get 
            {
                if (string.IsNullOrWhiteSpace(sFunctionalities))
                    return string.Empty;

                return sFunctionalities;
            }
            set { sFunctionalities = value; }
        }

        /// <summary>
        /// The list names PolicyItem, which ReadFromDataSet maps to ParentReference. An empty
        /// string is returned when the class cannot be found.
        /// </summary>
        public static string GetClassProperties(AlfaModelSource ms, string sClassName)
        {
            string propsString = "Name,ClassName,Weight,                Query, UserQuery,UserProfileQuery,PolicyItem,Functionalities";

            AlfaClass cl = ms.FindClassByName(sClassName);
            if (cl == null)
                return "";

            return propsString;
        }

        /// <summary>
        /// The REFSTR column is the fallback when the row's Reference is null or empty, the same as
        /// for license items.
        /// </summary>
        public void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.ClassName = ds.GetString(index, "ClassName");
            // Weight goes through the typed setter, so it is stored as a digit string.
            this.Weight = ds.GetInt(index, "Weight");
            this.sQuery = ds.GetString(index, "Query");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.ParentReference = ds.GetReference(index, "PolicyItem");
            this.Functionalities = ds.GetString(index, "Functionalities");

        }

        public void ReadFromDataSetForTemplate(AlfaDataSet ds, int index)
        {
            this.Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(this.Reference))
                this.Reference = ds.GetReference(index, "REFSTR");
            this.Name = ds.GetString(index, "Name");
            this.ClassName = ds.GetString(index, "ClassName");
            // The template read keeps the weight text unparsed.
            this.sWeight = ds.GetString(index, "Weight");
            this.sQuery = ds.GetString(index, "Query");
            this.sUserQuery = ds.GetString(index, "UserQuery");
            this.sUserProfileQuery = ds.GetString(index, "UserProfileQuery");
            this.ParentReference = ds.GetReference(index, "PolicyItem");
            this.Functionalities = ds.GetString(index, "Functionalities");

        }

        /// <summary>
        /// Reference is updated before the try block. A failing PutValue is only logged, and the
        /// values after it stay unwritten.
        /// </summary>
        public void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("ClassName", ClassName);
                anInst.PutValue("PolicyItem", ParentReference);
                // The parsed weight is written here, so unparsable text is stored as 0.
                anInst.PutValue("Weight", Weight);
                anInst.PutValue("Query", sQuery);
                anInst.PutValue("UserQuery", sUserQuery);
                anInst.PutValue("UserProfileQuery", sUserProfileQuery);
                anInst.PutValue("Functionalities", Functionalities);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }

        public void SaveIntoInstanceForTemplate(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("ClassName", ClassName);
                anInst.PutValue("PolicyItem", ParentReference);
                // The template save writes the raw weight string.
                anInst.PutValue("Weight", sWeight);
                anInst.PutValue("Query", sQuery);
                anInst.PutValue("UserQuery", sUserQuery);
                anInst.PutValue("UserProfileQuery", sUserProfileQuery);
                anInst.PutValue("Functionalities", Functionalities);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.General, exc.Message, exc);
            }
        }

        /// <summary>
        /// Method to convert the Objects to XML representation
        /// </summary>
        /// <returns>Returns XML String of the Public Variable Declarations of an Object</returns>
        public string WriteXml()
        {
            return QuanoLix.XmlSerializableUtils.SerializeToXml(this, Encoding.UTF8);
        }
    }

    /// <summary>
    /// XML root wrapper that holds the list of license templates as repeated unqualified
    /// TorlafenLicenseTemplate elements.
    /// </summary>
    public class AlfaLicenseTemplates
    {
        /// <summary>
        /// Each template becomes a repeated unqualified AlfaLicenseTemplate element directly under
        /// the root, with no wrapper element.
        /// </summary>
        [XmlElement("AlfaLicenseTemplate", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaLicenseTemplate[] AlfaLicenseTemplateItems { get; set; }

        public AlfaLicenseTemplates() : base() { }
    }
}
