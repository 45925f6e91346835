/*
 * Reads the assembly table through a database reader and returns a Hashtable from each row's NAME
 * to the bytes of its BUFFER blob.
 */
using System.Collections;

using QuanoLix;

namespace AlfaCore
{
  public abstract partial class AlfaDatabase
  {
    /// <summary>
    /// The solution assemblies stored in the database (the ALFA_ASSEMBLY class): file name to
    /// content.
    /// </summary>
    public Hashtable ReadAssemblies()
    {
      Hashtable assemblies = new Hashtable();
      using (AlfaDbReader dbCur = CreateReader())
      {
        dbCur.Execute(GetDriverSpecificSql("SELECT NAME, BUFFER FROM " + AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY));
        while (dbCur.NextRecord())
        {
          bool bBlank;
          string name = dbCur.GetStringField(0, out bBlank);
          using (AlfaBuffer content = new AlfaBuffer())
          {
            int size = dbCur.GetBlobField(1, content, out bBlank);
            // A blank blob leaves the name out, and a repeated name keeps the last row's bytes
            // because the indexer overwrites the earlier entry.
            if (!bBlank)
              assemblies[name] = content.GetBytes(size);
          }
        }
      }
      return assemblies;
    }
  }
}
