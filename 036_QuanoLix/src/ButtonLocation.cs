/*
 * Button placement codes with gaps; 0 means no preference, Both is 6 and Standard is 11.
 */
namespace QuanoLix
{
    public enum ButtonLocation: int
    {
        NoPreference = 0,
        MainToolbar = 1,
        MoreGroup = 2,
        OnContentMenu = 3,
        Both = 6,
        RightUnderTable = 8,
        EndForm = 10,
        Standard = 11,
    }
}
