/*
 * Builds and refreshes the WinForms design tree branches for content areas (object views) and for
 * class settings. RescanContentAreaTree creates or reattaches one root node, sorts object views
 * under group nodes by their Group name, and passes each view to CreateContentAreaNode, which
 * fills buttons, entries and cockpits through BuildContentAreaNode. BuildClassSettingsSubNode
 * expands a class settings node into fixed category nodes whose Tag holds the matching collection
 * or a tag constant. The Rescan methods update one existing node in place, often walking up Parent
 * links to reach the owning AlfaClassSettings. Throughout, a node whose object matches aSelObj,
 * mostly by reference, becomes SelectedNode and is scrolled into view.
 */
using System.Linq;
using System.Windows.Forms;

using QuanoLix;


using AlfaCore;

namespace AlfaDesign;

public partial class PresentationModelTreeManager : DesignTreeManager
{
	/// <summary>
	/// Creates the root on the first call. On later calls the root is reused, and only when it has
	/// been detached from _root is it re-added with its children cleared. When it is still
	/// attached, its existing children are not cleared here, so new group and view nodes are
	/// appended after them.
	/// </summary>
	private void RescanContentAreaTree(object aSelObj)
	{
		if (_contentAreaRoot is null)
		{
			// The string Tag "ContentAreas" marks this node. Both image keys are set so the icon
			// stays the same when the node is selected.
			_contentAreaRoot = _root.Nodes.Add(Tr.Translate("Content Areas"));
			_contentAreaRoot.Tag = "ContentAreas";
			_contentAreaRoot.ImageKey = GROUP;
			_contentAreaRoot.SelectedImageKey = GROUP;
		}
		else
		{
			if (!_root.Nodes.Contains(_contentAreaRoot))
			{
				_root.Nodes.Add(_contentAreaRoot);
				_contentAreaRoot.Nodes.Clear();
			}
		}

		var vm = VM;
			// In design mode the caption shows the total number of object views, hidden and
			// ungrouped ones included; five views give "Content Areas  - 5".
			if (IsDesignMode)
				_contentAreaRoot.Text = Tr.Translate("Content Areas") + "  - " + vm.ObjectViews.Count;
			else
				_contentAreaRoot.Text = Tr.Translate("Content Areas");

		// Each group name becomes a node tagged "ObjectViewGroup". The inner loop scans every view
		// for each group, so the work grows as groups times views.
		var grs = vm.GetObjectViewGroups();
		for (int i = 0; i < grs.Count; i++)
		{
			var grNode = _contentAreaRoot.Nodes.Add(grs[i]);
			grNode.Tag = "ObjectViewGroup";
			grNode.ImageKey = GROUP;
			grNode.SelectedImageKey = GROUP;
			for (int j = 0; j < vm.ObjectViews.Count; j++)
			{
				var ov = vm.ObjectViews[j];
				if (ov.Group != grs[i])
					continue;
				// Outside design mode only Visible views get nodes. The group node is created
				// anyway, even if none of its views qualify.
				if (IsDesignMode || ov.Visibility == Visibility.Visible)
					CreateContentAreaNode(grNode, ov, aSelObj);
			}
		}
		// Views whose Group is the empty string hang directly under the root, after all group
		// nodes.
		for (int i = 0; i < vm.ObjectViews.Count; i++)
		{
			var ov = vm.ObjectViews[i];
			if (ov.Group != @"")
				continue;
			if (IsDesignMode || ov.Visibility == Visibility.Visible)
				CreateContentAreaNode(_contentAreaRoot, ov, aSelObj);
		}

		// In design-light mode, group nodes left without children are removed. Walking backwards
		// keeps Remove from shifting the indices still to be visited. View nodes are never removed
		// here, because only "ObjectViewGroup" tags qualify.
		if (IsDesignLightMode)
			for (int i = _contentAreaRoot.Nodes.Count - 1; i >= 0; i--)
			{
				var node = _contentAreaRoot.Nodes[i];
				if (node.Nodes.Count <= 0 && node.Tag is string s && s.Equals("ObjectViewGroup"))
					node.Remove();
			}
	}

	/// <summary>
	/// The definition goes into Tag before the node is built, so later rescans can cast Tag back to
	/// AlfaObjectViewDef.
	/// </summary>
	public TreeNode CreateContentAreaNode(TreeNode aParentNode, AlfaObjectViewDef aDef, object aSelObj)
	{
		var item = VM;
		var node = aParentNode.Nodes.Add(aDef.Name);
		node.Tag = aDef;
		BuildContentAreaNode(node, aDef, aSelObj);
		return node;
	}

	/// <summary>
	/// Appends children in a fixed order: buttons, then entries, then cockpits. Nothing is cleared
	/// here, so a rebuild must clear the node first, as RescanContentAreaNode does.
	/// </summary>
	public void BuildContentAreaNode(TreeNode aNode, AlfaObjectViewDef aDef, object aSelObj)
	{
		for (int i = 0; i < aDef.Buttons.Count; i++)
		{
			var cockpitDef = aDef.Buttons[i];
			CreateButtonNode(aNode, cockpitDef, aSelObj);
		}
		for (int i = 0; i < aDef.Entries.Count; i++)
		{
			CreateViewEntryNode(aNode, aDef.Entries[i], aSelObj);
		}
		for (int i = 0; i < aDef.Cockpits.Count; i++)
		{
			CreateObjectCockpitNode(aNode, aDef.Cockpits[i], aDef);
		}

		// A TechInfo warning overrides the normal icon. Otherwise the key is "ObjectView" followed
		// by the text of the Accessibility value.
		aNode.ImageKey = aDef.TechInfo.Warning ? "Warning" : $"ObjectView{aDef.Accessibility}";
		aNode.SelectedImageKey = aNode.ImageKey;

		// The cast to object makes this a reference comparison rather than any overloaded
		// equality.
		if ((object)aDef == aSelObj)
		{
			SelectedNode = aNode;
			aNode.Expand();
			aNode.EnsureVisible();
		}
	}

	/// <summary>
	/// Tag must hold an AlfaObjectViewDef, or the cast throws. The caption is refreshed from the
	/// current name before the children are rebuilt.
	/// </summary>
	private void RescanContentAreaNode(TreeNode aNode, object aSelObj)
	{
		var vm = VM;
		var def = (AlfaObjectViewDef)aNode.Tag;

		aNode.Text = def.Name;
		aNode.Nodes.Clear();

		BuildContentAreaNode(aNode, def, aSelObj);
	}

	/// <summary>
	/// Rebuilds the sub entries of a single page entry. The parent node's Tag must be a
	/// TorlafenObjectViewDef. The page is found by == against the node's entry, and this method
	/// matches sub entries with Equals, not by reference.
	/// </summary>
	private void RescanContentAreaPageSubEntries(TreeNode aNode, object aSelObj)
	{
		// The as cast gives null when Tag is not an entry, so only an entry tag can match a page
		// below.
		var entryDef = aNode.Tag as AlfaViewEntry;
		var pageDef = (AlfaObjectViewDef)aNode.Parent.Tag;

		var manager = VM;
		aNode.Nodes.Clear();
		for (int i = 0; i < pageDef.Entries.Count; i++)
		{
			var page = pageDef.Entries[i];
			if (page == entryDef)
			{
				for (int j = 0; j < page.SubEntries.Count; j++)
				{
					var entry = page.SubEntries[j];
					var entryNode = CreateViewEntryNode(aNode, entry, aSelObj);
					// CreateViewEntryNode may return null; such entries are skipped and can't be
					// selected.
					if (entryNode == null)
						continue;
					if (entry.Equals(aSelObj))
					{
						SelectedNode = entryNode;
						entryNode.Expand();
						entryNode.EnsureVisible();
					}
				}
			}
		}
	}

	/// <summary>
	/// Tag is set before RescanObjectCockpitNode runs, because that method reads the definition
	/// back from Tag.
	/// </summary>
	private TreeNode CreateObjectCockpitNode(TreeNode aParentNode, AlfaObjectCockpitDef aDef, object aSelObj)
	{
		var item = VM;
		var node = aParentNode.Nodes.Add(aDef.Name);
		node.Tag = aDef;
		RescanObjectCockpitNode(node, aSelObj);
		return node;
	}

	private void RescanObjectCockpitNode(TreeNode aNode, object aSelObj)
	{
		// Captured before the children are cleared and rebuilt, so a node the user had open can be
		// reopened afterwards.
		var isExpanded = aNode.IsExpanded;

		var oc = (AlfaObjectCockpitDef)aNode.Tag;
		var item = VM;
		aNode.Text = oc.Name;
		aNode.Nodes.Clear();

		// A cockpit without a ViewDef gets no secondary view children.
		if (oc.ViewDef is not null)
			for (int i = 0; i < oc.ViewDef.SecondaryViews.Count; i++)
				CreateSecondaryViewNode(aNode, oc.ViewDef.SecondaryViews[i], aSelObj);
		// The node opens when a secondary view is the selection target, or when it was open before
		// the rebuild.
		if (aSelObj is SecondaryViewDef || isExpanded)
			aNode.Expand();

		// Only the first child whose Tag is the same reference as aSelObj is selected; the break
		// stops the search there.
		for (int i = 0; i < aNode.Nodes.Count; i++)
		{
			TreeNode n1 = aNode.Nodes[i];
			if (n1.Tag == aSelObj)
			{
				SelectedNode = n1;
				n1.EnsureVisible();
				break;
			}
		}

		aNode.ImageKey = oc.TechInfo.Warning ? "Warning" : "ObjectCockpit";
		aNode.SelectedImageKey = aNode.ImageKey;

		// This check runs last, so a selected cockpit overrides any child selection made above.
		if (aSelObj == oc)
		{
			SelectedNode = aNode;
			aNode.Expand();
			aNode.EnsureVisible();
		}
	}

	/// <summary>
	/// Returns null for hidden settings in design-light mode, so callers must allow for a missing
	/// node.
	/// </summary>
	public TreeNode CreateClassSettingsNode(TreeNode aParentNode, AlfaClassSettings aDef, object aSelObj)
	{
		if (IsDesignLightMode && aDef.Visibility == Visibility.Hidden)
			return null;
		var node = aParentNode.Nodes.Add(aDef.Name);
		node.Tag = aDef;
		BuildClassSettingsNode(node, aSelObj);
		return node;
	}

	public void BuildClassSettingsNode(TreeNode aNode, object aSelObj)
	{
		var def = (AlfaClassSettings)aNode.Tag;
		aNode.Text = def.Name;
		// The " *" suffix marks the default settings, for example "Order *".
		if (def.IsDefault)
			aNode.Text += " *";
		aNode.ImageKey = $"ClassSettings{def.Accessibility}";
		aNode.SelectedImageKey = aNode.ImageKey;

		// Selection happens before the children are built, so a matching child added by
		// BuildClassSettingsSubNode replaces it as SelectedNode.
		if ((object)def == aSelObj)
		{
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}

		BuildClassSettingsSubNode(aNode, aSelObj);
	}

	public void RescanClassSettingsPropsNode(TreeNode aNode, object aSelObj)
	{
		// The node must sit two levels below its AlfaClassSettings node (settings, category,
		// property). The node changes only when aSelObj is property settings; PropName "Price"
		// with AccessRight "Read" gives "Price [Read]".
		var item = (AlfaClassSettings)aNode.Parent.Parent.Tag;
		if (aSelObj is AlfaClassPropSettings propSettings)
		{
			aNode.Text = $"{propSettings.PropName} [{propSettings.AccessRight}]";
			aNode.Tag = propSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}
	public void RescanPropsGroupNode(TreeNode aNode, object aSelObj)
	{
		var item = (AlfaClassSettings)aNode.Parent.Parent.Tag;
		// Points the category node's Tag at the collection the settings object holds now.
		aNode.Parent.Tag = item.PropertyGroups;
		if (aSelObj is AlfaClassPropGroups rgrSettings)
		{
			aNode.Text = rgrSettings.Name ?? "";
			aNode.Tag = rgrSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}

	public void RescanClassSettingsExtReportsNode(TreeNode aNode, object aSelObj)
	{
		var item = (AlfaClassSettings)aNode.Parent.Parent.Tag;
		// Same pattern as the property group rescan: the parent category Tag is refreshed to
		// ExtensionReports, and the node changes only for extension report settings.
		aNode.Parent.Tag = item.ExtensionReports;
		if (aSelObj is AlfaClassExtReportSettings repSettings)
		{
			aNode.Text = $"{repSettings.ReportName} [{repSettings.AccessRight}]";
			aNode.Tag = repSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}

	private bool IsContentAreaSubEntry(TreeNode aNode)
	{
		// True only for an entry whose parent is an entry and whose grandparent is an object view,
		// meaning second-level entries under a content area.
		if (aNode.Tag is AlfaViewEntry
		    && aNode.Parent != null && aNode.Parent.Tag is AlfaViewEntry
		                            && aNode.Parent.Parent != null && aNode.Parent.Parent.Tag is AlfaObjectViewDef)
			return true;
		return false;
	}
	private bool IsContentRepositoryEntry(TreeNode aNode)
	{
		// True for any node holding an entry flagged as a system repository item, wherever that
		// node sits.
		var vew = aNode.Tag as AlfaViewEntry;
		if (vew is not null && vew.IsSystemRepoItem)
			return true;
		return false;
	}
	private bool IsContentRepositoryEntryArray(TreeNode aNode)
	{
		// True only for an entry array placed directly under a class settings node.
		if (aNode.Tag is AlfaViewEntryArray
		    && aNode.Parent != null && aNode.Parent.Tag is AlfaClassSettings)
			return true;
		return false;
	}


	public void RescanClassSettingsRepoItemsNode(TreeNode aNode, object aSelObj)
	{
		var item = (AlfaClassSettings)aNode.Parent.Parent.Tag;
		// The grandparent must be the class settings node. The category Tag is refreshed to
		// SystemContentRepoItems before any change to this node.
		aNode.Parent.Tag = item.SystemContentRepoItems;
		if (aSelObj is AlfaViewEntry repSettings)
		{
			aNode.Text = repSettings.Name ?? "";
			aNode.Tag = repSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}

	public void RescanClassSettingsOperNode(TreeNode aNode, object aSelObj)
	{
		var item = (AlfaClassSettings)aNode.Parent.Parent.Tag;
		// The caption uses AccessRight, for example "Delete [Full]".
		aNode.Parent.Tag = item.Operations;
		if (aSelObj is ClassOperSettings operSettings)
		{
			aNode.Text = operSettings.OperName + " [" + operSettings.AccessRight + "]";
			aNode.Tag = operSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}

	public void RescanClassButtonSettingsNode(TreeNode aNode, object aSelObj)
	{
		// The node sits three levels down (settings, presentation-object category, PO settings,
		// button). Tag falls back to POSettings unless aSelObj is a ClassButtonSettings. Owner
		// "Doc" gives "Save [Doc] [Full]"; a blank owner gives "Save [Full]".
		var item = (AlfaClassSettings)aNode.Parent.Parent.Parent.Tag;
		aNode.Tag = item.POSettings;
		if (aSelObj is ClassButtonSettings buttonSettings)
		{
			var text = buttonSettings.OperName + (string.IsNullOrWhiteSpace(buttonSettings.OwnerName) ? "" : " [" + buttonSettings.OwnerName + "]") + " [" + buttonSettings.AccessRight + "]";
			aNode.Text = text;
			aNode.Tag = buttonSettings;
			SelectedNode = aNode;
			aNode.EnsureVisible();
		}
	}

	private void BuildClassSettingsSubNode(TreeNode aParent, object aSelObj)
	{
		var aClassSettings = aParent.Tag as AlfaClassSettings;
		// Clears the node and rebuilds twelve category nodes in a fixed order. The rescan methods
		// later find their collections through the Tags set here.
		aParent.Nodes?.Clear();
		TreeNode grNode = null;

		// Item1 of the parsed class name is used to look up the class whose property metadata
		// splits the settings below.
		var clsName = AlfaClass.ParseClassName(aClassSettings.ClassName).Item1;
		var cls = ms.FindClassByName(clsName);

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.Properties));
		grNode.Tag = CLASS_SETTINGS_PROPERTIES_TAG;
		// "== false" and "?? false" both reject a null lookup. So a property setting whose name
		// isn't found on the class appears in neither the plain nor the calculated group.
		foreach (var propSettings in aClassSettings.Properties.Where(el => cls.GetProperty(el.PropName)?.IsCalculated == false))
			CreateClassPropSettingsNode(grNode, propSettings, aSelObj);
		//Вычисляемые свойства
		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.CalculatedProperties));
		// These two categories get tag constants instead of a collection, since both draw on the
		// same Properties list.
		grNode.Tag = CLASS_SETTINGS_CALCULATED_PROPERTIES_TAG;
		foreach (var propSettings in aClassSettings.Properties.Where(el => cls.GetProperty(el.PropName)?.IsCalculated ?? false))
			CreateClassPropSettingsNode(grNode, propSettings, aSelObj);

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.PropertyGroups));
		grNode.Tag = aClassSettings.PropertyGroups;
		aClassSettings.PropertyGroups.DoForEach(s =>
		{
			CreateClassPropGroupNode(grNode, s, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.ClassOperations));
		grNode.Tag = aClassSettings.Operations;
		aClassSettings.Operations.DoForEach(s =>
		{
			CreateClassOperSettingsNode(grNode, s, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.PresentationObjects));
		grNode.Tag = aClassSettings.POSettings;
		aClassSettings.POSettings.DoForEach(s =>
		{
			CreateClassPOSettingsNode(grNode, s, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.ContentAreas));
		grNode.Tag = aClassSettings.ContentAreas;
		aClassSettings.ContentAreas.DoForEach(s =>
		{
			CreateContentAreaSettingsNode(grNode, s, aSelObj);
		});

		// Views, Reports, Editors and CustomEditors all use CreateClassViewSettingsNode, so they
		// get the same node shape.
		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.Views));
		grNode.Tag = aClassSettings.Views;
		aClassSettings.Views.DoForEach(v =>
		{
			CreateClassViewSettingsNode(grNode, v, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.Reports));
		grNode.Tag = aClassSettings.Reports;
		aClassSettings.Reports.DoForEach(r =>
		{
			CreateClassViewSettingsNode(grNode, r, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.Editors));
		grNode.Tag = aClassSettings.Editors;
		aClassSettings.Editors.DoForEach(v =>
		{
			CreateClassViewSettingsNode(grNode, v, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.CustomEditors));
		grNode.Tag = aClassSettings.CustomEditors;
		aClassSettings.CustomEditors.DoForEach(v =>
		{
			CreateClassViewSettingsNode(grNode, v, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.DataWorkbenchExtensionGroups.GetDescription()));
		grNode.Tag = aClassSettings.ExtensionReports;
		aClassSettings.ExtensionReports.DoForEach(s =>
		{
			CreateClassExtReportSettingsNode(grNode, s, aSelObj);
		});

		grNode = aParent.Nodes.Add(Tr.Translate(AlfaUIControlTexts.SystemContentRepository.GetDescription()));
		grNode.Tag = aClassSettings.SystemContentRepoItems;
		// An item whose view implements IIxviDexInfo is left out when the license manager reports
		// that its workspaces don't match.
		foreach (var entry in aClassSettings.SystemContentRepoItems)
		{
			var def = VM.GetObjectViewEntryView(entry);
			if (def is IIxviDexInfo ti && !ms.LicenseManager.IsMatchWorkspaces(ti))
				continue;
			CreateClassSystemContentRepoItemsNode(grNode, entry, aSelObj);
		}
	}

	private TreeNode CreateClassPropSettingsNode(TreeNode aParent, AlfaClassPropSettings propSet, object aSelObj)
	{
		var node = aParent.Nodes.Add($"{propSet.PropName} [{propSet.AccessRight}]");
		node.Tag = propSet;
		if ((object)propSet == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}

		return node;
	}
	private TreeNode CreateClassPropGroupNode(TreeNode aParent, AlfaClassPropGroups propSet, object aSelObj)
	{
		var node = aParent.Nodes.Add(propSet.Name ?? "");
		node.Tag = propSet;
		if ((object)propSet == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}

		return node;
	}

	private TreeNode CreateClassSystemContentRepoItemsNode(TreeNode aParent, AlfaViewEntry entry, object aSelObj)
	{
		// Null items produce no node and return null.
		if (entry == null)
			return null;
		var node = aParent.Nodes.Add(entry.Name ?? "");
		node.Tag = entry;
		if ((object)entry == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}

		return node;
	}
	private TreeNode CreateClassExtReportSettingsNode(TreeNode aParent, AlfaClassExtReportSettings repSet, object aSelObj)
	{
		var node = aParent.Nodes.Add($"{repSet.ReportName} [{repSet.AccessRight}]");
		node.Tag = repSet;
		if ((object)repSet == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}

		return node;
	}

	private TreeNode CreateClassOperSettingsNode(TreeNode aParent, ClassOperSettings operSet, object aSelObj)
	{
		TreeNode node = null;

		node = aParent.Nodes.Add(operSet.OperName + " [" + operSet.AccessRight_Design + "]");
		node.Tag = operSet;
		if ((object)operSet == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}
		return node;
	}

	private TreeNode CreateClassPOSettingsNode(TreeNode aParent, ClassPOSettings poSet, object aSelObj)
	{
		var node = aParent.Nodes.Add(poSet.Name ?? "");
		node.Tag = poSet;
		BuildPOSettingsSubnodes(node, aSelObj);
		return node;
	}

	private void BuildPOSettingsSubnodes(TreeNode caSetNode, object aSelObj)
	{
		caSetNode.Nodes.Clear();
		var poSet = caSetNode.Tag as ClassPOSettings;
		// Button nodes are added without any selection check.
		poSet.ButtonSettings.ForEach(poSet =>
		{
			CreateClassPOButtonsSettingsNode(caSetNode, poSet);
		});
		if ((object)poSet == aSelObj)
		{
			SelectedNode = caSetNode;
			caSetNode.EnsureVisible();
		}
	}

	private void CreateClassPOButtonsSettingsNode(TreeNode pageNode, ClassButtonSettings itSet)
	{
		// IsContentAreaButton picks the bare operation name; otherwise GetOperName adds the owner
		// and access right.
		var txt = IsContentAreaButton(pageNode) ? itSet.OperName : GetOperName(itSet);
		var node = pageNode.Nodes.Add(txt);
		node.Tag = itSet;
	}

	/// <summary>
	/// OperName "Print", OwnerName "Inv" and AccessRight "Read" give "Print [Inv] [Read]"; a blank
	/// or whitespace owner drops the middle bracket.
	/// </summary>
	private static string GetOperName(ClassButtonSettings itSet)
	{
		return
			itSet.OperName + (string.IsNullOrWhiteSpace(itSet.OwnerName) ? "" : " [" + itSet.OwnerName + "]")
			         + " [" + itSet.AccessRight + "]";
	}

	private TreeNode CreateClassViewSettingsNode(TreeNode aParent, ClassViewSettings vSet, object aSelObj)
	{
		var node = aParent.Nodes.Add(vSet.Name ?? "");
		node.Tag = vSet;
		BuildClassViewSettingsSubnodes(node, aSelObj);
		return node;
	}

	private void BuildClassViewSettingsSubnodes(TreeNode caSetNode, object aSelObj)
	{
		caSetNode.Nodes.Clear();
		var caSet = caSetNode.Tag as ClassViewSettings;
		// Control settings come first, then presentation objects, and each of those gets its own
		// button children.
		caSet.Controls.ForEach(vcSet =>
		{
			CreateClassViewControlSettingsNode(caSetNode, vcSet, aSelObj);
		});
		caSet.POSettings.ForEach(poSet =>
		{
			CreateClassPOSettingsNode(caSetNode, poSet, aSelObj);
		});

		if ((object)caSet == aSelObj)
		{
			SelectedNode = caSetNode;
			caSetNode.EnsureVisible();
		}
	}

	private void CreateClassViewControlSettingsNode(TreeNode pageNode, ClassViewControlSettings vcSet, object aSelObj = null)
	{
		var node = pageNode.Nodes.Add($"{vcSet.Name} [{vcSet.AccessRight}]");
		node.Tag = vcSet;
		if ((object)vcSet == aSelObj)
		{
			SelectedNode = node;
			node.EnsureVisible();
		}
	}

	private TreeNode CreateContentAreaSettingsNode(TreeNode aParent, ClassContentAreaSettings caSet, object aSelObj)
	{
		var node = aParent.Nodes.Add(caSet.Name ?? "");
		node.Tag = caSet;
		BuildContentAreaSettingsSubnodes(node, aSelObj);
		return node;
	}

	private void BuildContentAreaSettingsSubnodes(TreeNode caSetNode, object aSelObj)
	{
		// Children come in the order workspaces, pages, buttons. Only the content area node itself
		// is checked against aSelObj.
		caSetNode.Nodes.Clear();
		var caSet = caSetNode.Tag as ClassContentAreaSettings;
		caSet.Workspaces.ForEach(wsSet =>
		{
			CreateContentWorkspaceSettingsNode(caSetNode, wsSet);
		});
		caSet.Pages.ForEach(paSet =>
		{
			CreateContentPageSettingsNode(caSetNode, paSet);
		});
		caSet.ButtonSettings.ForEach(poSet =>
		{
			CreateClassPOButtonsSettingsNode(caSetNode, poSet);
		});
		if ((object)caSet == aSelObj)
		{
			SelectedNode = caSetNode;
			caSetNode.EnsureVisible();
		}
	}

	private void CreateContentWorkspaceSettingsNode(TreeNode caSetNode, ClassObjectViewWorkspaceSettings wsSet)
	{
		// The caption joins name and access right, and each workspace item becomes a child node;
		// none of these nodes is checked for selection.
		var wsNode = caSetNode.Nodes.Add($"{wsSet.Name} [{wsSet.AccessRight}]");
		wsNode.Tag = wsSet;
		wsSet.Items.ForEach(itSet =>
		{
			CreateContentItemSettingsNode(wsNode, itSet);
		});
	}
}
