using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace TordaFen.Rest.v1
{
    public class RestModelSource : TorlafenSecondaryModelSource
    {
        public static int DSMaxPortion = 1000;

        public MMContent MMContent { get; set; } = MMContent.application_json;

        public RestModelSource(TorlafenModelSource aMainSource) : base(aMainSource)
        {
        }

        public override TorlafenMSAlias Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        public void Open(string aDbUser, string aDbPsw)
        {
            memTransaction = null;

            instanceTree = new TorlafenInstTree();

            if (IsDatabaseAttached)
            {
                DB.Close();
                DB = null;
            }
            alias.DatabaseUserName = aDbUser;
            alias.DatabaseUserPassword = aDbPsw;
            try
            {
                DB = CreateDbConnection("v1Rest");
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(TorlafenSubjects.INSTANCE, e.Message, e);

                if (IsDatabaseAttached)
                {
                    DB.Close();
                    DB = null;
                }
                throw;
            }
        }

        protected override void SetDbOptions(TorlafenDatabase db)
        {
            base.SetDbOptions(db);
            if (alias.ServerOptions.RESTExecutionTimeout != null)
            {
                db.CommandTimeout = alias.ServerOptions.RESTExecutionTimeout.Value;
            }
        }

        public bool IsOpen()
        {
            return this.DB != null;
        }

        public override void Clear()
        {
            if (IsDatabaseAttached)
            {
                DB.Close();
                DB = null;
            }

            if (instanceMutex != null)
                instanceMutex.Close();
            if (lockMutex != null)
                lockMutex.Close();

            memTransaction = null;

            instanceTree = new TorlafenInstTree();
        }

        public RestGetResponse Rest_GetMetaModel(RestGetRequest aRequest)
        {
            RestGetResponse response = new RestGetResponse(aRequest);
            response.Alias = Alias.Name;
            response.Classes = new TorlafenClassArray();
            for (int i = 0; i < Classes.Count; i++)
            {
                TorlafenClass cls = Classes[i];
                if (cls.Visibility == Visibility.PUBLIC)
                    response.Classes.Add(cls);
            }
            for (int i = 0; i < EnumManager.Enums.Count; i++)
            {
                TorlafenEnum enm = EnumManager.Enums[i];
                if (enm.Visibility == Visibility.PUBLIC)
                    response.Enums.Add(enm);
            }
            response.Cultures = new TorlafenMMCultureArray();
            for (int i = 0; i < MultiCultureManager.MMCultures.Count; i++)
            {
                response.Cultures.Add(MultiCultureManager.MMCultures[i]);
            }
            
            return response;
        }

        public RestGetResponse Rest_GetClasses(RestGetRequest aRequest)
        {
            RestGetResponse response = new RestGetResponse(aRequest);
            response.Alias = Alias.Name;
            response.Classes = new TorlafenClassArray();
            if (aRequest.Names.Count > 0)
            {
                for (int i = 0; i < aRequest.Names.Count; i++)
                {
                    TorlafenClass cls = FindClassByName(aRequest.Names[i]);
                    if ((cls != null) && (cls.Visibility == Visibility.PUBLIC))
                        response.Classes.Add(cls);
                }
            }
            else
            {
                for (int i = 0; i < Classes.Count; i++)
                {
                    TorlafenClass cls = Classes[i];
                    if (cls.Visibility == Visibility.PUBLIC)
                        response.Classes.Add(cls);
                }
            }
            return response;
        }

        public RestGetResponse Rest_GetEnums(RestGetRequest aRequest)
        {
            RestGetResponse response = new RestGetResponse(aRequest);
            response.Alias = Alias.Name;
            response.Enums = new TorlafenEnumArray();
            if (aRequest.Names.Count > 0)
            {
                for (int i = 0; i < aRequest.Names.Count; i++)
                {
                    TorlafenEnum enm = EnumManager.FindEnum(aRequest.Names[i]);
                    if ((enm != null) && (enm.Visibility == Visibility.PUBLIC))
                        response.Enums.Add(enm);
                }
            }
            else
            {
                for (int i = 0; i < EnumManager.Enums.Count; i++)
                {
                    TorlafenEnum enm = EnumManager.Enums[i];
                    if (enm.Visibility == Visibility.PUBLIC)
                        response.Enums.Add(enm);
                }
            }
            return response;
        }

        /// <summary>
        /// Read objects data
        /// </summary>
        public RestResponse Rest_GetObjects(RestRequest aRequest)
        {
            RestResponse response = new RestResponse(aRequest);
            SetDataCulture(aRequest.Language);
            if ((aRequest.Refs != null) && (aRequest.Refs.Count > 0))
            {
                // Get by object IDs -> result - array of objects
                TorlafenRefArray refs = aRequest.GetReferences();
                SetInstances(refs, response);
            }
            else if (!String.IsNullOrWhiteSpace(aRequest.Report))
            {
                // Execute report by name -> result can be as array of objects or array of IDs or raw SQL data
                TorlafenReport rep = ReportManager.GetReport(aRequest.Report);
                if (rep == null)
                    throw new RestException(RestErrorCode.REPORT_NOT_FOUND);
                Rest_CheckReport(rep);
                TorlafenStrArray expected_parameters = rep.GetQueryParamerterNames(this);
                TorlafenNameValueCollection prms = new TorlafenNameValueCollection();
                foreach (string par_name in aRequest.ReportArgs.Keys)
                {
                    if (!expected_parameters.Contains(par_name))
                        throw new RestException(RestErrorCode.INVALID_PARAM, $"Parameter {par_name} not found in report {rep.Name}");
                    object par_value = aRequest.ReportArgs[par_name];
                    if (par_value == null)
                        throw new RestException(RestErrorCode.INVALID_PARAM, $"Value for parameter{par_name} not defined in report {rep.Name}");
                    prms.Add(par_name, par_value.ToString());
                }
                GeneralQueryExecutor exec = new GeneralQueryExecutor(this, TorlafenDbRestrictedUserType.Report, rep);
                var ds = exec.ExecuteQuery(rep.Query, "", TorlafenReference.Empty, TorlafenReference.Empty, prms, default(TimeSpan?));
                response = new RestResponse(aRequest);
                response.Name = rep.Name;
                response.Description = rep.Description;
                ReportResultType res;
                Enum.TryParse(aRequest.ReportResult, true, out res);
                switch(res)
                {
                    case ReportResultType.References:
                        SetReference(ds.GetRowsReferences(), response);
                        break;
                    case ReportResultType.Objects:
                        SetInstances(ds.GetRowsReferences(), response);
                        break;
                    case ReportResultType.DataSet:
                        SetDataSet(ds, response);
                        break;
                }
                response.Count = ds.Count;
            }
            return response;
        }

        public void SetReference(TorlafenRefArray aRefs, RestResponse response)
        {
            response.Refs = new List<string>(aRefs.Count);
            for (int i = 0; i < aRefs.Count; i++)
                response.Refs.Add(aRefs[i].ToString());
        }

        public void SetNotFound(TorlafenRefArray aRefs, RestResponse response)
        {
            response.NotFound = new List<string>(aRefs.Count);
            for (int i = 0; i < aRefs.Count; i++)
                response.NotFound.Add(aRefs[i].ToString());
        }

        public void SetInstances(TorlafenRefArray refs, RestResponse response)
        {
            response.Objects = new List<RestObject>(refs.Count);
            //IN
            refs.RemoveEmpty();
            refs.RemoveDuplications();

            TorlafenInstRefArray inst_refs = new TorlafenInstRefArray(refs); // instance references
            GetInstances(inst_refs);

            //OUT
            TorlafenRefArray not_found = new TorlafenRefArray();
            for (int i = 0; i < inst_refs.Count; i++)
            {
                //IN
                TorlafenInstance inst = inst_refs[i].Instance;
                if (inst == null)
                {
                    not_found.Add(inst_refs[i]);
                    continue;
                }
                RestObject obj = new RestObject();
                obj.ClassName = inst.Class.Name;
                obj.RefStr = inst.Reference.ToString();
                response.Objects.Add(obj);
                //OUT
                TorlafenStrArray all_props = inst.Class.GetGlobalPropertiesNames();
                all_props.Sort();
                for (int j = 0; j < all_props.Count; j++)
                {
                    TorlafenProperty prop = inst.Class.GetProperty(all_props[j]);
                    string prop_name = prop.Name.ToLowerInvariant();
                    TorlafenValue val = inst.GetValue(prop.Name);
                    SetValue(prop_name, val, obj, response);
                }
            }
            if (not_found.Count > 0)
                SetNotFound(not_found, response);
            response.Count = response.Objects.Count;
        }

        public void SetDataSet(TorlafenDataSet ds, RestResponse response)
        {
            TorlafenClass rcls = null;

            int lim;
            if (response.Limit > 0)
                lim = response.Limit;
            else
                lim = Math.Min(DSMaxPortion, ds.Count);

            int offset = (response.Offset >= 0) ? response.Offset : 0;

            int portion = Math.Max(0, Math.Min(lim, ds.Count - offset));

            int l = offset;
            int h = l + portion;

            response.Objects = new List<RestObject>(portion);
            for (int i = l; i < h; i++)
            {
                // Create REST object
                RestObject obj = new RestObject();
                obj.RefStr = ds[i].Reference.ToString();
                response.Objects.Add(obj);
                if (rcls == null)
                    rcls = FindClassById(ds[i].Reference.ClassId);
                if (rcls != null)
                    obj.ClassName = rcls.Name;
                // Copy the values of all columns under the column names
                for (int c = 0; c < ds.Columns.Count; c++)
                {
                    string prop_name = ds.Columns[c];
                    TorlafenValue val = ds.GetValue(i, prop_name);
                    SetValue(prop_name, val, obj, response);
                }
            }
        }

        public void SetValue(string aPropName, TorlafenValue aVal, RestObject obj, RestResponse response)
        {
            //REST.OUT
            if ((aVal == null) || !aVal.Defined() && !aVal.TranslationDefined())
            {
                if (response.WriteEmptyValues)
                {
                    obj.Values.Add(aPropName, null);
                }
            }
            else
            {
                switch (aVal.Type)
                {
                    case TorlafenValueType.DATE:
                    case TorlafenValueType.PERIOD:
                        DateTime v = ((TorlafenDateTimeValue)aVal).Datum;
                        string s = v.Year.ToString("D4") + "-" + v.Month.ToString("D2") + "-" + v.Day.ToString("D2");
                        obj.Values.Add(aPropName, s);
                        break;
                    case TorlafenValueType.INT:
                    case TorlafenValueType.NUMBER:
                        obj.Values.Add(aPropName, aVal.Datum);
                        break;
                    case TorlafenValueType.VARCHAR:
                    case TorlafenValueType.TEXT:
                    case TorlafenValueType.RTF:
                        string val = "";
                        if (DataCulture == CultureInfo.InvariantCulture.LCID)
                        {
                            val = aVal.ToString();
                        }
                        else
                        {
                            TorlafenTrValue tval = aVal.GetTranslation(DataCulture);
                            if (tval != null)
                                val = tval.ToString();
                        }
                        if (string.IsNullOrEmpty(val))
                        {
                            if (response.WriteEmptyValues)
                            {
                                obj.Values.Add(aPropName, null);
                            }
                        }
                        else
                        {
                            val = val.Replace("\r\n", "\n");
                            obj.Values.Add(aPropName, val);
                        }
                        break;
                    case TorlafenValueType.REFMULT:
                        TorlafenRefArray refs = ((TorlafenRefCValue)aVal).Datum;
                        List<string> refs_arr = new List<string>();
                        for (int i = 0; i < refs.Count; i++)
                        {
                            refs_arr.Add(refs[i].ToString());
                        }
                        obj.Values.Add(aPropName, refs_arr);
                        break;
                    case TorlafenValueType.BOOLEAN:
                        obj.Values.Add(aPropName, aVal.Datum);
                        break;
                    default:
                        obj.Values.Add(aPropName, aVal.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// Create new and update existing objects data and create relations
        /// </summary>
        public RestResponse Rest_Update(RestRequest aRequest)
        {
            // Prepare response message
            RestResponse response = new RestResponse(aRequest);

            // Create hash of classes with case insensitive class names
            Hashtable allCls = CreatenCaseInsensitiveClassHash();

            // Collect instance id's needs to reserve by {class, counter}
            Hashtable reserveIds = new Hashtable();

            //IN
            for (int o = 0; o < aRequest.Objects.Count; o++)
            {
                RestObject obj = aRequest.Objects[o];

                obj.Reference = new TorlafenReference(obj.RefStr);
                bool isNew = obj.Reference.IsEmpty;
                TorlafenClass cls = null;
                if (isNew)
                {
                    //IN
                    if (string.IsNullOrWhiteSpace(obj.ClassName))
                        throw new RestException(RestErrorCode.PARAM_UNDEFINED, Tr.Translate("Class name not defined"));
                    //CHK
                    cls = (TorlafenClass)allCls[obj.ClassName];
                }
                else
                {
                    cls = FindClassById(obj.Reference.ClassId);
                }
                if (cls == null)
                    throw new RestException(RestErrorCode.INVALID_OBJTYPE, "update");
                if (!cls.HasTable)
                    throw new RestException(RestErrorCode.TEMP_CLASS, "update");

                obj.Class = cls;
                obj.Properties = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                //IN
                if (isNew)
                {
                    object cnt = reserveIds[cls.Name];
                    if (cnt == null)
                        reserveIds[cls.Name] = 1;
                    else
                        reserveIds[cls.Name] = (int)cnt + 1;
                }
                List<string> propNames = new List<string>(obj.Values.Keys);
                for (int p = 0; p < propNames.Count; p++)
                {
                    //IN
                    if (string.IsNullOrWhiteSpace(propNames[p]))
                        throw new RestException(RestErrorCode.PARAM_UNDEFINED, Tr.Translate("Property name not defined"));

                    //CHK
                    TorlafenProperty prop = GetClassProperty(cls, propNames[p]);
                    if ((prop != null) && CanImportProperty(prop))
                    {
                        obj.Properties[propNames[p]] = prop;
                    }
                }
                if (isNew && (obj.Properties != null) && (obj.Properties.Count > 0))
                {
                    CheckObjectUniqueProperties(obj);
                }
            }
            // Reserve object ids and get lis of next usable ids since which objects can be created
            Hashtable nextIds = new Hashtable();
            IDictionaryEnumerator iter = reserveIds.GetEnumerator();
            while (iter.MoveNext())
            {
                string clsName = iter.Key as string;
                int reservedCnt = (int)iter.Value;
                TorlafenClass cls = allCls[clsName] as TorlafenClass;
                int nextId = ReserveInstanceId(cls, reservedCnt);
                nextIds[clsName] = nextId;
            }

            // Writing
            response.NewObjects = new Dictionary<string, string>();
            response.NotFound = new List<string>();

            TorlafenInstanceAccessor accessor = new TorlafenInstanceAccessor(this);
            StartInMemoryTransaction(true);
            bool success = false;
            try
            {
                for (int o = 0; o < aRequest.Objects.Count; o++)
                {
                    RestObject obj = aRequest.Objects[o];

                    if ((obj.Class == null) || (obj.Properties == null) || (obj.Properties.Count == 0))
                        continue;

                    TorlafenInstance inst = null;
                    if (!obj.Reference.IsEmpty)
                    {
                        bool mustBeActive = !User.IsMaster;
                        inst = accessor.GetInstanceForEdit(obj.Reference, mustBeActive);
                        if (inst == null)
                        {
                            response.NotFound.Add(obj.Reference.ToString());
                            if (!String.IsNullOrWhiteSpace(accessor.Error))
                                throw new RestException(RestErrorCode.INSTANCE_ACCESS_DENIED, "update", accessor.Error);
                            else
                                throw new RestException(RestErrorCode.INSTANCE_NOT_FOUND, "update");
                        }
                        response.Count++;
                    }
                    else
                    {
                        int cid = (int)nextIds[obj.Class.Name];
                        if (accessor.CanCreateInstance(obj.Class))
                        {
                            var cSett = Solution.GetClassSettings(obj.Class.Name);
                            if (cSett.AllowWriteByRestApi == false)
                                throw new RestException(RestErrorCode.INSTANCE_CREATE_NOT_ALLOWED, "update");

                            inst = CreateInstance(obj.Class, cid++);
                            nextIds[obj.Class.Name] = cid;
                            response.Count++;
                        }
                        else
                        {
                            throw new RestException(RestErrorCode.INSTANCE_CREATE_NOT_ALLOWED, "update", accessor.Error);
                        }
                    }
                    string newObjId = obj.Id; // new object temporary ID
                    if (!String.IsNullOrEmpty(newObjId))
                    {
                        if (response.NewObjects.ContainsKey(newObjId))
                            throw new RestException(RestErrorCode.TEMP_ID_ERROR, "update");
                        response.NewObjects[newObjId] = inst.Reference.ToString();
                    }
                    //IN
                    List<string> names = new List<string>(obj.Values.Keys);
                    for (int i = 0; i < names.Count; i++)
                    {
                        string propName = names[i];
                        TorlafenProperty prop = obj.Properties[names[i]] as TorlafenProperty;
                        if (prop != null)
                        {
                            PutInstanceValue(inst, prop, obj.Values[propName]);
                        }
                    }
                }
                //IN
                for (int r = 0; r < aRequest.Relations.Count; r++)
                {
                    if (CreateRelation(aRequest.Relations[r], response))
                        response.Count++;
                }
                success = true;
            }
            finally
            {
                EndInMemoryTransaction(success, false);
            }
            return response;
        }

        private bool CreateRelation(RestRelation anObj, RestResponse aResponse)
        {
            //IN
            string prop = anObj.Property;
            if (string.IsNullOrEmpty(prop))
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");
            //IN
            string from = anObj.FromRef;
            if (string.IsNullOrEmpty(from))
            {
                from = anObj.FromId;
                if (!string.IsNullOrEmpty(from))
                    from = aResponse.NewObjects[from];
            }
            string to = anObj.ToRef;
            if (string.IsNullOrEmpty(to))
            {
                to = anObj.ToId;
                if (!string.IsNullOrEmpty(to))
                    to = aResponse.NewObjects[to];
            }
            if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to))
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");

            //CHK
            TorlafenReference fromRef = new TorlafenReference(from);
            TorlafenClass cls = FindClassById(fromRef.ClassId);
            if (cls == null)
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");
            TorlafenReference toRef = new TorlafenReference(to);
            TorlafenClass clsTo = FindClassById(toRef.ClassId);
            if (clsTo == null)
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");

            TorlafenInstanceAccessor accessor = new TorlafenInstanceAccessor(this);
            if (accessor.GetInstanceForShow(fromRef) == null)
            {
                aResponse.NotFound.Add(fromRef.ToString());
                return false;
            }
            if (accessor.GetInstanceForShow(toRef) == null)
            {
                aResponse.NotFound.Add(toRef.ToString());
                return false;
            }

            TorlafenProperty relProp = GetClassProperty(cls, prop);
            if ((relProp == null) || relProp.IsStatic || !relProp.IsPersistent || !relProp.IsReference())
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");
            AddRelation(fromRef, relProp.Name, toRef);
            return true;
        }

        /// <summary>
        /// Delete referenced objects and relations
        /// </summary>
        public RestResponse Rest_Delete(RestRequest aRequest)
        {
            RestResponse response = new RestResponse(aRequest);

            TorlafenRefArray refs = aRequest.GetReferences();
            refs.RemoveEmpty();
            refs.RemoveDuplications();

            bool deleted = false;

            TorlafenInstanceAccessor accessor = new TorlafenInstanceAccessor(this);
            StartInMemoryTransaction(true);
            bool success = false;
            try
            {
                for (int i = 0; i < refs.Count; i++)
                {
                    TorlafenReference objRef = refs[i];
                    if (accessor.CanDeleteInstance(objRef))
                    {
                        TorlafenSelectSql sql = new TorlafenSelectSql(FindClassById(objRef.ClassId).Name, objRef, "");
                        //CHK
                        bool exists = GetDataSet(sql).Count > 0;
                        if (exists)
                            deleted = DeleteInstance(objRef);

                        if (exists && deleted)
                            response.Count++;
                    }
                }
                for (int i = 0; i < aRequest.Relations.Count; i++)
                {
                    RestRelation rel = aRequest.Relations[i];
                    TorlafenReference from = new TorlafenReference(rel.FromRef);
                    TorlafenReference to = new TorlafenReference(rel.ToRef);
                    if ((accessor.GetInstanceForShow(from) == null) || (accessor.GetInstanceForShow(to) == null))
                        continue;
                    RemoveRelation(from, rel.Property, to);
                    response.Count++;
                }

                success = true;
            }
            finally
            {
                EndInMemoryTransaction(success, false);
            }
            return response;
        }

        private Hashtable CreatenCaseInsensitiveClassHash()
        {
            Hashtable allCls = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < Classes.Count; i++)
            {
                allCls[Classes[i].Name] = Classes[i];
            }
            return allCls;
        }

        private TorlafenProperty GetClassProperty(TorlafenClass aClass, string aPropName)
        {
            for (int i = 0; i < aClass.GlobalProperties.Count; i++)
            {
                if (aClass.GlobalProperties[i].Name.Equals(aPropName, StringComparison.InvariantCultureIgnoreCase))
                    return aClass.GlobalProperties[i];
            }
            return null;
        }

        private void CheckObjectUniqueProperties(RestObject anObj)
        {
            for (int k = 0; k < anObj.Class.Keys.Count; k++)
            {
                TorlafenClassKey key = anObj.Class.Keys[k];
                if (key.Unique)
                {
                    TorlafenStrArray names = new TorlafenStrArray(key.Properties);
                    for (int n = 0; n < names.Count; n++)
                    {
                        if (!anObj.Properties.ContainsKey(names[n]))
                            throw new RestException(RestErrorCode.UNIQUE_ATTR_UNDEFINED, "create object");
                    }
                }
            }
        }

        private bool CanImportProperty(TorlafenProperty aProp)
        {
            if (aProp.SupportsSqlSearch())
                return true;
            return false;
        }

        private void PutInstanceValue(TorlafenInstance anInst, TorlafenProperty aProp, object aNewVal)
        {
            TorlafenValue val = anInst.GetValue(aProp.Name);
            if (aNewVal == null)
            {
                val.Clear();
                return;
            }
            switch (aProp.Type)
            {
                case TorlafenValueType.VARCHAR:
                    string sVal = aNewVal.ToString();
                    if (sVal.Length > aProp.Size) sVal = sVal.Substring(0, aProp.Size);
                    val.Set(sVal);
                    break;
                case TorlafenValueType.TEXT:
                case TorlafenValueType.RTF:
                    string txt = aNewVal.ToString();
                    val.Set(txt);
                    break;
                case TorlafenValueType.INT:
                    if (aNewVal is int)
                    {
                        val.Set(aNewVal);
                    }
                    else if (aNewVal is string)
                    {
                        string sInt = aNewVal.ToString();
                        if (int.TryParse(sInt, out int iInt))
                        {
                            val.Set(iInt);
                        }
                        else if (double.TryParse(sInt, out double dVal))
                        {
                            val.Set((int)dVal);
                        }
                        else
                        {
                            throw new RestException(new RestError(924, "select") { details = $"{aProp.Name}: {sInt}" });
                        }
                    }
                    break;
                case TorlafenValueType.NUMBER:
                    if (aNewVal is double)
                    {
                        val.Set(aNewVal);
                    }
                    else if (double.TryParse(aNewVal.ToString(), out double sNum))
                    {
                        val.Set(sNum);
                    }
                    break;
                case TorlafenValueType.DATE:
                    string sDate = aNewVal.ToString(); //yyyy-MM-dd (Iso for day)
                    DateTime dtDate = ParseDate(sDate);
                    val.Set(dtDate);
                    break;
                case TorlafenValueType.TIME:
                    string sTime = aNewVal.ToString(); // HH:mm:ss (Iso for time)
                    DateTime dtTime = ParseTime(sTime);
                    val.Set(dtTime);
                    break;
                case TorlafenValueType.PERIOD:
                    string sDtm = aNewVal.ToString(); // yyyy-MM-dd HH:mm:ss.SSS
                    DateTime dtDtm = ParseDateTime(sDtm);
                    val.Set(dtDtm);
                    break;
                case TorlafenValueType.BOOLEAN:
                    if (aNewVal is bool)
                    {
                        val.Set(aNewVal);
                    }
                    else if (aNewVal is string)
                    {
                        if (aNewVal.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                            val.Set(true);
                        else
                            val.Set(false);
                    }
                    break;
            }
        }

        private void PutInstanceValueTranslation(TorlafenInstance anInst, TorlafenProperty aProp, object aNewVal, int iCulture)
        {
            if (MultiCultureManager.DataCultures.Contains(iCulture))
                return;
            TorlafenValue val = anInst.GetValue(aProp.Name);
            if (aNewVal == null)
            {
                val.Clear();
                return;
            }
            switch (aProp.Type)
            {
                case TorlafenValueType.VARCHAR:
                    string sVal = aNewVal.ToString();
                    if (sVal.Length > aProp.Size) sVal = sVal.Substring(0, aProp.Size);
                    if (val.TranslatedDatum == null)
                        val.TranslatedDatum = new TorlafenTrValueArray();
                    val.TranslatedDatum.Add(sVal, iCulture);
                    break;
                case TorlafenValueType.TEXT:
                case TorlafenValueType.RTF:
                    string txt = aNewVal.ToString();
                    if (val.TranslatedDatum == null)
                        val.TranslatedDatum = new TorlafenTrValueArray();
                    val.TranslatedDatum.Add(txt, iCulture);
                    break;
            }
        }

        private DateTime ParseDate(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(TorlafenSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        private DateTime ParseTime(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(TorlafenSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        private DateTime ParseDateTime(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(TorlafenSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        public void Rest_CheckReport(TorlafenReport aReport)
        {
            //IN
            if (!aReport.ApplicableForApi)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED);

            if (aReport.State != TorlafenReport.States.Active)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("Report is not active."));

            TorlafenReportUsageArray usages = TorlafenReportManager.ReadReportUsage(Context, aReport.Reference);
            bool canExecute = false;
            for (int i = 0; i < user.ExecutableProfiles.Count; i++)
            {
                TorlafenReportUsage usage = usages.FindByOwner(user.ExecutableProfiles[i].Reference);
                if ((usage == null) || usage.Type != TorlafenReportUsage.Types.Excluded)
                {
                    canExecute = true;
                    break;
                }
            }
            if (!canExecute)
            {
                TorlafenReportUsage usage = usages.FindByOwner(user.Reference);
                if ((usage != null) && usage.Type != TorlafenReportUsage.Types.Excluded)
                {
                    canExecute = true;
                }
            }
            if (!canExecute)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("You do not have permission to access the configured report."));
        }
    }
}
