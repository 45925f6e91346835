using AlfaCore;

namespace SolnoLor
{
    /// <summary>
    /// Tells the web application what the serial number of the licence in force says about the
    /// installation (AlfaWebApplication.SerNumberManager): a partner serial number gets the
    /// not-for-sale logo. It reads the runtime licence each time, since the licence is loaded
    /// after the application starts.
    /// </summary>
    public class SerialNumberManager
    {
        public bool IsPartner => AlfaRunTimeEnv.License.IsPartner;
    }
}
