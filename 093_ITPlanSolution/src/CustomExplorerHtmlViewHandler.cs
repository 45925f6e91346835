/*
 * Builds the caption and the HTML page shown for a model object in an explorer view. OnEnterView
 * sets the view caption from the class caption and the object's Caption. Workflow steps get their
 * own caption format. OnGetNodeHtml picks a visualization template: the step template for workflow
 * steps, or the class visualization item for any other class. It renders that template through
 * CustomExplorerNodeHtmlTemplate with the enabled menu buttons and a set of @-parameters, writes
 * the HTML to a temp file and returns the file's relative path. For workflow steps, EnableButtons
 * runs before the button loop, because it decides which menu buttons are enabled, and only enabled
 * ones reach the template.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Collections.Specialized;
using Syncfusion.XlsIO;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;
using ZendeLin;
namespace ITPlanSolution
{
/// <summary>
/// Handles the OnEnterView and OnGetPresentationData view events named in its AlfaMethod
/// attributes.
/// </summary>
[AlfaClass("ViewHandler"), ]
public class CustomExplorerHtmlViewHandler : AlfaExecutable
{
	public CustomExplorerHtmlViewHandler()
	{
	}

	[AlfaMethod("ViewHandler", "OnEnterView"), ]
	public void OnEnterView(IAlfaView aView)
	{
		AlfaReference aRef = aView.BaseReference;
		string sClassName = Cntx.ModelSource.GetClassName(aRef);
		string sClassCaption = sClassName;
		// The class caption falls back to the plain class name when the class has no Caption of
		// its own.
		AlfaClass anClass = Cntx.ModelSource.FindClassByName(sClassName);
		if (!string.IsNullOrEmpty(anClass.Caption))
			sClassCaption = anClass.Caption;
		string sCaption = Cntx.GetStrValue(aRef, "Caption");
		// For a workflow step with caption "Approve", the result is the translated "Workflow
		// Activity {0}" filled with "Approve". Other classes get the translated class caption, a
		// space, then the object's caption.
		if (sClassName == "WorkflowStep")
		{
			aView.Caption = string.Format(SolTr.Translate("Workflow Activity {0}"), sCaption);
			return;
		}
		
		aView.Caption = SolTr.Translate(sClassCaption) + " " + sCaption;
	}

	[AlfaMethod("ViewHandler", "OnGetPresentationData"), ]
	public void OnGetNodeHtml(AlfaPresentationHtml anObject)
	{
		try
		{
			// HtmlText is cleared first, so every early return below leaves an empty page.
			anObject.HtmlText = "";
			AlfaReference aPORef = anObject.BaseReference;
			AlfaReference userRef = Cntx.ModelSource.User.Reference;
			
			AlfaInstance anInst = Cntx.ModelSource.GetInstance(aPORef);
			string userName = Cntx.GetStrValue(aPORef, "Name");
			string stereotype = Cntx.GetStrValue(aPORef, "Stereotype");
			string className = anInst.Class.Name;
			
			// The stereotype is appended after a colon, so a class "Server" with stereotype "Web"
			// is looked up as "Server:Web". Only the non-step branch uses this combined name.
			if (!string.IsNullOrEmpty(stereotype))
				className += ":" + stereotype;
			
			string visItem = "";
			WorkflowVisualizationInfo visInfo = null;
			// This check uses the bare class name, so a stereotype never keeps a workflow step out
			// of this branch.
			if (anInst.Class.Name == "WorkflowStep")
			{
				// Reads the step's workflow and takes the step's template name from its
				// visualization info. visInfo is set only here, which later switches on the
				// workflow buttons.
				AlfaReference wfRef = Cntx.GetRefValue(anInst, "Workflow");
				visInfo = AlfaWorkflow.ReadWorkflow(Cntx, wfRef).GetStepVisualization(anObject.BaseReference);
				visItem = visInfo.StepTemplate;
			}
			else
			{
				if (anInst != null && anInst.Class != null)				
					visItem = Cntx.ModelSource.Solution.GetClassVisualizationItem(className);
			}
			// A missing template name, an unknown visualization item or empty content each end the
			// call with HtmlText still empty.
			if (string.IsNullOrEmpty(visItem))
				return;
			VisualizationItem vViz = (VisualizationItem) Cntx.ModelSource.ViewManager.GetVisualizationItem(visItem);
			if (vViz == null)
				return;
			string htmlText = vViz.Content; 
			
			if (string.IsNullOrEmpty(htmlText))
				return;
			// Gathers the persons from the Workflows proxy entry, looked up under the object's
			// Name value, and adjoins the current user. EnableButtons checks this list against the
			// step's sign-on lists.
			AlfaRefArray wfUsers = Cntx.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.Workflows, userName, true).GetAllPersons();
			wfUsers.Adjoin(userRef);
			AlfaPresentationExplorer parentExplorer = anObject.GetParentExplorer();
			CustomExplorerNodeHtmlTemplate anXHTMLDoc = new CustomExplorerNodeHtmlTemplate(Cntx.ModelSource, aPORef);
			// The "show all activities" link is only requested when the page has no parent
			// explorer.
			anXHTMLDoc.ShowMyActivitiesButton = parentExplorer == null;
			anXHTMLDoc.ReadFromString(htmlText);
			// EnableButtons first disables every button, so for a step only the buttons it
			// re-enables survive the loop below.
			if (visInfo != null)
				EnableButtons(anObject, visInfo, aPORef, wfUsers);				
			
			// Only enabled menu items are copied into the template, in menu order.
			for (int i = 0; i < anObject.RootButton.MenuItems.Count; i++)
			{
				AlfaButton but = (AlfaButton) anObject.RootButton.MenuItems[i];
				
				if (but.Enabled)
					anXHTMLDoc.Buttons.Add(but);
				
			}			
			
			// Placeholders handed to the template renderer, each holding a reference in its SQL
			// string form.
			NameValueCollection paramsTmpl = new AlfaNameValueCollection();
			
			AlfaReference baseArtifRef = Cntx.GetRefValue(aPORef, "Artifact");
			AlfaReference workFlowRef = Cntx.GetRefValue(aPORef, "Workflow");
			AlfaReference workFlowArtifRef = Cntx.GetRefValue(workFlowRef, "Artifact");
			AlfaReference prevStepRef = Cntx.GetRefValue(aPORef, "PreviousStep");

			paramsTmpl["@BASE"] = baseArtifRef.ToSqlString();
			paramsTmpl["@CURRENT_STEP"] = aPORef.ToSqlString();
			paramsTmpl["@WORKFLOW"] = workFlowRef.ToSqlString();
			paramsTmpl["@PREVIOUS_STEP"] = prevStepRef.ToSqlString();
			paramsTmpl["@REF"] = aPORef.ToSqlString();
			paramsTmpl["@CURRENT_USER"] = userRef.ToSqlString();
			
			// The template is rendered for the model's culture, with the parameters above
			// substituted.
			string sHtmlWFStepTemplate = anXHTMLDoc.GetHtmlByCulture(Cntx.ModelSource.MMCulture, paramsTmpl);
			
			if (string.IsNullOrEmpty(sHtmlWFStepTemplate))
				return;
			
			// A fresh GUID file name per call keeps each rendered page in its own temp file.
			string tmpFileName = AlfaGuid.New() + ".html";
			string phyPath = AlfaRunTimeEnv.GetTmpPhysFileName(tmpFileName);
			FileInfo anInfo = new FileInfo(phyPath);
			StreamWriter aWriter = anInfo.CreateText();
			aWriter.Write(sHtmlWFStepTemplate);
			aWriter.Flush();
			aWriter.Close();
			// HtmlText receives the relative path of the written page, not the markup itself. The
			// physical path is recorded in TmpFiles.
			anObject.HtmlText = AlfaRunTimeEnv.GetTmpRelFilePath(tmpFileName);
			anObject.TmpFiles.Add(phyPath);
			
			// The template's temp files are downloaded into the page's directory. Any failure
			// there is swallowed, so the page path already set stays in place.
			string imgDir = Path.GetDirectoryName(phyPath);
			try
			{
				anXHTMLDoc.DownloadTempFiles(imgDir, anObject);
			}
			catch
			{
			}
			

		}
		catch (Exception exc)
		{
			// Any other failure is recorded in the object's error state instead of propagating.
			anObject.ErrorState.Set(exc, AppError.Error);
		}
	}
	
	/// <summary>
	/// Leaves all buttons disabled unless the step is Pending, has a Buttons value, and some person
	/// in wfUsers is signed on without being signed off. Then, for each flag set, it finds the
	/// named button, applies any caption and picture overrides from the visualization info,
	/// translates the caption and enables the button.
	/// </summary>
	private void EnableButtons(AlfaPresentationObject anObj, WorkflowVisualizationInfo aVisInfo, AlfaReference aStepRef, AlfaRefArray wfUsers)
	{

		// Disabling everything first means every early return leaves no step button active.
		anObj.EnableAllButtons(false);
		
		string sState = Cntx.GetStrValue(aStepRef, "State", false);
		if (sState != AlfaWorkflowStep.States.Pending.ToString())
			return;

		// int.MinValue is treated as "no Buttons value stored", so nothing is enabled.
		int iButtons = Cntx.GetIntValue(aStepRef, "Buttons");		
		if(iButtons == int.MinValue)
			return;
		AlfaRefArray signOnUsers = Cntx.GetRefArrayValue(aStepRef, "SignOnUsers");
		AlfaRefArray signOffUsers = Cntx.GetRefArrayValue(aStepRef, "SignOffUsers");
		bool isWfUser = false;
		// Example: signOn {A, B}, signOff {A}, wfUsers {A, B}. A fails because A signed off, B
		// passes, so the buttons are offered.
		for (int i = 0; i < wfUsers.Count; i++)
		{
			AlfaReference aWFUser = wfUsers[i];                
			
			if (signOnUsers.Contains(aWFUser) && !signOffUsers.Contains(aWFUser))
			{
				isWfUser = true;
				break;
			}
		}			

		if (!isWfUser)
			return;
		
		bool isReadOnlyUser = Cntx.ModelSource.User.IsReadOnlyUser;		
		
		// Buttons is a flag set, and each flag is tested on its own, so several buttons can be
		// enabled at once.
		AlfaWorkflowStepTemplate.Buttons actButtons = (AlfaWorkflowStepTemplate.Buttons) iButtons;
		if (actButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM))
		{
			AlfaButton aButton = anObj.FindButtonByName("PerformWorkflowStep");
			if(aButton != null)
			{
				if(!string.IsNullOrEmpty(aVisInfo.PerformButton.Caption))
					aButton.Caption = aVisInfo.PerformButton.Caption;				
				// The caption is translated whether it came from the visualization info or was
				// kept from the button.
				aButton.Caption = Tr.TranslateMM(aButton.Caption);
				if(!string.IsNullOrEmpty(aVisInfo.PerformButton.Picture))
					aButton.Picture = aVisInfo.PerformButton.Picture;				
				aButton.Enabled = true;                   
			}                                
			
			// Read-only users see the button with its caption and picture set, but it is disabled
			// again.
			if (isReadOnlyUser && aButton != null)
				aButton.Enabled = false;
		}
		
		if (actButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM))
		{
			AlfaButton aButton = anObj.FindButtonByName("ConfirmWorkflowStep");
			if(aButton != null)
			{   		
				if(!string.IsNullOrEmpty(aVisInfo.ConfirmButton.Caption))
					aButton.Caption = aVisInfo.ConfirmButton.Caption;				
				aButton.Caption = Tr.TranslateMM(aButton.Caption);
				if(!string.IsNullOrEmpty(aVisInfo.ConfirmButton.Picture))
					aButton.Picture = aVisInfo.ConfirmButton.Picture;				
				aButton.Enabled = true;                   
			}                                
			
			if (isReadOnlyUser && aButton != null)
				aButton.Enabled = false;
		}
		
		if (actButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_COMPLETE))
		{
			AlfaButton aButton = anObj.FindButtonByName("CompleteWorkflowStep");
			if(aButton != null)
			{   		
				if(!string.IsNullOrEmpty(aVisInfo.CompleteButton.Caption))
					aButton.Caption = aVisInfo.CompleteButton.Caption;				
				aButton.Caption = Tr.TranslateMM(aButton.Caption);
				if(!string.IsNullOrEmpty(aVisInfo.CompleteButton.Picture))
					aButton.Picture = aVisInfo.CompleteButton.Picture;				
				aButton.Enabled = true;                   
			}                                
			
			if (isReadOnlyUser && aButton != null)
				aButton.Enabled = false;
		}
		
		// Refuse and Delegate are never offered on the start step of a workflow.
		bool isStart = Cntx.GetBoolValue(aStepRef, "StartStep");
		if (!isStart)
		{
			if (actButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_REFUSE))
			{
				AlfaButton aButton = anObj.FindButtonByName("RefuseWorkflowStep");
				
				if (aButton != null)
				{
					if(!string.IsNullOrEmpty(aVisInfo.RefuseButton.Caption))
						aButton.Caption = aVisInfo.RefuseButton.Caption;				
					aButton.Caption = Tr.TranslateMM(aButton.Caption);
					if(!string.IsNullOrEmpty(aVisInfo.RefuseButton.Picture))
						aButton.Picture = aVisInfo.RefuseButton.Picture;				
					aButton.Enabled = true;                   
				}                
                
				if (isReadOnlyUser && aButton != null)
					aButton.Enabled = false;
			}
			
			if (actButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE))
			{
				AlfaButton aButton = anObj.FindButtonByName("DelegateWorkflowStep");
				if(aButton != null)
				{   		
					if(!string.IsNullOrEmpty(aVisInfo.DelegateButton.Caption))
						aButton.Caption = aVisInfo.DelegateButton.Caption;				
					aButton.Caption = Tr.TranslateMM(aButton.Caption);
					if(!string.IsNullOrEmpty(aVisInfo.DelegateButton.Picture))
						aButton.Picture = aVisInfo.DelegateButton.Picture;				
					aButton.Enabled = true;                   
				}                                
				
				if (isReadOnlyUser && aButton != null)
					aButton.Enabled = false;
			}
		}
	}
}
}
