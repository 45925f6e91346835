using System.IO;

namespace AlfaPsmPresentationInterfaceImpl.Editors
{
    /// <summary>
    /// The edit-model processing of the PSM presentation interface; here only its file-name helper,
    /// which the storage file providers use to mend doubled ".alf" extensions.
    /// </summary>
    public class AlfaEditModelProcessingFacadeImpl
    {
        /// <summary>
        /// The path without its last extension ("a/b.alf.alf" gives "a/b.alf"); a path without an
        /// extension comes back as it is.
        /// </summary>
        public static string RemoveLastFileExtension(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !Path.HasExtension(filePath))
                return filePath;
            return Path.ChangeExtension(filePath, null);
        }
    }
}
