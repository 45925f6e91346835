/*
 * Lists the risk objects that a user or user group is responsible for. When the base object is a
 * UserGroup, it shows risk objects whose ResponsibleUserGroups contain that group; otherwise it
 * shows those whose ResponsibleUser is the current person. The columns and sort order come from
 * the RiskObject class's configured show and sort properties, and Name is always included in both.
 */
using System;

using QuanoLix;

using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution 
{
    [AlfaClass("PresentationObjectHandler")]
    public class RISK_UserRiskObjects : ObjectRelationDataSet
    {
        public RISK_UserRiskObjects()
        { 
            // Clipboard actions are turned off for this list.
            this.bAllowClipboard = false;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;

                ReadDefinition(anObject);

                AlfaReference anUserRef = AlfaReference.Empty;

                // Without a rights manager, or with an empty person reference, no Where clause is
                // set below, so the query runs unfiltered.
                if (Cntx.RightsManager != null)
                {
                    anUserRef = Cntx.RightsManager.PersonRef;
                }

                AlfaDataSet aDS = null;

                AlfaStrArray showProps = new AlfaStrArray(vx.GetClassShowProps("RiskObject"), ','); 
                AlfaStrArray sortProps = new AlfaStrArray(vx.GetClassSortProps("RiskObject"), ','); 

                // Name is added when it is missing, so every row shows and sorts by it at least.
                if (!showProps.Contains("Name"))
                    showProps.Add("Name");

                if (!sortProps.Contains("Name"))
                    sortProps.Add("Name");

                if (Cntx.GetClassName(anObject.BaseReference) == "UserGroup")
                {
                    AlfaSql anSql = new AlfaSql("RiskObject", showProps.ToCommaString(), sortProps.ToCommaString());
                    anSql.Where = "ResponsibleUserGroups ContainsOR '" + anObject.BaseReference + "'";
                    anSql.AutoDSInfo = true;

                    aDS = this.Cntx.GetDataSet(anSql);
                }
                else
                {
                    AlfaSql anSql = new AlfaSql("RiskObject", showProps.ToCommaString(), sortProps.ToCommaString());
                    if (!anUserRef.IsEmpty)
                        anSql.Where = "ResponsibleUser Contains '" + anUserRef + "'";

                    anSql.AutoDSInfo = true;

                    aDS = this.Cntx.GetDataSet(anSql);
                }

                // FixedColCount is applied only when the dataset has column info.
                if (aDS.Info != null)
                {
                    aDS.Info.FixedColCount = vx.NumberOfFixedColumns; 
                }

                anObject.DataSet = aDS;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
