/*
 * Builds, saves and reloads a per-class grid of the features used by augmented reports.
 * CreatePropsDataSet fills a six-column grid with rows for eligible class properties, followed by
 * rows for role types and indicators that GetAdditionalEntries finds through configuration
 * queries. Each row's Tag holds an AlfaQueryProperty naming its source. SaveLayout turns such a
 * grid, together with this object's scalar settings, into an AugmentedReportsXMLDef and serializes
 * it into ARDefXML. LoadFromConfig rebuilds an equal grid from a deserialized definition, and can
 * drop the rows that are excluded from factor analysis.
 */
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core;
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using ZendeLin;
using ITPlan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

#nullable disable
namespace Briritor.Extensions.Core
{
  public class AugmentedReportDef : IAlfaXmlSerializable
  {
    /// <summary>
    /// These integer settings, and the string settings further down, are copied one for one into
    /// the XML definition by SaveLayout; nothing else in this class reads them.
    /// </summary>
    public int defaultInteger { get; set; }

    public int defaultBool { get; set; }

    public int defaultIndicator { get; set; }

    public int featureEliminationPercentage { get; set; }

    public int rowEliminationPercentage { get; set; }

    public int chartHeight { get; set; }

    public int chartWidth { get; set; }

    public int topRecords { get; set; }

    public const string XMLTAG = "AugmentedReportDef";
    /// <summary>
    /// Column names of the property grid. The row builders write the same names as string literals,
    /// so renaming a constant here means changing those literals too.
    /// </summary>
    private const string PropNameCol = "Property";
    private const string PropTypeCol = "Type";
    /// <summary>
    /// Backs the "Exclude" column. When LoadFromConfig is asked for FactorAnalysis, it skips the
    /// rows flagged here.
    /// </summary>
    private const string PropFactorAnalysis = "Exclude";
    private const string PropSoftExclude = "SoftExclude";
    private const string PropNameColCap = "Caption";
    private const string PropNameOrigColCap = "OriginalCaption";
    /// <summary>
    /// Type strings that GetAdditionalEntries stores on its entries and that SaveLayout looks for
    /// when it classifies a row's field type.
    /// </summary>
    private const string RoleTypeFieldType = "RoleType";
    private const string IndicatorFieldType = "Indicator";
    protected IAlfaLogWriter LogWriter { get; set; }

    /// <summary>
    /// Recreated on each SaveLayout call; it is the object that gets serialized into ARDefXML.
    /// </summary>
    private AugmentedReportsXMLDef aRXMLDef;

    /// <summary>
    /// Persistence through IAlfaXmlSerializable is not supported; SaveLayout builds the XML text in
    /// ARDefXML instead.
    /// </summary>
    public void ReadXml(XmlReader xmlReader)
    {
        throw new NotSupportedException();
    }

    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        throw new NotSupportedException();
    }

    public string XmlElementTag => throw new NotSupportedException();

    public AugmentedReportsXMLDef DefXML { get; set; }

    public AugmentedReportDef.ARFieldType FieldType { get; set; }

    public string Query { get; set; } = string.Empty;

    public string ClassName { get; set; } = string.Empty;

    public string NumberofVarianceView { get; set; } = string.Empty;

    public string NumberofFactorView { get; set; } = string.Empty;

    public string NumberOfBuckets { get; set; } = string.Empty;

    public string defaultString { get; set; } = string.Empty;

    public string DetailViewCaption { get; set; } = string.Empty;

    public string DetailViewDesc { get; set; } = string.Empty;

    public string ObjectViewCaption { get; set; } = string.Empty;

    public string ObjectViewDesc { get; set; } = string.Empty;

    /// <summary>
    /// Holds the UTF-8 XML that SaveLayout serializes from aRXMLDef.
    /// </summary>
    public string ARDefXML { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Returns null when the model has no class of that name, whereas the other overload returns an
    /// empty grid for a null class.
    /// </summary>
    public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, string aClassName)
    {
      AlfaClass aClass = ms.FindClassByName(aClassName);
      return aClass != null ? this.CreatePropsDataSet(ms, aClass) : (AlfaDataSet) null;
    }

    public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, AlfaClass aClass)
    {
      // The null-conditional lets a null class reach the early return below without failing while
      // it logs.
      FileHelper.WriteLogs("CreatePropsDataSet - Class " + aClass?.TechName, this.LogWriter, AlfaLogEntryType.NONE);
      AlfaDataSet ds = new AlfaDataSet(string.Empty, string.Empty);
      ds.AddColumn(PropNameCol, AlfaValueType.String, false);
      ds.AddColumn(PropTypeCol, AlfaValueType.String, false);
      ds.AddColumn(PropFactorAnalysis, AlfaValueType.Boolean, false);
      ds.AddColumn(PropSoftExclude, AlfaValueType.Boolean, false);
      ds.AddColumn(PropNameColCap, AlfaValueType.String, false);
      ds.AddColumn(PropNameOrigColCap, AlfaValueType.String, false);
      // A null class yields a grid that has columns but no rows, no Info and no default sort.
      if (aClass == null)
        return ds;
      // Plain properties come first, then role types and indicators, so that is the row order
      // before any sorting. Captions are not translated here, because isTranslation is false.
      this.AddClassPropertiesToPropsDataSet(ms, ds, aClass);
      this.AddRoleTypesAndIndicatorsToPropDataSet(ms, ds, aClass, false);
      // Column info is created for only four columns (Property under the header "Feature", Type,
      // Exclude and Caption); SoftExclude and OriginalCaption get none.
      AlfaDataSetInfo info = ds.Info = new AlfaDataSetInfo();
      info.CreateColInfo(ExtensionsTr.Translate("Feature", true), ds.Columns.IndexOf(PropNameCol), 20, true);
      info.CreateColInfo(ExtensionsTr.Translate(PropTypeCol, true), ds.Columns.IndexOf(PropTypeCol), 10, true);
      info.CreateColInfo(ExtensionsTr.Translate(PropFactorAnalysis, true), ds.Columns.IndexOf(PropFactorAnalysis), 7, false);
      info.CreateColInfo(ExtensionsTr.Translate(PropNameColCap, true), ds.Columns.IndexOf(PropNameColCap), 20, false);
      ds.SetDefaultSortColumns();
      FileHelper.WriteLogs("CreatePropsDataSet - Count " + ds.Columns.Count.ToString() + "," + ds.Rows.Count.ToString(), this.LogWriter, AlfaLogEntryType.NONE);
      return ds;
    }

    /// <summary>
    /// Returns the property's caption run through Tr.TranslateMM.
    /// </summary>
    public static string GetPropTrCaption(AlfaProperty aProp) => Tr.TranslateMM(aProp.Caption);

    public void AddClassPropertiesToPropsDataSet(
      AlfaModelSource ms,
      AlfaDataSet aDs,
      AlfaClass aClass)
    {
      // Each global property that passes IsEligible gets exactly one row.
      foreach (AlfaProperty aProp in ((IEnumerable) aClass.GlobalProperties).Cast<AlfaProperty>().Where<AlfaProperty>((Func<AlfaProperty, bool>) (p => AugmentedReportDef.IsEligible(p))))
      {
        aDs.AddEmptyRow();
        // The row just added is taken as the last one, so its index is Count - 1.
        int row = aDs.Count - 1;
        AlfaQueryProperty aQueryProp = new AlfaQueryProperty()
        {
          ClassName = aClass.Name,
          ClassAlias = string.Empty,
          Type = "Property",
          Name = aProp.Name,
          Reference = aProp.Reference
        };
        // SaveLayout later reads Name and Reference back from this Tag, so every row has to keep
        // it.
        aDs[row].Tag = (object) aQueryProp;
        aDs.PutValue(row, "Property", aProp.Name);
        // The Type column holds the enum name, for example "Integer". That text contains neither
        // "Indicator" nor "RoleType", so SaveLayout treats the row as a plain property.
        string name = Enum.GetName(typeof (AlfaValueType), (object) aProp.Type);
        aDs.PutValue(row, "Type", name);
        aDs.PutValue(row, "Exclude", false);
        // Caption is the editable copy; OriginalCaption keeps the unchanged value, and SaveLayout
        // writes both.
        aDs.PutValue(row, "Caption", aProp.Caption);
        aDs.PutValue(row, "OriginalCaption", aProp.Caption);
        aDs.PutValue(row, "SoftExclude", false);
      }
      FileHelper.WriteLogs("AddClassPropertiesToPropsDataSet - Count " + aDs.Count.ToString(), this.LogWriter, AlfaLogEntryType.NONE);
    }

    /// <summary>
    /// A property qualifies when it is not static, is persistent, and is Boolean, Integer, Time or
    /// Enum, or is a String that has non-empty EnumInfo and is not named "ID". Because &amp;&amp;
    /// binds tighter than ||, the EnumInfo and "ID" tests apply only to the String case: a
    /// persistent string "Status" with EnumInfo qualifies, while one without EnumInfo does not.
    /// </summary>
    public static bool IsEligible(AlfaProperty aProp) => !aProp.IsStatic && aProp.IsPersistent && (aProp.Type == AlfaValueType.Boolean || aProp.Type == AlfaValueType.Integer || aProp.Type == AlfaValueType.Time || aProp.Type == AlfaValueType.String && !string.IsNullOrEmpty(aProp.EnumInfo) && aProp.Name != "ID" || aProp.Type == AlfaValueType.Enum);

    public void AddRoleTypesAndIndicatorsToPropDataSet(
      AlfaModelSource ms,
      AlfaDataSet aDs,
      AlfaClass aClass,
      bool isTranslation)
    {
      // Entries are grouped by Reference and only the first of each group is kept, so duplicate
      // query rows collapse. Role types sort before indicators, then by Name. Example: indicator
      // "A/B", role type "Z" and role type "M" come out as M, Z, A/B.
      foreach (AlfaQueryProperty aQueryProp in this.GetAdditionalEntries(ms, aClass, string.Empty, isTranslation).GroupBy<AlfaQueryProperty, AlfaReference>((Func<AlfaQueryProperty, AlfaReference>) (p => p.Reference)).Select<IGrouping<AlfaReference, AlfaQueryProperty>, AlfaQueryProperty>((Func<IGrouping<AlfaReference, AlfaQueryProperty>, AlfaQueryProperty>) (g => g.First<AlfaQueryProperty>())).OrderBy<AlfaQueryProperty, int>((Func<AlfaQueryProperty, int>) (p => p.Type == "RoleType" ? 1 : 2)).ThenBy<AlfaQueryProperty, string>((Func<AlfaQueryProperty, string>) (p => p.Name)))
      {
        aDs.AddEmptyRow();
        int row = aDs.Count - 1;
        aDs.PutValue(row, "Property", aQueryProp.Name);
        // The Type text "RoleType" or "Indicator" is what SaveLayout matches to set the field
        // type.
        aDs.PutValue(row, "Type", aQueryProp.Type);
        aDs.PutValue(row, "Exclude", false);
        // When ShowName has no content, the caption falls back to Name.
        aDs.PutValue(row, "Caption", !aQueryProp.ShowName.HasContent() ? aQueryProp.Name : aQueryProp.ShowName);
        aDs.PutValue(row, "OriginalCaption", !aQueryProp.ShowName.HasContent() ? aQueryProp.Name : aQueryProp.ShowName);
        aDs.PutValue(row, "SoftExclude", false);
        aDs[row].Tag = (object) aQueryProp;
      }
      FileHelper.WriteLogs("AddRoleTypesAndIndicatorsToPropDataSet - Count " + aDs.Count.ToString(), this.LogWriter, AlfaLogEntryType.NONE);
    }

    public AlfaQueryPropArray GetAdditionalEntries(
      AlfaModelSource aMS,
      AlfaClass aClass,
      string aClassAlias,
      bool isTranslation)
    {
      // Early exits and exceptions return this array; anything added before an exception stays in
      // it.
      AlfaQueryPropArray result = new AlfaQueryPropArray();
      try
      {
        // Without a ClassConfiguration class in the model there is nothing to look up, so the
        // result is empty.
        if (aMS.FindClassByName("ClassConfiguration") == null)
          return result;
        AlfaSql aSql1 = new AlfaSql("ClassConfiguration", "EvaluationTypes");
        // Single quotes in the class name are doubled so the name stays inside the quoted literal.
        aSql1.Where = "ClassName ='" + aClass.Name.Replace("'", "''") + "'";
        AlfaDataSet dataSet1 = aMS.GetDataSet(aSql1);
        if (AlfaDataSet.IsNullOrEmpty(dataSet1))
          return result;
        // rowsReferences identify the matching configuration rows, and refArray collects their
        // EvaluationTypes references for the indicator query.
        AlfaRefArray rowsReferences = dataSet1.GetRowsReferences();
        AlfaRefArray refArray = dataSet1.GetColumnRefArray("EvaluationTypes");
        if (aMS.FindClassByName("RoleType") != null)
        {
          AlfaSql aSql2 = new AlfaSql("RoleType", "RoleType.Name", "RoleType.Name");
          aSql2.Join = " INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
          // Builds a prefix-OR filter; with two configuration rows x and y it reads "(OR
          // ClassConfiguration.REFSTR = 'x' ClassConfiguration.REFSTR = 'y')". dataSet1 is known
          // to be non-empty here, so the filter always has at least one term.
          aSql2.Where = "(OR";
          for (int index = 0; index < ((ArrayList) rowsReferences).Count; ++index)
            aSql2.Where += string.Format(" ClassConfiguration.REFSTR = '{0}'", (object) rowsReferences[index]);
          aSql2.Where += ")";
          AlfaDataSet dataSet2 = aMS.GetDataSet(aSql2);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet2))
          {
            for (int i = 0; i < dataSet2.Count; ++i)
            {
              // Name is always the untranslated role type name, while ShowName follows
              // isTranslation, so captions can be localized and names cannot.
              AlfaQueryProperty alfaQueryProperty = new AlfaQueryProperty(aClass.Name, dataSet2.GetString(i, "RoleType.Name", false));
              alfaQueryProperty.ShowName = dataSet2.GetString(i, "RoleType.Name", isTranslation);
              alfaQueryProperty.ClassAlias = aClassAlias;
              alfaQueryProperty.Type = "RoleType";
              // The reference of the role type row is what AddRoleTypesAndIndicatorsToPropDataSet
              // groups on.
              alfaQueryProperty.Reference = dataSet2[i].Reference;
              result.Add(alfaQueryProperty);
            }
          }
        }
        aMS.FindClassByName("IndicatorType");
        // Indicators are queried only when the configuration lists at least one evaluation type.
        if (aClass != null && ((ArrayList) refArray).Count > 0)
        {
          AlfaSql aSql3 = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name", "EvaluationType.Name,IndicatorType.Name");
          aSql3.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
          // CONTAINSOR is given all evaluation type references joined into a single
          // comma-separated string.
          aSql3.Where = "IndicatorType.EvaluationType CONTAINSOR '" + refArray.ToCommaString() + "'";
          AlfaDataSet dataSet3 = aMS.GetDataSet(aSql3);
          if (!AlfaDataSet.IsNullOrEmpty(dataSet3))
          {
            for (int i = 0; i < dataSet3.Count; ++i)
            {
              // The indicator name joins evaluation type and indicator type with "/", for example
              // "Quality/Delay". The ShowName below is built the same way, but with translation
              // applied when requested.
              string str = dataSet3.GetString(i, "EvaluationType.Name", false) + "/" + dataSet3.GetString(i, "IndicatorType.Name", false);
              AlfaQueryProperty alfaQueryProperty = new AlfaQueryProperty(aClass.Name, str);
              alfaQueryProperty.ShowName = dataSet3.GetString(i, "EvaluationType.Name", isTranslation) + "/" + dataSet3.GetString(i, "IndicatorType.Name", isTranslation);
              alfaQueryProperty.ClassAlias = aClassAlias;
              alfaQueryProperty.Type = "Indicator";
              alfaQueryProperty.Reference = dataSet3[i].Reference;
              result.Add(alfaQueryProperty);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are only logged, so callers get an empty or partial list instead of an
        // exception.
        LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
      }
      return result;
    }

    public void SaveLayout(AlfaDataSet aPropDataSet)
    {
      // The definition starts fresh on every call. A null or empty grid therefore serializes a
      // definition with none of the settings copied in.
      this.aRXMLDef = new AugmentedReportsXMLDef();
      if (!AlfaDataSet.IsNullOrEmpty(aPropDataSet))
      {
        this.aRXMLDef = new AugmentedReportsXMLDef();
        this.aRXMLDef.ClassName = this.ClassName;
        this.aRXMLDef.Query = this.Query;
        this.aRXMLDef.NumberOfViewsVariance = this.NumberofVarianceView;
        this.aRXMLDef.NumberOfViewsFactor = this.NumberofFactorView;
        this.aRXMLDef.NumberOfBuckets = this.NumberOfBuckets;
        this.aRXMLDef.defaultBool = this.defaultBool;
        this.aRXMLDef.defaultIndicator = this.defaultIndicator;
        this.aRXMLDef.defaultInteger = this.defaultInteger;
        this.aRXMLDef.defaultString = this.defaultString;
        this.aRXMLDef.rowEliminationPercentage = this.rowEliminationPercentage;
        this.aRXMLDef.featureEliminationPercentage = this.featureEliminationPercentage;
        this.aRXMLDef.chartHeight = this.chartHeight;
        this.aRXMLDef.chartWidth = this.chartWidth;
        this.aRXMLDef.DetailViewCaption = this.DetailViewCaption;
        this.aRXMLDef.DetailViewDesc = this.DetailViewDesc;
        this.aRXMLDef.ObjectViewCaption = this.ObjectViewCaption;
        this.aRXMLDef.ObjectViewDesc = this.ObjectViewDesc;
        this.aRXMLDef.topRecords = this.topRecords;
        // Columns are found by name, so the grid must use the same column names as
        // CreatePropsDataSet. The Property column is not read, because Name comes from the Tag.
        int columnIndex2 = aPropDataSet.Columns.IndexOf(PropTypeCol);
        int columnIndex3 = aPropDataSet.Columns.IndexOf(PropFactorAnalysis);
        int columnIndex4 = aPropDataSet.Columns.IndexOf(PropSoftExclude);
        int columnIndex5 = aPropDataSet.Columns.IndexOf(PropNameColCap);
        int columnIndex6 = aPropDataSet.Columns.IndexOf(PropNameOrigColCap);
        List<AugmentedReportsFieldDef> augmentedReportsFieldDefList = new List<AugmentedReportsFieldDef>();
        AugmentedReportsFields augmentedReportsFields = new AugmentedReportsFields();
        foreach (AlfaDataSetRow row in aPropDataSet.Rows)
        {
          string FT;
          // The Type text may be the constant or its translation, so both forms are tested, and
          // Indicator is checked before RoleType. Anything else, such as "Boolean", falls through
          // to "Property".
          if (row.GetString(columnIndex2, true).Contains(IndicatorFieldType) || row.GetString(columnIndex2, true).Contains(Tr.Translate(IndicatorFieldType)))
            FT = IndicatorFieldType;
          else if (row.GetString(columnIndex2, true).Contains(RoleTypeFieldType) || row.GetString(columnIndex2, true).Contains(Tr.Translate(RoleTypeFieldType)))
            FT = RoleTypeFieldType;
          else
            FT = PropNameCol;
          // The Caption column is stored as EditableCaption and OriginalCaption as Caption;
          // LoadFromConfig reverses this mapping, so captions survive a save and load. The cast of
          // row.Tag requires every row to carry an AlfaQueryProperty.
          AugmentedReportsFieldDef augmentedReportsFieldDef = new AugmentedReportsFieldDef()
          {
            EditableCaption = row.GetString(columnIndex5, true),
            Caption = row.GetString(columnIndex6, true),
            DisplayFieldType = row.GetString(columnIndex2, true),
            IsExcludedInFactorAnalysis = row.GetBool(columnIndex3),
            IsSoftExcludedInFactorAnalysis = row.GetBool(columnIndex4),
            Reference = ((AlfaQueryProperty) row.Tag).Reference.ToRefString(),
            Name = ((AlfaQueryProperty) row.Tag).Name,
            FieldType = FT
          };
          augmentedReportsFieldDefList.Add(augmentedReportsFieldDef);
        }
        augmentedReportsFields.augmentedReportsFieldDef = augmentedReportsFieldDefList;
        this.aRXMLDef.augmentedReportsFields = augmentedReportsFields;
      }
      // Serialization happens even when the grid was empty.
      this.ARDefXML = XmlSerializableUtils.SerializeToXml((object) this.aRXMLDef, Encoding.UTF8);
      FileHelper.WriteLogs("SaveLayout - Completed " + this.ARDefXML, this.LogWriter, AlfaLogEntryType.NONE);
    }

    public AlfaDataSet LoadFromConfig(
      AugmentedReportsXMLDef aPropDataSet,
      AugmentedReportDef.AnalysisType analysisType)
    {
      AlfaDataSet ds = new AlfaDataSet(string.Empty, string.Empty);
      ds.AddColumn("Property", AlfaValueType.String, false);
      ds.AddColumn("Type", AlfaValueType.String, false);
      ds.AddColumn("Exclude", AlfaValueType.Boolean, false);
      ds.AddColumn("SoftExclude", AlfaValueType.Boolean, false);
      ds.AddColumn("Caption", AlfaValueType.String, false);
      ds.AddColumn("OriginalCaption", AlfaValueType.String, false);
      bool Analysis = false;
      // If the definition, its field container or its list is null, the grid comes back with
      // columns and Info but no rows.
      aPropDataSet?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach((Action<AugmentedReportsFieldDef>) (row =>
      {
        // With FactorAnalysis, fields flagged IsExcludedInFactorAnalysis are skipped; with None,
        // every field is kept.
        if (analysisType == AugmentedReportDef.AnalysisType.FactorAnalysis)
          Analysis = row.IsExcludedInFactorAnalysis;
        else
          Analysis = false;
        if (Analysis)
          return;
        ds.AddEmptyRow();
        int rowIndex = ds.Count - 1;
        ds.PutValue(rowIndex, "Property", row.Name);
        ds.PutValue(rowIndex, "Type", row.DisplayFieldType);
        ds.PutValue(rowIndex, "Exclude", row.IsExcludedInFactorAnalysis);
        ds.PutValue(rowIndex, "SoftExclude", row.IsSoftExcludedInFactorAnalysis);
        ds.PutValue(rowIndex, "Caption", row.EditableCaption);
        ds.PutValue(rowIndex, "OriginalCaption", row.Caption);
        // The Tag is rebuilt from the stored reference string and field type, so a reloaded grid
        // can be passed to SaveLayout again.
        AlfaQueryProperty alfaQueryProperty = new AlfaQueryProperty()
        {
          ClassName = aPropDataSet.ClassName,
          ClassAlias = string.Empty,
          Type = row.FieldType,
          Name = row.Name,
          Reference = new AlfaReference(row.Reference)
        };
        ds[rowIndex].Tag = (object) alfaQueryProperty;
      }));
      // Column info and default sort match CreatePropsDataSet, so both grids display alike.
      AlfaDataSetInfo info = ds.Info = new AlfaDataSetInfo();
      info.CreateColInfo(ExtensionsTr.Translate("Feature", true), ds.Columns.IndexOf(PropNameCol), 20, true);
      info.CreateColInfo(ExtensionsTr.Translate(PropTypeCol, true), ds.Columns.IndexOf(PropTypeCol), 10, true);
      info.CreateColInfo(ExtensionsTr.Translate(PropFactorAnalysis, true), ds.Columns.IndexOf(PropFactorAnalysis), 7, false);
      info.CreateColInfo(ExtensionsTr.Translate(PropNameColCap, true), ds.Columns.IndexOf(PropNameColCap), 20, false);
      ds.SetDefaultSortColumns();
      FileHelper.WriteLogs("LoadFromConfig - Completed " + analysisType.ToString(), this.LogWriter, AlfaLogEntryType.NONE);
      return (AlfaDataSet) ds;
    }

    public enum ARFieldType
    {
      ClassProperty,
      RoleType,
      Indicator,
    }

    /// <summary>
    /// Chooses whether LoadFromConfig drops the fields excluded from factor analysis.
    /// </summary>
    public enum AnalysisType
    {
      FactorAnalysis,
      None,
    }
  }
}
