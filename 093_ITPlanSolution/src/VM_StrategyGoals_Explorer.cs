using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution;

/// <summary>
/// VM Doc: VM_StrategyGoals_Explorer
/// Explorer on the Strategy object to manage the related goals
/// This ViewModel can handle 3 types of object:
/// - orgaunit (tree structure OrgaUnit-Goals)
/// - strategy (tree structure OrgaUnit-Strategy-Goals)
/// - scorecard (tree structure OrgaUnit-Scorecard)
///	In the PRESENTATIONPARAMETERS should be define the class name OrgaUnit, Strategy
/// or Scorecard to generate the corresponding dataset.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class VM_StrategyGoals_Explorer : AlfaExecutable
{
	/// <summary>
	/// Both fields are per-instance state. objectClass is set only when the root node expands, so
	/// deeper levels depend on the same instance having expanded the root first.
	/// </summary>
	private int iYear = Int32.MinValue;
	private string objectClass = "";

	public VM_StrategyGoals_Explorer() // constructor
	{
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetExplorerNodes")]
	public void GetExplorerNodes(AlfaExplorer anExplorer, IAlfaExplNode aNode)
	{
		try
		{
			// The year comes from the presentation context on every expansion, so all levels
			// reflect the current period.
			iYear = Cntx.GetIntValue(anExplorer.PresentationObject.ContextReference, "Year");

			if (iYear == Int32.MinValue)
			{
				throw new AlfaSolutionException(SolTr.Translate("The time period has not been defined."));
			}

			AlfaDataSet ds = null;
			AlfaSql sql = null;
			AlfaRefArray refs = null;

			if (aNode.Level == 0) // ROOT NODE
			{
				// The Parameters string selects the mode: "OrgaUnit", "Strategy" or "Scorecard".
				// Any other value leaves the root text unchanged, and deeper levels then show only
				// units, strategy children and goal children.
				objectClass = anExplorer.PresentationObject.Parameters;

				switch (objectClass)
				{
					case "OrgaUnit":
						aNode.Text = SolTr.Translate("Organizational Goals Management");
						break;
					case "Strategy":
						aNode.Text = SolTr.Translate("Strategic Goal Management");
						break;
					case "Scorecard":
						aNode.Text = SolTr.Translate("Scorecard Definition");
						break;
				}

				// The root nodes are the OrgaUnits that do not have a BelongsTo relationship
				sql = new AlfaSql("OrgaUnit", "ID,Name", "Name");
				// Top-level units are those with no parent, so every unit is reached by walking
				// the ConsistsOf relation downward.
				sql.Where = "BelongsTo IS NULL";
				ds = Cntx.ExecuteQuery(sql);
				CreateOrgaUnitNodes(Cntx, ds, aNode);
			} // End level = 0
			else
			{
				string sClass = Cntx.GetClassName(aNode.Reference.ClassId);
				AlfaDataSet structDS;

				switch (sClass)
				{
					case "OrgaUnit": // ORGAUNIT
						// load substructure
						structDS = Cntx.GetDataSet(aNode.Reference, "ConsistsOf,VirtualOrgas", "");
						// Taken from the first row of structDS. The VirtualOrgaUnit branch loads
						// its own refs.
						refs = structDS.GetRefArray(0, "ConsistsOf");

						// Create child nodes with Organizational Units and Goals ordered by SortOrder
						if (objectClass == "OrgaUnit") // Explore the OrgaUnits according to its org relationship and display the org goals
						{
							// Org units
							ds = Cntx.GetDataSet(refs, "ID,Name", "Name");
							CreateOrgaUnitNodes(Cntx, ds, aNode);

							// Virtual orgaunits
							ds = Cntx.GetDataSet(structDS.GetRefArray(0, "VirtualOrgas"), "Name,ID", "Name");
							CreateVirtualOrgaNodes(Cntx, ds, aNode);

							// Goals
							ds = ValueManager30.CreateOrgaUnitGoalsDataSet(Cntx, aNode.Reference, iYear, "SortOrder,ID,Name", "SortOrder,Name");
							CreateGoalNodes(ds, aNode);
						}
						else if (objectClass == "Strategy") // Explore the OrgaUnits according to its strat relationship and display the strat goals
						{
							ds = Cntx.GetDataSet(refs, "ID,Name", "Name");
							CreateOrgaUnitNodes(Cntx, ds, aNode);

							// Virtual orgaunits
							ds = Cntx.GetDataSet(structDS.GetRefArray(0, "VirtualOrgas"), "Name,ID", "Name");
							CreateVirtualOrgaNodes(Cntx, ds, aNode);

							// Strategies
							ds = ValueManager30.CreateOrgaUnitStrategiesDataSet(Cntx, aNode.Reference, iYear, "ID,Name", "Name");
							CreateStrategyNodes(ds, aNode);
						}
						else if (objectClass == "Scorecard")
						{
							// A unit has at most one scorecard per year here. When that scorecard
							// exists it is listed before the child units.
							AlfaReference ref1 = ValueManager30.GetScorecard(Cntx, aNode.Reference, iYear);
							if (!ref1.IsEmpty)
							{
								ds = Cntx.GetDataSet(ref1, "ID,Name", "Name");
								CreateScorecardNode(ds, aNode);
							}

							// Org units
							ds = Cntx.GetDataSet(refs, "ID,Name", "Name");
							CreateOrgaUnitNodes(Cntx, ds, aNode);

							// Virtual orgaunits
							ds = Cntx.GetDataSet(structDS.GetRefArray(0, "VirtualOrgas"), "Name,ID", "Name");
							CreateVirtualOrgaNodes(Cntx, ds, aNode);
						}

						break;
					case "VirtualOrgaUnit":
						if (objectClass == "OrgaUnit") // Explore the Virtual OrgaUnits according to its org relationship and display the org goals
						{
							// Goals
							ds = ValueManager30.CreateOrgaUnitGoalsDataSet(Cntx, aNode.Reference, iYear, "SortOrder,ID,Name", "SortOrder,Name");
							CreateGoalNodes(ds, aNode);
						}
						else if (objectClass == "Strategy") // Explore the Virtual OrgaUnits according to its strat relationship and display the strat goals
						{
							// Strategies
							ds = ValueManager30.CreateOrgaUnitStrategiesDataSet(Cntx, aNode.Reference, iYear, "ID,Name", "Name");
							CreateStrategyNodes(ds, aNode);
						}
						else if (objectClass == "Scorecard")
						{
							AlfaReference ref1 = ValueManager30.GetScorecard(Cntx, aNode.Reference, iYear);
							if (!ref1.IsEmpty)
							{
								ds = Cntx.GetDataSet(ref1, "ID,Name", "Name");
								CreateScorecardNode(ds, aNode);
							}

							refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
							ds = Cntx.GetDataSet(refs, "ID,Name", "Name");
							CreateOrgaUnitNodes(Cntx, ds, aNode);
						}

						break;
					case "Strategy":
						// This query object is never executed in this branch.
						sql = new AlfaSql("Strategy", "", "");
						refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
						// Substrategies are queried only when present, and are listed before the
						// strategy's own goals for the year.
						if (refs.Count > 0)
						{
							ds = Cntx.GetDataSet(refs, "ID,Name", "Name");
							CreateStrategyNodes(ds, aNode);
						}

						ds = ValueManager30.CreateStrategyGoalsDataSet(Cntx, aNode.Reference, iYear, "SortOrder,ID,Name", "SortOrder,Name");
						CreateGoalNodes(ds, aNode);
						break;
					case "Goal":
						// Create child nodes ordered by SortOrder
						// Sub Goals
						refs = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");
						if (refs.Count > 0)
						{
							ds = Cntx.GetDataSet(refs, "SortOrder,ID,Name", "SortOrder,Name");
							if (ds != null)
							{
								CreateGoalNodes(ds, aNode);
							}
						}

						break;
				} // end switch
			} // end else
		}
		catch (Exception ex)
		{
			anExplorer.ErrorState.Set(ex, AppError.Error);
		}
	} // GetExplorerNodes

	public static void CreateOrgaUnitNodes(IAlfaContext aCntx, AlfaDataSet aDS, IAlfaExplNode aNode)
	{
		for (int j = 0; j < aDS.Count; j++)
		{
			AlfaReference reference = aDS[j].Reference;
			// Units the user has no rights to are skipped together with their whole subtree.
			// Strategies, goals and scorecards get no such check.
			if (aCntx.RightsManager.HasAccessRights(reference))
			{
				AlfaRefImage refImage = aDS.GetRefImage(j, "Name", " ");
				IAlfaExplNode orgUnitNode = aNode.CreateNode(refImage);
				// Marked expandable without loading children, so children are fetched only when
				// the user expands the node.
				orgUnitNode.CanHaveNodes = true;
				orgUnitNode.Picture = "OrgaUnit";
			}
		}
	}

	public static void CreateVirtualOrgaNodes(IAlfaContext aCntx, AlfaDataSet aDS, IAlfaExplNode aNode)
	{
		for (int j = 0; j < aDS.Count; j++)
		{
			AlfaReference reference = aDS[j].Reference;
			if (aCntx.RightsManager.HasAccessRights(reference))
			{
				AlfaRefImage refImage = aDS.GetRefImage(j, "Name", " ");
				IAlfaExplNode virtNode = aNode.CreateNode(refImage);
				virtNode.CanHaveNodes = true;
				virtNode.Picture = "virtual_organisation";
			}
		}
	}

	public static void CreateStrategyNodes(AlfaDataSet aDS, IAlfaExplNode aNode)
	{
		for (int j = 0; j < aDS.Count; j++)
		{
			AlfaRefImage refImage = aDS.GetRefImage(j, "Name", " ");
			IAlfaExplNode orgUnitNode = aNode.CreateNode(refImage);
			orgUnitNode.CanHaveNodes = true;
			orgUnitNode.Picture = "Strategy";
		}
	}

	public static void CreateGoalNodes(AlfaDataSet aDS, IAlfaExplNode aNode)
	{
		for (int j = 0; j < aDS.Count; j++)
		{
			AlfaRefImage refImage = aDS.GetRefImage(j, "Name", " ");
			IAlfaExplNode orgUnitNode = aNode.CreateNode(refImage);
			orgUnitNode.CanHaveNodes = true;
			orgUnitNode.Picture = "Goal";
		}
	}

	public void CreateScorecardNode(AlfaDataSet aDS, IAlfaExplNode aNode)
	{
		for (int j = 0; j < aDS.Count; j++)
		{
			AlfaRefImage refImage = aDS.GetRefImage(j, "Name", " ");
			IAlfaExplNode orgUnitNode = aNode.CreateNode(refImage);
			// Scorecards are leaves in this tree, and their perspectives are edited in the grid
			// view instead.
			orgUnitNode.CanHaveNodes = false;
			orgUnitNode.Picture = "Scorecard";
		}
	}
}
