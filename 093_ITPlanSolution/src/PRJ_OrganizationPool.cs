/*
 * Shows and edits the organization units pooled for a project, stored as ProjectOrgaPool rows that
 * pair a Project with an Organization. OnGetData reads the units through a join on those rows,
 * OnAddInstance creates the missing pairs and OnDetachInstance deletes one pair.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PRJ_OrganizationPool : ObjectRelationDataSet
    {
        public PRJ_OrganizationPool()
            : base()
        {
            // Clipboard use is turned off for this list.
            bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);

                AlfaClassEntry xOrgaClsEntry = vx.Entries.Find("OrgaUnit");

                if (xOrgaClsEntry is null)
                {
                    return;
                }

                AlfaStrArray xStrArr = new AlfaStrArray(xOrgaClsEntry.ShowProps, ',');

                // Show and sort names get the OrgaUnit. prefix for the joined query, since the
                // ProjectOrgaPool join brings in columns of a second table.
                xStrArr.AddPrefix("OrgaUnit.");

                AlfaStrArray xSortArr = new AlfaStrArray(xOrgaClsEntry.SortProps, ',');

                xSortArr.AddPrefix("OrgaUnit.");

                AlfaSql xOrgaSql = new AlfaSql("OrgaUnit", xStrArr.ToCommaString(),
                    xSortArr.ToCommaString());

                xOrgaSql.Join = "INNERJOIN ProjectOrgaPool ON ProjectOrgaPool.Organization = OrgaUnit.REFSTR";
                xOrgaSql.Where = "ProjectOrgaPool.Project CONTAINS '" + anObject.BaseReference + "'";

                AlfaDataSet xRs = Cntx.GetDataSet(xOrgaSql);

                // Using OrgaUnit SortProps without prefix
                xSortArr = new AlfaStrArray(xOrgaClsEntry.SortProps, ',');
                // The data set's sort columns use the unprefixed names, and the first one, if any,
                // becomes the current sort column.
                xRs.SortColumns.Set(xSortArr);

                if (xSortArr.Count > 0)
                {
                    xRs.CurrentSortColumn = xSortArr[0];
                }

                // Create datasetinfo using OrgaUnit ShowProps
                xStrArr = new AlfaStrArray(xOrgaClsEntry.ShowProps, ',');
                AlfaClass xOrgaCls = Cntx.ModelSource.FindClassByName("OrgaUnit");

                xRs.Info = new AlfaDataSetInfo()
                {
                    FixedColCount = vx.NumberOfFixedColumns
                };

                // One caption column is created per show property, at the position the property
                // has in the show list.
                for (int i = 0; i < xStrArr.Count; i++)
                {
                    AlfaProperty xProp = xOrgaCls.GetProperty(xStrArr[i]);

                    xRs.Info.CreateColInfo(Cntx.GetPropertyCaption(xOrgaCls, xProp), i);
                }

                anObject.DataSet = xRs;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaSql xSql = new AlfaSql("ProjectOrgaPool", "Organization");
                xSql.Where = "Project CONTAINS '" + anObject.BaseReference + "'";

                // Existing pool members are loaded first, and each new one is added to the same
                // list, so a reference already pooled or repeated in RefBlock gets one row; e.g.
                // pool A plus RefBlock A,B,B creates one row, for B.
                AlfaRefArray xCurrSet = Cntx.GetDataSet(xSql).GetColumnRefArray("Organization");

                for (int i = 0; i < anInfo.RefBlock.Count; i++)
                {
                    if (!xCurrSet.Contains(anInfo.RefBlock[i]))
                    {
                        AlfaInstance xObj = Cntx.CreateInstance("ProjectOrgaPool");
                        xObj.PutValue("Project", anObject.BaseReference);
                        xObj.PutValue("Organization", anInfo.RefBlock[i]);
                        xCurrSet.Add(anInfo.RefBlock[i]);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaDeleteSql xSql = new AlfaDeleteSql("ProjectOrgaPool");

                // Only ProjectOrgaPool rows pairing this project with the detached organization
                // are deleted; the OrgaUnit itself is not touched.
                xSql.Where = "(AND Project CONTAINS '" + anObject.BaseReference
                    + "' Organization CONTAINS '" + anInfo.Reference + "')";

                Cntx.ModelSource.ExecuteCommandSql(xSql);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
