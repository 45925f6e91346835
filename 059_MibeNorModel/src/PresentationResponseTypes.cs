/*
 * Presentation response kinds from 1 to 6, where 0 and 4 have no member.
 */
namespace MibeNor.Model
{
    public enum PresentationResponseTypes
    {
        Login = 1,
        Nothing = 2,
        GuiUpdate = 3,
        Logout = 5,
        Error = 6
    }
}
