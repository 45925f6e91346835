/*
 * Builds the view definitions, toolbar and tab content that an object view shows at runtime. A
 * guided data view definition becomes an object view definition whose root page holds a
 * table-of-contents entry followed by copies of its entries, reordered to match the visible
 * entries when a last-action entry is known. For a workflow step, a second object view is built
 * over the step's artifact and its content tabs are moved into this view. When both a guided and
 * an analysis link exist, a toolbar menu is added for switching between the two. Nested types hold
 * button and view name constants and a helper that derives property-group view definitions from a
 * profile definition and its customization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataQuality;
using PrideRen.Infrastructure;
using PrideRen.PresentationObjects;
using MibeNor;
using ObveVo;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.DependencyInjection;

namespace PrideRen
{
	public partial class AlfaObjectView: AlfaCodeHandler
	{
		/// <summary>
		/// TableOfContent is also the name under which the table-of-contents graphic view
		/// definition is fetched from, or registered with, the view manager.
		/// </summary>
		public static class ButtonNames
		{
			public const string Profile = "Profile_Content_Page";
			public const string TableOfContent = "RuntimeTableOfContent";
		}

		/// <summary>
		/// The tab list passed to CreateTabs in the workflow path uses the Profile, Page and
		/// Customize values.
		/// </summary>
		public static class ButtonViews
		{
			public const string Profile = "Profile";
			public const string WorkSpace = "WorkSpace";
			public const string WorkSpaceItem = "WorkSpaceItem";
			public const string PropertyGroupItem = "PropertyGroupItem";
			public const string Page = "Page";
			public const string GraphicView = "GraphicView";
			public const string Widget = "Widget";
            public const string Customize = "Customize";
            public const string CategorizedVisualItem = "CategorizedVisualItem";
        }

		/// <summary>
		/// PropertyGroup matches the name given to the access-denied fallback view definition built
		/// by LegacyObjectViewSupport.
		/// </summary>
		public static class RuntimeEmbeddedViewNames
		{
			public const string PropertyGroup = "property_group_view_def";
			public const string Workspace = "workspace_view_def";
			public const string WsLinksPanel =	"ws_links_panel";
			public const string Error = "error_view_def";
			public const string Widget = "widget_view_def";
		}

		#region Create Panels
		/// <summary>
		/// Inserts a drop-down at the front of the toolbar whose two items switch to the analysis
		/// view (stdvLink) or the data entry view (gdvLink) using buttonOp. Nothing is added unless
		/// both links are non-empty. A toolbar is created on demand, and the method returns quietly
		/// if that still yields none.
		/// </summary>
		private void CreateViewSwitchMenu(AlfaViewType mainView, ButtonOperation buttonOp, string gdvLink, string stdvLink)
		{
			if (stdvLink.IsEmptyOrNull() || gdvLink.IsEmptyOrNull()) return;

			if (Toolbar == null)
			{
				CreateProfileToolbar("");
			}
			// CreateProfileToolbar sets Toolbar only when the built view produced a presentation
			// object, so it can still be null here.
			if (Toolbar == null) return;

			// The parent button reflects mainView: ObjectView shows the analysis caption and icon,
			// and any other value shows the data entry ones.
			bool buttonIsStdv = (mainView == AlfaViewType.ObjectView);

			AlfaButton viewTypeButton = new AlfaButton
			{
				ApplyTo = AlfaButton.ApplyMode.BaseInstance,
				Caption = buttonIsStdv ? Tr.Translate("Analysis View") : Tr.Translate("Data Entry View"),
				Picture = buttonIsStdv ? "alfa alfa-icon-standard-view" : "alfa alfa-icon-guided-view"
			};
			// Index 0 places the switch before any existing toolbar buttons.
			Toolbar.Buttons.Insert(0, viewTypeButton);

			string baseName = "OV_Toolbar";
			// Item ids are built from View.Id with the suffixes B_0 and B_1 so the two entries
			// stay distinct; for example, a view id of 7 gives OV_Toolbar_00_7B_0.
			viewTypeButton.MenuItems.Add(new AlfaButton
			{
				Id = baseName + "_00_" + View.Id + "B_0",
				Operation = buttonOp,
				Transaction = false,
				ApplyTo = AlfaButton.ApplyMode.BaseInstance,
				RescanAfterExecution = false,
				Caption = Tr.Translate("Analysis View"),
				Name = AlfaViewType.ObjectView.ToString(),
				View = stdvLink,
				Picture = "alfa alfa-icon-standard-view"
			});
			viewTypeButton.MenuItems.Add(new AlfaButton
			{
				Id = baseName + "_00_" + View.Id + "B_1",
				Operation = buttonOp,
				Transaction = false,
				ApplyTo = AlfaButton.ApplyMode.BaseInstance,
				RescanAfterExecution = false,
				Caption = Tr.Translate("Data Entry View"),
				Name = AlfaViewType.GuidedDataView.ToString(),
				View = gdvLink,
				Picture = "alfa alfa-icon-guided-view"
			});
		}

		/// <summary>
		/// Builds a one-control view definition holding an object profile toolbar control and
		/// initializes it against this view's base reference. The resulting presentation object is
		/// adopted as Toolbar and rebound to this view. aProfileName becomes the control source;
		/// CreateViewSwitchMenu passes an empty string.
		/// </summary>
		private void CreateProfileToolbar(string aProfileName)
		{
			AlfaViewDef viewDef = new AlfaViewDef();
			AlfaControlDef ctrlDef = new AlfaControlDef();
			viewDef.Controls.Add(ctrlDef);
			ctrlDef.Name = "ProfileToolBar";
			ctrlDef.Type = ControlTypeNames.Presentation;
			ctrlDef.SubType = "ObjectProfileToolBar";
			ctrlDef.Source = aProfileName;
			ctrlDef.Parameters = this.Name;

			AlfaView profView = new AlfaView(ms, viewDef, "OV_Toolbar");
			profView.SetBaseReference(BaseReference);
			profView.ObjectView = this;
			profView.Activator = this.View;
			// The view is initialized without loading data before init is completed, so only the
			// control structure is produced.
			profView.InitWithoutGetData();
			profView.CompleteInit();
			if (profView.Controls.Count > 0)
			{
				// Only the first control is read because it is the sole control in the definition.
				AlfaPresentationObject profPo = profView.Controls[0].PresentationObject;
				if (profPo != null)
				{
					profPo.View = View;
					Toolbar = profPo;
				}
			}
		}
		#endregion

		/// <summary>
		/// Wraps a guided data view definition in an object view definition with a single page
		/// entry named GuidedDataView. When the source has entries, the page gets the
		/// table-of-contents entry first, then copies of each entry at full width (12) with moving
		/// disabled. If a last-action entry and visible entries are known, the page is rebuilt in
		/// the order of VisibleViewEntries. Entries absent from that list go right after the
		/// last-action entry, or at the end if it was not found.
		/// </summary>
		private AlfaObjectViewDef CreateObjectViewDefFromGuidedDataViewDef(GuidedDataViewDef aViewDef)
		{
			AlfaObjectViewDef objViewDef = new AlfaObjectViewDef()
			{
				Name = aViewDef.Name,
				Caption = aViewDef.Caption,
				ClassName = aViewDef.ClassName
			};
			// The page caption falls back to the translated default guided data view text when the
			// source caption is empty; otherwise the source caption goes through TranslateMM.
			AlfaViewEntry aveRoot = new AlfaViewEntry()
			{
				Name = "GuidedDataView",
				Type = AlfaViewEntry.Types.Page,
				Caption = aViewDef.Caption.IsEmptyOrNull() ? Tr.Translate(AlfaUIControlTexts.GuidedDataView.GetDescription()) : Tr.TranslateMM(aViewDef.Caption)
			};

			objViewDef.Entries.Add(aveRoot);

			if (aViewDef.Entries.Count > 0)
			{
				// Maps qualified names to the new entries so the qualified names in
				// VisibleViewEntries resolve to them; Dictionary.Add throws if two entries share a
				// qualified name.
				Dictionary<string, AlfaViewEntry> allEntriesDic = new Dictionary<string, AlfaViewEntry>();
				AlfaViewEntry tocEntry = GetTableOfContentEntry();
				allEntriesDic.Add(tocEntry.QualifiedName, tocEntry);
				aveRoot.SubEntries.Add(tocEntry);
				foreach (AlfaViewEntry entry in aViewDef.Entries)
				{
					AlfaViewEntry newEntry = new AlfaViewEntry(entry);
					newEntry.Width = 12;
					newEntry.AllowMoveContentPageItems = false;
					aveRoot.SubEntries.Add(newEntry);
					allEntriesDic.Add(entry.QualifiedName, newEntry);
				}

				if (!LastActionViewEntry.IsEmptyOrNull() && VisibleViewEntries.Count > 0)
				{
					AlfaViewEntryArray newEntriesSequence = new AlfaViewEntryArray();
					int lastActionVEPos = -1;
					for (int i = 0; i < VisibleViewEntries.Count; i++)
					{
						string viewEntry = VisibleViewEntries[i];
						AlfaViewEntry vE;
						if (allEntriesDic.TryGetValue(viewEntry, out vE))
						{
							// The position is recorded before Add, so it is the index the
							// last-action entry will have in the new sequence.
							if (LastActionViewEntry == viewEntry) lastActionVEPos = newEntriesSequence.Count;

							newEntriesSequence.Add(vE);
						}
					}

					// Collects page entries that VisibleViewEntries did not name, including the
					// table of contents if it is absent. For example, with page entries TOC, A, B,
					// C, visible list B, A and last action B, the result is B, then the missing
					// TOC and C, then A.
					AlfaViewEntryArray missingEntries = aveRoot.SubEntries.Difference(newEntriesSequence);
					if (missingEntries.Count > 0)
					{
						if (lastActionVEPos == -1)
							newEntriesSequence.AddRange(missingEntries);
						else
							newEntriesSequence.InsertRange(lastActionVEPos + 1, missingEntries);
					}

					// The page's list is replaced only once the new order is complete, because
					// Difference needed the original list.
					aveRoot.SubEntries.Clear();
					aveRoot.SubEntries.AddRange(newEntriesSequence);
				}
			}

			return objViewDef;
		}

		/// <summary>
		/// Returns a full-width (12), height-6 graphic view entry for the table of contents. When
		/// the view manager has no definition under that name, a generated one is registered first
		/// so later lookups find it.
		/// </summary>
		private AlfaViewEntry GetTableOfContentEntry()
		{
			string tocViewName = AlfaObjectView.ButtonNames.TableOfContent;
			AlfaViewDef viewDefTOC = ModelSource.ViewManager.GetGraphicViewDef(tocViewName);
			if (viewDefTOC is null)
			{
				viewDefTOC = CreateTableOfContentViewDef(tocViewName);
				ModelSource.ViewManager.AddDynamicObject(viewDefTOC);

			}

			return new AlfaViewEntry()
			{
				Type = AlfaViewEntry.Types.GraphicView,
				Name = tocViewName,
				Width = 12,
				Height = 6,
				AllowMoveContentPageItems = false
			};
		}

		/// <summary>
		/// The definition holds a single TableOfContent control docked to fill the whole view.
		/// </summary>
		private AlfaViewDef CreateTableOfContentViewDef(string aViewName)
		{
			AlfaViewDef viewDefTOC = new AlfaViewDef() { Name = aViewName };
			AlfaControlDef ctrlTOC = new AlfaControlDef();
			ctrlTOC.Name = "TableOfContent";
			ctrlTOC.Caption = "";
			ctrlTOC.Type = ControlTypeNames.TableOfContent;
			ctrlTOC.Dock = "Fill";
			viewDefTOC.Controls.Add(ctrlTOC);
			return viewDefTOC;
		}

		#region Manage GDV
		/// <summary>
		/// Runs the object view definition's BaseObjectQuery through a report executor on a
		/// throwaway view and returns the reference of the first result row. Returns
		/// AlfaReference.Empty when the definition is missing, has no query, or the query gives no
		/// rows, and also when any exception is thrown.
		/// </summary>
		public static AlfaReference TryGetBaseReferenceByQuery(AlfaModelSource ms, string anObjViewName)
		{
			AlfaReference retRef = AlfaReference.Empty;
			AlfaObjectViewDef objViewDef = ms.ViewManager.GetObjectViewDef(anObjViewName);
			if (!string.IsNullOrEmpty(objViewDef?.BaseObjectQuery))
			{
				try
				{
					CustomReportExecutor customReportExec = new CustomReportExecutor(ms);
					AlfaViewDef viewDef = new AlfaViewDef();
					viewDef.Name = "s_dummy";
					AlfaDataSet dset = customReportExec.ExecuteQuery(new AlfaView(ms, viewDef, "dummy"), objViewDef.BaseObjectQuery, "", AlfaReference.Empty, AlfaReference.Empty);
					if (!AlfaDataSet.IsNullOrEmpty(dset))
					{
						retRef = dset[0].Reference;
					}
				}
				catch {}
			}
			return retRef;
		}
		#endregion

		#region Manage Workflow

		/// <summary>
		/// Replaces this view's content with that of the current workflow step. An active workflow
		/// handler is kept as the PreviousHandler of a new one, the step event is started for
		/// BaseReference, and the Cancel button is removed from the toolbar. The step template type
		/// decides which fields give the guided and analysis view names. A second object view is
		/// built from the chosen link over the step artifact, and its content tabs are moved into
		/// this view.
		/// </summary>
		public void CreateCombinedObjectViewForWorkflowStep(AlfaReference wfRef, string viewName, string selBtnName)
		{
			var presManAccessor = ms.ServiceProvider.GetRequiredService<IAlfaPresentationManagerAccessor>();
			if (presManAccessor.PresentationManager == null) return;
			// For example, Orders:x:ObjectView gives the base name Orders and the use ObjectView;
			// with fewer than three parts viewUse stays empty and the guided view is chosen.
			var viewNameElements = new AlfaStrArray(viewName, ':');
			string baseViewName = viewNameElements[0];
			string viewUse = "";
			if (viewNameElements.Count > 2)
			{
				viewUse = viewNameElements[2];
			}
			AlfaPresentationManager presMan = presManAccessor.PresentationManager;
			// Stacking the handlers keeps the running workflow reachable through PreviousHandler
			// while the new step runs.
			if (presMan.WorkflowHandler.IsActive)
			{
				var newHandler = new AlfaWorkflowHandler(presMan);
				newHandler.PreviousHandler = presMan.WorkflowHandler;
				presMan.WorkflowHandler = newHandler;
			}
			presMan.WorkflowHandler.InitiatePerformStepEvent(wfRef, BaseReference);
			presMan.WorkflowHandler.Activator = presMan.CurrentHandler;

			if (Toolbar != null && Toolbar.RootButton != null)
			{
				AlfaButton btCancel = Toolbar.RootButton.MenuItems.FindRecursive(b => b.Operation == ButtonOperation.Cancel);
				if (btCancel != null)
				{
					Toolbar.RootButton.RemoveChildButton(btCancel);
				}
			}

			AlfaWorkflowStep currentStep = presMan.WorkflowHandler.GetCurrentStep();
			string stdv = "";
			string gdv = "";
			// A WorkflowStepType step yields only a guided view, so no switch menu follows for it;
			// any other template type leaves both names empty.
			switch (currentStep.Template.Type)
			{
				case AlfaWorkflowStepTemplate.Types.HumanActor:
					gdv = currentStep.Template.View;
					stdv = currentStep.Template.TargetContentArea;
					break;
				case AlfaWorkflowStepTemplate.Types.WorkflowStepType:
					gdv = currentStep.Template.TargetGDV;
					stdv = "";
					break;
				case AlfaWorkflowStepTemplate.Types.TaskList:
					gdv = currentStep.Template.TargetGDV;
					stdv = currentStep.Template.View;
					break;
			}
			// The new view shares this view's id but is based on the step artifact instead of
			// BaseReference.
			AlfaView workflowView = new AlfaView(ms, view.Id);
			workflowView.SetBaseReference(currentStep.Artifact);
			AlfaObjectView objView = new AlfaObjectView(workflowView);
			string gdvLink = gdv.IsEmptyOrNull() ? "" : AlfaObjectDef.CreateViewLink(AlfaViewType.GuidedDataView, gdv);
			string stdvLink = stdv.IsEmptyOrNull() ? "" : AlfaObjectDef.CreateViewLink(AlfaViewType.ObjectView, stdv);
			string contentOfObjectView = "";
			AlfaViewType mainView = AlfaViewType.GuidedDataView;
			// This sets the mode of the current object view, not of objView; it becomes ObjectView
			// only when the analysis view is used.
			objViewMode = ObjectViewMode.GuidedDataView;
			// The analysis view is used only when requested and a name for it exists; otherwise
			// the guided link is used, even if it is empty.
			if (viewUse == "ObjectView" && !stdv.IsEmptyOrNull())
			{
				contentOfObjectView = stdvLink;
				mainView = AlfaViewType.ObjectView;
				objViewMode = ObjectViewMode.ObjectView;
			}
			else
			{
				contentOfObjectView = gdvLink;
			}
			objView.bAddAdministrativeButtons = false;
			objView.CreateFromString(contentOfObjectView, "");
			// The check is on the helper's TabRoot, but what moves is its ContentRoot items,
			// inserted ahead of this view's existing content.
			if (objView.TabRoot.MenuItems.Count > 0)
			{
				var newTabs = objView.ContentRoot.MenuItems;
				ContentRoot.MenuItems.InsertRange(0, newTabs);
				TabRoot.MenuItems.Clear();
				contentRoot.SetId("rc");

				// Tabs are rebuilt for Profile, Page and Customize and all selection is cleared.
				// Then the tab named selBtnName is selected, or the first tab when the name is
				// empty or not found.
				CreateTabs("Profile,Page,Customize");
				TabRoot.SetSelectionRecursive(false);
				AlfaButton btSelect = null;
				if (!selBtnName.IsEmptyOrNull())
				{
					btSelect = TabRoot.FindButtonByName(selBtnName);
				}
				if (btSelect == null)
				{
					btSelect = TabRoot.MenuItems[0];
				}
				btSelect.Selected = true;
			}

			// Both switch items point at the base view name with a ::GuidedDataView or
			// ::ObjectView suffix and use the Refresh operation.
			if (!gdvLink.IsEmptyOrNull() && !stdvLink.IsEmptyOrNull())
			{
				string commonLink = AlfaObjectDef.CreateViewLink(AlfaViewType.ObjectView, baseViewName);
				CreateViewSwitchMenu(mainView, ButtonOperation.Refresh, commonLink + "::GuidedDataView", commonLink + "::ObjectView");
			}
		}


		/// <summary>
		/// Returns true only for a non-empty workflow reference with a target guided view and a
		/// HumanActor, TaskList or WorkflowStepType template.
		/// </summary>
		private bool IsWFSCombinedObjectView(AlfaReference wfRef, AlfaWorkflowStepTemplate.Types wfsType, string targetGDV)
		{
			if (wfRef.IsEmpty || targetGDV.IsEmptyOrNull()) return false;

			if (wfsType == AlfaWorkflowStepTemplate.Types.HumanActor ||
				wfsType == AlfaWorkflowStepTemplate.Types.TaskList ||
				wfsType == AlfaWorkflowStepTemplate.Types.WorkflowStepType)
			{
				return true;
			}
			return false;
		}
		#endregion

		private void ApplyButtonEnabledState(AlfaButton item)
		{
			SetButtonEnabled(item);
		}

		/// <summary>
		/// Builds property-group view definitions from the object view's profile definition,
		/// filtered by the profile customization and by guest access. The constructor resolves the
		/// instance, the profile definition and the customization once, and
		/// CreatePropertyGroupViewDefs then reads them.
		/// </summary>
		public class LegacyObjectViewSupport
		{
			internal AlfaObjectView objView = null;
			private AlfaModelSource ms;
			private AlfaInstance inst;
			private ObjectProfileDef profileDef;
			private AlfaObjectViewCstm ovCstm;
			private AlfaViewCstm profileCstm;

			/// <summary>
			/// When no customization is found, profileCstm stays null and no controls are excluded
			/// by name.
			/// </summary>
			internal LegacyObjectViewSupport(AlfaObjectView anObjectView)
			{
				objView = anObjectView;
				this.ms = anObjectView.ms;
				inst = ms.GetActualInstance(objView.BaseReference);
				profileDef = objView.ObjectViewDef.GetProfileDef();
				ovCstm = GetObjectViewCustomization();
				if (ovCstm != null)
				{
					profileCstm = ovCstm.GetProfileCstm();
				}
			}

			/// <summary>
			/// Each top-level profile entry that survives customization becomes one view definition
			/// with a group control. A group adds a control per sub-entry, and a single property
			/// adds its own. When a profile exists but nothing came out, for instance because the
			/// base reference is empty or all entries were excluded, one definition with an
			/// access-denied text is returned. Without a profile the list is empty.
			/// </summary>
			internal List<AlfaViewDef> CreatePropertyGroupViewDefs()
			{
				List<AlfaViewDef> viewDefs = new List<AlfaViewDef>();
				int tabIndex = 0;
				if (HasAttributesSection() && !objView.BaseReference.IsEmpty)
				{
					string className = ms.GetClassAndStereotypeName(objView.BaseReference);
					bool bShowEmptyValues = ms.User.UserSettings.ShowEmptyProfileValues;
					for (int i = 0; i < profileDef.Entries.Count; i++)
					{
						ProfileEntryDef entry = profileDef.Entries[i];
						// Top-level entries are set to level 0, and group sub-entries get one
						// level more below.
						entry.Level = 0;
						entry = GetCustomizedEntryDef(entry);
						if (entry == null) continue;
						if (entry is ProfileGroupDef)
						{
							var (viewDef, groupCtrl) = AlfaObjectView.CreateViewDefAndGroupControlForPropGroup(
								Tr.TranslateMM(entry.Caption));
							viewDefs.Add(viewDef);
							// View entry names join the object view name and the entry name; for
							// example, Orders with entry Address gives Orders_profile_Address.
							viewDef.ViewEntry = new AlfaViewEntry(objView.Name + "_profile_" + entry.Name,
								AlfaViewEntry.Types.PropertyGroup);
							foreach (ProfileEntryDef subEntry in ((ProfileGroupDef) entry).Entries)
							{
								subEntry.Level = entry.Level + 1;
								AddControlDefsForValues(subEntry, groupCtrl, className, ref tabIndex, bShowEmptyValues);
							}
						}
						else
						{
							var (viewDef, groupCtrl) =
								AlfaObjectView.CreateViewDefAndGroupControlForPropGroup(Tr.TranslateMM(entry.Caption));
							viewDef.ViewEntry = new AlfaViewEntry(objView.Name + "_profile_" + entry.Name,
								AlfaViewEntry.Types.PropertyGroup);
							viewDefs.Add(viewDef);
							AddControlDefsForValues(entry, groupCtrl, className, ref tabIndex, bShowEmptyValues);
						}
					}
				}
				if (viewDefs.Count == 0 && HasAttributesSection())
				{
					AlfaViewDef viewDef = new AlfaViewDef();
					viewDefs.Add(viewDef);
					viewDef.Name = "property_group_view_def";
					CreateNoAccessControl(viewDef.Controls, ref tabIndex);
				}
				return viewDefs;
			}

			/// <summary>
			/// Adds a control only for entries without SQL that name a property. The property is
			/// looked up on the instance's class by PropName, then by ShowProps; an entry matching
			/// neither adds nothing.
			/// </summary>
			private void AddControlDefsForValues(ProfileEntryDef anEntry, AlfaControlDef groupCtrl,
				string fullClassName, ref int aTabIndex, bool showEmptyValues)
			{
				ProfilePropertyDef propEntry = (ProfilePropertyDef) anEntry;
				if (String.IsNullOrEmpty(propEntry.Sql) && !String.IsNullOrEmpty(propEntry.PropName))
				{
					AlfaClass aClass = inst.Class;
					AlfaProperty aProperty = aClass.GetProperty(propEntry.PropName);
					if (aProperty == null)
					{
						aProperty = aClass.GetProperty(propEntry.ShowProps);
					}

					if (aProperty != null)
					{
						objView.CreatePropControlDef(groupCtrl, aClass, aProperty, objView.BaseReference, fullClassName,
							showEmptyValues);
					}
				}
			}

			/// <summary>
			/// Asks the local view scheme first, using the object view name; if that yields
			/// nothing, the object view resolves the customization by its view definition name.
			/// </summary>
			private AlfaObjectViewCstm GetObjectViewCustomization()
			{
				AlfaObjectViewCstm retObj = null;

				string bvName = "";
				if (objView != null)
				{
					bvName = objView.Name;
				}
				else if (objView.View != null && objView.View.ViewDef != null)
				{
					bvName = objView.View.ViewDef.Name;
					if (bvName.StartsWith("ObjectView:")) bvName = bvName.Replace("ObjectView:", "");
				}

				if (objView.View.LocalViewScheme != null)
					retObj = objView.View.LocalViewScheme.GetObjectViewCustomization(bvName, true);

				if (retObj == null)
					retObj = objView.GetObjectViewCustomization(objView.View.ViewDef.Name);

				return retObj;
			}

			/// <summary>
			/// Returns null to drop an entry: a group named in the excluded controls, or a property
			/// that is excluded by name or hidden from guests (ShowInPreview false under
			/// GuestRead). Groups come back as a copy with such sub-entries removed; properties
			/// come back unchanged.
			/// </summary>
			private ProfileEntryDef GetCustomizedEntryDef(ProfileEntryDef anEntry)
			{
				if (anEntry is ProfileGroupDef)
				{
					ProfileGroupDef pGrDef = (ProfileGroupDef) anEntry;
					if (profileCstm != null && profileCstm.ExcludedControls.Contains(pGrDef.Name)) return null;
					ProfileGroupDef retObj = new ProfileGroupDef(pGrDef);

					// Walking backwards keeps the indexes of unvisited entries valid while
					// RemoveAt shifts later ones down.
					for (int i = retObj.Entries.Count - 1; i >= 0; i--)
					{
						ProfilePropertyDef proDef = (ProfilePropertyDef) retObj.Entries[i];
						if (objView.Rights == AccessRights.GuestRead && proDef.ShowInPreview == false)
						{
							retObj.Entries.RemoveAt(i);
							continue;
						}
						else if (profileCstm != null && profileCstm.ExcludedControls.Contains(proDef.Name))
						{
							retObj.Entries.RemoveAt(i);
							continue;
						}
					}

					return retObj;
				}
				else
				{
					ProfilePropertyDef pDef = (ProfilePropertyDef) anEntry;
					if (objView.Rights == AccessRights.GuestRead && pDef.ShowInPreview == false) return null;
					if (profileCstm != null && profileCstm.ExcludedControls.Contains(pDef.Name)) return null;
					return pDef;
				}
			}

			/// <summary>
			/// Attributes exist whenever the object view definition supplied a profile definition.
			/// </summary>
			private bool HasAttributesSection()
			{
				return (profileDef != null);
			}

			private void CreateNoAccessControl(AlfaControlDefArray aContainer, ref int aTabIndex)
			{
				AlfaControlDef ctrlNoAccessText = new AlfaControlDef();
				ctrlNoAccessText.Name = "NoDataAccess";
				ctrlNoAccessText.Type = ControlTypeNames.StaticText;
				ctrlNoAccessText.AutoSize = true;
				ctrlNoAccessText.Caption = Tr.Translate("Access to the data is denied");
				// The post-increment hands out the current tab index and advances the caller's
				// counter through ref.
				ctrlNoAccessText.TabIndex = aTabIndex++;
				aContainer.Add(ctrlNoAccessText);
			}
		}
	}
}
