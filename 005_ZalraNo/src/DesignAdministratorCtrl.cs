/*
 * Declares a callback type that takes a pattern string and a property string.
 */
namespace ZalraNo
{
    public delegate void AuditUpdateHook(string pattern, string property);
}
