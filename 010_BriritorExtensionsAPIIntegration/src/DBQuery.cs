/*
 * Reads GAI_DBConnection records into GAIDBConnection objects, either from one model instance by
 * reference or by querying the table by name. The name lookup builds an AlfaSql query, runs it
 * through the context's model source, and maps each returned row with a shared private helper. A
 * separate method returns the raw dataset of names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.APIIntegration
{
    public class DBQuery
    {
        /// <summary>
        /// Fills every field from the instance's typed attribute values. Only the bundle set
        /// reference is read through ?., so a null reference value yields null there instead of an
        /// exception.
        /// </summary>
        public static GAIDBConnection GetDBConnection(IAlfaContext aCntx, AlfaReference dbRef)
        {
            var instance = aCntx.GetInstance(dbRef);
            GAIDBConnection connection = new GAIDBConnection()
            {
                Reference = instance.Reference,
                REFSTR = instance.Reference.ToString(),
                Name = instance.GetStrValue("Name").Datum,
                Connection = instance.GetStrValue("Connection").Datum,
                OAuth2RefreshToken = instance.GetTextValue("OAuth2RefreshToken").Datum,
                OAuth2Token = instance.GetTextValue("OAuth2Token").Datum,
                Expires_In = instance.GetIntValue("Expires_In").Datum,
                LastTokenUpdate = instance.GetDateTimeValue("LastTokenUpdate").Datum,
                OASResourceBundleSet = instance.GetRefValue("OASResourceBundleSet")?.Datum,
                OASResourceBundleItem = instance.GetStrValue("OASResourceBundleItem").Datum,
            };
            return connection;
        }

        public static AlfaDataSet GetDBConnectionDataSet(IAlfaContext aCntx)
        {
            // Selects only the Name column of GAI_DBConnection, with no filter.
            AlfaSql sql = new AlfaSql("GAI_DBConnection", "Name");
            var ds = aCntx.ModelSource.GetDataSet(sql);
            return ds;
        }

        public static GAIDBConnection GetDBConnection(IAlfaContext aCntx, String dbConnName)
        {
            AlfaSql sql = new AlfaSql("GAI_DBConnection", "Name,Connection,OAuth2RefreshToken,OAuth2Token,Expires_In,LastTokenUpdate");
            // Single quotes are doubled so the name stays one SQL literal; for example, a'b
            // becomes 'a''b'. A null name gives Name=''.
            sql.Where = "(AND Name='" + dbConnName?.Replace("'", "''") + "')";
            var connections = GetDBConnectionObject(aCntx.ModelSource.GetDataSet(sql));
            if (connections == null)
            {
                return null;
            }
            // Returns the first matching row, or null when no row matches.
            return connections.FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty list, not null, for a null or empty dataset. Unlike the reference
        /// overload, it leaves the bundle set and bundle item fields unset.
        /// </summary>
        private static List<GAIDBConnection> GetDBConnectionObject(AlfaDataSet ds)
        {
            var connections = new List<GAIDBConnection>();
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    var connection = new GAIDBConnection
                    {
                        Reference = ds[i].Reference,
                        REFSTR = ds[i].Reference.ToString(),
                        Name = ds.GetString(i, "Name", false),
                        Connection = ds.GetString(i, "Connection", false),
                        OAuth2RefreshToken = ds.GetString(i, "OAuth2RefreshToken"),
                        OAuth2Token = ds.GetString(i, "OAuth2Token"),
                        Expires_In = ds.GetInt(i, "Expires_In"),
                        LastTokenUpdate = ds.GetDate(i, "LastTokenUpdate"),
                    };
                    connections.Add(connection);
                }
            }
            return connections;
        }
    }
}
