using System;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// One parameter of a licence template: a placeholder name in the template XML, the value
    /// that replaces it, and how it is offered for input. Stored in ALFA_LICTEMPLATE_PARAMETERS
    /// or in the template's PARAMETERS XML.
    /// </summary>
    [Serializable]
    public class AlfaLicenseTemplateParameter
    {
        public AlfaLicenseTemplateParameter()
        {
            Reference = AlfaReference.Empty;
            ParentRef = AlfaReference.Empty;
        }

        /// <summary>
        /// A copy of aSource (see Copy).
        /// </summary>
        public AlfaLicenseTemplateParameter(AlfaLicenseTemplateParameter aSource)
            : this()
        {
            Copy(aSource);
        }

        /// <summary>
        /// Takes every value of aSource, its reference and its template's reference included.
        /// </summary>
        public void Copy(AlfaLicenseTemplateParameter aSource)
        {
            Reference = aSource.Reference;
            ParentRef = aSource.ParentRef;
            Name = aSource.Name;
            Value = aSource.Value;
            anValueType = aSource.anValueType;
            Caption = aSource.Caption;
            SrcName = aSource.SrcName;
            Options = aSource.Options;
            EvaluationValue = aSource.EvaluationValue;
            Hide = aSource.Hide;
            IsMandate = aSource.IsMandate;
            bBackParam = aSource.bBackParam;
        }

        /// <summary>
        /// Clears the parameter to a new, empty one: no reference (instance id 0 marks a new
        /// entry), empty texts, a string value, neither hidden nor mandatory.
        /// </summary>
        public void CreateEmpty()
        {
            Copy(new AlfaLicenseTemplateParameter());
        }

        /// <summary>
        /// The reference of the parameter record.
        /// </summary>
        [XmlIgnore]
        public AlfaReference Reference { get; set; }

        /// <summary>
        /// The reference of the template the parameter belongs to.
        /// </summary>
        [XmlIgnore]
        public AlfaReference ParentRef { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; } = string.Empty;
        [XmlAttribute("Value")]
        public string Value { get; set; } = string.Empty;
        [XmlAttribute("AlfaValueType")]
        public AlfaValueType anValueType { get; set; } = AlfaValueType.String;
        [XmlAttribute("Caption")]
        public string Caption { get; set; } = string.Empty;
        [XmlAttribute("SrcName")]
        public string SrcName { get; set; } = string.Empty;
        [XmlAttribute("Options")]
        public string Options { get; set; } = string.Empty;
        /// <summary>
        /// The value used in the evaluation variant of the template; blank when the parameter stays
        /// open there.
        /// </summary>
        [XmlAttribute("EvaluationValue")]
        public string EvaluationValue { get; set; } = string.Empty;
        [XmlAttribute("Hide")]
        public bool Hide { get; set; }
        [XmlAttribute("Mandatory")]
        public bool IsMandate { get; set; }
        /// <summary>
        /// A hidden parameter the template adds for itself (the licence category and the unique
        /// serial number placeholders); the designers leave it out of their lists.
        /// </summary>
        [XmlAttribute("BackParam")]
        public bool bBackParam { get; set; }

        /// <summary>
        /// The columns to read from ALFA_LICTEMPLATE_PARAMETERS; an empty string when the model
        /// has no such class. Optional columns are asked for only when the class has them.
        /// </summary>
        public static string GetClassProperties(AlfaModelSource ms)
        {
            AlfaClass aClass = ms.FindClassByName(AlfaLicenseConstants.Class_LICENSE_TEMPLATE_PARAMETERS);
            if (aClass == null)
                return "";
            string sProps = "Name," + AlfaLicenseConstants.ALFALIC_PROP_LICENSE_TEMPLATE_REF;
            foreach (string sProp in OptionalColumns)
            {
                if (aClass.HasProperty(sProp))
                    sProps += "," + sProp;
            }
            return sProps;
        }

        private static readonly string[] OptionalColumns =
        {
            AlfaLicenseConstants.ALFALIC_PROP_ParameterValue, AlfaLicenseConstants.ALFALIC_PROP_ParameterAlfaValueType,
            AlfaLicenseConstants.ALFALIC_PROP_ParameterCaption, AlfaLicenseConstants.ALFALIC_PROP_ParameterSrcName,
            AlfaLicenseConstants.ALFALIC_PROP_ParameterOptions, AlfaLicenseConstants.ALFALIC_PROP_ParameterEvaluationValue,
            AlfaLicenseConstants.ALFALIC_PROP_ParameterHide, AlfaLicenseConstants.ALFALIC_PROP_ParameterMandatory
        };

        public void ReadFromDataSet(AlfaDataSet ds, int index)
        {
            Reference = ds[index].Reference;
            if (AlfaReference.IsNullOrEmpty(Reference))
                Reference = ds.GetReference(index, "REFSTR");
            Name = ds.GetString(index, "Name");
            ParentRef = ds.GetReference(index, AlfaLicenseConstants.ALFALIC_PROP_LICENSE_TEMPLATE_REF);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterValue))
                Value = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterValue);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterAlfaValueType))
            {
                AlfaValueType valueType;
                if (Enum.TryParse(ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterAlfaValueType), true, out valueType))
                    anValueType = valueType;
            }
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterCaption))
                Caption = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterCaption);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterSrcName))
                SrcName = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterSrcName);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterOptions))
                Options = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterOptions);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterEvaluationValue))
                EvaluationValue = ds.GetString(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterEvaluationValue);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterHide))
                Hide = ds.GetBool(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterHide);
            if (ds.HasColumn(AlfaLicenseConstants.ALFALIC_PROP_ParameterMandatory))
                IsMandate = ds.GetBool(index, AlfaLicenseConstants.ALFALIC_PROP_ParameterMandatory);
        }

        public void SaveIntoInstance(AlfaInstance anInst)
        {
            Reference = anInst.Reference;
            try
            {
                anInst.PutValue("Name", Name);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_LICENSE_TEMPLATE_REF, ParentRef);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterValue, Value);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterAlfaValueType, anValueType.ToString());
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterCaption, Caption);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterSrcName, SrcName);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterOptions, Options);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterEvaluationValue, EvaluationValue);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterHide, Hide);
                anInst.PutValue(AlfaLicenseConstants.ALFALIC_PROP_ParameterMandatory, IsMandate);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.License, ex.Message, ex);
            }
        }
    }
}
