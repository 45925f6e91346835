/*
 * Lists the user groups that have access rights on the viewed object, turning each row's integer
 * RIGHTS_MASK into six Boolean columns for display. OnGetData builds that list and turns the
 * create button on or off depending on whether the rights class exists. OnDuplicateInstance checks
 * the list that OnGetData left on the presentation object, so that a group already listed cannot
 * get a second rights record; otherwise it links the new record to the object and the chosen
 * group. OnBeforeNavigate swaps a clicked row's reference for its user group reference. Each
 * handler records exceptions in the error state instead of rethrowing them.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;

/*****************************************************************************/

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class IDOC_FOLDER_UserGroupRights : AlfaExecutable
    {
        public IDOC_FOLDER_UserGroupRights() : base() { }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // When the rights class is not defined in this context, the button is disabled and
                // the method returns before any data set is assigned.
                if (Cntx.FindClassByName(AlfaDocMan.IDOCRightsClass) == null)
                {
                    anObject.EnableButton("CreateUserGroupRights", false);
                    return;
                }

                anObject.EnableButton("CreateUserGroupRights", true);
                AlfaSql lSql = new AlfaSql(AlfaDocMan.IDOCRightsClass, AlfaDocMan.IDOCRightsClass + ".RIGHTS_MASK," + "UserGroup.REFSTR,UserGroup.Name", "UserGroup.Name");
                // Because the join is inner, rights rows whose USER_GROUP matches no UserGroup row
                // are left out of the list.
                lSql.Join = "INNERJOIN UserGroup ON UserGroup.REFSTR = " + AlfaDocMan.IDOCRightsClass + ".USER_GROUP";
                // Limits the list to rights records for the viewed object by putting its reference
                // string directly inside the quoted condition.
                lSql.Where = AlfaDocMan.IDOCRightsClass + ".OBJECT = '" + anObject.BaseReference.ToRefString() + "'";
                AlfaDataSet lDataSet = Cntx.GetDataSet(lSql);
                // The six derived columns below are set to true only for the mask bits found in
                // the loop; the others keep the value they were given here.
                lDataSet.AddColumn("Visible", AlfaValueType.Boolean, false);
                lDataSet.AddColumn("ListItems", AlfaValueType.Boolean, false);
                lDataSet.AddColumn("Modify", AlfaValueType.Boolean, false);
                lDataSet.AddColumn("ManageItems", AlfaValueType.Boolean, false);
                lDataSet.AddColumn("OpenItems", AlfaValueType.Boolean, false);
                lDataSet.AddColumn("EditItems", AlfaValueType.Boolean, false);
                for (int i = 0; i < lDataSet.Count; i++)
                {
                    int lRightsMask = lDataSet.GetInt(i, AlfaDocMan.IDOCRightsClass + ".RIGHTS_MASK");
                    // int.MinValue marks a row with no mask value, and such a row gets no flags.
                    if (lRightsMask != int.MinValue)
                    {
                        // Only the low byte is tested, so bit values 1 and 128 and anything above
                        // 255 have no effect. For example, mask 74 (64+8+2) sets Visible, Modify
                        // and EditItems, and mask 258 (256+2) sets only Visible.
                        byte lint = (byte)lRightsMask;
                        if (((byte)lRightsMask & 2) != 0) lDataSet.PutValue(i, "Visible", true);
                        if ((lint & 4) != 0) lDataSet.PutValue(i, "ListItems", true);
                        if ((lint & 8) != 0) lDataSet.PutValue(i, "Modify", true);
                        if ((lint & 16) != 0) lDataSet.PutValue(i, "ManageItems", true);
                        if ((lint & 32) != 0) lDataSet.PutValue(i, "OpenItems", true);
                        if ((lint & 64) != 0) lDataSet.PutValue(i, "EditItems", true);
                    }
                }

                // Only the group name and the six flags get translated column captions: 50 for the
                // name and 10 for each flag. The REFSTR and RIGHTS_MASK columns get none.
                lDataSet.Info = new AlfaDataSetInfo();
                lDataSet.Info.CreateColInfo(SolTr.Translate("User Group"), lDataSet.GetColIndex("UserGroup.Name"), 50);
                lDataSet.Info.CreateColInfo(SolTr.Translate("Visible"), lDataSet.GetColIndex("Visible"), 10);
                lDataSet.Info.CreateColInfo(SolTr.Translate("List Items"), lDataSet.GetColIndex("ListItems"), 10);
                lDataSet.Info.CreateColInfo(SolTr.Translate("Modify"), lDataSet.GetColIndex("Modify"), 10);
                lDataSet.Info.CreateColInfo(SolTr.Translate("Manage Items"), lDataSet.GetColIndex("ManageItems"), 10);
                lDataSet.Info.CreateColInfo(SolTr.Translate("Open Items"), lDataSet.GetColIndex("OpenItems"), 10);
                lDataSet.Info.CreateColInfo(SolTr.Translate("Edit Items"), lDataSet.GetColIndex("EditItems"), 10);

                (anObject as PageableDataSetBasedPO).DataSet = lDataSet;
            }
            catch (Exception lException)
            {
                anObject.ErrorState.Set(lException, AppError.Error);
            }
        }

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // Only the create action is handled here; instances made by other actions are left
                // as they are.
                if (anInfo.Name == "CreateUserGroupRights")
                {
                    // aSrcRef is the chosen user group, compared against the REFSTR column that
                    // OnGetData loaded. If no list has been loaded yet, the check is skipped. The
                    // exception is caught below, so the instance is not filled in.
                    if ((anObject as PageableDataSetBasedPO).DataSet != null && ((ArrayList)(anObject as PageableDataSetBasedPO).DataSet.GetColumnRefArray("UserGroup.REFSTR")).Contains(aSrcRef))
                        throw new AlfaSolutionException(SolTr.Translate("Access permissions have already been defined for the selected user group."));

                    // These are the same two fields that OnGetData filters on and joins through,
                    // so the new record shows up in the list on the next load.
                    anInfo.Instance.PutValue("OBJECT", anObject.BaseReference);
                    anInfo.Instance.PutValue("USER_GROUP", aSrcRef);

                }
            }
            catch (Exception lException)
            {
                anObject.ErrorState.Set(lException, AppError.Error);
            }
		}

        /*****************************************************************************/

        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Finds the clicked row by the action's reference. If no row matches, the
                // reference is left unchanged.
                int index = (anObject as PageableDataSetBasedPO).DataSet.Rows.IndexOf(anInfo.Reference);
                if (index == -1)
                    return;
                
                // Navigation then targets the row's user group instead of the reference it started
                // with.
                anInfo.Reference = (anObject as PageableDataSetBasedPO).DataSet.GetReference(index, "UserGroup.REFSTR");
            }
            catch (Exception lException)
            {
                anObject.ErrorState.Set(lException, AppError.Error);
            }

        }

        /*****************************************************************************/
    }
}
