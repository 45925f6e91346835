/*
 * Base editor handler for artifact views. On entry it fills default dates for new instances, works
 * out the release status and may make the whole view read-only, then sets the monetary unit and
 * the status and object-state hints. It also supplies drop-down data for status, object state,
 * stereotype, responsible groups, lead language, icons and currency. On a confirmed exit it checks
 * the dates, removes the object's custom colour and passes a changed lead language to the current
 * action. statusDef and oldStatus are filled by PrepareStatusInfo and read later by OnGetStatusSet
 * and by subclasses. statusArtifact sends status handling to another object when SetStatusObject
 * is called first.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ArtifactEditorHandler: EditorHandlerBase
  {
    /// <summary>
    /// Stays null when the object has no release status definition; every status handler then
    /// returns early.
    /// </summary>
    protected AlfaReleaseStatusDef statusDef;
    protected const string ResponsibleUserGroupsPropName = "ResponsibleUserGroups";

    private bool bConsiderStatus = true;
    public bool ConsiderReleaseStatus
    {
      get
      {
        return bConsiderStatus;
      }

      set
      {
        bConsiderStatus = value;
      }
    }

    public ArtifactEditorHandler ()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView (IAlfaView aView)
    {
      try
      {
        // The steps run in this order, and an exception in any of them skips the rest and is shown
        // in the view's error state.
        InitArtifact (aView);
        PrepareStatusInfo (aView);
        SetCustomUnitControls (aView);
        CreateObjectStateControlHint (aView);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    // status drop down
    protected string oldStatus = "";

    /// <summary>
    /// Empty means status is read from and written to the view's own object.
    /// </summary>
    protected AlfaReference statusArtifact = AlfaReference.Empty; 

    /// <summary>
    /// Example: with EditableStatusSet "Draft,Review" and a stored status of "Released", a
    /// non-admin user gets the view with all controls disabled, unless the instance is in long-term
    /// memory. A new instance only takes the default status in memory; an existing one with a blank
    /// status has the default written back.
    /// </summary>
    protected virtual void PrepareStatusInfo (IAlfaView aView)
    {
      AlfaReference aRef = aView.BaseReference;
      if (!statusArtifact.IsEmpty)
        aRef = statusArtifact;

      oldStatus = Cntx.GetStrValue (aRef, "Status");

      statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef (aRef);
      if (statusDef == null)
        return;

      CreateStatusControlHint (aView);

      if (Cntx.IsInstanceNew (aRef))
      {
        oldStatus = statusDef.DefaultStatus;
        return;
      }

      if (oldStatus == "")
      {
        oldStatus = statusDef.DefaultStatus;
        // Stores the default so that the object and the later status drop-down agree on the
        // current value.
        Cntx.PutValue (aRef, "Status", oldStatus);
      }

      if (Cntx.RightsManager.IsAdminUser ())
        return;

      AlfaStrArray editableStatuses;

      editableStatuses = new AlfaStrArray (statusDef.EditableStatusSet, ',');
      if (oldStatus != "" && !(editableStatuses.IndexOf (oldStatus) != -1) && !Cntx.RightsManager.IsInstanceInLongtermMemory (aRef))
        aView.EnableAllControls (false);
    }

    /// <summary>
    /// Must be called before OnEnterView for PrepareStatusInfo to use the other object;
    /// OnGetStatusSet also reads it.
    /// </summary>
    public void SetStatusObject (AlfaReference aRef)
    {
      statusArtifact = aRef;
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetStatusSet (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        if (statusDef == null)
          return;

        AlfaReference statusRef = aView.BaseReference;
        if (!statusArtifact.IsEmpty)
          statusRef = statusArtifact;

        AlfaStrArray editableStatuses;
        // Admins may choose any status in the definition; other users only the statuses reachable
        // from the status the view started with.
        if (Cntx.ModelSource.RightsManager.IsAdminUser ())
          editableStatuses = new AlfaStrArray (statusDef.StatusSet, ',');
        else
          editableStatuses = statusDef.GetChangeToStatusSet (oldStatus);

        // oldStatus is added so the status the view started with stays selectable even when it is
        // not a valid target.
        editableStatuses.Adjoin (oldStatus);

        AlfaDataSet ds = Cntx.CreateStringDataSet (editableStatuses, false, false, false);
        string sCurrState = Cntx.GetStrValue (statusRef, "Status");
        // Example: oldStatus "Open" with targets "InProgress" gives the list InProgress, Open. If
        // the stored status is "Closed", it is not in the list, so Status is overwritten with the
        // first entry and row 0 is selected. An empty list clears the property.
        if (ds.Count > 0)
        {
          if (editableStatuses.IndexOf (sCurrState) != -1)
          {
            ds.Select (sCurrState, true);
          }
          else
          {
            Cntx.PutValue (statusRef, "Status", editableStatuses[0]);
            ds.Select (0, true);
          }
        }
        else
          Cntx.ClearValue (statusRef, "Status");

        // Translation runs after selection, so selecting matched the stored, untranslated status
        // names.
        CommonUtil.TranslateMMDataSet (ds);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    /// <summary>
    /// Builds one "Name - Hint" line per status that has a hint, joined with CRLF; statuses without
    /// a hint are left out, and no statuses means no hint is set.
    /// </summary>
    protected void CreateStatusControlHint (IAlfaView aView)
    {
      if (statusDef == null || statusDef.Statuses.Count == 0)
        return;

      IAlfaControl ctrl = aView.FindControlByProperty ("Status");
      if (ctrl == null)
        return;

      string hint = "";
      for (int i = 0; i < statusDef.Statuses.Count; i++)
      {
        AlfaReleaseStatus relStatus = statusDef.Statuses[i];
        if (String.IsNullOrEmpty (relStatus.Hint))
          continue;

        if (hint != "")
          hint += "\r\n";
        hint += relStatus.Name.TranslateMM () + " - " + relStatus.Hint.TranslateMM ();
      }
      ctrl.UserHint = hint;
    }

    /// <summary>
    /// Produces up to three lines, in the order plan, active, retired; a state that is missing or
    /// has no hint adds no line.
    /// </summary>
    protected void CreateObjectStateControlHint (IAlfaView aView)
    {
      IAlfaControl ctrl = aView.FindControlByProperty ("ObjectState");
      if (ctrl == null)
        return;

      string hint = "";
      ObjectPhase objectState = ObjectStateManager.GetPlanStateDef(Cntx); 
      if(objectState != null && !String.IsNullOrEmpty(objectState.Hint))
      {
        if (hint != "")
          hint += "\r\n";
        hint += objectState.NameTr + " - " + objectState.Hint.TranslateMM ();
      }

      objectState = ObjectStateManager.GetActiveStateDef(Cntx); 
      if(objectState != null && !String.IsNullOrEmpty(objectState.Hint))
      {
        if (hint != "")
          hint += "\r\n";
        hint += objectState.NameTr + " - " + objectState.Hint.TranslateMM ();
      }

      objectState = ObjectStateManager.GetRetiredStateDef(Cntx); 
      if(objectState != null && !String.IsNullOrEmpty(objectState.Hint))
      {
        if (hint != "")
          hint += "\r\n";
        hint += objectState.NameTr + " - " + objectState.Hint.TranslateMM ();
      }
      ctrl.UserHint = hint;
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjectStates (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Shares the static builder, so other code can get the same list without a view.
        aCtrl.DataSet = CreateObjectStatesDataSet (Cntx, aView.BaseReference);
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetObjectStereotypes (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // No data set is assigned when the class is unknown or has no stereotypes.
        AlfaClass cls = Cntx.FindClassById (aView.BaseReference.ClassId);
        if (cls == null)
          return;
        if (!cls.HasStereotypes)
          return;

        AlfaDataSet ds = Cntx.CreateDataSet ();
        ds.AddColumn ("Name", AlfaValueType.String, false);
        for (int i = 0; i < cls.Stereotypes.Count; i++)
        {
          AlfaStereotype stereotype = cls.Stereotypes[i];
          ds.AddEmptyRow ();
          // Each row stores the stereotype name as its value and the translated caption for
          // display, so selecting by the stored name matches.
          ds[ds.Count - 1][0].Set (new AlfaStrValue (stereotype.Name, stereotype.Caption.TranslateMM ()));
        }
        string sValue = Cntx.GetStrValue (aView.BaseReference, "Stereotype");
        ds.Select (sValue, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetResponsibleGroups (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Only top-level groups (no BelongsTo) become tree roots; their members are added through
        // ConsistsOf. With no top-level groups the control gets no data set.
        AlfaSql sql = new AlfaSql ("UserGroup", "Name", "Name");
        sql.Where = "BelongsTo IS NULL";
        AlfaDataSet ds = Cntx.GetDataSet (sql);
        if (ds.Count == 0)
          return;

        ds = CommonUtil.CreateTreeDataSet (Cntx, "UserGroup", "ConsistsOf", "Name", "Name", ds.GetRowsReferences ());
        AlfaRefArray refs = Cntx.GetRefArrayValue (aView.BaseReference, ResponsibleUserGroupsPropName);
        // Every group already in ResponsibleUserGroups is preselected, so several rows can be
        // selected.
        for (int i = 0; i < refs.Count; i++)
          ds.Select (refs[i], true);

        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetLeadLanguage (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaDataSet ds = new AlfaDataSet ();
        ds.AddColumn ("Name", AlfaValueType.String, false);

        // Row 0 is always "None" and is selected when the stored lead language is zero or
        // negative.
        ds.AddEmptyRow ();
        ds.PutValue (ds.Count - 1, "Name", "None");

        int leadlanguage = Cntx.GetIntValue (aView.BaseReference, "LEADLANGUAGE");
        if (leadlanguage <= 0)
        {
          ds.Select (0, true);
        }

        // Note the two variables: leadlanguage is the stored property value and leadLanguage is
        // what GetInstanceLeadLanguage returns, looked up only when the class configuration is
        // off.
        bool considerClassConfig = LeadLanguageManager.ClassConfigurationEnableLeadLanguageObjectCapture (Cntx, aView.BaseReference);
        int leadLanguage = -1;
        if (!considerClassConfig)
        {
          leadLanguage = LeadLanguageManager.GetInstanceLeadLanguage (Cntx, aView.BaseReference);
        }

        //In case it should be not possible to choose a lead language for objects themselves
        //only present the base and instance transition language as selectable values
        //In all other cases we present all languages
        if (considerClassConfig || leadLanguage > 0)
        {
          for (int i = 0; i < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
          {
            AlfaMMCulture culture = Cntx.ModelSource.MultiCultureManager.MMCultures[i];
            // Only the default culture and instance-translation cultures are offered; the row
            // whose BaseCulture equals the stored value is selected.
            if (culture.IsDefault || culture.IsInstTrans)
            {
              ds.AddEmptyRow ();
              ds.PutValue (ds.Count - 1, "Name", culture.DisplayName.Translate ());
              if (leadlanguage == culture.BaseCulture)
              {
                ds.Select (ds.Count - 1, true);
              }
            }
          }
        }

        // Sets a translated "Name" column header for the control.
        ds.Info = new AlfaDataSetInfo ();
        ds.Info.CreateColInfo ("Name".Translate (), ds.GetColIndex ("Name"));
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView (IAlfaView aView, bool bRes)
    {
      // Cancelling skips all checks and changes.
      if (!bRes)
        return;
      try
      {
        // check if end date is greater then start date
        CommonUtil.CheckDates (Cntx, aView, "StartDate", "EndDate");
        // remove custom colors
        Cntx.ModelSource.Solution.ObjectColorMap.RemoveObjectColor (aView.BaseReference);

        IAlfaControl ctrl = aView.FindControl ("cmbLeadLanguage");

        if (ctrl != null)
        {
          AlfaDataSet dataset = ((AlfaControl)ctrl).DataSet;

          if (dataset != null)
          {
            AlfaIntArray selectedIndexes = dataset.SelectedIndexes;
            if (selectedIndexes.Count > 0)
            {
              // Maps each offered culture's translated display name back to its BaseCulture.
              // Dictionary.Add throws if two cultures share a translated name, and the outer catch
              // reports that.
              Dictionary<string, int> cultures = new Dictionary<string, int> ();
              for (int i = 0; i < Cntx.ModelSource.MultiCultureManager.MMCultures.Count; i++)
              {
                AlfaMMCulture culture = Cntx.ModelSource.MultiCultureManager.MMCultures[i];
                if (culture.IsDefault || culture.IsInstTrans)
                {
                  cultures.Add (culture.DisplayName.Translate (), culture.BaseCulture);
                }
              }

              for (int i = 0; i < selectedIndexes.Count; i++)
              {
                string name = dataset.GetString (selectedIndexes[0], "Name");
                int leadLanguage = 0;
                // A name not in the map, such as "None", leaves leadLanguage at 0.
                cultures.TryGetValue (name, out leadLanguage);
                int leadlanguage = Cntx.GetIntValue (aView.BaseReference, "LEADLANGUAGE");
                // Zero and negative stored values are both treated as 0, so choosing "None" for an
                // object stored as -1 is not a change.
                if (leadlanguage <= 0)
                {
                  leadlanguage = 0;
                }

                try
                {
                  // GetCultureInfo throws for an id it does not accept; such a selection is
                  // treated as no lead language.
                  System.Globalization.CultureInfo info = System.Globalization.CultureInfo.GetCultureInfo (leadLanguage);
                }
                catch (Exception)
                {
                  leadLanguage = 0;
                }

                //Only update available lead languages, if the lead language has actually be changed
                if (leadLanguage != leadlanguage)
                {
                  try
                  {
                    // The casts and the lookup of the current action can throw; any failure is
                    // ignored, and the value is only passed on when the action is
                    // ChangeLeadLanguage.
                    AlfaActionInfo info = ((AlfaPresentationDataSet)((AlfaView)aView).Activator).CurrentActionInfo;
                    if (info.Name == "ChangeLeadLanguage")
                    {
                      info.LeadLanguage = leadLanguage;
                    }
                  }
                  catch (Exception)
                  {
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    /// <summary>
    /// Shows the configured monetary unit text in the MonetaryUnit control when the view has one.
    /// </summary>
    protected virtual void SetCustomUnitControls (IAlfaView aView)
    {
      IAlfaControl ctrl = aView.FindControl ("MonetaryUnit");
      if (ctrl != null)
        ctrl.Data = Cntx.CustomUnitManager.MonetaryUnit;
    }

    protected void EnableStereotypes (IAlfaView aView)
    {
      AlfaClass cls = Cntx.FindClassById (aView.BaseReference.ClassId);
      if (cls == null)
        return;
      // A stereotype combo with zero or one choice is hidden rather than shown with nothing to
      // pick.
      if (!cls.HasStereotypes || cls.Stereotypes.Count <= 1)
      {
        IAlfaControl ctrl = aView.FindControl ("cmbStereotype");
        if (ctrl != null)
          ctrl.Visible = false;
      }
    }

    protected virtual void ValidateObjectDomain (IAlfaView aView)
    {
      IAlfaControl ctrl = aView.FindControlByProperty ("Domain");
      if (ctrl != null)
      {
        // Only a visible, enabled Domain control with a non-empty value is checked; an invalid
        // domain throws, so the caller's error handling takes over.
        if (ctrl.Visible && ctrl.Enabled)
        {
          DomainManager dMgr = new DomainManager (Cntx);
          AlfaReference value = Cntx.GetRefValue (aView.BaseReference, "Domain");
          if (!value.IsEmpty)
          {
            if (!dMgr.ValidateObjectDomain (value, aView.BaseReference))
              throw new AlfaSolutionException (SolTr.Translate ("The selected domain is not valid for this object."));
          }
        }
      }
    }

    private void InitArtifact (IAlfaView aView)
    {
      // Only new instances get defaults. A date is copied from the artifact definition for the
      // class-and-stereotype name only when the definition has one and the instance's date is
      // still DateTime.MinValue.
      if (Cntx.IsInstanceNew (aView.BaseReference))
      {
        AlfaInstance inst = Cntx.GetInstance (aView.BaseReference);
        if (inst == null)
          return;

        string typeName = inst.ClassAndStereotypeName;
        ArtifactDef def = ArtifactManager.GetArtifactDef (Cntx, typeName);
        if (def == null)
          return;

        if (inst.Class.HasProperty ("StartDate"))
        {
          if (def.StartDate != System.DateTime.MinValue &&
              Cntx.GetDateTimeValue (inst, "StartDate") == System.DateTime.MinValue)
            inst.PutValue ("StartDate", def.StartDate);
        }
        if (inst.Class.HasProperty ("EndDate"))
        {
          if (def.EndDate != System.DateTime.MinValue &&
              Cntx.GetDateTimeValue (inst, "EndDate") == System.DateTime.MinValue)
            inst.PutValue ("EndDate", def.EndDate);
        }
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public virtual void OnGetIcons (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaIconType type = AlfaIconType.Unknown;

        List<AlfaIcon> icons = Cntx.ModelSource.IconManager.GetAllIcons (type);
        AlfaStrArray names = new AlfaStrArray (icons.Count);

        foreach (AlfaIcon icon in icons)
          names.Add (icon.Name);
        // Lists the names of all icons the icon manager returns for AlfaIconType.Unknown and
        // selects the object's current Icon value.
        AlfaDataSet ds = Cntx.CreateStringDataSet (names, true, true, false);
        string sIcon = Cntx.GetStrValue (aView.BaseReference, "Icon");
        ds.Select (sIcon, true);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

    /// <summary>
    /// Builds the translated object-state list and selects the object's current state; an empty
    /// reference gives the list with nothing selected.
    /// </summary>
    public static AlfaDataSet CreateObjectStatesDataSet (IAlfaContext aCntx, AlfaReference anObjRef)
    {
      AlfaStrArray names = ObjectStateManager.GetStateNames (aCntx);

      AlfaDataSet ds = aCntx.CreateStringDataSet (names, false, false, false);
      CommonUtil.TranslateMMDataSet (ds);
      if (!anObjRef.IsEmpty)
      {
        string sValue = aCntx.GetStrValue (anObjRef, "ObjectState");
        ds.Select (sValue, true);
      }

      return ds;
    }
    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetCurrencies (IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        CurrencyManager mgr = new CurrencyManager (Cntx);

        AlfaReference currRef = Cntx.GetRefValue (aView.BaseReference, "Currency");
        // An object without a currency gets the base currency written to it, so the list opens
        // with that currency selected; with no base currency the reference stays empty.
        if (currRef.IsEmpty && mgr.BaseCurrency != null)
        {
          currRef = mgr.BaseCurrency.Reference;
          Cntx.PutValue (aView.BaseReference, "Currency", mgr.BaseCurrency.Reference);
        }

        AlfaDataSet ds = mgr.CreateSymbolsDataSet (currRef);
        aCtrl.DataSet = ds;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set (ex, AppError.Error);
      }
    }

  }
}
