using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// All methods that passes data to IT Sub unit model.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITUnitSubUnitsDataSet : AlfaExecutable
    {
        /// <summary>
        /// OnGetData method is called when a fetch for new data is taking place in the data set
        /// <param name="anObject"> Get Data for the sub-units of an IT unit</param>
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Only direct sub-units are listed, not the whole hierarchy below the unit.
                AlfaRefArray ra = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
                AlfaDataSet ds = Cntx.GetDataSet(ra, MetaAtt.ITUnit.Name + "," + MetaAtt.ITUnit.Description, MetaDef.ITUnit.Name);
                ds.Info = new AlfaDataSetInfo();
                // Column captions are set by position: 0 is the name and 1 the description.
                ds.Info.CreateColInfo(SolTr.Translate("Sub-Units"), 0, 50, true);
                ds.Info.CreateColInfo(SolTr.Translate("Description"), 1, 50, true);
                PageableDataSetBasedPO tds = (PageableDataSetBasedPO)anObject;
                tds.DataSet = ds;
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when an object is created from the parent
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.AddRelation(anObject.BaseReference, MetaDef.ITUnit.ConsistsOf, anInfo.Reference);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// Add an existing instance.
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> Action info</param>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A unit that is the parent itself or one of its ancestors cannot become a
                // sub-unit, which would create a loop.
                if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, MetaDef.ITUnit.BelongsTo).Contains(anInfo.Reference))
                {
                    //This operation is not allowed as it would create a loop in the organization's hierarchy.
                    throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the organization hierarchy.") +
                        SolTr.Translate("You have either selected the same organization that you are currently working with or a parent of that organization.") +
                        SolTr.Translate("You cannot define the selected organization's parent to be subordinate to the organization. Please select a subordinate organization."));
                }
                Cntx.AddRelation(anObject.BaseReference, MetaDef.ITUnit.ConsistsOf, anInfo.Reference);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when an object is detached from the parent
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo"> detached instance information</param>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                Cntx.RemoveRelation(anObject.BaseReference, MetaDef.ITUnit.ConsistsOf, anInfo.Reference);
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }

        /// <summary>
        /// This is called when a selector is wishing to be retrieved
        /// </summary>
        /// <param name="anObject">parent object</param>
        /// <param name="anInfo">Action details </param>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The selector offers only units without a parent, so a unit never gets two
                // parents.
                anInfo.SelectorInfo.AddClassSql(MetaDef.ITUnit.Class, "(AND " + MetaDef.ITUnit.BelongsTo + " IS NULL)");
            }
            catch (Exception exception)
            {
                anObject.ErrorState.Set(exception);
            }
        }
    }
}
