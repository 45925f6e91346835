/*
 * Reads an MS Project plan and its sub-projects from a Project Server database through
 * Aspose.Tasks, turning each into an AlfaInstance with the conversion inherited from MppProcessor.
 * The main project id is read first. The sub-project list is then requested, and each entry is
 * resolved to an id by matching file names against the supplied project metadata. After all reads,
 * every instance is handed to UpdateProjectInstance with the project name found for its id.
 * AlfaMPPMatches, AlfaResourceMatch and UserDefinedSearchPattern carry the user's mapping and
 * resource matching choices into that conversion.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Aspose.Tasks;
using Aspose.Tasks.Connectivity;
using Microsoft.Data.SqlClient;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// CLass to Handle Server Hosted MPP Project Files
    /// </summary>
    public class MPPServerProjectProcessor : MppProcessor
    {
        public MPPServerProjectProcessor(IAlfaContext oAlfaContext) : base(oAlfaContext)
        {
        }

        /// <summary>
        /// Returns an empty string on success, or the formatted server error when the main project
        /// cannot be opened. Any other failure is logged and rethrown.
        /// </summary>
        public string ReadMppFileToAlfaInstance(AlfaMPPMatches oUserSelection, DataConnection oSelDataCon,
            string sCurrentMppProjId, List<ServerMPPMeta> lstFilteredProjMeta)
        {
            string sMsg = string.Empty;
            // Keyed by project id; a sub-project id that occurs twice, or equals the main
            // project id, is read and added only once.
            Dictionary<string, AlfaInstance> dtProjectFiles = new Dictionary<string, AlfaInstance>();
            try
            {
                Project oProj = GetAsposeProjectFromProjectServer(oSelDataCon, sCurrentMppProjId);
                if (oProj == null)
                {
                    sMsg = string.Format(MPPIntegrationTransConstants.ProjectServerError, sCurrentMppProjId);
                    FileHelper.WriteLogs(sMsg, _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                    return sMsg;
                }

                // A null instance is not stored, but sub-projects are still read and updated.
                AlfaInstance oProjectInstance = ReadMppFileToAlfaInstance(oUserSelection, oProj);
                if (oProjectInstance != null)
                {
                    dtProjectFiles.Add(sCurrentMppProjId, oProjectInstance);
                }
                
                // Name matching ignores case, and Find takes the first metadata entry with that
                // name.
                GetListofSubProjects()?.ForEach(item =>
                {
                    var subProjId = string.Empty;
                    if (!string.IsNullOrWhiteSpace(item.FileName))
                    {
                        subProjId = lstFilteredProjMeta.Find(iSubProj =>
                            string.Equals(iSubProj.Name, item.FileName, StringComparison.OrdinalIgnoreCase))?.Id;
                    }

                    // Sub-projects with a blank file name or no metadata entry of that name are
                    // skipped.
                    if (string.IsNullOrWhiteSpace(subProjId) || dtProjectFiles.ContainsKey(subProjId))
                    {
                        return;
                    }

                    var oSubProj = GetAsposeProjectFromProjectServer(oSelDataCon, subProjId);
                    // Cleared before each sub-project read, so each conversion starts without the
                    // root instance left by the previous read.
                    AlfaRootProjectInstance = null;
                    AlfaInstance oSubProjInstance = ReadMppFileToAlfaInstance(oUserSelection, oSubProj);
                    if (oSubProjInstance != null)
                    {
                        dtProjectFiles.Add(subProjId, oSubProjInstance);
                    }
                });
                // Updates run only after all reads. The key passed is the metadata Name for the
                // id, or null when lstFilteredProjMeta has no entry with that id.
                foreach (KeyValuePair<string, AlfaInstance> kvPair in dtProjectFiles)
                {
                    var key =
                        lstFilteredProjMeta.Find(iSubProj =>
                            string.Equals(iSubProj.Id, kvPair.Key, StringComparison.OrdinalIgnoreCase))?.Name;
                    UpdateProjectInstance(key, kvPair.Value);
                }
            }
            catch (Exception ex)
            {
                // Logs the combined message of the whole exception chain before rethrowing.
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(), _oAlfaCntx.LogWriter, AlfaLogEntryType.ERROR);
                throw ex;
            }
            return sMsg;
        }

        /// <summary>
        /// Opens the plan directly from the Project Server database using the DataConnection's DB
        /// settings, with encryption required and the server certificate validated. The project
        /// GUID selects the plan, and an id that is not a GUID makes Guid.Parse throw a
        /// FormatException.
        /// </summary>
        private Project GetAsposeProjectFromProjectServer(DataConnection oSelDataCon, string sCurrentMppProjId)
        {
            // Use SqlConnectionStringBuilder to build the connection string
            var oMspDbSettings = new MspDbSettings(new SqlConnectionStringBuilder
            {
                DataSource = oSelDataCon.DbDataSource,
                Encrypt = SqlConnectionEncryptOption.Mandatory,
                TrustServerCertificate = false,
                InitialCatalog = oSelDataCon.DbInitialCatalog,
                UserID = oSelDataCon.DbUsername,
                Password = oSelDataCon.DbPassword
            }.ConnectionString, Guid.Parse(sCurrentMppProjId));
            // The schema is set on the settings object because it is not part of the connection
            // string.
            oMspDbSettings.Schema = oSelDataCon.DbSchema;
            return new Project(oMspDbSettings);
        }
    }

    /// <summary>
    /// Carries the user's choices into each read: the selected mapping, the resources to search, a
    /// default resource, the currency and the methodology reference.
    /// </summary>
    public class AlfaMPPMatches
    {
        public MPPMappingDetails SelectedMppMapDetails { get; set; }

        public List<AlfaResourceMatch> lstSearchResources { get; set; }

        public AlfaReference oDefaultResource { get; set; }

        public AlfaReference oAlfaCurrency { get; set; }

        public AlfaReference oMethodologyReference { get; set; }
    }

    public class AlfaResourceMatch
    {
        public AlfaResourceMatch(string sAlfaClassName, string sMatchPattern, AlfaStrArray sSrchProp)
        {
            BriritorClassName = sAlfaClassName;
            MatchPattern = sMatchPattern;
            SearchProperties = sSrchProp;
        }

        /// <summary>
        /// Single-property form: wraps the property in a one-element AlfaStrArray and leaves
        /// MatchPattern null.
        /// </summary>
        public AlfaResourceMatch(string sAlfaClassName, string sSrchProp)
        {
            BriritorClassName = sAlfaClassName;
            AlfaStrArray oSrchProp = new AlfaStrArray();
            oSrchProp.Add(sSrchProp);
            SearchProperties = oSrchProp;
        }

        public string BriritorClassName { get; set; }

        public AlfaStrArray SearchProperties { get; set; }

        public string MatchPattern { get; set; }

        /// <summary>
        /// Filled later with rows read for this class; the constructors leave it null.
        /// </summary>
        public AlfaDataSet DatasetFromDB { get; set; }

        public List<UserDefinedSearchPattern> UserSrchPattern { get; set; }
    }

    public class UserDefinedSearchPattern
    {
        public List<string> AlfaProperties { get; set; }
        public string Delimiter { get; set; }
    }
}
