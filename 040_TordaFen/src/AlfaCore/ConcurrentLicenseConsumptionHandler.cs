/*
 * Declares four string constants and three static members that take a user and a license
 * reference; as written, login and logout change nothing and the count is 0 for every input.
 */
using QuanoLix;

namespace AlfaCore
{
    public class ConcurrentLicenseConsumptionHandler
    {
        public const string ClassName = "ALFA_CONCURRENT_LOGIN";
        public const string UserPropName = "USER_REF";
        public const string LicensePropName = "LICENSE_REF";
        public const string CountPropName = "LICENSE_COUNT";

        public static void LoginUser(AlfaReference aUserRef, AlfaReference aLicenseRef) { }

        public static void LogoutUser(AlfaReference aUserRef, AlfaReference aLicenseRef) { }

        public static int GetConsumptionCount(AlfaReference aUserRef, AlfaReference aLicenseRef)
        {
            return 0;
        }
    }
}
