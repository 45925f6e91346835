using System;
using System.Linq;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// The parameters of one licence template.
    /// </summary>
    [Serializable]
    public class AlfaLicenseTemplateParameters
    {
        [XmlElement("AlfaLicenseTemplateParameter", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AlfaLicenseTemplateParameter[] ParameterList { get; set; } = new AlfaLicenseTemplateParameter[0];

        /// <summary>
        /// Reads the parameter records of the template anTemplateRef, in REFSTR order. Leaves the
        /// list empty when the model has no parameter class.
        /// </summary>
        public void ReadFromDB(AlfaModelSource ms, AlfaReference anTemplateRef)
        {
            ParameterList = new AlfaLicenseTemplateParameter[0];
            string sProps = AlfaLicenseTemplateParameter.GetClassProperties(ms);
            if (string.IsNullOrWhiteSpace(sProps) || AlfaReference.IsNullOrEmpty(anTemplateRef))
                return;
            AlfaSql sql = new AlfaSql(AlfaLicenseConstants.Class_LICENSE_TEMPLATE_PARAMETERS, sProps, "REFSTR")
            {
                Where = AlfaLicenseConstants.ALFALIC_PROP_LICENSE_TEMPLATE_REF + " = " + anTemplateRef.ToSqlString()
            };
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds == null)
                return;
            AlfaLicenseTemplateParameter[] lstParams = new AlfaLicenseTemplateParameter[ds.Count];
            for (int i = 0; i < ds.Count; i++)
            {
                lstParams[i] = new AlfaLicenseTemplateParameter();
                lstParams[i].ReadFromDataSet(ds, i);
            }
            ParameterList = lstParams;
        }

        /// <summary>
        /// Takes the parameters with the reference of aParameter out of the list.
        /// </summary>
        public void RemoveParameter(AlfaLicenseTemplateParameter aParameter)
        {
            if (ParameterList == null)
                return;
            ParameterList = ParameterList.Where(p => p == null || !p.Reference.Equals(aParameter.Reference)).ToArray();
        }

        /// <summary>
        /// Writes every parameter as a record of the template anTemplateRef: a stored parameter
        /// into its own record, a new one into a new record.
        /// </summary>
        public void SaveIntoInstance(AlfaModelSource ms, AlfaReference anTemplateRef)
        {
            if (ParameterList == null)
                return;
            foreach (AlfaLicenseTemplateParameter aParam in ParameterList)
            {
                if (aParam == null)
                    continue;
                aParam.ParentRef = anTemplateRef;
                AlfaInstance anInst = LicenseCommon.GetInstanceForDB(ms, AlfaLicenseConstants.Class_LICENSE_TEMPLATE_PARAMETERS, aParam.Reference);
                aParam.SaveIntoInstance(anInst);
            }
        }
    }
}
