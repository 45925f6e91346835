/*
 * Backs the editor for contact user records. On entry it ensures a login-detail instance for the
 * record and seeds new contacts as external with a unique GUID user name. A locale list is built
 * from the .NET specific cultures. On save the e-mail address, trimmed and upper-cased, becomes
 * the user name after an ambiguity check, and the anonymization-exclusion flag is stored as a
 * boolean.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ADMIN_UserContactEditorHandler : AlfaExecutable
  {
    public ADMIN_UserContactEditorHandler()
    {
    }


    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        // make sure the locking record is in the database
        Cntx.ModelSource.UserManager.GetUserLoginDetailInstanceForUpdate(aView.BaseReference);

        if (Cntx.IsInstanceNew(aView.BaseReference))
        {
          // A fresh GUID gives a new contact a user name that cannot collide until OnExitView
          // replaces it with the e-mail-based name.
          Cntx.PutValue(aView.BaseReference, "TYPE", (int)AlfaUserLoginDetail.ContactTypes.External);
          Cntx.PutValue(aView.BaseReference, "USER_NAME", AlfaGuid.New());
        }

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
    public void OnGetLocales(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        string localeSelected = Cntx.GetStrValue(aView.BaseReference, "PreferredLanguage");

        AlfaDataSet set = Cntx.CreateDataSet("", "");
        set.AddColumn("Name", AlfaValueType.Text, true);

        CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

        int rowIndex = 0;
        foreach (CultureInfo culture in cultures)
        {
          // Each row stores the culture code, such as de-DE, as its value and shows the culture's
          // display name. The row whose code matches the stored language is selected as it is
          // added.
          AlfaValue val = (set.AddEmptyRow())[0];
          val.Set(culture.Name);

          if (culture.Name == localeSelected)
            set.Select(rowIndex, true);

          val.TranslatedDatum = culture.DisplayName;

          ++rowIndex;
        }
        // A blank top row allows no preferred language; the rows are then sorted.
        set.InsertRow(0);
        set.Sort();

        aCtrl.DataSet = set;
      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }
    }


    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      try
      {
        if (!bRes)
          return; // the editor will be closed

        // change the user name to upper case

        string NewEmailAddress = Cntx.GetStrValue(aView.BaseReference, "EMail");

        // Only a non-blank address is validated. A blank one yields an empty user name, which
        // still goes through the name check.
        if(NewEmailAddress.Trim() != "")
          SecurityUtils.ValidateEMail(NewEmailAddress);

        string userName = NewEmailAddress.Trim().ToUpperInvariant();
        
        // check the user (or contact) names for ambiguity 
        Cntx.ModelSource.UserManager.CheckUserName(aView.BaseReference, userName);

        Cntx.PutValue(aView.BaseReference, "USER_NAME", userName);
        // Called again after the user name changes, so the login-detail record reflects the final
        // name.
        Cntx.ModelSource.UserManager.GetUserLoginDetailInstanceForUpdate(aView.BaseReference);

        string val = Cntx.GetStrValue(aView.BaseReference, "ExcludedFromAnonymization");
        // A visible control takes precedence over the stored value.
        if ((aView.FindControl("ExcludedFromAnonymization") as AlfaControl) != null)
        {
          val = aView.GetControlValue("ExcludedFromAnonymization", true);
        }

        // A missing value is stored as false. Any other text must be "True" or "False", or
        // Boolean.Parse throws and the error is reported on the view.
        if (String.IsNullOrEmpty(val))
          val = "False";

        if (val != null && !String.IsNullOrWhiteSpace(val))
        {
          Cntx.PutValue(aView.BaseReference, "ExcludedFromAnonymization", Boolean.Parse(val));
        }
        else
        {
          Cntx.ClearValue(aView.BaseReference, "ExcludedFromAnonymization");
        }

      }
      catch (Exception except)
      {
        aView.ErrorState.Set(except, AppError.Error);
      }

    }
  }
}
