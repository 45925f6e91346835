/*
 * Builds a cost hierarchy of business processes set against organisation units for the base class.
 * LoadObjects reads the base process's model and LevelIDNum into two fields. Every later query
 * limits itself to processes of that model whose LevelIDNum starts with that value.
 * CreateProcessStructure turns those processes into a parent-child tree via BelongsTo.
 * GetSupportDataSet returns the business supports active in a given year, and OnGetOrganisations
 * lists the organisation units that appear in such supports.
 */
namespace ITPlanSolution
{
	using System;
	using System.Collections;
	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	public class PROC_BusinessSupportCostHierarchy : BaseBusinessSupportCostHierarchy
	{
		/// <summary>
		/// Prefix of the base process's LevelIDNum; it is set by LoadObjects and used in every
		/// query filter.
		/// </summary>
		private string levelIDNum = "";
		private AlfaReference modelRef = AlfaReference.Empty;

		public PROC_BusinessSupportCostHierarchy() : base()
		{
			// GetSupportDataSet renames the organisation name column to axisColumnName so it
			// matches this axis.
			axisColumnName = "Organisation";
			axisColumnCaption = SolTr.Translate("Organization");
			nameColumnCaption = SolTr.Translate("Business Process");
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetOrganisations(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaClass appClass = Cntx.ModelSource.FindClassByName("Application");
				string columns = "OrgaUnit.Name";
				string sortColumns = "OrgaUnit.Name";

				AlfaSql aSql = new AlfaSql("OrgaUnit", columns, sortColumns);
				aSql.Distinct = true;
				// BusinessSupport links an application (Object) to a business process (XObject)
				// and an organisation unit (YObject), and the joins follow those links.
				aSql.Join = " InnerJoin BusinessSupport ON OrgaUnit.RefStr = BusinessSupport.YObject " +
							"InnerJoin Application ON Application.RefStr = BusinessSupport.Object " +
							"InnerJoin BusinessProcess ON BusinessProcess.RefStr = BusinessSupport.XObject";
				// The filter uses prefix form: AND applies to the space-separated conditions
				// inside the parentheses.
				string where = " (AND BusinessSupport.Object TypeOf '" + appClass.Id.ToString() + "'  " +
					"BusinessProcess.Model Contains " + modelRef.ToSqlString() + " " +
					"BusinessProcess.LevelIDNum like '" + levelIDNum + "%')";
				aSql.Where = where;

				AlfaDataSet ds = Cntx.GetDataSet(aSql);

				// Inserts an empty first row ahead of the distinct, sorted names.
				ds.InsertRow(0);

				AlfaReference selSupportRef = Cntx.GetRefValue(aView.ContextReference, "OrgaUnit");

				ds.Select(selSupportRef, true);
				aCtrl.DataSet = ds;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		protected override void LoadObjects(AlfaReference aBaseRef)
		{
			AlfaSql aSql = new AlfaSelectSql("BusinessProcess", aBaseRef, "Model,LevelIDNum", "");
			AlfaDataSet ds = Cntx.GetDataSet(aSql);

			if (ds.Count > 0)
			{
				levelIDNum = ds.GetString(0, "LevelIDNum");
				modelRef = ds.GetReference(0, "Model");
			}

			dsObjects = CreateProcessStructure();
		}

		protected override AlfaDataSet GetSupportDataSet(AlfaPresentationObject anObject, int aYear)
		{
			AlfaReference baseRef = Cntx.GetRefValue(anObject.ContextReference, "OrgaUnit");
			AlfaClass appClass = Cntx.ModelSource.FindClassByName("Application");
			string columns = "BusinessSupport.Object,BusinessSupport.XObject,BusinessProcess.LevelIDNum," +
				"Application.Name,Application.Version,Application.RefStr,OrgaUnit.Name,OrgaUnit.RefStr";
			string sortColumns = "BusinessProcess.LevelIDNum,OrgaUnit.Name,Application.Name,Application.Version";

			AlfaSql aSql = new AlfaSql("BusinessSupport", columns, sortColumns);
			aSql.Join = "InnerJoin Application ON Application.RefStr = BusinessSupport.Object " +
						"InnerJoin BusinessProcess ON BusinessProcess.RefStr = BusinessSupport.XObject " +
						"InnerJoin OrgaUnit ON OrgaUnit.RefStr = BusinessSupport.YObject";
			// A support counts for aYear when its date range overlaps that year, that is, it
			// starts no later than the year end and ends no earlier than the year start.
			string where = " (AND BusinessSupport.Object TypeOf '" + appClass.Id.ToString() + "'  " +
				"BusinessProcess.LevelIDNum like '" + levelIDNum + "%' " +
				"BusinessProcess.Model Contains " + modelRef.ToSqlString() + " " +
				"BusinessSupport.StartDate <= '" + Cntx.GetDateSqlString(mmDef.GetYearEnd(aYear)) + "' " +
				"BusinessSupport.EndDate >= '" + Cntx.GetDateSqlString(mmDef.GetYearStart(aYear)) + "'";

			// The organisation condition is added only when the object carries an OrgaUnit. It
			// goes before the closing parenthesis so it joins the AND group.
			if (!baseRef.IsEmpty)
			{
				where += " BusinessSupport.YObject Contains " + baseRef.ToSqlString();
			}
			where += " )";
			aSql.Where = where;

			AlfaDataSet ds = Cntx.GetDataSet(aSql);

			ds.RenameColumn("OrgaUnit.Name", axisColumnName);
			// The process reference column is renamed AxisObject for the base class.
			ds.RenameColumn("BusinessSupport.XObject", "AxisObject");

			return ds;
		}

		public AlfaDataSet CreateProcessStructure()
		{
			Hashtable table = new Hashtable();
			AlfaSql aSql = new AlfaSql("BusinessProcess", "LevelID,Name,LevelIDNum,BelongsTo", "LevelIDNum");
			aSql.Where = "(AND  Model Contains " + modelRef.ToSqlString() + " LevelIDNum like '" + levelIDNum + "%' )";

			AlfaDataSet ds = Cntx.GetDataSet(aSql);

			// LevelID and Name are joined with a space into Name; for example, 1.2 and Billing
			// give "1.2 Billing".
			ds.JoinColumns("LevelID,Name", "Name", " ");

			for (int i = 0; i < ds.Count; i++)
			{
				// Hashtable.Add throws on a duplicate key, so each row reference must be unique.
				AlfaReference reference = ds[i].Reference;
				table.Add(reference, ds[i]);
			}

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow child = ds[i];
				AlfaReference belongsTo = ds.GetReference(i, "BelongsTo");
				// The Hashtable indexer returns null for a key it lacks, so a process whose
				// BelongsTo lies outside the loaded scope is not attached to any parent.
				AlfaDataSetRow parent = (AlfaDataSetRow)table[belongsTo];

				if (parent != null)
				{
					bool found = false;
					// Walks up from the parent; if the child is already among its ancestors,
					// linking it would form a loop, so the link is skipped.
					for (AlfaDataSetRow anc = parent;
						anc != null;
						anc = anc.Parent)
					{
						if (anc == child)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						parent.AddRow(child);
						parent.HasChildren = true;
					}
				}
			}

			// The helper columns are dropped once the rows are linked.
			ds.RemoveColumns("LevelIDNum,BelongsTo");

			ds.EnumerateLevels();

			// Removes every row not at level 0 from the flat row list, counting down so that a
			// removal does not shift rows not yet visited.
			for (int i = ds.Count - 1; i >= 0; i--)
			{
				if (ds[i].Level != 0)
				{
					ds.Rows.RemoveAt(i);
				}
			}
			return ds;
		}
	}
}
