/*
 * Rebuilds the rows of the ALFA_LICENSE_TEMPLATE class from the XML definition named
 * "AlfaLicenseTemplates". PopulateTemplateContentIntoTable first marks every existing row inactive
 * with a direct SQL update. It then deserializes the stored templates and, inside one in-memory
 * transaction, creates an instance for each template holding its name, description, serialized
 * license detail, serialized parameters and active flag. For templates flagged for evaluation,
 * CreateEvaluationTemplate adds a second instance that points back to the first and has evaluation
 * values substituted into its detail XML. The soft delete runs before the XML lookup, so when no
 * template XML exists, all old rows are left inactive.
 */
using System;
using System.Linq;
using System.Text;
using QuanoLix;
using System.Collections.Generic;

namespace AlfaCore.Licensing
{
    public class AlfaLicenseTemplateReader
    {
        /// <summary>
        /// Taken from the model source; it is used for class lookup and for every model and
        /// database access below.
        /// </summary>
        private IAlfaContext _anCntx = null;

        public AlfaLicenseTemplateReader(AlfaModelSource ms)
        {
            _anCntx = ms.Context;
        }

        public void PopulateTemplateContentIntoTable()
        {
            AlfaClass anLicTemplateClass = _anCntx.FindClassByName("ALFA_LICENSE_TEMPLATE");
            // If the class is not in the model, nothing changes, not even the soft delete.
            if (anLicTemplateClass == null)
                return;
            // The update goes straight to the database, outside the in-memory transaction started
            // below.
            SoftDeleteExistingLicTemplates(anLicTemplateClass);
            QuanoLix.AlfaXmlObject amTemplates = _anCntx.ModelSource.ViewManager.GetXmlObjectDef("AlfaLicenseTemplates");
            if (amTemplates == null)
                return;
            AlfaLicenseTemplates templateContents = XmlSerializableUtils.DeserializeFromXml<AlfaLicenseTemplates>(amTemplates.XmlDef);
            // The transaction is closed below even when the contents or the item array are null,
            // in which case it holds no instances.
            _anCntx.ModelSource.StartInMemoryTransaction(true);
            if (templateContents != null)
            {
                AlfaLicenseTemplate[] templateset = templateContents!.AlfaLicenseTemplateItems;
                if (templateset != null)
                {
                    templateset.ToList<AlfaLicenseTemplate>()
                        .ForEach(item =>
                        {
                            AlfaInstance anTemplateInst = _anCntx.ModelSource.CreateInstance(anLicTemplateClass);
                            anTemplateInst.PutValue("Name", item.Name);
                            anTemplateInst.PutValue("Description", item.Description);
                            // The license detail is serialized as UTF-8 and passed through
                            // LicenseCommon.ToReplaceXmlAtrrString before storing, while the
                            // parameters are stored as serialized.
                            string serilXml_AlfaLicenseDetail = XmlSerializableUtils.SerializeToXml(item.AlfaLicenseDetail!, Encoding.UTF8);
                            anTemplateInst.PutValue("TemplateXML", LicenseCommon.ToReplaceXmlAtrrString(serilXml_AlfaLicenseDetail));
                            string serilXml_Params = XmlSerializableUtils.SerializeToXml(item.ParametersList!, Encoding.UTF8);
                            anTemplateInst.PutValue("Parameters", serilXml_Params);
                            anTemplateInst.PutValue("IsActive", item.Active);
                            // The evaluation copy is made after the main instance so that it can
                            // store that instance's reference.
                            CreateEvaluationTemplate(anLicTemplateClass, anTemplateInst.Reference, item);
                        });
                }
            }
            _anCntx.ModelSource.EndInMemoryTransaction(true, false);
        }


        private void SoftDeleteExistingLicTemplates(AlfaClass anLicTemplateClass)
        {
            string tblName = anLicTemplateClass.DBTableName;
            string isActive = "ISACTIVE";
            string cmd = $"UPDATE {tblName} SET {isActive} = 'false'";
            _anCntx.ModelSource.DB.ExecuteSql(cmd);
        }

        private void CreateEvaluationTemplate(AlfaClass anLicTemplateClass, AlfaReference anSrcRef, AlfaLicenseTemplate anLicTemplate)
        {
            if (!anLicTemplate.CreateEvaluation)
                return;
            AlfaInstance anTemplateInst = _anCntx.ModelSource.CreateInstance(anLicTemplateClass);
            string name = anLicTemplate.Name;
            // For example, a template named "Standard" produces "Standard-Evaluation".
            name += "-Evaluation";
            anTemplateInst.PutValue("Name", name);
            anTemplateInst.PutValue("Description", anLicTemplate.Description);
            Dictionary<string, string> dtEvaluationParams = new Dictionary<string, string>();
            List<AlfaLicenseTemplateParameter> lstParams = new List<AlfaLicenseTemplateParameter>();
            // Parameters with a non-blank EvaluationValue become text substitutions and are
            // dropped from the stored list, while the rest are kept. Dictionary.Add throws if two
            // parameters share a name.
            anLicTemplate.ParametersList!.ParameterList.ToList()
                .ForEach(item =>
                {
                    if (!String.IsNullOrWhiteSpace(item.EvaluationValue))
                    {
                        dtEvaluationParams.Add(item.Name, item.EvaluationValue);
                    }
                    else
                        lstParams.Add(item);
                });
            // This replaces the list on the caller's template object, but the main instance was
            // already serialized from the full list.
            anLicTemplate.ParametersList = new AlfaLicenseTemplateParameters() { ParameterList = lstParams.ToArray() };
            string serilXml_Params = XmlSerializableUtils.SerializeToXml(anLicTemplate.ParametersList!, Encoding.UTF8);
            anTemplateInst.PutValue("Parameters", serilXml_Params);
            // Marking the shared detail object as Evaluation happens after the main instance's XML
            // was produced, so only this copy carries the Evaluation category.
            anLicTemplate.AlfaLicenseDetail!.LicenseCategory = LicenseMode.Evaluation;
            string serilXml_AlfaLicenseDetail = XmlSerializableUtils.SerializeToXml(anLicTemplate.AlfaLicenseDetail!, Encoding.UTF8);
            foreach (KeyValuePair<string, string> item in dtEvaluationParams)
                serilXml_AlfaLicenseDetail = serilXml_AlfaLicenseDetail.Replace(item.Key, item.Value);
            anTemplateInst.PutValue("SourceREFSTR", anSrcRef);
            anTemplateInst.PutValue("TemplateXML", LicenseCommon.ToReplaceXmlAtrrString(serilXml_AlfaLicenseDetail));
            anTemplateInst.PutValue("IsActive", anLicTemplate.Active);
        }
    }
}
