/*
 * Supplies view definitions and related design objects to callers, and generates default editor
 * layouts from a class's properties. Most lookups share one shape under LockObject: ask dvManager
 * for the object in a named category, then resolve an alias with GetObjectAlias, then search the
 * matching local collection, returning null when nothing matches. GenerateCustomEditor and
 * GenerateEditor build a new view definition by turning each eligible property into a control,
 * stacking the controls vertically and splitting them across tab pages once there are more than
 * ten. RescanCustomEditor and RescanViewSchemesForNotExistingStereotypes prune stored definitions
 * that no longer match a class, and CopyFrom and ReadGuiScheme load state from XML.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Data.Common;

namespace AlfaCore
{
	public partial class AlfaViewManager : AlfaCore.AlfaViewManagerDefs, ModelSource.ModelSourceServices.IViewDefinitionsProviderService
	{
		/// <summary>
		/// Replaces this manager's contents with those of aViewManager by writing that manager to
		/// XML in memory and reading the XML back into this one. Writing finishes before Clear
		/// runs, so an exception while writing leaves this manager unchanged, while an exception
		/// during ReadXml leaves it partly filled.
		/// </summary>
		public void CopyFrom(AlfaViewManager aViewManager)
		{
			Stream ms = null;
			QuanoLix.AlfaXmlWriter w = null;
			XmlTextReader r = null;
			try
			{
				ms = new MemoryStream(1024);
				w = new QuanoLix.AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
				w.WriteStartDocument();
				w.WriteBriritorComment();
				aViewManager.WriteXml(w);
				w.WriteEndDocument();
				// Flush pushes any buffered writer output into the stream so the reader sees the
				// complete document.
				w.Flush();

				// Writing leaves the position at the end of the stream, so it is rewound for the
				// reader to start at the first byte.
				ms.Position = 0;
				r = new XmlTextReader(ms);
				this.Clear();
				this.ReadXml(r);

				// Sort is applied only after the whole document has been read, so it sees every
				// loaded definition.
				this.Sort();
			}
			finally
			{
				if (ms != null) ms.Close();
				if (w != null) w.Close();
				if (r != null) r.Close();
			}
		}

		/// <summary>
		/// Returns the stored environment definition directly, without taking LockObject.
		/// </summary>
		public QuanoLix.AlfaAppEnvDef GetEnvironmentDef()
		{
			return this.appEnv;
		}

		/// <summary>
		/// Looks in dvManager's "Applications" category first, then in the local applications
		/// collection. The alias is resolved only for the local search, so dvManager is queried
		/// with the name exactly as given.
		/// </summary>
		public QuanoLix.AlfaAppDef GetApplicationDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaAppDef appDef = null;

				appDef = (QuanoLix.AlfaAppDef)this.dvManager.GetObject(aName, "Applications");
				if (appDef != null)
				{
					return appDef;
				}

				aName = this.GetObjectAlias("Application", aName);

				appDef = this.applications.FindByName(aName);
				if (appDef != null) return appDef;

				return null;
			}
		}

		/// <summary>
		/// Reference lookup searches only the local applications collection, with no dvManager or
		/// alias step.
		/// </summary>
		public QuanoLix.AlfaAppDef GetApplicationDef(QuanoLix.AlfaReference aRef)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaAppDef appDef = applications.FindByReference(aRef);
				if (appDef != null) return appDef;
				return null;
			}
		}

		/// <summary>
		/// Resolves a view entry to a view definition: graphic views by name, and reports by
		/// building a temporary view from the named report. Any other entry type, or a report name
		/// that is not found, yields null. This overload takes no lock itself; the graphic-view
		/// branch locks inside the string overload.
		/// </summary>
		public QuanoLix.AlfaViewDef GetGraphicViewDef(QuanoLix.AlfaViewEntry anEntry)
		{
			switch (anEntry.Type)
			{
			case QuanoLix.AlfaViewEntry.Types.GraphicView:
				return this.GetGraphicViewDef(anEntry.Name);
			case QuanoLix.AlfaViewEntry.Types.Report:
				AlfaReport r = this.ms.ReportManager.GetReport(anEntry.Name);
				if (r != null)
				{
					return r.CreateTmpView(this.ms);
				}
				break;
			}
			
			return null;
		}

		/// <summary>
		/// Same lookup order as GetApplicationDef, using the "Views" category, the "View" alias
		/// kind and the views collection.
		/// </summary>
		public QuanoLix.AlfaViewDef GetGraphicViewDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaViewDef viewDef = null;

				viewDef = (QuanoLix.AlfaViewDef)this.dvManager.GetObject(aName, "Views");
				if (viewDef != null)
				{
					return viewDef;
				}

				aName = this.GetObjectAlias("View", aName);

				viewDef = this.views.FindByName(aName);
				if (viewDef != null) return viewDef;

				return null;					
			}
		}

		/// <summary>
		/// Edit views use the singular category "EditView" and the alias kind "Editor", so only
		/// objects registered under exactly these keys are matched.
		/// </summary>
		public QuanoLix.AlfaViewDef GetEditViewDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaViewDef viewDef = null;

				viewDef = (QuanoLix.AlfaViewDef)this.dvManager.GetObject(aName, "EditView");
				if (viewDef != null)
				{
					return viewDef;
				}

				aName = this.GetObjectAlias("Editor", aName);

				viewDef = this.editViews.FindByName(aName);
				if (viewDef != null) return viewDef;

				return null;					
			}
		}

		/// <summary>
		/// Custom editors use the "CustomEditors" category and the "CustomEditor" alias kind before
		/// searching customEditors.
		/// </summary>
		public QuanoLix.AlfaViewDef GetCustomEditorDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaViewDef viewDef = null;

				viewDef = (QuanoLix.AlfaViewDef)this.dvManager.GetObject(aName, "CustomEditors");
				if (viewDef != null)
				{
					return viewDef;
				}

				aName = this.GetObjectAlias("CustomEditor", aName);
			
				viewDef = this.customEditors.FindByName(aName);
				if (viewDef != null) return viewDef;

				return null;
			}
		}
		
		/// <summary>
		/// The reference-based widget lookup queries dvManager by reference and then the local
		/// widgets, with no alias step.
		/// </summary>
		public QuanoLix.Widgets.AlfaWidget GetWidgetDef(QuanoLix.AlfaReference aRef)
		{
			lock (LockObject)
			{
				QuanoLix.Widgets.AlfaWidget widgetDef = (QuanoLix.Widgets.AlfaWidget)this.dvManager.GetObject(aRef, "Widgets");
				if (widgetDef != null)
				{
					return widgetDef;
				}
			
				widgetDef = this.widgets.FindByReference(aRef);
				if (widgetDef != null) return widgetDef;

				return null;
			}
		}

		/// <summary>
		/// The name-based widget lookup adds the "Widget" alias step between dvManager and the
		/// local widgets.
		/// </summary>
		public QuanoLix.Widgets.AlfaWidget GetWidgetDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.Widgets.AlfaWidget widgetDef = null;

				widgetDef = (QuanoLix.Widgets.AlfaWidget)this.dvManager.GetObject(aName, "Widgets");
				if (widgetDef != null)
				{
					return widgetDef;
				}

				aName = this.GetObjectAlias("Widget", aName);

				widgetDef = this.widgets.FindByName(aName);
				if (widgetDef != null) return widgetDef;

				return null;					
			}
		}

		/// <summary>
		/// Conditions follow the same order, with the "Conditions" category and the "Condition"
		/// alias kind.
		/// </summary>
		public QuanoLix.AlfaConditionDef GetConditiontDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaConditionDef conditionDef = null;

				conditionDef = (QuanoLix.AlfaConditionDef)this.dvManager.GetObject(aName, "Conditions");
				if (conditionDef != null)
				{
					return conditionDef;
				}

				aName = this.GetObjectAlias("Condition", aName);			

				conditionDef = this.conditions.FindByName(aName);
				if (conditionDef != null) return conditionDef;

				return null;					
			}
		}

		public QuanoLix.AlfaActionDef GetActionDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaActionDef actionDef = null;

				actionDef = (QuanoLix.AlfaActionDef)this.dvManager.GetObject(aName, "Actions");
				if (actionDef != null)
				{
					return actionDef;
				}

				aName = this.GetObjectAlias("Action", aName);

				actionDef = this.actions.FindByName(aName);
				if (actionDef != null) return actionDef;

				return null;					
			}
		}

		/// <summary>
		/// Wizards follow the same order, with the "Wizards" category and the "Wizard" alias kind.
		/// </summary>
		public QuanoLix.AlfaWizardDef GetWizardDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaWizardDef wizardDef = null;

				wizardDef = (QuanoLix.AlfaWizardDef)this.dvManager.GetObject(aName, "Wizards");
				if (wizardDef != null)
				{
					return wizardDef;
				}

				aName = this.GetObjectAlias("Wizard", aName);

				wizardDef = this.wizards.FindByName(aName);
				if (wizardDef != null) return wizardDef;

				return null;					
			}
		}

		/// <summary>
		/// View schemes, like selectors and styles below, skip the alias step, so both dvManager
		/// and viewSchemes are searched with the exact name given.
		/// </summary>
		public QuanoLix.AlfaViewScheme GetViewScheme(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaViewScheme viewScheme = null;

				viewScheme = (QuanoLix.AlfaViewScheme)this.dvManager.GetObject(aName, "ViewSchemes");
				if (viewScheme != null)
				{
					return viewScheme;
				}

				viewScheme = this.viewSchemes.FindByName(aName);
				if (viewScheme != null) return viewScheme;

				return null;
			}
		}

		public QuanoLix.AlfaSelectorDef GetSelectorDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaSelectorDef selectorDef = null;

				selectorDef = (QuanoLix.AlfaSelectorDef)this.dvManager.GetObject(aName, "Selectors");
				if (selectorDef != null)
				{
					return selectorDef;
				}

				selectorDef = this.selectors.FindByName(aName);
				if (selectorDef != null) return selectorDef;

				return null;
			}
		}

		/// <summary>
		/// Collects the settings for each class customization in the scheme. Customizations with no
		/// matching settings are skipped, so the result can hold fewer entries than
		/// viewScheme.Classes.
		/// </summary>
		public QuanoLix.AlfaClassSettingsArray GetClassSettingsArray(QuanoLix.AlfaViewScheme viewScheme)
		{
			QuanoLix.AlfaClassSettingsArray csArray = new QuanoLix.AlfaClassSettingsArray();
			QuanoLix.AlfaClassCstmArray cstmArray = viewScheme.Classes.GetAsArray();
			for (int i=0; i<cstmArray.Count; i++)
			{
				QuanoLix.AlfaClassCstm cstm = cstmArray[i];
				QuanoLix.AlfaClassSettings cs = GetClassSettings(cstm);
				if (cs != null)
				{
					csArray.Add(cs);	
				}
			}
			return csArray;
		}

		/// <summary>
		/// Generates a modal, read-write, 400x300 custom editor for aClass's public properties. A
		/// property becomes a control only if it is read-write, visible and IsVisible, and its type
		/// has a case in the switch; any other property is skipped without touching the counters,
		/// the tab order or the layout.
		/// </summary>
		public QuanoLix.AlfaViewDef GenerateCustomEditor(AlfaClass aClass)
		{
			QuanoLix.AlfaViewDef viewDef = new QuanoLix.AlfaViewDef();
			viewDef.Type = QuanoLix.AlfaViewDef.Types.CustomEditor;
			viewDef.ClassName = aClass.Name;
			// The base name is the class name followed by "_CustomEditor", made unique by
			// GetCustomEditorUniqueName.
			viewDef.Name = this.GetCustomEditorUniqueName(aClass.Name + "_CustomEditor");
			viewDef.Guid = QuanoLix.AlfaGuid.New();
			viewDef.Left = 0;
			viewDef.Top = 0;
			viewDef.Width = 400;
			viewDef.Height = 300;
			viewDef.Visible = true;
			viewDef.ShowStyle = QuanoLix.ViewShowStyle.Modal;
			viewDef.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;

			int nMaxControlsPerPage = 10;
			int nControlsPerPage = 0;
			
			int nEditCount = 0;
			int nMemoCount = 0;
			int nComboBoxCount = 0;
			int nCheckBoxCount = 0;
			int nEditSearchCount = 0;
			int nCheckedListBoxCount = 0;
			int nPictureCount = 0;

			int nTop = 30;

			QuanoLix.AlfaControlDef pageControl = null;
			QuanoLix.AlfaControlDef currPageControl = null;

			AlfaPropertyArray properties = aClass.PublicProperties;

			// The tab container is created only when the unfiltered property count exceeds ten.
			// With ten or fewer properties at most ten controls can be made, so the branch below
			// that uses pageControl is never reached while pageControl is null.
			if (properties.Count > nMaxControlsPerPage)
			{
				pageControl = new QuanoLix.AlfaControlDef();
				pageControl.Type = "Tab";
				pageControl.Name = "CustomDataTab";
				viewDef.Controls.Add(pageControl);

				currPageControl = new QuanoLix.AlfaControlDef();
				currPageControl.Type = "Page";
				currPageControl.Name = "CustomPage1";
				currPageControl.Caption = "CustomPage1";
				pageControl.Controls.Add(currPageControl);
			}

			// nTabIndex numbers controls in creation order within a page and starts again when a
			// new page is opened.
			int nTabIndex = 0;
			for (int i=0; i<properties.Count; i++)
			{
				AlfaProperty property = properties[i];
				if (property.Accessibility == QuanoLix.AlfaAccessibility.ReadWrite && 
					property.Visibility == QuanoLix.Visibility.Visible 
					&& property.IsVisible)
				{
					QuanoLix.AlfaControlDef control = null;
					switch (property.Type)
					{
						case QuanoLix.AlfaValueType.Integer:
						case QuanoLix.AlfaValueType.Real:
						case QuanoLix.AlfaValueType.DateTime:
						case QuanoLix.AlfaValueType.Time:
						case QuanoLix.AlfaValueType.Reference:
						case QuanoLix.AlfaValueType.String:
						case QuanoLix.AlfaValueType.Decimal:
							control = new QuanoLix.AlfaControlDef();
							// Scalar types with EnumInfo set become an enum combo box; an empty
							// EnumInfo gives a plain edit.
							if (property.EnumInfo == "")
							{
								// Each control kind has its own counter, so Edit1, Edit2 and so on
								// are numbered independently of ComboBox1, Memo1 and the rest.
								control.Name = "Edit" + (++nEditCount).ToString();
								control.Type = "Edit";
							}
							else
							{
								control.Name = "ComboBox" + (++nComboBoxCount).ToString();
								control.Type = "ComboBox";
								control.SubType = "Enum";
							}
							break;
						case QuanoLix.AlfaValueType.Text:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Memo" + (++nMemoCount).ToString();
							control.Type = "Memo";
							break;
						case QuanoLix.AlfaValueType.Boolean:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Checkbox" + (++nCheckBoxCount).ToString();
							control.Type = "CheckBox";
							break;
						case QuanoLix.AlfaValueType.Parameters:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "EditSearch" + (++nEditSearchCount).ToString();
							control.Type = "EditSearch";
							break;
						// Both set types use a checked list box, and only EnumSet marks it with
						// the Enum subtype.
						case QuanoLix.AlfaValueType.Set:
						case QuanoLix.AlfaValueType.EnumSet:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "CheckedListBox" + (++nCheckedListBoxCount).ToString();
							control.Type = "CheckedListBox";
							if (property.Type == QuanoLix.AlfaValueType.EnumSet)
							{
								control.SubType = "Enum";
							}
							break;
						case QuanoLix.AlfaValueType.Picture:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Picture" + (++nPictureCount).ToString();
							control.Type = "Picture";
							break;					
					}

					if (control != null)
					{
						// The caption comes from GetPropertyCaption and falls back to the property
						// name when that is null or empty.
						string caption = aClass.GetPropertyCaption(property, true);
						if (!String.IsNullOrEmpty(caption))
						{
							control.Caption = caption;
						}
						else
						{
							control.Caption = property.Name;
						}

						control.PropertyName = property.Name;
						control.ValueType = property.Type;
						control.RefreshOnSubmit = true;
						control.Width = 180;
						control.Height = 20;
						control.TabIndex = nTabIndex++;

						// Memo controls are made 50 high instead of 20 so they show several lines.
						if (control.Type == "Memo")
						{
							control.Height = 50;
						}
						
						// The counter is tested before it is incremented, so the first page holds
						// eleven controls (counter values 0 to 10) and each later page holds ten.
						// The twelfth control sees 11, opens CustomPage2 and resets the counter to
						// 1, which becomes 2 after the increment below.
						if (nControlsPerPage <= nMaxControlsPerPage)
						{
							if (currPageControl != null)
								currPageControl.Controls.Add(control);
							else
								viewDef.Controls.Add(control);
						}
						else
						{
							nControlsPerPage = 1;
							currPageControl = new QuanoLix.AlfaControlDef();
							currPageControl.Type = "Page";
							// The new page number is one more than the pages already in the tab,
							// for example CustomPage2 when one page exists.
							currPageControl.Name = "CustomPage" + (pageControl.Controls.Count + 1).ToString();
							currPageControl.Caption = "CustomPage" + (pageControl.Controls.Count + 1).ToString();
							pageControl.Controls.Add(currPageControl);
							currPageControl.Controls.Add(control);
							// A new page starts the layout again at top 30 and gives its first
							// control tab index 0, so the next control gets 1.
							nTop = 30;
							control.TabIndex = 0;
							nTabIndex = 1;
						}
						control.Left = 10;
						control.Top = nTop;
						nControlsPerPage++;
						// Vertical step depends on the type: Boolean is 30, Text and Set are 80,
						// and everything else, including EnumSet, is 50. For example, an Edit at
						// 30 puts the next control at 80, and a CheckBox at 80 puts the next at
						// 110.
						if (property.Type == QuanoLix.AlfaValueType.Boolean)
						{
							nTop += 30;
						}
						else if (property.Type == QuanoLix.AlfaValueType.Text || property.Type == QuanoLix.AlfaValueType.Set)
						{
							nTop += 80;
						}
						else
						{
							nTop += 50;
						}
					}
				}
			}

			viewDef.PropagateDesignLightInfo();
			return viewDef;
		}

		/// <summary>
		/// Removes controls from a stored custom editor whose bound property no longer exists on
		/// its class, together with any tab or page containers left empty. Nothing changes when no
		/// class has the editor's ClassName.
		/// </summary>
		public void RescanCustomEditor(QuanoLix.AlfaViewDef aViewDef)
		{
			AlfaClass aClass = this.ms.FindClassByName(aViewDef.ClassName);
			if (aClass == null) return;

			// Walking from the last index down keeps the indices of controls not yet visited valid
			// after RemoveAt.
			for (int i=aViewDef.Controls.Count-1; i>=0; i--)
			{
				QuanoLix.AlfaControlDef childDef = (QuanoLix.AlfaControlDef)aViewDef.Controls[i];
				if (this.RescanCustomEditorControl(childDef, aClass))
				{
					aViewDef.Controls.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Returns true when the caller should remove aDef. That is the case for a Tab or Page that
		/// is empty once its children are pruned, including one that was already empty, and for a
		/// control whose non-empty PropertyName is not in GlobalProperties. Controls with an empty
		/// PropertyName are kept. For example, a Page holding only Edit1, bound to a deleted
		/// property, loses Edit1, becomes empty and is removed, and a Tab left with no pages goes
		/// in turn.
		/// </summary>
		private bool RescanCustomEditorControl(QuanoLix.AlfaControlDef aDef, AlfaClass aClass)
		{
			if (aDef.Type == "Tab" || aDef.Type == "Page")
			{
				for (int i=aDef.Controls.Count-1; i>=0; i--)
				{
					QuanoLix.AlfaControlDef childDef = (QuanoLix.AlfaControlDef)aDef.Controls[i];
					if (this.RescanCustomEditorControl(childDef, aClass))
					{
						aDef.Controls.RemoveAt(i);
					}
				}

				return ((aDef.Controls.Count == 0));
			}
			
			if (aDef.PropertyName != "")
			{
				return !(aClass.GlobalProperties.Contains(aDef.PropertyName));
			}

			return false;
		}

		/// <summary>
		/// Works like GenerateCustomEditor, with these differences: the view is an InstanceEditor
		/// named "&lt;Class&gt;Dialog". It uses props as given and filters only on visibility, not
		/// accessibility. Captions are the raw property names, and the containers are named DataTab
		/// and Page&lt;n&gt;.
		/// </summary>
		public QuanoLix.AlfaViewDef GenerateEditor(AlfaClass aClass, AlfaPropertyArray props)
		{
			QuanoLix.AlfaViewDef viewDef = new QuanoLix.AlfaViewDef();
			viewDef.Type = QuanoLix.AlfaViewDef.Types.InstanceEditor;
			viewDef.ClassName = aClass.Name;
			viewDef.Name = this.GetEditViewUniqueName(aClass.Name + "Dialog");
			viewDef.Guid = QuanoLix.AlfaGuid.New();
			viewDef.Left = 0;
			viewDef.Top = 0;
			viewDef.Width = 400;
			viewDef.Height = 300;
			viewDef.Visible = true;
			viewDef.ShowStyle = QuanoLix.ViewShowStyle.Modal;
			viewDef.Accessibility = QuanoLix.AlfaAccessibility.ReadWrite;

			int nMaxControlsPerPage = 10;
			int nControlsPerPage = 0;

			int nEditCount = 0;
			int nMemoCount = 0;
			int nComboBoxCount = 0;
			int nCheckBoxCount = 0;
			int nEditSearchCount = 0;
			int nCheckedListBoxCount = 0;
			int nPictureCount = 0;

			int nTop = 30;

			QuanoLix.AlfaControlDef pageControl = null;
			QuanoLix.AlfaControlDef currPageControl = null;

			// The tab is created from props.Count before filtering, so with ten or fewer entries
			// every control stays directly on the view.
			if (props.Count > nMaxControlsPerPage)
			{
				pageControl= new QuanoLix.AlfaControlDef();
				pageControl.Type = "Tab";
				pageControl.Name = "DataTab";
				viewDef.Controls.Add(pageControl);

				currPageControl = new QuanoLix.AlfaControlDef();
				currPageControl.Type = "Page";
				currPageControl.Name = "Page1";
				currPageControl.Caption = "Page1";
				pageControl.Controls.Add(currPageControl);
			}

			int nTabIndex = 0;
			for (int i=0; i<props.Count; i++)
			{
				AlfaProperty property = props[i];
				if (property.Visibility == QuanoLix.Visibility.Visible && property.IsVisible)
				{
					QuanoLix.AlfaControlDef control = null;
					switch (property.Type)
					{
						case QuanoLix.AlfaValueType.Integer:
						case QuanoLix.AlfaValueType.Real:
						case QuanoLix.AlfaValueType.DateTime:
						case QuanoLix.AlfaValueType.Time:
						case QuanoLix.AlfaValueType.Reference:
						case QuanoLix.AlfaValueType.String:
						case QuanoLix.AlfaValueType.Decimal:
							control = new QuanoLix.AlfaControlDef();
							if (property.EnumInfo == "")
							{
								control.Name = "Edit" + (++nEditCount).ToString();
								control.Type = "Edit";
							}
							else
							{
								control.Name = "ComboBox" + (++nComboBoxCount).ToString();
								control.Type = "ComboBox";
								control.SubType = "Enum";
							}							
							break;
						case QuanoLix.AlfaValueType.Text:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Memo" + (++nMemoCount).ToString();
							control.Type = "Memo";
							break;
						case QuanoLix.AlfaValueType.Boolean:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Checkbox" + (++nCheckBoxCount).ToString();
							control.Type = "CheckBox";
							break;
						case QuanoLix.AlfaValueType.Parameters:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "EditSearch" + (++nEditSearchCount).ToString();
							control.Type = "EditSearch";
							break;
						case QuanoLix.AlfaValueType.Set:
						case QuanoLix.AlfaValueType.EnumSet:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "CheckedListBox" + (++nCheckedListBoxCount).ToString();
							control.Type = "CheckedListBox";
							if (property.Type == QuanoLix.AlfaValueType.EnumSet)
							{
								control.SubType = "Enum";
							}
							break;
						case QuanoLix.AlfaValueType.Picture:
							control = new QuanoLix.AlfaControlDef();
							control.Name = "Picture" + (++nPictureCount).ToString();
							control.Type = "Picture";
							break;
					}

					if (control != null)
					{
						control.Caption = property.Name;
						control.PropertyName = property.Name;
						control.ValueType = property.Type;
						control.RefreshOnSubmit = true;
						control.Width = 180;
						control.Height = 20;
						control.TabIndex = nTabIndex++;

						if (control.Type == "Memo")
						{
							control.Height = 50;
						}
						
						// The paging matches GenerateCustomEditor: eleven controls on the first
						// page, then ten on each new page.
						if (nControlsPerPage <= nMaxControlsPerPage)
						{
							if (currPageControl!=null)
								currPageControl.Controls.Add(control);
							else
								viewDef.Controls.Add(control);
						}
						else
						{
							nControlsPerPage = 1;
							currPageControl = new QuanoLix.AlfaControlDef();
							currPageControl.Type = "Page";
							currPageControl.Name = "Page" + (pageControl.Controls.Count + 1).ToString();
							currPageControl.Caption = "Page" + (pageControl.Controls.Count + 1).ToString();
							pageControl.Controls.Add(currPageControl);
							currPageControl.Controls.Add(control);
							nTop = 30;
							control.TabIndex = 0;
							nTabIndex = 1;
						}
						control.Left = 10;
						control.Top = nTop;
						nControlsPerPage++;
						if (property.Type == QuanoLix.AlfaValueType.Boolean)
						{
							nTop += 30;
						}
						else if (property.Type == QuanoLix.AlfaValueType.Text || property.Type == QuanoLix.AlfaValueType.Set)
						{
							nTop += 80;
						}
						else
						{
							nTop += 50;
						}
					}
				}				
			}
					
			viewDef.PropagateDesignLightInfo();
			return viewDef;
		}

		/// <summary>
		/// Removes view scheme items that refer to a stereotype aClass no longer has. ChangeObject
		/// is called for each removal, and the result is true if any item was removed. When
		/// bPublicOnly is set, schemes that are not public are left untouched.
		/// </summary>
		public bool RescanViewSchemesForNotExistingStereotypes(AlfaClass aClass, bool bPublicOnly)
		{
			bool bScanInvalidated = false;

			foreach (QuanoLix.AlfaViewScheme viewScheme in this.viewSchemes)
			{
				if (!viewScheme.IsPublic && bPublicOnly) continue;

				ArrayList itemArray = viewScheme.Items.GetAsArray();
				foreach (QuanoLix.AlfaViewSchemeItem item in itemArray)
				{
					// Item names are split on ':'. Three parts put the class and the stereotype at
					// positions 1 and 2, four parts put them at 2 and 3, and any other count
					// leaves the item alone. For example, "a:Order:Draft" gives class Order and
					// stereotype Draft.
					QuanoLix.AlfaStrArray stArray = new QuanoLix.AlfaStrArray(item.Name, ':');
					string className = "";
					string stereotypeName = "";
					if (stArray.Count == 3)
					{
						className = ((string)stArray[1]);
						stereotypeName = ((string)stArray[2]);
					}
					else if (stArray.Count == 4)
					{
						className = ((string)stArray[2]);
						stereotypeName = ((string)stArray[3]);
					}
					else
					{
						continue;
					}

					// Only items naming aClass are checked; items for other classes are kept
					// whether or not their stereotype exists.
					if (className == aClass.Name)
					{
						if (aClass.Stereotypes.Find(stereotypeName) == null)
						{
							viewScheme.Items.Remove(item);
							this.ChangeObject(viewScheme);
							bScanInvalidated = true;
						}
					}
				}
			}

			return bScanInvalidated;
		}

		/// <summary>
		/// Looks up the settings by the customization's class name together with its ClassSettings
		/// name.
		/// </summary>
		public QuanoLix.AlfaClassSettings GetClassSettings(QuanoLix.AlfaClassCstm aCstm)
		{
			return this.classSetArray.Find(aCstm.Name, aCstm.ClassSettings);
		}

		public QuanoLix.AlfaClassSettings GetClassSettings(string aClassName, string aClassSettingsName)
		{
			return this.classSetArray.Find(aClassName, aClassSettingsName);
		}

		/// <summary>
		/// Styles skip the alias step and are matched by exact name in dvManager and then in
		/// styles.
		/// </summary>
		public QuanoLix.AlfaStyleObject GetStyleObjectDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaStyleObject styleDef = null;

				styleDef = (QuanoLix.AlfaStyleObject)this.dvManager.GetObject(aName, "Styles");
				if (styleDef != null)
				{
					return styleDef;
				}
			
				styleDef = this.styles.FindByName(aName);
				if (styleDef != null) return styleDef;
			
				return null;
			}
		}

		/// <summary>
		/// Loads the current GUI scheme from the CONTENT column of the stored row named
		/// AlfaGuiScheme, using only the first row returned. When no row exists it returns without
		/// changes. Exceptions are recorded in readErrors instead of being thrown, so a failed read
		/// shows up only there.
		/// </summary>
		public void ReadGuiScheme()
		{
			AlfaSql sql = new AlfaSql(VIEW_CLASS, "CONTENT");
			sql.Where = "NAME = 'AlfaGuiScheme'";
			AlfaDataSet ds = this.ms.GetDataSet(sql);

			if (ds.Count == 0) return;

			string defs = ds.GetString(0, "CONTENT");
			
			XmlTextReader reader = null;
			try
			{
				MemoryStream ms = new MemoryStream(1024);
				// The stored string is encoded as UTF-8 and the stream is rewound so the reader
				// parses it from the first byte.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(defs);
				ms.Write(bytes, 0, bytes.Length);
				ms.Seek(0, System.IO.SeekOrigin.Begin);

				reader = new XmlTextReader(ms);
				// A null XmlResolver stops the reader from resolving external resources such as
				// DTDs or external entities.
				reader.XmlResolver = null;
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// The AlfaGuiScheme element is handed to CurrentScheme.ReadXml under
							// guiSchemeAccessLocker, so other code locking the same object never
							// sees the scheme half read.
							if (reader.Name == "AlfaGuiScheme")
							{
								lock (guiSchemeAccessLocker)
								{
									QuanoLix.AlfaGuiScheme.CurrentScheme.ReadXml(reader);
								}
							}
							break;
						// The loop ends at the first end element it reaches, and nothing after
						// that point is read.
						case XmlNodeType.EndElement:
							return;
					}
				}
			}
			catch (Exception e)
			{
				this.readErrors.Add("Error reading AlfaGuiScheme:\r\n" + e.Message);
			}
			finally
			{
				if (reader != null) reader.Close();
			}
		}

		/// <summary>
		/// Uses the usual order of dvManager, then alias, then the local xmlObjects, but with a
		/// single return that yields null when neither source matches.
		/// </summary>
		public QuanoLix.AlfaXmlObject GetXmlObjectDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaXmlObject xmlObjectDef = null;

				xmlObjectDef = (QuanoLix.AlfaXmlObject)this.dvManager.GetObject(aName, "XmlObjects");
				if (xmlObjectDef == null)
				{
					aName = this.GetObjectAlias("XmlObject", aName);				

					xmlObjectDef = this.xmlObjects.FindByName(aName);
				}

				return xmlObjectDef;
			}
		}

		/// <summary>
		/// Business functions use the "BusinessFunctions" category and the "BusinessFunction" alias
		/// kind.
		/// </summary>
		public QuanoLix.AlfaBFunction GetBusinessFunctionDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaBFunction bFunctionDef = null;

				bFunctionDef = (QuanoLix.AlfaBFunction)this.dvManager.GetObject(aName, "BusinessFunctions");
				if (bFunctionDef != null)
				{
					return bFunctionDef;
				}
			
				aName = this.GetObjectAlias("BusinessFunction", aName);

				bFunctionDef = this.businessFunctions.FindByName(aName);
				if (bFunctionDef != null) return bFunctionDef;
			
				return null;
			}
		}

		/// <summary>
		/// Object views use the "ObjectViews" category and the "ObjectView" alias kind.
		/// </summary>
		public QuanoLix.AlfaObjectViewDef GetObjectViewDef(string aName)
		{
			lock (LockObject)
			{
				QuanoLix.AlfaObjectViewDef objViewDef = null;

				objViewDef = (QuanoLix.AlfaObjectViewDef)this.dvManager.GetObject(aName, "ObjectViews");
				if (objViewDef != null)
				{
					return objViewDef;
				}
			
				aName = this.GetObjectAlias("ObjectView", aName);

				objViewDef = this.objectViews.FindByName(aName);
				if (objViewDef != null) return objViewDef;
			
				return null;
			}
		}

		/// <summary>
		/// Resolves an object-view entry to its definition from one of five sources, chosen by
		/// entry type; any other type returns null. Property groups are matched by exact name, and
		/// the first match is taken. Unlike GetGraphicViewDef, a report entry returns the report
		/// itself rather than a temporary view built from it.
		/// </summary>
		public QuanoLix.IDefAttributes GetObjectViewEntryView(QuanoLix.AlfaViewEntry anEntry)
		{
			switch (anEntry.Type)
			{
			case QuanoLix.AlfaViewEntry.Types.GraphicView:
				return this.GetGraphicViewDef(anEntry.Name);
			case QuanoLix.AlfaViewEntry.Types.DataWorkbench:
				return this.ms.DataWorkbenchManager.GetDataWorkbench(anEntry.Name);
			case QuanoLix.AlfaViewEntry.Types.PropertyGroup:
				return this.ms.ClassModelManager.PropertyGroups.Find(delegate(AlfaPropertyGroup pg) { return pg.Name == anEntry.Name; });
			case QuanoLix.AlfaViewEntry.Types.Report:
				return this.ms.ReportManager.GetReport(anEntry.Name);
			case QuanoLix.AlfaViewEntry.Types.Workspace:
				return this.GetWorkSpaceDef(anEntry.Name);
			}
			return null;
		}
	}
}
