/*
 * Serves the view that shows one workflow step to its performer. OnEnterView titles the view from
 * the step's caption. OnGetWorkflowStepHtml loads the step's HTML template, optionally substitutes
 * a rendered workflow diagram, and calls EnableButtons to decide which step actions the current
 * user may use. It then hands the enabled buttons to a WFStepHtmlTemplate, fills placeholders and
 * writes the result to a temporary HTML file, whose relative path becomes the view content.
 * GetWFDiagram and CreateDiagram produce the diagram as a temporary JPEG.
 */
using System;
using System.IO;
using AlfaCore;
using QuanoLix;
using System.Drawing;
using ObdaLix ;
using PrideRen;
using System.Drawing.Imaging;

namespace ITPlanSolution  
{
  #region Class: WFS_Performer_ViewHandler
  [AlfaClass("ViewHandler")]
  public class WFS_Performer_ViewHandler : AlfaExecutable
  {
    #region Constructors

    public WFS_Performer_ViewHandler()
    {
    }

    #endregion


    /// <summary>
    /// Titles the view by inserting the step's Caption value into the translated format string.
    /// </summary>
    [AlfaMethod("ViewHandler","OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      AlfaReference stepRef = aView.BaseReference;
      string caption = Cntx.GetStrValue(stepRef, "Caption");

      aView.Caption = string.Format(SolTr.Translate("Workflow Activity {0}"), caption);
    }

    /// <summary>
    /// HtmlText is cleared first, so every early return leaves the view with no page. Exceptions
    /// from the main path are recorded in the object's error state instead of propagating.
    /// </summary>
    [AlfaMethod("ViewHandler","OnGetPresentationData")]
    public void OnGetWorkflowStepHtml(AlfaPresentationHtml anObject)
    {
      try
      {
        anObject.HtmlText = "";

        AlfaReference stepRef = anObject.BaseReference;
        AlfaReference userRef = Cntx.ModelSource.User.Reference;

        AlfaReference wfRef = Cntx.GetRefValue(stepRef, "Workflow") ;

        AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, wfRef);
        WorkflowVisualizationInfo visInfo  = wf.GetStepVisualization(stepRef);
        // A step with no template key, an unknown template item or empty template content yields
        // no page.
        string templKey = visInfo.StepTemplate;
        if( string.IsNullOrEmpty(templKey) )
            return;

        VisualizationItem templItem = Cntx.ModelSource.ViewManager.GetVisualizationItem(templKey);
        if( templItem == null )
          return;
        string template = templItem.Content;
        if( string.IsNullOrEmpty(template) )
          return;

        // Persons registered under the workflow's proxy category, plus the current user.
        // EnableButtons treats the user as performer if any of these is signed on to the step.
        AlfaRefArray wfUsers = Cntx.RightsManager.Proxies.Get(AlfaPersonProxy.Categories.Workflows,wf.Name,true).GetAllPersons();
        wfUsers.Adjoin(userRef);

        AlfaPresentationExplorer explorer = anObject.GetParentExplorer();
        WFStepHtmlTemplate aStepHtml = new WFStepHtmlTemplate(Cntx.ModelSource, stepRef);
        // The link to all workflow activities is added only when this presentation has no parent
        // explorer.
        aStepHtml.ShowMyActivitiesButton = explorer==null;
        
        if (template.Contains("@WORKFLOW_DIAGRAM")) 
        {
          String aDiagramStr = "";
          try 
          {
             aDiagramStr = GetWFDiagram(Cntx.GetRefValue(stepRef, "Workflow"));
          } 
          catch (Exception) 
          {
              // With a null replacement, string.Replace removes the placeholder. GetWFDiagram
              // itself returns an empty string on its own failures, which also just removes the
              // placeholder.
              aDiagramStr = null;
          }
          template = template.Replace("@WORKFLOW_DIAGRAM", aDiagramStr);
        }

        aStepHtml.ReadFromString(template);

        //Enable/Visible the buttons 

        EnableButtons(anObject, visInfo, stepRef, wfUsers);  
            
        ////Update the dialog buttons
        for( int i=0; i<anObject.RootButton.MenuItems.Count; i++ )
        {
           // EnableButtons has already disabled everything and re-enabled only the permitted
           // actions, so only those menu items reach the page's button bar.
           AlfaButton aButton = anObject.RootButton.MenuItems[i];
           if( aButton.Enabled )
             aStepHtml.Buttons.Add(aButton);
        }

        AlfaNameValueCollection replacements = new AlfaNameValueCollection();
        
        // The template's @BASE, @CURRENT_STEP, @WORKFLOW and @PREVIOUS_STEP placeholders receive
        // the SQL-string forms of the artifact, the step, its workflow and its previous step.
        AlfaReference artRef = Cntx.GetRefValue(stepRef, "Artifact");
        AlfaReference wfRef2 = Cntx.GetRefValue(stepRef, "Workflow");
        AlfaReference prevStepRef = Cntx.GetRefValue(stepRef, "PreviousStep");
        
        replacements["@BASE"] = artRef.ToSqlString();

        replacements["@CURRENT_STEP"] = stepRef.ToSqlString();
        replacements["@WORKFLOW"] = wfRef2.ToSqlString();
        replacements["@PREVIOUS_STEP"] = prevStepRef.ToSqlString();

        // Rendering uses the model's culture, and an empty result produces no page.
        string htmlStr = aStepHtml.GetHtmlByCulture(Cntx.ModelSource.MMCulture, replacements);
        if ( string.IsNullOrEmpty(htmlStr) )
            return;

        //Create the Html document

        string htmlName = AlfaGuid.New() + ".html";

        // A GUID-based name gives each rendering a distinct temporary file.
        string htmlFile = AlfaRunTimeEnv.GetTmpPhysFileName(htmlName);
        FileInfo htmlFileFI = new FileInfo(htmlFile);

        StreamWriter writer = htmlFileFI.CreateText();
        writer.Write(htmlStr)   ;

        writer.Flush();
        writer.Close();

        // The view receives the relative path rather than the markup; the physical file is also
        // registered in TmpFiles.
        anObject.HtmlText = AlfaRunTimeEnv.GetTmpRelFilePath(htmlName);            
        anObject.TmpFiles.Add(htmlFile);

        string htmlPath = Path.GetDirectoryName(htmlFile);
        try 
        {
            // Failures from DownloadTempFiles, given the page's directory, are swallowed so the
            // page path already set still stands.
            aStepHtml.DownloadTempFiles(htmlPath, anObject);
        } 
        catch 
        {
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }

    #region Private methods

    /// <summary>
    /// Returns the relative path of a temporary JPEG of the workflow diagram, or an empty string if
    /// any step fails, with the exception logged at debug level. A reference that is a Workflow
    /// instance uses that workflow's template; any other reference is read from the database as a
    /// template.
    /// </summary>
    private string GetWFDiagram(AlfaReference wfRef) 
    {
        string wfDiag = "";
        try
        {
            AlfaWorkflowTemplate wfTempl = null;
            if ( Cntx.IsA(wfRef, "Workflow") ) 
            {
                AlfaWorkflow wf = AlfaWorkflow.ReadWorkflow(Cntx, wfRef);
                wfTempl = wf.Template;
            }
            else
                wfTempl = AlfaWorkflowManager.ReadFromDatabase(Cntx.ModelSource, wfRef);

            AlfaDiagram Diag = this.CreateDiagram(wfTempl.DiagramXml, wfTempl, wfRef);
            Diag.Dirty = true;
            Diag.Rescan();
            AlfaPresentationDiagram diagram = new AlfaPresentationDiagram(Cntx.ModelSource, null, "");
            diagram.Diagram = Diag;
            diagram.Converter.CreateActiveAreas();
            System.Drawing.Bitmap processedImage = null;
          
            try  
            {
                // Copies the converter's bitmap into a new Bitmap, which is saved as a JPEG under
                // a GUID name in the temporary folder.
                processedImage = new System.Drawing.Bitmap(diagram.Converter.GetBitmap().Image);
                using (processedImage) 
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(processedImage))
                    {
                        string tmpImageName = AlfaGuid.New() + ".jpg";
                        string tmpImagePath = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, tmpImageName);
                        processedImage.Save(tmpImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        wfDiag = AlfaRunTimeEnv.GetTmpRelFilePath(tmpImageName);
                    }
                }
            }
            finally 
            {
                if (processedImage!=null) 
                {
                    processedImage.Dispose();
                }
            }
        }
        catch (Exception ex) 
        {
            LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
        }
        return wfDiag;
    }

    /// <summary>
    /// Saves the image in BMP format into a memory stream and returns those bytes.
    /// </summary>
    private byte[] turnImageToByteArray(System.Drawing.Image img) 
    {
        using (MemoryStream ms = new MemoryStream())
        {
            img.Save(ms, ImageFormat.Bmp);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Builds a design-mode diagram bound to the workflow reference. It is switched to portrait,
    /// loaded from the stored XML when any is given, tagged with the template, and driven by a
    /// workflow diagram engine with layout mode off.
    /// </summary>
    private AlfaDiagram CreateDiagram(string aDiagramXml, AlfaWorkflowTemplate aTempl, AlfaReference wfRef)
    {
        AlfaModelSource modelSource = Cntx.ModelSource;
        AlfaDiagram diagram = new AlfaDiagram(modelSource.DiagramManager, modelSource);
        diagram.ModelSource = modelSource;
        diagram.SetStateFlags(AlfaDiagramState.Modified, true);
        diagram.DesignMode = true;
        diagram.AlwaysNotifyModified = true;
        diagram.BaseReference = wfRef;
        if (diagram.Landscape) 
        {
            diagram.TogglePortraitLandscape();
        }
        // An empty XML string leaves the diagram blank instead of reading it.
        if (aDiagramXml != "") 
        {
           diagram.ReadXml(aDiagramXml);
        }
        diagram.SystemTag = aTempl;
        diagram.Name = aTempl.Name;
        AlfaWorkflowDiagramEngine workflowDiagramEngine = new AlfaWorkflowDiagramEngine(diagram);
        diagram.Engine = workflowDiagramEngine;
        diagram.LayoutMode = false;
        return diagram;
    }

    /// <summary>
    /// Starts by disabling every button, so each early return leaves the user with no step actions.
    /// Buttons are re-enabled only when the step's State is Started, its Buttons value is present,
    /// and one of wfUsers is signed on but not signed off.
    /// </summary>
    private void EnableButtons(AlfaPresentationObject anObj, WorkflowVisualizationInfo aVisInfo, AlfaReference aStepRef, AlfaRefArray wfUsers)
    {
      anObj.EnableAllButtons(false);

      //Get the step state

      string stepState = Cntx.GetStrValue(aStepRef, "State", false); 
      if( stepState != AlfaWorkflowStep.States.Started.ToString() )
        return; 

      //Get the step enabled buttons

      int buttons = Cntx.GetIntValue(aStepRef, "Buttons"); 
      // Int32.MinValue is treated as having no Buttons value.
      if( buttons==Int32.MinValue )
        return; 

      AlfaRefArray signOnRefs = Cntx.GetRefArrayValue(aStepRef, "SignOnUsers"); 
      AlfaRefArray signOffRefs = Cntx.GetRefArrayValue(aStepRef, "SignOffUsers"); 

      //Check if current user is performer
      bool currUserPerformer = false;
      for( int i=0; i<wfUsers.Count; i++ )
      {
        AlfaReference userRef = wfUsers[i];
        // A user who signed on and later signed off no longer counts. For example, if the current
        // user is in both lists and no proxy person is signed on only, no button is enabled.
        if( signOnRefs.Contains(userRef) && !signOffRefs.Contains(userRef) ) 
        {
          currUserPerformer = true;
          break;
        }
      }

      if( !currUserPerformer )
        return;

      bool isReadOnlyUser = Cntx.ModelSource.User.IsReadOnlyUser;

      // Buttons is a flag set, and each action below is considered only if its flag is present.
      // For example, a value holding BTN_PERFORM and BTN_COMPLETE enables at most Perform and
      // Complete.
      AlfaWorkflowStepTemplate.Buttons wfButtons = (AlfaWorkflowStepTemplate.Buttons)buttons;

      if( wfButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_PERFORM) )
      {
        AlfaButton aButton = anObj.FindButtonByName("PerformWorkflowStep");
        if( aButton!=null )
        {
          // The visualization's caption and picture override the button's defaults only when set;
          // the caption is translated in either case.
          if( !string.IsNullOrEmpty(aVisInfo.PerformButton.Caption)  )
            aButton.Caption = aVisInfo.PerformButton.Caption;
          aButton.Caption = Tr.TranslateMM(aButton.Caption);

          if( !string.IsNullOrEmpty(aVisInfo.PerformButton.Picture)  )
            aButton.Picture = aVisInfo.PerformButton.Picture;

          aButton.Enabled = true;
        }
          
        // Read-only users still get the custom caption and picture, but the button stays disabled.
        if( isReadOnlyUser && aButton!=null )
          aButton.Enabled = false;
      }

      if( wfButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_CONFIRM) )
      {
        AlfaButton aButton = anObj.FindButtonByName("ConfirmWorkflowStep");
        if( aButton!=null )
        {
          if( !string.IsNullOrEmpty(aVisInfo.ConfirmButton.Caption)  )
            aButton.Caption = aVisInfo.ConfirmButton.Caption;
          aButton.Caption = Tr.TranslateMM(aButton.Caption);

          if( !string.IsNullOrEmpty(aVisInfo.ConfirmButton.Picture)  )
            aButton.Picture = aVisInfo.ConfirmButton.Picture;

          aButton.Enabled = true;
        }
          
        if( isReadOnlyUser && aButton!=null )
          aButton.Enabled = false;
      }

      if( wfButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_COMPLETE) )
      {
        AlfaButton aButton = anObj.FindButtonByName("CompleteWorkflowStep");
        if( aButton!=null )
        {
          if( !string.IsNullOrEmpty(aVisInfo.CompleteButton.Caption)  )
            aButton.Caption = aVisInfo.CompleteButton.Caption;
          aButton.Caption = Tr.TranslateMM(aButton.Caption);

          if( !string.IsNullOrEmpty(aVisInfo.CompleteButton.Picture)  )
            aButton.Picture = aVisInfo.CompleteButton.Picture;

          aButton.Enabled = true;
        }
          
        if( isReadOnlyUser && aButton!=null )
          aButton.Enabled = false;
      }

      // Refuse and Delegate are never offered on a start step, whatever their flags.
      if( !Cntx.GetBoolValue(aStepRef, "StartStep") )
      {

        if( wfButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_REFUSE) )
        {
          AlfaButton aButton = anObj.FindButtonByName("RefuseWorkflowStep");
          if( aButton!=null )
          {
            if( !string.IsNullOrEmpty(aVisInfo.RefuseButton.Caption)  )
              aButton.Caption = aVisInfo.RefuseButton.Caption;
            aButton.Caption = Tr.TranslateMM(aButton.Caption);

            if( !string.IsNullOrEmpty(aVisInfo.RefuseButton.Picture)  )
              aButton.Picture = aVisInfo.RefuseButton.Picture;

            aButton.Enabled = true;
          }
          
          if( isReadOnlyUser && aButton!=null )
            aButton.Enabled = false;
        }

        if( wfButtons.HasFlag(AlfaWorkflowStepTemplate.Buttons.BTN_DELEGATE) )
        {
          AlfaButton aButton = anObj.FindButtonByName("DelegateWorkflowStep");
          if( aButton!=null )
          {
            if( !string.IsNullOrEmpty(aVisInfo.DelegateButton.Caption)  )
              aButton.Caption = aVisInfo.DelegateButton.Caption;
            aButton.Caption = Tr.TranslateMM(aButton.Caption);

            if( !string.IsNullOrEmpty(aVisInfo.DelegateButton.Picture)  )
              aButton.Picture = aVisInfo.DelegateButton.Picture;

            aButton.Enabled = true;
          }
          
          if( isReadOnlyUser && aButton!=null )
            aButton.Enabled = false;
        }
      }
    }

    #endregion
  }
  #endregion Class: WFS_Performer_ViewHandler

}
