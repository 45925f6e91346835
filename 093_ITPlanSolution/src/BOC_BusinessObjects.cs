using System;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Represents a handler of a DataSetPO object
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BOC_BusinessObjects : ObjectRelationDataSet
    {
        /// <summary>
        /// Executes when the DataSetPO object is going to add an object that already exists.
        /// If anInfo.Name = "MergeBO"
        /// Merges the selected business objects into one business object.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {

                if (anInfo.Name == "MergeBO")
                {
                    AlfaDataSet ds = (anObject as PageableDataSetBasedPO).DataSet;
                    // There is one and only one item is selected in the dataset
                    if (ds.Selection.Count == 1)
                    {
                        // Merging needs exactly one target; with none or several selected the
                        // action silently does nothing.
                        AlfaReference targetBO = ds.Selection[0];

                        // the RefBlock contains all selected instances from the selector
                        AlfaRefArray refArray = anInfo.RefBlock;
                        // The target must not be among the merged sources, otherwise it would be
                        // merged into itself.
                        if (refArray.Contains(targetBO))
                        {
                            throw new AlfaSolutionException(SolTr.Translate("A business object cannot be merged with itself."));
                        }


                        BusinessObjectManager.MergeBusinessObjects(Cntx, targetBO, refArray);
                        // Need to re-read the DataSet so that we're not using deleted object
                        anInfo.NextOperation = ButtonOperation.None;
                        anInfo.Message = SolTr.Translate("The merge action has been successful.");
                    }
                }
                else
                {
                    base.OnAddInstance(anObject, anInfo);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc);
            }
        }
    } // end class BOC_BusinessObjects
} // end namespace
