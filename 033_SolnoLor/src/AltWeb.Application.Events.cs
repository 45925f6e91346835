using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Web;
using System.Drawing.Imaging;
using System.Linq;
using AlfaCore;
using QuanoLix;
using TelbeVo;
using PrideRen;

namespace SolnoLor
{
	public partial class ApplicationContentProvider: Common.ContentProvider
	{
		#region ADIF events
		protected PresentationEvent HandleADIFOperation(PresentationEvent ev)
		{
			AlfaPresentationObject ao = ev.Sender as AlfaPresentationObject;
			if(ao == null) return null;
			ao.PreprocessEvent(ev);
			AlfaButton but = ev.ActionInfo.Button;
			if(but.Tag == null)
			{
				if(ev.Type == PresentationEventType.Message_Show) return ev;
				return null;
			}
			if(but.Tag != null)
			{
				bool needView = false;
				ADIF_Button adifBut = but.Tag as ADIF_Button;
				AlfaDataCaptureInfo dataCaptureInfo = but.Tag1 as AlfaDataCaptureInfo;
				AlfaControl aCtrl = but.Tag1 as AlfaControl;
				if(adifBut.Type.Equals("Export"))
				{
					but = new AlfaButton();
					but.Type = AlfaButtonType.Action;
					but.Operation = ButtonOperation.OpenDocument;
					but.Tag1 = dataCaptureInfo;
					ev = new PresentationEvent(ao, PresentationEventType.Download_File);
					ev.ActionInfo = new AlfaActionInfo(but);
					ev.ActionInfo.ResultFile = adifBut.File;
					ev.NeedRescan = false;
					needView = true;
				}
				else
				{
					if(adifBut.FileRequired)
					{
						but = new AlfaButton(but);
						but.Type = AlfaButtonType.Action;
						but.Operation = ButtonOperation.UploadFile;
						but.Tag1 = dataCaptureInfo;
						PresentationManager.PendingEvent = new PresentationEvent(ao, but);
						PresentationManager.PendingEvent.FileExt = adifBut.File;
						PresentationManager.PendingEvent.SenderControl = ev.SenderControl;
						ev.Type = PresentationEventType.None;
					}
					else
					{
						needView = true;
						bool needShowMsg = (!string.IsNullOrEmpty(ev.Message) && ev.Type == PresentationEventType.Message_Show);
						ev.Type = PresentationEventType.None;
						if(ev.PreviousEvent != null && ev.PreviousEvent.Type == PresentationEventType.Control_Submit)
						{
							if(ev.PreviousEvent.SenderControl != null && ev.PreviousEvent.SenderControl is AlfaControl) ///Se personifica el AlfaControl (que puede no ser un AlfaForm)
							{
								AlfaControl acr = ev.PreviousEvent.SenderControl as AlfaControl;
								PresentationManager.HandleEvent(ev.PreviousEvent);
								if(acr.Type == "Button" && acr.ControlDef.TreeRescan)
									RescanApplication(ev); ///que hace rescan completo de la apliacion (desencadena toda la maquinaria de postrequest)
								else
									UpdateViewAfterSubmit(acr);
							}
						}
						if(needShowMsg && !string.IsNullOrEmpty(ev.Message))
						{
							ev.Type = PresentationEventType.Message_Show;
							ev.SubType = ButtonOperation.Message;
						}
					}
					ev.NeedRescan = false;
				}
				if(needView && aCtrl != null)
				{
					try
					{
						AlfaView av = aCtrl.View;
						if(av != null && av.ContextInstance != null && av.ContextInstance.Class != null && av.ContextInstance.Class.Name == "CntxAdifJobs")
						{
							AlfaPresentationObject apo = av.GetFirstPresentationObject();
							if(apo != null)
							{
								apo.RescanObject();
								av.SetSelection(av.NewReferences);
								if(apo.NewReferences.Count > 0) ev.ActionInfo.Reference = apo.NewReferences[0];
								ev.Refs = av.NewReferences;
								ev.Arg = ev.Refs;
								UpdateViewAfterSubmit(aCtrl);
							}
						}
					}
					catch(Exception ex)
					{
						LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
					}
				}
			}
			else
			{
				return null;
			}
			return ev;
		}//HandleADIFOperation
		#endregion ADIF events

		#region	ADIF Import/Export events
		///Llama a un Externo que Importa o Extrae información de una tabla dada
		protected PresentationEvent HandleADIFImportExportEvent(PresentationEvent ev)
		{
			switch(ev.Type)
			{
				case PresentationEventType.ADIF_StandardExport:
					///Lanza figuración de una tabla
					string res = (string)ev.Result;
					if(string.IsNullOrEmpty(res)) return null;
					AlfaStrArray argus = new AlfaStrArray(res, ':');
					if(argus.Count < 2) return null;
					AlfaReference aRef = new AlfaReference(argus[0]);
					if(aRef.IsEmpty) return null;
					string group = argus[1];
					if(argus.Count > 2) group += ":" + argus[2];
					string fileName = ADIF_SchemeManager.GenerateDataTemplate(App.ModelSource, aRef, group);
					string name = App.ModelSource.Context.GetStrValue(aRef, "NAME");
					if(!string.IsNullOrEmpty(fileName))
					{
						AlfaPresentationObject ao = ev.Sender as AlfaPresentationObject;
						AlfaButton but = new AlfaButton();
						but.Name = PresentationEventType.ADIF_StandardExport.ToString();
						but.Type = AlfaButtonType.Action;
						but.Operation = ButtonOperation.OpenDocument;
						ev = new PresentationEvent(ao, PresentationEventType.Download_File);
						ev.ActionInfo = new AlfaActionInfo(but);
						ev.ActionInfo.ResultFile = fileName;
						ev.ActionInfo.ItemImage = (name + "_" + System.DateTime.Now.ToFileTimeUtc().ToString()).Replace(".", "_") + ".zip";
						ao.TmpFiles.Add(fileName);
						ev.NeedRescan = false;
						return ev;
					}
					break;
				case PresentationEventType.ADIF_StandardImport:
					AlfaPresentationObject ap = ev.Sender as AlfaPresentationObject;
					AlfaButton b = new AlfaButton();
					b.Name = PresentationEventType.ADIF_StandardImport.ToString();
					b.Type = AlfaButtonType.Action;
					b.Operation = ButtonOperation.UploadFile;
					PresentationManager.PendingEvent = new PresentationEvent(ap, b);
					PresentationManager.PendingEvent.FileExt = "";//No acepta aún tipo de archivo
					ev.Type = PresentationEventType.None;
					ev.NeedRescan = false;
					break;
			}///switch type
			return null;
		}		
		#endregion ADIF Import/Export events
		
		#region helpers
		private void SaveSubsessionForNewWindowOrTab(PrideRen.PresentationEvent ev)
		{
			string url = (ev.Arg as string).ToLowerInvariant(); //ej applicationpreview.aspx?sessionid=5d813a83-3451-48a0-859f-1d027a590c4f&startjob=0k1311upolm4frsw&js_var=MW&mode=3&res=831x877&viewChange=Left&ParentControlViewBackRef=0k11s300xoqpcr5o:0k11s2zgm0qpckv4:0k118k5oipi2sbdr&primary_ref=0k118k5othqks4bx&js_object=msgFormMsgBoxMessageBox&p_mod=NO&modalframetype=2&change_mng=00iz5w3ixsqksatw:001ik000imx0m7kk&subsessionid=MW
				
				// hay que determinar si de verdad es una que abre ventana nueva o pestaña a partir de url.
				// miramos si es del tipo 'xx.aspx'
				int index = url.IndexOf(".aspx");
				if(index > 0)
				{
					// aislamos la primera parte
					url = url.Substring(0, index);
					index = url.LastIndexOf("/");
					
					if(index >= 0)
						url = url.Substring(index + 1, url.Length - index - 1);
						
					string toCheck = "application,dd,designtest,designtestsys,expand,externalacces,home,openfile,perftest,ppa,view,devexp,diagramlayouteditor";
					if(toCheck.Split(',').Contains(url))
						Common.SubSession.SaveSubsessionForNewWindowOrTab(session, subSession);
						
				}
		}
		protected void RemoveExternalVarsFromUrl()
		{
			if(!string.IsNullOrEmpty(PageUrl))
			{
				NameValueCollection nvColl = WebUtils.GetUrlParams(PageUrl);
				if(nvColl.Count == 0) return;
				string extVarKey = "_externalVars_";
				if(nvColl[extVarKey] != null)
				{
					//Obtenemos página origen
					Uri url = new Uri(PageUrl);
					string aPage = "Application.aspx";
					if(url.Segments.Length > 0)
					{
						string segP = url.Segments[url.Segments.Length - 1];
						if(segP.ToLower().EndsWith(".aspx"))
							aPage = segP;
					}
					nvColl.Remove(extVarKey);
					string query = WebUtils.GetQueryFromParams(nvColl);
					ReplaceUrl(aPage, query);
				}
			}
		}
		#endregion helpers
		
		///Envía un mensaje
		///Solo para mobile en push notifications y requests directos
		protected void ShowMobileAppMessage(PresentationEvent ev, string aMessage)
		{
			PresentationEvent mev = new PresentationEvent(ev.Sender, PresentationEventType.Message_Show);
			mev.EventMessage = new EventMessage(aMessage);
			mev.EventMessage.MessageType = MessageType.MobileState;
			CreateMessageFormFromEvent(mev);
		}//ShowMobileAppMessage

		#region datatable events
		protected PresentationEvent HandleDataTableEvent(PresentationEvent ev)
		{
			AlfaPresentationDataTable aDT = ev.Sender as AlfaPresentationDataTable;
			if(aDT == null) return null;
			DataTableControl.HandleEvent(this, ev);
			return null;
		}
		#endregion datatable events
		
		///Para los eventos que puedan tener más restricciones que ProcessingEvent
		///A parte de la propia gestion de eventos
		protected void CheckEventConflict(PresentationEvent ev)
		{
			if(PresentationManager == null) return;
			PresentationManager.CheckEventConflict(ev);
		}
		
		#region GPStartView/CreateObject
		private void NavigateGuideViewCreateObjectLinkTarget(PresentationEvent ev, GuideViewLinkDef linkDef)
		{
			//Ahora en un PPA es siempre el principal.
			ev.ActionInfo.View = linkDef.AppLinkDestination.ToString() + ":" + linkDef.ObjectName;
			//Hemos de construir después de asignarle la view
			string url = ControlRenderingHelper.CreateViewNavigationLink(this, "Application.aspx", ev.ActionInfo, 0, "");
			string navScript = string.Format("document.location.href = \"{0}\"", url);
			AddContentObject(null, null, navScript);
			AlfaCore.GPStartView.CreateObjectConstants.SetReference(ev.ActionInfo.Reference, App.Globals);
		}
		#endregion GPStartView/CreateObject
		
		#region SpecificInplaceEditObjectView
		private void StartGenericInplaceEditObjectView(PresentationEvent ev)
		{
			AlfaView aView = null;
			AlfaView aCtrlView;
			AlfaProfileToolBar aProfileToolBar = null;
			if(ev.Sender is AlfaPresentationProfile)
			{
				AlfaPresentationProfile aProfile = ev.Sender as AlfaPresentationProfile;
				aView = aProfile.AttributeView;
				aCtrlView = aProfile.View;
			}
			else
			{
				aView = ev.Sender as AlfaView;
				aCtrlView = aView;
				
			}
			//Value controls are always in the same view of the Profile (probably a subview) and the Profile itself.
			//Of course these value controls have in the same way the ink to the context of the Profile it self so we can
			//track the First ProfileToolbar (only one) upper in the view hierarchy to know the context for future evaluation
			//of third party value controls.		

			aProfileToolBar = null;

			AlfaControlArray aControls = aCtrlView.GetAllControls();
			for(int i = 0; i < aControls.Count; i++)
			{
				AlfaControl aControl = aControls[i];
				if(aControl.PresentationObject != null && (aControl.PresentationObject is AlfaProfileToolBar))
				{
					aProfileToolBar = aControl.PresentationObject as AlfaProfileToolBar;
					break;
				}
			}//for

			AlfaClass aClass = aView.ModelSource.FindClassById(aView.BaseReference.ClassId);
			string jsVarName = (string)ev.Arg;
			ObjectViewInplaceEditHelper.MakeEventEdit(ev, aProfileToolBar, aClass.Name);
			ObjectViewInplaceEditHelper.SetEventValueControlId(ev, jsVarName);
			AlfaControl aValueCtrl = aView.FindControlById(jsVarName);
			string attname = aValueCtrl.PropertyName;
			ObjectViewInplaceEditHelper.SetEventPropName(ev, attname);
			PreprocessManagerEvent(ev);

			PresentationManager.HandleEvent(ev);
			IPresentationObject presentationObject = PresentationManager.GetCurrentPresentationObject();

			HandlePresentationManagerResponse(ev);
		}//StartGenericInplaceEditObjectView
		
		private void EndGenericInplaceEditObjectView(PresentationEvent ev)
		{
			if(ev.Sender == null) return;
			IPresentationObject current = PresentationManager.GetCurrentPresentationObject(); ///is the Editor
			bool ok = ev.IsResultPositive;
			bool cancel = !ok;
			AlfaWizard wizard = (current is AlfaWizard ? current as AlfaWizard : null);
			string jsVarName = ev.XmlAttributes["js_var_name"];
			
			ev.Type = (current is AlfaWizard ? (ok ? PresentationEventType.Wizard_Forward : PresentationEventType.Wizard_Back) : PresentationEventType.EndGenericInplaceEdit);
			//Grid fix for grid (it is not treated as other generic editors to be placed as immediate child of the view
			if(ok)
			{
				ViewPanel.PutControlValues((ev.Sender as AlfaView), ev);
			}
			
			ev.Arg = ok;
			
			PresentationManager.HandleEvent(ev);
			//Hemos de salir tb si está pendiente continuación del wizard
			if(!(ev.Type != PresentationEventType.Wizard_Message_Show &&
			ev.Type != PresentationEventType.Wizard_CancelStepMessage_Show &&
			ev.Type != PresentationEventType.Editor_Validation_Error) ||
			ev.Type == PresentationEventType.Message_Show)
			{
				ObjectViewInplaceEditHelper.SetInplaceMessageEvent(ev);
				ev.XmlAttributes["src"] = GenericControl.InplaceEditing.Source.Dataset.ToString();//Vieprofile normalmente 
				ev.XmlAttributes["after_edt_msg_client_script"] = jsVarName + ".FocusControl()";
				CreateMessageFormFromEvent(ev);
				ok = false;
			}

			ev.NeedRescan = ok || cancel;
		}//EndGenericInplaceEditObjectView
	
		private void HandleGenericInplaceEditObjectViewEditorMessage(PresentationEvent ev)
		{
			AddContentObject("", null, ev.XmlAttributes["after_edt_msg_client_script"]);
		}
		#endregion SpecificInplaceEditObjectView


		#region DevExpress timer
		private static readonly string[] _devExpressToggleActions = new string[] { "ShowDataInTable", "ShowChart", "ShowGrandTotals" };
		private static readonly string[] _uncompressedExportFileExtensions = new string[] { ".html", ".xls", ".xlsx", ".vsd", ".ppt", ".ppt2", ".pptx", ".pdf", ".docx" };
		#endregion DevExpress timer


		#region ExportContextData pruning
		/// <summary>
		/// Removes export context data older than 10 minutes, except for the excluded item ID.
		/// Should be called in a Thread, as there is a little synchronization to ensure ConcurrentDictionary program correctness,
		/// but it isnt really so important as it is for blob cleanup.
		/// </summary>
		internal static void PruneOldDataIfNecessary(string anExcludedId)
		{
			var dict = AlfaRunTimeEnv.ExportContextData;
			var tenMinutes = TimeSpan.FromMinutes(10);
			var toRemove = new List<string>();
			foreach (var key in dict.Keys.Where(tk => tk != anExcludedId))
			{
				// If we get a key, we should get an item in TryGetValue, in all normality
				if (!dict.TryGetValue(key, out var value)) continue;
				// If which was in the dictionary is more than 10 minutes I'll throw it away
				if (DateTime.UtcNow - value.CreationDateTimeUTC > tenMinutes)
					toRemove.Add(key);
			}

			foreach (var key in toRemove)
				dict.TryRemove(key, out _);
		}
		#endregion
	}
}
