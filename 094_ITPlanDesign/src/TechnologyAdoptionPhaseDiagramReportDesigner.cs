/*
 * Runs a modal dialog that edits a technology adoption phase diagram report definition stored as
 * XML in the report's graphic control definition. On load the XML is parsed into _reportDef. A
 * tree of the report, its two shell queries, its points query and its curves is then built, and
 * selecting a node puts a matching descriptor in the property grid; on OK the definition is
 * written back as XML. A context menu adds and deletes curves and copies and pastes definitions as
 * clipboard XML. The nested CurveDesigner shares the report's curve list and edits its points on
 * the second tab; the tree handlers call its On... methods after each list change so its screen
 * copies stay aligned with the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;

using AlfaCore;
using PrideRen;
using BellaTra;
using System.Linq;
using ITPlanSolution;
using QuanoLix.Utilities;
using System.Drawing.Drawing2D;

namespace ITPlanDesign
{
	public partial class TechnologyAdoptionPhaseDiagramReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// Definition being edited; a pasted report replaces it entirely, so code that needs the
		/// current curves must read it at call time rather than keep an older reference.
		/// </summary>
		ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef _reportDef;
		/// <summary>
		/// Created only when a control definition exists on load; it holds the same CurveDefs list
		/// as _reportDef, so edits made on either side are seen by both.
		/// </summary>
		CurveDesigner _curveDesigner;

		public TechnologyAdoptionPhaseDiagramReportDesigner ()
		{
			InitializeComponent ();
			InitBase (propGrid, captionLabel);
		}

		public TechnologyAdoptionPhaseDiagramReportDesigner (AlfaModelSource aMS, AlfaReport aReport) : base (aMS, aReport)
		{
			InitializeComponent ();
			InitBase (propGrid, captionLabel);
			// Hint lines are translated once here; the text box is disabled and read-only, so it
			// only displays them.
			txtHintBox.Lines = new string[] {
				SolTr.Translate ("Drag control points of the curve to change the curve shape."),
				SolTr.Translate ("Drag start- end-point handles to change the curve termination slope.")
			};
		}

		/// <summary>
		/// Throws when the report has no view, since the definition is read from the view. Returns
		/// false only for Cancel; every other dialog result counts as accepted. The form is
		/// disposed only after ShowDialog returns, so OnClosing has already written the definition
		/// back.
		/// </summary>
		public static bool Start (Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			if (aReport.View == "")
			{
				throw new AlfaSolutionException (SolTr.Translate ("You must first create a view for the report."));
			}
			TechnologyAdoptionPhaseDiagramReportDesigner F = new TechnologyAdoptionPhaseDiagramReportDesigner (ms, aReport);
			DialogResult dr = F.ShowDialog (aParent);
			F.Dispose ();
			if (dr == DialogResult.Cancel)
			{
				return false;
			}
			return true;
		}

		private void OnLoad (object sender, EventArgs e)
		{
			// A fresh definition is filled from the view's stored XML; if the view has no graphic
			// control definition, the tree and curve designer stay empty and OK saves nothing.
			_reportDef = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef ();
			controlDef = TechnologyAdoptionPhaseDiagramReport_ViewHandler.GetGraphicControlDef (alfaReport.ViewDef);
			if (controlDef != null)
			{
				_reportDef.ReadXml (controlDef.XmlDef);
				// The definition's own CurveDefs list is passed, not a copy, so the designer
				// writes point edits straight into the definition.
				_curveDesigner = new CurveDesigner (_reportDef.Width, _reportDef.Height, _reportDef.CurveDefs, pnlCurveDesigner, cbxSelectCurve, btnAddPoint, btnRemovePoint);
				// A null selection leaves the report root selected after the rebuild.
				RescanTree (null);
			}
		}

		private void OnClosing (object sender, FormClosingEventArgs e)
		{
			// Only OK writes back; Cancel leaves controlDef.XmlDef untouched, so all edits made in
			// _reportDef are dropped.
			if (DialogResult == DialogResult.OK)
			{
				if (controlDef != null && _reportDef != null)
				{
					controlDef.XmlDef = XmlSerializableUtils.WriteXml (_reportDef);
				}
			}
		}

		public TreeNodeCollection Nodes
		{
			get
			{
				return treeView.Nodes;
			}
		}

		protected TreeNode SelectedNode
		{
			get
			{
				return treeView.SelectedNode;
			}
			set
			{
				treeView.SelectedNode = value;
			}
		}

		/// <summary>
		/// Paired with EndUpdate around every tree change so the tree repaints once.
		/// </summary>
		protected void BeginUpdate ()
		{
			treeView.BeginUpdate ();
		}

		protected void EndUpdate ()
		{
			treeView.EndUpdate ();
		}

		protected TreeNode GetNodeAt (Point aPoint)
		{
			return treeView.GetNodeAt (aPoint);
		}

		#region ObjectId handlers
		/// <summary>
		/// Each selection change builds a new descriptor for the node's Tag.
		/// </summary>
		private void OnAfterSelect (object sender, TreeViewEventArgs e)
		{
			SetPropertyGridObject (SelectedNode);
		}

		/// <summary>
		/// Rebuilds the whole tree from _reportDef. A node whose Tag is aSelObj by reference
		/// becomes selected; with no match, the root is selected. Exceptions are collected in
		/// errors instead of being shown, and finally forces the cursor back to the default
		/// whatever happened.
		/// </summary>
		public void RescanTree (object aSelObj)
		{
			try
			{
				errors.Clear ();
				Cursor oldCursor = Cursor;
				Cursor = Cursors.WaitCursor;
				BeginUpdate ();
				Nodes.Clear ();
				// The root is kept in a field so new curve nodes can be added under it later.
				reportRoot = Nodes.Add (alfaReport.Name);
				reportRoot.Tag = _reportDef;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				BuildReportNode (reportRoot, _reportDef, aSelObj);

				EndUpdate ();
				Cursor = oldCursor;
				reportRoot.Expand ();
				if (SelectedNode == null)
				{
					SelectedNode = reportRoot;
				}

				SelectedNode.EnsureVisible ();
			}
			catch (Exception exc)
			{
				errors.Add (exc.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets Tag, text and icon according to the object's type; an object of any other type
		/// leaves the node untouched. The image keys match names set on the image list.
		/// </summary>
		private void SetNodeProperties (TreeNode aNode, object aSemObj)
		{
			ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef rdo = aSemObj as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef;
			ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef cdo = aSemObj as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef;
			ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef pqdo = aSemObj as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef;
			ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef sqdo = aSemObj as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef;

			if (rdo != null)
			{
				aNode.Tag = rdo;
				aNode.Text = alfaReport.Name;
				aNode.ImageKey = aNode.SelectedImageKey = "Report";
			}
			else if (cdo != null)
			{
				aNode.Tag = cdo;
				string label = SolTr.Translate ("Curve");
				// An empty CurveID gives the bare label, "Curve" rather than "Curve: ".
				aNode.Text = cdo.CurveID.HasContent () ? label + ": " + cdo.CurveID : label;
				aNode.ImageKey = aNode.SelectedImageKey = "Curve";
			}
			else if (pqdo != null)
			{
				aNode.Tag = pqdo;
				aNode.Text = SolTr.Translate ("Points Query");
				aNode.ImageKey = aNode.SelectedImageKey = "PointsQuery";
			}
			else if (sqdo != null)
			{
				aNode.Tag = sqdo;
				// Both shell queries share one type, so the label is chosen by reference identity:
				// only the instance held in HShellQueryDef is called horizontal.
				aNode.Text = sqdo == _reportDef.HShellQueryDef ? SolTr.Translate ("Horizontal Shells Query") : SolTr.Translate ("Vertical Shells Query");
				aNode.ImageKey = aNode.SelectedImageKey = "ShellsQuery";
			}
		}

		/// <summary>
		/// Children are added in a fixed order: vertical shell query, horizontal shell query,
		/// points query, then each curve in list order. Curves are read from _reportDef rather than
		/// anObj, so callers must assign _reportDef first, as PasteInReport does.
		/// </summary>
		private void BuildReportNode (TreeNode aNode, ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear ();
			SetNodeProperties (aNode, anObj);
			CreateQueryNode (aNode, anObj.VShellQueryDef, aSelObj);
			CreateQueryNode (aNode, anObj.HShellQueryDef, aSelObj);
			CreateQueryNode (aNode, anObj.PointsQuery, aSelObj);
			foreach (ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef curve in _reportDef.CurveDefs)
			{
				CreateCurveNode (aNode, curve, aSelObj);
			}
		}

		private void CreateCurveNode (TreeNode aParentNode, ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef anObj, object aSelObj)
		{
			// The text passed here is replaced by SetNodeProperties; the reference comparison with
			// aSelObj decides selection.
			TreeNode child = aParentNode.Nodes.Add(anObj.CurveID);
			if (anObj == aSelObj)
			{
				SelectedNode = child;
			}
			child.Nodes.Clear();
			SetNodeProperties (child, anObj);
		}

		/// <summary>
		/// Used for the shell and points queries and works like CreateCurveNode.
		/// </summary>
		private void CreateQueryNode (TreeNode aParentNode, IReportQuery anObj, object aSelObj)
		{
			TreeNode child = aParentNode.Nodes.Add(anObj.Name);
			if (anObj == aSelObj)
			{
				SelectedNode = child;
			}

			child.Nodes.Clear();
			SetNodeProperties (child, anObj);
		}

		/// <summary>
		/// The caption is cleared first, so a null node leaves it empty. A new descriptor is built
		/// on every call and OnNodeChanged is subscribed to it; tags of any other type leave the
		/// grid empty.
		/// </summary>
		private void SetPropertyGridObject (TreeNode aNode)
		{
			captionLabel.Text = "";
			if (propGrid == null)
			{
				return;
			}

			if (aNode == null)
			{
				return;
			}

			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;
			AlfaObjDescriptor descriptor = null;
			object tag = aNode.Tag;
			if (tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef rdo)
			{
				descriptor = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDescriptor (propGrid, rdo);
			}
			else if (tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef sqdo)
			{
				// The ID field is shown only for the vertical shell query.
				descriptor = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor (propGrid, sqdo) { IDVisible = sqdo == _reportDef.VShellQueryDef };
			}
			else if (tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef pqdo)
			{
				descriptor = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor (propGrid, pqdo);
			}
			else if (tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef cdo)
			{
				descriptor = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportCurveDescriptor (propGrid, cdo);
			}

			if (descriptor != null)
			{
				propGrid.SelectedObject = descriptor;
				descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
			}
		}

		/// <summary>
		/// Acts only while a curve node is selected. A CurveID change relabels the tree node and,
		/// through OnChangeCurve, the curve selector entry; the grid is refreshed after any curve
		/// property change.
		/// </summary>
		public void OnNodeChanged (object sender, AlfaDEventArgs e)
		{
			TreeNode tn = SelectedNode;
			if (tn == null)
			{
				return;
			}
			var curveDef = SelectedNode.Tag as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef;
			if (curveDef == null)
			{
				return;
			}
			if (e.Property.Name == "CurveID")
			{
				BeginUpdate ();
				SetNodeProperties (SelectedNode, tn.Tag);
				EndUpdate ();
				_curveDesigner.OnChangeCurve (curveDef);
			}
			propGrid.Refresh ();
		}
		#endregion

		/// <summary>
		/// A right click first selects the node under the cursor, so menu handlers and enablers act
		/// on SelectedNode. Add New Curve appears only on the report root and Delete only on curve
		/// nodes; Copy and Paste are offered on every node and are enabled by CeCopy and CePaste.
		/// </summary>
		private void OnMouseDown (object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}

			TreeNode node = GetNodeAt (new Point (e.X, e.Y));
			if (node == null)
			{
				return;
			}
			SelectedNode = node;
			currentContextMenu = new AlfaContextMenu ();
			AlfaUniEntry entry = null;
			if (node.Tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef)
			{
				entry = new AlfaUniEntry ("addCurve", SolTr.Translate ("Add New Curve"), null, false);
				entry.Handler += CmAddNewCurve;
				currentContextMenu.Entries.Add (entry);
				currentContextMenu.Entries.Add (AlfaMenuManager.CreateSeparatorEntry ());
			}
			entry = AlfaMenuManager.CreateCopyEntry ();
			entry.Handler += CmCopy;
			entry.Enabler += CeCopy;
			currentContextMenu.AddEntry (entry);

			entry = AlfaMenuManager.CreatePasteEntry ();
			entry.Handler += CmPaste;
			entry.Enabler += CePaste;
			currentContextMenu.AddEntry (entry);
			if (node.Tag is ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef)
			{
				entry = AlfaMenuManager.CreateDeleteEntry ();
				entry.Handler += CmDelete;
				entry.Enabler += CeDelete;
				currentContextMenu.AddEntry (entry);
			}
			currentContextMenu.Show (this, new Point (e.X, e.Y));
		}

		/// <summary>
		/// Delete is enabled under the same rule as Copy: the node's Tag must be XML-serializable.
		/// </summary>
		private void CeDelete (AlfaUniEntry entry)
		{
			CeCopy (entry);
		}

		/// <summary>
		/// After confirmation the curve leaves the shared list before OnDeleteCurve runs, so the
		/// designer sees the reduced count when it clamps its active index.
		/// </summary>
		private void CmDelete (AlfaUniEntry entry)
		{
			TreeNode node = SelectedNode;
			var curveDef = node?.Tag as ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef;
			if (curveDef == null)
			{
				return;
			}
			if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the curve?")))
			{
				return;
			}

			int index = _reportDef.CurveDefs.IndexOf(curveDef);
			_reportDef.CurveDefs.RemoveAt(index);
			_curveDesigner.OnDeleteCurve(index);
			// DeleteOneNode moves the selection to the next sibling, or to the parent when the
			// node was last.
			DeleteOneNode(node);
		}

		private void DeleteOneNode (TreeNode aNode)
		{
			BeginUpdate ();
			// The neighbour must be read before Remove detaches the node from its siblings and
			// parent.
			TreeNode next = aNode.NextNode;
			if (next == null)
			{
				next = aNode.Parent;
			}
			aNode.Remove ();
			if (next != null)
			{
				SelectedNode = next;
				SelectedNode.EnsureVisible ();
			}
			EndUpdate ();
		}

		#region Drag & Drop logic
		protected void OnDoubleClick (object sender, EventArgs e)
		{
		}

		private void OnItemDrag (object sender, ItemDragEventArgs e)
		{
			// Not possible to change the structure
		}

		protected void OnDragEnter (object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave (object sender, EventArgs e)
		{
		}

		private void OnDragOver (object sender, DragEventArgs e)
		{
		}

		private void OnDragDrop (object sender, DragEventArgs e)
		{
		}
		#endregion

		#region Copy_Paste

		/// <summary>
		/// Serializes the selected node's Tag inside a DefFragment root element and puts the text
		/// on the clipboard. A Tag that is not IAlfaXmlSerializable gives an empty fragment. A
		/// write failure is shown as a warning, and cp then stays empty.
		/// </summary>
		private void CmCopy (AlfaUniEntry anEntry)
		{
			string cp = "";
			AlfaXmlWriter writer = null;
			try
			{
				TreeNode n = SelectedNode;
				if (n == null)
				{
					return;
				}
				System.IO.StringWriter sw = new System.IO.StringWriter ();
				writer = new AlfaXmlWriter (sw);
				writer.WriteStartDocument ();
				writer.WriteStartElement ("DefFragment");
				if (n.Tag is IAlfaXmlSerializable)
				{
					((IAlfaXmlSerializable)n.Tag).WriteXml (writer);
				}

				writer.WriteEndElement ();
				writer.WriteEndDocument ();
				writer.Flush ();
				cp = sw.ToString ();
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning (e.Message);
			}
			finally
			{
				if (writer != null)
				{
					writer.Close ();
				}
			}
			try
			{
				// With the second argument true, the data stays on the clipboard after the
				// application exits.
				Clipboard.SetDataObject (cp, true);
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning (e.Message);
			}
		}
		
		private void CeCopy (AlfaUniEntry entry)
		{
			bool enable = false;
			
			TreeNode n = SelectedNode;
			if (n != null && n.Tag != null && n.Tag is IAlfaXmlSerializable)
			{
				enable = true;
			}
			
			entry.Enabled = enable;
		}

		/// <summary>
		/// Only checks that some text is present; whether it holds a matching definition is known
		/// only when CmPaste runs. A clipboard access failure leaves Paste disabled.
		/// </summary>
		private void CePaste (AlfaUniEntry entry)
		{
			bool enable = false;
			if (SelectedNode != null)
			{
				try
				{
					IDataObject cp = Clipboard.GetDataObject ();
					if (cp.GetDataPresent (DataFormats.Text))
					{
						enable = true;
					}
				}
				catch
				{
				}
			}
			entry.Enabled = enable;
		}

		/// <summary>
		/// Reads the clipboard text, preferring Unicode over plain text, and dispatches on the type
		/// of the selected node's Tag. Each PasteIn method scans for its own element name, so the
		/// DefFragment wrapper written by CmCopy is passed over. A Tag of any other type does
		/// nothing, and parse failures are shown as warnings.
		/// </summary>
		private void CmPaste (AlfaUniEntry anEntry)
		{
			System.Xml.XmlTextReader reader = null;
			try
			{
				TreeNode n = SelectedNode;
				if (n == null)
				{
					return;
				}
				IDataObject cp = Clipboard.GetDataObject ();
				if (cp.GetDataPresent (DataFormats.UnicodeText))
				{
					reader = new System.Xml.XmlTextReader (new System.IO.StringReader ((string)cp.GetData (DataFormats.UnicodeText)));
				}
				else if (cp.GetDataPresent (DataFormats.Text))
				{
					reader = new System.Xml.XmlTextReader (new System.IO.StringReader ((string)cp.GetData (DataFormats.Text)));
				}
				else
				{
					return;
				}
				object tag = n.Tag;
				switch (tag)
				{
					case ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef _:
						PasteInReport (reader, n);
						break;
                    case ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef _:
						PasteInPointsQuery (reader, n);
						break;
                    case ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef _:
						PasteInShellsQuery (reader, n);
						break;
                    case ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.AxeDef _:
						PasteInAxeDef (reader, n);
						break;
                    case ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef _:
						PasteInCurveDef (reader, n);
						break;
				}
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning (e.Message);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close ();
				}
			}
		}
		#endregion Copy_Paste

		/// <summary>
		/// New control points come from AlfaBSplineManager.BuildNewCurve, which is given the point
		/// lists of the existing curves. The curve is added to the list before OnAddCurve runs,
		/// because that method finds it there with IndexOf and makes it active.
		/// </summary>
		private void CmAddNewCurve (AlfaUniEntry anEntry)
		{
			var curveDef = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef ();
			var controlPoints = AlfaBSplineManager.BuildNewCurve (_reportDef.CurveDefs.Select( c => c.CurveDefinitionPoints));
			curveDef.CurveDefinitionPoints = controlPoints;
			curveDef.CurveID = _reportDef.GetCurveUniqueID ();
			_reportDef.CurveDefs.Add (curveDef);
			BeginUpdate ();
			CreateCurveNode (reportRoot, curveDef, curveDef);
			EndUpdate ();
			// CreateCurveNode has already selected the new node; the grid is pointed at it here.
			SetPropertyGridObject (SelectedNode);
			_curveDesigner.OnAddCurve (curveDef);
		}

		/// <summary>
		/// Acts on the first element named either TechnologyAdoptionPhaseDiagramReportDef or
		/// CurveDef. Declining the confirmation ends the paste, and reaching the end without either
		/// name shows a warning.
		/// </summary>
		private void PasteInReport (System.Xml.XmlReader reader, TreeNode aNode)
		{
			while (reader.Read ())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (reader.Name == "TechnologyAdoptionPhaseDiagramReportDef")
					{
						if (!AlfaGui.ShowWarningYesNo ("Would you like to replace the content of the report?"))
						{
							return;
						}
						var rdo = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef ();
						rdo.ReadXml (reader);
						// _reportDef is assigned before BuildReportNode, which reads the curves
						// from it, and the designer is switched to the new curve list so both
						// again share one list.
						_reportDef = rdo;
						_curveDesigner.OnReplaceCurves (rdo.CurveDefs);
						BeginUpdate ();
						// No child matches rdo, so the root, which was selected for the paste,
						// stays selected, and the grid is refreshed for its new Tag.
						BuildReportNode (aNode, rdo, rdo);
						EndUpdate ();
						SetPropertyGridObject (SelectedNode);
						return;
					}
					else if (reader.Name == "CurveDef")
					{
						var cdo = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef ();
						cdo.ReadXml(reader);
						// A curve pasted on the root always gets a fresh ID, so pasting a copied
						// curve adds a second curve with a distinct ID.
						cdo.CurveID = _reportDef.GetCurveUniqueID();
						_reportDef.CurveDefs.Add(cdo);
						new ReportIndicatorRule ().ReadXml (reader);
						BeginUpdate ();
						CreateCurveNode (aNode, cdo, cdo);
						EndUpdate ();
						SetPropertyGridObject (SelectedNode);
						_curveDesigner.OnAddCurve(cdo);
						return;
					}
				}
			}
			AlfaGui.ShowWarning (AlfaCore.Tr.Translate ("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Reads into the existing PointsQueryDef object, so _reportDef keeps its reference and
		/// needs no reassignment.
		/// </summary>
		private void PasteInPointsQuery (System.Xml.XmlReader reader, TreeNode aNode)
		{
			while (reader.Read ())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element
						&& reader.Name == "PointsQueryDef")
				{
					if (!AlfaGui.ShowWarningYesNo ("Would you like to replace the content of the points query?"))
					{
						return;
					}
					var pqdo = (ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef)aNode.Tag;
					pqdo.ReadXml (reader);
					BeginUpdate ();
					aNode.Nodes.Clear ();
					SetNodeProperties (aNode, pqdo);
					EndUpdate ();
					SetPropertyGridObject (SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning (AlfaCore.Tr.Translate ("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Builds a new ShellQueryDef that keeps the old one's Name, and stores it in the slot that
		/// held the old instance: the vertical slot if it was VShellQueryDef, otherwise the
		/// horizontal one.
		/// </summary>
		private void PasteInShellsQuery (System.Xml.XmlReader reader, TreeNode aNode)
		{
			while (reader.Read ())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element
						&& reader.Name == "ShellQueryDef")
				{
					if (!AlfaGui.ShowWarningYesNo ("Would you like to replace the content of the shell query?"))
					{
						return;
					}
					var sqdo = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef ();
					sqdo.ReadXml (reader);
					var oldsqdo = (ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef)aNode.Tag;
					sqdo.Name = oldsqdo.Name;
					if (oldsqdo == _reportDef.VShellQueryDef)
					{
						_reportDef.VShellQueryDef = sqdo;
					}
					else
					{
						_reportDef.HShellQueryDef = sqdo;
					}
					BeginUpdate ();
					aNode.Nodes.Clear ();
					SetNodeProperties (aNode, sqdo);
					EndUpdate ();
					SetPropertyGridObject (SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning (AlfaCore.Tr.Translate ("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Same replacement scheme as PasteInShellsQuery, for axis definitions: the old Name is
		/// kept, and the new object goes into HAxeDef when the old one was that instance, otherwise
		/// into VAxeDef.
		/// </summary>
		private void PasteInAxeDef (System.Xml.XmlReader reader, TreeNode aNode)
		{
			while (reader.Read ())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element
						&& reader.Name == "AxeDef")
				{
					if (!AlfaGui.ShowWarningYesNo ("Would you like to replace the content of the axis definition?"))
					{
						return;
					}
					var adef = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.AxeDef ();
					adef.ReadXml (reader);
					var oldadef = (ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.AxeDef)aNode.Tag;
					adef.Name = oldadef.Name;
					if (oldadef == _reportDef.HAxeDef)
					{
						_reportDef.HAxeDef = adef;
					}
					else
					{
						_reportDef.VAxeDef = adef;
					}
					BeginUpdate ();
					aNode.Nodes.Clear ();
					SetNodeProperties (aNode, adef);
					EndUpdate ();
					SetPropertyGridObject (SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning (AlfaCore.Tr.Translate ("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// The pasted curve replaces the old one at the same list index, so its place in the tree
		/// and in the designer stays the same. Unlike a paste on the report root, its CurveID comes
		/// from the clipboard XML.
		/// </summary>
		private void PasteInCurveDef (System.Xml.XmlReader reader, TreeNode aNode)
		{
			while (reader.Read ())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element
						&& reader.Name == "CurveDef")
				{
					if (!AlfaGui.ShowWarningYesNo ("Would you like to replace the content of the curve definition?"))
					{
						return;
					}
					var cdef = new ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef ();
					cdef.ReadXml (reader);
					var oldcdef = (ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef)aNode.Tag;
					int i = _reportDef.CurveDefs.IndexOf(oldcdef);
					_reportDef.CurveDefs[i] = cdef;
					BeginUpdate ();
					aNode.Nodes.Clear ();
					SetNodeProperties (aNode, cdef);
					EndUpdate ();
					SetPropertyGridObject (SelectedNode);
					_curveDesigner.OnChangeCurve(cdef);
					return;
				}
			}
			AlfaGui.ShowWarning (AlfaCore.Tr.Translate ("Clipboard does not contain a valid definition."));
		}

        /// <summary>
        /// Width and height can be edited in the property grid, so the aspect ratio is read again
        /// each time the curve tab is opened.
        /// </summary>
        private void OnTabSelected(object sender, TabControlEventArgs e)
        {
			if (e.TabPage.Name == "tabCurveDesigner")
			{
				_curveDesigner.SetRatio(_reportDef.Width, _reportDef.Height);
			}
        }

        /// <summary>
        /// Draws every curve of the shared list in a panel, highlights the active one, and turns
        /// mouse actions into edits of its points. Each point list holds the control points
        /// followed by two handle points: the first handle pairs with the first control point, the
        /// last with the last control point. Screen copies in _curves match _sourceCurves index for
        /// index and are rebuilt from it whenever bInitialized is cleared.
        /// </summary>
        class CurveDesigner
		{
			static readonly Color _activeCurveColor = Color.Red;
			static readonly float _activeCurveWidth = 4;
			static readonly Color _activeHandleColor = Color.Green;
			static readonly Color _activePointColor = Color.Blue;
			static readonly Color _passiveCurveColor = Color.LightGray;
			static readonly float _passiveCurveWidth = 1;
			static readonly Color _passiveHandleColor = Color.LightGray;
			static readonly Color _passivePointColor = Color.LightGray;
			static readonly Color _paintAreaBorderColor = Color.Blue;
			/// <summary>
			/// Half the size, in pixels, of each drawn point circle and of the square hit area
			/// around each point.
			/// </summary>
			const int radius = 5;
			const double doublePrecision = 1E-10;

			/// <summary>
			/// Mouse mode: AddingPoint and RemovingPoint are set by the buttons and used by the
			/// next click in the panel.
			/// </summary>
			enum Operation
			{
				None,
				Dragging,
				AddingPoint,
				RemovingPoint,
			}

			/// <summary>
			/// Index of the point being dragged in the active curve, or -1 for none; during a drag
			/// only the screen copy changes, until mouse up.
			/// </summary>
			int _selectedPointIndex = -1;
			Operation _currentOperation = Operation.None;

			/// <summary>
			/// Report width divided by height; a value at or below doublePrecision stops drawing.
			/// </summary>
			double ratio = double.MinValue;
			double w, h, xc, yc;
			double offsetX, offsetY;
			Rectangle paintRect = Rectangle.Empty;
			/// <summary>
			/// False means _curves and the fitting values are out of date and must be rebuilt on
			/// the next paint.
			/// </summary>
			bool bInitialized;

			List<ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef> _sourceCurves;

			/// <summary>
			/// Screen-space copies of each curve's points, in pixels.
			/// </summary>
			List<List<AlfaDPoint>> _curves = new List<List<AlfaDPoint>>();
			int _activeCurveIndex = -1;
			Panel _designPanel;
			/// <summary>
			/// First value of AlfaBSplineManager.Range; together with _sourceCurveSpan it maps
			/// source coordinates onto the drawing area.
			/// </summary>
			double _sourceCurveMin;
			double _sourceCurveSpan;

			ComboBox _curveSelector;
			Button _addPointButton;
			Button _removePointButton;


			public CurveDesigner (double aReportWidth, double aReportHeight, List<ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef> aCurves, Panel aDesingPanel,
				ComboBox aCurveSelector, Button anAddPointButton, Button aRemovePointButton)
			{
				_sourceCurves = aCurves;
				SetRatio (aReportWidth, aReportHeight);
				// Only the first two values of the range are read, as minimum and maximum; the
				// span is their difference.
				using (var e = AlfaBSplineManager.Range.GetEnumerator ())
				{
					e.MoveNext ();
					_sourceCurveMin = e.Current;
					e.MoveNext ();
					_sourceCurveSpan = e.Current - _sourceCurveMin;
				}
				_designPanel = aDesingPanel;
				_designPanel.Paint += new PaintEventHandler (OnPanelPaint);
				_designPanel.MouseDown += new MouseEventHandler (OnMouseDown);
				_designPanel.MouseMove += new MouseEventHandler (OnMouseMove);
				_designPanel.MouseUp += new MouseEventHandler (OnMouseUp);
				_designPanel.Resize += OnResizePanel;
				_curveSelector = aCurveSelector;
				_curveSelector.SelectedIndexChanged += new EventHandler (OnSelectCurve);
				_addPointButton = anAddPointButton;
				_addPointButton.Click+= OnAddPoint;
				_removePointButton = aRemovePointButton;
				_removePointButton.Click+= OnRemovePoint;
				// The last curve starts active; InitCurveSelector selects it, which raises
				// SelectedIndexChanged and runs OnSelectCurve.
				_activeCurveIndex = _sourceCurves.Count - 1;
				InitCurveSelector();

			}

			/// <summary>
			/// Only marks the fit as out of date; the new size is used on the next paint.
			/// </summary>
			private void OnResizePanel(object sender, EventArgs e)
			{
				bInitialized = false;
			}

			/// <summary>
			/// A height at or below double.Epsilon gives ratio 0, which makes InitGraphichs draw
			/// nothing.
			/// </summary>
			public void SetRatio (double aReportWidth, double aReportHeight)
            {
				double rt = aReportHeight > double.Epsilon
						? aReportWidth / aReportHeight
						: 0;
				ratio = rt;
				bInitialized = false;
			}

			/// <summary>
			/// Rebuilds the selector labels from the source list; an unnamed curve gets its 1-based
			/// position, so an unnamed third curve shows as "Curve 3". After Clear the selection is
			/// empty, so setting SelectedIndex raises SelectedIndexChanged and runs OnSelectCurve.
			/// </summary>
			private void InitCurveSelector()
            {
				var items = _curveSelector.Items;
				items.Clear();
				var labels = _sourceCurves.Select((curve, index) => curve.CurveID.HasContent() ? curve.CurveID : SolTr.Translate("Curve") + " " + (index + 1)).ToArray();
				items.AddRange(labels);
				if (_sourceCurves.Count > 0 && _activeCurveIndex >= 0 && _activeCurveIndex < _sourceCurves.Count)
				{
					_curveSelector.SelectedIndex = _activeCurveIndex;
				}
			}

            /// <summary>
            /// Maps source coordinates linearly onto the fitted area: the minimum goes to the
            /// offset and minimum plus span goes to the offset plus w (or h). Y is not flipped, so
            /// a larger source Y is drawn lower on screen.
            /// </summary>
            private AlfaDPoint TransformPoint(AlfaDPoint pt)
			{
				return new AlfaDPoint((pt.X - _sourceCurveMin) / _sourceCurveSpan * w + offsetX, (pt.Y - _sourceCurveMin) / _sourceCurveSpan * h + offsetY);
			}

			/// <summary>
			/// Exact inverse of TransformPoint, used to write screen edits back to the source
			/// curves.
			/// </summary>
			private AlfaDPoint InvTransformPoint (AlfaDPoint pt)
			{
				return new AlfaDPoint((pt.X - offsetX) / w * _sourceCurveSpan + _sourceCurveMin, (pt.Y - offsetY) / h * _sourceCurveSpan + _sourceCurveMin);
			}

			/// <summary>
			/// Fits the largest rectangle with the report's aspect ratio into the panel, centred,
			/// then rebuilds _curves. Example: a 820x323 panel with ratio 2 gives w=820 and h=410,
			/// which is too tall, so h=323 and w=646; then offsetX=410-323=87 and offsetY=0. The
			/// flag is set before the ratio check, so a zero ratio is not checked again until
			/// SetRatio or a resize clears it.
			/// </summary>
			private bool InitGraphichs()
			{
				if (bInitialized)
				{
					return true;
				}

				bInitialized = true;
				_curves.Clear();

				if (ratio <= doublePrecision)
				{
					return false;
				}

				w = _designPanel.Width;
				h = w / ratio;
				if (h > _designPanel.Height)
				{
					h = _designPanel.Height;
					w = h * ratio;
				}

				xc = _designPanel.Width / 2.0;
				yc = _designPanel.Height / 2.0;
				offsetX = xc - w / 2.0;
				offsetY = yc - h / 2.0;
				foreach (var srcCurve in _sourceCurves)
				{
					_curves.Add (srcCurve.CurveDefinitionPoints.Select(this.TransformPoint).ToList());
				}

				// Whole pixels around the fitted area; used for clipping, invalidation and
				// clamping dragged points.
				paintRect =
					new Rectangle (
						(int)Math.Floor (xc - w / 2.0),
						(int)Math.Floor (yc - h / 2.0),
						(int)Math.Ceiling (w),
						(int)Math.Ceiling (h));
				return true;
			}

			/// <summary>
			/// Draws the border, then every curve; only the active curve gets its point circles and
			/// its two handle circles, each handle joined by a line to its control point.
			/// </summary>
			private void OnPanelPaint (object sender, PaintEventArgs e)
			{
				if (!InitGraphichs ())
				{
					return;
				}

				var g = e.Graphics;
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.SetClip (paintRect);
				using ( var borderPen = new Pen (_paintAreaBorderColor, 1))
				{
					g.DrawRectangle(borderPen, (float)(xc - w / 2.0), (float)(yc - h / 2.0), (float)(w - 1), (float)(h - 1));
				}
				for (int j = 0, l = _curves.Count (); j < l; j++)
				{
					var pointList = _curves[j];
					Color curveColor;
					float curveWidth;
					Color handleColor;
					Color pointColor;
					if (_activeCurveIndex == j)
					{
						curveColor = _activeCurveColor;
						curveWidth = _activeCurveWidth;
						handleColor = _activeHandleColor;
						pointColor = _activePointColor;
					}
					else
					{
						curveColor = _passiveCurveColor;
						curveWidth = _passiveCurveWidth;
						handleColor = _passiveHandleColor;
						pointColor = _passivePointColor;
					}
					// DrawBeziers receives the Bezier point sequence that
					// AlfaBSplineManager.ToBezierPoints produces from the screen points.
					var bpts = AlfaBSplineManager.ToBezierPoints(pointList).Select(pt => (PointF)pt).ToArray();

					using (var curvePen = new Pen(curveColor, curveWidth))
					{
						g.DrawBeziers(curvePen, bpts);
					}
					if (_activeCurveIndex == j)
					{
						var sideLength = 10;
						// Index of the first handle; the control points are the ones before it.
						int limitIndex = pointList.Count - 2;

						// Draw control point circles
						using (var pointBrush = new SolidBrush(pointColor))
						{
							foreach (var p in pointList.Take(limitIndex).Select(p => (PointF)p))
							{
								// Offsetting by radius with a size of twice radius centres the
								// circle on the point.
								g.FillEllipse(pointBrush, p.X - radius, p.Y - radius, sideLength, sideLength);
							}
						}
						using (var handlePen = new Pen(handleColor))
						{
							// First handle, linked to the first control point at index 0.
							PointF cp = (PointF)pointList[limitIndex];
							g.DrawEllipse(handlePen, cp.X - radius, cp.Y - radius, sideLength, sideLength);
							PointF pt = (PointF)pointList[0];
							float rdx = 0f;
							float rdy = 0f;
							ComputeHandleOffset (ref rdx, ref rdy, cp, pt);
							var x1 = cp.X - rdx;
							var y1 = cp.Y - rdy;
							var x2 = pt.X + rdx;
							var y2 = pt.Y + rdy;
							g.DrawLine(handlePen, x2, y2, x1, y1);

							// Last handle, linked to the last control point just before the first
							// handle.
							pt = (PointF)pointList[limitIndex - 1];
							cp = (PointF)pointList[limitIndex + 1];

							g.DrawEllipse(handlePen, cp.X - radius, cp.Y - radius, sideLength, sideLength);
							ComputeHandleOffset (ref rdx, ref rdy, cp, pt);

							x1 = cp.X - rdx;
							y1 = cp.Y - rdy;
							x2 = pt.X + rdx;
							y2 = pt.Y + rdy;
							g.DrawLine(handlePen, x2, y2, x1, y1);
						}
					}
				}
			}

			/// <summary>
			/// Returns a vector of length radius along the line from pt to cp, so the drawn line
			/// stops at the edge of both circles. Example: cp (100,0) and pt (0,0) give rdx=5 and
			/// rdy=0, and the line runs from (5,0) to (95,0). Coincident points give a zero offset.
			/// </summary>
			private static void ComputeHandleOffset (ref float rdx, ref float rdy, PointF cp, PointF pt)
			{
				double dx = cp.X - pt.X;
				double dy = cp.Y - pt.Y;
				double hy = Math.Sqrt(dx * dx + dy * dy);

				rdx = hy > 0 ? (float)(radius * (dx / hy)) : 0;
				rdy = hy > 0 ? (float)(radius * (dy / hy)) : 0;
			}

			/// <summary>
			/// Returns the index of the active curve's point whose square of half-width radius
			/// contains (x, y), or -1 if there is none. Searching from the end makes the handles
			/// win over any control points they overlap.
			/// </summary>
			int PointIndexAt (int x, int y)
			{
				float fx = x;
				float fy = y;
				float fradius = radius;
				bool IsInCircle (double xc, double yc)
				{
					return Math.Abs (fx - xc) <= fradius && Math.Abs (fy - yc) <= fradius;
				}
				if (_curves.Count () == 0)
				{
					return -1;
				}
				var pointList = _curves[_activeCurveIndex];

				for (int i = pointList.Count - 1; i >= 0; i--)
				{
					var pt = pointList[i];
					if (IsInCircle (pt.X, pt.Y))
					{
						return i;
					}
				}
				return -1;
			}

			/// <summary>
			/// Inserts before the first control point whose X exceeds the click, or after the last
			/// control point if none does, so the handles stay last. Example: control X values 100,
			/// 200 and 300 with a click at 250 give index 2. The point goes into both the screen
			/// list and the source list.
			/// </summary>
			private void DoAddCurvePoint(int x, int y)
			{
				// We add a point exactlywhere it was clicked
				// so it does not change anything in the not affected part of the curve
				double fx = x;
				double fy = y;
				var pts = _curves[_activeCurveIndex];
				int nLen = pts.Count - 2;
				int index = pts.FindIndex(0, nLen, p => p.X > fx);
				if (index < 0)
                {
					index = nLen;
                }
				var ptNew = new AlfaDPoint(fx, fy);
				pts.Insert(index, ptNew);
				_sourceCurves[_activeCurveIndex].CurveDefinitionPoints.Insert(index, InvTransformPoint(ptNew));
				SetButtonsEnabledStatus();
			}

			/// <summary>
			/// In AddingPoint mode the point is inserted and the mode becomes Dragging; the hit
			/// test then finds the new point under the cursor, so it can be dragged at once. In
			/// RemovingPoint mode a click on a control point removes it from both lists; a click on
			/// a handle or on empty space is ignored, and the following mouse up ends the mode.
			/// </summary>
			private void OnMouseDown (object sender, MouseEventArgs e)
			{
				Control control = (Control)sender;
				if (_currentOperation == Operation.AddingPoint)
				{
					DoAddCurvePoint(e.X, e.Y);
					control.Invalidate(paintRect);
					_currentOperation = Operation.Dragging;
				}
				int index = PointIndexAt(e.X, e.Y);
				if (_currentOperation == Operation.RemovingPoint)
				{
					if (index < 0 || index >= _curves[_activeCurveIndex].Count - 2)
					{
						return;
					}
					_curves[_activeCurveIndex].RemoveAt(index);
					_sourceCurves[_activeCurveIndex].CurveDefinitionPoints.RemoveAt(index);
					control.Invalidate(paintRect);
					_currentOperation = Operation.None;
					SetButtonsEnabledStatus();
					return;
				}
				if (index < 0)
				{
					return;
				}
				_selectedPointIndex = index;
				_currentOperation = Operation.Dragging;
				control.Cursor = Cursors.Hand;
			}

			/// <summary>
			/// While dragging, the point follows the cursor clamped to paintRect, on screen only;
			/// otherwise the cursor becomes a cross over a point or while adding.
			/// </summary>
			internal void OnMouseMove (object sender, MouseEventArgs e)
			{
				Control control = (Control)sender;
				if (_selectedPointIndex >= 0)
				{
					int xNew = Math.Min(Math.Max(e.X, paintRect.Left), paintRect.Right);
					int yNew = Math.Min (Math.Max (e.Y, paintRect.Top), paintRect.Bottom);
					_curves[_activeCurveIndex][_selectedPointIndex] = new AlfaDPoint (xNew, yNew);
					control.Invalidate(paintRect);
					return;
				}
				if (PointIndexAt (e.X, e.Y) >= 0 || _currentOperation == Operation.AddingPoint)
				{
					control.Cursor = Cursors.Cross;
				}
				else
				{
					control.Cursor = Cursors.Default;
				}
			}

			/// <summary>
			/// Always ends the current mode. After a drag, or an add that became one, the whole
			/// screen list is transformed back and replaces the source curve's point list.
			/// </summary>
			internal void OnMouseUp (object sender, MouseEventArgs e)
			{
				Operation op = _currentOperation;
				_currentOperation = Operation.None;
				if (_selectedPointIndex < 0)
				{
					return;
				}
				_selectedPointIndex = -1;
                ((Control)sender).Cursor = Cursors.Default;
				if (op == Operation.Dragging)
				{
					_sourceCurves[_activeCurveIndex].CurveDefinitionPoints = _curves[_activeCurveIndex].Select(InvTransformPoint).ToList();
				}
			}

			private void OnSelectCurve (object sender, EventArgs e)
			{
				// An empty selector gives -1, which disables both point buttons through
				// SetButtonsEnabledStatus.
				_activeCurveIndex = ((ComboBox)sender).SelectedIndex;
				_designPanel.Invalidate(paintRect);
				_currentOperation = Operation.None;
				SetButtonsEnabledStatus();
            }

			private void OnAddPoint (object sender, EventArgs e)
			{
				_currentOperation = Operation.AddingPoint;
			}

			private void OnRemovePoint (object sender, EventArgs e)
			{
				_currentOperation = Operation.RemovingPoint;
			}

			/// <summary>
			/// Expects the curve to be in the list already. Out-of-date screen copies are rebuilt
			/// on the next paint anyway, so a transformed copy is inserted here only when the fit
			/// is current.
			/// </summary>
			internal void OnAddCurve(ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef aCurve)
            {
				int index = _sourceCurves.IndexOf(aCurve);
				if (index < 0)
				{
					return;
				}
				_activeCurveIndex = index;
				InitCurveSelector();
				if (!bInitialized)
                {
					return;
                }
				_curves.Insert(index, aCurve.CurveDefinitionPoints.Select(this.TransformPoint).ToList ());
				_designPanel.Invalidate(paintRect);
				SetButtonsEnabledStatus();
			}

			/// <summary>
			/// A pasted report brings its own curve list. The last curve becomes active, as on
			/// construction, and the screen curves are rebuilt from the new list on the next paint.
			/// </summary>
			internal void OnReplaceCurves(List<ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef> aCurves)
			{
				_sourceCurves = aCurves;
				_curves.Clear();
				bInitialized = false;
				_activeCurveIndex = _sourceCurves.Count - 1;
				InitCurveSelector();
				SetButtonsEnabledStatus();
				_designPanel.Invalidate(paintRect);
			}

			/// <summary>
			/// Used after an ID change or a pasted curve: labels and buttons are refreshed and,
			/// when the fit is current, the screen copies are marked out of date and redrawn.
			/// </summary>
			internal void OnChangeCurve(ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef.CurveDef aCurve)
            {
				InitCurveSelector();
				SetButtonsEnabledStatus();
				if (!bInitialized)
				{
					return;
				}
				bInitialized = false;
				_designPanel.Invalidate(paintRect);
			}

			/// <summary>
			/// Called after the curve has left the source list. The active index follows its curve
			/// when a lower one is removed and is otherwise clamped to the new last index. Example
			/// with three curves: active 2 and delete 0 give 1; active 2 and delete 2 give
			/// min(2,1)=1; active 1 and delete 1 keep 1, which is now the curve that followed.
			/// </summary>
			internal void OnDeleteCurve(int aDeletedCurveIndex)
			{
				if (_activeCurveIndex > aDeletedCurveIndex)
				{
					_activeCurveIndex = _activeCurveIndex - 1;
				}
				else
				{
					_activeCurveIndex = Math.Min(_activeCurveIndex, _sourceCurves.Count - 1);
				}
				InitCurveSelector();
				SetButtonsEnabledStatus();

				if (!bInitialized)
				{
					return;
				}

				_curves.RemoveAt(aDeletedCurveIndex);
				_designPanel.Invalidate(paintRect);
			}

			/// <summary>
			/// Removal is offered only while the curve has more than four points, that is more than
			/// two control points plus the two handles, so a removal leaves at least two control
			/// points.
			/// </summary>
			private void SetButtonsEnabledStatus()
			{
				_addPointButton.Enabled = _activeCurveIndex >= 0 && _activeCurveIndex < _sourceCurves.Count();
				_removePointButton.Enabled = _activeCurveIndex >= 0 && _activeCurveIndex < _sourceCurves.Count() && _sourceCurves[_activeCurveIndex].CurveDefinitionPoints.Count() > 4;
			}

		}
	}
}
