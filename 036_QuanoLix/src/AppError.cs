/*
 * Result codes with gaps in their numbering: 0 is None, Exception is 9 and Info is 39.
 */
namespace QuanoLix
{
    public enum AppError : int
    {
        None = 0,
        Ok = 1,
        Warning = 2,
        Error = 3,
        Cancelled = 4,
        Exception = 9,
        Info = 39,
    }
}
