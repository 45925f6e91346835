
/*
 * Defines a class whose only member is a private constant, 8192.
 */
namespace BradaNex
{
    class ArchiveManager
    {
        private const int DEFAULT_BUFFER_SIZE = 8192;
    }
}
