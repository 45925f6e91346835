/*
 * Handles the CreateUpgrade action for a stack. When a selector is requested, it offers the other
 * stacks with the same owner that have no UpgradeTo value. When the duplicate is made, it passes
 * the source, the base stack and the new instance to StackManager, then updates the new object's
 * state. Both handlers report exceptions through the object's error state rather than throwing.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
    /////////////////////////////////////////////////////////
    // Class: STK_Upgrades

    [AlfaClassAttribute("PresentationObjectHandler")]
    public class STK_Upgrades : ObjectRelationDataSet
    {
		public STK_Upgrades()
		{
		}

		[AlfaMethodAttribute("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string aClassName = Cntx.GetClassName(aSrcRef);

				// Only CreateUpgrade is handled here, and the base handler is not called, so other
				// duplicate actions do nothing.
				if (anInfo.Name == "CreateUpgrade")
				{
					StackManager.CreateStackUpgrade(Cntx, aSrcRef, anObject.BaseReference, anInfo.Reference);
                    // The state update runs only after the upgrade has been created without an
                    // exception.
                    StackManager.UpdateObjectState(Cntx, anInfo.Reference);
                }
            }
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetSelector")]
        public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "CreateUpgrade")
                {
                    AlfaReference stackRef = anObject.BaseReference;
                    AlfaReference aOwner = Cntx.GetRefValue(stackRef, "Owner");
                    AlfaSql sql = new AlfaSql("Stack", "Name,Version", "");

                    // Candidates share the current stack's owner and have an empty UpgradeTo.
                    sql.Where = "(AND Owner = '" + aOwner + "' UpgradeTo IS NULL)";

                    AlfaDataSet ds = Cntx.GetDataSet(sql);

                    // The current stack is removed so it cannot be picked as its own upgrade.
                    // IndexOf gives -1 when the query did not return it.
                    int iRow = ds.Rows.IndexOf(stackRef);
                    if (iRow != -1)
                        ds.Rows.RemoveAt(iRow);

                    // The exception is caught below and shown as an error, so no selector is
                    // assigned.
                    if (ds.Count == 0)
                        throw new AlfaSolutionException(SolTr.Translate("There are no stacks available."));

                    ds.Info = new AlfaDataSetInfo();
                    // Column indexes 0 and 1 follow the Name,Version field order of the query.
                    ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 80);
                    ds.Info.CreateColInfo(SolTr.Translate("Version"), 1, 20);

                    anInfo.SelectorInfo.DataSet = ds;
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
