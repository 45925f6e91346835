/*
 * Priorities where a larger number ranks higher; UNSPECIFIED is zero, the default.
 */
namespace QuanoLix
{
    #region TaskPriorityLevel

    public enum TaskPriorityLevel
    {
        HIGHEST = 1000,
        NORMAL = 500,
        LOWEST = 1,
        UNSPECIFIED = 0,
    }

    #endregion
}
