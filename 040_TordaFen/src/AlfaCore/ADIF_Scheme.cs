/*
 * Holds the settings shared by import and export schemes and is the base the concrete scheme
 * classes build on; CreateScheme picks the concrete class from a type name. InitCodeExecution
 * loads an optional custom class named by AssemblyName and AssemblyClass through the model
 * source's assembly manager, creates it by reflection and hands it the model context through its
 * SetContext method. RescanAccessibility pushes the scheme's accessibility down to its items and
 * to the entries of its sets. Helpers parse the debug argument string and build unique temporary
 * table names. ADIF_SchemeArray is a list of schemes searched case-insensitively by name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Specialized;
using System.Reflection;

using QuanoLix;
using static QuanoLix.Constants;

namespace AlfaCore
{
  // --- class -------------------------------------------------------------

  public abstract partial class ADIF_Scheme: ADIF_SchemeBase, ADIF_IMethodContainer, IAssistantOwner
  {
    /// <summary>
    /// InitCodeExecution loads a custom class only when both this and assemblyClass are non-empty.
    /// </summary>
    protected string assemblyName = "";
    protected string assemblyClass = "";
    protected bool bCommitAfterRun = true;
    public bool bEnableRetry = false;
    protected string senderMail = "";
    protected string recipientMail = "";
    protected int debugHeartBeat = -1;
    protected string argTableName = "ADIF_ARGS";
    /// <summary>
    /// Parsed by ParseDebugArgsuments as comma-separated name=value pairs.
    /// </summary>
    protected string debugArguments = "";
    protected string category = "";
    protected string caption = "";
    protected string header = "";
    protected string footer = "";
    protected AlfaMethodArray methods = new AlfaMethodArray ();
    protected string waterSign = "";
    protected string fileName = "";
    protected ADIF_FilePostAction filePostAction;
    protected bool bDropLogTable = false;
    /// <summary>
    /// Both are filled by InitCodeExecution; ExecutableClass is cleared at the start of every call,
    /// while Executable is only assigned once a class has been found.
    /// </summary>
    internal AlfaExecutable Executable = null;
    internal Type ExecutableClass = null;

    public bool ParamBackwardCompatibilityMode { get; set; } = true;

    public int iRetryDelay = 5;

    public int numRetries = 2;

    public DatabaseTableUsageModel.DatabaseTablesUsage TablesUsage { get; } = new DatabaseTableUsageModel.DatabaseTablesUsage();


    public ADIF_Scheme ()
    { }

    public string AssemblyName
    {
      get { return assemblyName; }
      set { assemblyName = value; }
    }

    public string AssemblyClass
    {
      get { return assemblyClass; }
      set { assemblyClass = value; }
    }

    public AlfaMethodArray Methods
    {
      get { return methods; }
    }

    public string FileName
    {
      get { return fileName; }
      set { fileName = value; }
    }

    public bool CommitAfterRun
    {
      get { return bCommitAfterRun; }
      set { bCommitAfterRun = value; }
    }

    public bool EnableRetry
    {
      get { return bEnableRetry; }
      set { bEnableRetry = value; }
    }

    public int DebugHeartBeat
    {
      get { return debugHeartBeat; }
      set { debugHeartBeat = value; }
    }

    public string SenderMail
    {
      get { return senderMail; }
      set { senderMail = value; }
    }

    public string RecipientMail
    {
      get { return recipientMail; }
      set { recipientMail = value; }
    }


    public string ArgTableName
    {
      get { return argTableName; }
      set { argTableName = value; }
    }

    public string DebugArguments
    {
      get { return debugArguments; }
      set { debugArguments = value; }
    }

    public ADIF_FilePostAction FilePostAction
    {
      get { return filePostAction; }
      set { filePostAction = value; }
    }

    public bool DropLogTable
    {
      get { return bDropLogTable; }
      set { bDropLogTable = value; }
    }

    public string Category
    {
      get { return category; }
      set { category = value; }
    }

    public string Caption
    {
      get { return caption; }
      set { caption = value; }
    }

    public string Header
    {
      get { return header; }
      set { header = value; }
    }

    public string Footer
    {
      get { return footer; }
      set { footer = value; }
    }

    public string WaterSign
    {
      get { return waterSign; }
      set { waterSign = value; }
    }

    public int RetryDelay
    {
      get => iRetryDelay;
      set => iRetryDelay = value;
    }

    public int NumRetries
    {
      get => numRetries;
      set => numRetries = value;
    }

    public bool DbBulkProccessing
    {
      get
      {
        // True for every scheme that is not an ADIF_ImportScheme; an import scheme reports its own
        // BlockProcessing flag instead.
        return this is not ADIF_ImportScheme sch || sch.BlockProcessing;
      }
    }

    /// <summary>
    /// Copies the scheme's accessibility to each item and to each entry of import and export sets.
    /// Changed is set only where a value actually differs, so an unchanged scheme stays unmodified.
    /// A Readable scheme returns at once and leaves its children as they are.
    /// </summary>
    protected void RescanAccessibility ()
    {
      if (accessibility == AlfaAccessibility.Readable)
        return;
      // entries of the scheme
      for (int i=0; i<Items.Count; i++)
      {
        ADIF_BaseObject obj = Items[i] as ADIF_BaseObject;
        if (obj != null && obj.Accessibility != accessibility)
        {
          obj.Accessibility = accessibility;
          Changed = true;
        }
        // Only import and export sets have nested entries to update; any other item is updated on
        // its own.
        if (obj is ADIF_ImportSet)
        {
          ADIF_ImportSet set = obj as ADIF_ImportSet;
          for (int j=0; j<set.Entries.Count; j++)
          {
            ADIF_BaseObject obj1 = set.Entries[j];
            if (obj1 != null && obj1.Accessibility != accessibility)
            {
              obj1.Accessibility = accessibility;
              Changed = true;
            }
          }
        }
        else if (obj is ADIF_ExportSet)
        {
          ADIF_ExportSet set = obj as ADIF_ExportSet;
          for (int j=0; j<set.Entries.Count; j++)
          {
            ADIF_BaseObject obj1 = set.Entries[j];
            if (obj1 != null && obj1.Accessibility != accessibility)
            {
              obj1.Accessibility = accessibility;
              Changed = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// Needs the model source's AssemblyManager and Context. It throws AlfaCoreException when the
    /// named class is missing or has no SetContext method. InvokeMember with CreateInstance and an
    /// empty name runs the parameterless constructor, which may be non-public.
    /// </summary>
    public void InitCodeExecution (AlfaModelSource aMS)
    {
      ExecutableClass = null;
      // no assembly and no class
      if (string.IsNullOrEmpty (AssemblyName) || string.IsNullOrEmpty (AssemblyClass))
        return;

      // find the executable assembly
      ExecutableClass = aMS.AssemblyManager.GetClass (AssemblyName, AssemblyClass);

      // assembly + class doesn't exist -> exception
      if (ExecutableClass == null)
        throw new AlfaCoreException (string.Format (Tr.Translate ("Assembly/Class {0}/{1} has not been found."),
                                                    AssemblyName, AssemblyClass));

      // initialize the executable assembly
      Executable = (AlfaExecutable) ExecutableClass.InvokeMember ("",
                                                 BindingFlags.CreateInstance | BindingFlags.Instance |
                                                 BindingFlags.Public | BindingFlags.NonPublic,
                                                 null, null, null);

      // pass the context to the assembly
      MethodInfo method = Executable.GetType ().GetMethod ("SetContext",
                                                 BindingFlags.Instance | BindingFlags.Public |
                                                 BindingFlags.NonPublic);
      // SetContext is looked up on the runtime type and may be non-public. It must exist, or the
      // created instance would never receive a context.
      if (method == null)
        throw new AlfaCoreException (string.Format (Tr.Translate ("Cannot find the method 'SetContext' for {0}.{1}"),
                                                   AssemblyName, AssemblyClass));

      // The context is the only argument passed to SetContext.
      object[] parameters = new object[1];
      parameters [0] = aMS.Context;

      method.Invoke (Executable, parameters);
    }

    // --- public methods --------------------------------------------------

    /// <summary>Read from .xml definition of scheme.</summary>
    public virtual void ReadFromXml (string anXmlDef)
    {
    }

    /// <summary>Clears all members.</summary>
    public virtual void Clear ()
    {
    }

    /// <summary>
    /// The type name must match exactly and case-sensitively; any other value throws
    /// AlfaCoreException.
    /// </summary>
    public static ADIF_Scheme CreateScheme (string aType)
    {
      if (aType.Equals ("ADIF_ImportScheme"))
        return new ADIF_ImportScheme ();
      else if (aType.Equals ("ADIF_ExportScheme"))
        return new ADIF_ExportScheme ();
      else
        throw new AlfaCoreException (string.Format (Tr.Translate ("Unknown ADIF scheme type: {0}."), aType));
    }

    /// <summary>
    /// Truncates the file name to 26 characters and turns the listed separator characters into
    /// underscores. It then prefixes "TMP_", so the base name is at most 30 characters. If that
    /// name is taken, it tries suffixes 1 to 99. The chosen name is recorded in aNames, so later
    /// calls with the same table avoid it. Example: "sales-q1.csv" gives "TMP_sales_q1_csv", or
    /// "TMP_sales_q1_csv1" on the second call.
    /// </summary>
    public static string CreateTempTableName (string aFileName, Hashtable aNames)
    {
      if (aFileName.Length > 26)
        aFileName = aFileName.Substring (0, 26);
      aFileName = aFileName.Replace ('-', '_');
      aFileName = aFileName.Replace ('&', '_');
      aFileName = aFileName.Replace ('%', '_');
      aFileName = aFileName.Replace (',', '_');
      aFileName = aFileName.Replace ('.', '_');
      aFileName = aFileName.Replace (';', '_');
      aFileName = aFileName.Replace ('+', '_');
      aFileName = aFileName.Replace ('*', '_');
      aFileName = aFileName.Replace ('/', '_');
      aFileName = "TMP_" + aFileName;

      if (! aNames.ContainsKey (aFileName))
      {
        aNames [aFileName] = aFileName;
        return aFileName;
      }

      for (int i=1; i<100; i++)
      {
        string name = aFileName + i;
        if (! aNames.ContainsKey (name))
        {
          aNames [name] = name;
          return name;
        }
      }

      // Reached only when the base name and all 99 suffixed names are already in aNames. The base
      // name is returned without being recorded again.
      return aFileName;
    }

    /// <summary>
    /// Splits the string at ',' and then each piece at '=', trimming name and value. Pieces that do
    /// not give exactly two parts, such as "flag" or "a=b=c", are dropped, and so are empty names.
    /// A repeated name keeps its last value, because the indexer replaces the earlier one. Example:
    /// " x = 1, y=2" gives x="1" and y="2".
    /// </summary>
    public NameValueCollection ParseDebugArgsuments ()
    {
      NameValueCollection res = new NameValueCollection ();

      // no test arguments
      if (debugArguments.Trim () == "")
        return res;

      // decode test arguments
      AlfaStrArray pairs = new AlfaStrArray (debugArguments, ',');
      for (int i=0; i<pairs.Count; i++)
      {
        AlfaStrArray pair = new AlfaStrArray (pairs [i], '=');
        if (pair.Count == 2)
        {
          string name = pair [0].Trim ();
          string val = pair [1].Trim ();
          if (name != "")
            res [name] = val;
        }
      }

      return res;
    }

    public abstract void Init (AlfaModelSource aMS);

    public abstract AlfaStrArray ValidateScheme (AlfaModelSource aMS);
  }

  // --- class -------------------------------------------------------------

  public class ADIF_SchemeArray: System.Collections.Generic.List<ADIF_Scheme>
  {
    /// <summary>
    /// Starts with room for four schemes.
    /// </summary>
    public ADIF_SchemeArray () : base (4)
    { }

    public ADIF_SchemeArray (int aSize) : base (aSize)
    { }

    /// <summary>
    /// Returns the first free name in the sequence prefix_1, prefix_2, and so on, numbered with
    /// invariant digits. Example: with "Imp_1" and "imp_2" present, prefix "Imp" gives "Imp_3",
    /// because FindByName ignores case.
    /// </summary>
    public string GetUniqueName (string aPrefix)
    {
      int res = 1;
      while (true)
      {
        string name = aPrefix + "_" + res.ToString (CultureInfo.InvariantCulture);
        if (FindByName (name) == null)
          return name;

        ++res;
      }
    }

    public ADIF_Scheme FindByName (string aName)
    {
      // Compares names case-insensitively with the invariant culture and returns the first match,
      // or null when none matches.
      return Find (adfS => adfS.Name.Equals (aName, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Collects the Group of every scheme through Adjoin and returns them sorted.
    /// </summary>
    public AlfaStrArray GetAllGroups ()
    {
      AlfaStrArray res = new AlfaStrArray ();
      for (int i=0; i<Count; i++)
        res.Adjoin (this [i].Group);
      res.Sort ();
      return res;
    }

    /// <summary>
    /// Returns a new sorted list holding only the schemes flagged ApplicableForApi; the list itself
    /// is left unchanged.
    /// </summary>
    public ADIF_SchemeArray GetApplicableForApi ()
    {
      ADIF_SchemeArray res = new ADIF_SchemeArray ();
      for (int i=0; i<Count; i++)
      {
        if (this [i].ApplicableForApi)
          res.Add (this [i]);
      }
      res.Sort ();
      return res;
    }
  }
}
