/*
 * Mutable holder for the outcome of a user check: the token supplied by the caller, a user name,
 * and success, check-user and read-only flags. Apart from the token, everything starts empty or
 * false.
 */
namespace SolnoLor.api.v1
{
    public class UserCheckResult
    {
        private string token = "";
        private string userName = "";
        private bool bSuccess = false;
        private bool bCheckUser = false;
        private bool bReadOnly = false;


        /// <summary>
        /// Only the token is set here; the caller fills in the other values afterwards through the
        /// properties.
        /// </summary>
        public UserCheckResult(string aToken)
        {
            token = aToken;
        }

        public string Token
        {
            get { return token; }
            set { token = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public bool CheckUser
        {
            get { return bCheckUser; }
            set { bCheckUser = value; }
        }

        public bool Success
        {
            get { return bSuccess; }
            set { bSuccess = value; }
        }

        public bool ReadOnly
        {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }
    }
}
