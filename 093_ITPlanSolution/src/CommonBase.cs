/*
 * Declares two abstract executable bases: one needs subclasses to enable buttons for a
 * presentation object and to run structure and data synchronization with an action info; the other
 * needs only button enabling.
 */
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Summary description for JIRAIntegrationManagerBase.
    /// </summary>
    public abstract class JIRAIntegrationManagerBase : AlfaExecutable
    {
        public abstract void EnableButtons(AlfaPresentationObject anObject);
        /// <summary>
        /// Both synchronization methods get the presentation object and the action info that
        /// triggered them.
        /// </summary>
        public abstract void SynchronizeWithJIRAStructure(AlfaPresentationObject anObject, AlfaActionInfo anInfo);
        public abstract void SynchronizeWithJIRAData(AlfaPresentationObject anObject, AlfaActionInfo anInfo);
    }

    /// <summary>
    /// Summary description for MicrosoftProjectIntegrationManagerBase.
    /// </summary>
    public abstract class MicrosoftProjectIntegrationManagerBase : AlfaExecutable
    {
        public abstract void EnableButtons(AlfaPresentationObject anObject);
    }
}
