/*
 * Vocabulary file kinds numbered zero to three: Voc, Excel, binary or properties.
 */
namespace AlfaCore
{
    public enum VocFiles
    {
        Voc = 0,
        Excel = 1,
        Bin = 2,
        Properties = 3,
    }
}
