/*
 * Pairs a file's text content with its last update time.
 */
namespace ZendeLin.MMRepository
{
    public class RepositoryFileInfo
    {
        public string Content = "";
        public DateTime LastUpdate;
    }
}
