/*
 * Loads records of the AzureDevOps_DBConnection class from the model source and turns them into
 * ADODBConnection objects. The list and by-name lookups build an AlfaSql query over the same seven
 * columns and hand the resulting data set to GetDBConnectionObject, which maps it row by row. The
 * by-reference lookup reads a single instance directly instead. GetADOReports asks
 * MMUseCaseManager for the report categories of the ADOIntegration use case and builds a report
 * data set from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Newtonsoft.Json.Linq;


namespace Briritor.Extensions.AzureDevOpsInterface
{
    public class DBQuery
    {
        public static AlfaDataSet GetADOReports(IAlfaContext aCntx)
        {
            // Only categories scoped to reports under the ADOIntegration use case decide which
            // reports appear in the returned set.
            AlfaStrArray reportCategoryStrArray = AlfaCore.MMUseCaseManager.GetCategories(aCntx.ModelSource, AlfaCore.MMUseCaseManager.UseCases.ADOIntegration, AlfaCore.MMUseCaseManager.Scopes.Report);
            return Helpers.AlfaDataSetExtensions.GetReportDataSet(aCntx, reportCategoryStrArray);
        }

        public static List<ADODBConnection> GetDBConnections(IAlfaContext aCntx)
        {
            // The empty where clause selects every connection record.
            AlfaCore.AlfaSql sqlADOStart = new AlfaCore.AlfaSql("AzureDevOps_DBConnection",
             "Name,Connection,Organization,OAuth2RefreshToken,OAuth2Token,Expires_In,LastTokenUpdate", "");

            return GetDBConnectionObject(aCntx.ModelSource.GetDataSet(sqlADOStart));
        }

        public static ADODBConnection GetDBConnection(IAlfaContext aCntx, AlfaReference dbRef)
        {
            // Fetches the one instance by reference instead of running a query, so its property
            // names must match the columns the queries in this class read.
            AlfaInstance instance = aCntx.GetInstance(dbRef);

            return new ADODBConnection
            {
                Reference = instance.Reference,
                REFSTR = instance.Reference.ToString(),
                Name = instance.GetStrValue("Name").Datum,
                Connection = instance.GetStrValue("Connection").Datum,
                Organization = instance.GetStrValue("Organization").Datum,
                OAuth2RefreshToken = instance.GetStrValue("OAuth2RefreshToken").Datum,
                OAuth2Token = instance.GetStrValue("OAuth2Token").Datum,
                Expires_In = instance.GetIntValue("Expires_In").Datum,
                LastTokenUpdate = instance.GetDateTimeValue("LastTokenUpdate").Datum,
            };
        }

        public static ADODBConnection GetDBConnection(IAlfaContext aCntx, string dbConnName)
        {
            AlfaCore.AlfaSql sqlADOStart = new AlfaCore.AlfaSql("AzureDevOps_DBConnection",
             "Name,Connection,Organization,OAuth2RefreshToken,OAuth2Token,Expires_In,LastTokenUpdate", "");
            // Single quotes in the name are doubled so they stay inside the literal, for example
            // O'Neil becomes Name='O''Neil'. A null name is treated as the empty string.
            sqlADOStart.Where = "(AND Name='" + (dbConnName ?? string.Empty).Replace("'", "''") + "')";
            List<ADODBConnection> dbObj = GetDBConnectionObject(aCntx.ModelSource.GetDataSet(sqlADOStart));
            if (dbObj == null)
            {
                return null;
            }
            // Returns the first record whose name matches, or null when none does.
            return dbObj.FirstOrDefault();
        }

        public static AlfaDataSet GetDBConnectionDataSet(IAlfaContext aCntx)
        {
            AlfaCore.AlfaSql sqlADOStart = new AlfaCore.AlfaSql("AzureDevOps_DBConnection",
             "Name", "");

            // Returns names only, without tokens or any other connection fields.
            return aCntx.ModelSource.GetDataSet(sqlADOStart);
        }

        private static List<ADODBConnection> GetDBConnectionObject(AlfaDataSet ds)
        {
            List<ADODBConnection> dbConnection = new List<ADODBConnection>();
            // A null or empty data set yields an empty list rather than null.
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    ADODBConnection dBCon = new ADODBConnection();

                    dBCon.Reference = ds[i].Reference;
                    dBCon.REFSTR = ds[i].Reference.ToString();
                    dBCon.Name = ds.GetString(i, "Name", false);
                    dBCon.Connection = ds.GetString(i, "Connection", false);
                    dBCon.Organization = ds.GetString(i, "Organization");
                    dBCon.OAuth2RefreshToken = ds.GetString(i, "OAuth2RefreshToken");
                    dBCon.OAuth2Token = ds.GetString(i, "OAuth2Token");
                    dBCon.Expires_In = ds.GetInt(i, "Expires_In");
                    dBCon.LastTokenUpdate = ds.GetDate(i, "LastTokenUpdate");

                    dbConnection.Add(dBCon);
                }
            }
            return dbConnection;
        }
    }
}
