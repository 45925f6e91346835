/*
 * A presentation handler for question placings. It only runs the base data collection, and it
 * records any exception in the presentation object's error state instead of letting it propagate.
 */
using QuanoLix;
using AlfaCore;
using System;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Data class for 'QuestionPlacings'.
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]      
    public class QUESPL_DataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QUESPL_DataSet()
        {}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // First do basic data collection
                base.OnGetData(anObject);                
            }
            catch (Exception ex)
            {
                // The caller sees a failure only through ErrorState, marked as AppError.Error.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
