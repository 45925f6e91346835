/*
 * Holds the import assistant's info and error texts as static readonly fields. Each text goes
 * through ExtensionsTr.Translate once, when its nested class is initialized, so the language in
 * effect then stays fixed.
 */
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CommandCentralDataImport
{
    /// <summary>
    /// Texts of the Command Central import; callers pass them through ExtensionsTr.Tr, and those
    /// with {0} are format strings that take the combined exception message or the connection names.
    /// </summary>
    internal class Constants
    {
        internal class Messages
        {
            internal class Info
            {
                /// <summary>
                /// {0} takes the connection names that the scheme will run for.
                /// </summary>
                internal static readonly string CommandCentralAdifImportAssistantComments = ExtensionsTr.Translate("This import scheme will be executed for the following connection(s): {0}");
                internal static readonly string CommandCentralAdifImportAssistantLogoutMsg = ExtensionsTr.Translate("The ADIF scheme has been successfully updated. You must execute the Reread Meta-Model functionality in order to proceed.");
            }

            internal class Error
            {
                /// <summary>
                /// The Error texts with {0} take the combined exception message.
                /// </summary>
                internal static readonly string CommandCentralAdifAssistantLoadError = ExtensionsTr.Translate("Error occurred while loading the assistant: {0}");
                /// <summary>
                /// This text has no placeholder and is shown as it is.
                /// </summary>
                internal static readonly string CommandCentralAdifAssistantNoDataConnections = ExtensionsTr.Translate("No connections have been found for the XML object ZensaZoCommandCentralConfig.");
                internal static readonly string CommandCentralAdifAssistantGetControlDataError = ExtensionsTr.Translate("Error occurred while getting control data: {0}");
                internal static readonly string CommandCentralAdifAssistantImportEntriesCreationError = ExtensionsTr.Translate("Error occurred while creating import entries: {0}");
            }
        }
    }
}
