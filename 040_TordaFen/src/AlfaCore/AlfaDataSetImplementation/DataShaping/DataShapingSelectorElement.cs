/*
 * One group key with its row count, built from a grouping result.
 */
namespace AlfaCore.AlfaDataSetImplementation.DataShaping
{
    public class DataShapingSelectorElement
    {
        public object Key { get; set; }
        public int? Count { get; set; }
    }

}
