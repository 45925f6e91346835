/*
 * Provides one facade for client code over an AlfaModelSource: class metadata and icons, typed
 * property reads and writes, instance creation and deletion, relations, data sets, the current
 * user, locks and mail. Nearly every member resolves a class, instance or value through the
 * AlfaModelSource passed to the constructor, so the facade keeps no model state of its own beyond
 * that reference and an optional log writer. Typed getters never return null for a missing or
 * undefined value except for byte arrays; each returns a fixed fallback such as an empty string,
 * false, int.MinValue, double.MinValue, DateTime.MinValue or an empty array. Writes keyed by
 * AlfaReference go through the AlfaModelSource, while writes given an IAlfaInstance go straight to
 * that instance object. Transactions are opened and closed with StartTransaction and
 * EndTransaction; the recursive graph walks query the store level by level in batches of 30
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using QuanoLix;
using AlfaCore;
using AlfaCore.ModelSource;
using FlexCel.XlsAdapter;
using System.Net.Mail;

namespace AlfaCore
{
  public partial class AlfaContext : IAlfaContext, ModelSource.ModelSourceServices.IClassTraitsService, ModelSource.ModelSourceServices.IClassInstanceValuesService, ModelSource.ModelSourceServices.IAlfaDataSetFactory
  {
    /// <summary>
    /// Every lookup, read, write and query in this class goes through this AlfaModelSource; it is
    /// set once in the constructor and never replaced.
    /// </summary>
    private AlfaModelSource ms;
    /// <summary>
    /// Starts out null and is only stored and handed back through LogWriter; nothing in this class
    /// writes to it.
    /// </summary>
    private QuanoLix.IAlfaLogWriter logWriter = null;

    /// <summary>
    /// aMS is stored without a null check, so a null argument only fails later, on the first member
    /// that uses it.
    /// </summary>
    public AlfaContext(AlfaModelSource aMS)
    {
      ms = aMS;
    }

    // Rights
    public AlfaRightsManager RightsManager { get { return ms.RightsManager; } }

    // Releases
    public AlfaReleaseStatusManager ReleaseStatusManager { get { return ms.ReleaseStatusManager; } }

    /// <summary>
    /// Reached through the Solution of the AlfaModelSource, unlike the rights and release managers,
    /// which come from the AlfaModelSource itself.
    /// </summary>
    public AlfaCustomUnitManager CustomUnitManager { get { return ms.Solution.CustomUnitManager; } }
    public AlfaModelSource ModelSource { get { return ms; } }

    public QuanoLix.IAlfaLogWriter LogWriter { get { return logWriter; } set { logWriter = value; } }

    #region Classes

    public string GetClassAndStereotypeName(AlfaReference aRef, int iStereotype)
    {
      return ms.GetClassAndStereotypeName(aRef, iStereotype);
    }

    public string GetClassAndStereotypeName(AlfaReference aRef)
    {
      return ms.GetClassAndStereotypeName(aRef);
    }

    public AlfaClassSettings GetClassSettings(string aClassName)
    {
      return ms.Solution.GetClassSettings(aClassName, false);
    }

    public AlfaClassSettings GetClassSettings(AlfaReference aRef)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass == null)
        return null;
      else
        return ms.Solution.GetClassSettings(aClass.Name, false);
    }

    /// <summary>
    /// An empty stereotype selects the same (name, false) lookup used by the other overloads; any
    /// non-empty stereotype uses the stereotype-specific overload. An unknown class id gives null
    /// rather than throwing.
    /// </summary>
    public AlfaClassSettings GetClassSettings(AlfaReference aRef, string aStereotype)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass == null)
        return null;
      else
        if (aStereotype != "")
        return ms.Solution.GetClassSettings(aClass.Name, aStereotype);
      else
        return ms.Solution.GetClassSettings(aClass.Name, false);
    }

    /// <summary>
    /// Tries the settings for the name as given; if they carry no picture, the name is reduced by
    /// AlfaClass.ParseClassName and, only when that reports a postfix, the reduced name's settings
    /// are tried too.
    /// </summary>
    public string GetClassIcon(string aClassName)
    {
      QuanoLix.AlfaClassSettings settings = GetClassSettings(aClassName);
      if (settings != null && settings.Picture != "")
        return settings.Picture;
      else
      {
        string aPostfix = "";
        // aClassName is overwritten here, so when no picture is found the method returns the name
        // ParseClassName produced, not the argument as it was passed in.
        aClassName = AlfaClass.ParseClassName(aClassName, ref aPostfix);
        if (aPostfix != "")
        {
          settings = GetClassSettings(aClassName);
          if (settings != null && settings.Picture != "")
            return (settings.Picture);
        }
      }
      // With no picture configured, the class name itself is returned, so callers must treat the
      // result as either a picture reference or a name.
      return aClassName;
    }

    /// <summary>
    /// Unlike the string overload, this one does no postfix parsing: it returns the class's picture
    /// if set, else the class name, and "" when the class id is unknown.
    /// </summary>
    public string GetClassIcon(AlfaReference aRef)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass == null)
        return "";
      else
      {
        AlfaClassSettings settings = GetClassSettings(aClass.Name);
        if (settings != null && settings.Picture != "")
          return (settings.Picture);
        else
          return (aClass.Name);
      }
    }

    public string GetClassIcon(AlfaReference aRef, string aStereotype)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass == null)
        return "";
      else
      {
        // Builds "Name:Stereotype" only for a non-empty stereotype, then relies on the string
        // overload's fallback chain to resolve the icon.
        string aClassStereotype = aClass.Name;
        if (aStereotype != "")
        {
          aClassStereotype = aClass.Name + ":" + aStereotype;
        }

        return (GetClassIcon(aClassStereotype));
      }
    }

    public string GetSystemIcon(string aName)
    {
      // Plain string concatenation, so the run-time base path must already end with a path
      // separator for this to form a valid path.
      string iconPath = AlfaRunTimeEnv.GetRunTimeBasePath() + @"images\" + aName;
      return iconPath;
    }

    /// <summary>
    /// -1 is the "not found" marker for an unknown class name.
    /// </summary>
    public int GetClassId(string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass != null)
        return (aClass.Id);
      return (-1);
    }

    public string GetClassName(int aClassId)
    {
      AlfaClass aClass = ms.FindClassById(aClassId);
      if (aClass != null)
        return (aClass.Name);
      return ("");
    }

    public string GetClassName(AlfaReference aRef)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass != null)
        return (aClass.Name);
      return ("");
    }

    /// <summary>
    /// On a miss this overload returns the name it was given, whereas the id and reference
    /// overloads below return "".
    /// </summary>
    public string GetClassCaption(string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass != null)
        return (Tr.TranslateMM(aClass.Caption));
      return (aClassName);
    }

    public string GetClassCaption(int aClassId)
    {
      AlfaClass aClass = ms.FindClassById(aClassId);
      if (aClass != null)
        return (Tr.TranslateMM(aClass.Caption));
      return ("");
    }

    public string GetClassCaption(AlfaReference aRef)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      if (aClass != null)
        return (Tr.TranslateMM(aClass.Caption));
      return ("");
    }

    public AlfaClass FindClassByName(string aClassName)
    {
      return (ms.FindClassByName(aClassName));
    }

    public AlfaClass FindClassById(int aClassId)
    {
      return (ms.FindClassById(aClassId));
    }

    public bool HasClassDesignInfo(string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      return (aClass != null && aClass.HasDesignInfo);
    }

    public bool HasClassDesignInfo(AlfaReference aRef)
    {
      AlfaClass aClass = ms.FindClassById(aRef.ClassId);
      return (aClass != null && aClass.HasDesignInfo);
    }

    public AlfaProperty FindProperty(string aClassName, string aPropName)
    {
      AlfaProperty prop = null;
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass != null)
        prop = aClass.GetProperty(aPropName);
      return prop;
    }

    /// <summary>
    /// Without an active in-memory transaction no instance counts as new, so this returns false
    /// outside a transaction.
    /// </summary>
    public bool IsInstanceNew(AlfaReference aRef)
    {
      AlfaMemTransaction aCurTr = ms.GetActiveTransaction();
      if (aCurTr == null)
        return false;

      return aCurTr.IsInstanceNew(aRef);
    }

    /// <summary>
    /// Matches the class's own name first, then every ancestor collected by GetAllParents; names
    /// are compared with ==, so the match is case-sensitive. An unknown class id gives false.
    /// </summary>
    public bool IsA(AlfaReference aRef, string aClassName)
    {
      AlfaClass aCl = ms.FindClassById(aRef.ClassId);
      if (aCl == null)
        return (false);

      AlfaClassArray aParentList = new AlfaClassArray();
      if (aCl.Name == aClassName)
        return (true);

      aCl.GetAllParents(aParentList);
      for (int i = 0; i < aParentList.Count; i++)
        if (aParentList[i].Name == aClassName)
          return (true);

      return (false);
    }

    public bool IsA(AlfaInstance anInst, string aClassName)
    {
      return IsA(anInst.Reference, aClassName);
    }

    /// <summary>
    /// Returns the real property name behind an alias, or "" when either the class or the alias is
    /// unknown.
    /// </summary>
    public string GetPropertyByAlias(string aClassName, string anAliasName)
    {
      AlfaClass aCl = ms.FindClassByName(aClassName);
      if (aCl == null)
        return "";
      AlfaProperty prop = aCl.GetPropertyByAlias(anAliasName);
      if (prop == null)
        return "";
      return (prop.Name);
    }

    /// <summary>
    /// A fresh empty array stands in for an unknown class or property, so callers can test Count
    /// without a null check.
    /// </summary>
    public AlfaStrArray GetPropertyInfo(string aClassName, string aPropName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass == null)
        return new AlfaStrArray();
      AlfaProperty prop = aClass.GetProperty(aPropName);
      if (prop == null)
        return new AlfaStrArray();
      return prop.TypeInfo;
    }

    /// <summary>
    /// These four overloads differ only in how class and property are supplied; each passes the
    /// caption through Tr.TranslateMM only when bTranslated is true, and the name-based ones return
    /// "" for an unknown class.
    /// </summary>
    public string GetPropertyCaption(string aClassName, string aPropName, bool bTranslated = false)
    {
      var aClass = FindClassByName(aClassName);
      if (null == aClass)
      {
        return "";
      }
      else
      {
        string propCaption = aClass.GetPropertyCaption(aPropName, true);
        if (bTranslated)
          propCaption = Tr.TranslateMM(propCaption);
        return propCaption;
      }
    }
    public string GetPropertyCaption(string aClassName, AlfaProperty aProp, bool bTranslated = false)
    {
      var aClass = FindClassByName(aClassName);
      if (null == aClass)
      {
        return "";
      }
      else
      {
        string propCaption = aClass.GetPropertyCaption(aProp, true);
        if (bTranslated)
          propCaption = Tr.TranslateMM(propCaption);
        return propCaption;
      }
    }
    public string GetPropertyCaption(AlfaClass aClass, string aPropName, bool bTranslated = false)
    {
      var propCaption = aClass.GetPropertyCaption(aPropName, true);
      if (bTranslated)
        propCaption = Tr.TranslateMM(propCaption);
      return propCaption;
    }
    public string GetPropertyCaption(AlfaClass aClass, AlfaProperty aProp, bool bTranslated = false)
    {
      var propCaption = aClass.GetPropertyCaption(aProp, true);
      if (bTranslated)
        propCaption = Tr.TranslateMM(propCaption);
      return propCaption;
    }
    /// <summary>
    /// Null, empty or whitespace-only hints collapse to "" before Tr.TranslateMM would run, so that
    /// call only ever receives a hint with visible text.
    /// </summary>
    public string GetPropertyHint(string aClassName, string aPropName, bool bTranslated = false)
    {
      var aClass = FindClassByName(aClassName);
      if (null == aClass)
      {
        return "";
      }
      else
      {
        var propHint = aClass.GetPropertyHint(aPropName);
        if (string.IsNullOrWhiteSpace(propHint))
          return "";
        if (bTranslated)
          propHint = Tr.TranslateMM(propHint);
        return propHint;
      }
    }
    public string GetPropertyHint(string aClassName, AlfaProperty aProp, bool bTranslated = false)
    {
      var aClass = FindClassByName(aClassName);
      if (null == aClass)
      {
        return "";
      }
      else
      {
        var propHint = aClass.GetPropertyHint(aProp);
        if (string.IsNullOrWhiteSpace(propHint))
          return "";
        if (bTranslated)
          propHint = Tr.TranslateMM(propHint);
        return propHint;
      }
    }
    public string GetPropertyHint(AlfaClass aClass, string aPropName, bool bTranslated = false)
    {
      var propHint = aClass.GetPropertyHint(aPropName);
      if (string.IsNullOrWhiteSpace(propHint))
        return "";
      if (bTranslated)
        propHint = Tr.TranslateMM(propHint);
      return propHint;
    }
    public string GetPropertyHint(AlfaClass aClass, AlfaProperty aProp, bool bTranslated = false)
    {
      var propHint = aClass.GetPropertyHint(aProp);
      if (string.IsNullOrWhiteSpace(propHint))
        return "";
      if (bTranslated)
        propHint = Tr.TranslateMM(propHint);
      return propHint;
    }
    public bool HasProperty(string aClassName, string aPropName)
    {
      AlfaClass aCl = ms.FindClassByName(aClassName);
      if (aCl == null)
        return false;
      if (aCl.GetProperty(aPropName) == null)
        return false;
      return true;
    }

    /// <summary>
    /// A property counts only when it exists and its declared Type equals aPropType exactly; a
    /// property of another type gives false rather than an error.
    /// </summary>
    public bool HasProperty(string aClassName, string aPropName, AlfaValueType aPropType)
    {
      AlfaClass aCl = ms.FindClassByName(aClassName);
      if (aCl == null)
        return false;
      AlfaProperty prop = aCl.GetProperty(aPropName);
      if (prop == null)
        return false;
      if (prop.Type != aPropType)
        return false;
      return true;
    }

    /// <summary>
    /// Resolves the class name from the reference's class id and delegates, so the check is by
    /// class name, not by instance.
    /// </summary>
    public bool HasProperty(AlfaReference aRef, string aPropName)
    {
      string aClassName = GetClassName(aRef);
      return HasProperty(aClassName, aPropName);
    }
    #endregion Classes

    #region Instances

    public string GetInstanceImage(AlfaReference aRef, string aShowProps, string aSep)
    {
      AlfaInstance inst =  ms.GetInstance(aRef);
      if (inst != null)
        return GetInstanceImage(inst, aShowProps, aSep);
      else
        return "";
    }

    /// <summary>
    /// aShowProps is a comma-separated list of property names; each value that exists and is
    /// defined contributes its translated string, and undefined ones are skipped so separators
    /// never double up. For "Code,City" with Code "A12", City undefined and aSep " ", the result is
    /// "A12".
    /// </summary>
    public string GetInstanceImage(AlfaInstance anInst, string aShowProps, string aSep)
    {
      // An empty property list short-circuits to "" without touching the instance.
      if (aShowProps == "")
        return ("");
      AlfaStrArray aProps = new AlfaStrArray(aShowProps, ',');
      string aEntry = "";
      for (int i = 0; i < aProps.Count; i++)
      {
        AlfaValue aValue = ms.GetValue(anInst, aProps[i]);
        if (aValue != null && aValue.Defined())
        {
          if (aEntry != "")
            aEntry += aSep;
          aEntry += aValue.ToTranslatedString();
        }
      }

      return aEntry;
    }

    public string GetInstanceImage(AlfaReference aRef)
    {
      AlfaClass aCl = ms.FindClassById(aRef.ClassId);
      if (aCl == null)
        return "";
      // Uses the view manager's default image properties for the class and a single space as
      // separator.
      string aShowProps = ms.ViewManager.GetDefaultImageProperties(aCl.Name);

      return GetInstanceImage(aRef, aShowProps, " ");
    }

    public AlfaInstArray GetAllInstances(string aClassName)
    {
      AlfaInstArray insts = new AlfaInstArray(10000);  
      if (ms.FindClassByName(aClassName) == null)
        throw new AlfaCoreException(string.Format(Tr.Translate("The attempt to retrieve all objects for the object class {0} has failed. The class could not be found."), aClassName));
      return insts;
    }
    #endregion Instances

    #region DataSets

    /// <summary>
    /// Wraps the single reference in an array so both overloads reach the same AlfaModelSource
    /// method.
    /// </summary>
    public AlfaDataSet GetRelationsDataSet(AlfaReference aRef, string props)
    {
      AlfaRefArray refs = new AlfaRefArray(aRef);
      return ms.GetRelationsDataSet(refs, props);
    }

    public AlfaDataSet GetRelationsDataSet(AlfaRefArray refs, string props)
    {
      return ms.GetRelationsDataSet(refs, props);
    }

    /// <summary>
    /// Same call as GetDataSet(AlfaSql); both names are kept so either can be used.
    /// </summary>
    public AlfaDataSet ExecuteQuery(AlfaSql anSql)
    {
      return ms.GetDataSet(anSql);
    }
    public void FillDataSet(AlfaDataSet ds, AlfaRefArray refs)
    {
      ms.FillDataSet(ds, refs);
    }
    #region DataSets DataTrees XlsxSheets

    public AlfaDataSet GetDataSet(AlfaSql anSql)
    {
      return ms.GetDataSet(anSql);
    }

    /// <summary>
    /// Data sets built here are given the same AlfaModelSource, so later work on the set reaches
    /// the same store as this context.
    /// </summary>
    public AlfaDataSet CreateDataSet(string showProps, string sortProps)
    {
      AlfaDataSet ds = new AlfaDataSet(showProps, sortProps);
      ds.ms = ms;
      return ds;
    }

    public AlfaDataSet CreateDataSet()
    {
      AlfaDataSet ds = new AlfaDataSet();
      ds.ms = ms;
      return ds;
    }

    /// <summary>
    /// Integer-valued enums are handed to CreateIntegerEnumDataSet and get a Value/Caption layout;
    /// all others get a Name/Hint layout built below. An unknown enum name throws instead of
    /// returning an empty set.
    /// </summary>
    public AlfaDataSet CreateEnumDataSet(string anEnumName, bool bSort, bool bEmptyLine)
    {
      AlfaEnum aEnum = this.ms.EnumManager.FindEnum(anEnumName);
      if (aEnum == null)
      {
        throw new AlfaCoreException(Tr.Translate("The enum does not exist: ") + anEnumName);
      }
      if (aEnum.EnumerationValuePropertyType == EnumerationValuePropertyType.Integer)
      {
        return CreateIntegerEnumDataSet(aEnum, bSort, bEmptyLine);
      }

      var aSet = new AlfaDataSet() { ms = ms };
      aSet.AddColumn("Name", AlfaValueType.String, bSort);
      aSet.AddColumn("Hint", AlfaValueType.String, false);
      // The hint column index is looked up once, since the row loop writes to it for every item.
      int iHintCol = aSet.GetColIndex("Hint");
      bool isEmptyValueFound = false;
      for (int i = 0; i < aEnum.Items.Count; i++)
      {
        AlfaEnumItem aItem = aEnum.Items[i];
        AlfaDataSetRow aRow = aSet.AddEmptyRow();
        aRow[0].Set(aItem.NativeValue);
        // An item whose native value is empty gets no display caption and marks the set as already
        // having a blank entry.
        if (aItem.NativeValue == "")
        {
          isEmptyValueFound = true;
        }
        else
        {
          // Falls back to the native value when the item has no caption, so every non-empty row
          // receives some display text.
          string aCaption = string.IsNullOrEmpty(aItem.Caption) ? aItem.NativeValue : aItem.Caption;
          aRow[0].TranslatedDatum = Tr.TranslateMM(aCaption);
        }

        AlfaStrValue hint = GetEnumHint(aItem);
        aRow[iHintCol].Set(hint);
      }

      // Sorting happens before the blank row is inserted, so the blank stays at index 0 instead of
      // being sorted among the items.
      if (bSort)
        aSet.Sort();
      // The blank row is only added when the caller asks for one and the enum does not already
      // contain an empty value, which avoids two blank entries.
      if (bEmptyLine && !isEmptyValueFound)
        aSet.InsertRow(0);
      return aSet;
    }
    /// <summary>
    /// Whitespace-only hints yield a default-constructed AlfaStrValue; any other hint gets its raw
    /// text plus a TranslatedDatum from Tr.TranslateMM.
    /// </summary>
    private AlfaStrValue GetEnumHint(AlfaEnumItem anItem)
    {
      AlfaStrValue res = new AlfaStrValue();
      if (string.IsNullOrWhiteSpace(anItem.Hint))
        return res;
      res = new AlfaStrValue(anItem.Hint);
      var translatedText = Tr.TranslateMM(anItem.Hint);
      res.TranslatedDatum = translatedText;
      return res;
    }
    //IntValue DataSet
    public AlfaDataSet CreateIntegerEnumDataSet(AlfaEnum anEnum, bool bSort, bool bEmptyLine)
    {
      // The Value column is String-typed and holds each item's NativeValue text, while the Caption
      // column carries the caption and its Tr.TranslateMM result.
      var aSet = new AlfaDataSet() { ms = ms };
      aSet.AddColumn("Value", AlfaValueType.String, bSort);
      aSet.AddColumn("Caption", AlfaValueType.String, false);
      for (int i = 0; i < anEnum.Items.Count; i++)
      {
        AlfaEnumItem aItem = anEnum.Items[i];
        AlfaDataSetRow aRow = aSet.AddEmptyRow();
        aRow[0].Set(aItem.NativeValue);
        aRow[1].Set(aItem.Caption);
        aRow[1].TranslatedDatum = Tr.TranslateMM(aItem.Caption);
      }
      if (bSort)
        aSet.Sort();
      return aSet;
    }
    /// <summary>
    /// Splits aRange into one row per line; a null range is turned into an empty string first, so a
    /// set is returned rather than an exception.
    /// </summary>
    public AlfaDataSet CreateRangeDataSet(string aRange, bool bSort, bool bEmptyLine, string aRangeTr = null)
    {
      if (aRange == null)
        aRange = string.Empty;
      // "\r\n" is used as the separator only if it occurs anywhere in the text; otherwise lines
      // are split on "\n".
      string sep = "\n";
      if (aRange.Contains("\r\n"))
        sep = "\r\n";
      var aStr = new AlfaStrArray(aRange, sep);

      // Translations are matched to lines by index. With aRange "A\r\nB" and aRangeTr "a", row A
      // gets display text "a" and row B keeps none.
      var aStrTr = new AlfaStrArray();
      if (!string.IsNullOrEmpty(aRangeTr))
      {
        sep = "\n";
        if (aRangeTr.Contains("\r\n"))
          sep = "\r\n";
        aStrTr = new AlfaStrArray(aRangeTr, sep);
      }

      var aSet = new AlfaDataSet() { ms = ms };
      aSet.AddColumn("Name", AlfaValueType.String, bSort);
      bool isEmptyValueFound = false;
      for (int i = 0; i < aStr.Count; i++)
      {
        string lineValue = aStr[i];
        var aRow = aSet.AddEmptyRow();
        aRow[0].Set(lineValue);
        // Empty lines stay as rows but get no display text, and they suppress the extra blank row
        // added later.
        if (string.IsNullOrEmpty(lineValue))
        {
          isEmptyValueFound = true;
          continue;
        }
        if (aStrTr.Count > i)
          aRow[0].TranslatedDatum = aStrTr[i];
      }
      if (bSort)
        aSet.Sort();
      if (bEmptyLine && !isEmptyValueFound)
        aSet.InsertRow(0);
      return aSet;
    }

    /// <summary>
    /// Unlike the enum and range builders, this one has no check for an existing empty entry, so
    /// bEmptyLine always inserts a blank row at index 0 after sorting.
    /// </summary>
    public AlfaDataSet CreateStringDataSet(IEnumerable<string> anArray, bool bSort, bool bEmptyLine, bool bTranslate = false)
    {
      var aSet = new AlfaDataSet() { ms = ms };
      aSet.AddColumn("Name", AlfaValueType.String, bSort);

      foreach (var aStr in anArray)
      {
        var aRow = aSet.AddEmptyRow();
        var aValue = aRow[0]; aValue.Set(aStr);
        if (bTranslate)
        {
          // Uses Tr.Translate here, not Tr.TranslateMM as the enum builders do.
          var translated = Tr.Translate(aStr);
          aValue.TranslatedDatum = translated;
        }
      }

      if (bSort)
        aSet.Sort();
      if (bEmptyLine)
        aSet.InsertRow(0);
      return aSet;
    }
    /// <summary>
    /// Display texts are applied only when both arrays have the same Count; with 3 values and 2
    /// translations no row receives one.
    /// </summary>
    public AlfaDataSet CreateStringDataSet(AlfaStrArray anArray, AlfaStrArray translations, bool bSort, bool bEmptyLine)
    {
      var aSet = new AlfaDataSet() { ms = ms };
      aSet.AddColumn("Name", AlfaValueType.String, bSort);

      for (int i = 0; i < anArray.Count; i++)
      {
        var aRow = aSet.AddEmptyRow();
        aRow[0].Set(anArray[i]);
        if (anArray.Count == translations.Count)
          aRow[0].TranslatedDatum = translations[i];
      }
      if (bSort)
        aSet.Sort();
      if (bEmptyLine)
        aSet.InsertRow(0);
      return aSet;
    }
    public AlfaDataSet GetDataSet(AlfaRefArray refs, string showProps, string sortProps)
    {
      return ms.GetDataSet(refs, showProps, sortProps);
    }

    public AlfaDataSet GetDataSet(AlfaReference aRef, string showProps, string sortProps)
    {
      return ms.GetDataSet(new AlfaRefArray(aRef), showProps, sortProps);
    }

    /// <summary>
    /// The transactional variants go to a separate AlfaModelSource method from GetDataSet.
    /// </summary>
    public AlfaDataSet GetTransactionalDataSet(AlfaRefArray refs, string showProps, string sortProps)
    {
      return ms.GetTransactionalDataSet(refs, showProps, sortProps);
    }

    public AlfaDataSet GetTransactionalDataSet(AlfaReference aRef, string showProps, string sortProps)
    {
      return ms.GetTransactionalDataSet(new AlfaRefArray(aRef), showProps, sortProps);
    }

    public AlfaDataSet GetDataSetEx(AlfaRefArray refs, string showProps, string sortProps)
    {
      return ms.GetDataSetEx(refs, showProps, sortProps);
    }

    public AlfaDataSetArray GetDataSets(AlfaDataSetArray dataSets)
    {
      return ms.GetDataSets(dataSets);
    }

    public AlfaDataTree GetDataTree(AlfaReference aRef, AlfaDataTree aDataTree)
    {
      return ms.GetDataTree(new AlfaRefArray(aRef), aDataTree);
    }

    public AlfaDataTree GetDataTree(AlfaRefArray refs, AlfaDataTree aDataTree)
    {
      return ms.GetDataTree(refs, aDataTree);
    }

    #endregion DataSet DataTrees
    #endregion Dataset

    #region Values

    /// <summary>
    /// Opens an in-memory transaction on the AlfaModelSource; it must be closed with
    /// EndTransaction.
    /// </summary>
    public void StartTransaction()
    {
      ModelSource.StartInMemoryTransaction(true);
    }
    public AlfaTransactionResult EndTransaction(bool bRes, bool bUpdateOnlyChangedProperties)
    {
      return ModelSource.EndInMemoryTransaction(bRes, bUpdateOnlyChangedProperties);
    }
    /// <summary>
    /// Shorthand for EndTransaction with bUpdateOnlyChangedProperties false.
    /// </summary>
    public AlfaTransactionResult EndTransaction(bool bRes)
    {
      return EndTransaction(bRes, false);
    }
    /// <summary>
    /// The AlfaModelSource fills the AlfaInstRef wrapper, and the instance is read back from it
    /// after the call.
    /// </summary>
    public AlfaInstance GetInstanceForUpdate(AlfaReference aRef)
    {
      AlfaInstRef iRef = new AlfaInstRef(aRef);
      ModelSource.GetInstanceForUpdate(iRef);
      return (iRef.Instance);
    }

    /// <summary>
    /// Uses GetActualInstance, a different AlfaModelSource call from the one GetInstanceForUpdate
    /// uses.
    /// </summary>
    public AlfaInstance GetInstance(AlfaReference aRef)
    {
      AlfaInstRef iRef = new AlfaInstRef(aRef);

      AlfaInstance inst = ms.GetActualInstance(iRef);

      return (inst);
    }

    public AlfaValue GetValue(AlfaReference aRef, string aPropName)
    {
      return (ms.GetValue(aRef, aPropName));
    }

    /// <summary>
    /// The as-cast gives null for any IAlfaInstance that is not an AlfaInstance, so such an
    /// argument ends in a NullReferenceException rather than a value.
    /// </summary>
    public AlfaValue GetValue(IAlfaInstance anInst, string aPropName)
    {
      return ((anInst as AlfaInstance).GetValue(aPropName));
    }
    /// <summary>
    /// Missing and undefined values both read as ""; non-string types come back through ToString,
    /// and only String values are read from Datum directly.
    /// </summary>
    public string GetStrValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return "";

      if (aValue.Defined() == false)
        return "";

      if (aValue.Type != AlfaValueType.String)
        return (aValue.ToString());

      return ((aValue as AlfaStrValue).Datum);
    }
    /// <summary>
    /// The IAlfaInstance overloads below resolve the property through GetPathValue, while the
    /// AlfaReference overloads use GetValue.
    /// </summary>
    public string GetStrValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return "";

      if (aValue.Defined() == false)
        return "";

      if (aValue.Type != AlfaValueType.String)
        return (aValue.ToString());

      return ((aValue as AlfaStrValue).Datum);
    }
    /// <summary>
    /// With bTranslate false this is the plain overload. Otherwise a value counts as present if
    /// either the value or its translation is defined, and String and Text values prefer the
    /// translated string.
    /// </summary>
    public string GetStrValue(AlfaReference aRef, string aPropName, bool bTranslate)
    {
      if (bTranslate == false)
        return GetStrValue(aRef, aPropName);

      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return "";

      if (!aValue.Defined() && !aValue.TranslationDefined())
        return "";

      if (aValue.Type != AlfaValueType.String &&
        aValue.Type != AlfaValueType.Text)
        return (aValue.ToString());

      // Type is String or Text here, so anything that is not String must be Text and is read as
      // AlfaTextValue.
      if (aValue.TranslationDefined())
        return aValue.ToTranslatedString();
      else if (aValue.Type != AlfaValueType.String)
        return ((aValue as AlfaTextValue).Datum);
      else
        return ((aValue as AlfaStrValue).Datum);
    }
    public string GetStrValue(IAlfaInstance anInst, string aPropName, bool bTranslate)
    {
      if (bTranslate == false)
        return GetStrValue(anInst, aPropName);

      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return "";

      if (!aValue.Defined() && !aValue.TranslationDefined())
        return "";

      if (aValue.Type != AlfaValueType.String &&
        aValue.Type != AlfaValueType.Text)
        return (aValue.ToString());

      if (aValue.TranslationDefined())
        return aValue.ToTranslatedString();
      else if (aValue.Type != AlfaValueType.String)
        return ((aValue as AlfaTextValue).Datum);
      else
        return ((aValue as AlfaStrValue).Datum);
    }
    /// <summary>
    /// Unlike most getters here, a wrong type throws instead of returning an empty result; only a
    /// missing or undefined value yields an empty array.
    /// </summary>
    public AlfaStrArray GetStrArrayValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return new AlfaStrArray();

      if (aValue.Defined() == false)
        return new AlfaStrArray();

      if (aValue.Type != AlfaValueType.StringArray)
        throw new AlfaCoreException(Tr.Translate("The value is not of the type StringArray."));

      return ((aValue as AlfaStrCValue).Datum);
    }
    public AlfaStrArray GetStrArrayValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return new AlfaStrArray();

      if (aValue.Defined() == false)
        return new AlfaStrArray();

      if (aValue.Type != AlfaValueType.StringArray)
        throw new AlfaCoreException(Tr.Translate("The value is not of the type StringArray."));

      return ((aValue as AlfaStrCValue).Datum);
    }
    /// <summary>
    /// Missing, undefined and non-Boolean values all read as false, so false alone cannot tell
    /// "false" from "not set".
    /// </summary>
    public bool GetBoolValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return false;

      if (aValue.Defined() == false)
        return false;

      if (aValue.Type != AlfaValueType.Boolean)
        return (false);

      return ((aValue as AlfaBoolValue).Datum);
    }

    public bool GetBoolValue(IAlfaInstance anInst, string aPropName)
    {
      // Null guard appears only in this overload; the other IAlfaInstance overloads pass the
      // instance straight to GetPathValue.
      if (anInst == null)
        return false;
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return false;

      if (aValue.Defined() == false)
        return false;

      if (aValue.Type != AlfaValueType.Boolean)
        return (false);

      return ((aValue as AlfaBoolValue).Datum);
    }
    /// <summary>
    /// int.MinValue marks a missing or undefined value. Non-Integer values are converted with
    /// Convert.ToInt32, so a datum "42" gives 42 and text that does not parse ends in the catch and
    /// also gives int.MinValue.
    /// </summary>
    public int GetIntValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return int.MinValue;

      if (aValue.Defined() == false)
        return int.MinValue;

      if (aValue.Type != AlfaValueType.Integer)
      {
        int i;
        try
        {
          i = Convert.ToInt32(aValue.Datum);
        }
        catch
        {
          i = int.MinValue;
        }
        return i;
      }

      return ((aValue as AlfaIntValue).Datum);
    }

    public int GetIntValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return int.MinValue;

      if (aValue.Defined() == false)
        return int.MinValue;

      if (aValue.Type != AlfaValueType.Integer)
      {
        int i;
        try
        {
          i = Convert.ToInt32(aValue.Datum);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
          i = int.MinValue;
        }
        return i;
      }

      return ((aValue as AlfaIntValue).Datum);
    }
    public double GetRealValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return double.MinValue;

      if (aValue.Defined() == false)
        return double.MinValue;

      if (aValue.Type != AlfaValueType.Real)
      {
        double d;
        try
        {
          d = Convert.ToDouble(aValue.Datum);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
          d = double.MinValue;
        }
        return d;
      }

      return ((aValue as AlfaRealValue).Datum);
    }
    public double GetRealValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return double.MinValue;

      if (aValue.Defined() == false)
        return double.MinValue;

      if (aValue.Type != AlfaValueType.Real)
      {
        double d;
        try
        {
          d = Convert.ToDouble(aValue.Datum);
        }
        catch (Exception ex)
        {
          LogHelper.WriteDebug(LogSubjects.Database, ex.Message, ex);
          d = double.MinValue;
        }
        return d;
      }
      return ((aValue as AlfaRealValue).Datum);
    }
    /// <summary>
    /// Date, Time and DateTime all share AlfaDateTimeValue; any other type, or a missing or
    /// undefined value, yields DateTime.MinValue.
    /// </summary>
    public DateTime GetDateTimeValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return (DateTime.MinValue);

      if (aValue.Defined() == false)
        return (DateTime.MinValue);

      if ((aValue.Type != AlfaValueType.DateTime) &&
        (aValue.Type != AlfaValueType.Date) &&
        (aValue.Type != AlfaValueType.Time))
        return (DateTime.MinValue);

      return ((aValue as AlfaDateTimeValue).Datum);
    }

    public DateTime GetDateTimeValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return (DateTime.MinValue);

      if (aValue.Defined() == false)
        return (DateTime.MinValue);

      if ((aValue.Type != AlfaValueType.DateTime) &&
        (aValue.Type != AlfaValueType.Date) &&
        (aValue.Type != AlfaValueType.Time))
        return (DateTime.MinValue);

      return ((aValue as AlfaDateTimeValue).Datum);
    }

    /// <summary>
    /// Returns a new AlfaReference built from the stored datum, and a default AlfaReference
    /// whenever the value is missing, undefined or not a Reference.
    /// </summary>
    public AlfaReference GetRefValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return (new AlfaReference());

      if (aValue.Defined() == false)
        return (new AlfaReference());

      if (aValue.Type != AlfaValueType.Reference)
        return (new AlfaReference());

      return (new AlfaReference((aValue as AlfaRefValue).Datum));
    }

    public AlfaReference GetRefValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return (new AlfaReference());

      if (aValue.Defined() == false)
        return (new AlfaReference());

      if (aValue.Type != AlfaValueType.Reference)
        return (new AlfaReference());

      return (new AlfaReference((aValue as AlfaRefValue).Datum));
    }
    /// <summary>
    /// Accepts both shapes: a ReferenceArray is returned as an array, and a single Reference
    /// becomes a one-element array. Any other type gives an empty array.
    /// </summary>
    public AlfaRefArray GetRefArrayValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return new AlfaRefArray();

      if (aValue.Defined() == false)
        return new AlfaRefArray();

      if (aValue.Type == AlfaValueType.ReferenceArray)
        return new AlfaRefArray((aValue as AlfaRefCValue).Datum);
      else if (aValue.Type == AlfaValueType.Reference)
        return new AlfaRefArray((aValue as AlfaRefValue).Datum);

      return new AlfaRefArray();
    }

    public AlfaRefArray GetRefArrayValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return new AlfaRefArray();

      if (aValue.Defined() == false)
        return new AlfaRefArray();

      if (aValue.Type == AlfaValueType.ReferenceArray)
        return new AlfaRefArray((aValue as AlfaRefCValue).Datum);
      else if (aValue.Type == AlfaValueType.Reference)
        return new AlfaRefArray((aValue as AlfaRefValue).Datum);

      return new AlfaRefArray();
    }
    public AlfaIntArray GetIntArrayValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return new AlfaIntArray();

      if (aValue.Defined() == false)
        return new AlfaIntArray();

      if (aValue.Type != AlfaValueType.IntegerArray)
        return (new AlfaIntArray());
      return (new AlfaIntArray((aValue as AlfaIntCValue).Datum));
    }
    public AlfaIntArray GetIntArrayValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return new AlfaIntArray();

      if (aValue.Defined() == false)
        return new AlfaIntArray();

      if (aValue.Type != AlfaValueType.IntegerArray)
        return (new AlfaIntArray());
      return (new AlfaIntArray((aValue as AlfaIntCValue).Datum));
    }
    public AlfaRealArray GetRealArrayValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return new AlfaRealArray();

      if (aValue.Defined() == false)
        return new AlfaRealArray();

      if (aValue.Type != AlfaValueType.RealArray)
        return new AlfaRealArray();
      return new AlfaRealArray((aValue as AlfaRealCValue).Datum);
    }
    public AlfaRealArray GetRealArrayValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetPathValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return new AlfaRealArray();

      if (aValue.Defined() == false)
        return new AlfaRealArray();

      if (aValue.Type != AlfaValueType.RealArray)
        return new AlfaRealArray();
      return new AlfaRealArray((aValue as AlfaRealCValue).Datum);
    }
    /// <summary>
    /// The only getter with a null result: missing, undefined or non-ByteArray values all return
    /// null, so callers must check before use.
    /// </summary>
    public byte[] GetByteArrayValue(AlfaReference aRef, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      if (aValue == null)
        return null;

      if (aValue.Defined() == false)
        return null;

      if (aValue.Type != AlfaValueType.ByteArray)
        return (null);
      return ((aValue as AlfaBufferValue).Datum);
    }

    public byte[] GetByteArrayValue(IAlfaInstance anInst, string aPropName)
    {
      AlfaValue aValue = ms.GetValue(anInst as AlfaInstance, aPropName);
      if (aValue == null)
        return null;
      if (aValue.Defined() == false)
        return null;
      if (aValue.Type != AlfaValueType.ByteArray)
        return (null);
      return ((aValue as AlfaBufferValue).Datum);
    }
    /// <summary>
    /// Returns true only when a value was written. Nothing is written and false comes back when the
    /// property has no value object, newVal is null, or both are already equal; otherwise newVal is
    /// Set into the existing value object.
    /// </summary>
    public bool PutValueIfNotEqual(AlfaInstance anInst, string aPropName, AlfaValue newVal)
    {
      AlfaValue aValue = anInst.GetValue(aPropName);
      if (aValue == null || newVal == null)
        return false;

      if (aValue.Equals(newVal))
        return false;

      aValue.Set(newVal);
      return true;
    }
    /// <summary>
    /// Reference-keyed writes go through the AlfaModelSource; the IAlfaInstance overloads write
    /// directly on the instance object. Scalar arguments are wrapped in the matching AlfaValue type
    /// first.
    /// </summary>
    public void PutValue(AlfaReference aRef, string aPropName, string aVal)
    {
      AlfaStrValue aValue = new AlfaStrValue(aVal);
      ms.PutValue(aRef, aPropName, aValue);
    }

    public void PutValue(IAlfaInstance anInst, string aPropName, string aVal)
    {
      AlfaStrValue aValue = new AlfaStrValue(aVal);
      (anInst as AlfaInstance).PutValue(aPropName, aValue);
    }
    public void PutValue(AlfaReference aRef, string aPropName, int aVal)
    {
      AlfaIntValue aValue = new AlfaIntValue(aVal);
      ms.PutValue(aRef, aPropName, aValue);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, int aVal)
    {
      AlfaIntValue aValue = new AlfaIntValue(aVal);
      (anInst as AlfaInstance).PutValue(aPropName, aValue);
    }
    public void PutValue(AlfaReference aRef, string aPropName, double aVal)
    {
      AlfaRealValue aValue = new AlfaRealValue(aVal);
      ms.PutValue(aRef, aPropName, aValue);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, double aVal)
    {
      AlfaRealValue aValue = new AlfaRealValue(aVal);
      (anInst as AlfaInstance).PutValue(aPropName, aValue);
    }
    public void PutValue(AlfaReference aRef, string aPropName, DateTime aVal)
    {
      AlfaDateTimeValue aValue = new AlfaDateTimeValue(aVal);
      ms.PutValue(aRef, aPropName, aValue);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, DateTime aVal)
    {
      AlfaDateTimeValue aValue = new AlfaDateTimeValue(aVal);
      (anInst as AlfaInstance).PutValue(aPropName, aValue);
    }
    /// <summary>
    /// Booleans, references and arrays are handed to the AlfaModelSource unwrapped, relying on its
    /// own overloads for those types.
    /// </summary>
    public void PutValue(AlfaReference aRef, string aPropName, bool aVal)
    {
      ms.PutValue(aRef, aPropName, aVal);
    }

    public void PutValue(IAlfaInstance anInst, string aPropName, bool aVal)
    {
      (anInst as AlfaInstance).PutValue(aPropName, aVal);
    }
    public void PutValue(AlfaReference aRef, string aPropName, AlfaReference aVal)
    {
      ms.PutValue(aRef, aPropName, aVal);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, AlfaReference aVal)
    {
      (anInst as AlfaInstance).PutValue(aPropName, aVal);
    }
    public void PutValue(AlfaReference aRef, string aPropName, AlfaRefArray aVal)
    {
      ms.PutValue(aRef, aPropName, aVal);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, AlfaRefArray aVal)
    {
      (anInst as AlfaInstance).PutValue(aPropName, aVal);
    }
    public void PutValue(AlfaReference aRef, string aPropName, AlfaIntArray aVal)
    {
      ms.PutValue(aRef, aPropName, aVal);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, AlfaIntArray aVal)
    {
      (anInst as AlfaInstance).PutValue(aPropName, aVal);
    }
    public void PutValue(AlfaReference aRef, string aPropName, AlfaRealArray aVal)
    {
      ms.PutValue(aRef, aPropName, aVal);
    }
    public void PutValue(IAlfaInstance anInst, string aPropName, AlfaRealArray aVal)
    {
      (anInst as AlfaInstance).PutValue(aPropName, aVal);
    }
    public void ClearValue(AlfaReference aRef, string aPropName)
    {
      ms.ClearValue(aRef, aPropName);
    }
    /// <summary>
    /// Passes false as the second argument of the instance's ClearValue.
    /// </summary>
    public void ClearValue(IAlfaInstance anInst, string aPropName)
    {
      (anInst as AlfaInstance).ClearValue(aPropName, false);
    }
    /// <summary>
    /// The string array is wrapped in AlfaStrCValue, the same type GetStrArrayValue expects when
    /// reading it back.
    /// </summary>
    public void PutValue(AlfaReference aRef, string aPropName, AlfaStrArray aVal)
    {
      AlfaStrCValue ins = new AlfaStrCValue(aVal);
      ms.PutValue(aRef, aPropName, ins);
    }

    public void PutValue(IAlfaInstance anInst, string aPropName, AlfaStrArray aVal)
    {
      AlfaStrCValue ins = new AlfaStrCValue(aVal);
      (anInst as AlfaInstance).PutValue(aPropName, ins);
    }

    #endregion Values

    #region Instance state

    /// <summary>
    /// Does nothing when the reference resolves to no instance, rather than throwing.
    /// </summary>
    public void SetStereotypeAndID(AlfaReference aRef, string aStereotype)
    {
      AlfaInstance aInst = GetInstance(aRef);
      if (aInst != null)
        aInst.SetStereotypeAndID(aStereotype);
    }

    public void SetStereotypeAndID(IAlfaInstance anInst, string aStereotype)
    {
      (anInst as AlfaInstance).SetStereotypeAndID(aStereotype);
    }

    #endregion Instance state

    #region Relations

    public void AddRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef)
    {
      ms.AddRelation(fromRef, aPropName, toRef);
    }

    public void AddRelation(AlfaInstance fromInst, string aPropName, AlfaInstance toInst)
    {
      ms.AddRelation(fromInst, aPropName, toInst);
    }
    /// <summary>
    /// One AddRelation call per target, in array order; if one call throws, the loop stops and
    /// targets already processed stay related.
    /// </summary>
    public void AddRelations(AlfaReference fromRef, string aPropName, AlfaRefArray toRefs)
    {
      for (int i = 0; i < toRefs.Count; i++)
        ms.AddRelation(fromRef, aPropName, toRefs[i]);
    }

    public void RemoveRelation(AlfaReference fromRef, string aPropName, AlfaReference toRef)
    {
      ms.RemoveRelation(fromRef, aPropName, toRef);
    }

    public void RemoveRelations(AlfaReference fromRef, string aPropName, AlfaRefArray toRefs)
    {
      for (int i = 0; i < toRefs.Count; i++)
        ms.RemoveRelation(fromRef, aPropName, toRefs[i]);
    }
    #endregion Relations

    #region Instance manipulation

    /// <summary>
    /// Deletion goes through the cascade variant of the AlfaModelSource.
    /// </summary>
    public void DeleteInstance(AlfaReference aRef)
    {
      AlfaInstRef anInst = new AlfaInstRef(aRef);
      ms.DeleteInstanceCascade(anInst);
    }

    public AlfaInstance CreateInstance(string aClassName)
    {
      return (ms.CreateInstance(aClassName));
    }

    /// <summary>
    /// The class is looked up once and validated before any instance is made, so an unknown name
    /// throws before anything is created. iCount of zero or less returns an empty array.
    /// </summary>
    public AlfaInstArray CreateInstances(string aClassName, int iCount)
    {
      AlfaInstArray list = new AlfaInstArray();
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass == null)
        throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + aClassName);
      for (int i = 0; i < iCount; i++)
      {
        AlfaInstance aInst = ms.CreateInstance(aClass);
        list.Add(aInst);
      }
      return list;
    }

    /// <summary>
    /// Reserves one instance id from the AlfaModelSource and lets the class build the instance with
    /// it, bypassing ms.CreateInstance.
    /// </summary>
    public AlfaInstance CreateInstanceDirect(string aClassName)
    {
      var aClass = ms.FindClassByName(aClassName);
      var firstInstId = ms.ReserveInstanceId(aClass, 1);
      return aClass.CreateInstance(firstInstId);
    }

    public AlfaInstArray CreateInstancesDirect(string aClassName, int iCount)
    {
      AlfaInstArray list = new AlfaInstArray();
      var aClass = ms.FindClassByName(aClassName);
      // The loop treats the reserved ids as a consecutive block starting at the returned id: a
      // first id of 500 with iCount 3 gives instances 500, 501 and 502.
      int firstInstId = ms.ReserveInstanceId(aClass, iCount);
      for (int i = 0; i < iCount; i++)
      {
        AlfaInstance aInst = aClass.CreateInstance(firstInstId + i);
        list.Add(aInst);
      }
      return list;
    }

    public AlfaInstance CreateTmpInstance(string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass == null)
        throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + aClassName);
      return ms.CreateTmpInstance(aClass);
    }
    public AlfaInstance CreateTmpInstance(string aClassName, int anInstId)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass == null)
        throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + aClassName);
      return ms.CreateTmpInstance(aClass, anInstId);
    }
    /// <summary>
    /// Returns the first instance GetClassInstances reports for the class, and creates a temporary
    /// one only when there is none.
    /// </summary>
    public AlfaInstance GetOrCreateTmpInstance(string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      if (aClass == null)
        throw new AlfaCoreException(Tr.Translate("Class does not exist:") + " " + aClassName);
      AlfaInstArray newInsts = new AlfaInstArray();
      ms.GetClassInstances(aClass, newInsts);
      if (newInsts.Count > 0)
        return newInsts[0];
      else
        return ms.CreateTmpInstance(aClass);
    }
    /// <summary>
    /// Both references must resolve to instances; otherwise it throws before any property is
    /// copied. aPropNames is passed through unchanged.
    /// </summary>
    public void CopyInstance(AlfaReference aSourceRef, AlfaReference aTargetRef, string aPropNames)
    {
      AlfaInstance aSourceInst = ms.GetInstance(aSourceRef);
      AlfaInstance aTargetInst = ms.GetInstance(aTargetRef);

      if ((aSourceInst != null) && (aTargetInst != null))
        ms.CopyInstance(aSourceInst, aTargetInst, aPropNames);
      else
        throw new AlfaCoreException(Tr.Translate("The source or target object does not exist."));
    }

    public void CopyInstancePublicProperties(AlfaReference aSourceRef, AlfaReference aTargetRef)
    {
      AlfaInstance aSourceInst = ms.GetInstance(aSourceRef);
      AlfaInstance aTargetInst = ms.GetInstance(aTargetRef);

      if ((aSourceInst != null) && (aTargetInst != null))
        ms.CopyInstancePublicProperties(aSourceInst, aTargetInst);
      else
        throw new AlfaCoreException(Tr.Translate("The source or target object does not exist."));
    }
    #endregion Instance manipulation

    #region File management for localuser


    /// <summary>
    /// One file name per session: the temp folder, a fixed prefix and the session's string form, so
    /// repeated calls in a session give the same path.
    /// </summary>
    public string GetHtmlRportFileName()
    {
      return System.IO.Path.GetTempPath() + "BriritorReport_" + ms.Session.ToString() + ".html";
    }
    #endregion File management for localuser

    #region Web enablement
    /// <summary>
    /// The reference's string form is appended to the query string as is, without URL encoding.
    /// </summary>
    public string GetInstanceUrl(AlfaReference aRef)
    {
      return "AlfaProg?Instance=" + aRef.ToString();
    }
    #endregion Web enablement

    #region System and Business functions
    /// <summary>
    /// Yields the user's mandate mask only when a rights manager exists and mandate mode is on;
    /// otherwise 0.
    /// </summary>
    public int UserMandateMask
    {
      get
      {
        if (RightsManager != null && RightsManager.MandateMode)
          return (ms.User.MandateMask);

        return 0;
      }
    }

    public AlfaUser GetCurrentUser()
    {
      return (ms.User);
    }

    public string GetCurrentUserName()
    {
      if (ms.User != null)
        return (ms.User.Name);
      return ("");
    }

    public string GetCurrentUserProfileName()
    {
      if (ms.User == null)
        return ("");

      if (ms.User.CurrentProfile == null)
        return ("");
      return (ms.User.CurrentProfile.Name);
    }

    /// <summary>
    /// AlfaReference.Empty stands in for both "no user" and "no current profile".
    /// </summary>
    public AlfaReference GetCurrentUserProfile()
    {
      if (ms.User == null)
        return (AlfaReference.Empty);

      if (ms.User.CurrentProfile == null)
        return (AlfaReference.Empty);

      return (ms.User.CurrentProfile.Reference);
    }

    public AlfaRefArray GetAllObjectsRecursive(AlfaReference aRef, string aPropName)
    {
      AlfaRefArray startRefs = new AlfaRefArray(aRef);
      return GetAllObjectsRecursive(startRefs, aPropName);
    }

    public AlfaRefArray GetAllObjectsRecursive(AlfaReference aRef, string aPropName, int aLevel)
    {
      AlfaRefArray startRefs = new AlfaRefArray(aRef);
      return GetAllObjectsRecursive(startRefs, aPropName, aLevel);
    }

    public AlfaRefArray GetAllObjectsRecursive(AlfaRefArray aRefs, string aPropName)
    {
      return GetAllObjectsRecursive(aRefs, aPropName, -1);
    }
    /// <summary>
    /// aLevel counts the levels included, starting with the start references, and -1 means no
    /// limit: each recursion subtracts one and stops at 0, so a start of -1 goes to -2, -3 and so
    /// on and never stops on the level check. With aLevel 2 the result holds the start refs and the
    /// refs one step away.
    /// </summary>
    public AlfaRefArray GetAllObjectsRecursive(AlfaRefArray aRefs, string aPropName, int aLevel)
    {
      AlfaRefArray aRes = new AlfaRefArray(1000);
      GetAllObjectsRecursive(aRefs, aPropName, aLevel, aRes);

      return aRes;
    }

    public void GetAllObjectsRecursive(AlfaRefArray aStartRefs, string aPropName, int aLevel, AlfaRefArray aRes)
    {
      // Batches are taken from startRefs, built from aStartRefs, instead of from the caller's
      // array.
      AlfaRefArray startRefs = new AlfaRefArray(aStartRefs);

      int aChunk = 30;

      if (startRefs.Count == 0)
        return;
      if (aLevel == 0)
        return;

      // Start references are recorded before the property check, so they appear in the result even
      // when the class or property cannot be resolved.
      aRes.Add(startRefs);

      // The class of the first reference decides which property is followed, so the whole batch is
      // treated as belonging to that class.
      AlfaClass aClass = ms.FindClassById(startRefs[0].ClassId);
      if (aClass == null)
        return;

      AlfaProperty prop = aClass.GetProperty(aPropName);
      if (prop == null)
        return;

      AlfaRefArray aNewRefs = new AlfaRefArray();
      // References are processed in batches of up to aChunk (30) per query; the loop ends when
      // TrancateFromBegin yields an empty batch.
      AlfaRefArray tmpRefs = startRefs.TrancateFromBegin(aChunk);

      while (tmpRefs.Count > 0)
      {
        // For a ReferenceArray with a back reference, the children are found from the other side:
        // every class listed in TypeInfo is searched for rows whose back-reference property
        // contains any reference in the batch.
        if (prop.Type == AlfaValueType.ReferenceArray && prop.BackReference != "" && prop.TypeInfo.Count != 0)
        {
          for (int j = 0; j < prop.TypeInfo.Count; j++)
          {
            AlfaSql query = new AlfaSql(prop.TypeInfo[j], "");
            query.Where = prop.BackReference + " ContainsOR '" + tmpRefs.ToCommaString() + "'";
            AlfaDataSet aDataSet = ms.GetDataSet(query);
            aDataSet.GetRowsReferences();
            for (int i = 0; i < aDataSet.Count; i++)
            {
              // References already in the result are not queued again, so cycles end once a level
              // turns up no unseen reference.
              if (!aRes.Contains(aDataSet[i].Reference))
                aNewRefs.Adjoin(aDataSet[i].Reference);
            }
          }
        }
        else
        {
          AlfaDataSet ds = null; AlfaRefArray refs = null;
          if (prop.Type == AlfaValueType.Reference)
          {
            //reference value = 'alfaclasid|alfainstid'
            //find = ( OR class.prop='alfaclasid|alfainstid')
            AlfaSql query = new AlfaSql(aClass.Name, aPropName);
            // Builds an OR filter over the reference strings, e.g. "(OR REFSTR = 'x' REFSTR =
            // 'y')" for a batch of two.
            query.Where = "(OR";
            for (int i = 0; i < tmpRefs.Count; i++)
              query.Where += " REFSTR = '" + tmpRefs[i]?.ToString() + "'";

            query.Where += ")";
            ds = ms.GetDataSet(query);
          }
          else
          {
            // Any other property type is read directly from the batch's own instances as a data
            // set column.
            ds = GetDataSet(tmpRefs, aPropName, "");
          }

          refs = ds.GetColumnRefArray(aPropName);

          for (int i = 0; i < refs.Count; i++)
          {
            if (!aRes.Contains(refs[i]))
              aNewRefs.Adjoin(refs[i]);
          }
        }
        tmpRefs = startRefs.TrancateFromBegin(aChunk);
      }
      if (aNewRefs.Count == 0)
        return;

      // The next level starts from only the newly found references, with one level fewer left.
      GetAllObjectsRecursive(aNewRefs, aPropName, aLevel - 1, aRes);
    }

    public AlfaRefArray GetAllObjectsRecursiveBack(AlfaReference aRef, string aPropName)
    {
      AlfaRefArray startRefs = new AlfaRefArray(aRef);
      return GetAllObjectsRecursiveBack(startRefs, aPropName);
    }

    public AlfaRefArray GetAllObjectsRecursiveBack(AlfaReference aRef, string aPropName, int aLevel)
    {
      AlfaRefArray startRefs = new AlfaRefArray(aRef);
      return GetAllObjectsRecursiveBack(startRefs, aPropName, aLevel);
    }

    public AlfaRefArray GetAllObjectsRecursiveBack(AlfaRefArray aRefs, string aPropName)
    {
      return GetAllObjectsRecursiveBack(aRefs, aPropName, -1);
    }

    public AlfaRefArray GetAllObjectsRecursiveBack(AlfaRefArray aRefs, string aPropName, int aLevel)
    {
      AlfaRefArray aRes = new AlfaRefArray(1000);
      GetAllObjectsRecursiveBack(aRefs, aPropName, aLevel, aRes);

      return aRes;
    }

    /// <summary>
    /// Mirrors GetAllObjectsRecursive in the opposite direction, using the same level counting,
    /// batching and duplicate check, but only a Reference property with TypeInfo entries is
    /// followed. For any other property type the loop just drains the batches and nothing new is
    /// found.
    /// </summary>
    public void GetAllObjectsRecursiveBack(AlfaRefArray aStartRefs, string aBackPropName, int aLevel, AlfaRefArray aRes)
    {
      AlfaRefArray startRefs = new AlfaRefArray(aStartRefs);

      int aChunk = 30;

      if (startRefs.Count == 0)
        return;
      if (aLevel == 0)
        return;

      aRes.Add(startRefs);

      AlfaClass aClass = ms.FindClassById(startRefs[0].ClassId);
      if (aClass == null)
        return;

      AlfaProperty prop = aClass.GetProperty(aBackPropName);
      if (prop == null)
        return;

      AlfaRefArray aNewRefs = new AlfaRefArray();
      AlfaRefArray tmpRefs = startRefs.TrancateFromBegin(aChunk);

      while (tmpRefs.Count > 0)
      {
        if (prop.Type == AlfaValueType.Reference && prop.TypeInfo.Count != 0)
        {
          for (int j = 0; j < prop.TypeInfo.Count; j++)
          {
            AlfaSql query = new AlfaSql(prop.TypeInfo[j], "");
            // Searches each class in TypeInfo for rows whose property of the same name contains
            // any reference in the batch.
            query.Where = prop.Name + " ContainsOR '" + tmpRefs.ToCommaString() + "'";
            AlfaDataSet aDataSet = ms.GetDataSet(query);
            aDataSet.GetRowsReferences();
            for (int i = 0; i < aDataSet.Count; i++)
            {
              if (!aRes.Contains(aDataSet[i].Reference))
                aNewRefs.Adjoin(aDataSet[i].Reference);
            }
          }
        }
        tmpRefs = startRefs.TrancateFromBegin(aChunk);
      }
      if (aNewRefs.Count == 0)
        return;

      GetAllObjectsRecursiveBack(aNewRefs, aBackPropName, aLevel - 1, aRes);
    }

    /// <summary>
    /// The en-GB short date pattern puts the day before the month, with two-digit day and month and
    /// a four-digit year separated by slashes.
    /// </summary>
    public string GetDateSqlString(DateTime aDate)
    {
      return aDate.ToString("d", new CultureInfo("en-GB"));
    }

    /// <summary>
    /// Roots are the instances whose parent property is NULL; when none exist it throws instead of
    /// returning an empty tree. aChildProps and aShowProps configure how the tree expands from
    /// those roots.
    /// </summary>
    public AlfaDataTree CreateTreeSelector(string aClassName, string aShowProps, string aSortProps, string aParentProp, string aChildProps)
    {
      AlfaSql q1 = new AlfaSql(aClassName, aShowProps, aSortProps);
      q1.Where = "(" + aParentProp + " IS NULL)";
      AlfaDataSet ds1 = ExecuteQuery(q1);
      if (ds1.GetRowsReferences().Count == 0)
        throw new AlfaCoreException(Tr.Translate("Cannot find the root objects of") + " " + aClassName);
      AlfaDataTree aTree = new AlfaDataTree();
      aTree.RootReferences = ds1.GetRowsReferences();
      aTree.AddClassEntry(aClassName, aChildProps, aShowProps);
      return aTree;
    }

    public void CheckLoop(AlfaReference aRef, string aPropName)
    {
      AlfaRefArray tmp = new AlfaRefArray();
      CheckLoopInternal(aRef, aPropName, tmp);
    }

    /// <summary>
    /// Depth-first walk along aPropName that throws as soon as a reference repeats. tmp keeps every
    /// reference visited and is never trimmed, so reaching the same instance by two different paths
    /// is reported as a loop too.
    /// </summary>
    private void CheckLoopInternal(AlfaReference aRef, string aPropName, AlfaRefArray tmp)
    {
      if (tmp.Contains(aRef))
        throw new AlfaCoreException(Tr.Translate("Loops have been discovered."));
      tmp.Add(aRef);
      AlfaValue aValue = ms.GetValue(aRef, aPropName);
      // A reference whose property cannot be read stops the check with an error rather than ending
      // that branch quietly.
      if (aValue == null)
        throw new AlfaCoreException(Tr.Translate("Invalid Property ") + aPropName);
      AlfaRefArray aRefs = aValue.GetReferences();
      for (int i = 0; i < aRefs.Count; i++)
      {
        CheckLoopInternal(aRefs[i], aPropName, tmp);
      }
    }

    /// <summary>
    /// Hands all message parameters to the AlfaModelSource unchanged, including the SMTP server
    /// name.
    /// </summary>
    public void SendMail(string aSmtpServer, string aFrom, string aTo, string aSubject, string aBody, string aCC, string aBCC, bool isBodyHtml)
    {
      ms.SendMail(aSmtpServer, aFrom, aTo, aSubject, aBody, aCC, aBCC, isBodyHtml);
    }
    #endregion System and Business functions

    #region Lock

    /// <summary>
    /// Locks are identified by a string; SetLock, SetTrLock and ReleaseLock pass it straight to the
    /// AlfaModelSource, which decides how locks are held and released.
    /// </summary>
    public void SetLock(string aStr)
    {
      ms.SetLock(aStr);
    }

    public void SetTrLock(string aStr)
    {
      ms.SetTrLock(aStr);
    }

    public void ReleaseLock(string aStr)
    {
      ms.ReleaseLock(aStr);
    }

    #endregion Lock

    #region BWM Support
    /// <summary>
    /// Defaults differ from the property caption helpers: here bTranslated is true unless the
    /// caller says otherwise.
    /// </summary>
    public string GetClassAndStereotypeCaption(string fullClassName, bool bTranslated = true, bool bAppendStereotype = false)
    {
      return ms.GetClassAndStereotypeCaption(fullClassName, bTranslated, bAppendStereotype);
    }
    #endregion BWM Support



  }
}
