using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace Briritor.Extensions.webMethodsIS
{
    /// <summary>
    /// PO handler for browsing integration configurations
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class DBConnectionDataSet : AlfaExecutable
    {
        /// <summary>
        /// Handles the browse data request 
        /// </summary>
        /// <param name="anObject">Processed Presentation Object</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Returns with no data set assigned when the referenced class cannot be found.
            try
            {
                // retrieve the reference from the PO Instance and find the corresponding class by ID
                AlfaClass returnAssetClass = this.Cntx.FindClassById(anObject.BaseReference.ClassId);
                // return if the class does not exist
                if (returnAssetClass == null) { return; }

                // The Create button is pointed at the resolved class so new entries are created as
                // that class; a page without the button skips this.
                AlfaButton btnSubscribe = anObject.FindButtonByName("Create");
                if (btnSubscribe != null)
                {
                    btnSubscribe.ClassName = returnAssetClass.Name;
                }
                
                // Builds the list of stored integration configurations for that class name; the
                // boolean argument is passed through unchanged to the helper.
                AlfaDataSet dataSet = AlfaUtils.GetIntegrationConfigDisplaySet(returnAssetClass.Name, this.Cntx, false);
                // assign the dataset with the retrived objects
                anObject.DataSet = dataSet;
            }
            catch (Exception aEx)
            {
                // Any failure, including a missing base reference, is shown as an alert on the
                // page instead of being thrown to the caller.
                anObject.ErrorState.Set(aEx, AppError.Error);
            }
        }

        /// <summary>
        /// Object initializer handler
        /// </summary>
        /// <param name="anObject">Processed Presentation Object</param>
        /// <param name="anInfo">Action Information for this PO</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }

        /// <summary>
        /// Postupdate instance finder
        /// </summary>
        /// <param name="anObject">Processed Presentation Object</param>
        /// <param name="anInfo">Action Information for this PO</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
        }
    }
}
