
/*
 * Joins AlfaPresentationDataSet with IDataWorkbenchPerspective and adds no members of its own.
 */
namespace PrideRen.DataWorkbench
{
    class DataWorkbenchDataSet : AlfaPresentationDataSet, IDataWorkbenchPerspective
    {
        /// <summary>
        /// Only calls the parameterless base constructor.
        /// </summary>
        public DataWorkbenchDataSet() : base()
        {
        }
    }
}
