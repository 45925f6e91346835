/*
 * Pastes XML clipboard content into the designer's explorer tree, with one handler for each kind
 * of target node. Each handler reads forward to the first element name it accepts and deserializes
 * it with ReadXml. It then fixes identity fields, updates the matching ViewManager collection, and
 * finishes with SetChanges, a rescan method and PrepareTreeUpdate or SelectNode. Where a paste
 * would replace an existing definition and ev.Result is blank, the handler only puts a
 * confirmation question in ev.Message and returns unchanged; the replacement happens on a call
 * whose ev.Result holds text. If the input ends with no accepted element, every handler throws
 * AlfaSolutionException with pasteErrorMsg.
 */
using System;
using AlfaCore;
using MibeNor;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
	public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
	{
		/// <summary>
		/// The target node's Tag must be an AlfaAppDef. A pasted AlfaApplication replaces that
		/// whole definition after confirmation, while a pasted AlfaExplorer is added as a new
		/// explorer owned by the application. The first accepted element ends the method; other
		/// elements are skipped and reading continues through their children.
		/// </summary>
		private void PasteInApplication(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			AlfaAppDef applicationDef = (AlfaAppDef)aNode.Tag;
			var viewManager = ModelSource.ViewManager;

			string oldName = applicationDef.Name;
			string oldGuid = applicationDef.Guid;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaApplication")
					{
						// This is the confirmation pass: it returns before ReadXml, so the reader
						// and the model are left untouched.
						if (String.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = AlfaCore.Tr.Translate("Would you like to replace the functionality definition?");
							return;
						}
						AlfaAppDef newAppDef = new AlfaAppDef();
						newAppDef.ReadXml(xmlReader);

						// The old name and Guid are written back so that anything referring to the
						// application by either still resolves to the replacement.
						newAppDef.Name = oldName;
						newAppDef.Guid = oldGuid;
						newAppDef.Reference = applicationDef.Reference;

						// The new definition takes over the old TechInfo value and marks it as
						// changed, instead of keeping whatever technical info came with the XML.
						newAppDef.TechInfo = applicationDef.TechInfo;
						newAppDef.TechInfo.ChangeTechInfo();

						// The new definition is swapped in at the same index, so the list order
						// holds without a Sort. This relies on applicationDef still being in
						// Applications.
						int index = viewManager.Applications.IndexOf(applicationDef);
						viewManager.Applications.RemoveAt(index);
						viewManager.Applications.Insert(index, newAppDef);
						// The node's Tag is repointed so later actions on this node act on the new
						// definition and not the detached one.
						aNode.Tag = newAppDef;
						RescanApplications(aNode);						
						SelectNode(aNode);
						aNode.IsExpanded = true;
						aNode.EnsureVisible();
						state.Node = applRoot;
						SetChanges(newAppDef);
						return;
					}
					else if (xmlReader.Name == "AlfaExplorer")
					{
						AlfaExplorerDef newExplDef = new AlfaExplorerDef();
						newExplDef.ReadXml(xmlReader);

						// The application lists its explorers by name, so the name must be made
						// unique before it is added to applicationDef.Explorers below. A fresh
						// Guid keeps the copy distinct from its source.
						newExplDef.Name = viewManager.GetExplorerUniqueName(newExplDef.Name);
						newExplDef.Guid = AlfaGuid.New();
						viewManager.Explorers.Add(newExplDef);
						viewManager.Explorers.Sort();
						applicationDef.Explorers.Add(newExplDef.Name);
						RescanApplications(aNode);						
						SelectedNode = aNode;
						aNode.IsExpanded = true;
						aNode.EnsureVisible();
						state.Node = applRoot;
						// Both objects are marked changed, because the application's explorer list
						// and the new explorer itself were both modified.
						SetChanges(applicationDef);
						SetChanges(newExplDef);
						return;
					}
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Adds a copy of a pasted AlfaApplication under the application root. It gets a unique
		/// name and a new Guid, so pasting the same XML twice yields two separate applications.
		/// </summary>
		private void PasteInApplicationRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaApplication")
				{
					AlfaAppDef applicationDef = new AlfaAppDef();
					applicationDef.ReadXml(xmlReader);

					applicationDef.TechInfo.ChangeTechInfoAsCreated(false);
					applicationDef.Name = viewManager.GetApplicationUniqueName(applicationDef.Name);
					applicationDef.Guid = AlfaGuid.New();
					viewManager.Applications.Add(applicationDef);
					// Additions re-sort the collection, unlike replacements, which insert at the
					// old index.
					viewManager.Applications.Sort();
					RescanApplications(applRoot);
					PrepareTreeUpdate(applRoot, applicationDef);
					SetChanges(applicationDef);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Both AlfaMatrix and AlfaPresentationObject elements are read into an
		/// AlfaPresentationDef. The copy receives a unique name, a new Guid and the group passed in
		/// by the caller.
		/// </summary>
		private void PasteInPresentationRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaMatrix" || xmlReader.Name == "AlfaPresentationObject")
					{
						AlfaPresentationDef presDef = new AlfaPresentationDef();
						presDef.ReadXml(xmlReader);

						presDef.Name = viewManager.GetPresentationUniqueName(presDef.Name);
						presDef.Guid = AlfaGuid.New();
						presDef.TechInfo.ChangeTechInfoAsCreated(false);

						presDef.Group = aGroup;
						viewManager.Presentations.Add(presDef);
						viewManager.Presentations.Sort();
						SetChanges(presDef);
						RescanPresentationObjects(presDef);
						PrepareTreeUpdate(presentationRoot, presDef);
						return;
					}
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Adds a pasted AlfaXmlObject under the XML object root with a unique name and the
		/// caller's group. Only the name is made unique here; no Guid is assigned.
		/// </summary>
		private void PasteInXmlObjectRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaXmlObject")
				{
					AlfaXmlObject xmlObject = new AlfaXmlObject();
					xmlObject.ReadXml(xmlReader);
					xmlObject.Name = viewManager.GetXmlObjectUniqueName(xmlObject.Name);
					xmlObject.TechInfo.ChangeTechInfoAsCreated(false);

					xmlObject.Group = aGroup;
					viewManager.XmlObjects.Add(xmlObject);
					viewManager.XmlObjects.Sort();

					// In design light mode the pasted object is made read-only and visible.
					if (IsDesignLightMode)
					{
						xmlObject.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
						xmlObject.Visibility = QuanoLix.Visibility.Visible;
					}

					SetChanges(xmlObject);
					RescanXmlObjects(xmlObject);
					PrepareTreeUpdate(xmlObjectRoot, xmlObject);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Monitors are identified by ClassName, and a clash is rejected with an exception instead
		/// of being renamed. The check runs before Add, so on failure the Monitors collection is
		/// left unchanged.
		/// </summary>
		private void PasteInStateMonitorRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaStateMonitor")
				{
					AlfaStateMonitorDef monitorDef = new AlfaStateMonitorDef();
					monitorDef.ReadXml(xmlReader);

					monitorDef.TechInfo.ChangeTechInfoAsCreated(false);

					if (viewManager.Monitors.FindByName(monitorDef.ClassName) != null)
						throw new AlfaSolutionException(String.Format(AlfaCore.Tr.Translate("Monitor definition with class name {0} already exists."), monitorDef.ClassName));

					monitorDef.Guid = AlfaGuid.New();
					viewManager.Monitors.Add(monitorDef);
					viewManager.Monitors.Sort();
					
					SetChanges(monitorDef);
					RescanMonitors(monitorDef);
					PrepareTreeUpdate(monitorRoot, monitorDef);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// The target node's Tag must be an AlfaPresentationDef. A full AlfaPresentationObject
		/// replaces it, a Button is appended, and an Item is merged by class name. GetViewNode
		/// decides which definition is marked changed: the enclosing view's definition when the
		/// object sits inside a view, and the presentation definition itself otherwise.
		/// </summary>
		private void PasteInPresentationObject(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			AlfaPresentationDef paroDef = (AlfaPresentationDef)aNode.Tag;
			var parentNode = aNode.Parent;
			var viewManager = ModelSource.ViewManager;

			AlfaExplNode viewNode = GetViewNode(aNode);

			string oldName = paroDef.Name;
			string oldGuid = paroDef.Guid;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaPresentationObject")
					{
						if (String.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = AlfaCore.Tr.Translate("Would you like to replace the presentation object definition?");
							return;
						}
						// Inside a view, the existing definition is overwritten in place and the
						// Presentations collection is not touched. Outside a view, a new
						// definition takes the old one's slot in Presentations and keeps its name,
						// Guid, Reference and TechInfo.
						if (viewNode != null)
						{
							paroDef.ReadXml(xmlReader);
							paroDef.Name = oldName;
							paroDef.Guid = oldGuid;
							
							SetChanges(GetViewDefFromNode(viewNode));

							RescanPresentationObjectNode(aNode, paroDef);
							PrepareTreeUpdate(presentationRoot, paroDef);
						}
						else
						{
							AlfaPresentationDef newParoDef = new AlfaPresentationDef();
							newParoDef.ReadXml(xmlReader);

							newParoDef.Name = oldName;
							newParoDef.Guid = oldGuid;
							newParoDef.Reference = paroDef.Reference;

							newParoDef.TechInfo = paroDef.TechInfo;
							newParoDef.TechInfo.ChangeTechInfo();

							int index = viewManager.Presentations.IndexOf(paroDef);
							viewManager.Presentations.RemoveAt(index);
							viewManager.Presentations.Insert(index, newParoDef);
							aNode.Tag = newParoDef;
							SetChanges(newParoDef);

							RescanPresentationObjects(newParoDef);
							PrepareTreeUpdate(presentationRoot, newParoDef);
						}
						return;
					}
					else if (xmlReader.Name == "Button")
					{
						// Buttons are appended without any duplicate check, so pasting the same
						// button twice adds it twice.
						AlfaButton button = new AlfaButton();
						button.ReadXml(xmlReader);
						paroDef.Buttons.Add(button);
						if (viewNode != null)
						{
							var viewDef = GetViewDefFromNode(viewNode);
							SetChanges(viewDef);
						}
						else
						{
							SetChanges(paroDef);
						}
						RescanPresentationObjectNode(aNode, null);
						PrepareTreeUpdate(aNode, button);
						return;
					}
					else if (xmlReader.Name == "Item")
					{
						AlfaPresentationItemDef itemDef = new AlfaPresentationItemDef();
						itemDef.ReadXml(xmlReader);

						// An item is matched by ClassName. With Items [A, B, C] and a pasted item
						// of class B, index 1 is overwritten and the count stays 3. A pasted item
						// of class D is appended as index 3.
						var oldItem = paroDef.Items.FindByName(itemDef.ClassName);
						if (oldItem != null)
						{
							int index = paroDef.Items.IndexOfObject(oldItem);
							paroDef.Items[index] = itemDef;
						}
						else
							paroDef.Items.Add(itemDef);
						if (viewNode != null)
						{
							AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
							SetChanges(viewDef);
						}
						else
						{
							SetChanges(paroDef);
						}
						RescanPresentationObjectNode(aNode, paroDef);
						PrepareTreeUpdate(aNode, itemDef);
						return;
					}
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Pasting onto a top-level button adds the pasted button as its child, which keeps menus
		/// to at most two levels.
		/// </summary>
		private void PasteInPresentationButton(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			AlfaButton buttonDef = (AlfaButton)aNode.Tag;
			if (buttonDef.Parent != null)
				return; //Not allowed to paste items for submenu

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "Button")
				{
					AlfaButton button = new AlfaButton();
					button.ReadXml(xmlReader);
					// A pasted button that already has menu items would create a third level, so
					// it is rejected before anything is changed.
					if (button.MenuItems.Count > 0)
						throw new AlfaSolutionException(AlfaCore.Tr.Translate("More than two levels are not allowed."));

					// The button returned by CreateChildButton, not the deserialized one, is used
					// for every later step.
					button = buttonDef.CreateChildButton(button);

					// The parent button may sit under a presentation object or under a content
					// area, and the presentation object is checked first. Under a presentation
					// object, changes are again recorded on the enclosing view when there is one.
					AlfaExplNode poNode = GetPresentationObjectNode(aNode);
					if (poNode != null)
					{
						AlfaPresentationDef pod = (AlfaPresentationDef)poNode.Tag;

						AlfaExplNode viewNode = GetViewNode(aNode);
						if (viewNode != null)
						{
							AlfaViewDef viewDef = GetViewDefFromNode(viewNode);
							SetChanges(viewDef);
						}
						else
						{
							SetChanges(pod);
						}

						RescanPresentationObjectNode(poNode, button);
						PrepareTreeUpdate(poNode, button);

						return;
					}
					else
					{
						AlfaExplNode caNode = GetContentAreaNode(aNode);
						if (caNode != null)
						{
							SetChanges((AlfaObjectViewDef)caNode.Tag);
							PresentationModelDesignerHelpers.RescanContentAreaNode(this, caNode, button);
							PrepareTreeUpdate(caNode, button);
							return;
						}
					}
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// This replaces the XML object behind the node after confirmation. Name, Reference and
		/// TechInfo carry over from the old object, while any Guid is left as the XML provides it.
		/// </summary>
		private void PasteInXmlObject(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			AlfaXmlObject xmlObject = (AlfaXmlObject)aNode.Tag;
			var viewManager = ModelSource.ViewManager;

			string oldName = xmlObject.Name;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaXmlObject")
				{
					if (String.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = AlfaCore.Tr.Translate("Would you like to replace the XML object definition?");
						return;
					}
					AlfaXmlObject newXmlObject = new AlfaXmlObject();
					newXmlObject.ReadXml(xmlReader);

					newXmlObject.Name = oldName;
					newXmlObject.Reference = xmlObject.Reference;

					newXmlObject.TechInfo = xmlObject.TechInfo;
					newXmlObject.TechInfo.ChangeTechInfo();
	
					// The replacement goes in at the old index so the collection order stays the
					// same; xmlObject must still be in XmlObjects.
					int index = viewManager.XmlObjects.IndexOf(xmlObject);
					viewManager.XmlObjects.RemoveAt(index);
					viewManager.XmlObjects.Insert(index, newXmlObject);
					aNode.Tag = newXmlObject;
					RescanXmlObjects(newXmlObject);
					SetChanges(newXmlObject);
					PrepareTreeUpdate(xmlObjectRoot, newXmlObject);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Type is set to InstanceEditor both before and after ReadXml, so the pasted view is
		/// stored as an instance editor whatever type the XML carries. CheckViewControlNames runs
		/// before the view is added to EditViews.
		/// </summary>
		private void PasteInEditViewRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaView")
				{
					AlfaViewDef viewDef = new AlfaViewDef();
					viewDef.Type = AlfaViewDef.Types.InstanceEditor;
					viewDef.ReadXml(xmlReader);
					CheckViewControlNames(viewDef);

					viewDef.Name = viewManager.GetEditViewUniqueName(viewDef.Name);
					viewDef.TechInfo.ChangeTechInfoAsCreated(false);
					viewDef.Type = AlfaViewDef.Types.InstanceEditor;

					viewDef.Guid = AlfaGuid.New();
					viewManager.EditViews.Add(viewDef);
					viewManager.EditViews.Sort();
					SetChanges(viewDef);
					RescanEditViews(viewDef);
					PrepareTreeUpdate(editViewRoot, viewDef);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Custom editors are matched by their pasted name, not renamed. A name clash asks to
		/// overwrite and then replaces the old editor in place, keeping its Guid and Reference. A
		/// new name gets a new Guid and a sorted add.
		/// </summary>
		private void PasteInCustomEditorRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaView")
				{
					AlfaViewDef viewDef = new AlfaViewDef();
					viewDef.ReadXml(xmlReader);

					CheckViewControlNames(viewDef);

					viewDef.Type = AlfaViewDef.Types.CustomEditor;
					var oldViedDef = viewManager.CustomEditors.FindByName(viewDef.Name);
					if (oldViedDef != null)
					{
						if (String.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = String.Format(AlfaCore.Tr.Translate("Are you sure that you want to overwrite the custom editor {0}?"), viewDef.Name);
							return;
						}
						viewDef.Guid = oldViedDef.Guid;
						viewDef.Reference = oldViedDef.Reference;
						// On overwrite the pasted view's own TechInfo is marked as created; the
						// old editor's TechInfo is not carried over, unlike the other replace
						// paths.
						viewDef.TechInfo.ChangeTechInfoAsCreated(false);
						int index = viewManager.CustomEditors.IndexOf(oldViedDef);
						viewManager.CustomEditors.RemoveAt(index);
						viewManager.CustomEditors.Insert(index, viewDef);
					}
					else
					{
						viewDef.Guid = AlfaGuid.New();
						viewManager.CustomEditors.Add(viewDef);
						viewManager.CustomEditors.Sort();
					}

					if (IsDesignLightMode)
					{
						viewDef.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
						viewDef.Visibility = QuanoLix.Visibility.Visible;
					}

					SetChanges(viewDef);
					RescanCustomEditors(viewDef);
					PrepareTreeUpdate(customEditorRoot, viewDef);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Adds pasted class settings under their root with a unique name and no Guid change.
		/// </summary>
		private void PasteInClassSettingsRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaClassSettings")
				{
					AlfaClassSettings classSettings = new AlfaClassSettings();
					classSettings.ReadXml(xmlReader);

					classSettings.TechInfo.ChangeTechInfoAsCreated(false);

					classSettings.Name = viewManager.GetClassSettingsUniqueName(classSettings.Name);
					// IsDefault is forced to false, so a pasted copy never becomes a default class
					// setting.
					classSettings.IsDefault = false;
					viewManager.ClassSettingsArray.Add(classSettings);
					viewManager.ClassSettingsArray.Sort();

					if (IsDesignLightMode)
					{
						classSettings.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
						classSettings.Visibility = QuanoLix.Visibility.Visible;
					}

					SetChanges(classSettings);
					RescanClassSettingsTree(classSettings);
					PrepareTreeUpdate(classSettingsRoot, classSettings);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// Adds a pasted AlfaViewScheme with a unique name; no Guid is assigned, and design light
		/// mode makes it read-only and visible.
		/// </summary>
		private void PasteInViewSchemeRoot(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaViewScheme")
				{
					AlfaViewScheme viewScheme = new AlfaViewScheme();
					viewScheme.ReadXml(xmlReader);
					
					viewScheme.Name = viewManager.GetViewSchemeUniqueName(viewScheme.Name);
					viewScheme.TechInfo.ChangeTechInfoAsCreated(false);
					viewManager.ViewSchemes.Add(viewScheme);
					viewManager.ViewSchemes.Sort();

					if (IsDesignLightMode)
					{
						viewScheme.Accessibility = QuanoLix.AlfaAccessibility.ReadOnly;
						viewScheme.Visibility = QuanoLix.Visibility.Visible;
					}

					SetChanges(viewScheme);
					RescanViewScheme(viewScheme);
					PrepareTreeUpdate(viewSchemeRoot, viewScheme);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// The target node's Tag must be an AlfaStateMonitorDef. A full AlfaStateMonitor replaces
		/// it after confirmation, keeping its ClassName, Guid, Reference and TechInfo. A
		/// MonitorItem is added with a suffixed name.
		/// </summary>
		private void PasteInStateMonitor(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)aNode.Tag;

			string oldName = monitorDef.ClassName;
			string oldGuid = monitorDef.Guid;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
				{
					if (xmlReader.Name == "AlfaStateMonitor")
					{
						if (String.IsNullOrWhiteSpace(ev.Result))
						{
							ev.Message = AlfaCore.Tr.Translate("Would you like to replace the monitor definition?");
							return;
						}
						AlfaStateMonitorDef newMonitorDef = new AlfaStateMonitorDef();
						newMonitorDef.ReadXml(xmlReader);

						newMonitorDef.ClassName = oldName;
						newMonitorDef.Guid = oldGuid;
						newMonitorDef.Reference = monitorDef.Reference;

						newMonitorDef.TechInfo = monitorDef.TechInfo;
						newMonitorDef.TechInfo.ChangeTechInfo();

						int index = viewManager.Monitors.IndexOf(monitorDef);
						viewManager.Monitors.RemoveAt(index);
						viewManager.Monitors.Insert(index, newMonitorDef);
						aNode.Tag = newMonitorDef;
						RescanMonitors(newMonitorDef);
						SetChanges(newMonitorDef);
						PrepareTreeUpdate(monitorRoot, (newMonitorDef));
						return;
					}
					else if (xmlReader.Name == "MonitorItem")
					{
						AlfaStateMonitorItemDef itemDef = new AlfaStateMonitorItemDef();
						itemDef.ReadXml(xmlReader);
						
						// A numeric suffix is always added, starting at 1, and the first free name
						// is used. An item named Temp, with Temp_1 already present, becomes
						// Temp_2, even if plain Temp is unused.
						int counter = 1;
						while (true)
						{
							string name = itemDef.Name + "_" + counter.ToString();
							var oldItemDef = monitorDef.Items.FindByName(name);
							if (oldItemDef == null)
							{
								itemDef.Name = name;
								break;
							}
							else
								counter++;
						}
						// The item is added to the monitor as it stands in the tree, so the change
						// is recorded on monitorDef itself.
						monitorDef.Items.Add(itemDef);
						RescanMonitorNode(aNode);
						SetChanges(monitorDef);
						PrepareTreeUpdate(aNode, itemDef);
						return;
					}
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// The node's parent must be the monitor node, whose Tag holds the AlfaStateMonitorDef.
		/// After confirmation the item is replaced at the same index. The pasted item keeps the
		/// name from the XML, with no uniqueness check.
		/// </summary>
		private void PasteInStateMonitorItem(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			var viewManager = ModelSource.ViewManager;

			AlfaStateMonitorItemDef itemDef = (AlfaStateMonitorItemDef)aNode.Tag;
			AlfaExplNode monitorNode = aNode.Parent as AlfaExplNode;
			AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)monitorNode.Tag;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "MonitorItem")
				{
					if (String.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = AlfaCore.Tr.Translate("Would you like to replace the monitor item definition?");
						return;
					}
					AlfaStateMonitorItemDef newItemDef = new AlfaStateMonitorItemDef();
					newItemDef.ReadXml(xmlReader);

					int index = monitorDef.Items.IndexOf(itemDef);
					monitorDef.Items.RemoveAt(index);
					monitorDef.Items.Insert(index, newItemDef);
					aNode.Tag = newItemDef;
					RescanMonitorNode(monitorNode);
					SetChanges(monitorDef);
					PrepareTreeUpdate(monitorNode, newItemDef);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}

		/// <summary>
		/// This replaces the class settings behind the node by reading the XML into the existing
		/// object, with no new instance. Name, default flag, accessibility, visibility and TechInfo
		/// are saved first and restored after ReadXml, so they keep their current values whatever
		/// the XML holds.
		/// </summary>
		private void PasteInClassSettings(PresentationEvent ev, System.Xml.XmlReader xmlReader, AlfaExplNode aNode)
		{
			AlfaClassSettings classSettings = (AlfaClassSettings)aNode.Tag;
			string oldName = classSettings.Name;
			bool oldDefault = classSettings.IsDefault;
			AlfaAccessibility oldAccessibility = classSettings.Accessibility;
			Visibility oldVisibility = classSettings.Visibility;
			IxviDexInfo oldTechinfo = classSettings.TechInfo;

			while (xmlReader.Read())
				if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.Name == "AlfaClassSettings")
				{
					if (String.IsNullOrWhiteSpace(ev.Result))
					{
						ev.Message = AlfaCore.Tr.Translate("Would you like to replace the class settings definition?");
						return;
					}
					classSettings.ReadXml(xmlReader);

					classSettings.Name = oldName;
					classSettings.IsDefault = oldDefault;
					classSettings.Accessibility = oldAccessibility;
					classSettings.Visibility = oldVisibility;
					classSettings.TechInfo = oldTechinfo;
					classSettings.TechInfo.ChangeTechInfo();

					SetChanges(classSettings);
					// Unlike the other handlers, this one re-scans the node and selects it
					// directly instead of calling PrepareTreeUpdate.
					RescanClassSettingsNode(aNode, classSettings);
					SelectNode(aNode);
					return;
				}
			throw new AlfaSolutionException(pasteErrorMsg);
		}
	}
}
