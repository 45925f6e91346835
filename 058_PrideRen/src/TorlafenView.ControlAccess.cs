using System;
using System.Data;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Extensions;

namespace PrideRen
{
  public partial class AlfaView: AlfaPresentationObject, IAlfaView
	{
    /// <summary>
    /// Builds the context value of the given control from its current data
    /// </summary>
    /// <param name="aCtrl"></param>
    /// <returns></returns>
    public AlfaValue GetContextValue(AlfaControl aCtrl)
    {
      // Null means the control carries no context value at all. A non-null result can still be
      // undefined when the control has no data or nothing selected, so callers must check
      // Defined() and not just test for null.
      if (aCtrl.ControlDef.ValueType == AlfaValueType.Unknown) return null;
      AlfaValue val = AlfaValue.MakeValue(aCtrl.ControlDef.ValueType);

      switch (aCtrl.Type)
      {
        case ControlTypeNames.Edit:
        case ControlTypeNames.Memo:
        case ControlTypeNames.EditableComboBox:
        case ControlTypeNames.CheckBox:
          if (aCtrl.Data != "") val.Set(aCtrl.Data);
          break;

        case ControlTypeNames.RadioButtonGroup:
        case ControlTypeNames.ComboBox:
          if (aCtrl.DataSet == null) break;
          AlfaIntArray sel = aCtrl.DataSet?.SelectedIndexes;
          if ((sel?.Count??0) == 0) break;
          switch (aCtrl.ControlDef.ValueType)
          {
            case AlfaValueType.Integer:
            case AlfaValueType.DateTime:
            case AlfaValueType.Real:
            case AlfaValueType.String:
              val.Set(aCtrl.Data);
              break;
            case AlfaValueType.Reference:
              // Only the first selected index is used, so a multi-selection yields a single
              // reference. An empty reference leaves the value unset.
              AlfaReference reference = aCtrl.DataSet?[sel[0]].Reference;
              if (reference == null || reference.IsEmpty) break;
              val.Set(reference);
              break;
          }
          break;

        case ControlTypeNames.CheckedListBox:
        case ControlTypeNames.CheckedComboBox:
        case ControlTypeNames.CheckedReorderControl:
          if (aCtrl.DataSet == null) break;
          switch(aCtrl.ControlDef.ValueType)
          {
            case AlfaValueType.Text:
            case AlfaValueType.StringArray:
              AlfaStrArray sval = new AlfaStrArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (aCtrl.DataSet[i].IsSelected)
                  sval.Add(aCtrl.DataSet[i].ToString(false));
              }
              // An empty selection leaves val undefined instead of holding an empty array, so
              // context readers fall back to their "not defined" defaults.
              if (sval.Count == 0) break;	//don't set empty array
              val.Set(sval);
              break;
            case AlfaValueType.ReferenceArray:
              AlfaRefArray ralfa = new AlfaRefArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (aCtrl.DataSet[i].IsSelected && !aCtrl.DataSet[i].Reference.IsEmpty)
                  ralfa.Add(aCtrl.DataSet[i].Reference);
              }
              if (ralfa.Count == 0) break;	//не установливаем пустой массив
              val.Set(ralfa);
              break;
            case AlfaValueType.IntegerArray:
              AlfaIntArray ival = new AlfaIntArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (aCtrl.DataSet[i].IsSelected)
                {
                  try
                  {
                    // Items that do not parse as int are logged and skipped, not fatal. With items
                    // "3", "x" and "5" selected, the array becomes [3, 5]. Parsing follows the
                    // current culture.
                    int tmp = int.Parse(aCtrl.DataSet[i].ToString(false));
                    ival.Add(tmp);
                  }
                  catch (Exception ex)
                  {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General , ex.Message, ex);
                  }
                }
              }
              if (ival.Count == 0) break;	//не установливаем пустой массив
              val.Set(ival);
              break;
            case AlfaValueType.RealArray:
              AlfaRealArray rval = new AlfaRealArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (aCtrl.DataSet[i].IsSelected)
                {
                  try
                  {
                    // Parsing follows the current culture, so the decimal separator depends on the
                    // user's locale. Unparsable items are logged and dropped.
                    double tmp = double.Parse(aCtrl.DataSet[i].ToString(false));
                    rval.Add(tmp);
                  }
                  catch (Exception ex)
                  {
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.General , ex.Message, ex);
                  }
                }
              }
              if (rval.Count == 0) break;	//не установливаем пустой массив
              val.Set(rval);
              break;
            case AlfaValueType.String:
              string strval = "";
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (aCtrl.DataSet[i].IsSelected)
                {
                  // Selected items are joined with commas, with no space and no escaping. Items
                  // "A" and "B" give "A,B". An item that itself contains a comma cannot be told
                  // apart afterwards.
                  if (strval != "") strval = strval + ",";
                  strval = strval + aCtrl.DataSet[i].ToString(false);
                }
              }
              if (strval == "") break;
              val.Set(strval);
              break;
          }
          break;

        case ControlTypeNames.ReorderControl:
          if (aCtrl.DataSet == null) break;
          switch(aCtrl.ControlDef.ValueType)
          {
            case AlfaValueType.Text:
            case AlfaValueType.StringArray:
              AlfaStrArray sval = new AlfaStrArray();
              // Unlike the checked variants, a reorder control contributes every item in its
              // current display order, whether selected or not. Order is the meaningful part of
              // its value.
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                sval.Add(aCtrl.DataSet[i].ToString(false));
              }
              if (sval.Count == 0) break;	//don't set empty array
              val.Set(sval);
              break;
            case AlfaValueType.ReferenceArray:
              AlfaRefArray ralfa = new AlfaRefArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                // Items with empty references are skipped, so the array length can be less than
                // the item count.
                if (!aCtrl.DataSet[i].Reference.IsEmpty)
                  ralfa.Add(aCtrl.DataSet[i].Reference);
              }
              if (ralfa.Count == 0) break;	//не установливаем пустой массив
              val.Set(ralfa);
              break;
            case AlfaValueType.IntegerArray:
              AlfaIntArray ival = new AlfaIntArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                try
                {
                  int tmp = int.Parse(aCtrl.DataSet[i].ToString(false));
                  ival.Add(tmp);
                }
                catch (Exception ex)
                {
                  LogHelper.WriteDebug(QuanoLix.LogSubjects.General , ex.Message, ex);
                }
              }
              if (ival.Count == 0) break;	//не установливаем пустой массив
              val.Set(ival);
              break;
            case AlfaValueType.RealArray:
              AlfaRealArray rval = new AlfaRealArray();
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                try
                {
                  double tmp = double.Parse(aCtrl.DataSet[i].ToString(false));
                  rval.Add(tmp);
                }
                catch (Exception ex)
                {
                  LogHelper.WriteDebug(QuanoLix.LogSubjects.General , ex.Message, ex);
                }
              }
              if (rval.Count == 0) break;	//не установливаем пустой массив
              val.Set(rval);
              break;
            case AlfaValueType.String:
              string strval = "";
              for (int i = 0; i < aCtrl.DataSet.Count; i++)
              {
                if (strval != "") strval = strval + ",";
                strval = strval + aCtrl.DataSet[i].ToString(false);
              }
              if (strval == "") break;
              val.Set(strval);
              break;
          }
          break;

        case ControlTypeNames.EditSearch:
          if (aCtrl.RefImage.Reference.IsEmpty)
            break;
          val.Set(aCtrl.RefImage.Reference);
          break;
        case ControlTypeNames.RoleEditSearch:
          // Each step of the chain is checked, so a missing responsible image leaves the value
          // undefined instead of throwing.
          if (aCtrl.ResponsibleImage != null && aCtrl.ResponsibleImage.Reference != null && !aCtrl.ResponsibleImage.Reference.IsEmpty )
            val.Set(aCtrl.ResponsibleImage.Reference);
          break;
      }
      return val;
    }

    #region Properties
    public AlfaViewType ViewType
    {
      get { return viewType; }
      set { viewType = value; }
    }

    public AlfaControlArray Controls
    {
      get { return controls; } 
    }

    public AlfaControl CurrentControl
    {
      get { return curControl; }
      set { curControl = value; }
    }
    #endregion Properties

    public AlfaReference GetViewReference(AlfaControl aControl)
    {
      // Priority order: the control's own base reference first, then its workflow artifact
      // reference, then the view's context reference when a context instance exists. The view's
      // base reference is the last resort.
      if (!aControl.BaseReference.IsEmpty)
        return aControl.BaseReference;
      if (!AlfaReference.IsNullOrEmpty(aControl.Wfs_ArtifactRef))
        return aControl.Wfs_ArtifactRef;
      if (contextInstance != null)
        return ContextReference;
      return baseReference;
    }
    public override AlfaMethodArray GetExecutableMethods()
    {
      // View-level methods come first, then each control appends its own. Consumers that take the
      // first match therefore prefer view methods.
      AlfaMethodArray methArr = new AlfaMethodArray();

      if (viewDef?.Methods != null)
        foreach (var alfaMethod in viewDef.Methods)
          methArr.Add(alfaMethod);

      if (AlfaControlArray.IsNullOrEmpty(controls)) return methArr;

      for (int i = 0; i < controls.Count; i++)
        controls[i].GetControlMethods(methArr);

      return methArr;
    }

    public AlfaMethod FindControlMethodByType(AlfaControl aControl, string aMethodType)
    {
      if (aControl == null) return null;
      if (aControl.ControlDef == null) return null;
      if (aControl.ControlDef.Methods == null) return null;
      for (int i = 0; i < aControl.ControlDef.Methods.Count; i++)
      {
        AlfaMethod mth = aControl.ControlDef.Methods[i];
        // Only the first method with the given type is considered. If that method has no
        // MethodInfo, null is returned even when a later method of the same type has one.
        if (mth.Type == aMethodType)
        {
          if (mth.MethodInfo != null)
            return mth;
          return null;
        }
      }
      return null;
    }

    /// <summary>
    /// just calls FindControlByName
    /// </summary>
    /// <param name="aName"></param>
    /// <returns></returns>
    public IAlfaControl FindControl(string aName)
    {
      return FindControlByName(aName);
    }

    /// <summary>
    /// Sets the value of the control aCtrlName , if it is found
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <param name="aValue"></param>
    /// <exception cref="PrideRenException"></exception>
    public void SetControlValue(string aCtrlName, string aValue)
    {
      AlfaControl ctrl = FindControlByName(aCtrlName);
      if (ctrl == null)
        throw new PrideRenException(Tr.Translate("Cannot find the control ") + aCtrlName);
      // An unknown name throws instead of being ignored, so scripts find out about misspelled
      // control names.
      ctrl.Data = aValue;
    }

    /// <summary>
    /// Enables the value of the control aCtrlName 
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <param name="bEnabled"></param>
    /// <exception cref="PrideRenException"></exception>
    public void SetControlEnabled(string aCtrlName, bool bEnabled)
    {
      AlfaControl ctrl = FindControlByName(aCtrlName);
      if (ctrl == null)
        throw new PrideRenException(Tr.Translate("Cannot find the control ") + aCtrlName);
      ctrl.Enabled = bEnabled;
    }

    /// <summary>
    /// Sets the value of the control aCtrlName as visible, if it is found 
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <param name="bEnabled"></param>
    /// <exception cref="PrideRenException"></exception>
    public void SetControlVisible(string aCtrlName, bool bEnabled)
    {
      AlfaControl ctrl = FindControlByName(aCtrlName);
      if (ctrl == null)
        throw new PrideRenException(Tr.Translate("Cannot find the control ") + aCtrlName);
      ctrl.Visible = bEnabled;
    }

    /// <summary>
    /// Returns the string representation of the selected value of the given control
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <param name="bGetTranslated"></param>
    /// <returns>the string representation of the selected value or makes an empty string when nothing is selected </returns>
    /// <exception cref="PrideRenException"></exception>
    public string GetControlValue(string aCtrlName, bool bGetTranslated = true)
    {
      AlfaControl ctrl = FindControlByName(aCtrlName);
      if (ctrl == null)
        throw new PrideRenException(Tr.Translate("Cannot find the control ") + aCtrlName);
      if (ctrl.Type == ControlTypeNames.Edit || ctrl.Type == ControlTypeNames.Memo ||
          ctrl.Type == ControlTypeNames.EditableComboBox || ctrl.Type == ControlTypeNames.FileSelector)
        return ctrl.Data;
      if (ctrl.Type == ControlTypeNames.ListBox)
      {
        // A single selection is returned as one reference string, and several are returned
        // comma-separated. An empty data set gives "".
        if (!AlfaDataSet.IsNullOrEmpty(ctrl.DataSet))
        {
          AlfaRefArray aSelection = ctrl.DataSet.Selection;

          if (aSelection.Count == 1)
            return aSelection[0].ToString();
          if (aSelection.Count > 1)
            return aSelection.ToCommaString();
        }
        return "";
      }
      if (ctrl.Type == ControlTypeNames.CheckBox)
        return ctrl.Data;
      if (ctrl.Type == ControlTypeNames.ComboBox || ctrl.Type == ControlTypeNames.RadioButtonGroup)
      {
        if (AlfaDataSet.IsNullOrEmpty(ctrl.DataSet))
          return "";
        // Only the first selected item is returned. By default it is the translated text, unlike
        // GetContextValue, which always uses the untranslated form.
        for (int i = 0; i < ctrl.DataSet.Count; ++i)
        {
          if (ctrl.DataSet[i].IsSelected)
            return ctrl.DataSet[i].ToString(bGetTranslated);
        }
        return "";
      }
      return "";
    }

    /// <summary>
    /// Returns the Userdata property of a control
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the user data defined for the control or null if it is not defined</returns>
    /// <exception cref="PrideRenException"></exception>
    public object GetControlUserData(string aCtrlName)
    {
      AlfaControl ctrl = FindControlByName(aCtrlName);
      if (ctrl == null)
        throw new PrideRenException(Tr.Translate("Cannot find the control ") + aCtrlName);
      return ctrl.UserData;
    }

    public bool ContainsCntxValue(string aCtrlName)
    {
      // A key that is present but holds null counts as absent here, the same as a missing key.
      return cntxValueHash[aCtrlName] != null;
    }

    /// <summary>
    /// Returns the context value of a TorlafenValue type 
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the TorlafenValue object that contains the value of the named context variable and that is defined </returns>
    public AlfaValue GetCntxValue(string aCtrlName)
    {
      return (AlfaValue)cntxValueHash[aCtrlName];
    }

    /// <summary>
    /// Returns the context value of string type that is defined
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns> a string representation of the TorlafenValue object that contains the value 
    ///           of the named context variable; or an empty string otherwise </returns>
    public string GetCntxStrValue(string aCtrlName)
    {
      string strValue = "";
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        // For names recognised as reference-list context variables, a reference array is rendered
        // in SQL IN-clause form instead of the plain ToString output.
        if (ReportChartViewsSupport.IsRefsContextVarName(aCtrlName) &&
            val is AlfaRefCValue refCValue)
          strValue = refCValue.ToSqlInClauseString();
        else
          strValue = val.ToString();
      }
      return strValue;
    }

    /// <summary>
    /// Returns the context value if it is defined for the named variable and is typed as TorlafenStrArray
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns> the TorlafenStrArray obtained  from the context variable, or an empty TorlafenStrArray otherwise</returns>
    public AlfaStrArray GetCntxStrArrayValue(string aCtrlName)
    {
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined() && val is AlfaStrCValue)
        return ((AlfaStrCValue)val).Datum;
      return new AlfaStrArray();
    }

    /// <summary>
    /// Returns the value if it is defined for the named variable and is typed as int
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the Int context value or int.MinValue if not defined</returns>
    public int GetCntxIntValue(string aCtrlName)
    {
      // int.MinValue marks "not defined or not parsable". A stored value equal to int.MinValue
      // cannot be told apart from a missing one.
      int retInt = int.MinValue;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.Integer)
          retInt = ((AlfaIntValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          int parsedInt = int.MinValue;
          // A string-typed value is accepted when it parses. Any other type leaves the sentinel.
          if (int.TryParse((string)val.Datum, out parsedInt))
            retInt = parsedInt;
        }
      }
      return retInt;
    }

    /// <summary>
    /// Returns the value of the named variable typed as double, or double.MinValue if it is undefined
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the double context value or double.MinValue if not defined</returns>
    public double GetCntxRealValue(string aCtrlName)
    {
      // double.MinValue is the "not defined" sentinel. Callers must compare against it, not
      // against zero.
      double retVal = double.MinValue;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.Real)
          retVal = ((AlfaRealValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          double parsedVal = double.MinValue;
          if (double.TryParse((string)val.Datum, out parsedVal))
            retVal = parsedVal;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Returns the value of the named variable typed as bool, or false if it is undefined
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the bool context value or false if not defined</returns>
    public bool GetCntxBoolValue(string aCtrlName)
    {
      // Undefined, unparsable and false values all read as false. Use GetCntxBoolValueIfDefined
      // when the difference matters.
      bool retVal = false;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.Boolean)
          retVal = ((AlfaBoolValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          bool parsedVal = false;
          if (bool.TryParse((string)val.Datum, out parsedVal))
            retVal = parsedVal;
        }
      }
      return retVal;
    }
    /// <summary>
    /// Returns the value of the named variable typed as bool, or null if it is undefined
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the bool context value or null if not defined</returns>
    public bool? GetCntxBoolValueIfDefined(string aCtrlName)
    {
      // Null results for an undefined value, for a string that is not "true" or "false"
      // (case-insensitive), and for any other value type.
      object retVal = null;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.Boolean)
          retVal = ((AlfaBoolValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          bool parsedVal = false;
          if (bool.TryParse((string)val.Datum, out parsedVal))
            retVal = parsedVal;
        }
      }
      if (retVal == null)
        return null;
      return (bool)retVal;
    }

    /// <summary>
    /// Returns the value of the named variable typed as DateTime, or DateTime.MinValue if it is undefined
    /// </summary>
    /// <param name="aCtrlName"></param>
    /// <returns>the value of the named variable typed as DateTime, or DateTime.MinValue if it is undefined</returns>
    public DateTime GetCntxDateValue(string aCtrlName)
    {
      var retVal = DateTime.MinValue;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        // Both DateTime and TimeSpan values are read through the date-time value type.
        if (val.Type == AlfaValueType.DateTime || val.Type == AlfaValueType.TimeSpan)
          retVal = ((AlfaDateTimeValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
          {
            DateTime parsedVal = DateTime.MinValue;
            if (DateTime.TryParse((string)val.Datum, out parsedVal))
              retVal = parsedVal;
          }
      }
      return retVal;
    }


    public AlfaReference GetCntxRefValue(string aCtrlName)
    {
      AlfaReference retRef = AlfaReference.Empty;
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.Reference)
          retRef = ((AlfaRefValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          // A string that fails to build a reference is silently ignored, and the result stays
          // TorlafenReference.Empty.
          try { retRef = new AlfaReference((string)val.Datum); }
          catch(Exception){}
        }
      }
      return retRef;
    }

    public AlfaRefArray GetCntxRefArrayValue(string aCtrlName)
    {
      AlfaRefArray refArrayValue = new AlfaRefArray();
      AlfaValue val = (AlfaValue)cntxValueHash[aCtrlName];
      if (val != null && val.Defined())
      {
        if (val.Type == AlfaValueType.ReferenceArray)
          refArrayValue = ((AlfaRefCValue)val).Datum;
        else
          if (val.Type == AlfaValueType.String)
        {
          // Parse failures are swallowed, so the result may be empty or hold whatever Set accepted
          // before failing.
          try { refArrayValue.Set((string)val.Datum); }
          catch(Exception){}
        }
      }
      return refArrayValue;
    }
    public void PutCntxValue(string aName, AlfaValue aVal)
    {
      // Storing under an existing name replaces the previous value. Storing null makes
      // ContainsCntxValue report false for that name.
      if (cntxValueHash.Contains(aName))
      {
        cntxValueHash[aName] = aVal;
        return;
      }
      cntxValueHash.Add(aName, aVal);
    }
    public void RemoveCntxValue(string aName)
    {
      if (cntxValueHash.Contains(aName))
      {
        cntxValueHash.Remove(aName);
      }
    }

    public AlfaDataSet GetControlDataSet(string aCtrlName)
    {
      AlfaControl control = FindControlByName(aCtrlName);
      if (control == null)
        return null;
      // A control backed by a presentation data set exposes that data set in preference to its own
      // DataSet property.
      if (control.PresentationObject != null && control.PresentationObject is AlfaPresentationDataSet)
        return ((AlfaPresentationDataSet)control.PresentationObject).DataSet;
      return control.DataSet;
    }
    /// <summary>
    /// Makes an TorlafenControlArray containing all the controls of the view
    /// </summary>
    /// <returns></returns>
    public AlfaControlArray GetAllControls()
    {
      AlfaControlArray retArr = new AlfaControlArray();
      if (controls == null) return retArr;
      for (int i = 0; i < controls.Count; ++i)
      {
        // The parent is added before its children, giving a depth-first, parent-first order.
        AlfaControl aCtrl = controls[i];
        retArr.Add(aCtrl);
        aCtrl.GetAllChildControls(retArr);
      }
      return retArr;
    }
    /// <summary>
    /// Return an enumerator for all controls of the view, including child controls
    /// </summary>
    public IEnumerable<AlfaControl> TraverseControls()
    {
      if (AlfaControlArray.IsNullOrEmpty(controls))
        yield break;
      // Each top-level control yields itself and its descendants. Traversal is lazy, so changes to
      // controls during enumeration affect the result.
      foreach (var childControl in controls.SelectMany(ctrl => ctrl.TraverseControls()))
        yield return childControl;
    }

    /// <summary>
    /// Finds a control having the given name in the control array 
    /// </summary>
    /// <param name="aName"></param>
    /// <returns></returns>
    public AlfaControl FindControlByName(string aName)
    {
      if (controls == null) return null;
      for (int i = 0; i < controls.Count; ++i)
      {
        // Top-level controls are searched in order, and the first match wins. This includes
        // matches nested inside an earlier control.
        AlfaControl ctrl = controls[i].FindControl(aName);
        if (ctrl != null) return ctrl;
      }
      return null;
    }

    /// <summary>
    /// Finds a control having the given Property in the control array 
    /// </summary>
    /// <param name="aName"></param>
    /// <returns></returns>
    public AlfaControl FindControlByProperty(string aName)
    {
      if (controls == null) return null;
      for (int i = 0; i < controls.Count; ++i)
      {
        AlfaControl ctrl = controls[i].FindControlByProperty(aName);
        if (ctrl != null) return ctrl;
      }
      return null;
    }

    /// <summary>
    /// Find a control having a given subtype in the group of controls
    /// </summary>
    /// <param name="aSubType"></param>
    /// <returns></returns>
    public AlfaControl FindControlBySubType(string aSubType)
    {
      if (controls == null) return null;
      for (int i = 0; i < controls.Count; ++i)
      {
        AlfaControl c = controls[i].FindControlBySubType(aSubType);
        if (c != null) return c;
      }
      return null;
    }

    /// <summary>
    /// Finds a control by the sql parameter name
    /// </summary>
    /// <param name="aParamName"></param>
    /// <returns>the searched control or null if the control is not found</returns>
    public AlfaControl FindControlBySqlParamName(string aParamName)
    {
      AlfaControl retCtrl = null;
      string searchedParamName = aParamName.GetParamNameWithoutDbIdentifier();
      // The search includes nested child controls, not just the top-level ones.
      var allControls = GetAllControls();
      for (int i = 0; i < allControls.Count; ++i)
      {
        var paramName = allControls[i].ControlDef.SqlParamName.GetParamNameWithoutDbIdentifier();
        // A match on SqlParamName always wins over a match on Name, even when the Name match comes
        // earlier in the list. The database identifier is stripped from both sides before
        // comparing.
        if (paramName.Equals(searchedParamName))
          return allControls[i];
      }

      // Fallback pass: only runs when no control's SqlParamName matched, and lets a parameter be
      // bound by the control's own name.
      for (int i = 0; i < allControls.Count; ++i)
      {
        var paramName = allControls[i].ControlDef.Name.GetParamNameWithoutDbIdentifier();
        if(paramName.Equals(searchedParamName))
        {
          return allControls[i];
        }
      }
      return retCtrl;
    }
    public void CreateControls()
    {
      if (viewDef == null) return;
      if (viewDef.Controls.Count == 0) return;
      // The array is replaced, not cleared, so a second call drops the earlier control instances.
      // With no definitions, or a null viewDef, the existing controls stay as they are.
      controls = new AlfaControlArray();
      for (int i = 0; i < viewDef.Controls.Count; i++)
      {
        AlfaControlDef cDef = viewDef.Controls[i];
        if (cDef.Visible)
        {
          AlfaControl ctrl = null;
          // Only definitions with Visible set get a control. A hidden definition never becomes a
          // control, so name lookups on this view cannot find it.
          if (cDef.Type == ControlTypeNames.SimpleTab)
            ctrl = new AlfaSimpleTabControl(this, cDef, id + "_" + i);
          else
            ctrl = new AlfaControl(this, cDef, id + "_" + i);
          ctrl.Parent = this;
          controls.Add(ctrl);
        }
      }
      // Needs second initialization to get valid control ids
      for (int i = 0; i < controls.Count; ++i)
        controls[i].SetId(id + "_" + i.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// For each GroupBoxControl in the view, calculates the connections between
    /// PropertyValue elements in the entity properties meta data and PropertyViewName elements in the GroupBoxControl
    /// </summary>
    public void SetCalculatedPropertyViewNamesForGroupBoxControls()
    {
      if (Controls == null) return;
      // Only top-level group boxes are processed. Group boxes nested inside other controls are not
      // visited here.
      var groupBoxControls = Controls.ToList().FindAll(c => c.Type == ControlTypeNames.GroupBox);
      for (int ctrlIndex = 0; ctrlIndex < groupBoxControls?.Count; ++ctrlIndex)
        groupBoxControls[ctrlIndex].SetCalculatedPropertiesViewsInGroupBoxControls();
    }
  }
}
