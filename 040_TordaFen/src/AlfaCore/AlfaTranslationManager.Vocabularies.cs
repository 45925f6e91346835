/*
 * Keeps the database vocabularies of translatable texts for the translation manager. It scans the
 * meta model, guide pages and design templates into original vocabularies, and reads and saves
 * originals and per-culture translations. It also exports and imports them as XML, checks
 * composite-format placeholders in strings and builds culture-specific column names. Most instance
 * methods hand the work to DBManager. The scan methods point one AlfaTranslationScanner at each
 * vocabulary of a compilation in turn: Obsolete and ClearSourceContextAndTechInfo run on its
 * entries before the scan, and RefreshReplaces runs against the compilation afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix ;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Globalization ;
using Cursively;

namespace AlfaCore
{
  public partial class AlfaTranslationManager : AlfaExecutable
  {
    /// <summary>
    /// Rescans only the design template vocabulary. The template strings come from dtOriginalsInput
    /// when it is given, otherwise from the database. The vocabulary is always saved, but the
    /// rescanned template strings are saved only when bScanSourceCode is true.
    /// </summary>
    public void ScanDesignTemplates(bool bScanSourceCode = false, AlfaDesignTemplateOriginals dtOriginalsInput = null)
    {
      AlfaVocCompilation comp = DBManager.ReadOriginalCompilation();
      if (dtOriginalsInput == null)
        comp.DesignTemplateStrings = DBManager.ReadDesignTemplateOriginals();
      else
        comp.DesignTemplateStrings = dtOriginalsInput;

      // Builds a fresh meta model for the scan. ADIF schemes are attached only when a database
      // connection is open, so without one the scan runs with no schemes.
      AlfaMetaModel mm = new AlfaMetaModel(ms);

      if (ms.DB != null && ms.DB.IsOpen())
      {
        mm.ADIFSchemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
      }

      AlfaTranslationScanner scanner = new AlfaTranslationScanner();
      scanner.MetaModel = mm;
      scanner.Vocabulary = comp.DesignTemplates;
      // Entries are processed before the scan so that whatever the scanner does not touch again
      // keeps the state set here.
      scanner.Vocabulary.Entries.Obsolete();

      // Clear all the technical info and reassign new tech info while scanning
      scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();

      AlfaDesignTemplateOriginals templates = comp.DesignTemplateStrings;
      AlfaDesignTemplateOriginals newTemplates = scanner.ScanDesignTemplates(templates, bScanSourceCode);

      // The freshly scanned template list takes references from the list it was scanned from.
      newTemplates.UpdateReferences(templates, false);

      // Runs after the scan, so only entries present after scanning are refreshed against the
      // compilation's stored vocabulary for the same source.
      scanner.Vocabulary.Entries.RefreshReplaces(comp[scanner.Vocabulary.Source].Entries);
      // Marks the whole rescanned vocabulary visible and as the master original before it is
      // written.
      scanner.Vocabulary.SetAccessibility(AlfaAccessibility.Visible);
      scanner.Vocabulary.SetIsMasterOriginal(true);

      SaveOriginals(scanner.Vocabulary, (ITranslationErrorInfo)null);

      if (bScanSourceCode)
        SaveDesignTemplateStrings(newTemplates, null);
    }


    /// <summary>
    /// Reads the stored original compilation and, when bScan is true, rescans it in place in a
    /// fixed order: meta model, guide pages, then design templates (only when
    /// bLoadDesignTemplateStrings is true). With bSaveInDB each vocabulary is saved right after its
    /// own scan, and the scan date is written once at the end. With bScan false the database
    /// content comes back unchanged.
    /// </summary>
    public AlfaVocCompilation ReadOriginals(AlfaMetaModel mm = null, bool bScan = true, bool bSaveInDB = false, ScanExecutedBy executedBy = ScanExecutedBy.Undefined, bool bLoadDesignTemplateStrings = false)
    {
      AlfaVocCompilation sqlComp = DBManager.ReadOriginalCompilation();

      if (bLoadDesignTemplateStrings)
        sqlComp.DesignTemplateStrings = ReadDesignTemplateOriginals();

      if (bScan)
      {
        // A caller-supplied meta model is used as it is. Only a missing one is built here, with
        // ADIF schemes added when the database is open.
        if (mm == null)
        {
          mm = new AlfaMetaModel(ms);

          if (ms.DB != null && ms.DB.IsOpen())
          {
            mm.ADIFSchemes = ADIF_SchemeManager.ReadFromDatabase(ms.Context);
          }
        }

        AlfaTranslationScanner scanner = new AlfaTranslationScanner();
        scanner.MetaModel = mm;
        // The scanner works on the compilation's own vocabulary objects, and the same scanner
        // instance is reused below for each vocabulary.
        scanner.Vocabulary = sqlComp.Metamodel;
        scanner.Vocabulary.Entries.Obsolete();

        // Clear all the technical info and reassign new tech info while scanning
        scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();

        scanner.ScanMetamodel();
        
        // Update the hash properites of the entries already handled
        scanner.Vocabulary.Entries.RefreshReplaces(sqlComp[scanner.Vocabulary.Source].Entries);

        if (bSaveInDB)
          SaveOriginals(scanner.Vocabulary, (ITranslationErrorInfo)null);
                
        // Switching the scanner's vocabulary repeats the same prepare, scan and refresh sequence
        // for guide pages.
        scanner.Vocabulary = sqlComp.GuidePages;
        scanner.Vocabulary.Entries.Obsolete();
        scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();

        scanner.ScanGuidePages();

        // Update the hash properites of the entries already handled
        scanner.Vocabulary.Entries.RefreshReplaces(sqlComp[scanner.Vocabulary.Source].Entries);

        if (bSaveInDB)
          SaveOriginals(scanner.Vocabulary, (ITranslationErrorInfo)null);

        // The template strings loaded at the start are needed here as scan input, so this block
        // only runs when they were loaded.
        if (bLoadDesignTemplateStrings)
        {
          scanner.Vocabulary = sqlComp.DesignTemplates;
          scanner.Vocabulary.Entries.Obsolete();
          scanner.Vocabulary.Entries.ClearSourceContextAndTechInfo();

          AlfaDesignTemplateOriginals templates = sqlComp.DesignTemplateStrings;
          AlfaDesignTemplateOriginals newTemplates = scanner.ScanDesignTemplates(templates, false);
          newTemplates.UpdateReferences(templates, false);
          // The returned compilation carries the rescanned template strings rather than those read
          // from the database.
          sqlComp.DesignTemplateStrings = newTemplates;

          // Update the hash properites of the entries already handled
          scanner.Vocabulary.Entries.RefreshReplaces(sqlComp[scanner.Vocabulary.Source].Entries);

          if (bSaveInDB)
            SaveOriginals(scanner.Vocabulary, (ITranslationErrorInfo)null);
        }
        
        if (bSaveInDB)
          SaveOriginalsScanDate(executedBy);
      }

      return sqlComp ;
    }

    public AlfaDesignTemplateOriginals ReadDesignTemplateOriginals()
    {
      return DBManager.ReadDesignTemplateOriginals();
    }


    public void SaveOriginalsScanDate(ScanExecutedBy executedBy = ScanExecutedBy.Undefined)
    {
      DBManager.SaveScanDate(executedBy);
    }

    /// <summary>
    /// Saves a whole compilation of originals and returns the entry count it saw. Stored rows are
    /// processed first, then the current originals are read back through ReadOriginals, which also
    /// rescans the meta model and guide pages. Each incoming vocabulary is merged with the stored
    /// vocabulary of the same source before everything is written in one call. The scan date is
    /// recorded only if at least one vocabulary was present.
    /// </summary>
    public int SaveOriginals(AlfaVocCompilation sysComp, ITranslationErrorInfo errInfo, ScanExecutedBy executedBy = ScanExecutedBy.Undefined, bool bSaveReviewInfo = false)
    {
      int iTotal = 0;

      DBManager.ObsoleteContentsOriginalTable(sysComp, "");

      AlfaVocCompilation sqlComp = ReadOriginals();

      AlfaVocabularyArray originalVocs = sysComp.GetAllVocabularies();

      List<AlfaVocabulary> vocs = new List<AlfaVocabulary>();
      for (int i = 0; i < originalVocs.Count; i++)
      {
        AlfaVocabulary origVoc = sqlComp.GetVocabulary(originalVocs[i].Source);
        AlfaVocabulary origWithNewRefs = originalVocs[i];
        // References are taken from the stored vocabulary of the same source, and bSaveReviewInfo
        // is passed on to that merge.
        origWithNewRefs.UpdateReferences(origVoc, false, bSaveReviewInfo);
        // The count is taken after UpdateReferences and before AddDBEntries, so entries added from
        // the database are not counted.
        iTotal += origWithNewRefs.Entries.Count;
        origWithNewRefs.AddDBEntries(origVoc);

        vocs.Add(origWithNewRefs);
      }

      if (vocs.Count > 0)
      {
        // Unlike the list and single-vocabulary overloads below, this call passes false as the
        // third argument.
        DBManager.SaveOriginalTable(vocs, errInfo, false);
        
        SaveOriginalsScanDate(executedBy);
      }

      return iTotal;
    }


    public void SaveOriginals(List<AlfaVocabulary> sysVocs, ITranslationErrorInfo errInfo)
    {
      DBManager.SaveOriginalTable(sysVocs, errInfo, true);
    }


    /// <summary> Saves one compilation in originals table
    /// </summary>
    public int SaveOriginals(AlfaVocabulary originalVoc, ITranslationErrorInfo errInfo)
    {
      List<AlfaVocabulary> vocs = new List<AlfaVocabulary>();
      vocs.Add(originalVoc);

      DBManager.SaveOriginalTable(vocs, errInfo, true);

      return originalVoc.Entries.Count;
    }

    /// <summary>
    /// Processes the stored design template strings before writing the new list. The list passed in
    /// is therefore what remains current afterwards.
    /// </summary>
    public void SaveDesignTemplateStrings(AlfaDesignTemplateOriginals list, ITranslationErrorInfo errInfo)
    {
      DBManager.ObsoleteContentsDesignTemplateStrings();
      DBManager.SaveDesignTemplateStrings(list, errInfo);
    }


    public void DeleteContentsFromOriginals(string aSource = "")
    {
      DBManager.DeleteContentsFromOriginals(aSource, false);
    }

    public void ObsoleteContentsFromOriginals(AlfaVocCompilation currentVocs, string aSource = "")
    {
      DBManager.ObsoleteContentsOriginalTable(currentVocs, aSource);
    }

    public string VocabulariesMigration10_6()
    {
      return DBManager.VocabulariesMigration10_6();
    }

    public string VocabulariesMigration10_7()
    {
      return DBManager.VocabulariesMigration10_7();
    }

    public string DesignTemplatesVocabulariesMigration10_9()
    {
      return DBManager.DesignTemplatesVocabulariesMigration10_9();
    }

    public AlfaVocInfo ReadVocabularyInfo(int iCulture, string aSource)
    {
      AlfaVocInfo vocInfo = DBManager.ReadVocabulyInfo(iCulture, aSource);

      return vocInfo;
    }



    /// <summary>
    /// Builds one translation compilation per culture returned by GetAllCultures, in that order.
    /// Empty entries are included only when bIncludeEmpty is true.
    /// </summary>
    public AlfaVocCompilationArray ReadTranslations(bool bIncludeEmpty = false)
    {
      AlfaVocCompilationArray vocs = new AlfaVocCompilationArray();

      CultureInfo[] cultures = this.DBManager.GetAllCultures();

      for (int i = 0; i < cultures.Length; i++)
      {
        AlfaVocCompilation voc = this.DBManager.ReadTmpTranslationCompilation(cultures[i].LCID, bIncludeEmpty);
        vocs.Add(voc);
      }

      return vocs;
    }


    public AlfaVocCompilation ReadTranslationsForCulture(int aCulture, bool bIncludeEmpty = false)
    {
      AlfaVocCompilation sqlVoc = DBManager.ReadTmpTranslationCompilation(aCulture, bIncludeEmpty);

      return sqlVoc;
    }

    /// <summary>
    /// Returns each culture that occurs in ALFA_VOCABULARIES exactly once, because of the GROUP BY.
    /// A table with no rows yields an empty array.
    /// </summary>
    public AlfaIntArray ReadTranslationCultures()
    {
      AlfaIntArray res = new AlfaIntArray();

      string strSQL = "SELECT CULTURE FROM ALFA_VOCABULARIES GROUP BY CULTURE";

      AlfaDataSet data = ms.GetDataSetSql(strSQL);
      for (int i = 0; i < data.Count; i++)
      {
        int iCulture = data.GetInt(i, "CULTURE");
        res.Add(iCulture);
      }      

      return res;
    }

    public AlfaVocabulary ReadVocabulary(int iCulture, string aSource)
    {
      AlfaVocabulary aVoc = DBManager.ReadTmpTranslationVocabulary(iCulture, aSource);
     
      return aVoc;
    }


    /// <summary>
    /// Sends every vocabulary of the compilation to the database in one call and returns the sum of
    /// their entry counts. An empty compilation makes no database call and returns 0.
    /// bSaveAutomated is not read here.
    /// </summary>
    public int SaveVocabularies(AlfaVocCompilation comp, ITranslationErrorInfo errInfo, bool bSaveAutomated = true)
    {
      int iTotal = 0;
      AlfaVocabularyArray vocs = comp.GetAllVocabularies();

      List<AlfaVocabulary> translvocs = new List<AlfaVocabulary>();
      for (int i = 0; i < vocs.Count; i++)
      {
        AlfaVocabulary aVoc = vocs[i];
        iTotal += aVoc.Entries.Count;

        translvocs.Add(aVoc);
      }

      if (translvocs.Count > 0)
      {
        DBManager.UpdateTranslationVocabulary(translvocs, errInfo);
      }

      return iTotal;
    }


    /// <summary>
    /// Makes one database call for each string in each list, paired with its dictionary key. Null
    /// lists are skipped. For example, {5: ["A","B"]} gives two calls, ("A",5) and ("B",5).
    /// </summary>
    public void DeleteInstanceAutomatedTexts(Dictionary<int, AlfaStrArray> props)
    {
      Dictionary<int, AlfaStrArray>.Enumerator enu = props.GetEnumerator();
      while (enu.MoveNext())
      {
        AlfaStrArray list = enu.Current.Value;
        if (list != null)
        {
          for (int i = 0; i < list.Count; i++)
          {
            DBManager.DeleteInstanceAutomatedTexts(list[i], enu.Current.Key);
          }
        }
      }
    }

    public void DeleteCompilation(int iCulture)
    {
      this.DBManager.DeleteFromTranslationTable(iCulture);
    }

    public void DeleteCompilationOldVocs(int iCulture)
    {
      this.DBManager.DeleteOldTranslationTable(iCulture);
    }


    /// <summary>
    /// Translation rows for the culture are always deleted. Automated texts are deleted only when
    /// bDeleteVoc is true.
    /// </summary>
    public void DeleteFromCompilation(int iCulture, bool bDeleteVoc = false)
    {
      // 1. For all old automated translations
      this.DBManager.DeleteFromTranslationTable(iCulture);

      // 2. Deletion of automated text
      if (bDeleteVoc)
        this.DBManager.DeleteAutomatedTexts(iCulture);
    }

    public int SaveVocabulary(AlfaVocabulary aVoc, ITranslationErrorInfo errInfo, bool bSaveAutomated = true)
    {
      List<AlfaVocabulary> vocs = new List<AlfaVocabulary>();
      vocs.Add(aVoc);
      DBManager.UpdateTranslationVocabulary(vocs, errInfo);

      return aVoc.Entries.Count;
    }

    public void SaveVocabulary(List<AlfaVocabulary> vocs, ITranslationErrorInfo errInfo)
    {
      DBManager.UpdateTranslationVocabulary(vocs, errInfo);
    }

    /// <summary>
    /// Writes one AlfaTranslationManager element containing all vocabularies, then all update
    /// history infos, then the design templates, in that order. Reading code that expects this
    /// layout depends on the order.
    /// </summary>
    public static void WriteXml(AlfaVocabularyArray vocs, AlfaVocUpdateHistoryInfoArray hVocs, AlfaDesignTemplateOriginals designTempl, AlfaXmlWriter writer)
    {
        writer.WriteStartElement("AlfaTranslationManager");

        for (int i = 0; i < vocs.Count; i++)
        {
            vocs[i].WriteXml(writer);
        }

        for (int i = 0; i < hVocs.Count; i++)
        {
            hVocs[i].WriteXml(writer);
        }

        designTempl.WriteXml(writer);

        writer.WriteEndElement();
    }

    /// <summary>
    /// Creates the file writer with Encoding.UTF8, whereas the export methods below pass a
    /// UTF8Encoding built without a byte order mark. The finally block closes the writer even if
    /// writing fails.
    /// </summary>
    public static void WriteXml(AlfaVocabularyArray vocs, AlfaVocUpdateHistoryInfoArray hVocs, AlfaDesignTemplateOriginals designTempl, string aFileName)
    {
      AlfaXmlWriter writer = null;

      try
      {
        writer = new AlfaXmlWriter(aFileName, Encoding.UTF8);
        writer.WriteStartDocument();

        writer.WriteBriritorComment();

        WriteXml(vocs, hVocs, designTempl, writer);

        writer.WriteEndDocument();
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }

    public void DeleteFromVocabulary(int iCulture, string aSource)
    {
      DBManager.DeleteFromTranslationVocabulary(iCulture, aSource);
    }
                    
    /// <summary>
    /// Each save of history is followed by a rescan, so a caller does not need to call
    /// RescanUpdateHistory separately after it.
    /// </summary>
    public void SaveUpdateHistory(AlfaVocUpdateHistoryInfoArray infos)
    {
        var mgr = DBManager;

        mgr.SaveHistory(infos);
        mgr.RescanHistory();
    }

    public void RescanUpdateHistory()
    {
      DBManager.RescanHistory();
    }

    public AlfaVocUpdateHistoryInfoArray ReadUpdateHistory()
    {
        return DBManager.ReadUpdateHistory(AlfaMultiCultureManager.Invariant, "");
    }

    /// <summary>
    /// Exports the originals after a fresh scan, wrapped in an AlfaTranslationManager element. When
    /// bFromBuild is true, an occurrences element holding the stored occurrences is appended inside
    /// it. ImportOriginals reads both element kinds back.
    /// </summary>
    public void ExportOriginals(string aFileName, bool bFromBuild = false)
    {
      AlfaXmlWriter writer = null;
      try
      {
        writer = new AlfaXmlWriter(aFileName, new System.Text.UTF8Encoding(false));
        writer.WriteStartDocument();

        writer.WriteStartElement("AlfaTranslationManager");

        // Passing true for bScan means the export reflects a rescan of the meta model and guide
        // pages rather than only the stored rows, though nothing is saved here.
        AlfaVocCompilation comp = ReadOriginals(null, true);        
        comp.WriteXml(writer);

        if (bFromBuild)
        {
          writer.WriteStartElement(AlfaVocEntryOccurrences.XMLTAG_Occurrences);

          List<AlfaVocEntryOccurrences> occurs = DBManager.ReadVocOccurrences();
          for (int i = 0; i < occurs.Count; i++)
            occurs[i].WriteXml(writer);

          writer.WriteEndElement();
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }

    public void ExportDesignTemplateOriginals(string aFileName)
    {
      AlfaXmlWriter writer = null;
      try
      {
        writer = new AlfaXmlWriter(aFileName, new System.Text.UTF8Encoding(false));
        writer.WriteStartDocument();

        AlfaDesignTemplateOriginals dto = ReadDesignTemplateOriginals();
        dto.WriteXml(writer);

        writer.WriteEndDocument();
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }

    }

    /// <summary>
    /// Imports in two passes over srcVocs. Original vocabularies are merged into the current
    /// originals and saved first; sources with no current vocabulary are skipped. Translations are
    /// then read and updated only for sources whose current original vocabulary is not empty. A
    /// culture and source pair with no stored translation starts from a new empty vocabulary.
    /// </summary>
    public void ImportVocabularies(AlfaVocabularyArray srcVocs, bool bClearEntireContent, ITranslationErrorInfo errInfo, bool bWithUniqueIds)
    {
      // All the translations to import
      AlfaVocCompilation comp = ReadOriginals(null, true);
      AlfaVocCompilationArray trComps;

      for (int i = 0; i < srcVocs.Count; i++)
      {
        AlfaVocabulary impVoc = srcVocs[i];

        if (impVoc.IsOriginal)
        {
          AlfaVocabulary curVoc = comp.GetVocabulary(impVoc.Source);
          if (curVoc == null)
            continue;
          curVoc.AddOriginals(impVoc);

          this.SaveOriginals(curVoc, errInfo);
        }
      }

      // Translations are read only after the first pass, so they reflect the originals already
      // saved.
      trComps = ReadTranslations();
      
      for (int i = 0; i < srcVocs.Count; i++)
      {
        AlfaVocabulary impVoc = srcVocs[i];
        if (!impVoc.IsOriginal)  // Save only the translations from the existing externalization
        {
          // This looks the source up in the same compilation the first pass merged into, so
          // originals imported just before are taken into account.
          AlfaVocabulary curVoc = comp.GetVocabulary(impVoc.Source);
          if (!AlfaVocabulary.IsEmpty(curVoc))
          {
            AlfaVocabulary currTransVoc = trComps.GetVocabulary(impVoc.Culture, impVoc.Source);

            if (currTransVoc == null)
            {
              currTransVoc = new AlfaVocabulary(impVoc.Culture, impVoc.Source);
            }

            impVoc.SetAsNotAutomatedTranslation();
            // A vocabulary is saved only when UpdateTranslations reports a change, which avoids
            // writing untouched cultures.
            if (currTransVoc.UpdateTranslations(bClearEntireContent, curVoc, impVoc, ms.ExpandManager.IsDeveloper, true, errInfo, bWithUniqueIds, false))
            {
              SaveVocabulary(currTransVoc, errInfo);
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads every AlfaVocabulary element from the file into a new compilation and saves it as
    /// originals. Occurrence elements are used only when bFromBuild is true, and bFromBuild is also
    /// passed to SaveOriginals as bSaveReviewInfo. Outside a build the runtime translation is
    /// reinitialised once the save is done.
    /// </summary>
    public void ImportOriginals(string aFileName, ITranslationErrorInfo errInfo, bool bFromBuild = false)
    {
      XmlTextReader reader = null;
      try
      {
        FileInfo fileInfo = new FileInfo(aFileName);
        reader = new XmlTextReader(fileInfo.OpenRead());
        // With no resolver set, the reader does not fetch external resources referenced by the
        // document.
        reader.XmlResolver = null;

        AlfaVocCompilation comp = new AlfaVocCompilation();

        List<AlfaVocEntryOccurrences> occurs = new List<AlfaVocEntryOccurrences>();

        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaVocabulary")
          {
            AlfaVocabulary voc = new AlfaVocabulary();

            voc.ReadXml(reader);

            comp.AddVocabulary(voc);
          }
          else if (reader.NodeType == XmlNodeType.Element && reader.Name == AlfaVocEntryOccurrences.XMLTAG_Occurrences)
          {
            // Read vocabulary occurrences - only if it's running in build mode
            if (bFromBuild)
            {
              // A second occurrences element would replace the list read from the first one, not
              // add to it.
              occurs = AlfaVocEntryOccurrences.ReadXmlOccurrences(reader);
            }
          }
        }

        SaveOriginals(comp, errInfo, ScanExecutedBy.ImportOriginals, bFromBuild);

        // Save occurrences
        if (bFromBuild)
          DBManager.SaveVocabularyOccurrences(occurs, errInfo);

        if (!bFromBuild)
          Tr.InitRuntimeTranslation(ms);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    /// <summary>
    /// Every AlfaDesignTemplateOriginals element in the file is read into the same object. That
    /// object is merged with the stored template strings and then used as input for a design
    /// template rescan. Because ScanDesignTemplates is called with false, the strings are saved
    /// here explicitly afterwards.
    /// </summary>
    public void ImportDesignTemplateOriginals(string aFileName, ITranslationErrorInfo errInfo, bool bFromBuild = false)
    {
      XmlTextReader reader = null;
      try
      {
        FileInfo fileInfo = new FileInfo(aFileName);
        reader = new XmlTextReader(fileInfo.OpenRead());
        reader.XmlResolver = null;


        AlfaDesignTemplateOriginals dto = new AlfaDesignTemplateOriginals();

        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaDesignTemplateOriginals")
          {
            dto.ReadXml(reader);
          }
        }

        if (dto != null)
        {
          // Get the latest design template strings from DB
          AlfaDesignTemplateOriginals aSqlDTO = ReadDesignTemplateOriginals();

          // Updare the dto with new updates from shippment
          dto.UpdateReferences(aSqlDTO, bFromBuild);

          ScanDesignTemplates(false, dto);
          SaveDesignTemplateStrings(dto, errInfo);
        }

        if (!bFromBuild)
          Tr.InitRuntimeTranslation(ms);
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    /// <summary>
    /// Rebuilds each stored translation vocabulary against freshly scanned originals. Sources
    /// without originals, or with empty ones, are skipped. Each result starts as an empty
    /// vocabulary, and it is saved only if UpdateTranslations put entries into it, so unchanged
    /// translations are not rewritten.
    /// </summary>
    public void RescanTranslations()
    {
      // The new technical context from a possibly new vocs.
      AlfaVocCompilation comp = ReadOriginals(null, true);
      AlfaVocCompilationArray transComps = ReadTranslations();

      AlfaVocabularyArray transVocs = transComps.GetAllVocabularies();
      for (int i = 0; i < transVocs.Count; i++)
      {
        AlfaVocabulary transVoc = transVocs[i];
        AlfaVocabulary origVoc = comp.GetVocabulary(transVoc.Source);
        if (origVoc == null || origVoc.Count == 0)
        {
          continue;
        }

        AlfaVocabulary newTransVoc = new AlfaVocabulary(transVoc.Culture, transVoc.Source);
        newTransVoc.UpdateTranslations(false, origVoc, transVoc, true, true, null, false, false);

        // Only update the translation where it must be updated
        if (newTransVoc.Count > 0)
        {
          SaveVocabulary(newTransVoc, null);
        }
      }
    }

    /// <summary>
    /// Checks composite-format text in the style of string.Format and appends each placeholder
    /// index to res, in order and with repeats. For example, "a{0} {1,-5:N2} {0}" adds 0, 1 and 0.
    /// Null or blank text returns at once and leaves res untouched. Malformed text throws
    /// FormatException, whose position is the scan index at the point of failure.
    /// </summary>
    public static void ValidateStringArguments(string aString, AlfaIntArray res)
		{
			if (string.IsNullOrWhiteSpace(aString))
				return;

			int iPos = 0;
			int iLength = aString.Length;
			char c = '\0';

			while (iPos < iLength)
			{
				// Scans literal text up to the next single opening brace. Doubled braces are
				// skipped as escapes, and a lone closing brace throws.
				while (iPos < iLength)
				{
					c = aString[iPos];
					iPos++;
					if (c == '}')
					{
						// Two closing braces '}}' will be considered as a valid nostandart character in string
						if (iPos < iLength && aString[iPos] == '}')
						{
							iPos++;
						}
						else
						{
							throw new FormatException(Tr.Translate("Expected an opening brace at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
						}
					}
					if (c == '{')
					{
						// Two opening braces '{{'
						// - if used, it has to be an emptystring followed by single closing brace => "{{}"
						// - will be treated as a valid nonstandart character in any other case
						if (iPos < iLength && aString[iPos] == '{')
						{
							iPos++;
						}
						else
						{
							// Steps back so that iPos points at the opening brace. The check below
							// can then tell a found placeholder (iPos < iLength) from the end of
							// the text.
							iPos--;
							break;
						}	
					}
				}

				if (iPos != iLength)
				{
					iPos++;

					if (iPos == iLength)
					{
						throw new FormatException(Tr.Translate("Expected a closing brace at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
					}

					c = aString[iPos];
					if (c < '0' || c > '9')
					{
						throw new FormatException(Tr.Translate("Only digits allowed for argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
					}

					int iResult = 0;
					// Stops the digit loop once the index reaches this limit while more digits
					// follow. The loop then ends on a digit, and the closing brace check throws.
					// For example, "{12345678}" fails after reading 1234567 and then finding the
					// digit 8.
					int iMaxSearchIndexLimit = 1000000;
					do
					{
						iResult = iResult * 10 + (c - '0');
						iPos++;

						if (iPos == iLength)
						{
							throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
						}

						c = aString[iPos];
						if (c < '0' || c > '9')
						{
							break;
						}
					}
					while (iResult < iMaxSearchIndexLimit);

					while (iPos < iLength && ((c = aString[iPos]) == ' '))
					{
						iPos++;
					}

					int iMaxWidth = 0;

					// An optional alignment follows the comma, with blanks and a minus sign
					// allowed. Its value is parsed but not stored in res.
					if (c == ',')
					{
						iPos++;

						while (iPos < iLength && aString[iPos] == ' ')
						{
							iPos++;
						}

						if (iPos == iLength)
						{
							throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
						}

						c = aString[iPos];
						if (c == '-')
						{
							iPos++;

							if (iPos == iLength)
							{
								throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
							}

							c = aString[iPos];
						}

						if (c < '0' || c > '9')
						{
							throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
						}

						do
						{
							iMaxWidth = iMaxWidth * 10 + (c - '0');
							iPos++;

							if (iPos == iLength)
							{
								// Thrown without a message, unlike the other failures in this
								// method.
								throw new FormatException();
							}

							c = aString[iPos];
							if (c < '0' || c > '9')
							{
								break;
							}
						}
						while (iMaxWidth < iMaxSearchIndexLimit);

						while (iPos < iLength && ((c = aString[iPos]) == ' '))
						{
							iPos++;
						}
					}

					// Finished all blanks - continue with ':'

					if (c == ':')
					{
						iPos++;

						while (true)
						{
							if (iPos == iLength)
							{
								throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
							}

							c = aString[iPos];
							iPos++;
							if (c == '{')
							{
								if (iPos < iLength && aString[iPos] == '{')
								{
									iPos++;

								}
								else
								{
									throw new FormatException(Tr.Translate("Invalid use of argument at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);
								}
							}
							else if (c == '}')
							{
								if (iPos < iLength && aString[iPos] == '}')
								{
									iPos++;
								}
								else
								{
									break;
								}
							}
						}

						// Steps back onto the closing brace, so the shared check below accepts it
						// and moves past it.
						iPos--;
					}

					if (c != '}')
					{
						throw new FormatException(Tr.Translate("Expected a closing brace at position ") + iPos.ToString() + Tr.Translate(" in the text\r\n") + aString);

					}
					iPos++;

					res.Add(iResult);
				}
			}
		}

    /// <summary>
    /// Picks the rich-text or plain suffix. With default culture 1033 and current culture 1031 the
    /// results are "_RT1031" and "_1031"; with current culture 1033 they are "_RT" and "".
    /// </summary>
    public static string GetDBColNameSufix(int defaultCulture, int currentCulture, bool bIsRichText)
    {
      if (bIsRichText)
      {
        return GetDBColNameRTSufix(defaultCulture, currentCulture);
      }
      else
      {
        return GetDBColNamePlainSufix(defaultCulture, currentCulture);
      }
    }

    public static string GetDBColNameRTSufix(int defaultCulture, int currentCulture)
    {
      string aSufix = "";

      // In addition to the default and invariant culture, -1 also maps to the bare "_RT" suffix.
      // The plain variant has no such case, so -1 there gives "_-1".
      if ((currentCulture == defaultCulture) || (currentCulture == CultureInfo.InvariantCulture.LCID) || (currentCulture == -1))
      {
        aSufix = "_" + "RT";
      }
      else
      {
        aSufix = "_" + "RT" + currentCulture.ToString(CultureInfo.InvariantCulture);
      }

      return aSufix;
    }

    public static string GetDBColNameRTSufix(int defaultCulture, CultureInfo currentCulture, bool bTwoLetterISOLanguageName = false)
    {
      string aSufix = "";

      if ((currentCulture.LCID == CultureInfo.InvariantCulture.LCID) || (currentCulture.LCID == defaultCulture))
      {
        aSufix = "_" + "RT";
      }
      else
      {
        // With bTwoLetterISOLanguageName the suffix uses the language code instead of the LCID, so
        // a German culture gives "_RTde" rather than "_RT1031".
        if (bTwoLetterISOLanguageName)
          aSufix = "_" + "RT" + currentCulture.TwoLetterISOLanguageName;
        else
          aSufix = "_" + "RT" + currentCulture.LCID.ToString(CultureInfo.InvariantCulture);
      }
     
      return aSufix;
    }

    private static string GetDBColNamePlainSufix(int defaultCulture, int currentCulture)
    {
      if ((currentCulture == defaultCulture) || (currentCulture == CultureInfo.InvariantCulture.LCID))
      {
        return "";
      }
      else
      {
        return "_" + currentCulture.ToString(CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Appends the culture suffix to the property's TechName. For example, "NAME" with default
    /// culture 1033 and current culture 1031 becomes "NAME_1031", or "NAME_RT1031" for rich text.
    /// </summary>
    public static string GetDBColName(int defaultCulture, int currentCulture, AlfaProperty aProp, bool bIsRichText)
    {
      if (bIsRichText)
      {
        return GetDBColNameRT(defaultCulture, currentCulture, aProp);
      }
      else
      {
        return GetDBColNamePlain(defaultCulture, currentCulture, aProp);
      }
    }

    private static string GetDBColNameRT(int defaultCulture, int currentCulture, AlfaProperty aProp)
    {
      string aColName = aProp.TechName;

      string aSufix = GetDBColNameSufix(defaultCulture, currentCulture, true);

      return aColName + aSufix;
    }

    private static string GetDBColNamePlain(int defaultCulture, int currentCulture, AlfaProperty aProp)
    {
      string aColName = aProp.TechName;

      string aSufix = GetDBColNameSufix(defaultCulture, currentCulture, false);

      return aColName + aSufix;
    }

  }
}
