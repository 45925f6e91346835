/*
 * Stores per-user settings content for an object and an object type as instances of a model class
 * that the constructor looks up by name. When that class is not found, the remove and write
 * methods do nothing, ReadContent returns an empty string and ReadContentCollection returns an
 * empty collection. Deletes go out as direct SQL against the class's table, reads use an AlfaSql
 * query, and writes go through CreateOrUpdateInstances. The collection methods wrap ReadContent
 * and WriteContent, converting an AlfaNameValueCollection to and from XML text.
 */
using QuanoLix;

namespace AlfaCore
{
    public class ArtifactSettingsManager
    {
        private const string ClassName = "ALFA_ARTIFACTSETTINGS"/*NOXLATE*/;

        protected AlfaModelSource ms;
        protected AlfaClass settingsClass = null;

        public ArtifactSettingsManager(AlfaModelSource aMs)
        {
            ms = aMs;
            // settingsClass may stay null here, and each method checks it before touching the
            // table.
            settingsClass = ms.FindClassByName(ClassName);
        }

        public void RemoveAll()
        {
            if (settingsClass != null)
            {
                string toExec = string.Format("DELETE FROM {0}", 
                    settingsClass.DBTableName);
                ms.ExecuteNativeSqlDirect(toExec, true);
            }
        }
        public void RemoveUser(AlfaReference anUser)
        {
            if (settingsClass != null)
            {
                // The column name comes from DBFieldName rather than the property name, and quotes
                // in the reference string are doubled.
                string toExec = string.Format("DELETE FROM {0} WHERE {1} like '{2}'", 
                    settingsClass.DBTableName, settingsClass.DBFieldName("USER"), 
                    anUser.ToRefString()?.Replace("'", "''"));
                ms.ExecuteNativeSqlDirect(toExec, true);
            }
        }
        public void RemoveArtifact(AlfaReference anObject)
        {
            if (settingsClass != null)
            {
                string toExec = string.Format("DELETE FROM {0} WHERE {1} like '{2}'",
                    settingsClass.DBTableName, settingsClass.DBFieldName("OBJECT"), 
                    anObject.ToRefString()?.Replace("'", "''"));
                ms.ExecuteNativeSqlDirect(toExec, true);
            }
        }
        public string ReadContent(AlfaReference anUser, AlfaReference anObject, string anObjType)
        {
            if (settingsClass == null)
                return ""; //$NON-NLS-1$
            AlfaSql sql = new AlfaSql(ClassName, "CONTENT");
            // The filter uses AlfaSql's own prefix form, with AND before its three equality
            // conditions, and quotes in each value are doubled.
            sql.Where = string.Format("(AND USER = '{0}' OBJECT = '{1}' OBJTYPE = '{2}' )",
                anUser.ToRefString()?.Replace("'", "''"),
                anObject.ToRefString()?.Replace("'", "''"),
                anObjType?.Replace("'", "''"));
            AlfaDataSet ds = ms.GetDataSet(sql);
            // A null or empty data set yields an empty string; otherwise the first row's CONTENT
            // is returned.
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return ""; //$NON-NLS-1$
            return ds.GetString(0, "CONTENT", false); //$NON-NLS-1$
        }
        public void WriteContent(AlfaReference anUser, AlfaReference anObject, string anObjType, string aContent)
        {
            if (settingsClass != null)
            {
                // A temporary instance carries the four values and is handed to
                // CreateOrUpdateInstances in a one-element array.
                AlfaInstance inst = ms.CreateTmpInstance(settingsClass);
                inst.PutValue("USER", anUser); //$NON-NLS-1$
                inst.PutValue("OBJECT", anObject); //$NON-NLS-1$
                inst.PutValue("OBJTYPE", anObjType); //$NON-NLS-1$
                inst.PutValue("CONTENT", aContent); //$NON-NLS-1$
                AlfaInstArray arr = new AlfaInstArray();
                arr.Add(inst);
                ms.CreateOrUpdateInstances(arr);
            }
        }
        public AlfaNameValueCollection ReadContentCollection(AlfaReference anUser, AlfaReference anObject, string anObjType)
        {
            AlfaNameValueCollection col = new AlfaNameValueCollection();
            string xml = ReadContent(anUser, anObject, anObjType);
            // Empty content skips the XML parse and yields an empty collection.
            if (!string.IsNullOrEmpty(xml))
                col.ReadFromXml(xml);
            return col;
        }
        public void WriteContentCollection(AlfaReference anUser, AlfaReference anObject, string anObjType, AlfaNameValueCollection aCollection)
        {
            if (settingsClass != null)
            {
                // The collection is stored as its XML text, which ReadContentCollection parses
                // back.
                string xml = aCollection.GetXml();
                WriteContent(anUser, anObject, anObjType, xml);
            }
        }
    }
}
