/*
 * Exports translation vocabularies to files, rescans stored translations against freshly scanned
 * originals, and routes tree and grid events in the designer. Both export methods build each
 * non-invariant vocabulary the same way: they look up the original vocabulary with the same Source
 * in the origin compilation, copy its originals, and then merge in the current translations.
 * Export writes one voc or Excel file per vocabulary, or one shared binary stream with a leading
 * count. ExportWithUniqueIds groups vocabularies by culture and writes one properties or Excel
 * file per culture, keyed by each entry's HashedId. The last two classes only forward calls, to a
 * grid or to a list of registered subtrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BellaTra;
using AlfaCore;
using QuanoLix;
using System.IO;
using PrideRen;
using ZendeLin;
using PrideRen.UIThemes;
using PrideRen.UIThemes.Models;

namespace AlfaDesign
{
   public class VocabularyUtils
   {
    /// <summary>
    /// Returns how many vocabularies were handed to the writer. A non-invariant vocabulary whose
    /// Source has no match in originCompl is skipped and not counted. The Voc and Excel formats
    /// create one time-stamped file per vocabulary in trgDir, while Bin writes every vocabulary
    /// into a single file.
    /// </summary>
    public static int Export(AlfaModelSource aMS, AlfaVocCompilation originCompl, AlfaVocabularyArray vocs, VocFiles format, string trgDir,
          bool exportAuto )
    {
        int result = 0;
        // Stays null for every format except Bin, and the finally block uses that to decide
        // whether there is a count to patch and a stream to close.
        BinaryWriter vocWriter = null;
        long recordCountPos = 0;
        string filePath = "";

        try
        {
            if (format == VocFiles.Bin)
            {
                filePath = Path.Combine(trgDir, Utils.CreateFileNameWithTime("AlfaVoc", "bin"));
                var vocInfo = new FileInfo(filePath);
                vocWriter = new BinaryWriter( vocInfo.OpenWrite());
                // Remembers where the stream starts so the finally block can come back and write
                // the vocabulary count there. A placeholder int is reserved for that count.
                recordCountPos = vocWriter.BaseStream.Position;
                vocWriter.Write(0);
            }

            // Each pass builds exportVoc, writes it in the chosen format and then bumps result, so
            // the count also numbers the records already in the binary stream.
            for (int i = 0; i < vocs.Count; i++)
            {
                AlfaVocabulary curVoc = vocs[i];
                AlfaVocabulary exportVoc = null; // voc that will be exported
                AlfaVocabulary originVoc = null; // required to get info about tech, console, desktop and order line constant
                // Invariant vocabularies are their own origin: after RescanTechInfo they already
                // carry the accessibility and object data that the Excel developer columns read.
                if (curVoc.Culture == AlfaMultiCultureManager.Invariant)
                {
                    curVoc.RescanTechInfo();
                    exportVoc = curVoc;
                    originVoc = curVoc;
                }
                else
                {
                    // we do not need to translate vocabularies, that do not logically belong to our culture manager
                    originVoc = originCompl.GetVocabulary(curVoc.Source);
                    // With no origin there are no originals to build entries from, so the
                    // vocabulary is dropped before it reaches result.
                    if ( originVoc == null )
                        continue;

                    // The exported vocabulary starts from the origin's originals and takes its
                    // translations from curVoc through UpdateTranslations, so curVoc is not the
                    // object that gets written. The seventh flag passed here is false, whereas
                    // ExportWithUniqueIds passes true.
                    exportVoc = new AlfaVocabulary(curVoc.Culture, curVoc.Source);
                    exportVoc.AddOriginals(originVoc);
                    // this is only needed to provide the interface
                    AlfaMMUpdateErrorInfo emptyErInfo = new AlfaMMUpdateErrorInfo(aMS);
                    exportVoc.UpdateTranslations(false, originVoc, curVoc, true, true, emptyErInfo, false, false);
                }

                switch (format)
                {
                    case VocFiles.Voc:
                        // The name combines the culture and the source, and CreateFileNameWithTime
                        // adds a time part, so vocabularies of the same culture still get separate
                        // files.
                        filePath = Utils.CreateFileNameWithTime("AlfaVoc_" + exportVoc.Culture.ToString() + "_" + exportVoc.Source, "voc");
                        filePath = Path.Combine(trgDir, filePath);
                        exportVoc.WriteXml(filePath , exportAuto);
                        break;
                    case VocFiles.Excel:
                        {
                            filePath = Utils.CreateFileNameWithTime("AlfaVoc_" + exportVoc.Culture.ToString() + "_" + exportVoc.Source, "xlsx");

                      filePath = Path.Combine(trgDir, filePath);

                      AlfaDataSet exportDS = new AlfaDataSet("", "");

                            exportDS.AddColumn("Original", AlfaValueType.String, false);
                            exportDS.AddColumn("Translation", AlfaValueType.String, false);
                            exportDS.AddColumn("CustomTranslation", AlfaValueType.String, false);

                            // The three developer columns exist only in developer mode. The code
                            // that fills them below checks IsDeveloper again, because GetColIndex
                            // would otherwise look up a column that was never added.
                            if (aMS.ExpandManager.IsDeveloper)
                            {
                                exportDS.AddColumn("Accessibility", AlfaValueType.String, false);
                                exportDS.AddColumn("Object Type", AlfaValueType.String, false);
                                exportDS.AddColumn("Object Comment", AlfaValueType.String, false);
                            }
                            exportDS.AddColumn("AutomatedTranslation", AlfaValueType.String, false);
                            exportDS.AddColumn("OrigCulture", AlfaValueType.String, false);
                            exportDS.CreateDefaultInfo();

                            AlfaStrArray allOriginals = new AlfaStrArray();
                            exportVoc.Entries.GetAllOriginals(allOriginals);
                            // Sorting the original texts makes the rows come out in alphabetical
                            // order of the original, not in the internal entry order.
                            allOriginals.Sort();
                            for (int j = 0; j < allOriginals.Count; j++)
                            {
                                AlfaVocEntry vocEntry = exportVoc.Entries[allOriginals[j]];
                                if (vocEntry != null)
                                {
                                    // Automatically translated entries are written only when
                                    // exportAuto is set. Manual entries are always written.
                                    if (exportAuto || !vocEntry.auto)
                                    {
                                        AlfaDataSetRow curRow = exportDS.AddEmptyRow();
                                        curRow.Values[exportDS.GetColIndex("Original")].Set(vocEntry.Original);
                                        curRow.Values[exportDS.GetColIndex("Translation")].Set(vocEntry.Translation);
                                        curRow.Values[exportDS.GetColIndex("CustomTranslation")].Set(vocEntry.CustomerTranslation);

                                        AlfaVocEntry originEntry = null;
                                        // For a non-invariant vocabulary the metadata comes from
                                        // the origin entry with the same original text. If that
                                        // lookup returns null, the developer columns stay empty
                                        // for the row.
                                        if (exportVoc.Culture == AlfaMultiCultureManager.Invariant)
                                            originEntry = vocEntry;
                                        else
                                            originEntry = originVoc.Entries[vocEntry.Original];

                                        if (aMS.ExpandManager.IsDeveloper && originEntry != null)
                                        {
                                            curRow.Values[exportDS.GetColIndex("Accessibility")].Set(originEntry.Accessibility);
                                            curRow.Values[exportDS.GetColIndex("Object Type")].Set(originEntry.ObjectType);
                                            curRow.Values[exportDS.GetColIndex("Object Comment")].Set(originEntry.ObjectComment);
                                        }
                                        curRow.Values[exportDS.GetColIndex("AutomatedTranslation")].Set(vocEntry.auto.ToString());
                                        curRow.Values[exportDS.GetColIndex("OrigCulture")].Set(vocEntry.OrigCulture.ToString());
                                    }
                                }
                            }

                            PORenderSettings renderSettings = new PORenderSettings();
                            renderSettings.ExportType = AlfaExportType.Export;
                            AlfaDataSetExcelWriter dsw = new AlfaDataSetExcelWriter(aMS, renderSettings);
                            dsw.WriteXls(filePath, exportDS);
                            break;
                        }
                    case VocFiles.Bin:
                        // Appends this vocabulary to the stream opened before the loop. The count
                        // slot at the start is still the placeholder zero at this point.
                        exportVoc.PutIntoStream(vocWriter, exportAuto, true);
                        break;
                }
                result++;
            }
        }
        finally
        {
            // Runs even if an export throws, so the header then holds only the vocabularies
            // finished before the failure. For example, with three input vocabularies where one
            // has no origin, it seeks back to recordCountPos, writes 2 and closes the file.
            if (vocWriter != null)
            {
                vocWriter.BaseStream.Position = recordCountPos;
                vocWriter.Write(result);

                vocWriter.Close();
            }
        }
        return result;
    }

      /// <summary>
      /// Export vocabularies with GUIDs instead of source strings
      /// </summary>
      /// <returns>Number of exported vocs</returns>
      public static int ExportWithUniqueIds(AlfaModelSource aMS, AlfaVocCompilation originCompl, AlfaVocabularyArray vocs, VocFiles format, string trgDir, string exportContentType,int origCulture = 1033)
    {
        // Returns the number of culture groups handled, not the number of vocabularies. Only
        // non-obsolete entries whose OrigCulture equals origCulture are exported.
        int result = 0;
        string filePath = "";
        // Groups the input by culture. Taking the array out and adding it back under the same key
        // simply appends to it, so cultures 1031, 1031 and 1036 give two groups holding two
        // vocabularies and one vocabulary.
        Dictionary<int,AlfaVocabularyArray> CultureToVocDictionary = new Dictionary<int, AlfaVocabularyArray>();
         for (int i = 0; i < vocs.Count; i++)
         {
            AlfaVocabularyArray vocArray = null;
            if (CultureToVocDictionary.TryGetValue(vocs[i].Culture, out vocArray))
               CultureToVocDictionary.Remove(vocs[i].Culture);
            else
               vocArray = new AlfaVocabularyArray();
            vocArray.Add(vocs[i]);
            CultureToVocDictionary.Add(vocs[i].Culture, vocArray);
         }

         //Create a dicitonary that has unique key-value pairs for all vocabularies of a culture
         Dictionary<String, String> uniqueEntriesDictionary = new Dictionary<string, string>();
         foreach (KeyValuePair<int,AlfaVocabularyArray> curKvp in CultureToVocDictionary)
         {
            AlfaVocabularyArray translateVocArray = curKvp.Value;
            // Cleared for each culture, so HashedIds are de-duplicated within one culture's file
            // but may repeat across files.
            uniqueEntriesDictionary.Clear();
            AlfaDataSet exportDS = new AlfaDataSet("", "");
            if (format == VocFiles.Properties)
            {
               if (translateVocArray is not null && translateVocArray.Count > 0)
               {
                  // The name uses the first vocabulary's culture. When origCulture differs from
                  // 1033 it uses origCulture instead: with content type "Web" and origCulture 1036
                  // the file is AlfaVoc_Web_1036.properties.
                  filePath = "AlfaVoc_" + exportContentType + "_" + translateVocArray[0].Culture.ToString() + ".properties";
                  if (origCulture != 1033)
                  {
                     filePath = string.Format("AlfaVoc_{0}_{1}.properties", exportContentType, origCulture);
                  }

                  filePath = Path.Combine(trgDir, filePath);
               }
               // Counted per culture group for the Properties format, whether or not the group
               // produced any entries.
               result++;
            }
            else if (format == VocFiles.Excel)
            {
               if (translateVocArray is not null && translateVocArray.Count > 0)
               {
                  filePath = "AlfaVoc_" + exportContentType  + "_" + translateVocArray[0].Culture.ToString() + ".xlsx";
                  if (origCulture != 1033)
                  {
                     filePath = string.Format("AlfaVoc_{0}_{1}.xlsx", exportContentType, origCulture);
                  }
                  filePath = Path.Combine(trgDir, filePath);
                  // Only two columns, ID and Text, so each row maps a HashedId to one string.
                  exportDS.AddColumn("ID", AlfaValueType.String, false);
                  //Taken away column names in case they have "strange" characters
                  exportDS.AddColumn("Text", AlfaValueType.String, false);
                  exportDS.CreateDefaultInfo();
               }
               // Counted per culture group for the Excel format, the same way as for Properties.
               result++;
            }


            for (int i = 0; i < translateVocArray.Count; i++)
            {
               AlfaVocabulary curVoc = translateVocArray[i];
               AlfaVocabulary exportVoc = null; // voc that will be exported
               AlfaVocabulary originVoc = null; // required to get info about tech, console, desktop and order line constant
               if (curVoc.Culture == AlfaMultiCultureManager.Invariant)
               {
                  curVoc.RescanTechInfo();
                  exportVoc = curVoc;
                  originVoc = curVoc;
               }
               else
               {
                  // we do not need to translate vocabularies, that do not logically belong to our culture manager
                  originVoc = originCompl.GetVocabulary(curVoc.Source);
                  if ( originVoc == null )
                     continue;

                  exportVoc = new AlfaVocabulary(curVoc.Culture, curVoc.Source);
                  exportVoc.AddOriginals(originVoc);
                  // this is only needed to provide the interface
                  AlfaMMUpdateErrorInfo emptyErInfo = new AlfaMMUpdateErrorInfo(aMS);
                  // Same rebuild as in Export, but the seventh flag is true here.
                  exportVoc.UpdateTranslations(false, originVoc, curVoc, true, true, emptyErInfo, true, false);
               }

               AlfaStrArray allOriginals = new AlfaStrArray();
               exportVoc.Entries.GetAllOriginals(allOriginals);
               allOriginals.Sort();
               for (int j = 0; j < allOriginals.Count; j++)
               {
                  AlfaVocEntry vocEntry = exportVoc.Entries[allOriginals[j]];
                  if (vocEntry != null && !vocEntry.Obsolete)
                  {
                     // Entries that came from another source culture are left out of this file
                     // entirely.
                     if(vocEntry.OrigCulture != origCulture ){
                        continue;
                     }
                     // The first entry seen for a HashedId wins. Later vocabularies, or later
                     // originals in sort order, with the same id are ignored.
                     if (!uniqueEntriesDictionary.ContainsKey(vocEntry.HashedId))
                     {
                        if (format == VocFiles.Properties)
                        {
                           // The properties output carries the original text, not a translation.
                           uniqueEntriesDictionary.Add(vocEntry.HashedId, vocEntry.Original);
                        }
                        else
                        {
                           string text = "";
                           // Public entries use the customer translation and all other entries use
                           // the normal translation. An empty value becomes "XXX_" plus the
                           // original, so "Save" turns into "XXX_Save", and that text is also
                           // stored back on the entry. For invariant vocabularies that entry
                           // belongs to the caller's own object.
                           if (vocEntry.Accessibility == AlfaAccessibility.Public)
                           {
                              text = vocEntry.CustomerTranslation;
                              if (string.IsNullOrEmpty(text))
                              {
                                 text = "XXX_" + vocEntry.Original;
                                 vocEntry.CustomerTranslation = text;
                              }
                           }
                           else
                           {
                              text = vocEntry.Translation;
                              if (string.IsNullOrEmpty(text))
                              {
                                 text = "XXX_" + vocEntry.Original;
                                 vocEntry.Translation = text;
                              }
                           }
                           uniqueEntriesDictionary.Add(vocEntry.HashedId, text);
                        }
                     }
                  }
               }
            }
            if (format == VocFiles.Properties)
            {
               // Writes one key=value line per id. The value goes through
               // PropertiesUtility.EscapeString and the key is written as it is. Line order is the
               // dictionary's enumeration order.
               StringBuilder content = new StringBuilder();
               foreach (KeyValuePair<String, String> entryKvp in uniqueEntriesDictionary)
               {
                  content.Append(entryKvp.Key);
                  content.Append("=");
                  string escapedValue = PropertiesUtility.EscapeString(entryKvp.Value);
                  content.AppendLine(escapedValue);
               }
               // The StreamWriter constructor replaces any existing file. WriteLine adds one more
               // line break after the last AppendLine.
               using (StreamWriter propertiesWriter = new StreamWriter(filePath))
                  propertiesWriter.WriteLine(content.ToString());
            }
            else if (format == VocFiles.Excel)
            {
               // Rows are added in the same dictionary order used for the properties output.
               foreach (KeyValuePair<String, String> entryKvp in uniqueEntriesDictionary)
               {
                  AlfaDataSetRow curRow = exportDS.AddEmptyRow();
                  curRow.Values[exportDS.GetColIndex("ID")].Set(entryKvp.Key);
                  curRow.Values[exportDS.GetColIndex("Text")].Set(entryKvp.Value);
               }

               PORenderSettings renderSettings = new PORenderSettings();
               renderSettings.ExportType = AlfaExportType.Export;
               AlfaDataSetExcelWriter dsw = new AlfaDataSetExcelWriter(aMS, renderSettings);
               dsw.WriteXls(filePath, exportDS);
            }
         }
      return result;
   }

      /// <summary>
      /// Scans for originals, marks contents missing from them as obsolete, and saves the originals
      /// and design template strings. It then rescans every stored translation against the original
      /// of the same Source. Finally it writes an Excel log next to aLogFileName and a LocTr.bin
      /// file beside it, and returns the scanned compilation.
      /// </summary>
      public static AlfaVocCompilation ScanForOrigins(AlfaTranslationManager manager, string platformPath, string webPath, List<NamedTObject<FileInfo>> projects, string aLogFileName )
      {
         AlfaVocCompilation originals = AlfaTranslationScanner.ExecuteScanForOriginals(manager, true, platformPath, webPath, projects);
         manager.ObsoleteContentsFromOriginals(originals, "");

         AlfaMMUpdateErrorInfo errorInfo = new AlfaMMUpdateErrorInfo(manager.MS);
         manager.SaveOriginals(originals, errorInfo, AlfaTranslationManager.ScanExecutedBy.sebDesigner, false);
         manager.SaveDesignTemplateStrings(originals.DesignTemplateStrings, errorInfo);

         // Translations are read after the originals are saved, so the rescan below works against
         // the stored state.
         AlfaVocabularyArray translations = manager.ReadTranslations(false).GetAllVocabularies();

         for (int i = 0; i < translations.Count; i++)
         {
            AlfaVocabulary curTranslation = translations[i];
            AlfaVocabulary origVoc = originals.GetVocabulary(curTranslation.Source);
            if (origVoc != null)
            {
               // Only vocabularies that Rescan reports as changed are saved. Translations with no
               // matching original are left untouched.
               if (curTranslation.Rescan(origVoc))
                  manager.SaveVocabulary(curTranslation, errorInfo, true);
            }
         }

         PORenderSettings renderSettings = new PORenderSettings();
         renderSettings.ExportType = AlfaExportType.Export;
         AlfaDataSetExcelWriter dsw = new AlfaDataSetExcelWriter(manager.MS, renderSettings);
         // Sheet count is one per scanner log plus one for errors. With three logs, StartDocument
         // gets 4, the logs use sheets 1 to 3 and the errors use sheet 4.
         int initWorkSheetColl = AlfaTranslationScanner.Logs.Count + 1; //there will be a sheet for scan errors
         dsw.StartDocument(initWorkSheetColl);

         AlfaStrArray sourceNames = new AlfaStrArray(AlfaTranslationScanner.Logs.Keys);
         for (int i = 0; i < sourceNames.Count; i++)
         {
            // Sheets are numbered from 1, so log i goes to sheet i + 1.
            dsw.Xls.ActiveSheet = i + 1;
            // This shortens the sheet name. For example, "Briritor.Extensions.Foo.csproj" becomes
            // "Foo".
            string curSheetName = sourceNames[i].Replace("Briritor.Extensions.", "");
            curSheetName = curSheetName.Replace(".csproj", "");
            dsw.Xls.SheetName = curSheetName;
            // A null log still gets a named sheet, but the sheet has no table.
            AlfaDataSet curLog = AlfaTranslationScanner.Logs[sourceNames[i]];
            if (curLog is not null)
               dsw.WriteTable(curLog);

         }

         //Write the errors in a seperate sheet
         dsw.Xls.ActiveSheet = AlfaTranslationScanner.Logs.Count + 1;
         dsw.Xls.SheetName = Tr.Translate("Translation Scan Errors");
         // The error sheet shows the errors collected in errorInfo while the originals, template
         // strings and changed vocabularies were saved.
         dsw.WriteTable(errorInfo.TranslationErrors);

         dsw.EndDocument(initWorkSheetColl);
         // EndDocument must come before Save so the workbook is finished with the same sheet count
         // it was started with.
         dsw.Xls.Save(aLogFileName);

         FileInfo fileInfo = new FileInfo(aLogFileName);
         // LocTr.bin is written in the directory of the log file and holds the translations read
         // above, including any that Rescan changed.
         string trFileName = Path.Combine(fileInfo.DirectoryName, "LocTr.bin");
         LocTr.SaveIntoFile(translations, trFileName);

         return originals;
      }
   }


   /// <summary>
   /// Holds a grid and a model source and forwards node events to the grid. NodeDelete also passes
   /// the stored model source.
   /// </summary>
   public class NodeChangeHandler
   {
      private IUIGrid _grid;
      private AlfaModelSource _aMS;

      public NodeChangeHandler(AlfaModelSource aMS, IUIGrid grid)
      {
         _grid = grid;
         _aMS = aMS;
      }

      public void NodeChange(AlfaDEventArgs e, TreeNode selectedNode ,UIStyleGroupGridList uiStyleGroupList)
      {
        _grid.NodeChange(e, selectedNode, uiStyleGroupList);
      }

      public AlfaRefArray NodeDelete()
      {
        return _grid.NodeDelete(_aMS);
      }
   }

#region subTree manager
   /// <summary>
   /// Keeps registered subtrees in registration order and broadcasts operations to them in that
   /// order. The same subtree can be registered twice and will then be called twice.
   /// </summary>
   public class SubTreeManager
   {
      List<ISubTree> observers = new List<ISubTree>();


      public void RegisterSubTree(ISubTree observer)
      {
         observers.Add(observer);
      }

      public ISubTree GetTreeManager(Type type)
      {
         // Matches the exact runtime type only, so a subclass of type is not found. If several
         // match, the first registered one is returned, and null if none match.
         return observers.FirstOrDefault(tm => tm.GetType() == type);
      }
      
      public void RescanTree(Object aSelObj)
      {
         foreach (var obs in observers)
            obs.RescanTree(aSelObj);
      }

      public void SaveMetaModelChange()
      {
         foreach (var obs in observers)
            obs.SaveMetaModelChange();
      }

      /// <summary>
      /// Only subtrees whose SubTreeType enum name equals the node's StateImageKey receive the
      /// node.
      /// </summary>
      public void SetPropertyGridObject(TreeNode aNode)
      {
         foreach (var obs in observers)
            if(obs.SubTreeType.GetEnumName().Equals(aNode.StateImageKey))
                obs.SetPropertyGridObject(aNode);
      }
      /// <summary>
      /// Every subtree gets to add its items, because the results are collected before they are
      /// checked, so nothing stops at the first false. The result is true only if no subtree
      /// returned false, which includes the case of no subtrees at all.
      /// </summary>
      public bool FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
      {
         List<bool> observer = new List<bool>();
         foreach (var obs in observers)
            observer.Add(obs.FillContextMenu(cMenu, aNode));

         return !observer.Any(c => c == false);
      }

   }
#endregion 

}
