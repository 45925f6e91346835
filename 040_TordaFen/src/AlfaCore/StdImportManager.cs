/*
 * Loads, saves and deletes standard import definitions, which are stored as instances of the
 * ALFA_STANDARD_IMPORT class in the model source. ReadFromDatabase rebuilds the in-memory list
 * from a query on that class. SaveImportDef and DeleteImportDef each wrap their change in an
 * in-memory transaction that is ended with commit only when every step completes.
 */
namespace AlfaCore
{
  public class StdImportManager
  {
    public const string AlfaClassName = "ALFA_STANDARD_IMPORT";

    private AlfaModelSource ms = null;
    private StdImportDefArray importDefs = new StdImportDefArray();


    // construction & destruction
    public StdImportManager(AlfaModelSource aMS)
    {
      this.ms = aMS;
    }


    // properties
    public AlfaModelSource ModelSource
    {
      get { return ms; }
      set { ms = value; }
    }


    public StdImportDefArray ImportDefs
    {
      get { return importDefs; }
    }


    // methods
    public void ReadFromDatabase()
    {
      // Cleared first, so the list is left empty, not holding old entries, when the class is
      // missing from the model.
      this.importDefs.Clear();

      AlfaClass aClass = ms.FindClassByName(AlfaClassName);
      if (aClass == null) return;

      // Requests exactly the five columns that are copied into each definition below.
      AlfaSql sql = new AlfaSql(aClass.Name, "NAME,COMMENTS,ASSEMBLY,ASSEMBLYCLASS,XML_TEMPLATE_NAME", "NAME");
      AlfaDataSet dataSet = ms.GetDataSet(sql);

      int i;
      for (i = 0; i < dataSet.Count; i++)
      {
        StdImportDef importDef = new StdImportDef(dataSet[i].Reference);
        importDefs.Add(importDef);

        importDef.Name = dataSet.GetString(i, "NAME");
        importDef.Comments = dataSet.GetString(i, "COMMENTS");
        importDef.AssemblyName = dataSet.GetString(i, "ASSEMBLY");
        importDef.AssemblyClass = dataSet.GetString(i, "ASSEMBLYCLASS");
        importDef.XmlTemplateName = dataSet.GetString(i, "XML_TEMPLATE_NAME");
      }
    }


    public void SaveImportDef(StdImportDef aDef)
    {
      AlfaInstance aInst;
      // EndInMemoryTransaction receives false if fetching or filling the instance throws, and that
      // exception then propagates to the caller.
      ms.StartInMemoryTransaction(true);
      bool toCommit = false;
      try
      {
        aInst = ms.GetInstanceForUpdate(aDef.Reference);
        aDef.PutIntoInstance(aInst);
        toCommit = true;
      }
      finally
      {
        ms.EndInMemoryTransaction(toCommit);
      }

    }


    public void DeleteImportDef(StdImportDef aDef)
    {
      ms.StartInMemoryTransaction(true);
      bool toCommit = false;
      try
      {
        // The list entry is removed only after the cascade delete succeeds; if the delete throws,
        // the list is unchanged and the transaction ends with false.
        ms.DeleteInstanceCascade(aDef.Reference);
        importDefs.RemoveObject(aDef);
        toCommit = true;
      }
      finally
      {
        ms.EndInMemoryTransaction(toCommit);
      }
    }
  }
}
