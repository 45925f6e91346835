/*
 * Loads rows of the APIGateway_DBConnection table into APIGatewayDBConnection objects. Rows can be
 * matched by their Connection column, by Name, by record reference, or all taken at once. Each
 * method builds a query, runs it through the context (some directly, most through ModelSource),
 * and copies the columns into new objects. List methods return an empty list when no rows come
 * back, and single methods return null. Names are embedded in query text after doubling each
 * single quote.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Briritor.Extensions.APIGatewayInterface.DBConnection
{
    public class APIGatewayDBConnection
    {
        /// <summary>
        /// ID, Staus and Description are never filled by these loaders. SharedDocumentTypes and
        /// SharedDocumentCategories are filled only by the string-list GetDBConnectionByRef.
        /// </summary>
        public string ID;
        public string REFSTR;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;
        public bool AutoServiceUpdate;
        public AlfaStrArray SharedDocumentTypes;
        public AlfaStrArray SharedDocumentCategories;

        /// <summary>
        /// Matches the Connection column against configuration names. For ["A","O'B"], listOfIds
        /// becomes 'A','O''B' and the filter becomes Connection in ('A','O''B'). A null entry joins
        /// as an empty string, giving ''. An empty list gives in (''). A null list throws from
        /// Select.
        /// </summary>
        public static IList<APIGatewayDBConnection> GetDBConnectionByConfigName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            IList<APIGatewayDBConnection> dbConnectionIds = new List<APIGatewayDBConnection>();
            // Only Name, Connection and AutoServiceUpdate are read, so the shared-document fields
            // stay null.
            AlfaSql alfaSql = new AlfaSql("APIGateway_DBConnection", "Name,Connection,AutoServiceUpdate", "");

            var listOfIds = "'" + string.Join("','", lsConfigConNames.Select(n => n?.Replace("'", "''"))) + "'";
            alfaSql.Where = "(AND Connection in (" + listOfIds + "))";

            // Runs on aCntx itself, not aCntx.ModelSource as the single-name overload does.
            AlfaDataSet apiGWDBConnDataset = aCntx.GetDataSet(alfaSql);

            if (!AlfaDataSet.IsNullOrEmpty(apiGWDBConnDataset))
            {
                for (int i = 0; i < apiGWDBConnDataset.Count; i++)
                {
                    APIGatewayDBConnection apiGWDBConn = new APIGatewayDBConnection();
                    // REFSTR comes from the row's record reference, not from a column.
                    apiGWDBConn.REFSTR = apiGWDBConnDataset[i].Reference.ToString();
                    apiGWDBConn.Name = apiGWDBConnDataset.GetString(i, "Name");
                    apiGWDBConn.Connection = apiGWDBConnDataset.GetString(i, "Connection");
                    apiGWDBConn.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");
                    dbConnectionIds.Add(apiGWDBConn);
                }
            }
            return dbConnectionIds;
        }

        /// <summary>
        /// Each matching row overwrites dbConnection, so when several rows share the Connection
        /// value the last one returned wins. Returns null when none match.
        /// </summary>
        public static APIGatewayDBConnection GetDBConnectionByConfigName(string configConName, IAlfaContext aCntx)
        {
            APIGatewayDBConnection dbConnection = null;
            AlfaSql alfaSql = new AlfaSql("APIGateway_DBConnection", "Name,Connection,AutoServiceUpdate", "");

            // A null name becomes an empty string in the concatenation, so the filter becomes
            // Connection =''.
            alfaSql.Where = "(AND Connection ='" + configConName?.Replace("'", "''") + "')";

            AlfaDataSet apiGWDBConnDataset = aCntx.ModelSource.GetDataSet(alfaSql);

            if (!AlfaDataSet.IsNullOrEmpty(apiGWDBConnDataset))
            {
                for (int i = 0; i < apiGWDBConnDataset.Count; i++)
                {
                    dbConnection = new APIGatewayDBConnection();
                    dbConnection.REFSTR = apiGWDBConnDataset[i].Reference.ToString();
                    dbConnection.Name = apiGWDBConnDataset.GetString(i, "Name");
                    dbConnection.Connection = apiGWDBConnDataset.GetString(i, "Connection");
                    dbConnection.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");

                }
            }
            return dbConnection;
        }

        /// <summary>
        /// Sends raw SQL with SELECT *, matching on NAME. For ["X","Y"] the text becomes NAME
        /// in('X','Y'). An empty list gives in('').
        /// </summary>
        public static IList<APIGatewayDBConnection> GetDBConnectionByName(List<string> dbConnectionNames, IAlfaContext aCntx)
        {
            IList<APIGatewayDBConnection> dbConnectionIds = new List<APIGatewayDBConnection>();

            var listOfNames = string.Join("','", dbConnectionNames.Select(n => n?.Replace("'", "''")));
            string strSql = "SELECT  * from APIGATEWAY_DBCONNECTION where NAME in('" + listOfNames + "')";
            AlfaDataSet dbConnectionIdsSet = aCntx.ModelSource.GetDataSetSql(strSql);

            if (!AlfaDataSet.IsNullOrEmpty(dbConnectionIdsSet))
            {
                for (int i = 0; i < dbConnectionIdsSet.Count; i++)
                {
                    APIGatewayDBConnection apiGWDBConn = new APIGatewayDBConnection();
                    // Unlike the AlfaSql-based loaders, REFSTR is read here as a column value.
                    apiGWDBConn.REFSTR = dbConnectionIdsSet.GetString(i, "REFSTR");
                    apiGWDBConn.Name = dbConnectionIdsSet.GetString(i, "Name");
                    apiGWDBConn.Connection = dbConnectionIdsSet.GetString(i, "Connection");
                    apiGWDBConn.AutoServiceUpdate = dbConnectionIdsSet.GetBool(i, "AutoServiceUpdate");
                    dbConnectionIds.Add(apiGWDBConn);
                }
            }
            return dbConnectionIds;
        }
        /// <summary>
        /// As in the list version, but the loop keeps only the last matching row. Returns null when
        /// nothing matches.
        /// </summary>
        public static APIGatewayDBConnection GetDBConnectionByName(string dbConnectionName, IAlfaContext aCntx)
        {
            APIGatewayDBConnection dbConnection = null;

            string strSql = "SELECT  * from APIGATEWAY_DBCONNECTION where NAME ='" + dbConnectionName?.Replace("'", "''") + "'";
            AlfaDataSet dbConnectionIdsSet = aCntx.ModelSource.GetDataSetSql(strSql);

            if (!AlfaDataSet.IsNullOrEmpty(dbConnectionIdsSet))
            {
                for (int i = 0; i < dbConnectionIdsSet.Count; i++)
                {
                    dbConnection = new APIGatewayDBConnection();
                    dbConnection.REFSTR = dbConnectionIdsSet.GetString(i, "REFSTR");
                    dbConnection.Name = dbConnectionIdsSet.GetString(i, "Name");
                    dbConnection.Connection = dbConnectionIdsSet.GetString(i, "Connection");
                    dbConnection.AutoServiceUpdate = dbConnectionIdsSet.GetBool(i, "AutoServiceUpdate");
                }
            }
            return dbConnection;
        }

        /// <summary>
        /// No Where clause is set, so every row of the table is loaded.
        /// </summary>
        public static IList<APIGatewayDBConnection> GetAllDBConnections(IAlfaContext aCntx)
        {
            IList<APIGatewayDBConnection> aDbConnections = new List<APIGatewayDBConnection>();
            AlfaSql alfaSql = new AlfaSql("APIGateway_DBConnection", "Name,Connection,AutoServiceUpdate", "");


            AlfaDataSet apiGWDBConnDataset = aCntx.ModelSource.GetDataSet(alfaSql);

            if (!AlfaDataSet.IsNullOrEmpty(apiGWDBConnDataset))
            {
                for (int i = 0; i < apiGWDBConnDataset.Count; i++)
                {
                    APIGatewayDBConnection apiGWDBConn = new APIGatewayDBConnection();
                    apiGWDBConn.REFSTR = apiGWDBConnDataset[i].Reference.ToString();
                    apiGWDBConn.Name = apiGWDBConnDataset.GetString(i, "Name");
                    apiGWDBConn.Connection = apiGWDBConnDataset.GetString(i, "Connection");
                    apiGWDBConn.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");
                    aDbConnections.Add(apiGWDBConn);
                }
            }
            return aDbConnections;
        }

        /// <summary>
        /// Turns each reference string into an AlfaReference and selects those records. This is the
        /// only loader that also reads SharedDocumentTypes and SharedDocumentCategories.
        /// </summary>
        public static IList<APIGatewayDBConnection> GetDBConnectionByRef(List<string> refSTRArray, IAlfaContext aCntx)
        {

            IList<APIGatewayDBConnection> aDbConnections = new List<APIGatewayDBConnection>();
            // A null or empty list returns an empty result before any query is built.
            if (refSTRArray == null || refSTRArray.Count == 0)
            {
                return aDbConnections;
            }
            AlfaRefArray aRefArray = new AlfaRefArray();
            foreach (var refStr in refSTRArray)
            {
                aRefArray.Add(new AlfaReference(refStr));
            }
            AlfaSelectSql alfaSql = new AlfaSelectSql("APIGateway_DBConnection", aRefArray, "Name,Connection,SharedDocumentCategories,SharedDocumentTypes,AutoServiceUpdate");

            AlfaDataSet apiGWDBConnDataset = aCntx.ModelSource.GetDataSet(alfaSql);

            if (!AlfaDataSet.IsNullOrEmpty(apiGWDBConnDataset))
            {
                for (int i = 0; i < apiGWDBConnDataset.Count; i++)
                {
                    APIGatewayDBConnection apiGWDBConn = new APIGatewayDBConnection();
                    apiGWDBConn.REFSTR = apiGWDBConnDataset[i].Reference.ToString();
                    apiGWDBConn.Name = apiGWDBConnDataset.GetString(i, "Name");
                    apiGWDBConn.Connection = apiGWDBConnDataset.GetString(i, "Connection");
                    apiGWDBConn.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");
                    apiGWDBConn.SharedDocumentTypes = apiGWDBConnDataset.GetStrArray(i, "SharedDocumentTypes");
                    apiGWDBConn.SharedDocumentCategories = apiGWDBConnDataset.GetStrArray(i, "SharedDocumentCategories");
                    apiGWDBConn.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");
                    aDbConnections.Add(apiGWDBConn);
                }
            }
            return aDbConnections;
        }

        /// <summary>
        /// Takes a ready-made AlfaRefArray with no null or empty guard. It reads only Name,
        /// Connection and AutoServiceUpdate, and it runs on aCntx rather than ModelSource.
        /// </summary>
        public static IList<APIGatewayDBConnection> GetDBConnectionByRef(AlfaRefArray refArray, IAlfaContext aCntx)
        {
            IList<APIGatewayDBConnection> aDbConnections = new List<APIGatewayDBConnection>();
            AlfaSelectSql alfaSql = new AlfaSelectSql("APIGateway_DBConnection", refArray, "Name,Connection,AutoServiceUpdate");

            AlfaDataSet apiGWDBConnDataset = aCntx.GetDataSet(alfaSql);

            if (!AlfaDataSet.IsNullOrEmpty(apiGWDBConnDataset))
            {
                for (int i = 0; i < apiGWDBConnDataset.Count; i++)
                {
                    APIGatewayDBConnection apiGWDBConn = new APIGatewayDBConnection();
                    apiGWDBConn.REFSTR = apiGWDBConnDataset[i].Reference.ToString();
                    apiGWDBConn.Name = apiGWDBConnDataset.GetString(i, "Name");
                    apiGWDBConn.Connection = apiGWDBConnDataset.GetString(i, "Connection");
                    apiGWDBConn.AutoServiceUpdate = apiGWDBConnDataset.GetBool(i, "AutoServiceUpdate");
                    aDbConnections.Add(apiGWDBConn);
                }
            }
            return aDbConnections;
        }
    }
}
