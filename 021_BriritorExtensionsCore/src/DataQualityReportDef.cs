/*
 * Builds, edits and saves the field list of a data-quality report definition. CreatePropsDataSet
 * fills a ten-column grid dataset with one row per eligible class property, role type and
 * indicator, and LoadFromConfig rebuilds the same grid from a saved DataQualityXMLDef. SaveLayout
 * reads the grid back, together with the report's settings properties and the flags of a PrideRen
 * editable class view definition, into a new DataQualityXMLDef and serializes it into ARDefXML.
 * CreateInitialEditableClassViewObj and EditableClassViewReportDefFromXML build that editable view
 * definition, either with defaults or from a saved definition. All these methods share the
 * column-name constants, and each grid row's Tag holds an AlfaQueryProperty whose Name and
 * Reference SaveLayout writes out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core;   


/// <summary>
/// Holds the report's settings as plain properties. SaveLayout copies them into the XML definition,
/// and the methods below convert between grid datasets, the XML definition and editable view
/// definitions.
/// </summary>
public class DataQualityReportDef :IAlfaXmlSerializable
{
    #region Public Type
    /// <summary>
    /// The three kinds of field a row can stand for. It is the type of the FieldType property.
    /// </summary>
    public         enum             ARFieldType           { ClassProperty, RoleType, Indicator }
    /// <summary>
    /// Selects how LoadFromConfig filters rows. FactorAnalysis leaves out fields flagged as
    /// excluded from factor analysis, and None keeps every field.
    /// </summary>
    public         enum             AnalysisType          { FactorAnalysis, None }
    /// <summary>
    /// Result type of EditableFieldTypeFromPropetyTypeName. Its members mirror the three field
    /// kinds stored in the Type column.
    /// </summary>
    public         enum             EditableFieldType     { ClassProperty, RoleType, Indicator }

    /// <summary>
    /// Pairs the evaluation type refstring with the indicator type refstring for one indicator
    /// entry. GetAdditionalEntries stores one per indicator show name in EvaluationIndicatorRefstr.
    /// </summary>
    public class EvalutionIndicatorClass
    {
        public string EvalutionRefStr { get; set; }        
        public string IndicatorRefStr { get; set; }
    }
    #endregion

    #region Private Fields
    public         const            string                XMLTAG                      = "DataQualityReportDef";
    /// <summary>
    /// Column keys of the props dataset. CreatePropsDataSet, LoadFromConfig and SaveLayout all look
    /// columns up by these names, so a rename must reach every method at once. The key "Selected"
    /// is captioned "Exclude" and read as the exclusion flag.
    /// </summary>
    private        const            string                PropNameCol           = "Name";
    private        const            string                PropTypeCol           = "Type";
    private        const            string                PropFactorAnalysis    = "Selected";
    private        const            string                PropViewOnlyCol           = "ViewOnly";
    private        const            string                PropShowInEditorCol     = "ShowInEditor";
    private        const            string                PropSoftExclude     = "SoftExclude";
    private        const            string                PropNameColCap        = "Caption";
    /// <summary>
    /// These two keys contain spaces. They also serve as translation keys for their own column
    /// captions.
    /// </summary>
    private        const            string                PropResolutionHint        = "Problem Resolution Hint";
    private        const            string                PropResolutionView        = "Problem Resolution View";
    /// <summary>
    /// Keeps the caption as it was first loaded, while the Caption column may be changed in the
    /// grid. It gets no CreateColInfo entry, unlike the Caption column.
    /// </summary>
    private        const            string                PropNameOrigColCap    = "OriginalCaption";
    /// <summary>
    /// Rebuilt on every SaveLayout call and serialized into ARDefXML.
    /// </summary>
    private        DataQualityXMLDef                        aRXMLDef;
    /// <summary>
    /// Type strings written into the Type column for role types and indicators. SaveLayout and
    /// CreateInitialEditableClassViewObj match rows against them, and GetAdditionalEntries sets
    /// them on the entries it creates.
    /// </summary>
    private        const            string                RoleTypeFieldType     = "RoleType";
    private        const            string                IndicatorFieldType    = "Indicator";
    #endregion

  
    


    #region IAlfaXmlSerializable Members

    public void             ReadXml(XmlReader xmlReader)
    {
        throw new NotImplementedException();
    }

    public void             WriteXml(AlfaXmlWriter xmlWriter)
    {
        throw new NotImplementedException();
    }    
    #endregion


    #region Public Properties  
    /// <summary>
    /// Maps an indicator's translated "Evaluation/Indicator" show name to its evaluation and
    /// indicator refstrings. GetAdditionalEntries adds to it and keeps the first entry for a
    /// repeated name.
    /// </summary>
    public Dictionary<string, EvalutionIndicatorClass> EvaluationIndicatorRefstr { get; set; }= new Dictionary<string, EvalutionIndicatorClass>();   
    /// <summary>
    /// Maps a role type's translated show name to its refstring. GetAdditionalEntries adds to it,
    /// and only the first refstring for a repeated name is kept.
    /// </summary>
    public Dictionary<string, string>                  RoleTypeRefstr { get; set; } = new Dictionary<string, string>();  
    public string                                      Query { get; set; } = string.Empty;
    public string                                      ClassName { get; set; }= string.Empty;
    public string                                      NumberofVarianceView { get; set; } = string.Empty;
    public string                                      NumberofFactorView { get; set; }= string.Empty;
    public string                                      NumberOfBuckets { get; set; }= string.Empty;   
    /// <summary>
    /// The default values and chart and layout settings below are copied as they are into the XML
    /// definition by SaveLayout.
    /// </summary>
    public int                                         defaultInteger { get; set; } 
    public string                                      defaultString { get; set; } = string.Empty;
    public int                                         defaultBool { get; set; } 
    public int                                         defaultIndicator { get; set; } 
    public string                                      DetailViewCaption { get; set; } = string.Empty;
    public string                                      DetailViewDesc { get; set; } = string.Empty; 
    public string                                      ObjectViewCaption { get; set; } = string.Empty;
    public string                                      ObjectViewDesc { get; set; } = string.Empty;  
    public int                                         MaxColumnHeaderLength { get; set; } 
    public int                                         rowEliminationPercentage { get; set; } 
    public string                                      ARDefXML { get; set; } = string.Empty;  
    public int                                         chartHeight { get; set; } 
    public int                                         chartWidth { get; set; } 
    public bool                                        displayShowProperty { get; set; } 
    public int                                         topRecords { get; set; } 
    /// <summary>
    /// Passed to every FileHelper.WriteLogs call. Nothing in this class assigns it.
    /// </summary>
    protected      IAlfaLogWriter            LogWriter { get; set; }
    public string                            IndicatorType { get; set; } = string.Empty;
    public string                                      ParentGroupRef { get; set; }= string.Empty;
    public string                                      ReportRef { get; set; }= string.Empty;
    public string                                      Stereotype { get; set; }= string.Empty;
    public string                                      NumberOfFrozenColumns { get; set; }= string.Empty;
    public string                                      Prefix { get; set; }= string.Empty;
    public string                                      ForeColor { get; set; }= string.Empty;
    public string                                      BackColor { get; set; }= string.Empty;
    public string                                      Name { get; set; }= string.Empty;
    public DataQualityXMLDef DefXML
    {
        get; set;
    }

    public int ClusterNumber { get; set; }
    public int Threshold { get; set; }
    public int ClusterSize { get; set; }
    public int MaxStringComplex { get; set; }
    public ARFieldType FieldType { get; set; }
    public string XmlElementTag
    {
        get { throw new NotImplementedException(); }
    }
    #endregion

    /// <summary>
    /// Resolves the class by name and builds its dataset. When the model has no class of that name,
    /// it returns null rather than the column-only dataset the other overload returns for a null
    /// class.
    /// </summary>
    public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, String aClassName)
    {
        AlfaClass aClass = ms.FindClassByName(aClassName);
        if (aClass != null) return CreatePropsDataSet(ms, aClass);
        return null;
    }

    /// <summary>
    /// Creates the ten columns, then adds rows for the class properties first, and role types and
    /// indicators after them. It then attaches column captions and widths. A class with three
    /// eligible properties and two role types gives five rows, properties first.
    /// </summary>
    public AlfaDataSet CreatePropsDataSet(AlfaModelSource ms, AlfaClass aClass)
    {
        // The null-conditional on aClass lets the log line be written before the null check below.
        FileHelper.WriteLogs("CreatePropsDataSet - Class " + aClass?.TechName, LogWriter, AlfaLogEntryType.INFO, null);

        AlfaDataSet aDs = new AlfaDataSet(String.Empty, String.Empty);
        aDs.AddColumn(PropNameCol     , AlfaValueType.String, false);
        aDs.AddColumn(PropTypeCol     , AlfaValueType.String, false);
        aDs.AddColumn(PropFactorAnalysis  , AlfaValueType.Boolean, false);
        aDs.AddColumn(PropViewOnlyCol , AlfaValueType.Boolean, false);
        aDs.AddColumn(PropShowInEditorCol , AlfaValueType.Boolean, false);
        aDs.AddColumn(PropSoftExclude, AlfaValueType.Boolean, false);
        aDs.AddColumn(PropNameColCap        , AlfaValueType.String, false);
        aDs.AddColumn(PropResolutionHint        , AlfaValueType.String, false);
        aDs.AddColumn(PropResolutionView        , AlfaValueType.String, false);
        aDs.AddColumn(PropNameOrigColCap    , AlfaValueType.String, false);

        // A null class yields the columns with no rows and no Info description.
        if (aClass == null) return aDs;

        // The order of these two calls decides the row order: properties come before role types
        // and indicators.
        AddClassPropertiesToPropsDataSet(ms, aDs, aClass);        
        AddRoleTypesAndIndicatorsToPropDataSet(ms, aDs, aClass, false);

        // Configure dataset description
        AlfaDataSetInfo info = aDs.Info = new AlfaDataSetInfo();
        // Width 20, 10, 7 and 9 are column widths. The last argument is true only for the Feature
        // and Type columns. SoftExclude and OriginalCaption get no description here.
        info.CreateColInfo(ExtensionsTr.Translate("Feature", true), aDs.Columns.IndexOf(PropNameCol), 20, true);
        info.CreateColInfo(ExtensionsTr.Translate(PropTypeCol, true), aDs.Columns.IndexOf(PropTypeCol), 10, true);
        info.CreateColInfo(ExtensionsTr.Translate("Exclude", true), aDs.Columns.IndexOf(PropFactorAnalysis), 7, false);
        info.CreateColInfo(ExtensionsTr.Translate("View Only", true), aDs.Columns.IndexOf(PropViewOnlyCol), 9, false);
        info.CreateColInfo(ExtensionsTr.Translate("Show in Editor", true), aDs.Columns.IndexOf(PropShowInEditorCol), 9, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropNameColCap, true), aDs.Columns.IndexOf(PropNameColCap), 20, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropResolutionHint, true), aDs.Columns.IndexOf(PropResolutionHint), 20, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropResolutionView, true), aDs.Columns.IndexOf(PropResolutionView), 20, false);

        aDs.SetDefaultSortColumns();

        FileHelper.WriteLogs("CreatePropsDataSet - Count " + aDs.Columns.Count.ToString() + "," + aDs.Rows.Count.ToString(), LogWriter, AlfaLogEntryType.INFO, null);
        return aDs;
    }

    /// <summary>
    /// Returns the property caption translated through Tr.TranslateMM.
    /// </summary>
    public static String GetPropTrCaption(AlfaProperty aProp)
    {
        return Tr.TranslateMM(aProp.Caption);
    }

    /// <summary>
    /// Maps a Type column string to the enum by exact match. "RoleType" and "Indicator" map to
    /// their members, and any other value, including "Property", a value type name such as "Real",
    /// or null, maps to ClassProperty.
    /// </summary>
    internal static EditableFieldType EditableFieldTypeFromPropetyTypeName(String propType)
    {
        return
            propType == RoleTypeFieldType ? EditableFieldType.RoleType :
            propType == IndicatorFieldType ? EditableFieldType.Indicator :
            EditableFieldType.ClassProperty;
    }


    /// <summary>
    /// Appends one row per eligible global property of the class. Each row gets default flags: not
    /// excluded, not view-only, shown in editor, not soft-excluded. Each row's Tag is an
    /// AlfaQueryProperty of type "Property" carrying the property's name and reference, which
    /// SaveLayout later reads.
    /// </summary>
    public void  AddClassPropertiesToPropsDataSet(AlfaModelSource ms, AlfaDataSet aDs, AlfaClass aClass)
    {
        var areas = aClass.GlobalProperties.Cast<AlfaProperty>().Where(p => IsEligible(p));
        foreach (AlfaProperty aProp in areas)
        {
            aDs.AddEmptyRow();
            // After AddEmptyRow the new row is the last one, so its index is Count - 1.
            int i = aDs.Count - 1;

            AlfaQueryProperty queryProperty = new AlfaQueryProperty { ClassName = aClass.Name, ClassAlias = String.Empty, Type = ("Property"), Name = aProp.Name, Reference = aProp.Reference };
            aDs[i].Tag = queryProperty;

            aDs.PutValue(i, PropNameCol, aProp.Name);
            // The Type column holds the value type name, for example "Real" or "DateTime". Neither
            // contains "RoleType" nor "Indicator", so SaveLayout files these rows as "Property".
            String aType = Enum.GetName(typeof(AlfaValueType), aProp.Type);
            aDs.PutValue(i, PropTypeCol, aType);
            aDs.PutValue(i, PropFactorAnalysis, false);
            aDs.PutValue(i, PropViewOnlyCol, false);
            aDs.PutValue(i, PropShowInEditorCol, true);
            // Caption and OriginalCaption start with the same text. Only Caption carries a grid
            // column description.
            aDs.PutValue(i, PropNameColCap, aProp.Caption);
            aDs.PutValue(i, PropResolutionHint, "");
            aDs.PutValue(i, PropResolutionView, "");
            aDs.PutValue(i, PropNameOrigColCap, aProp.Caption);
            aDs.PutValue(i, PropSoftExclude, false);
        }

        FileHelper.WriteLogs("AddClassPropertiesToPropsDataSet - Count " + aDs.Count.ToString(), LogWriter, AlfaLogEntryType.INFO, null);
    }

    /// <summary>
    /// Rejects hidden properties, static ones and non-persistent ones. It then accepts only Real,
    /// Boolean, Integer, DateTime and String values, and a String named exactly "ID" is rejected.
    /// For example, a persistent visible Integer passes, while a persistent String "ID" does not.
    /// </summary>
    public static bool IsEligible(AlfaProperty aProp)
    {
        if (aProp.Visibility == Visibility.Hidden) return false;
        if (aProp.IsStatic || aProp.IsPersistent == false) return false;

        return
            aProp.Type == AlfaValueType.Real ||
            aProp.Type == AlfaValueType.Boolean ||
            aProp.Type == AlfaValueType.Integer ||
            (aProp.Type == AlfaValueType.String && aProp.Name != "ID") ||
            aProp.Type == AlfaValueType.DateTime;
    }

    /// <summary>
    /// Appends role type and indicator rows obtained from AlfaQueryShowPropsFilterEx. It keeps only
    /// the first entry for each Reference, sorts entries with Type "RoleType" before all others,
    /// and then sorts by Name. With entries Z (RoleType), A (Indicator) and B (RoleType), the row
    /// order is B, Z, A.
    /// </summary>
    public void AddRoleTypesAndIndicatorsToPropDataSet(AlfaModelSource ms, AlfaDataSet aDs, AlfaClass aClass, bool isTranslation)
    {
        var areas = new AlfaQueryShowPropsFilterEx().GetAdditionalEntries(ms, aClass, String.Empty, null).GroupBy(p => p.Reference).Select(g => g.First()).OrderBy(p => p.Type == RoleTypeFieldType ? 1 : 2).ThenBy(p => p.Name);
        foreach (var entry in areas)
        {
                aDs.AddEmptyRow();
                int i = aDs.Count - 1;
                
                aDs.PutValue(i, PropNameCol, entry.Name);
                aDs.PutValue(i, PropTypeCol, entry.Type);
                aDs.PutValue(i, PropFactorAnalysis, false);
                aDs.PutValue(i, PropViewOnlyCol, false);
                aDs.PutValue(i, PropShowInEditorCol, true);
                // Falls back to the entry's Name when ShowName has no content. The same fallback
                // seeds OriginalCaption.
                aDs.PutValue(i, PropNameColCap, entry.ShowName.HasContent() ? entry.ShowName : entry.Name);
                aDs.PutValue(i, PropResolutionHint, "");
                aDs.PutValue(i, PropResolutionView, "");
                aDs.PutValue(i, PropNameOrigColCap, entry.ShowName.HasContent() ? entry.ShowName : entry.Name);
                aDs.PutValue(i, PropSoftExclude, false);
                // The entry itself becomes the row Tag, so SaveLayout takes the field name and
                // reference from it.
                aDs[i].Tag = entry;                 
        }

        FileHelper.WriteLogs("AddRoleTypesAndIndicatorsToPropDataSet - Count " + aDs.Count.ToString(), LogWriter, AlfaLogEntryType.INFO, null);
    }

    /// <summary>
    /// Collects role type and indicator entries linked to the class through its ClassConfiguration
    /// rows. As a side effect it fills RoleTypeRefstr and EvaluationIndicatorRefstr. Any exception
    /// is caught and logged, and the entries gathered so far are returned.
    /// </summary>
    public AlfaQueryPropArray GetAdditionalEntries(AlfaModelSource aMS, AlfaClass aClass, string aClassAlias)
    {
        AlfaQueryPropArray ret = new AlfaQueryPropArray();
        try
        {
            // A model without a ClassConfiguration class yields an empty result.
            if (aMS.FindClassByName("ClassConfiguration") == null) return ret;
            AlfaSql aSql = new AlfaSql("ClassConfiguration", "EvaluationTypes,TimeSeriesEvaluationTypes,AspectEvaluationTypes,ProjectEvaluationTypes");
            // Doubling single quotes keeps the class name inside the SQL literal; A'B becomes
            // 'A''B'.
            aSql.Where = "ClassName ='" + aClass.Name.Replace("'", "''") + "'";
            AlfaDataSet aDSResult = aMS.GetDataSet(aSql);
            if (AlfaDataSet.IsNullOrEmpty(aDSResult)) return ret;
            // References of the matching ClassConfiguration rows. The role type query below joins
            // on them.
            AlfaRefArray _aRArray = aDSResult.GetRowsReferences();
            AlfaRefArray _aEvalutionTypes = aDSResult.GetColumnRefArray("EvaluationTypes");
            AlfaRefArray _aAspectsEvalutionTypes = aDSResult.GetColumnRefArray("AspectEvaluationTypes");
            AlfaRefArray _aProjectEvalutionTypes = aDSResult.GetColumnRefArray("ProjectEvaluationTypes");
            AlfaRefArray _aTimeSeriesEvaluationTypes = aDSResult.GetColumnRefArray("TimeSeriesEvaluationTypes");
            // The evaluation type refs from the four columns are merged into one list and
            // deduplicated, so a type listed in several columns is queried once.
            _aEvalutionTypes.AddRange(_aAspectsEvalutionTypes);
            _aEvalutionTypes.AddRange(_aProjectEvalutionTypes);
            _aEvalutionTypes.AddRange(_aTimeSeriesEvaluationTypes);
            _aEvalutionTypes.RemoveDuplications();
            // Role types are looked up only when the model has a RoleType class.
            if (aMS.FindClassByName(RoleTypeFieldType) != null)
            {
                aSql = new AlfaSql(RoleTypeFieldType, "RoleType.Name", "RoleType.Name");
                aSql.Join = " INNERJOIN RoleTypeConfig ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
                // Builds a prefix OR group with one condition per configuration row. With refs r1
                // and r2 it reads "(OR ClassConfiguration.REFSTR = 'r1' ClassConfiguration.REFSTR
                // = 'r2')".
                aSql.Where = "(OR";
                for (int i = 0; i < _aRArray.Count; i++)
                {
                    aSql.Where = aSql.Where + " ClassConfiguration.REFSTR = '" + _aRArray[i]?.ToString() + "'";
                }
                aSql.Where = aSql.Where + ")";
                aDSResult = aMS.GetDataSet(aSql);
                if (!AlfaDataSet.IsNullOrEmpty(aDSResult))
                {
                    for (int i = 0; i < aDSResult.Count; i++)
                    {
                        // The name column is read twice. The read with false gives the property
                        // name, and the read with true gives ShowName.
                        AlfaQueryProperty property = new AlfaQueryProperty(aClass.Name, aDSResult.GetString(i, RoleTypeFieldType + ".Name", false));
                        property.ShowName = aDSResult.GetString(i, RoleTypeFieldType + ".Name", true);
                        property.ClassAlias = aClassAlias;
                        property.Type = RoleTypeFieldType;
                        property.Reference = aDSResult[i].Reference;
                        // A repeated show name keeps its first refstring in the dictionary, but
                        // the entry is still added to the result.
                        if (!RoleTypeRefstr.ContainsKey(property.ShowName))
                            RoleTypeRefstr.Add(property.ShowName, property.Reference.ToRefString());
                        ret.Add(property);
                    }
                }
            }

            aMS.FindClassByName("IndicatorType");
            // Indicators are queried only when at least one evaluation type was found.
            if (aClass != null && _aEvalutionTypes.Count > 0)
            {
                aSql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name,IndicatorType.REFSTR,EvaluationType.REFSTR", "EvaluationType.Name,IndicatorType.Name");
                aSql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
                // Matches indicator types whose evaluation type is in the comma-joined list of
                // collected evaluation refs.
                aSql.Where = "IndicatorType.EvaluationType CONTAINSOR '" + _aEvalutionTypes.ToCommaString() + "'";
                aDSResult = aMS.GetDataSet(aSql);

                if (!AlfaDataSet.IsNullOrEmpty(aDSResult))
                {   
                    for (int i = 0; i < aDSResult.Count; i++)
                    {
                        EvalutionIndicatorClass evalutionIndicatorClass = new EvalutionIndicatorClass();
                        evalutionIndicatorClass.EvalutionRefStr = aDSResult.GetString(i, "EvaluationType.REFSTR", true);
                        evalutionIndicatorClass.IndicatorRefStr = aDSResult.GetString(i, "IndicatorType.REFSTR", true);
                        // The indicator entry's name joins evaluation and indicator names with a
                        // slash, for example "Completeness/Missing". The ShowName is built the
                        // same way from the second read of each name.
                        string name = aDSResult.GetString(i, "EvaluationType.Name", false) + "/" + aDSResult.GetString(i, "IndicatorType.Name", false);
                        AlfaQueryProperty property = new AlfaQueryProperty(aClass.Name, name);
                        property.ShowName = aDSResult.GetString(i, "EvaluationType.Name", true) + "/" + aDSResult.GetString(i, "IndicatorType.Name", true);
                        property.ClassAlias = aClassAlias;
                        property.Type = IndicatorFieldType;
                        property.Reference = aDSResult[i].Reference;
                        if (!EvaluationIndicatorRefstr.ContainsKey(property.ShowName))
                            EvaluationIndicatorRefstr.Add(property.ShowName, evalutionIndicatorClass);
                        ret.Add(property);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Startup, ex.Message, ex);
        }
        return ret;
    }

    /// <summary>
    /// Copies the settings properties and the editable view flags into a fresh DataQualityXMLDef.
    /// It adds one DataQualityFieldDef per grid row and serializes the result as UTF-8 into
    /// ARDefXML. When the dataset is null or empty, nothing is copied and an empty definition is
    /// serialized. Otherwise editableClassViewReportDef is dereferenced and must not be null.
    /// </summary>
    public void SaveLayout(AlfaDataSet aPropDataSet, PrideRen.EditableClassViewReportDef editableClassViewReportDef)
    {
        aRXMLDef = new DataQualityXMLDef();
        if (!AlfaDataSet.IsNullOrEmpty(aPropDataSet))
        {
            aRXMLDef = new DataQualityXMLDef();
            aRXMLDef.ClassName = ClassName;
            aRXMLDef.Query = Query;
            aRXMLDef.NumberOfViewsVariance = NumberofVarianceView;
            aRXMLDef.NumberOfViewsFactor = NumberofFactorView;
            aRXMLDef.NumberOfBuckets = NumberOfBuckets;
            aRXMLDef.defaultBool = defaultBool;
            aRXMLDef.defaultIndicator = defaultIndicator;
            aRXMLDef.defaultInteger= defaultInteger;
            aRXMLDef.defaultString= defaultString;
            aRXMLDef.displayShowProperty = displayShowProperty;
            aRXMLDef.rowEliminationPercentage= rowEliminationPercentage;
            aRXMLDef.MaxColumnHeaderLength= MaxColumnHeaderLength;
            aRXMLDef.chartHeight= chartHeight;
            aRXMLDef.chartWidth= chartWidth;
            aRXMLDef.DetailViewCaption = DetailViewCaption;
            aRXMLDef.DetailViewDesc = DetailViewDesc;
            aRXMLDef.ObjectViewCaption= ObjectViewCaption;
            aRXMLDef.ObjectViewDesc= ObjectViewDesc;
            aRXMLDef.topRecords = topRecords;
            aRXMLDef.Threshold = Threshold;
            aRXMLDef.ClusterSize = ClusterSize;
            aRXMLDef.MaxStringComplex = MaxStringComplex;
            aRXMLDef.ParentGroupRef = ParentGroupRef;
            aRXMLDef.ReportRef = ReportRef;
            aRXMLDef.Stereotype = Stereotype;
            aRXMLDef.NumberOfFrozenColumns = NumberOfFrozenColumns;
            aRXMLDef.Prefix = Prefix;
            aRXMLDef.ForeColor = ForeColor;
            aRXMLDef.BackColor = BackColor;
            // These flags are stored as lowercase strings, such as "true". The two assignments
            // without ToLower keep ToString's casing, for example "True".
            aRXMLDef.ShouldValidateEditPermissions = editableClassViewReportDef.ShouldValidateEditPermissions.ToString().ToLower();
            aRXMLDef.AreNewPropertiesEditable = editableClassViewReportDef.AreNewPropertiesEditable.ToString().ToLower();
            aRXMLDef.AreNewRoleTypesEditable = editableClassViewReportDef.AreNewRoleTypesEditable.ToString().ToLower();
            aRXMLDef.AreNewIndicatorsEditable = editableClassViewReportDef.AreNewIndicatorsEditable.ToString().ToLower();
            aRXMLDef.EnableSetAllProperties = editableClassViewReportDef.EnableSetAllProperties.ToString().ToLower();
            aRXMLDef.EnableSetAllRoleTypes = editableClassViewReportDef.EnableSetAllRoleTypes.ToString().ToLower();
            aRXMLDef.EnableSetAllIndicators = editableClassViewReportDef.EnableSetAllIndicators.ToString().ToLower();
            aRXMLDef.EnforceClassEditingRules = editableClassViewReportDef.EnforceClassEditingRules.ToString();
            aRXMLDef.MaximumNumberRecordsInEditor = editableClassViewReportDef.MaximumNumberRecordsInEditor.ToString().ToLower();
            aRXMLDef.RestrictPropertiesEditabilityByEditorDefinition = editableClassViewReportDef.RestrictPropertiesEditabilityByEditorDefinition.ToString();

            // Columns are resolved by name. ProblemStatementInd indexes ViewOnly, userComments
            // indexes ShowInEditor, AreaInd indexes Caption, SubAreaInd indexes the resolution
            // hint, FailureModeInd indexes the resolution view and DisplayFilterInd indexes
            // OriginalCaption.
            var NameInd = aPropDataSet.Columns.IndexOf(PropNameCol);
            var TypeInd = aPropDataSet.Columns.IndexOf(PropTypeCol);
            var AnalysisInd = aPropDataSet.Columns.IndexOf(PropFactorAnalysis);
            var ProblemStatementInd = aPropDataSet.Columns.IndexOf(PropViewOnlyCol);
            var userComments = aPropDataSet.Columns.IndexOf(PropShowInEditorCol);
            var SoftExcludeAnalysisInd = aPropDataSet.Columns.IndexOf(PropSoftExclude);
            var AreaInd = aPropDataSet.Columns.IndexOf(PropNameColCap);
            var SubAreaInd = aPropDataSet.Columns.IndexOf(PropResolutionHint);
            var FailureModeInd = aPropDataSet.Columns.IndexOf(PropResolutionView);
            var DisplayFilterInd = aPropDataSet.Columns.IndexOf(PropNameOrigColCap);
            List<DataQualityFieldDef> qualityFieldDefs = new List<DataQualityFieldDef>();
            DataQualityFields dataQualityFields = new DataQualityFields();
            foreach (var values in aPropDataSet.Rows)
            {
                string fieldType;
                // The field type is found by substring, in the plain or translated form, with
                // Indicator tested before RoleType. A type such as "Real" matches neither and
                // becomes "Property".
                if (values.GetString(TypeInd).Contains(IndicatorFieldType) || values.GetString(TypeInd).Contains(Tr.Translate(IndicatorFieldType)))
                {
                    fieldType = IndicatorFieldType;
                }
                else if (values.GetString(TypeInd).Contains(RoleTypeFieldType) || values.GetString(TypeInd).Contains(Tr.Translate(RoleTypeFieldType)))
                {
                    fieldType = RoleTypeFieldType;
                }
                else
                {
                    fieldType = "Property";
                }
                string name;
                string refString;
                // Rows with a Tag take name and reference from it. Rows without one use the first
                // column's value as the name and "0-0-0" as the reference.
                if (values.Tag != null)
                {
                    name= ((AlfaQueryProperty)values.Tag).Name;
                    refString = ((AlfaQueryProperty)values.Tag).Reference.ToRefString();
                }
                else
                {
                    name= values[0].ToString();
                    refString = "0-0-0";
                }
                
                // EditableCaption comes from the editable Caption column, and Caption from
                // OriginalCaption. IsIncludedInDataSet is the inverse of the exclude flag, so a
                // row with Exclude set is written as "false".
                DataQualityFieldDef fieldDef = new DataQualityFieldDef
                {
                    EditableCaption = values.GetString(AreaInd),
                    ResolutionHint=values.GetString(SubAreaInd),
                    ResolutionView=values.GetString(FailureModeInd),
                    Caption = values.GetString(DisplayFilterInd),
                    DisplayFieldType = values.GetString(TypeInd),
                    IsExcludedInFactorAnalysis = values.GetBool(AnalysisInd),
                    IsSoftExcludedInFactorAnalysis= values.GetBool(SoftExcludeAnalysisInd),
                    Reference = refString,
                    Name = name,
                    FieldType = fieldType,
                    IsIncludedInDataSet = values.GetBool(AnalysisInd).ToString().ToLower() == "true" ? "false" : "true",
                    IsViewOnly = values.GetString(ProblemStatementInd).ToLower(),
                    IsShownInEditor = values.GetString(userComments).ToLower(),
                };
                // For each editable field with the same name and a custom enum provider, the
                // provider is copied onto this field definition. When several fields match, the
                // last one wins.
                foreach (PrideRen.EditableClassViewReportDef.EditableClassViewFieldDef classViewFieldDef in editableClassViewReportDef.OrderedFields)
                {
                    var customEnumProvider = classViewFieldDef.CustomEnumProvider;
                    if (customEnumProvider != null && classViewFieldDef.Name == name)
                    {
                        fieldDef.EditableClassViewEnumProvider = new EditableClassViewEnumProvider();
                        fieldDef.EditableClassViewEnumProvider.ProviderName = classViewFieldDef.CustomEnumProvider.ProviderName;
                        fieldDef.EditableClassViewEnumProvider.ProviderType = classViewFieldDef.CustomEnumProvider.ProviderType.GetEnumName();
                        // A ParametersMapping element is created only when the provider has at
                        // least one mapping.
                        if (customEnumProvider.ParametersMapping != null && customEnumProvider.ParametersMapping.Count>0){
                            fieldDef.EditableClassViewEnumProvider.ParametersMapping = new ParametersMapping();
                            List<EditableClassViewEnumProviderParameterMap> editableClassViewEnumProviderParameterMaps = new List<EditableClassViewEnumProviderParameterMap>();
                            foreach (PrideRen.EditableClassViewReportDef.EditableClassViewEnumProviderParameterMap parameterMap in customEnumProvider.ParametersMapping)
                            {
                                EditableClassViewEnumProviderParameterMap editableClassViewEnumProviderParameterMap = new EditableClassViewEnumProviderParameterMap();
                                editableClassViewEnumProviderParameterMap.InputControlName = parameterMap.InputControlName;
                                editableClassViewEnumProviderParameterMap.ProviderParameterName = parameterMap.ProviderParameterName;
                                editableClassViewEnumProviderParameterMaps.Add(editableClassViewEnumProviderParameterMap);
                            }
                            fieldDef.EditableClassViewEnumProvider.ParametersMapping.EditableClassViewEnumProviderParameterMap= editableClassViewEnumProviderParameterMaps;
                        }
                        // The master field definition is copied only when its name is non-empty.
                        // Its FieldType enum is stored by name.
                        if (!string.IsNullOrEmpty(customEnumProvider.MasterFieldIdDef.Name)) { fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef = new MasterFieldIdDef(); fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.FieldType = customEnumProvider.MasterFieldIdDef.FieldType.GetEnumName(); fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.Name = customEnumProvider.MasterFieldIdDef.Name; }
                    }
                }
                qualityFieldDefs.Add(fieldDef);
            }
            dataQualityFields.DataQualityFieldDef = qualityFieldDefs;
            aRXMLDef.DataQualityFields = dataQualityFields;
        }
        // Serialization also runs when the dataset was empty, so ARDefXML always reflects this
        // call.
        ARDefXML = XmlSerializableUtils.SerializeToXml(aRXMLDef, Encoding.UTF8);
        FileHelper.WriteLogs("SaveLayout - Completed " + ARDefXML, LogWriter, AlfaLogEntryType.INFO, null);
    }

    /// <summary>
    /// Builds a PrideRen editable view definition with fixed defaults, such as new properties not
    /// editable and at most 10 records in the editor. It adds one field per grid row, each
    /// included, shown and not view-only. Every row's Tag must be an AlfaQueryProperty, which both
    /// CreatePropsDataSet and LoadFromConfig provide.
    /// </summary>
    public PrideRen.EditableClassViewReportDef CreateInitialEditableClassViewObj(AlfaDataSet aPropDataSet)
    {
        PrideRen.EditableClassViewReportDef editableClassViewReportDef = new PrideRen.EditableClassViewReportDef();
        // The unqualified type is the serializable form with string-valued flags. It is filled
        // here and then turned into the PrideRen object.
        EditableClassViewReportDef editableClassViewReportDefXML = new EditableClassViewReportDef();
        editableClassViewReportDefXML.ShouldValidateEditPermissions = "true";
        editableClassViewReportDefXML.AreNewPropertiesEditable = "false";
        editableClassViewReportDefXML.AreNewRoleTypesEditable = "true";
        editableClassViewReportDefXML.AreNewIndicatorsEditable = "true";
        editableClassViewReportDefXML.EnableSetAllProperties = "true";
        editableClassViewReportDefXML.EnableSetAllRoleTypes = "true";
        editableClassViewReportDefXML.EnableSetAllIndicators = "true";
        editableClassViewReportDefXML.EnforceClassEditingRules = "false";
        editableClassViewReportDefXML.MaximumNumberRecordsInEditor = "10";
        editableClassViewReportDefXML.RestrictPropertiesEditabilityByEditorDefinition = "false";
        editableClassViewReportDefXML.NumberOfFrozenColumns = "";
        editableClassViewReportDefXML.ClassName = ClassName;
        editableClassViewReportDefXML.Query = Query;
        OrderedFieldsDef orderedFieldsDef = new OrderedFieldsDef();
        editableClassViewReportDefXML.OrderedFields = orderedFieldsDef;
        List<EditableClassViewFieldDef> editableClassViewFields = new List<EditableClassViewFieldDef>();
        orderedFieldsDef.EditableClassViewFieldDef = editableClassViewFields;
        var TypeInd = aPropDataSet.Columns.IndexOf(PropTypeCol);
        foreach (var values in aPropDataSet.Rows)
        {
            EditableClassViewFieldDef fieldDef = new EditableClassViewFieldDef();
            fieldDef.IsIncludedInDataSet = "true";
            fieldDef.IsShownInEditor = "true";
            fieldDef.IsViewOnly = "false";
            string fieldType;
            if (values.GetString(TypeInd).Contains(IndicatorFieldType) || values.GetString(TypeInd).Contains(Tr.Translate(IndicatorFieldType)))
            {
                fieldType = IndicatorFieldType;
            }
            else if (values.GetString(TypeInd).Contains(RoleTypeFieldType) || values.GetString(TypeInd).Contains(Tr.Translate(RoleTypeFieldType)))
            {
                fieldType = RoleTypeFieldType;
            }
            else
            {
                // Here plain properties are named "ClassProperty", whereas SaveLayout writes
                // "Property".
                fieldType = "ClassProperty";
            }
            string name = ((AlfaQueryProperty)values.Tag).Name;
            fieldDef.Name = name;
            fieldDef.FieldType = fieldType;
            editableClassViewFields.Add(fieldDef);
        }
        // The PrideRen object is filled by serializing the XML form and reading it back under the
        // "EditableClassViewReportDef" root tag.
        string aDefaultString = QuanoLix.XmlSerializableUtils.SerializeToXml(editableClassViewReportDefXML, Encoding.UTF8);
        XmlSerializableUtils.ReadXml(editableClassViewReportDef, "EditableClassViewReportDef", aDefaultString);
        return editableClassViewReportDef;
    }

    
    /// <summary>
    /// Rebuilds a PrideRen editable view definition from a saved definition. The flags and the
    /// field list are copied, and enum providers are attached where they were saved. The result
    /// goes through the same serialize-and-read round trip as the initial definition.
    /// </summary>
    public PrideRen.EditableClassViewReportDef EditableClassViewReportDefFromXML(DataQualityXMLDef xmlDefconfig)
    {
        PrideRen.EditableClassViewReportDef editableClassViewReportDef = new PrideRen.EditableClassViewReportDef();
        EditableClassViewReportDef editableClassViewReportDefXML = new EditableClassViewReportDef();
        editableClassViewReportDefXML.ShouldValidateEditPermissions = xmlDefconfig.ShouldValidateEditPermissions;
        editableClassViewReportDefXML.AreNewPropertiesEditable = xmlDefconfig.AreNewPropertiesEditable;
        editableClassViewReportDefXML.AreNewRoleTypesEditable = xmlDefconfig.AreNewRoleTypesEditable;
        editableClassViewReportDefXML.AreNewIndicatorsEditable = xmlDefconfig.AreNewIndicatorsEditable;
        editableClassViewReportDefXML.EnableSetAllProperties = xmlDefconfig.EnableSetAllProperties;
        editableClassViewReportDefXML.EnableSetAllRoleTypes = xmlDefconfig.EnableSetAllRoleTypes;
        editableClassViewReportDefXML.EnableSetAllIndicators = xmlDefconfig.EnableSetAllIndicators;
        editableClassViewReportDefXML.EnforceClassEditingRules = xmlDefconfig.EnforceClassEditingRules;
        editableClassViewReportDefXML.MaximumNumberRecordsInEditor = xmlDefconfig.MaximumNumberRecordsInEditor;
        editableClassViewReportDefXML.RestrictPropertiesEditabilityByEditorDefinition = xmlDefconfig.RestrictPropertiesEditabilityByEditorDefinition;
        editableClassViewReportDefXML.NumberOfFrozenColumns = xmlDefconfig.NumberOfFrozenColumns;
        editableClassViewReportDefXML.ClassName = xmlDefconfig.ClassName;
        editableClassViewReportDefXML.Query = xmlDefconfig.Query;
        OrderedFieldsDef orderedFieldsDefXML = new OrderedFieldsDef();
        editableClassViewReportDefXML.OrderedFields = orderedFieldsDefXML;
        List<EditableClassViewFieldDef> orderedFieldsListXML = new List<EditableClassViewFieldDef>();
        orderedFieldsDefXML.EditableClassViewFieldDef = orderedFieldsListXML;
        // A definition with no field list yields an editable view with an empty ordered field
        // list.
        if (xmlDefconfig.DataQualityFields != null && xmlDefconfig.DataQualityFields.DataQualityFieldDef != null && xmlDefconfig.DataQualityFields.DataQualityFieldDef.Count > 0)
        {
            foreach (var dataQualityFieldDef in xmlDefconfig.DataQualityFields.DataQualityFieldDef)
            {
                EditableClassViewFieldDef fieldDef = new EditableClassViewFieldDef();
                fieldDef.IsIncludedInDataSet = dataQualityFieldDef.IsIncludedInDataSet;
                fieldDef.IsShownInEditor = dataQualityFieldDef.IsShownInEditor;
                fieldDef.IsViewOnly = dataQualityFieldDef.IsViewOnly;
                // Saved "Property" fields become "ClassProperty". "RoleType" and "Indicator" pass
                // through unchanged.
                if (dataQualityFieldDef.FieldType == "Property")
                {
                    fieldDef.FieldType = "ClassProperty";
                }
                else
                {
                    fieldDef.FieldType = dataQualityFieldDef.FieldType;
                }
                fieldDef.Name = dataQualityFieldDef.Name;
                // The field is added before its provider is filled in. Both steps act on the same
                // object, so the list entry receives the provider.
                orderedFieldsListXML.Add(fieldDef);
                if (dataQualityFieldDef.EditableClassViewEnumProvider != null)
                {
                    fieldDef.EditableClassViewEnumProvider = new EditableClassViewEnumProvider();
                    fieldDef.EditableClassViewEnumProvider.ProviderName = dataQualityFieldDef.EditableClassViewEnumProvider.ProviderName;
                    fieldDef.EditableClassViewEnumProvider.ProviderType = dataQualityFieldDef.EditableClassViewEnumProvider.ProviderType;
                    // The null-conditional chain means a missing mapping at any level leaves
                    // ParametersMapping unset.
                    if (dataQualityFieldDef?.EditableClassViewEnumProvider?.ParametersMapping?.EditableClassViewEnumProviderParameterMap != null && dataQualityFieldDef.EditableClassViewEnumProvider.ParametersMapping.EditableClassViewEnumProviderParameterMap.Count > 0)
                    {
                        fieldDef.EditableClassViewEnumProvider.ParametersMapping = new ParametersMapping();
                        List<EditableClassViewEnumProviderParameterMap> editableClassViewEnumProviderParameterMaps = new List<EditableClassViewEnumProviderParameterMap>();
                        foreach (var parameterMap in dataQualityFieldDef.EditableClassViewEnumProvider.ParametersMapping.EditableClassViewEnumProviderParameterMap)
                        {
                            EditableClassViewEnumProviderParameterMap editableClassViewEnumProviderParameterMap = new EditableClassViewEnumProviderParameterMap();
                            editableClassViewEnumProviderParameterMap.InputControlName = parameterMap.InputControlName;
                            editableClassViewEnumProviderParameterMap.ProviderParameterName = parameterMap.ProviderParameterName;
                            editableClassViewEnumProviderParameterMaps.Add(editableClassViewEnumProviderParameterMap);
                        }
                        fieldDef.EditableClassViewEnumProvider.ParametersMapping.EditableClassViewEnumProviderParameterMap = editableClassViewEnumProviderParameterMaps;
                    }
                    // Unlike SaveLayout, which checks for a non-empty name, this copies the master
                    // field definition whenever it is non-null.
                    if (dataQualityFieldDef.EditableClassViewEnumProvider.MasterFieldIdDef != null) { fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef = new MasterFieldIdDef(); fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.FieldType = dataQualityFieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.FieldType; fieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.Name = dataQualityFieldDef.EditableClassViewEnumProvider.MasterFieldIdDef.Name; }
                }
            }
        }
        string aDefaultString = QuanoLix.XmlSerializableUtils.SerializeToXml(editableClassViewReportDefXML, Encoding.UTF8);
        XmlSerializableUtils.ReadXml(editableClassViewReportDef, "EditableClassViewReportDef", aDefaultString);
        return editableClassViewReportDef;
    }

    /// <summary>
    /// Rebuilds the grid dataset from a saved definition, using the same ten columns and the same
    /// column descriptions as CreatePropsDataSet. Each row's Tag is rebuilt from the saved name,
    /// type and reference, so SaveLayout can save the grid again.
    /// </summary>
    public AlfaDataSet LoadFromConfig(DataQualityXMLDef aPropDataSet, AnalysisType analysisType)
    {
        AlfaDataSet aDs = new AlfaDataSet(String.Empty, String.Empty);
        aDs.AddColumn(PropNameCol, AlfaValueType.String, false);
        aDs.AddColumn(PropTypeCol, AlfaValueType.String, false);
        aDs.AddColumn(PropFactorAnalysis, AlfaValueType.Boolean, false);
        aDs.AddColumn(PropViewOnlyCol, AlfaValueType.Boolean, false);
        aDs.AddColumn(PropShowInEditorCol, AlfaValueType.Boolean, false);
        aDs.AddColumn(PropSoftExclude, AlfaValueType.Boolean, false);
        aDs.AddColumn(PropNameColCap, AlfaValueType.String, false);
        aDs.AddColumn(PropResolutionHint, AlfaValueType.String, false);
        aDs.AddColumn(PropResolutionView, AlfaValueType.String, false);
        aDs.AddColumn(PropNameOrigColCap, AlfaValueType.String, false);

        bool Analysis = false;
        // A null definition, field container or list at any level adds no rows, but the column
        // descriptions are still created below.
        aPropDataSet?.DataQualityFields?.DataQualityFieldDef?.ForEach((row) =>
        {
            // Under FactorAnalysis a field flagged as excluded is skipped. For example, of fields
            // A (excluded) and B, only B appears. Under None every field gets a row.
            if (analysisType == AnalysisType.FactorAnalysis)
            {
                Analysis = row.IsExcludedInFactorAnalysis;
            }
            else
                Analysis = false;
            if (!Analysis)
            {
                aDs.AddEmptyRow();
                int i = aDs.Count - 1;

                aDs.PutValue(i, PropNameCol, row.Name);
                aDs.PutValue(i, PropTypeCol, row.DisplayFieldType);
                aDs.PutValue(i, PropFactorAnalysis, row.IsExcludedInFactorAnalysis);
                aDs.PutValue(i, PropViewOnlyCol, row.IsViewOnly);
                aDs.PutValue(i, PropShowInEditorCol, row.IsShownInEditor);
                aDs.PutValue(i, PropSoftExclude, row.IsSoftExcludedInFactorAnalysis);
                aDs.PutValue(i, PropNameColCap, row.EditableCaption);
                aDs.PutValue(i, PropResolutionHint, row.ResolutionHint);
                aDs.PutValue(i, PropResolutionView, row.ResolutionView);
                aDs.PutValue(i, PropNameOrigColCap, row.Caption);
                // The Tag's Type is the saved FieldType ("Property", "RoleType" or "Indicator"),
                // and its Reference is rebuilt from the saved refstring.
                AlfaQueryProperty queryProperty = new AlfaQueryProperty { ClassName = aPropDataSet.ClassName, ClassAlias = String.Empty, Type = (row.FieldType), Name = row.Name, Reference = new AlfaReference(row.Reference) };
                aDs[i].Tag = queryProperty;
            }
        });

        // Configure dataset description
        AlfaDataSetInfo info = aDs.Info = new AlfaDataSetInfo();
        // These descriptions match CreatePropsDataSet's, so grids built from the model or from a
        // saved definition look alike. Changes must be made in both places.
        info.CreateColInfo(ExtensionsTr.Translate("Feature", true), aDs.Columns.IndexOf(PropNameCol), 20, true);
        info.CreateColInfo(ExtensionsTr.Translate(PropTypeCol, true), aDs.Columns.IndexOf(PropTypeCol), 10, true);
        info.CreateColInfo(ExtensionsTr.Translate("Exclude", true), aDs.Columns.IndexOf(PropFactorAnalysis), 7, false);
        info.CreateColInfo(ExtensionsTr.Translate("View Only", true), aDs.Columns.IndexOf(PropViewOnlyCol), 9, false);
        info.CreateColInfo(ExtensionsTr.Translate("Show in Editor", true), aDs.Columns.IndexOf(PropShowInEditorCol), 9, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropNameColCap, true), aDs.Columns.IndexOf(PropNameColCap), 20, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropResolutionHint, true), aDs.Columns.IndexOf(PropResolutionHint), 20, false);
        info.CreateColInfo(ExtensionsTr.Translate(PropResolutionView, true), aDs.Columns.IndexOf(PropResolutionView), 20, false);

        aDs.SetDefaultSortColumns();

        FileHelper.WriteLogs("LoadFromConfig - Completed " + analysisType.ToString(), LogWriter, AlfaLogEntryType.INFO, null);
        return aDs;
    }
}
