/*
 * Turns a search engine's result items into a data set with one row per kept item, holding image,
 * text, file name, native image and score-percent columns, and drops items whose mandate bits miss
 * a caller's mask. The constructor defines the columns, filters and fills the rows, and then sorts
 * them by score. The object also carries query text, a search group, a current position, a
 * highlight count and a list of found words. PutIntoBuffer and GetFromBuffer write and read these
 * fields in one fixed order, with a boolean flag marking whether a data set follows.
 */
namespace AlfaCore
{
  using System;
  using System.Collections;

  using QuanoLix;
  using AlfaLuceneService.SearchEngine;

  /// <summary>
  /// Class implements result of search execution.
  /// </summary>
  public class AlfaSearchResult
  {
    /// <summary>
    /// Leaves dataSet null; GetFromBuffer can fill it later.
    /// </summary>
    public AlfaSearchResult()
    {

    }
    /// <summary>
    /// Each item of aSearch becomes one row unless the mandate filter below skips it; an
    /// aMandateMask of zero or less turns that filter off.
    /// </summary>
    public AlfaSearchResult(SearchResult<AlfaSrcData> aSearch, string aSearchGroup, int aMandateMask)
    {
      searchGroup = aSearchGroup;

      dataSet = new AlfaDataSet();
      dataSet.AddColumn("CLASS", AlfaValueType.Text, false);
      dataSet.AddColumn("IMAGE", AlfaValueType.Text, false);
      dataSet.AddColumn("TEXT", AlfaValueType.Text, false);
      dataSet.AddColumn("FILENAME", AlfaValueType.Text, false);
      dataSet.AddColumn("IMAGE_NATIVE", AlfaValueType.Text, false);
      dataSet.AddColumn("SCORE_PERCENT", AlfaValueType.Integer, true);
      // Rows are ordered by this column only once, by the Sort(true) call after all items are
      // added.
      dataSet.SortColumns.Set("SCORE_PERCENT");

      Hashtable htWords = new Hashtable();
      foreach (AlfaSrcData alfaStm in aSearch.Items)
      {
        
        string sValue = alfaStm.mandates;
        int mandates = 0;
        if (!String.IsNullOrEmpty(sValue))
        {
          try
          {
            // A mandates string that fails to parse is logged and leaves mandates at 0, which lets
            // the item pass the filter.
            mandates = int.Parse(sValue);
          }
          catch (Exception exp)
          {
            LogHelper.WriteDebug(LogSubjects.Core, exp.Message, exp);
          }
          // An item is skipped only when its mandates exceed 1, the mask is positive and the two
          // share no bit. For example, mandates 4 with mask 3 gives 4 & 3 = 0, so the item is
          // dropped, while mandates 6 with mask 3 gives 2, so it is kept.
          if (mandates > 1 && aMandateMask > 0 && (aMandateMask & mandates) == 0)
            continue;
        }

        AlfaDataSetRow newRow = dataSet.AddEmptyRow();

        newRow.Mandates = mandates;

        sValue = alfaStm.anID;
        if (!String.IsNullOrEmpty(sValue))
        {
          // The same anID string gives both the row reference and the FILENAME column below.
          newRow.Reference = new AlfaReference(sValue);
        }
        sValue = alfaStm.image;
        if (!String.IsNullOrEmpty(sValue))
        {
          // dataSet.Count - 1 is the index of the row just created by AddEmptyRow.
          dataSet.PutValue(dataSet.Count - 1, "IMAGE", sValue);
        }

        sValue = alfaStm.anID;
        if (!String.IsNullOrEmpty(sValue))
        {
          dataSet.PutValue(dataSet.Count - 1, "FILENAME", sValue);
        }

        sValue = alfaStm.text;
        if (!String.IsNullOrEmpty(sValue))
        {
          dataSet.PutValue(dataSet.Count - 1, "TEXT", sValue);
        }

        sValue = alfaStm.image_native;
        // Blank or whitespace-only native image text is replaced with the translated "undefined"
        // placeholder.
        if (String.IsNullOrWhiteSpace(sValue))
          sValue = Tr.Translate("undefined");
        if (!String.IsNullOrEmpty(sValue))
        {
          dataSet.PutValue(dataSet.Count - 1, "IMAGE_NATIVE", sValue);
        }
        dataSet.PutValue(dataSet.Count - 1, "SCORE_PERCENT", alfaStm.score_percent);
      }
      dataSet.Sort(true);

      IDictionaryEnumerator en = htWords.GetEnumerator();
      while (en.MoveNext())
      {
        foundWords.Add((string)en.Key);
      }
      foundWords.SortByLength(false);
    }

    /// <summary>
    /// Returns the text after the first occurrence of aKey, up to the next double quote. For
    /// example, aHit `id="42" x` with aKey `id="` yields `42`. Returns an empty string when either
    /// the key or the closing quote is missing.
    /// </summary>
    private string GetHitMember(string aHit, string aKey)
    {
      int ind = aHit.IndexOf(aKey);
      if (ind != -1)
      {
        ind += aKey.Length;
        aHit = aHit.Substring(ind);
        ind = aHit.IndexOf("\"");
        if (ind != -1)
        {
          aHit = aHit.Substring(0, ind);
          return aHit;
        }
      }
      return "";
    }


    private int highlightCount = 1000;
    /// <summary>
    /// Amount of results to be highlighted.
    /// </summary>
    public int HighlightCount
    {
      get { return highlightCount; }
      set { highlightCount = value; }
    }

    private AlfaDataSet dataSet;

    /// <summary>
    /// Query response dataset.
    /// </summary>
    public AlfaDataSet DataSet
    {
      get { return dataSet; }
    }

    /// <summary>
    /// Search query presentation.
    /// </summary>
    public string Query
    {
      get { return query; }
      set { query = value; }
    }

    /// <summary>
    /// Search group.
    /// </summary>
    public string SearchGroup
    {
      get { return searchGroup; }
      set { searchGroup = value; }
    }

    /// <summary>
    /// Current result position.
    /// </summary>
    public int CurrentPosition
    {
      get { return curPosiion; }
      set { curPosiion = value; }
    }

    /// <summary>
    /// Found words.
    /// </summary>
    public AlfaStrArray FoundWords
    {
      get { return foundWords; }
      set { foundWords.Set(value); }
    }

    /// <summary>
    /// Search query presentation.
    /// </summary>
    private string query = "";

    /// <summary>
    /// Search group.
    /// </summary>
    private string searchGroup = "";

    /// <summary>
    /// Found words.
    /// </summary>
    private AlfaStrArray foundWords = new AlfaStrArray();

    /// <summary>
    /// Current result position.
    /// </summary>
    private int curPosiion = -1;

    /// <summary>
    /// Amount of results.
    /// </summary>
    public int Count
    {
      get { return dataSet.Count; }
    }

    /// <summary>
    /// The field order here must match GetFromBuffer exactly, and the boolean flag tells the reader
    /// whether data set bytes follow.
    /// </summary>
    public void PutIntoBuffer(AlfaBuffer aBuffer)
    {
      aBuffer.Put(searchGroup);
      aBuffer.Put(query);
      aBuffer.Put(highlightCount);
      foundWords.PutIntoBuffer(aBuffer);
      if (dataSet != null)
      {
        aBuffer.Put(true);
        dataSet.PutIntoBuffer(aBuffer);
      }
      else
      {
        aBuffer.Put(false);
      }
    }

    public void GetFromBuffer(AlfaBuffer aBuffer)
    {
      searchGroup = aBuffer.GetString();
      query = aBuffer.GetString();
      highlightCount = aBuffer.GetInt();
      foundWords.GetFromBuffer(aBuffer);
      // A false flag leaves dataSet null, matching a writer whose dataSet was null.
      if (aBuffer.GetBoolean())
      {
        dataSet = new AlfaDataSet();
        dataSet.GetFromBuffer(aBuffer);
      }
      else
        dataSet = null;
    }
  }
}
