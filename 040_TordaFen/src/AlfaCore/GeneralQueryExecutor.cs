using System;
using System.Collections.Specialized;
using System.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Executes query texts that are either Briritor queries (AQL) or native SQL. The query is
    /// parametrised with the base and context references, the system parameters and the caller's
    /// parameter values, and runs on the model source returned for the restricted database user
    /// of the given object type and object, if there is one.
    /// </summary>
    public class GeneralQueryExecutor : IGeneralQueryExecutor
    {
        protected AlfaModelSource ms;
        /// <summary>
        /// The model source of the running execution (restricted or ms itself).
        /// </summary>
        protected AlfaModelSource dbRestrMS;
        protected AlfaDbRestrictedUserType dbRestrObjType;
        protected IAlfaDbRestrictedObject dbRestrObj;
        /// <summary>
        /// -1 means no limit.
        /// </summary>
        protected int maxRecCount = -1;
        protected bool bSetRowRef = true;
        protected bool bAutoWildCard = true;

        /// <summary>
        /// Whether search values without a wildcard get one appended; callers copy the model
        /// source's search setting into it before running a query.
        /// </summary>
        public bool AutoWildCard
        {
            get { return bAutoWildCard; }
            set { bAutoWildCard = value; }
        }
        protected bool bRemoveEmptyParams = false;

        public GeneralQueryExecutor(AlfaModelSource aMS)
            : this(aMS, AlfaDbRestrictedUserType.Undefined, null)
        {
        }

        public GeneralQueryExecutor(AlfaModelSource aMS, AlfaDbRestrictedUserType objType, IAlfaDbRestrictedObject obj = null)
        {
            ms = aMS ?? throw new ArgumentNullException(nameof(aMS));
            dbRestrMS = aMS;
            dbRestrObjType = objType;
            dbRestrObj = obj;
        }

        /// <summary>
        /// When true (the default), the first column of a native SQL result is read as the row
        /// reference. It has no effect on Briritor queries, whose rows carry their references.
        /// </summary>
        public bool SetRowReference
        {
            get { return bSetRowRef; }
            set { bSetRowRef = value; }
        }

        /// <summary>
        /// Maximum number of records returned; -1 (the default) means no limit.
        /// </summary>
        public int MaxRecCount
        {
            get { return maxRecCount; }
            set { maxRecCount = value; }
        }

        /// <summary>
        /// When true, parameters with an empty value are removed from the query (their conditions
        /// are dropped); otherwise an empty native SQL parameter is passed as NULL.
        /// </summary>
        public bool RemoveEmptyParams
        {
            get { return bRemoveEmptyParams; }
            set { bRemoveEmptyParams = value; }
        }

        public AlfaDataSet ExecuteQuery(string aQuery)
        {
            return ExecuteQuery(aQuery, "", AlfaReference.Empty, AlfaReference.Empty, null, null);
        }

        public AlfaDataSet ExecuteQuery(string aQuery, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection aParams = null, TimeSpan? aTimeout = null)
        {
            IAlfaOrNativeQuery query = CreateQuery(aQuery, anInstructions, aBaseRef, aContextRef, aParams);
            if (query is AlfaSqlQuery aqlQuery)
            {
                return GetDataSetByBriritorQuery(aqlQuery, aTimeout);
            }
            return GetDataSetByNativeQuery((AlfaNativeSql)query, aTimeout);
        }

        /// <summary>
        /// Creates an AlfaSqlQuery for an Briritor query text and an AlfaNativeSql for any other
        /// text, with all parameters set.
        /// </summary>
        public IAlfaOrNativeQuery CreateQuery(string aQuery, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection aParams)
        {
            if (string.IsNullOrWhiteSpace(aQuery))
            {
                throw new AlfaCoreException(Tr.Translate("No query defined."));
            }
            aQuery = aQuery.Trim();
            aBaseRef = aBaseRef ?? AlfaReference.Empty;
            aContextRef = aContextRef ?? AlfaReference.Empty;

            if (!AlfaSqlParser.IsAQL(aQuery))
            {
                return CreateNativeSql(aQuery, anInstructions, aBaseRef, aContextRef, aParams);
            }

            string sql = AlfaSql.GetParametrizedSql(ms, aQuery, aBaseRef, aContextRef);
            AlfaSqlQuery query = AlfaSqlParser.GetParser(sql, ms).CreateQuery(sql);
            query.Mandates = ms.Context.UserMandateMask;
            query.MaxRecCount = maxRecCount;
            if (!string.IsNullOrWhiteSpace(anInstructions))
            {
                query.Instructions = anInstructions;
                query.ExecuteInstructions = true;
            }

            if (aParams != null && aParams.Count > 0)
            {
                var setParams = new NameValueCollection();
                foreach (string key in aParams.AllKeys.Where(k => k != null))
                {
                    string val = aParams[key];
                    if (string.IsNullOrEmpty(val) && bRemoveEmptyParams)
                    {
                        query.RemoveItemsByParameter(key);
                        continue;
                    }
                    setParams.Add(key, val ?? "");
                }
                if (setParams.Count > 0)
                {
                    query.SetParameters(setParams, true);
                }
            }
            return query;
        }

        /// <summary>
        /// Returns the SQL text that the query runs, after parametrisation.
        /// </summary>
        public string GetNativeSql(string aQuery, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection aParams)
        {
            return CreateQuery(aQuery, anInstructions, aBaseRef, aContextRef, aParams).GetSqlText();
        }

        /// <summary>
        /// Returns the native SQL statement with the parameter values set.
        /// </summary>
        public string GetQueryTextByNativeQuery(string anSql, NameValueCollection aParams)
        {
            return CreateNativeSql(anSql, "", AlfaReference.Empty, AlfaReference.Empty, aParams).Statement;
        }

        public AlfaDataSet GetDataSetByNativeQuery(string anSql, NameValueCollection aParams)
        {
            return GetDataSetByNativeQuery(CreateNativeSql(anSql, "", AlfaReference.Empty, AlfaReference.Empty, aParams), null);
        }

        /// <summary>
        /// Runs a native SQL query. Row references are set from the first column before the
        /// query's instructions run, so that the instructions can use them.
        /// </summary>
        public AlfaDataSet GetDataSetByNativeQuery(AlfaNativeSql aQuery, TimeSpan? aTimeout = null)
        {
            bool bExecuteInstructions = aQuery.ExecuteInstructions;
            AlfaDataSet ds = null;
            dbRestrMS = ms.GetMSForSpecificDbAccess(dbRestrObjType, dbRestrObj, aTimeout);
            aQuery.ExecuteInstructions = false;
            try
            {
                if (aQuery.HasTmpBases)
                {
                    ds = dbRestrMS.Run_SelectWithDataTableInput(aQuery.Statement, AlfaNativeSql.BasesTmpTableName, "dbo.TempTableRefsType", aQuery.DataTableRefs);
                }
                else
                {
                    ds = dbRestrMS.GetDataSetSql(aQuery, maxRecCount);
                }
            }
            finally
            {
                aQuery.ExecuteInstructions = bExecuteInstructions;
                dbRestrMS.ClearSpecificDBAccess(ds);
            }

            if (ds == null)
            {
                return null;
            }

            if (bSetRowRef && ds.Columns.Count > 0)
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference rowRef;
                    ds[i].Reference = AlfaReference.TryParse(Convert.ToString(ds[i][0]), out rowRef) ? rowRef : AlfaReference.Empty;
                }
            }

            if (bExecuteInstructions)
            {
                if (!string.IsNullOrWhiteSpace(aQuery.Instructions))
                {
                    ds.ExecuteInstructions(aQuery.Instructions);
                }
                ds.TraslateCaptions();
            }
            return ds;
        }

        public AlfaDataSet GetDataSetByBriritorQuery(AlfaSqlQuery aQuery, TimeSpan? aTimeout = null)
        {
            AlfaDataSet ds = null;
            dbRestrMS = ms.GetMSForSpecificDbAccess(dbRestrObjType, dbRestrObj, aTimeout);
            try
            {
                ds = dbRestrMS.GetDataSet(aQuery);
            }
            finally
            {
                dbRestrMS.ClearSpecificDBAccess(ds);
            }
            return ds;
        }

        /// <summary>
        /// Builds the native SQL query: the caller's parameters and the system parameters are
        /// replaced in the text, then the parser sets the remaining system variables and drops
        /// the conditions on parameters that have no value.
        /// </summary>
        protected AlfaNativeSql CreateNativeSql(string anSql, string anInstructions, AlfaReference aBaseRef, AlfaReference aContextRef, NameValueCollection aParams)
        {
            var sqlParams = new NameValueCollection();
            if (aParams != null)
            {
                foreach (string key in aParams.AllKeys.Where(k => !string.IsNullOrEmpty(k)))
                {
                    string val = aParams[key];
                    if (string.IsNullOrEmpty(val))
                    {
                        if (bRemoveEmptyParams)
                        {
                            continue;
                        }
                        val = "NULL";
                    }
                    sqlParams.Add(key, val);
                }
            }

            string sql = AlfaSql.GetParametrizedSql(ms, anSql, aBaseRef, aContextRef, sqlParams);
            var nativeSql = new AlfaNativeSql(sql);
            if (!string.IsNullOrEmpty(anInstructions))
            {
                nativeSql.Instructions = anInstructions;
            }
            nativeSql.ExecuteInstructions = true;

            using (var parser = new NativeSqlParser(ms))
            {
                parser.Parse(nativeSql.Statement, false);
                parser.SetVars(nativeSql, parser.GetParams(), aBaseRef, AlfaReference.Empty);
            }
            return nativeSql;
        }

        /// <summary>
        /// Returns the mandate mask of the given mandates as text: bit n stands for the mandate
        /// with id n (bit 0 is the root mandate). Unknown references are ignored.
        /// </summary>
        protected static string GetMandateMaskFromReferences(AlfaRefArray aRefs, AlfaModelSource aMS)
        {
            int mask = 0;
            if (aRefs != null)
            {
                foreach (AlfaReference aRef in aRefs)
                {
                    if (AlfaReference.IsNullOrEmpty(aRef))
                    {
                        continue;
                    }
                    AlfaMandate mandate = aMS.MandateManager.GetMandateByReference(aRef);
                    if (mandate != null && mandate.Id >= 0 && mandate.Id < 32)
                    {
                        mask |= 1 << mandate.Id;
                    }
                }
            }
            return mask.ToString();
        }
    }
}
