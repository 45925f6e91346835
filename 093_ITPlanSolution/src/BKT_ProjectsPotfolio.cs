using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class BKT_ProjectsPotfolio : GroupObjectsPortfolioSvg
    {
        /// <summary>
        /// Collection of objects of the passed portfolio type
        /// </summary>
        /// <param name="anObject">PresentationObject representing the group</param>
        /// <returns>Objects of the portfolio given by the reference</returns>
        protected override AlfaRefArray GetPortfolioObjects(AlfaPresentationObject anObject)
        {
            // Members are projects of type Project joined through their bucket allocation to this
            // bucket.
            AlfaSql bucketMember = new AlfaSql("Project", "Project.Name", "Project.Name");
            bucketMember.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
            bucketMember.Where = string.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", anObject.BaseReference);
            AlfaDataSet dsMembers = Cntx.GetDataSet(bucketMember);
            if (AlfaDataSet.IsNullOrEmpty(dsMembers))
            {
                return new AlfaRefArray();
            }
            return dsMembers.GetRowsReferences();
        }
    }
}
