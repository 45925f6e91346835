/*
 * Lists the issues owned by the presentation object's base object and makes newly created issues
 * belong to it. OnGetData queries Issue with the configured show and sort properties where Owner
 * equals the base reference, then builds column info from the model's captions. OnCreateInstance
 * sets Owner so that a created issue matches that same filter.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectIssues : ObjectRelationDataSet
    {

        public ObjectIssues() 
            : base()
        {
        }

        /// <summary>
        /// Called when data is requested
        /// </summary>
        /// <param name="anObject">The Presentation object instance</param>                
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Read definition
                ReadDefinition(anObject);

                string showProperties = vx.GetClassShowProps("Issue");
                string sortProperties = vx.GetClassSortProps("Issue");
                AlfaStrArray showPropertiesArr = new AlfaStrArray(showProperties, ',');
                AlfaStrArray sortPropertiesArr = new AlfaStrArray(sortProperties, ',');

                // Create query
                AlfaSql sql = new AlfaSql("Issue", showPropertiesArr.ToCommaString(), sortPropertiesArr.ToCommaString());

                // The base reference is formatted into the condition as a quoted string.
                sql.Where = string.Format("Owner = '{0}'", anObject.BaseReference);                
                sql.AutoDSInfo = true;

                // Query to the model
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // If the query returns null, the grid is given null without any column info.
                if (ds != null)
                {
                    // Create dataset information
                    AlfaClass classInfo = Cntx.ModelSource.FindClassByName("Issue");
                    // When the Issue class is not found in the model, the dataset keeps whatever
                    // column info the query produced and none is built here.
                    if (classInfo != null)
                    {
                        ds.Info = new AlfaDataSetInfo();
                        ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                        // Only show properties the class actually defines get column info with
                        // their model caption; names the class does not have are skipped.
                        for (int i = 0; i < showPropertiesArr.Count; i++)
                        {
                            AlfaProperty propInfo = classInfo.GetProperty(showPropertiesArr[i]);
                            if (propInfo != null)
                            {
                                String caption = Cntx.GetPropertyCaption(classInfo, propInfo);
                                ds.Info.CreateColInfo(caption, ds.GetColIndex(showPropertiesArr[i]));
                            }
                        }
                    }
                }

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Assign owner to newly created issue
                if (anInfo.Name == "CreateIssue")
                {
                    // Only the action named CreateIssue sets the owner; issues made by other
                    // create actions stay unowned and will not match this grid's Owner filter.
                    anInfo.Instance.PutValue("Owner", anObject.BaseReference);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    } // end of ObjectIssues class

} // end of namespace
