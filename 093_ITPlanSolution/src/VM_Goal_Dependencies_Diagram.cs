/*
 * Draws a cause-and-effect matrix for a scorecard: goals grouped under their perspectives run
 * along the top and down the left side, and every pair of goals gets a square cell coloured by the
 * relation between them. OnGetData lays out the headers with the recursive CreateXNode and
 * CreateYNode, then builds the grid through CreateCellNode. Cells without a stored relation carry
 * a negative placeholder instance id that encodes their grid position, and OnBeforeEdit decodes it
 * against goalsRefs to create the relation. GetCellsAsRowData returns the same grid as table rows
 * and also refreshes goalsRefs.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Diagnostics;
using System.Drawing;

namespace ITPlanSolution
{
	/// <summary>
	/// Zusammenfassende Beschreibung für VM_Goal_Dependencies_Diagram.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class VM_Goal_Dependencies_Diagram: AlfaExecutable
	{
		/// <summary>
		/// Shared target of the node-creating helpers; OnGetData creates it before any of them run.
		/// </summary>
		private AlfaDiagram aDiagram;

		/// <summary>
		/// xItemHeight is the thickness of one header band; xItemWidth is the side of a grid cell
		/// and the minimum length of a header.
		/// </summary>
		private double xItemHeight = 10;
		private double xItemWidth = 30;

		private string headerItemSource = "VM_Items:Name";
		private string cellItemSource = "VM_Items:Cell";
		private string rootItemSource = "VM_Items:Scorecard";

		/// <summary>
		/// Goal references in grid order, set by OnGetData or GetCellsAsRowData; OnBeforeEdit
		/// decodes placeholder ids against it, so it must still match the grid the user clicked.
		/// </summary>
		private AlfaRefArray goalsRefs = new AlfaRefArray();
		private AlfaDPoint bodyStartPoint = new AlfaDPoint(0,0);
		private int cellClassID = -1;
		
		public VM_Goal_Dependencies_Diagram()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject)
		{
			try
			{
				aDiagram = anObject.CreateDiagram();

				AlfaDataTree xnodes = GetMatrixHeaders(anObject.BaseReference);
				Size dSize = new Size(100,100);
				// Two header bands, perspective and goal, give a 20 by 20 corner that holds the
				// root item with the scorecard's name and marks where the grid starts.
				int xItemCount = 2;
				double startX = xItemHeight*xItemCount;
				double startY = xItemHeight*xItemCount;
				bodyStartPoint = new AlfaDPoint(startX, startY);
				AlfaDRect aRect = new AlfaDRect(new AlfaDPoint(0,0), bodyStartPoint);
				AlfaDiagramUserItem rootItem = aDiagram.CreateNode(anObject.BaseReference, rootItemSource, aRect);
				rootItem.SetText("Name", Cntx.GetStrValue(anObject.BaseReference, "Name"));
				rootItem.Text = Cntx.GetStrValue(anObject.BaseReference, "Name");

				AlfaDPoint leftTop = new AlfaDPoint(bodyStartPoint.X, 0);
				
				AlfaDataTreeNodeArray roots = xnodes.Roots;
				for (int i = 0; i < roots.Count; i++)
				{
					// Perspectives without goals get no header.
					if (roots[i].Nodes.Count != 0)
					{
						double aX = CreateXNode(roots[i], 0, leftTop);
						leftTop.X = aX;
					}
				}
				dSize.Width = (int)leftTop.X;

				leftTop = new AlfaDPoint(0, bodyStartPoint.Y);
				for (int i = 0; i < roots.Count; i++)
				{
					if (roots[i].Nodes.Count != 0)
					{
						double aY = CreateYNode(roots[i], 0, leftTop);
						leftTop.Y = aY;
					}
				}
				dSize.Height = (int)leftTop.Y;
				aDiagram.FormatSize = dSize;

				cellClassID = Cntx.GetClassId("GoalCauseEffectRelation");
				AlfaDataTreeNodeArray goals = GetCellNodes(anObject.BaseReference);
				goalsRefs = goals.GetReferences();
				for(int x = 0; x < goals.Count; x++)
				{
					for(int y = 0; y < goals.Count; y++)
					{
						int xx = y;
						int yy = x;
						// Cell for column x and row y sits at (20 + 30x, 20 + 30y); for example x
						// = 1, y = 2 lands at (50, 80).
						leftTop = new AlfaDPoint(bodyStartPoint.X + yy*xItemWidth, bodyStartPoint.Y + xx*xItemWidth);
						aRect = new AlfaDRect(leftTop.X, leftTop.Y, xItemWidth, xItemWidth);
					  CreateCellNode(x, y, goals, aRect);
					}
				}

				anObject.Diagram = aDiagram;
			}
			catch(Exception e) 
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Places one column header and, one band lower, its children from left to right, returning
		/// the x at which the next sibling starts. A header spans its children together but is
		/// never narrower than xItemWidth, so a perspective with three goals spans 90 and each goal
		/// spans 30 above its own grid column.
		/// </summary>
		private double CreateXNode(AlfaDataTreeNode aNode, int aLevel, AlfaDPoint leftTop)
		{
			AlfaDPoint topLeft = leftTop;
			topLeft.Y += xItemHeight;
			double width = xItemWidth;
			if (aNode.Nodes.Count > 0)
			{
				for(int i = 0; i < aNode.Nodes.Count; i++)
				{	
					double aX = CreateXNode(aNode.Nodes[i], aLevel+1, topLeft);
					topLeft.X = aX;
				}
				width = Math.Max(width, topLeft.X - leftTop.X);
			}

			AlfaDRect aRect = new AlfaDRect(leftTop.X, leftTop.Y, width, xItemHeight);
			AlfaDiagramUserItem aDiagramNode = aDiagram.CreateNode(aNode.Reference, headerItemSource, aRect);
			string text = aNode.GetImage(" ");
			aDiagramNode.SetText("Name", text);
			aDiagramNode.ToolTip = text;
			return leftTop.X+width;
		}

		/// <summary>
		/// Mirror of CreateXNode for the row headers: children sit one band to the right and stack
		/// downward, width here is the vertical extent, the return value is the y for the next
		/// sibling, and the name text runs bottom to top.
		/// </summary>
		private double CreateYNode(AlfaDataTreeNode aNode, int aLevel, AlfaDPoint leftTop)
		{
			AlfaDPoint topLeft = leftTop;
			double width = xItemWidth;
			double height = xItemHeight;

			topLeft.X += height;
			if (aNode.Nodes.Count > 0)
			{
				for(int i = 0; i < aNode.Nodes.Count; i++)
				{					
					double aY = CreateYNode(aNode.Nodes[i], aLevel+1, topLeft);
					topLeft.Y = aY;
				}
				width = Math.Max(width, topLeft.Y - leftTop.Y);
			}

			AlfaDRect aRect = new AlfaDRect(leftTop.X, leftTop.Y, height, width);
			AlfaDiagramUserItem aDiagramNode = aDiagram.CreateNode(aNode.Reference, headerItemSource, aRect);
			string text = aNode.GetImage(" ");
			aDiagramNode.SetText("Name", text);
			aDiagramNode.ToolTip = text;
			AlfaDiagramNodeShape shape = (AlfaDiagramNodeShape)aDiagramNode.GetItem("Name");
			if (shape != null)
			{
				shape.TextAttr.Orientation = TextOrientation.BottomToTop;
			}
			return leftTop.Y+width;
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Only placeholder cells (instance id zero or below) become new relations; a cell
				// that already holds a relation keeps its reference and is edited directly.
				if ((Cntx.GetClassName(anInfo.Reference) == "GoalCauseEffectRelation") &&(anInfo.Reference.InstanceId <= 0))
				{
						int aInstanceID = -anInfo.Reference.InstanceId;
						// The placeholder id is y*N + x for N goals, so the quotient is the row
						// and the remainder the column: with N = 4, cell x = 1, y = 2 has id -9,
						// giving 9 / 4 = 2 and 9 % 4 = 1, so XGoal becomes goalsRefs[1] and YGoal
						// goalsRefs[2], the pair CreateCellNode queried. An empty goalsRefs makes
						// the division throw, which ends up in ErrorState.
						int x = aInstanceID / goalsRefs.Count;
						int y = aInstanceID % goalsRefs.Count;
						AlfaInstance aNewRelInst = Cntx.CreateInstance("GoalCauseEffectRelation");
						anInfo.Reference = aNewRelInst.Reference;
						Cntx.AddRelation(anInfo.Reference, "XGoal", goalsRefs[y]);
						Cntx.AddRelation(anInfo.Reference, "YGoal", goalsRefs[x]);
				}
			}
			catch(Exception e) 
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// erstellt eine Datenstruktur, in der die Perspektiven und 
		/// die Ziele geschachtelt enthalten sind und liefert die
		/// AlfaDataTree-Struktur zurück.
		/// </summary>
		/// <param name="scRef">Referenz auf die Scorecard</param>
		/// <returns>die gefüllte AlfaDataTree-Struktur</returns>
		public AlfaDataTree GetMatrixHeaders(AlfaReference scRef)
		{
			AlfaDataTree result = new AlfaDataTree();
			result.ModelSource = Cntx.ModelSource;
			Debug.WriteLine(result.ModelSource);
			result.AddClassEntry("Perspective", "Goals", "Name");
			result.AddClassEntry("Goal", "", "Name");		

			AlfaRefArray rootRefs = Cntx.GetRefArrayValue(scRef, "Perspectives");
			Cntx.GetDataTree(rootRefs, result);

			return result;
		}

		private void CreateCellNode(int x, int y, AlfaDataTreeNodeArray goals, AlfaDRect itemRect)
		{
			AlfaDataTreeNode xNode = goals[x];
			AlfaDataTreeNode yNode = goals[y];
			AlfaReference xRef = xNode.Reference;
			AlfaReference yRef = yNode.Reference;
			AlfaReference instRef = null;

			// Equal references, on the diagonal or for a goal listed twice, give an empty
			// reference and a grey cell that cannot hold a relation.
			if (!xRef.Equals(yRef))
			{
				instRef = new AlfaReference(cellClassID, -(y*goals.Count + x));
			}
			else
			{
				instRef = AlfaReference.Empty;
			}
			
			string displayText = "";
			Color aColor = Color.LightGray;
			if (!instRef.IsEmpty)
			{
				AlfaSql cSql = new AlfaSql("GoalCauseEffectRelation", "Type,Strength");
				// The column goal is matched as XGoal and the row goal as YGoal, which is why the
				// tooltip names the row goal as cause and the column goal as affected.
				cSql.Where = "(AND XGoal CONTAINS '" + xRef + "' YGoal CONTAINS '" + yRef + "')"; 
				AlfaDataSet cellData = Cntx.ExecuteQuery(cSql);
				if (cellData.Count > 0)
				{
					// A found relation replaces the placeholder, so editing the cell opens the
					// stored relation; only the first match is used.
					instRef = cellData[0].Reference;
					string type     = cellData.GetString(0, "Type");
					string strength = cellData.GetString(0, "Strength");
					displayText = type + "\r\n" + strength;

					// Any type other than Inhibit is shown green; a cell with no stored relation
					// is white.
					if (type == "Inhibit") 
					{
						aColor = Color.Red;
					}
					else
					{
						aColor = Color.Green;
					}
				} 
				else
				{
					aColor = Color.White;
				}

			}

			AlfaDiagramUserItem itemNode = aDiagram.CreateNode(instRef, cellItemSource, itemRect);
			itemNode.SetText("Background", displayText);

			itemNode.ToolTip = "Cause: " + yNode.GetString("Name") + "\r\nAffected: " + xNode.GetString("Name");

			AlfaDiagramNodeShape aShape = (AlfaDiagramNodeShape)itemNode.GetItem("Background");
            if (aShape != null)
			{
				aShape.BackColor = aColor;
			}
		}

		/// <summary>
		/// Same tree as GetMatrixHeaders, flattened to its Goal nodes; the grid positions and
		/// goalsRefs are both indexed by this array.
		/// </summary>
		private AlfaDataTreeNodeArray GetCellNodes(AlfaReference scRef)
		{
			AlfaDataTree xnodes = new AlfaDataTree();
			xnodes.ModelSource = Cntx.ModelSource;
			xnodes.AddClassEntry("Perspective", "Goals", "Name");
			xnodes.AddClassEntry("Goal", "", "Name");		

			AlfaRefArray rootRefs = Cntx.GetRefArrayValue(scRef, "Perspectives");
			Cntx.GetDataTree(rootRefs, xnodes);

			return xnodes.GetAllNodesIfClassEqual("Goal");
		}

		/// <summary>
		/// Returns the grid as one row per cell, with columns as the outer loop, holding X, Y,
		/// display text in Name, Type, Strength, ToolTip and a colour name in Background; each row
		/// starts with the placeholder reference the diagram uses.
		/// </summary>
		public AlfaDataSet GetCellsAsRowData(AlfaReference scRef)
		{
			AlfaDataTreeNodeArray goals = GetCellNodes(scRef);
			goalsRefs = goals.GetReferences();
			AlfaDataSet result = Cntx.CreateDataSet("", "");
			result.AddColumn("Name", AlfaValueType.String, false);
			result.AddColumn("X", AlfaValueType.Integer, false);
			result.AddColumn("Y", AlfaValueType.Integer, false);
			result.AddColumn("Type", AlfaValueType.String, false);
			result.AddColumn("Strength", AlfaValueType.String, false);
			result.AddColumn("ToolTip", AlfaValueType.String, false);
			result.AddColumn("Background", AlfaValueType.String, false);
			int cellClassId = Cntx.GetClassId("GoalCauseEffectRelation");

			for(int x = 0; x < goals.Count; x++)
			{
				AlfaReference xRef = goals[x].Reference;
				for(int y = 0; y < goals.Count; y++)
				{
					AlfaReference yRef = goals[y].Reference;
					AlfaReference instRef = new AlfaReference(cellClassId, -(y*goals.Count + x));
					AlfaDataSetRow resultRow = result.AddEmptyRow(instRef);
					resultRow.Values[1].Set(x);
					resultRow.Values[2].Set(y);

					AddGoalCauseEffectRelation(xRef, yRef, resultRow);				
					
					AlfaDataTreeNode xNode = goals[x];
					AlfaDataTreeNode yNode = goals[y];
					string toolTip = "Cause: " + yNode.GetString("Name") + "\r\nAffected: " + xNode.GetString("Name");
					resultRow.Values[5].Set(toolTip);
				}
			}
			
			return result;
		}

		/// <summary>
		/// Row variant of CreateCellNode's lookup: same query and colour rules, but it writes
		/// colour names into column 6 and replaces the row reference with the relation or with
		/// Empty.
		/// </summary>
		private void AddGoalCauseEffectRelation(AlfaReference xGoal, AlfaReference yGoal, AlfaDataSetRow aRow)
		{
			if (xGoal.Equals(yGoal))
			{
				aRow.Reference = AlfaReference.Empty;
				aRow.Values[6].Set("LightGray");
			}
			else
			{
				AlfaSql cSql = new AlfaSql("GoalCauseEffectRelation", "Type,Strength");
				cSql.Where = "(AND XGoal CONTAINS '" + xGoal + "' YGoal CONTAINS '" + yGoal + "')"; 
				AlfaDataSet cellData = Cntx.ExecuteQuery(cSql);
				if (cellData.Count > 0)
				{
					aRow.Reference = cellData[0].Reference;
					string type     = cellData.GetString(0, "Type");
					string strength = cellData.GetString(0, "Strength");
					aRow.Values[0].Set(type + "\r\n" + strength);
				    aRow.Values[3].Set(type);
				    aRow.Values[4].Set(strength);

					if (type == "Inhibit") 
					{
						aRow.Values[6].Set("Red");
					}
					else
					{
						aRow.Values[6].Set("Green");
					}

				} 
				else
				{
					aRow.Values[6].Set("White");
				}

			}
		}
    

	}
}
