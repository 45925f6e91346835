using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// One policy group of a licence or licence template: its type, whether it is active, and its
    /// policy items. Templates hold the items in AlfaLicenseItems (the XML and the template
    /// tables); a licence read at run time holds them in lstAlfaLicenseItems.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AlfaLicObjectCreationPolicies))]
    [XmlInclude(typeof(AlfaLicUserLoginPolicies))]
    [XmlInclude(typeof(AlfaLicUserAccessPolicies))]
    public class AlfaLicenseItemPolicies
    {
        public AlfaLicenseItemPolicies()
        {
            Reference = AlfaReference.Empty;
        }

        public AlfaLicenseItemPolicies(AlfaReference anRef, bool bActive) : this()
        {
            Reference = anRef ?? AlfaReference.Empty;
            Active = bActive;
        }

        [XmlIgnore]
        public AlfaReference Reference { get; set; }
        [XmlIgnore]
        public AlfaReference ParentReference { get; set; }

        /// <summary>
        /// The kind of policies in this group. The typed groups fix it in their constructors; a
        /// plain group takes it from the LicensePolicyType column. None when it is not known.
        /// </summary>
        [XmlIgnore]
        public AlfaLicensePolicyTypes PolicyType { get; set; } = AlfaLicensePolicyTypes.None;

        [XmlAttribute("Active")]
        public string sActive { get; set; } = string.Empty;

        /// <summary>
        /// A group is active only when it says so: a missing or unreadable value is inactive.
        /// </summary>
        [XmlIgnore]
        public bool Active
        {
            get
            {
                return bool.TryParse(sActive, out bool bActive) && bActive;
            }
            set { sActive = value.ToString().ToLower(); }
        }

        /// <summary>
        /// The policy items of a template group.
        /// </summary>
        [XmlElement("AlfaLicenseItem", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaLicenseItem[] AlfaLicenseItems { get; set; }

        /// <summary>
        /// The policy items of the licence in force, each carrying the reference of its policy.
        /// </summary>
        [XmlIgnore]
        public List<AlfaLicenseItemContent> lstAlfaLicenseItems { get; set; } = new List<AlfaLicenseItemContent>();

        public override string ToString()
        {
            return PolicyType.ToString();
        }

        /// <summary>
        /// The columns to read for a policy group of class sClassName; an empty string when the
        /// class is not in the model.
        /// </summary>
        public static string GetClassProperties(AlfaModelSource ms, string sClassName)
        {
            AlfaClass aClass = ms.FindClassByName(sClassName);
            if (aClass == null)
                return "";
            string sProps = AlfaLicenseConstants.ALFALIC_PROP_LicensePolicyType + "," + AlfaLicenseConstants.ALFALIC_PROP_POLICYBASE;
            if (aClass.HasProperty(AlfaLicenseConstants.ALFALIC_PROP_IsActive))
                sProps += "," + AlfaLicenseConstants.ALFALIC_PROP_IsActive;
            return sProps;
        }

        public virtual void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(Reference))
                Reference = ds.GetReference(index, "REFSTR");
            // An unknown type stays None, so the group matches none of the typed groups.
            PolicyType = Enum.TryParse(ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_LicensePolicyType), out AlfaLicensePolicyTypes type) ? type : AlfaLicensePolicyTypes.None;
            ParentReference = ds.GetReference(index, AlfaLicenseConstants.ALFALIC_PROP_POLICYBASE);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_IsActive))
                Active = ds.GetBool(index, AlfaLicenseConstants.ALFALIC_PROP_IsActive);
        }

        public virtual void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_LicensePolicyType, PolicyType.ToString());
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_POLICYBASE, ParentReference);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_IsActive, Active);
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.License, exc.Message, exc);
            }
        }

        /// <summary>
        /// Removes the policy items whose name (ignoring case) and reference match; when none
        /// matches, the sub items of the items are searched instead.
        /// </summary>
        /// <returns>True if something was removed</returns>
        public bool RemoveLicenseItem(string sName, AlfaReference anReference)
        {
            if (AlfaLicenseItems == null)
                return false;
            bool bRet = false;
            List<AlfaLicenseItem> lstNewItems = new List<AlfaLicenseItem>();
            AlfaLicenseItems.ToList().ForEach(item =>
            {
                if (string.Equals(item.Name, sName, StringComparison.OrdinalIgnoreCase) && item.Reference.Equals(anReference))
                    bRet = true;
                else
                    lstNewItems.Add(item);
            });
            if (bRet)
            {
                AlfaLicenseItems = lstNewItems.ToArray();
                return true;
            }
            foreach (AlfaLicenseItem item in AlfaLicenseItems)
            {
                if (item.RemoveLicenseSubItem(sName, anReference))
                    return true;
            }
            return false;
        }
    }
}
