namespace BrasaTo
{
    /// <summary>
    /// The Oracle server errors the driver tells apart, by their ORA number (the Code and
    /// ErrorCode of an OracleException).
    /// </summary>
    public enum OracleError
    {
        ORA00001_UNIQUE_CONSTRAINT_VIOLATED = 1,
        ORA00028_YOUR_SESSION_HAS_BEEN_KILLED = 28,
        ORA00955_NAME_IS_ALREADY_USED_BY_AN_EXISTING_OBJECT = 955,
        ORA01012_NOT_LOGGED_ON = 1012,
        ORA01418_SPECIFIED_INDEX_DOES_NOT_EXIST = 1418,
        ORA01452_CANNOT_CREATE_UNIQUE_INDEX_DUPLICATE_KEYS_FOUND = 1452,
        ORA03113_END_OF_FILE_ON_COMMUNICATION_CHANNEL = 3113,
        ORA03114_NOT_CONNECTED_TO_ORACLE = 3114,
    }
}
