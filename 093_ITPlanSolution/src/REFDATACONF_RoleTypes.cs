/*
 * Loads the role types through ObjectRelationDataSet. When multi-configuration is active, it tags
 * each row with the configuration name from the row's object design info, as a category.
 */
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    public class REFDATACONF_RoleTypes : ObjectRelationDataSet
    {
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            base.OnGetData(anObject);

            if (!Cntx.ModelSource.MultiConfigManager.Active)
                return;

            for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
            {
                AlfaReference refer = ((PageableDataSetBasedPO)anObject).DataSet[i].Reference;
                ObjectDesignInfo objec = ObjectDesignInfoManager.ReadObjectInfo(Cntx.ModelSource, refer);
                // Rows without design info get no category.
                if (objec != null)
                    ((PageableDataSetBasedPO)anObject).DataSet[i].AddCategory(objec.TechInfo.Configuration);
            }
        }

    }
}
