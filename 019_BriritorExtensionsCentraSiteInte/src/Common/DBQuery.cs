/*
 * Builds filter expressions over the IntegrationConnectionUsage class, runs each through the
 * context's GetDataSet, and copies every returned row into IntegrationConnectionUsage or
 * IntegrationConnectionUsageInfo objects. Text values are placed inside quoted literals only after
 * EscapeValue doubles their single quotes, and id lists go through JoinIds to become a quoted
 * comma-separated list. The public lookups differ in what they match on (object ids, external ids,
 * link name or connection class) and in whether ExternalID must be present, absent or is left
 * unchecked. Each public method runs one GetDataSet query and keeps no state between calls.
 */
using System.Collections.Generic;
using System.Linq;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
namespace Briritor.Extensions.CentraSiteInterface.Common
{
    public class DBQuery
    {
        /// <summary>
        /// Class name that every AlfaSql in this class queries.
        /// </summary>
        public const string CLASS_USAGE = "IntegrationConnectionUsage";

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal, e.g. O'Neil
        /// becomes O''Neil. Null is returned as null, which both string concatenation and
        /// interpolation render as nothing.
        /// </summary>
        private static string EscapeValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps each escaped id in quotes and separates them with commas, e.g. ["a", "b'c"] gives
        /// 'a','b''c'. A null list throws ArgumentNullException from Select, which is why
        /// GetExistingObject checks for null before calling it.
        /// </summary>
        private static string JoinIds(List<string> ids)
        {
            return "'" + string.Join("','", ids.Select(id => EscapeValue(id))) + "'";
        }

        /// <summary>
        /// Resolves the connection class by name first, throwing a translated AlfaSolutionException
        /// if it is unknown, then queries links that have an ExternalID and
        /// IsMasterRepositoryRecord=1. Unlike the other lookups it does not restrict Type.
        /// </summary>
        public static IntegrationConnectionUsageArray GetAllSyncICU(IAlfaContext aCntx, string connClass)
        {
            AlfaClass con = aCntx.FindClassByName(connClass);
            if (con == null)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Class {0} not found."), connClass));
            }

            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID");
            sql.Where = $"(AND Connection TYPEOF '{con.Id}' IsMasterRepositoryRecord=1 ExternalID IS NOT NULL)";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                // Keeps only rows whose Connection reference has exactly the resolved class id;
                // rows the TYPEOF filter lets through with any other class id are skipped.
                if (ads.GetReference(i, "Connection").ClassId == con.Id)
                {
                    IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                    icu.Reference = ads[i].Reference;
                    icu.Object = ads.GetReference(i, "Object");
                    icu.Connection = ads.GetReference(i, "Connection");
                    // ConnectionClass is filled only by the two class-based lookups; the other
                    // methods leave it unset.
                    icu.ConnectionClass = connClass;
                    icu.ExternalID = ads.GetString(i, "ExternalID");
                    icu.Name = ads.GetString(i, "Name");
                    icus.Add(icu);
                }
            }
            return icus;
        }
        /// <summary>
        /// Returns every CentraSite_DBConnection link for the given objects, whether or not it has
        /// an ExternalID. A null ObjectIDs list throws inside JoinIds.
        /// </summary>
        public static IntegrationConnectionUsageArray GetAllServicesByObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Connection,ExternalID,Object");
            string idString = JoinIds(ObjectIDs);
            sql.Where = "(AND Object in (" + idString + ") Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.Object = ads.GetReference(i, "Object");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.Name = ads.GetString(i, "Name");
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icus.Add(icu);
            }
            return icus;
        }
        /// <summary>
        /// Reverse lookup: finds links by their external ids rather than by the objects they belong
        /// to.
        /// </summary>
        public static IntegrationConnectionUsageArray GetObjectConnections(IAlfaContext aCntx, List<string> ExternalIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Connection,ExternalID,Object");
            string idString = JoinIds(ExternalIDs);
            sql.Where = "(AND ExternalID in ( " + idString + ") Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icu.Object = ads.GetReference(i, "Object");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.Name = ads.GetString(i, "Name");
                icus.Add(icu);
            }
            return icus;
        }
        /// <summary>
        /// Same search as the external-id lookup, narrowed to links with the given name; a null
        /// name is escaped to null and so adds an empty Name literal.
        /// </summary>
        public static IntegrationConnectionUsageArray GetObjectConnectionsByName(IAlfaContext aCntx, string dbConName, List<string> ExternalIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Connection,ExternalID,Object");
            string idString = JoinIds(ExternalIDs);
            sql.Where = $"(AND Name='{EscapeValue(dbConName)}' ExternalID in ( {idString}) Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icu.Object = ads.GetReference(i, "Object");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.Name = ads.GetString(i, "Name");
                icus.Add(icu);
            }
            return icus;
        }
        /// <summary>
        /// Same filter as GetObjectConnectionsByName with the arguments in a different order, but
        /// this overload also reads IsMasterRepositoryRecord into IsMaster.
        /// </summary>
        public static IntegrationConnectionUsageArray GetObjectConnections(IAlfaContext aCntx, List<string> ExternalIDs, string dbConName)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Connection,ExternalID,Object,IsMasterRepositoryRecord");
            string idString = JoinIds(ExternalIDs);
            sql.Where = $"(AND ExternalID in ( {idString}) Name='{EscapeValue(dbConName)}' Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icu.Object = ads.GetReference(i, "Object");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.Name = ads.GetString(i, "Name");
                // bool.Parse accepts only "True" or "False" text (any case, surrounding whitespace
                // ignored) and throws on anything else, including null, so one bad row makes the
                // whole call fail.
                icu.IsMaster = bool.Parse(ads.GetString(i, "IsMasterRepositoryRecord"));
                icus.Add(icu);
            }
            return icus;
        }
        public static IntegrationConnectionUsageArray GetExistingObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            // Returns an empty array without querying, so a null or empty list never reaches
            // JoinIds.
            if (ObjectIDs == null || ObjectIDs.Count == 0)
            {
                return new IntegrationConnectionUsageArray();
            }
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Connection,ExternalID,Object");
            string idString = JoinIds(ObjectIDs);
            // Matches only links that already have an ExternalID, i.e. objects that have a
            // counterpart on the CentraSite side.
            sql.Where = "(AND Object in (" + idString + ") ExternalID IS NOT NULL Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.Object = ads.GetReference(i, "Object");
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.Name = ads.GetString(i, "Name");
                icus.Add(icu);
            }
            return icus;
        }
        /// <summary>
        /// Returns synchronised CentraSite links whose connection is of class connClass. Throws when
        /// the class name is unknown.
        /// </summary>
        public static IntegrationConnectionUsageArray GetObjectConnections(IAlfaContext aCntx, string connClass)
        {
            // Same class resolution and failure as GetAllSyncICU.
            AlfaClass con = aCntx.FindClassByName(connClass);
            if (con == null)
            {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Class {0} not found."), connClass));
            }

            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID");
            // Differs from GetAllSyncICU by restricting Type to CentraSite_DBConnection instead of
            // requiring IsMasterRepositoryRecord=1; the exact-class check below is the same.
            sql.Where = $"(AND Connection TYPEOF '{con.Id}' ExternalID IS NOT NULL Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                if (ads.GetReference(i, "Connection").ClassId == con.Id)
                {
                    IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                    icu.Reference = ads[i].Reference;
                    icu.Object = ads.GetReference(i, "Object");
                    icu.Connection = ads.GetReference(i, "Connection");
                    icu.ConnectionClass = connClass;
                    icu.ExternalID = ads.GetString(i, "ExternalID");
                    icu.Name = ads.GetString(i, "Name");
                    icus.Add(icu);
                }
            }
            return icus;
        }

        /// <summary>
        /// Inverse of GetExistingObject: returns the objects' links that have no ExternalID yet.
        /// There is no null guard, so a null list throws in JoinIds.
        /// </summary>
        public static IntegrationConnectionUsageArray GetUnSyncAPIsByObject(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID");
            string idString = JoinIds(ObjectIDs);
            sql.Where = "(AND Object in (" + idString + ") ExternalID IS NULL Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            IntegrationConnectionUsageArray icus = new IntegrationConnectionUsageArray(ads.Count);
            for (var i = 0; i < ads.Count; i++)
            {
                IntegrationConnectionUsage icu = new IntegrationConnectionUsage();
                icu.Reference = ads[i].Reference;
                icu.Object = ads.GetReference(i, "Object");
                icu.Connection = ads.GetReference(i, "Connection");
                icu.ExternalID = ads.GetString(i, "ExternalID");
                icu.Name = ads.GetString(i, "Name");
                icus.Add(icu);
            }
            return icus;
        }

        /// <summary>
        /// Returns the richer info records (use case, type, master flag) for all
        /// CentraSite_DBConnection links of the given objects, with no condition on ExternalID.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingUsageInfo(IAlfaContext aCntx, List<string> ObjectIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord");
            string idString = JoinIds(ObjectIDs);
            sql.Where = "(AND Object in ( " + idString + ") Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            return GetUsageInfoList(ads);
        }

        /// <summary>
        /// Shared row mapper for the info queries; callers must select UseCase, Type and
        /// IsMasterRepositoryRecord in addition to the base columns. A null dataset gives an empty
        /// list instead of an exception.
        /// </summary>
        private static List<IntegrationConnectionUsageInfo> GetUsageInfoList(AlfaDataSet ds)
        {
            List<IntegrationConnectionUsageInfo> list = new List<IntegrationConnectionUsageInfo>();
            if (ds == null) return list;
            for (var i = 0; i < ds.Count; i++)
            {
                IntegrationConnectionUsageInfo icui = new IntegrationConnectionUsageInfo();
                icui.Reference = ds[i].Reference;
                icui.Object = ds.GetReference(i, "Object");
                icui.Connection = ds.GetReference(i, "Connection");
                icui.ExternalID = ds.GetString(i, "ExternalID");
                icui.Name = ds.GetString(i, "Name");
                icui.UseCase = ds.GetString(i, "UseCase");
                icui.Type = ds.GetString(i, "Type");
                // As in the external-id overload, any flag text that bool.Parse rejects throws and
                // discards the rows mapped so far.
                icui.IsMaster = bool.Parse(ds.GetString(i, "IsMasterRepositoryRecord"));
                list.Add(icui);
            }
            return list;
        }

        /// <summary>
        /// Looks up links of a single object that have an ExternalID; a null, empty or
        /// whitespace-only dbConName means the link name is not filtered.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetICUByObject(IAlfaContext aCntx, string objRef, string dbConName = null)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord");
            if (string.IsNullOrWhiteSpace(dbConName))
            {
                sql.Where = "(AND Object='" + EscapeValue(objRef) + "' Type='CentraSite_DBConnection' ExternalID IS NOT NULL)";
            }
            else
            {
                sql.Where = $"(AND Object='{EscapeValue(objRef)}' Name='{EscapeValue(dbConName)}' Type='CentraSite_DBConnection' ExternalID IS NOT NULL)";

            }
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            return GetUsageInfoList(ds);
        }
        /// <summary>
        /// Info-record counterpart of the external-id lookup: it matches on ExternalID alone, with
        /// no name filter, and reads the master flag for every row.
        /// </summary>
        public static List<IntegrationConnectionUsageInfo> GetExistingAPIs(IAlfaContext aCntx, List<string> ExternalIDs)
        {
            AlfaSql sql = new AlfaSql(CLASS_USAGE, "Name,Object,Connection,ExternalID,UseCase,Type,IsMasterRepositoryRecord");
            string idString = JoinIds(ExternalIDs);
            sql.Where = "(AND ExternalID in ( " + idString + ") Type='CentraSite_DBConnection')";
            AlfaDataSet ads = aCntx.GetDataSet(sql);
            return GetUsageInfoList(ads);
        }
    }
}
