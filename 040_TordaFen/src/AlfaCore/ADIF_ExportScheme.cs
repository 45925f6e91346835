/*
 * Holds one export scheme: an ordered list of items that are export sets (database, file, XML) or
 * single export entries, plus code methods, parameters and table usage. ReadXml clears and
 * rebuilds all of these from one element, and WriteXml writes them back so that ReadXml can load
 * them again. Init loads the scheme's code and then throws with every message ValidateScheme
 * collected. GetAllEntries flattens sets and single entries into one list, which validation walks.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
  //
  // Definition of an export scheme used to get data out of Briritor
  //
  public class ADIF_ExportScheme: ADIF_Scheme
  {
    public const string XMLTAG = "ADIF_ExportScheme";
    public const string DefaultFileName = "ADIF_ExportScheme.xml";

    ADIF_Export owner; // ADIF_Export running this scheme
    bool bTransactional = false; // if true the export runs inside one database transaction

    //
    // Default constructor
    //
    public ADIF_ExportScheme ()
    {
    }

    public ADIF_Export Owner
    {
      get { return owner; }
      set { owner = value; }
    }

    //
    // If Transactional = true the export opens a database transaction around its sets and entries.
    //
    public bool Transactional
    {
      get { return bTransactional; }
      set { bTransactional = value; }
    }

    public override string OBJXMLTAG
    {
      get { return XMLTAG; }
    }

    public override string XmlElementTag
    {
      get { return XMLTAG; }
    }

    //
    // True when the scheme writes files (file or XML export sets): they are packed into one ZIP.
    //
    public bool ExportZipRequired ()
    {
      // Only the item type decides; the first file or XML set returns true, and a scheme of
      // database sets and single entries gives false.
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i] is ADIF_FileExportSet || items[i] is ADIF_XmlExportSet)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Pushes the scheme's accessibility and visibility onto every parameter and item; export sets
    /// also forward them to their own entries (as ADIF_ImportScheme does for import schemes).
    /// </summary>
    public void PropagateAccessibility ()
    {
      // Parameters take the scheme's values first; then each item takes them in list order.
      for (int i = 0; i < this.Parameters.Count; i++)
      {
        this.Parameters[i].Accessibility = accessibility;
        this.Parameters[i].Visibility = visibility;
      }

      for (int iE = 0; iE < items.Count; iE++)
      {
        if (items[iE] is ADIF_ExportSet exportSet)
        {
          exportSet.Accessibility = accessibility;
          exportSet.Visibility = visibility;
          // The set's own fields are assigned before this call, so the set has the new values to
          // forward to its entries.
          exportSet.PropagateAccessibility ();
        }
        else if (items[iE] is ADIF_ExportEntry entry)
        {
          entry.Accessibility = accessibility;
          entry.Visibility = visibility;
        }
      }
    }

    //
    // Clean-up Entries used by this Scheme
    //
    public override void Clear ()
    {
      // Only the items are emptied; methods, parameters and table usage stay, unlike ReadXml,
      // which clears all four.
      items.Clear ();
    }

    /// <summary>
    /// Reads only the ADIF_ExportScheme element; DTDs are ignored and the reader is closed even
    /// when parsing throws.
    /// </summary>
    public void ReadFromFile (AlfaModelSource aMS, string aFileName)
    {
      using (XmlTextReader reader = new XmlTextReader (aFileName))
      {
        reader.DtdProcessing = DtdProcessing.Ignore;
        XmlSerializableUtils.ReadXml (this, XMLTAG, reader);
      }
    }

    public override void ReadFromXml (string anXmlDef)
    {
      // An empty definition leaves the scheme unchanged rather than cleared.
      if (anXmlDef == "") return;
      XmlSerializableUtils.ReadXml (this, XMLTAG, anXmlDef);
    }

    //
    // Read ExportScheme definition from XML
    //
    public override void ReadXml (XmlReader reader)
    {
      // All four collections are cleared first, so reading replaces the scheme's contents instead
      // of merging into them.
      items.Clear ();
      methods.Clear ();
      this.Parameters.Clear ();
      this.TablesUsage.Clear ();

      ReadXmlAttributes (reader);
      // A missing string attribute becomes "", except ArgTableName, which keeps its current value;
      // bool and int attributes keep their current values when missing, empty or malformed.
      assemblyName = reader.GetAttribute ("AssemblyName") ?? "";
      assemblyClass = reader.GetAttribute ("AssemblyClass") ?? "";
      bCommitAfterRun = ReadBool (reader, "CommitAfterRun", bCommitAfterRun);
      bTransactional = ReadBool (reader, "Transactional", bTransactional);
      debugHeartBeat = ReadInt (reader, "DebugHeartBeat", debugHeartBeat);
      senderMail = reader.GetAttribute ("SenderMail") ?? "";
      recipientMail = reader.GetAttribute ("RecipientMail") ?? "";
      debugArguments = reader.GetAttribute ("DebugArguments") ?? "";
      argTableName = reader.GetAttribute ("ArgTableName") ?? argTableName;
      bDropLogTable = ReadBool (reader, "DropLogTable", bDropLogTable);
      category = reader.GetAttribute ("Category") ?? "";
      caption = reader.GetAttribute ("Caption") ?? "";
      header = reader.GetAttribute ("Header") ?? "";
      footer = reader.GetAttribute ("Footer") ?? "";
      waterSign = reader.GetAttribute ("WaterSign") ?? "";
      ParamBackwardCompatibilityMode = ReadBool (reader, "ParamBackwardCompatibilityMode", ParamBackwardCompatibilityMode);
      EnableRetry = ReadBool (reader, "EnableRetry", EnableRetry);
      RetryDelay = ReadInt (reader, "RetryDelay", RetryDelay);
      NumRetries = ReadInt (reader, "NumRetries", NumRetries);
      // Returns the reader from its attributes to the element, so IsEmptyElement and the Read loop
      // start from the element itself.
      reader.MoveToElement ();

      // A self-closing scheme element has no children and no end tag to wait for.
      if (reader.IsEmptyElement)
        return;

      // Holds only the methods of this read; earlier ones were cleared above, so duplicates are
      // judged within this element.
      Dictionary<string, AlfaMethod> methodHash = new Dictionary<string, AlfaMethod> ();

      while (reader.Read ())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            // Element names not listed fall through this switch and add nothing.
            switch (reader.Name)
            {
              case ADIF_DatabaseExportSet.XMLTAG:
              {
                ADIF_DatabaseExportSet exportSet = new ADIF_DatabaseExportSet (this);
                exportSet.ReadXml (reader);
                items.Add (exportSet);
                break;
              }
              case ADIF_FileExportSet.XMLTAG:
              {
                ADIF_FileExportSet exportSet = new ADIF_FileExportSet (this);
                exportSet.ReadXml (reader);
                items.Add (exportSet);
                break;
              }
              case ADIF_XmlExportSet.XMLTAG:
              {
                ADIF_XmlExportSet exportSet = new ADIF_XmlExportSet (this);
                exportSet.ReadXml (reader);
                items.Add (exportSet);
                break;
              }
              case ADIF_ExportEntry.XMLTAG:
              {
                ADIF_ExportEntry entry = new ADIF_ExportEntry (this);
                entry.ReadXml (reader);
                items.Add (entry);
                break;
              }
              case "AlfaMethod":
              {
                AlfaMethod method = new AlfaMethod ();
                method.ReadXml (reader);
                // Only the first method of each Type is kept.
                if (!methodHash.ContainsKey (method.Type))
                {
                  methods.Add (method);
                  methodHash.Add (method.Type, method);
                }
                break;
              }
              case "IxviDexInfo":
              {
                // Each IxviDexInfo element replaces the previous one, so the last one read is
                // kept.
                techInfo = new IxviDexInfo (true, true);
                techInfo.ReadXml (reader);
                break;
              }
              case "Parameter":
              {
                AlfaParameterDef prm = new AlfaParameterDef ();
                prm.ReadXml (reader);
                // Parameters are matched by exact Name; the first definition of a name wins and
                // later ones are dropped.
                if (this.Parameters.Find (p => p.Name == prm.Name) == null)
                  this.Parameters.Add (prm);
                break;
              }
              case "DatabaseTablesUsage":
              {
                this.TablesUsage.ReadXml (reader);
                break;
              }
            }
            break;
          case XmlNodeType.EndElement:
            // The first EndElement seen here ends the read, and accessibility is rescanned once
            // the items are loaded.
            RescanAccessibility ();
            return;
        }
      }
    }

    //
    // Write whole scheme to XML
    //
    public override void WriteXml (AlfaXmlWriter writer)
    {
      // All attributes must be written before the first child element, so the child writers come
      // after them.
      writer.WriteStartElement (XMLTAG);
      WriteXmlAttributes (writer);

      // Empty optional strings are left out; ReadXml turns a missing attribute back into "", so
      // the value survives a round trip.
      if (!string.IsNullOrEmpty (waterSign))
        writer.WriteAttributeString ("WaterSign", waterSign);
      if (!string.IsNullOrEmpty (assemblyName))
        writer.WriteAttributeString ("AssemblyName", assemblyName);
      if (!string.IsNullOrEmpty (assemblyClass))
        writer.WriteAttributeString ("AssemblyClass", assemblyClass);
      writer.WriteAttributeString ("CommitAfterRun", XmlConvert.ToString (bCommitAfterRun));
      writer.WriteAttributeString ("Transactional", XmlConvert.ToString (bTransactional));
      // -1 is left out; on reading, a missing DebugHeartBeat keeps the value the scheme already
      // has.
      if (debugHeartBeat != -1)
        writer.WriteAttributeString ("DebugHeartBeat", XmlConvert.ToString (debugHeartBeat));
      if (!string.IsNullOrEmpty (senderMail))
        writer.WriteAttributeString ("SenderMail", senderMail);
      if (!string.IsNullOrEmpty (recipientMail))
        writer.WriteAttributeString ("RecipientMail", recipientMail);
      // These are written even when empty, so the next read sees "" instead of keeping an older
      // value.
      writer.WriteAttributeString ("DebugArguments", debugArguments);
      writer.WriteAttributeString ("ArgTableName", argTableName);
      writer.WriteAttributeString ("DropLogTable", XmlConvert.ToString (bDropLogTable));
      writer.WriteAttributeString ("ParamBackwardCompatibilityMode", XmlConvert.ToString (ParamBackwardCompatibilityMode));
      writer.WriteAttributeString ("EnableRetry", XmlConvert.ToString (EnableRetry));
      writer.WriteAttributeString ("RetryDelay", XmlConvert.ToString (RetryDelay));
      writer.WriteAttributeString ("NumRetries", XmlConvert.ToString (NumRetries));
      if (!string.IsNullOrEmpty (category))
        writer.WriteAttributeString ("Category", category);
      if (!string.IsNullOrEmpty (caption))
        writer.WriteAttributeString ("Caption", caption);
      if (!string.IsNullOrEmpty (header))
        writer.WriteAttributeString ("Header", header);
      if (!string.IsNullOrEmpty (footer))
        writer.WriteAttributeString ("Footer", footer);

      if (techInfo != null)
        techInfo.WriteXml (writer);
      if (!this.TablesUsage.IsEmpty)
        this.TablesUsage.WriteXml (writer);
      // Children go out as tech info, table usage, methods, items, parameters; ReadXml accepts
      // them in any order.
      for (int iM = 0; iM < methods.Count; iM++)
        methods[iM].WriteXml (writer);

      // Items are written in list order, so the export order is the same after a reload; an item
      // of any other type is not written.
      for (int iE = 0; iE < items.Count; iE++)
      {
        if (items[iE] is ADIF_ExportSet)
          ((ADIF_ExportSet)items[iE]).WriteXml (writer);
        else if (items[iE] is ADIF_ExportEntry)
          ((ADIF_ExportEntry)items[iE]).WriteXml (writer);
      }
      foreach (AlfaParameterDef p in this.Parameters)
        p.WriteXml (writer);

      writer.WriteEndElement ();
    }

    public override void PutIntoInstance (AlfaInstance anInst)
    {
      // The base values are written first; CATEGORY and CAPTION follow.
      base.PutIntoInstance (anInst);

      anInst.PutValue ("CATEGORY", this.category);
      anInst.PutValue ("CAPTION", this.caption);
    }

    //
    // Called before execution: loads the scheme's code and validates the scheme
    //
    public override void Init (AlfaModelSource aMS)
    {
      // The code must be loaded before validation; any validation message aborts the run with all
      // messages joined into one text.
      InitCodeExecution (aMS);

      AlfaStrArray errorArray = ValidateScheme (aMS);
      if (errorArray.Count != 0) throw new AlfaCoreException (errorArray.ToText ());
    }

    //
    // Run all necessary validations and generate error array
    //
    public override AlfaStrArray ValidateScheme (AlfaModelSource aMS)
    {
      AlfaStrArray errorArray = new AlfaStrArray ();
      // The argument table must not share a name with a model class: with ArgTableName "X" and a
      // class whose tech name is "X", one error is added; an empty name skips the check.
      if (this.ArgTableName != "" && aMS.FindClassByTechName (this.ArgTableName) != null)
        errorArray.Add (string.Format (Tr.Translate ("Invalid argument table name {0}. The table name is already used by the Briritor platform."), this.ArgTableName));

      // Every entry adds its findings to the same array, so a single exception reports all entries
      // at once.
      ADIF_ExportEntryArray entries = GetAllEntries ();
      for (int i = 0; i < entries.Count; i++)
        entries[i].Validate (aMS, errorArray);

      return errorArray;
    }

    //
    // Get all entries in the scheme (those of the export sets and the single ones)
    //
    public ADIF_ExportEntryArray GetAllEntries ()
    {
      // A set's entries are placed at the set's position: items [E1, Set{A, B}, E2] give [E1, A,
      // B, E2].
      ADIF_ExportEntryArray array = new ADIF_ExportEntryArray ();
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i] is ADIF_ExportSet)
        {
          ADIF_ExportSet s = (ADIF_ExportSet)items[i];
          for (int j = 0; j < s.Entries.Count; j++)
            array.Add (s.Entries[j]);
        }
        else if (items[i] is ADIF_ExportEntry)
          array.Add ((ADIF_ExportEntry)items[i]);
      }
      return array;
    }

    /// <summary>
    /// Lowercasing lets "True" or "TRUE" parse; XmlConvert accepts true, false, 1 and 0. "yes"
    /// throws FormatException, which is logged, and the default is returned.
    /// </summary>
    private static bool ReadBool (XmlReader reader, string anAttrName, bool bDefault)
    {
      string s = reader.GetAttribute (anAttrName);
      if (string.IsNullOrEmpty (s))
        return bDefault;
      try { return XmlConvert.ToBoolean (s.ToLowerInvariant ()); }
      catch (FormatException e) { LogHelper.WriteDebug (LogSubjects.Xml, e.Message, e); return bDefault; }
    }

    /// <summary>
    /// Parsing is culture-independent: "12" gives 12, while "1.5" or "abc" throw FormatException,
    /// which is logged, and the default is returned.
    /// </summary>
    private static int ReadInt (XmlReader reader, string anAttrName, int aDefault)
    {
      string s = reader.GetAttribute (anAttrName);
      if (string.IsNullOrEmpty (s))
        return aDefault;
      try { return XmlConvert.ToInt32 (s); }
      catch (FormatException e) { LogHelper.WriteDebug (LogSubjects.Xml, e.Message, e); return aDefault; }
    }
  } // of ADIF_ExportScheme
}
