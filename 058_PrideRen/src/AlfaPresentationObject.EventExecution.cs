/*
 * Prepares and runs the user actions of a presentation object. It resolves ADIF export and import
 * buttons, and it fills in navigation, edit, wizard and object-selector targets on an
 * AlfaActionInfo. It then executes the chosen ButtonOperation and triggers data-quality and
 * indicator rescans. The preprocess methods only fill fields of the action info, such as View,
 * ViewMode, Operation, Message, NextOperation and SelectorInfo, or the button's Tag. ExecuteEvent
 * then switches on the operation and acts on the selection, the base reference or the clipboard.
 * The methods share the object's model source ms, baseReference, the button tree, tmpFiles, the
 * lazily created evaluation manager and the context instance.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataQualityRules;
using AlfaCore.DataWorkbench;
using PrideRen.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Web;

namespace PrideRen
{
	public partial class AlfaPresentationObject : IPresentationObject, IDisposable
	{
		#region PREPROCESS ADIF EVENT
		/// <summary>
		/// A start event only gets a confirmation added. For any other event the button is
		/// resolved, and data-capture buttons get an ADIF_Button prepared in their Tag. All other
		/// buttons have their ADIF export or file-less import run here directly.
		/// </summary>
		public virtual void PreprocessADIF_OperationEvent(AlfaActionInfo anInfo)
		{
			// Defaults to true, so an action info whose Tag is not a PresentationEvent is handled
			// as a start event.
			bool bStart = true;
			PresentationEvent ev = null;
			if (anInfo.Tag is PresentationEvent)
			{
				ev = (PresentationEvent)anInfo.Tag;
				bStart = ev.Type == PresentationEventType.Start;
			}
			// ev is non-null inside this branch, because bStart can only turn false after Tag was
			// found to be a PresentationEvent.
			if (!bStart)
			{
				AlfaButton btn = null;
				if (ev.ActionInfo != null && ev.ActionInfo.Button != null)
				{
					btn = ev.ActionInfo.Button;
				}
				// When the action info carries no button, the button is looked up by ButtonId in
				// the tree below rootButton.
				if (btn == null)
				{
					btn = rootButton.FindButtonById(ev.ButtonId);
				}
				// An AlfaDataCaptureInfo in Tag1 marks a data-capture button. Such buttons only
				// get btn.Tag prepared here and are not run.
				AlfaDataCaptureInfo dataCaptureInfo = btn.Tag1 as AlfaDataCaptureInfo;
				if (dataCaptureInfo != null)
				{
					// Export is matched by a literal button name, and import is matched by the
					// name of the ADIF_StandardImport event type.
					if (btn.Name == "ADIF_StandardExport")
					{
						ADIF_Arguments inputData = new();
						FillADIFParameters(inputData);

						// The object's own BaseReference is the query subject unless it is empty,
						// in which case the event's reference is used.
						AlfaReference ar = BaseReference.IsEmpty ? ev.ActionInfo.Reference : BaseReference;
						GeneralQueryExecutor queryExectutor = new(ms);

						// The template query runs with the ADIF user arguments. Only the first
						// returned row is used as the template.
						var templateDataSet = queryExectutor.ExecuteQuery(dataCaptureInfo.TemplateQuery, "", ar, ContextReference, inputData.UserArgs);
						// With no template, NextOperation is set to Nothing so the button's
						// follow-up operation does not run, and the user gets a translated
						// message.
						if (templateDataSet.Count == 0)
						{
							if (ev.ActionInfo != null)
							{
								ev.ActionInfo.NextOperation = ButtonOperation.Nothing;
								ev.ActionInfo.Message = Tr.Translate("Data Capture Template has not been found");
							}
							return;
						}

						string templateFile = string.Empty;
						// The generated file path comes back through the ref parameter, and
						// success or failure comes back in the ErrorState.
						ErrorState err = DataCaptureManager.GenerateTemplateFile(templateDataSet[0].Reference, ref templateFile);
						if (err.IsError)
						{
							if (ev.ActionInfo != null)
							{
								ev.ActionInfo.NextOperation = ButtonOperation.Nothing;
								ev.ActionInfo.Message = err.Message;
							}
						}
						else
						{
							// A blank path without an error also cancels the operation; the
							// message then is whatever the non-error state holds.
							if (!string.IsNullOrWhiteSpace(templateFile))
							{
								ADIF_Button db = new()
								{
									Type = "Export",
									File = templateFile
								};
								// Storing the descriptor in btn.Tag is how this branch hands over
								// the export type and template file on the button.
								btn.Tag = db;
							}
							else if (ev.ActionInfo != null)
							{
								ev.ActionInfo.NextOperation = ButtonOperation.Nothing;
								ev.ActionInfo.Message = err.Message;
							}
						}
					}
					else if (btn.Name == PresentationEventType.ADIF_StandardImport.ToString())
					{
						ADIF_Arguments inputData = new();
						FillADIFParameters(inputData);

						// Import buttons get an ADIF_Button of type Import with no file attached.
						ADIF_Button db = new()
						{
							Type = "Import"
						};
						btn.Tag = db;
					}
				}
				else
				{
					// PreprocessADIFButton is expected to leave an ADIF_Button in btn.Tag. If the
					// Tag holds anything else afterwards, nothing is executed.
					PreprocessADIFButton(btn);

					if (btn.Tag is ADIF_Button)
					{
						ADIF_Button db = (ADIF_Button)btn.Tag;

						ADIF_Arguments inputData = new();
						FillADIFParameters(inputData);

						ADIF_SchemeManager manager = new(ms);
						// Exports receive the object's tmpFiles collection. Imports run here only
						// when FileRequired is false; file-based imports are left alone.
						if (db.Type.Equals("Export"))
							manager.RunExport(db, inputData, tmpFiles);
						else if (db.Type.Equals("Import") && !db.FileRequired)
						{
							// A non-empty result text turns the event into a Message_Show event
							// that carries that text.
							string m = manager.RunImportWithoutFile(db, inputData);
							if (!string.IsNullOrEmpty(m))
							{
								ev.Message = m;
								ev.Type = PresentationEventType.Message_Show;
								ev.EventMessage = new EventMessage(ev.Message);
							}
						}
					}
				}
			}
			else
			{
				AddConfirmationIfNeeded(anInfo);
			}
		}
		#endregion

		#region PREPROCESS NAVIGATION EVENT
		/// <summary>
		/// Resolves anInfo.View in priority order: an explicit view, the item definition's
		/// navigator view, a default navigation button, and then the class navigation view. Each
		/// normal exit calls AddConfirmationIfNeeded, except the cancelled web-link path.
		/// </summary>
		public virtual void PreprocessNavigationEvent(AlfaActionInfo anInfo)
		{
			// A false result from the OnBeforeNavigate script aborts navigation through
			// ThrowNewException.
			if (!ExecuteActionEvent("OnBeforeNavigate", anInfo))
				ThrowNewException();

			if (anInfo.Operation == ButtonOperation.OpenWebLink)
			{
				PreprocessWebLinkNavigationEvent(anInfo);
				// The web-link step signals failure by setting the operation to None. In that case
				// the event is dropped without asking for confirmation.
				if (anInfo.Operation == ButtonOperation.None)
				{
					return;
				}
			}

			// Native navigation operations with a view already set need no instance lookup.
			if (_nativeNavigationOperations.Contains(anInfo.Operation) && !String.IsNullOrEmpty(anInfo.View))
			{
				AddConfirmationIfNeeded(anInfo);
				return;
			}

			// Empty references and pseudo-class references have no instance to read, so they go
			// straight to confirmation.
			if (anInfo.Reference.IsEmpty) { AddConfirmationIfNeeded(anInfo); return; }
			if (anInfo.Reference.ClassId == PseudoClassId) { AddConfirmationIfNeeded(anInfo); return; }

			// The instance is stored on the action info so that the default-button and class-view
			// lookups below can use its class.
			anInfo.Instance = ReadActualInstance(anInfo.Reference);
			if (anInfo.Instance == null)
			{
				throw new PrideRenException(Tr.Translate("The object cannot be found."));
			}

			AlfaPresentationItemDef itemDef = GetItemDef(anInfo.Reference);
			// The item definition fills View only when it is still empty. An item that may be
			// shown but not navigated is opened read-only.
			if (anInfo.View == "" && (itemDef is not null))
			{
				anInfo.View = itemDef.NavigatorView;
				if (!itemDef.CanNavigate && itemDef.CanShow)
				{
					anInfo.ViewMode = AppViewMode.ReadOnly;
				}
			}
			if (anInfo.View == "")
			{
				// A default navigation button supplies both the operation and the view, but only
				// when its View is non-empty.
				AlfaButton btn = CreateDefaultNavigationButton(ms, anInfo.Instance);
				if (btn is not null && btn.View != "")
				{
					anInfo.SetOperation(btn.Operation);
					anInfo.View = btn.View;
					AddConfirmationIfNeeded(anInfo);
					return;
				}
			}
			if (anInfo.View == "")
			{
				string className = anInfo.Instance.ClassAndStereotypeName;
				(AlfaViewType viewType, string viewName) = ms.Solution.GetClassNavigationView(className);
				if (viewName != "")
				{
					// The class's navigation view type and name are combined into a view link
					// string.
					anInfo.View = AlfaObjectDef.CreateViewLink(viewType, viewName);

					AddConfirmationIfNeeded(anInfo);
					return;
				}
			}
			// Reached when no source gave a view, so confirmation is added with View possibly
			// still empty.
			AddConfirmationIfNeeded(anInfo);
		}

		/// <summary>
		/// Re-finds the clicked button by name to get the WebLinkDef from its Tag. It then maps the
		/// first selected object through WebLinksRefMapping, keyed by object and then by button
		/// name, to the subject object. Any missing link, selection or mapping entry sets the
		/// operation to None.
		/// </summary>
		private void PreprocessWebLinkNavigationEvent(AlfaActionInfo anInfo)
		{
			AlfaButton btn = anInfo.Button;
			string buttonName = btn.Name;
			btn = FindButtonByName(buttonName);
			// The property pattern checks for null and extracts the WebLinkDef in one test.
			if (btn is not { Tag: WebLinkDef linkDef })
			{
				anInfo.SetOperation(ButtonOperation.None);
				return;
			}
			AlfaRefArray selection = GetSelection();
			if (selection.Count == 0)
			{
				anInfo.SetOperation(ButtonOperation.None);
				return;
			}
			// Only the first selected object is used. With three rows selected, the link is built
			// for the first one.
			AlfaReference onObject = selection[0];
			if (!WebLinksRefMapping.TryGetValue(onObject, out var onObjectLinkMap))
			{
				anInfo.SetOperation(ButtonOperation.None);
				return;
			}
			if (!onObjectLinkMap.TryGetValue(buttonName, out var subjectObject))
			{
				anInfo.SetOperation(ButtonOperation.None);
				return;
			}
			// The URI is written into View, with null turned into an empty string. The link target
			// defaults to "_blank" when none is defined.
			anInfo.View = linkDef.ToUri(ModelSource.Context, subjectObject) ?? string.Empty;
			anInfo.Parameters = linkDef.Target.HasContent() ? linkDef.Target : "_blank";
		}
		#endregion


		#region CREATE SELECTOR INFO PROTECTED METHODS
		/// <summary>
		/// Fills View for an edit only when it is empty and the reference is set. The priority
		/// order is class button settings for this owner, then the item definition's EditView, then
		/// the class editor. For classes with a runtime default editor, a generated ViewDef is used
		/// instead.
		/// </summary>
		void GetEditInfo(AlfaActionInfo anInfo)
		{
			if (anInfo.View != "")
				return;

			if (anInfo.Reference.IsEmpty)
				return;

			string className = anInfo.ClassName;
			// The owner type and name select the class button settings that apply to the current
			// object view, view or report.
			var (ownerType, ownerName) = GetOwnerForButton();
			ClassButtonSettings cbs = ms.Solution.GetClassPOButtonSettings(className, anInfo.Button, Name, ownerType, ownerName, false);
			if (cbs is not null && cbs.View.IsDefined())
			{
				anInfo.View = cbs.View;
				return;
			}

			AlfaPresentationItemDef ipd = GetItemDef(anInfo.Reference);
			if (ipd != null)
			{
				anInfo.View = ipd.EditView;
			}

			if (anInfo.View != "")
			{
				return;
			}
			else if (anInfo.Instance != null)
			{
				className = anInfo.Instance.ClassAndStereotypeName;
			}

			if (className == "")
			{
				return;
			}

			// Runtime editors are produced as a ViewDef by the class handler, which needs the
			// instance. Without a handler, neither View nor ViewDef is set.
			if (anInfo.Instance != null && ms.Solution.GetClassDefaultEditorType(className) == DefaultEditorType.Runtime)
			{
				ClassOperation op = anInfo.ClassOperation;
				var classHandler = ms.Solution.CreateClassHandler(anInfo.Instance.Class);
				if (classHandler != null)
					anInfo.ViewDef = classHandler.GenerateRuntimeEditor(op, anInfo.Instance);
			}
			else
			{
				AlfaViewDef avd = ms.Solution.GetClassEditor(className);
				if (avd != null)
				{
					anInfo.View = avd.Name;
				}
			}
		}

		/// <summary>
		/// Sets View to "Wizard:" plus a wizard name, only when View is empty. The item
		/// definition's wizard is taken first. The class wizard is used only if the view manager
		/// has a definition for it.
		/// </summary>
		void GetWizardInfo(AlfaActionInfo anInfo)
		{
			if (anInfo.View != "")
			{
				return;
			}

			AlfaPresentationItemDef ipd = GetItemDef(anInfo.Reference);
			if (ipd != null && !ipd.WizardView.IsEmptyOrNull())
			{
				anInfo.View = "Wizard:" + ipd.WizardView;
				return;
			}

			string className = anInfo.ClassName;
			if (anInfo.Instance != null)
			{
				className = anInfo.Instance.ClassAndStereotypeName;
			}
			string wzd = ms.Solution.GetClassWizard(className);
			if (ms.ViewManager.GetWizardDef(wzd) != null)
			{
				anInfo.View = "Wizard:" + wzd;
			}

		}

		/// <summary>
		/// Returns the button's View unchanged when it is set. Otherwise it returns "Wizard:" plus
		/// the class wizard, or "" when the class or the wizard definition is not found.
		/// </summary>
		string GetButtonWizard(AlfaButton aBtn)
		{
			if (aBtn.View != "")
			{
				return aBtn.View;
			}

			string stereotypename = "";
			if (aBtn.ClassName == "")
			{
				AlfaInstance ins = ReadInstance(baseReference);
				if (ins != null)
				{
					// The class name read from the base instance is written back into the button,
					// so it persists for later calls.
					aBtn.ClassName = ins.ClassAndStereotypeName;
				}
			}
			// The stereotype is split off into stereotypename, and only the bare class name is
			// checked for existence. The wizard lookup below uses the full name, including the
			// stereotype.
			string clsName = AlfaClass.ParseClassName(aBtn.ClassName, ref stereotypename);
			if (ms.FindClassByName(clsName) == null)
			{
				return "";
			}

			new AlfaStrArray();
			string wzd = ms.Solution.GetClassWizard(aBtn.ClassName);
			if (ms.ViewManager.GetWizardDef(wzd) != null)
			{
				return "Wizard:" + wzd;
			}
			return "";
		}

		/// <summary>
		/// Obtain owner type and owner name
		/// </summary>
		private (string ownerType, string ownerName) GetOwnerForButton()
		{
			// The tests run in order: object-view content area, then a non-report graphic view,
			// then a report view. The first test reads View and the others read view. ("", "") is
			// returned when nothing matches.
			if (View != null)
			{
				if (ObjectViewMode == ObjectViewMode.ObjectView && View.ObjectView is not null && View.ObjectView.ObjectViewDef is not null)
				{ // View of ObjectView
					// access through object view
					string ownerType = "ContentArea";
					string ownerName = View.ObjectView.ObjectViewDef.Name; // viewdef name of ObjectView
					return (ownerType, ownerName);
				}
				else if (view?.ViewDef is not null && view.ViewDef.Type == AlfaViewDef.Types.GraphicView && !view.IsReportView)
				{ // View directly
					string ownerType = "View";
					string ownerName = view.ViewDef.Name; // viewdef name of View
					return (ownerType, ownerName);
				}
				else if (view?.ViewDef is not null && view.IsReportView)
				{
					// Access through Report
					string ownerType = "Report";
					// The report is taken from the OwnerTag of the view definition.
					AlfaReport r = view.ViewDef.OwnerTag as AlfaReport;
					string ownerName = r.Name; // report name
					return (ownerType, ownerName);
				}
			}
			return ("", "");
		}

		#region Create object selector def (such object selector who is displayed in an own container, whose name set through properties)
		/// <summary>
		/// Picks a selector name in this order: the button's ObjectSelector, then the control's,
		/// then the selected class's registered selector. A local customization from the view
		/// scheme or the editor settings overrides it. Otherwise class button settings may override
		/// it, followed by alias resolution. The result is passed to FillSelectorInfo.
		/// bInplaceSelector chooses the in-place customization instead of the regular one.
		/// </summary>
		public void CreateObjectSelectorDef(AlfaActionInfo anInfo, bool bInplaceSelector)
		{
			AlfaButton aBtn = anInfo.Button;
			// With no selectable classes yet, each button stereotype is prefixed with the class
			// name. For example, class "Doc" with stereotypes "A" and "B" gives "Doc:A" and
			// "Doc:B".
			if ((anInfo.SelectorInfo.SelectableClasses.Count == 0) && (aBtn != null) && (aBtn.Stereotypes.Count > 0))
			{
				AlfaStrArray saSelectableClasses = new AlfaStrArray(aBtn.Stereotypes);
				saSelectableClasses.AddPrefix(aBtn.ClassName + ":");
				anInfo.SelectorInfo.SelectableClasses.Set(saSelectableClasses);
			}

			string selectorClassName = "";
			string selectorName = "";

			if (anInfo.Button != null && anInfo.Button.ObjectSelector != "")
			{
				selectorClassName = anInfo.Button.ObjectSelector;
			}
			else if (control != null && control.ControlDef.ObjectSelector != "")
			{ // if the operation is called through Control then button does not contain any object selector information
			  // but the control does. Use selector specified by the control
				selectorClassName = control.ControlDef.ObjectSelector;
			}

			string selectedClassName = "";
			if (anInfo.Button != null && !String.IsNullOrWhiteSpace(anInfo.Button.SelectedClass))
			{
				selectedClassName = anInfo.Button.SelectedClass;
			}
			else if (control != null && !string.IsNullOrWhiteSpace(control.ControlDef.SelectedClass))
			{
				// if the operation is called through Control then button does not contain any object selector information
				// but the control does. Use selector specified by the control
				selectedClassName = control.ControlDef.SelectedClass;
			}

			// A selector registered for the selected class replaces any ObjectSelector found
			// above.
			if (!string.IsNullOrWhiteSpace(selectedClassName))
			{
				selectorName = ms.Solution.GetClassSelector(selectedClassName);
				if (!string.IsNullOrWhiteSpace(selectorName))
				{
					selectorClassName = selectorName;
				}
			}

			// With no selector name found, the selector info is left untouched.
			if (selectorClassName == "") return;

			// At this point selectorClassName is the alias of the selector class, however check if there is a local settings specified,
			// which overrides selector definition settings for the actual viewscheme
			string localSelector = "";

			// View-scheme customizations are looked up by the action name in the selector usages
			// of either a view or a presentation-object customization.
			if (localViewScheme != null)
			{
				AlfaViewSchemeItem csi = GetLocalViewSchemeCustomization();
				AlfaSelectorUsageCstm su = null;
				if (csi is AlfaViewCstm csc)
				{
					su = csc.Selectors.FindByName(anInfo.Name);
				}
				else if (csi is AlfaPresObjectCstm csp)
				{
					su = csp.Selectors.FindByName(anInfo.Name);
				}
				if (su != null)
				{
					if (!bInplaceSelector && !String.IsNullOrEmpty(su.CustomSelector))
					{
						localSelector = su.CustomSelector;
					}
					if (bInplaceSelector && !String.IsNullOrEmpty(su.CustomInplaceSelector))
					{
						localSelector = su.CustomInplaceSelector;
					}
				}
			}
			else
			{
				// Without a view scheme, editor views use the control entry named after the action
				// in the class editor settings.
				AlfaView av = this as AlfaView;
				if (av is not null && av.IsEditor && !AlfaReference.IsNullOrEmpty(av.BaseReference))
				{
					string className = ms.GetClassAndStereotypeName(av.baseReference);
					ClassViewSettings cvsc = ms.Solution.GetClassEditorSettings(className, av.Name);
					if (cvsc is not null)
					{
						ClassViewControlSettings cvcs = cvsc.Controls.Find(c => c.Name == anInfo.Name);
						if (cvcs is not null && !String.IsNullOrEmpty(cvcs.Selector))
						{
							localSelector = cvcs.Selector;
						}
					}
				}
			}

			// When no local selector exists, class button settings may replace the name, which is
			// then resolved through the view manager's "Selector" alias.
			if (localSelector.IsEmptyOrNull())
			{
				string className = GetClassName(anInfo.Button);
				var (ownerType, ownerName) = GetOwnerForButton();
				ClassButtonSettings cbs = ms.Solution.GetClassPOButtonSettings(className, anInfo.Button, Name, ownerType, ownerName, false);
				if (cbs is not null && cbs.Selector.IsDefined())
				{
					selectorClassName = cbs.Selector;
				}

				if (string.IsNullOrEmpty(localSelector))
				{
					selectorClassName = ms.ViewManager.GetObjectAlias("Selector", selectorClassName);
				}
				else
				{
					selectorClassName = localSelector;
				}
			}
			else
			{
				// A local selector is used as given, without alias resolution.
				selectorClassName = localSelector;
			}

			// The action's class name becomes the only last-chance class name; an empty name gives
			// an empty list. The overridden class names passed here are always empty.
			ICollection<string> classNames = string.IsNullOrEmpty(anInfo.ClassName) ? Array.Empty<string>() : [anInfo.ClassName];

			FillSelectorInfo(anInfo.SelectorInfo, selectorClassName, Array.Empty<string>(), classNames);
		}

		protected void FillSelectorInfoFromDynamicSelectorDef(AlfaSelectorInfo aSelectorInfo, AlfaDataSetCellInfo cellInfo, string aClassName)
		{
			// The helper is resolved from the service provider on every call. GetRequiredService
			// throws if the helper is not registered.
			ms.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().FillSelectorInfoFromDynamicSelectorDef(aSelectorInfo, cellInfo.DynamicSelectorDef, aClassName);
		}

		public void FillSelectorInfo(AlfaSelectorInfo aSelectorInfo, string aSelectorName, ICollection<string> overriddenClassNames, ICollection<string> lastChanceClassNames)
		{
			// This delegates to the same service helper, so the behaviour is shared with the
			// dynamic-selector variant above.
			ms.ServiceProvider.GetRequiredService<ValueFieldFactoryHelper>().FillSelectorInfo(aSelectorInfo, aSelectorName, overriddenClassNames, lastChanceClassNames);
		}

		#endregion
		#endregion

		#region HANDLE APPLICATION EXCEPTIONS
		/// <summary>
		/// The base implementation handles no exception and returns false. Overrides can return
		/// true to report an exception as handled.
		/// </summary>
		public virtual bool HandleException(Exception ex)
		{
			return false;
		}
		#endregion

		#region DATA QUALITY RULES
		/// <summary>
		/// Notifies the subject if the underlying base object has to be re-scanned by the Data quality rule manager.
		/// </summary>
		/// <param name="aSel">If not null specifies that in fact this objects' selected objects in his selectors changed
		/// and not his own objects.</param>
		public void RescanIndicatorsFlexBaseObject(AlfaRefArray aSel)
		{
			// newSel collects the incoming references plus this object's base reference and is
			// passed to the ancestor. The ancestor therefore skips its own base reference if a
			// descendant already listed it. For example, a child with base X sends {X}, and its
			// ancestor with base Y adds and fires Y.
			if (aSel == null) { aSel = new AlfaRefArray(); }
			AlfaRefArray newSel = new AlfaRefArray();
			newSel.Adjoin(aSel);

			// firesTab maps a reference to a tuple of scan names and a flag. Here only this
			// object's base reference is added, with the internal base-object scan.
			Hashtable firesTab = new Hashtable();
			if (!AlfaReference.IsNullOrEmpty(baseReference) && !aSel.Contains(baseReference))
			{
				Tuple<AlfaStrArray, bool> oldFire = (Tuple<AlfaStrArray, bool>)firesTab[BaseReference];
				AlfaStrArray fireNames = null;
				if (oldFire != null) { fireNames = oldFire.Item1; }
				if (fireNames == null) { fireNames = new AlfaStrArray(); }
				fireNames.Add(DataQualityRulesManager.InternalBaseObjectScan);
				firesTab[BaseReference] = new Tuple<AlfaStrArray, bool>(fireNames, true);
				newSel.Add(baseReference);
			}

			// Fire also for the parent
			if (Parent != null)
			{
				// The ancestor is found two activator steps up: Parent's activator as a wizard,
				// then that wizard's activator as a dataset. Recursion happens only when that
				// dataset has a base reference, and it runs before this object's own event is
				// generated.
				AlfaWizard thisParent = Parent.Activator as AlfaWizard;
				if (thisParent != null && thisParent != null)
				{
					AlfaPresentationDataSet parentParent = thisParent.Activator as AlfaPresentationDataSet;
					if (parentParent is not null && parentParent != null && !AlfaReference.IsNullOrEmpty(parentParent.BaseReference))
					{
						parentParent.RescanIndicatorsFlexBaseObject(newSel);
					}
				}
			}
			if (firesTab.Count > 0)
			{
				// The evaluation manager is created on first use and kept in evMngr for later
				// calls.
				if (evMngr == null)
				{
					evMngr = new EvaluationManager(ms.Context);
				}
				evMngr.GenerateRescanIndicatorsFlexEvent(firesTab);
			}
		}

		/// <summary>
		/// Notifies the subject if the underlying base object has to be re-scanned by the Data quality rule manager.
		/// </summary>
		/// <param name="aSel">If not null specifies that in fact this objects' selected objects in his selectors changed
		/// and not his own objects.</param>
		public void RescanDataQualityRulesBaseObject(AlfaRefArray aSel)
		{
			// This mirrors the indicator rescan above, but the collected entries go to the model
			// source's data quality manager.
			if (aSel == null) { aSel = new AlfaRefArray(); }
			AlfaRefArray newSel = new AlfaRefArray();
			newSel.Adjoin(aSel);

			Hashtable firesTab = new Hashtable();
			if (!AlfaReference.IsNullOrEmpty(baseReference) && !aSel.Contains(baseReference))
			{
				Tuple<AlfaStrArray, bool> oldFire = (Tuple<AlfaStrArray, bool>)firesTab[BaseReference];
				AlfaStrArray fireNames = null;
				if (oldFire != null) { fireNames = oldFire.Item1; }
				if (fireNames == null) { fireNames = new AlfaStrArray(); }
				fireNames.Add(DataQualityRulesManager.InternalBaseObjectScan);
				firesTab[BaseReference] = new Tuple<AlfaStrArray, bool>(fireNames, true);
				newSel.Add(baseReference);
			}

			// Fire also for the parent
			if (Parent != null)
			{
				AlfaWizard thisParent = Parent.Activator as AlfaWizard;
				if (thisParent != null && thisParent != null)
				{
					AlfaPresentationDataSet parentParent = thisParent.Activator as AlfaPresentationDataSet;
					if (parentParent is not null && parentParent != null && !AlfaReference.IsNullOrEmpty(parentParent.BaseReference))
					{
						parentParent.RescanDataQualityRulesBaseObject(newSel);
					}
				}
			}
			if (firesTab.Count > 0)
				ModelSource.DataQualityManager.GenerateRescanDataQualityRulesEvent(firesTab);
		}
		#endregion

		#region ExecuteEvent
		/// <summary>
		/// Dispatches on the action's operation; operations without a case do nothing here. The
		/// SaveSettings step at the end is skipped by the early returns: AddObject, InsertObject or
		/// CreateAsCopy without results, SELECT_ALL, UNSELECT_ALL and explorer navigation.
		/// </summary>
		public virtual void ExecuteEvent(PresentationEvent e)
		{
			AlfaActionInfo actionInfo = e.ActionInfo;

			ButtonOperation op = actionInfo.Operation;
			switch (op)
			{
				case ButtonOperation.Delete:
					AlfaRefArray delSel = new AlfaRefArray();
					// ApplyTo "BaseInstance" deletes the base object itself instead of the current
					// selection.
					if (actionInfo.Button is not null && actionInfo.Button.ApplyTo == "BaseInstance")
					{
						delSel.Add(baseReference);
					}
					else
						delSel = GetSelection();
					if (delSel.Count > 0)
					{
						DeleteInstances(delSel, actionInfo);
						e.NeedRescan = true;

						// The deleted set is passed to the rescans, so the base object is only
						// rescanned when it was not one of the deleted objects.
						GenericAttributeClassConfigurationManager.RescanConfigForDeletedAttributes(ms, BaseReference, delSel);
						RescanDataQualityRulesBaseObject(delSel);
						RescanIndicatorsFlexBaseObject(delSel);

						if (actionInfo.RescanIndicators)
						{
							EvaluationManager.GenerateRescanIndicatorsFlexForObjects(ms.Context, actionInfo.RescanIndicatorsForObjects);
						}
					}
					break;

				case ButtonOperation.DeleteObject:
					// The button's OperationInfo is parsed as a reference. If parsing fails,
					// delRef stays null and nothing is deleted.
					string delSelInfo = e.ActionInfo.Button.OperationInfo;
					AlfaReference delRef = null;
					try
					{
						delRef = new AlfaReference(delSelInfo);
					}
					catch (Exception)
					{
						// handled below - no need to add an additional action to handle the exception of AlfaReference. object
					}

					AlfaRefArray delInfSel = new AlfaRefArray();
					if (!AlfaReference.IsNullOrEmpty(delRef))
					{
						delInfSel.Add(delRef);
					}
					if (delInfSel.Count > 0)
					{
						DeleteInstances(delInfSel, actionInfo);
						e.NeedRescan = true;
					}
					break;

				case ButtonOperation.AddObjectAssociations:
					string assocInfo = e.ActionInfo.Button.OperationInfo;

					AlfaReference assocRef = null;

					// OperationInfo is split on ':' into an association type and a reference
					// string; for "T:R" the type is "T" and R is parsed. Any exception from
					// indexing or parsing is swallowed and leaves assocRef null.
					AlfaStrArray si = new AlfaStrArray(assocInfo, ":");
					try
					{
						assocRef = new AlfaReference(si[1]);
					}
					catch (Exception)
					{
						// handled below - no need to add an additional action to handle the exception
					}

					if (AlfaReference.IsNullOrEmpty(assocRef))
					{
						break;
					}

					// The association instance is created only when assocRef could be parsed.
					AlfaInstance newIns = ModelSource.CreateInstance(ModelSource.FindClassByName("ObjectAssociations"));

					// From here on, the action info points at the new association instance instead
					// of the original reference.
					actionInfo.Reference = newIns.Reference;

					ModelSource.PutValue(newIns, "Type", si[0]);
					ModelSource.PutValue(newIns, "Object", assocRef);
					ModelSource.PutValue(newIns, "User", ModelSource.User.Reference);

					AlfaRefArray assocSel = new AlfaRefArray();
					if (newIns is not null)
					{
						assocSel.Add(newIns.Reference);
					}
					if (assocSel.Count > 0)
					{
						AddInstances(assocSel, actionInfo);
						e.NeedRescan = true;
					}

					// Editing after creation follows the button's EditAfterCreate, and is false
					// when there is no button.
					actionInfo.AfterEdit = false;
					if (actionInfo.Button is not null)
						actionInfo.AfterEdit = actionInfo.Button.EditAfterCreate;
					break;

				case ButtonOperation.Detach:
					AlfaRefArray detachSel = new AlfaRefArray();
					if (actionInfo.Button != null && actionInfo.Button.ApplyTo == "BaseInstance")
					{
						detachSel.Add(baseReference);
					}
					else
						detachSel = GetSelection();
					if (detachSel.Count > 0)
					{
						DetachInstances(detachSel, actionInfo);
						e.NeedRescan = true;
						RescanDataQualityRulesBaseObject(detachSel);
						RescanIndicatorsFlexBaseObject(detachSel);
						if (actionInfo.RescanIndicators)
						{
							EvaluationManager.GenerateRescanIndicatorsFlexForObjects(ms.Context, actionInfo.RescanIndicatorsForObjects);
						}
					}
					break;

				case ButtonOperation.AddObject:
				case ButtonOperation.InsertObject:
					// A missing AlfaRefArray in Tag means the wizard returned nothing. The early
					// return also skips SaveSettings.
					if ((actionInfo.Tag == null) || !(actionInfo.Tag is AlfaRefArray))
					{
						// There were no results from the wizard. 
						// Just return with success so that specific view(such as navigation view) do not navigate the subject.
						return;
					}
					AlfaRefArray ra = (AlfaRefArray)actionInfo.Tag;

					if (ra.Count > 0)
					{
						AddInstances(ra, actionInfo);
						e.NeedRescan = true;
					}

					// Editing after creation is kept only for exactly one new object. Adding three
					// objects sets AfterEdit to false.
					if (ra.Count != 1)
						actionInfo.AfterEdit = false;
					break;

				case ButtonOperation.CreateAsCopy:
					if ((actionInfo.Tag == null) || !(actionInfo.Tag is AlfaRefArray))
					{
						// There were no results from the wizard. Just return with success, the user has quit the wizard.
						return;
					}
					AlfaRefArray dupRa = (AlfaRefArray)(actionInfo.Tag);
					// AfterEdit becomes true only for a single copy with EditAfterCreate. The
					// rescans run only when no editor will open.
					actionInfo.AfterEdit = false;
					if (dupRa.Count > 0)
					{
						DuplicateInstances(dupRa, actionInfo);
						if ((dupRa.Count == 1) && (actionInfo.Button.EditAfterCreate))
						{
							actionInfo.AfterEdit = true;
						}
						if (!actionInfo.AfterEdit)
						{
							RescanDataQualityRulesBaseObject(dupRa);
							RescanIndicatorsFlexBaseObject(dupRa);
						}
					}
					break;

				case ButtonOperation.CA_AddToContentRepository:

					// Switches the next operation to Edit, using a copy of the button aimed at the
					// ContentRepositoryItemEditor view. It also creates a new editor-class
					// instance and stores the current View in Globals under "view_to_add_to_rep".
					if (e.Sender != null)
					{
						AlfaPresentationObject pres = e.Sender as AlfaPresentationObject;
						if (pres != null)
						{
							actionInfo.NextOperation = ButtonOperation.Edit;
							AlfaButton dupBtnEdit = new AlfaButton();

							// The button is copied so that the Edit settings below do not change
							// the original button.
							XmlSerializableUtils.CopyTo(actionInfo.Button, dupBtnEdit);

							dupBtnEdit.EditAfterCreate = true;
							dupBtnEdit.Operation = ButtonOperation.Edit;
							dupBtnEdit.Transaction = true;
							dupBtnEdit.View = "ContentRepositoryItemEditor";

							AlfaClass cls = ms.FindClassByName(ContentRepositoryItemEditorHandler.EditorClassName);
							AlfaInstance ins = ms.CreateInstance(cls);
							actionInfo.Instance = ins;
							Globals["view_to_add_to_rep"] = this.View;
							actionInfo.SetButton(dupBtnEdit);
						}
					}
					break;

				case ButtonOperation.Action:
					actionInfo.Message = "";
					// Selecting or unselecting all items returns at once, which skips the
					// OnExecuteAction script and SaveSettings.
					if (actionInfo.Name == "SELECT_ALL")
					{
						SelectAllItems(true);
						return;
					}
					else if (actionInfo.Name == "UNSELECT_ALL")
					{
						SelectAllItems(false);
						return;
					}
					else if ((actionInfo.Button is not null) && (actionInfo.Button.ActionDefs.Count > 0))
					{
						// RefBlock is filled with the operation objects before the button's action
						// definitions run.
						actionInfo.RefBlock = GetOperationObjects(actionInfo);
						ExecuteButtonAction(actionInfo);
					}
					// execute OnExecuteAction script after executing button action definitions
					if (!ExecuteActionEvent(ONEXECUTEACTION_METHOD_TYPE, actionInfo))
					{
						ThrowNewException();
					}
					break;

				case ButtonOperation.MoveItem:
					if (!ExecuteActionEvent("OnMoveItem", actionInfo)) ThrowNewException();
					break;

				case ButtonOperation.MouseDown:
					if (!ExecuteActionEvent("OnMouseDown", actionInfo)) ThrowNewException();
					break;

				case ButtonOperation.AddToClipboard:
					// The clipboard set is RefBlock when it is non-empty, with the action's own
					// reference adjoined to it.
					AlfaRefArray cbs = new AlfaRefArray();
					if (actionInfo.RefBlock.Count > 0)
						cbs = actionInfo.RefBlock;
					if (!actionInfo.Reference.IsEmpty)
					{
						cbs.Adjoin(actionInfo.Reference);
					}
					List<int> classIds = new List<int>();
					string classNames = "";

					for (int i = 0; i < cbs.Count; i++)
					{
						ms.Solution.ObjectClipboard.Adjoin(cbs[i]);

						// Class names are collected once per distinct class id, while the message
						// counts all objects. Three objects of classes A and B give "3 objects of
						// class A,B".
						if (classIds.Contains(cbs[i].ClassId) == false)
						{
							classIds.Add(cbs[i].ClassId);
							AlfaClass clsById = ms.FindClassById(cbs[i].ClassId);
							if (clsById != null)
							{
								if (!string.IsNullOrEmpty(classNames))
									classNames += ",";
								classNames += clsById.Name;
							}
						}
					}
					if (cbs.Count > 0)
					{
						string message = string.Format(Tr.Translate("{0} objects of class {1} have been added to the clipboard."), cbs.Count, classNames);

						// The event is turned into a solution message, and its Result is cleared.
						e.Type = PresentationEventType.SolutionMessage_Show;
						e.EventMessage = new EventMessage(message);
						e.Result = string.Empty;
						e.ActionInfo.Message = message;
					}
					break;

				case ButtonOperation.RemoveFromClipboard:
					// Removal uses the same source as adding: RefBlock when it is non-empty, plus
					// the action's reference.
					AlfaRefArray cclip = new AlfaRefArray();
					if (actionInfo.RefBlock.Count > 0)
						cclip = actionInfo.RefBlock;
					if (!actionInfo.Reference.IsEmpty)
						cclip.Adjoin(actionInfo.Reference);

					for (int i = 0; i < cclip.Count; i++)
					{
						ms.Solution.ObjectClipboard.Remove(cclip[i]);
					}
					break;

				case ButtonOperation.NavigateToExplorerNode: //OpenExplorerNode.aspx
					// Returns instead of breaking, so SaveSettings is not run for explorer
					// navigation.
					NavigateToExplorerNode(actionInfo);
					return;


				case ButtonOperation.UploadFile:
					// The upload script, the button handler and the button-click script run in
					// that order. A false result from any of them aborts through
					// ThrowNewException.
					actionInfo.Message = "";
					if (!ExecuteActionEvent("OnUploadFile", actionInfo)) ThrowNewException();
					if (!ExecuteButtonHandlerEvent(actionInfo)) ThrowNewException();
					if (!ExecuteActionEvent("OnButtonClick", actionInfo)) ThrowNewException();
					break;

				case ButtonOperation.ADIF_Operation: //adif_export_import
					HandleADIFOperation(e);
					break;

				case ButtonOperation.AEMF_TriggerEvent: //Event
					HandleEventOperation(e, e.ActionInfo.Button);
					break;
			}
			// Context settings are saved only when the action asks for it and a context instance
			// exists.
			if (actionInfo.SaveSettings && contextInstance != null)
			{
				ms.ContextInstanceManager.SaveSettings(contextInstance);
			}
		}
		#endregion

	}
}
