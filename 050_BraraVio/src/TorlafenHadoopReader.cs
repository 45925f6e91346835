/*
 * Reads whole tables through the owning database's command and reader factories. Each Open method
 * builds a SELECT, runs it with SequentialAccess, and then calls ReadTableSchema.
 */
using System.Data;

using AlfaCore;

namespace BraraVio
{
  public class AlfaHadoopReader : AlfaDbReader
  {
    #region Construction
    public AlfaHadoopReader(AlfaDatabase aDb) : base(aDb) { }
    protected AlfaHadoopReader() { }

    #endregion

    #region Methods

    public override void Open(string aTableName)
    {
      string readSql = "SELECT * FROM " + aTableName;

      cmd = db.CreateCommandObject(readSql);
      // With SequentialAccess, ADO.NET requires the columns of each row to be read in ascending
      // order.
      reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

      this.ReadTableSchema();
    }

    public override void OpenAuditOrderBy(string aTableName)
    {
      // Orders audit rows by REFSTR, then by AUDIT_TIME1 and AUDIT_TIME2 newest first.
      string readSql = "SELECT * FROM " + aTableName + " ORDER BY REFSTR, AUDIT_TIME1 DESC, AUDIT_TIME2 DESC ";
      cmd= db.CreateCommandObject(readSql);
      reader = db.ExecuteReader(cmd, CommandBehavior.SequentialAccess);

      this.ReadTableSchema(); 
    }
    /// <summary>
    /// Starts no read transaction.
    /// </summary>
    protected override void StartReadTransaction()
    {
    }

    #endregion

  }
}
