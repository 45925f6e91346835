using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;
using System.Text;

namespace ZendeLin
{
    /// <summary>
    /// Static helpers that export vocabularies to files and rescan source projects for originals;
    /// each export method returns the files it wrote or how many it counted.
    /// </summary>
    public class VocabularyUtils
    {

        /// <summary>
        /// exports vocabularies with hashed ids into xls or properties file
        /// requires vocabulary original file from origin compiled project where all originals (hashed ids) are placed
        /// this method can export both invariant and regional vocabularies
        /// 
        ///  _________________________________
        /// |                    |  properties|
        /// |____________________|____________|
        /// |  each new id in    | each new id|
        /// |   new line         |  in new    |
        /// |last col with english|   file     |
        /// |_____________________|____________|
        /// 
        ///  returns files which were exported
        /// </summary>
        /// <param name="aMS"></param>
        /// <param name="originCompl"></param>
        /// <param name="vocs"></param>
        /// <param name="format"></param>
        /// <param name="trgDir"></param>
        /// <returns></returns>
        public static AlfaStrArray ExportWithUniqueIds(
            AlfaModelSource aMS,
            AlfaVocCompilation originCompl,
            AlfaVocabularyArray vocs,
            VocFiles format,
            string trgDir,
            int origCulture = 1033)
        {
            AlfaStrArray filesUsed = [];
            string fileName = "";

          
            // Groups vocabularies by culture. An existing list is removed and then added again
            // under the same key, so a duplicate culture extends its list and never causes an Add
            // failure.
            Dictionary<int, AlfaVocabularyArray> vocDict = [];

            for (int i = 0; i < vocs.Count; i++)
            {
                AlfaVocabularyArray aVA = null;
                if (vocDict.TryGetValue(vocs[i].Culture, out aVA))
                {
                    _ = vocDict.Remove(vocs[i].Culture);
                }
                else
                {
                    aVA = []
                        ;
                }

                aVA.Add(vocs[i]);
                vocDict.Add(vocs[i].Culture, aVA);
            }

            // group by culture (so create file for same culture)
            foreach (KeyValuePair<int, AlfaVocabularyArray> kv in vocDict)
            {
                AlfaVocabularyArray al = kv.Value;
                // Made for each culture, so each file holds only its own culture's rows, and the
                // first text seen for a hash id wins.
                Dictionary<string, string> usedHashIds = [];
                AlfaDataSet dataSet = new AlfaDataSet("", "");

                if (format == VocFiles.Excel)
                {
                    // For an empty culture list no file name is set, so fileName keeps the
                    // previous culture's path and the later write goes to that same file.
                    if (al != null && al.Count > 0)
                    {
                        fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + al[0].Culture, "xlsx");

                        // With any origCulture other than 1033, every culture gets the same base
                        // name, so the file name differs only by whatever CreateFileNameWithTime
                        // adds.
                        if (origCulture != 1033)
                        {
                            fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + origCulture, "xlsx");
                        }

                        fileName = Path.Combine(trgDir, fileName);
                        filesUsed.Add(fileName);

                        //create xls
                        dataSet.AddColumn("ID", AlfaValueType.String, false);
                        dataSet.AddColumn("Text", AlfaValueType.String, false);
                        dataSet.CreateDefaultInfo();
                    }
                }
                else if (format == VocFiles.Properties)
                {
                    if (al != null && al.Count > 0)
                    {
                        fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + al[0].Culture, "properties");

                        if (origCulture != 1033)
                        {
                            fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + origCulture, "properties");
                        }

                        fileName = Path.Combine(trgDir, fileName);
                        filesUsed.Add(fileName);
                    }
                }

                // al is dereferenced here without the null check used above, so a null list in the
                // dictionary would throw at this point.
                for (int i = 0; i < al.Count; i++)
                {
                    AlfaVocabulary loadedVoc = al[i];

                    AlfaVocabulary exportedVoc = null;
                    AlfaVocabulary origVoc = null;
                    if (loadedVoc.Culture == AlfaMultiCultureManager.Invariant)
                    {
                        // exporting invariant, for whole vocabulary set recalculation of techInfo is required to generate hashes properly
                        //(in cases, when changes using git)
                        loadedVoc.RescanTechInfo();
                        exportedVoc = loadedVoc;
                        origVoc = loadedVoc;
                    }
                    else
                    {
                        //use invariant as origin in order to exclude obsolete strings
                        origVoc = originCompl.GetVocabulary(loadedVoc.Source);
                        // A regional vocabulary whose source has no origin vocabulary is skipped
                        // completely, so its strings are not exported.
                        if (origVoc == null)
                        {
                            continue;
                        }

                        //original culture 
                        exportedVoc = new AlfaVocabulary(loadedVoc.Culture, loadedVoc.Source);

                        // adding originals and translations from origin compiled files
                        exportedVoc.AddOriginals(origVoc);
                        AlfaMMUpdateErrorInfo errInfo = new(aMS);
                        _ = exportedVoc.UpdateTranslations(false, origVoc, loadedVoc, true, true, errInfo, true, false);
                    }

                    AlfaStrArray voc_Originals = new();
                    exportedVoc.Entries.GetAllOriginals(voc_Originals);
                    // Sorting fixes the order in which hash ids are first met. When two originals
                    // share a hash id, the alphabetically first original is the one kept.
                    voc_Originals.Sort();

                    for (int j = 0; j < voc_Originals.Count; j++)
                    {
                        AlfaVocEntry voc_el = exportedVoc.Entries[voc_Originals[j]];
                        if (voc_el == null || voc_el.Obsolete)
                        {
                            continue;
                        }
                        // Duplicate hash ids keep their first value and raise no exception.
                        if (!usedHashIds.ContainsKey(voc_el.HashedId))
                        {
                            usedHashIds.Add(voc_el.HashedId, voc_el.Original);
                        }
                    }
                }

                if (format == VocFiles.Excel)
                {
                    // Rows follow the dictionary's insertion order, which is the order of the
                    // sorted originals.
                    foreach (KeyValuePair<string, string> kv2 in usedHashIds)
                    {
                        AlfaDataSetRow row = dataSet.AddEmptyRow();
                        row.Values[dataSet.GetColIndex("ID")].Set(kv2.Key);
                        row.Values[dataSet.GetColIndex("Text")].Set(kv2.Value);
                    }

                    // saving all to XLS (all cultures in one file but different worksheets)

                    PORenderSettings xlsSettings = new PORenderSettings();
                    xlsSettings.ExportType = AlfaExportType.Export;
                    AlfaDataSetExcelWriter xlr = new AlfaDataSetExcelWriter(aMS, xlsSettings);
                    xlr.WriteXls(fileName, dataSet);
                }
                else if (format == VocFiles.Properties)
                {
                    // write properties where key_hashId = value_original
                    StringBuilder sb = new();
                    // Each line is hashId=escaped value. WriteLine after AppendLine leaves one
                    // extra empty line at the end of the file.
                    foreach (KeyValuePair<string, string> kv2 in usedHashIds)
                    {
                        sb.Append(kv2.Key);
                        sb.Append("=");
                        string propEscStr = PropertiesUtility.EscapeString(kv2.Value);
                        sb.AppendLine(propEscStr);
                    }
                    using (StreamWriter outputFile = new(fileName))
                    {
                        outputFile.WriteLine(sb.ToString());
                    }
                }
            }

            return filesUsed;
        }
        /// <summary>
        /// exports vocabularies into xls or bin file
        /// this method can export both invariant and regional vocabularies
        /// </summary>
        /// <param name="aMS"></param>
        /// <param name="vocs"></param>
        /// <param name="originCompl"></param>
        /// <param name="format"></param>
        /// <param name="trgDir"></param>
        /// <param name="includeAutoTrans">indicates if auto translation should be exported</param>
        /// <returns></returns>
        public static AlfaStrArray Export(
            AlfaModelSource aMS,
            AlfaCore.AlfaVocCompilation originCompl,
            AlfaVocabularyArray vocs,
            VocFiles format,
            string trgDir,
            bool includeAutoTrans = false)
        {
            AlfaStrArray filesUsed = [];

            // Only the Binary format opens this writer. Other formats leave it null, and the
            // finally block then skips it.
            BinaryWriter bt = null;
            long cntPosition = 0;
            string fileName = "";

            try
            {
                if (format == VocFiles.Bin) // put counter on top in order onto to all vocs
                {
                    fileName = Path.Combine(trgDir, QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc", "bin"));
                    FileInfo fi = new FileInfo(fileName);
                    // OpenWrite does not truncate, so an existing longer file would keep its
                    // trailing bytes after this write.
                    bt = new BinaryWriter(fi.OpenWrite());
                    // This is the position where the count is written later, 0 for a freshly
                    // opened stream. A placeholder int is reserved for that count.
                    cntPosition = bt.BaseStream.Position;
                    bt.Write(0);

                    // add file name or iterate over vocs
                    filesUsed.Add(fileName);
                }

                // export each by one
                for (int i = 0; i < vocs.Count; i++)
                {
                    AlfaVocabulary vocToExport = vocs[i];

                    AlfaVocabulary vocOrigin = null;
                    if (vocToExport.Culture == AlfaMultiCultureManager.Invariant)
                    {
                        // export invariant altogether with derived strings from source
                        vocOrigin = vocToExport;
                    }
                    else
                    {
                        // exporting regional, get strings from origin with no errors from voc regional source, but using origin again in order to exclude obsolete entries

                        //use invariant as origin in order to exclude obsolete strings
                        AlfaVocabulary origVoc = originCompl.GetVocabulary(vocToExport.Source);
                        if (origVoc == null)
                        {
                            continue;
                        }

                        // The regional copy holds only the originals from origin, with the
                        // translations of vocToExport merged in. This leaves out strings that are
                        // obsolete in the origin.
                        vocOrigin = new AlfaVocabulary(vocToExport.Culture, vocToExport.Source);
                        // adding originals and translations from origin compiled files
                        vocOrigin.AddOriginals(origVoc);
                        AlfaMMUpdateErrorInfo errInfo = new(aMS);
                        _ = vocOrigin.UpdateTranslations(false, origVoc, vocToExport, true, true, errInfo, false, false);
                    }


                    //exportance per file or per the same file one after another just appended
                    switch (format)
                    {
                        case VocFiles.Voc:
                            fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + vocOrigin.Culture + "_" + vocOrigin.Source, "voc");
                            fileName = Path.Combine(trgDir, fileName);
                            filesUsed.Add(fileName);

                            // XML and Xls create one file per vocabulary. Binary appends every
                            // vocabulary to the single shared stream.
                            vocOrigin.WriteXml(fileName, includeAutoTrans);
                            break;
                        case VocFiles.Excel:
                            {
                                fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + vocOrigin.Culture + "_" + vocOrigin.Source, "xlsx");
                                fileName = Path.Combine(trgDir, fileName);
                                filesUsed.Add(fileName);

                                //create xls
                                AlfaDataSet dataSet = new("", "");
                                dataSet.AddColumn("Original", AlfaValueType.String, false);
                                dataSet.AddColumn("Translation", AlfaValueType.String, false);
                                dataSet.AddColumn("CustomTranslation", AlfaValueType.String, false);
                                dataSet.AddColumn("AutomatedTranslation", AlfaValueType.String, false);
                                dataSet.AddColumn("OrigCulture", AlfaValueType.String, false);
                                dataSet.CreateDefaultInfo();

                                AlfaStrArray voc_Originals = new();
                                vocOrigin.Entries.GetAllOriginals(voc_Originals);
                                voc_Originals.Sort();

                                for (int j = 0; j < voc_Originals.Count; j++)
                                {
                                    AlfaVocEntry voc_el = vocOrigin.Entries[voc_Originals[j]];
                                    // Automatic translations are dropped unless includeAutoTrans
                                    // is set; null entries are skipped.
                                    if (voc_el == null || (!includeAutoTrans && voc_el.auto))
                                    {
                                        continue;
                                    }
                                    AlfaDataSetRow row = dataSet.AddEmptyRow();
                                    row.Values[dataSet.GetColIndex("Original")].Set(voc_el.Original);
                                    row.Values[dataSet.GetColIndex("Translation")].Set(voc_el.Translation);
                                    row.Values[dataSet.GetColIndex("CustomTranslation")].Set(voc_el.CustomerTranslation);
                                    row.Values[dataSet.GetColIndex("AutomatedTranslation")].Set(voc_el.auto.ToString());
                                    row.Values[dataSet.GetColIndex("OrigCulture")].Set(voc_el.OrigCulture.ToString());
                                }

                                // saving all to XLS (all cultures in one file but different worksheets)

                                PORenderSettings xlsSettings = new PORenderSettings();
                                xlsSettings.ExportType = AlfaExportType.Export;
                                AlfaDataSetExcelWriter xlr = new AlfaDataSetExcelWriter(aMS, xlsSettings);
                                xlr.WriteXls(fileName, dataSet);
                                break;
                            }

                        // The Binary case always passes false for the auto flag here, whatever
                        // includeAutoTrans says.
                        case VocFiles.Bin:
                            vocOrigin.PutIntoStream(bt, false, true);
                            break;
                    }

                }
            }
            finally
            {
                if (bt != null)
                {
                    // The writer returns to the start and writes filesUsed.Count into the
                    // placeholder. In Binary mode that list holds only the .bin file name, so the
                    // value written is 1, not the number of vocabularies.
                    bt.BaseStream.Position = cntPosition;
                    bt.Write(filesUsed.Count); //counter at start
                    bt.Close();
                }
            }
            return filesUsed;
        }
        /// <summary>
        /// Scans code, optionaly scans project files in order to create historical divers, otherwise it can scan custom paths for original files compilation
        /// Filters all detected strings and creates log which items have been changed or have been fixed.
        /// Obsoletes outdated originals, obsoletes original strings which are not valid any more 
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="platformPath"></param>
        /// <param name="webPath"></param>
        /// <param name="projects"></param>
        /// <param name="aLogFileName">scan result log file (excel output with multiple excel tabs)</param>
        public static AlfaVocCompilation ScanForOrigins(
            AlfaTranslationManager manager,
            string platformPath,
            string webPath,
            List<NamedTObject<FileInfo>> projects,
            string aLogFileName)
        {
            // Scans the platform, web and project sources into a fresh compilation of originals.
            // Later steps depend on the order: obsolete, save originals, then rescan the
            // translations.
            AlfaVocCompilation scanned = AlfaTranslationScanner.ExecuteScanForOriginals(manager, true, platformPath, webPath, projects);

            // traverse current vocabularies same as us in case of dev branch in Git (so not using originals from different branch)
            manager.ObsoleteContentsFromOriginals(scanned);
            AlfaMMUpdateErrorInfo errInfo = new AlfaMMUpdateErrorInfo(manager.MS);
            manager.SaveOriginals(scanned, errInfo, AlfaTranslationManager.ScanExecutedBy.git);
            manager.SaveDesignTemplateStrings(scanned.DesignTemplateStrings, errInfo);

            AlfaVocabularyArray translations = manager.ReadTranslations().GetAllVocabularies();
            for (int i = 0; i < translations.Count; i++)
            {
                AlfaVocabulary trVoc = translations[i];
                AlfaVocabulary orgVoc = scanned.GetVocabulary(trVoc.Source);
                if (orgVoc == null)
                {
                    continue;
                }
                // A translation vocabulary is saved only when Rescan reports a change, and only if
                // the scan produced its source.
                if (trVoc.Rescan(orgVoc))
                {
                    manager.SaveVocabulary(trVoc, errInfo, true);
                }
            }

            // save errors into excel


            PORenderSettings pr = new PORenderSettings();
            pr.ExportType = AlfaExportType.Export;
            AlfaDataSetExcelWriter xlr = new AlfaDataSetExcelWriter(manager.MS, pr);
            // Needs one sheet per project log plus one last sheet for the translation errors.
            int count = AlfaTranslationScanner.Logs.Count + 1;

            xlr.StartDocument(count);

            AlfaStrArray names = new(AlfaTranslationScanner.Logs.Keys);

            for (int i = 0; i < names.Count; i++)
            {
                // Sheet indices start at 1, so project log i goes to sheet i + 1 and the errors
                // sheet is Logs.Count + 1.
                xlr.Xls.ActiveSheet = i + 1;
                // Trims the namespace prefix and the project extension from the sheet name. Note
                // that spreadsheet sheet names have a length limit.
                string name = names[i].Replace("Briritor.Extensions.", "").Replace(".csproj", "");
                xlr.Xls.SheetName = name;
                AlfaDataSet ds = AlfaTranslationScanner.Logs[names[i]];
                // A project with a null log gets a named but empty sheet.
                if (ds != null)
                {
                    xlr.WriteTable(ds);
                }
            }

            xlr.Xls.ActiveSheet = AlfaTranslationScanner.Logs.Count + 1;
            xlr.Xls.SheetName = Tr.Translate("Translation Scan Errors");
            xlr.WriteTable(errInfo.TranslationErrors);

            xlr.EndDocument(count);
            xlr.Xls.Save(aLogFileName);


            FileInfo fli = new FileInfo(aLogFileName);
            // The translations are also saved as LocTr.bin in the same folder as the log.
            string voctrFile = Path.Combine(fli.DirectoryName, "LocTr.bin");

            LocTr.SaveIntoFile(translations, voctrFile);
            return scanned;
        }
        /// <summary>
        /// exports vocabularies into xls or bin file and returns count of all exported files.
        /// this method can export both invariant and regional vocabularies
        /// </summary>
        /// <param name="aMS"></param>
        /// <param name="vocs"></param>
        /// <param name="originCompl"></param>
        /// <param name="format"></param>
        /// <param name="trgDir"></param>
        /// <param name="exportAuto">indicates if auto translation should be exported</param>
        /// <returns></returns>
        public static int Export(
            AlfaModelSource aMS,
            AlfaVocabularyArray vocs,
            AlfaCore.AlfaVocCompilation originCompl,
            VocFiles format,
            string trgDir,
            bool exportAuto)
        {
            // Counts the vocabularies actually exported; regionals skipped for having no origin
            // are not counted. In Binary mode this count is written at the start of the file.
            int count = 0;

            BinaryWriter bt = null;
            long cntPosition = 0;
            string fileName = "";
            try
            {
                if (format == VocFiles.Bin) // put counter on top in order onto to all vocs
                {
                    fileName = Path.Combine(trgDir, QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc", "bin"));
                    FileInfo fi = new FileInfo(fileName);
                    bt = new BinaryWriter(fi.OpenWrite());
                    cntPosition = bt.BaseStream.Position;
                    bt.Write(0);
                }

                // export each by one
                for (int i = 0; i < vocs.Count; i++)
                {
                    AlfaVocabulary vocToExport = vocs[i];
                    AlfaVocabulary toExport = null;
                    AlfaVocabulary vocOrigin = null;
                    if (vocToExport.Culture == AlfaMultiCultureManager.Invariant)
                    {
                        // export invariant altogether with derived strings from source
                        // recalculate techinfo in order to not losee any
                        vocToExport.RescanTechInfo();
                        toExport = vocToExport;
                        vocOrigin = vocToExport;
                    }
                    else
                    {
                        // exporting regional, get strings from origin with no errors from voc regional source, but using origin again in order to exclude obsolete entries

                        //use invariant as origin in order to exclude obsolete strings
                        AlfaVocabulary origVoc = originCompl.GetVocabulary(vocToExport.Source);
                        if (origVoc == null)
                        {
                            continue;
                        }
                        // vocOrigin is kept as the origin, not the merged copy, so that the
                        // developer columns further down read metadata from origin entries.
                        vocOrigin = origVoc;
                        //create empty set
                        toExport = new AlfaVocabulary(vocToExport.Culture, vocToExport.Source);
                        // adding originals and translations from origin compiled files
                        toExport.AddOriginals(origVoc);
                        AlfaMMUpdateErrorInfo errInfo = new(aMS);
                        _ = toExport.UpdateTranslations(false, origVoc, vocToExport, true, true, errInfo, false, false);
                    }


                    //exportance per file or per the same file one after another just appended
                    switch (format)
                    {
                        case VocFiles.Voc:
                            fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + toExport.Culture + "_" + toExport.Source, "voc");
                            fileName = Path.Combine(trgDir, fileName);
                            toExport.WriteXml(fileName, exportAuto);
                            break;
                        case VocFiles.Excel:
                            {
                                fileName = QuanoLix.Utils.CreateFileNameWithTime("AlfaVoc_" + toExport.Culture + "_" + toExport.Source, "xlsx");
                                fileName = Path.Combine(trgDir, fileName);

                                //create xls
                                AlfaDataSet dataSet = new("", "");
                                dataSet.AddColumn("Original", AlfaValueType.String, false);
                                dataSet.AddColumn("Translation", AlfaValueType.String, false);
                                dataSet.AddColumn("CustomTranslation", AlfaValueType.String, false);
                                // The developer-only columns are added in the middle. Every column
                                // is set by name, so the position changes nothing else.
                                if (aMS.ExpandManager.IsDeveloper)
                                {
                                    dataSet.AddColumn("Accessibility", AlfaValueType.String, false);
                                    dataSet.AddColumn("Object Type", AlfaValueType.String, false);
                                    dataSet.AddColumn("Object Comment", AlfaValueType.String, false);
                                }
                                dataSet.AddColumn("AutomatedTranslation", AlfaValueType.String, false);
                                dataSet.AddColumn("OrigCulture", AlfaValueType.String, false);
                                dataSet.CreateDefaultInfo();

                                AlfaStrArray voc_Originals = new();
                                toExport.Entries.GetAllOriginals(voc_Originals);
                                voc_Originals.Sort();

                                for (int j = 0; j < voc_Originals.Count; j++)
                                {
                                    AlfaVocEntry voc_el = toExport.Entries[voc_Originals[j]];
                                    if (voc_el == null || (!exportAuto && voc_el.auto))
                                    {
                                        continue;
                                    }
                                    AlfaDataSetRow row = dataSet.AddEmptyRow();
                                    row.Values[dataSet.GetColIndex("Original")].Set(voc_el.Original);
                                    row.Values[dataSet.GetColIndex("Translation")].Set(voc_el.Translation);
                                    row.Values[dataSet.GetColIndex("CustomTranslation")].Set(voc_el.CustomerTranslation);

                                    AlfaVocEntry origEntry = null;
                                    if (toExport.Culture == AlfaMultiCultureManager.Invariant)
                                    {
                                        // entries are in invariant language
                                        origEntry = voc_el;
                                    }
                                    else
                                    {
                                        // using origin with data more reliable
                                        origEntry = vocOrigin.Entries[voc_el.Original];
                                    }


                                    if (aMS.ExpandManager.IsDeveloper && origEntry != null)
                                    {
                                        row.Values[dataSet.GetColIndex("Accessibility")].Set(origEntry.Accessibility);
                                        row.Values[dataSet.GetColIndex("Object Type")].Set(origEntry.ObjectType);
                                        row.Values[dataSet.GetColIndex("Object Comment")].Set(origEntry.ObjectComment);
                                    }

                                    row.Values[dataSet.GetColIndex("AutomatedTranslation")].Set(voc_el.auto.ToString());
                                    row.Values[dataSet.GetColIndex("OrigCulture")].Set(voc_el.OrigCulture.ToString());
                                }

                                // saving all to XLS (all cultures in one file but different worksheets)

                                PORenderSettings xlsSettings = new PORenderSettings();
                                xlsSettings.ExportType = AlfaExportType.Export;
                                AlfaDataSetExcelWriter xlr = new AlfaDataSetExcelWriter(aMS, xlsSettings);
                                xlr.WriteXls(fileName, dataSet);
                                break;
                            }

                        case VocFiles.Bin:
                            // In this overload the auto flag passed to the binary stream follows
                            // exportAuto.
                            toExport.PutIntoStream(bt, exportAuto, true);
                            break;
                    }

                    count += 1;
                }
            }
            finally
            {
                if (bt != null)
                {
                    bt.BaseStream.Position = cntPosition;
                    // Writes the count of exported vocabularies into the placeholder at position
                    // 0 once all of them have been appended, including when the loop stops on an
                    // exception.
                    bt.Write(count);
                    bt.Close();
                }
            }
            return count;
        }

        /// <summary>
        /// exports vocabularies with hashed ids into xls or properties file
        /// requires vocabulary original file from origin compiled project where all originals (hashed ids) are placed
        /// this method can export both invariant and regional vocabularies
        /// returns
        ///  _________________________________
        /// |                    |  properties|
        /// |____________________|____________|
        /// |  each new id in    | each new id|
        /// |   new line         |  in new    |
        /// |last col with english|   file     |
        /// |_____________________|____________|
        /// </summary>
        /// <param name="aMS"></param>
        /// <param name="originCompl"></param>
        /// <param name="vocs"></param>
        /// <param name="format"></param>
        /// <param name="trgDir"></param>
        /// <returns></returns>
        public static int ExportWithUniqueIds(
            AlfaModelSource aMS,
            AlfaVocCompilation originCompl,
            AlfaVocabularyArray vocs,
            VocFiles format,
            string trgDir,
            string exportContentType,
            int origCulture = 1033)
        {
            int count = 0;
            string fileName = "";

            Dictionary<int, AlfaVocabularyArray> vocDict = [];

            for (int i = 0; i < vocs.Count; i++)
            {
                AlfaVocabularyArray aVA = null;
                if (vocDict.TryGetValue(vocs[i].Culture, out aVA))
                {
                    _ = vocDict.Remove(vocs[i].Culture);
                }
                else
                {
                    aVA = []
                        ;
                }

                aVA.Add(vocs[i]);
                vocDict.Add(vocs[i].Culture, aVA);
            }

            // group by culture (so create file for same culture)
            foreach (KeyValuePair<int, AlfaVocabularyArray> kv in vocDict)
            {
                AlfaVocabularyArray al = kv.Value;
                Dictionary<string, string> usedHashIds = [];
                AlfaDataSet dataSet = new AlfaDataSet("", "");

                if (format == VocFiles.Excel)
                {
                    if (al != null && al.Count > 0)
                    {
                        // The names carry no timestamp, so running the export again overwrites
                        // files with the same content type and culture.
                        fileName = "AlfaVoc_" + exportContentType + "_" + al[0].Culture + ".xlsx";

                        if (origCulture != 1033)
                        {
                            fileName = "AlfaVoc_" + exportContentType + "_" + origCulture + ".xlsx";
                        }

                        fileName = Path.Combine(trgDir, fileName);

                        //create xls
                        dataSet.AddColumn("ID", AlfaValueType.String, false);
                        dataSet.AddColumn("Text", AlfaValueType.String, false);
                        dataSet.CreateDefaultInfo();
                    }

                    //files used at xls
                    count += 1;
                }
                else if (format == VocFiles.Properties)
                {
                    if (al != null && al.Count > 0)
                    {
                        fileName = "AlfaVoc_" + exportContentType + "_" + al[0].Culture + ".properties";

                        if (origCulture != 1033)
                        {
                            fileName = "AlfaVoc_" + exportContentType + "_" + origCulture + ".properties";
                        }

                        fileName = Path.Combine(trgDir, fileName);
                    }
                    count += 1;
                }
                


                for (int i = 0; i < al.Count; i++)
                {
                    AlfaVocabulary loadedVoc = al[i];

                    AlfaVocabulary exportedVoc = null;
                    AlfaVocabulary origVoc = null;
                    if (loadedVoc.Culture == AlfaMultiCultureManager.Invariant)
                    {
                        // exporting invariant, for whole vocabulary set recalculation of techInfo is required to generate hashes properly
                        // (in cases, when changes using git)
                        loadedVoc.RescanTechInfo();
                        exportedVoc = loadedVoc;
                        origVoc = loadedVoc;
                    }
                    else
                    {
                        //use invariant as origin in order to exclude obsolete strings
                        origVoc = originCompl.GetVocabulary(loadedVoc.Source);
                        if (origVoc == null)
                        {
                            continue;
                        }

                        //original culture 
                        exportedVoc = new AlfaVocabulary(loadedVoc.Culture, loadedVoc.Source);

                        // adding originals and translations from origin compiled files
                        exportedVoc.AddOriginals(origVoc);
                        AlfaMMUpdateErrorInfo errInfo = new(aMS);
                        _ = exportedVoc.UpdateTranslations(false, origVoc, loadedVoc, true, true, errInfo, true, false);
                    }

                    AlfaStrArray voc_Originals = new();
                    exportedVoc.Entries.GetAllOriginals(voc_Originals);
                    voc_Originals.Sort();

                    for (int j = 0; j < voc_Originals.Count; j++)
                    {
                        AlfaVocEntry voc_el = exportedVoc.Entries[voc_Originals[j]];
                        // Only entries whose OrigCulture equals origCulture are exported; all
                        // others are skipped.
                        if (voc_el == null || voc_el.Obsolete || voc_el.OrigCulture != origCulture)
                        {
                            continue;
                        }
                        if (!usedHashIds.ContainsKey(voc_el.HashedId))
                        {
                            if (format == VocFiles.Properties)
                            {
                                usedHashIds.Add(voc_el.HashedId, voc_el.Original);
                            }
                            else
                            {
                                string translated = "";
                                // For the Xls format the value is the translation. Entries with
                                // the CUSTOMERINVISIBLE accessibility use the customer translation
                                // instead.
                                if (voc_el.Accessibility == QuanoLix.AlfaAccessibility.Private)
                                {
                                    translated = voc_el.CustomerTranslation;
                                    if (string.IsNullOrEmpty(translated))
                                    {
                                        // A missing translation is filled with XXX_ plus the
                                        // original and stored back on the entry. This changes
                                        // exportedVoc, which for invariant entries is the caller's
                                        // own loadedVoc.
                                        translated = "XXX_" + voc_el.Original;
                                        voc_el.CustomerTranslation = translated;
                                    }
                                }
                                else
                                {
                                    translated = voc_el.Translation;
                                    if (string.IsNullOrEmpty(translated))
                                    {
                                        translated = "XXX_" + voc_el.Original;
                                        voc_el.Translation = translated;
                                    }
                                }
                                usedHashIds.Add(voc_el.HashedId, translated);
                            }
                        }
                    }
                }

                if (format == VocFiles.Excel)
                {
                    // write multiple rows
                    foreach (KeyValuePair<string, string> kv2 in usedHashIds)
                    {
                        AlfaDataSetRow row = dataSet.AddEmptyRow();
                        row.Values[dataSet.GetColIndex("ID")].Set(kv2.Key);
                        row.Values[dataSet.GetColIndex("Text")].Set(kv2.Value);
                    }

                    // saving all to XLS (all cultures in one file but different worksheets)

                    PORenderSettings xlsSettings = new PORenderSettings();
                    xlsSettings.ExportType = AlfaExportType.Export;
                    AlfaDataSetExcelWriter xlr = new AlfaDataSetExcelWriter(aMS, xlsSettings);
                    xlr.WriteXls(fileName, dataSet);
                    
                }
                else if (format == VocFiles.Properties)
                {
                    // write properties where key_hashId = value_original
                    StringBuilder sb = new();
                    foreach (KeyValuePair<string, string> kv2 in usedHashIds)
                    {
                        sb.Append(kv2.Key);
                        sb.Append("=");
                        string propEscStr = PropertiesUtility.EscapeString(kv2.Value);
                        sb.AppendLine(propEscStr);
                    }
                    using (StreamWriter outputFile = new(fileName))
                    {
                        outputFile.WriteLine(sb.ToString());
                    }
                }
                
            }
            return count;
        }

    }
}
