// Stand-in for the syntax-editor framework's TaggerProviderBase<T> (not served by NuGet): only the
// members this product calls. The base of providers that create taggers of type T.
namespace QuaneniaSoftware.Text.Tagging.Implementation
{
    public abstract class TaggerProviderBase<T>
    {
        protected TaggerProviderBase()
        {
        }
    }
}
