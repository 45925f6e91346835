/*
 * Loads the compliance control instances whose BelongsTo contains the current base object, joined
 * with their control definitions. It shows them with the ComplianceControl class's show and sort
 * properties, and keeps the compliance manager in a field once it is created.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPLI_SubControlsDataSet : ObjectRelationDataSet
	{
		protected ComplianceManager manager = null;

		public CMPLI_SubControlsDataSet() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (manager == null)
					manager = SolutionFactory.CreateComplianceManager(Cntx);

				ReadDefinition(anObject);

				string showProps = vx.GetClassShowProps("ComplianceControl");
				string sortProps = vx.GetClassSortProps("ComplianceControl");
				// Prefixing each property with its class keeps the column names unambiguous across
				// the join.
				showProps = CommonUtil.AddClass4Query("ComplianceControl", showProps);
				sortProps = CommonUtil.AddClass4Query("ComplianceControl", sortProps);

				AlfaSql sql = new AlfaSql("ComplianceControlInstance", showProps, sortProps);
				// The join matches each instance's Control reference to the RefStr of its control
				// definition.
				sql.Join = "INNERJOIN ComplianceControl ON ComplianceControlInstance.Control = ComplianceControl.RefStr";
				sql.Where = "ComplianceControlInstance.BelongsTo CONTAINS " + anObject.BaseReference.ToSqlString();

				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.Info = new AlfaDataSetInfo();

				AlfaClassEntry entry = vx.Entries.Find("ComplianceControl");
				// If the class entry is missing, the data set keeps an empty info object with no
				// column definitions or fixed columns.
				if (entry != null)
				{
					CommonUtil.CreateDataSetInfo(Cntx, ds, entry);
					ds.Info.FixedColCount = vx.NumberOfFixedColumns;
				}

				anObject.DataSet = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
