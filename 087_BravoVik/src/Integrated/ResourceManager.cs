/*
 * Accepts a file name by its extension: the extension, stripped of its dot and lower-cased, must
 * match a name of the AllowedExtension enum.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using BravoVik.ResourceProviders;


namespace BravoVik.Integrated
{
    #region AllowedExtension
    public enum AllowedExtension
    {
        unknown,
        png,
        jpeg,
        jpg,
        svg
    }
    #endregion

    public class ResourceManager : IResourceManager
    {
        public ResourceManager()
        {
        }

        public bool IsExtensionAllowed(string filename)
        {
            // For example, "Logo.PNG" gives "PNG", then "png", which is an enum name, so the
            // result is true; "notes.txt" gives "txt" and returns false.
            return Enum.IsDefined(typeof(AllowedExtension), ExtensionName(filename).ToLowerInvariant());
        }

        public string ExtensionName(string filename)
        {
            // Path.GetExtension keeps the leading dot (".png"), and Trim removes it so the result
            // can be compared with the enum names.
            return Path.GetExtension(filename).Trim(new char[] { '.' });
        }
    }

}
