using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Class which handles all the operations with database tables of methodology.
    /// </summary>
    internal class BriritorMPPMethodologyHelper
    {
        /// <summary>
        /// Retrieves the XML definition for a specific method by its reference. 
        /// </summary>
        /// <param name="Cntx">The Briritor context.</param>
        /// <param name="sName">The methodology reference that we want to fetch mapped detail for</param>
        public AlfaMPPMatches GetUserSelectionMapDetails(IAlfaContext Cntx, string sName, bool bImport = true)
        {
            // Holds the culture that was active before the data culture was switched, or -1 when
            // nothing was switched, so the catch block knows whether there is anything to restore.
            int iOldCulture = -1;
            AlfaMPPMatches userSelection = new AlfaMPPMatches();

            AlfaDataSet aDataSet = Helpers.IntegrationConnManager.GetMPPMethodologyConnections(Cntx, sName);
            // With a null Rows collection the count comparison is not true, so a dataset without
            // rows passes this guard and only the first row access below touches it.
            if (aDataSet == null || aDataSet.Rows?.Count <= 0)
            {
                return null;
            }

            //Step 1 : Define Mapping between MPP and Briritor
            string sMappingDefn = aDataSet.GetString(0, "Definition");
            // Only the first row is read, so if the methodology name matches several connections,
            // the first one wins.
            userSelection.SelectedMppMapDetails = Helpers.XmlHelper.Deserialize<MPPMappingDetails>(sMappingDefn);
            userSelection.lstSearchResources = [];

            userSelection.oMethodologyReference = aDataSet.Rows[0].Reference;

            //Step 2: Get Culture to be used
            int iCulture = aDataSet.GetInt(0, "ResourceMatchLanguage");
            string sResourceMatchOptions = aDataSet.GetString(0, "ResourceMatchOptions");
            // The currency reference is taken from the stored setup, whatever the plan file itself
            // declares.
            userSelection.oAlfaCurrency = aDataSet.GetReference(0, "AlfaCurrency");
            try
            {
                if (bImport)
                {
                    // On import the three classes are added in the order skill, person,
                    // organisational unit, and resource matching later walks them in this order,
                    // so the first class that yields a hit decides the class of the resource.
                    userSelection.lstSearchResources.Add(new AlfaResourceMatch(MPPIntegrationConstants.ALFASKILL_CLASS, aDataSet.GetString(0, "SkillMatchPattern"), aDataSet.GetStrArray(0, MPPIntegrationConstants.SkillSearchProperties)));
                    userSelection.lstSearchResources.Add(new AlfaResourceMatch(MPPIntegrationConstants.ALFAPERSON_CLASS, aDataSet.GetString(0, "PersonMatchPattern"), aDataSet.GetStrArray(0, MPPIntegrationConstants.PersonSearchProperties)));
                    userSelection.lstSearchResources.Add(new AlfaResourceMatch(MPPIntegrationConstants.ALFAORGAUNIT_CLASS, aDataSet.GetString(0, "OrgaUnitMatchPattern"), aDataSet.GetStrArray(0, MPPIntegrationConstants.OrgaUnitSearchProperties)));

                    // A positive language switches the data culture so translated values are read
                    // in that language; zero or less keeps the current culture.
                    iOldCulture = iCulture > 0 ? Cntx.ModelSource.SetDataCulture(iCulture) : -1;  //Set the resource lang on thread
                }
                else
                {
                    // When not importing, each class gets a single search property and no match
                    // pattern, and the data culture is left unchanged.
                    userSelection.lstSearchResources =
                    [
                        new AlfaResourceMatch(MPPIntegrationConstants.ALFASKILL_CLASS, aDataSet.GetString(0, MPPIntegrationConstants.SkillSearchProperty)),
                        new AlfaResourceMatch(MPPIntegrationConstants.ALFAPERSON_CLASS, aDataSet.GetString(0, MPPIntegrationConstants.PersonSearchProperty)),
                        new AlfaResourceMatch(MPPIntegrationConstants.ALFAORGAUNIT_CLASS, aDataSet.GetString(0, MPPIntegrationConstants.OrgaUnitSearchProperty))
                    ];
                }

                ResourceMatchOptions resMatchOptions = Helpers.XmlHelper.Deserialize<ResourceMatchOptions>(sResourceMatchOptions);

                // This runs for both import and export, so each class gets its query dataset here
                // before any resource is matched.
                userSelection.lstSearchResources = UpdateUserSelectionForResourceSearch(userSelection.lstSearchResources, resMatchOptions, Cntx);
            }
            catch
            {
                // The earlier culture is restored only when something below throws. On success the
                // switched culture stays active after this method returns.
                if (iOldCulture != -1)
                {
                    Cntx.ModelSource.SetDataCulture(iOldCulture);
                }
                throw;
            }

            return userSelection;
        }

        /// <summary>
        /// Get the Briritor skill reference using the dataset.
        /// </summary>
        public AlfaReference GetSkillReference(AlfaDataSet oDataSet, string sSelVal)
        {
            // Null or empty input yields null rather than an empty reference, so callers must
            // check for null.
            if (oDataSet == null || oDataSet.Rows?.Count <= 0)
            {
                return null;
            }

            for (int i = 0; i < oDataSet.Rows?.Count; i++)
            {
                // The comparison uses the translated text of the first column, while the reference
                // is built from its raw datum. The first matching row wins.
                if (string.Equals(sSelVal, oDataSet.Rows[i].Values[0].TranslatedDatum.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return new AlfaReference(oDataSet.Rows[i].Values[0].Datum.ToString());
                }
            }

            return null;
        }

        #region Helper methods

        /// <summary>
        /// Update the existing user selection with class properties from database so that it can be used at the time
        /// of actual user resource query.
        /// </summary>
        private List<AlfaResourceMatch> UpdateUserSelectionForResourceSearch(List<AlfaResourceMatch> lstAlfaResMatch, ResourceMatchOptions oResMatchOptions, IAlfaContext Cntx)
        {
            // Without match options the search list comes back unchanged, so DatasetFromDB stays
            // unset on every entry.
            if (oResMatchOptions == null)
                return lstAlfaResMatch;

            lstAlfaResMatch?.ForEach(item =>
            {
                //Check if the class name defined in the user input is matching with any of the class name available within the Resource match option setting.
                MicrosoftProjectPlanConfigClass iRrcMatch = oResMatchOptions.MatchPatterns.FirstOrDefault(iRrcMatch => string.Equals(iRrcMatch.Name, item.BriritorClassName, StringComparison.OrdinalIgnoreCase));
                // A class with no entry in the match options keeps its original search properties
                // and gets no dataset.
                if (iRrcMatch == null)
                    return;

                List<string> strProjectProperties = [];
                List<string> lstSinglePropertyName = [];

                // The pattern list is reset once per class, so it holds the pattern of every
                // search property that has one.
                item.UserSrchPattern = [];

                foreach (var sPropName in item.SearchProperties)
                {

                    //Get the list of matchpattern defined under the rule  ex- attributes, workrole, displayname.
                    MatchPattern matchPattern = iRrcMatch.Patterns.MatchPattern.Find(iMatchPattern => string.Equals(iMatchPattern.Name, sPropName, StringComparison.OrdinalIgnoreCase));
                    if (matchPattern == null)
                    {
                        // Properties without a pattern definition are kept and later compared one
                        // at a time as plain columns.
                        strProjectProperties.Add(sPropName);
                        continue;
                    }

                    //Convert comma separated property names to list.
                    var lstPropertyName = matchPattern.Properties.Split(',').Select(item1 => item1.Trim()).ToList();

                    //fetch the actual briritor property name from the table.
                    List<string> lstAlfaPropertyNames = [];
                    lstAlfaPropertyNames.AddRange(ConstructClassProperties(Cntx, item.BriritorClassName, lstPropertyName));

                    lstSinglePropertyName.AddRange(lstAlfaPropertyNames);

                    item.UserSrchPattern.Add(new UserDefinedSearchPattern()
                    {
                        AlfaProperties = lstAlfaPropertyNames,
                        Delimiter = matchPattern.Delimiter
                    });
                }

                // The search properties are replaced by the unpatterned ones only, because
                // patterned properties are matched through UserSrchPattern instead.
                item.SearchProperties = [];
                (item.SearchProperties as List<string>).AddRange(strProjectProperties); //All the properties which doesn't have any pattern defintion.

                // The dataset has to contain the plain columns and every column used by a pattern,
                // so that GetValue can find all of them during matching.
                var pProperties = strProjectProperties.Merge(lstSinglePropertyName); //Merge all the individual properties.

                item.DatasetFromDB = ConstructClassDataSet(Cntx, item.BriritorClassName, pProperties);
            });
            return lstAlfaResMatch;
        }

        /// <summary>
        /// Construct Briritor class properties
        /// </summary>
        private List<string> ConstructClassProperties(IAlfaContext Cntx, string sSearchClassName, List<string> lstProperties)
        {
            AlfaClass aClass = Cntx.ModelSource.FindClassByName(sSearchClassName);
            // Returns null rather than an empty list when the class is unknown or has no global
            // properties.
            if (aClass?.GlobalProperties == null || aClass.GlobalProperties.Count <= 0)
                return null;

            AlfaPropertyArray oProps = aClass.GlobalProperties;

            List<string> oPropToQuery = [];
            lstProperties.ForEach(iUserPropName =>
            {
                foreach (var oProp in oProps)
                {
                    // A user entry may give the display name, the technical name or the database
                    // field name, but the result always holds the display name. One entry can
                    // match several properties.
                    if (string.Equals(oProp.Name, iUserPropName, StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(oProp.TechName, iUserPropName, StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(aClass.DBFieldName(oProp), iUserPropName, StringComparison.OrdinalIgnoreCase))
                    {
                        oPropToQuery.Add(oProp.Name);
                    }
                }
            });
            return oPropToQuery;
        }

        /// <summary>
        /// Execute the class query and return dataset.
        /// </summary>
        private AlfaDataSet ConstructClassDataSet(IAlfaContext Cntx, string sSearchClassName, List<string> lstProperties)
        {
            var oClass = Cntx.ModelSource.FindClassByName(sSearchClassName);
            // Unlike ConstructClassProperties, a missing class is not null-checked here.
            if (oClass.GlobalProperties == null || oClass.GlobalProperties.Count <= 0)
                return null;

            AlfaStrArray lstAlfaPropertyNames = [];
            (lstAlfaPropertyNames as List<string>).AddRange(ConstructClassProperties(Cntx, sSearchClassName, lstProperties));

            AlfaSql sqlTest = new(sSearchClassName, lstAlfaPropertyNames.ToCommaString(), "");
            AlfaDataSet oDataSet = Cntx.GetDataSet(sqlTest);

            // An empty result is turned into null, so callers cannot tell "no rows" apart from
            // "class has no properties".
            if (oDataSet.Count == 0)
                return null;

            return oDataSet;
        }
        #endregion
    }
}
