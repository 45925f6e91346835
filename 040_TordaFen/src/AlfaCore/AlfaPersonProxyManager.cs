/*
 * Loads proxy records for a deputy by joining PersonProxy with PersonAvailability and keeping only
 * persons marked absent today. Both readers build the condition in prefix form, with AND or OR
 * followed by space-separated terms. They run it through the model source and turn each row into
 * an AlfaPersonProxy whose deputy is the one passed in.
 */
using System;
using System.Text;
using QuanoLix;
using System.Data;

namespace AlfaCore
{
    public class AlfaPersonProxyManager
    {
        protected AlfaModelSource ms;
        public AlfaPersonProxyManager(AlfaModelSource aModelSource)
        {
            ms = aModelSource;
        }

        /// <summary>
        /// Reads deputies for current user
        /// </summary>
        /// <param name="aDeputy">deputy whose proxies are read</param>
        public AlfaPersonProxyArray ReadCurrentDeputyProxies(AlfaReference aDeputy)
        {
            AlfaPersonProxyArray proxies = new AlfaPersonProxyArray();
            // A model without the PersonProxy class gets an empty array and no query is run.
            if (!ms.Classes.Contains("PersonProxy"))
                return proxies;
            // Uses today's date at call time. An availability period counts when it starts on or
            // before today and ends on or after it.
            string sqlDate = AlfaSql.GetDateSql(DateTime.Today, ms.DatabaseDriver);
            AlfaSql sql = new AlfaSql("PersonProxy",
                "PersonProxy.Person,PersonProxy.Category,PersonProxy.SubCategories");
            sql.Join = "INNERJOIN PersonAvailability ON PersonAvailability.Person = PersonProxy.Person";
            // All four conditions sit in one AND group, so a row must match the deputy, the absent
            // flag and a period covering today.
            sql.Where = "(AND PersonProxy.Deputy CONTAINS " + aDeputy.ToSqlString()
            + " PersonAvailability.Absent = 1 "
                + "PersonAvailability.StartDate <= " + sqlDate + " "
                + "PersonAvailability.EndDate >= " + sqlDate + " )";
            AlfaDataSet ds = ms.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaPersonProxy p = new AlfaPersonProxy();
                // The deputy is taken from the argument, not read from the row.
                p.Deputy = aDeputy;
                p.Person = ds.GetReference(i, "PersonProxy.Person");
                p.Category = AlfaPersonProxy.ParseCategory(
                    ds.GetString(i, "PersonProxy.Category"));
                p.SubCategories.Add(ds.GetStrArray(i, "PersonProxy.SubCategories"));
                proxies.Add(p);
            }
            return proxies;
        }

        public AlfaPersonProxyArray GetAllAbsentByDeputyAndCategory(
            AlfaReference aDeputy, AlfaPersonProxy.Categories aCategory)
        {
            // An empty person means no person filter is added.
            return GetAllAbsentByDeputyAndCategory(AlfaReference.Empty, aDeputy, aCategory);
        }

        public AlfaPersonProxyArray GetAllAbsentByDeputyAndCategory(
            AlfaReference aPerson, AlfaReference aDeputy, AlfaPersonProxy.Categories aCategory)
        {
            string sqlDate = AlfaSql.GetDateSql(DateTime.Today, ms.DatabaseDriver);
            AlfaSql sql = new AlfaSql("PersonProxy",
                "PersonProxy.Person,PersonProxy.Category,PersonProxy.SubCategories");
            sql.Join = "INNERJOIN PersonAvailability ON PersonAvailability.Person = PersonProxy.Person";
            sql.Where = "(AND PersonProxy.Deputy CONTAINS " + aDeputy.ToSqlString() + " ";
            if (!aPerson.IsEmpty)
                sql.Where += "PersonProxy.Person CONTAINS " + aPerson.ToSqlString() + " ";

            // Example for Workflows: (OR PersonProxy.Category = 'General' PersonProxy.Category =
            // 'Workflows'). General proxies are returned along with the requested category.
            sql.Where +=
                "(OR PersonProxy.Category = '" + AlfaPersonProxy.Categories.General.ToString() +
                "' PersonProxy.Category = '" + aCategory.ToString() + "') "
                + "PersonAvailability.Absent = 1 "
                + "PersonAvailability.StartDate <= " + sqlDate + " "
                + "PersonAvailability.EndDate >= " + sqlDate + " )";

            // Unlike ReadCurrentDeputyProxies, this runs the query without first checking that the
            // PersonProxy class exists.
            AlfaDataSet ds = ms.GetDataSet(sql);
            AlfaPersonProxyArray proxies = new AlfaPersonProxyArray();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaPersonProxy p = new AlfaPersonProxy();
                p.Deputy = aDeputy;
                p.Person = ds.GetReference(i, "PersonProxy.Person");
                p.Category = AlfaPersonProxy.ParseCategory(
                    ds.GetString(i, "PersonProxy.Category"));
                p.SubCategories.Add(ds.GetStrArray(i, "PersonProxy.SubCategories"));
                proxies.Add(p);
            }
            return proxies;
        }


    }
}
