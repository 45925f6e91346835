/*
 * Reads IntegrationConnectionUsage records from the model through the context and maps each result
 * row into usage objects. Records can be selected by object ID, external ID, usage type and
 * connection class. Caller-supplied IDs and names pass through EscapeSql before they are placed in
 * quoted SQL literals. The list-returning queries share the row-copying loop in GetUsageInfoList,
 * while the array-returning queries fill IntegrationConnectionUsageArray themselves. The Where
 * strings use a prefix form, "(AND cond cond ...)", in which AND joins the conditions that follow
 * it.
 */
namespace Briritor.Extensions.APIPortalInterface
{
    using QuanoLix;
    using AlfaCore;
    using Briritor.Extensions.Helpers;
    using ITPlanSolution;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DBQuery
    {
        /// <summary>
        /// Model class name of the usage records that every query here reads.
        /// </summary>
        public const string CLASS_USAGE = "IntegrationConnectionUsage";

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
        /// ab'c becomes ab''c. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns the reference stored in REFSTR for a row whose INSTGUID matches aGuid. It
        /// returns null when className is not a known class or when no row matches. The table name
        /// comes from the class's TechName, not from className itself.
        /// </summary>
        public static AlfaReference FindReferenceByGuid(string aGuid, string className, IAlfaContext aCntx)
        {
            AlfaClass serviceClass = aCntx.ModelSource.FindClassByName(className);
            if (serviceClass != null)
            {
                string className2 = serviceClass.TechName;
                string strSQL = "SELECT REFSTR FROM " + className2 + " WHERE INSTGUID like '" + EscapeSql(aGuid) + "'";
                AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSQL);
                if (ds.Count > 0)
                {
                    // Only the first row is read, so if several rows match, the others are
                    // ignored.
                    return new AlfaReference(ds.GetString(0, "REFSTR"));
                }
            }
            return null;
        }

        /// <summary>
        /// Finds usage records of the API Portal connection type with use case URL for any of the
        /// given object IDs. A null ObjectIDs throws from Select, and an empty list builds the
        /// condition in ( '' ).
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingUsageInfoUrl(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql aSql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");
            // Example: ["a", "b'c"] gives 'a','b''c'.
            string sObjectIDs = "'" + string.Join("','", ObjectIDs.Select(EscapeSql)) + "'";
            aSql.Where = "(AND Object in ( " + sObjectIDs + ") Type='APIPortal_DBConnection' UseCase='URL')";
            return GetUsageInfoList(aCntx.GetDataSet(aSql));
        }

        /// <summary>
        /// Copies each row's reference and columns into a new info object, keeping dataset order. A
        /// null dataset gives an empty list rather than null. Every caller selects the seven
        /// columns read here.
        /// </summary>
        private static List<IntegrationConnectionUsageInfo> GetUsageInfoList(AlfaDataSet ds)
        {
            List<IntegrationConnectionUsageInfo> sUsageInfo = new List<IntegrationConnectionUsageInfo>();
            if (ds == null) return sUsageInfo;
            for (int i = 0; i < ds.Count; i++)
            {
                IntegrationConnectionUsageInfo usageInfo = new IntegrationConnectionUsageInfo();
                usageInfo.Reference = ds[i].Reference;
                usageInfo.Object = ds.GetReference(i, "Object");
                usageInfo.Connection = ds.GetReference(i, "Connection");
                usageInfo.ExternalID = ds.GetString(i, "ExternalID");
                usageInfo.Name = ds.GetString(i, "Name");
                usageInfo.UseCase = ds.GetString(i, "UseCase");
                usageInfo.Type = ds.GetString(i, "Type");
                usageInfo.IsMaster = ds.GetBool(i, "IsMasterRepositoryRecord");
                sUsageInfo.Add(usageInfo);
            }
            return sUsageInfo;
        }

        /// <summary>
        /// Same lookup as GetExistingUsageInfoUrl, but keyed on ExternalID and without the URL
        /// use-case condition.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingAPIs(IAlfaContext aCntx, List<string> ExternalIDs)
        {
            AlfaSql aSql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");
            string sExternalIDs = "'" + string.Join("','", ExternalIDs.Select(EscapeSql)) + "'";
            aSql.Where = "(AND ExternalID in ( " + sExternalIDs + ") Type='APIPortal_DBConnection')";
            return GetUsageInfoList(aCntx.GetDataSet(aSql));
        }

        /// <summary>
        /// Returns records for the given objects that already carry an ExternalID, of any Type, as
        /// an array. Only Name, Object, Connection and ExternalID are selected and filled.
        /// </summary>
        public static IntegrationConnectionUsageArray GetExistingAPIsByObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql aSql = new  AlfaSql( CLASS_USAGE, "Name,Object,Connection,ExternalID","");
            string sObjectIDs = "'" + string.Join("','", ObjectIDs.Select(EscapeSql)) + "'";
            aSql.Where = "(AND Object in (" + sObjectIDs + ") ExternalID IS NOT NULL)";
            AlfaDataSet ds = aCntx.GetDataSet(aSql);
            var usageInfoArray = new IntegrationConnectionUsageArray(ds.Count);
            for (int i = 0; i < ds.Count; i++)
            {
                IntegrationConnectionUsage usageInfo = new IntegrationConnectionUsage();
                usageInfo.Reference = ds[i].Reference;
                usageInfo.Object = ds.GetReference(i, "Object");
                usageInfo.Connection = ds.GetReference(i, "Connection");
                usageInfo.ExternalID = ds.GetString(i, "ExternalID");
                usageInfo.Name = ds.GetString(i, "Name");
                usageInfoArray.Add(usageInfo);
            }
            return usageInfoArray;
        }

        /// <summary>
        /// Counterpart of GetExistingAPIsByObject that returns records of the API Portal connection
        /// type whose ExternalID is still null.
        /// </summary>
        public static IntegrationConnectionUsageArray GetUnSyncAPIsByObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql aSql = new AlfaSql( CLASS_USAGE, "Name,Object,Connection,ExternalID", "");
            string sObjectIDs = "'" + string.Join("','", ObjectIDs.Select(EscapeSql)) + "'";
            aSql.Where = "(AND Object in (" + sObjectIDs + ") ExternalID IS NULL Type='APIPortal_DBConnection')";
            AlfaDataSet ds = aCntx.GetDataSet(aSql);
            var usageInfoArray = new IntegrationConnectionUsageArray(ds.Count);
            for (int i = 0; i < ds.Count; i++)
            {
                IntegrationConnectionUsage usageInfo = new IntegrationConnectionUsage();
                usageInfo.Reference = ds[i].Reference;
                usageInfo.Object = ds.GetReference(i, "Object");
                usageInfo.Connection = ds.GetReference(i, "Connection");
                usageInfo.ExternalID = ds.GetString(i, "ExternalID");
                usageInfo.Name = ds.GetString(i, "Name");
                usageInfoArray.Add(usageInfo);
            }
            return usageInfoArray;
        }

        /// <summary>
        /// Returns master-repository records that have an ExternalID and whose connection belongs
        /// to connClass. It throws AlfaSolutionException with a translated message when the class
        /// name is unknown.
        /// </summary>
        public static IntegrationConnectionUsageArray GetAllSyncICU(IAlfaContext aCntx, String connClass)
        {
            AlfaClass connAlfaClass = aCntx.FindClassByName(connClass);
            if (connAlfaClass == null)
                throw new AlfaSolutionException(string.Format(ITPlanSolution.SolTr.Translate("Class not found {0}") , connClass));
            AlfaSql aSql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID", "");
            // The class Id is taken from the model class found above, not from caller text.
            aSql.Where = $"(AND Connection TYPEOF '{connAlfaClass.Id}' IsMasterRepositoryRecord=1 ExternalID IS NOT NULL)";
            AlfaDataSet ds = aCntx.GetDataSet(aSql);
            var usageInfoArray = new IntegrationConnectionUsageArray(ds.Count);
            for (int i = 0; i < ds.Count; i++)
            {
                // Keeps only rows whose connection's ClassId equals this class's Id exactly, so
                // any row that the TYPEOF condition returns for another class id is dropped.
                if (ds.GetReference(i, "Connection").ClassId == connAlfaClass.Id)
                {
                    IntegrationConnectionUsage usageInfo = new IntegrationConnectionUsage();
                    usageInfo.Reference = ds[i].Reference;
                    usageInfo.Object = ds.GetReference(i, "Object");
                    usageInfo.Connection = ds.GetReference(i, "Connection");
                    // Records the requested class name on each result; the other array queries
                    // leave this field unset.
                    usageInfo.ConnectionClass = connClass;
                    usageInfo.ExternalID = ds.GetString(i, "ExternalID");
                    usageInfo.Name = ds.GetString(i, "Name");
                    usageInfoArray.Add(usageInfo);
                }
            }
            return usageInfoArray;
        }

        /// <summary>
        /// Returns API Portal records with use case URL and an ExternalID for one object. When
        /// dbConName is null, empty or whitespace, the Name condition is left out; otherwise only
        /// records with that Name are returned.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetICUByObject(IAlfaContext aCntx, string Object, string dbConName = null)
        {
            AlfaSql aSql = new AlfaSql( CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord", "");
            if (string.IsNullOrWhiteSpace(dbConName))
            {
                aSql.Where = "(AND Object='" + EscapeSql(Object) + "' Type='APIPortal_DBConnection' ExternalID IS NOT NULL  UseCase='URL')";
            }
            else
            {
                aSql.Where = $"(AND Object='{EscapeSql(Object)}' Name='{EscapeSql(dbConName)}' Type='APIPortal_DBConnection' ExternalID IS NOT NULL  UseCase='URL')";
            }
            return GetUsageInfoList(aCntx.GetDataSet(aSql));
        }
    }
}
