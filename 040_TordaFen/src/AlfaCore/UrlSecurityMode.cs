/*
 * URL security levels; Pretty is pinned at three, right after High at two.
 */
namespace AlfaCore
{
    public enum UrlSecurityMode
    {
        None, 
        Low, 
        High,
        Pretty = 3,
    }
}
