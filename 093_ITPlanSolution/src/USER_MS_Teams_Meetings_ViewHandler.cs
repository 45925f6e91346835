/*
 * Drives a meeting view where the user first picks a class and then an artifact of that class.
 * OnEnterView must run first: it loads the Teams configuration and splits its comma-separated
 * AllowedClasses into the classes field, which OnLoadClasses reads to fill the class list. Until
 * then that field is an empty array, and the list holds only its blank row. OnGetSelectorData
 * calls UpdateSelectableClasses, which copies the chosen class's selector from the class settings
 * onto the "edtArtifact" control. If no selector is found, it disables that control and clears the
 * stored Artifact.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class USER_MS_Teams_Meetings_ViewHandler : AlfaExecutable
   {
      /// <summary>
      /// Allowed class names from the Teams configuration, filled by OnEnterView and read by
      /// OnLoadClasses.
      /// </summary>
      private AlfaStrArray classes = new AlfaStrArray();
      private AlfaMSTeamsSharedConfiguration teamsConfig;
      public USER_MS_Teams_Meetings_ViewHandler() : base()
      {
      }

      /// <summary>
      /// Returns quietly when either control is missing or no class row is selected, leaving the
      /// artifact control as it was.
      /// </summary>
      public void UpdateSelectableClasses(IAlfaView aView)
      {
         string lDefaultClassSelector;
         bool lIsArtifactDisabled;
         PrideRen.AlfaControl lArtifact;
         try
         {
            lArtifact = (PrideRen.AlfaControl)aView.FindControl("edtArtifact");
            if (lArtifact == null)
               return;

            PrideRen.AlfaControl lCmbClassName = (PrideRen.AlfaControl)aView.FindControl("cmbClassName");
            if (lCmbClassName == null)
               return;

            if (lCmbClassName.DataSet == null || lCmbClassName.DataSet.SelectedIndexes.Count == 0)
               return;

            string lClassName = "";
            AlfaValue lValue = lCmbClassName.DataSet.GetValue(lCmbClassName.DataSet.SelectedIndexes[0], "Name");
            if (lValue != null && lValue.Defined())
               lClassName = (string)lValue.Datum;

            lDefaultClassSelector = GetDefaultClassSelector(lClassName);
            // An empty selector means no class is chosen or no selector is set for it, and that
            // disables the artifact field.
            lIsArtifactDisabled = string.IsNullOrEmpty(lDefaultClassSelector);

            lArtifact.ControlDef.ObjectSelector = lDefaultClassSelector;
            lArtifact.Enabled = !lIsArtifactDisabled;
            if (lArtifact.Enabled)
            {
               AlfaReference lRef = Cntx.GetRefValue(aView.ContextReference, "Artifact");
               if (!AlfaReference.IsNullOrEmpty(lRef))
               {
                  // Shows the stored Artifact in the re-enabled control before Init rebuilds it
                  // with the new selector.
                  lArtifact.RefImage = Cntx.ModelSource.GetRefImage(lRef);
               }
               lArtifact.Suggestor = null;
               lArtifact.Init((AlfaView)aView);
            }
            else
            {
               // Clearing the stored Artifact stops a value chosen under the previous class from
               // surviving a class change.
               Cntx.ClearValue(aView.ContextReference, "Artifact");
            }
         }
         catch (Exception e)
         {
            ((AlfaView)aView).GetFirstDataSetPresentationObject().ErrorState.Set(e, AppError.Error);
         }
      }

      /// <summary>
      /// Returns the Selector from the solution's settings for the named class, or "" when the name
      /// is empty or no settings exist.
      /// </summary>
      private string GetDefaultClassSelector(string aClassName)
      {
         if (!string.IsNullOrEmpty(aClassName))
         {
            AlfaClassSettings lSettings = Cntx.ModelSource.Solution.GetClassSettings(aClassName, false);
            if (lSettings != null)
               return lSettings.Selector;
         }
         return "";
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnGetSelectorData(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            UpdateSelectableClasses(aView);
         }
         catch (Exception e)
         {
            // Failures here are only written to the debug log, so the view shows no error.
            LogHelper.WriteDebug(LogSubjects.Application, "OnGetSelectorData: " + e.Message);
         }
      }

      [AlfaMethod("ViewHandler", "OnEnterView")]
      public void OnEnterView(IAlfaView aView)
      {
         try
         {
            teamsConfig = AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(Cntx.ModelSource);
            classes = new AlfaStrArray(teamsConfig.Teamsconfig.AllowedClasses, ",");
         }
         catch (Exception)
         {
            throw;
         }
      }

      [AlfaMethod("ViewHandler", "OnGetControlData")]
      public void OnLoadClasses(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            // The first row stays empty so the user can choose no class.
            AlfaDataSet lDS = new AlfaDataSet("Name");
            lDS.AddEmptyRow();
            string lClassName = Cntx.GetStrValue(aView.ContextReference, "ClassName");

            for (int ii = 0; ii < classes.Count; ii++)
            {
               string lClass = classes[ii];
               AlfaClass lClassObj = Cntx.ModelSource.FindClassByName(classes[ii]);
               if (lClassObj != null && !string.IsNullOrEmpty(lClassObj.Caption))
                  lClass = lClassObj.Caption;
               // Each row keeps the class name as its value and shows the translated caption, or
               // the translated name when no caption is set. The row matching the stored ClassName
               // is preselected.
               lClass = Tr.TranslateMM(lClass);
               AlfaStrValue lValue = new AlfaStrValue(classes[ii], lClass);
               lDS.AddEmptyRow();
               lDS.PutValue(lDS.Count - 1, "Name", lValue);
               if (lClassName == classes[ii])
                  lDS[lDS.Count - 1].IsSelected = true;
            }

            aCtrl.DataSet = lDS;
         }
         catch (Exception)
         {
            throw;
         }
      }
   }
}
