/*
 * Shows each original text from a set of source vocabularies beside its translation in each
 * vocabulary, lets the user filter, search and edit those translations in a grid, and writes the
 * edits back into a translation compilation. SetOriginals must run before SetTranslations, which
 * calls Rescan. Rescan builds dsAllRecords with one row per original, stores per-row counters in
 * each row's Tag, and gives the grid copies of those rows. FilterTranslations merges grid edits
 * back into dsAllRecords and rebuilds the grid from the rows that pass the two filter boxes.
 * FindNext walks the grid rows with a regex, resuming after searchLastIndex.
 * GetChangedVocabularies then pushes changed rows into standard or customer translations,
 * depending on bEditStandardTranslation.
 */
namespace AlfaDesign
{
  using System;
  using System.Windows.Forms;
  using BellaTra;
  using QuanoLix;
  using AlfaCore;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using System.Drawing;
  using File = System.IO.File;
  using System.Globalization;

  /// <summary>
  /// Summary description for TorlafenTranslationControl.
  /// </summary>
  public class AlfaTranslationControl : UserControl
  {
    /// <summary>
    /// Names of the hidden "&lt;Source&gt;_Occurrences" columns, gathered by Rescan and
    /// FilterTranslations and read by OnSearchOccurrences. Names are only ever added, and Contains
    /// keeps duplicates out.
    /// </summary>
    private AlfaStrArray occCols = new AlfaStrArray();
    private Panel sysPanel;
    private Button srcButton;
    private Button srcOccurrencesButton;
    private TextBox searchTextBox;
    private Label label1;
    private CheckBox cbxMatchCase;
    private CheckBox cbxMatchWhole;

    private AlfaGrid grid;
    private StatusStrip miniToolStrip;
    private StatusStrip statusStrip1;
    private ToolStripStatusLabel labelOriginals;
    private ToolStripStatusLabel labelTranslations;
    private AlfaModelSource ms;
    /// <summary>
    /// Distinct, sorted original texts in selectedOrigCulture, collected from originalsVocs by
    /// SetOriginals. Each non-empty one becomes at most one grid row.
    /// </summary>
    AlfaStrArray originals = new AlfaStrArray();
    /// <summary>
    /// Vocabularies taken from the compilation given to SetOriginals. This is null until then, and
    /// Rescan, FilterTranslations and GetChangedVocabularies all index it, so SetOriginals has to
    /// run first.
    /// </summary>
    AlfaVocabularyArray originalsVocs;
    /// <summary>
    /// Compilation that receives the edits. Its vocabulary with the same Source as an originals
    /// vocabulary supplies the shown translation, and GetChangedVocabularies adds a vocabulary to
    /// it when one is missing.
    /// </summary>
    AlfaVocCompilation compilation;
    /// <summary>
    /// Search options as used by the last FindNext. Any difference from the check boxes restarts
    /// the search at the first row.
    /// </summary>
    bool bMatchCase, bMatchWord;
    private Panel gridPanel;

    private CheckBox cbxNoTranslation;
    private CheckBox cbxAutoTranslation;
    /// <summary>
    /// Filter states last applied. FilterTranslations compares them with the check boxes and
    /// restarts the search when a filter changes.
    /// </summary>
    private bool bNoTranslation;
    private bool bAutoTranslation;

    /// <summary>
    /// Culture identifier passed to GetAllOriginals. It must be set before SetOriginals to affect
    /// which originals are listed.
    /// </summary>
    int selectedOrigCulture = 1033;

    public int SelectedOrigCulture
    {
      get { return selectedOrigCulture; }
      set { selectedOrigCulture = value; }
    }

    /// <summary>
    /// True shows and writes standard translations; false shows and writes customer translations.
    /// Set by SetTranslations.
    /// </summary>
    bool bEditStandardTranslation = true;

    /// <summary>
    /// The grid is created here rather than in InitializeComponent and placed in gridPanel.
    /// OnSelectRow keeps the search position in step with the row the user picks.
    /// </summary>
    public AlfaTranslationControl()
    {
      InitializeComponent();
      this.grid = new AlfaGrid();
      this.grid.Dock = DockStyle.Fill;
      this.gridPanel.Controls.Add(this.grid);
      grid.OnSelectRow += new DataSetSelectEventHandler(this.OnSelectRow);

      this.ms = AlfaRunTimeEnv.ModelSource;
      FormsTr.TranslateControl(this);
    }
    public Button SearchButton { get { return srcButton; } }

    /// <summary>
    /// Collects the originals for selectedOrigCulture from every vocabulary of orig, then removes
    /// duplicates and sorts. An original present in several vocabularies therefore yields one row.
    /// Call this before SetTranslations.
    /// </summary>
    public void SetOriginals(AlfaVocCompilation orig)
    {
      this.originalsVocs = new AlfaVocabularyArray();
      orig.GetAllVocabularies(this.originalsVocs);
      this.originals.Clear();

      for (int i = 0; i < originalsVocs.Count; i++)
      {
        originalsVocs[i].Entries.GetAllOriginals(this.originals, this.selectedOrigCulture);
      }
      this.originals.RemoveDuplications();
      this.originals.Sort();

      return;
    }

    /// <summary>
    /// Stores the edit mode and the target compilation, mirrors the layout right to left when the
    /// compilation's culture writes that way, and rebuilds the grid. aComp.Culture must be accepted
    /// by the CultureInfo constructor, which otherwise throws.
    /// </summary>
    public void SetTranslations(AlfaVocCompilation aComp, bool bEditStandard)
    {
      this.bEditStandardTranslation = bEditStandard;
      this.compilation = aComp;
      CultureInfo ci = new CultureInfo(aComp.Culture);
      this.RightToLeft = ci.TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
      this.Rescan();
    }

    /// <summary>
    /// Returns the compilation as it now stands. Rescan(true) may have replaced it, and
    /// GetChangedVocabularies may have added vocabularies to it.
    /// </summary>
    public AlfaVocCompilation Translations
    {
      get { return this.compilation; }
    }

    /// <summary>
    /// Unfiltered set with one row per original. The grid only ever shows copies of these rows, and
    /// each row's Tag holds the seven comma-separated counters written by Rescan.
    /// </summary>
    AlfaDataSet dsAllRecords = new AlfaDataSet();

    /// <summary>
    /// Builds the column layout twice, once for the grid set and once for dsAllRecords, then fills
    /// dsAllRecords row by row and copies each row into the grid set. With bRefreshTranslations,
    /// the compilation is first re-read for its culture through AlfaTranslationManager, replacing
    /// the object that Translations returns.
    /// </summary>
    public void Rescan(bool bRefreshTranslations = false)
    {
      Cursor.Current = Cursors.WaitCursor;

      if (this.compilation != null && bRefreshTranslations)
      {
        AlfaVocCompilation newComp = new AlfaTranslationManager(this.ms).ReadTranslationsForCulture(this.compilation.Culture, false);
        this.compilation = newComp;
      }

      // Grid set layout: Original, then for each vocabulary a translation column named by its
      // Source and a hidden occurrences column.
      AlfaDataSet dsNoTranslation = ms.Context.CreateDataSet("", "");

      dsNoTranslation.AddColumn("Original", AlfaValueType.String, true);
      for (int i = 0; i < this.originalsVocs.Count; i++)
      {
        AlfaVocabulary voc = this.originalsVocs[i];
        dsNoTranslation.AddColumn(originalsVocs[i].Source, AlfaValueType.String, true);
        if (!occCols.Contains(originalsVocs[i].Source + "_Occurrences"))
          occCols.Add(originalsVocs[i].Source + "_Occurrences");
        dsNoTranslation.AddColumn(originalsVocs[i].Source + "_Occurrences", AlfaValueType.String, true);
      }
      dsNoTranslation.CreateDefaultInfo();
      for (int i = 0; i < occCols.Count; i++)
        dsNoTranslation.GetColInfo(occCols[i]).IsVisible = false;

      // dsAllRecords is replaced as well, so grid edits merged into the old set are dropped. Call
      // GetChangedVocabularies before a rescan to keep them.
      this.dsAllRecords = ms.Context.CreateDataSet("", "");
      dsAllRecords.AddColumn("Original", AlfaValueType.String, true);

      for (int i = 0; i < this.originalsVocs.Count; i++)
      {
        AlfaVocabulary voc = this.originalsVocs[i];
        dsAllRecords.AddColumn(originalsVocs[i].Source, AlfaValueType.String, true);
        dsAllRecords.AddColumn(originalsVocs[i].Source + "_Occurrences", AlfaValueType.String, true);
      }

      dsAllRecords.CreateDefaultInfo();

      for (int i = 0; i < occCols.Count; i++)
        dsAllRecords.GetColInfo(occCols[i]).IsVisible = false;

      int nTotalStandardTranslations = 0;
      int nTotalCustomTranslations = 0;
      for (int j = 0; j < this.originals.Count; j++)
      {
        string original = this.originals[j];
        // Empty originals get no row.
        if (!string.IsNullOrEmpty(original))
        {
          // Counters for this original across all vocabularies. They end up in rowMain.Tag.
          AlfaDataSetRow rowMain = null;
          AlfaDataSetRow rowCopy = null;
          int numEntries = 0;
          int numStandardTranslations = 0;
          int numCustomTranslations = 0;
          int itemHasMetaModelTranslations = 0;
          int itemHasGuidePagesTranslations = 0;
          int itemHasEntityTranslations = 0;
          int itemAutoTranslations = 0;
          for (int i = 0; i < this.originalsVocs.Count; i++)
          {
            AlfaVocabulary voc = this.originalsVocs[i];
            if (dsAllRecords.Columns.Contains((this.originalsVocs[i].Source)))
            {
              AlfaVocEntry entry = voc.Entries[original];
              if (entry != null)
              {
                // The row is created when the first vocabulary holding the original is met. It
                // gets a light blue background and a grey Original cell.
                if (rowMain == null)
                {
                  rowMain = dsAllRecords.AddEmptyRow();
                  rowMain.RowInfo = new AlfaDataSetRowInfo();
                  rowMain.RowInfo.BgColor = Color.LightBlue;
                  rowMain.Values[dsAllRecords.GetColIndex("Original")].Set(original);
                  rowMain.CreateCellInfo(dsAllRecords.GetColIndex("Original"), Color.Black, Color.LightGray);
                }
                // Each vocabulary in which the original is found fills its own occurrences column.
                int idx = dsAllRecords.GetColIndex(this.originalsVocs[i].Source + "_Occurrences");
                if (idx > -1)
                  rowMain.Values[idx].Set(entry.SourceContextInfo());
                // The translation comes from the compilation vocabulary with the same Source. When
                // that vocabulary or entry is missing, the cell stays empty and counts as
                // untranslated.
                AlfaVocEntry standardEntry = null;
                AlfaVocabulary vocabulary = this.compilation.GetVocabulary(voc.Source);
                if (vocabulary != null)
                  standardEntry = vocabulary.Entries[original];

                // Now check for standard and customer translations
                if (standardEntry != null)
                {
                  // A non-blank standard translation counts as standard. Only otherwise does a
                  // non-blank customer translation count as customer, so one entry is never
                  // counted twice.
                  if (!string.IsNullOrWhiteSpace(standardEntry.Translation))
                  {
                    nTotalStandardTranslations++;
                    numStandardTranslations++;
                  }
                  else
                  {
                    if (!string.IsNullOrWhiteSpace(standardEntry.CustomerTranslation))
                    {
                      nTotalCustomTranslations++;
                      numCustomTranslations++;
                    }
                  }
                }

                // Sources METAMODEL and GUIDEPAGES have their own counters. Every other source
                // counts in the third group, shown as Product in the status bar.
                if (voc.Source == "METAMODEL")
                  itemHasMetaModelTranslations++;
                else if (voc.Source == "GUIDEPAGES")
                  itemHasGuidePagesTranslations++;
                else
                  itemHasEntityTranslations++;

                AlfaDataSetCellInfo ci = rowMain.CreateCellInfo(dsAllRecords.GetColIndex(voc.Source), false);
                ci.BgColor = Color.White;
                #region recheck translations
                // numEntries is raised for each vocabulary holding the original and lowered again
                // when a text is shown. It therefore ends as the number of empty cells in the row.
                numEntries++;
                if (standardEntry != null)
                {
                  string show = standardEntry.Translation;
                  // In customer mode, a non-empty customer translation replaces the standard text
                  // and is highlighted; without one, the standard text is still shown. Auto
                  // translations are counted only where the shown text is of the edited kind.
                  if (!this.bEditStandardTranslation)
                  {
                    if (standardEntry.CustomerTranslation != "")
                    {
                      show = standardEntry.CustomerTranslation;
                      ci.BgColor = Color.LightYellow;
                      ci.FgColor = Color.DarkGreen;
                      if (standardEntry.auto)
                        itemAutoTranslations++;
                    }
                  }
                  else
                  {
                    if (standardEntry.auto && standardEntry.Translation != "")
                      itemAutoTranslations++;
                  }

                  if (!string.IsNullOrEmpty(show))
                    numEntries--;
                  rowMain.Values[dsAllRecords.GetColIndex(voc.Source)].Set(show);
                }
                #endregion
              }
            }
          }

          // Tag layout: empty cells, standard, customer, meta-model, guide pages, product, auto.
          // Example: an original with standard text in METAMODEL, and also in one other vocabulary
          // that has no compilation entry, gives "1,1,0,1,0,1,0".
          rowMain.Tag = numEntries.ToString() + "," + numStandardTranslations.ToString() + "," + numCustomTranslations.ToString() + "," + itemHasMetaModelTranslations.ToString() + "," + itemHasGuidePagesTranslations.ToString() + "," + itemHasEntityTranslations.ToString() + "," + itemAutoTranslations.ToString();

          // Create a copy.
          rowCopy = rowMain.CreateCopy(true);
          // The grid gets a copy, so grid edits stay apart from dsAllRecords until
          // FilterTranslations merges them.
          dsNoTranslation.AddRow(rowCopy, false);
        }
      }

      // The grid first shows all rows. When either filter box is checked, FilterTranslations
      // replaces that set and also writes the status labels.
      this.grid.SetDataSet(dsNoTranslation);
      AlfaResizeableForm.ForceResize(this);

      this.bNoTranslation = this.cbxNoTranslation.Checked;
      this.bAutoTranslation = this.cbxAutoTranslation.Checked;

      if (this.bNoTranslation || this.bAutoTranslation)
      {
        this.FilterTranslations();
        Cursor.Current = Cursors.Default;
      }
      else
      {
        // Per-group original counts are entry counts of the vocabularies, not distinct texts. Only
        // Total uses the deduplicated list.
        int nTotalMetaModelOriginals = 0;
        int nTotalGuidePagesOriginals = 0;
        int nTotalEntityOriginals = 0;
        for (int i = 0; i < this.originalsVocs.Count; i++)
        {
          if (this.originalsVocs[i].Source == "METAMODEL")
            nTotalMetaModelOriginals = originalsVocs[i].Count;
          else if (this.originalsVocs[i].Source == "GUIDEPAGES")
            nTotalGuidePagesOriginals = originalsVocs[i].Count;
          else
            nTotalEntityOriginals += originalsVocs[i].Count;
        }
        this.labelOriginals.Text = string.Format(Tr.Translate("Original Texts: Total ({0}), Meta-Model ({1}), Guide Pages ({2}), Product ({3})"), this.originals.Count, nTotalMetaModelOriginals, nTotalGuidePagesOriginals, nTotalEntityOriginals);
        this.labelTranslations.Text = string.Format(Tr.Translate("Translations: Standard ({0}), Customer ({1})"), nTotalStandardTranslations, nTotalCustomTranslations);
        Cursor.Current = Cursors.Default;
      }

      if (originals.Count == 0)
      {
        AlfaGui.ShowInfo(Tr.Translate("No original texts found."));
        return;
      }
      // dsNoTranslation here is the unfiltered set built above, so this notice appears only when
      // no original produced a row.
      if (dsNoTranslation == null || dsNoTranslation.Count == 0)
      {
        AlfaGui.ShowInfo(Tr.Translate("No originals without translation found."));
        return;
      }
    }

    /// <summary>
    /// Writes every row marked Changed into the compilation. Returns the compilation vocabularies
    /// that reported an update, plus whether any update was a meta-model translation flagged with
    /// an original change. A missing target vocabulary is created with the compilation's culture
    /// and added before updating.
    /// </summary>
    public (AlfaVocabularyArray changedVocabularies, bool hasMetaModelTranslations) GetChangedVocabularies()
    {
      bool bHasMetaModelTranslations = false;
      AlfaVocabularyArray changedVocabularies = new AlfaVocabularyArray();
      AlfaDataSet ds = this.grid.DataSet;
      if (ds == null)
        return (changedVocabularies, bHasMetaModelTranslations);

      // Update translations only.
      // Rows merged into dsAllRecords are written first, then the grid rows, so the latest grid
      // edits win and rows hidden by a filter are still written.
      AlfaDataSet[] sets = { this.dsAllRecords, this.grid.DataSet };
      foreach (AlfaDataSet set in sets)
      {
      ds = set;
      int colNumOriginal = ds.GetColIndex("Original");
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaDataSetRow row = ds[i];
        // Only rows flagged Changed are written. The Original cell picks the entries, one per
        // vocabulary that holds that text.
        if (row.Changed)
        {
          string original = row.GetString(colNumOriginal, true);
          for (int j = 0; j < this.originalsVocs.Count; j++)
          {
            AlfaVocabulary voc = this.originalsVocs[j];
            AlfaVocEntry entry = voc.Entries[original];
            if (entry != null)
            {
              AlfaVocabulary compVoc = this.compilation.GetVocabulary(voc.Source);
              if (compVoc == null)
              {
                compVoc = new AlfaVocabulary(this.compilation.Culture, voc.Source);
                this.compilation.AddVocabulary(compVoc);
              }

              // The cell of each vocabulary holding the original is passed on, empty cells
              // included. Whether anything changes is left to the update call and reported in
              // bUpdated.
              string translation = row.GetString(ds.GetColIndex(voc.Source), true);
              AlfaAccessibility access = entry.Accessibility;
              bool bUpdated = false;
              bool bMetaModelTranslationWithOriginalChange = false;
              if (this.bEditStandardTranslation)
                (bUpdated, bMetaModelTranslationWithOriginalChange) = compVoc.UpdateStandardTranslation(original, translation, access, true, false, false, entry.OrigCulture);
              else
                (bUpdated, bMetaModelTranslationWithOriginalChange) = compVoc.UpdateCustomTranslation(original, translation, access, true, false, false, entry.OrigCulture);

              if (bUpdated)
                changedVocabularies.Adjoin(compVoc);

              bHasMetaModelTranslations |= bMetaModelTranslationWithOriginalChange;
            }
          }
        }
      }
      }

      return (changedVocabularies, bHasMetaModelTranslations);
    }

    /// <summary>
    /// Lists where the selected original is used, read from the hidden occurrences columns of its
    /// row. Each column holds comma-separated occurrences, each split at "&lt;;&gt;" into context
    /// and optional tech info. The source is the column name with "_Occurrences" removed. Example:
    /// "A&lt;;&gt;B,C" in "X_Occurrences" gives the rows (X, A, B) and (X, C, empty).
    /// </summary>
    void OnSearchOccurrences(object sender, EventArgs e)
    {
      if (this.grid.DataSet == null || this.grid.DataSet.Count == 0)
        return;

      Cursor.Current = Cursors.WaitCursor;
      AlfaDataSetRow row = this.grid.DataSet.GetFirstSelectedRow();
      // Column 0 is Original, the first column added. A row with an empty original shows nothing.
      if (row != null && !string.IsNullOrEmpty(row.GetString(0, true)))
      {
        AlfaDataSet occs = new AlfaDataSet("SOURCE,SOURCE_CONTEXT,SOURCE_TECHINFO");
        for (int i = 0; i < occCols.Count; i++)
        {
          string occStr = row.GetString(this.grid.DataSet.GetColIndex(occCols[i]), true);
          if (!string.IsNullOrEmpty(occStr))
          {
            string src = occCols[i].Replace("_Occurrences", "");
            AlfaStrArray arr = new AlfaStrArray(occStr, ",");
            for (int j = 0; j < arr.Count; j++)
            {
              AlfaStrArray arr2 = new AlfaStrArray(arr[j], "<;>");
              occs.AddEmptyRow();
              occs.PutValue(occs.Count - 1, "SOURCE", src);
              occs.PutValue(occs.Count - 1, "SOURCE_CONTEXT", arr2[0]);
              if (arr2.Count > 1)
                occs.PutValue(occs.Count - 1, "SOURCE_TECHINFO", arr2[1]);
            }
          }
        }
        occs.Info = new AlfaDataSetInfo();
        occs.Info.CreateColInfo(Tr.Translate("Source"), occs.GetColIndex("SOURCE"));
        occs.Info.CreateColInfo(Tr.Translate("Context"), occs.GetColIndex("SOURCE_CONTEXT"));
        occs.Info.CreateColInfo(Tr.Translate("Tech Info"), occs.GetColIndex("SOURCE_TECHINFO"));
        occs.Name = "EntryOccurrences";
        occs.Caption = Tr.Translate("Entry Occurrences");
        if (occs.Count > 0)
          AlfaGui.ShowDataSet(this, Tr.Translate("Entry occurrences"), occs);
        else
          AlfaGui.ShowInfo(Tr.Translate("No occurrences found for this entry"));
      }
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Filtering runs first, so pending grid edits are merged and the filters applied before
    /// FindNext searches the rebuilt grid set.
    /// </summary>
    void OnSearch(object sender, EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      this.FilterTranslations();
      this.FindNext();
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Row of the last match in the grid set. -1 makes the next search start at row 0.
    /// </summary>
    int searchLastIndex = -1;
    string searchPattern = "";

    /// <summary>
    /// Makes the picked row itself the next search start. Picking row 5 stores 4, so FindNext
    /// checks row 5 first.
    /// </summary>
    private void OnSelectRow(int iRow, int iCol )
    {
      this.searchLastIndex = iRow - 1;
      return;
    }

    /// <summary>
    /// Merges edited grid rows into dsAllRecords, updating the empty-cell counter in each Tag, then
    /// rebuilds the grid from the rows passing both filters and refreshes the status labels. A row
    /// is shown when the no-translation box is clear or its empty count is above 0, and the auto
    /// box is clear or its auto count is above 0.
    /// </summary>
    void FilterTranslations()
    {
      try
      {
        int nTotalStandardTranslations = 0;
        int nTotalCustomTranslations = 0;

        // A changed filter makes the old match index meaningless for the rebuilt grid, so the
        // search restarts.
        if (this.bNoTranslation != cbxNoTranslation.Checked)
        {
          this.bNoTranslation = this.cbxNoTranslation.Checked;
          searchLastIndex = -1;
        }

        if (this.bAutoTranslation != cbxAutoTranslation.Checked)
        {
          this.bAutoTranslation = this.cbxAutoTranslation.Checked;
          searchLastIndex = -1;
        }

        //collect changes
        for (int i = 0; i < this.grid.DataSet.Count; i++)
        {
          string orig = this.grid.DataSet.GetString(i, "Original");
          // Each changed grid row is matched to the first dsAllRecords row with the same Original.
          // Only columns whose text differs are copied back.
          if (this.grid.DataSet[i].Changed)
          {
            bool bOrigFound = false;
            for (int j = 0; j < this.dsAllRecords.Count; j++)
            {
              string origInDS = this.dsAllRecords.GetString(j, "Original");
              if (orig == origInDS)
              {
                for (int k = 0; k < this.originalsVocs.Count; k++)
                {
                  AlfaVocabulary voc = this.originalsVocs[k];
                  string newTranslation = this.grid.DataSet.GetString(i, voc.Source);
                  string oldtranslation = this.dsAllRecords.GetString(j, voc.Source);

                  // The Tag is parsed again for each vocabulary, so counter changes from earlier
                  // columns of this row carry over.
                  string[] values = this.dsAllRecords[j].Tag.ToString().Split(',');
                  int numNoTranslation = 0;
                  int numStandardTranslations = 0;
                  int numCustomTranslations = 0;
                  int itemHasMetaModelTranslations = 0;
                  int itemHasGuidePagesTranslations = 0;
                  int itemHasEntityTranslations = 0;
                  int itemAutoTranslations = 0;

                  int.TryParse(values[0], out numNoTranslation);
                  int.TryParse(values[1], out numStandardTranslations);
                  int.TryParse(values[2], out numCustomTranslations);
                  int.TryParse(values[3], out itemHasMetaModelTranslations);
                  int.TryParse(values[4], out itemHasGuidePagesTranslations);
                  int.TryParse(values[5], out itemHasEntityTranslations);
                  int.TryParse(values[6], out itemAutoTranslations);

                  // Only the empty-cell counter follows edits: clearing a cell adds one, filling
                  // an empty cell removes one, and replacing text leaves it unchanged. A Tag
                  // starting with 2 starts with 1 after one empty cell is filled. The other six
                  // counters keep their Rescan values.
                  if (newTranslation != oldtranslation)
                  {
                    if (string.IsNullOrEmpty(newTranslation)) 
                      numNoTranslation++;
                    else if (string.IsNullOrEmpty(oldtranslation))
                      numNoTranslation--;

                    this.dsAllRecords[j].Tag = numNoTranslation.ToString() + "," + numStandardTranslations.ToString() + "," + numCustomTranslations.ToString() + "," + itemHasMetaModelTranslations.ToString() + "," + itemHasGuidePagesTranslations.ToString() + "," + itemHasEntityTranslations.ToString() + "," + itemAutoTranslations.ToString();
                    this.dsAllRecords[j].Values[dsAllRecords.GetColIndex(voc.Source)].Set(newTranslation);
                    // Changed is the flag GetChangedVocabularies checks in dsAllRecords.
                    this.dsAllRecords[j].Changed = true;
                  }
                }
                bOrigFound = true;
              }
              if (bOrigFound)
                break;
            }

          }


        }

        // The filtered set gets the same columns as in Rescan, with the occurrences columns
        // hidden.
        AlfaDataSet dsNoTranslation = this.ms.Context.CreateDataSet("", "");
        dsNoTranslation.AddColumn("Original", AlfaValueType.String, true);
        for (int i = 0; i < this.originalsVocs.Count; i++)
        {
          AlfaVocabulary voc = this.originalsVocs[i];
          dsNoTranslation.AddColumn(originalsVocs[i].Source, AlfaValueType.String, true);
          if (!occCols.Contains(originalsVocs[i].Source + "_Occurrences"))
            occCols.Add(originalsVocs[i].Source + "_Occurrences");
          dsNoTranslation.AddColumn(originalsVocs[i].Source + "_Occurrences", AlfaValueType.String, true);
        }
        dsNoTranslation.CreateDefaultInfo();
        for (int i = 0; i < occCols.Count; i++)
          dsNoTranslation.GetColInfo(occCols[i]).IsVisible = false;
        
        this.bNoTranslation = this.cbxNoTranslation.Checked;
        this.bAutoTranslation = this.cbxAutoTranslation.Checked;

        int numShownStandardTranslations = 0;
        int numShownCustomTranslations = 0;
        int numMetaModelTranslations = 0;
        int numMetaModelOriginals = 0;
        int numGuidePagesTranslations = 0;
        int numGuidePagesOriginals = 0;
        int numEntityTranslations = 0;
        int numEntityOriginals = 0;
        for (int i = 0; i < this.dsAllRecords.Count; i++)
        {
          try
          {
            int numNoTTR = 0;
            string[] values = null;

            // Rows without a Tag parse as all zeros, so they pass only when both filters are off.
            if (this.dsAllRecords[i].Tag != null)
            {
              values = this.dsAllRecords[i].Tag.ToString().Split(',');

              int.TryParse(values[0], out numNoTTR);
            }
            int numStandardTranslationsTTR = 0;
            int numCustomTranslationsTTR = 0;
            int itemHasMetaModelTranslationsTTR = 0;
            int itemHasGuidePagesTranslationsTTR = 0;
            int itemHasEntityTranslationsTTR = 0;
            int itemAutoTranslationsTTR = 0;
            if (values != null)
            {
              int.TryParse(values[1], out numStandardTranslationsTTR);
              int.TryParse(values[2], out numCustomTranslationsTTR);
              int.TryParse(values[3], out itemHasMetaModelTranslationsTTR);
              int.TryParse(values[4], out itemHasGuidePagesTranslationsTTR);
              int.TryParse(values[5], out itemHasEntityTranslationsTTR);
              int.TryParse(values[6], out itemAutoTranslationsTTR);
            }

            bool bShow = false;
            if (((this.bNoTranslation && numNoTTR > 0) || !this.bNoTranslation) && ((this.bAutoTranslation == true && (itemAutoTranslationsTTR > 0)) || this.bAutoTranslation == false))
              bShow = true;

            if (bShow)
            {

              // Shown rows are copies again, so later grid edits reach dsAllRecords only through
              // the next merge above.
              AlfaDataSetRow newRow = this.dsAllRecords[i].CreateCopy(true);

              dsNoTranslation.AddRow(newRow, false);
              numMetaModelTranslations += itemHasMetaModelTranslationsTTR;
              numGuidePagesTranslations += itemHasGuidePagesTranslationsTTR;
              numShownStandardTranslations += numStandardTranslationsTTR;
              numShownCustomTranslations += numCustomTranslationsTTR;
              numEntityTranslations += itemHasEntityTranslationsTTR;
            }

            // Always perform the sum.
            nTotalStandardTranslations += numStandardTranslationsTTR;
            nTotalCustomTranslations += numCustomTranslationsTTR;
          }
          catch (Exception ex)
          {
            // A Tag with fewer than seven fields drops only that row from the grid and the totals;
            // the loop goes on.
            LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
          }
        }

        this.grid.SetDataSet(dsNoTranslation);
        AlfaResizeableForm.ForceResize(null);

        for (int i = 0; i < this.originalsVocs.Count; i++)
        {
          if (this.originalsVocs[i].Source == "METAMODEL")
            numMetaModelOriginals = originalsVocs[i].Count;
          else if (this.originalsVocs[i].Source == "GUIDEPAGES")
            numGuidePagesOriginals = originalsVocs[i].Count;
          else
            numEntityOriginals += originalsVocs[i].Count;
        }

        this.labelOriginals.Text  = string.Format(Tr.Translate("Original Texts: Total ({0}), Meta-Model ({1}), Guide Pages ({2}), Product ({3})"), this.originals.Count, numMetaModelOriginals, numGuidePagesOriginals, numEntityOriginals); ;
        this.labelTranslations.Text = string.Format(Tr.Translate("Translations: Standard ({0}), Customer ({1})"), nTotalStandardTranslations, nTotalCustomTranslations); ;
      }
      catch(Exception ex)
      {
        AlfaGui.ShowError(Tr.Translate("There was a problem trying to filter translations to show.") + "\r\n" + string.Format(Tr.Translate("Error: {0}"), ex.Message));
      }
    }

    /// <summary>
    /// Matches the search text against the Original column only, from the row after searchLastIndex
    /// to the end. There is no wrap-around, but a miss resets the index so the next call starts at
    /// row 0. The pattern goes through ConvertToRegExPattern with the whole-string option, and case
    /// is ignored unless Match Case is checked.
    /// </summary>
    void FindNext()
    {
      try
      {
        if (this.searchPattern != this.searchTextBox.Text)
        {
          this.searchPattern = this.searchTextBox.Text;
          this.searchLastIndex = -1;
        }
        if (this.bMatchCase != this.cbxMatchCase.Checked)
        {
          this.bMatchCase = this.cbxMatchCase.Checked;
          this.searchLastIndex = -1;
        }
        if (this.bMatchWord != this.cbxMatchWhole.Checked)
        {
          this.bMatchWord = this.cbxMatchWhole.Checked;
          this.searchLastIndex = -1;
        }
        string pattern = QuanoLix.Utils.ConvertToRegExPattern(this.searchPattern, this.bMatchWord);
        Regex regEx = null;
        if (!this.bMatchCase)
          regEx = new Regex(pattern, RegexOptions.IgnoreCase);
        else
          regEx = new Regex(pattern);
        // Earlier selections are cleared even when nothing is found.
        this.grid.DataSet.ClearSelect();

        bool bFoundMatch = false;
        for (int i = this.searchLastIndex + 1; i < this.grid.DataSet.Count; i++)
        {
          string s = this.grid.DataSet.GetString(i, "Original");
          bFoundMatch = regEx.IsMatch(s);
          if (bFoundMatch)
          {
            this.searchLastIndex = i;
            break;
          }
        }
        if (!bFoundMatch)
        {
          AlfaGui.ShowInfo(Tr.Translate("Search is complete. There are no results to display."));
          searchLastIndex = -1;
        }
        else
        {
          this.grid.DataSet.Select(this.searchLastIndex, true);
          this.grid.ScrollRowInView(this.searchLastIndex);
        }

        this.grid.SetDataSet(this.grid.DataSet);
        AlfaResizeableForm.ForceResize(null);
      }
      catch (Exception ex)
      {
        // Every exception in the block is reported with the pattern message, whatever its cause.
        AlfaGui.ShowError(Tr.Translate("The search pattern uses an incorrect regular expression. Define the search pattern without the use of special characters like {,},[,] if the use of regular expressions in the search was unintended.") + "\r\n" + string.Format(Tr.Translate("Error: {0}"), ex.Message));
      }
    }
    /// <summary>
    /// F3 repeats the search without filtering, so the grid set and its unmerged edits stay as they
    /// are.
    /// </summary>
    void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.F3)
        this.FindNext();
    }

    /// <summary>
    /// Rebuilds from the compilation already held, without re-reading it.
    /// </summary>
    void OnRescan(object sender, EventArgs e)
    {
      this.Rescan(false);
    }

    /// <summary>
    /// The handler does nothing. A change to this box takes effect when Search or a rescan runs
    /// FilterTranslations or Rescan.
    /// </summary>
    private void cbxNoTranslation_CheckedChanged(object sender, EventArgs e)
    {

    }
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Designer components are released only on explicit disposal.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.sysPanel = new System.Windows.Forms.Panel();
      this.cbxAutoTranslation = new System.Windows.Forms.CheckBox();
      this.cbxNoTranslation = new System.Windows.Forms.CheckBox();
      this.cbxMatchCase = new System.Windows.Forms.CheckBox();
      this.cbxMatchWhole = new System.Windows.Forms.CheckBox();
      this.srcButton = new System.Windows.Forms.Button();
      this.srcOccurrencesButton = new System.Windows.Forms.Button();
      this.searchTextBox = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.miniToolStrip = new System.Windows.Forms.StatusStrip();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.labelOriginals = new System.Windows.Forms.ToolStripStatusLabel();
      this.labelTranslations = new System.Windows.Forms.ToolStripStatusLabel();
      this.gridPanel = new System.Windows.Forms.Panel();
      this.sysPanel.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // sysPanel
      // 
      this.sysPanel.Controls.Add(this.cbxAutoTranslation);
      this.sysPanel.Controls.Add(this.cbxNoTranslation);
      this.sysPanel.Controls.Add(this.cbxMatchCase);
      this.sysPanel.Controls.Add(this.cbxMatchWhole);
      this.sysPanel.Controls.Add(this.srcButton);
      this.sysPanel.Controls.Add(this.srcOccurrencesButton);
      this.sysPanel.Controls.Add(this.searchTextBox);
      this.sysPanel.Controls.Add(this.label1);
      this.sysPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.sysPanel.Location = new System.Drawing.Point(0, 0);
      this.sysPanel.Name = "sysPanel";
      this.sysPanel.Size = new System.Drawing.Size(710, 150);
      this.sysPanel.TabIndex = 0;
      // 
      // cbxAutoTranslation
      // 
      this.cbxAutoTranslation.AutoSize = true;
      this.cbxAutoTranslation.Location = new System.Drawing.Point(324, 96);
      this.cbxAutoTranslation.Name = "cbxAutoTranslation";
      this.cbxAutoTranslation.Size = new System.Drawing.Size(243, 17);
      this.cbxAutoTranslation.TabIndex = 5;
      this.cbxAutoTranslation.Text = "Show Only Strings with Automated Translation";
      this.cbxAutoTranslation.UseVisualStyleBackColor = true;
      // 
      // cbxNoTranslation
      // 
      this.cbxNoTranslation.AutoSize = true;
      this.cbxNoTranslation.Location = new System.Drawing.Point(324, 73);
      this.cbxNoTranslation.Name = "cbxNoTranslation";
      this.cbxNoTranslation.Size = new System.Drawing.Size(206, 17);
      this.cbxNoTranslation.TabIndex = 4;
      this.cbxNoTranslation.Text = "Show Only Strings with No Translation";
      this.cbxNoTranslation.UseVisualStyleBackColor = true;
      this.cbxNoTranslation.CheckedChanged += new System.EventHandler(this.cbxNoTranslation_CheckedChanged);
      // 
      // cbxMatchCase
      // 
      this.cbxMatchCase.AutoSize = true;
      this.cbxMatchCase.Location = new System.Drawing.Point(15, 73);
      this.cbxMatchCase.Name = "cbxMatchCase";
      this.cbxMatchCase.Size = new System.Drawing.Size(83, 17);
      this.cbxMatchCase.TabIndex = 2;
      this.cbxMatchCase.Text = "Match Case";
      this.cbxMatchCase.UseVisualStyleBackColor = true;
      // 
      // cbxMatchWhole
      // 
      this.cbxMatchWhole.AutoSize = true;
      this.cbxMatchWhole.Location = new System.Drawing.Point(15, 96);
      this.cbxMatchWhole.Name = "cbxMatchWhole";
      this.cbxMatchWhole.Size = new System.Drawing.Size(116, 17);
      this.cbxMatchWhole.TabIndex = 3;
      this.cbxMatchWhole.Text = "Match Entire String";
      this.cbxMatchWhole.UseVisualStyleBackColor = true;
      // 
      // srcButton
      // 
      this.srcButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.srcButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.srcButton.Location = new System.Drawing.Point(603, 29);
      this.srcButton.Name = "srcButton";
      this.srcButton.Size = new System.Drawing.Size(75, 23);
      this.srcButton.TabIndex = 4;
      this.srcButton.Text = "Search";
      this.srcButton.UseVisualStyleBackColor = true;
      this.srcButton.Click += new System.EventHandler(this.OnSearch);
      // 
      // srcOccurrencesButton
      // 
      this.srcOccurrencesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.srcOccurrencesButton.AutoSize = true;
      this.srcOccurrencesButton.Location = new System.Drawing.Point(15, 119);
      this.srcOccurrencesButton.Name = "srcOccurrencesButton";
      this.srcOccurrencesButton.Size = new System.Drawing.Size(250, 23);
      this.srcOccurrencesButton.TabIndex = 8;
      this.srcOccurrencesButton.Text = "Show Occurrences for Selected String";
      this.srcOccurrencesButton.UseVisualStyleBackColor = true;
      this.srcOccurrencesButton.Click += new System.EventHandler(this.OnSearchOccurrences);
      // 
      // searchTextBox
      // 
      this.searchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.searchTextBox.Location = new System.Drawing.Point(15, 31);
      this.searchTextBox.Name = "searchTextBox";
      this.searchTextBox.Size = new System.Drawing.Size(582, 20);
      this.searchTextBox.TabIndex = 1;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(78, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Search Pattern";
      // 
      // miniToolStrip
      // 
      this.miniToolStrip.AutoSize = false;
      this.miniToolStrip.Dock = System.Windows.Forms.DockStyle.None;
      this.miniToolStrip.Location = new System.Drawing.Point(157, 1);
      this.miniToolStrip.Name = "miniToolStrip";
      this.miniToolStrip.Size = new System.Drawing.Size(710, 22);
      this.miniToolStrip.TabIndex = 0;
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelOriginals,
            this.labelTranslations});
      this.statusStrip1.Location = new System.Drawing.Point(0, 506);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(710, 22);
      this.statusStrip1.TabIndex = 2;
      // 
      // labelOriginals
      // 
      this.labelOriginals.Name = "labelOriginals";
      this.labelOriginals.Size = new System.Drawing.Size(82, 17);
      this.labelOriginals.Text = "Original Texts:";
      // 
      // labelTranslations
      // 
      this.labelTranslations.Name = "labelTranslations";
      this.labelTranslations.Size = new System.Drawing.Size(74, 17);
      this.labelTranslations.Text = "Translations:";
      // 
      // gridPanel
      // 
      this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridPanel.Location = new System.Drawing.Point(0, 122);
      this.gridPanel.Name = "gridPanel";
      this.gridPanel.Size = new System.Drawing.Size(710, 384);
      this.gridPanel.TabIndex = 3;
      // 
      // TorlafenTranslationControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.gridPanel);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.sysPanel);
      this.Name = "AlfaTranslationControl";
      this.Size = new System.Drawing.Size(710, 528);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
      this.sysPanel.ResumeLayout(false);
      this.sysPanel.PerformLayout();
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

		}
		#endregion
	}
}
