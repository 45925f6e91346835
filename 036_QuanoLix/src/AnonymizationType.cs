/*
 * Byte-backed anonymization choices; the default 0 is ToBeLeftUnchanged.
 */
namespace QuanoLix
{
    public enum AnonymizationType: byte
    {
        ToBeLeftUnchanged = 0,
        ToBeReplacedByKey = 1,
        ToBeNullified = 2,
        ToBeRandomized = 3,
    }
}
