/*
 * Lists which mix of projects, versions and components to integrate, from All at 0 to None at 7.
 */
namespace Briritor.Extensions.JIRAIntegration.Common
{
    public enum JIRAIntegrationType
    {
        All = 0,
        Projects = 1,
        ProjectsAndVersions = 2,
        ProjectsAndComponents = 3,
        Versions = 4,
        VersionsAndComponents = 5,
        Components = 6,
        None = 7
    }
}
