/*
 * Reads Microsoft Project (.mpp) files through Aspose.Tasks, turns them into Alfa instances
 * through the base processor, and checks files before import. ReadMppFileToAlfaInstance stores
 * each created instance in a dictionary keyed by file name, and UpdateProjectInstance later walks
 * that dictionary, so files must be read before the update is called. Every file access goes
 * through GetAsposeProjectFromFilePath, which returns null for a missing or unreadable file rather
 * than throwing. The validation methods return error text, which is empty when nothing fails.
 * GetMppStructure builds a map from each parent task's reference to its children's references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Aspose.Tasks;
using Calendar = Aspose.Tasks.Calendar;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    ///  Manages the processing of .mpp file project from file path
    /// </summary>
    public class MppFileProjectProcessor : MppProcessor
    {
        /// <summary>
        /// Maps a file's bare name to the instance created from it. Entries are added by
        /// ReadMppFileToAlfaInstance and read by UpdateProjectInstance. Dictionary.Add throws on a
        /// repeated key, so a second file with the same name from another folder raises an
        /// exception, which the reader's catch block logs.
        /// </summary>
        private readonly Dictionary<string, AlfaInstance> _dtProjectFiles = new Dictionary<string, AlfaInstance>();

        /// <summary>
        /// Context proxy object
        /// </summary>
        /// <param name="oAlfaCntx">AlfaCntx</param>
        public MppFileProjectProcessor(IAlfaContext oAlfaCntx):base(oAlfaCntx)
        {
           
        }

        /// <summary>
        /// Reads the file and creates a new project
        /// </summary>
        /// <param name="oUserSelection">User selection of matches</param>
        /// <param name="sFilePath">Path of the MS Project file</param>
        /// <returns></returns>
        public bool ReadMppFileToAlfaInstance(AlfaMPPMatches oUserSelection, string sFilePath)
        {
            try
            {
                // Null here covers both a path that does not exist and a file that Aspose cannot
                // open; the latter has already been logged by the helper.
                var oMppFile = GetAsposeProjectFromFilePath(sFilePath);
               
                if (oMppFile == null)
                {
                    FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Failed to read the MS Project file from {0}"), sFilePath), _oAlfaCntx.LogWriter,
                        AlfaLogEntryType.ERROR);
                    return false;
                }
                // The base class does the actual mapping from the user's match selection. A null
                // result means no instance was created, so nothing is stored for later update.
                var oProjectAlfaInstance = base.ReadMppFileToAlfaInstance(oUserSelection, oMppFile);
                if (oProjectAlfaInstance != null)
                {
                    // Only the name part is kept as the key, so "C:\plans\a.mpp" is stored as
                    // "a.mpp".
                    sFilePath = new FileInfo(sFilePath).Name;
                    _dtProjectFiles.Add(sFilePath, oProjectAlfaInstance);
                }
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions() , _oAlfaCntx.LogWriter,
                        AlfaLogEntryType.ERROR);
            }

            // Returns true after success and also after a caught and logged exception. False is
            // returned only when the file cannot be opened.
            return true;
        }

        /// <summary>
        /// Updates the project instances read from the files
        /// </summary>
        public void UpdateProjectInstance()
        {
            // Passes each stored name and instance to the two-argument overload in dictionary
            // order; if nothing was read, this does nothing.
            foreach (var kvp in _dtProjectFiles)
            {
                UpdateProjectInstance(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Validates for imported MPP files.
        /// </summary>
        /// <param name="lstFiles">The MPP files.</param>
        /// <returns>List of errors, including files that cannot be read and subproject files that are not in the import list.</returns>
        public List<string> ValidateForProjectFiles(List<string> lstFiles)
        {
            var lstErrorMsg = new List<string>();
            var lstMppFileNames = new List<string>();

            // Opens every listed file. An unreadable file adds one error and is skipped for the
            // subproject check.
            lstFiles.ForEach(iMppFile =>
            {
                var sMppFileName = GetFileName(iMppFile);
                var oMppTsk = GetAsposeProjectFromFilePath(iMppFile);
                if (oMppTsk == null)
                {
                    lstErrorMsg.Add(string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.ProjectFileError), sMppFileName));
                    return;
                }

                // The candidates are all the other listed paths, compared as exact strings. For
                // the list a, b, c, checking a passes b and c.
                var lstSubProjects = lstFiles.FindAll(item => !string.Equals(item, iMppFile));
                // The names returned for every file are gathered so they can be reported together
                // in one message after the loop.
                lstMppFileNames.AddRange(CheckForSubProjects(oMppTsk, lstSubProjects));
                return;
            });

            if (lstMppFileNames.Count > 0)
            {
                // All collected names go into a single message, separated by a comma and a line
                // break.
                lstErrorMsg.Add(string.Format(ExtensionsTr.Tr(MPPIntegrationTransConstants.SubprojectNotAvailable), string.Join(",\r\n", lstMppFileNames)));
            }

            return lstErrorMsg;
        }

        /// <summary>
        /// Validates for Project match.
        /// </summary>
        /// <param name="oProjectReference">The oProjectReference.</param>
        /// <param name="dtSelFiles">The MPP files.</param>
        /// <returns>List of files which do not match</returns>
        public string ValidateProjectMatch(AlfaReference oProjectReference, Dictionary<string, string> dtSelFiles)
        {
            // An empty result means every selected file matched the project.
            var sProjectValidationError = string.Empty;
            var lstInlValidFiles = new List<string>();
            var oMppHelper = new MppProjectHelper();

            var lstProjColumns = new AlfaStrArray { "INSTGUID" };
            // Looks up the project's INSTGUID by its reference string. Single quotes are doubled
            // so a quote in the reference stays inside the SQL literal; a null reference yields an
            // empty pattern.
            var oSql = new AlfaSql( MPPIntegrationConstants.ALFAPROJECT_CLASSNAME, lstProjColumns.ToCommaString(), "ID")
            {
                Where= $"(REFSTR like '{oProjectReference?.ToString()?.Replace("'", "''")}')"
            };
            // Only the first row's INSTGUID is used.
            var sProjGuid = _oAlfaCntx.GetDataSet(oSql).GetString(0, "INSTGUID");

            foreach (var kPair in dtSelFiles)
            {
                var oMppTsk = GetAsposeProjectFromFilePath(kPair.Value);
                if (oMppTsk == null)
                {
                    lstInlValidFiles.Add(kPair.Key);
                    continue;
                }
                // A file matches only if its Disposition property contains both the project
                // reference string and the looked-up GUID. A file that has the reference but a
                // different GUID is still listed as a mismatch.
                var sProjectDisposition = oMppHelper.GetValueFromProjectProperty<string>("Disposition", oMppTsk);
                if(!sProjectDisposition.Contains(oProjectReference.ToRefString()) || !sProjectDisposition.Contains(sProjGuid))
                {
                    lstInlValidFiles.Add(kPair.Key);
                    continue;
                }
            }

            if (lstInlValidFiles.Count > 0)
            {
                // The dictionary keys, not the paths, are joined with a literal backslash-n, two
                // characters rather than a newline.
                sProjectValidationError = string.Join("\\n", lstInlValidFiles);
            }

            return sProjectValidationError;
        }

        /// <summary>
        /// Validates the project template.
        /// </summary>
        /// <param name="sFilePath">File path</param>
        /// <returns></returns>
        public string ValidateProjectTemplate(string sFilePath)
        {
            // The checks run in order and return the first failure's message; the empty string is
            // returned only when all of them pass.
            var sErrorMsg = string.Empty;

            if (!File.Exists(sFilePath))
            {
                return ExtensionsTr.Translate("Invalid template file selected.");
            }

            var oMppTsk = GetAsposeProjectFromFilePath(sFilePath);
            if (oMppTsk == null)
            {
                return ExtensionsTr.Translate("Invalid template file selected.");
            }

            // Any child under the root task counts as a task, so a template must have no tasks at
            // all.
            if (oMppTsk.RootTask.Children.Count > 0)
            {
                return ExtensionsTr.Translate("Selected template file contains tasks, please remove tasks and retry or select different file.");
            }
            // A resource count of one is accepted, and only two or more are rejected.
            if (oMppTsk.Resources.Count > 1)
            {
                return ExtensionsTr.Translate("Selected template file contains resources, please remove resources and retry or select different file.");
            }
            var oMppHelper = new MppProjectHelper();
            // The stored project version must be at least 14; for example, 12 is rejected.
            if (oMppHelper.GetValueFromProjectProperty<int>(PrjKey.MppProjectVersion.ToString(), oMppTsk) < 14)
            {
                return ExtensionsTr.Translate("Selected template file version not supported, please use template file created with MS Project 2013 or above.");
            }

            if (oMppTsk.DefaultView.Screen != ViewScreen.Gantt)
            {
                return ExtensionsTr.Translate("Selected template file does not have default view set as Gantt with Timeline view, please set it as Gantt with Timeline view and retry or select different file.");
            }

            // The base calendar must be a Calendar object whose name contains the 24-hour
            // constant. A missing or differently typed value fails the pattern match and is
            // rejected too.
            if (oMppHelper.GetValueFromProjectProperty<Calendar>(PrjKey.BaseCalendar.ToString(), oMppTsk) is not Calendar oCalendar || !oCalendar.Name.Contains(MPPIntegrationConstants.MPPDefaultCalendar_24Hours))
            {
                return ExtensionsTr.Translate("Selected template file does not have default calendar as 24 Hours, please set it as 24 Hours and retry or select different file.");
            }
            return sErrorMsg;
        }

        /// <summary>
        /// Returns the file's Publisher property, which is used here as the project alias.
        /// </summary>
        public string GetProjectFileAlias(string sFilePath)
        {
            var oMppTask = GetAsposeProjectFromFilePath(sFilePath);
            var oMppHelper = new MppProjectHelper();
            return oMppHelper.GetValueFromProjectProperty<String>("Publisher", oMppTask);
        }

        public Dictionary<AlfaReference, List<AlfaReference>> GetMppStructure(string sFilePath, string sAlfaRefCol)
        {
            var oMppTaskRoot = GetAsposeProjectFromFilePath(sFilePath);
            var dtKeyRefPairs = new Dictionary<AlfaReference, List<AlfaReference>>();
            // Starts at the root task and recurses through the tree. Each task that has children
            // becomes one key in the dictionary.
            GetChildAlfaReferences(oMppTaskRoot.RootTask, sAlfaRefCol, ref dtKeyRefPairs);
            return dtKeyRefPairs;
        }
        /// <summary>
        /// This function will working on MS project column/properties key name
        /// </summary>
        /// <param name="sClassName">class to refer selected entity</param>
        /// <returns>List of mapped fields</returns>
        public AlfaStrArray GetMppClassPropertiesList(string sClassName)
        {
            // Delegates straight to the base class implementation.
            return base.GetMppClassPropertiesList(sClassName);
        }

        /// <summary>
        /// Returns null for a missing file, or when the Aspose Project constructor throws, after
        /// logging the combined exception messages.
        /// </summary>
        private Project GetAsposeProjectFromFilePath(string sFilePath)
        {
            if (!File.Exists(sFilePath))
            {
                return null;
            }
            try
            {
                return new Project(sFilePath);
            }
            catch (Exception ex)
            {
                FileHelper.WriteLogs(ex.GetCombinedMessageFromAllExceptions(),
                    _oAlfaCntx?.LogWriter, AlfaLogEntryType.ERROR);
            }

            return null;
        }

        /// <summary>
        /// Gets all AlfaBel Reference details from MPP file attributes of MPP Task and SubTask
        /// </summary>
        /// <param name="oMppTsk">MPP task details</param>
        /// <param name="sAlfaRefCol">Briritor Reference field name</param>
        /// <param name="dtKeyRefPairs">Dictionary AlfaReference key and its children as value</param>
        private void GetChildAlfaReferences(Task oMppTsk, string sAlfaRefCol, ref Dictionary<AlfaReference,List<AlfaReference>> dtKeyRefPairs)
        {
            // Reads the reference stored in the named task field for the parent and for each
            // child. A blank value becomes a default AlfaReference. Children are recursed before
            // the parent's own entry is added, so deeper tasks get their keys first.
            var oMppHelper = new MppProjectHelper();
            var sParentRefStr = oMppHelper.GetValueFromTaskProperty<string>(sAlfaRefCol, oMppTsk);
            var lstChildAlfaReferences = new List<AlfaReference>();

            foreach (var oChildTask in oMppTsk.Children)
            {
                var oChildAlfaReference = new AlfaReference();
                string sChildRefStr = oMppHelper.GetValueFromTaskProperty<string>(sAlfaRefCol, oChildTask);
                if (!string.IsNullOrWhiteSpace(sChildRefStr))
                {
                     oChildAlfaReference = new AlfaReference(sChildRefStr);
                }

                lstChildAlfaReferences.Add(oChildAlfaReference);

                // Only tasks with children are recursed. Leaf tasks therefore appear only inside
                // their parent's list and never as keys.
                if (oChildTask.Children.Count > 0)
                {
                    GetChildAlfaReferences(oChildTask, sAlfaRefCol, ref dtKeyRefPairs);
                }
            }

            var oParentAlfaReference = new AlfaReference();
            if (!string.IsNullOrWhiteSpace(sParentRefStr))
            {
                oParentAlfaReference = new AlfaReference(sParentRefStr);
            }

            // A parent reference that is already a key stops the whole build with an exception
            // that names the duplicate reference.
            if (dtKeyRefPairs.ContainsKey(oParentAlfaReference))
            {
                throw new Exception(string.Format(MPPIntegrationTransConstants
                    .MppProjectHasDuplicateAlfaRefIDs, oParentAlfaReference));
            }

            dtKeyRefPairs.Add(oParentAlfaReference, lstChildAlfaReferences);
        }
    }
}
