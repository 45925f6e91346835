/*
 * Edits one indicator value that an object has under an aspect. OnEnterView takes a snapshot of
 * the instance, reads the aspect and the DirectUpdate view flag, and resolves the indicator type
 * through the evaluation type. It then picks the free-entry or choice control and copies the range
 * list when the type is editable. OnGetHeader, OnGetValues and OnGetIndicatorName fill the header
 * and controls from that state. OnExitView stores the numeric and semantic value and stamps
 * UpdateTime when something changed. It then either locks and deletes, or writes straight to the
 * database when DirectUpdate is set.
 */
using System;
using System.Net;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClassAttribute("EditorHandler")]
	public class Indicator_EditorHandler : AlfaExecutable
	{
      private EvaluationManager evMngr;
      private IndicatorType indType;
      /// <summary>
      /// Stays Empty unless the instance has an Aspect; the header adds an aspect line only when it
      /// is non-empty.
      /// </summary>
      private AlfaReference aspectRef = AlfaReference.Empty;
      /// <summary>
      /// Null unless the type is editable and has a range; OnGetValues then leaves the control
      /// empty.
      /// </summary>
      private AlfaDataSet dsRange;

      /// <summary>
      /// True only when the view global "DirectUpdate" is a boolean true; it picks the save path in
      /// OnExitView.
      /// </summary>
      private bool bDirectUpdate;
      /// <summary>
      /// A snapshot taken on entry, compared with HasEqualValues on exit to detect changes.
      /// </summary>
      private AlfaInstance savedInstance;

      public Indicator_EditorHandler()
		{
		}

      [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
      public  void OnEnterView(IAlfaView aView)
      {
         try
         {
            AlfaInstance savedInst = Cntx.GetInstance(aView.BaseReference);
            if (savedInst != null)
               savedInstance = new AlfaInstance(savedInst);

            aspectRef = Cntx.GetRefValue(aView.BaseReference, "Aspect");

            object dirUpdFlag = aView.Globals["DirectUpdate"];
            if (dirUpdFlag != null && dirUpdFlag is bool && (bool)dirUpdFlag == true)
               bDirectUpdate = true; 

            evMngr = new EvaluationManager(Cntx);
            evMngr.Aspect = aspectRef;

            AlfaReference evTypeRef = Cntx.GetRefValue(aView.BaseReference, "EvaluationType");
            AlfaReference indTypeRef = Cntx.GetRefValue(aView.BaseReference, "IndicatorType");

            EvaluationType evType = evMngr.GetEvaluationType(evTypeRef);

            // A missing evaluation type or indicator type ends setup early and leaves indType
            // null, so no control is hidden and OnExitView does nothing.
            if (evType == null)
               return;

            indType = evType.IndicatorTypes.Find(indTypeRef);

            if (indType == null)
               return;

            // Types without a range use the free-entry control "edtIndicator", so the combo is
            // hidden; ranged types hide the edit box instead.
            if(indType.RangeDataSet == null)
            {
               IAlfaControl ctrl = aView.FindControl("cmbIndicator");
               if (ctrl != null)
                  ctrl.Visible = false;
            }
            else
            {
               IAlfaControl ctrl = aView.FindControl("edtIndicator");
               if (ctrl != null)
                  ctrl.Visible = false;
            }

            // Non-editable types disable all controls and get no dsRange, so the combo receives no
            // data.
            if (!indType.IsEditable)
               aView.EnableAllControls(false);
            else if(indType.RangeDataSet != null)
            {
               dsRange = Cntx.CreateDataSet("", "");
               dsRange.CopyFrom(indType.RangeDataSet);
               // The selection is cleared so that OnGetValues can select only the instance's
               // current value.
               dsRange.ClearSelect();
            }

            IAlfaControl descrCtrl = aView.FindControl("IndicatorType_Description");

            if (descrCtrl != null)
            {
               string descr = "";
               if (!AlfaReference.IsNullOrEmpty(indType.Reference))
                  descr = Cntx.GetStrValue(indType.Reference, "Description");
               descrCtrl.Data = descr;
               // The type description is shown read-only.
               descrCtrl.Enabled = false;
            }
         }
         catch(Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }


      [AlfaMethodAttribute("EditorHandler", "OnGetHeader")]
      public string OnGetHeader(IAlfaView aView)
      {
         try
         {
            string className = Cntx.GetClassName(aView.BaseReference.ClassId);
            string objName = Cntx.GetStrValue(aView.BaseReference, "Name");

            // For example, a class named Application and an object named X give "Evaluation for
            // Application: X" before translation.
            objName = String.Format(SolTr.Translate("Evaluation for {0}: {1}"), className, objName);

            string aspText = "";

            if (!aspectRef.IsEmpty)
            {
               string asp = Cntx.GetStrValue(aspectRef, "Name");
               aspText = String.Format(SolTr.Translate("Aspect: {0}"), asp);
            }

            TextAttributes hdrAttr = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
            hdrAttr.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;

            // Both text lines are HTML-encoded and styled with the GUI scheme's font and
            // subcaption color.
            string hdr = "<html>";
            hdr += "<body>\r\n";
            hdr += "<p style=\"" + hdrAttr.ToHtmlStyleString() + "\">";
            hdr += WebUtility.HtmlEncode(objName) + "<br/>\r\n";
            if (aspText != "")
               hdr += WebUtility.HtmlEncode(aspText) + "\r\n";
            hdr += "</p>\r\n";
            hdr += "</body></html>";

            return hdr;
         }
         catch(Exception ex)
         {
            aView.ErrorState.Set(ex);
            // On failure the error is recorded and "None" is returned as the header.
            return "None";
         }
      }


      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public void OnGetValues(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            if (dsRange == null)
               return;

            aCtrl.DataSet = dsRange;

            double num = Cntx.GetRealValue(aView.BaseReference, "Value");

            // double.MinValue means no value is stored, so nothing is preselected; otherwise the
            // number is mapped to its semantic text and that row is selected.
            if (num != double.MinValue)
            {
               string sVal = indType.GetSemanticValue(num);

               aCtrl.DataSet.Select(sVal,true);
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
      public void OnGetIndicatorName(IAlfaView aView, IAlfaControl aCtrl)
      {
         try
         {
            if (indType != null)
               aCtrl.Data = indType.Name;
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }

      [AlfaMethodAttribute("EditorHandler", "OnExitView")]
      public void OnExitView(IAlfaView aView, bool bRes)
      {
         // A cancelled view or an unresolved type saves nothing.
         if (!bRes || indType == null)
            return;

         try
         {
            AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);

            string indClassName = inst.Class.Name;
            AlfaReference afRef = Cntx.GetRefValue(inst, "Object");

            // For ranged types, only the first selected row counts; its text is stored as
            // SemanticValue and converted into Value. With no selection both values stay as they
            // were.
            if (indType.Range != "")
            {
               AlfaIntArray sel = dsRange != null ? dsRange.SelectedIndexes : null;

               if (sel != null && sel.Count > 0)
               {
                  string semVal = dsRange.GetString(sel[0], "Value");

                  Cntx.PutValue(inst, "Value", indType.GetNumericValue(semVal));
                  Cntx.PutValue(inst, "SemanticValue", semVal);
               }
            }
            else
            {
               // For free entry, the semantic text is derived from the typed number.
               double num = Cntx.GetRealValue(inst, "Value");
               string semVal = indType.GetSemanticValue(num);
               Cntx.PutValue(inst, "SemanticValue", semVal);
            }

            // Without a snapshot the instance counts as unchanged, so UpdateTime is not stamped
            // and no lock or direct write follows.
            bool bEqu = true;
            if (savedInstance != null && inst != null)
               bEqu = savedInstance.HasEqualValues(inst);

            if (!bEqu)
               Cntx.PutValue(inst, "UpdateTime", DateTime.Now);

            // Value is read before any temp copy is made; whether it is defined decides deletion
            // below.
            AlfaValue val = Cntx.GetValue(inst, "Value");

            bool bTmp = inst.IsTemp;

            // A temporary instance is replaced by a newly created one that receives all of the
            // class's global properties.
            if (bTmp)
            {
               AlfaInstance sinst = Cntx.ModelSource.CreateInstance(inst.Class);
               string props = inst.Class.GetGlobalPropertiesNames().ToCommaString();

               Cntx.ModelSource.CopyInstance(inst, sinst, props);

               inst = sinst;
            }

            // Without DirectUpdate, a changed value sets a transaction lock string built from
            // EvaluationManager.LockString and the object reference, and an undefined value
            // deletes the instance.
            if (!bDirectUpdate)
            {
               if(!bEqu)
                  Cntx.SetTrLock(EvaluationManager.LockString + " " + afRef);

               if(!val.Defined())
                  Cntx.DeleteInstance(inst.Reference);
            }
            else
            {
               // With DirectUpdate, a non-temporary instance with no value is removed through
               // DeleteIndicator and then deleted.
               if( !bTmp && !val.Defined())
               {
                  Cntx.ModelSource.DeleteIndicator(indClassName, indType.Reference, aspectRef, afRef);
                  Cntx.DeleteInstance(inst.Reference);
               }
               else if (!bEqu)
               {
                  AlfaInstArray insts = new AlfaInstArray();
                  insts.Add(inst);

                  // A temporary instance is inserted into the database and then its local copy is
                  // deleted; an existing one is updated in place.
                  if (bTmp)
                  {
                     Cntx.ModelSource.InsertInstancesIntoDatabase(insts, true);
                     Cntx.DeleteInstance(inst.Reference);
                  }
                  else
                     Cntx.ModelSource.UpdateInstancesDirect(insts, true, true);

                  if (aView.Globals["ChangedHash"] != null)
                  {
                     System.Collections.Hashtable chgv = aView.Globals["ChangedHash"] as System.Collections.Hashtable;
                     // The key is the indicator type reference, then "_", then the object
                     // reference; its entry in ChangedHash is set to null.
                     string refstr = indType.Reference.ToRefString() + "_" + afRef.ToRefString();
                     chgv[refstr] = null;
                  }
               }
            }
         }
         catch (Exception ex)
         {
            aView.ErrorState.Set(ex);
         }
      }
   }
}
