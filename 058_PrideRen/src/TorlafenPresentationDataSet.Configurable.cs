namespace PrideRen
{
    public partial class AlfaPresentationDataSet
    {
        /// <summary>
        /// Whether the user may configure the data set's columns: the IsConfigurable flag of its
        /// presentation definition (false without one).
        /// </summary>
        public bool IsConfigurable
        {
            get { return ObjectDef != null && ObjectDef.IsConfigurable; }
        }
    }
}
