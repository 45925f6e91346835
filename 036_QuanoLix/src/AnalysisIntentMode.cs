/*
 * An analysis intent switch where the default 0 is None and 1 is Full.
 */
namespace QuanoLix
{
    public enum AnalysisIntentMode: int
    {
        None = 0,
        Full = 1,
    }
}
