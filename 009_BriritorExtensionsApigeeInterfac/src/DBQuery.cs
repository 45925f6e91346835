/*
 * Reads Apigee-related records through AlfaSql queries and maps each row into a plain object.
 * Dimensions and metrics come from the ApigeeDimensions and ApigeeMetrics tables. Database
 * connections come from Apigee_DBConnection, either all of them or filtered by connection name or
 * by reference. GetApigeeRevisionInfo builds a single-revision APIProxy description from a service
 * instance and the connection's proxy name template. Every method is static and keeps no state
 * between calls.
 */
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuanoLix;
using PrideRen;

namespace Briritor.Extensions.ApigeeInterface
{
    /// <summary>
    /// Each list-returning method opens its own data set and returns a new list, which is empty
    /// when no rows come back.
    /// </summary>
    public class DBQuery
    {

        public static List<ApigeeDimension> GetDimensions(IAlfaContext aCntx)
        {
            AlfaClass classInfo = aCntx.FindClassByName("ApigeeDimensions");
            // The empty where clause reads every dimension row.
            AlfaSql sql = new AlfaSql("ApigeeDimensions", "Name,DisplayName,Description", "");
            AlfaDataSet Ds = aCntx.GetDataSet(sql);
            List<ApigeeDimension> lsDimensions = new List<ApigeeDimension>();
            for (int i = 0; i < Ds.Count; i++)
            {
                ApigeeDimension AD = new ApigeeDimension();
                AD.Name = Ds.GetString(i, "Name");
                AD.DisplayName = Ds.GetString(i, "DisplayName");
                AD.Description = Ds.GetString(i, "Description");
                lsDimensions.Add(AD);
            }
            return lsDimensions;
        }

        public static List<ApigeeMetric> GetMetrics(IAlfaContext aCntx)
        {
            AlfaClass classInfo = aCntx.FindClassByName("ApigeeDimensions");
            AlfaSql sql = new AlfaSql("ApigeeMetrics", "Name,DisplayName,Description,Functions", "");
            AlfaDataSet Ds = aCntx.GetDataSet(sql);
            List<ApigeeMetric> lsMetrics = new List<ApigeeMetric>();
            for (int i = 0; i < Ds.Count; i++)
            {
                ApigeeMetric AD = new ApigeeMetric();
                AD.Name = Ds.GetString(i, "Name");
                AD.DisplayName = Ds.GetString(i, "DisplayName");
                AD.Description = Ds.GetString(i, "Description");
                // Functions is a multi-valued field, read as a string array.
                AD.Functions = Ds.GetStrArray(i, "Functions");
                lsMetrics.Add(AD);
            }
            return lsMetrics;
        }

        public static List<ApigeeMetric> GetFunction(IAlfaContext aCntx, string metricName)
        {
            AlfaClass classInfo = aCntx.FindClassByName("ApigeeDimensions");
            AlfaSql sql = new AlfaSql("ApigeeMetrics", "Name,DisplayName,Description,Functions", "");
            // Single quotes are doubled so the name stays one literal, e.g. a'b becomes 'a''b'; a
            // null name matches only an empty Name.
            sql.Where = "Name='" + (metricName ?? string.Empty).Replace("'", "''") + "'";
            AlfaDataSet Ds = aCntx.GetDataSet(sql);
            List<ApigeeMetric> lsMetrics = new List<ApigeeMetric>();
            for (int i = 0; i < Ds.Count; i++)
            {
                ApigeeMetric AD = new ApigeeMetric();
                AD.Name = Ds.GetString(i, "Name");
                AD.DisplayName = Ds.GetString(i, "DisplayName");
                AD.Description = Ds.GetString(i, "Description");
                AD.Functions = Ds.GetStrArray(i, "Functions");
                lsMetrics.Add(AD);
            }
            return lsMetrics;
        }

        public static IList<ApigeeDBConnection> GetAllDBConnections(IAlfaContext aCntx)
        {
            // Reads only the name and connection; organization, environments and template stay
            // unset on these objects.
            AlfaSql sql = new AlfaSql("Apigee_DBConnection", "Name,Connection", "");
            IList<ApigeeDBConnection> dbConnections = new List<ApigeeDBConnection>();
            AlfaDataSet Ds = aCntx.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(Ds))
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    ApigeeDBConnection connObj = new ApigeeDBConnection();
                    // REFSTR holds the row's reference as text, the form that the string overload
                    // of GetDBConnectionByRef accepts.
                    connObj.REFSTR = Ds[i].Reference.ToString();
                    connObj.Name = Ds.GetString(i, "Name", false);
                    connObj.Connection = Ds.GetString(i, "Connection", false);
                    dbConnections.Add(connObj);
                }
            }
            return dbConnections;
        }

        public static IList<ApigeeDBConnection> GetDBConnectionByConfigName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            string columns = "Name,Connection,Organization,DeployedEnvironments,ConsiderRevision,ProxyNameTemplate";
            // Builds a quoted IN list with doubled quotes, e.g. [A, B'C] gives 'A','B''C'; an
            // empty list yields '' and matches only a blank Connection.
            string str = "'" + string.Join("','", lsConfigConNames.Select(n => (n ?? string.Empty).Replace("'", "''"))) + "'";

            AlfaSql sql = new AlfaSql("Apigee_DBConnection",columns,"");
            sql.Where = "(AND Connection in (" + str + "))";
            AlfaDataSet Ds = aCntx.GetDataSet(sql);
            IList<ApigeeDBConnection> dbConnections = new List<ApigeeDBConnection>();
            if (!AlfaDataSet.IsNullOrEmpty(Ds))
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    ApigeeDBConnection connObj = new ApigeeDBConnection();
                    connObj.REFSTR = Ds[i].Reference.ToString();
                    connObj.Name = Ds.GetString(i, "Name", false);
                    connObj.Connection = Ds.GetString(i, "Connection", false);
                    connObj.ProxyNameTemplate = Ds.GetString(i, "ProxyNameTemplate");
                    connObj.Organization = Ds.GetString(i, "Organization");
                    // DeployedEnvironments is multi-valued and copied into a list;
                    // ConsiderRevision is read as a boolean.
                    connObj.DeployedEnvironments = Ds.GetStrArray(i, "DeployedEnvironments").ToList();
                    connObj.ConsiderRevision =Ds.GetBool(i,"ConsiderRevision");
                    dbConnections.Add(connObj);
                }
            }
            return dbConnections;
        }

        public static IList<ApigeeDBConnection> GetDBConnectionByRef(List<string> refStrArray, IAlfaContext aCntx)
        {
            IList<ApigeeDBConnection> dbConnections = new List<ApigeeDBConnection>();
            // A null or empty reference list returns the empty result without querying.
            if (refStrArray == null || refStrArray.Count == 0)
            {
                return dbConnections;
            }
            AlfaRefArray dbConRefs = new AlfaRefArray();
            foreach (string refStr in refStrArray)
            {
                dbConRefs.Add(new AlfaReference(refStr));
            }
            AlfaSelectSql sql = new AlfaSelectSql("Apigee_DBConnection", dbConRefs, "Name,Connection");
            // Reads through ModelSource instead of the context's own GetDataSet used by the
            // name-based queries.
            AlfaDataSet Ds = aCntx.ModelSource.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(Ds))
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    ApigeeDBConnection connObj = new ApigeeDBConnection();
                    connObj.REFSTR = Ds[i].Reference.ToString();
                    connObj.Name = Ds.GetString(i, "Name", false);
                    connObj.Connection = Ds.GetString(i, "Connection", false);
                    dbConnections.Add(connObj);
                }
            }
            return dbConnections;
        }

        public static IList<ApigeeDBConnection> GetDBConnectionByRef(AlfaRefArray dbConRefs, IAlfaContext aCntx)
        {
            IList<ApigeeDBConnection> dbConnections = new List<ApigeeDBConnection>();
            // Unlike the string overload, this one queries even when the array is empty.
            AlfaSelectSql sql = new AlfaSelectSql("Apigee_DBConnection", dbConRefs, "Name,Connection");
            AlfaDataSet Ds = aCntx.ModelSource.GetDataSet(sql);
            if (!AlfaDataSet.IsNullOrEmpty(Ds))
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    ApigeeDBConnection connObj = new ApigeeDBConnection();
                    connObj.REFSTR = Ds[i].Reference.ToString();
                    connObj.Name = Ds.GetString(i, "Name", false);
                    connObj.Connection = Ds.GetString(i, "Connection", false);
                    dbConnections.Add(connObj);
                }
            }
            return dbConnections;
        }

        /// <summary>
        /// Builds an APIProxy for a service instance. The name follows the connection's proxy name
        /// template, while the endpoint, the proxy and the revision are fixed to default, default
        /// and 1.
        /// </summary>
        public static APIProxy GetApigeeRevisionInfo(ApigeeContext apigeeContext, AlfaReference serRef)
        {
            AlfaInstance serInstance = apigeeContext.aCntx.GetInstance(serRef);            
            APIProxy lsProx = new APIProxy();
            string lsname = "";
            string lsttpt = apigeeContext.apigeeCon.IntegrationConnection.ProxyNameTemplate;
            //{Name}_{Version} = "AccountStatement_2.0"

            List<string> lsprop = Utility.GetProperties(lsttpt);
            // When the template has no placeholders, the name falls back to Name_Version; a
            // missing Version leaves a trailing underscore, e.g. "Orders_".
            if (lsprop == null || lsprop.Count == 0) 
            {
               lsname = serInstance.GetStrValue("Name").ToString()+"_"+serInstance.GetValue("Version")?.ToString();  // default combination Name_Version
            }
            else
            {
                foreach(string lsstr in lsprop)
                {
                    string lsvalue = serInstance.GetValue(lsstr)?.ToString(); 
                    // Placeholders whose property value is null stay in the name as written, so
                    // for example {Version} remains literal.
                    if (lsvalue != null) { lsttpt = lsttpt.Replace("{" + lsstr + "}", lsvalue);}
                }
                lsname = lsttpt;
            }            
            lsProx.Name = lsname;
            lsProx.Description= serInstance.GetValue("Description")?.ToString();
            lsProx.ProxyEndpoints.Add("default");
            lsProx.proxies.Add("default");
            lsProx.Revision = "1";
            return lsProx;
        }

    }
}
