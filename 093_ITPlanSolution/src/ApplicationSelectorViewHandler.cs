/*
 * Supplies two filter lists for selecting applications: organisational units that own ICT objects,
 * and application groups, each sorted by name and starting with an empty-reference row; entering
 * the view does nothing.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ApplicationSelectorViewHandler : AlfaExecutable
    {
        public ApplicationSelectorViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetOrgaUnits(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql objSpec = new AlfaSql("OrgaUnit",
                    "OrgaUnit.Name",
                    "OrgaUnit.Name");

                // The inner join keeps only OrgaUnit objects that are the Owner of some ICTObject.
                objSpec.Join = "INNERJOIN ICTObject ON ICTObject.Owner = OrgaUnit.REFSTR";

                aCtrl.DataSet = Cntx.GetDataSet(
                    objSpec);

                // The joined query names its column OrgaUnit.Name; renaming gives it the plain
                // column name Name.
                aCtrl.DataSet.RenameColumn("OrgaUnit.Name", "Name");

                // An empty reference goes into row 0, ahead of all units.
                aCtrl.DataSet.InsertRow(0, AlfaReference.Empty);

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetAppGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql objSpec = new AlfaSql("ApplicationGroup",
                    "Name",
                    "Name");
                aCtrl.DataSet = Cntx.GetDataSet(
                    objSpec);
                aCtrl.DataSet.InsertRow(0, AlfaReference.Empty);

            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }

    }
} //namespace
