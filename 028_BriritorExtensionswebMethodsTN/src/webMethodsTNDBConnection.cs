/*
 * Reads rows of the WEBMETHODSTN_DBCONNECTION table into webMethodsTNDBConnection objects, and
 * fills a presentation data set for a configuration class. Each static lookup builds a SQL string,
 * runs it through the context's ModelSource and copies only REFSTR, Name and Connection from every
 * row. List lookups return an empty list when nothing matches, and single lookups return null.
 * Every value passed in by a caller goes through EscapeSql before it is placed between quotes.
 * DBConnectionDataSet is a separate handler: it resolves the class behind the presented object,
 * sets the Create button to that class and fills the data set from a shared helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace Briritor.Extensions.webMethodsTN
{
    #region Public Methods
    /// <summary>
    /// Plain row holder. The lookups below fill only REFSTR, Name and Connection, so ID, Staus and
    /// Description stay null on every object they return.
    /// </summary>
    public class webMethodsTNDBConnection
    {
        #region Fields

        public string ID;
        public string REFSTR;
        public string Name;
        public string Connection;
        public string Staus;
        public string Description;

        #endregion Fields

        #region TN

        #region GetDBConnectionsByConConfigName
        /// <summary>
        /// Returns rows whose CONNECTION column equals any of the given names, one object per
        /// returned row, in the order the data set holds them.
        /// </summary>
        public static IList<webMethodsTNDBConnection> GetDBConnectionByConfigName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            IList<webMethodsTNDBConnection> lsDBJMSConnTNs = new List<webMethodsTNDBConnection>();
            // Each name is escaped and then joined, so the inputs a and b'c produce the clause
            // IN('a','b''c').
            var conName = string.Join("','", lsConfigConNames.Select(EscapeSql));
            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION where CONNECTION in('" + conName + "')";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    webMethodsTNDBConnection dbJMs = new webMethodsTNDBConnection();
                    dbJMs.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMs.Name = ds.GetString(i, "Name");
                    dbJMs.Connection = ds.GetString(i, "Connection");

                    lsDBJMSConnTNs.Add(dbJMs);
                }
            }
            return lsDBJMSConnTNs;
        }
        /// <summary>
        /// Single-name overload of the CONNECTION lookup. It returns null when no row matches.
        /// </summary>
        public static webMethodsTNDBConnection GetDBConnectionByConfigName(string configConName, IAlfaContext aCntx)
        {
            webMethodsTNDBConnection dbJMs = null;

            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION where CONNECTION ='" + EscapeSql(configConName) + "'";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                // Each pass replaces dbJMs, so when several rows share the same connection name,
                // the last row in the data set is the one returned.
                for (int i = 0; i < ds.Count; i++)
                {
                    dbJMs = new webMethodsTNDBConnection();
                    dbJMs.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMs.Name = ds.GetString(i, "Name");
                    dbJMs.Connection = ds.GetString(i, "Connection");
                }
            }
            return dbJMs;
        }
        #endregion GetDBConnectionsByConConfigName

        #region GetDBConnectionsByName

        /// <summary>
        /// Works like the CONNECTION list lookup, but filters on the NAME column.
        /// </summary>
        public static IList<webMethodsTNDBConnection> GetDBConnectionByName(List<string> lsConfigConNames, IAlfaContext aCntx)
        {
            IList<webMethodsTNDBConnection> lsDBJMSConnTNs = new List<webMethodsTNDBConnection>();
            var conName = string.Join("','", lsConfigConNames.Select(EscapeSql));
            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION where NAME in('" + conName + "')";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    webMethodsTNDBConnection dbJMS = new webMethodsTNDBConnection();
                    dbJMS.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMS.Name = ds.GetString(i, "Name");
                    dbJMS.Connection = ds.GetString(i, "Connection");

                    lsDBJMSConnTNs.Add(dbJMS);
                }
            }
            return lsDBJMSConnTNs;
        }

        /// <summary>
        /// Returns null when nothing matches. As in the CONNECTION overload, the last of several
        /// matching rows is the one returned.
        /// </summary>
        public static webMethodsTNDBConnection GetDBConnectionByName(string dbConnectionName, IAlfaContext aCntx)
        {
            webMethodsTNDBConnection dbJMS = null;

            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION where NAME ='" + EscapeSql(dbConnectionName) + "'";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    dbJMS = new webMethodsTNDBConnection();
                    dbJMS.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMS.Name = ds.GetString(i, "Name");
                    dbJMS.Connection = ds.GetString(i, "Connection");
                }
            }
            return dbJMS;
        }

        #endregion GetDBConnectionsByName

        #region GetDBConnections
        /// <summary>
        /// Loads the whole table with no filter. A null or empty data set gives an empty list.
        /// </summary>
        public static IList<webMethodsTNDBConnection> GetAllDBConnections(IAlfaContext aCntx)
        {

            List<webMethodsTNDBConnection> lsDBJMSConnTNs = new List<webMethodsTNDBConnection>();

            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    webMethodsTNDBConnection dbJMs = new webMethodsTNDBConnection();
                    dbJMs.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMs.Name = ds.GetString(i, "Name");
                    dbJMs.Connection = ds.GetString(i, "Connection");

                    lsDBJMSConnTNs.Add(dbJMs);
                }
            }
            return lsDBJMSConnTNs;
        }
        #endregion GetDBConnections

        #region GetDBConnectionsByRefStr
        /// <summary>
        /// Filters by REFSTR, using the same escape-and-join IN clause as the name lookups.
        /// </summary>
        public static IList<webMethodsTNDBConnection> GetDBConnectionByRef(List<string> refSTRArray, IAlfaContext aCntx)
        {
            IList<webMethodsTNDBConnection> lsDBJMSConnTNs = new List<webMethodsTNDBConnection>();
            var conName = string.Join("','", refSTRArray.Select(EscapeSql));
            string sqlString = "SELECT  * from WEBMETHODSTN_DBCONNECTION where REFSTR in('" + conName + "')";
            AlfaDataSet ds = aCntx.ModelSource.GetDataSetSql(sqlString);

            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                for (int i = 0; i < ds.Count; i++)
                {
                    webMethodsTNDBConnection dbJMs = new webMethodsTNDBConnection();
                    dbJMs.REFSTR = ds.GetString(i, "REFSTR");
                    dbJMs.Name = ds.GetString(i, "Name");
                    dbJMs.Connection = ds.GetString(i, "Connection");

                    lsDBJMSConnTNs.Add(dbJMs);
                }
            }
            return lsDBJMSConnTNs;
        }

        #endregion GetDBConnectionsByRefStr

        /// <summary>
        /// Doubles each single quote, so x'y becomes x''y and stays inside its quoted SQL literal.
        /// A null value stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        #endregion TN
    }
    /// <summary>
    /// Presentation handler that lists the configuration instances of the class the presented
    /// object refers to.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DBConnectionDataSet : AlfaExecutable
    {

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // If no class matches, there is nothing to list, so the method returns and leaves
                // the data set unchanged.
                AlfaClass aClass = Cntx.FindClassById(anObject.BaseReference.ClassId);
                if (aClass == null) return;

                AlfaButton aButton = anObject.FindButtonByName("Create");
                if (aButton != null)
                {
                    // Gives the Create button the resolved class name, which is the same name used
                    // to build the data set below.
                    aButton.ClassName = aClass.Name;
                }
                AlfaDataSet aDataSet = Briritor.Extensions.Helpers.AlfaUtils.GetIntegrationConfigDisplaySet(aClass.Name, Cntx, false);
                anObject.DataSet = aDataSet;
            }
            catch (Exception e)
            {
                // Failures are recorded on the presented object's error state instead of being
                // passed up to the caller.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {

        }
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

    }
    #endregion

}
