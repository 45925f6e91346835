/*
 * Turns each ARIS API response into model, object, relationship, attribute, assignment and group
 * records, gathers them into lists and writes them out as numbered import files. ProcessResponse
 * times and logs the work around BuildArisImportFormattedData. That method formats items one at a
 * time under a lock, writes a batch whenever any list reaches the connection's search limit, and
 * then writes whatever is left. CreateOutputFile writes each non-empty list, and GetFileNames
 * looks up its target name in _anImportSet, so that property must be set before processing. File
 * numbers carry on from the count the caller passes in, and a second, range-based builder writes
 * one file set per range of up to 27 responses.
 */
using QuanoLix;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briritor.Extensions.ARISDataGetter
{
    /// <summary>
    /// Turns a list of ARIS API responses into Briritor import files, one file set per batch, and
    /// returns the running item and file counts.
    /// </summary>
    public class ARISProcessResponse
    {
        /// <summary>
        /// Responses to format, kept by reference as passed to the constructor; nothing here
        /// changes the list.
        /// </summary>
        private List<ARISAPIResponseData> lstAnArisProcess;
        /// <summary>
        /// Receives info, timing and error messages from every method here.
        /// </summary>
        private ADIF_LogWriter _LogWriter;
        /// <summary>
        /// Output directory. File names are appended to it as is, with no separator added, so it
        /// must already end with one to form a valid path.
        /// </summary>
        private string AlfaARISAdifPath;

        /// <summary>
        /// Import scheme that GetFileNames searches for each table's file name. It must be assigned
        /// before processing: if it is null, the exception is logged and files get the bare
        /// directory as their path.
        /// </summary>
        public ADIF_XmlImportSet _anImportSet { get; set; }

        /// <summary>
        /// Parameterised constructor.
        /// </summary>
        public ARISProcessResponse(List<ARISAPIResponseData> lstResponseData, ADIF_LogWriter oLogWriter, string aDir)
        {
            lstAnArisProcess = lstResponseData;
            _LogWriter = oLogWriter;
            AlfaARISAdifPath = aDir;
        }

        /// <summary>
        /// Processes the ARIS api response into a data set to be worked upon by Briritor Importer.
        /// </summary>
        public ItemCounts ProcessResponse(int iCurCount)
        {
            // Returned with all counts at zero if building throws before this is replaced.
            ItemCounts oCount = new ItemCounts();
            try
            {
                var tStartTime = DateTime.UtcNow;
                // An empty list is only logged. Building still runs, writes no file and returns
                // the caller's file count unchanged.
                if (lstAnArisProcess.Count <= 0)
                {
                    FileHelper.WriteLogs(ExtensionsTr.Translate("No business process model/object responses available", true), _LogWriter, AlfaLogEntryType.INFO);
                }

                oCount = BuildArisImportFormattedData(iCurCount);

                var tTimeTaken = DateTime.UtcNow.Subtract(tStartTime);
                FileHelper.WriteLogs(string.Format(ExtensionsTr.Translate("Time to process the ARIS response: {0} seconds", true), tTimeTaken.TotalSeconds), _LogWriter, AlfaLogEntryType.INFO);
            }
            catch (Exception e)
            {
                // Errors from building or timing are logged here rather than passed to the caller.
                FileHelper.WriteLogs(e.GetCombinedMessageFromAllExceptions(), _LogWriter, AlfaLogEntryType.ERROR);
            }
            return oCount;
        }

        /// <summary>
        /// Formats every response, writes a batch of files each time a list fills and a final batch
        /// for the rest, and returns the file and record counts. Example: with iCurCount 2 and one
        /// full batch, that batch is file 3 and the leftovers are file 4.
        /// </summary>
        private ItemCounts BuildArisImportFormattedData(int iCurCount)
        {
            // One lock guards all the shared lists and counts.
            var oLockMe = new object();
            var lstModels = new List<Dictionary<string, object>>();
            var lstObjects = new List<Dictionary<string, object>>();
            var lstRelationships = new List<Dictionary<string, object>>();
            var lstAttributes = new List<Dictionary<string, object>>();
            var lstAssignments = new List<Dictionary<string, object>>();
            var lstGroups = new List<Dictionary<string, object>>();
            // Collects groups across all items and is not cleared when a batch is written, so each
            // item's groups are checked against every group gathered so far.
            var lstPrtGroups = new List<Dictionary<string, object>>();
            var tStartTime = DateTime.UtcNow;
            // File numbering continues from the caller's count, while record counts start at zero
            // for this call.
            var oCount = new ItemCounts() { FileCount = iCurCount };

            Parallel.ForEach(lstAnArisProcess, (item) =>
            {
                // The whole body runs under the lock, so items are formatted one at a time even
                // though the loop is parallel. The shared lists, and their replacement below, rely
                // on this.
                lock (oLockMe)
                {
                    try
                    {
                        // The link template from PrepareGUILinkURL and the item's group table go
                        // in. PrepareARISProcessedInfo must run before GetProcessedDetails.
                        ARISFormatResponse oARISFormatResponse = new ARISFormatResponse(PrepareGUILinkURL(item.ArisConnection), item.dtGroupDetails, _LogWriter);
                        oARISFormatResponse.PrepareARISProcessedInfo(item);
                        ARISProcessedData oProcessedData = oARISFormatResponse.GetProcessedDetails();

                        lstModels.AddRange(oProcessedData.ModelInfo);
                        lstObjects.AddRange(oProcessedData.ObjectInfo);
                        lstRelationships.AddRange(oProcessedData.RelationshipInfo);
                        // Assignments and attributes go through RemoveDuplicates on their own,
                        // while groups are also given the shared lstPrtGroups.
                        lstAssignments.AddRange(oProcessedData.AssignmentInfo.RemoveDuplicates());
                        lstGroups.AddRange(oProcessedData.GroupInfo.RemoveDuplicates(lstPrtGroups));
                        lstAttributes.AddRange(oProcessedData.AttributeInfo.RemoveDuplicates());
                        lstPrtGroups.AddRange(lstGroups);

                        // A batch is written as soon as any one list reaches the current item's
                        // SearchLimit, so a batch can exceed the limit. With a limit of 100 and 90
                        // models, an item adding 30 gives a file of 120 models.
                        if (lstModels.Count >= item.ArisConnection.SearchLimit || lstObjects.Count >= item.ArisConnection.SearchLimit ||
                            lstRelationships.Count >= item.ArisConnection.SearchLimit || lstAttributes.Count >= item.ArisConnection.SearchLimit ||
                            lstAssignments.Count >= item.ArisConnection.SearchLimit || lstGroups.Count >= item.ArisConnection.SearchLimit)
                        {
                            // The number is raised before writing, so the first batch file is
                            // iCurCount + 1.
                            oCount.FileCount += 1;
                            oCount.ModCount += lstModels.Count;
                            oCount.ObjCount += lstObjects.Count;
                            oCount.ConnectionCount += lstRelationships.Count;
                            oCount.AssignmentCount += lstAssignments.Count;
                            oCount.AttributesCount += lstAttributes.Count;
                            oCount.GrpsCount += lstGroups.Count;
                            CreateOutputFile(lstModels, lstObjects, lstAttributes, lstRelationships, lstAssignments, lstGroups, oCount.FileCount);
                            // Fresh lists start the next batch; the lists just written are not
                            // reused.
                            lstModels = new List<Dictionary<string, object>>();
                            lstObjects = new List<Dictionary<string, object>>();
                            lstRelationships = new List<Dictionary<string, object>>();
                            lstAttributes = new List<Dictionary<string, object>>();
                            lstAssignments = new List<Dictionary<string, object>>();
                            lstGroups = new List<Dictionary<string, object>>();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing item is logged and skipped, and any records it had already
                        // added to the lists stay in them.
                        FileHelper.WriteLogs(e.GetCombinedMessageFromAllExceptions(), _LogWriter, AlfaLogEntryType.ERROR);
                    }
                }
            });

            // Whatever is left after the loop becomes a last batch.
            if (lstModels.Count + lstObjects.Count + lstRelationships.Count + lstAttributes.Count + lstAssignments.Count + lstGroups.Count > 0)
            {
                // If no earlier batch or caller count exists (FileCount 0), number -1 is used and
                // FileCount stays 0, so GetFileNames keeps the configured names without a number.
                // Otherwise the next number is taken.
                int fileCount = oCount.FileCount > 0 ? ++oCount.FileCount : -1;
                oCount.ModCount += lstModels.Count;
                oCount.ObjCount += lstObjects.Count;
                oCount.ConnectionCount += lstRelationships.Count;
                oCount.AssignmentCount += lstAssignments.Count;
                oCount.AttributesCount += lstAttributes.Count;
                oCount.GrpsCount += lstGroups.Count;
                CreateOutputFile(lstModels, lstObjects, lstAttributes, lstRelationships, lstAssignments, lstGroups, fileCount);
            }

            DateTime tEndTime = DateTime.UtcNow;
            var tTimeTaken = tEndTime.Subtract(tStartTime);
            FileHelper.WriteLogs($"Time taken to prepare lists (Models[{oCount.ModCount}], Objects[{oCount.ObjCount}], Relatioships[{oCount.ConnectionCount}], Assignments[{oCount.AssignmentCount}], Attributes[{oCount.AttributesCount}], Groups[{oCount.GrpsCount}]) post ARIS API call - {tTimeTaken.TotalSeconds}", _LogWriter, AlfaLogEntryType.INFO);
            return oCount;
        }

        /// <summary>
        /// Alternative builder that splits the responses into index ranges and writes one file set
        /// per range, with no check against SearchLimit.
        /// </summary>
        private void BuildARISImportFormattedDataUsingRanger()
        {
            // Each range covers up to 27 consecutive indices, so 60 responses give ranges 0–27,
            // 27–54 and 54–60.
            var oRangePartitioner = Partitioner.Create(0, lstAnArisProcess.Count, 27);
            var tStartTime = DateTime.UtcNow;

            var oLockMe = new object();
            var lstPrtGroups = new List<Dictionary<string, object>>();
            int iModCount = 0, iObjCount = 0, iConnectionCount = 0, iAssignmentCount = 0, iAttributesCount = 0, iGrpsCount = 0;
            int iNextFileNo = 0;

            Parallel.ForEach(oRangePartitioner, (aRange, loopState) =>
            {
                // Each range owns its lists, so only the group check and the shared totals need
                // the lock.
                var lstModels = new List<Dictionary<string, object>>();
                var lstObjects = new List<Dictionary<string, object>>();
                var lstRelationships = new List<Dictionary<string, object>>();
                var lstAttributes = new List<Dictionary<string, object>>();
                var lstAssignments = new List<Dictionary<string, object>>();
                var lstGroups = new List<Dictionary<string, object>>();
                for (int i = aRange.Item1; i < aRange.Item2; i++)
                {
                    ARISFormatResponse oARISFormatResponse = new ARISFormatResponse(PrepareGUILinkURL(lstAnArisProcess[i].ArisConnection), lstAnArisProcess[i].dtGroupDetails, _LogWriter);
                    oARISFormatResponse.PrepareARISProcessedInfo(lstAnArisProcess[i]);
                    ARISProcessedData oProcessedData = oARISFormatResponse.GetProcessedDetails();

                    lstModels.AddRange(oProcessedData.ModelInfo);
                    lstObjects.AddRange(oProcessedData.ObjectInfo);
                    lstRelationships.AddRange(oProcessedData.RelationshipInfo);
                    lstAttributes.AddRange(oProcessedData.AttributeInfo.RemoveDuplicates());
                    lstAssignments.AddRange(oProcessedData.AssignmentInfo.RemoveDuplicates());
                    // lstPrtGroups is shared across ranges, so reading it and adding to it happen
                    // together under the lock.
                    lock (oLockMe)
                    {
                        lstGroups.AddRange(oProcessedData.GroupInfo.RemoveDuplicates(lstPrtGroups));
                        lstPrtGroups.AddRange(lstGroups);
                    }
                }
                // These totals are updated from several range threads under the lock.
                int iRangeFileNo;
                lock (oLockMe)
                {
                    iModCount += lstModels.Count;
                    iObjCount += lstObjects.Count;
                    iConnectionCount += lstRelationships.Count;
                    iAssignmentCount += lstAssignments.Count;
                    iAttributesCount += lstAttributes.Count;
                    iGrpsCount += lstGroups.Count;
                    iRangeFileNo = ++iNextFileNo;
                }
                // Each range takes the next file number, starting at 1, so no two ranges share one.
                CreateOutputFile(lstModels, lstObjects, lstAttributes, lstRelationships, lstAssignments, lstGroups, iRangeFileNo);
            });

            // Timing is logged only in verbose mode, and a null log writer skips it.
            if (_LogWriter?.IsVerboseMode == true)
            {
                DateTime tEndTime = DateTime.UtcNow;
                var tTimeTaken = tEndTime.Subtract(tStartTime);
                FileHelper.WriteLogs($"Time taken to prepare lists (Models[{iModCount}], Objects[{iObjCount}], Relatioships[{iConnectionCount}], Assignments[{iAssignmentCount}], Attributes[{iAttributesCount}], Groups[{iGrpsCount}]) post ARIS API call - {tTimeTaken.TotalSeconds}", _LogWriter, AlfaLogEntryType.INFO);
            }
        }

        /// <summary>
        /// Called for reading the ARIS response and creating the Briritor import file.
        /// </summary>
        private void CreateOutputFile(List<Dictionary<string, object>> lstModels, List<Dictionary<string, object>> lstObjects, List<Dictionary<string, object>> lstAttributes,
            List<Dictionary<string, object>> lstRelationships, List<Dictionary<string, object>> lstAssignments, List<Dictionary<string, object>> lstGroups,
            int iFileCount)
        {
            // A null or empty list writes nothing, because a null Count compares as false.
            if (lstModels?.Count > 0)
            {
                // Models use the plural constant as the root node and the singular one as the
                // table name and the file lookup key.
                JsonHelper.SaveToXMLJSONFiles(lstModels, BriritorARISConstants._Model + "s", BriritorARISConstants._Model, GetFileNames(BriritorARISConstants._Model, iFileCount));
            }

            var aGetTable = string.Empty;
            if (lstObjects?.Count > 0)
            {
                // The same name serves as the table name written to the file and as the key that
                // GetFileNames matches against ImportTable.
                aGetTable = "Object";
                JsonHelper.SaveToXMLJSONFiles(lstObjects, BriritorARISConstants._modelobjects, aGetTable, GetFileNames(aGetTable, iFileCount));
            }

            if (lstAttributes?.Count > 0)
            {
                aGetTable = "Attribute";
                JsonHelper.SaveToXMLJSONFiles(lstAttributes, BriritorARISConstants._attributes, aGetTable, GetFileNames(aGetTable, iFileCount));
            }

            if (lstRelationships?.Count > 0)
            {
                aGetTable = "Relationship";
                JsonHelper.SaveToXMLJSONFiles(lstRelationships, BriritorARISConstants._modelconnections, aGetTable, GetFileNames(aGetTable, iFileCount));
            }

            if (lstAssignments?.Count > 0)
            {
                aGetTable = "Assignment";
                JsonHelper.SaveToXMLJSONFiles(lstAssignments, BriritorARISConstants._Assignments, aGetTable, GetFileNames(aGetTable, iFileCount));
            }

            if (lstGroups?.Count > 0)
            {
                aGetTable = "Group";
                JsonHelper.SaveToXMLJSONFiles(lstGroups, BriritorARISConstants._Groups, aGetTable, GetFileNames(aGetTable, iFileCount));
            }
        }

        /// <summary>
        /// Returns a format string with {0} and {1} left to be filled in later; the doubled braces
        /// keep them literal. Example: Service S, LinkItemType T, LinkView V and ArisDB D give
        /// "S/#T/V/c.{0}.D.{1}".
        /// </summary>
        private string PrepareGUILinkURL(ARISSvcConnection oArisSvcCon) => $"{oArisSvcCon.Service}/#{oArisSvcCon.LinkItemType}/{oArisSvcCon.LinkView}/c.{{0}}.{oArisSvcCon.ArisDB}.{{1}}";

        /// <summary>
        /// Builds the output path for one table: the directory plus the file name of the first
        /// scheme item whose first entry's ImportTable equals RootNodeName, ignoring case. With no
        /// match, only the directory is returned.
        /// </summary>
        private string GetFileNames(string RootNodeName, int iFileCount)
        {
            var outDir = new System.Text.StringBuilder(AlfaARISAdifPath);
            try
            {
                for (int i = 0; i < _anImportSet.Scheme.Items.Count; i++)
                {
                    ADIF_XmlImportSet z = null;
                    // Items are either import sets themselves or entries that wrap one; anything
                    // else is skipped.
                    if (_anImportSet.Scheme.Items[i] is ADIF_XmlImportSet)
                    {
                        z = _anImportSet.Scheme.Items[i] as ADIF_XmlImportSet;
                    }
                    else if (_anImportSet.Scheme.Items[i] is ADIF_ImportEntry item)
                    {
                        z = item.ImportSet as ADIF_XmlImportSet;
                    }
                    else
                    {
                        continue;
                    }

                    // Only the first entry of each set is compared.
                    if (string.Equals(z?.Entries[0]?.ImportTable, RootNodeName, StringComparison.OrdinalIgnoreCase))
                    {
                        var filename = z?.ImportFile;
                        // A count of 0 or less keeps the configured name unchanged. Otherwise the
                        // number goes before the extension, so "Model.JSON" with count 3 becomes
                        // "Model.3.JSON". ".JSON" is matched ignoring case, and keeps its case.
                        if (iFileCount > 0)
                        {
                            filename = System.Text.RegularExpressions.Regex.Replace(z.ImportFile, @"\.JSON", $".{iFileCount}$0", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        }
                        outDir.Append(filename);
                        // The first match wins, and later sets for the same table are ignored.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // On any error, the path built so far is returned, which is usually the bare
                // directory.
                FileHelper.WriteLogs(e.GetCombinedMessageFromAllExceptions(), _LogWriter, AlfaLogEntryType.ERROR);
            }
            return outDir.ToString();
        }
    }
}
