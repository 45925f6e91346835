/*
 * SQL dialect choices, with Common as the zero default.
 */
namespace QuanoLix
{
    #region SqlStandards
    public enum SqlStandards
    {
        Common = 0,
        SqlServer = 1,
        Oracle = 2,
    }
    #endregion
}
