/*
 * Handles drag-and-drop inside the design tree for attributes, import sets, export sets and export
 * entries, and opens the XML editor when a scheme node is double-clicked. Each Drop method has two
 * paths. Dropping onto a sibling of the same kind under the same parent reorders the model
 * collection and then the tree nodes to match. Any other drop moves or copies the model object
 * into the container that owns the destination node, renames it to be unique there, and saves the
 * affected schemes. Only then is the tree changed, inside BeginUpdate/EndUpdate, and the property
 * grid refreshed last.
 */
using System;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaWin;
using ZendeLin;

namespace AlfaDesign
{
	public partial class ADIF_Tree : AlfaDesignExplorer
	{
		/// <summary>
		/// Expects aSrcNode.Tag to hold an ADIF_Attribute, since the cast below is unconditional.
		/// </summary>
		private void DropAttributeNode(System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode,
																		System.Windows.Forms.DragEventArgs e)
		{
			// Dropping a node onto itself does nothing.
			if (aSrcNode == aDestNode)
				return;

			// A source that does not resolve to an import scheme is ignored, so nothing is changed
			// or saved.
			ADIF_ImportScheme srcImpScheme = this.GetCurrentImportScheme(aSrcNode);

			if (srcImpScheme == null)
				return;

			ADIF_Attribute aSrcAttr = (ADIF_Attribute)aSrcNode.Tag;

			// A drop onto a sibling attribute in the same group is a reorder within one entry, not
			// a move or copy.
			if (aDestNode.Tag is ADIF_Attribute && aSrcNode.Parent == aDestNode.Parent)
			{
				ADIF_Attribute aDestAttr = (ADIF_Attribute)aDestNode.Tag;

				System.Windows.Forms.TreeNode aGroupNode = aSrcNode.Parent;
				ADIF_ImportEntry aEntry = GetCurrentImportEntry(aSrcNode);

				int iSrcIdx = aEntry.Attributes.IndexOfObject(aSrcAttr);
				int iDestIdx = aEntry.Attributes.IndexOfObject(aDestAttr);

				// The destination index is read before the removal. For [A,B,C], dragging A onto C
				// gives 0 and 2, so the result is [B,C,A] and A lands after C. Dragging C onto A
				// gives 2 and 0, so the result is [C,A,B] and C lands before A.
				aEntry.Attributes.RemoveAt(iSrcIdx);
				aEntry.Attributes.Insert(iDestIdx, aSrcAttr);

				// The model is saved before the tree is touched, so the tree only reflects a
				// change that has been persisted.
				this.Save(srcImpScheme);

				this.BeginUpdate();
				// The same remove-then-insert rule is applied to the tree nodes, so their order
				// matches the model's.
				iDestIdx = aGroupNode.Nodes.IndexOf(aDestNode);
				aGroupNode.Nodes.Remove(aSrcNode);
				aGroupNode.Nodes.Insert(iDestIdx, aSrcNode);

				this.SelectedNode = aSrcNode;

				this.EndUpdate();

				SetPropertyGridObject(this.SelectedNode);
				return;
			}

			// Otherwise the attribute goes to whatever import entry owns the destination node,
			// which may be in another scheme.
			ADIF_ImportEntry srcImpEntry = GetCurrentImportEntry(aSrcNode);

			ADIF_ImportScheme destImpScheme = GetCurrentImportScheme(aDestNode);
			ADIF_ImportEntry destImpEntry = GetCurrentImportEntry(aDestNode);
			ADIF_Attribute aNewAttr = null;

			// Without both a destination scheme and entry there is nowhere to add the attribute,
			// so the drop is dropped.
			if (destImpScheme == null || destImpEntry == null)
				return;

			// A move reuses the same attribute object and saves the source scheme after removing
			// it. If source and destination share a scheme, it is saved twice.
			if (e.Effect == DragDropEffects.Move)
			{
				string sTmp = destImpScheme.Name;
				aNewAttr = aSrcAttr;

				srcImpEntry.Attributes.RemoveObject(aSrcAttr);
				this.Save(srcImpScheme);
			}
			else
			{
				// A copy fills a new attribute from the source, so the destination does not share
				// the source's object.
				aNewAttr = new ADIF_Attribute();
				XmlSerializableUtils.Copy(aSrcAttr, "Attribute", aNewAttr);
			}
			// Renames DBColumn when needed so it does not clash with a column already in the
			// destination entry.
			aNewAttr.DBColumn = destImpEntry.Attributes.GetUniqueName(aNewAttr.DBColumn);
			destImpEntry.Attributes.Add(aNewAttr);

			this.Save(destImpScheme);

			this.BeginUpdate();
			System.Windows.Forms.TreeNode aEntryNode = GetCurrentImportEntryNode(aDestNode);
			// Finds the attribute group node under the destination entry, which is where the node
			// must appear.
			System.Windows.Forms.TreeNode aAttrGroupNode = GetEntryGroupNode(aEntryNode, destImpEntry.Attributes);

			// A move re-parents the existing node and keeps its Tag. A copy builds a new node for
			// the new attribute.
			if (e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				aAttrGroupNode.Nodes.Add(aSrcNode);
			}
			else
				CreateEntryGroupItemNode(aAttrGroupNode, aNewAttr, aNewAttr);
			aAttrGroupNode.Expand();

			this.EndUpdate();

			SetPropertyGridObject(this.SelectedNode);
		}

		/// <summary>
		/// Same two paths as DropAttributeNode, but for import sets held in a scheme's Items.
		/// </summary>
		private void DropImportSetNode(System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode,
																		System.Windows.Forms.DragEventArgs e)
		{
			if (aSrcNode == aDestNode)
				return;

			ADIF_ImportScheme srcScheme = this.GetCurrentImportScheme(aSrcNode);

			if (srcScheme == null)
				return;

			ADIF_ImportSet srcSet = (ADIF_ImportSet)aSrcNode.Tag;

			// 1. Tutaj chcemy zachować kolejność
			if (aDestNode.Tag is ADIF_ImportSet && aSrcNode.Parent == aDestNode.Parent)
			{
				int iSrcIdx, iDestIdx;
				ADIF_ImportSet destSet = (ADIF_ImportSet)aDestNode.Tag;

				System.Windows.Forms.TreeNode aImpSchemeGroupNode = aSrcNode.Parent;
				// Reorder uses the same remove-then-insert index rule as attributes.
				iSrcIdx = srcScheme.Items.IndexOfObject(srcSet);
				iDestIdx = srcScheme.Items.IndexOfObject(destSet);

				srcScheme.Items.RemoveAt(iSrcIdx);
				srcScheme.Items.Insert(iDestIdx, srcSet);

				this.Save(srcScheme);

				this.BeginUpdate();
				iDestIdx = aImpSchemeGroupNode.Nodes.IndexOf(aDestNode);
				aImpSchemeGroupNode.Nodes.Remove(aSrcNode);
				aImpSchemeGroupNode.Nodes.Insert(iDestIdx, aSrcNode);

				this.SelectedNode = aSrcNode;

				this.EndUpdate();

				SetPropertyGridObject(this.SelectedNode);
				return;
			}

			// The cross-scheme path adds the set to the scheme that owns the destination node.
			ADIF_ImportScheme destScheme = GetCurrentImportScheme(aDestNode);
			ADIF_ImportSet aNewSet = null;

			if (e.Effect == DragDropEffects.Move)
			{
				aNewSet = srcSet;
				srcScheme.Items.RemoveObject(srcSet);

				this.Save(srcScheme);
			}
			else
			{
				// A copy builds the same concrete set type as the source, owned by destScheme.
				// Each type is copied under its own element name.
				if (srcSet is ADIF_XmlImportSet)
				{
					aNewSet = new ADIF_XmlImportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "XMLImportSet", aNewSet);
				}
				else if (srcSet is ADIF_DatabaseImportSet)
				{
					aNewSet = new ADIF_DatabaseImportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "DBImportSet", aNewSet);
				}
				else if (srcSet is ADIF_ADImportSet)
				{
					aNewSet = new ADIF_ADImportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "ADImportSet", aNewSet);
				}
				else if (srcSet is ADIF_FileImportSet)
				{
					aNewSet = new ADIF_FileImportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "FileImportSet", aNewSet);
				}
			}
			// Makes the name unique within the destination scheme's Items before appending.
			aNewSet.Name = destScheme.Items.GetUniqueName(aNewSet.Name);
			destScheme.Items.Add(aNewSet);

			this.Save(destScheme);

			this.BeginUpdate();
			System.Windows.Forms.TreeNode aImpSchemeNode = GetCurrentImportSchemeNode(aDestNode);

			if (e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				// Items.Count - 1 is the index of the set just appended. For example, with three
				// items after the add, the node goes in at index 2.
				aImpSchemeNode.Nodes.Insert(destScheme.Items.Count - 1, aSrcNode);
			}
			else
				BuildImportSchemeNode(aImpSchemeNode, destScheme, aNewSet);
			aImpSchemeNode.Expand();

			this.EndUpdate();

			SetPropertyGridObject(this.SelectedNode);
		}

		/// <summary>
		/// Mirrors DropImportSetNode for export sets in an export scheme.
		/// </summary>
		private void DropExportSetNode(System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode,
																		System.Windows.Forms.DragEventArgs e)
		{
			if (aSrcNode == aDestNode)
				return;

			ADIF_ExportScheme srcScheme = this.GetCurrentExportScheme(aSrcNode);

			if (srcScheme == null)
				return;

			ADIF_ExportSet srcSet = (ADIF_ExportSet)aSrcNode.Tag;

			// 1. Tutaj chcemy zachować kolejność
			if (aDestNode.Tag is ADIF_ExportSet && aSrcNode.Parent == aDestNode.Parent)
			{
				int iSrcIdx, iDestIdx;
				ADIF_ExportSet destSet = (ADIF_ExportSet)aDestNode.Tag;

				System.Windows.Forms.TreeNode aExpSchemeGroupNode = aSrcNode.Parent;
				iSrcIdx = srcScheme.Items.IndexOfObject(srcSet);
				iDestIdx = srcScheme.Items.IndexOfObject(destSet);

				srcScheme.Items.RemoveAt(iSrcIdx);
				srcScheme.Items.Insert(iDestIdx, srcSet);

				this.Save(srcScheme);

				this.BeginUpdate();
				iDestIdx = aExpSchemeGroupNode.Nodes.IndexOf(aDestNode);
				aExpSchemeGroupNode.Nodes.Remove(aSrcNode);
				aExpSchemeGroupNode.Nodes.Insert(iDestIdx, aSrcNode);

				this.SelectedNode = aSrcNode;

				this.EndUpdate();

				SetPropertyGridObject(this.SelectedNode);
				return;
			}

			ADIF_ExportScheme destScheme = GetCurrentExportScheme(aDestNode);
			ADIF_ExportSet aNewSet = null;

			if (e.Effect == DragDropEffects.Move)
			{
				aNewSet = srcSet;
				srcScheme.Items.RemoveObject(srcSet);

				this.Save(srcScheme);
			}
			else
			{
				// Export sets have three concrete kinds here, each copied under its own element
				// name.
				if (srcSet is ADIF_XmlExportSet)
				{
					aNewSet = new ADIF_XmlExportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "XMLExportSet", aNewSet);
				}
				else if (srcSet is ADIF_DatabaseExportSet)
				{
					aNewSet = new ADIF_DatabaseExportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "DBExportSet", aNewSet);
				}
				else if (srcSet is ADIF_FileExportSet)
				{
					aNewSet = new ADIF_FileExportSet(destScheme);
					XmlSerializableUtils.Copy(srcSet, "FileExportSet", aNewSet);
				}
			}
			aNewSet.Name = destScheme.Items.GetUniqueName(aNewSet.Name);
			destScheme.Items.Add(aNewSet);

			this.Save(destScheme);

			this.BeginUpdate();
			System.Windows.Forms.TreeNode aExpSchemeNode = GetCurrentExportSchemeNode(aDestNode);

			if (e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				aExpSchemeNode.Nodes.Insert(destScheme.Items.Count - 1, aSrcNode);
			}
			else
				BuildExportSchemeNode(aExpSchemeNode, destScheme, aNewSet);
			aExpSchemeNode.Expand();

			this.EndUpdate();

			SetPropertyGridObject(this.SelectedNode);
		}

		/// <summary>
		/// Export entries can live either in an export set's Entries or directly in a scheme's
		/// Items. The parent node's Tag shows which one applies.
		/// </summary>
		private void DropExportEntryNode(System.Windows.Forms.TreeNode aSrcNode, System.Windows.Forms.TreeNode aDestNode,
																		System.Windows.Forms.DragEventArgs e)
		{
			if (aSrcNode == aDestNode)
				return;

			ADIF_ExportScheme srcScheme = this.GetCurrentExportScheme(aSrcNode);

			if (srcScheme == null)
				return;

			ADIF_ExportEntry srcEntry = (ADIF_ExportEntry)aSrcNode.Tag;

			if (aDestNode.Tag is ADIF_ExportEntry && aSrcNode.Parent == aDestNode.Parent)
			{
				int iSrcIdx, iDestIdx;
				ADIF_ExportEntry destEntry = (ADIF_ExportEntry)aDestNode.Tag;

				System.Windows.Forms.TreeNode aParentNode = aSrcNode.Parent;

				iSrcIdx = 0;
				iDestIdx = 0;
				// The reorder acts on the collection matching the parent node's kind; otherwise
				// the parent is treated as the scheme.
				if (aParentNode.Tag is ADIF_ExportSet)
				{
					ADIF_ExportEntryArray srcEntries = ((ADIF_ExportSet)aParentNode.Tag).Entries;

					iSrcIdx = srcEntries.IndexOfObject(srcEntry);
					iDestIdx = srcEntries.IndexOfObject(destEntry);

					srcEntries.RemoveAt(iSrcIdx);
					srcEntries.Insert(iDestIdx, srcEntry);
				}
				else
				{
					ADIF_IBaseArray srcItems = ((ADIF_ExportScheme)aParentNode.Tag).Items;

					iSrcIdx = srcItems.IndexOfObject(srcEntry);
					iDestIdx = srcItems.IndexOfObject(destEntry);

					srcItems.RemoveAt(iSrcIdx);
					srcItems.Insert(iDestIdx, srcEntry);
				}

				this.Save(srcScheme);

				this.BeginUpdate();
				iDestIdx = aParentNode.Nodes.IndexOf(aDestNode);
				aParentNode.Nodes.Remove(aSrcNode);
				aParentNode.Nodes.Insert(iDestIdx, aSrcNode);

				this.SelectedNode = aSrcNode;

				this.EndUpdate();

				SetPropertyGridObject(this.SelectedNode);
				return;
			}

			ADIF_ExportScheme destScheme = GetCurrentExportScheme(aDestNode);
			// When this returns null, the entry is placed directly in the destination scheme's
			// Items rather than in a set.
			ADIF_ExportSet destEntrySet = GetCurrentExportSource(aDestNode);
			ADIF_ExportEntry aNewEntry = null;

			if (destScheme == null)
				return;

			if (e.Effect == DragDropEffects.Move)
			{
				string sTmp = destScheme.Name;
				if (destEntrySet != null)
					sTmp = destEntrySet.Name;

				aNewEntry = srcEntry;
				// The entry is removed from the container its source parent node shows, set or
				// scheme.
				if (aSrcNode.Parent.Tag is ADIF_ExportSet)
					((ADIF_ExportSet)aSrcNode.Parent.Tag).Entries.RemoveObject(srcEntry);
				else
					srcScheme.Items.RemoveObject(srcEntry);

				this.Save(srcScheme);
			}
			else
			{
				aNewEntry = new ADIF_ExportEntry(destScheme);
				QuanoLix.XmlSerializableUtils.Copy(srcEntry, "ExportEntry", aNewEntry);
			}

			// Name uniqueness is checked against the container that will actually hold the entry.
			if (destEntrySet != null)
			{
				aNewEntry.Name = destEntrySet.Entries.GetUniqueName(aNewEntry.Name);
				destEntrySet.Entries.Add(aNewEntry);
			}
			else
			{
				aNewEntry.Name = destScheme.Items.GetUniqueName(aNewEntry.Name);
				destScheme.Items.Add(aNewEntry);
			}

			this.Save(destScheme);

			this.BeginUpdate();
			System.Windows.Forms.TreeNode aParentNode2 = null;

			// A moved node is appended to the end of the destination set or scheme node. A copy is
			// built by the matching Build method.
			if (e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				if (destEntrySet != null)
					aParentNode2 = GetCurrentExportSetNode(aDestNode);
				else
					aParentNode2 = GetCurrentExportSchemeNode(aDestNode);
				aParentNode2.Nodes.Add(aSrcNode);
			}
			else if (destEntrySet != null)
			{
				aParentNode2 = GetCurrentExportSetNode(aDestNode);
				BuildExportSetNode(aParentNode2, destEntrySet, aNewEntry);
			}
			else
			{
				aParentNode2 = GetCurrentExportSchemeNode(aDestNode);
				BuildExportSchemeNode(aParentNode2, destScheme, aNewEntry);
			}
			// Expands the parent so the dropped entry is visible.
			aParentNode2.Expand();

			this.EndUpdate();

			SetPropertyGridObject(this.SelectedNode);
		}

		/// <summary>
		/// Calls the base first, then opens the XML editor only when the selected node carries a
		/// scheme.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

			if (this.SelectedNode == null || this.SelectedNode.Tag == null)
				return;

			if (this.SelectedNode.Tag is ADIF_Scheme)
				CmOpenXmlEditor(null);
		}
	}
}
