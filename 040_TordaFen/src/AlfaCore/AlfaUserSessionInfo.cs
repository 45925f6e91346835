/*
 * Carries one session's user and user type, session and product IDs, and product kind in a struct,
 * so assignment copies all five fields.
 */
namespace AlfaCore
{
    using System.DirectoryServices;
    using System.DirectoryServices.Protocols;

    using QuanoLix;

    public struct AlfaUserSessionInfo
    {
        public string UserID;
        public UserType UserType;
        public string SessionID;
        public string ProdID;
        public AlfaProducts ProdType;
    }
}
