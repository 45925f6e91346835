using System;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// A licence template: its name and state, the licence details (policy groups, items and
    /// sub items) that a licence made from it receives, and the parameters to fill in.
    /// Stored in ALFA_LICENSE_TEMPLATE and in the XML object "AlfaLicenseTemplates".
    /// </summary>
    [Serializable]
    public partial class AlfaLicenseTemplate
    {
        public AlfaLicenseTemplate()
        {
            Reference = AlfaReference.Empty;
        }

        [XmlIgnore]
        public AlfaReference Reference { get; set; }

        /// <summary>
        /// The XML form of Reference. A blank value reads back as the empty reference, which
        /// marks a template that is not stored yet.
        /// </summary>
        [XmlAttribute("Reference")]
        public string sReference
        {
            get { return AlfaReference.IsNullOrEmpty(Reference) ? string.Empty : Reference.ToRefString(); }
            set { Reference = string.IsNullOrWhiteSpace(value) ? AlfaReference.Empty : new AlfaReference(value); }
        }

        [XmlAttribute("Name")]
        public string Name { get; set; } = string.Empty;

        [XmlAttribute("Description")]
        public string Description { get; set; } = string.Empty;

        [XmlAttribute("Active")]
        public string sActive { get; set; }

        /// <summary>
        /// As for the licence details: a missing value means active, any text other than "true"
        /// (ignoring case) means inactive.
        /// </summary>
        [XmlIgnore]
        public bool Active
        {
            get
            {
                if (string.IsNullOrWhiteSpace(sActive))
                    return true;
                bool.TryParse(sActive, out bool bActive);
                return bActive;
            }
            set { sActive = value.ToString().ToLower(); }
        }

        /// <summary>
        /// True when an evaluation variant of the template is to be made as well.
        /// </summary>
        [XmlAttribute("CreateEvaluation")]
        public bool CreateEvaluation { get; set; }

        /// <summary>
        /// Set when the template was edited since it was read, so that it is saved again.
        /// </summary>
        [XmlIgnore]
        public bool Changed { get; set; }

        [XmlIgnore]
        public IxviDexInfo TechInfo { get; set; }

        [XmlElement("AlfaLicenseDetail", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaLicenseItems AlfaLicenseDetail { get; set; }

        [XmlElement("ParametersList", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaLicenseTemplateParameters ParametersList { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The columns to read from ALFA_LICENSE_TEMPLATE; an empty string when the model has no
        /// such class.
        /// </summary>
        public static string GetClassProperties(AlfaModelSource ms)
        {
            AlfaClass aClass = ms.FindClassByName("ALFA_LICENSE_TEMPLATE");
            if (aClass == null)
                return "";
            string sProps = "Name,Description";
            if (aClass.HasProperty("IsActive"))
                sProps += ",IsActive";
            return sProps;
        }

        public void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(Reference))
                Reference = ds.GetReference(index, "REFSTR");
            Name = ds.GetString(index, "Name");
            Description = ds.GetString(index, "Description");
            if (ds.HasColumn("IsActive"))
                sActive = ds.GetString(index, "IsActive").ToLower();
            Changed = false;
        }

        public void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue("Description", Description);
                anInst.PutValue("IsActive", Active);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.License, ex.Message, ex);
            }
        }
    }
}
