/*
 * View mode codes with gaps; the default 0 is Edit, not None, which is 10.
 */
namespace QuanoLix
{
    public enum AppViewMode : int
    {
        Edit = 0,
        ReadOnly = 1,
        Design = 4,
        Normal = 7,
        None = 10,
        Standard = 11,
        Desktop = 14,
        Build = 17,
        Both = 18,
    }
}
