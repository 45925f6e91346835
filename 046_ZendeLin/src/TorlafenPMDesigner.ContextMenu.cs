// C# source file
namespace ZendeLin
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.IO;
	using Newtonsoft.Json;
	using AlfaCore;
	using static AlfaCore.Data;
	using AlfaCore.DataWorkbench;
	using QuanoLix;
	using PrideRen;
	using PrideRen.Expand;
	using MibeNor;

	public partial class AlfaPMDesigner : ZendeLin.ExpandWeb_Old.ExpandDesignerBase_OLD
	{
		/// <summary>
		/// Rebuilds the children of a class-settings node. It clears any existing child nodes, then
		/// adds one translated "Properties" group node tagged with the settings' property
		/// collection, and fills that group with one child per property setting, passing aSelObj
		/// through to each. aParent.Tag must be an AlfaClassSettings; otherwise cs is null and
		/// reading its Properties throws.
		/// </summary>
		private void BuildClassSettingsPropsNode(AlfaExplNode aParent, object aSelObj)
		{
			AlfaClassSettings cs = aParent.Tag as AlfaClassSettings;
			// Nodes is cast to a List so it can be cleared in place, which keeps a repeated
			// rebuild from adding a second set of children.
			if (aParent.Nodes != null)
				((List<AlfaExplNode>) aParent.Nodes).Clear();

			AlfaExplNode grNode = aParent.CreateNode(AlfaCore.Tr.Translate("Properties")) as AlfaExplNode;
			grNode.Tag = cs.Properties;
			grNode.Picture = "Attribute";
			grNode.HasMenu = true;
			cs.Properties.DoForEach((s) => CreateClassPropSettingsNode(grNode, s, aSelObj));
		}		

		public void OnNodeMethodChanged(object sender, AlfaDEventArgs e)
		{
			return;
		}

		/// <summary>
		/// Walks up the ancestors, starting at the parent, so the node itself is never tested. It
		/// returns the Tag of the nearest ancestor tagged with an AlfaObjectViewDef, or null when
		/// the root is passed without a match.
		/// </summary>
		private QuanoLix.AlfaObjectViewDef GetParentObjectView(AlfaExplNode aNode)
		{
			QuanoLix.AlfaObjectViewDef ret = null;

			for (AlfaExplNode p = aNode.Parent as AlfaExplNode; p != null; p = p.Parent as AlfaExplNode)
			{
				if (p.Tag is QuanoLix.AlfaObjectViewDef)
				{
					ret = p.Tag as QuanoLix.AlfaObjectViewDef;
					break;
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Builds a node's context menu in a fixed order: object-specific entries, then Save As,
		/// then cut/copy/paste/delete, then navigation. Each edit entry is added only when its
		/// CanCreate check passes for aNode. The Ce method it is then handed sets its Enabled state
		/// from the currently selected node, not from aNode. A null node leaves the menu untouched.
		/// </summary>
		public void FillContextMenu(PrideRen.Expand.WebDesignerMenu aMenu, AlfaExplNode aNode)
		{
			if (aNode == null)
				return;

			FillObjectContextMenu(aMenu, aNode);

			WebDesignerMenuItem item = null;
			// Save As appears only in design mode, for tagged nodes that are not secondary views,
			// and is followed by a separator.
			if (aNode.Tag != null && IsDesignMode && !(aNode.Tag is SecondaryViewDef))
			{
				item = aMenu.AddItem(AlfaCore.Tr.Translate("Save As..."), "CmSaveAs");
				aMenu.AddSeparator();
			}

			if (CanCreateCutEntry(aNode))
			{
				// The cut item's enabled state is decided by the same rules as deletion.
				item = aMenu.CreateCutItem();
				CeDelete(item);
			}

			if (CanCreateCopyEntry(aNode))
			{
				item = aMenu.CreateCopyItem();
				CeCopy(item);
			}

			if (CanCreatePasteEntry(aNode))
			{
				item = aMenu.CreatePasteItem();
				CePaste(item);
			}

			if (CanCreateDeleteEntry(aNode))
			{
				item = aMenu.CreateDeleteItem();
				CeDelete(item);
			}

			aMenu.CreateNavigationMenu();
		}

		/// <summary>
		/// Decides whether Paste is enabled. It stays disabled when nothing is selected, when a
		/// class-settings node is selected in design-light mode, or when the clipboard is blank or
		/// whitespace. Otherwise the clipboard text is written into a UTF-8 memory stream and
		/// wrapped in an XmlTextReader, after which the item is enabled. For non-developers it is
		/// then narrowed by the accessibility of the matching definition. Exceptions are logged at
		/// debug level and leave Enabled as it stood when they occurred.
		/// </summary>
		public void CePaste(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			AlfaExplNode sNode = this.SelectedNode;
			if (sNode == null)
			{
				return;
			}

			if (IsDesignLightMode)
			{
				// We should not do any paste where tag is TorlafenClassSettings
				if (sNode.Tag is AlfaClassSettings)
					return;
			}

			if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
				return;

			MemoryStream ms = null;
			try
			{
				ms = new MemoryStream(1024);
				StreamWriter writer = new StreamWriter(ms, System.Text.Encoding.UTF8);
				writer.Write(ModelSource.ExpandManager.Clipboard);
				writer.Flush();
				// Rewinds so the reader starts at the first byte written rather than at the end of
				// the stream.
				ms.Position = 0;
				XmlTextReader xr = new XmlTextReader(ms);

				if (xr != null)
				{
					anItem.Enabled = true;

					if (!this.ms.ExpandManager.IsDeveloper)
					{
						// The first of these lookups that finds a definition decides the result
						// and returns; the later checks are never consulted.
						AlfaObjectViewDef viewObject = GetObjectView(sNode);
						if (viewObject != null)
						{
							anItem.Enabled = viewObject.IsPublic;
							return;
						}
						if (sNode.Tag is AlfaViewDef)
						{
							anItem.Enabled = ((AlfaViewDef)sNode.Tag).IsPublic;
							return;
						}
						if (sNode.Parent != null)
						{
							if (GetSelectorDefFromNode(sNode) != null)
							{
								anItem.Enabled = ((AlfaSelectorDef)sNode.Parent.Tag).IsPublic;
								return;
							}
							AlfaViewDef svDef = GetViewDefFromNode(sNode);
							if (svDef != null)
							{
								anItem.Enabled = svDef.IsPublic;
								return;
							}
						}
						// Presentations, presentation items and buttons take the IsPublic of the
						// selector found for them, and stay disabled when no selector is found.
						if (SelectedNode.Tag is AlfaPresentationDef)
						{
							AlfaSelectorDef aselDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = aselDef != null ? aselDef.IsPublic : false;
						}
						else if (SelectedNode.Tag is AlfaPresentationItemDef)
						{
							AlfaSelectorDef selDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = selDef != null ? selDef.IsPublic : false;
						}
						else if (SelectedNode.Tag is AlfaButton)
						{
							AlfaSelectorDef fsDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = fsDef != null ? fsDef.IsPublic : false;
						}
						else if(sNode.Tag is AlfaGuiScheme || sNode == styleRoot)
						{
							bool enabled = true;
							anItem.Enabled = enabled;
						}
						else if (sNode.Tag is IAlfaDesignLightInfo)
						{
							// Kolla om den enable;as
							anItem.Enabled = ((IAlfaDesignLightInfo)sNode.Tag).Accessibility == AlfaAccessibility.Public;
						}
					}
				}
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.DesignTime, e.Message, e);
			}
			finally
			{
				// Closing in finally releases the stream even when writing, reading or a lookup
				// throws.
				if (ms != null)
					ms.Close();
			}
		}

		/// <summary>
		/// Decides whether Delete, and Cut, are enabled. A view directly under a selector class
		/// entry is never deletable, and in full design mode everything else is. In design-light
		/// mode the item starts disabled and follows the accessibility of the selected definition
		/// or of the definition that owns it. When neither mode is active, Enabled is left as it
		/// was.
		/// </summary>
		public void CeDelete(WebDesignerMenuItem anItem)
		{
			if (SelectedNode.Tag is AlfaViewDef && SelectedNode.Parent.Tag is AlfaSelectorClassEntry)
			{
				anItem.Enabled = false;
			}
			else if (IsDesignMode)
			{
				anItem.Enabled = true;
			}
			else if (IsDesignLightMode)
			{
				anItem.Enabled = false;
				if(SelectedNode != null && SelectedNode.Tag != null)
				{
					// Visibility rules are always deletable in light mode.
					if(SelectedNode.Tag is AlfaVisibilityRule)
					{
						anItem.Enabled = true;
					}
					else if (SelectedNode.Tag is AlfaTextTemplate)
					{
						AlfaTextTemplate tempTextTemplate = (AlfaTextTemplate)SelectedNode.Tag;

						anItem.Enabled = tempTextTemplate.Accessibility == AlfaAccessibility.Public;

					}
					// This starts a second if chain rather than an else-if, so tags handled above
					// are tested again against every branch below. Locale texts and queries take
					// their rights from the parent text template and are deletable unless it is
					// Private.
					if(SelectedNode.Tag is AlfaLocaleTextTemplate)
					{
						AlfaTextTemplate tempTextTemplate = (AlfaTextTemplate)((AlfaExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = (tempTextTemplate.Accessibility != AlfaAccessibility.Private);

					}
					else if(SelectedNode.Tag is AlfaTextTemplateQuery)
					{
						AlfaTextTemplate tempTextTemplate = (AlfaTextTemplate)((AlfaExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = (tempTextTemplate.Accessibility != AlfaAccessibility.Private);

					}
					else if(SelectedNode.Tag is AlfaObjectViewDef)
					{
						AlfaObjectViewDef objectViewDef = (AlfaObjectViewDef)SelectedNode.Tag;

						anItem.Enabled = objectViewDef.IsPublic;
						 
					}
					else if(SelectedNode.Tag is AlfaClassPropSettings)
					{
						// Property settings sit two levels below their class settings, with the
						// "Properties" group node built by BuildClassSettingsPropsNode in between.
						// That is why the grandparent's Tag holds the owning AlfaClassSettings.
						AlfaClassSettings clSettings = (AlfaClassSettings)((AlfaExplNode)SelectedNode.Parent.Parent).Tag;

						anItem.Enabled = clSettings.IsPublic;

					}
					else if (SelectedNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(SelectedNode))
					{
						// The object view takes precedence and allows deletion when it is public
						// or protected. Only when none is found does the workspace's IsPublic
						// decide, and if neither exists the item stays disabled.
						AlfaObjectViewDef objectViewDef = GetObjectView(SelectedNode);
						if (objectViewDef != null)
						{
							anItem.Enabled = objectViewDef.IsPublic() || objectViewDef.IsProtected();
						}
						else
						{
							AlfaWorkSpaceDef wsDef = GetWorkspace(SelectedNode);
							if (wsDef != null)
							{
								anItem.Enabled = wsDef.IsPublic;
							}
						}
					}
					else if(SelectedNode.Tag is AlfaViewDef || IsViewEntryGraphicView(SelectedNode))
					{
						AlfaObjectViewDef objectViewDef = GetObjectView(SelectedNode);
						// For views, the parent node's workspace is checked first, then the object
						// view, then the graphic view itself; the first one found decides.
						AlfaWorkSpaceDef wsDef = GetWorkspace((AlfaExplNode)SelectedNode.Parent);

						if (wsDef != null)
						{
							anItem.Enabled = wsDef.IsPublic;
						}
						else if (objectViewDef != null)
						{
							anItem.Enabled = objectViewDef.IsPublic() || objectViewDef.IsProtected();
						}
						else
						{
							AlfaViewDef avDef = GetGraphicView(SelectedNode);
							if (avDef != null)
							{
								anItem.Enabled = avDef.IsPublic;
							}
						}


					}
					else if (SelectedNode.Tag is AlfaIconGroupDef)
					{
						AlfaIconGroupDef parentDef = (AlfaIconGroupDef)SelectedNode.Tag;

						anItem.Enabled = parentDef.Accessibility == AlfaAccessibility.Public;
					}
					else if (SelectedNode.Tag is AlfaIconDef)
					{
						AlfaIconGroupDef parentDef = (AlfaIconGroupDef)((AlfaExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = parentDef.Accessibility == AlfaAccessibility.Protected;
					}
					else if (SelectedNode.Tag is DataWorkbenchDef)
					{
						DataWorkbenchDef wbDef = (DataWorkbenchDef)SelectedNode.Tag;

						anItem.Enabled = AlfaDesignLightInfoUtiliies.IsPublic(wbDef);
					}
					else if (SelectedNode.Tag is AlfaWizardDef)
					{
						AlfaWizardDef wbDef = (AlfaWizardDef)SelectedNode.Tag;

						anItem.Enabled = wbDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaWizardStep)
					{
						// Wizard steps, checks, conditions and actions are deletable whenever
						// their wizard, reached through GetWizardNode, is not Private.
						AlfaWizardDef wbDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is AlfaWizardCheck)
					{
						AlfaWizardDef wbDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is AlfaWizardCondition)
					{
						AlfaWizardDef wbDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is AlfaWizardAction)
					{
						AlfaWizardDef wbDef = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is AlfaXmlObject)
					{
						AlfaXmlObject xmlObjDef = (AlfaXmlObject)SelectedNode.Tag;

						anItem.Enabled = xmlObjDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaClassSettings)
					{
						AlfaClassSettings clSettings = (AlfaClassSettings)SelectedNode.Tag;

						anItem.Enabled = clSettings.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaViewScheme)
					{
						AlfaViewScheme vSchemeDef = (AlfaViewScheme)SelectedNode.Tag;

						anItem.Enabled = vSchemeDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaSolutionManagerDef)
					{
						AlfaSolutionManagerDef viewDef = (AlfaSolutionManagerDef)SelectedNode.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaObjectCockpitDef)
					{
						AlfaObjectViewDef viewDef = (AlfaObjectViewDef)SelectedNode.Parent.Tag;
						anItem.Enabled = viewDef.IsPublic() || viewDef.IsProtected();
					}
					else if (SelectedNode.Tag is SecondaryViewDef)
					{
						// Secondary views take their rights from their container. Under a cockpit
						// that is the owning object view one level further up; otherwise it is the
						// wizard directly above, or the wizard above the step. Under any other
						// parent the item stays disabled.
						if (SelectedNode.Parent.Tag is AlfaObjectCockpitDef)
						{
							AlfaObjectViewDef viewDef = (AlfaObjectViewDef)SelectedNode.Parent.Parent.Tag;
							anItem.Enabled = viewDef.IsPublic() || viewDef.IsProtected();
						}else if (SelectedNode.Parent.Tag is AlfaWizardDef)
						{
							AlfaWizardDef wDef = (AlfaWizardDef)SelectedNode.Parent.Tag;
							anItem.Enabled = wDef.IsPublic || wDef.IsProtected;
						}
						else if (SelectedNode.Parent.Tag is AlfaWizardStep)
						{
							AlfaWizardDef wDef = (AlfaWizardDef)SelectedNode.Parent.Parent.Tag;
							anItem.Enabled = wDef.IsPublic || wDef.IsProtected;
						}
					}
					else if (SelectedNode.Tag is AlfaViewEntry)
					{
						AlfaObjectViewDef viewDef = GetObjectView(SelectedNode);
						if (viewDef != null)
						{
							anItem.Enabled = viewDef.IsPublic() || viewDef.IsProtected();
						}
					}
					else if (SelectedNode.Tag is AlfaObjectCockpitViewEntry)
					{
						AlfaObjectViewDef viewDef = GetObjectView(SelectedNode);
						if (viewDef != null)
						{
							anItem.Enabled = viewDef.IsPublic() || viewDef.IsProtected();
						}
					}
					else if (SelectedNode.Tag is ProfilePropertyDef || SelectedNode.Tag is ProfileGroupDef)
					{
						// Profile properties and groups use the object view from
						// GetObjectViewNode; public or protected allows deletion.
						AlfaObjectViewDef viewDef = (AlfaObjectViewDef)GetObjectViewNode(SelectedNode).Tag;
						anItem.Enabled = viewDef.IsPublic() || viewDef.IsProtected();
					}
					else if (SelectedNode.Tag is AlfaSelectorDef)
					{
						AlfaSelectorDef viewDef = (AlfaSelectorDef)SelectedNode.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaSelectorClassEntry)
					{
						AlfaSelectorDef viewDef = (AlfaSelectorDef)SelectedNode.Parent.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is AlfaPresentationDef || SelectedNode.Tag is AlfaPresentationItemDef || SelectedNode.Tag is AlfaButton)
					{
						// When a view node is found, CanEditView decides. Otherwise the object
						// view decides: buttons need it only non-private, while presentations and
						// their items need it public.
						AlfaExplNode arn = GetViewNode(SelectedNode);
						if (arn != null)
						{
							anItem.Enabled = CanEditView(arn);
						}
						else
						{
							AlfaObjectViewDef viewDef = GetObjectView(SelectedNode);
							if (viewDef != null)
							{
								if (SelectedNode.Tag is AlfaButton)
								{
									anItem.Enabled = !viewDef.IsPrivate();
								}
								else
								{
									anItem.Enabled = viewDef.IsPublic;
								}
							}
						}
					}
					else if(SelectedNode.Tag is DecisionTreeDef)
					{
						DecisionTreeDef parentDef = (DecisionTreeDef)SelectedNode.Tag;
						anItem.Enabled = parentDef.IsPublic;
					}
					else if(SelectedNode.Tag is DecisionTreeNodeDef || SelectedNode.Tag is DecisionTreeBranchDef)
					{
						// Decision tree nodes and branches are deletable only when their tree is
						// found and is not Private.
						DecisionTreeDef parentDef = this.GetCurrentDecisionTree(SelectedNode);
						anItem.Enabled = (parentDef != null && !parentDef.IsPrivate);
					}
					else if(SelectedNode.Tag is VisualizationItem)
					{
						VisualizationItem vizDef = (VisualizationItem)SelectedNode.Tag;

						anItem.Enabled = vizDef.IsPublic;
					}
					else if(SelectedNode.Tag is AlfaGuiScheme)
					{
						
						// The default GUI scheme cannot be deleted; any other scheme can.
						anItem.Enabled = !((AlfaGuiScheme)SelectedNode.Tag).Default;
					}
					else if(SelectedNode.Tag is AlfaConditionDef conditionDef)
					{
						anItem.Enabled = conditionDef.IsPublic;
					}
				}
			}
		}

		/// <summary>
		/// Copy is enabled only for a selected node whose Tag implements IAlfaXmlSerializable. A
		/// string Tag is rejected before that test.
		/// </summary>
		public void CeCopy(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			AlfaExplNode sNode = this.SelectedNode;
			if (sNode == null || sNode.Tag is string)
				return;

			if (sNode.Tag is IAlfaXmlSerializable)
			{
				anItem.Enabled = true;
			}
		}

		/// <summary>
		/// Enables the item only for a wizard, view entry or object definition that has no unsaved
		/// changes and is either public or being edited in full design mode. Wizards also need a
		/// non-empty Reference and at least one step, and they test not-private instead of public.
		/// Example: a saved Protected wizard with a reference and 2 steps, outside design mode, is
		/// enabled because it is not private. A view entry whose view cannot be resolved, or any
		/// other tag, stays disabled.
		/// </summary>
		private void CeConfigureEnabler(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			object tag = this.SelectedNode.Tag;
			if (tag is AlfaWizardDef)
			{
				AlfaWizardDef wizDef = tag as AlfaWizardDef;
				anItem.Enabled = !AlfaReference.IsNullOrEmpty(wizDef.Reference) && 
					!wizDef.Changed &&
					wizDef.Steps.Count > 0 && 
					(IsDesignMode || !wizDef.IsPrivate);
			}
			else if (tag is AlfaViewEntry)
			{
				AlfaViewDef view = GetViewDefFromNode(this.SelectedNode);
				if (view != null)
				{
					anItem.Enabled = !view.Changed && (IsDesignMode || view.IsPublic);
				}
			}
			else if (tag is AlfaObjectDef)
			{
				AlfaObjectDef objDef = tag as AlfaObjectDef;

				anItem.Enabled = !objDef.Changed && (IsDesignMode || objDef.IsPublic);
			}
		}
	}
}
