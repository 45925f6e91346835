/*
 * Supplies presentation data for app map views. AppMapFiltersDataSet lists ObjectMapFilter records
 * by name in a one-column grid, and AppMapHierarchyDSReport holds two reference arrays and has an
 * empty virtual OnGetData.
 */
using System;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;
using MibeNor;


namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class AppMapFiltersDataSet : AlfaExecutable
	{
		public AppMapFiltersDataSet() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				string className = Cntx.GetClassName(anObject.BaseReference.ClassId);

				// Queries ObjectMapFilter sorted by Name and gives display column 0 a width of 50.
				AlfaSql sql = new AlfaSql("ObjectMapFilter", "Name", "Name");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo(SolTr.Translate("Name"), 0, 50);

				((PageableDataSetBasedPO)anObject).DataSet = ds;

			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}

	[AlfaClass("PresentationObjectHandler")]
	public class AppMapHierarchyDSReport : AlfaExecutable
	{
		protected AlfaRefArray yObjects = new AlfaRefArray();

		protected AlfaRefArray xObjects = new AlfaRefArray();

		public AppMapHierarchyDSReport() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public virtual void OnGetData(AlfaPresentationDataSet anObject)
		{
		}
	}
}
