/*
 * Reads integration connection usage records of the gateway's database connection type and maps
 * each row to an ITPlanSolution usage object or an IntegrationConnectionUsageInfo item. Each
 * public query builds an AlfaSql over the usage class, always filtered on Type equal to
 * Constants.DBConnection. The ExternalID condition separates the two sets of records: usages whose
 * ExternalID is null have not been synchronized yet, and usages with an ExternalID have been.
 * Caller strings placed into the Where text pass through EscapeValue. GetExistingAPIs and
 * GetICUByObject share GetUsageInfoList for mapping rows, while the other two queries map their
 * rows inline.
 */
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briritor.Extensions.APIGatewayInterface.Common
{
    public class DBQuery
    {
        /// <summary>
        /// Class name that all four queries read from.
        /// </summary>
        public const string CLASS_USAGE = "IntegrationConnectionUsage";

        /// <summary>
        /// Get integration connection usages of the given objects that have no external ID yet
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="ObjectIDs"></param>
        /// <returns></returns>
        public static ITPlanSolution.IntegrationConnectionUsageArray GetUnSyncAPIsByObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql sqlIcu = new (CLASS_USAGE, "Name,Object,Connection,ExternalID");
            // Builds a quoted IN list. For example, ["A","B'C"] becomes 'A','B''C'. A null element
            // is escaped to null, which string.Join writes as nothing between its quotes.
            string ids = "'" + string.Join("','", ObjectIDs.Select(EscapeValue)) + "'";
            // The Where uses a leading AND operator over three conditions: the object is in the
            // list, ExternalID is null, and the type is the gateway connection type.
            sqlIcu.Where = "(AND Object in (" + ids + ") ExternalID IS NULL Type='" + Constants.DBConnection + "')";
            AlfaDataSet dsIcu = aCntx.GetDataSet(sqlIcu);
            ITPlanSolution.IntegrationConnectionUsageArray retData = new ITPlanSolution.IntegrationConnectionUsageArray(dsIcu.Count);
            for (int i = 0; i < dsIcu.Count; i++)
            {
                ITPlanSolution.IntegrationConnectionUsage usage = new ITPlanSolution.IntegrationConnectionUsage();
                usage.Reference = dsIcu[i].Reference;
                usage.Object = dsIcu.GetReference(i, "Object");
                usage.Connection = dsIcu.GetReference(i, "Connection");
                usage.ExternalID = dsIcu.GetString(i, "ExternalID");
                usage.Name = dsIcu.GetString(i, "Name");
                retData.Add(usage);
            }
            return retData;
        }


        /// <summary>
        /// Get integration connection usages with the given external IDs
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="ExternalIDs"></param>
        /// <returns></returns>
        public static List<IntegrationConnectionUsageInfo> GetExistingAPIs(IAlfaContext aCntx, List<string> ExternalIDs)
        {
            AlfaSql sqlIcu = new (CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord");
            string ids = "'" + string.Join("','", ExternalIDs.Select(EscapeValue)) + "'";
            // Selects the same column set as GetICUByObject so that GetUsageInfoList can map the
            // result of either query.
            sqlIcu.Where = "(AND ExternalID in ( " + ids + ") Type='" + Constants.DBConnection + "')";
            return GetUsageInfoList(aCntx.GetDataSet(sqlIcu));
        }

        /// <summary>
        /// Returns an empty list for a null data set. It reads UseCase, Type and
        /// IsMasterRepositoryRecord, so callers must select those columns in addition to the four
        /// base ones.
        /// </summary>
        private static List<IntegrationConnectionUsageInfo> GetUsageInfoList(AlfaDataSet ds)
        {
            List<IntegrationConnectionUsageInfo> retData = new List<IntegrationConnectionUsageInfo>();
            if (ds is null)
                return retData;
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
                retData.Add(usageInfo);
            }
            return retData;
        }

        /// <summary>
        /// Returns the synchronized master usages whose connection belongs to the named class. It
        /// throws AlfaSolutionException when no class has that name.
        /// </summary>
        public static ITPlanSolution.IntegrationConnectionUsageArray GetAllSyncICU(IAlfaContext aCntx, string connClass)
        {
            AlfaClass cl = aCntx.FindClassByName(connClass);
            if (cl == null)
                throw new QuanoLix.AlfaSolutionException(string.Format(ITPlanSolution.SolTr.Translate("Class {0} not found."), connClass));
            AlfaSql sqlIcu = new (CLASS_USAGE, "Name,Object,Connection,ExternalID");
            // Restricts the query to master records that already have an ExternalID and whose
            // connection matches the class through TYPEOF.
            sqlIcu.Where = $"(AND Connection TYPEOF '{cl.Id}' IsMasterRepositoryRecord=1 Type='{Constants.DBConnection}' ExternalID IS NOT NULL)"; 
            AlfaDataSet dsIcu = aCntx.GetDataSet(sqlIcu);
            ITPlanSolution.IntegrationConnectionUsageArray retData = new ITPlanSolution.IntegrationConnectionUsageArray(dsIcu.Count);
            for (int i = 0; i < dsIcu.Count; i++)
            {
                // Keeps only rows whose connection class id equals cl.Id exactly, so a row that
                // TYPEOF admits with a different class id is skipped. The array may therefore end
                // up with fewer items than dsIcu.Count.
                if (dsIcu.GetReference(i, "Connection").ClassId == cl.Id)
                {
                    ITPlanSolution.IntegrationConnectionUsage usage = new ITPlanSolution.IntegrationConnectionUsage();
                    usage.Reference = dsIcu[i].Reference;
                    usage.Object = dsIcu.GetReference(i, "Object");
                    usage.Connection = dsIcu.GetReference(i, "Connection");
                    // ConnectionClass is taken from the argument and is not read from the row.
                    usage.ConnectionClass = connClass;
                    usage.ExternalID = dsIcu.GetString(i, "ExternalID");
                    usage.Name = dsIcu.GetString(i, "Name");
                    retData.Add(usage);
                }
            }
            return retData;
        }

        /// <summary>
        /// Get synchronized integration connection usages of an object, optionally for one database connection
        /// </summary>
        /// <param name="aCntx"></param>
        /// <param name="objRef"></param>
        /// <param name="dbConName"></param>
        /// <returns></returns>
        public static List<IntegrationConnectionUsageInfo> GetICUByObject(IAlfaContext aCntx, string objRef, string dbConName = null)
        {
            AlfaSql sqlIcu = new (CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord");
            // A null, empty or whitespace dbConName drops the Name condition, so synchronized
            // usages for every connection name of the object are returned.
            if (string.IsNullOrWhiteSpace(dbConName))
            {
                sqlIcu.Where = $"(AND Object='" + EscapeValue(objRef) + "' Type='" + Constants.DBConnection + "' ExternalID IS NOT NULL)";
            }
            else
            {
                // With a name given, only usages whose Name equals dbConName are matched.
                sqlIcu.Where = $"(AND Object='{EscapeValue(objRef)}' Name='{EscapeValue(dbConName)}' Type='{Constants.DBConnection}' ExternalID IS NOT NULL)";
            }
            return GetUsageInfoList(aCntx.GetDataSet(sqlIcu));
        }

        /// <summary>
        /// Doubles single quotes so that a value cannot close the quoted literal in the Where text.
        /// For example, a'b becomes a''b. A null value returns null.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
