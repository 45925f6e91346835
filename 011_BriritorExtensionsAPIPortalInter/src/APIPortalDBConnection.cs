/*
 * Reads rows of the APIPortal_DBConnection table into plain connection objects, looked up by the
 * Connection column, by the Name column, by a list of references, or all at once. Lookups that
 * take or return lists give an empty list when nothing matches, while single-value lookups give
 * null. Some queries are built as AlfaSql or AlfaSelectSql objects and take REFSTR from the row
 * reference; the others are raw SQL text whose values first pass through EscapeSqlValue and read
 * REFSTR as a column. Each method fills only the fields it reads, so callers cannot rely on every
 * field being set.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.APIPortalInterface
{
    public class APIPortalDBConnection
    {
        public string ID;
        public string REFSTR;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;
        /// <summary>
        /// Only GetDBConnectionByRef fills the two shared-document arrays; the other lookups leave
        /// them null.
        /// </summary>
        public AlfaStrArray SharedDocumentTypes;
        public AlfaStrArray SharedDocumentCategories;
        public bool AutoServiceUpdate;

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b; null is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static IList<APIPortalDBConnection> GetDBConnectionByConfigName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            IList<APIPortalDBConnection> lsConnections = new List<APIPortalDBConnection>();
            AlfaSql sql = new AlfaSql("APIPortal_DBConnection", "Name,Connection,AutoServiceUpdate", "");
            // Escapes each name, quotes it and joins the names with commas, so A and B'C give
            // 'A','B''C'; an empty list still yields one empty literal ''.
            string strDBConn = "'" + string.Join("','", lsConfigConNames.Select(EscapeSqlValue)) + "'";
            sql.Where = "(AND Connection in (" + strDBConn + "))";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    APIPortalDBConnection objDBConn = new APIPortalDBConnection();
                    // The query selects only Name, Connection and AutoServiceUpdate, so the
                    // reference string comes from the row's reference rather than from a REFSTR
                    // column.
                    objDBConn.REFSTR = ds[i].Reference.ToString();
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.Connection = ds.GetString(i, "Connection");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                    lsConnections.Add(objDBConn);
                }
            }
            return lsConnections;
        }

        public static APIPortalDBConnection GetDBConnectionByConfigName(string configConName, IAlfaContext aCntx)
        {
            APIPortalDBConnection objDBConn = null;
            // SELECT * brings back the REFSTR column, which is read directly below.
            string strSQL = "SELECT  * from APIPORTAL_DBCONNECTION where CONNECTION ='" + EscapeSqlValue(configConName) + "'";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSQL);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                // Each matching row builds a new object that replaces the previous one, so with
                // several rows the last row returned is kept; with none the result stays null.
                for (int i = 0; i < ds.Count; i++)
                {
                    objDBConn = new APIPortalDBConnection();
                    objDBConn.REFSTR = ds.GetString(i, "REFSTR");
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                }
            }
            return objDBConn;
        }
        public static IList<APIPortalDBConnection> GetDBConnectionByName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            IList<APIPortalDBConnection> lsConnections = new List<APIPortalDBConnection>();
            // Only the inner separators are added here and the outer quotes sit in the SQL text,
            // so names A and B give NAME in('A','B').
            string strDBConn = string.Join("','", lsConfigConNames.Select(EscapeSqlValue));
            string strSQL = "SELECT  * from APIPORTAL_DBCONNECTION where NAME in('" + strDBConn + "')";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSQL);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    APIPortalDBConnection objDBConn = new APIPortalDBConnection();
                    objDBConn.REFSTR = ds.GetString(i, "REFSTR");
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.Connection = ds.GetString(i, "Connection");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                    lsConnections.Add(objDBConn);
                }
            }
            return lsConnections;
        }

        public static APIPortalDBConnection GetDBConnectionByName(string dbConnectionName, IAlfaContext aCntx)
        {
            APIPortalDBConnection objDBConn = null;
            string strSQL = "SELECT  * from APIPORTAL_DBCONNECTION where NAME ='" + EscapeSqlValue(dbConnectionName) + "'";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(strSQL);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                // As in the Connection lookup, the last matching row wins when several rows share
                // the same name.
                for (int i = 0; i < ds.Count; i++)
                {
                    objDBConn = new APIPortalDBConnection();
                    objDBConn.REFSTR = ds.GetString(i, "REFSTR");
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.Connection = ds.GetString(i, "Connection");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                }
            }
            return objDBConn;
        }

        public static IList<APIPortalDBConnection> GetAllDBConnections(IAlfaContext aCntx)
        {
            IList<APIPortalDBConnection> lsConnections = new List<APIPortalDBConnection>();
            AlfaSql sql = new AlfaSql("APIPortal_DBConnection", "Name,Connection,AutoServiceUpdate", "");
            // With no Where clause this reads every row of the table through the model source.
            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    APIPortalDBConnection objDBConn = new APIPortalDBConnection();
                    objDBConn.REFSTR = ds[i].Reference.ToString();
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.Connection = ds.GetString(i, "Connection");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                    lsConnections.Add(objDBConn);
                }
            }
            return lsConnections;
        }

        public static IList<APIPortalDBConnection> GetDBConnectionByRef(AlfaRefArray dbConRefs, IAlfaContext aCntx)
        {
            IList<APIPortalDBConnection> lsConnections = new List<APIPortalDBConnection>();
            // Requests the rows for the given references with the listed columns, including the
            // two shared-document arrays that no other lookup here reads.
            AlfaSelectSql selectSQl = new AlfaSelectSql("APIPortal_DBConnection", dbConRefs, "Name,Connection,SharedDocumentCategories,SharedDocumentTypes,AutoServiceUpdate");
            AlfaDataSet ds = aCntx.ModelSource.GetDataSet(selectSQl);
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    APIPortalDBConnection objDBConn = new APIPortalDBConnection();
                    objDBConn.REFSTR = ds[i].Reference.ToString();
                    objDBConn.Name = ds.GetString(i, "Name");
                    objDBConn.Connection = ds.GetString(i, "Connection");
                    objDBConn.SharedDocumentCategories = ds.GetStrArray(i, "SharedDocumentCategories");
                    objDBConn.SharedDocumentTypes = ds.GetStrArray(i, "SharedDocumentTypes");
                    objDBConn.AutoServiceUpdate = ds.GetBool(i, "AutoServiceUpdate");
                    lsConnections.Add(objDBConn);
                }
            }
            return lsConnections;
        }

    }
}
