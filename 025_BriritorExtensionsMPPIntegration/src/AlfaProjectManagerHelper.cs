using System;
using System.Collections.Generic;
using System.Linq;
using ITPlanSolution;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Matches plan resources against the repository and reads project stereotypes, currencies,
    /// related records and single property values.
    /// </summary>
    public class AlfaProjectManagerHelper
    {
        #region StereoType methods

        /// <summary>
        /// Get all the project stereotypes.
        /// </summary>
        public ProjectStereotypeArray ReadProjectStereoTypeDetails(AlfaCore.IAlfaContext oContext)
        {
            // A new manager is created and initialised on every call, so nothing is cached between
            // calls.
            ProjectManager oProjectManager = new ProjectManager(oContext);
            oProjectManager.Init();
            return oProjectManager.GetAllStereotypes();
        }

        /// <summary>
        /// Get the stereotype text (for display purpose) based on the instance type.
        /// </summary>
        public string GetStereotTypeText(AlfaCore.IAlfaContext oContext, string sStereoTypeName)
        {
            ProjectManager oProjectManager = new ProjectManager(oContext);
            oProjectManager.Init();

            return oProjectManager.GetStereotypeCaption(sStereoTypeName);
        }

        #endregion

        /// <summary>
        /// Get briritor resource detail matching the MPP resource name
        /// </summary>
        public AlfaResourceDetails GetAlfaResourceDetail(AlfaCore.IAlfaContext oContext, AlfaMPPMatches oUserSelection, string sMppResourceName, int iResId)
        {
            // An empty resource name, or no setup, maps to the skill class with the configured
            // default resource, which is itself null when there is no setup.
            if (oUserSelection == null || string.IsNullOrWhiteSpace(sMppResourceName))
            {
                return new AlfaResourceDetails()
                {
                    ClassName = MPPIntegrationConstants.ALFASKILL_CLASS, //In case resource name is empty then it should be Skill
                    ResourceRef = oUserSelection?.oDefaultResource
                };
            }

            //#1. Below is the actual flow which is followed, with changed behaviour
            AlfaCore.AlfaEnum oAMPPEnum = oContext.ModelSource.EnumManager.FindEnum(MPPIntegrationConstants.MPP_ENUM_SEARCHMATCHPATTERN);
            bool bMatchFound = false;

            var oAlfaResDetail = new AlfaResourceDetails()
            {
                MPPResourceName = sMppResourceName,
                MPPResouerceID = iResId
            };

            //Go by the order in which search pattern are defined
            foreach (var oSelectedResMatch in oUserSelection.lstSearchResources)
            {
                //Check for row datum and translated datum for the property specified.
                int iMatchIndex = oAMPPEnum.GetTranslatedValueIndex(oSelectedResMatch.MatchPattern);
                // An unknown pattern falls back to exact matching.
                if (iMatchIndex < 0)
                    iMatchIndex = 0; //0 for derault is Exact match

                #region Select from property defined

                //#1a. Search from the selected propety
                for (int i = 0; i < oSelectedResMatch.SearchProperties.Count; i++)
                {
                    // The row loop does not stop at the first hit, so when several rows match, the
                    // reference of the last matching row is kept.
                    for (int j = 0; j < oSelectedResMatch.DatasetFromDB.Rows.Count; j++)
                    {
                        var sOutVal = oSelectedResMatch.DatasetFromDB.GetValue(j, oSelectedResMatch.SearchProperties[i]);

                        if (BMatchFound(sMppResourceName, iMatchIndex, sOutVal))
                        {
                            bMatchFound = true;
                            oAlfaResDetail.ClassName = oSelectedResMatch.BriritorClassName; //Class name is set based on search property match
                            oAlfaResDetail.ResourceRef = oSelectedResMatch.DatasetFromDB.Rows[j].Reference;
                        }
                    }

                    // Search properties are tried in order, and the first property with any hit
                    // ends the search.
                    if (bMatchFound) //break out if matching range found.
                        break;
                }

                #endregion

                #region User Defined Match settings

                // Patterned (combined) values are tried only when no single property matched for
                // this class.
                if (!bMatchFound)
                {
                    foreach (var oUserSrchPatt in oSelectedResMatch.UserSrchPattern)
                    {
                        for (int i = 0; i < oSelectedResMatch.DatasetFromDB.Rows.Count; i++)
                        {
                            string sDatum = string.Empty;
                            string sTransDatum = string.Empty;

                            // Null values are skipped, so a missing part leaves no empty slot.
                            // With delimiter " " and values "Ann", null, "Lee", the result is "Ann
                            // Lee".
                            foreach (var strPropertyName in oUserSrchPatt.AlfaProperties)
                            {
                                AlfaCore.AlfaValue oAlfaVal = oSelectedResMatch.DatasetFromDB.GetValue(i, strPropertyName);
                                if (oAlfaVal.Datum != null)
                                    sDatum += oAlfaVal.Datum?.ToString() + oUserSrchPatt.Delimiter;

                                if (oAlfaVal.TranslatedDatum != null)
                                    sTransDatum += oAlfaVal.TranslatedDatum?.ToString() + oUserSrchPatt.Delimiter;
                            }

                            // Removes the one trailing delimiter left by the loop above.
                            if (sDatum.EndsWith(oUserSrchPatt.Delimiter))
                            {
                                sDatum = sDatum.Remove(sDatum.Length - (oUserSrchPatt.Delimiter.Length), oUserSrchPatt.Delimiter.Length);
                            }

                            if (sTransDatum.EndsWith(oUserSrchPatt.Delimiter))
                            {
                                sTransDatum = sTransDatum.Remove(sTransDatum.Length - (oUserSrchPatt.Delimiter.Length), oUserSrchPatt.Delimiter.Length);
                            }

                            // The combined raw and translated strings are wrapped as a value so
                            // the same comparison rules apply as for single properties.
                            AlfaCore.AlfaValue oAlfaVal1 = new AlfaCore.AlfaStrValue()
                            {
                                Datum = sDatum
                            };
                            oAlfaVal1.TranslatedDatum = sTransDatum;

                            if (BMatchFound(sMppResourceName, iMatchIndex, oAlfaVal1))
                            {
                                bMatchFound = true;
                                oAlfaResDetail.ClassName = oSelectedResMatch.BriritorClassName; //Class name is set based on search property match
                                oAlfaResDetail.ResourceRef = oSelectedResMatch.DatasetFromDB.Rows[i].Reference;
                            }
                        }

                        if (bMatchFound) //break out if matching range found.
                            break;
                    }
                }

                #endregion

                if (bMatchFound) //stop at the first class in search order that matches.
                    break;
            }

            //No match found with the exset user pattern and all , then fallback on to Skill class with the default skill selected at the time of configuration.
            if (!bMatchFound)
            {
                // Nothing matched in any class, so the result falls back to the skill class and
                // the default resource from the setup.
                oAlfaResDetail.ClassName = MPPIntegrationConstants.ALFASKILL_CLASS;
                oAlfaResDetail.ResourceRef = oUserSelection.oDefaultResource;
            }
            return oAlfaResDetail;
        }

        /// <summary>
        /// Get currecncy reference either by name or by Code or by symbol 
        /// </summary>
        public AlfaCore.AlfaDataSet GetAlfaCurrencyRef(AlfaCore.IAlfaContext oAlfaCntx, string mppCurrencyCode, string mppCurrencySymbol)
        {
            QuanoLix.AlfaReference oOutRef = null;
            var oAlfaCurrDataset = GetAlfaClassDataSet(oAlfaCntx, MPPIntegrationConstants.TableColumnCurrency, "Name,Code,Symbol,EBC");

            // A non-empty code or symbol match ends the loop. Blank inputs are ignored, so they
            // never match a blank currency field.
            for (int i = 0; i < oAlfaCurrDataset.Rows.Count; i++)
            {
                string sCode = oAlfaCurrDataset.GetString(i, "Code");
                string sSymbol = oAlfaCurrDataset.GetString(i, "Symbol");

                if (!string.IsNullOrWhiteSpace(mppCurrencyCode) && string.Equals(mppCurrencyCode, sCode, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrWhiteSpace(mppCurrencySymbol) && string.Equals(mppCurrencySymbol, sSymbol, StringComparison.OrdinalIgnoreCase)))
                {
                    oOutRef = oAlfaCurrDataset.Rows[i].Reference;
                }

                if (oOutRef != null && !oOutRef.IsEmpty)
                    break;
            }
            // The matched reference is not returned; the caller gets the full currency dataset.
            return oAlfaCurrDataset;
        }

        /// <summary>
        /// Get the briritor ref from project table.
        /// </summary>
        public AlfaCore.AlfaRefArray GetBriritorRefFromProjectTables(AlfaCore.IAlfaContext oAlfaCntx, QuanoLix.AlfaReference oSrcAlfaRef)
        {
            AlfaCore.AlfaRefArray oOutRefList = new AlfaCore.AlfaRefArray();
            //Step 2: Get the list of AlfaProject and AlfaSkillRequest to which the below project is connected.
            QuanoLix.AlfaStrArray lstColNames = ["REFSTR", MPPIntegrationConstants.TableColumnParent];

            // The first query collects projects whose parent column contains the source reference.
            AlfaCore.AlfaSql sqlForAlfaProj = new(MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, lstColNames.ToCommaString(), "ID")
            {
                Where = $"{MPPIntegrationConstants.TableColumnParent} Contains {oSrcAlfaRef.ToSqlString()}"
            };
            AlfaCore.AlfaDataSet oAlfaProjDataSet = oAlfaCntx.GetDataSet(sqlForAlfaProj);

            for (var i = 0; i < oAlfaProjDataSet.Rows.Count; i++)
            {
                oOutRefList.Add(oAlfaProjDataSet[i].Reference);
            }

            lstColNames =
            [
                "REFSTR",
                MPPIntegrationConstants.ALFAPROJECT_CLASSNAME
            ];

            // The second query collects skill requests whose project column contains the source
            // reference. Their references are appended after the projects.
            AlfaCore.AlfaSql sqlForAlfaReq = new(MPPIntegrationConstants.ALFASKILLREQUEST_CLASSNAME, lstColNames.ToCommaString(), "ID")
            {
                Where = $"{MPPIntegrationConstants.ALFAPROJECT_CLASSNAME} Contains {oSrcAlfaRef.ToSqlString()}"
            };
            AlfaCore.AlfaDataSet oAlfaReqDataSet = oAlfaCntx.GetDataSet(sqlForAlfaReq);

            for (var iReq = 0; iReq < oAlfaReqDataSet.Rows.Count; iReq++)
            {
                oOutRefList.Add(oAlfaReqDataSet[iReq].Reference);
            }

            return oOutRefList;
        }

        /// <summary>
        /// Get briritor refference from DB.
        /// </summary>
        public string GetAlfaPropValueFromDb(AlfaCore.IAlfaContext oAlfaCntx, QuanoLix.AlfaReference oSrcRef, string sPropName)
        {
            string sOutVal = string.Empty;
            // The in-memory instance is tried first and the database is queried only when that
            // gives a blank value.
            if (oAlfaCntx.GetInstance(oSrcRef) != null)
            {
                sOutVal = oAlfaCntx.GetStrValue(oSrcRef, sPropName);
            }

            //2. Connected to DB but not in cache.
            if (string.IsNullOrWhiteSpace(sOutVal))
            {
                string sClassName = oAlfaCntx.GetClassName(oSrcRef);

                QuanoLix.AlfaStrArray oStrArray =
                [
                    "REFSTR",
                    sPropName
                ];
                AlfaCore.AlfaSql oProjSql = new(sClassName, oStrArray.ToCommaString())
                {
                    Where = $"REFSTR = {oSrcRef.ToSqlString()}"
                };
                AlfaCore.AlfaDataSet oProjDataSet = oAlfaCntx.GetDataSet(oProjSql);
                // When no row exists, the reference string itself is returned in place of a
                // property value.
                if (oProjDataSet.Rows.Count <= 0)
                {
                    return oSrcRef.ToString();
                }

                sOutVal = oProjDataSet.GetString(0, sPropName);
            }

            return sOutVal;
        }

        #region Helper methods

        /// <summary>
        /// Check if match is found
        /// </summary>
        /// <param name="mppResourceName">input provided by user </param>
        /// <param name="iMatchIndex">match option selected by user</param>
        /// <param name="sInVal">value to compare with the input</param>
        private bool BMatchFound(string mppResourceName, int iMatchIndex, AlfaCore.AlfaValue sInVal)
        {
            bool bMatchFound = false;

            // A blank name never matches, whatever the match mode.
            if (string.IsNullOrWhiteSpace(mppResourceName))
                return false;

            // Any index outside 0 to 3 falls through and yields no match. In every mode either the
            // raw or the translated value may match, ignoring case.
            switch (iMatchIndex)
            {
                //Exact: true if source value is exactly equals to search string value
                case 0:
                    if ((sInVal.Datum != null && string.Equals(sInVal.Datum.ToString(), mppResourceName, StringComparison.OrdinalIgnoreCase))
                        || (sInVal.TranslatedDatum != null && string.Equals(sInVal.TranslatedDatum.ToString(), mppResourceName, StringComparison.OrdinalIgnoreCase)))
                    {
                        bMatchFound = true;
                    }
                    break;
                //Starts with: true if source value starts with the search string value
                case 1:
                    if ((sInVal.Datum != null && sInVal.Datum.ToString().StartsWith(mppResourceName, StringComparison.OrdinalIgnoreCase))
                       || (sInVal.TranslatedDatum != null && sInVal.TranslatedDatum.ToString().StartsWith(mppResourceName, StringComparison.OrdinalIgnoreCase)))
                    {
                        bMatchFound = true;
                    }
                    break;
                //Endswith: true if source value ends with the search string value
                case 2:
                    if ((sInVal.Datum != null && sInVal.Datum.ToString().EndsWith(mppResourceName, StringComparison.OrdinalIgnoreCase))
                        || (sInVal.TranslatedDatum != null && sInVal.TranslatedDatum.ToString().EndsWith(mppResourceName, StringComparison.OrdinalIgnoreCase)))
                    {
                        bMatchFound = true;
                    }
                    break;
                //Contains: true if source value contains the search string value
                case 3:
                    if ((sInVal.Datum != null && sInVal.Datum.ToString().Contains(mppResourceName, StringComparison.OrdinalIgnoreCase))
                        || (sInVal.TranslatedDatum != null && sInVal.TranslatedDatum.ToString().Contains(mppResourceName, StringComparison.OrdinalIgnoreCase)))
                    {
                        bMatchFound = true;
                    }
                    break;
            }

            return bMatchFound;
        }

        /// <summary>
        /// Create temporary dataset based on the user input
        /// </summary>
        /// <param name="oContext"></param>
        /// <param name="sAlfaClassName"></param>
        /// <param name="sFilterName"></param>
        private AlfaCore.AlfaDataSet GetAlfaClassDataSet(AlfaCore.IAlfaContext oContext, string sAlfaClassName, string sFilterName)
        {
            // sFilterName is passed as the comma-separated list of columns to select, for example
            // "Name,Code,Symbol,EBC".
            AlfaCore.AlfaSql sqlTest = new(sAlfaClassName, sFilterName);
            return oContext.ModelSource.GetDataSet(sqlTest);
        }

        #endregion
    }
}
