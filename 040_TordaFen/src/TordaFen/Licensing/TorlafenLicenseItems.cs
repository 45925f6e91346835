/*
 * Holds one license's data as strings that XML serialization reads and writes, while typed
 * properties parse those strings when read and fall back to fixed defaults when parsing fails.
 * Data comes in from a dataset row through ReadFromDataSet or ReadFromDataSetForTemplate. It goes
 * out to an instance through the matching SaveIntoInstance methods, and out to XML through
 * WriteXml. The string backing fields are the shared state: typed setters format values into them,
 * and the read and save paths use them directly. Remove prunes the three nested policy groups,
 * which are serialized as child elements.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing {
    public class AlfaLicenseItems {
        /// <summary>
        /// Excluded from XML; it reaches the document only through the Name attribute, which
        /// converts it in both directions.
        /// </summary>
        [XmlIgnore] public string sName { get; set; } = string.Empty; //used in SaveIntoInstance
        [XmlAttribute("LicenseType")] public string sLicenseType { get; set; } = string.Empty;
        [XmlAttribute("ValidFrom")] public string sValidFrom { get; set; } = string.Empty;

        [XmlAttribute("ValidTo")] public string sValidTo { get; set; } = string.Empty;
        [XmlAttribute("Duration")] public string sDuration { get; set; } = string.Empty;
        [XmlAttribute("RenewalFrequency")] public string sLicRefreshFrequency { get; set; } = string.Empty;
        [XmlAttribute("NextLicReportDate")] public string sNextLicReportDate { get; set; } = string.Empty;
        [XmlAttribute("LastLicReportDate")] public string sLastLicReportDate { get; set; } = string.Empty;
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string Signature { get; set; } = string.Empty;

        ///<summary>
        ///Default Constructor .
        ///</summary>
        public AlfaLicenseItems() {
            // Reference starts as TorlafenReference.Empty rather than null for objects built by
            // the XML serializer, which needs this parameterless constructor.
            Reference = AlfaReference.Empty;
        }

        /// <summary>
        ///.Constructor .
        /// </summary>
        public AlfaLicenseItems(AlfaReference anRef, string sTmpName) {
            Reference = anRef;
            sName = sTmpName;
        }

        /// <summary>
        /// Reference, ParentReference and Contract do not round-trip through XML. After
        /// deserialisation they are null, except Reference, which the default constructor sets to
        /// TorlafenReference.Empty.
        /// </summary>
        [XmlIgnore] public AlfaReference Reference { get; set; } //is TorlafenReference of the License instance
        [XmlIgnore] public AlfaReference ParentReference { get; set; } //parent reference
        [XmlIgnore] public string Description { get; set; }
        /// <summary>
        /// Single backing store for both sLicenseCategory and LicenseCategory, so the XML text and
        /// the enum view always come from the same value; being private, it reaches XML only
        /// through sLicenseCategory.
        /// </summary>
        [XmlIgnore] private string sLicMode { get; set; }
        [XmlIgnore] public AlfaReference Contract { get; set; }

        /// <summary>
        /// The three policy groups serialize as child elements and start as null; Remove may set a
        /// group back to null, which leaves its element out of the written XML.
        /// </summary>
        [XmlElement("ObjectCreationPolicies", Form = XmlSchemaForm.Unqualified)]
        public AlfaLicObjectCreationPolicies ObjectCreationPolicies { get; set; }

        [XmlElement("UserLoginPolicies", Form = XmlSchemaForm.Unqualified)]
        public AlfaLicUserLoginPolicies UserLoginPolicies { get; set; }

        [XmlElement("UserAccessPolicies", Form = XmlSchemaForm.Unqualified)]
        public AlfaLicUserAccessPolicies UserAccessPolicies { get; set; }

        [XmlAttribute("Name")]
        public string Name {
            get {
                // Blank or null sName yields an empty string without calling the converter;
                // otherwise the getter and setter apply the two LicenseCommon conversions in
                // opposite directions, so sName holds the setter's converted form.
                if (string.IsNullOrWhiteSpace(sName)) {
                    return string.Empty;
                }
                return LicenseCommon.ToReplaceStringXmlAtrr(sName, true); //replace to avoid XSD errors in the received license
            }
            set {
                sName = LicenseCommon.ToReplaceXmlAtrrString(value);
            }
        }

        [XmlAttribute("SerialNumber")]
        public string SerialNumber {
            get {
                // A blank or null serial number reads back as this fixed literal, so XML and
                // SaveIntoInstanceForTemplate never see it empty, while ReadFromDataSet and
                // SaveIntoInstance use the field directly and keep blanks.
                return string.IsNullOrWhiteSpace(serialnumber) ? "§UNIQUESERIALNUMBER" : serialnumber;
            }
            set {
                serialnumber = value;
            }
        }
        private string serialnumber;

        [XmlAttribute("UniqueDataBaseID")]
        public string CustomerDataBaseId {
            get {
                // Null and whitespace both read as an empty string, so the attribute is never null
                // when written.
                return string.IsNullOrWhiteSpace(uniqueDatabaseid) ? string.Empty : uniqueDatabaseid;
            }
            set {
                uniqueDatabaseid = value;
            }
        }
        private string uniqueDatabaseid;

        [XmlAttribute("Active")] public string sActive { get; set; }

        [XmlIgnore]
        public bool Active {
            get {
                // A missing value counts as active; text that bool.TryParse rejects, such as
                // "yes", leaves b false, so the license then reads as inactive.
                if (string.IsNullOrWhiteSpace(sActive)) { return true; }
                bool.TryParse(sActive, out var b);
                return b;
            }
            // Stores lowercase "true" or "false", the same form ReadFromDataSet produces with
            // ToLower.
            set { sActive = value.ToString().ToLower(); }
        }

        [XmlAttribute("LicenseCategory")]
        public string sLicenseCategory {
            get {
                // Blank reads back as this fixed literal, never as an empty attribute.
                return string.IsNullOrWhiteSpace(sLicMode) ? "§LicenseCategory" : sLicMode;
            }
            set {
                sLicMode = value;
            }
        }

        [XmlIgnore]
        public LicenseMode LicenseCategory {
            get {
                // Enum.TryParse is case-sensitive here and also accepts numeric text such as "1";
                // any failure, including blank, gives LicenseMode.None.
                return Enum.TryParse<LicenseMode>(sLicMode, out var mode) ? mode : LicenseMode.None;
            }
            set { sLicMode = value.ToString(); }
        }

        [XmlIgnore]
        public LicenseType LicenseType {
            get {
                // Same parsing rule as LicenseCategory: unknown or blank text gives
                // LicenseType.None.
                return Enum.TryParse<LicenseType>(sLicenseType, out var type) ? type : LicenseType.None;
            }
            set { sLicenseType = value.ToString(); }
        }

        [XmlIgnore] public DateTime ValidFrom {
            get {
                // Blank or unparseable text reads as DateTime.MaxValue.Date instead of throwing;
                // parsing uses the current culture, while the setter writes through
                // GetFormattedDateString.
                return DateTime.TryParse(sValidFrom, out var date) ? date : DateTime.MaxValue.Date;
            }
            set {
                sValidFrom = LicenseCommon.GetFormattedDateString(value);
            }
        }

        [XmlIgnore] public DateTime ValidTo {
            get {
                return DateTime.TryParse(sValidTo, out var date) ? date : DateTime.MaxValue.Date;
            }
            set { sValidTo = LicenseCommon.GetFormattedDateString(value); }
        }

        [XmlIgnore] public int Duration {
            get {
                // -1 marks a missing or non-numeric value: "30" gives 30, while "" or "abc" gives
                // -1.
                return int.TryParse(sDuration, out var days) ? days : -1;
            }
            set { sDuration = value.ToString(); }
        }
        [XmlIgnore] public int LicRefreshFrequency {
            get {
                return int.TryParse(sLicRefreshFrequency, out var days) ? days : -1;
            }
            set { sLicRefreshFrequency = value.ToString(); }
        }

        [XmlIgnore] public DateTime NextLicReportDate {
            get {
                // Same MaxValue.Date fallback as ValidFrom when the report date is blank or
                // unparseable.
                return (!string.IsNullOrWhiteSpace(sNextLicReportDate) && DateTime.TryParse(sNextLicReportDate, out var date)) ? date : DateTime.MaxValue.Date;
            }
            set { sNextLicReportDate = LicenseCommon.GetFormattedDateString(value); }
        }
        [XmlIgnore] public DateTime LastLicReportDate {
            get {
                return (!string.IsNullOrWhiteSpace(sLastLicReportDate) && DateTime.TryParse(sLastLicReportDate, out var date)) ? date : DateTime.MaxValue.Date;
            }
            set { sLastLicReportDate = LicenseCommon.GetFormattedDateString(value); }
        }

        /// <summary>
        /// Dataset properties to use, separated by comma.
        /// </summary>
        /// <param name="ms"> the Model source of the current dataset</param>
        /// <param name="sClassName">class name  of the license</param>
        /// <returns>the properties to use for the datarows</returns>
        public static string GetClassProperties(AlfaModelSource ms, string sClassName) {
            // Base column list that every license class gets; optional columns are appended only
            // when the class defines them. For example, a class with IsActive and Contract gives
            // the base list followed by ",IsActive,Contract".
            string sProps = "Name,SERIALNUMBER,UNIQUESYSTEMID,LICENSECATEGORY,LICENSETYPE,ValidFrom,ValidTo,Duration,LICENSE_TEMPLATE_REF,Description";
            AlfaClass aClass = ms.FindClassByName(sClassName);
            // An unknown class gives an empty string, not the base list.
            if (aClass is null) { return ""; }
            if (aClass.Properties.Contains("IsActive")) {
                sProps += ",IsActive";
            }
            if (aClass.Properties.Contains("Contract")) {
                sProps += ",Contract";
            }
            if (aClass.Properties.Contains(AlfaLicenseConstants.ALFALIC_PROP_LastLicReportDate)) {
                sProps += "," + AlfaLicenseConstants.ALFALIC_PROP_LastLicReportDate;
            }
            if (aClass.Properties.Contains(AlfaLicenseConstants.ALFALIC_PROP_NextLicReportDate)) {
                sProps += "," + AlfaLicenseConstants.ALFALIC_PROP_NextLicReportDate;
            }
            if (aClass.Properties.Contains(AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays)) {
                sProps += "," + AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays;
            }
            return sProps;
        }

        /// <summary>
        /// Set license data from the dataset at the given index.
        /// </summary>
        /// <param name="ds">the dataset</param>
        /// <param name="index">the index of the dataset.</param>
        public virtual void ReadFromDataSet(AlfaDataSet ds, int index) {
            // The row's own reference is preferred; only when it is null or empty is the REFSTR
            // column used.
            Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(Reference)) { Reference = ds.GetReference(index, "REFSTR"); }

            // Text columns overwrite their fields unconditionally, but the date columns below are
            // copied only when IsDateValid accepts them, so an invalid date keeps whatever value
            // this object already held.
            sName = ds.GetString(index, "Name");
            Description = ds.GetString(index, "Description");
            serialnumber = ds.GetString(index, "SERIALNUMBER");
            uniqueDatabaseid = ds.GetString(index, "UNIQUESYSTEMID");
            if (ds.HasColumn("IsActive")) {
                // Lowercased to match the form the Active setter writes.
                sActive = ds.GetString(index, "IsActive").ToLower();
            }
            sLicenseCategory = ds.GetString(index, "LICENSECATEGORY");
            sLicenseType = ds.GetString(index, "LICENSETYPE");
            DateTime tmpFrom = ds.GetDate(index, "ValidFrom");
            if (LicenseCommon.IsDateValid(tmpFrom)) {
                sValidFrom = LicenseCommon.GetFormattedDateString(tmpFrom);
            }
            DateTime tmpTo = ds.GetDate(index, "ValidTo");
            if (LicenseCommon.IsDateValid(tmpTo)) {
                sValidTo = LicenseCommon.GetFormattedDateString(tmpTo);
            }
            sDuration = ds.GetString(index, "Duration");
            // Only the full read sets ParentReference and Contract here; nothing in the XML
            // restores them.
            ParentReference = ds.GetReference(index, "LICENSE_TEMPLATE_REF");
            Contract = ds.GetReference(index, "Contract");
            DateTime tmpNextLicReportDate = ds.GetDate(index, AlfaLicenseConstants.ALFALIC_PROP_NextLicReportDate);
            if (LicenseCommon.IsDateValid(tmpNextLicReportDate)) {
                sNextLicReportDate = LicenseCommon.GetFormattedDateString(tmpNextLicReportDate);
            }
            sLicRefreshFrequency = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays);
            DateTime tmpLastLicReportDate = ds.GetDate(index, AlfaLicenseConstants.ALFALIC_PROP_LastLicReportDate);
            if (LicenseCommon.IsDateValid(tmpLastLicReportDate)) {
                sLastLicReportDate = LicenseCommon.GetFormattedDateString(tmpLastLicReportDate);
            }
        }

        /// <summary>
        /// Template variant: copies ValidFrom and ValidTo as raw strings with no validity check or
        /// reformatting, and leaves Description, Contract and both report dates untouched.
        /// </summary>
        public virtual void ReadFromDataSetForTemplate(AlfaDataSet ds, int index) {
            Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(Reference)) { Reference = ds.GetReference(index, "REFSTR"); }

            sName = ds.GetString(index, "Name");
            serialnumber = ds.GetString(index, "SERIALNUMBER");
            uniqueDatabaseid = ds.GetString(index, "UNIQUESYSTEMID");
            if (ds.HasColumn("IsActive")) {
                sActive = ds.GetString(index, "IsActive").ToLower();
            }
            sLicenseCategory = ds.GetString(index, "LICENSECATEGORY");
            sLicenseType = ds.GetString(index, "LICENSETYPE");
            sValidFrom = ds.GetString(index, "ValidFrom");
            sValidTo = ds.GetString(index, "ValidTo");
            sDuration = ds.GetString(index, "Duration");
            ParentReference = ds.GetReference(index, "LICENSE_TEMPLATE_REF");
            sLicRefreshFrequency = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays);
        }
        /// <summary>
        /// Set the license data into an instance.
        /// </summary>
        /// <param name="anInst"></param>
        public virtual void SaveIntoInstance(AlfaInstance anInst) {
            // Set before the try block, so Reference follows the instance even if a later PutValue
            // throws.
            Reference = anInst.Reference;
            try {
                anInst.PutValue("Name", sName);
                anInst.PutValue("Description", Description);
                anInst.PutValue("SERIALNUMBER", serialnumber);
                anInst.PutValue("UNIQUESYSTEMID", uniqueDatabaseid);
                anInst.PutValue("ISACTIVE", sActive);
                anInst.PutValue("LICENSECATEGORY", sLicenseCategory);
                anInst.PutValue("LICENSETYPE", sLicenseType);
                // Blank dates are skipped rather than written, so an existing value on the
                // instance is not overwritten with empty text.
                if (!string.IsNullOrWhiteSpace(sValidFrom)) {
                    anInst.PutValue("ValidFrom", sValidFrom);
                }
                if (!string.IsNullOrWhiteSpace(sValidTo)) {
                    anInst.PutValue("ValidTo", sValidTo);
                }
                // Duration is written as an int only when it parses; "abc" is skipped silently
                // rather than stored.
                if (!string.IsNullOrWhiteSpace(sDuration) && int.TryParse(sDuration, out var duration)) {
                    anInst.PutValue("Duration", duration);
                }
                // Written without a null check, so a missing template reference or contract is
                // passed to the instance as null.
                anInst.PutValue("LICENSE_TEMPLATE_REF", ParentReference);
                anInst.PutValue("Contract", Contract);
                if (!string.IsNullOrWhiteSpace(sNextLicReportDate)) {
                    anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_NextLicReportDate, sNextLicReportDate);
                }
                if (!string.IsNullOrWhiteSpace(sLastLicReportDate)) {
                    anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_LastLicReportDate, sLastLicReportDate);
                }
                if (!string.IsNullOrWhiteSpace(sLicRefreshFrequency) && int.TryParse(sLicRefreshFrequency, out var frequency)) {
                    anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays, frequency);
                }
            }
            catch (Exception ex) {
                // Failures are only logged at debug level and not rethrown; values put before the
                // failing call remain on the instance, which may be left partly updated.
                LogHelper.WriteDebug(LogSubjects.License, ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes every field unconditionally as a raw string, blanks included. It uses the
        /// SerialNumber property, so a blank serial number becomes the fixed literal. Duration and
        /// the refresh frequency go out as strings rather than ints.
        /// </summary>
        public virtual void SaveIntoInstanceForTemplate(AlfaInstance anInst) {
            Reference = anInst.Reference;
            try {
                anInst.PutValue("Name", sName);
                anInst.PutValue("SERIALNUMBER", SerialNumber);
                anInst.PutValue("UNIQUESYSTEMID", uniqueDatabaseid);
                anInst.PutValue("ISACTIVE", sActive);

                anInst.PutValue("LICENSECATEGORY", sLicenseCategory);
                anInst.PutValue("LICENSETYPE", sLicenseType);
                anInst.PutValue("ValidFrom", sValidFrom);
                anInst.PutValue("ValidTo", sValidTo);
                anInst.PutValue("Duration", sDuration);
                anInst.PutValue("LICENSE_TEMPLATE_REF", ParentReference);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_LICUsageFreqReportDays, sLicRefreshFrequency);
            }
            catch (Exception ex) {
                LogHelper.WriteDebug(LogSubjects.License, ex.Message, ex);
            }
        }

        /// <summary>
        /// writes the license object to xml
        /// </summary>
        /// <returns>License object as xml</returns>
        public string WriteXml() {
            // Only members without XmlIgnore appear, so Reference, ParentReference, Description
            // and Contract are lost in the XML.
            return XmlSerializableUtils.SerializeToXml(this, Encoding.UTF8);
        }

        /// <summary>
        /// Remove the license part which name matches sName and has the given reference
        /// </summary>
        /// <param name="sName">The name of the element to use.</param>
        /// <param name="anReference">The reference of the element</param>
        /// <returns>True if the part could be removed, otherwisse False</returns>
        public bool Remove(string sName, AlfaReference anReference) {
            // Searches ObjectCreationPolicies, then UserLoginPolicies, then UserAccessPolicies,
            // and stops at the first group where something is removed.
            bool _return = false;

            if (ObjectCreationPolicies != null) {
                // A group matches itself when its PolicyType name equals sName ignoring case and
                // its Reference equals anReference. In that case the whole group is dropped;
                // otherwise the search continues into the group's own items.
                if (string.Equals(ObjectCreationPolicies.PolicyType.ToString(), sName, StringComparison.OrdinalIgnoreCase) && ObjectCreationPolicies.Reference.Equals(anReference)) {
                    _return = true;
                    ObjectCreationPolicies = null;
                }
                else {
                    _return = ObjectCreationPolicies.RemoveLicenseItem(sName, anReference);
                }
            }

            // One successful removal ends the search, so a later group with the same name and
            // reference is left intact.
            if (_return) { return _return; } //true already. Nothing to do.

            if (UserLoginPolicies != null) {
                if (string.Equals(UserLoginPolicies.PolicyType.ToString(), sName, StringComparison.OrdinalIgnoreCase) && UserLoginPolicies.Reference.Equals(anReference)) {
                    _return = true;
                    UserLoginPolicies = null;
                }
                else {
                    _return = UserLoginPolicies.RemoveLicenseItem(sName, anReference);
                }
            }

            if (_return) { return _return; } //true already. Nothing to do.

            if (UserAccessPolicies != null) {
                if (string.Equals(UserAccessPolicies.PolicyType.ToString(), sName, StringComparison.OrdinalIgnoreCase) && UserAccessPolicies.Reference.Equals(anReference)) {
                    _return = true;
                    UserAccessPolicies = null;
                }
                else {
                    _return = UserAccessPolicies.RemoveLicenseItem(sName, anReference);
                }
            }
            // False when all three groups are null or none of them held a match.
            return _return;
        }



    }
}
