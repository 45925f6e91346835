/*
 * Serves a view listing ICT objects with their applications and deployments, limited to objects
 * whose frontend provider department carries a role for which the current user is responsible.
 * OnEnterView stores the user's reference in userRef, which every query's Where clause embeds, so
 * it must run before the control and presentation handlers. The control-data handlers fill the
 * state, domain, department and attribute selectors and restore earlier selections from the view
 * context. OnGetDataSet reads cmbObjectState, cmbDomain, cbxShowDomains and cmbAttributes from
 * that context to build a filtered three-level tree. Each event handler reports exceptions through
 * an error state instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security.Authentication;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;

namespace ITPlanSolution
{
  /// <summary>
  /// View Handler for the IT Demand Manager view
  /// </summary>
  [AlfaClass("ViewHandler")]
  public class CS_DR_Manager_ViewHandler : AlfaExecutable
  {
    /// <summary>
    /// Spliced into the Role.Responsible CONTAINS filter of each query; it stays
    /// AlfaReference.Empty until OnEnterView has run.
    /// </summary>
    AlfaReference userRef = AlfaReference.Empty;

    public CS_DR_Manager_ViewHandler()
    {
    }


    #region Methods

    /// <summary>
    /// Event thrown by the view when the view is opened on the screen
    /// </summary>
    /// /// <param name="aView">The view instance</param>
    [AlfaMethod("ViewHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        // store the current user reference
        userRef = this.Cntx.GetCurrentUser().Reference;
      }

      catch (Exception e)
      {
        // On failure userRef keeps its earlier value, so later queries filter on that value.
        aView.ErrorState.Set(e, AppError.Error);
      }
      
    }

    #region Object States

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void GetObjectStateDataSet(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // The same state-name source that GetKnownStates validates against, so states offered here
        // pass that check.
        AlfaStrArray states = ObjectStateManager.GetStateNames(this.Cntx);

        AlfaDataSet ds = null;
        // A ComboBox gets the data set built with the third flag set; any other control type gets
        // all three flags off.
        if (aCtrl.ControlDef.Type == "ComboBox")
        {
          ds = this.Cntx.CreateStringDataSet(states, false, true, false);
        }
        else
        {
          ds = this.Cntx.CreateStringDataSet(states, false, false, false);
        }

        CommonUtil.TranslateMMDataSet(ds);

        // select columns 
        AlfaValue states1 = aView.GetCntxValue(aCtrl.Name);
        // The stored value is a comma-separated list such as "A,B", and each name in it is
        // selected; an empty value leaves nothing selected.
        if (!AlfaValue.IsNullOrEmpty(states1))
        {
          states = new AlfaStrArray(states1.ToString(), ',');
          for (int i = 0; i < states.Count; i++)
          {
            ds.Select(states[i], true);
          }
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion

    #region Domains

    /// <summary>
    /// Lists the domains of ICT objects whose frontend provider department has a role held by the
    /// current user.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void GetDomains(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // create the sql
        AlfaSql sql2 = new AlfaSql("Domain", "Domain.Name", "Domain.Name");
        sql2.Join = "INNERJOIN ICTObject ON ICTObject.Domain = Domain.REFSTR\r\nINNERJOIN OrgaUnit ON ICTObject.CS_ProviderDepartment_Frontend = OrgaUnit.REFSTR\r\nINNERJOIN Role ON Role.Object = OrgaUnit.REFSTR";
        sql2.Where = "Role.Responsible CONTAINS '" + userRef + "'";

        AlfaDataSet ds = this.Cntx.GetDataSet(sql2);
        // The joins return one row per matching ICT object and role, so a domain with three such
        // objects comes back three times until duplicates are removed.
        ds = ds.RemoveDuplications();

        AlfaReference selectedRef = aView.GetCntxRefValue("cmbDomain");
        // Restores the earlier choice; OnGetDataSet adds no domain condition while cmbDomain is
        // empty.
        ds.Select(selectedRef, true);

        // The row is inserted after selection is applied, at the top of the list.
        ds.InsertRow(0);

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion

    #region IT Departments

    /// <summary>
    /// Same pattern as GetDomains, but lists the responsible user's org units themselves and
    /// restores cmbDepartment.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void GetITDepartments(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // create the sql
        AlfaSql sql2 = new AlfaSql("OrgaUnit", "OrgaUnit.Name", "OrgaUnit.Name");
        sql2.Join = "INNERJOIN ICTObject ON ICTObject.CS_ProviderDepartment_Frontend = OrgaUnit.REFSTR\r\nINNERJOIN Role ON Role.Object = OrgaUnit.REFSTR";
        sql2.Where = "Role.Responsible CONTAINS '" + userRef + "'";

        AlfaDataSet ds = this.Cntx.GetDataSet(sql2);
        ds = ds.RemoveDuplications();

        AlfaReference selectedRef = aView.GetCntxRefValue("cmbDepartment");
        ds.Select(selectedRef, true);

        ds.InsertRow(0);

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion

    #region Show attributes

    [AlfaMethod("ViewHandler", "OnGetControlData")]
    public void GetShowAttributes(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        AlfaClass cls = this.Cntx.FindClassByName("Deployment");
        if (cls == null)
          return;

        AlfaStrArray filter = cls.PublicPropertyNames;
        // Walks backwards so RemoveAt(i) only shifts entries that have already been checked.
        for (int i = filter.Count - 1; i >= 0; i--)
        {
          AlfaProperty prop = cls.GetProperty(filter[i]);
          // This test matches RemoveUnknownAttributes, so every attribute offered here also
          // survives there.
          if (prop == null || prop.IsStatic || !prop.IsPersistent || !prop.IsSortable)
            filter.RemoveAt(i);
        }
        // With no Deployment class or no qualifying property, the method returns without assigning
        // a DataSet to the control.
        if (filter.Count == 0)
          return;

        // Show attributes dropdown
        AlfaDataSet ds = this.Cntx.CreateStringDataSet(filter, true, false, false);
        for (int i = 0; i < ds.Count; i++)
        {
          AlfaProperty prop = cls.GetProperty(ds.GetString(i, "Name"));
          if (prop != null)
          {
            // Pairs each row's property name with the caption from GetPropertyCaption, the same
            // caption later used as the column header.
            ds[i][0].Set(new AlfaStrValue(prop.Name,
              this.Cntx.GetPropertyCaption(cls, prop, true)));
          }
        }

        // expand previous state of attribute selection
        filter = new AlfaStrArray(aView.GetCntxStrValue("cmbAttributes"), ',');
        for (int i = 0; i < filter.Count; i++)
        {
          ds.Select(filter[i], true);
        }

        aCtrl.DataSet = ds;
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }
    #endregion

    /// <summary>
    /// Event thrown to generate the required presentation data of the view
    /// </summary>
    /// /// /// <param name="anObject">The presentation object</param>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
    {
      try
      {
        // get the information of the view controls
        string selectedState = anObject.View.GetCntxStrValue("cmbObjectState");
        AlfaReference selectedDomain = anObject.View.GetCntxRefValue("cmbDomain");
        bool domainsVisible = anObject.View.GetCntxBoolValue("cbxShowDomains");

        // Fixed Deployment columns plus the validated extra attributes all get the "Deployment."
        // prefix; an attribute "X" becomes "Deployment.X".
        AlfaStrArray cols = new AlfaStrArray("REFSTR,Object,Name,ObjectState,StartDate,EndDate", ',');
        AlfaStrArray additional = new AlfaStrArray(anObject.View.GetCntxStrValue("cmbAttributes"), ',');
        RemoveUnknownAttributes(additional);
        cols.Adjoin(additional);

        cols.AddPrefix("Deployment.");

        // create the columns to search
        AlfaSql sql = new AlfaSql("ICTObject",
          "ICTObject.REFSTR,ICTObject.Name,Domain.Name,ICTObject.ObjectState,ICTObject.StartDate,ICTObject.EndDate,Application.REFSTR,Application.ICTObject,Application.Name,Application.Version,Application.ObjectState,Application.StartDate,Application.EndDate," + cols.ToCommaString(),
          "ICTObject.Name,Application.Name,Application.Version,Deployment.Name");
        // Inner joins keep only ICT objects that have a domain and a frontend department carrying
        // a role; left joins keep ICT objects without applications and applications without
        // deployments, with null columns.
        sql.Join = "INNERJOIN Domain ON ICTObject.Domain = Domain.REFSTR\r\nINNERJOIN OrgaUnit ON ICTObject.CS_ProviderDepartment_Frontend = OrgaUnit.REFSTR\r\nINNERJOIN Role ON Role.Object = OrgaUnit.REFSTR\r\nLEFTJOIN Application ON Application.ICTObject = ICTObject.REFSTR\r\nLEFTJOIN Deployment ON Deployment.Object = Application.REFSTR";
        sql.Where = "Role.Responsible CONTAINS '" + userRef + "'";

        if (selectedState != "")
        {
          // Unknown names are dropped: with known states A and B, " A, X ,B" becomes "A,B", while
          // "X" alone becomes "" and no state filter is applied.
          selectedState = GetKnownStates(selectedState);
        }

        if (selectedState != "")
        {
          // The IS NULL branches keep left-join rows that have no application or deployment; only
          // application and deployment states are filtered, not the ICT object's own state.
          string filter1 = "(AND (OR Application.ObjectState IS NULL Application.ObjectState CONTAINSOR '" + selectedState + "') (OR Deployment.ObjectState IS NULL Deployment.ObjectState CONTAINSOR '" + selectedState + "'))";
          // Each extra condition wraps the existing Where as (AND new old), so the role
          // restriction is always kept.
          sql.Where = "(AND " + filter1 + " " + sql.Where + ")";
        }

        if (!selectedDomain.IsEmpty)
        {
          string filter1 = " Domain.REFSTR = '" + selectedDomain + "' ";
          sql.Where = "(AND " + filter1 + " " + sql.Where + ")";
        }

        AlfaDataSet ds = this.Cntx.GetDataSet(sql);

        ds.RenameColumn("Domain.Name", "ICTObject.Domain");
        ds.GroupBy("ICTObject.REFSTR", "Application.ICTObject", "Application.REFSTR", 0);
        ds.GroupBy("Application.REFSTR", "Deployment.Object", "Deployment.REFSTR", 1);
        ds.RemoveColumns("ICTObject.REFSTR,Application.REFSTR,Application.ICTObject,Deployment.REFSTR,Deployment.Object");
        // Name "N" and version "2" become "N v.2" in Application.Name.
        ds.JoinColumns("Application.Name,Application.Version", "Application.Name", " v.");
        // The three state and date columns are merged with spaces into the ICTObject columns, so
        // one column serves every tree level.
        ds.JoinColumns("ICTObject.ObjectState,Application.ObjectState,Deployment.ObjectState", "ICTObject.ObjectState", " ");
        ds.JoinColumns("ICTObject.StartDate,Application.StartDate,Deployment.StartDate", "ICTObject.StartDate", " ");
        ds.JoinColumns("ICTObject.EndDate,Application.EndDate,Deployment.EndDate", "ICTObject.EndDate", " ");

        ds.Info = new AlfaDataSetInfo();
        // Three levels: ICT object, application, deployment.
        ds.Info.TreeLevel = 3;
        ds.TreeInfoType =  DSTreeInfoType.RowId;
        ds.Info.CreateColInfo(SolTr.Translate("ICT Object"), ds.GetColIndex("ICTObject.Name"));
        // The domain column stays in the data set either way; only its header depends on
        // cbxShowDomains.
        if (domainsVisible) ds.Info.CreateColInfo(SolTr.Translate("Domain"), ds.GetColIndex("ICTObject.Domain"));
        ds.Info.CreateColInfo(SolTr.Translate("Application"), ds.GetColIndex("Application.Name"));
        ds.Info.CreateColInfo(SolTr.Translate("Deployment"), ds.GetColIndex("Deployment.Name"));
        ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.GetColIndex("ICTObject.ObjectState"));
        ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("ICTObject.StartDate"));
        ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("ICTObject.EndDate"));

        AlfaClass cls = this.Cntx.FindClassByName("Deployment");
        for (int i = 0; i < additional.Count; i++)
        {
          // Only attributes that passed RemoveUnknownAttributes are in additional, and their
          // headers use the same captions as the attribute dropdown.
          AlfaProperty prop = cls.GetProperty(additional[i]);
          if (prop != null)
          {
            ds.Info.CreateColInfo(this.Cntx.GetPropertyCaption(cls, prop, true), ds.GetColIndex("Deployment." + additional[i]));
          }
        }
        // clear the tree structure since we must rebuild it fully
        ds.SetTreeColumns("");
        // remove sorting
        ds.SortColumns.Clear();
        // Rows are expanded only in Normal rescan mode.
        if (anObject.View.RescanMode == PORescanMode.Normal)
          ds.ExpandAllRows();


        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception exc)
      {

        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Returns the requested names, trimmed and in request order, that exactly match a known state,
    /// joined with commas; a name repeated in the request stays repeated.
    /// </summary>
    private string GetKnownStates(string aStates)
    {
      AlfaStrArray known = ObjectStateManager.GetStateNames(this.Cntx);
      AlfaStrArray requested = new AlfaStrArray(aStates, ',');
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < requested.Count; i++)
      {
        string state = requested[i].Trim();
        for (int j = 0; j < known.Count; j++)
        {
          if (known[j] == state)
          {
            if (sb.Length > 0)
              sb.Append(',');
            sb.Append(state);
            break;
          }
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// Trims the list in place to public, non-static, persistent, sortable Deployment properties.
    /// When the class is missing, names is empty, known stays false, GetProperty is never called,
    /// and every entry is removed.
    /// </summary>
    private void RemoveUnknownAttributes(AlfaStrArray anAttributes)
    {
      AlfaClass cls = this.Cntx.FindClassByName("Deployment");
      AlfaStrArray names = cls == null ? new AlfaStrArray() : cls.PublicPropertyNames;
      for (int i = anAttributes.Count - 1; i >= 0; i--)
      {
        bool known = false;
        for (int j = 0; j < names.Count; j++)
        {
          if (names[j] == anAttributes[i])
          {
            known = true;
            break;
          }
        }
        AlfaProperty prop = known ? cls.GetProperty(anAttributes[i]) : null;
        if (prop == null || prop.IsStatic || !prop.IsPersistent || !prop.IsSortable)
          anAttributes.RemoveAt(i);
      }
    }

    /// <summary>
    /// Links the new instance to its source via "Object" and to a Stack owned by the source; only
    /// the first returned stack is linked, and none if no stack is found.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
    public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // add the object relation
        this.Cntx.AddRelation(anInfo.Reference, "Object", aSrcRef);

        // additionally add the stack
        AlfaSql sql = new AlfaSql("Stack", "");
        sql.Where = "Owner CONTAINS '" + aSrcRef + "'";
        AlfaDataSet ds = this.Cntx.GetDataSet(sql);

        if (ds.Count > 0)
        {
          this.Cntx.AddRelation(anInfo.Reference, "Stack", ds[0].Reference);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the ShowRoles action stores the current selection under the OBJECTS_FOR_ROLES
        // global; other actions pass through unchanged.
        if (anInfo.Name == "ShowRoles")
        {
          AlfaRefArray list = anObject.GetSelection();

          anObject.Globals["OBJECTS_FOR_ROLES"] = list;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    #endregion
  }
}
