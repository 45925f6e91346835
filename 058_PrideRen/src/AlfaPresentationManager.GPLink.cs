using AlfaCore;
using QuanoLix;

namespace PrideRen
{
    public partial class AlfaPresentationManager
    {
        /// <summary>
        /// The link value of an application link for the model source of the current session.
        /// </summary>
        public static string GetGPLinkAttributeValue(GPAppLink aLink, bool bWithArguments)
        {
            return GetGPLinkAttributeValue(aLink, AlfaRunTimeEnv.ModelSource, bWithArguments);
        }
    }
}
