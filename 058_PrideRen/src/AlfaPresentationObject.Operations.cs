/*
 * Handles ADIF button presses, runs add, duplicate, delete and detach over selected references,
 * and calls user-code hooks for a presentation object. An ADIF press is first turned into an
 * ADIF_Button stored in the button's Tag, either an export file or an import marker.
 * AppManagerHandleADIFOperation then replaces the current event with a pending download or upload
 * event, or resubmits the earlier form. The instance operations and most hooks go through
 * ExecuteHandlerEvent. That method finds user code via GetCodeHandler, which tries the creator
 * view first, then the owning view, then the object definition. Most hook failures are stored in
 * errorState and reported as false, but ActionEnableException is rethrown to the caller.
 */
using System;



using System.Reflection;


using QuanoLix;

using MibeNor;
using AlfaCore;
using ObdaLix;

namespace PrideRen
	{
	public partial class AlfaPresentationObject : IPresentationObject, IDisposable
		{
        #region Public Methodes
        /// <summary>
        /// Picks one of three branches from the button: Tag1 data-capture info (template export or
        /// import marker), a class operation on the action, or a preprocessed ADIF_Button run by
        /// the scheme manager. Unless it returns early for a missing button or template, it ends by
        /// passing the button to AppManagerHandleADIFOperation.
        /// </summary>
        public virtual void HandleADIFOperation(PresentationEvent e)
			{
			// Uses the button carried by the action when there is one; otherwise it searches the
			// root button tree by the event's button id.
			var aBtn = 	(e.ActionInfo != null) && (e.ActionInfo.Button != null)
					? e.ActionInfo.Button
					: this.rootButton.FindButtonById(e.ButtonId);
			if (aBtn == null)
				return;

			var dcInfo = aBtn.Tag1 as AlfaDataCaptureInfo;
			if (dcInfo != null)
				{
				if (aBtn.Name == "ADIF_StandardExport")
					{
					var arguments = new ADIF_Arguments();
					this.FillADIFParameters(arguments);
					// The object's own base reference wins; the action's reference is used only
					// when the object has none.
					var reference = BaseReference.IsEmpty
						? e.ActionInfo.Reference
						: BaseReference;

                    // The query finds the data-capture template; only the Reference of the first
                    // row is used below.
                    var ds = new GeneralQueryExecutor(this.ms).ExecuteQuery(dcInfo.TemplateQuery, "", reference, ContextReference, arguments.UserArgs);
                    // With no template, the error is reported through the action info and the
                    // method returns, so the follow-up download step never runs.
                    if (ds.Count == 0)
						{
						// if null then ERROR
						if (e.ActionInfo != null)
							{
							e.ActionInfo.NextOperation = ButtonOperation.Message;
							e.ActionInfo.Message = Tr.Translate("Data Capture Template has not been found");
							}
						return;
						}
					var fileName = "";
					// GenerateTemplateFile fills fileName through the ref parameter, and success
					// is judged by both the error state and a non-blank name.
					ErrorState res = this.DataCaptureManager.GenerateTemplateFile(ds[0].Reference, ref fileName);
					if (res.IsError)
						{
						e.ActionInfo.NextOperation = ButtonOperation.Message;
						e.ActionInfo.Message = res.Message;
						}
					else if (!string.IsNullOrWhiteSpace(fileName))
						{
						// Storing an Export ADIF_Button with the generated file in Tag is what
						// makes AppManagerHandleADIFOperation start a download for this press.
						ADIF_Button btnInfo = new ADIF_Button();
						btnInfo.Type = "Export";
						btnInfo.File = fileName;
						aBtn.Tag = btnInfo;
						}
					else
						{
						// No error was reported but no file name came back, so res.Message is
						// shown as it is.
						e.ActionInfo.NextOperation = ButtonOperation.Message;
						e.ActionInfo.Message = res.Message;
						}
					}
				else
					{
					// For the standard import button only an Import marker is put in Tag; the
					// later step decides between an upload and a direct run.
					if (aBtn.Name == PresentationEventType.ADIF_StandardImport.ToString())
						{
						var arguments = new ADIF_Arguments();
						this.FillADIFParameters(arguments);
                        ADIF_Button btnInfo = new ADIF_Button();
						btnInfo.Type = "Import";
						aBtn.Tag = btnInfo;
						}
					}
				}
			else if (e.ActionInfo.ClassOperation != null)
				{
				// Class-operation buttons are handed to a dedicated handler with the
				// ADIF_Operation code.
				var handler = new PrideRen.PresentationEventHandlers.AlfaClassOperationButtonHandler(
								ButtonOperation.ADIF_Operation,
								this.ms, this.ContextReference, this.tmpFiles);
				handler.Process(e, aBtn);
				}
			else 
				{
				// Only when preprocessing leaves an ADIF_Button in Tag is anything run here.
				// Exports run at once, and file-less imports run and return a report.
				PreprocessADIFButton(aBtn);
				if (aBtn.Tag is ADIF_Button)
					{
					var btnInfo = (ADIF_Button)aBtn.Tag;
					var arguments = new ADIF_Arguments();
					this.FillADIFParameters(arguments);
					var adifManager = new ADIF_SchemeManager(this.ms);
					if (btnInfo.Type.Equals("Export"))
						{
						adifManager.RunExport(btnInfo, arguments, this.tmpFiles);
						}
					else if (btnInfo.Type.Equals("Import") && !btnInfo.FileRequired)
						{
						string raport = adifManager.RunImportWithoutFile(btnInfo, arguments);
						if (!string.IsNullOrEmpty(raport))
							{	
							// Setting the type to Message_Show shows the report, and it also makes
							// AppManagerHandleADIFOperation return at once for this event.
							e.Message = raport;
							e.Type = PresentationEventType.Message_Show;
							e.EventMessage = new EventMessage(e.Message, MessageType.Info);
							}
						}
					}
				}
            // Part of ADIF App manager event handling
            AppManagerHandleADIFOperation( e,  aBtn);
			}
		/// <summary>
		/// Turns the ADIF_Button in Tag into follow-up work on the event. An export becomes a
		/// pending Download_File event, and an import that needs a file becomes a pending
		/// UploadFile event. A file-less import resubmits the earlier Control_Submit through the
		/// presentation manager. Afterwards an ADIF jobs view may be refreshed.
		/// </summary>
		private void AppManagerHandleADIFOperation(PresentationEvent e, AlfaButton aBtn)
			{
			if (aBtn.Tag == null) return;
			if (e.Type == PresentationEventType.Message_Show) return;
			if (aBtn.Tag != null && aBtn.Tag is ADIF_Button)
				{
				bool invockButtonPessed = false;
				var btnInfo = aBtn.Tag as ADIF_Button;
				var dcInfo = aBtn.Tag1 as AlfaDataCaptureInfo;
				var control = aBtn.Tag1 as AlfaControl;
				if (btnInfo.Type.Equals("Export"))
					{
					// Clears the stored export info on this object's copy of the button; the
					// download is then driven by the new button below.
					this.FindButtonById(aBtn.Id).Tag = null;

					// A fresh Action button with the Export operation carries the data-capture
					// info into the pending event. Setting e.Type to None leaves the download as
					// the only work to do.
					aBtn = new AlfaButton();
					aBtn.Type = AlfaButtonType.Action;

					aBtn.Operation = ButtonOperation.Export;
					aBtn.Tag1 = dcInfo;
					e.PendingEvent = new PresentationEvent(this, PresentationEventType.Download_File);
					e.PendingEvent.SenderControl = e.SenderControl;
					e.Type = PresentationEventType.None;
					e.PendingEvent.ActionInfo = new AlfaActionInfo(aBtn);
					e.PendingEvent.ActionInfo.ResultFile = btnInfo.File;

					e.NeedRescan = false;
					invockButtonPessed = true;
					}
				else
					{
					if (btnInfo.FileRequired)
						{
						// The button is copied, not changed in place, before it becomes an
						// UploadFile action for the pending event.
						aBtn = new AlfaButton(aBtn);
						aBtn.Type = AlfaButtonType.Action;
						
						aBtn.Operation = ButtonOperation.UploadFile;
							aBtn.Tag1 = dcInfo;
						e.PendingEvent = new PresentationEvent(this, aBtn);
						e.PendingEvent.SenderControl = e.SenderControl;
						e.Type = PresentationEventType.None;

						// File holds comma-separated items, each either one extension or two parts
						// split by "|", where the second part is kept. For example "Excel|xlsx,
						// csv" gives FileExt "xlsx,csv". Items with three or more parts are
						// skipped.
						if (!string.IsNullOrEmpty(btnInfo.File))
							{
							var parts = new AlfaStrArray(btnInfo.File, ",");
							foreach (string item in parts)
								{
								string ext = item.Trim();
								var extArray = new AlfaStrArray(ext, "|");
								if (extArray.Count<=2)
									{
									if(extArray.Count > 1)
										ext = extArray[1];
									if (!string.IsNullOrEmpty(e.PendingEvent.FileExt))
										e.PendingEvent.FileExt += ",";
									e.PendingEvent.FileExt += ext;
									}
								}
							}
						}
					else
						{
						// A file-less import already ran in HandleADIFOperation, so here only the
						// earlier Control_Submit is replayed through the presentation manager
						// taken from e.Tag.
						invockButtonPessed = true;
						var appManager = e.Tag as AlfaPresentationManager;
						if (appManager != null)
							{
							bool preliminarMessage = !string.IsNullOrEmpty(e.Message) && e.Type == PresentationEventType.Message_Show;
							e.Type = PresentationEventType.None;
							if (e.PreviousEvent != null && e.PreviousEvent.Type == PresentationEventType.Control_Submit
							  && e.PreviousEvent.SenderControl  != null && e.PreviousEvent.SenderControl is AlfaControl)
								{
								var control1 = e.PreviousEvent.SenderControl as AlfaControl;
								appManager.HandleRegularButtonSubmit(e.PreviousEvent, control1);
								}
							// Restores the message display if a message existed before the
							// resubmit and is still set after it.
							if (preliminarMessage && !string.IsNullOrEmpty(e.Message))
								{
								e.Type = PresentationEventType.Message_Show;
								e.SubType = ButtonOperation.Message;
								}
							}
						}
					e.NeedRescan = false;
					}
				// Runs only after an export or a file-less import, and only when Tag1 is a
				// control. If that control's view has context class "CntxAdifJobs", its first
				// object is rescanned, the new job references are selected and passed back in Refs
				// and Arg, and a rescan is requested.
				if (invockButtonPessed == true && control != null)
					{
					// at first we do it for jobs
					try
						{
						var jobsView = control != null? control.View : null;
						if (jobsView != null && jobsView.ContextInstance != null && jobsView.ContextInstance.Class != null 
							&& jobsView.ContextInstance.Class.Name == "CntxAdifJobs")
							{
							AlfaPresentationObject jobObj = jobsView.GetFirstPresentationObject();
							if (jobObj != null)
								{
								jobObj.RescanObject();
								jobsView.SetSelection(jobsView.NewReferences);
								if (jobObj.NewReferences.Count > 0)
									{
									e.ActionInfo.Reference = jobObj.NewReferences[0];
									}
								e.Refs = jobsView.NewReferences;
								e.Arg = e.Refs;
								e.NeedRescan = true;
								}
							}
						}
					catch(Exception ex)
						{
						// A failed refresh is only logged, so the ADIF operation itself still
						// counts as done.
						LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex, false);
						}
					}
				}
			}
		private void HandleEventOperation(PresentationEvent e, AlfaButton aBtn)
			{
			// Event-trigger buttons go to the same class-operation handler with the
			// AEMF_TriggerEvent code.
			var handler = new PrideRen.PresentationEventHandlers.AlfaClassOperationButtonHandler(
							ButtonOperation.AEMF_TriggerEvent,
							this.ms, this.ContextReference, this.tmpFiles);
			handler.Process(e, aBtn);
			}
		//
		private void NavigateToExplorerNode(AlfaActionInfo anInfo)
			{
			// Walks the parent objects and sends Explorer_FindNextNode with Arg 1 to the first
			// explorer found; with no explorer parent nothing happens.
			PresentationObjectArray parents = new PresentationObjectArray();
			GetParentObjects(parents);
			for (int i = 0; i < parents.Count; i++)
				{
				if (parents[i] is AlfaPresentationExplorer)
					{
					AlfaPresentationExplorer explorer = (AlfaPresentationExplorer)parents[i];
					PresentationEvent newEvent = new PresentationEvent(this, PresentationEventType.Explorer_FindNextNode);
					newEvent.Arg = 1;
					explorer.FindNextNode(newEvent);
					return;
					}
				}
			}

		/// <summary>
		/// ClassName may carry a view name, which ParseClassName returns through viewName; an
		/// unknown class throws. For each selected reference, a new instance is created and given
		/// the preset values. OnDuplicateInstance is then called with the source reference as its
		/// extra argument, and a failure throws.
		/// </summary>
		protected virtual void DuplicateInstances(AlfaRefArray aSelection, AlfaActionInfo anInfo)
			{
			string viewName = "";
			string className = AlfaClass.ParseClassName(anInfo.ClassName, ref viewName);
			AlfaClass cl = ms.FindClassByName(className);
			if (cl == null)
				{
				throw new PrideRenException(String.Format(Tr.Translate("Class {0} has not been found."), className));
				}
			for (int i = 0; i < aSelection.Count; i++)
				{
				anInfo.Instance = ms.CreateInstance(cl, viewName);
				if (anInfo.Values != null)
					{
					PutInstanceValues(anInfo.Instance, anInfo.Values);
					}
				if (!ExecuteActionEvent("OnDuplicateInstance", anInfo, aSelection[i]))
					ThrowNewException();
				// NewReferences is cleared on each pass, so after the loop it holds only the last
				// non-empty result; duplicating three rows leaves one reference there.
				if (!anInfo.Reference.IsEmpty)
					{
					NewReferences.Clear();
					NewReferences.Add(anInfo.Reference);
					}
				}
			anInfo.AfterEdit = false;
			// Editing after creation is offered only for a single duplicate with EditAfterCreate
			// set and a view name given.
			if (aSelection.Count == 1 && anInfo.EditAfterCreate && anInfo.View != "")
				{
				anInfo.AfterEdit = true;
				}
			}
		/// <summary>
		/// All deletions share one in-memory transaction. bRes becomes true only when the loop
		/// completes, so any exception ends the transaction with false.
		/// </summary>
		protected virtual void DeleteInstances(AlfaRefArray aRefArray, AlfaActionInfo anInfo)
			{
			ms.StartInMemoryTransaction(true);
			bool bRes = false;
			try
				{
				for (int i = 0; i < aRefArray.Count; i++)
					{
					AlfaReference reference = aRefArray[i];
					anInfo.SetOperation(ButtonOperation.DeleteInstance);
					anInfo.Reference = reference;
					if (!ExecuteActionEvent("OnDeleteInstance", anInfo))
						ThrowNewException();
					reference = anInfo.Reference;
					// The OnDeleteInstance handler may replace the reference or change the
					// operation. The built-in cascade delete runs only if the reference is still
					// non-empty and the operation is still DeleteInstance.
					if (!reference.IsEmpty && anInfo.Operation == ButtonOperation.DeleteInstance)
						{
						AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this.ms);
						// CanDeleteInstance is checked before each cascade delete, and a refusal
						// throws with the accessor's error, which ends the whole transaction with
						// false.
						if (!accessor.CanDeleteInstance(reference))
							{
							throw new AlfaSolutionException(accessor.Error);
							}
						this.ms.DeleteInstanceCascade(reference);
						}
					}
				bRes = true;
				}
			finally
				{
				this.ms.EndInMemoryTransaction(bRes, false);
				}
			}
		/// <summary>
		/// Works like DeleteInstances, but the OnDetachInstance handler does all the work; nothing
		/// is removed here.
		/// </summary>
		protected virtual void DetachInstances(AlfaRefArray aRefArray, AlfaActionInfo anInfo)
			{
			ms.StartInMemoryTransaction(true);
			bool bRes = false;
			try
				{
				for (int i = 0; i < aRefArray.Count; i++)
					{
					AlfaReference reference = aRefArray[i];
					anInfo.SetOperation(ButtonOperation.Detach);
					anInfo.Reference = reference;
					if (!ExecuteActionEvent("OnDetachInstance", anInfo))
						ThrowNewException();
					}
				bRes = true;
				}
			finally
				{
				this.ms.EndInMemoryTransaction(bRes, false);
				}
			}
		protected virtual void AddInstances(AlfaRefArray aRefArray, AlfaActionInfo anInfo)
			{
			// For AddGroup the whole selection goes to the handler in one call through RefBlock,
			// and NewReferences is then taken from the RefBlock as the handler left it.
			if (anInfo.Operation == ButtonOperation.AddGroup)
				{
				anInfo.RefBlock.Set(aRefArray);

				if (!ExecuteActionEvent("OnAddInstance", anInfo))
					ThrowNewException();
				NewReferences.Set(anInfo.RefBlock);
				return;
				}
			NewReferences.Clear();
			for (int i = 0; i < aRefArray.Count; i++)
				{
				anInfo.Reference = aRefArray[i];

				if (!ExecuteActionEvent("OnAddInstance", anInfo))
					ThrowNewException();
				// Outside group mode the handler runs once per reference; a reference it empties
				// is not added to NewReferences.
				if (!anInfo.Reference.IsEmpty)
					{
					NewReferences.Add(anInfo.Reference);
					}
				}
			}
		/// <summary>
		/// Scans the object definition for a method that matches both type and name. A match
		/// without MethodInfo does not stop the scan, so a later duplicate can still return true.
		/// </summary>
		public bool HasMethod(string aMethodType, string aName)
			{
			for (int i = 0; i < objDef.Methods.Count; i++)
				{
				AlfaMethod method = objDef.Methods[i];
				if (method.Type == aMethodType)
					{
					if (method.Name != aName)
						continue;
					if (method.MethodInfo != null)
						return true;
					}
				}
			return false;
			}
		/// <summary>
		/// Uses the same view-first lookup as event execution, so it reports true only if that
		/// lookup finds a runnable method.
		/// </summary>
		public bool HasHandlerMethod(string aViewMethodType, string aMethodType)
			{
			AlfaPOCodeHandler ch = null;
			AlfaMethod method = null;
			GetCodeHandler(ref ch, ref method, aViewMethodType, aMethodType);

			if (ch != null && ch.CodeExecutor != null && method != null && method.MethodInfo != null)
				{
				return true;
				}
			return false;
			}
		
		public AlfaPresentationSelector GetParentSelector()
			{
			// Looks for a parent inplace-selector view whose activator is a view. It returns the
			// first control in that activator whose presentation object is a selector, else null.
			PresentationObjectArray parents = new PresentationObjectArray();
			GetParentObjects(parents);
			for (int i = 0; i < parents.Count; i++)
				{
				if (parents[i] is AlfaView)
					{
					AlfaView activatorView = parents[i] as AlfaView;
					if (activatorView.ViewType == AlfaViewType.InplaceSelector)
						{
						if (activatorView.Activator is AlfaView)
							{
							AlfaControlArray controls =	((AlfaView)activatorView.Activator).GetAllControls();
							for (int j = 0; j < controls.Count; j++)
								{
								if (controls[j].PresentationObject is AlfaPresentationSelector)
									return (AlfaPresentationSelector)controls[j].PresentationObject;
								}
							}
						}
					}
				}
			return null;
			}
		


		public bool CodeExecutorDefined()
			{
			return codeHandler != null && codeHandler.CodeExecutor != null;
			}
		public virtual bool InitObject()
			{
			// Returns true when events are blocked, when no code executor exists, or when
			// OnInitObject is absent; false comes only from a recorded error.
			if (BlockEventCalls)
				return true;
			Clear();
			if (!CodeExecutorDefined())
				return true;
			Type type = codeHandler.CodeExecutor.AssemblyClass;
			if (type == null)
				return true;
			// OnInitObject is looked up by name on the compiled assembly class, not through the
			// object definition's method list.
			MethodInfo method = type.GetMethod("OnInitObject");
			if (method != null)
				{
				object[] parameters = new object[1];
				parameters[0] = this;
				try
					{
					// The base instance is read first so the init code sees current data.
					if (!baseReference.IsEmpty)
						ReadActualInstance(baseReference);
					codeHandler.CodeExecutor.Execute(ms.Context, method, parameters);
					}
				catch (Exception e)
					{
					errorState.Set(e, AppError.Error);
					}
				if (errorState.IsError)
					return false;
				return true;
				}
			return true;
			}
		public virtual void OnCreateBookmark(AppBookMark bm)
			{
			if (BlockEventCalls)
				return;
			AlfaPOCodeHandler methodHandler = null;
			AlfaMethod method = null;
			GetCodeHandler(ref methodHandler, ref method, "OnCreateBookmark", "");

			if (methodHandler != null && methodHandler.CodeExecutor != null && method != null && method.MethodInfo != null)
				{
				object[] parameters = new object[2];
				parameters[0] = this;
				parameters[1] = bm;
				this.SetOriginalContext();
				try
					{
					methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
					}
				catch (Exception e)
					{
					errorState.Set(e, AppError.Error);
					}
				finally
					{
					this.RemoveOriginalContext();
					}
				return;
				}
			}
		public virtual void OnConfig()
			{
			AlfaPOCodeHandler methodHandler = null;
			MethodInfo method = null;
			GetNativeCodeHandler(ref methodHandler, ref method, "OnConfig");

			if (methodHandler != null && methodHandler.CodeExecutor != null && method != default(MethodInfo) && method != null)
				{
				object[] parameters = new object[1];
				parameters[0] = this;
				this.SetOriginalContext();
				try
					{
					methodHandler.CodeExecutor.Execute(ms.Context, method, parameters);
					}
				catch (Exception e)
					{
					this.CaptionBarException = e;
					}
				finally
					{
					this.RemoveOriginalContext();
					if(errorState.Exception != null)
						{
						this.CaptionBarException = errorState.Exception;
						errorState.Clear();
						}
					}
				return;
				}
			}
		public virtual bool GetObjectData()
			{
			if (BlockEventCalls)
				{
				this.OnConfig();
				return true;
				}
			Clear();
			AlfaPOCodeHandler methodHandler = null;
			AlfaMethod method = null;
			GetCodeHandler(ref methodHandler, ref method, "OnGetPresentationData", "OnGetData");

			if (methodHandler != null && methodHandler.CodeExecutor != null && method != null && method.MethodInfo != null)
				{
				object[] parameters = new object[1];
				parameters[0] = this;
				SetOriginalContext();
				try
					{
					methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
					}
				catch (Exception e)
					{
					errorState.Set(e, AppError.Error);
					}
				finally
					{
					this.RemoveOriginalContext();
					if (errorState.Exception != null)
						{
						this.CaptionBarException = errorState.Exception;
						errorState.Clear();
						}
					}
				return true;
				}
			return true;
			}
		public virtual void SaveRunTimeSettings()
			{
			if (BlockEventCalls)
				return;
			// A new settings object is built on each call, holding the base reference, the inplace
			// selector settings and whether the action button is visible.
			runTimeSettings = new PORunTimeSettings(id);
			runTimeSettings.BaseReference = baseReference;
			if (inplaceSelector != null)
				runTimeSettings.IPSSettings = inplaceSelector.GetSelectorSettings();
			if (actionButton != null)
				runTimeSettings.ShowActionButton = actionButton.Visible;
			else
				runTimeSettings.ShowActionButton = false;
			errorState.Clear();
			AlfaPOCodeHandler methodHandler = null;
			AlfaMethod method = null;
			GetCodeHandler(ref methodHandler, ref method, "OnSaveRunTimeSettings", "");

			if (methodHandler != null && methodHandler.CodeExecutor != null && method != null && method.MethodInfo != null)
				{
				object[] parameters = new object[1];
				parameters[0] = this;
				SetOriginalContext();
				try
					{
					methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
					}
				catch (Exception e)
					{
					// ActionEnableException is rethrown to the caller; any other error is only
					// stored as a message in errorState.
					e = this.GetException(e);
					if (e is ActionEnableException)
						throw e;
					errorState.SetError(e.Message);
					}
				finally
					{
					this.RemoveOriginalContext();
					}
				}
			}
		public virtual void RestoreRunTimeSettings()
			{
			}
		public virtual bool ExecuteActionEvent(string aMethodType, AlfaActionInfo anInfo)
			{
			return ExecuteHandlerEvent(aMethodType, anInfo, null);
			}
		public virtual bool ExecuteActionEvent(string aMethodType, AlfaActionInfo anInfo, object anArg)
			{
			// The single extra argument is wrapped so the handler gets (this, anInfo, anArg).
			object[] extArgs = new object[1];
			extArgs[0] = anArg;
			return ExecuteHandlerEvent(aMethodType, anInfo, extArgs);
			}
		protected virtual void GetNativeCodeHandler(ref AlfaPOCodeHandler aCodeHandler, ref MethodInfo aMethod, string aMethodName)
			{
			if (_creatorView != null)
				{
				_creatorView.GetNativeCodeHandler(ref aCodeHandler, ref aMethod, aMethodName);
				return;
				}
			else if (view != null)
				{
				aCodeHandler = this.view.codeHandler;

                if (aCodeHandler != null && aCodeHandler.CodeExecutor != null && aCodeHandler.CodeExecutor.AssemblyClass != null)
                {
                    Type aType = aCodeHandler.CodeExecutor.AssemblyClass;
                    MethodInfo[] mInfo = aType.GetMethods();
                    foreach (MethodInfo item in mInfo)
                    {
                        if (item.Name.Equals(aMethodName))
                        {
                            aMethod = item;
                            return;
                        }
                    }
                }
			}
			{
				aCodeHandler = this.codeHandler;

                if (aCodeHandler != null && aCodeHandler.CodeExecutor != null && aCodeHandler.CodeExecutor.AssemblyClass != null)
                {
                    Type aType = aCodeHandler.CodeExecutor.AssemblyClass;
                    MethodInfo[] mInfo = aType.GetMethods();
                    foreach (MethodInfo item in mInfo)
                    {
                        if (item.Name.Equals(aMethodName))
                        {
                            aMethod = item;
                            return;
                        }
                    }
                }
			}
			}
		protected virtual void GetCodeHandler(ref AlfaPOCodeHandler aCodeHandler, ref AlfaMethod aMethod, string aViewMethodType, string aPOMethodType)
			{
			if (_creatorView != null)
				{
				aMethod = _creatorView.FindControlMethodByType(_creatorControl, aViewMethodType);
				if (aMethod != null)
					{
					aCodeHandler = _creatorView.codeHandler;
					return;
					}
				}
			if (view != null)
				{
				aMethod = view.FindControlMethodByType(control, aViewMethodType);
				if (aMethod != null)
					{
					aCodeHandler = view.codeHandler;
					return;
					}
				}
			if (string.IsNullOrEmpty(aPOMethodType))
				aPOMethodType = aViewMethodType;
			if (objDef != null)
				aMethod = objDef.Methods.FindByType(aPOMethodType);
			aCodeHandler = this.codeHandler;
			}
		public virtual bool ExecuteHandlerEvent(string aMethodType, AlfaActionInfo anInfo, object[] extArgs)
			{
			if (BlockEventCalls)
				return true;
			errorState.Clear();
			AlfaPOCodeHandler methodHandler = null;
			AlfaMethod method = null;
			GetCodeHandler(ref methodHandler, ref method, aMethodType, "");

			if (methodHandler != null && methodHandler.CodeExecutor != null && method != null && method.MethodInfo != null)
				{
				int ac = 0;
				if (extArgs != null)
					ac = extArgs.Length;
				object[] parameters = new object[2 + ac];
				parameters[0] = this;
				parameters[1] = anInfo;
				for (int i = 0; i < ac; i++)
					{
					parameters[i + 2] = extArgs[i];
					}
				// The original context is set for the user code and always removed in finally,
				// even when the call throws.
				SetOriginalContext();
				try
					{
					methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
					}
				catch (Exception e)
					{
					e = this.GetException(e);
					if (e is ActionEnableException)
						throw e;
					errorState.SetError(e.Message);
					}
				finally
					{
					this.RemoveOriginalContext();
					}
				if (errorState.IsError)
					return false;
				return true;
				}
			return true;
			}

		public virtual bool ExecuteButtonHandlerEvent(AlfaActionInfo anInfo)
			{
			if (BlockEventCalls)
				return true;
			errorState.Clear();
			// Returns true without doing anything when there is no button or the button names no
			// assembly.
			if (anInfo.Button == null || string.IsNullOrWhiteSpace(anInfo.Button.AssemblyName) 
				|| string.IsNullOrWhiteSpace(anInfo.Button.AssemblyName) )
				return true;
			try
				{
				// A button-specific code handler loads its executor from the assembly manager and
				// runs the button's own method. Errors are handled as in ExecuteHandlerEvent.
				AlfaButtonCodeHandler btnHandler = new AlfaButtonCodeHandler(this, anInfo);
                btnHandler.InitCodeExecutor(ModelSource.AssemblyManager);
				btnHandler.ExecuteButtonMethod();
				}
			catch (Exception e)
				{
				e = this.GetException(e);
				if (e is ActionEnableException)
					throw e;
				this.errorState.SetError(e.Message);
				}
			if (errorState.IsError)
				return false;
			return true;
			}

		public virtual void OnClose(bool bRes)
			{
			if (BlockEventCalls)
				return;
			errorState.Clear();
			// Looks only in the object definition, not the views. Exceptions from the close code
			// are not caught here.
			AlfaMethod aMethod = objDef.Methods.FindByType("OnClose");
			if (CodeExecutorDefined() && aMethod != null && aMethod.MethodInfo != null)
				{
				object[] parameters = new object[2];
				parameters[0] = this;
				parameters[1] = bRes;
				codeHandler.CodeExecutor.Execute(ms.Context, aMethod.MethodInfo, parameters);
				}
			}
		public virtual bool OnGetSelector(AlfaActionInfo anInfo)
			{
			// The object's selector info is copied and then cleared, and its base reference is
			// reset to this object's before the button settings are applied.
			anInfo.SelectorInfo = new AlfaSelectorInfo(selectorInfo);
			var btn = anInfo.Button;
			anInfo.SelectorInfo.Clear();
			anInfo.SelectorInfo.BaseReference = this.baseReference;
			if (btn != null)
				{
				anInfo.SelectorInfo.MultiSelect = btn.MultiSelect;
				// A single-select button with a class operation that names a relation property
				// becomes multi-select when that property is reference-valued.
				if (!btn.MultiSelect)
                	{
                    var cOperation = btn.Tag as ClassOperation;
					if(cOperation!= null && !string.IsNullOrWhiteSpace(cOperation.RelationProp))
						{
						AlfaProperty prop = ms.FindPropertyByName(cOperation.RelationClass, cOperation.RelationProp);
						anInfo.SelectorInfo.MultiSelect = prop.Type == AlfaValueType.Reference;
						}
					}
				// With ApplyTo "Selection" the selector is based on the action's reference instead
				// of this object's.
				if (btn.ApplyTo == "Selection")
					{
					anInfo.SelectorInfo.BaseReference = anInfo.Reference;
					}
				}
			return ExecuteActionEvent("OnGetSelector", anInfo);
			}
		public virtual bool OnMasterPropertyValueChanged(AlfaActionInfo anInfo)
			{
			return ExecuteActionEvent("OnMasterPropertyValueChanged", anInfo);
			}
		public bool OnPutControlData()
			{
			AlfaPOCodeHandler methodHandler = null;
			AlfaMethod method = null;
			GetCodeHandler(ref methodHandler, ref method, "OnPutControlData", "");
			if (method == null || method.MethodInfo == null)
				{
				return true;
				}
			object[] parameters = new object[2];
			parameters[0] = view;
			parameters[1] = control;
			SetOriginalContext();
			try
				{
				methodHandler.CodeExecutor.Execute(ms.Context, method.MethodInfo, parameters);
				}
			catch (Exception e)
				{
				e = GetException(e);
				if (e is ActionEnableException)
					throw e;
				errorState.SetError(e.Message);
				}
			finally
				{
				this.RemoveOriginalContext();
				}
			if (errorState.IsError)
				return false;
			return true;
			}

		public string GetDetailsHtml(AlfaReference aRef)
			{
			if (BlockEventCalls)
				return "";
			if (aRef.IsEmpty)
				return "";
			return "";
			}
		#endregion Public Methodes
		#region Protected Methodes
		protected virtual void AfterCreateAllButtons()
			{
			AlfaButtonArray btnArray = new AlfaButtonArray();
			this.rootButton.GetAllChildren(btnArray);
			for (int i = 0; i < btnArray.Count; i++)
				{
				if (!string.IsNullOrEmpty(btnArray[i].Picture))
					{
					AlfaViewMapEntry entry = ms.Solution.GetViewMapEntry("Picture", btnArray[i].Picture);
					if(entry!= null)
						btnArray[i].Picture = entry.Target;
					}
				}
			}
		#endregion Protected Methodes
		}
	}
