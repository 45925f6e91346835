namespace AlfaCore.NativeSql.Parser
{
    /// <summary>
    /// Unknown is the last value and not zero, so an unset value reads as Briritor.
    /// </summary>
    public enum StoredProcedureType
    {
        /// <summary>
        /// BririTor call return DataSet
        /// </summary>
        Briritor,
        /// <summary>
        /// MS SQL-Server call + internal commands
        /// </summary>
        Sql,
        Unknown,
        ExecuteInStatement = 4,
    }
}
