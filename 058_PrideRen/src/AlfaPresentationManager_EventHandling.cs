/*
 * Handles presentation events for the manager. It prepares object-creation actions by choosing the
 * lead-language cultures, the stereotypes and an optional decision tree. It guards against events
 * that conflict with the current handler on the handler stack. It looks up, registers and tracks
 * automated help through autHelp, and adds breadcrumb, toolbar and content-item models to an
 * event's ResponseParts. PreprocessManagementEvent turns client input into ev.Arg and ev.Result
 * and writes posted control values into views. HandlePresentationResponse decides whether a
 * handled event leads to a rescan, a page rebuild, an edit-search completion or a file download.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using QuanoLix;
using AlfaCore;
using PrideRen.PresentationObjects.MultilevelPresentationDataSetClasses;
using PrideRen.PresentationEventHandlers;
using MibeNor;
using MibeNor.Model.Request;
using MibeNor.Model.Response;
using MibeNor.ResourceProviders;
using MibeNor.Model.Response.AlfaControlModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using System.IO;
using System.Windows.Markup;
using QuanoLix.Cryptography;
using PrideRen.ContentArea;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories;
using PrideRen.Helpers;
using ObveVo;


using ObdaLix;

namespace PrideRen
{
	public partial class AlfaPresentationManager
	{

		#region event handling

		/// <summary>
		/// Returns the cultures the user can pick to capture a new object. The list is empty when
		/// there is no class name, when the action's button has ShowStereotypeDlg off, when the
		/// class is unknown, or when lead-language capture is disabled for that class and
		/// stereotype. In those cases aMsg is left unchanged.
		/// </summary>
		internal AlfaMMCultureArray GetActionLeadLanguages(PresentationEvent e, ref string aMsg)
		{
			AlfaMMCultureArray cultures = new AlfaMMCultureArray();
			if (e.ActionInfo == null || e.ActionInfo.ClassName == "")
			{
				return cultures;
			}
			if (e.ActionInfo.Button != null && !e.ActionInfo.Button.ShowStereotypeDlg)
			{
				return cultures;
			}

			// ClassName has the form "Class" or "Class:Stereotype". The first part is the class
			// and the optional second part is the stereotype name.
			AlfaStrArray classParts = new AlfaStrArray(e.ActionInfo.ClassName, ':');
			string className = classParts[0];
			string stereotypeName = "";
			if (classParts.Count > 1)
			{
				stereotypeName = classParts[1];
			}

			AlfaClass alfaClass = ms.FindClassByName(className);
			bool leadLanguageEnabled = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture(ModelSource.Context, className, stereotypeName);
			if (alfaClass == null || !leadLanguageEnabled)
			{
				return cultures;
			}

			int leadLanguage = e.ActionInfo.LeadLanguage;
			// Only cultures flagged IsDefault or IsInstTrans qualify. If the action carries a lead
			// language (anything other than int.MinValue), only the culture whose BaseCulture
			// equals it is kept. Example: three qualifying cultures and LeadLanguage int.MinValue
			// gives all three.
			for (int i = 0; i < ModelSource.MultiCultureManager.MMCultures.Count; i++)
			{
				AlfaMMCulture culture = ModelSource.MultiCultureManager.MMCultures[i];
				if (culture.IsDefault || culture.IsInstTrans)
				{
					if (leadLanguage == int.MinValue || leadLanguage == culture.BaseCulture)
					{
						cultures.Add(culture);
					}
				}
			}

			// With more than one choice, a null entry is put at index 0, so three cultures become
			// four entries. A single culture is returned without it.
			if (cultures.Count > 1)
			{
				cultures.Insert(0, null);
			}

			// aMsg is set whenever the class passed the checks above, even if no culture
			// qualified.
			aMsg = string.Format(Tr.Translate("Select the statutory language to capture the data for the new object."), Tr.TranslateMM(alfaClass.Caption));
			return cultures;
		}

		/// <summary>
		/// Returns the stereotypes the user must choose between. It may rewrite
		/// e.ActionInfo.ClassName to "Class:Stereotype" when the choice is already settled, and in
		/// that case it returns an empty list. Example: a class with stereotypes A, B and C and
		/// ClassName "Cls:B:X" finds only B, so ClassName becomes "Cls:B" and the list is cleared.
		/// </summary>
		internal AlfaStereotypeArray GetActionStereotypes(PresentationEvent e, ref string aMsg)
		{
			AlfaStereotypeArray stereotypes = new AlfaStereotypeArray();
			if (e.ActionInfo == null || e.ActionInfo.ClassName == "")
			{
				return stereotypes;
			}
			if (e.ActionInfo.Button != null && !e.ActionInfo.Button.ShowStereotypeDlg)
			{
				return stereotypes;
			}

			AlfaStrArray classParts = new AlfaStrArray(e.ActionInfo.ClassName, ':');
			string className = classParts[0];
			AlfaClass alfaClass = ms.FindClassByName(className);
			if (alfaClass == null || !alfaClass.HasStereotypes)
			{
				return stereotypes;
			}

			// A class with exactly one stereotype is resolved at once. No dialog text is built.
			if (alfaClass.Stereotypes.Count == 1)
			{
				e.ActionInfo.ClassName = className + ":" + alfaClass.Stereotypes[0].Name;
				return stereotypes;
			}

			// ClassName is reduced to the bare class name. It keeps a stereotype suffix only if
			// one is resolved below.
			e.ActionInfo.ClassName = className;
			// Extra ClassName parts are candidate stereotype names, and names the class does not
			// know are dropped. This path returns without setting aMsg, even when two or more
			// candidates remain.
			if (classParts.Count > 1)
			{
				for (int i = 1; i < classParts.Count; i++)
				{
					AlfaStereotype stereotype = alfaClass.Stereotypes.Find(classParts[i]);
					if (stereotype != null)
					{
						stereotypes.Add(stereotype);
					}
				}
				if (stereotypes.Count == 1)
				{
					e.ActionInfo.ClassName = className + ":" + stereotypes[0].Name;
					stereotypes.Clear();
				}
				return stereotypes;
			}

			// The button's own stereotype list narrows the choices. Without such a list, every
			// stereotype of the class is offered. If none of the button's names match, the list
			// stays empty but aMsg is still built below.
			if (e.ActionInfo.Button != null && e.ActionInfo.Button.Stereotypes.Count > 0)
			{
				for (int i = 0; i < e.ActionInfo.Button.Stereotypes.Count; i++)
				{
					AlfaStereotype stereotype = alfaClass.Stereotypes.Find(e.ActionInfo.Button.Stereotypes[i]);
					if (stereotype != null)
					{
						stereotypes.Add(stereotype);
					}
				}
				if (stereotypes.Count == 1)
				{
					e.ActionInfo.ClassName = className + ":" + stereotypes[0].Name;
					stereotypes.Clear();
				}
			}
			else
			{
				for (int i = 0; i < alfaClass.Stereotypes.Count; i++)
				{
					stereotypes.Add(alfaClass.Stereotypes[i]);
				}
			}

			// aMsg lists each remaining stereotype by caption, falling back to its name, and adds
			// its description after a colon when one exists.
			aMsg = Tr.Translate("You must first select the relevant stereotype.\r\nEach stereotype is configured to capture a specified set of attributes.");
			for (int i = 0; i < stereotypes.Count; i++)
			{
				string caption = stereotypes[i].Caption;
				if (string.IsNullOrEmpty(caption))
				{
					caption = stereotypes[i].Name;
				}
				aMsg = aMsg + string.Format("\r\n - {0}", Tr.TranslateMM(caption));
				if (!string.IsNullOrEmpty(stereotypes[i].Description))
				{
					aMsg = aMsg + ": " + Tr.TranslateMM(stereotypes[i].Description);
				}
			}
			aMsg = aMsg + "\r\n" + Tr.Translate("Please select the relevant stereotype in the field below:");
			return stereotypes;
		}

		/// <summary>
		/// Only consulted when at least two stereotypes are offered. It first takes the first tree
		/// registered for the class and the offered stereotype names.
		/// </summary>
		internal DecisionTreeDef GetDecisionTreeDef(PresentationEvent e, AlfaStereotypeArray stereotypes)
		{
			if (stereotypes.Count < 2)
			{
				return null;
			}

			string stereotypeName = "";
			// ParseClassName strips any stereotype suffix. stereotypeName receives it but is not
			// used further.
			string className = AlfaClass.ParseClassName(e.ActionInfo.ClassName, ref stereotypeName);
			AlfaClass alfaClass = ms.FindClassByName(className);
			DecisionTreeDef treeDef = null;
			if (alfaClass != null && alfaClass.Stereotypes != null)
			{
				AlfaStrArray stereotypeNames = stereotypes.GetNames();
				AlfaStrArray treeNames = ms.ViewManager.GetDecisionTreeNames(alfaClass.Name, stereotypeNames);
				if (treeNames.Count > 0)
				{
					treeDef = ms.ViewManager.GetDecisionTreeDef(treeNames[0]);
				}
				// Fallback only when the offered set is the class's full stereotype set. Example:
				// 3 of 3 offered allows the fallback, 2 of 3 does not. It then looks up trees for
				// the class with an empty name list and keeps the first whose Type is
				// StereotypeSelector, otherwise the result is null.
				if (treeDef == null && alfaClass.Stereotypes.Count == stereotypes.Count)
				{
					stereotypeNames.Clear();
					treeNames = ms.ViewManager.GetDecisionTreeNames(alfaClass.Name, stereotypeNames);
					for (int i = 0; i < treeNames.Count; i++)
					{
						treeDef = ms.ViewManager.GetDecisionTreeDef(treeNames[i]);
						if (treeDef.Type == DecisionTreeType.StereotypeSelector)
						{
							break;
						}
						treeDef = null;
					}
				}
			}
			return treeDef;
		}

		/// <summary>
		/// Web polling events are never checked. If the current handler rejects the event and a
		/// parent handler is stacked, the current one has its context restored and is disposed. The
		/// parent is popped and made current, then an exception stops the action. With an empty
		/// stack, a rejected event passes through unchanged.
		/// </summary>
		public void CheckEventConflict(PresentationEvent ev)
		{
			if (ev.Type != PresentationEventType.WebPolling)
			{
				if (curHandler != null)
				{
					var ok = curHandler.IsValidEvent(ev);
					if (!ok)
					{
						if (handlerStack.Count > 0)
						{
							RestoreHandlerContext(curHandler);
							curHandler.Dispose();
							curHandler = (AlfaPresentationHandler)handlerStack.Pop();
							throw new AlfaException(Tr.Translate("Presentation event conflict. Current action stopped. Page will be reloaded."));
						}
					}
				}
			}
		}

		/// <summary>
		/// Help is registered only when both the key and the content are non-empty.
		/// </summary>
		public void CreateAutomatedHelp()
		{
			Tuple<string, string, AutomatedHelpOwner> entry = GetAutomatedHelpEnty();
			if (entry != null && !String.IsNullOrEmpty(entry.Item1) && !String.IsNullOrEmpty(entry.Item2))
			{
				SetAutomatedHelpUrl(entry.Item1, entry.Item2, entry.Item3);
			}
		}

		/// <summary>
		/// Never throws. Any failure yields ("", "", Default), which CreateAutomatedHelp ignores
		/// because it needs both key and content.
		/// </summary>
		public Tuple<string, string, AutomatedHelpOwner> GetAutomatedHelpEnty()
		{
			// Default result, returned when no help is found or any step throws.
			Tuple<string, string, AutomatedHelpOwner> entry = new Tuple<string, string, AutomatedHelpOwner>("", "", AutomatedHelpOwner.Default);
			try
			{
				AlfaView view = null;

				IPresentationObject currentPresentationObject = GetCurrentPresentationObject();

				bool wizardContext = false;

				// A wizard takes priority. wizardContext keeps the view branch from running even
				// when the wizard has no help.
				if (currentPresentationObject is AlfaWizard)
				{
					Tuple<string, string> key_content = GetAutomatedHelpForWizard(currentPresentationObject as AlfaWizard);
					if (key_content != null)
					{
						// Keys prefixed "RegContent:" belong to RegContent. Every other wizard key
						// is treated as Wizard.
						if (key_content.Item1.StartsWith(AutomatedHelpOwner.RegContent.ToString() + ":"))
							entry = new Tuple<string, string, AutomatedHelpOwner>(key_content.Item1, key_content.Item2, AutomatedHelpOwner.RegContent);
						else
							entry = new Tuple<string, string, AutomatedHelpOwner>(key_content.Item1, key_content.Item2, AutomatedHelpOwner.Wizard);
					}
					wizardContext = true;
				}
				else if (currentPresentationObject is AlfaView)
					view = currentPresentationObject as AlfaView;
				else
				{
					// presObject is cast directly. If it is not an AlfaPresentationApp, the cast
					// throws, the catch below swallows it, and the default entry is returned.
					view = ((AlfaPresentationApp)this.presObject)?.CurrentView;
				}

				if (view != null && !wizardContext)
				{
					string key;
					string content;
					AutomatedHelpOwner helpOwner;
					view.GetAutomatedContentUrl(out key, out content, out helpOwner);

					// Only content is checked here. An empty key still yields an entry, which
					// CreateAutomatedHelp then skips.
					if (!string.IsNullOrEmpty(content))
					{
						entry = new Tuple<string, string, AutomatedHelpOwner>(key, content, helpOwner);
					}
				}
			}
			catch (Exception)
			{
			}
			return entry;
		}

		/// <summary>
		/// Returns null when the wizard yields no content or throws. The key comes from the
		/// wizard's out parameter.
		/// </summary>
		private Tuple<string, string> GetAutomatedHelpForWizard(AlfaWizard aWizard)
		{
			Tuple<string, string> key_content = null;

			try
			{
				string key = "";
				string content = aWizard.GetAutomatedHelpFileForWizard(out key);

				if (!string.IsNullOrEmpty(content))
				{
					key_content = new Tuple<string, string>(key, content);
				}
			}
			catch (Exception)
			{
			}

			return key_content;
		}

		/// <summary>
		/// Passes ModelSource along so autHelp can resolve the entry in the current model context.
		/// </summary>
		public void SetAutomatedHelpUrl(string aKey, string anUrl, AutomatedHelpOwner helpOwner)
		{
			autHelp.SetHelpUrl(ModelSource, aKey, anUrl, helpOwner);
		}

		public void AutomatedHelpWindowClosed(string aKey)
		{
			autHelp.AutomatedHelpWindowClosed(aKey);
		}

		/// <summary>
		/// Returns autHelp's current entry. When one exists, the last viewed key and content pair
		/// is recorded for usage tracking, but only if both parts are non-empty.
		/// </summary>
		public AutomatedHelp.HelpEntry GetAutomatedHelpUrl()
		{
			AutomatedHelp.HelpEntry help = autHelp.GetUrl();

			if (help != null)
			{
				//Register usage tracking

				Tuple<string, string> viewedEntry = GetLastViewedAutomatedHelpEntry();

				if (!string.IsNullOrEmpty(viewedEntry.Item1) && !string.IsNullOrEmpty(viewedEntry.Item2))
				{
					AutomatedHelp.RegisterUserAutomatedHelpTracking(ms, viewedEntry.Item1, viewedEntry.Item2);
				}
			}

			return help;
		}

		/// <summary>
		/// Looks up an entry by key without recording any usage.
		/// </summary>
		public AutomatedHelp.HelpEntry GetAutomatedHelpUrl(string aKey)
		{
			return autHelp.GetUrl(aKey);
		}

		public Tuple<string, string> GetLastViewedAutomatedHelpEntry()
		{
			return autHelp.LastViewed;
		}

		/// <summary>
		/// Resolves ContentAreaPresentationHelper from the service provider on each call.
		/// GetRequiredService throws if it is not registered.
		/// </summary>
		private ConenteAreaToolbarStateModel UpdateCAToolbar(AlfaView aView, bool bReloadCASettings = true)
		{
			var caPresentationHelper = ModelSource.ServiceProvider.GetRequiredService<ContentAreaPresentationHelper>();
			return caPresentationHelper.UpdateContentAreaToolbar(aView, bReloadCASettings);
		}

		public void UpdateBreadcrumbs(PresentationEvent e)
		{
			// The last step title is refreshed before the model is built, so the response carries
			// the current title. The right-to-left flag is passed to the factory.
			App.Breadcrumb.UpdateLastStepTitle(App);
			ResponseModelPart newBreadcrumbPart = BriritorServicesProvider.GetRequiredService<Breadcrumb.BreadcrumbModelFactory>().Create(App.Breadcrumb, App.ModelSource.IsRightToLeftCulture);
			e.ResponseParts.Add(newBreadcrumbPart);
		}


		/// <summary>
		/// Adds the hosting model for a content-area item, using the preview when present and the
		/// item view otherwise. It then adds the item's toolbar model.
		/// </summary>
		private void UpdateContentItemModel(PresentationEvent e, AlfaButton aBtn, AlfaView caRootView, AlfaView itemView, AlfaView itemPreview)
		{
			var mdlFact = this.GetModelFactory<PrideRen.Model.ViewHostingModelFactory>();
			// The item id combines the root view id, the button's parent id and the button id.
			string caItemId = AlfaObjectView.GetContentItemId(caRootView.Id, aBtn.Parent.Id, aBtn.Id);

			ViewHostingModel itemViewHostingModel = mdlFact.CreateContentAreaItemHostingModel(itemPreview != null ? itemPreview : itemView, caItemId);
			if (itemViewHostingModel != null)
			{
				e.ResponseParts.Add(itemViewHostingModel);
			}

			AlfaPresentationObject publicationPO = null;
			AlfaPresentationObject itemPO = null;

			// With a preview, or when the item view has no presentation object, a dummy object is
			// created for the button, stored in its runtime options and hosted in the content
			// area. In that case the item view's first object is treated as the publication
			// object, and its buttons are adjusted as well.
			if (itemPreview == null)
				itemPO = itemView.GetFirstPresentationObject();

			if (itemPO == null)
			{
				publicationPO = itemView.GetFirstPresentationObject();
				itemPO = AlfaObjectView.CreateDummyPresentatioObject(caRootView.ObjectViewForContenArea, aBtn);
				itemPO.View.HostingContentArea = caRootView.ObjectViewForContenArea;
				aBtn.OvRuntimeOptions().DummyPO = itemPO;
			}


			AlfaPresentationObject.AdjustPresentationButtonsObjectForRenderingInCAItem(caRootView.ObjectViewForContenArea, itemPO.View, aBtn);
			itemPO.HasToolBar = true;

			if (publicationPO != null)
			{
				AlfaPresentationObject.AdjustPresentationButtonsObjectForRenderingInCAItem(caRootView.ObjectViewForContenArea, publicationPO.View, aBtn);
			}


			PresentationObjectToolbarModelFactory poToolbarModelFactory = this.GetModelFactory<NextGen.PresentationModelFactories.PresentationObjectToolbarModelFactory>();
			var caItemtoolbarModel = poToolbarModelFactory.CreateForContentItem(itemPO);
			if (caItemtoolbarModel != null)
			{
				e.ResponseParts.Add(caItemtoolbarModel);
			}
		}

		private PresentationEvent HandlePresentationResponse(PresentationEvent ev)
		{

			// The message dialog model is built first, whatever the event type.
			TryBuildMessageDialogModel(ev);

			// A Start event that stopped, or any type in
			// _eventTypesThatMayRequireRescanAfterwards, takes the rescan branch. That branch
			// always returns early, so the edit-search and download handling below only run for
			// types outside it.
			bool needRefreshDoc = ev.Type == PresentationEventType.Start && ev.Stop;
			AlfaPresentationActionBar apab = ev.Sender as AlfaPresentationActionBar;

			if (needRefreshDoc || _eventTypesThatMayRequireRescanAfterwards.Contains(ev.Type))
			{
				// Diagram editor events are returned as they are, without a rescan.
				if (ev.Sender is AlfaPresentationDiagramEditor)
				{
					return ev;
				}

				// A rescan happens only when the event, the action info or a submitting action-bar
				// control asks for it.
				if (ev.NeedRescan || (ev.ActionInfo != null && ev.ActionInfo.RescanGUIAfterExecution)
					|| (apab != null && apab.Control.ControlDef.Submit))
				{
					switch (ev.Type)
					{
						case PresentationEventType.Selector_Close:
							{
								var pEvt = PendingEvent;
								// A Selector_Close during a pending
								// RegisterDependencyOnDoubleClick gets an empty response instead
								// of a rescan.
								if (pEvt != null &&
									pEvt.ActionInfo?.Operation == ButtonOperation.RegisterDependencyOnDoubleClick)
								{
									//just send an empty response noupdates ( close the dialog) ! 
									ev.ResponseParts.Add(EmptyResponseModel.Default);
									return ev;
								}
								RescanApplication(ev);
								break;
							}

						case PresentationEventType.RecreatePageModel:
							// RecreatePageModel rebuilds the whole page model rather than
							// rescanning.
							CreatePageModel(ev, true);
							break;

						default:
							RescanApplication(ev);
							break;
					}
				}
				return ev;
			}

			switch (ev.Type)
			{
				case PresentationEventType.Control_EditSearchClosed:
					CompleteEditSearch(ev);
					break;
				case PresentationEventType.Download_File:
						GenerateFileDownloadResponse(ev);
					break;
			}
			return ev;
		}



		/// <summary>
		/// Generate a download response for action that generate result file
		/// that must be postprocessed ( for instance a FlexCel or Ms Office file generation). This response
		/// build the URL to retrieve the file.  It postprocess if needed in case file need to be stored in the file system.
		/// </summary>
		/// <param name="ev"></param>
		private void GenerateFileDownloadResponse(PresentationEvent ev)
		{
			// An event message means the action failed. It is raised as a solution exception
			// before anything is stored.
			if (ev.EventMessage != null)
			{
				throw new AlfaSolutionException(ev.EventMessage.Message);
			}
			AlfaActionInfo actionInfo = ev.ActionInfo;
			string targetName;
			string filePath;
			bool mustBeStoredInFileSystem;
			 
			// The file comes from one of three sources. ResultFileInfo supplies its own target
			// name and storage flag. A reference or an ADIF button post-processor uses ResultFile,
			// resolved against the temp folder when it is relative. Otherwise ResultFile is used
			// as given. The last two are always copied into storage.
			var resFile = actionInfo?.ResultFileInfo;
			var postProc = actionInfo?.Button?.Tag1 as ADIF_Button;
			if (resFile != null)
			{
				targetName = resFile.TargetName;
				filePath = resFile.PhysicalFilePath;
				mustBeStoredInFileSystem = resFile.bInFileSystem;
			}
			else if (!AlfaReference.IsNullOrEmpty(actionInfo?.Reference)
				|| postProc != null)
			{
				string postProcessedFile = ev.ActionInfo?.ResultFile;
				// Example: "report.xlsx" becomes a physical temp path, while a rooted path is kept
				// as it is.
				filePath = System.IO.Path.IsPathRooted(postProcessedFile) ? postProcessedFile : _pathManager.GetTempFilePhysicalPath(postProcessedFile);
				targetName = filePath != null ? Path.GetFileName(filePath) : null;
				mustBeStoredInFileSystem = true;
			}
			else
			{
				filePath = ev.ActionInfo?.ResultFile;
				targetName = filePath != null ? Path.GetFileName(filePath) : null;
				mustBeStoredInFileSystem = true;
			}

			if (string.IsNullOrEmpty(filePath))
			{
				throw new InvalidOperationException("Result file has not been prepared for the download file request.");
			}

			string successMsg = Tr.Translate("File is ready for download.");
			IUploadDownloadFileStorageProvider uploadDownloadFileStorageProvider = BriritorServicesProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
			string token;
			// A new storage token is created for the bare file name, the file is copied into it
			// and the local file is deleted. .Result waits synchronously for the token.
			if (mustBeStoredInFileSystem)
			{
				targetName = Path.GetFileName(targetName);
				token = uploadDownloadFileStorageProvider.CreateFileStorage(targetName).Result;
				using (Stream storage = uploadDownloadFileStorageProvider.CreateWriteStream(token))
				{
					using (FileStream source = File.OpenRead(filePath))
					{
						source.CopyTo(storage);
					}
				}
				File.Delete(filePath);
			}
			else
			{
				// Otherwise the path is already a shared-storage token. The download name comes
				// from the stored file, and a missing file raises an exception.
				token = filePath;
				IFileInfo file = uploadDownloadFileStorageProvider.GetFileInfo(token);
				if (file is NotFoundFileInfo)
				{
					throw new InvalidOperationException("Shared storage file has not been found.");
				}
				targetName = file.Name;
			}
			// The token is recorded on ms before the download response is prepared and the event
			// is passed to HandleEvent.
			this.ms.UploadDownloadStorageTokens.Add(token);
			PrepareFileDownload(ev, token, targetName, successMsg);
			HandleEvent(ev);
		}

		/// <summary>
		/// Runs only on a positive result. The control is found by ev.ButtonId in the sender view,
		/// or in the sender wizard's current view, or is the sender object's own control.
		/// Selector-based controls return the whole sender response, while others only update the
		/// control model. Nothing happens when no control is found.
		/// </summary>
		private void CompleteEditSearch(PresentationEvent ev)
		{
			if (!ev.IsResultPositive)
			{
				return;
			}
			AlfaView view = ev.Sender is AlfaView ? ev.Sender as AlfaView : ev.Sender is AlfaWizard ? ((AlfaWizard)ev.Sender).CurrentView : null;
			AlfaControl control = null;
			if (view != null)
			{
				control = view.FindControlById(ev.ButtonId);
			}
			else if (ev.Sender is AlfaPresentationObject)
			{
				control = ((AlfaPresentationObject)ev.Sender).Control;
			}
			if (control != null )
			{
				if (control.PresentationObject is SelectorBasedObjectView)
				{
					CreateResponseForEventSender(ev); // return the control after updating ( Search control update the search result ) 
				}
				else
				{
					UpdateControlModel(ev, control);
				}
			}
		}



        #endregion

        #region event preprocessing


        private PresentationEvent PreprocessManagementEvent(PresentationEvent ev)
		{

			// Dataset senders are corrected first, so the switch below sees the corrected sender.
			if (ev.Sender is AlfaPresentationDataSet)
			{
				PreprocessDatasetEvent(ev);
			}

			switch (ev.Type)
			{

				case PresentationEventType.Action:
					AlfaView aView;
					if (ev.Sender is AlfaPresentationPublication)
					{
						ButtonOperation op;
						// Publication generation with ButtonId parsing to Generate_REQ_IMPLEMENT
						// or Generate_Publication_MS needs no preprocessing here.
						if (ev.SubType == ButtonOperation.Generate_For_Publication && Enum.TryParse(ev.ButtonId, out op)
							&& (op == ButtonOperation.Generate_REQ_IMPLEMENT || op == ButtonOperation.Generate_Publication_MS))
						{
							//don't do anything here: it will be handled by new generation service
							break;
						}

						throw new NotImplementedException("PrepareForPublication method is not yet implemented");
					}
					// Posted values are written into the sender if it is a view, otherwise into
					// the presentation object's view. Senders that are not presentation objects
					// are skipped.
					var po = ev.Sender as AlfaPresentationObject;
					if (po != null)
					{
						aView = ev.Sender as AlfaView ?? po.View;
					}
					else
					{
						break;
					}
					PutControlValues(aView, ev);
					break;

				case PresentationEventType.Editor_Message_Close:
				case PresentationEventType.Message_Close:
				case PresentationEventType.Wizard_Message_Close:
				case PresentationEventType.Wizard_CancelStepMessage_Close:
				case PresentationEventType.LicenseMessage_Close:
					// Message dialogs report their outcome in Arg as a bool.
					ev.Arg = ev.IsResultPositive;
					break;

				// Result is "ok" even if no selection is found, and Arg is then left as it was.
				// The first selector or document desktop among the child objects supplies Arg. A
				// multi-select selector's Selection is copied into a new AlfaRefArray.
				case PresentationEventType.Selector_Close:
					ev.Result = "ok";
					Boolean selectionFound = false;
					foreach (IPresentationObject childObject in ev.CurrentObject.TraverseChildObjects())
					{
						if (childObject is AlfaPresentationSelector posel)
						{
							if (posel.SelectorInfo.MultiSelect)
							{
								ev.Arg = new AlfaRefArray(posel.SelectorInfo.Selection);
							}
							else
							{
								ev.Arg = posel.GetSelection();
							}
							selectionFound = true;
						}
						else if (childObject is AlfaDocumentDesktop dskp)
						{
							ev.Arg = dskp.GetSelection();
							selectionFound = true;
						}
						if (selectionFound) break;
					}
					break;

				case PresentationEventType.Selector_Cancel:
					ev.Result = "no";
					ev.Arg = null;
					break;

				case PresentationEventType.Editor_Cancel:
					ev.Result = "no";
					ev.Arg = false;
					break;

				case PresentationEventType.Editor_Close:
					var av = ev.CurrentObject as AlfaView;
					if (av != null)
					{
						// When validation returns false, the posted values are written straight
						// into the view.
						if (!AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(av, ev))
						{
							PutControlValues(av, ev);
						}
						else
						{
							av.XmlDocumentTrToPrimary = ev.XmlDocument;
							ev.Type = PresentationEventType.Editor_Close_CheckTrToPrimary;
							throw new NotImplementedException("Editor_Close_CheckTrToPrimary handler is not yet implemented");
						}
					}
					break;

				case PresentationEventType.Editor_TrToPrimaryMessage_Close:
					ev.Result = "ok";
					ev.Arg = true;
					var editorView = ((AlfaView)ev.CurrentObject);
					editorView.TranslateToPrimary_Current = ev.IsResultPositive;
					ev.XmlDocument = editorView.XmlDocumentTrToPrimary;
					PutControlValues(editorView, ev);
					editorView.XmlDocumentTrToPrimary = null;
					throw new NotImplementedException("Editor_TrToPrimaryMessage_Close handler is not yet implemented");

				case PresentationEventType.ChangeDataCulture_TrToPrimaryMessage_Close:
					ev.Arg = ev.IsResultPositive;
					AlfaView aview = null;
					if (ev.CurrentObject is AlfaWizard)
						aview = ((AlfaWizard)ev.CurrentObject).CurrentView;
					else if (ev.CurrentObject is AlfaView)
						aview = (AlfaView)ev.CurrentObject;

					if (aview == null)
                    {
						var ex = new AlfaException(Tr.Translate("CurrentObject is neither AlfaWizard nor AlfaView"));
						LogHelper.WriteDebug(LogSubjects.Translation, "aView object is null", ex);
						throw ex;
					}

					bool activeCulture = (bool)ev.Arg;
					aview.TranslateToPrimary_Current = activeCulture;

					ev.XmlDocument = aview.XmlDocumentTrToPrimary;
					PutControlValues(aview, ev);
					aview.XmlDocumentTrToPrimary = null;
					throw new NotImplementedException("ChangeDataCulture_TrToPrimaryMessage_Close handler is not yet implemented");

				case PresentationEventType.Wizard_TrToPrimaryMessage_Close:
					ev.Arg = ev.IsResultPositive;
					AlfaWizard aWizard = (AlfaWizard)ev.CurrentObject;
					aWizard.CurrentView.TranslateToPrimary_Current = ev.IsResultPositive;
					ev.XmlDocument = aWizard.CurrentView.XmlDocumentTrToPrimary;
					PutControlValues(aWizard.CurrentView, ev);
					aWizard.CurrentView.XmlDocumentTrToPrimary = null;
					throw new NotImplementedException("Wizard_TrToPrimaryMessage_Close handler is not yet implemented");

				case PresentationEventType.CustomizeView_Close:
				case PresentationEventType.SystemAction_InternalEditorClose:
					ev.Result = "ok";
					ev.Arg = true;
					AlfaView aview1 = (AlfaView)ev.CurrentObject;
					PutControlValues(aview1, ev);
					break;

				case PresentationEventType.CustomizeView_Cancel:
				case PresentationEventType.SystemAction_InternalEditorCancel:
					ev.Result = "no";
					ev.Arg = false;
					break;

				case PresentationEventType.Wizard_Close:
					// Closing a wizard reports false in Arg.
					ev.Arg = false;
					break;

				case PresentationEventType.Wizard_Forward:
				case PresentationEventType.Wizard_Back:
				case PresentationEventType.Wizard_NavigateToItem:
					AlfaWizard wizardEvent = (AlfaWizard)ev.CurrentObject;
					// Values are saved only when the wizard asks for it. Arg is true after
					// navigation.
					if (wizardEvent.ShouldSaveValues)
					{
						if (!AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(wizardEvent.CurrentView, ev))
						{
							PutControlValues(wizardEvent.CurrentView, ev);
						}
						else
						{
							wizardEvent.CurrentView.XmlDocumentTrToPrimary = ev.XmlDocument;
							if (ev.Type == PresentationEventType.Wizard_Forward)
							{
								ev.Type = PresentationEventType.Wizard_Forward_CheckTrToPrimary;
							}
							else if (ev.Type == PresentationEventType.Wizard_Back)
							{
								ev.Type = PresentationEventType.Wizard_Back_CheckTrToPrimary;
							}
							else
							{
								ev.Type = PresentationEventType.Wizard_NavigateToItem_CheckTrToPrimary;
							}
							throw new NotImplementedException("Wizard_..._CheckTrToPrimary handlers are not yet implemented");
						}
					}
					ev.Arg = true;
					break;

				case PresentationEventType.Editor_Next:
				case PresentationEventType.Editor_Previous:
					var editorView1 = ev.CurrentObject as AlfaView;
					if (editorView1 != null)
					{
						ev.Arg = true;
						if (!AlfaPresentationHandler.ValidateControlDataTranslationToPrimaryValues(editorView1, ev))
						{
							PutControlValues(editorView1, ev);
						}
						else
						{
							editorView1.XmlDocumentTrToPrimary = ev.XmlDocument;
							if (ev.Type == PresentationEventType.Editor_Next)
							{
								ev.Type = PresentationEventType.Editor_Next_CheckTrToPrimary;
							}
							else
							{
								ev.Type = PresentationEventType.Editor_Previous_CheckTrToPrimary;
							}
							throw new NotImplementedException("Editor_..._CheckTrToPrimary handlers are not yet implemented");
						}
					}
					break;

				case PresentationEventType.StereotypeSelector_Close:
				case PresentationEventType.LeadLanguageSelector_Close:
					// A negative result with no Arg becomes -1. A numeric string such as "2"
					// becomes the int 2, and other values are left unchanged.
					if (!ev.IsResultPositive && ev.Arg == null)
					{
						ev.Arg = -1;
					}
					else if (ev.Arg is string stringValue && int.TryParse(stringValue, out var intAgrValue))
                    {
						ev.Arg = intAgrValue;
                    }
					break;

				case PresentationEventType.CTRL_ES_SetBaseReference:
					// Only view senders have their control values written.
					if (ev.Sender is AlfaView)
					{
						AlfaView view = ev.Sender as AlfaView;
						PutControlValues(view, ev);
					}
					break;

				case PresentationEventType.Navigate:
					var poss = ev.Sender as AlfaPresentationObject;
					if (poss != null)
					{
						poss.PreprocessEvent(ev);
					}
					break;

				case PresentationEventType.WF_Event:
					PreprocessHtmlWorkflowEvent(ev);
					break;

				case PresentationEventType.SolutionHtmlEvent:
					NavigateSolutionHtmlLink(ev);
					break;

				case PresentationEventType.ADIF_StandardExport:
				case PresentationEventType.ADIF_StandardImport:
					HandleADIFImportExportEvent(ev);
					break;

				default:
					break;
			}
			return ev;
		}


		/// <summary>
		/// Only multilevel datasets are redirected. Expand and collapse events keep their sender,
		/// and every other event's sender is replaced with the result of GetCorrectSender.
		/// </summary>
		private void PreprocessDatasetEvent(PresentationEvent ev)
		{
			MultilevelPresentationDataSet senderDset = ev.Sender as MultilevelPresentationDataSet;
			if (senderDset == null)  //only MultilevelPresentationDataSet has senderDset difference
				return;

			if (ev.Type == PresentationEventType.DS_ExpandRow)
				return;

			if (ev.Type == PresentationEventType.DS_CollapseRow)
				return;

			AlfaPresentationDataSet correctSender = senderDset.GetCorrectSender(ev);
			ev.Sender = correctSender;
		}

		#endregion

	}
}
