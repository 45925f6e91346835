/*
 * Turns a publication definition into output files. Publish walks the top-level entries, places
 * each base reference on the shared parameter stack and calls PublishEntry. For query entries,
 * PublishEntry runs the query and produces one document per result row. PublishEntry and
 * GetEntryLevelDocument recurse through child entries and merge their documents into a master
 * document. Template bytes are loaded once by CreateTemplateFiles into memory streams keyed by
 * template Guid, cloned for each entry and released by Dispose, so CreateTemplateFiles must run
 * before Publish. Mapping values come from GetObjectToInsert, and the format-specific steps are
 * virtual hooks with minimal defaults here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using AlfaCore;
using AlfaCore.AlfaBinaryExport;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen;
using ImageConverterBase = PrideRen.ImageConverterBase;

namespace PrideRen
{
    /// <summary>
    /// Base class for different document generation logic.
    /// </summary>
    public class PubDefGeneratorBase : IDisposable
    {
        /// <summary>
        /// Generator that supplies the model source, the parameter stack, the temporary-file list
        /// and the view, presentation-object and legend lookups used throughout a run.
        /// </summary>
        protected AlfaPublicationGenerator pGen;
        protected AlfaPublicationDef pubDef;
        /// <summary>
        /// Model source used for class lookups, data-set reads, reference images, the current user
        /// and the verbose log writer.
        /// </summary>
        protected AlfaModelSource ms;
        /// <summary>
        /// Parameter stack shared by every step of a run. Query entries push the current row's
        /// reference under the entry's parameter name, and queries and parameter paths read from it
        /// while that row is published.
        /// </summary>
        protected AlfaParamStack paramStack;
        /// <summary>
        /// Template content keyed by template Guid. It is null until CreateTemplateFiles runs, so
        /// GetTemplateForEntry needs that call first. The streams are only ever cloned, never
        /// handed to exporters, and are disposed in Dispose.
        /// </summary>
        protected Dictionary<string, Stream> templateStreams;

        /// <summary>
        /// Fixed-width timestamp pattern: eight date digits, an underscore, six time digits and
        /// four fraction digits. It is always 19 characters long, which the file-name length budget
        /// relies on.
        /// </summary>
        protected const string dtFormatter = "yyyyMMdd_HHmmssffff";
        /// <summary>
        /// Total character budget from which the temporary path, the publication name, an extension
        /// allowance and the timestamp are subtracted when per-object file names are built.
        /// </summary>
        protected const int MAX_LENGHT = 256;
        /// <summary>
        /// When set and enabled, Gantt charts, matrices and diagrams are rendered as metafiles
        /// using these options; otherwise they are rendered as bitmaps.
        /// </summary>
        protected ImageConverterBase.MetafileOptions mfOptions;

        /// <summary>
        /// Web-based image capture is used only outside client mode and only when the publication
        /// manager has not disabled web caption publication.
        /// </summary>
        protected bool CanGetPresObjInstanceImageViaWeb => AlfaRunTimeEnv.AlfaMode != AlfaMode.Client &&
                                                                !ms.PublicationManager.WebCaptionPublicationDisabled;

        /// <summary>
        /// Method joins two or more documents that repairs to doucments
        /// created for different publication entries.
        /// </summary>
        /// <param name="aMasterDocName"> Name of the master document. This is document that
        /// will be returned as the final document. </param>
        /// <param name="aDocsToAppend"> Array of file names - usually temporary document files
        /// - that contains documents that will be appended to the master document. </param>
        private protected virtual void MergeDocuments(string aMasterDocName, IList<DocumentAppendData> aDocsToAppend)
        {
            // Appends in list order, so the master receives the documents in the order they were
            // published. With the base no-op AppendDocument, the master file is left unchanged.
            foreach (DocumentAppendData docAppendData in aDocsToAppend)
            {
                AppendDocument(aMasterDocName, docAppendData.FileName, docAppendData.SeparatePage, docAppendData.IgnoreLastSectionFormatting);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PubDefGeneratorBase"/> class.
        ///
        /// </summary>
        /// <param name="aGen">The generator that performs publication generation.</param>
        /// <param name="aPubDef">The publication definition.</param>
        public PubDefGeneratorBase(AlfaPublicationGenerator aGen, AlfaPublicationDef aPubDef)
        {
            // Only references are stored here. templateStreams stays null until
            // CreateTemplateFiles is called.
            pGen = aGen;
            ms = aGen.ModelSource;
            paramStack = aGen.ParamStack;
            pubDef = aPubDef;
        }

        public void Dispose()
        {
            // Guards against CreateTemplateFiles never having run. The dictionary itself is not
            // cleared, so later template lookups would find disposed streams.
            if (templateStreams != null)
            {
                foreach (var stream in templateStreams.Values)
                {
                    stream.Dispose();
                }
            }
        }

        public virtual string GetFileExtension()
        {
            // Virtual default; every desirable file name that PublishEntry builds ends with
            // whatever this returns.
            return ".txt";
        }

        /// <summary>
        /// Hook for adding a table of contents to a finished publication file; the base does
        /// nothing.
        /// </summary>
        public virtual void InsertTOC(string publicationFileName)
        {
        }

        public void CollectTableUsageInfo(DatabaseTablesUsage anAccumulator, AlfaReference aBaseReference)
        {
            // Collection is switched on for the whole walk and switched off in finally, so it also
            // stops when the definition has no nodes or a step throws.
            AlfaReport.StartCollectingTableUsage(anAccumulator);
            try
            {
                AlfaPublicationEntryArray nodes = pubDef.Nodes;

                if (nodes == null)
                    return;

                // Depth-first walk without recursion. Each stack level holds the enumerator of one
                // sibling list: the top enumerator is advanced, a node's children are pushed as a
                // new level, and an exhausted level is popped, which resumes its parent's
                // siblings.
                var enumeratorStack = new Stack<IEnumerator<AlfaPublicationEntry>>();
                enumeratorStack.Push(nodes.Cast<AlfaPublicationEntry>().GetEnumerator());

                while (enumeratorStack.Any())
                {
                    var enumerator = enumeratorStack.Peek();

                    if (enumerator.MoveNext())
                    {
                        AlfaPublicationEntry entry = enumerator.Current;

                        try
                        {
                            // Entries with no source value take their data from their mappings, so
                            // their mapping views are opened. Entries with a source value
                            // contribute the tables that their statement reads.
                            if (String.IsNullOrEmpty(entry.SourceValue))
                            {
                                AlfaMappingInfoArray mInfoArray = entry.Mappings;

                                if (mInfoArray != null)
                                {
                                    // The mapping tree is walked with the same enumerator-stack
                                    // scheme as the entries.
                                    var mInfoEnumeratorStack = new Stack<IEnumerator<AlfaMappingInfo>>();
                                    mInfoEnumeratorStack.Push(mInfoArray.Cast<AlfaMappingInfo>().GetEnumerator());

                                    while (mInfoEnumeratorStack.Any())
                                    {
                                        var mInfoEnumerator = mInfoEnumeratorStack.Peek();

                                        if (mInfoEnumerator.MoveNext())
                                        {
                                            AlfaMappingInfo mInfo = mInfoEnumerator.Current;
                                            // The view is only created and disposed inside the
                                            // collection window; nothing is read from it. If a
                                            // lookup throws, the catch below ends the walk of this
                                            // entry's remaining mappings.
                                            using (pGen.GetView(aBaseReference, mInfo.SourceType, mInfo.SourceValue))
                                            {
                                            }

                                            AlfaMappingInfoArray subMInfoArray = mInfo.Nodes;

                                            if (subMInfoArray != null)
                                                mInfoEnumeratorStack.Push(subMInfoArray.Cast<AlfaMappingInfo>().GetEnumerator());
                                        }
                                        else
                                        {
                                            mInfoEnumeratorStack.Pop();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Source types other than native SQL and query add nothing to the
                                // accumulator.
                                switch (entry.SourceType)
                                {
                                    case SourceType.NativeSql:
                                        // The statement is analysed into property usage, which is
                                        // gathered into a fresh usage-info object and then
                                        // translated into database tables added to anAccumulator.
                                        var queryPropertiesUsageCollector = new AlfaReportClassPropertiesUsageInfo.QueryPropertiesUsageCollector(ms, String.Empty);
                                        queryPropertiesUsageCollector.AddFromNativeSql(entry.SourceValue, false);
                                        var aCollector = new AlfaReportClassPropertiesUsageInfo();
                                        queryPropertiesUsageCollector.FillAccumulatedUsageData(aCollector);
                                        DatabaseTablesUsage.FillDatabaseTablesUsage(aCollector, ms, anAccumulator);
                                        break;

                                    case SourceType.Query:
                                        queryPropertiesUsageCollector = new AlfaReportClassPropertiesUsageInfo.QueryPropertiesUsageCollector(ms, String.Empty);
                                        queryPropertiesUsageCollector.AddFromAql(entry.SourceValue);
                                        aCollector = new AlfaReportClassPropertiesUsageInfo();
                                        queryPropertiesUsageCollector.FillAccumulatedUsageData(aCollector);
                                        DatabaseTablesUsage.FillDatabaseTablesUsage(aCollector, ms, anAccumulator);
                                        break;
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            // Failures are logged per entry and swallowed, so one bad entry does
                            // not stop the walk; the entry's children are still visited below.
                            if (LogHelper.IsErrorLoggingEnabled(LogSubjects.Publication))
                                LogHelper.WriteError(LogSubjects.Publication,
                                                     String.Format(Tr.Translate("Exception Collecting Table usage date for Entry '{0}', Exception Message: {1}, Stack Trace: {2}"),
                                                                   entry.Name, ex.Message, ex.StackTrace ?? " (no stack trace provided)"));
                        }

                        AlfaPublicationEntryArray subEntries = entry.Nodes;

                        if (subEntries != null)
                            enumeratorStack.Push(subEntries.Cast<AlfaPublicationEntry>().GetEnumerator());
                    }
                    else
                    {
                        enumeratorStack.Pop();
                    }
                }
            }
            finally
            {
                AlfaReport.StopCollectingTableUsage();
            }
        }

        internal List<AlfaPublicationGenerator.PhysicalFileInfo> Publish(AlfaReference aBaseReference, bool bSingleDocument, bool bTestDocument)
        {
            // Capacity is only the top-level entry count. Query entries can add one file per row,
            // so the list may grow beyond it.
            var fileList = new List<AlfaPublicationGenerator.PhysicalFileInfo>(pubDef.Nodes.Count);

            // Seeds the base key with an empty reference so that it exists even when the first
            // entry sets only its own parameter. Clear at the end discards everything pushed
            // during the run, including this seed.
            paramStack.Push(AlfaParamStack.BaseKey, AlfaReference.Empty);

            for (int i = 0; i < pubDef.Nodes.Count; i++)
            {
                var entry = pubDef.Nodes[i];

                // Parameter-sourced entries receive the base reference under their own parameter
                // name; all others receive it under the base key. Assignments persist across
                // iterations, so a later entry still sees a base key that an earlier entry set.
                if (entry.SourceType == SourceType.Parameter)
                {
                    paramStack[entry.ParameterName] = aBaseReference;
                }
                else
                {
                    paramStack[AlfaParamStack.BaseKey] = aBaseReference;
                }

                // PublishEntry recurses into child entries itself and returns only the files that
                // belong at the top level.
                List<AlfaPublicationGenerator.PhysicalFileInfo> publishEntryResult = PublishEntry(entry, bSingleDocument, bTestDocument);

                fileList.AddRange(publishEntryResult);
            }
            paramStack.Clear();

            return fileList;
        }

        /// <summary>
        /// An entry without a source value yields one document. A query entry yields one document
        /// per row. At top level those documents become separate files, or, for a single document,
        /// they are merged into the first row's document. At nested levels they are merged into the
        /// first row's document, whose path is returned for the parent to append.
        /// </summary>
        private List<AlfaPublicationGenerator.PhysicalFileInfo> PublishEntry(AlfaPublicationEntry anEntry, bool bSingleDocument, bool bTestDocument)
        {
            if (ms.Context.LogWriter != null && ms.Context.LogWriter.IsVerboseMode)
            {
                ms.Context.LogWriter.WriteInfo(String.Format(Tr.Translate("Begin Publishing Entry '{0}'"),
                                                             anEntry.Name));
            }

            if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                LogHelper.WriteDebug(LogSubjects.Publication,
                                     String.Format(Tr.Translate("Begin Publishing Entry '{0}'"),
                                                   anEntry.Name));

            AlfaDataSet instanceSet = null;
            var generatedPublicationEntries = new List<AlfaPublicationGenerator.PhysicalFileInfo>();

            // The exporter is opened from a cloned template and serves as the prototype for this
            // entry's documents. It is disposed when the entry is finished, after all its rows and
            // children have been published.
            using (IDocumentExporter doc = GetTemplateForEntry(anEntry))
            {
                if (String.IsNullOrWhiteSpace(anEntry.SourceValue))
                {
                    string documentFileName = GetEntryLevelDocument(anEntry, doc, bSingleDocument, bTestDocument);
                    AlfaReference baseRef = paramStack.Peek();
                    // Example: publication Sales, object image Pump 12 and entry Sheet give
                    // Sales_Pump_12_<timestamp>, and then Sales_Pump_12_<timestamp>_Sheet plus the
                    // extension.
                    string fileNameWithoutExt =  GetFileNameWithoutExt(baseRef, anEntry.Name);
                    string desirableFileName =
                        $"{fileNameWithoutExt}_{anEntry.Name}{GetFileExtension()}";
                    generatedPublicationEntries.Add(new AlfaPublicationGenerator.PhysicalFileInfo
                    {
                        PhysicalFilePath = documentFileName,
                        DesirableFileName = desirableFileName
                    });
                }
                else    // If entry is query entry
                {
                    try
                    {
                        switch (anEntry.SourceType)
                        {
                            case SourceType.Query:
                                // Both source types run through GetDataSetFromQuery against the
                                // current parameter stack. Any other source type leaves
                                // instanceSet null.
                                instanceSet = GetDataSetFromQuery(anEntry.SourceValue, QueryInfo.QueryType.AQL, false);
                                break;

                            case SourceType.NativeSql:
                                instanceSet = GetDataSetFromQuery(anEntry.SourceValue, QueryInfo.QueryType.Native, false);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged at debug level and rethrown as a publication
                        // exception that carries the entry. Nothing in Publish or
                        // GetEntryLevelDocument catches it, so it propagates out of Publish.
                        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                            LogHelper.WriteDebug(LogSubjects.Publication,
                                                 String.Format(Tr.Translate("Exception Publishing Entry '{0}', Exception Message: {1}, Stack Trace: {2}"),
                                                               anEntry.Name, ex.Message, ex.StackTrace ?? " (no stack trace provided)"));
                        throw new AlfaPublicationGenerationException(ex.Message) { Node = anEntry };
                    }

                    // Publish all child entries
                    AlfaPublicationGenerator.PhysicalFileInfo masterFileInfo = null;
                    var publishedDocs = new List<DocumentAppendData>();

                    // In test mode the row count is capped. A limit of 0 gives 1 row, and a limit
                    // of 5 against 3 rows gives 3. Otherwise every row is published.
                    int testSetSize = instanceSet.Count;

                    if (bTestDocument)
                    {
                        testSetSize = pubDef.TestDataSetSizeLimit > 0 ? pubDef.TestDataSetSizeLimit : 1;
                        testSetSize = Math.Min(testSetSize, instanceSet.Count);
                    }

                    for (int i = 0; i < testSetSize; i++)
                    {
                        AlfaReference objRef = instanceSet[i].Reference;

                        // The row's reference stays under the entry's parameter name while its
                        // document and children are produced, so their mappings and queries
                        // resolve against this row. The Pop at the end of the iteration removes
                        // it.
                        paramStack.Push(anEntry.ParameterName, objRef);
                        if (ms.Context.LogWriter != null && ms.Context.LogWriter.IsVerboseMode)
                        {
                            ms.Context.LogWriter.WriteInfo(String.Format(Tr.Translate("Publishing Object '{0}'"),
                                                                         objRef.ToSqlString()));
                        }

                        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                            LogHelper.WriteDebug(LogSubjects.Publication,
                                                 String.Format(Tr.Translate("Publishing Object '{0}'"), objRef.ToSqlString()));

                        string documentFileName = GetEntryLevelDocument(anEntry, doc, bSingleDocument, bTestDocument);
                        // An empty path, such as the base GetDocumentWithMappings returns,
                        // produces no file and no append for that row.
                        if (!string.IsNullOrEmpty(documentFileName))                        
                        {
                            // A parent that is the publication definition itself marks a top-level
                            // entry.
                            if (anEntry.Parent is AlfaPublicationDef)   // If entry document is on first level of publication definition
                            {
                                if (!bSingleDocument)
                                {
                                    // Separate files are named after the base reference, falling
                                    // back to the row's own object when the base key holds an
                                    // empty reference.
                                    AlfaReference refForName = paramStack[AlfaParamStack.BaseKey];
                                    if (refForName.IsEmpty)
                                        refForName = objRef;

                                    string fileNameWithoutExt = GetFileNameWithoutExt(refForName, anEntry.Name);
                                    string desirableFileName = $"{fileNameWithoutExt}_{anEntry.Name}{GetFileExtension()}";

                                    generatedPublicationEntries.Add(new AlfaPublicationGenerator.PhysicalFileInfo
                                    {
                                        PhysicalFilePath = documentFileName,
                                        DesirableFileName = desirableFileName
                                    });
                                }
                                else if (masterFileInfo == null)
                                {
                                    // The merged file is named from the top-level parent, the row
                                    // count and the entry. For example, 12 rows of entry Sheet
                                    // under Sales give Sales_12Objects_Sheet_<timestamp> plus the
                                    // extension, with Objects translated. The count is the full
                                    // result size, not the capped test size.
                                    string objectsName = $"{instanceSet.Rows.Count}{Tr.Translate("Objects")}";
                                    string desirableFileName = $"{anEntry.TopParent.Name}_{objectsName}_{anEntry.Name}_{DateTime.Now.ToString(dtFormatter)}" + GetFileExtension();

                                    var FileInfo = new AlfaPublicationGenerator.PhysicalFileInfo
                                    {
                                        PhysicalFilePath = documentFileName,
                                        DesirableFileName = desirableFileName
                                    };
                                    generatedPublicationEntries.Add(FileInfo);
                                    masterFileInfo = FileInfo;
                                }
                                else
                                {
                                    // Later rows are queued for appending to the first row's
                                    // document and registered as temporary files, because their
                                    // content ends up inside the master.
                                    publishedDocs.Add(new DocumentAppendData
                                    {
                                        FileName = documentFileName,
                                        SeparatePage = anEntry.SeparatePage,
                                        IgnoreLastSectionFormatting = false
                                    });

                                    pGen.TmpFiles.Add(documentFileName);
                                }
                            }
                            else // Else document will be a part of higher level document
                            {
                                // Nested rows go into the first row's document. That document is
                                // returned under its own physical file name so that the parent
                                // entry can append it into its own document.
                                if (masterFileInfo == null)
                                {
                                    masterFileInfo = new AlfaPublicationGenerator.PhysicalFileInfo
                                    {
                                        PhysicalFilePath = documentFileName,
                                        DesirableFileName = Path.GetFileName(documentFileName)
                                    };
                                    generatedPublicationEntries.Add(masterFileInfo);
                                }
                                else
                                {
                                    publishedDocs.Add(new DocumentAppendData
                                    {
                                        FileName = documentFileName,
                                        SeparatePage = anEntry.SeparatePage,
                                        IgnoreLastSectionFormatting = false
                                    });

                                    pGen.TmpFiles.Add(documentFileName);
                                }
                            }
                        }

                        paramStack.Pop();
                    }

                    // Merge master document with all published
                    if (masterFileInfo != null)
                    {
                        // Appending happens only after all rows are produced, so the documents are
                        // merged in row order.
                        MergeDocuments(masterFileInfo.PhysicalFilePath, publishedDocs);
                    }
                }

                // Remove entries parameter from stack
                if (instanceSet != null)
                {
                    // This runs only once a query has succeeded. The per-row values were already
                    // popped, and this drops any value still held under the parameter name.
                    paramStack.Remove(anEntry.ParameterName);
                }
            }
            if (ms.Context.LogWriter != null && ms.Context.LogWriter.IsVerboseMode)
            {
                ms.Context.LogWriter.WriteInfo(String.Format(Tr.Translate("End Publishing Entry '{0}'"), anEntry.Name));
            }

            return generatedPublicationEntries;
        }

        /// <summary>
        /// Convenience overload that never ignores the last section's formatting.
        /// </summary>
        private void AppendDocument(string documentA, string documentB, bool bSeparatePage)
        {
            this.AppendDocument(documentA, documentB, bSeparatePage, false);
        }

        /// <summary>
        /// Hook for appending documentB onto documentA in place. bSeparatePage comes from the
        /// appended entry's SeparatePage flag, and every caller in this class passes false for
        /// bIgnoreLastSectionFormatting. The base does nothing.
        /// </summary>
        public virtual void AppendDocument(string documentA, string documentB, bool bSeparatePage, bool bIgnoreLastSectionFormatting)
        {
        }

        /// <summary>
        /// Fails when the entry has no template assigned, or when its Guid is not among the loaded
        /// streams; that includes empty templates, which CreateTemplateFiles skips.
        /// </summary>
        private IDocumentExporter GetTemplateForEntry(AlfaPublicationEntry anEntry)
        {
            if (!anEntry.HasTemplate) {
                throw new AlfaPublicationGenerationException(Tr.Translate("A publication template has not been assigned."), anEntry);
            }

            templateStreams.TryGetValue(anEntry.TemplateGuid, out Stream templateStream);

            if (templateStream == null) {
                throw new AlfaPublicationGenerationException(string.Format(Tr.Translate("The publication entry template {0} could not be found."), anEntry.TemplateName), anEntry);
            }
            // Must clone the template. Copying templateStream to memory steam 
            // doesn't work when generating multiple documents on a test server. 
            using (Stream tmpStream = CloneStream(templateStream)) {
                // The clone is disposed as soon as OpenTemplate returns, so an override must
                // finish reading the stream, or copy it, before returning.
                return OpenTemplate(tmpStream, anEntry.TemplateGuid);
            }
        }

        /// <summary>
        /// Rewinds the source first, because earlier clones leave it at its end, so the source must
        /// support seeking. The copy is rewound so that its reader starts at the first byte.
        /// </summary>
        private static Stream CloneStream(Stream aSource)
        {
            aSource.Seek(0L, SeekOrigin.Begin);
            var newStream = new MemoryStream();
            aSource.CopyTo(newStream);
            newStream.Seek(0L, SeekOrigin.Begin);
            return newStream;
        }

        /// <summary>
        /// Hook that turns template bytes into an exporter. The base returns null, which the using
        /// block in PublishEntry accepts.
        /// </summary>
        protected virtual IDocumentExporter OpenTemplate(Stream aStream, string aTemplateGuid)
        {
            return null;
        }

        /// <summary>
        /// Builds the entry's own document from the prototype, then publishes each child entry
        /// recursively and appends the children's files to it in child order.
        /// </summary>
        private string GetEntryLevelDocument(AlfaPublicationEntry anEntry, IDocumentExporter aDocPrototype, bool bSingleDocument, bool bTestDocument)
        {
            string resultDocName = GetDocumentWithMappings(anEntry, aDocPrototype);
                    
            var publishedDocs = new List<DocumentAppendData>();

            foreach (AlfaPublicationEntry childEntry in anEntry.Nodes)
            {
                // Child results with empty paths are dropped. Each kept file is appended with the
                // child's SeparatePage flag and registered as temporary, since its content is
                // merged into resultDocName.
                IEnumerable<string> publishEntryResult = PublishEntry(childEntry, bSingleDocument, bTestDocument).Select(ffi => ffi.PhysicalFilePath).Where(s => s.HasContent());
                foreach (string filePath in publishEntryResult) {
                    publishedDocs.Add(new DocumentAppendData {
                        FileName = filePath,
                        SeparatePage = childEntry.SeparatePage,
                        IgnoreLastSectionFormatting = false
                    });
                    pGen.TmpFiles.Add(filePath);
                }
            }

            MergeDocuments(resultDocName, publishedDocs);

            return resultDocName;
        }

        /// <summary>
        /// Loads each non-empty template into a memory stream keyed by its Guid. Scanning runs only
        /// when it is requested and a scanner is available, and the first template that fails
        /// aborts the load. A repeated Guid makes Dictionary.Add throw.
        /// </summary>
        internal void CreateTemplateFiles(bool bScanForMalware)
        {
            AlfaPublicationTemplateInfoArray templates = pubDef.Templates;

            // The dictionary is replaced on each call; streams from an earlier call are not
            // disposed here.
            templateStreams = new Dictionary<string, Stream>(templates.Count);
            bool antiMalwareScan = bScanForMalware && AntiMalwareScan.IsScanAvailable();

            foreach (AlfaPublicationTemplateInfo template in templates)
            {
                if (!template.IsEmpty)
                {
                    byte[] content = template.Content;
                    if (antiMalwareScan)
                    {
                        if (!AntiMalwareScan.ScanBuffer(content, template.Name))
                        {
                            throw new AlfaSolutionException(string.Format(Tr.Translate("The template {0} has failed the malware scan and cannot be used for the publication."), template.Name));
                        }
                    }
                    // MemoryStream over a byte array reads that array directly, so the template's
                    // content array backs the stream.
                    var stream = new MemoryStream(content);
                    templateStreams.Add(template.Guid, stream);
                }
            }
        }

        /// <summary>
        /// Yields only an underscore, the timestamp and .zip, with no publication or object name.
        /// </summary>
        public string GetZipFileName()
        {
            return ($"_{DateTime.Now.ToString(dtFormatter)}.zip");
        }

        /// <summary>
        /// Because the public array overload passes -1, this yields the summary form. For example,
        /// three references give Name_3Objects_&lt;timestamp&gt;.zip, and a null array gives
        /// Name_0Objects_&lt;timestamp&gt;.zip.
        /// </summary>
        public string GetPublicationZipFileName(AlfaRefArray aBaseRefArray)
        {
            string fileNameWithoutExt = GetFileNameWithoutExt(aBaseRefArray, "");
            return ($"{fileNameWithoutExt}.zip");
        }

        /// <summary>
        /// Uses per-object naming with an empty entry name, so no entry length is charged against
        /// the length budget.
        /// </summary>
        public string GetPublicationZipFileName(AlfaReference aBaseRef)
        {
            string fileNameWithoutExt = GetFileNameWithoutExt(aBaseRef, "");
            return ($"{fileNameWithoutExt}.zip");
        }

        public string GetFileNameWithoutExt(AlfaRefArray aBaseRefArray, string anEntryName)
        {
            // Passing -1 makes the private overload take its summary branch.
            return GetFileNameWithoutExt(aBaseRefArray, anEntryName, -1);
        }


        private string GetFileNameWithoutExt(AlfaRefArray aBaseRefArray, string anEntryName, int iRefIndex)
        {
            string resultString = string.Empty;

            // The -1 test comes first, so the later tests never index the array with -1, and a
            // null array is counted as 0 objects by the null-conditional below.
            if ((iRefIndex == -1) ||
                (aBaseRefArray == null) ||
                (aBaseRefArray.Count == 0) ||
                aBaseRefArray[iRefIndex].IsEmpty)
            {
                string objDescription = $"{aBaseRefArray?.Count ?? 0}{Tr.Translate("Objects")}";
                resultString = $"{pubDef.Name}_{objDescription}_{DateTime.Now.ToString(dtFormatter)}";
                // Sanitising runs after the timestamp is added, so characters in the publication
                // name that file names reject are handled here.
                resultString = Utils.ToValidFileName(resultString);
            }
            else
            {
                if (iRefIndex == -1)
                    iRefIndex = 0;

                resultString = GetFileNameWithoutExt(aBaseRefArray[iRefIndex], anEntryName);
            }

            return resultString;
        }

        protected virtual string GetDocumentWithMappings(AlfaPublicationEntry anEntry, IDocumentExporter aDocPrototype)
        {
            return "";
        }

        /// <summary>
        /// Builds publication_object_timestamp for a reference, or publication_timestamp without
        /// one, within a length budget. The budget is MAX_LENGHT minus the temporary path, minus
        /// the publication name plus 11, minus the timestamp plus 1. For example, a 40-character
        /// path and a 20-character name leave 256-40-31-20 = 165.
        /// </summary>
        private string GetFileNameWithoutExt(AlfaReference aRef, string anEntryName)
        {
            //  File name (with extension is limited to 260 characters  
            //  format directory:\\poolName(13)\\objectName_publicationName_timestamp(18)_File extension(5)
            //  what is _+pool name + _ +object name + extension
            //  name the \\ should be not counted
            //  GetObjectImage take length of object name (pool + object) is limited to 100
            //  max file name have to be -10 char

            int maxDesirableFilenameLen = MAX_LENGHT;
            maxDesirableFilenameLen -= AlfaRunTimeEnv.TmpPhysicalPath.Length;                                                                          //File Path
            maxDesirableFilenameLen -= pubDef.Name.Length + 1 + 10;                                                                                   //Publication Name + '_' + Extension Length (.ppt)
            // The timestamp has a fixed length, so this separate DateTime.Now call yields the same
            // length as dt_stamp below.
            maxDesirableFilenameLen -= DateTime.Now.ToString(dtFormatter).Length + 1; 

            string dt_stamp = DateTime.Now.ToString(dtFormatter);
            string resultString = string.Empty;

            // Without an object, the name is the publication name, cut to the budget when the
            // budget is positive, followed by an underscore and the timestamp. An empty
            // publication name yields only the timestamp.
            if (aRef.IsEmpty)
            {
                resultString = pubDef.Name;

                if ((resultString.Length > maxDesirableFilenameLen) && (maxDesirableFilenameLen > 0))
                {
                    resultString = resultString.Remove(maxDesirableFilenameLen);
                }

                if (!string.IsNullOrEmpty(resultString))
                    resultString += "_";

                resultString += dt_stamp;
            }
            else
            {
                string poolName = pubDef.Name;
                string belName = ms.GetRefImage(aRef).Image;

                // The entry name's length is charged only on the object path.
                maxDesirableFilenameLen -= anEntryName.Length;

                //  Replaces not allowed symbols in BEL name to '_'.
                var replacePattern = new Regex("[^a-zA-Z0-9]");
                // Each character outside A-Z, a-z and 0-9, including spaces and accented letters,
                // becomes an underscore; for example, Pump #12 becomes Pump__12.
                belName = replacePattern.Replace(belName, "_");

                // An image that was empty or wholly non-alphanumeric is replaced by the class name
                // and the reference string. Those are not filtered by the regex, only by the final
                // ToValidFileName.
                if (belName.Replace("_", "") == string.Empty)
                {
                    belName = $"{ms.GetClassName(aRef)} {aRef.ToRefString()}";
                }

                // A negative budget drops the object name. With a budget of -5 and a 20-character
                // publication name, the name is cut to 15 characters and the result is
                // Name_<timestamp>. When the overflow reaches the name's length, only the
                // timestamp is used.
                if (maxDesirableFilenameLen < 0)
                {
                    //  parentheses exceeded filename leng - cute pool name
                    if ((maxDesirableFilenameLen * (-1)) < poolName.Length)
                    {
                        poolName = poolName.Substring(0, poolName.Length + maxDesirableFilenameLen);
                        resultString = String.Format("{0}_{1}", poolName, dt_stamp);
                    }
                    // parentheses exceeded filename after cuting new string isn't build
                    else
                    {
                        resultString = dt_stamp;
                    }
                }
                else
                {
                    // Otherwise only the object image is truncated to the budget. For example, a
                    // budget of 159 keeps at most 159 characters of it, and the result is
                    // publication_object_timestamp.
                    if (belName.Length > maxDesirableFilenameLen)
                    {
                        // cuting to standard length of bel.Image string
                        belName = belName.Remove(maxDesirableFilenameLen);
                    }

                    resultString =
                        String.Format("{0}_{1}_{2}",
                                    poolName,
                                    belName,
                                    dt_stamp);
                }
            }

            resultString =
                Utils.ToValidFileName(resultString);

            return resultString;
        }

        /// <summary>
        /// Turns a mapping's data set into what the exporter inserts: a string for the delimited
        /// and formatted styles, and the data set itself for the data-set style. Null or empty
        /// input, and any other style, yield null.
        /// </summary>
        protected virtual object GetFormattedObject(AlfaDataSet aDs, AlfaMappingInfo aMappingInfo)
        {
            object targetObject = null;

            if (AlfaDataSet.IsNullOrEmpty(aDs))
            {
                return targetObject;
            }

            switch (aMappingInfo.StringFormattingType)
            {
                case AlfaMappingInfo.MappingStringFormatting.DelimitedString:
                    // The two-character sequences backslash-r and backslash-n in the configured
                    // delimiter become a real carriage return and line feed, so a delimiter typed
                    // as a semicolon plus backslash-n breaks lines.
                    string delimiter = aMappingInfo.StringDelimiter.Replace("\\r", "\r").Replace("\\n", "\n");
                    string result = string.Empty;
                    if (aMappingInfo.UseNewLineForEachRow)
                    {
                        // With one line per row, the whole set is combined in one call using the
                        // comma-joined column names and the delimiter.
                        result = aDs.GetCombinedString(aDs.Columns.ToCommaString(), delimiter);
                    }
                    else
                    {
                        for (int i = 0; i < aDs.Count; i++)
                        {
                            // Otherwise a delimiter is added before a row only once the result is
                            // non-empty, so a leading row that combines to nothing does not cause
                            // a leading delimiter.
                            if (!String.IsNullOrEmpty(result))
                                result += delimiter;

                            result += aDs.GetCombinedString(aDs[i].Values, delimiter, true);

                        }
                    }


                    targetObject = result;

                    break;

                case AlfaMappingInfo.MappingStringFormatting.FormattedString:
                    result = string.Empty;
                    string formatString = aMappingInfo.StringFormat;
                    // Escapes are handled as for the delimiter. Each row is formatted by
                    // GetFormatImage, and a CRLF separates rows only when UseNewLineForEachRow is
                    // set; otherwise the row texts run together.
                    formatString = formatString.Replace("\\r", "\r").Replace("\\n", "\n");
                    for (int i = 0; i < aDs.Count; i++)
                    {
                        if (aMappingInfo.UseNewLineForEachRow && result != string.Empty)
                        {
                            result += "\r\n";
                        }
                        result += aDs.GetFormatImage(i, aDs.Columns, formatString);
                    }

                    targetObject = result;

                    break;
                case AlfaMappingInfo.MappingStringFormatting.DataSet:
                    // Data set mappings hand back the whole data set, leaving its layout to the
                    // exporter.
                    targetObject = aDs;
                    break;
            }

            return targetObject;
        }

        /// <summary>
        /// Expands {path} placeholders by resolving each path with GetValueFromParameter, while {{
        /// and }} stand for literal braces. For example, Owner {P.Name} {{x}} gives Owner, the Name
        /// value, a space and {x}. An undefined or null value inserts nothing, and an empty text
        /// returns an empty string.
        /// </summary>
        protected string GetFormattedText(string aText)
        {
            int textStartInd = 0;
            string targetString = "";
            int iStrLen = aText.Length;
            bool bOpenBracketFound = false;

            int i = 0;
            for (; ; i++)
            {
                // Reaching the end inside an open placeholder is an error; otherwise any remaining
                // plain text is flushed.
                if (i == iStrLen)
                {
                    if (bOpenBracketFound)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Unexpected end of text (no closing brace) in format string '{0}'."), aText));
                    }
                    else
                    {
                        if (i != textStartInd)
                        {
                            targetString += aText.Substring(textStartInd, i - textStartInd);
                        }

                        break;
                    }
                }

                if (aText[i] == '{')
                {
                    // A brace while one is already open, or a brace as the last character, is
                    // rejected, so placeholders cannot nest.
                    if (bOpenBracketFound || i == iStrLen - 1)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Invalid symbol {{ in position {0} in the format string '{1}'"), i.ToString(), aText));
                    }

                    targetString += aText.Substring(textStartInd, i - textStartInd);

                    // A doubled opening brace becomes one literal brace and the second brace is
                    // skipped; a single one starts a placeholder after the brace.
                    if (aText[i + 1] == '{')
                    {
                        targetString += "{";
                        i++;
                    }
                    else
                    {
                        bOpenBracketFound = true;
                    }

                    textStartInd = i + 1;
                }
                else if (aText[i] == '}')
                {
                    if (!bOpenBracketFound)
                    {
                        // Outside a placeholder, a closing brace must be doubled; a single one
                        // throws.
                        if (i < iStrLen - 1 && aText[i + 1] == '}')
                        {
                            targetString += aText.Substring(textStartInd, i - textStartInd);
                            targetString += "}";
                            i++;
                            textStartInd = i + 1;
                        }
                        else
                        {
                            throw new PrideRenException(string.Format(Tr.Translate("Invalid symbol {{ in position {0} in the format string '{1}'"), i.ToString(), aText));
                        }
                    }
                    else
                    {
                        // Inside a placeholder, the first closing brace ends it, so }} is not an
                        // escape there. An empty placeholder {} passes an empty path, which
                        // GetValueFromParameter rejects.
                        string valueStr = aText.Substring(textStartInd, i - textStartInd);
                        textStartInd = i + 1;

                        AlfaValue aValue = GetValueFromParameter(valueStr, "");

                        string targetValue = "";
                        if (aValue != null && aValue.Defined())
                        {
                            targetValue = aValue.ToTranslatedString();
                        }

                        targetString += targetValue;

                        bOpenBracketFound = false;
                    }
                }
            }

            return targetString;
        }

        /// <summary>
        /// Runs an AQL or native statement with parameters taken from the stack for that query
        /// type, and with the base-key reference as the query's reference. SetRowReference and
        /// RemoveEmptyParams are switched on, and PublishEntry reads each returned row's Reference.
        /// </summary>
        protected AlfaDataSet GetDataSetFromQuery(string aQueryString, QueryInfo.QueryType aQueryType, bool bFromMappingLevel)
        {
            NameValueCollection sqlParams = paramStack.GetSqlParamList(aQueryType);
            AlfaReference refToSendToQuery = paramStack[AlfaParamStack.BaseKey];
            var genQueryExec = new GeneralQueryExecutor(ms);
            genQueryExec.SetRowReference = true;
            genQueryExec.RemoveEmptyParams = true;
            return genQueryExec.ExecuteQuery(aQueryString, string.Empty, refToSendToQuery, AlfaReference.Empty, sqlParams);
        }

        /// <summary>
        /// Resolves a dotted path. The first segment names a stack parameter, with an optional @ or
        /// : prefix, or one of CURRENT_USER, CURRENT_MANDATE, CURRENT_PROFILE and TODAY, matched
        /// case-insensitively. Each further segment reads a property of the object reached so far;
        /// for example, CURRENT_USER.X.Y reads reference X of the current user and then Y of that
        /// object.
        /// </summary>
        protected AlfaValue GetValueFromParameter(string aParamPath, string anEntryName)
        {
            AlfaValue aValue = null;

            string[] paramStringArray = aParamPath.Split('.');
            // Split always returns at least one element, so only a blank path triggers this error.
            if (string.IsNullOrWhiteSpace(aParamPath) || paramStringArray.Length == 0)
            {
                throw new PrideRenException(string.Format(Tr.Translate("No final property found in statement '{0}'."), aParamPath));
            }

            AlfaReference aCurrRef = AlfaReference.Empty;
            string paramName = paramStringArray[0];
            AlfaValue paramValue = null;

            if (paramName.StartsWith("@") || paramName.StartsWith(":"))
            {
                // TrimStart removes the whole leading run of @ and : characters, so @:P and P name
                // the same parameter.
                paramName = paramName.TrimStart('@', ':');
            }

            // Only the switch uses the upper-cased name; the stack lookup in the default case uses
            // the name as written after prefix removal.
            string paramWithoutPrefix = paramName.ToUpperInvariant();

            switch (paramWithoutPrefix)
            {
                case "CURRENT_USER":
                    paramValue = new AlfaRefValue(ms.Context.GetCurrentUser().Reference);
                    break;

                case "CURRENT_MANDATE":
                    paramValue = new AlfaIntValue(ms.Context.GetCurrentUser().CurrentMandate);
                    break;

                case "CURRENT_PROFILE":
                    paramValue = new AlfaRefValue(ms.Context.GetCurrentUserProfile());
                    break;

                case "TODAY":
                    paramValue = new AlfaDateTimeValue(DateTime.Today, AlfaValueType.Date);
                    break;

                case AlfaParamStack.BaseKey:
                    aCurrRef = paramStack[AlfaParamStack.BaseKey];
                    break;

                default:
                    aCurrRef = paramStack[paramName];
                    break;
            }

            // A single segment returns paramValue, which is set only for the built-in names, so a
            // plain stack parameter without a property path yields null.
            if (paramStringArray.Length == 1)  // If path consist only from parameter
            {
                return paramValue;
            }

            // When no stack reference was found, only a reference-valued built-in, the current
            // user or the current profile, can start the walk. Mandate and date values throw here.
            if (aCurrRef == null || aCurrRef.IsEmpty)  // If we need to use values instead of references in query.
            {
                if (paramValue == null || !paramValue.IsReference())
                {
                    throw new PrideRenException(string.Format(Tr.Translate("No reference property {0} is available in the statement {1}"), paramStringArray[0], aParamPath));
                }

                aCurrRef = ((AlfaRefValue)paramValue).Datum;
            }

            // process all property path levels
            for (int i = 1; i < paramStringArray.Length; i++)
            {
                // Reaching an empty reference partway, such as an unset link, ends the walk with
                // an empty string value rather than an error.
                if (aCurrRef == null || aCurrRef.IsEmpty)
                {
                    aValue = new AlfaStrValue();
                    break;
                }

                AlfaClass aClass = ms.Context.FindClassById(aCurrRef.ClassId);
                if (aClass == null)
                {
                    throw new PrideRenException(string.Format(Tr.Translate("Class {0} not found in the statement {1}"), paramName, aParamPath));
                }

                AlfaProperty aProperty = aClass.GetProperty(paramStringArray[i]);

                if (aProperty == null)
                {
                    throw new PrideRenException(string.Format(Tr.Translate("Property not found {0} in statement {1}"), paramStringArray[i], aParamPath));
                }

                // Each level reads one property of one instance. No rows means the instance was
                // not found, which is an error.
                var sel = new AlfaSelectSql(aClass.Name, aCurrRef, aProperty.Name);
                AlfaDataSet ds = ms.Context.GetDataSet(sel);

                if (ds.Count == 0)
                {
                    throw new PrideRenException(string.Format(Tr.Translate("Instance {0} not found used in statement {1}"), aProperty.Name, aParamPath));
                }

                if (i < paramStringArray.Length - 1)  // If it is middle level, then result should be reference value
                {
                    if (aProperty.Type != AlfaValueType.Reference)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("No reference property {0} is available in the statement {1}"), aProperty.Name, aParamPath));
                    }

                    // The reference-string system property is read as text and parsed into a
                    // reference, not read as a reference; the last segment below does the same.
                    if (aProperty.Name.Equals(AlfaMandatorySystemNames.PropName.REFSTR))
                        aCurrRef = new AlfaReference(ds.GetString(0, aProperty.Name));
                    else
                        aCurrRef = ds.GetReference(0, aProperty.Name);

                    paramName = aProperty.Name;

                    continue;
                }
                else
                {
                    if (aProperty.Name.Equals(AlfaMandatorySystemNames.PropName.REFSTR))
                        aValue = new AlfaRefValue(new AlfaReference(ds.GetString(0, aProperty.Name)));
                    else
                        aValue = ds.GetValue(0, aProperty.Name);
                }

            }

            return aValue;
        }

        /// <summary>
        /// Returns what an exporter should insert for a presentation object. That is a web-captured
        /// image when that route is allowed and the object has web export settings, otherwise a
        /// per-type rendering, a data set or an error message string. Images shorter than 10 pixels
        /// count as no content, and unlisted types return null.
        /// </summary>
        protected object GetPresentationObjectContent(AlfaPresentationObject aPO)
        {
            object returnObject;

            var webExportSettings = CanGetPresObjInstanceImageViaWeb ? aPO.GetWebExportSettings() : null;
            if (webExportSettings != null)
            {
                // On this route, a missing or too-short image returns null at once, with no
                // fallback to the per-type rendering.
                System.Drawing.Image im = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(aPO, aPO.BaseReference, null);       //  uses browser now
                if (im == null || im.Size.Height < 10)
                    return null;
                return im;
            }

            returnObject = null;

            switch (aPO)
            {
                case AlfaPresentationDataSet aDataSet:
                    // The data set's own data is preferred, then its control's.
                    returnObject = aDataSet.DataSet ?? aDataSet.Control.DataSet;
                    break;

                case AlfaPresentationGanttDiagram aGanttDiagram:
                    // A caption bar exception is returned as its message text instead of an image.
                    if (aGanttDiagram.CaptionBarException != null)
                        returnObject = aGanttDiagram.CaptionBarException.Message;

                    else
                    {
                        AlfaPOImage image = null;
                        // The layout is created before the converter renders; the converter is
                        // disposed once the image has been taken from it.
                        aGanttDiagram.CreateLayout();

                        using (var conv = new GanttDiagramConverter(aGanttDiagram))
                        {
                            if (mfOptions != null && mfOptions.Enabled)
                            {
                                conv.MFOptions = mfOptions;
                                image = conv.GetMetafile();
                            }
                            else
                            {
                                image = conv.GetBitmap();
                            }
                        }

                        if (image != null && image.Size.Height >= 10)
                            returnObject = image;
                    }

                    break;

                case AlfaMatrix aMatrix:

                    AlfaPOImage imageFromMatrix = GetImageFromMatrix(aMatrix);

                    if (imageFromMatrix != null && imageFromMatrix.Size.Height >= 10)
                        returnObject = imageFromMatrix;

                    break;

                case AlfaPresentationDiagram aDiagram:
                    // The diagram is truncated before rendering; it is rendered as a metafile or a
                    // bitmap depending on mfOptions.
                    aDiagram.TruncateDiagramSize();

                    AlfaPOImage diagramImage = null;

                    if (mfOptions != null && mfOptions.Enabled)
                    {
                        aDiagram.Converter.MFOptions = mfOptions;
                        diagramImage = aDiagram.Converter.GetMetafile();
                    }
                    else
                    {
                        diagramImage = aDiagram.Converter.GetBitmap();
                    }

                    if (diagramImage != null && diagramImage.Size.Height >= 10)
                        returnObject = diagramImage;

                    break;

                case AlfaPresentationTreeDiagram aDiagram:
                    using (var conv = new PresentationTreeDiagramConverter(aDiagram, null))
                    {
                        // The canvas is the measured lane bounds plus the margin on both sides.
                        // For example, a right edge of 300 and a margin of 10 give a width of 320,
                        // drawn from origin 0,0.
                        conv.MeasureGraph();
                        System.Drawing.RectangleF bounds = conv.LaneBoundRect;
                        var size = new System.Drawing.Size((int)(bounds.Right + aDiagram.Margin * 2),
                            (int)(bounds.Bottom + aDiagram.Margin * 2));
                        System.Drawing.Point p = new System.Drawing.Point(0, 0);
                        AlfaPOImage image = null;

                        if (mfOptions != null && mfOptions.Enabled)
                        {
                            conv.MFOptions = mfOptions;
                            image = conv.GetMetafile(size, p);
                        }
                        else
                        {
                            image = conv.GetBitmap(size, p);
                        }

                        if (image != null && image.Size.Height >= 10)
                            returnObject = image;
                    }

                    break;

                case AlfaPresentationBusinessGraphics businessGraphics:

                    // Business graphics have no local renderer here, so without the web route they
                    // yield null.
                    System.Drawing.Image graphImage = (CanGetPresObjInstanceImageViaWeb ? businessGraphics.GetWebExportSettings() : null) != null ?
                        AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(businessGraphics, businessGraphics.BaseReference, null) : null;

                    if (graphImage != null && graphImage.Size.Height >= 10)
                        returnObject = graphImage;

                    break;

                case AlfaPublicationGenerator.PublicationAlfaPresentationObjectImageHolder returnObjectHolder:

                    // A holder with an error message yields the message instead of its image.
                    if (StringExtensions.IsEmptyOrNull(returnObjectHolder.ErrorMessage))
                        returnObject = returnObjectHolder.PresentationObjectImage;
                    else
                        returnObject = returnObjectHolder.ErrorMessage;

                    break;
            }

            return returnObject;
        }

        /// <summary>
        /// Creates the layout before reading the size, and renders without the selection highlight:
        /// as a metafile when mfOptions is enabled, otherwise as a bitmap. The result may be null
        /// and is not size-checked here.
        /// </summary>
        protected AlfaPOImage GetImageFromMatrix(AlfaMatrix aMatrix)
        {
            aMatrix.CreateLayout();
            System.Drawing.Size size = aMatrix.GetSize();
            var matrixConverter = new MatrixConverter(aMatrix);
            matrixConverter.DrawSelection = false;
            AlfaPOImage image = null;

            if (mfOptions != null && mfOptions.Enabled)
            {
                matrixConverter.MFOptions = mfOptions;
                image = matrixConverter.GetMetafile(size);
            }
            else
            {
                image = matrixConverter.GetBitmap(size);
            }

            return image;
        }

        /// <summary>
        /// True when a row's child rows reference an object whose class derives from the user
        /// project class. Null or empty sets, and sets of more than 100 rows, return false without
        /// inspecting rows; for example, 101 rows give false even if projects are present.
        /// </summary>
        protected bool IsDiagramDataSet(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return false;

            if (ds.Count > 100)
                return false;

            for (int i = 0; i < ds.Count; i++)
            {
                var childRowList = new AlfaDataSetRowArray();
                // A fresh list per top-level row keeps each row's children separate. Classes that
                // cannot be found are skipped rather than treated as errors.
                ds[i].GetAllChildRows(childRowList);

                for (int j = 0; j < childRowList.Count; j++)
                {
                    AlfaReference objRef = childRowList[j].Reference;
                    AlfaClass aClass = ms.Context.FindClassById(objRef.ClassId);

                    if (aClass != null && aClass.HasParent(AlfaMandatorySystemNames.ClassName.UserProject))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Produces the value for one mapping: a presentation object or its legend, a formatted
        /// query result, a parameter path value or an expanded format text. Source types not listed
        /// return null.
        /// </summary>
        protected object GetObjectToInsert(AlfaPublicationEntry anEntry, AlfaMappingInfo mInfo, AlfaReference aParentBaseRef)
        {
            object mInfoObject = null;
            AlfaPresentationObject presObj = null;
            switch (mInfo.SourceType)
            {
                case AlfaMappingInfo.MappingSourceType.CustomReport:
                case AlfaMappingInfo.MappingSourceType.GraphicView:
                case AlfaMappingInfo.MappingSourceType.GraphicViewLegend:
                case AlfaMappingInfo.MappingSourceType.CustomReportLegend:

                    // The object is looked up under the parent base reference. Legend types pass
                    // presObj to GetPOLegend even when this lookup returned null.
                    presObj = pGen.GetPresObject(aParentBaseRef, mInfo.SourceType, mInfo.SourceValue);

                    if (presObj != null)
                        _ = presObj.View;    // Calls to force view initialization.

                    if (presObj != null)
                    {
                        mInfoObject = null;
                    }

                    // A custom report or graphic view yields the object itself, which is null when
                    // the lookup found nothing.
                    if (mInfo.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport)
                    {
                        if (presObj != null)
                            mInfoObject = presObj;
                    }
                    else if (mInfo.SourceType == AlfaMappingInfo.MappingSourceType.GraphicView)
                    {
                        mInfoObject = presObj;
                    }
                    else if (mInfo.SourceType == AlfaMappingInfo.MappingSourceType.GraphicViewLegend)
                    {
                        mInfoObject = pGen.GetPOLegend(presObj);
                    }
                    else if (mInfo.SourceType == AlfaMappingInfo.MappingSourceType.CustomReportLegend)
                    {
                        mInfoObject = pGen.GetPOLegend(presObj);
                    }

                    break;

                case AlfaMappingInfo.MappingSourceType.Query:
                    // Query and native mappings share the same stack-based execution and differ
                    // only in the query type passed.
                    AlfaDataSet ds = GetDataSetFromQuery(mInfo.SourceValue, QueryInfo.QueryType.AQL, true);
                    mInfoObject = GetFormattedObject(ds, mInfo);
                    break;

                case AlfaMappingInfo.MappingSourceType.NativeQuery:
                    ds = GetDataSetFromQuery(mInfo.SourceValue, QueryInfo.QueryType.Native, true);
                    mInfoObject = GetFormattedObject(ds, mInfo);
                    break;

                case AlfaMappingInfo.MappingSourceType.Parameter:
                    mInfoObject = GetValueFromParameter(mInfo.SourceValue, anEntry.Name);
                    break;

                case AlfaMappingInfo.MappingSourceType.Expression:
                    // Expression mappings take their text from StringFormat, not from SourceValue.
                    mInfoObject = GetFormattedText(mInfo.StringFormat);
                    break;
            }

            return mInfoObject;
        }

        /// <summary>
        /// Describes one document to append to a master: its path, whether it starts on a separate
        /// page, and whether the last section's formatting is ignored.
        /// </summary>
        private protected class DocumentAppendData
        {
            internal string FileName { get; set; }
            internal bool SeparatePage { get; set; }
            internal bool IgnoreLastSectionFormatting { get; set; }
        }
    }
}
