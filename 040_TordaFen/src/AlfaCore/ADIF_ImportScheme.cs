/*
 * Holds one import scheme and moves it to and from XML. The scheme has its settings, a list of
 * items (import sets and single import entries), workflows, methods and parameters. ReadXml clears
 * the collections, reads the attributes and then the child elements up to the closing tag, and
 * WriteXml writes the same attributes and children back. Init runs the scheme's OnInit method
 * through reflection and validates the scheme before it initializes the entries that GetAllEntries
 * collects from the items. The Add and Create methods build new import sets and entries from file
 * streams, giving each a temporary table name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Reflection;

using QuanoLix;

namespace AlfaCore
{
  //
  // Definition of an import scheme used to load data into Briritor
  //
  public class ADIF_ImportScheme: ADIF_Scheme
  {
    /// <summary>
    /// Element name that ReadFromFile and ReadFromXml look for and that WriteXml writes. OBJXMLTAG
    /// and XmlElementTag both return it.
    /// </summary>
    public const string XMLTAG = "ADIF_ImportScheme";
    public const string DefaultFileName = "ADIF_ImportScheme.xml";

    ADIF_Import owner; // ADIF_Import owning this scheme
    /// <summary>
    /// Read from and written to the "DropTempTables" attribute.
    /// </summary>
    bool bDropTempTables = true; // if true delete entries tables after import
    /// <summary>
    /// When true, ReadXml turns bAutoRun off after all attributes are read.
    /// </summary>
    bool bImportDataRequired = true; // if true the import service need to create temporary tables and load data before running the workflow
    /// <summary>
    /// Filled only from "Workflow" child elements and kept apart from items, so GetAllEntries and
    /// ValidateEntries never see these entries. WriteXml writes them after the items.
    /// </summary>
    ADIF_WorkflowEntryArray workflows = new ADIF_WorkflowEntryArray ();
    /// <summary>
    /// ReadXml forces this to false whenever bImportDataRequired is true, whatever the AutoRun
    /// attribute says.
    /// </summary>
    protected bool bAutoRun; // If true: ADIF service must run the scheme as soon as possible (event ADIF_Scheme.OnAutoRun)
    //
    // List of import schemes that must be run successfully before running current scheme.
    // If there are any items in this array then AUTORUN is set in L1tImport object
    // and bAutoRun is set to false. ADIF.ADCI module will use AUTORUN setting
    // after dependent Imports have been run.
    protected AlfaStrArray autoRunDependencies = new AlfaStrArray ();

    /// <summary>
    /// Read untrimmed and always written by WriteXml, even when empty.
    /// </summary>
    public string Xslt { get; set; } = "";

    //
    // Determines where to run the scheme: as part of the clients desk (desk xml) or on the command line (scheme xml)
    //
    public ADIF_UIExecution UIExecution = ADIF_UIExecution.Synchronously;

    //
    // Controls whether quality functions should be executed for the Generic for Any importer
    //
    public bool ExecuteDataQuality { get; set; } = true;

    //
    // Default constructor
    //
    public ADIF_ImportScheme ()
    {
    }

    /// <summary>
    /// The setter replaces the list object, and a later ReadXml clears whichever list is current at
    /// that time.
    /// </summary>
    public ADIF_WorkflowEntryArray Workflows
    {
      get { return workflows; }
      set { workflows = value; }
    }

    //
    // If DropTempTables = true then delete entries tables after import.
    //
    public bool DropTempTables
    {
      get { return bDropTempTables; }
      set { bDropTempTables = value; }
    }

    //
    // If ImportDataRequired = true then the import service needs to create temporary tables and load data before running the workflow.
    //
    public bool ImportDataRequired
    {
      get { return bImportDataRequired; }
      set { bImportDataRequired = value; }
    }

    public ADIF_Import Owner
    {
      get { return owner; }
      set { owner = value; }
    }

    public bool AutoRun
    {
      get { return bAutoRun; }
      set { bAutoRun = value; }
    }

    public AlfaStrArray AutoRunDependencies
    {
      get { return autoRunDependencies; }
      set { autoRunDependencies = value; }
    }

    /// <summary>
    /// Read from the lowercased "BlockProcessing" attribute and always written back.
    /// </summary>
    public bool BlockProcessing { get; set; }

    public override string OBJXMLTAG
    { 
      get { return XMLTAG; }
    }

    public override string XmlElementTag
    { 
      get { return XMLTAG; }
    }

    //
    // Clean-up Entries used by this Scheme
    //
    public override void  Clear()
    {
      // Only the items are emptied. Workflows, methods, parameters and table usage stay as they
      // are.
      items.Clear();
    }

    /// <summary>
    /// Scans the file for an element named XMLTAG and hands it to ReadXml, which reads up to its
    /// own end tag. The first end tag this loop meets afterwards stops reading. The finally block
    /// closes the reader even when reading throws.
    /// </summary>
    public void ReadFromFile (AlfaModelSource aMS, string aFileName)
    {
      XmlTextReader reader = null;
      
      try
      {
        reader = new XmlTextReader (aFileName);
        // The DTD is skipped rather than processed, so a DOCTYPE in the file does not stop the
        // read.
        reader.DtdProcessing = DtdProcessing.Ignore;
        while (reader.Read ())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (reader.Name == XMLTAG)
              {
                ReadXml(reader);
              }
            break;
            case XmlNodeType.EndElement:
              // Stops at the first end tag this loop sees, for example the closing tag of a
              // wrapper element around the scheme.
              return;
          }
        }        
      }
      finally
      {
        if (reader != null) reader.Close ();
      }
    }

    public override void ReadFromXml (string anXmlDef)
    {
      // An empty definition leaves the scheme unchanged. Nothing is cleared, because clearing
      // happens only inside ReadXml.
      if (anXmlDef == "") return;
      // Both readers are disposed by the using blocks, including when ReadXml throws.
      using (StringReader reader1 = new StringReader(anXmlDef))
      {
        using (XmlTextReader reader = new XmlTextReader(reader1))
        {
          reader.DtdProcessing = DtdProcessing.Ignore;
          while (reader.Read())
          {
            switch (reader.NodeType)
            {
              case XmlNodeType.Element:
                if (reader.Name == XMLTAG)
                  ReadXml(reader);
                break;
              case XmlNodeType.EndElement:
                return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies the scheme's accessibility and visibility onto every parameter and onto each item of
    /// a listed type. Import sets also call their own PropagateAccessibility. An item of any other
    /// type is left unchanged.
    /// </summary>
    public void PropagateAccessibility ()
    {
      for (int i = 0; i < this.Parameters.Count; i++)
      {
        this.Parameters[i].Accessibility = accessibility;
        this.Parameters[i].Visibility = visibility;
      }

      for (int iE = 0; iE < items.Count; iE++)
      {
        // The checks run in order and the first matching type wins. An ADIF_JSONImportSet is
        // returned as an ADIF_XmlImportSet by AddJsonSource, so it is handled by the XML set
        // branch.
        if (items[iE] is ADIF_ImportEntry)
        {
          ((ADIF_ImportEntry)items[iE]).Accessibility = accessibility;
          ((ADIF_ImportEntry)items[iE]).Visibility = visibility;
        }
        else if (items[iE] is ADIF_FileImportSet)
        {
          ((ADIF_FileImportSet)items[iE]).Accessibility = accessibility;
          ((ADIF_FileImportSet)items[iE]).Visibility = visibility;
          ((ADIF_FileImportSet)items[iE]).PropagateAccessibility ();
        }
        else if (items[iE] is ADIF_ADImportSet)
        {
          ((ADIF_ADImportSet)items[iE]).Accessibility = accessibility;
          ((ADIF_ADImportSet)items[iE]).Visibility = visibility;
          ((ADIF_ADImportSet)items[iE]).PropagateAccessibility ();
        }
        else if (items[iE] is ADIF_DatabaseImportSet)
        {
          ((ADIF_DatabaseImportSet)items[iE]).Accessibility = accessibility;
          ((ADIF_DatabaseImportSet)items[iE]).Visibility = visibility;
          ((ADIF_DatabaseImportSet)items[iE]).PropagateAccessibility ();
        }
        else if (items[iE] is ADIF_XmlImportSet)
        {
          ((ADIF_XmlImportSet)items[iE]).Accessibility = accessibility;
          ((ADIF_XmlImportSet)items[iE]).Visibility = visibility;
          ((ADIF_XmlImportSet)items[iE]).PropagateAccessibility ();
        }
        else if (items[iE] is ADIF_WorkflowEntry)
        {
          ((ADIF_WorkflowEntry)items[iE]).Accessibility = accessibility;
          ((ADIF_WorkflowEntry)items[iE]).Visibility = visibility;
        }
        else if (items[iE] is ADIF_EventEntry)
        {
          ((ADIF_EventEntry)items[iE]).Accessibility = accessibility;
          ((ADIF_EventEntry)items[iE]).Visibility = visibility;
        }
      }
    }

    //
    // Read ImportScheme definition from XML
    //
    public override void ReadXml(XmlReader reader)
    {
      // Clears every collection so that reading into an existing scheme replaces its content
      // instead of appending to it. Scalar fields are not reset, so an attribute missing from the
      // XML keeps its previous value.
      items.Clear ();
      workflows.Clear ();
      methods.Clear ();
      this.Parameters.Clear();
      this.TablesUsage.Clear();

      // The base class reads its shared attributes first. The loop below then handles the
      // attributes specific to this class.
      ReadXmlAttributes(reader);
      for (int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        if (reader.Name == "AssemblyName")
          assemblyName = reader.Value.Trim();
        else if (reader.Name == "AssemblyClass")
          assemblyClass = reader.Value.Trim();
        else if (reader.Name == "CommitAfterRun")
        {
          // The value is lowercased because XmlConvert.ToBoolean accepts only "true", "false", "1"
          // or "0", so "True" still parses here. A value that fails is logged at debug level and
          // the field keeps its old value.
          try { bCommitAfterRun = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "DropTempTables")
        {
          try { bDropTempTables = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "ImportDataRequired")
        {
          try { bImportDataRequired = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "DebugHeartBeat")
        {
        // WriteXml writes this value back only when it is not -1.
        try { debugHeartBeat = XmlConvert.ToInt32(reader.Value); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "SenderMail")
          senderMail = reader.Value.Trim ();
        else if (reader.Name == "RecipientMail")
          recipientMail = reader.Value.Trim ();
        else if (reader.Name == "ArgTableName")
          argTableName = reader.Value.Trim ();
        else if (reader.Name == "DebugArguments")
          debugArguments = reader.Value.Trim ();
        else if (reader.Name == "FilePostAction")
        {
          // Enum names match without regard to case. A name that does not match is logged, and the
          // previous value stays.
          try { filePostAction = (ADIF_FilePostAction)Enum.Parse(typeof(ADIF_FilePostAction), reader.Value, true); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "AutoRun")
        {
          // Unlike DropTempTables, this value is not lowercased, so only "true", "false", "1" or
          // "0" parse.
          try { bAutoRun = XmlConvert.ToBoolean(reader.Value); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "AutoRunDependencies")
          autoRunDependencies = XmlSerializableUtils.GetStrArray (reader, "AutoRunDependencies");
        else if (reader.Name == "DropLogTable")
        {
          // Parsed without lowercasing, the same as AutoRun.
          try { bDropLogTable = XmlConvert.ToBoolean(reader.Value); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "UIExecution")
        {
          // Parsed without regard to case. A name that fails is logged, and the previous value
          // stays.
          try { UIExecution =  (ADIF_UIExecution)Enum.Parse(typeof(ADIF_UIExecution), reader.Value, true); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "Category")
          this.category = reader.Value.Trim ();
        else if (reader.Name == "Caption")
          this.caption = reader.Value.Trim ();
        else if (reader.Name == "Header")
          this.header = reader.Value.Trim ();
        else if (reader.Name == "Footer")
          this.footer = reader.Value.Trim ();
        else if (reader.Name == "WaterSign")
          this.waterSign = reader.Value;
        else if (reader.Name == "Xslt")
          this.Xslt = reader.Value;
        else if (reader.Name == "BlockProcessing")
        {
          try { BlockProcessing = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "ExecuteDataQuality")  
        {
          // Lowercased before parsing, like the other boolean attributes.
          try { ExecuteDataQuality = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()); }
          catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Xml, e.Message, e); }
        }
        else if (reader.Name == "ParamBackwardCompatibilityMode")
          ParamBackwardCompatibilityMode = XmlSerializableUtils.GetBoolValue(reader, "ParamBackwardCompatibilityMode");
        else if (reader.Name == "EnableRetry")
        {
          bool eValue;
          // The helper reports whether parsing succeeded. EnableRetry is set only on success, so
          // an invalid value leaves the current setting.
          if (XmlSerializableUtils.GetBoolValue(reader, "EnableRetry", out eValue))
            EnableRetry = eValue;
        }
        else if (reader.Name == "RetryDelay")
        {
          int dValue;
          // RetryDelay changes only when the attribute parses as an integer.
          if (XmlSerializableUtils.GetIntValue(reader, "RetryDelay", out dValue))
            RetryDelay = dValue;
        }
        else if (reader.Name == "NumRetries")
        {
          int nValue;
          // NumRetries changes only when the attribute parses as an integer.
          if (XmlSerializableUtils.GetIntValue(reader, "NumRetries", out nValue))
            NumRetries = nValue;
        }
      }
      // in parameters backward compatibility mode, any ADIF scheme will use ADIF_OBJECTS table as default, 
      // even if ImportDataRequired is false
      if (!ParamBackwardCompatibilityMode)
        this.argTableName = "";

      // Runs after all attributes are read. For example, AutoRun="true" together with
      // ImportDataRequired="true" ends with AutoRun false.
      if (this.bImportDataRequired) this.bAutoRun = false;

      // Moves the reader from the last attribute back to the element, so that IsEmptyElement
      // describes the scheme element itself.
      reader.MoveToElement();

      //
      // An empty element indicates a default case with no workflow entries
      //
      if (reader.IsEmptyElement)
      {
        // A self-closing element has no end tag to wait for. Returning here also skips
        // RescanAccessibility.
        return;
      }

      // Maps each method Type to the first method read with that Type. If two "OnInit" methods
      // appear, only the first is kept in methods, and that is the one InitSchemeByCode finds.
      Dictionary<string, AlfaMethod> methodHash1 = new Dictionary<string, AlfaMethod>();

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            string xmlTag = reader.Name;
            // Tags not listed here are passed over without being read, since the switch has no
            // default case.
            switch (xmlTag)
            {
              case "XMLImportSet":
              {
                ADIF_XmlImportSet importSet = new ADIF_XmlImportSet (this);
                importSet.ReadXml (reader);
                items.Add (importSet);
                break;
              }
              case "DBImportSet":
              {
                ADIF_DatabaseImportSet importSet = new ADIF_DatabaseImportSet (this);
                importSet.ReadXml (reader);
                items.Add (importSet);
                break;
              }
              case "ADImportSet":
              {
                ADIF_ADImportSet importSet = new ADIF_ADImportSet (this);
                importSet.ReadXml (reader);
                items.Add (importSet);
                break;
              }
              case "FileImportSet":
              {
                ADIF_FileImportSet  importSet = new ADIF_FileImportSet  (this);
                importSet.ReadXml (reader);
                items.Add (importSet);
                break;
              }
              case "ImportEntry":
              // "Entry" is accepted as another name for "ImportEntry".
              case "Entry":              
              {
                ADIF_ImportEntry  entry = new ADIF_ImportEntry (this);
                entry.ReadXml (reader);
                items.Add (entry);
                break;
              }
              case "Workflow":
              {
                ADIF_WorkflowEntry entry = new ADIF_WorkflowEntry(this);
                entry.ReadXml(reader);
                // Workflows go into their own list, not into items.
                workflows.Add (entry);
                break;
              }
              case "AlfaMethod":
              {
                AlfaMethod method = new AlfaMethod ();
                method.ReadXml (reader);

                if (!methodHash1.ContainsKey (method.Type))
                {
                  methods.Add (method);
                  methodHash1.Add (method.Type, method);
                }
                break;
              }
              case "IxviDexInfo":
              {
                // Each "IxviDexInfo" element replaces the previous one, so the last one read wins.
                techInfo = new IxviDexInfo(true, true);
                techInfo.ReadXml (reader);
                break;
              }
              case "Parameter":
              {
                AlfaParameterDef prm = new AlfaParameterDef ();
                prm.ReadXml (reader);
                // Parameters are matched by name, and only the first parameter of each name is
                // kept.
                if (this.Parameters.Find (p => p.Name == prm.Name) == null)
                  this.Parameters.Add (prm);
                break;
              }
              case "DatabaseTablesUsage":
              {
                // TablesUsage reads its own subtree.
                this.TablesUsage.ReadXml (reader);
                break;
              }
            }
            break;
          case XmlNodeType.EndElement:
            // The first end tag this loop meets is taken as the scheme's end. Accessibility is
            // rescanned once all children are loaded.
            RescanAccessibility();
            return;
        }
      }
    }

    //
    // Write whole scheme to XML file.
    //
    public override void WriteXml(AlfaXmlWriter writer)
    {
      // Some attributes are written only when they hold a value, while others are always written.
      // ReadXml accepts the attributes in any order.
      writer.WriteStartElement(XMLTAG);
      WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(waterSign))
        writer.WriteAttributeString("WaterSign", waterSign);
      if (!string.IsNullOrEmpty(assemblyName))
        writer.WriteAttributeString("AssemblyName", assemblyName);
      if (!string.IsNullOrEmpty(assemblyClass))
        writer.WriteAttributeString("AssemblyClass", assemblyClass);
      writer.WriteAttributeString("CommitAfterRun", XmlConvert.ToString(bCommitAfterRun));
      writer.WriteAttributeString("DropTempTables", XmlConvert.ToString(bDropTempTables));
      writer.WriteAttributeString("ImportDataRequired", XmlConvert.ToString(bImportDataRequired));
      writer.WriteAttributeString("BlockProcessing", XmlConvert.ToString(BlockProcessing));
      writer.WriteAttributeString("ExecuteDataQuality", XmlConvert.ToString(ExecuteDataQuality));
      // save heartbeat only if active
      if (debugHeartBeat != -1)
        writer.WriteAttributeString("DebugHeartBeat", XmlConvert.ToString(debugHeartBeat));
      if (!string.IsNullOrEmpty(senderMail))
        writer.WriteAttributeString("SenderMail", senderMail);
      if (!string.IsNullOrEmpty(recipientMail))
        writer.WriteAttributeString("RecipientMail", recipientMail);
      // Always written, even when empty. ArgTableName was blanked on read unless backward
      // compatibility mode is on.
      writer.WriteAttributeString("DebugArguments", debugArguments);
      writer.WriteAttributeString("ArgTableName", argTableName);
      // The enum is stored by name, which ReadXml parses back without regard to case.
      writer.WriteAttributeString("FilePostAction", Enum.GetName (typeof (ADIF_FilePostAction), filePostAction));
      writer.WriteAttributeString("AutoRun", XmlConvert.ToString(bAutoRun));
      XmlSerializableUtils.WriteString (writer, "AutoRunDependencies", autoRunDependencies.ToCommaString (), false);
      writer.WriteAttributeString("DropLogTable", XmlConvert.ToString(bDropLogTable));
      writer.WriteAttributeString("UIExecution", Enum.GetName (typeof (ADIF_UIExecution), UIExecution));
      writer.WriteAttributeString("ParamBackwardCompatibilityMode", XmlConvert.ToString(ParamBackwardCompatibilityMode));
      writer.WriteAttributeString("EnableRetry", XmlConvert.ToString(EnableRetry));
      writer.WriteAttributeString("RetryDelay", XmlConvert.ToString(RetryDelay));
      writer.WriteAttributeString("NumRetries", XmlConvert.ToString(NumRetries));
      if (!string.IsNullOrEmpty(category))
        writer.WriteAttributeString("Category", this.category);
      if (!string.IsNullOrEmpty(caption))
        writer.WriteAttributeString("Caption", this.caption);
      if (!string.IsNullOrEmpty(header))
        writer.WriteAttributeString("Header", this.header);
      if (!string.IsNullOrEmpty(footer))
        writer.WriteAttributeString("Footer", this.footer);
      writer.WriteAttributeString("Xslt", this.Xslt);

      //
      // Write 'head' sections
      //
      if (this.techInfo != null)
        this.techInfo.WriteXml(writer);
      // The technical info, table usage and methods come before the items. ReadXml picks children
      // by tag, so it does not rely on this order.
      if (!this.TablesUsage.IsEmpty)
        this.TablesUsage.WriteXml (writer);
      for (int iM = 0; iM < methods.Count; iM++)
        methods[iM].WriteXml(writer);

      //
      // Write 'body' sections
      //
      for (int iE = 0; iE < items.Count; iE++)
      {
        // Only import sets and import entries are written from items. An item of any other type is
        // not saved.
        if (items[iE] is ADIF_ImportSet)
          ((ADIF_ImportSet)items[iE]).WriteXml(writer);
        else 
        if (items[iE] is ADIF_ImportEntry)
          ((ADIF_ImportEntry)items[iE]).WriteXml(writer);
      }
      // Workflows are written after the items and before the parameters.
      for (int iE = 0; iE < workflows.Count; iE++)
        workflows[iE].WriteXml(writer);
      foreach (AlfaParameterDef p in this.Parameters)
        p.WriteXml(writer);

      writer.WriteEndElement();
    }

    public override void PutIntoInstance (AlfaInstance anInst)
    {
      // The base values go in first, then this scheme's category and caption.
      base.PutIntoInstance (anInst);

      anInst.PutValue ("CATEGORY", this.category);
      anInst.PutValue ("CAPTION", this.caption);
    }

    //
    // Called before execution to init scheme
    // Init scheme parameters, methods, etc.
    //
    public override void Init (AlfaModelSource aMS)
    {
      // Runs before InitSchemeByCode, which needs ExecutableClass and Executable to be available.
      InitCodeExecution (aMS);
      InitSchemeByCode ();

      AlfaStrArray errorArray = ValidateScheme (aMS);
      // Any validation error stops Init with one exception that carries all the messages. The
      // entries are then left uninitialized.
      if (errorArray.Count != 0) throw new AlfaCoreException (errorArray.ToText ());

      // Entries are initialized only after the whole scheme has passed validation.
      ADIF_ImportEntryArray allEntries = GetAllEntries ();
      for (int i=0;i<allEntries.Count; i++)
        allEntries[i].Init (aMS);
    }

    //
    // Call OnInit method in the scheme
    //
    private void InitSchemeByCode ()
    {
      // An OnInit method is optional. With no such method, or no executable class, initialization
      // goes on silently.
      AlfaMethod onInit = methods.FindByType ("OnInit");
      if (onInit == null) return;
      if (this.ExecutableClass == null) return;

      // Type.GetMethod(string) finds only public methods, so the OnInit method named in the XML
      // must be public.
      MethodInfo methodInfo = this.ExecutableClass.GetMethod (onInit.Name);
      if (methodInfo == null)
        throw new AlfaCoreException (
          string.Format (Tr.Translate ("The method {0} {1} {2} has not been found."), this.AssemblyName, this.AssemblyClass, onInit.Name));

      // The scheme is passed as the only argument, so the target method must take exactly one
      // parameter that accepts it. An exception thrown inside that method arrives wrapped in a
      // TargetInvocationException.
      methodInfo.Invoke (this.Executable, new object [1] {this});
    }

    //
    // Run all necessary validations and generate error array
    //
    public override AlfaStrArray ValidateScheme (AlfaModelSource aMS)
    {
      AlfaStrArray errorArray = new AlfaStrArray ();
      // An argument table name must not match the table of any class in the model. An empty name
      // skips this check.
      if (this.ArgTableName != "" && aMS.FindClassByTechName (this.ArgTableName) != null)
        errorArray.Add (string.Format (Tr.Translate ("Invalid argument table name {0}. The table name is already used by the Briritor platform."), this.ArgTableName));

      ADIF_ImportEntryArray linkedEntries = GetAllEntries ();
      ValidateEntries (aMS, linkedEntries, errorArray);

      return errorArray;
    }

    //
    // Validate entries
    // (Check for conflicting table names, run validate on each entry and save the results in error array))
    //
    public void ValidateEntries (AlfaModelSource aMS, ADIF_ImportEntryArray anArray, AlfaStrArray anErrorArray)
    {
      // Maps each temporary table name to the first owning entry that claimed it. Keys compare
      // with case, so "TMP_A" and "tmp_a" do not clash.
      Hashtable tableNames = new Hashtable ();
      Hashtable classTechNames = CreateClassTechNameHash (aMS);
      for (int i = 0; i < anArray.Count; i++)
      {
        ADIF_ImportEntry entry = anArray[i];
        // Only entries that own their table and name one take part in the clash checks. Every
        // entry is still validated below.
        if (entry.TableOwner && !string.IsNullOrEmpty(entry.TempDBTable))
        {
          ADIF_ImportEntry tableUser = (ADIF_ImportEntry)tableNames[entry.TempDBTable];
          // If entries A and B both own "TMP_X", B gets an error that names A, and A stays
          // registered.
          if (tableUser != null)
            anErrorArray.Add (string.Format ("Entry {0}: database table name '{1}' is already used in entry {2}.", entry.Name, entry.TempDBTable, tableUser.Name));
          else
            tableNames[entry.TempDBTable] = entry;

          AlfaClass im = (AlfaClass) classTechNames[entry.TempDBTable];
          // A clash with a model class table deactivates the entry at runtime and also records an
          // error.
          if (im != null)
          {
            entry.IsRuntimeActive = false;
            anErrorArray.Add (string.Format ("Entry {0}: database table name '{1}' is reserved by class '{2}'.", entry.Name, entry.TempDBTable, im.Name));
          }
        }
        
        // Each entry then adds its own errors to the shared array.
        entry.Validate(aMS, anErrorArray);
      }
    }

    /// <summary>
    /// Collects every temporary table name in use, whether or not its entry owns the table. Each
    /// key is stored as its own value, so duplicate names collapse into one.
    /// </summary>
    public Hashtable GetTempTablesHash ()
    {
      Hashtable tableNames = new Hashtable ();
      ADIF_ImportEntryArray anArray = GetAllEntries ();
      for (int i = 0; i < anArray.Count; i++)
      {
        ADIF_ImportEntry entry = anArray[i];
        if (!string.IsNullOrEmpty(entry.TempDBTable))
          tableNames[entry.TempDBTable] = entry.TempDBTable;
      }  
      return tableNames;
    }

    /// <summary>
    /// Maps each class table name to the first class that uses it. Classes without a table are
    /// skipped.
    /// </summary>
    private Hashtable CreateClassTechNameHash (AlfaModelSource aMS)
    {
      Hashtable classTechNames = new Hashtable ();
      for (int i=0; i<aMS.Classes.Count; i++)
      {
        AlfaClass acls = aMS.Classes[i];
        if (acls.HasTable && !classTechNames.ContainsKey (acls.DBTableName))
          classTechNames[acls.DBTableName] = acls;
      }
      return classTechNames;
    }

    //
    // Get all entries in the scheme
    //
    public ADIF_ImportEntryArray GetAllEntries ()
    {
      // Flattens the items into one list. The entries of each import set come in set order, and a
      // direct entry comes in its place in items. Workflows are not included.
      ADIF_ImportEntryArray array = new ADIF_ImportEntryArray();
      for (int i = 0; i < items.Count; i++)
      {
        if (items[i] is ADIF_ImportSet)
        {
          ADIF_ImportSet s = (ADIF_ImportSet)items[i];
          for (int j = 0; j < s.Entries.Count; j++)
            array.Add(s.Entries[j]);
        }
        else if (items[i] is ADIF_ImportEntry)
          array.Add((ADIF_ImportEntry)items[i]);
      }
      return array;
    }

    public ADIF_XmlImportSet AddXmlSource (AlfaFileStream aStream, Hashtable aTempTableNames)
    {
      ADIF_XmlImportSet s = new ADIF_XmlImportSet (this);
      // The set is added to items before it is filled, so it is present even if CreateImportScheme
      // throws.
      items.Add (s);

      s.Name = string.Format ("Import from XML file: {0}", aStream.FileName);
      s.ImportFile = aStream.FileName;
      s.CreateImportScheme (aStream, aTempTableNames);

      // CreateImportScheme runs with the file as ImportFile. For an XSD file, the name then moves
      // to XsdFile and ImportFile is cleared.
      if (aStream.FileType == AlfaFileType.XSD)
      {
        s.ImportFile = "";
        s.XsdFile = aStream.FileName;
      }
      
      return s;
    }

    /// <summary>
    /// Works the same as AddXmlSource and differs only in the set's name.
    /// </summary>
    public ADIF_XmlImportSet AddBPMNSource (AlfaFileStream aStream, Hashtable aTempTableNames)
    {
      ADIF_XmlImportSet s = new ADIF_XmlImportSet (this);
      items.Add (s);

      s.Name = string.Format ("Import from BPMN file: {0}", aStream.FileName);
      s.ImportFile = aStream.FileName;
      s.CreateImportScheme (aStream, aTempTableNames);

      if (aStream.FileType == AlfaFileType.XSD)
      {
        s.ImportFile = "";
        s.XsdFile = aStream.FileName;
      }
      
      return s;
    }

    /// <summary>
    /// Builds a JSON set and returns it through its XML set base type. There is no XSD handling
    /// here.
    /// </summary>
    public ADIF_XmlImportSet AddJsonSource (AlfaFileStream aStream, Hashtable aTempTableNames)
    {
      ADIF_JSONImportSet s = new ADIF_JSONImportSet(this);
      items.Add (s);

      s.Name = "Import from JSON file: " + aStream.FileName;
      s.ImportFile = aStream.FileName;
      s.CreateImportScheme(aStream, aTempTableNames);

      return s;
    }

    /// <summary>
    /// Puts all the given streams into one file import set added to items, and does not return it.
    /// </summary>
    public void AddFileSourceFromDirectory (List<AlfaFileStream> streams, Hashtable aTempTableNames)
    {
      ADIF_FileImportSet s = new ADIF_FileImportSet (this);
      items.Add (s);

      s.Name = "Import from files";
      s.CreateImportSchemeFromDirectory (streams, aTempTableNames);
    }

    /// <summary>
    /// Builds an entry without adding it to Items. The temporary table name comes from the
    /// upper-cased file name without its extension, so "orders.xlsx" starts from "ORDERS", checked
    /// against aTempTableNames. The Excel connector then fills in the entry's attributes.
    /// </summary>
    public ADIF_ImportEntry CreateEntryFromFile (AlfaFileStream aStream, Hashtable aTempTableNames)
    {
      ADIF_ImportEntry entry = new ADIF_ImportEntry(this);
      entry.Name = "Import from " + aStream.FileName;
      entry.ImportTable = aStream.FileName;
      entry.TempDBTable = CreateTempTableName(aStream.GetFileNameWithoutExtension ().ToUpperInvariant (), aTempTableNames);

      ADIF_ExcelConnector connector = new ADIF_ExcelConnector ();
      connector.CreateEntryAttributesFromFile (aStream, entry);
      return entry;
    }

    /// <summary>
    /// Unlike the file-based Create methods, this one adds the entry to Items. It gets a unique
    /// name based on "NewEntry" and fixed placeholder file and table names.
    /// </summary>
    public ADIF_ImportEntry CreateHierarchicalJsonEntry ()
    {
      ADIF_ImportEntry entry = new ADIF_ImportEntry (this);
      entry.SubType = ADIF_ImportEntry.SubTypes.HierarchicalJson;
      entry.Name = Items.GetUniqueName ("NewEntry");
      entry.ImportTable = "ImportFileName.json";
      // Every entry made here gets the same table name. ValidateEntries reports two of them only
      // when both own their table.
      entry.TempDBTable = "TMP_JSON_SRC";
      this.Items.Add(entry);

      ADIF_JsonConnector connector = new ADIF_JsonConnector();
      connector.CreateEntryAttributes(entry);
      return entry;
    }

    /// <summary>
    /// Builds a CSV entry without adding it to Items. The table name is derived the same way as in
    /// CreateEntryFromFile.
    /// </summary>
    public ADIF_ImportEntry CreateCsvEntryFromFile (AlfaFileStream aStream, CsvDelimiter delimiter, Hashtable aTempTableNames)
    {
      ADIF_ImportEntry entry = new ADIF_ImportEntry(this);
      entry.Name = "Import from " + aStream.FileName;
      entry.ImportTable = aStream.FileName;
      entry.TempDBTable = CreateTempTableName(aStream.GetFileNameWithoutExtension().ToUpperInvariant(), aTempTableNames);
      entry.SubType = ADIF_ImportEntry.SubTypes.CSV;

      // Only SEMICOLON selects ";". Every other delimiter value falls back to ",".
      if (delimiter == CsvDelimiter.SEMICOLON)
      {
        entry.Delimiter = ";";
      }
      else
      {
        entry.Delimiter = ",";
      }

      ADIF_CsvConnector connector = new ADIF_CsvConnector();
      connector.CreateEntryAttributesFromFile(aStream, entry);
      return entry;
    }
  } // of ADIF_ImportScheme
}
