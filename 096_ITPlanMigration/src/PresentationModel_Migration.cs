/*
 * Migrates presentation metadata in the model source after metamodel changes: class settings,
 * views, controls, wizards, view schemes, profiles, GUI schemes, search definitions and
 * workspaces. Each public method is a separate design-script handler registered for
 * "OnExecuteDesignScript", and none of them calls another handler. Most follow one pattern: read a
 * collection from the view manager reached through Cntx.ModelSource, edit the matching items, mark
 * each edited object with ChangeObject, then call SaveIntoDatabase. Some save only when a flag
 * shows that something changed. A few methods carry no attribute and catch and discard every
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.ContentAreaRepository;
using ZendeLin;

using static ITPlanSolution.ProjectManager;

namespace ITPlanMigration
{
	/// <summary>
	/// Serves as a handler class for a custom extension called "Presentation Model Migration."
	/// Main purpose for this script is to migrate BriritorTM runtime databases in order to adapt to the specific changes in the metamodel introduced in ITPlan solution.
	/// </summary>
	[AlfaClass("ScriptHandler")]
	public class PresentationModel_Migration : AlfaExecutable
	{
		/// <summary>
		/// Clears the search property list of every public class setting. Every public setting is
		/// passed to ChangeObject, even one whose list was already empty, and the view manager is
		/// saved in all cases.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void EmptySearchPropsInClassSettings(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			foreach (AlfaClassSettings aSettings in viewManager.ClassSettingsArray)
			{
				// Only public settings are edited; settings with any other accessibility keep
				// their search properties.
				if (aSettings.IsPublic)
				{
					aSettings.SearchProperties = "";
					viewManager.ChangeObject(aSettings);
				}
			}
			viewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Works only on class settings whose ClassName is exactly "Application". It strips
		/// "Variant" from four comma-separated property lists and drops the "Variant" and
		/// "Variants" property settings. SaveIntoDatabase runs only if at least one setting
		/// changed.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateApplicationClassSettings(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			AlfaClassSettingsArray classSettingsArray = viewManager.ClassSettingsArray;
			bool saveViewManager = false;
			foreach (AlfaClassSettings aSettings in classSettingsArray)
			{
				if (aSettings.ClassName == "Application")
				{
					bool changedClassSettings = false;
					// updatePropertyList returns null when it removed nothing, so a list is
					// reassigned only when it contained "Variant"; for example
					// "Name,Variant,Owner" becomes "Name,Owner".
					String propList = updatePropertyList(aSettings.ImageProperties);
					if (propList != null)
					{
						aSettings.ImageProperties = propList;
						changedClassSettings = true;
					}
					propList = updatePropertyList(aSettings.PreviewProperties);
					if (propList != null)
					{
						aSettings.PreviewProperties = propList;
						changedClassSettings = true;
					}
					propList = updatePropertyList(aSettings.SortProperties);
					if (propList != null)
					{
						aSettings.SortProperties = propList;
						changedClassSettings = true;
					}
					propList = updatePropertyList(aSettings.SearchProperties);
					if (propList != null)
					{
						aSettings.SearchProperties = propList;
						changedClassSettings = true;
					}

					// Property settings are removed by exact name; "Variants" needs its own lookup
					// because the list helper matches only "Variant".
					AlfaClassPropSettings propSettings = aSettings.Properties.GetProperty("Variant");
					if (propSettings != null)
					{
						aSettings.Properties.Remove(propSettings);
						changedClassSettings = true;
					}
					propSettings = aSettings.Properties.GetProperty("Variants");
					if (propSettings != null)
					{
						aSettings.Properties.Remove(propSettings);
						changedClassSettings = true;
					}

					// ChangeObject runs once per setting, after all six checks, however many of
					// them made a change.
					if (changedClassSettings)
					{
						viewManager.ChangeObject(aSettings);
						saveViewManager = true;
					}
				}
			}
			if (saveViewManager)
			{
				viewManager.SaveIntoDatabase();
			}

			// returns a single property list without the "Variant" property
			String updatePropertyList(string propList)
			{
				// Only the single index returned by IndexOf is removed, so each call drops at most
				// one entry.
				AlfaStrArray properties = AlfaStrArray.FromCommaString(propList);
				int projectDefIndex = properties.IndexOf("Variant");
				if (projectDefIndex >= 0)
				{
					properties.RemoveAt(projectDefIndex);

					// only convert to string if there is an update
					return properties.ToCommaString();
				}
				return null;
			}
		}

		/// <summary>
		/// Deletes wizard-usage rows whose OBJECT column is null, using native SQL and bypassing
		/// the view manager. Any exception is logged and swallowed, so the script run continues.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void CleanUpWizardUsage(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			try
			{
				String sql = "DELETE FROM ALFA_USER_WIZARD WHERE OBJECT IS NULL";
				Cntx.ModelSource.ExecuteNativeSqlDirect(sql);
			}
			catch (Exception anException)
			{
				LogHelper.WriteError(LogSubjects.Core, "CleanUpWizardUsage", anException, false,
									 "CleanUpWizardUsage");
			}
		}

		/// <summary>
		/// Each view loses at most one control with type "Button" and subtype "OpenDiagram".
		/// FirstOrDefault takes the first match in traversal order, so any further such buttons in
		/// the same view remain.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void Remove_OpenDiagramButton(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager vm = Cntx.ModelSource.ViewManager;
			AlfaViewDefArray array = vm.Views;

			bool saveViewManager = false;

			foreach (AlfaViewDef viewDef in array)
			{
				AlfaControlDef ctrlDef = viewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Button" && c.SubType == "OpenDiagram");
				if (ctrlDef != null)
				{
					viewDef.RemoveControl(ctrlDef);
					vm.ChangeObject(viewDef);
					saveViewManager = true;
				}
			}
			if (saveViewManager)
			{
				vm.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Gives a default caption to buttons whose caption is null, empty or whitespace, chosen by
		/// the button's operation. Buttons with a non-blank caption are never overwritten.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RescanButtonCaptions(AlfaMMDesignHelper aHelper)
		{
			foreach (AlfaPresentationDef aPresention in Cntx.ModelSource.ViewManager.Presentations)
			{
				foreach (AlfaButton aButton in aPresention.GetAllButtons())
				{
					if (string.IsNullOrWhiteSpace(aButton.Caption))
					{
						// Operations without a case here keep their blank caption.
						switch (aButton.Operation)
						{
							case ButtonOperation.Custom:
								aButton.Caption = "Action";
								break;

							case ButtonOperation.Add:
							case ButtonOperation.AddObjects:
								aButton.Caption = "Add";
								break;

							case ButtonOperation.Create:
								aButton.Caption = "Create";
								break;

							case ButtonOperation.CreateAsCopy:
								aButton.Caption = "Create as Copy..";
								break;

							case ButtonOperation.Delete:
								aButton.Caption = "Delete";
								break;

							case ButtonOperation.Detach:
								aButton.Caption = "Detach";
								break;

							case ButtonOperation.Edit:
								aButton.Caption = "Edit";
								break;

							case ButtonOperation.Navigate:
								aButton.Caption = "Navigate";
								break;

							case ButtonOperation.NEW_REPORT_INSTANCE_AS_COPY:
								aButton.Caption = "Create as Copy";
								break;
						}
						// The presentation goes to ChangeObject only when a case actually set a
						// caption, so buttons left blank don't mark it as changed.
						if (!string.IsNullOrWhiteSpace(aButton.Caption))
						{
							Cntx.ModelSource.ViewManager.ChangeObject(aPresention);
						}
					}
				}
			}
			// Saving happens unconditionally, even when no caption was filled in.
			Cntx.ModelSource.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// For every non-private object view of class "Device", adds the
		/// "Briritor_DeviceIsPhysical" visibility condition to the "DVC_Clustering" graphic-view
		/// entry. It does this both in the view itself and in each workspace the view lists.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateDeviceObjectViewsWithClusterCondition(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			bool saveNeeded = false;
			foreach (AlfaObjectViewDef viewDef in Cntx.ModelSource.ViewManager.ObjectViews)
			{
				if (viewDef.ClassName != "Device")
					continue;
				if (viewDef.IsPrivate)
					continue;

				// update view
				AlfaViewEntry entry = viewDef.Entries.Find(AlfaViewEntry.Types.GraphicView, "DVC_Clustering");
				if (entry != null)
				{
					// Only an entry with no visibility conditions at all gets the new one. An
					// entry with any condition, even a different one, is left alone, so a second
					// run adds nothing.
					if (entry.VisibilityConditions.Count == 0)
					{
						AlfaExecObjectUsage aNewUsage = new AlfaExecObjectUsage();
						aNewUsage.Type = "VisibilityCondition";
						aNewUsage.Name = "Briritor_DeviceIsPhysical";

						entry.VisibilityConditions.Add(aNewUsage);
						Cntx.ModelSource.ViewManager.ChangeObject(viewDef);
						saveNeeded = true;
					}
				}

				// update content areas
				foreach (AlfaViewEntry aEntry in viewDef.Entries.GetAllEntriesByType(AlfaViewEntry.Types.Workspace))
				{
					// Workspace entries are resolved by name, and an entry whose workspace
					// definition isn't found is skipped.
					AlfaWorkSpaceDef workSpace = Cntx.ModelSource.ViewManager.GetWorkSpaceDef(aEntry.Name);
					if (workSpace != null)
					{
						entry = workSpace.Entries.Find(AlfaViewEntry.Types.GraphicView, "DVC_Clustering");
						if (entry != null)
						{
							if (entry.VisibilityConditions.Count == 0)
							{
								AlfaExecObjectUsage aNewUsage = new AlfaExecObjectUsage();
								aNewUsage.Type = "VisibilityCondition";
								aNewUsage.Name = "Briritor_DeviceIsPhysical";

								entry.VisibilityConditions.Add(aNewUsage);
								// The workspace, not the object view, is passed to ChangeObject,
								// because the edited entry belongs to the workspace.
								Cntx.ModelSource.ViewManager.ChangeObject(workSpace);
								saveNeeded = true;
							}
						}
					}
				}
			}
			if (saveNeeded)
			{
				Cntx.ModelSource.ViewManager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Runs the view manager's stereotype rescan once per class, passing the expand manager's
		/// IsExpand flag, then saves once at the end.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RescanViewSchemesForNotExistingStereotypes(AlfaMMDesignHelper aHelper)
		{
			foreach (AlfaClass aClass in Cntx.ModelSource.Classes)
			{
				Cntx.ModelSource.ViewManager.RescanViewSchemesForNotExistingStereotypes(aClass, Cntx.ModelSource.ExpandManager.IsExpand);
			}
			Cntx.ModelSource.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Makes protected wizards usable as public ones. If the resource model source
		/// (aHelper.ResourceMS) also defines the wizard, a public, visible copy named from "CSTM_"
		/// plus the old name is added and the old-to-new name pair is recorded. Otherwise the
		/// wizard itself becomes public and a metamodel error entry reports the change. Class
		/// settings and view schemes that use a copied wizard are then moved to public copies.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RemoveProtectedWizards(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager manager = Cntx.ModelSource.ViewManager;
			Dictionary<String, String> oldNewNameWizard = new Dictionary<String, String>();
			// Wizards.Add inside this loop raises Count, so the new copies are visited too, but
			// they are public and fall through the Protected check.
			for (int i = 0; i < manager.Wizards.Count; i++)
			{
				AlfaWizardDef def = manager.Wizards[i];

				if (def.Accessibility == AlfaAccessibility.Protected)
				{
					{
						if (aHelper.ResourceMS.ViewManager.GetWizardDef(def.Name) != null)
						{
							AlfaWizardDef newWizard = new AlfaWizardDef(def);
							// GetWizardUniqueName keeps the copy's name distinct from existing
							// wizards.
							newWizard.Name = manager.GetWizardUniqueName("CSTM_" + def.Name);
							newWizard.Accessibility = AlfaAccessibility.Public;
							newWizard.Visibility = Visibility.Visible;

							manager.Wizards.Add(newWizard);
							manager.ChangeObject(newWizard);
							oldNewNameWizard.Add(def.Name, newWizard.Name);
						}
						else
						{
							def.Accessibility = AlfaAccessibility.Public;
							manager.ChangeObject(def);
							aHelper.DesignManager.Tracer.UpdateErrors.AddMMError("Protected Wizard found", "Wizard", def.Name, "Accessibility has been changed from Protected to Public");
						}
					}
				}
			}
			// When no wizard was copied, nothing refers to a renamed wizard and the method ends
			// here.
			if (oldNewNameWizard.Count == 0)
				return;

			// Only view schemes that some user profile points to are collected; the list holds one
			// entry for each profile whose scheme name resolves.
			List<AlfaViewScheme> viewSchemes = new List<AlfaViewScheme>();
			foreach (AlfaUserProfile profile in Cntx.ModelSource.UserManager.Profiles)
			{
				AlfaViewScheme profileViewScheme = manager.GetViewScheme(profile.ViewScheme);
				if (profileViewScheme != null)
				{
					viewSchemes.Add(profileViewScheme);
				}
			}

			Dictionary<String, AlfaViewScheme> oldViewSchemeOldClassSettingsNewViewScheme = new Dictionary<String, AlfaViewScheme>();
			Dictionary<String, AlfaClassSettings> oldClassSettingsNewClassSetting = new Dictionary<String, AlfaClassSettings>();

			// The loop runs over a separate AlfaClassSettingsArray filled with Set, while new
			// settings are added to manager.ClassSettingsArray itself.
			AlfaClassSettingsArray settingsArray = new AlfaClassSettingsArray();
			settingsArray.Set(manager.ClassSettingsArray);
			foreach (AlfaClassSettings setting in settingsArray)
			{
				String newWizard;
				if (oldNewNameWizard.TryGetValue(setting.Wizard, out newWizard))
				{
					// Public settings are edited in place to point at the copied wizard.
					if (setting.IsPublic)
					{
						setting.Wizard = newWizard;
						manager.ChangeObject(setting);
					}
					else
					{
						// A non-public setting is not edited itself; a public copy takes over. For
						// a default setting, the copy is created at once and becomes the default,
						// and the original loses IsDefault. The dictionary keyed by setting name
						// keeps this to one copy per name.
						AlfaClassSettings aNew = null;
						if (setting.IsDefault && !oldClassSettingsNewClassSetting.TryGetValue(setting.Name, out aNew))
						{
							aNew = new AlfaClassSettings(setting);
							aNew.Accessibility = AlfaAccessibility.Public;
							aNew.Visibility = Visibility.Visible;
							aNew.Name = manager.GetClassSettingsUniqueName("CSTM_" + setting.Name);
							aNew.Wizard = newWizard;
							aNew.IsDefault = true;

							manager.ClassSettingsArray.Add(aNew);
							manager.ChangeObject(aNew);

							oldClassSettingsNewClassSetting.Add(setting.Name, aNew);

							setting.IsDefault = false;
							manager.ChangeObject(setting);
						}
						// For a non-default setting, the copy is created lazily and only when a
						// profile's view scheme customizes this setting by name; such a copy is
						// not marked default.
						foreach (AlfaViewScheme viewScheme in viewSchemes)
						{
							AlfaClassCstm classCstm = viewScheme.Classes.GetClassSettings(setting.Name);
							if (classCstm != null)
							{
								if (aNew == null)
								{
									aNew = new AlfaClassSettings(setting);
									aNew.Accessibility = AlfaAccessibility.Public;
									aNew.Visibility = Visibility.Visible;
									aNew.Name = manager.GetClassSettingsUniqueName("CSTM_" + setting.Name);
									aNew.Wizard = newWizard;
									aNew.IsDefault = false;

									manager.ClassSettingsArray.Add(aNew);
									manager.ChangeObject(aNew);

									oldClassSettingsNewClassSetting.Add(setting.Name, aNew);
								}

								// A public scheme is repointed in place. A non-public scheme gets
								// a public copy named "CSTM_" plus the new settings name, its
								// customization is repointed, and the old scheme name is mapped to
								// that copy.
								if (viewScheme.IsPublic)
								{
									classCstm.ClassSettings = aNew.Name;
									manager.ChangeObject(viewScheme);
								}
								else
								{
									AlfaViewScheme newView = new AlfaViewScheme(viewScheme);
									newView.Accessibility = AlfaAccessibility.Public;
									newView.Visibility = Visibility.Visible;

									newView.Name = manager.GetViewSchemeUniqueName("CSTM_" + aNew.Name);
									classCstm = newView.Classes.GetClassSettings(setting.Name);
									if (classCstm != null)
									{
										classCstm.ClassSettings = aNew.Name;
									}

									manager.ViewSchemes.Add(newView);
									manager.ChangeObject(newView);

									oldViewSchemeOldClassSettingsNewViewScheme.Add(viewScheme.Name, newView);
								}
							}
						}
					}
				}
			}
			// Profiles whose scheme was replaced by a copy are switched to it and saved through
			// the user manager; this is separate from the view manager save that follows.
			foreach (AlfaUserProfile aProfile in Cntx.ModelSource.UserManager.Profiles)
			{
				AlfaViewScheme aScheme;
				if (oldViewSchemeOldClassSettingsNewViewScheme.TryGetValue(aProfile.ViewScheme, out aScheme))
				{
					aProfile.ViewScheme = aScheme.Name;
					Cntx.ModelSource.UserManager.SaveProfile(aProfile);
				}
			}
			manager.SaveIntoDatabase();
		}

		/// <summary>
		/// Ensures that each subclass of "Artifact" or "ITClass" that has a table owns a default
		/// class setting. The name is the IDPrefix plus "_Standard" when the prefix is not blank,
		/// otherwise the class name plus "_Standard". For example, a class with prefix "SRV" gets
		/// "SRV_Standard".
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void IntroduceDefaultClassSettings(AlfaMMDesignHelper aHelper)
		{
			AlfaStrArray classNames = Cntx.ModelSource.GetAllSubClassesNames("Artifact", false);
			AlfaStrArray itClasses = Cntx.ModelSource.GetAllSubClassesNames("ITClass", false);
			// Adjoin merges the second list of class names into the first before the loop.
			classNames.Adjoin(itClasses);
			for (int i = 0; i < classNames.Count; ++i)
			{
				AlfaClass c = Cntx.FindClassByName(classNames[i]);
				if (c == null)
					continue;
				if (!c.HasTable)
					continue;
				AlfaClassSettings settings = Cntx.ModelSource.ViewManager.ClassSettingsArray.FindDefaultByClass(c.Name, "");
				// A new setting is created only when no default exists for the class, so existing
				// defaults and their content are kept.
				if (settings == null)
				{
					String settingsName = String.IsNullOrWhiteSpace(c.IDPrefix) ? c.Name + "_Standard" : c.IDPrefix + "_Standard";

					settings = new AlfaClassSettings
					{
						ClassName = c.Name,
						Name = settingsName,
						AllowReadByRestApi = true,
						BackColor = Color.Transparent,
						ForeColor = Color.Transparent,
						IsDefault = true
					};
					Cntx.ModelSource.ViewManager.ClassSettingsArray.Add(settings);
					Cntx.ModelSource.ViewManager.ChangeObject(settings);
				}
			}
			Cntx.ModelSource.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Makes the GUI scheme "ZensaZo_101Styles" public and saves, but only when that scheme
		/// exists.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateGuiScheme_101(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager manager = Cntx.ModelSource.ViewManager;
			AlfaGuiScheme migBaseGuiScheme = manager.GuiSchemes.FindByName("ZensaZo_101Styles");
			if (migBaseGuiScheme != null)
			{
				migBaseGuiScheme.Accessibility = AlfaAccessibility.Public;
				manager.ChangeObject(migBaseGuiScheme);

				manager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Renames two profiles. LocalComponent views using "Generic_NoNotify_Profile" move to
		/// "COML_Profile", and PlatformElement views using "Simple_Profile" move to
		/// "SPLEL_Profile". The change applies both in public object views and in the
		/// presentation-object names of public view schemes.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void ChangeToNewObjectProfiles_103(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager manager = Cntx.ModelSource.ViewManager;
			for (int i = 0; i < manager.ObjectViews.Count; i++)
			{
				AlfaObjectViewDef objView = manager.ObjectViews[i];
				if (!objView.IsPublic)
					continue;

				if (objView.ClassName == "LocalComponent" && objView.Profile == "Generic_NoNotify_Profile")
				{
					objView.Profile = "COML_Profile";
					manager.ChangeObject(objView);
				}
				else if (objView.ClassName == "PlatformElement" && objView.Profile == "Simple_Profile")
				{
					objView.Profile = "SPLEL_Profile";
					manager.ChangeObject(objView);
				}
			}

			for (int i = 0; i < manager.ViewSchemes.Count; i++)
			{
				AlfaViewScheme viewScheme = manager.ViewSchemes[i];

				if (!viewScheme.IsPublic)
					continue;

				AlfaPresObjectCstmArray array = viewScheme.Items.GetAllPresentationObjects();
				for (int j = 0; j < array.Count; j++)
				{

					AlfaPresObjectCstm presObject = array[j];
					// Presentation-object names are split on ':' into view name and profile name,
					// and names with fewer than two parts are skipped. For example,
					// "X:Simple_Profile" on a PlatformElement view becomes "X:SPLEL_Profile".
					var pair = new AlfaStrArray(presObject.Name, ':');
					if (2 <= pair.Count)
					{
						String viewName = pair[0];
						AlfaObjectViewDef viewDef = manager.GetObjectViewDef(viewName);
						if (viewDef != null)
						{
							String profileName = pair[1];
							if (viewDef.ClassName == "LocalComponent" && profileName == "Generic_NoNotify_Profile")
							{
								// Replace rewrites every occurrence of the profile text anywhere
								// in the full name, not only in the part after ':'.
								presObject.Name = presObject.Name.Replace("Generic_NoNotify_Profile", "COML_Profile");
								manager.ChangeObject(viewScheme);
							}
							else if (viewDef.ClassName == "PlatformElement" && profileName == "Simple_Profile")
							{
								presObject.Name = presObject.Name.Replace("Simple_Profile", "SPLEL_Profile");
								manager.ChangeObject(viewScheme);
							}
						}
					}
				}
			}

			// Saving happens unconditionally, whether or not anything was renamed.
			manager.SaveIntoDatabase();
		}

		/// <summary>
		/// Parses the "SRCH_SimpleReporting" XML object as an ObjectDataSetDef and walks the show
		/// properties of each class entry. Every protected property found there that is not yet
		/// searchable becomes searchable. The result is saved through the metamodel, not the view
		/// manager.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateSearchbaleProperties_1021(AlfaMMDesignHelper aHelper)
		{
			AlfaXmlObject obj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("SRCH_SimpleReporting");
			if ((obj == null) || string.IsNullOrWhiteSpace(obj.XmlDef))
				return;

			ObjectDataSetDef def = new ObjectDataSetDef(Cntx);
			def.ReadXml(obj.XmlDef);

			foreach (AlfaClassEntry aClassEntry in def.Entries)
			{
				AlfaClass aClass = Cntx.FindClassByName(aClassEntry.ClassName);
				if (aClass == null)
					continue;

				// ShowProps is split on commas, so each name is checked on its own.
				AlfaStrArray aShowPropArray = new AlfaStrArray(aClassEntry.ShowProps, ',');

				foreach (String showProp in aShowPropArray)
				{
					// FindPropertyOwner resolves the class that defines the property, which may be
					// a base class, so the flag and SetClassChanged apply to that class.
					AlfaClass classDef = Cntx.ModelSource.FindPropertyOwner(aClass, showProp);
					if (classDef == null)
						continue;

					AlfaProperty aProperty = classDef.Properties.Find(showProp);
					if ((aProperty != null) && aProperty.IsProtected)
					{
						if (!aProperty.Searchable)
						{
							aProperty.Searchable = true;
							aHelper.MMManager.SetClassChanged(classDef);
						}
					}
				}
			}
			// SaveMetaModel is called even when no property changed.
			aHelper.SaveMetaModel();
		}

		/// <summary>
		/// Rewrites the "SRCH_SimpleReporting" XML so that each class entry keeps only private
		/// properties and names that don't resolve. UpdateSearchbaleProperties_1021 reads the same
		/// show-property lists, so it sees only what remains if it runs after this method.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateSimpleSearchXmlObject_1021(AlfaMMDesignHelper aHelper)
		{
			AlfaXmlObject obj = Cntx.ModelSource.ViewManager.GetXmlObjectDef("SRCH_SimpleReporting");
			if ((obj == null) || string.IsNullOrWhiteSpace(obj.XmlDef))
				return;

			ObjectDataSetDef def = new ObjectDataSetDef(Cntx);
			def.ReadXml(obj.XmlDef);

			foreach (AlfaClassEntry aClassEntry in def.Entries)
			{
				AlfaClass aClass = Cntx.FindClassByName(aClassEntry.ClassName);
				if (aClass == null)
					continue;

				AlfaStrArray showProps = new AlfaStrArray(aClassEntry.ShowProps, ',');
				// The loop runs backwards so that removals don't shift indices that are still to
				// be visited.
				for (int i = showProps.Count - 1; i >= 0; i--)
				{
					AlfaClass classDef = Cntx.ModelSource.FindPropertyOwner(aClass, showProps[i]);
					if (classDef == null)
						continue;

					AlfaProperty aProperty = classDef.Properties.Find(showProps[i]);
					if ((aProperty != null) && !aProperty.IsPrivate)
					{
						// Removal uses the resolved property's Name rather than the string taken
						// from the list.
						aClassEntry.RemoveProperty(aProperty.Name);
					}
				}
			}
			// The edited definition is serialized back into the XML object and saved through
			// aHelper.MS's view manager.
			obj.XmlDef = XmlSerializableUtils.WriteXml(def);
			aHelper.MS.ViewManager.ChangeObject(obj);
			aHelper.MS.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Every view that the resource model source restricts to admin profiles gets the same
		/// restriction on the same-named graphic view in aHelper.MS. Views that exist in only one
		/// of the two sources are ignored, and no existing restriction is cleared.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateAdminViews(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			foreach (AlfaViewDef aDef in aHelper.ResourceMS.ViewManager.Views)
			{
				if (!aDef.RestrictToAdminProfiles)
					continue;
				AlfaViewDef anOriginalDef = aHelper.MS.ViewManager.GetGraphicViewDef(aDef.Name);
				if (anOriginalDef != null)
				{
					anOriginalDef.RestrictToAdminProfiles = true;
					aHelper.MS.ViewManager.ChangeObject(anOriginalDef);
				}
			}

			aHelper.MS.ViewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Gives property value controls that show a reference-typed property with blank ShowProps
		/// the default "Name". Only cockpits that have a view definition and a class found in the
		/// model are checked, and the property is looked up on the cockpit's class.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateCockpitControlEmptyShowProps(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			for (int i = 0; (i < viewManager.ObjectViews.Count); i++)
			{
				AlfaObjectViewDef objView = viewManager.ObjectViews[i];
				for (int j = 0; (j < objView.Cockpits.Count); j++)
				{
					AlfaObjectCockpitDef cockpit = objView.Cockpits[j];
					if (cockpit.ViewDef == null)
						continue;
					AlfaClass aClass = Cntx.ModelSource.FindClassByName(cockpit.ClassName);
					if (aClass == null)
						continue;

					AlfaControlDefArray array = cockpit.ViewDef.GetAllControls();
					for (int k = 0; (k < array.Count); k++)
					{
						AlfaControlDef ctrlDef = array[k];
						if ((ctrlDef.Type != "ValueControl") || (ctrlDef.SubType != "Property"))
							continue;

						if (ctrlDef.ValueControlDef != null)
						{
							AlfaProperty aProperty = aClass.GetProperty(ctrlDef.ValueControlDef.PropName);
							if ((aProperty != null) && (aProperty.Type == AlfaValueType.Reference) && ((String.IsNullOrWhiteSpace(ctrlDef.ValueControlDef.ShowProps))))
							{
								ctrlDef.ValueControlDef.ShowProps = "Name";
								// The owning object view is passed to ChangeObject once for each
								// control it updates.
								viewManager.ChangeObject(objView);
							}
						}
					}
				}
			}

			viewManager.SaveIntoDatabase();
		}

		/// <summary>
		/// Copies the six submenu item colors into the app-header submenu colors of every GUI
		/// scheme. Each scheme is marked changed and saved on its own through the SaveIntoDatabase
		/// overload that takes a scheme.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateGuiScheme_103(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager viewManager = Cntx.ModelSource.ViewManager;
			for (int i = 0; i < viewManager.GuiSchemes.Count; i++)
			{
				AlfaGuiScheme scheme = viewManager.GuiSchemes[i];

				scheme.AppHeaderSubmenuItemBackColor = scheme.SubmenuItemBackColor;
				scheme.AppHeaderSubmenuItemForeColor = scheme.SubmenuItemForeColor;
				scheme.AppHeaderSubmenuItemMouseOverBackColor = scheme.SubmenuItemMouseOverBackColor;
				scheme.AppHeaderSubmenuItemMouseOverForeColor = scheme.SubmenuItemMouseOverForeColor;
				scheme.AppHeaderSubmenuItemKeySelectBackColor = scheme.SubmenuItemKeySelectBackColor;
				scheme.AppHeaderSubmenuItemKeySelectForeColor = scheme.SubmenuItemKeySelectForeColor;

				scheme.Changed = true;
				viewManager.SaveIntoDatabase(scheme);
			}
		}

		/// <summary>
		/// Moves logo options from the stored model-source options into the current GUI scheme.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateEnvOptionsToGuiScheme(AlfaMMDesignHelper aHelper)
		{
			// The current scheme is marked default and changed before anything is read, so it is
			// saved even when no options are found.
			AlfaGuiScheme.CurrentScheme.Default = true;
			AlfaGuiScheme.CurrentScheme.Changed = true;

			AlfaModelSource anMs = Cntx.ModelSource;
			AlfaViewManager viewManager = anMs.ViewManager;

			XmlTextReader reader = null;

			try
			{
				// Retrieve XML options
				AlfaSql aQuerry = new AlfaSql("ALFA_OPTIONS", "");
				aQuerry.Where = "NAME = 'ModelSourceOptions'";

				AlfaDataSet aResult = anMs.GetDataSet(aQuerry);
				string xmlOptions = "";
				AlfaInstance aModelSourceInst = null;
				// Only the first row with NAME 'ModelSourceOptions' is used, and its OPTIONS text
				// value holds the XML.
				if (aResult.Count > 0)
				{
					aModelSourceInst = anMs.GetInstance(aResult[0].Reference);
					if (aModelSourceInst != null)
					{
						AlfaTextValue txtVal = aModelSourceInst.GetTextValue("OPTIONS");
						if (txtVal != null && txtVal.Defined())
							xmlOptions = txtVal.Datum;
					}
				}

				// Setup XML Reader
				if (xmlOptions != "")
				{
					//Setup XMl stream
					MemoryStream optionsStream = new MemoryStream(1024);
					// The XML string is encoded as UTF-8 into a memory stream and rewound. Without
					// the Seek the reader would start at the end of the stream and read nothing.
					byte[] optionsURLs = System.Text.Encoding.UTF8.GetBytes((String)xmlOptions);
					optionsStream.Write(optionsURLs, 0, optionsURLs.Length);
					optionsStream.Seek(0, SeekOrigin.Begin);
					reader = new XmlTextReader(optionsStream);
					// With XmlResolver set to null, external resources such as DTDs are not
					// resolved while parsing.
					reader.XmlResolver = null;

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name.Equals("AlfaEnvironmentOptions") || reader.Name == "AlfaModelSource")
							{
								MoveOptionsToGuiScheme(reader, aModelSourceInst, AlfaGuiScheme.CurrentScheme);
								// The break means only the first "AlfaEnvironmentOptions" or
								// "AlfaModelSource" element is copied.
								break;
							}
						}
					}
				}
			}
			finally
			{
				// The finally block closes the reader even when the query or the parse throws. The
				// exception still propagates, which skips both saves below.
				if (reader != null)
					reader.Close();
			}

			viewManager.SaveIntoDatabase(AlfaGuiScheme.CurrentScheme);
			anMs.EnvOptions.SaveIntoDatabase(anMs);
		}

		/// <summary>
		/// Copies five logo attributes from the reader's current element into the scheme, then
		/// tries to load a logo image from the options instance. Unknown attributes are ignored,
		/// and an unparsable CustomLogoLocation leaves the scheme's value unchanged.
		/// </summary>
		private void MoveOptionsToGuiScheme(XmlReader reader, AlfaInstance anInst, AlfaGuiScheme aScheme)
		{
			//check for attributes
			if (!reader.HasAttributes)
				return;

			//loop through attributes
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				if (reader.Name == "ProductLogoURL")
					aScheme.ProductLogoURL = reader.Value;
				else if (reader.Name == "ProductLogoTooltip")
					aScheme.ProductLogoTooltip = reader.Value;
				else if (reader.Name == "CustomLogoURL")
					aScheme.CustomLogoURL = reader.Value;
				else if (reader.Name == "CustomLogoTooltip")
					aScheme.CustomLogoTooltip = reader.Value;
				else if (reader.Name == "CustomLogoLocation" && Enum.TryParse(reader.Value, out CustomLogoLocation logoLocation))
					aScheme.CustomLogoLocation = logoLocation;
			}
			if (anInst != null)
			{
				try
				{
					// CUSTOM_LOGO_PIC is tried first, and only when the instance's class has that
					// property.
					if (anInst.Class.HasProperty("CUSTOM_LOGO_PIC"))
					{
						AlfaPicValue txtVal = anInst.GetValue("CUSTOM_LOGO_PIC") as AlfaPicValue;
						if (txtVal != null)
						{
							if (txtVal.Defined())
							{
								AlfaBuffer aBuf = new AlfaBuffer(txtVal.Datum.Bytes);
								aScheme.CustomLogo = Image.FromStream(aBuf);
							}
						}
					}
					// The CUSTOM_LOGO buffer is a fallback used only when the scheme still has no
					// logo, including a logo it already had before this call.
					if (aScheme.CustomLogo == null)
					{
						AlfaValue picVal = anInst.GetValue("CUSTOM_LOGO");
						if (picVal != null)
						{
							if (picVal.Defined())
							{
								AlfaBuffer aBuf = new AlfaBuffer(((AlfaBufferValue)picVal).Datum);
								aScheme.CustomLogo = Image.FromStream(aBuf);
							}
						}
					}
				}
				catch { }
			}

			// Any logo present at this point, whether loaded here or held before, gets the file
			// name "CustLogo.png".
			if (aScheme.CustomLogo != null)
				aScheme.CustomLogoFile = "CustLogo.png";
		}

		/// <summary>
		/// Replaces ".gif" with ".png" at every occurrence in each visualization item's content.
		/// Items are marked through their Changed flag rather than ChangeObject before the single
		/// save.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateVisualizationItems(AlfaMMDesignHelper aHelper)
		{
			var manager = Cntx.ModelSource.ViewManager;
			for (int i = 0; i < manager.VisualizationItems.Count; i++)
			{
				VisualizationItem item = manager.VisualizationItems[i];
				if (item.Content.Contains(".gif"))
				{
					item.Content = item.Content.Replace(".gif", ".png");
					item.Changed = true;
				}
			}
			manager.SaveIntoDatabase();
		}

		/// <summary>
		/// Fills public class settings whose PreviewProperties is exactly "" with the preview list
		/// of the standard setting for the same class. Null or whitespace lists don't match the
		/// check.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateClassSettings_PreviewProperties(AlfaMMDesignHelper aHelper)
		{
			var manager = Cntx.ModelSource.ViewManager;
			for (int i = 0; i < manager.ClassSettingsArray.Count; i++)
			{
				AlfaClassSettings setting = manager.ClassSettingsArray[i];
				if (setting.IsPublic && (setting.PreviewProperties == ""))
				{
					AlfaClassSettings defaultSetting = GetClassSettings_PreviewProperties(setting.ClassName);
					if (defaultSetting != null)
					{
						setting.PreviewProperties = defaultSetting.PreviewProperties;
						setting.Changed = true;
						manager.ChangeObject(setting);
					}
				}
			}
			manager.SaveIntoDatabase();
		}

		/// <summary>
		/// Returns the first setting for the class, compared case-sensitively, that has a blank
		/// stereotype and a name ending in "_Standard", such as "SRV_Standard"; it returns null
		/// when there is none. It can return the very setting being updated, in which case its
		/// empty list is copied onto itself.
		/// </summary>
		private AlfaClassSettings GetClassSettings_PreviewProperties(string aClassName)
		{
			for (int i = 0; i < Cntx.ModelSource.ViewManager.ClassSettingsArray.Count; i++)
			{
				AlfaClassSettings settings = Cntx.ModelSource.ViewManager.ClassSettingsArray[i];
				if (settings.ClassName.Equals(aClassName))
				{
					if (String.IsNullOrWhiteSpace(settings.Stereotype))
					{
						if (settings.Name.EndsWith("_Standard"))
						{
							return settings;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// For every graphic view, one of two changes is made. A view that allows bookmarks becomes
		/// Protected; otherwise express-view creation is turned off. Each graphic view is passed to
		/// ChangeObject either way.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateViewsAccessibility(AlfaMMDesignHelper aHelper)
		{
			var manager = Cntx.ModelSource.ViewManager;
			for (int i = 0; i < manager.Views.Count; i++)
			{
				AlfaViewDef viewDef = manager.Views[i];
				if ((viewDef.Type == AlfaViewDef.Types.GraphicView))
				{
					if(viewDef.CanCreateBookmark)
						viewDef.Accessibility = AlfaAccessibility.Protected;
					else
						viewDef.CanCreateExpressView = false;
					manager.ChangeObject(viewDef);
				}
			}
			manager.SaveIntoDatabase();
		}

		/// <summary>
		/// Qualifies bare object-selector names in all controls of a view; for example "Servers"
		/// becomes "StandardSelector:Servers". Empty selectors and selectors that already contain
		/// ':' are left alone. It returns true when any control changed, and it doesn't call
		/// ChangeObject itself.
		/// </summary>
		private bool UpdateViewSelectors(AlfaViewDef aDef)
		{
			bool changed = false;
			AlfaControlDefArray controls = aDef.GetAllControls();
			for (int j = 0; j < controls.Count; ++j)
			{
				AlfaControlDef control = controls[j];
				if (!String.IsNullOrEmpty(control.ObjectSelector) && !control.ObjectSelector.Contains(":"))
				{
					control.ObjectSelector = "StandardSelector:" + control.ObjectSelector;
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Turns a flat list of project stereotypes into one chain. Nothing happens when the
		/// "ProjectManager" XML object is missing, when there is at most one root, or when any root
		/// already has sub-stereotypes.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MigrateProjectManagerDefinition(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			var manager = Cntx.ModelSource.ViewManager;
			var prjMngDef = manager.GetXmlObjectDef("ProjectManager");
			if (prjMngDef == null)
				return;
			var pm = new ITPlanSolution.ProjectManager(Cntx);
			pm.Init();
			bool hasSubStereotypes = false;
			foreach (ITPlanSolution.ProjectStereotype pStereo in pm.Roots)
			{
				if (pStereo.Stereotypes.Count > 0)
				{
					hasSubStereotypes = true;
					break;
				}
			}
			bool needsMigration = false;
			// we only want to update if we have multiple roots and no hierarchy
			if (!hasSubStereotypes && pm.Roots.Count > 1)
			{
				needsMigration = true;
			}

			if (needsMigration)
			{
				// chain the stereotypes in the order they were defined
				for (int i = 0; i < pm.Roots.Count - 1; ++i)
				{
					pm.Roots[i].Stereotypes.Add(pm.Roots[i + 1]);
				}
				// keep only the first root
				var firstRoot = pm.Roots[0];
				pm.Roots.Clear();
				pm.Roots.Add(firstRoot);

				var stringWriter = new StringWriter();
				var writer = new AlfaXmlWriter(stringWriter);
				writer.WriteStartDocument();
				pm.WriteXml(writer);
				writer.WriteEndDocument();
				// Flush pushes buffered output into the StringWriter before ToString reads the
				// finished XML.
				writer.Flush();
				prjMngDef.XmlDef = stringWriter.ToString();
				manager.ChangeObject(prjMngDef);
				manager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Removes every public workspace, both from the WorkSpaces list and through RemoveObject.
		/// It saves only if at least one was removed.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void RemovePublicWorkspaces(ZendeLin.AlfaMMDesignHelper aHelper)
		{
			var manager = Cntx.ModelSource.ViewManager;
			bool hasChanged = false;
			// The loop runs backwards because Remove shortens the list while it is being walked.
			for (int i = manager.WorkSpaces.Count - 1; i >= 0; i--)
			{
				var workspace = manager.WorkSpaces[i];
				if (workspace.Accessibility == AlfaAccessibility.Public)
				{
					manager.WorkSpaces.Remove(workspace);
					manager.RemoveObject(workspace);
					hasChanged = true;
				}
			}
			if (hasChanged)
			{
				manager.SaveIntoDatabase();
			}
		}

		/// <summary>
		/// Rescans stored documents through the document manager and discards any exception.
		/// </summary>
		public void CleanUpBindata()
		{
			try
			{
				Cntx.ModelSource.DocManager.RescanDocuments();
			}
			catch { }
		}

		/// <summary>
		/// Sorts the class settings, then walks them backwards and removes entries with an empty or
		/// null class name. For each name that occurs more than once, it keeps the entry FindByName
		/// returns and removes the others. Each removed setting is passed to ChangeObject, and all
		/// exceptions are discarded, including one from the save.
		/// </summary>
		internal void CleanUpClassSettungs(AlfaMMDesignHelper helper)
		{
			try
			{
				var manager = Cntx.ModelSource.ViewManager;
				manager.ClassSettingsArray.Sort();
				for (int i = manager.ClassSettingsArray.Count - 1; i >= 0; --i)
				{
					var settings = manager.ClassSettingsArray[i];

					if (settings.ClassName.IsEmptyOrNull())
					{
						manager.ClassSettingsArray.RemoveAt(i);
						manager.ChangeObject(settings);
						continue;
					}

					var found = manager.ClassSettingsArray.FindByName(settings.Name);
					if (found != null)
					{
						if (found != settings)
						{
							manager.ClassSettingsArray.RemoveAt(i);
							manager.ChangeObject(settings);
						}
					}
				}
				manager.SaveIntoDatabase();
			}
			catch { }
		}

		/// <summary>
		/// Runs delete statements for the bookmark class and then the bookmark folder class. No
		/// condition is added to either statement here, and any exception is discarded.
		/// </summary>
		internal void CleanUpBookmarks(AlfaMMDesignHelper helper)
		{
			try
			{
				AlfaDeleteSql deleteSql = new AlfaDeleteSql(AppBookMark.BookmarkClass);
				Cntx.ModelSource.ExecuteCommandSqlDirect(deleteSql, true);
				deleteSql = new AlfaDeleteSql(AppBookMark.FolderClass);
				Cntx.ModelSource.ExecuteCommandSqlDirect(deleteSql, true);
			}
			catch { }
		}

		/// <summary>
		/// Delegates to CA_ExpandCustomizationManager, which marks user content-area settings for
		/// adaptation.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void MarkAddedUserEntriesInUserContentAreaSettings(AlfaMMDesignHelper aHelper)
		{
			CA_ExpandCustomizationManager aCAManager = new CA_ExpandCustomizationManager(Cntx.ModelSource);
			aCAManager.MarkUserSettingsToAdaptForHarmonizeCA();
		}

		/// <summary>
		/// Migrates the default content areas and writes any returned warning text to the design
		/// tracer's log. A failure while logging is ignored so that it doesn't undo the migration.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void MigrateContentAreas(AlfaMMDesignHelper aHelper)
        {
            CA_ExpandCustomizationManager aCAManager = new CA_ExpandCustomizationManager(Cntx.ModelSource);

            string warnings = aCAManager.MigrateDefaultContentAreas();

            // write to log
            if (!String.IsNullOrEmpty(warnings))
            {
				try { aHelper.DesignManager.Tracer.WriteLogWarning(warnings); } catch (Exception) { }
			}
        }

		/// <summary>
		/// Counts the class settings whose DefaultEditorType is Undefined, passes each one to
		/// ChangeObject, logs the count and then saves.
		/// </summary>
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateDefaultEditorType(AlfaMMDesignHelper aHelper)
		{
			AlfaViewManager manager = Cntx.ModelSource.ViewManager;
			int iUpdated = 0;
			foreach (AlfaClassSettings classSettings in manager.ClassSettingsArray)
			{
				if (classSettings.DefaultEditorType == DefaultEditorType.Undefined)
				{
					classSettings.DefaultEditorType = DefaultEditorType.Undefined;
					manager.ChangeObject(classSettings);
					iUpdated++;
				}
			}
			LogHelper.WriteInfo(LogSubjects.Core, $"UpdateDefaultEditorType done for {iUpdated} item.", "UpdateDefaultEditorType");
			manager.SaveIntoDatabase();
		}
	}
}
