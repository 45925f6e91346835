/*
 * Lists the ICTObject instances whose Owner matches the organisational unit referenced by the
 * context, using the configured show and sort properties for that class. With no unit, or no
 * matching objects, the data set stays null. Otherwise each result column gets the property alias
 * as its caption.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_ObjectsByOwner : ObjectRelationDataSet
	{
		public ICTO_ObjectsByOwner () : base()
		{
		}

		#region Executable Methods


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;

				AlfaReference orgaUnit = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
				
				if (orgaUnit.IsEmpty)
					return;
					
				ReadDefinition (anObject);

				string classShowProps = vx.GetClassShowProps("ICTObject");
				string classSortProps = vx.GetClassSortProps("ICTObject");
				
				AlfaSql sql = new AlfaSql("ICTObject", classShowProps, classSortProps);
				sql.Where = "Owner Contains '" + orgaUnit?.ToString() + "'";
				
				AlfaDataSet dsObjects = Cntx.GetDataSet(sql);
								
				if (dsObjects.Count == 0)
					return;
					
				dsObjects.Info = new AlfaDataSetInfo();
				// One column info is created per result column, in column order, so caption index
				// col matches data column col.
				dsObjects.Info.FixedColCount = vx.NumberOfFixedColumns;
				
				for (int col = 0; col < dsObjects.Columns.Count; col++)
				{
					string caption = vx.GetClassPropertyAlias("ICTObject", dsObjects.Columns[col]);
					
					dsObjects.Info.CreateColInfo(caption, col);
				}
				
				anObject.DataSet = dsObjects;
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
