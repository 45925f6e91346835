/*
 * Serves a REST interface over a secondary model source: it opens its own database connection,
 * reports visible classes, enums and cultures, and reads, creates, updates and deletes object
 * data. Reads go through Rest_GetObjects, which either loads instances by reference or runs a
 * report. Either way the result passes through SetInstances, SetReference or SetDataSet, and each
 * value is written by SetValue. Writes in Rest_Update and Rest_Delete run inside an in-memory
 * transaction that is started and then ended in a finally block. Rest_Update works in two passes:
 * it checks every object and counts new ones per class before reserving ids, and only then writes
 * values and relations.
 */
using AlfaCore.Rest.v2;
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.Rest.v1
{
    public class RestModelSource : AlfaSecondaryModelSource
    {
        /// <summary>
        /// Public, static and writable, so one value is shared by every instance. SetDataSet uses
        /// it as the row cap when the response sets no Limit.
        /// </summary>
        public static int DSMaxPortion = 1000;

        public MMContent MMContent { get; set; } = MMContent.application_json;

        public RestModelSource(AlfaModelSource aMainSource) : base(aMainSource)
        {
        }

        public override AlfaMSAlias Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        /// <summary>
        /// Order matters here: the pending transaction and the instance tree are reset, and any
        /// open connection is closed before the alias gets the new credentials. If
        /// CreateDbConnection throws, any attached database is closed and the exception is
        /// rethrown. The credentials stay on the alias in that case.
        /// </summary>
        public void Open(string aDbUser, string aDbPsw)
        {
            memTransaction = null;

            instanceTree = new AlfaInstTree();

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
                LogHelper.WriteDebug(AlfaSubjects.INSTANCE, e.Message, e);

                if (IsDatabaseAttached)
                {
                    DB.Close();
                    DB = null;
                }
                throw;
            }
        }

        /// <summary>
        /// The base options are applied first, so a configured REST execution timeout overrides
        /// whatever command timeout they set. With no value configured, the base timeout is kept.
        /// </summary>
        protected override void SetDbOptions(AlfaDatabase db)
        {
            base.SetDbOptions(db);
            if (alias.ServerOptions.RESTExecutionTimeout != null)
            {
                db.CommandTimeout = alias.ServerOptions.RESTExecutionTimeout.Value;
            }
        }

        public bool IsOpen()
        {
            // This only checks that a database object is present; it does not check the state of
            // the connection.
            return this.DB != null;
        }

        /// <summary>
        /// Closes the database and both mutexes and drops the in-memory transaction and cached
        /// instances, so the source can be opened again with Open.
        /// </summary>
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

            instanceTree = new AlfaInstTree();
        }

        /// <summary>
        /// Returns only classes and enums marked Visible, but every culture of the multi-culture
        /// manager, with no filtering.
        /// </summary>
        public RestGetResponse Rest_GetMetaModel(RestGetRequest aRequest)
        {
            RestGetResponse response = new RestGetResponse(aRequest);
            response.Alias = Alias.Name;
            response.Classes = new AlfaClassArray();
            for (int i = 0; i < Classes.Count; i++)
            {
                AlfaClass cls = Classes[i];
                if (cls.Visibility == Visibility.Visible)
                    response.Classes.Add(cls);
            }
            for (int i = 0; i < EnumManager.Enums.Count; i++)
            {
                AlfaEnum enm = EnumManager.Enums[i];
                if (enm.Visibility == Visibility.Visible)
                    response.Enums.Add(enm);
            }
            response.Cultures = new AlfaMMCultureArray();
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
            response.Classes = new AlfaClassArray();
            // When names are given, the result follows the request's order. Unknown or hidden
            // names are skipped without error, and a name repeated in the request appears twice.
            // With no names, every visible class is returned.
            if (aRequest.Names.Count > 0)
            {
                for (int i = 0; i < aRequest.Names.Count; i++)
                {
                    AlfaClass cls = FindClassByName(aRequest.Names[i]);
                    if ((cls != null) && (cls.Visibility == Visibility.Visible))
                        response.Classes.Add(cls);
                }
            }
            else
            {
                for (int i = 0; i < Classes.Count; i++)
                {
                    AlfaClass cls = Classes[i];
                    if (cls.Visibility == Visibility.Visible)
                        response.Classes.Add(cls);
                }
            }
            return response;
        }

        public RestGetResponse Rest_GetEnums(RestGetRequest aRequest)
        {
            RestGetResponse response = new RestGetResponse(aRequest);
            response.Alias = Alias.Name;
            response.Enums = new AlfaEnumArray();
            // This follows the same rules as Rest_GetClasses: listed names keep their order,
            // unknown or hidden enums are skipped, and an empty list means all visible enums.
            if (aRequest.Names.Count > 0)
            {
                for (int i = 0; i < aRequest.Names.Count; i++)
                {
                    AlfaEnum enm = EnumManager.FindEnum(aRequest.Names[i]);
                    if ((enm != null) && (enm.Visibility == Visibility.Visible))
                        response.Enums.Add(enm);
                }
            }
            else
            {
                for (int i = 0; i < EnumManager.Enums.Count; i++)
                {
                    AlfaEnum enm = EnumManager.Enums[i];
                    if (enm.Visibility == Visibility.Visible)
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
            // The data culture is set before any value is read, so SetValue picks translations for
            // the requested language.
            SetDataCulture(aRequest.Language);
            // References take precedence over a report name. A request with neither returns the
            // empty response built above.
            if ((aRequest.Refs != null) && (aRequest.Refs.Count > 0))
            {
                // Get by object IDs -> result - array of objects
                AlfaRefArray refs = aRequest.GetReferences();
                SetInstances(refs, response);
            }
            else if (!String.IsNullOrWhiteSpace(aRequest.Report))
            {
                // Execute report by name -> result can be as array of objects or array of IDs or raw SQL data
                AlfaReport rep = ReportManager.GetReport(aRequest.Report);
                if (rep == null)
                    throw new RestException(RestErrorCode.REPORT_NOT_FOUND);
                Rest_CheckReport(rep);
                // Every supplied argument must be a parameter the report's query expects and must
                // have a non-null value, which is passed on as its ToString text. Expected
                // parameters that the request leaves out are not checked here.
                AlfaStrArray expected_parameters = rep.GetQueryParamerterNames(this);
                AlfaNameValueCollection prms = new AlfaNameValueCollection();
                foreach (string par_name in aRequest.ReportArgs.Keys)
                {
                    if (!expected_parameters.Contains(par_name))
                        throw new RestException(RestErrorCode.INVALID_PARAM, $"Parameter {par_name} not found in report {rep.Name}");
                    object par_value = aRequest.ReportArgs[par_name];
                    if (par_value == null)
                        throw new RestException(RestErrorCode.INVALID_PARAM, $"Value for parameter{par_name} not defined in report {rep.Name}");
                    prms.Add(par_name, par_value.ToString());
                }
                // The query runs with no sort string, empty references and no timeout override.
                GeneralQueryExecutor exec = new GeneralQueryExecutor(this, AlfaDbRestrictedUserType.Report, rep);
                var ds = exec.ExecuteQuery(rep.Query, "", AlfaReference.Empty, AlfaReference.Empty, prms, default(TimeSpan?));
                // The response is rebuilt for the report, and it gets the report's name and
                // description.
                response = new RestResponse(aRequest);
                response.Name = rep.Name;
                response.Description = rep.Description;
                ReportResultType res;
                // The TryParse result is not checked, so a ReportResult text that does not parse
                // leaves res at the enum's default value. Matching ignores case.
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
                // Count is the report's full row count, even when SetDataSet returns only one
                // portion of the rows.
                response.Count = ds.Count;
            }
            return response;
        }

        /// <summary>
        /// Writes each reference in its string form, in the array's order.
        /// </summary>
        public void SetReference(AlfaRefArray aRefs, RestResponse response)
        {
            response.Refs = new List<string>(aRefs.Count);
            for (int i = 0; i < aRefs.Count; i++)
                response.Refs.Add(aRefs[i].ToString());
        }

        public void SetNotFound(AlfaRefArray aRefs, RestResponse response)
        {
            response.NotFound = new List<string>(aRefs.Count);
            for (int i = 0; i < aRefs.Count; i++)
                response.NotFound.Add(aRefs[i].ToString());
        }

        public void SetInstances(AlfaRefArray refs, RestResponse response)
        {
            // The list is sized before the cleanup below, and that cleanup changes the caller's
            // array in place.
            response.Objects = new List<RestObject>(refs.Count);
            //IN
            refs.RemoveEmpty();
            refs.RemoveDuplications();

            AlfaInstRefArray inst_refs = new AlfaInstRefArray(refs); // instance references
            // Loads every instance in one call. References that cannot be resolved keep a null
            // Instance and are listed in NotFound instead of Objects.
            GetInstances(inst_refs);

            //OUT
            AlfaRefArray not_found = new AlfaRefArray();
            for (int i = 0; i < inst_refs.Count; i++)
            {
                //IN
                AlfaInstance inst = inst_refs[i].Instance;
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
                AlfaStrArray all_props = inst.Class.GetGlobalPropertiesNames();
                all_props.Sort();
                for (int j = 0; j < all_props.Count; j++)
                {
                    AlfaProperty prop = inst.Class.GetProperty(all_props[j]);
                    string prop_name = prop.Name.ToLowerInvariant();
                    AlfaValue val = inst.GetValue(prop.Name);
                    SetValue(prop_name, val, obj, response);
                }
            }
            if (not_found.Count > 0)
                SetNotFound(not_found, response);
            // Count is the number of objects found, not the number of references requested.
            response.Count = response.Objects.Count;
        }

        public void SetDataSet(AlfaDataSet ds, RestResponse response)
        {
            AlfaClass rcls = null;

            // Worked example with ds.Count 2500, Limit 0 and Offset 2000: lim is min(1000, 2500) =
            // 1000, and portion is max(0, min(1000, 500)) = 500, so rows 2000 to 2499 are
            // returned. An explicit Limit above 0 is used as given, without the DSMaxPortion cap.
            int lim;
            if (response.Limit > 0)
                lim = response.Limit;
            else
                lim = Math.Min(DSMaxPortion, ds.Count);

            // A negative offset is treated as 0. An offset past the end makes ds.Count - offset
            // negative, so portion clamps to 0 and no rows are returned.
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
                // The class is looked up once, from the first row's reference, and that name is
                // used for every row. If the lookup finds nothing, it is tried again on the next
                // row.
                if (rcls == null)
                    rcls = FindClassById(ds[i].Reference.ClassId);
                if (rcls != null)
                    obj.ClassName = rcls.Name;
                // Copy the values of all columns under the column names
                for (int c = 0; c < ds.Columns.Count; c++)
                {
                    // Keys here are the dataset's column names as they are, unlike SetInstances,
                    // which lowercases property names.
                    string prop_name = ds.Columns[c];
                    AlfaValue val = ds.GetValue(i, prop_name);
                    SetValue(prop_name, val, obj, response);
                }
            }
        }

        public void SetValue(string aPropName, AlfaValue aVal, RestObject obj, RestResponse response)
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
                    case AlfaValueType.Date:
                    case AlfaValueType.TimeSpan:
                        DateTime v = ((AlfaDateTimeValue)aVal).Datum;
                        // The date is written as zero-padded year, month and day, for example
                        // 2024-03-07. The time of day is not written.
                        string s = v.Year.ToString("D4") + "-" + v.Month.ToString("D2") + "-" + v.Day.ToString("D2");
                        obj.Values.Add(aPropName, s);
                        break;
                    case AlfaValueType.Integer:
                    case AlfaValueType.Real:
                        obj.Values.Add(aPropName, aVal.Datum);
                        break;
                    case AlfaValueType.String:
                    case AlfaValueType.Text:
                        string val = "";
                        // Under the invariant culture the stored value is used. Any other data
                        // culture reads its translation, and a missing translation counts as
                        // empty.
                        if (DataCulture == CultureInfo.InvariantCulture.LCID)
                        {
                            val = aVal.ToString();
                        }
                        else
                        {
                            AlfaTrValue tval = aVal.GetTranslation(DataCulture);
                            if (tval != null)
                                val = tval.ToString();
                        }
                        // An empty string follows the same WriteEmptyValues rule as an undefined
                        // value.
                        if (string.IsNullOrEmpty(val))
                        {
                            if (response.WriteEmptyValues)
                            {
                                obj.Values.Add(aPropName, null);
                            }
                        }
                        else
                        {
                            // Line breaks are normalized to LF only, so "a\r\nb" is sent as
                            // "a\nb".
                            val = val.Replace("\r\n", "\n");
                            obj.Values.Add(aPropName, val);
                        }
                        break;
                    case AlfaValueType.ReferenceArray:
                        // A reference array becomes a list of reference strings in the same order.
                        AlfaRefArray refs = ((AlfaRefCValue)aVal).Datum;
                        List<string> refs_arr = new List<string>();
                        for (int i = 0; i < refs.Count; i++)
                        {
                            refs_arr.Add(refs[i].ToString());
                        }
                        obj.Values.Add(aPropName, refs_arr);
                        break;
                    case AlfaValueType.Boolean:
                        obj.Values.Add(aPropName, aVal.Datum);
                        break;
                    default:
                        // Any other type falls back to the value's ToString text.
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
                // Pass one validates and prepares each object and writes nothing. An empty or
                // unparsable RefStr gives an empty reference, and that marks the object as new.
                RestObject obj = aRequest.Objects[o];

                obj.Reference = new AlfaReference(obj.RefStr);
                bool isNew = obj.Reference.IsEmpty;
                AlfaClass cls = null;
                if (isNew)
                {
                    //IN
                    if (string.IsNullOrWhiteSpace(obj.ClassName))
                        throw new RestException(RestErrorCode.PARAM_UNDEFINED, Tr.Translate("Class name not defined"));
                    //CHK
                    cls = (AlfaClass)allCls[obj.ClassName];
                }
                else
                {
                    cls = FindClassById(obj.Reference.ClassId);
                }
                if (cls == null)
                    throw new RestException(RestErrorCode.INVALID_OBJTYPE, "update");
                // Only classes with a table can be stored; a missing or tableless class stops the
                // whole request before anything is written.
                if (!cls.HasTable)
                    throw new RestException(RestErrorCode.TEMP_CLASS, "update");

                obj.Class = cls;
                obj.Properties = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                //IN
                if (isNew)
                {
                    // Counts new objects per class under the class's own name. For example, three
                    // new objects of one class leave a count of 3, which is reserved in a single
                    // call below.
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
                    AlfaProperty prop = GetClassProperty(cls, propNames[p]);
                    // Properties that are unknown or cannot be imported are dropped quietly, and
                    // their values are ignored in pass two. Properties is case-insensitive, so
                    // later lookups by request name work in any casing.
                    if ((prop != null) && CanImportProperty(prop))
                    {
                        obj.Properties[propNames[p]] = prop;
                    }
                }
                // Only new objects with at least one accepted property must cover their unique
                // keys.
                if (isNew && (obj.Properties != null) && (obj.Properties.Count > 0))
                {
                    CheckObjectUniqueProperties(obj);
                }
            }
            // Reserve object ids and get lis of next usable ids since which objects can be created
            Hashtable nextIds = new Hashtable();
            // allCls can resolve the stored name, because reserveIds is keyed by the class's own
            // name and allCls ignores case. The returned value is kept as the first id to use for
            // that class.
            IDictionaryEnumerator iter = reserveIds.GetEnumerator();
            while (iter.MoveNext())
            {
                string clsName = iter.Key as string;
                int reservedCnt = (int)iter.Value;
                AlfaClass cls = allCls[clsName] as AlfaClass;
                int nextId = ReserveInstanceId(cls, reservedCnt);
                nextIds[clsName] = nextId;
            }

            // Writing
            response.NewObjects = new Dictionary<string, string>();
            response.NotFound = new List<string>();

            AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this);
            // Everything from here on runs in one in-memory transaction. success becomes true only
            // when every object and relation has been handled, and the finally block passes it to
            // EndInMemoryTransaction.
            StartInMemoryTransaction(true);
            bool success = false;
            try
            {
                for (int o = 0; o < aRequest.Objects.Count; o++)
                {
                    RestObject obj = aRequest.Objects[o];

                    // Objects with no accepted properties are skipped here, with no create, update
                    // or NotFound entry, even though a new one already had an id reserved.
                    if ((obj.Class == null) || (obj.Properties == null) || (obj.Properties.Count == 0))
                        continue;

                    AlfaInstance inst = null;
                    if (!obj.Reference.IsEmpty)
                    {
                        // Users who are not master can edit only instances that the accessor
                        // treats as active.
                        bool mustBeActive = !User.IsMaster;
                        inst = accessor.GetInstanceForEdit(obj.Reference, mustBeActive);
                        // A missing or inaccessible instance is recorded in NotFound, and then the
                        // exception stops the whole request. The accessor's error text decides
                        // which error code is raised.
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
                        // Takes the next reserved id for the class and stores it back after
                        // incrementing. Continuing the example, if the reserved start was n, the
                        // three new objects get n, n+1 and n+2 in request order.
                        int cid = (int)nextIds[obj.Class.Name];
                        if (accessor.CanCreateInstance(obj.Class))
                        {
                            var cSett = Solution.GetClassSettings(obj.Class.Name);
                            // Even when the accessor allows the creation, the class's settings can
                            // forbid writes through the REST API.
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
                    // The temporary id maps to the stored reference, so relations later in the
                    // request can refer to objects that did not exist before it. This mapping is
                    // also made for existing objects that carry an Id. A repeated temporary id is
                    // an error.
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
                        // Only properties accepted in pass one are written; the lookup ignores the
                        // casing of the request's keys.
                        AlfaProperty prop = obj.Properties[names[i]] as AlfaProperty;
                        if (prop != null)
                        {
                            PutInstanceValue(inst, prop, obj.Values[propName]);
                        }
                    }
                }
                //IN
                for (int r = 0; r < aRequest.Relations.Count; r++)
                {
                    // Relations are handled after every object, so temporary ids from any object
                    // in the request are already in NewObjects.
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
            // A reference string takes precedence over a temporary id. A temporary id that is not
            // in NewObjects makes the dictionary indexer throw KeyNotFoundException, not a
            // RestException.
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
            AlfaReference fromRef = new AlfaReference(from);
            // Both ends must parse to a known class; otherwise the relation is rejected as
            // invalid.
            AlfaClass cls = FindClassById(fromRef.ClassId);
            if (cls == null)
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");
            AlfaReference toRef = new AlfaReference(to);
            AlfaClass clsTo = FindClassById(toRef.ClassId);
            if (clsTo == null)
                throw new RestException(RestErrorCode.INVALID_RELATION, "update");

            AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this);
            // An end that the user cannot see is listed in NotFound, and the relation is skipped
            // without an error. The caller then leaves Count unchanged.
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

            // The property is looked up on the source class, ignoring case. It must be a
            // non-static, persistent reference property.
            AlfaProperty relProp = GetClassProperty(cls, prop);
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

            // Empty and repeated references are removed first, so each object is considered at
            // most once.
            AlfaRefArray refs = aRequest.GetReferences();
            refs.RemoveEmpty();
            refs.RemoveDuplications();

            bool deleted = false;

            AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this);
            StartInMemoryTransaction(true);
            bool success = false;
            try
            {
                for (int i = 0; i < refs.Count; i++)
                {
                    AlfaReference objRef = refs[i];
                    // Objects the user may not delete are skipped silently. For the others, the
                    // instance's existence is checked with a select on its class before deletion,
                    // and Count only grows when it existed and the deletion reported success.
                    if (accessor.CanDeleteInstance(objRef))
                    {
                        AlfaSelectSql sql = new AlfaSelectSql(FindClassById(objRef.ClassId).Name, objRef, "");
                        //CHK
                        bool exists = GetDataSet(sql).Count > 0;
                        if (exists)
                            deleted = DeleteInstance(objRef);

                        if (exists && deleted)
                            response.Count++;
                    }
                }
                // A relation is removed only when both ends are visible to the user. Count grows
                // for every such removal, whether or not the relation was present.
                for (int i = 0; i < aRequest.Relations.Count; i++)
                {
                    RestRelation rel = aRequest.Relations[i];
                    AlfaReference from = new AlfaReference(rel.FromRef);
                    AlfaReference to = new AlfaReference(rel.ToRef);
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
            // Later names overwrite earlier ones, so if two class names differ only in case, the
            // last one wins.
            Hashtable allCls = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < Classes.Count; i++)
            {
                allCls[Classes[i].Name] = Classes[i];
            }
            return allCls;
        }

        /// <summary>
        /// Linear search over the class's global properties. The first name that matches, ignoring
        /// case, is returned, and null means there is no such property.
        /// </summary>
        private AlfaProperty GetClassProperty(AlfaClass aClass, string aPropName)
        {
            for (int i = 0; i < aClass.GlobalProperties.Count; i++)
            {
                if (aClass.GlobalProperties[i].Name.Equals(aPropName, StringComparison.InvariantCultureIgnoreCase))
                    return aClass.GlobalProperties[i];
            }
            return null;
        }

        /// <summary>
        /// Each property of every unique key must be among the accepted properties. A key property
        /// that is not importable therefore counts as missing and fails the creation.
        /// </summary>
        private void CheckObjectUniqueProperties(RestObject anObj)
        {
            for (int k = 0; k < anObj.Class.Keys.Count; k++)
            {
                AlfaClassKey key = anObj.Class.Keys[k];
                if (key.Unique)
                {
                    AlfaStrArray names = new AlfaStrArray(key.Properties);
                    for (int n = 0; n < names.Count; n++)
                    {
                        if (!anObj.Properties.ContainsKey(names[n]))
                            throw new RestException(RestErrorCode.UNIQUE_ATTR_UNDEFINED, "create object");
                    }
                }
            }
        }

        private bool CanImportProperty(AlfaProperty aProp)
        {
            // Only properties that support SQL search can be written through this interface.
            if (aProp.SupportsSqlSearch())
                return true;
            return false;
        }

        private void PutInstanceValue(AlfaInstance anInst, AlfaProperty aProp, object aNewVal)
        {
            // A null new value clears the stored value whatever the property type.
            AlfaValue val = anInst.GetValue(aProp.Name);
            if (aNewVal == null)
            {
                val.Clear();
                return;
            }
            switch (aProp.Type)
            {
                case AlfaValueType.String:
                    string sVal = aNewVal.ToString();
                    // Strings longer than the property's Size are cut, for example "HelloWorld!!"
                    // with Size 10 is stored as "HelloWorld".
                    if (sVal.Length > aProp.Size) sVal = sVal.Substring(0, aProp.Size);
                    val.Set(sVal);
                    break;
                case AlfaValueType.Text:
                    string txt = aNewVal.ToString();
                    val.Set(txt);
                    break;
                case AlfaValueType.Integer:
                    // Only an int or a string is accepted. A string is tried as an int first and
                    // then as a double, cast toward zero, so "12.7" is stored as 12. Any other
                    // boxed type leaves the value unchanged. Both parses use the current thread's
                    // culture.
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
                case AlfaValueType.Real:
                    // A Real input that cannot be parsed leaves the stored value unchanged, with
                    // no error.
                    if (aNewVal is double)
                    {
                        val.Set(aNewVal);
                    }
                    else if (double.TryParse(aNewVal.ToString(), out double sNum))
                    {
                        val.Set(sNum);
                    }
                    break;
                case AlfaValueType.Date:
                    // Date, time and date-time texts are parsed by the helpers below; a text in
                    // the wrong format is stored as DateTime.MinValue, not rejected.
                    string sDate = aNewVal.ToString(); //yyyy-MM-dd (Iso for day)
                    DateTime dtDate = ParseDate(sDate);
                    val.Set(dtDate);
                    break;
                case AlfaValueType.Time:
                    string sTime = aNewVal.ToString(); // HH:mm:ss (Iso for time)
                    DateTime dtTime = ParseTime(sTime);
                    val.Set(dtTime);
                    break;
                case AlfaValueType.TimeSpan:
                    string sDtm = aNewVal.ToString(); // yyyy-MM-dd HH:mm:ss.SSS
                    DateTime dtDtm = ParseDateTime(sDtm);
                    val.Set(dtDtm);
                    break;
                case AlfaValueType.Boolean:
                    if (aNewVal is bool)
                    {
                        val.Set(aNewVal);
                    }
                    else if (aNewVal is string)
                    {
                        // Any string other than "true", in any casing, is stored as false. An
                        // input that is neither bool nor string leaves the value unchanged.
                        if (aNewVal.ToString().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                            val.Set(true);
                        else
                            val.Set(false);
                    }
                    break;
            }
        }

        private void PutInstanceValueTranslation(AlfaInstance anInst, AlfaProperty aProp, object aNewVal, int iCulture)
        {
            if (MultiCultureManager.DataCultures.Contains(iCulture))
                return;
            AlfaValue val = anInst.GetValue(aProp.Name);
            if (aNewVal == null)
            {
                val.Clear();
                return;
            }
            switch (aProp.Type)
            {
                case AlfaValueType.String:
                    string sVal = aNewVal.ToString();
                    if (sVal.Length > aProp.Size) sVal = sVal.Substring(0, aProp.Size);
                    if (val.TranslatedDatum == null)
                        val.TranslatedDatum = new AlfaTrValueArray();
                    ((AlfaTrValueArray)val.TranslatedDatum).Add(sVal, iCulture);
                    break;
                case AlfaValueType.Text:
                    string txt = aNewVal.ToString();
                    if (val.TranslatedDatum == null)
                        val.TranslatedDatum = new AlfaTrValueArray();
                    ((AlfaTrValueArray)val.TranslatedDatum).Add(txt, iCulture);
                    break;
            }
        }

        /// <summary>
        /// Parses an exact yyyy-MM-dd text with the invariant culture. On failure the error is
        /// logged and DateTime.MinValue is returned.
        /// </summary>
        private DateTime ParseDate(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(AlfaSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Exact HH:mm:ss in 24-hour form. The result's date part comes from DateTime.ParseExact,
        /// and failure gives DateTime.MinValue.
        /// </summary>
        private DateTime ParseTime(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(AlfaSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Needs milliseconds as well, for example "2024-03-07 14:05:09.123". A text without them
        /// fails and gives DateTime.MinValue.
        /// </summary>
        private DateTime ParseDateTime(string aVal)
        {
            try
            {
                return DateTime.ParseExact(aVal, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(AlfaSubjects.INSTANCE, e.Message, e);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The report must be marked for API use and be active. The user must then pass the usage
        /// check below.
        /// </summary>
        public void Rest_CheckReport(AlfaReport aReport)
        {
            //IN
            if (!aReport.ApplicableForApi)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED);

            if (aReport.State != AlfaReport.States.Active)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("Report is not active."));

            AlfaReportUsageArray usages = AlfaReportManager.ReadReportUsage(Context, aReport.Reference);
            bool canExecute = false;
            // Any one of the user's executable profiles is enough when it has no usage entry or
            // has one that is not Excluded.
            for (int i = 0; i < user.ExecutableProfiles.Count; i++)
            {
                AlfaReportUsage usage = usages.FindByOwner(user.ExecutableProfiles[i].Reference);
                if ((usage == null) || usage.Type != AlfaReportUsage.Types.Excluded)
                {
                    canExecute = true;
                    break;
                }
            }
            // When no profile qualifies, including when the user has no profiles, the user's own
            // entry decides. Here an entry is required, and it must not be Excluded.
            if (!canExecute)
            {
                AlfaReportUsage usage = usages.FindByOwner(user.Reference);
                if ((usage != null) && usage.Type != AlfaReportUsage.Types.Excluded)
                {
                    canExecute = true;
                }
            }
            if (!canExecute)
                throw new RestException(RestErrorCode.REPORT_NOT_ALLOWED, aReport.Name, Tr.Translate("You do not have permission to access the configured report."));
        }
    }
}
