/*
 * Builds a Gantt diagram of the service products that own a service item pointing at the diagram's
 * base object, with one row per product. It loads the service-product manager first and then
 * queries products joined to their items by owner. It fetches every product's lifecycle in one
 * batch into a hash keyed by reference. Each row gets its style and lifecycle bars from that hash,
 * and then its item rows are added beneath it.
 */
using System;
using System.Collections;
using System.Data;
using AlfaCore;
using ObdaLix;
using QuanoLix;
using ZendeLin;
using PrideRen;
namespace ITPlanSolution
 {
	[AlfaClass("PresentationObjectHandler")]
	public class SRVPRD_UsageGantt: SRVPRD_Lifecycle
	{
		#region Methods
		
		protected override void FillGantt(AlfaPresentationGanttDiagram anObject)
		{
			ServiceProductManager spMan = new ServiceProductManager(Cntx);
			spMan.ReadXml();

			AlfaGanttDiagram aGD = anObject.GanttDiagram;
			// If the base object's class is not known to the context, the diagram is left empty.
			if (Cntx.FindClassById(anObject.BaseReference.ClassId) == null)
			{
				return;
			}

			string sql = "SELECT {0}";
			sql += " FROM SERVICEPRODUCT SP1";
			sql += "\r\nINNER JOIN SERVICEITEM ITM1 ON ITM1.OBJECT = '{1}' AND SP1.REFSTR = ITM1.OWNER AND SP1.REFSTR <> '{1}'";
			sql += "\r\nWHERE SP1.REFSTR <> '{1}'";
			sql += "\r\nORDER BY SP1.NAME, SP1.REFSTR";
			// Each single quote in the base reference is doubled, so the value stays inside the
			// three quoted literals that use {1}.
			sql = string.Format(sql, AlfaSql.CreateColumnAliases("SP1.REFSTR,SP1.NAME,SP1.VERSION,SP1.STEREOTYPE,SP1.STARTDATE,SP1.ENDDATE"), Convert.ToString(anObject.BaseReference).Replace("'", "''"));

			AlfaDataSet spDS = Cntx.ModelSource.GetDataSetSql(sql);

			if (AlfaDataSet.IsNullOrEmpty(spDS))
			{
				return;
			}

			// Name and version are merged into SP1.NAME, so a product "CRM" with version "2" gets
			// the row label "CRM v. 2".
			spDS.JoinColumns("SP1.NAME,SP1.VERSION", "SP1.NAME", " v. ");
			AlfaRefArray refArray = spDS.GetColumnRefArray("SP1.REFSTR");
			
			Hashtable spLifeCyclesHash = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, refArray);
			AlfaClass spClass = Cntx.FindClassByName("ServiceProduct");

			int i;
			for (i = 0; i < spDS.Count; i++)
			{
				AlfaReference spRef = spDS.GetReference(i, "SP1.REFSTR");
				string spName = spDS.GetString(i, "SP1.NAME");
				DateTime startDate = spDS.GetDate(i, "SP1.STARTDATE");
				DateTime endDate = spDS.GetDate(i, "SP1.ENDDATE");
				string stereotype = spDS.GetString(i, "SP1.STEREOTYPE");

				GetLifeCycleDef(spRef.ClassId);

				AlfaGanttDiagramRow row = aGD.CreateRow(new AlfaRefImage(spRef, spName));
				row.Stereotype = 
					spClass.GetStereotypeIndex(stereotype);

                objectColors.SetGanttRowStyle(row, spRef, stereotype);

				ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, row, (AlfaReference) spRef, startDate, endDate, spLifeCyclesHash, true);

				AlfaRefArray cRefArray = new AlfaRefArray();
				CreateItemRows(spMan, row, (AlfaReference) spRef, cRefArray);
			}
		}
		#endregion
	}
}
