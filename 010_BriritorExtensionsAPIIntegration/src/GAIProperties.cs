/*
 * String constants naming the ID, path, parent path and config path properties.
 */
namespace Briritor.Extensions.APIIntegration
{
    public class GAIProperties
    {
        public const string BriritorID = "BriritorID";
        public const string Path = "Path";
        public const string ParentPath = "ParentPath";
        public const string ConfigPath = "ConfigPath";
    }
}
