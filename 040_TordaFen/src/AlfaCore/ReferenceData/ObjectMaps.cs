/*
 * Keeps two-way lookup maps between model object references and reference-data IDs, with one pair
 * of maps per reference-data class. Rescan empties every map and rebuilds them by querying the
 * model source one class at a time. Each ID is composed from one or more named entries, such as
 * Name or TechnicalName. Add writes each record into both directions at once, so a record added
 * once can be found from either side. Some classes build their IDs from the IDs already mapped for
 * a parent class, so the order of the blocks in Rescan matters, and lookups that find nothing
 * return the matching Empty value.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore.ContentAreaRepository;

namespace AlfaCore.ReferenceData;

/// <summary>
/// Owns the model source and both dictionaries; the constructor leaves the maps empty, so lookups
/// return Empty until Rescan or Add has filled them.
/// </summary>
public class ObjectMaps
{
    /// <summary>
    /// Member names double as dictionary key prefixes and as model class names: Rescan passes
    /// several of them through ToString as query class names, and both GetIDByRef(AlfaReference)
    /// and GetRefByID(string, ...) parse names back into members.
    /// </summary>
    public enum Classes
    {
        Unknown,
        EvaluationType,
        IndicatorType,
        RoleType,
        ClassConfiguration,
        ITPortfolio,
        PrioritizationScheme,
        DiagramView,
        DiagramViewItem,
        ColorRule,
        ColorRuleGroup,
        ALFA_USERPROFILE,
        IncomeType,
        CostType,
        ConsistencyMonitor,
        SystemDateMonitor,
        NotificationMonitor,
        BusinessQuestion,
        BusinessQuestionGroup,
        DataQualityRuleGroup,
        DataQualityRule,
        DataActionGroup,
        DataAction,
        DataActionRule,
        DataWorkbenchUsage,
        DefaultContentArea,
        ALFA_HELPCONTEXTCONTENT,
        ViewConfigUsage,
        ALFA_UI_THEME,
        ALFA_UI_STYLEGROUP,
        ALFA_UI_STYLE,
        ALFA_UI_STYLEATTRIBUTE,
        ALFA_UI_STYLEATTRIBUTEVALUE,
        /// <summary>
        /// The explicit values 33 and 34 continue the implicit sequence
        /// (ALFA_UI_STYLEATTRIBUTEVALUE is 32), so inserting a member above this line would give
        /// two members the same value.
        /// </summary>
        DataActionRuleDetail = 33,
        IndicatorTypeComputationRule = 34,
    };

    /// <summary>
    /// Suffixes appended to the enum name to form dictionary keys, for example
    /// Classes.IndicatorType gives "IndicatorType_IDBYREF" and "IndicatorType_REFBYID".
    /// </summary>
    const string IDBYREF = "_IDBYREF";
    const string REFBYID = "_REFBYID";
    /// <summary>
    /// Source for both the class-name lookup in GetIDByRef and every dataset read in Rescan.
    /// </summary>
    private AlfaModelSource ms;
    /// <summary>
    /// One RefByID map per class, created lazily by Add and keyed by class name plus REFBYID.
    /// </summary>
    private readonly Dictionary<string, RefByID> _refByIDDics = new Dictionary<string, RefByID>();
    /// <summary>
    /// Mirror of _refByIDDics in the reference-to-ID direction, keyed by class name plus IDBYREF.
    /// </summary>
    private readonly Dictionary<string, IDByRef> _idByRefDics = new Dictionary<string, IDByRef>();

    public ObjectMaps(AlfaModelSource aMS)
    {
        ms = aMS;
    }

    /// <summary>
    /// Builds the composite ID from the entries in the order given; callers that look up parts of
    /// the ID later read them by entry name, as Rescan does with "Name".
    /// </summary>
    public void Add(Classes aClass, AlfaReference aRef, params IDEntry[] idEntries)
    {
        ReferenceDataID id = new ReferenceDataID(idEntries);
        Add(aClass, aRef, id);
    }
    public void Add(Classes aClass, AlfaReference aRef, ReferenceDataID anID)
    {
        RefByID refToID;
        // A class's map is created the first time a record of that class is added, so lookups for
        // a class that has never had a record fall through to Empty.
        if (!_refByIDDics.TryGetValue(aClass + REFBYID, out refToID))
        {
            refToID = new RefByID();
            _refByIDDics[aClass + REFBYID] = refToID;
        }

        // Both directions are written in the same call; writing only one would let GetIDByRef and
        // GetRefByID disagree about whether a record exists.
        refToID[anID] = aRef;

        IDByRef _RdToID;
        if (!_idByRefDics.TryGetValue(aClass + IDBYREF, out _RdToID))
        {
            _RdToID = new IDByRef();
            _idByRefDics[aClass + IDBYREF] = _RdToID;
        }

        _RdToID[aRef] = anID;
    }


    public ReferenceDataID GetIDByRef(AlfaReference aRef)
    {
        Classes theClass = Classes.Unknown;
        try
        {
            // The class name comes from the model source and is parsed case-sensitively, unlike
            // the string overload of GetRefByID, so it must match an enum member name exactly.
            theClass = (Classes)Enum.Parse(typeof(Classes), ms.GetClassName(aRef));
        }
        catch (Exception e)
        {
            // Any failure here, whether in GetClassName or in parsing an unknown name, is logged
            // only at debug level and reported as an empty ID rather than thrown.
            LogHelper.WriteDebug(LogSubjects.ArtifactHandling, e.Message, e);
            return ReferenceDataID.Empty;
        }

        return GetIDByRef(theClass, aRef);
    }

    public ReferenceDataID GetIDByRef(Classes aClass, AlfaReference aRef)
    {
        IDByRef classDic;
        ReferenceDataID id;
        // The two nested tests cover both miss cases: a class with no map yet, and a reference
        // absent from an existing map.
        if (_idByRefDics.TryGetValue(aClass + IDBYREF, out classDic))
            if (classDic.TryGetValue(aRef, out id))
                return id;

        return ReferenceDataID.Empty;
    }

    /// <summary>
    /// The class name is parsed ignoring case; an unknown name is logged and gives
    /// TorlafenReference.Empty.
    /// </summary>
    public AlfaReference GetRefByID(string aClassName, ReferenceDataID anID)
    {
        Classes theClass = Classes.Unknown;
        try
        {
            // The third argument makes the parse ignore case, so "evaluationtype" resolves to
            // Classes.EvaluationType.
            theClass = (Classes)Enum.Parse(typeof(Classes), aClassName, true);
        }
        catch (Exception e)
        {
            LogHelper.WriteDebug(LogSubjects.ArtifactHandling, e.Message, e);
            return AlfaReference.Empty;
        }

        return GetRefByID(theClass, anID);
    }

    /// <summary>
    /// Returns TorlafenReference.Empty when no record of this class carries the given ID.
    /// </summary>
    public AlfaReference GetRefByID(Classes aClass, ReferenceDataID anID)
    {
        RefByID refToID;
        AlfaReference r;
        // The same two-level miss handling as GetIDByRef(Classes, ...), here in the
        // ID-to-reference direction.
        if (_refByIDDics.TryGetValue(aClass + REFBYID, out refToID))
            if (refToID.TryGetValue(anID, out r))
                return r;

        return AlfaReference.Empty;
    }

    public void Rescan(ViewConfigurationTable ct)
    {
        // Both maps are cleared before any query runs, so records deleted from the model since the
        // last scan do not survive.
        _idByRefDics.Clear();
        _refByIDDics.Clear();

        // The blocks from here through the style attributes have no exception handling, so a
        // failing query stops the rescan and leaves the maps only partly rebuilt.
        AlfaSql aSql = new AlfaSql("EvaluationType", "Name", "Name");
        AlfaDataSet ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.EvaluationType, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql("IndicatorType", "Name,EvaluationType", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            AlfaReference e = ds.GetReference(i, "EvaluationType");
            string iname = ds.GetString(i, "Name");

            // Uses the EvaluationType map filled by the block above, so an indicator's ID carries
            // its evaluation type's name. For example, evaluation type "Risk" and indicator
            // "Score" give the entries EvaluationType=Risk and IndicatorType=Score.
            string ename = GetIDByRef(Classes.EvaluationType, e)["Name"];

            Add(Classes.IndicatorType, ds[i].Reference,
                new IDEntry("EvaluationType", ename),
                new IDEntry("IndicatorType", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql("RoleType", "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.RoleType, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql("ClassConfiguration", "ClassName,Stereotype", "ClassName,Stereotype");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iclassname = ds.GetString(i, "ClassName");
            string istereotype = ds.GetString(i, "Stereotype");

            // The ID combines both columns, so two configurations with the same class name but
            // different stereotypes get distinct IDs.
            Add(Classes.ClassConfiguration, ds[i].Reference,
                new IDEntry("ClassName", iclassname),
                new IDEntry("Stereotype", istereotype)
            );
        }

        //*****************************************
        aSql = new AlfaSql("ITPortfolio", "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.ITPortfolio, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql("PrioritizationScheme", "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.PrioritizationScheme, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ALFA_USERPROFILE.ToString(), "NAME", "NAME");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            // The column is read as upper-case NAME but stored under the entry name "Name", so
            // callers use the same entry name as for the other classes.
            string iname = ds.GetString(i, "NAME");

            Add(Classes.ALFA_USERPROFILE, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }


        //*****************************************
        aSql = new AlfaSql("DiagramView", "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.DiagramView, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DiagramViewItem.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.DiagramViewItem, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ColorRuleGroup.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.ColorRuleGroup, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ColorRule.ToString(), "Name,Group", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            // Only the rule's own name forms the ID; the Group column is fetched but does not take
            // part in the key.
            Add(Classes.ColorRule, ds[i].Reference,
                new IDEntry("Name", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.CostType.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.CostType, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.IncomeType.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.IncomeType, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.BusinessQuestionGroup.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.BusinessQuestionGroup, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.BusinessQuestion.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.BusinessQuestion, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.NotificationMonitor.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.NotificationMonitor, ds[i].Reference,
                new IDEntry("Name", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.SystemDateMonitor.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.SystemDateMonitor, ds[i].Reference,
                new IDEntry("Name", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ConsistencyMonitor.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.ConsistencyMonitor, ds[i].Reference,
                new IDEntry("Name", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DataQualityRuleGroup.ToString(), "TechnicalName", "TechnicalName");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            // The data-quality and data-action classes from here on are keyed by a "TechnicalName"
            // entry, so callers reading "Name" from their IDs will not find it.
            string iname = ds.GetString(i, "TechnicalName");

            Add(Classes.DataQualityRuleGroup, ds[i].Reference,
                new IDEntry("TechnicalName", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DataQualityRule.ToString(), "TechnicalName", "TechnicalName");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "TechnicalName");

            Add(Classes.DataQualityRule, ds[i].Reference,
                new IDEntry("TechnicalName", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DataActionGroup.ToString(), "TechnicalName", "TechnicalName");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "TechnicalName");

            Add(Classes.DataActionGroup, ds[i].Reference,
                new IDEntry("TechnicalName", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DataAction.ToString(), "TechnicalName", "TechnicalName");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "TechnicalName");

            Add(Classes.DataAction, ds[i].Reference,
                new IDEntry("TechnicalName", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.DataActionRule.ToString(), "TechnicalName", "TechnicalName");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "TechnicalName");

            Add(Classes.DataActionRule, ds[i].Reference,
                new IDEntry("TechnicalName", iname
                )
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ALFA_UI_THEME.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.ALFA_UI_THEME, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ALFA_UI_STYLEGROUP.ToString(), "Name", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");

            Add(Classes.ALFA_UI_STYLEGROUP, ds[i].Reference,
                new IDEntry("Name", iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ALFA_UI_STYLE.ToString(), "Name,StyleGroup", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");
            AlfaReference g = ds.GetReference(i, "StyleGroup");

            // The style-group table must already be filled, so TORLAFEN_UI_STYLEGROUP is scanned
            // before this block; an unmapped group yields ReferenceDataID.Empty, whose "Name"
            // lookup is then used as the prefix.
            string ginr = GetIDByRef(Classes.ALFA_UI_STYLEGROUP, g)["Name"];

            // A style's ID is the composed "group_style" string, so looking a style up by ID needs
            // that full form, not the bare style name.
            Add(Classes.ALFA_UI_STYLE, ds[i].Reference,
                new IDEntry("Name", ginr + "_" + iname)
            );
        }

        //*****************************************
        aSql = new AlfaSql(Classes.ALFA_UI_STYLEATTRIBUTE.ToString(), "Name,Style", "Name");
        ds = ms.GetDataSet(aSql);
        for (int i = 0; i < ds.Count; ++i)
        {
            string iname = ds.GetString(i, "Name");
            AlfaReference st = ds.GetReference(i, "Style");

            // Depends on TORLAFEN_UI_STYLE being mapped above; the composed key nests, e.g. group
            // "Main", style "Header", attribute "Color" gives "Main_Header_Color".
            string stinr = GetIDByRef(Classes.ALFA_UI_STYLE, st)["Name"];

            Add(Classes.ALFA_UI_STYLEATTRIBUTE, ds[i].Reference,
                new IDEntry("Name", stinr + "_" + iname)
            );
        }

        //*****************************************
        try
        {
            // The query text comes from the view configuration table. The row reference is then
            // taken from the REFSTR column, because rows from a raw SQL result otherwise carry no
            // model reference for Add to store.
            string sql = ct.GetDataWorkbenchDefaultViewsQuery(null, false);
            ds = ms.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < ds.Count; ++i)
            {
                string iname = ds.GetString(i, "NAME");

                Add(Classes.DataWorkbenchUsage, ds[i].Reference,
                    new IDEntry("Name", iname)
                );
            }
        }
        catch (Exception e)
        {
            // Errors from this block are logged at error level and the scan moves on, so a broken
            // workbench query leaves DataWorkbenchUsage empty but the later classes still get
            // mapped.
            LogHelper.WriteError(LogSubjects.ArtifactHandling, e.Message, e);
        }

        //*****************************************
        try
        {
            ds = ct.GetViewConfigDefaultViewsQuery();
            // REFSTR is applied only when the dataset has that column; otherwise each row keeps
            // whatever reference the dataset already gives it.
            if (ds.GetColIndex("REFSTR") > -1)
                ds.SetRowReferenceFromColumn("REFSTR");

            for (int i = 0; i < ds.Count; ++i)
            {
                string iname = ds.GetString(i, "NAME");
                string confName = ds.GetString(i, "CONFIG_NAME");
                string viewType = ds.GetString(i, "VIEW_TYPE");
                string parentName = ds.GetString(i, "PARENT_NAME");

                // The key joins five parts with triple underscores and ends with a separator. For
                // example, name "Grid", config "Default", view type "Table" and parent "Apps" give
                // "ContentRepositoryItemDefaultSettings___Grid___Default___Table___Apps___".
                Add(Classes.ViewConfigUsage, ds[i].Reference,
                    new IDEntry("Name",
                        "ContentRepositoryItemDefaultSettings___" + iname + "___" + confName + "___" +
                        viewType + "___" + parentName + "___")
                );
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.ArtifactHandling, e.Message, e);
        }

        //*****************************************
        try
        {
            string sql = "SELECT U.REFSTR, D.NAME \r\n";
            sql += " FROM ALFA_GUIDEF D, ALFA_CONTENTAREA_USAGE U \r\n";
            // Selects content-area usages that have no owner and point at a definition of type
            // 'ObjectView'. The stored reference is the usage row's REFSTR, while the name comes
            // from the joined definition.
            sql += " WHERE D.REFSTR = U.OBJECT AND U.OWNER IS NULL AND D.A_TYPE = 'ObjectView' ";

            ds = ms.GetDataSetSql(sql);
            ds.SetRowReferenceFromColumn("REFSTR");
            for (int i = 0; i < ds.Count; ++i)
            {
                string iname = ds.GetString(i, "NAME");

                Add(Classes.DefaultContentArea, ds[i].Reference,
                    new IDEntry("Name", iname)
                );
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.ArtifactHandling, e.Message, e);
        }

        //*****************************************
        try
        {
            // Help contexts are keyed by a "CONTEXTID" entry rather than "Name", and a failure
            // here is logged without affecting the maps already built.
            aSql = new AlfaSql(Classes.ALFA_HELPCONTEXTCONTENT.ToString(), "CONTEXTID", "CONTEXTID");
            ds = ms.GetDataSet(aSql);
            for (int i = 0; i < ds.Count; ++i)
            {
                string iname = ds.GetString(i, "CONTEXTID");

                Add(Classes.ALFA_HELPCONTEXTCONTENT, ds[i].Reference,
                    new IDEntry("CONTEXTID", iname)
                );
            }
        }
        catch (Exception e)
        {
            LogHelper.WriteError(LogSubjects.ArtifactHandling, e.Message, e);
        }
    }
}
