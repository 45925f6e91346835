/*
 * Implements the designer-tree commands that create, copy and edit class settings, view schemes,
 * text templates, state monitors and wizard steps, and that paste clipboard XML into the selected
 * node. Most handlers read SelectedNode and its Tag, build a new object or copy the one in the
 * Tag, and give it a unique name from the view manager. They apply the light-mode public/visible
 * flags, add the object to its collection and sort it, then mark the change with SetChanges. They
 * then rebuild the branch and call PrepareTreeUpdate with the new object so it becomes the
 * selection. Command handlers catch their exceptions and report them through state.SetError, while
 * CreateClassSettings lets them propagate to its caller.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	public partial class AlfaPMDesigner: ExpandWeb_Old.ExpandDesignerBase_OLD
	{
		/// <summary>
		/// Builds, registers and returns new class settings for a class name that may carry a
		/// stereotype; an empty name returns null with nothing added. The stereotype is split off
		/// by ParseClassName through the ref argument, and the unique name is based on the class
		/// name alone or on class and stereotype joined by "_". For example, a parsed class "Order"
		/// with stereotype "Draft" gives a name derived from "Order_Draft". Unlike the command
		/// handlers below, it neither rescans nor updates the tree.
		/// </summary>
		public AlfaClassSettings CreateClassSettings(string aClassName)
		{
			if (aClassName == "")
			{
				return null;
			}
			AlfaViewManager viewManager = ModelSource.ViewManager;
			string clsStereo = "";
			aClassName = AlfaClass.ParseClassName(aClassName, ref clsStereo);
			AlfaClassSettings classSettings = new AlfaClassSettings();
			classSettings.ClassName = aClassName;
			classSettings.Stereotype = clsStereo;
			if (clsStereo == "")
			{
				classSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName);
			}
			else
			{
				classSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName + "_" + clsStereo);
			}
			// Only the first settings for a given class and stereotype pair become the default, so
			// each pair gets at most one default from this path.
			if (viewManager.ClassSettingsArray.FindDefaultByClass(aClassName, clsStereo) == null)
			{
				classSettings.IsDefault = true;
			}
			classSettings.Guid = AlfaGuid.New();
			if (IsDesignLightMode)
			{
				classSettings.Accessibility = AlfaAccessibility.Public;
				classSettings.Visibility = Visibility.Visible;
			}
					
			// Sorting right after the add keeps the collection ordered for later lookups and tree
			// rebuilds, which take the new entry's position from it.
			viewManager.ClassSettingsArray.Add(classSettings);
			viewManager.ClassSettingsArray.Sort();

			SetChanges(classSettings);

			return classSettings;
		}

		/// <summary>
		/// Duplicates the class settings held by the selected node; a node whose Tag is not
		/// AlfaClassSettings makes the cast throw, which is reported through state.
		/// </summary>
		private void CmNewClassSettingsAsCopy(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode; 

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaClassSettings classSettings = new AlfaClassSettings((AlfaClassSettings)curNode.Tag);
				classSettings.Name = viewManager.GetClassSettingsUniqueName(classSettings.Name);
				// The copy is never the default and gets a fresh Guid, so the source keeps its
				// default role and the two stay distinguishable.
				classSettings.IsDefault = false;
				classSettings.Guid = AlfaGuid.New();
				// The creation date is used only when a license manager exists and does not
				// support workspace design; with no license manager it is false.
				bool useCreationDate =(ms.LicenseManager != null ? !ms.LicenseManager.SupportWorkspace_Design : false);
				classSettings.TechInfo.ChangeTechInfoAsCreated(useCreationDate);
				if (IsDesignLightMode)
				{
					classSettings.Accessibility = AlfaAccessibility.Public;
					classSettings.Visibility = Visibility.Visible;
				}
				selObj = classSettings;
				viewManager.ClassSettingsArray.Add(classSettings);
				viewManager.ClassSettingsArray.Sort();
				SetChanges(classSettings);
				// The branch is rescanned before PrepareTreeUpdate so the node for selObj exists
				// when the tree is asked to select it.
				RescanClassSettings(classSettings);
				
				PrepareTreeUpdate(classSettingsRoot, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Copies the selected class settings onto another class, whose name is read from the
		/// "String" value of tmpInstance; blank input returns silently with nothing changed. Unlike
		/// the plain copy, the tech info is always reset with false.
		/// </summary>
		private void CmNewClassSettingsStereotypeAsCopy(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaClassSettings settings = (AlfaClassSettings)curNode.Tag;

				string clsName = ModelSource.Context.GetStrValue(tmpInstance, "String");
				if (String.IsNullOrWhiteSpace(clsName))
				{
					return;
				}
				string clsStereo = "";
				clsName = AlfaClass.ParseClassName(clsName, ref clsStereo);

				AlfaClassSettings classSettings = new AlfaClassSettings(settings);
				classSettings.IsDefault = false;
				classSettings.ClassName = clsName;
				classSettings.Stereotype = clsStereo;
				classSettings.TechInfo.ChangeTechInfoAsCreated(false);
				if (clsStereo == "")
				{
					classSettings.Name = viewManager.GetClassSettingsUniqueName(clsName);
				}
				else
				{
					classSettings.Name = viewManager.GetClassSettingsUniqueName(clsName + "_" + clsStereo);
				}

				// The default lookup uses the same name or name_stereotype key that built the
				// unique name.
				AlfaClassSettings defaultSettings = null;
				if (clsStereo == "")
				{
					defaultSettings = viewManager.GetDefaultClassSettings(clsName);
				}
				else
				{
					defaultSettings = viewManager.GetDefaultClassSettings(clsName + "_" + clsStereo);
				}
				// The copy becomes the default when no default is found, or when the one found has
				// another stereotype. For example, copying to "Order" with no stereotype while the
				// found default has stereotype "Draft" makes the copy the default.
				if (defaultSettings == null || defaultSettings.Stereotype != classSettings.Stereotype)
				{
					classSettings.IsDefault = true;
				}

				classSettings.Guid = AlfaGuid.New();
				if (IsDesignLightMode)
				{
					classSettings.Accessibility = AlfaAccessibility.Public;
					classSettings.Visibility = Visibility.Visible;
				}
				selObj = classSettings;
				viewManager.ClassSettingsArray.Add(classSettings);
				viewManager.ClassSettingsArray.Sort();
				SetChanges(classSettings);
				RescanClassSettings(classSettings);
				
				PrepareTreeUpdate(classSettingsRoot, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds one property override, with read access, for the first global property of the class
		/// that the parent class settings do not yet cover. Only one is added per call because of
		/// the break. When every property is already covered, the translated exception ends up in
		/// state. A parent whose Tag is not class settings, or an unknown class, also ends in the
		/// catch.
		/// </summary>
		private void CmCreateClassPropSettings(PresentationEvent ev)
		{
			try
			{
				AlfaClassSettings classSettings = SelectedNode.Parent.Tag as AlfaClassSettings;
				AlfaClass cls = ms.FindClassByName(classSettings.ClassName);

				AlfaClassPropSettings propSet = null;
				foreach (AlfaProperty prop in cls.GlobalProperties)
				{
					if (!classSettings.Properties.HasProperty(prop.Name))
					{
						propSet = new AlfaClassPropSettings();
						propSet.PropName = prop.Name;
						propSet.AccessRight = PropAccessRight.ReadAccess;
						propSet.ClassName = classSettings.ClassName;
						classSettings.Properties.Add(propSet);
						break;
					}
				}

				if (propSet == null)
				{
					throw new Exception(Tr.Translate("No properties found to override"));
				}

				// The new node is created under the current node and becomes SelectedNode, so
				// SelectedNode.Parent on the next line is the node that was selected when the
				// command ran.
				SelectedNode = CreateClassPropSettingsNode(SelectedNode, propSet, propSet);
				PrepareTreeUpdate((AlfaExplNode)SelectedNode.Parent, propSet);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Creates a tree node whose text combines the property name and its access right, for
		/// example "Price [ReadAccess]", and tags it with the settings. The node is selected and
		/// scrolled into view only when propSet is the same reference as aSelObj.
		/// </summary>
		private AlfaExplNode CreateClassPropSettingsNode(AlfaExplNode aParent, AlfaClassPropSettings propSet, object aSelObj)
		{
			AlfaExplNode retNode = aParent.CreateNode(propSet.PropName + " [" + propSet.AccessRight + "]") as AlfaExplNode;
			retNode.Tag = propSet;
			retNode.Picture = "Attribute";
			retNode.HasMenu = true;
			if (propSet == aSelObj)
			{
				SelectedNode = retNode;
				retNode.EnsureVisible();
			}
			return retNode;
		}
		
		/// <summary>
		/// Adds an empty view scheme named from the "ViewScheme_" prefix. Unlike the copy command
		/// it does not sort the collection. It builds the node directly with CreateViewSchemeNode
		/// instead of rescanning.
		/// </summary>
		private void CmNewViewScheme(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode; 

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaViewScheme viewScheme = new AlfaViewScheme();
				viewScheme.Name = viewManager.GetViewSchemeUniqueName("ViewScheme_");
				viewManager.ViewSchemes.Add(viewScheme);
				SetChanges(viewScheme);

				if (IsDesignLightMode)
				{
					viewScheme.Accessibility = AlfaAccessibility.Public;
					viewScheme.Visibility = Visibility.Visible;
				}
				selObj = viewScheme;
				CreateViewSchemeNode(viewSchemeRoot, viewScheme, viewScheme);
				
				PrepareTreeUpdate(viewSchemeRoot, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Copies the selected view scheme under a unique name; the creation-date rule matches the
		/// class settings copy.
		/// </summary>
		private void CmNewViewSchemeAsCopy(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode; 

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaViewScheme viewScheme = new AlfaViewScheme((AlfaViewScheme)curNode.Tag);
				viewScheme.Name = viewManager.GetViewSchemeUniqueName(viewScheme.Name);

				bool useCreationDate =(ms.LicenseManager != null ? !ms.LicenseManager.SupportWorkspace_Design : false);
				viewScheme.TechInfo.ChangeTechInfoAsCreated(useCreationDate);

				if (IsDesignLightMode)
				{
					viewScheme.Accessibility = AlfaAccessibility.Public;
					viewScheme.Visibility = Visibility.Visible;
				}
				selObj = viewScheme;
				viewManager.ViewSchemes.Add(viewScheme);
				// The sort runs before RescanViewScheme so the rebuilt branch follows the sorted
				// order.
				viewManager.ViewSchemes.Sort();
				SetChanges(viewScheme);
				RescanViewScheme(viewScheme);
				
				PrepareTreeUpdate(viewSchemeRoot, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Adds a text template under a unique name based on "TextTemplate".
		/// </summary>
		private void CmNewTextTemplate(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaTextTemplate textTemplate = new AlfaTextTemplate();
				textTemplate.Name = viewManager.GetTextTemplateUniqueName("TextTemplate");

				// A template created from a group node takes the group's display text as its
				// Group; from any other node it gets no group.
				if (curNode.Tag is string && (string)curNode.Tag == "TextTemplateGroup")
				{
					textTemplate.Group = curNode.Text;
				}

				if (IsDesignLightMode)
				{
					textTemplate.Accessibility = AlfaAccessibility.Public;
					textTemplate.Visibility = Visibility.Visible;
				}
				selObj = textTemplate;
				viewManager.TextTemplates.Add(textTemplate);
				viewManager.TextTemplates.Sort();
				SetChanges(textTemplate);
				RescanTextTemplates(textTemplate);
				PrepareTreeUpdate(textTemplateRoot, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}
		
		/// <summary>
		/// Adds a locale text to the selected template, always named "de-DE", starting with the
		/// template's current text. It is marked public and visible whatever the light mode.
		/// SetChanges targets the parent template because the locale text is stored inside it.
		/// </summary>
		private void CmNewLocaleTextTemplate(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				AlfaTextTemplate textTemplate = (AlfaTextTemplate)curNode.Tag;
				AlfaLocaleTextTemplate localText = new AlfaLocaleTextTemplate();
				localText.Name = "de-DE";
				localText.Text = textTemplate.Text;
				textTemplate.LocaleTexts.Add(localText);
				
				localText.Accessibility = AlfaAccessibility.Public;
				localText.Visibility = Visibility.Visible;

				selObj = localText;
				SetChanges(textTemplate);
				RescanTextTemplateNode(curNode);
				PrepareTreeUpdate(curNode, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Renders the selected text template for the current user and sends it as a test mail from
		/// and to the user's own address. The subject is the template caption prefixed with a
		/// translated test marker. The info message is set only after SendMail returns without
		/// throwing.
		/// </summary>
		private void CmSendTestMail(PresentationEvent ev)
		{
			AlfaExplNode curNode = SelectedNode;
			try
			{
				AlfaTextTemplate textTemplate = (AlfaTextTemplate)curNode.Tag;

				EMailInfo emailInfo = EMailInfo.CreateEMailInfo(ms);

				// The command stops only when both the user's address and the overridden system
				// mail account are empty; either one alone lets it continue.
				if (String.IsNullOrEmpty(ms.User.EMail) && String.IsNullOrEmpty(EMailInfo.GetOverridenValue(emailInfo.EmailOptions, AlfaServerOptions_PropsToOverride.SystemMailAccount)))
				{
					throw new AlfaCoreException(Tr.Translate("To send the test email, the email of the current user cannot be empty."));
				}

				// The converter renders in the user's preferred language, with the user's object
				// registered under the "Person" prefix for the template's references.
				TextTemplateConverter TTConverter = new TextTemplateConverter(ms.Context.ModelSource, textTemplate.Name, ms.User.PreferredLanguage);
				TTConverter.AddObjectPrefix(ms.User.Reference, "Person");

				emailInfo.FromEMail = ms.User.EMail;
				emailInfo.ToEMail = ms.User.EMail;
				emailInfo.Subject = Tr.Translate("(Test email)") + " " + TTConverter.Caption;
				emailInfo.IsHtml = TTConverter.IsHtml;
				emailInfo.Body = TTConverter.Convert();

				ms.SendMail("", emailInfo);
				state.InfoMessage = Tr.Translate("The email has been registered.");
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}
		/// <summary>
		/// Adds a query to the selected text template, taking its HTML flag from the template. The
		/// name is made unique within that template's queries from "Query".
		/// </summary>
		private void CmNewTextTemplateQuery(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaTextTemplate textTemplate = (AlfaTextTemplate)curNode.Tag;
				AlfaTextTemplateQuery ttQuery = new AlfaTextTemplateQuery(textTemplate.IsHtml);
				ttQuery.Name = textTemplate.Queries.GetUniqueName("Query");
				textTemplate.Queries.Add(ttQuery);
				SetChanges(textTemplate);
				selObj = ttQuery;
				CreateTextTemplateQueryNode(curNode, ttQuery, selObj);
				PrepareTreeUpdate(curNode, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}
		/// <summary>
		/// Creates a state monitor for a class name read from the "String" value of tmpInstance;
		/// blank input returns silently.
		/// </summary>
		private void CmNewStateMonitor(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaViewManager viewManager = ModelSource.ViewManager;
				string clsName = ModelSource.Context.GetStrValue(tmpInstance, "String");
				if (String.IsNullOrWhiteSpace(clsName))
				{
					return;
				}
				// The monitor is named after its class, so the name lookup allows one monitor per
				// class; a second attempt raises an after-edit exception.
				if (viewManager.Monitors.FindByName(clsName) != null)
				{
					throw new AlfaAfterEditException(Tr.Translate("A monitor already exists for the selected class."));
				}
				AlfaStateMonitorDef monitor = new AlfaStateMonitorDef();
				monitor.Name = clsName;
				monitor.ClassName = clsName;

				if (curNode.Tag is string && (string)curNode.Tag == "MonitorGroup")
				{
					monitor.Group = curNode.Text;
				}

				monitor.Guid = AlfaGuid.New();
				// Light mode sets only Accessibility here, not Visibility as the other commands
				// do.
				if (IsDesignLightMode)
				{
					monitor.Accessibility = AlfaAccessibility.Public;
				}
				selObj = monitor;
				viewManager.Monitors.Add(monitor);
				viewManager.Monitors.Sort();
				SetChanges(monitor);
				RescanMonitors(monitor);
				PrepareTreeUpdate(curNode, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Appends an item named "NoName" to the selected monitor. Changes are recorded on the
		/// monitor because items live inside it, and the monitor node is rebuilt so the new item
		/// appears.
		/// </summary>
		private void CmNewStateMonitorItem(PresentationEvent ev)
		{
			object selObj = null;
			AlfaExplNode curNode = SelectedNode;

			try
			{
				AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)curNode.Tag;
				AlfaStateMonitorItemDef monitorItemDef = new AlfaStateMonitorItemDef();
				monitorItemDef.Name = "NoName";
				monitorDef.Items.Add(monitorItemDef);

				selObj = monitorItemDef;
				SetChanges(monitorDef);

				RescanMonitorNode(curNode);
				PrepareTreeUpdate(curNode, selObj);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Replaces the selected wizard step's header with the trimmed "Text" value. Empty text
		/// after trimming leaves the step unchanged, and null text makes Trim throw into the catch.
		/// </summary>
		private void CmWizardStepHeaderXmlEdit(PresentationEvent ev)
		{
			state.Clear();
			try
			{
				string xml = ms.Context.GetStrValue(tmpInstance, "Text");
				xml = xml.Trim();
				if (String.IsNullOrEmpty(xml))
				{
					return;
				}

				AlfaExplNode curNode = SelectedNode;
				AlfaWizardStep wizardStep = curNode.Tag as AlfaWizardStep;
				wizardStep.HeaderHtml = xml;

				// The change is recorded on the wizard that owns the step, taken from the parent
				// node's Tag.
				AlfaWizardDef wizardDef = curNode.Parent.Tag as AlfaWizardDef;
				SetChanges(wizardDef);

				PrepareTreeUpdate(curNode, wizardStep);
			}
			catch (Exception ex)
			{
				state.SetError(ex);
			}
		}

		/// <summary>
		/// Parses the designer clipboard as XML and hands the reader to the paste routine that
		/// matches the selected node. Having no selection returns quietly, and an empty clipboard
		/// only sets an info message. A node that matches no branch leaves everything unchanged,
		/// with no message.
		/// </summary>
		public void CmPaste(PresentationEvent ev)
		{
			state.Clear();
			AlfaExplNode curNode = SelectedNode;
			if (curNode == null)
			{
				return;
			}
			string xlmClipb = ms.ExpandManager.Clipboard;
			if (String.IsNullOrWhiteSpace(xlmClipb))
			{
				state.InfoMessage = Tr.Translate("Clipboard is empty");
				return;
			}

			MemoryStream memStream = null;
			try
			{
				// 1024 is only the initial capacity; the stream grows to fit longer clipboard
				// text.
				memStream = new MemoryStream(1024);
				// The text is written as UTF-8 and the stream is rewound to 0 so the reader starts
				// at the first byte.
				StreamWriter sw = new StreamWriter(memStream, Encoding.UTF8);
				sw.Write(xlmClipb);
				sw.Flush();
				memStream.Position = 0;

				XmlTextReader xmlRead = new XmlTextReader(memStream);
				// With no resolver, the reader does not fetch external DTDs or entities named in
				// the pasted XML.
				xmlRead.XmlResolver = null;

				// Branches are tried in order and the first match wins. Graphic-view and workspace
				// entries are tested before the plain AlfaViewEntry branch, so those entries reach
				// the view or workspace handlers.
				if (curNode.Tag is AlfaViewDef || IsViewEntryGraphicView(curNode))
				{
					PasteInView(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaVisibilityRule)
				{
					PasteInVisibilityRules(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(curNode))
				{
					PasteInWorkSpace(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaViewEntry)
				{
					PasteInViewEntry(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is ProfileGroupDef)
				{
					PasteInProfileGroup(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is ProfilePropertyDef)
				{
					PasteInProfileProperty(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaExplNodeDef)
				{
					PasteInExplorerNode(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaExplorerDef)
				{
					PasteInExplorer(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaAppDef)
				{
					PasteInApplication(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "Applications")
				{
					PasteInApplicationRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "PresentationObjects")
				{
					PasteInPresentationRoot(ev, xmlRead, curNode, "");
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "PresentationGroup")
				{
					PasteInPresentationRoot(ev, xmlRead, curNode, curNode.Text);
				}
				else if (curNode.Tag is AlfaPresentationDef)
				{
					PasteInPresentationObject(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaButton)
				{
					PasteInPresentationButton(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "XmlObjects")
				{
					PasteInXmlObjectRoot(ev, xmlRead, curNode, "");
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "XmlObjectGroup")
				{
					PasteInXmlObjectRoot(ev, xmlRead, curNode, curNode.Text);
				}
				else if (curNode.Tag is AlfaXmlObject)
				{
					PasteInXmlObject(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "Editors")
				{
					PasteInEditViewRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "CustomEditors")
				{
					PasteInCustomEditorRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "Monitor Templates")
				{
					PasteInStateMonitorRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "MonitorGroup")
				{
					PasteInStateMonitorRoot(ev, xmlRead, curNode);
				}
				else if (curNode == classSettingsRoot)
				{
					PasteInClassSettingsRoot(ev, xmlRead, curNode);
				}
				else if (curNode == viewSchemeRoot)
				{
					PasteInViewSchemeRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaStateMonitorDef)
				{
					PasteInStateMonitor(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaStateMonitorItemDef)
				{
					PasteInStateMonitorItem(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaClassSettings)
				{
					PasteInClassSettings(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaViewScheme)
				{
					PasteInViewScheme(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaGuiScheme || curNode == styleRoot)
				{
					PasteInStyleObject(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "ObjectViews")
				{
					PasteInObjectViewRoot(ev, xmlRead, curNode, "");
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "ObjectViewGroup")
				{
					PasteInObjectViewRoot(ev, xmlRead, curNode, curNode.Text);
				}
				else if (curNode.Tag is AlfaObjectViewDef)
				{
					PasteInObjectView(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaObjectCockpitDef)
				{
					PasteInObjectCockpit(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is SecondaryViewDef)
				{
					PasteInSecondaryView(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "TextTemplates")
				{
					PasteInTextTemplateRoot(ev, xmlRead, curNode, "");
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "TextTemplateGroup")
				{
					PasteInTextTemplateRoot(ev, xmlRead, curNode, curNode.Text);
				}
				else if (curNode.Tag is AlfaTextTemplate)
				{
					PasteInTextTemplate(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaLocaleTextTemplate)
				{
					PasteInLocaleTextTemplate(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaTextTemplateQuery)
				{
					PasteInTextTemplateQuery(ev, xmlRead, curNode);
				}
				else if (curNode == wizardRoot)
				{
					PasteInWizardRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardDef)
				{
					PasteInWizardDef(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardStep)
				{
					PasteInWizardStepDef(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardCheck)
				{
					PasteInWizardCheck(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardCondition)
				{
					PasteInWizardCondition(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardAction)
				{
					PasteInWizardAction(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardActionArray)
				{
					PasteInWizardStepActions(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardCheckArray)
				{
					PasteInWizardStepPostConditions(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaWizardConditionArray)
				{
					PasteInWizardStepPreConditions(ev, xmlRead, curNode);
				}
				else if (curNode == selectorRoot)
				{
					PasteInSelectorRoot(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaSelectorDef)
				{
					PasteInSelectorDef(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaSelectorClassEntry)
				{
					PasteInSelectorClassEntry(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is string && (string)curNode.Tag == "VisualizationItems")
				{
					PasteInVisualizationItemRoot(ev, xmlRead, curNode, curNode.Text);
				}
				else if (curNode.Tag is VisualizationItem)
				{
					PasteInVisualizationItem(ev, xmlRead, curNode);
				}
				else if (curNode.Tag is AlfaConditionDef)
				{
					// The condition handlers take only the reader and node, not the event.
					PasteInCondition(xmlRead, curNode);
				}
				else if (curNode == conditionRoot)
				{
					PasteInConditionsRoot(xmlRead);
				}
			}
			catch (Exception ex)
			{
				// Errors that are not already AlfaSolutionException are wrapped in one before
				// being reported, so state always receives that type.
				if (!(ex is AlfaSolutionException))
				{
					Exception NEx = new AlfaSolutionException(ex);
					state.SetError(NEx);
				}
				else
				{
					state.SetError(ex);
				}
			}
			finally
			{
				// Closing the memory stream releases the buffer; the writer and reader over it are
				// not closed separately.
				if (memStream != null)
				{
					memStream.Close();
				}
			}
		}
	}
}
