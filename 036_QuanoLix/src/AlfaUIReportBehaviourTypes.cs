/*
 * Byte-backed report behaviour codes in which 2 is unnamed, so a cast of 2 yields no member.
 */
namespace QuanoLix
{
    public enum AlfaUIReportBehaviourTypes: byte
    {
        NotVisible = 0,
        Visible = 1,
        Dialog = 3,
    }
}
