using QuanoLix;

namespace AlfaCore
{
    public partial class GenericAttributeManager
    {
        /// <summary>
        /// The values a drop-down attribute offers as a one-column data set: its ControlInfo when
        /// that is a data set already, else one row per value of its value list (ControlInfo as a
        /// string array, else its Range, one value per line); null for other attributes.
        /// </summary>
        public AlfaDataSet CreateValueDataSet(GenericAttribute attr)
        {
            if (attr.ControlInfo is AlfaDataSet ds)
                return ds;
            AlfaStrArray values = attr.ControlInfo as AlfaStrArray;
            if (values == null && !string.IsNullOrEmpty(attr.Range))
                values = new AlfaStrArray(attr.Range.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries));
            if (values == null)
                return null;
            AlfaDataSet valueDataSet = new AlfaDataSet();
            valueDataSet.AddColumn("Name", AlfaValueType.String, false);
            foreach (string value in values)
                valueDataSet.AddEmptyRow()[0].Set(value);
            attr.ControlInfo = valueDataSet;
            return valueDataSet;
        }
    }
}
