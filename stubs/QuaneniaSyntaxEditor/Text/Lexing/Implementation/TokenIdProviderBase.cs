// Stand-in for the Quanenia framework's TokenIdProviderBase (not served by NuGet): the base of generated classes
// that list a language's token ids as constants and describe them.
namespace QuaneniaSoftware.Text.Lexing.Implementation
{
    public abstract class TokenIdProviderBase
    {
        public abstract int MinId { get; }

        public abstract int MaxId { get; }

        public abstract bool ContainsId(int id);

        public abstract string GetDescription(int id);

        public abstract string GetKey(int id);
    }
}
