/*
 * Loads person records into PersonInfo objects by reference, by a list of references or by user
 * name. Each query reads the same property list, and each data set row is mapped through a single
 * row converter. It also reports the current person from the rights manager and builds an
 * in-memory info for system-generated senders.
 */
using QuanoLix;
using System;

namespace AlfaCore
{
    public class PersonManager
    {
        /// <summary>
        /// Comma list of columns fetched for every person query; the row converter reads these
        /// columns by name, so the two lists must stay in step.
        /// </summary>
        public const string PersonProperties = "Name,FirstName,EMail,PreferredLanguage,USER_NAME";
        public const string MailDomain = "PlanningIT.system";

        /// <summary>
        /// Returns TorlafenReference.Empty when the context has no rights manager.
        /// </summary>
        public static AlfaReference GetCurrentPerson(IAlfaContext aCntx)
        {
            AlfaReference personRef = AlfaReference.Empty;
            if (aCntx.RightsManager != null)
                personRef = aCntx.RightsManager.PersonRef;

            return personRef;
        }
        public static PersonInfoArray GetPersonInfo(IAlfaContext aCntx, AlfaRefArray refs)
        {
            // Uses the transactional data set and adds one info per returned row, in data set
            // order.
            AlfaDataSet ds = aCntx.GetTransactionalDataSet(refs, PersonProperties, "");
            PersonInfoArray aInfo = new PersonInfoArray();
            for (int i = 0; i < ds.Count; i++)
            {
                PersonInfo pInfo = GetPersonInfo(aCntx, ds, i);
                aInfo.Add(pInfo);
            }
            return aInfo;
        }
        public static PersonInfo GetPersonInfo(IAlfaContext aCntx, AlfaReference aRef)
        {
            // Any exception while loading is swallowed and reported as null, the same result as
            // when no row is found.
            try
            {
                AlfaDataSet ds = aCntx.GetDataSet(aRef, PersonProperties, "");
                if (ds.Count == 0) return null;

                return GetPersonInfo(aCntx, ds, 0);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static PersonInfo GetPersonInfo(IAlfaContext aCntx, string anUserName)
        {
            // An empty user name returns null without querying.
            if (anUserName == "") return null;
            AlfaSql alfaSql = new AlfaSql("Person", PersonProperties);
            // The user name passes through AlfaSql.GetSqlString before being placed between
            // quotes; if several rows match, only the first is used.
            alfaSql.Where = "USER_NAME = '" + AlfaSql.GetSqlString(anUserName) + "'";
            AlfaDataSet ds = aCntx.GetDataSet(alfaSql);
            if (ds.Count == 0) return null;

            return GetPersonInfo(aCntx, ds, 0);
        }
        public static PersonInfo GetPersonInfo(IAlfaContext aCntx, AlfaDataSet ds, int dsRow)
        {
            // Row order matters only for which row is read; each field comes from the named column
            // of that row.
            return new PersonInfo(ds[dsRow].Reference)
            {
                Name = ds.GetString(dsRow, "Name"),
                FirstName = ds.GetString(dsRow, "FirstName"),
                EMail = ds.GetString(dsRow, "EMail"),
                Locale = ds.GetString(dsRow, "PreferredLanguage"),
                UserName = ds.GetString(dsRow, "USER_NAME"),
            };
        }
        /// <summary>
        /// Builds the info in memory rather than reading it from storage: it keeps an empty
        /// reference, and its address is the given first name plus the fixed domain.
        /// </summary>
        public static PersonInfo CreateSystemPersonInfo(IAlfaContext aCntx, string aFirstName)
        {
            PersonInfo aInfo = new PersonInfo()
            {
                Name = "PlanningIT",
                FirstName = aFirstName,
                EMail = aFirstName + "@PlanningIT.system"
            };
            return aInfo;

        }
    }
}
