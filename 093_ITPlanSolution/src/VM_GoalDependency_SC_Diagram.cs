/*
 * Draws a cause-and-effect diagram for a scorecard's goals. The scorecard's perspectives are
 * loaded as a tree of perspectives and their goals. Each perspective with goals becomes a header
 * row of small goal boxes coloured by current public evaluation. GoalCauseEffectRelation rows
 * between drawn goals become coloured, styled connections, and the hashtable h maps goal
 * references to boxes so the arrow pass can find both ends.
 */
using System;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;
using ZendeLin;
using ITPlanSolution;
using System.Collections;
using System.Drawing;
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VM_GoalDependency_SC_Diagram : AlfaExecutable
	{
		private AlfaDiagram aDiagram;
		string linkItemSource = "VM_Items:Relation";
		AlfaRefArray goalsRefs = new AlfaRefArray();
		AlfaDPoint bodyStartPoint = new AlfaDPoint(0, 0);
		int iYear = int.MinValue; // of interest (actual 2.3 or plan)

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject)
		{
			try
			{
				// With no row for the base object, no diagram is created or assigned.
				AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference, "Year,Perspectives", "");
				if (ds.Count == 0)
					return;

				aDiagram = anObject.CreateDiagram();
				bodyStartPoint = new AlfaDPoint(5, 5);

				// The evaluation date is the context's FilterBegin with its time part dropped.
				DateTime today = Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
				iYear = ds.GetInt(0, "Year");

				int maxNumberOfChildren = 0;
				AlfaDataTree subTree = GetScorecardGoals(anObject.BaseReference, ds.GetRefArray(0, "Perspectives"));

				// The loop walks backwards so RemoveAt does not shift roots still to be visited.
				// Perspectives without goals are dropped, and the widest remaining one sets
				// maxNumberOfChildren.
				for (int i = subTree.Roots.Count - 1; i >= 0; i--)
				{
					int childCount = subTree.Roots[i].Nodes.Count;
					if (childCount > 0)
						maxNumberOfChildren = Math.Max(maxNumberOfChildren, childCount);
					else
						subTree.Roots.RemoveAt(i);
				}

				goalsRefs = subTree.GetAllNodesIfClassEqual("Goal").GetReferences();

				//We take the arrows first because they are first in scorecard
				AlfaSql sql = new AlfaSql("GoalCauseEffectRelation", "XGoal,YGoal,Type,Strength", "");
				// A relation is selected when either end is among the goal references. The arrow
				// pass below still draws only those with a box at both ends.
				sql.Where = "(OR XGoal ContainsOR '" + goalsRefs.ToCommaString() + "' YGoal ContainsOR '" + goalsRefs.ToCommaString() + "')";
				AlfaDataSet arrowList = Cntx.ExecuteQuery(sql);
				AlfaDataSet goalEValList =
					ValueManager30.GetGoalsPublicEvaluations(Cntx, goalsRefs, "Goal,CurrentLight", "", today);


				Hashtable h = new Hashtable();

				// Set header texbox width as maximum number of children
				AlfaDSize headerSize = new AlfaDSize(maxNumberOfChildren * (150), 30);
				// The header is 150 wide per goal of the widest perspective, and boxes are 50 by
				// 10 with a 10 gap. For example, 3 goals give a 450-wide header with boxes at x
				// 15, 75 and 135 in the first row, 10 in and down from the header corner.
				AlfaDSize dAkssnSize = new AlfaDSize(50, 10);

				AlfaDPoint currentPos = new AlfaDPoint(bodyStartPoint.X, bodyStartPoint.Y);
				AlfaDPoint dAkssnPos = new AlfaDPoint(bodyStartPoint.X, bodyStartPoint.Y);
				AlfaDiagramRectObj aRect = null;
				for (int i = 0; i < subTree.Roots.Count; i++)
				{
					AlfaDataTreeNode root = subTree.Roots[i];

					AlfaDiagramTextBox textBox = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
					textBox.Text = root.GetString("Name");
					textBox.SetPosition(new AlfaDRect(currentPos, headerSize), false);
					textBox.TextAttr.Name = "Tahoma";
					textBox.TextAttr.Size = 9;
					dAkssnPos = new AlfaDPoint(currentPos.X + 10, currentPos.Y + 10);
					for (int j = 0; j < root.Nodes.Count; j++)
					{
						AlfaDataTreeNode node = root.Nodes[j];
						if (goalsRefs.Contains(node.Reference))
						{
							aRect = (AlfaDiagramRectObj)aDiagram.CreateObject("Rectangle");
							aRect.Text = node.GetString("Name");
							aRect.TextAttr.Size = 7;
							aRect.TextAttr.Name = "Tahoma";
							aRect.ToolTip = node.GetString("Name");
							aRect.SetPosition(new AlfaDRect(dAkssnPos, dAkssnSize), false);
							Color approximationBackColor = Color.LightGray;
							// Without an evaluation row the box stays light gray. Otherwise its
							// colour comes from the second requested column, CurrentLight.
							AlfaDataSetRow drr = goalEValList.FindRowByValue("Goal", node.Reference);
							if (drr != null)
							approximationBackColor = ValueManager30.GetColor(drr.GetString(1, true));

							aRect.BackColor = approximationBackColor;

							// A goal under two perspectives is drawn in each; arrows
							// attach to the box drawn last.
							h[node.Reference] = aRect;

							dAkssnPos = new AlfaDPoint(dAkssnPos.X + dAkssnSize.Width + 10, dAkssnPos.Y);
						}
					}
					// Each header row moves down by its 30 height plus a 10 gap, so rows start at
					// y 5, 45, 85 and so on.
					currentPos = new AlfaDPoint(bodyStartPoint.X, currentPos.Y + headerSize.Height + 10);
				}

				for (int k = 0; k < arrowList.Count; k++)
				{
					AlfaDiagramRectObj start;
					AlfaDiagramRectObj end;
					AlfaReference YGoalId = arrowList.GetReference(k, "YGoal");
					// Arrows run from the YGoal box to the XGoal box. Support is green and any
					// other type pink. Strong is solid, Medium dashed and any other strength
					// dotted.
					start = (AlfaDiagramRectObj)h[YGoalId];
					if (start != null)
					{
						AlfaReference XGoalId = arrowList.GetReference(k, "XGoal");
						end = (AlfaDiagramRectObj)h[XGoalId];
						if (end != null)
						{
							string type = arrowList.GetString(k, "Type");
							string strength = arrowList.GetString(k, "Strength");
							AlfaDiagramUserLink link = aDiagram.CreateConnection(start, end, linkItemSource, false);
							if (type == "Support")
								link.PenAttr.Color = Color.LightGreen;
							else link.PenAttr.Color = Color.LightPink;
							if (strength == "Strong")
								link.PenAttr.Style = System.Drawing.Drawing2D.DashStyle.Solid;
							else if (strength == "Medium")
							{
								link.PenAttr.Style = System.Drawing.Drawing2D.DashStyle.Dash;
							}
							else link.PenAttr.Style = System.Drawing.Drawing2D.DashStyle.Dot;
						}

					}
				}
				// The diagram height is 40 per remaining perspective, matching the row step, and
				// its width is the header width.
				int height = (int)(headerSize.Height * subTree.Roots.Count + 10 * subTree.Roots.Count);
				Size s = new Size((int)headerSize.Width, height);
				aDiagram.FormatSize = s;
				anObject.Diagram = aDiagram;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Retrieves the scorecard's goals and measures in an AlfaDataTree structure
		/// </summary>
		/// <param name="scRef">Scorecard reference</param>
		public AlfaDataTree GetScorecardGoals(AlfaReference scRef, AlfaRefArray persps)
		{
			AlfaDataTree subTree = new AlfaDataTree();
			subTree.ModelSource = Cntx.ModelSource;
			subTree.AddClassEntry("Perspective", "Goals", "Name");
			subTree.AddClassEntry("Goal", "", "Name,ID");

			Cntx.GetDataTree(persps, subTree);

			return subTree;
		}
	}
}
