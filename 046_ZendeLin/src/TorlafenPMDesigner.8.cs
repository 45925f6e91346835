// C# source file
namespace ZendeLin
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.IO;
	using Newtonsoft.Json;
	using TorlafenCore;
	using TorlafenCore.Data;
	using TorlafenCore.DataWorkbench;
	using QuanoLix;
	using PrideRen;
	using PrideRen.Expand;
	using MibeNor;

	public partial class TorlafenPMDesigner : ZendeLin.ExpandWeb_Old.ExpandDesignerBase_OLD
	{
		/// <summary>
		/// Rebuilds the "Properties" group under a class settings node, with one child per property
		/// setting; aSelObj is handed to each child builder.
		/// </summary>
		private void BuildClassSettingsPropsNode(TorlafenExplNode aParent, object aSelObj)
		{
			TorlafenClassSettings cs = aParent.Tag as TorlafenClassSettings;
			// Existing children are cleared first so that calling this again for the same parent
			// does not duplicate the group node.
			if (aParent.Nodes != null)
				((List<TorlafenExplNode>) aParent.Nodes).Clear();

			TorlafenExplNode grNode = aParent.CreateNode(TorlafenCore.Tr.Translate("Properties")) as TorlafenExplNode;
			grNode.Tag = cs.Properties;
			grNode.Picture = "Attribute";
			grNode.HasMenu = true;
			cs.Properties.DoForEach((s) => CreateClassPropSettingsNode(grNode, s, aSelObj));
		}		

		public void OnNodeMethodChanged(object sender, TorlafenDEventArgs e)
		{
			return;
		}

		/// <summary>
		/// Walks upward starting at the parent, so the node's own tag is never considered; returns
		/// the nearest ancestor object view, or null when no ancestor has one.
		/// </summary>
		private QuanoLix.TorlafenObjectViewDef GetParentObjectView(TorlafenExplNode aNode)
		{
			QuanoLix.TorlafenObjectViewDef ret = null;

			for (TorlafenExplNode p = aNode.Parent as TorlafenExplNode; p != null; p = p.Parent as TorlafenExplNode)
			{
				if (p.Tag is QuanoLix.TorlafenObjectViewDef)
				{
					ret = p.Tag as QuanoLix.TorlafenObjectViewDef;
					break;
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Menu order: object entries, then Save As, cut, copy, paste, delete, then navigation.
		/// Each clipboard entry is only added when its CanCreate check passes, and is then enabled
		/// or disabled by the matching Ce method.
		/// </summary>
		public void FillContextMenu(WebDesignerMenu aMenu, TorlafenExplNode aNode)
		{
			if (aNode == null)
				return;

			FillObjectContextMenu(aMenu, aNode);

			WebDesignerMenuItem item = null;
			// Save As is offered only in full design mode and never for a SecondaryViewDef node.
			if (aNode.Tag != null && IsDesignMode && !(aNode.Tag is SecondaryViewDef))
			{
				item = aMenu.AddItem(TorlafenCore.Tr.Translate("Save As..."), "CmSaveAs");
				aMenu.AddSeparator();
			}

			if (CanCreateCutEntry(aNode))
			{
				// The cut entry is enabled by the delete rules, because a cut removes the item
				// from its current place.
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
		/// Starts disabled and only becomes enabled when a node is selected and the shared
		/// clipboard holds non-blank text. Outside developer mode the result is then narrowed by
		/// the accessibility of the nearest owning definition.
		/// </summary>
		public void CePaste(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			TorlafenExplNode sNode = this.SelectedNode;
			if (sNode == null)
			{
				return;
			}

			// In design light mode nothing is pasted onto a class settings node.
			if (IsDesignLightMode)
			{
				// We should not do any paste where tag is TorlafenClassSettings
				if (sNode.Tag is TorlafenClassSettings)
					return;
			}

			if (string.IsNullOrWhiteSpace(ModelSource.ExpandManager.Clipboard))
				return;

			MemoryStream ms = null;
			try
			{
				// The clipboard string is written as UTF-8 into a memory stream so it can be fed
				// to an XmlTextReader.
				ms = new MemoryStream(1024);
				StreamWriter writer = new StreamWriter(ms, System.Text.Encoding.UTF8);
				writer.Write(ModelSource.ExpandManager.Clipboard);
				writer.Flush();
				// The stream must be rewound after writing, or the reader would start at the end
				// and see no content.
				ms.Position = 0;
				XmlTextReader xr = new XmlTextReader(ms);

				// Constructing the reader does not parse anything, so any non-blank clipboard text
				// reaches this point.
				if (xr != null)
				{
					anItem.Enabled = true;

					// Developers keep the entry enabled. For others the checks run in a fixed
					// order and the first match wins: an enclosing object view, then the node's
					// own view, then selector or view found through the parent, then the tag type.
					if (!this.ms.ExpandManager.IsDeveloper)
					{
						TorlafenObjectViewDef viewObject = GetObjectView(sNode);
						if (viewObject != null)
						{
							anItem.Enabled = viewObject.IsPublic;
							return;
						}
						if (sNode.Tag is TorlafenViewDef)
						{
							anItem.Enabled = ((TorlafenViewDef)sNode.Tag).IsPublic;
							return;
						}
						if (sNode.Parent != null)
						{
							if (GetSelectorDefFromNode(sNode) != null)
							{
								anItem.Enabled = ((TorlafenSelectorDef)sNode.Parent.Tag).IsPublic;
								return;
							}
							TorlafenViewDef svDef = GetViewDefFromNode(sNode);
							if (svDef != null)
							{
								anItem.Enabled = svDef.IsPublic;
								return;
							}
						}
						if (SelectedNode.Tag is TorlafenPresentationDef)
						{
							TorlafenSelectorDef aselDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = aselDef != null ? aselDef.IsPublic : false;
						}
						else if (SelectedNode.Tag is TorlafenPresentationItemDef)
						{
							TorlafenSelectorDef selDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = selDef != null ? selDef.IsPublic : false;
						}
						else if (SelectedNode.Tag is TorlafenButton)
						{
							TorlafenSelectorDef fsDef = GetSelectorDefFromNode(SelectedNode);
							anItem.Enabled = fsDef != null ? fsDef.IsPublic : false;
						}
						else if(sNode.Tag is TorlafenGuiScheme || sNode == styleRoot)
						{
							bool enabled = true;
							anItem.Enabled = enabled;
						}
						else if (sNode.Tag is ITorlafenDesignLightInfo)
						{
							// Kolla om den enable;as
							anItem.Enabled = ((ITorlafenDesignLightInfo)sNode.Tag).Accessibility == TorlafenAccessibility.Public;
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failure while preparing the reader is only logged; the entry keeps whatever
				// Enabled value it had, which is false unless it was already set above.
				LogHelper.WriteDebug(LogSubjects.Designer, e.Message, e);
			}
			finally
			{
				// Closing the memory stream in finally releases it on both the success and the
				// exception path.
				if (ms != null)
					ms.Close();
			}
		}

		/// <summary>
		/// Also used for the cut entry. A view directly under a selector class entry can never be
		/// deleted, in any mode. Full design mode enables every other node. Design light mode
		/// starts disabled and enables only by the accessibility rules below.
		/// </summary>
		public void CeDelete(WebDesignerMenuItem anItem)
		{
			if (SelectedNode.Tag is TorlafenViewDef && SelectedNode.Parent.Tag is TorlafenSelectorClassEntry)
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
					if(SelectedNode.Tag is TorlafenVisibilityRule)
					{
						anItem.Enabled = true;
					}
					else if (SelectedNode.Tag is TorlafenTextTemplate)
					{
						TorlafenTextTemplate tempTextTemplate = (TorlafenTextTemplate)SelectedNode.Tag;

						anItem.Enabled = tempTextTemplate.Accessibility == TorlafenAccessibility.Public;

					}
					if(SelectedNode.Tag is TorlafenLocaleTextTemplate)
					{
						// A locale text or query belongs to the parent template, so deletion is
						// allowed unless that template is Private, which means Protected templates
						// qualify too. The template itself needs Public.
						TorlafenTextTemplate tempTextTemplate = (TorlafenTextTemplate)((TorlafenExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = (tempTextTemplate.Accessibility != TorlafenAccessibility.Private);

					}
					else if(SelectedNode.Tag is TorlafenTextTemplateQuery)
					{
						TorlafenTextTemplate tempTextTemplate = (TorlafenTextTemplate)((TorlafenExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = (tempTextTemplate.Accessibility != TorlafenAccessibility.Private);

					}
					else if(SelectedNode.Tag is TorlafenObjectViewDef)
					{
						TorlafenObjectViewDef objectViewDef = (TorlafenObjectViewDef)SelectedNode.Tag;

						anItem.Enabled = objectViewDef.IsPublic;
						 
					}
					else if(SelectedNode.Tag is TorlafenClassPropSettings)
					{
						// A property setting sits two levels below its class settings node, with
						// the "Properties" group node in between, so the owner is taken from the
						// grandparent.
						TorlafenClassSettings clSettings = (TorlafenClassSettings)((TorlafenExplNode)SelectedNode.Parent.Parent).Tag;

						anItem.Enabled = clSettings.IsPublic;

					}
					else if (SelectedNode.Tag is TorlafenWorkSpaceDef || IsViewEntryWorkspace(SelectedNode))
					{
						// An enclosing object view takes precedence over the workspace; object
						// views allow deletion when Public or Protected, workspaces only when
						// Public.
						TorlafenObjectViewDef objectViewDef = GetObjectView(SelectedNode);
						if (objectViewDef != null)
						{
							anItem.Enabled = objectViewDef.IsPublic || objectViewDef.IsProtected;
						}
						else
						{
							TorlafenWorkSpaceDef wsDef = GetWorkspace(SelectedNode);
							if (wsDef != null)
							{
								anItem.Enabled = wsDef.IsPublic;
							}
						}
					}
					else if(SelectedNode.Tag is TorlafenViewDef || IsViewEntryGraphicView(SelectedNode))
					{
						TorlafenObjectViewDef objectViewDef = GetObjectView(SelectedNode);
						// For a graphic view the workspace found from the parent wins over the
						// object view, and the view's own accessibility is used only when neither
						// exists.
						TorlafenWorkSpaceDef wsDef = GetWorkspace((TorlafenExplNode)SelectedNode.Parent);

						if (wsDef != null)
						{
							anItem.Enabled = wsDef.IsPublic;
						}
						else if (objectViewDef != null)
						{
							anItem.Enabled = objectViewDef.IsPublic || objectViewDef.IsProtected;
						}
						else
						{
							TorlafenViewDef avDef = GetGraphicView(SelectedNode);
							if (avDef != null)
							{
								anItem.Enabled = avDef.IsPublic;
							}
						}


					}
					else if (SelectedNode.Tag is TorlafenIconGroupDef)
					{
						TorlafenIconGroupDef parentDef = (TorlafenIconGroupDef)SelectedNode.Tag;

						anItem.Enabled = parentDef.Accessibility == TorlafenAccessibility.Public;
					}
					else if (SelectedNode.Tag is TorlafenIconDef)
					{
						TorlafenIconGroupDef parentDef = (TorlafenIconGroupDef)((TorlafenExplNode)SelectedNode.Parent).Tag;

						anItem.Enabled = parentDef.Accessibility == TorlafenAccessibility.Protected;
					}
					else if (SelectedNode.Tag is DataWorkbenchDef)
					{
						DataWorkbenchDef wbDef = (DataWorkbenchDef)SelectedNode.Tag;

						anItem.Enabled = TorlafenDesignLightInfoUtiliies.IsPublic(wbDef);
					}
					else if (SelectedNode.Tag is TorlafenWizardDef)
					{
						TorlafenWizardDef wbDef = (TorlafenWizardDef)SelectedNode.Tag;

						anItem.Enabled = wbDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenWizardStep)
					{
						// Wizard steps, checks, conditions and actions follow their owning wizard
						// and are deletable unless it is Private.
						TorlafenWizardDef wbDef = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is TorlafenWizardCheck)
					{
						TorlafenWizardDef wbDef = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is TorlafenWizardCondition)
					{
						TorlafenWizardDef wbDef = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is TorlafenWizardAction)
					{
						TorlafenWizardDef wbDef = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

						anItem.Enabled = !wbDef.IsPrivate;
					}
					else if (SelectedNode.Tag is TorlafenXmlObject)
					{
						TorlafenXmlObject xmlObjDef = (TorlafenXmlObject)SelectedNode.Tag;

						anItem.Enabled = xmlObjDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenClassSettings)
					{
						TorlafenClassSettings clSettings = (TorlafenClassSettings)SelectedNode.Tag;

						anItem.Enabled = clSettings.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenViewScheme)
					{
						TorlafenViewScheme vSchemeDef = (TorlafenViewScheme)SelectedNode.Tag;

						anItem.Enabled = vSchemeDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenSolutionManagerDef)
					{
						TorlafenSolutionManagerDef viewDef = (TorlafenSolutionManagerDef)SelectedNode.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenObjectCockpitDef)
					{
						TorlafenObjectViewDef viewDef = (TorlafenObjectViewDef)SelectedNode.Parent.Tag;
						anItem.Enabled = viewDef.IsPublic || viewDef.IsProtected;
					}
					else if (SelectedNode.Tag is SecondaryViewDef)
					{
						if (SelectedNode.Parent.Tag is TorlafenObjectCockpitDef)
						{
							// A secondary view follows its container: through a cockpit the owning
							// object view is two levels up, and under a wizard step the wizard is
							// two levels up.
							TorlafenObjectViewDef viewDef = (TorlafenObjectViewDef)SelectedNode.Parent.Parent.Tag;
							anItem.Enabled = viewDef.IsPublic || viewDef.IsProtected;
						}else if (SelectedNode.Parent.Tag is TorlafenWizardDef)
						{
							TorlafenWizardDef wDef = (TorlafenWizardDef)SelectedNode.Parent.Tag;
							anItem.Enabled = wDef.IsPublic || wDef.IsProtected;
						}
						else if (SelectedNode.Parent.Tag is TorlafenWizardStep)
						{
							TorlafenWizardDef wDef = (TorlafenWizardDef)SelectedNode.Parent.Parent.Tag;
							anItem.Enabled = wDef.IsPublic || wDef.IsProtected;
						}
					}
					else if (SelectedNode.Tag is TorlafenViewEntry)
					{
						TorlafenObjectViewDef viewDef = GetObjectView(SelectedNode);
						if (viewDef != null)
						{
							anItem.Enabled = viewDef.IsPublic || viewDef.IsProtected;
						}
					}
					else if (SelectedNode.Tag is TorlafenObjectCockpitViewEntry)
					{
						TorlafenObjectViewDef viewDef = GetObjectView(SelectedNode);
						if (viewDef != null)
						{
							anItem.Enabled = viewDef.IsPublic || viewDef.IsProtected;
						}
					}
					else if (SelectedNode.Tag is ProfilePropertyDef || SelectedNode.Tag is ProfileGroupDef)
					{
						TorlafenObjectViewDef viewDef = (TorlafenObjectViewDef)GetObjectViewNode(SelectedNode).Tag;
						anItem.Enabled = viewDef.IsPublic || viewDef.IsProtected;
					}
					else if (SelectedNode.Tag is TorlafenSelectorDef)
					{
						TorlafenSelectorDef viewDef = (TorlafenSelectorDef)SelectedNode.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenSelectorClassEntry)
					{
						TorlafenSelectorDef viewDef = (TorlafenSelectorDef)SelectedNode.Parent.Tag;
						anItem.Enabled = viewDef.IsPublic;
					}
					else if (SelectedNode.Tag is TorlafenPresentationDef || SelectedNode.Tag is TorlafenPresentationItemDef || SelectedNode.Tag is TorlafenButton)
					{
						// Presentation items inside a view follow the view's edit rule. Without a
						// view they follow the object view, where a button needs only non-Private
						// but other items need Public.
						TorlafenExplNode arn = GetViewNode(SelectedNode);
						if (arn != null)
						{
							anItem.Enabled = CanEditView(arn);
						}
						else
						{
							TorlafenObjectViewDef viewDef = GetObjectView(SelectedNode);
							if (viewDef != null)
							{
								if (SelectedNode.Tag is TorlafenButton)
								{
									anItem.Enabled = !viewDef.IsPrivate;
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
						DecisionTreeDef parentDef = this.GetCurrentDecisionTree(SelectedNode);
						anItem.Enabled = (parentDef != null && !parentDef.IsPrivate);
					}
					else if(SelectedNode.Tag is VisualizationItem)
					{
						VisualizationItem vizDef = (VisualizationItem)SelectedNode.Tag;

						anItem.Enabled = vizDef.IsPublic;
					}
					else if(SelectedNode.Tag is TorlafenGuiScheme)
					{
						
						// The default GUI scheme is never deletable here.
						anItem.Enabled = !((TorlafenGuiScheme)SelectedNode.Tag).Default;
					}
					else if(SelectedNode.Tag is TorlafenConditionDef conditionDef)
					{
						anItem.Enabled = conditionDef.IsPublic;
					}
				}
			}
		}

		public void CeCopy(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			TorlafenExplNode sNode = this.SelectedNode;
			// Nodes whose tag is a plain string are never copyable; otherwise copy needs an
			// XML-serializable tag, with no accessibility check.
			if (sNode == null || sNode.Tag is string)
				return;

			if (sNode.Tag is ITorlafenXmlSerializable)
			{
				anItem.Enabled = true;
			}
		}

		/// <summary>
		/// Enables the configure entry only for unchanged, saved definitions. Full design mode
		/// ignores accessibility; otherwise the wizard must not be Private, and views and objects
		/// must be Public.
		/// </summary>
		private void CeConfigureEnabler(WebDesignerMenuItem anItem)
		{
			anItem.Enabled = false;

			object tag = this.SelectedNode.Tag;
			if (tag is TorlafenWizardDef)
			{
				TorlafenWizardDef wizDef = tag as TorlafenWizardDef;
				// A wizard also needs a non-empty reference and at least one step.
				anItem.Enabled = !TorlafenReference.IsNullOrEmpty(wizDef.Reference) && 
					!wizDef.Changed &&
					wizDef.Steps.Count > 0 && 
					(IsDesignMode || !wizDef.IsPrivate);
			}
			else if (tag is TorlafenViewEntry)
			{
				TorlafenViewDef view = GetViewDefFromNode(this.SelectedNode);
				if (view != null)
				{
					anItem.Enabled = !view.Changed && (IsDesignMode || view.IsPublic);
				}
			}
			else if (tag is TorlafenObjectDef)
			{
				TorlafenObjectDef objDef = tag as TorlafenObjectDef;

				anItem.Enabled = !objDef.Changed && (IsDesignMode || objDef.IsPublic);
			}
		}
	}
}
