/*
 * Holds dashboard settings and fills them from XML. The settings are a record limit, four display
 * flags that default to true, and string lists for queries, shown properties, sort properties and
 * indicator types. ReadXml(string) scans the text for a "DSHB_ProjectEvaluation" element and hands
 * the positioned reader to ReadXml(XmlReader). That method reads the element's attributes into the
 * settings and then each "Query" child into the query list. Attributes that are missing or
 * unparsable keep their current values.
 */
using System;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;


namespace ITPlanSolution
{
  public class DashboardConfig
  {
    /// <summary>
    /// Defaults apply until an XML attribute overrides them.
    /// </summary>
    private int maxRecCount = 100;
    private bool bUseMandates = true; //Default=true
    private bool bShowSubProjects = true; //Default=true
    private bool bShowEvaluation = true; //Default=true
    private bool bShowMilestones = true; //Default=true
    private AlfaStrArray queries = new AlfaStrArray();
    private AlfaStrArray showProps = new AlfaStrArray();
    private AlfaStrArray sortProps = new AlfaStrArray();
    private AlfaStrArray indicatorTypes = new AlfaStrArray();

    public DashboardConfig() { }

    public AlfaStrArray Queries
    {
      get { return queries; }
      set { queries = value; }
    }

    public AlfaStrArray ShowProps
    {
      get { return showProps; }
      set { showProps = value; }
    }

    public AlfaStrArray SortProps
    {
      get { return sortProps; }
      set { sortProps = value; }
    }

    public AlfaStrArray IndicatorTypes
    {
      get { return indicatorTypes; }
      set { indicatorTypes = value; }
    }

    public int MaxRecCount
    {
      get { return maxRecCount; }
      set { maxRecCount = value; }
    }

    public bool UseMandates
    {
      get { return bUseMandates; }
      set { bUseMandates = value; }
    }
    public bool ShowSubProjects
    {
      get { return bShowSubProjects; }
      set { bShowSubProjects = value; }
    }

    public bool ShowEvaluation
    {
      get { return bShowEvaluation; }
      set { bShowEvaluation = value; }
    }
    public bool ShowMilestones
    {
      get { return bShowMilestones; }
      set { bShowMilestones = value; }
    }

    public void ReadXml(string aStr)
    {
      // Blank or whitespace-only input leaves every setting unchanged.
      if (aStr.Trim() == "")
        return;

      StringReader sr = null;
      try
      {
        sr = new StringReader(aStr);
        XmlTextReader reader = new XmlTextReader(sr);
        // Set to null so the reader resolves no external resources while parsing.
        reader.XmlResolver = null;
        while (reader.Read() == true)
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element: // The node is an element.
              // Other elements are skipped, and the scan continues into their content.
              if (reader.Name == "DSHB_ProjectEvaluation")
              {
                ReadXml(reader);
              }
              break;

            case XmlNodeType.Text:           // The node is text content.
              break;

            case XmlNodeType.EndElement:     // The node is an end element.

              // The scan stops at the first end element it reaches, even if that end element comes
              // after the matched element has been read.
              return;
          }
        }
      }
      finally
      {
        // The string reader is closed whether parsing finishes or throws.
        if (sr != null)
          sr.Close();
      }
    }

    public void ReadXml(XmlReader reader)
    {
      // Queries are always reset, but the other lists are replaced only when their attribute is
      // present.
      queries.Clear();

      // read the attribute
      for (int attInd = 0; attInd < reader.AttributeCount; attInd++)
      {
        reader.MoveToAttribute(attInd);
        if (reader.Name == "ShowProps")
        {
          // The attribute value is split on commas, so "Name,Owner" gives two entries.
          showProps = new AlfaStrArray(reader.Value, ',');
        }
        else if (reader.Name == "SortProps")
        {
          sortProps = new AlfaStrArray(reader.Value, ',');
        }
        else if (reader.Name == "IndicatorTypes")
        {
          indicatorTypes = new AlfaStrArray(reader.Value, ',');
        }
        else if (reader.Name == "MaxRecCount")
        {
          // An unparsable value such as "abc" is ignored, and MaxRecCount keeps its previous
          // value, 100 by default.
          try
          {
            maxRecCount = int.Parse(reader.Value);
          }
          catch { }
        }
        else if (reader.Name == "UseMandates")
        {
          try
          {
            // XmlConvert accepts "true", "false", "1" and "0". Any other value, such as "yes",
            // throws and is ignored, so the flag keeps its value.
            bUseMandates = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
        }
        else if (reader.Name == "ShowSubProjects")
        {
          try
          {
            bShowSubProjects = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
        }
        else if (reader.Name == "ShowMilestones")
        {
          try
          {
            bShowMilestones = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
        }
        else if (reader.Name == "ShowEvaluation")
        {
          try
          {
            bShowEvaluation = XmlConvert.ToBoolean(reader.Value);
          }
          catch { }
        }

      }
      // Returns from the last attribute to the element, so the empty-element check applies to the
      // element itself.
      reader.MoveToElement();

      // empty element ?
      if (reader.IsEmptyElement == true)
        return;

      // Read the properties
      while (reader.Read() == true)
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            // Each "Query" child is parsed by AlfaSearchEntry, and only its Query string is kept.
            if (reader.Name == "Query")
            {
              AlfaSearchEntry entry = new AlfaSearchEntry();
              entry.ReadXml(reader);
              queries.Add(entry.Query);
            }

            break;
          // The first end element seen ends the read.
          case XmlNodeType.EndElement:
            return;
        }

      }
    }

  }

}
