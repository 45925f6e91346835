/*
 * Lists a value stream's steps as a table, ordered by the stream's step sequence, with columns,
 * aliases and fixed-column count taken from the view definition. OnGetData also creates the
 * ValueStream that the create, add and delete handlers reuse, so it must run first.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VST_Steps : ObjectRelationDataSet
	{
		private ValueStream valueStream = null;

		public VST_Steps() {}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);
				// Cleared first so that a failure below leaves no stale rows on screen.
				anObject.DataSet = null;
				var showProps = vx.GetClassShowProps("ValueStreamStep");

				string sortProps = vx.GetClassSortProps("ValueStreamStep");
				AlfaDataSet dataSet = null;
                AlfaSql sql = new AlfaSql("ValueStreamStep", showProps, sortProps);
                // Only steps owned by this value stream are read; CreateStepSequence then reorders
                // them into stream order.
                sql.Where = "Owner = " + anObject.BaseReference.ToSqlString();
                dataSet = Cntx.GetDataSet(sql);

				valueStream = new ValueStream(Cntx, anObject.BaseReference);
				dataSet = valueStream.CreateStepSequence(dataSet);

				var showPropsArray = new AlfaStrArray(showProps, ',');
				dataSet.Info = new AlfaDataSetInfo();
				// Each shown property gets a column header from its translated alias, found by
				// column name, with width 10.
				dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
				for (int i = 0; i < showPropsArray.Count; i++)
				{
					var propAlias = vx.GetClassPropertyAlias("ValueStreamStep", showPropsArray[i]);
					dataSet.Info.CreateColInfo(Tr.TranslateMM(propAlias), dataSet.Columns.IndexOf(showPropsArray[i]), 10);
				}

				anObject.DataSet = dataSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Appends a new empty step for the created reference.
                valueStream.AddEmptyStep(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // AddSteps appends the sorted processes; InsertSteps places them at the first
                // selected row and does nothing without a selection.
                switch (anInfo.Name)
                {
                    case "AddSteps":
                        AlfaRefArray mas = ValueStreamManager.GetSortedBusinessProcessObjects(Cntx, anInfo.RefBlock);
                        valueStream.AddSteps(mas);
                        break;
                    case "InsertSteps":
                        AlfaRefArray region = anObject.GetSelection();
                        if (region.Count > 0)
                        {
                            var steps = ValueStreamManager.GetSortedBusinessProcessObjects(Cntx, anInfo.RefBlock);
                            valueStream.InsertSteps(steps, region[0]);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
            try
            {
                // Deletes the step through the stream loaded by OnGetData.
                valueStream.DeleteStep(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }

	
}
