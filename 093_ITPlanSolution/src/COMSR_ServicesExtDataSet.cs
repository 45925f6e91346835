/*
 * Narrows the service-registry query using the context instance's Conns, Orgas, SearchString and
 * SearchProperties. Selected orga units and persons matching the search are turned into ExternalID
 * strings through joins on IntegrationConnectionUsage. The connections filter the person search
 * and are also passed to GetServicesFromSR. If orga units were chosen but give no ids, or a search
 * string was given but finds no person, the method returns with an empty data set and the registry
 * is not queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMSR_ServicesExtDataSet : COMSR_ServicesDataSet
    {

        public COMSR_ServicesExtDataSet() { }

        protected override void GetAllServices(AlfaPresentationDataSet anObject)
        {
            anObject.DataSet = Cntx.CreateDataSet("", "");
            AlfaRefArray connRefs = Cntx.GetRefArrayValue((IAlfaInstance)anObject.ContextInstance, "Conns");
            List<string> orgaUnitIDs = new List<string>();
            List<string> personIDs = new List<string>();
            // True means "no restriction so far"; either flag turning false ends the method before
            // the registry call.
            bool isOrgaUnitsAvailable = true;
            bool isPersonAvailable = true;

            AlfaRefArray orgasRefs = Cntx.GetRefArrayValue((IAlfaInstance)anObject.ContextInstance, "Orgas");

            if (orgasRefs.Count > 0)
            {
                // Reads the ExternalID of each chosen orga unit through the
                // IntegrationConnectionUsage row that points at it.
                AlfaSelectSql sql2 = new AlfaSelectSql("OrgaUnit", orgasRefs, "IntegrationConnectionUsage.ExternalID");
                sql2.Join = "INNERJOIN IntegrationConnectionUsage ON IntegrationConnectionUsage.Object = OrgaUnit.RefStr";
                AlfaDataSet ds2 = Cntx.GetDataSet(sql2);

                for (int i = 0; i < ds2.Count; i++)
                {
                    string s = ds2.GetString(i, "IntegrationConnectionUsage.ExternalID");
                    orgaUnitIDs.Add(s);
                }

                isOrgaUnitsAvailable = orgaUnitIDs.Count > 0;
            }

            string searchString = Cntx.GetStrValue((IAlfaInstance)anObject.ContextInstance, "SearchString");
            QuanoLix.AlfaStrArray searchProperties = Cntx.GetStrArrayValue((IAlfaInstance)anObject.ContextInstance, "SearchProperties");

            // A person search needs both a search string and at least one property.
            if (!string.IsNullOrEmpty(searchString) && searchProperties.Count > 0)
            {
                searchString = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchString);
                AlfaClass personClass = Cntx.FindClassByName("Person");
                AlfaSql sql = new AlfaSql("Person", "IntegrationConnectionUsage.ExternalID", "IntegrationConnectionUsage.ExternalID");
                sql.Join = "INNERJOIN IntegrationConnectionUsage ON IntegrationConnectionUsage.Object = Person.RefStr";

                if (searchProperties.Count == 1)
                {
                    AlfaProperty p = personClass.GetProperty(searchProperties[0]);
                    if (p == null) { throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProperties[0]); }
                    AlfaValue av = p.MakeValue();
                    av.Set(searchString);
                    // A value that is still undefined after Set adds no condition; with one
                    // property the Where then stays empty.
                    if (av.Defined())
                    {
                        string s1 = sql.CreateSearchItem("Person." + p.Name, av, false);
                        sql.Where = s1;
                    }
                }

                // Several properties are combined with OR, e.g. properties A and B give "(OR itemA
                // itemB)"; if none yields a condition, Where becomes empty.
                if (searchProperties.Count > 1)
                {
                    string s1 = "";
                    for (int i = 0; i < searchProperties.Count; i++)
                    {
                        AlfaProperty p = personClass.GetProperty(searchProperties[i]);
                        if (p == null) { throw new AlfaSolutionException(SolTr.Translate("Attribute does not exist") + searchProperties[i]); }
                        AlfaValue av = p.MakeValue();
                        av.Set(searchString);
                        if (av.Defined())
                        {
                            string s2 = sql.CreateSearchItem("Person." + p.Name, av, false);
                            if (s2 != "") { s1 = s1 + " " + s2; }
                        }
                    }
                    if (s1 != "") { s1 = "(OR " + s1 + ")"; }
                    sql.Where = s1;
                }
                // The connection filter applies to both the single- and multi-property search.
                if (connRefs.Count > 0)
                {
                    // E.g. with a name condition the result is "(AND
                    // IntegrationConnectionUsage.Connection ContainsOR <conns> <name condition>)".
                    sql.Where = $"(AND IntegrationConnectionUsage.Connection ContainsOR {connRefs.ToSqlString()} {sql.Where})";
                }

                AlfaDataSet ds = Cntx.GetDataSet(sql);

                for (int i = 0; i < ds.Count; i++)
                {
                    string s = ds.GetString(i, "IntegrationConnectionUsage.ExternalID");
                    personIDs.Add(s);
                }
                isPersonAvailable = ds.Count > 0;
            }
            else if(!string.IsNullOrEmpty(searchString))
            {
                // A search string without any property counts as a search that found nobody.
                isPersonAvailable = false;
            }

            if (!isOrgaUnitsAvailable || !isPersonAvailable) { return; }

            // Remove empty
            orgaUnitIDs = orgaUnitIDs.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
            personIDs = personIDs.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

            ErrorState err = srManager.GetServicesFromSR(anObject, connRefs, orgaUnitIDs, personIDs);
            // Any returned error state replaces the caption with its detail messages.
            if ((err != null)) { anObject.CaptionBarString = string.Join(";", err.Details.Select(s => s.Message)); }


        }

    }
}
