/*
 * Reads and copies connection records through the Alfa context. Name filters are built as quoted
 * SQL literals with single quotes doubled. Results come back as datasets, or as ICDProperty
 * objects filled column by column. IntegrationConnectionDetails records form a tree: top-level
 * records point to an owner through Owner, nested ones point up through BelongsTo, and a parent
 * lists its children in ConsistsOf. The copy methods walk this tree recursively, cloning Name,
 * Value, Type and Group and re-pointing each clone at its new owner or parent.
 */
namespace Briritor.Extensions.Helpers
{
    using System;
    using System.Collections.Generic;

    using QuanoLix;
    using AlfaCore;

    public class IntegrationConnManager
    {
        /// <summary>
        /// CENTRASITECONN_CLASS is the class queried and also the relation name that AddRelation
        /// uses to link a service to its connection record.
        /// </summary>
        public const string CENTRASITECONN_CLASS = "CentraSite_DBConnection";
        public const string ARISCONN_CLASS = "ARIS_DBConnection";
        /// <summary>
        /// Column names used in Where filters and when reading rows into ICDProperty.
        /// </summary>
        public const string COLUMN_CONNECTION = "Connection";
        public const string COLUMN_NAME = "Name";
        public const string MPPCONN_CLASS = "MicrosoftProjectPlan_Mappings";
        /// <summary>
        /// Finds the records whose Connection column equals the given name and relates srvRef to
        /// the first one, inside a single transaction. EndTransaction receives true only when
        /// AddRelation returned normally. Any exception from the lookup, the indexing or the
        /// relation call still propagates to the caller.
        /// </summary>
        public static void UpdateServiceCentraSiteConnection(AlfaContext aCntx, AlfaReference srvRef, string aConnNameFromXmlObject)
        {
            bool bSucceed = false;
            aCntx.StartTransaction();
            try
            {
                AlfaSql sqlVal_d = new(IntegrationConnManager.CENTRASITECONN_CLASS, "", "");
                // Doubling quotes keeps the literal intact: it's becomes it''s. A null name
                // concatenates as nothing, giving Connection = ''.
                sqlVal_d.Where = "Connection = '" + aConnNameFromXmlObject?.Replace("'", "''") + "'";

                AlfaDataSet dsValD = aCntx.GetDataSet(sqlVal_d);

                // Only row 0 is related; any further rows with the same connection name are
                // ignored.
                aCntx.AddRelation(srvRef, IntegrationConnManager.CENTRASITECONN_CLASS, dsValD[0].Reference);
                bSucceed = true;
            }
            finally
            {
                // Runs on both success and failure, so the transaction opened above is always
                // ended.
                aCntx.EndTransaction(bSucceed);
            }
        }
        public static void UpdateServiceCentraSiteConnection(AlfaContext aCntx, AlfaReference srvRef, string aConnName, AlfaStrArray dbConns)
        {
        }
        /// <summary>
        /// Returns null when the class is missing or has no global properties, or when anything
        /// throws. Errors are logged to the context's LogWriter and to LogHelper. Otherwise it
        /// returns the matching rows with every global property as a column, and that set may be
        /// empty.
        /// </summary>
        public static AlfaDataSet GetARISConnections(IAlfaContext aCntx, string aARISConnName)
        {
            AlfaDataSet res = null;
            try
            {
                AlfaClass alfaClass = aCntx.ModelSource.FindClassByName(IntegrationConnManager.ARISCONN_CLASS);

                if (alfaClass == null || alfaClass.GlobalProperties == null || alfaClass.GlobalProperties.Count <= 0)
                    return res;
                AlfaSql sql = new(IntegrationConnManager.ARISCONN_CLASS, alfaClass.GetGlobalPropertiesNames().ToCommaString(), "");
                sql.Where = "Connection = '" + aARISConnName?.Replace("'", "''") + "'";
                res = aCntx.GetDataSet(sql);
                if (res.Count == 0)
                {
                    return res;
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), aCntx.LogWriter, AlfaLogEntryType.ERROR);
            }

            return res;
        }

        /// <summary>
        /// Follows the same steps and null/empty results as GetARISConnections, but queries the
        /// mappings class and filters on Name instead of Connection.
        /// </summary>
        public static AlfaDataSet GetMPPMethodologyConnections(IAlfaContext aCntx, string aMethodologyName)
        {
            AlfaDataSet res = null;
            try
            {
                AlfaClass alfaClass = aCntx.ModelSource.FindClassByName(IntegrationConnManager.MPPCONN_CLASS);

                if (alfaClass == null || alfaClass.GlobalProperties == null || alfaClass.GlobalProperties.Count <= 0)
                    return res;
                AlfaSql sql = new(IntegrationConnManager.MPPCONN_CLASS, alfaClass.GetGlobalPropertiesNames().ToCommaString(), "");
                sql.Where = "Name = '" + aMethodologyName?.Replace("'", "''") + "'";
                res = aCntx.GetDataSet(sql);
                if (res.Count == 0)
                {
                    return res;
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), aCntx.LogWriter, AlfaLogEntryType.ERROR);
            }

            return res;
        }

        public static AlfaDataSet GetIntegrationConnectionDetailsDataSet(IAlfaContext aCntx)
        {
            // Columns are restricted to the primitive properties AlfaClassUtils reports for the
            // class, and the query has no row filter.
            List<AlfaProperty> objProps = AlfaClassUtils.GetBriritorPrimitiveProperties(aCntx, "IntegrationConnectionDetails");

            AlfaStrArray names = new();

            objProps.ForEach(p => names.Add(p.Name));

            return aCntx.GetAllTableData("IntegrationConnectionDetails", columnNames: names);
        }

        /// <summary>
        /// Loads every IntegrationConnectionDetails row without a filter and maps each one, in row
        /// order, to an ICDProperty using COLUMN_NAME and the IntegrationConnectionDetails
        /// constants.
        /// </summary>
        public static List<ICDProperty> GetAllICDProperties(IAlfaContext aCntx)
        {
            List<ICDProperty> lstProps = (new List<ICDProperty>());

            AlfaDataSet ds = aCntx.GetAllTableData("IntegrationConnectionDetails");
            for (int r = 0; r < ds.Count; r++)
            {

                ICDProperty prop = new();
                prop.Reference = ds[r].Reference;
                prop.Name = ds.GetString(r, IntegrationConnManager.COLUMN_NAME);
                prop.Type = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Type);
                prop.Value = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Value);
                prop.Group = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Group);
                prop.Base = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Base);
                prop.Owner = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Owner);
                prop.BelongsTo = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.BelongsTo);
                prop.ConsistsOf = ds.GetRefArray(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.ConsistsOf);
                lstProps.Add(prop);
            }

            return lstProps;

        }

        /// <summary>
        /// Same mapping as GetAllICDProperties, but limited to rows whose Owner is the given
        /// reference. The query runs through ModelSource and selects all global property columns.
        /// </summary>
        public static List<ICDProperty> GetICDProperties(IAlfaContext aCntx, AlfaReference owner)
        {
            List<ICDProperty> lstProps = (new List<ICDProperty>());

            AlfaClass alfaClass = aCntx.FindClassByName("IntegrationConnectionDetails");

            AlfaSql sql = new("IntegrationConnectionDetails", alfaClass.GetGlobalPropertiesNames().ToCommaString(), "");
            sql.Where = $"(AND Owner='{owner}')";

            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(sql);

            for (int r = 0; r < ds.Count; r++)
            {

                ICDProperty prop = new();
                prop.Reference = ds[r].Reference;
                prop.Name = ds.GetString(r, IntegrationConnManager.COLUMN_NAME);
                prop.Type = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Type);
                prop.Value = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Value);
                prop.Group = ds.GetString(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Group);
                prop.Base = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Base);
                prop.Owner = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.Owner);
                prop.BelongsTo = ds.GetReference(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.BelongsTo);
                prop.ConsistsOf = ds.GetRefArray(r, Briritor.Extensions.Helpers.IntegrationConnectionDetails.ConsistsOf);
                lstProps.Add(prop);
            }

            return lstProps;
        }

        /// <summary>
        /// Builds the ICDProperty from one instance instead of a dataset row. Strings and
        /// references come from the instance's typed values, and ConsistsOf is read through the
        /// context.
        /// </summary>
        public static ICDProperty GetICDProperty(IAlfaContext aCntx, AlfaReference propRef)
        {
            AlfaInstance inst = aCntx.GetInstance(propRef);

            return new ICDProperty
            {
                Reference = inst.Reference,
                Name = inst.GetStrValue(IntegrationConnManager.COLUMN_NAME).Datum,
                Type = inst.GetStrValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.Type).Datum,
                Value = inst.GetStrValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.Value).Datum,
                Group = inst.GetStrValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.Group).Datum,
                Base = inst.GetRefValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.Base).Datum,
                Owner = inst.GetRefValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.Owner).Datum,
                BelongsTo = inst.GetRefValue(Briritor.Extensions.Helpers.IntegrationConnectionDetails.BelongsTo).Datum,
                ConsistsOf = aCntx.GetRefArrayValue(inst, Briritor.Extensions.Helpers.IntegrationConnectionDetails.ConsistsOf)
            };
        }

        public static AlfaDataSet CreateTypesDataSet()
        {
            // Delegates unchanged; nothing is added or filtered here.
            return AlfaDataSetExtensions.GetPrimitiveDataType();
        }

        public static AlfaDataSet GetGroupDataSet(IAlfaContext aCntx, AlfaReference owner)
        {
            // The table and column names here are written as raw SQL and differ from the model
            // names that AlfaSql uses elsewhere. The query returns each distinct group among the
            // owner's records, sorted ascending.
            string sqlCommand = string.Format("SELECT DISTINCT A_GROUP FROM INTEGRATIONCONNECTIONDETAILS WHERE OWNER = '{0}' ORDER BY A_GROUP", owner);
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlCommand);
            // Inserts an extra row at index 0, so the real group names start at row 1.
            ds.InsertRow(0);
            return ds;
        }

        /// <summary>
        /// Get all the integration connection details the given root consists of
        /// </summary>
        public static AlfaDataSet GetICDByParent(IAlfaContext aCntx, AlfaReference root)
        {
            AlfaDataSet objBriritorDs = new();

            // An empty ConsistsOf list returns an empty dataset without running a query. Otherwise
            // only the listed child records are fetched, with Name, Type, Value and Group.
            AlfaRefArray parentRef = aCntx.GetRefArrayValue(root, Briritor.Extensions.Helpers.IntegrationConnectionDetails.ConsistsOf);

            if (parentRef.Count == 0)
            {
                return objBriritorDs;
            }

            AlfaSelectSql objSqlCommand = new("IntegrationConnectionDetails", parentRef, $"{IntegrationConnManager.COLUMN_NAME},{Briritor.Extensions.Helpers.IntegrationConnectionDetails.Type},{Briritor.Extensions.Helpers.IntegrationConnectionDetails.Value},{Briritor.Extensions.Helpers.IntegrationConnectionDetails.Group}", "");

            objBriritorDs = aCntx.GetDataSet(objSqlCommand);
            return objBriritorDs;
        }
        /// <summary>
        /// Returns records whose Owner is the given reference, with four columns. A null or empty
        /// owner returns an empty dataset without querying. CreateIntegrationConnectionDetailsCopy
        /// uses this to find the records to copy.
        /// </summary>
        public static AlfaDataSet GetIntegrationConnectionDetailsDataSet(IAlfaContext aCntx, AlfaReference owner)
        {
            AlfaDataSet objBriritorDs = new();

            if (AlfaReference.IsNullOrEmpty(owner))
            {
                return objBriritorDs;
            }
            AlfaSql objSqlCommand = new("IntegrationConnectionDetails", "Name,Type,Value,Group", "");

            objSqlCommand.Where = $"(AND Owner='{owner}')";

            objBriritorDs = aCntx.GetDataSet(objSqlCommand);
            return objBriritorDs;
        }

        /// <summary>
        /// Returns one level of nesting: records whose BelongsTo is the given parent, including
        /// that column. An empty parent returns an empty dataset without querying.
        /// </summary>
        public static AlfaDataSet GetSubIntegrationConnectionDetailsDataSet(IAlfaContext aCntx, AlfaReference belongTo)
        {
            AlfaDataSet objBriritorDs = new();

            if (AlfaReference.IsNullOrEmpty(belongTo))
            {
                return objBriritorDs;
            }
            AlfaSql objSqlCommand = new("IntegrationConnectionDetails", "Name,Type,Value,Group,BelongsTo", "");

            objSqlCommand.Where = $"(AND BelongsTo='{belongTo}')";

            objBriritorDs = aCntx.GetDataSet(objSqlCommand);
            return objBriritorDs;
        }

        /// <summary>
        /// Only Name, Value and Type plus Group are passed to CopyInstance. Owner is then set to
        /// newConRef, and the children are copied by CreateSubICDCopy. BelongsTo, Base and
        /// ConsistsOf are not taken from the source record.
        /// </summary>
        public static void CreateIntegrationConnectionDetailsCopy(IAlfaContext aCntx, AlfaReference newConRef, AlfaReference oldRef)
        {
            AlfaDataSet ds = GetIntegrationConnectionDetailsDataSet(aCntx, oldRef);
            if (ds == null || ds.Count == 0)
            {
                return;
            }

            // For example, records A and B, where A consists of A1, yield A' and B' owned by
            // newConRef, and A1' belonging to A'.
            foreach (var item in ds.Rows)
            {
                AlfaInstance inst = aCntx.GetInstance(item.Reference);
                AlfaInstance newAliase = aCntx.CreateInstance("IntegrationConnectionDetails");
                aCntx.ModelSource.CopyInstance(inst, newAliase, "Name,Value,Type,Group");
                newAliase.PutValue(IntegrationConnectionDetails.Owner, newConRef);
                IntegrationConnManager.CreateSubICDCopy(aCntx, inst.Reference, newAliase.Reference);
            }
        }

        /// <summary>
        /// Copies each child of oldConDRef under newConDRef, then recurses into that child's own
        /// children. The recursion depth equals the nesting depth, and it stops at records with no
        /// BelongsTo children.
        /// </summary>
        public static void CreateSubICDCopy(IAlfaContext aCntx, AlfaReference oldConDRef, AlfaReference newConDRef)
        {
            AlfaDataSet ds = GetSubIntegrationConnectionDetailsDataSet(aCntx, oldConDRef);
            if (ds == null || ds.Count == 0)
            {
                return;
            }

            foreach (var item in ds.Rows)
            {
                AlfaInstance inst = aCntx.GetInstance(item.Reference);
                AlfaInstance newAliase = aCntx.CreateInstance("IntegrationConnectionDetails");
                aCntx.ModelSource.CopyInstance(inst, newAliase, "Name,Value,Type,Group");
                newAliase.PutValue(IntegrationConnectionDetails.BelongsTo, newConDRef);
                // Both sides of the link are set: BelongsTo on the child above and ConsistsOf on
                // the parent here. This lets GetICDByParent and
                // GetSubIntegrationConnectionDetailsDataSet both find the copy.
                aCntx.ModelSource.AddRelation(newConDRef, IntegrationConnectionDetails.ConsistsOf, newAliase.Reference);
                IntegrationConnManager.CreateSubICDCopy(aCntx, inst.Reference, newAliase.Reference);
            }
        }
    }
}
