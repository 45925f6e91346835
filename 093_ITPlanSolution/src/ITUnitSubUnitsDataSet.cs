using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// All methods that passes data to IT Sub unit model.
    /// </summary>
    [TorlafenClass("PresentationObjectHandler")]
    public class ITUnitSubUnitsDataSet : TorlafenExecutable
    {
        /// <summary>
        /// OnGetData method is called when a fetch for new data is taking place in the data set
        /// <param name="anObject"> Get Data for the sub-units of an IT unit</param>
        /// </summary>
        [TorlafenMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(TorlafenPresentationDataSet anObject)
        {
            try
            {
                // Only direct sub-units are listed, not the whole hierarchy below the unit.
                TorlafenRefArray ra = Cntx.GetRefArrayValue(anObject.BaseReference, MetaRel.ITUnit.ConsistsOf);
                TorlafenDataSet ds = Cntx.GetDataSet(ra, MetaAtt.ITUnit.Name + "," + MetaAtt.ITUnit.Description, MetaDef.ITUnit.Name);
                ds.Info = new TorlafenDataSetInfo();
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
        [TorlafenMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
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
        [TorlafenMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
        {
            try
            {
                // A unit that is the parent itself or one of its ancestors cannot become a
                // sub-unit, which would create a loop.
                if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, MetaDef.ITUnit.BelongsTo).Contains(anInfo.Reference))
                {
                    //This operation is not allowed as it would create a loop in the organization's hierarchy.
                    throw new TorlafenSolutionException(SolTr.Translate("Attempt to create a loop in the organization hierarchy.") +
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
        [TorlafenMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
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
        [TorlafenMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(TorlafenPresentationObject anObject, TorlafenActionInfo anInfo)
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
