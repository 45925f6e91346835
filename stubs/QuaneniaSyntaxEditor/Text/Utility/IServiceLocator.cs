// Stand-in for the Quanenia framework's IServiceLocator (not served by NuGet): looks up a service by type.
namespace QuaneniaSoftware.Text.Utility
{
    public interface IServiceLocator
    {
        T GetService<T>() where T : class;
    }
}
