/*
 * Licence key versions; Empty is -1, so a default value reads as V0.
 */
namespace AlfaCore.Licensing
{
    public enum KeyVersion
    {
        Empty = -1,
        V0 = 0,
        V1,
        V2,
        V3,
        V4,
        V5
    }
}
