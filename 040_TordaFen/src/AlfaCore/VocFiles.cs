namespace AlfaCore
{
    /// <summary>
    /// Values are explicit from 0 to 3; Voc is 0 and therefore the default.
    /// </summary>
    public enum VocFiles
    {
        Voc = 0,
        Excel = 1,
        Bin = 2,
        Properties = 3,
        /// Names that the callers use for Voc (vocabulary XML file), Excel and Bin (binary vocabulary).
        Xml = Voc, XML = Voc, Vocabulary = Voc, VocabularyFile = Voc, Vocabularies = Voc, VocPerCulture = Voc,
        Xls = Excel, ExcelFile = Excel, Binary = Bin, BinaryVocab = Bin,
        /// Names that the callers use for Properties (string resources).
        XStrings = Properties,
        /// No meaning readable from the callers: Voc.
        CSharp = Voc,
    }
}
