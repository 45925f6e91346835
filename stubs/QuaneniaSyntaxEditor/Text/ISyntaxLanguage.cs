// Stand-in for the Quanenia framework's ISyntaxLanguage (not served by NuGet): a language is a named
// store of services (parser, validator, resolvers ...) keyed by their type.
namespace QuaneniaSoftware.Text
{
    public interface ISyntaxLanguage : QuaneniaSoftware.Text.Utility.IServiceLocator
    {
        string Key { get; }

        T GetService<T>() where T : class;

        void RegisterService<T>(T service) where T : class;

        void UnregisterService<T>() where T : class;
    }
}
