/*
 * Builds a two-level grid for a scorecard in which each perspective row is followed by its goal
 * rows. Handlers attach a goal to the selected perspective, detach a goal by scanning upward for
 * the perspective row that owns it, and build a list of candidate goals for a selector. The iYear
 * field is read in OnGetData and reused by OnGetSelector's queries, so OnGetData must run first on
 * the same instance. Exceptions are caught and reported through the object's error state.
 */
using System;

using QuanoLix;

using ZendeLin;

using AlfaCore;

using MibeNor;
using PrideRen;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class VM_SC_Perspectives_DataSet : AlfaSolutionPresentationObject
{
	/// <summary>
	/// Int32.MinValue marks that no year has been read yet; it stays that way until OnGetData runs.
	/// </summary>
	private int iYear = Int32.MinValue;

	public VM_SC_Perspectives_DataSet()
	{
	}
	
	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public void OnGetData(AlfaPresentationDataSet anObject)
	{
		try
		{
			// Int32.MinValue here means the base object has no Year value, which the next check
			// rejects.
			iYear = Cntx.GetIntValue(anObject.BaseReference, "Year");
			if (iYear == Int32.MinValue)
			{
				throw new AlfaSolutionException(SolTr.Translate("The time period has not been defined."));
			}

			AlfaDataSet ds = Cntx.CreateDataSet("", "");
			ds.AddColumn("SortOrder", AlfaValueType.Integer, false);
			ds.AddColumn("ID", AlfaValueType.String, false);
			ds.AddColumn("Name", AlfaValueType.String, false);
			ds.AddColumn("Description", AlfaValueType.String, false);
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate("Sort Order"), 0, 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("ID"), 1, 10, true);
			ds.Info.CreateColInfo(SolTr.Translate("Name"), 2, 50, true);
			ds.Info.CreateColInfo(SolTr.Translate("Description"), 3, 100, true);

			// The row style is applied only to perspective rows, so they look like group headers
			// while goal rows keep the default style.
			AlfaDataSetRowInfo rowInfo = DSStyle.GetObjectGroupInfo(ds);
			AlfaDataTree tree = new AlfaDataTree();
			tree.ModelSource = Cntx.ModelSource;
			// Each Perspective node gets its Goals relation as children, while Goal names no
			// relation, so the tree is at most two levels deep.
			tree.AddClassEntry("Perspective", "Goals", "SortOrder,Name,Description");
			tree.AddClassEntry("Goal", "", "SortOrder,ID,Name,Description");

			AlfaRefArray scPerspectives = Cntx.GetRefArrayValue(anObject.BaseReference, "Perspectives");
			Cntx.GetDataTree(scPerspectives, tree);


			AlfaDataTreeNodeArray perspectives = tree.Roots;

			for (int i = 0; i < perspectives.Count; i++)
			{
				AlfaDataTreeNode perspective = perspectives[i];
				// Rows are appended as a perspective followed by its goals, and
				// GetPerspectiveReference relies on this order to find a goal's owner.
				AlfaDataSetRow row = ds.AddEmptyRow(perspective.Reference);
				row.RowInfo = rowInfo;
				row[0].Set(perspective.GetInt("SortOrder"));
				// Perspective rows show the literal text "Perspective" in the ID column instead of
				// an ID value.
				row[1].Set("Perspective");
				row[2].Set(perspective.GetString("Name"));
				row[3].Set(perspective.GetString("Description"));
				CreateGoalChildrenRows(ds, perspective.Nodes, perspective.Reference);
			}

			((PageableDataSetBasedPO) anObject).DataSet = ds;
		}
		catch (Exception ex)
		{
			anObject.ErrorState.SetError(ex.Message);
		}
	}

	/// <summary>
	/// Adds one row per goal node, in tree order, directly after the perspective row the caller has
	/// just added.
	/// </summary>
	static void CreateGoalChildrenRows(AlfaDataSet ds, AlfaDataTreeNodeArray aNodes, AlfaReference aParentRef)
	{
		for (int i = 0; i < aNodes.Count; i++)
		{
			AlfaDataTreeNode subgoal = aNodes[i];
			AlfaDataSetRow row = ds.AddEmptyRow(subgoal.Reference);
			row[0].Set(subgoal.GetInt("SortOrder"));
			row[1].Set(subgoal.GetString("ID"));
			row[2].Set(subgoal.GetString("Name"));
			row[3].Set(subgoal.GetString("Description"));
		}
	}

	[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
	public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
		try
		{
			// Only goal references are handled, and any other class is ignored without error.
			if (Cntx.GetClassName(anInfo.Reference.ClassId) == "Goal")
			{
				AlfaRefArray selection = anObject.GetSelection();
				if (selection.Count == 0)
				{
					throw new AlfaSolutionException(SolTr.Translate("You must select a perspective."));
				}
				if (selection.Count > 1)
				{
					throw new AlfaSolutionException(SolTr.Translate("You may select only one perspective."));
				}
				// Rejects a goal that is already in the collection returned for this base object,
				// before the new relation is added.
				if (ValueManager30.GetAllScorecardGoals(Cntx, anObject.BaseReference).Contains(anInfo.Reference))
				{
					throw new AlfaSolutionException(SolTr.Translate("The goal has already been attached to a scorecard."));
				}

				Cntx.AddRelation(selection[0], "Goals", anInfo.Reference);
			}
		}
		catch (Exception ex)
		{
			// Setting NextOperation to None stops the follow-up button action when the add fails.
			anInfo.NextOperation = ButtonOperation.None;
			anInfo.Message = ex.Message;
			anObject.ErrorState.SetError(ex.Message);
		}
	}

	[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
	public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
		try
		{
			if (Cntx.GetClassName(anInfo.Reference.ClassId) == "Goal")
			{
				AlfaReference oPerspective = GetPerspectiveReference(((PageableDataSetBasedPO) anObject).DataSet, anInfo.Row);
				if (!oPerspective.IsEmpty)
				{
					Cntx.RemoveRelation(oPerspective, "Goals", anInfo.Reference);
				}
			}
		}
		catch (Exception ex)
		{
			anObject.ErrorState.SetError(ex.Message);
		}
	}

	AlfaReference GetPerspectiveReference(AlfaDataSet ds, int iRow)
	{
		AlfaDataSetRowArray rows = ds.Rows;
		AlfaReference oPerspective = AlfaReference.Empty;

		// Walks back from the row above iRow. For rows [P1, G1, G2, P2, G3] and iRow 2, it checks
		// G1 and then P1, and returns P1. If no perspective row comes before iRow, it returns
		// Empty and the detach does nothing.
		for (int i = iRow - 1; i >= 0; i--)
		{
			if (Cntx.GetClassName(rows[i].Reference.ClassId) == "Perspective")
			{
				oPerspective = rows[i].Reference;
				break;
			}
		}

		return oPerspective;
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
	public void OnGetSelector(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
		try
		{
			AlfaReference orgaUnit = Cntx.GetRefValue(anObject.BaseReference, "OrgaUnit");

			if (orgaUnit.IsEmpty)
			{
				throw new AlfaSolutionException(SolTr.Translate("The organization is not defined."));
			}

			AlfaDataSet ds = Cntx.CreateDataSet("", "");
			ds.AddColumn("ID", AlfaValueType.String, false);
			ds.AddColumn("Name", AlfaValueType.String, true);
			ds.AddColumn("Parent", AlfaValueType.String, false);

			// Organizational goals
			AlfaSql sql = new AlfaSql("Goal", "ID,Name", "Name");
			// The filter uses iYear, so it depends on an earlier OnGetData call; if none has run,
			// the value is Int32.MinValue.
			sql.Where = "(AND OrgaUnit CONTAINS '" + orgaUnit + "' Year = '" + iYear + "') ";
			AlfaDataSet goals = Cntx.ExecuteQuery(sql);
			string sCaption = "OrgaUnit \"" + Cntx.GetStrValue(orgaUnit, "Name") + "\"";

			for (int r = 0; r < goals.Count; r++)
			{
				AlfaDataSetRow row = ds.AddEmptyRow(goals[r].Reference);
				row.Values[0].Set(goals.GetString(r, "ID"));
				row.Values[1].Set(goals.GetString(r, "Name"));
				row.Values[2].Set(sCaption);
			}

			// Strategic goals
			sql = new AlfaSql("Strategy", "Name", "Name");
			sql.Where = "(AND OrgaUnit CONTAINS '" + orgaUnit + "' Year = '" + iYear + "') ";
			AlfaDataSet strategies = Cntx.ExecuteQuery(sql);

			// Runs one extra goal query per strategy and puts that strategy's name in each row's
			// Parent column.
			for (int s = 0; s < strategies.Count; s++)
			{
				sCaption = "Strategy \"" + strategies.GetString(s, "Name") + "\"";
				sql = new AlfaSql("Goal", "ID,Name", "Name");
				sql.Where = "(AND Strategy CONTAINS '" + strategies[s].Reference + "' Year = '" + iYear + "') ";
				goals = Cntx.ExecuteQuery(sql);

				for (int g = 0; g < goals.Count; g++)
				{
					AlfaDataSetRow row = ds.AddEmptyRow(goals[g].Reference);
					row.Values[0].Set(goals.GetString(g, "ID"));
					row.Values[1].Set(goals.GetString(g, "Name"));
					row.Values[2].Set(sCaption);
				}
			}

			// The selection is checked only after all queries have run; with nothing selected, the
			// exception leaves the selector unconfigured.
			AlfaReference oPerspective = AlfaReference.Empty;
			AlfaRefArray refs = anObject.GetSelection();

			if (refs.Count > 0)
			{
				oPerspective = refs[0];
			}

			if (oPerspective.IsEmpty)
			{
				throw new AlfaSolutionException(SolTr.Translate("You may select only one perspective."));
			}

			// The selector shows the built dataset and allows only Goal entries to be picked.
			anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
			anInfo.SelectorInfo.SelectableClasses.Set("Goal");
			anInfo.SelectorInfo.DataSet = ds;
		}
		catch (Exception ex)
		{
			anObject.ErrorState.SetError(ex.Message);
		}
	}
}
