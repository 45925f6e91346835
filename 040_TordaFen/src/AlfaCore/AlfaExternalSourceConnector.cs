/*
 * Links an external data source to the model source: subclasses supply connection handling,
 * condition building, dataset queries and user authentication, while this base class maps rows of
 * the returned datasets onto model instances. GetExternalSourceDataSet,
 * GetExternalSourceDataSetAll or the ClassMapping setter stores the class mapping in
 * currExtObject, and the row methods below all read that shared field, so one of them must run
 * first. Finding builds a key where-clause from a dataset row and queries the model for a match.
 * Creating fills a new instance from mapped columns and the mapping's fixed create values.
 * Updating copies changed non-key columns and then stamps the sync properties.
 */
using System;
using System.Text;


using QuanoLix;
using AlfaCore.Authentication;

namespace AlfaCore
{
    // -- AlfaExternalSourceConnector

    public abstract class AlfaExternalSourceConnector
    {
        /// <summary>
        /// Used to look up classes, create instances and run the model query in
        /// FindBriritorInstance; must be assigned through ModelSource before any row method runs.
        /// </summary>
        protected   AlfaModelSource         modelSource;
        /// <summary>
        /// Provides the object mappings searched by class name and the name written into
        /// EXTERNAL_SOURCE.
        /// </summary>
        protected   AlfaExternalSource      source;
        /// <summary>
        /// Mapping for the class currently being synchronised; replaced on every
        /// GetExternalSourceDataSet call, so row methods always use the mapping of the most recent
        /// query.
        /// </summary>
        protected   AlfaExternalObject      currExtObject;

        protected bool bDisposeAfterQuery;
        protected bool bCaseSensitive;
        

        // Connection
        public abstract void             Open();
        public abstract void             Close() ;
        public abstract void             Open(AlfaExternalSourceConnection aConn);
        

        // Query
        public abstract string              GetConditionStatement(AlfaStrArray aStatements, bool   bOR);
        public abstract string              GetConditionStatement(AlfaStrArray aPropNames,  AlfaStrArray aSearchMasks, bool   bOR);
        public abstract string              GetConditionStatement(string aPropName, string aSearchMask);

        /// <summary>
        /// Repeats one mask once per property name and passes both arrays to the abstract overload.
        /// For example, names [CN, MAIL] with mask "j*" become masks ["j*", "j*"]. An empty name
        /// list yields two empty arrays.
        /// </summary>
        public string                       GetConditionStatement(AlfaStrArray aPropNames,  string aSearchMask, bool   bOR)
        {
            AlfaStrArray searchMasks = new AlfaStrArray();
            for (int i = 0; i < aPropNames.Count; i++)
                searchMasks.Add(aSearchMask);
            return GetConditionStatement(aPropNames, searchMasks, bOR);
        }

        /// <summary>
        /// Mirror of the overload above: repeats one property name once per mask, so the abstract
        /// overload always receives two arrays of equal length.
        /// </summary>
        public string                       GetConditionStatement(string aPropName,  AlfaStrArray aSearchMasks, bool   bOR)
        {
            AlfaStrArray proptNames = new AlfaStrArray();
            for (int i = 0; i < aSearchMasks.Count; i++)
                proptNames.Add(aPropName);
            return GetConditionStatement(proptNames, aSearchMasks, bOR);
        }


        public abstract AlfaDataSet         GetDataSet(string aClassName, string aCondition);
        public AlfaDataSet                  GetExternalSourceDataSet(string anAlfaClassName, string aCondition)
        {
            // The mapping is resolved before the query, so the subclass's GetDataSet and the later
            // create, update and find calls see the mapping of this class.
            currExtObject = source.Objects.FindFirstMapping(anAlfaClassName);
            return GetDataSet(anAlfaClassName, aCondition);
        }

        public AlfaDataSet                  GetExternalSourceDataSetAll(string anAlfaClassName, string aCondition)
        {
            currExtObject = source.Objects.FindFirstMapping(anAlfaClassName);
            // Only the LDAP connector offers a query over all entries; every other connector gets
            // null here after the mapping has been set.
            if (this is AlfaExtLDAPConnector)
                return ((AlfaExtLDAPConnector)this).GetDataSetAll(anAlfaClassName, aCondition);
            return null;
        }

        
        // Create
        public virtual AlfaInstance         CreateBriritorInstance(AlfaDataSet aDS, int aRowId)
        {
            // Returns null quietly when no mapping is set or the mapping does not allow creation.
            // A mapped class missing from the model, or a failed creation, throws instead.
            if (currExtObject == null) 
                return null;

            if (!currExtObject.CreateIfNotFound)
                return null;

            AlfaClass alfaClass = modelSource.FindClassByName(currExtObject.AlfaClass);
            if (alfaClass == null)
                throw new AlfaModelSourceException(AlfaRuntimeErrors.alfaExtSrcMappedClassNotExist, currExtObject.AlfaClass);

            AlfaInstance inst = modelSource.CreateInstance(alfaClass);
            if (inst == null) 
                throw new AlfaModelSourceException(AlfaRuntimeErrors.alfaCreatePropagateError, currExtObject.AlfaClass);

            // For the Person class, an associated user instance is created and given a generated
            // initial password and its password id. These values go on the associated reference,
            // not on the new instance itself.
            if (alfaClass.Name == "Person")
            {
                AlfaReference extUserRef = modelSource.UserManager.CreateAssociatedInstances(inst.Reference).Item1;

                string defaultPassword;
                string passwordId;
                AlfaUserManager.GenerateInitPasswordAndCheckEnforceCriteria(modelSource, inst.Reference, out defaultPassword, out passwordId);
                modelSource.Context.PutValue(extUserRef, "PASSWORD", defaultPassword);
                modelSource.Context.PutValue(extUserRef, "PASSWORD_ID", passwordId);
            }
            // Copies each mapped column into its property. Attributes without a model property,
            // properties the instance lacks, and columns with no value in this row are skipped.
            for (int i = 0; i < currExtObject.Attributes.Count; i++)
            {
                AlfaExternalAttribute attr = currExtObject.Attributes[i];
                if (!String.IsNullOrEmpty(attr.AlfaProperty))
                {
                    AlfaValue val = inst.GetValue(attr.AlfaProperty);
                    if (val != null)
                    {
                        AlfaValue extVal = aDS.GetValue(aRowId, attr.ExternalName);
                        if (extVal != null)
                            val.Set(extVal);
                    }
                }
            }
              
            // The mapping's create values are applied after the column copy, so for a property set
            // in both places the create value wins. A value that fails to convert is only logged
            // at debug level, and the instance is still returned.
            AlfaStrArray propNames = new AlfaStrArray();
            AlfaStrArray propValues = new AlfaStrArray();
            currExtObject.GetAlfaProptiesAndCreateValues(propNames, propValues);
            for(int i=0; i<propNames.Count; i++)
            {
                string propName = propNames[i];
                AlfaValue propVal = inst.GetValue(propName);
                if (propVal != null)
                {
                    try
                    {
                        propVal.Set(propValues[i]);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                    }
                }
            }
            // Stamps the source name and the current local time when the class defines these
            // properties. Failures are logged and do not stop creation.
            if (alfaClass.HasProperty("EXTERNAL_SOURCE"))
            {
                try
                {
                    inst.PutValue("EXTERNAL_SOURCE", source.Name);
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                }
            }
            if (alfaClass.HasProperty("EXTERNAL_SYNCTIME"))
            {
                try
                {
                    inst.PutValue("EXTERNAL_SYNCTIME", DateTime.Now);
                }
                catch (Exception ex)
                {
                    QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                }
            }
            return inst;
        }

        public virtual bool                 UpdateBriritorInstance(AlfaDataSet aDS, int anIdx, AlfaInstance anInst)
        {
            bool bRes = false;
            // Reads currExtObject without a null check, so a mapping must already be set. Key
            // attributes are skipped because they identify the instance rather than describe it.
            // The result is true only if at least one non-key value differed from the row and was
            // overwritten.
            for (int i = 0; i < currExtObject.Attributes.Count; i++)
            {
                AlfaExternalAttribute attr = currExtObject.Attributes[i];
                if (!String.IsNullOrEmpty(attr.AlfaProperty))
                {
                    if (!attr.IsKey)
                    {
                        AlfaValue val = anInst.GetValue(attr.AlfaProperty);
                        if (val != null)
                        {
                            AlfaValue extVal = aDS.GetValue(anIdx, attr.ExternalName);
                            if ((extVal != null) && (!extVal.Equals(val)))
                            {
                                val.Set(extVal);
                                bRes = true;
                            }
                        }
                    }
                }

            }
            // Sync properties are stamped only when something changed, so an unchanged instance
            // keeps its previous EXTERNAL_SYNCTIME.
            if (bRes)
            {
                if (anInst.Class.HasProperty("EXTERNAL_SOURCE"))
                {
                    try
                    {
                        anInst.PutValue("EXTERNAL_SOURCE", source.Name);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                    }
                }

                if (anInst.Class.HasProperty("EXTERNAL_SYNCTIME"))
                {
                    try
                    {
                        anInst.PutValue("EXTERNAL_SYNCTIME", DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                    }
                }

                if (anInst.Class.HasProperty("EXTERNAL_ID"))
                {
                    try
                    {
                        // The external id comes from the row's Tag and is written only when that
                        // Tag is a string.
                        string extId = aDS[anIdx].Tag as string;
                        if (extId!=null)
                            anInst.PutValue("EXTERNAL_ID", extId);
                    }
                    catch (Exception ex)
                    {
                        QuanoLix.LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                    }
                }
            }
            return bRes;
        }
        /// <summary>
        /// Builds one "prop = value" term per defined key column, for example "NAME = 'Smith'" or
        /// "ID = 42". Terms are separated by a space, and the caller wraps them as "(AND
        /// ...)". Key values that are neither Int nor String, undefined, or whose column is absent
        /// add nothing.
        /// </summary>
        public virtual string GetMappingKeyWhereStatement(AlfaDataSet aDS, int anIdx)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < currExtObject.Attributes.Count; i++)
            {
                AlfaExternalAttribute attr = currExtObject.Attributes[i];
                if (attr.IsKey)
                {
                    string propName = attr.AlfaProperty;
                    string extName = attr.ExternalName;

                    if (aDS.Columns.Contains(extName))
                    {
                        AlfaValue val = aDS.GetValue(anIdx, extName);
                        if ((val != null) && (val.Defined()))
                        {
                            switch (val.Type)
                            {
                                case AlfaValueType.Integer:
                                    string valInt = val.ToString();
                                    // The space separator is added only after the first term, so
                                    // the result never starts with a space.
                                    sb.Append(sb.Length > 0 ? " " : "").Append(String.Format("{0} = {1}", propName, valInt));
                                    break;
                                case AlfaValueType.String:
                                    string valStr = val.ToString();
                                    // String key values pass through AlfaSql.GetSqlString before
                                    // being wrapped in single quotes.
                                    valStr = AlfaSql.GetSqlString(valStr);
                                    sb.Append(sb.Length > 0 ? " " : "").Append(String.Format("{0} = '{1}'", propName, valStr));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }
        public virtual AlfaReference        FindBriritorInstance(AlfaDataSet aDS, int anIdx)
        {
            // Returns an empty reference when no mapping is set or no key term could be built.
            // Passing an empty where-clause on would make the lookup below skip the filter and
            // return the first instance of the whole class.
            if (currExtObject == null)
                return AlfaReference.Empty;

            string whereStatement = GetMappingKeyWhereStatement(aDS, anIdx);
            if (whereStatement == "")
                return AlfaReference.Empty;
            return FindBriritorInstance(currExtObject.AlfaClass, whereStatement);
            
        }

        public virtual AlfaReference        FindBriritorInstance(string aClassName, string aWhere)
        {
            AlfaSql modelQuery = new AlfaSql(aClassName, "");
            // The model lookup always matches case-insensitively; the CaseSensitive property is
            // not consulted here.
            modelQuery.MatchCase = false;
            if (aWhere != "")
                modelQuery.Where = "(AND " + aWhere + ")"; 
            AlfaDataSet modelDS = modelSource.GetDataSet(modelQuery);
            if ((modelDS == null) || (modelDS.Count == 0))
                return AlfaReference.Empty;
            // When several instances match, only the first row's reference is returned.
            return modelDS[0].Reference;
        }
                 
        

        public AlfaModelSource                  ModelSource
        {
            set { modelSource = value; }
            get { return modelSource; }
        }
        public AlfaExternalSource               Source
        {
            set { source = value; }
            get { return source; }
        }
        /// <summary>
        /// Lets a caller set the mapping directly, without running a query first, before calling
        /// the row methods.
        /// </summary>
        public AlfaExternalObject               ClassMapping
        {
            set { currExtObject = value; }
            get { return currExtObject; }
        }
        public bool                             DisposeAfterQuery
        {
            set { bDisposeAfterQuery = value; }
            get { return bDisposeAfterQuery; }
        }
        public bool CaseSensitive
        {
            set { bCaseSensitive = value; }
            get { return bCaseSensitive; }
        }



        /// <summary>
        /// Creates the connector with no state; ModelSource, Source and a mapping must be assigned
        /// afterwards.
        /// </summary>
        public AlfaExternalSourceConnector()
        {
        }

        public abstract void AuthenticateUser(AuthConfiguration authConfig, AlfaLoginInfo info);

        public abstract void ActualizeUser(AuthConfiguration authConfig, AlfaLoginInfo info);

        public abstract string GetUserNameWhereStatement(string extUserName);
    }
}
