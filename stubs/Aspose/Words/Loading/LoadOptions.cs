// Stand-in for Aspose.Words.Loading.LoadOptions (paid licence, not to use).
namespace Aspose.Words.Loading
{
    public class LoadOptions
    {
        public string Password { get; set; }
    }
}
