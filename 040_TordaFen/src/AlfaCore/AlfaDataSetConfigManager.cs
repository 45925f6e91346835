/*
 * Loads and stores presentation-object definitions as ObjectDataSetDef instances. The base
 * definition comes from the view manager's XML. Per-user and per-view-scheme overrides are kept as
 * XML strings through POConfigurationManager, keyed by an owner string, the object name and
 * OBJECTTYPE. The read methods build a fresh definition with the shared context, copy
 * IgnoreRefProperties from the base before parsing, and let the base definition check the
 * override. Every member works through the context given to the constructor.
 */
namespace AlfaCore
{
    public class AlfaDataSetConfigManager
    {
        public const string OBJECTTYPE = "PresentationObject";
        public const string XMLTAG = "AlfaPOConfigManager";

        protected IAlfaContext cntx;

        public AlfaDataSetConfigManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }

        /// <summary>
        /// Returns null when XmlSerializableUtils.ReadXml reports failure, so callers get either a
        /// parsed definition or nothing, not the partly filled object.
        /// </summary>
        public ObjectDataSetDef ReadXml(string aXmlDef)
        {
            var def = new ObjectDataSetDef(cntx);
            if (QuanoLix.XmlSerializableUtils.ReadXml(def, "ObjectDataSetDef", aXmlDef))
                return def;
            return null;
        }

        /// <summary>
        /// Null when the view manager knows no presentation named anObjName; otherwise the result
        /// is whatever ReadXml gives for its XML, which may also be null.
        /// </summary>
        public ObjectDataSetDef ReadDefinition(string anObjName)
        {
            var viewDef = cntx.ModelSource.ViewManager.GetPresentationDef(anObjName);
            if (viewDef != null)
            {
                string xmlDef = cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(viewDef);
                return ReadXml(xmlDef);
            }
            return null;
        }

        public ObjectDataSetDef ReadUserConfiguration(ObjectDataSetDef aBaseDef, string anObjName)
        {
            // The owner key is the user's reference prefixed with "User:", the same form
            // WriteUserConfiguration builds, so reads and writes address one stored entry.
            var userRef = "User:" + cntx.ModelSource.User.Reference;
            string xmlCnfg = cntx.ModelSource.POConfigurationManager.ReadFromDB(userRef, anObjName, OBJECTTYPE);
            var cnfgDef = new ObjectDataSetDef(cntx);
            // IgnoreRefProperties is set before ReadXml runs, so the base definition's value is
            // already in place while the stored XML is parsed.
            cnfgDef.IgnoreRefProperties = aBaseDef.IgnoreRefProperties;
            // The parse result is not checked here: the override object is returned even if the
            // stored XML could not be read.
            QuanoLix.XmlSerializableUtils.ReadXml(cnfgDef, "ObjectDataSetDef", xmlCnfg);
            aBaseDef.CheckConfiguration(cnfgDef);
            return cnfgDef;
        }

        public ObjectDataSetDef ReadViewSchemeConfiguration(ObjectDataSetDef aBaseDef, string anObjName, QuanoLix.AlfaLocalSolution localSolution = null)
        {
            // With no current view scheme the key falls back to "ViewScheme:UnknownScheme"; the
            // write overload that takes no scheme name uses the same fallback.
            string schemeRef = "ViewScheme:UnknownScheme";
            if (cntx.ModelSource.Solution.CurrentViewScheme != null)
                schemeRef = "ViewScheme:" + cntx.ModelSource.Solution.CurrentViewScheme.Name;
            string xmlCnfg = cntx.ModelSource.POConfigurationManager.ReadFromDB(schemeRef, anObjName, OBJECTTYPE);
            var cnfgDef = new ObjectDataSetDef(cntx);
            cnfgDef.IgnoreRefProperties = aBaseDef.IgnoreRefProperties;
            QuanoLix.XmlSerializableUtils.ReadXml(cnfgDef, "ObjectDataSetDef", xmlCnfg);
            // LocalSolution is assigned before CheckConfiguration so the check runs with it;
            // calling without a solution sets it to null on the base.
            aBaseDef.LocalSolution = localSolution;
            aBaseDef.CheckConfiguration(cnfgDef);
            return cnfgDef;
        }

        public void WriteUserConfiguration(ObjectDataSetDef cnfgDef, string anObjName)
        {
            var userRef = "User:" + cntx.ModelSource.User.Reference;
            string cnfg = QuanoLix.XmlSerializableUtils.WriteXml(cnfgDef);
            cntx.ModelSource.POConfigurationManager.WriteToDB(userRef, anObjName, OBJECTTYPE, cnfg);
        }

        public void WriteViewSchemeConfiguration(ObjectDataSetDef cnfgDef, string anObjName)
        {
            string schemeRef = "ViewScheme:UnknownScheme";
            if (cntx.ModelSource.Solution.CurrentViewScheme != null)
                schemeRef = "ViewScheme:" + cntx.ModelSource.Solution.CurrentViewScheme.Name;
            string cnfg = QuanoLix.XmlSerializableUtils.WriteXml(cnfgDef);
            cntx.ModelSource.POConfigurationManager.WriteToDB(schemeRef, anObjName, OBJECTTYPE, cnfg);
        }

        /// <summary>
        /// Stores already serialized XML under an explicitly named scheme, with no fallback: a
        /// scheme named "Default" gives the key "ViewScheme:Default".
        /// </summary>
        public void WriteViewSchemeConfiguration(string cnfgXml, string anObjName, string aViewScheme)
        {
            string schemeRef = "ViewScheme:" + aViewScheme;
            cntx.ModelSource.POConfigurationManager.WriteToDB(schemeRef, anObjName, OBJECTTYPE, cnfgXml);
        }

    }
}
