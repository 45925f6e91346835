/*
 * Lets a user pick which columns a list shows and in what order, in one of three modes chosen in
 * OnEnterView from the "StructureOperation" global. In the plain mode, the nested Configurator
 * reads the presentation's XML definition and its stored user or view-scheme configuration, and
 * turns them into an editing dataset of one row per property. It later writes the row order and
 * the Selected flags back into that configuration. The two report modes build a similar dataset
 * from globals on the presentation, either the column lists of a custom selector or the editable
 * class view configuration of a structure button. GetDataSet binds the dataset to the list
 * control, and the control and configurator.Dataset share that instance. OnSubmit routes to
 * SubmitControls, which saves for the active mode, resets the saved client-side list state,
 * rebuilds the list and rescans the presentation. OnEnterView must run first, because it sets
 * mainPo, the mode flags and the configurator that the other paths use.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using MibeNor;
using ObveVo;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections;
using static QuanoLix.GenericListDef.ListOptionsDef;

namespace PrideRen.SubViews.PresObjButtonOpSubviews
{
    /// <summary>
    /// View handler for the column customization sub-view; OnEnterView prepares the list and
    /// OnSubmit saves, both tagged with AlfaMethod for the ViewHandler events named in their
    /// attributes.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DataSetCustomizeColumnsSubViewHandler : AlfaExecutable
    {
        #region Columns
        /// <summary>
        /// Column names shared by the editing datasets of all three modes and by the list
        /// definition in SetupListDef; PropertyName holds the display label, Selected the
        /// visibility flag.
        /// </summary>
        internal static class ColNames
        {
            internal const string PropertyName = "PropertyName";
            internal const string Hint = "Hint";
            internal const string Selected = "Selected";
            

        }

        #endregion Columns

        /// <summary>
        /// Loads a presentation's column configuration into an editing dataset and writes it back;
        /// call Init before CreateConfiguratorData or OnExitView, since both depend on baseDef,
        /// confDef and poName set there.
        /// </summary>
        public class Configurator
        {
            #region internal constants class
            /// <summary>
            /// Same text as the literal "Property" and "Class" column names that
            /// CreateConfiguratorData adds, where the literals are used instead of these constants.
            /// </summary>
            public static class ConfiguratorColNames
            {
                internal const string Property = "Property";
                internal const string Class = "Class";
            }

            #endregion internal constants class

            #region Fields
            /// <summary>
            /// Reads and writes the stored configuration; Init and SaveConfiguration pick user or
            /// view-scheme storage from bUserSpecific.
            /// </summary>
            protected AlfaDataSetConfigManager mngr;
            /// <summary>
            /// Presentation object name read from OBJECTNAME; it is the key under which the
            /// configuration is read and written.
            /// </summary>
            protected string poName = "";
            /// <summary>
            /// Full definition parsed from the presentation XML; gives each class entry and so each
            /// class that may be configured.
            /// </summary>
            protected ObjectDataSetDef baseDef;
            /// <summary>
            /// Stored configuration that is edited; its Entries are the AlfaClassEntry objects
            /// placed in each row's Tag.
            /// </summary>
            protected ObjectDataSetDef confDef;
            protected AlfaViewScheme viewScheme;
            /// <summary>
            /// Rows built by CreateConfiguratorData keep their owning AlfaClassEntry in Tag, which
            /// ReadConfiguratorData casts back.
            /// </summary>
            protected AlfaDataSet ds; // dataset to be used by the ConfigurationView
            /// <summary>
            /// Set only to true, and only in Init when the UserSpecific global is the exact string
            /// "true"; nothing here clears it, so it stays true for later Init calls on the same
            /// instance.
            /// </summary>
            protected bool bUserSpecific;
            protected IAlfaContext cntx;
            /// <summary>
            /// Reference to the configuration instance; OBJECTNAME and CONF_CLASSES are read from
            /// it and CONFIGCHANGED is written to it.
            /// </summary>
            protected AlfaReference baseReference = AlfaReference.Empty;

            #endregion Fields

            #region Properties
            public AlfaDataSet Dataset
            {
                get { return ds; }
                set { ds = value; }
            }

            /// <summary>
            /// Copied from confDef at the end of CreateConfiguratorData and written back to confDef
            /// in ReadConfiguratorData.
            /// </summary>
            public int NumberOfFixedColumns { get; set; }
            public ObjectDataSetDef ConfigurationDef
            {
                get { return confDef; }
            }

            #endregion Properties

            #region Constructors
            /// <summary>
            /// Stores the context and reference only; the definitions stay unloaded until Init.
            /// </summary>
            public Configurator(IAlfaContext aContext, AlfaReference aBaseReference)
            {
                cntx = aContext;
                baseReference = aBaseReference;
                mngr = new AlfaDataSetConfigManager(aContext);
            }

            #endregion Constructors

            #region Methods
            /// <summary>
            /// Returns a list with the selected columns (visible)
            /// </summary>
            /// <returns></returns>
            public AlfaStrArray VisibleColNames()
            {
                AlfaStrArray usedProperties = new AlfaStrArray();

                if (ds != null)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        bool visible = ds.GetBool(i, ColNames.Selected);
                        if (visible)
                        {
                            // Returns the display label from PropertyName, for example "Customer >
                            // Name", not the raw property name held in the Property column.
                            string propertyName = ds.GetString(i, ColNames.PropertyName);
                            usedProperties.Add(propertyName);
                        }
                    }
                }

                return usedProperties;
            }

            /// <summary>
            /// Stops at the first row whose Selected is true; returns false when ds is null or
            /// empty.
            /// </summary>
            public bool HasVisibleColumns()
            {
                if (ds != null)
                {
                    for (int i = 0; i < ds.Count; i++)
                    {
                        bool visible = ds.GetBool(i, ColNames.Selected);
                        if (visible)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Resolves the presentation definition, parses its XML into baseDef, loads confDef
            /// from user or view-scheme storage, and builds the editing rows when
            /// bCreateConfiguratorData is true; on each early return, confDef and ds are left as
            /// they were.
            /// </summary>
            public void Init(AlfaGlobalVars globals, bool bCreateConfiguratorData, AlfaPresentationObject mainPo)
            {
                // Configuration storage is tied to a view scheme, so a profile without one stops
                // here with an exception.
                viewScheme = cntx.ModelSource.Solution.CurrentViewScheme;
                if (viewScheme == null)
                {
                    throw new AlfaSolutionException(Tr.Translate("The configuration cannot be performed for a user profile which has not been assigned a view scheme."));
                }
                poName = cntx.GetStrValue(baseReference, "OBJECTNAME");

                AlfaPresentationDef def = cntx.ModelSource.ViewManager.GetPresentationDef(poName);
                // When the view manager has no definition under poName, a definition passed in the
                // POObjectDef global comes first, then the main presentation's own ObjectDef.
                if (def == null && mainPo != null)
                {
                    object objDef = globals[DataSetCustomizeColumnsSubView.POObjectDef];
                    if (objDef is AlfaPresentationDef)
                        def = (AlfaPresentationDef)objDef;
                    else
                    {
                        def = mainPo.ObjectDef;
                    }
                }
                // With no definition there is nothing to configure; baseDef and confDef keep any
                // earlier values.
                if (def == null)
                {
                    return;
                }
                baseDef = new ObjectDataSetDef(cntx);

                // Only the exact text "false" changes the flag; null or any other value keeps
                // ObjectDataSetDef's default.
                string aux = (string)globals[DataSetCustomizeColumnsSubView.IgnoreRefProperties];
                if (aux != null)
                {
                    if (aux == "false")
                        baseDef.IgnoreRefProperties = false;
                }

                // Only the exact text "true" switches to per-user storage.
                aux = (string)globals[DataSetCustomizeColumnsSubView.UserSpecific];
                if (aux != null)
                {
                    if (aux.Equals("true"))
                        bUserSpecific = true;
                }

                string xmlText = cntx.ModelSource.ViewManager.GetPresentationObjectXmlDef(def);
                xmlText = xmlText.Trim();
                if (xmlText == "") // If the entity bound to the presentation is binary or has no XML definition, leave.
                {
                    return;
                }
                baseDef.ReadXml(xmlText);

                // The same choice is made again in SaveConfiguration, so a configuration is
                // written back to the store it was read from.
                if (bUserSpecific)
                {
                    confDef = mngr.ReadUserConfiguration(baseDef, poName);
                }
                else
                {
                    confDef = mngr.ReadViewSchemeConfiguration(baseDef, poName, null);
                }

                // Callers that only need confDef pass false and skip building the rows.
                if (bCreateConfiguratorData)
                {
                    CreateConfiguratorData();
                }
            }

            /// <summary>
            /// Create empty dataset for user interface
            /// </summary>
            public void CreateConfiguratorData()
            {
                // CONF_CLASSES is a comma list whose items may carry a class ID; ParseClassName
                // returns the bare name and puts the ID in classID, and configClassnames and
                // classIDs stay parallel so one index reaches both.
                AlfaStrArray configuratorClasses = new AlfaStrArray(cntx.GetStrValue(baseReference, "CONF_CLASSES"), ",");
                AlfaStrArray configClassnames = new AlfaStrArray();
                AlfaStrArray classIDs = new AlfaStrArray();
                for (int i = 0; i < configuratorClasses.Count; i++)
                {
                    string classID = "";
                    string sConfigClassname = AlfaClass.ParseClassName(configuratorClasses[i], ref classID);
                    // Classes the context cannot find are left out, so they cannot limit or
                    // exclude anything below.
                    if (cntx.FindClassByName(sConfigClassname) == null)
                    {
                        continue;
                    }
                    configClassnames.Add(sConfigClassname);
                    classIDs.Add(classID);
                }
                // Column order matters: Selected is added second and so sits at index 1, which the
                // CreateCellInfo calls below address by number.
                ds = cntx.CreateDataSet("", "");
                ds.AddColumn("Class", AlfaValueType.String);
                ds.AddColumn(ColNames.Selected, AlfaValueType.Boolean);
                ds.AddColumn("Property", AlfaValueType.String);
                ds.AddColumn(ColNames.PropertyName, AlfaValueType.String);
                ds.AddColumn(ColNames.Hint, AlfaValueType.String);

                // Only these three columns get column info; Class and Property stay in the rows
                // for saving but get no column info here.
                int iProp = ds.GetColIndex(ColNames.PropertyName);
                int iSelected = ds.GetColIndex(ColNames.Selected);
                int iHint = ds.GetColIndex(ColNames.Hint);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                ds.Info.ShowSelectRowColumn = false;
                ds.Info.PersistClientSideState = false;
                ds.Info.CreateColInfo(Tr.TranslateMM("Column Name"), iProp);
                ds.Info.CreateColInfo(Tr.TranslateMM(ColNames.Hint), iHint);
                ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), iSelected).BooleanStyle = CheckBoxStyle.Switch;

                // When Init returned early, the dataset keeps its columns and has no rows.
                if (baseDef == null || confDef == null)
                {
                    return;
                }

                // With more than one class entry, each label is prefixed by its class caption so
                // same-named properties of different classes can be told apart.
                int numConfEntries = confDef.Entries.Count;

                // First pass: properties listed in OrderedShowProps as "Class.Property" go first,
                // all shown as visible, in their saved order.
                string orderedShowProps = confDef.OrderedShowProps;
                if (!string.IsNullOrEmpty(orderedShowProps))
                {
                    AlfaStrArray usedProps = new AlfaStrArray(orderedShowProps, ",");
                    for (int i = 0; i < usedProps.Count; i++)
                    {
                        AlfaStrArray prop = new AlfaStrArray(usedProps[i], ".");
                        // Items that don't split into exactly two parts on "." are skipped.
                        if (prop.Count == 2)
                        {
                            string className = prop[0];
                            string propName = prop[1];
                            // The class part is looked up in confDef, then that entry's ClassName
                            // in baseDef; nothing here checks either lookup for null.
                            AlfaClassEntry confEntry = confDef.Entries.Find(className);

                            AlfaClassEntry baseEntry = baseDef.Entries.Find(confEntry.ClassName);
                            // An empty CONF_CLASSES list allows every class; otherwise only the
                            // listed classes get rows.
                            if (configClassnames.Count == 0 || configClassnames.Contains(baseEntry.ClassName))
                            {


                                string classID = "";
                                string sConfigClassname = AlfaClass.ParseClassName(baseEntry.ClassName, ref classID);

                                // cls, from the name with any ID stripped, supplies property
                                // captions and hints; entryClass, from the full ClassName, must
                                // exist or the item is skipped and supplies the class caption.
                                AlfaClass cls = cntx.FindClassByName(sConfigClassname);

                                AlfaClass entryClass = cntx.FindClassByName(baseEntry.ClassName);
                                if (entryClass == null)
                                {
                                    continue;
                                }
                                // The class caption falls back to the class name when the caption
                                // is empty.
                                string className2 = entryClass.Caption;
                                if (String.IsNullOrEmpty(className2))
                                    className2 = entryClass.Name;

                                AlfaStrArray baseProps = new AlfaStrArray(propName);
                                // When the class came from CONF_CLASSES with an ID, the properties
                                // the solution excludes under the key "name:ID" are removed, so an
                                // excluded property gets no row.
                                int indexConfigurable = configClassnames.IndexOf(baseEntry.ClassName);
                                if (indexConfigurable != -1)
                                {
                                    classID = classIDs[indexConfigurable];
                                    if (classID != "")
                                    {
                                        string propertyKey = configClassnames[indexConfigurable] + ":" + classID;
                                        AlfaStrArray excludedProps = cntx.ModelSource.Solution.GetClassExcludedProperties(propertyKey);
                                        baseProps = baseProps.Difference(excludedProps);

                                    }
                                }

                                for (int j = 0; j < baseProps.Count; j++)
                                {
                                    string propertyName = baseProps[j];

                                    AlfaDataSetRow row = ds.AddEmptyRow();
                                    ds.SetValue(row, "Class", baseEntry.ClassName);
                                    row.Tag = confEntry;

                                    // Every row from the ordered list starts visible, because
                                    // OrderedShowProps only ever holds visible properties, as
                                    // ReadConfiguratorData builds it.
                                    ds.SetValue(ds.Count - 1, ColNames.Selected, true);
                                    ds.CreateCellInfo(ds.Count - 1, 1); //Configure style for the Selected column
                                    ds.SetValue(ds.Count - 1, "Property", propertyName);

                                    AlfaProperty prop2 = cls.GetProperty(propertyName);
                                    string caption = propertyName;
                                    if (prop2 != null)
                                    {
                                        caption = cntx.GetPropertyCaption(cls, prop2, true);
                                    }

                                    // For example, class caption "Customer" and property caption
                                    // "Name" give "Customer > Name" with two or more entries and
                                    // just "Name" with one.
                                    if (numConfEntries > 1)
                                    {
                                        ds.SetValue(ds.Count - 1, ColNames.PropertyName, Tr.TranslateMM(className2) + " > " + Tr.TranslateMM(caption));
                                    }
                                    else
                                    {
                                        ds.SetValue(ds.Count - 1, ColNames.PropertyName, Tr.TranslateMM(caption));
                                    }


                                    ds.SetValue(ds.Count - 1, ColNames.Hint, Tr.TranslateMM(prop2 != null ? prop2.Hint : ""));
                                }
                            }

                        }
                    }
                }


                // Second pass: every class entry adds its ShowProps and OptionalShowProps that the
                // first pass did not already place, so the hidden properties follow the ordered
                // visible ones.
                for (int i = 0; i < confDef.Entries.Count; i++)
                {
                    AlfaClassEntry confEntry = confDef.Entries[i];

                    AlfaClassEntry baseEntry = baseDef.Entries.Find(confEntry.ClassName);
                    if (configClassnames.Count == 0 || configClassnames.Contains(baseEntry.ClassName))
                    {


                        string classID = "";
                        string sConfigClassname = AlfaClass.ParseClassName(baseEntry.ClassName, ref classID);

                        AlfaClass cls = cntx.FindClassByName(sConfigClassname);

                        // ShowProps holds the visible properties and OptionalShowProps the ones
                        // that may be switched on; a row is selected only when its property is in
                        // ShowProps.
                        AlfaStrArray configShowProps = new AlfaStrArray(confEntry.ShowProps, ',');
                        AlfaStrArray optionalShowProps = new AlfaStrArray(confEntry.OptionalShowProps, ',');

                        AlfaClass entryClass = cntx.FindClassByName(baseEntry.ClassName);
                        if (entryClass == null)
                        {
                            continue;
                        }
                        string className = entryClass.Caption;
                        if (String.IsNullOrEmpty(className))
                            className = entryClass.Name;

                        // The union of both lists becomes the candidate rows, before the same
                        // exclusions as in the first pass.
                        AlfaStrArray baseProps = new AlfaStrArray(configShowProps);
                        baseProps.Adjoin(optionalShowProps);
                        int indexConfigurable = configClassnames.IndexOf(baseEntry.ClassName);
                        if (indexConfigurable != -1)
                        {
                            classID = classIDs[indexConfigurable];
                            if (classID != "")
                            {
                                string propertyKey = configClassnames[indexConfigurable] + ":" + classID;
                                AlfaStrArray excludedProps = cntx.ModelSource.Solution.GetClassExcludedProperties(propertyKey);
                                baseProps = baseProps.Difference(excludedProps);

                            }
                        }

                        for (int j = 0; j < baseProps.Count; j++)
                        {
                            string propertyName = baseProps[j];

                            // Skips a property already placed by the first pass, found by a text
                            // search for "Class.Property" in the ordered list string; with no
                            // ordered list, every property is added here.
                            if (string.IsNullOrEmpty(orderedShowProps) || !orderedShowProps.Contains(baseEntry.ClassName + "." + propertyName))
                            {
                                // For example, with ShowProps "Name,City", OptionalShowProps
                                // "Phone" and no ordered list, the rows are Name and City selected
                                // and Phone not selected.
                                bool select = configShowProps.Contains(propertyName);
                                AlfaDataSetRow row = ds.AddEmptyRow();
                                ds.SetValue(row, "Class", baseEntry.ClassName);
                                row.Tag = confEntry;

                                if (select)
                                {
                                    ds.SetValue(ds.Count - 1, ColNames.Selected, true);
                                }
                                else
                                {
                                    ds.SetValue(ds.Count - 1, ColNames.Selected, false);
                                }
                                ds.CreateCellInfo(ds.Count - 1, 1); //Configure style for the Selected column
                                ds.SetValue(ds.Count - 1, "Property", propertyName);

                                AlfaProperty prop = cls.GetProperty(propertyName);
                                string caption = propertyName;
                                if (prop != null)
                                {
                                    caption = cntx.GetPropertyCaption(cls, prop, true);
                                }

                                if (numConfEntries > 1)
                                {
                                    ds.SetValue(ds.Count - 1, ColNames.PropertyName, Tr.TranslateMM(className) + " > " + Tr.TranslateMM(caption));
                                }
                                else
                                {
                                    ds.SetValue(ds.Count - 1, ColNames.PropertyName, Tr.TranslateMM(caption));
                                }
                                ds.SetValue(ds.Count - 1, ColNames.Hint, Tr.TranslateMM(prop != null ? prop.Hint : ""));
                            }
                        }

                    }

                }
                // Carried over so ReadConfiguratorData can store it back unchanged unless it is
                // set in the meantime.
                NumberOfFixedColumns = confDef.NumberOfFixedColumns;
            }

            /// <summary>
            /// Reads configuration info from user interface and saves it to configuration definition.
            /// </summary>
            public void OnExitView()
            {
                // Reads first, so the confDef that is written holds the user's edits.
                ReadConfiguratorData();
                SaveConfiguration();
            }

            /// <summary>
            /// Writes confDef to the store picked by bUserSpecific, then sets CONFIGCHANGED on the
            /// base reference.
            /// </summary>
            public void SaveConfiguration()
            {
                if (bUserSpecific)
                {
                    mngr.WriteUserConfiguration(confDef, poName);
                }
                else
                {
                    mngr.WriteViewSchemeConfiguration(confDef, poName);
                }

                cntx.PutValue(baseReference, "CONFIGCHANGED", true);
            }

            /// <summary>
            /// Rebuilds each entry's ShowProps and the shared OrderedShowProps from the rows in
            /// their current order; the row order chosen in the list becomes the column order.
            /// </summary>
            private void ReadConfiguratorData()
            {
                // Maps each AlfaClassEntry to the comma list of its visible properties gathered so
                // far, since rows of one entry may be spread across the list.
                Hashtable tblConfigEntries = new Hashtable();

                // Cleared first because it is rebuilt by appending "Class.Property" for each
                // visible row.
                confDef.OrderedShowProps = "";
                for (int i = 0; i < (ds.Count); i++)
                {
                    AlfaStrArray visibleCols = new AlfaStrArray();
                    // Every row must carry its AlfaClassEntry in Tag, as CreateConfiguratorData
                    // sets; a dataset built by one of the report modes does not.
                    AlfaClassEntry confEntry = (AlfaClassEntry)ds[i].Tag;
                    if (tblConfigEntries.ContainsKey(confEntry))
                    {
                        visibleCols = new AlfaStrArray((string)tblConfigEntries[confEntry], ",");
                    }
                    else
                    {
                        visibleCols.Clear();
                    }
                    // For example, Customer rows Name (on), Phone (off) and City (on) give
                    // ShowProps "Name,City" and OrderedShowProps "Customer.Name,Customer.City".
                    bool visible = ds.GetBool(i, ColNames.Selected);
                    if (visible)
                    {
                        string propertyName = ds.GetString(i, "Property");
                        visibleCols.Adjoin(propertyName);

                        if (!string.IsNullOrEmpty(confDef.OrderedShowProps))
                        {
                            confDef.OrderedShowProps += ",";
                        }
                        confDef.OrderedShowProps += confEntry.ClassName + "." + propertyName;
                    }
                    // Written on every row, so after the last row of an entry its ShowProps holds
                    // all its visible properties; entries with no rows keep their old ShowProps.
                    confEntry.ShowProps = visibleCols.ToCommaString();

                    tblConfigEntries[confEntry] = visibleCols.ToCommaString();
                }
                // OptionalShowProps and SortProps are emptied on every entry of confDef.
                for (int i = 0; i < (confDef.Entries).Count; i++)
                {
                    AlfaClassEntry confEntry = confDef.Entries[i];
                    confEntry.OptionalShowProps = "";
                    confEntry.SortProps = "";
                }

                // Keeps the fixed column count loaded by CreateConfiguratorData.
                confDef.NumberOfFixedColumns = NumberOfFixedColumns;
            }

            #endregion Methods

        }

        #region Attributes

        /// <summary>
        /// True until GetReportDataSet has run once; while it is true and no columns are marked
        /// visible, every report column starts visible.
        /// </summary>
        protected bool bInit = true;
        /// <summary>
        /// Created anew in each OnEnterView; in both report modes only its Dataset is used for
        /// saving.
        /// </summary>
        protected Configurator configurator;
        /// <summary>
        /// Report column names from the DataSetColumns global; an index into this list selects the
        /// matching DataSetInfo column info.
        /// </summary>
        protected AlfaStrArray dsColumns;
        /// <summary>
        /// Report column order from the ReorderedColumns global; GetReportDataSet makes one row per
        /// entry.
        /// </summary>
        protected AlfaStrArray reorderedColumns;
        /// <summary>
        /// Names from the VisibleColumns global; the row for a name in this list starts selected.
        /// </summary>
        protected AlfaStrArray visibleColumns;
        protected AlfaDataSetInfo dsInfo;
        /// <summary>
        /// Structure-button report configuration from the globals; its PropertiesDs is read when
        /// the list is built and replaced on save.
        /// </summary>
        protected EditableClassView_ConfigurationData editableClassViewConfiguration;
        private AlfaPresentationObject mainPo;
        /// <summary>
        /// True for both report operations, which skip Configurator.Init on entry.
        /// </summary>
        private bool bIsReport; // is this configuration for a report
        /// <summary>
        /// True only for ButtonStructureReportConfiguration; it picks the editable class view path
        /// inside report mode.
        /// </summary>
        private bool bIsStructureButtonOperation; // configuration of a report from a structure button

        #endregion Attributes

        #region Events
        /// <summary>
        /// Replaces the main presentation's saved client-side list state with one holding no
        /// per-column state and no filter values, filter panel or filtered references; mainPo must
        /// be an AlfaPresentationDataSet or the cast throws.
        /// </summary>
        public void SaveNewDSClientState(IAlfaView aView)
        {
            var DATASET = (AlfaPresentationDataSet)mainPo;
            var control = aView.FindControl(DataSetCustomizeColumnsSubView.ListControlName);
        
            // Starts from the presentation's current state so the fields not reset here are kept.
            var NewDatasetClientSideState = DATASET.GetDatasetStateObjectForClientSide();
            //Set default values for DS client state
            NewDatasetClientSideState.Columns = new AlfaCore.AlfaDataSetImplementation.DatasetColumnClientSideStateInternal[0];
            NewDatasetClientSideState.FilterValue = null;
            NewDatasetClientSideState.FilterPanel= null;
            NewDatasetClientSideState.FilterValue = null;
            NewDatasetClientSideState.FilteredRefs = null;
            
            // Persisted right away so the next load of the list does not bring back the old column
            // layout or filters.
            DATASET.ClientSideSettingsManager.SaveClientSideState(NewDatasetClientSideState);
        }
        #endregion Events


        /// <summary>
        /// Custom selector report save: visible labels keep their row order and hidden ones follow,
        /// for example rows A (on), B (off), C (on) give VisibleColumns [A, C] and ReorderedColumns
        /// [A, C, B].
        /// </summary>
        private void SaveReportConfiguration()
        {
            // The lists loaded by GetDataSet are cleared and refilled in place, so GetDataSet must
            // have run in this mode first or they are null.
            visibleColumns.Clear();
            reorderedColumns.Clear();
            AlfaDataSet ds = configurator.Dataset;
            for (int i = 0; i < ds.Count; i++)
            {
                bool select = ds.GetBool(i, ColNames.Selected);
                if (select)
                {
                    string columnName = ds.GetString(i, ColNames.PropertyName);
                    visibleColumns.Add(columnName);
                    reorderedColumns.Add(columnName);

                }
            }
            // A second pass appends the hidden labels after all the visible ones.
            for (int i = 0; i < ds.Count; i++)
            {
                bool select = ds.GetBool(i, ColNames.Selected);
                if (!select)
                {
                    string columnName = ds.GetString(i, ColNames.PropertyName);
                    reorderedColumns.Add(columnName);
                }
            }


            // Written back to the globals that GetDataSet reads, so the next rebuild shows the
            // saved state.
            mainPo.Globals["VisibleColumns"] = visibleColumns;
            mainPo.Globals["ReorderedColumns"] = reorderedColumns;
        }

        /// <summary>
        /// Structure-button report save: rebuilds PropertiesDs from the edited rows in their
        /// current order and saves it as the user's configuration for the report class.
        /// </summary>
        private void SaveStructureButtonReportConfiguration()
        {
            AlfaDataSet dsConfig = new AlfaDataSet();
            // CopyFrom is used to keep PropertiesDs's column layout, and the copied rows are then
            // dropped.
            dsConfig.CopyFrom(editableClassViewConfiguration.PropertiesDs);
            dsConfig.Rows.Clear();
            AlfaDataSet dsOrigin = configurator.Dataset;
            for (int i = 0; i < dsOrigin.Count; i++)
            {
                dsConfig.AddEmptyRow();
                bool select = dsOrigin.GetBool(i, ColNames.Selected);
                dsConfig.PutValue(dsConfig.Count - 1, ColNames.Selected, select);
                string columnName = dsOrigin.GetString(i, ColNames.PropertyName);
                dsConfig.PutValue(dsConfig.Count - 1, "Name", columnName);
                string colType = dsOrigin.GetString(i, "Type");
                dsConfig.PutValue(dsConfig.Count - 1, "Type", colType);
                bool isComputed = dsOrigin.GetBool(i, "IsComputed");
                dsConfig.PutValue(dsConfig.Count - 1, "IsComputed", isComputed);
                // The original row Tag travels with each row, as GetEditableClassViewReportDataSet
                // carried it over from PropertiesDs.
                dsConfig.Rows[dsConfig.Count - 1].Tag = dsOrigin.Rows[i].Tag;
            }

            // PropertiesDs is replaced before saving, so the configuration object passed on holds
            // the new rows.
            editableClassViewConfiguration.PropertiesDs = dsConfig;
            editableClassViewConfiguration.ConfigurationManager.SaveUserConfiguration(mainPo.View, editableClassViewConfiguration, editableClassViewConfiguration.ReportDef.ClassName);
        }

        /// <summary>
        /// Saves for the active mode, resets the list's client state, reloads the configuration and
        /// rebinds the list, then rescans the main presentation; the ds argument is not read,
        /// because the save paths read configurator.Dataset.
        /// </summary>
        public void SubmitControls(IAlfaView aView, AlfaDataSet ds)
        {

            try
            {
              // The plain mode writes the configuration store; the report modes write into mainPo
              // globals or the editable class view configuration.
              if (!bIsReport)
                {
                    configurator.OnExitView();
                }
                else
                {
                    if (!bIsStructureButtonOperation) // Custom selector configuration
                    {
                        SaveReportConfiguration();
                    }
                    else // structure button configuration
                    {
                        SaveStructureButtonReportConfiguration();
                    }
                }
                //Save DS client side state with the new columns
                SaveNewDSClientState(aView);
                // Reloads from the store with aView.Globals, whereas OnEnterView passes
                // mainPo.Globals; in report modes this also runs Init, which can throw, for
                // example without a view scheme.
                configurator.Init(aView.Globals, true, mainPo);
                //RE-Set DS with new configuration
                var ctr = aView.FindControl(DataSetCustomizeColumnsSubView.ListControlName) as AlfaControl;
                // GetDataSet decides by mode which dataset the list shows after the save.
                ctr.DataSet = GetDataSet();
                // Sets the StructureColumns local var to "true" on the presentation before the
                // rescan.
                mainPo.AddLocalVar("StructureColumns", "true");
                mainPo.RescanObject();
            }
            catch (Exception)
            {

                // Any exception ends the method without a message, and the later steps, such as
                // rebinding the list and rescanning, do not run.
                return;
            }
        }

        /// <summary>
        /// Name prefix of the client-state columns that CheckObjectSettingsFinalColumns removes and
        /// looks for in the filter JSON.
        /// </summary>
        private static string FilterColNamePrefix = "c_";

        /// <summary>
        /// Drops the "c_" prefixed columns from the saved client state and clears filters that
        /// could refer to them; when no configured column is visible, it also clears the filter,
        /// disables the filter panel and clears the focused column. Exceptions are only logged at
        /// debug level.
        /// </summary>
        private void CheckObjectSettingsFinalColumns(AlfaCore.AlfaDataSetImplementation.DatasetClientSideStateInternal clientState, AlfaPresentationDataSet presentationDataSet, String removedCol)
        {
            try
            {
                Boolean bVisibleColumns = true;
                int iFirstFilterCol = -1;
                // HasVisibleColumns reads configurator.Dataset, so this check reflects the rows
                // being edited; FilterPanel is used without a null check.
                if (!configurator.HasVisibleColumns())
                {
                    clientState.FilterValue = null;
                    clientState.FilteredRefs = null;
                    clientState.FilterPanel.FilterEnabled = false;
                    clientState.FocusedColRuntimeId = null;
                    bVisibleColumns = false;
                }


                var listColumns = clientState.Columns.ToList();

                // Walks backwards so RemoveAt does not shift the indexes still to visit;
                // iFirstFilterCol ends as the lowest removed index, for example 1 for [Name, c_1,
                // c_2].
                for (int i = listColumns.Count - 1; i >= 0; i--)
                {
                    if (listColumns[i].Name.StartsWith(FilterColNamePrefix))
                    {
                        listColumns.RemoveAt(i);
                        iFirstFilterCol = i;
                    }
                }

                // Filter checks run only while columns remain visible and at least one prefixed
                // column was removed.
                if (bVisibleColumns && iFirstFilterCol > -1)
                {

                    // clientState.Columns is not changed yet, so this copy still holds the removed
                    // columns and gives the upper bound of the search.
                    var listColumnsAfter = clientState.Columns.ToList();

                    // The whole filter value is serialized so its text can be searched for column
                    // names; a null filter becomes "null" and matches nothing.
                    String filterValues = JsonConvert.SerializeObject(clientState.FilterValue);

                    bool bControlVisible = false;

                    // For [Name, c_1, c_2] this looks for "c_1" and "c_2" in quotes; the first hit
                    // clears the filter and disables the panel.
                    for (int i = iFirstFilterCol; i < listColumnsAfter.Count; i++)
                    {
                        if (filterValues.Contains("\"" + FilterColNamePrefix + i.ToString() + "\""))
                        {
                            clientState.FilterValue = null;
                            clientState.FilterPanel.FilterEnabled = false;
                            bControlVisible = true;
                            break;
                        }
                    }

                    // When a removed column took part in the filter, the filter settings on every
                    // remaining column are cleared too.
                    if (bControlVisible)
                    {
                        for (int i = 0; i < listColumns.Count; i++)
                        {
                            var col = listColumns[i];
                            col.FilterValue = null;
                            col.FilterValues = null;
                            col.FilterType = null;
                        }

                    }
                }

                // The trimmed list becomes the columns array before the state is saved.
                clientState.Columns = new AlfaCore.AlfaDataSetImplementation.DatasetColumnClientSideStateInternal[listColumns.Count];
                clientState.Columns = listColumns.ToArray();

                // Saved through the presentation's settings manager, as in SaveNewDSClientState.
                presentationDataSet.ClientSideSettingsManager.SaveClientSideState(clientState);

            }
            catch (Exception e1)
            {
                // Failures are logged at debug level and the client state is left unsaved.
                LogHelper.WriteDebug(LogSubjects.General, e1.Message, e1);
            }

        }


        #region DataSetView
        /// <summary>
        /// Reads the main presentation and the operation from the globals, sets the mode flags,
        /// creates the configurator (loading it only in the plain mode) and binds the list; without
        /// a main presentation the list is left alone.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // The main presentation object comes from the view globals under the button operation
            // key; every later step depends on it.
            mainPo = (AlfaPresentationObject)aView.Globals[PresentationObjectButtonOperationSubviewsDefinitions.GlobalVarsObjectKey];
            if (mainPo == null)
            {
                return;
            }
            // "CustomSelectorConfiguration" and "ButtonStructureReportConfiguration" are report
            // modes, and only the second is a structure-button mode; any other value, or null,
            // means the plain mode.
            string operation = (string)mainPo.Globals["StructureOperation"];
            bIsReport = operation == "CustomSelectorConfiguration" || operation == "ButtonStructureReportConfiguration";
            bIsStructureButtonOperation = operation == "ButtonStructureReportConfiguration";


            // The configuration instance defaults to the view's own base reference and is replaced
            // by an instance passed in the ObjConfInst global.
            AlfaReference objectConfDefRef = aView.BaseReference;
            try
            {
                if (mainPo.Globals[DataSetCustomizeColumnsSubView.ObjConfInst] != null)
                {
                    objectConfDefRef = ((AlfaInstance)mainPo.Globals[DataSetCustomizeColumnsSubView.ObjConfInst]).Reference;
                }

                // Report modes skip Init here; their rows come from globals in GetDataSet.
                configurator = new Configurator(Cntx, objectConfDefRef);
                if (!bIsReport)
                {
                    configurator.Init(mainPo.Globals, true, mainPo);
                }
            }
            catch (Exception eGeneric)
            {
                // An error is shown on the view, and the list setup below still runs.
                aView.ErrorState.Set(eGeneric, AppError.Error);
            }
            // The list definition is adjusted before the dataset is bound.
            var ctr = aView.FindControl(DataSetCustomizeColumnsSubView.ListControlName) as AlfaControl;
            var listDef = ctr.ControlDef as GenericListDef;
            SetupListDef(listDef);
            ctr.DataSet = GetDataSet();
        }

        /// <summary>
        /// Sets up the list as a searchable, reorderable label column plus a Selected boolean
        /// column with no headers.
        /// </summary>
        private void SetupListDef(GenericListDef listDef)
        {
            listDef.ListOptions.CanToggleAllSelection = true;
            listDef.ListOptions.ShowColHeaders = false;
            // The save paths read the dataset's row order as column order, so row reordering is
            // enabled on the list.
            listDef.ListOptions.CanReorder = true;
			listDef.ListOptions.SearchedColumns.Add(DataSetCustomizeColumnsSubViewHandler.ColNames.PropertyName);
            // The text column shows PropertyName and is also given the Hint column name.
            listDef.ListOptions.AddColumnDefinition(ColumnType.Text, DataSetCustomizeColumnsSubViewHandler.ColNames.PropertyName, "", DataSetCustomizeColumnsSubViewHandler.ColNames.Hint, "", false);
            listDef.ListOptions.AddColumnDefinition(ColumnType.Boolean, DataSetCustomizeColumnsSubViewHandler.ColNames.Selected, "", "", "", true);
            listDef.ListOptions.CanDragRowColName = DataSetCustomizeColumnsSubViewHandler.ColNames.Selected;
        }       

        /// <summary>
        /// Returns the dataset for the active mode: the configurator's own rows in the plain mode,
        /// or a dataset built from globals in the report modes, which is also placed in
        /// configurator.Dataset; the control and the save paths then share that instance.
        /// </summary>
        public AlfaDataSet GetDataSet()
        {
            AlfaDataSet ds = null;
            // Plain mode depends on a successful Init having filled configurator.Dataset.
            if (!bIsReport)
            {
                ds = configurator.Dataset;
                ds.GenerateRowID();
                return ds;
            }
            // The custom selector path reloads its column lists from the globals on every call, so
            // it picks up what SaveReportConfiguration wrote there.
            if (!bIsStructureButtonOperation)
            {
                dsColumns = (AlfaStrArray)mainPo.Globals["DataSetColumns"];
                visibleColumns = (AlfaStrArray)mainPo.Globals["VisibleColumns"];
                reorderedColumns = (AlfaStrArray)mainPo.Globals["ReorderedColumns"];
                dsInfo = (AlfaDataSetInfo)mainPo.Globals["DataSetInfo"];
                ds = GetReportDataSet((AlfaPresentationDataSet)mainPo);
                ds.GenerateRowID();
                configurator.Dataset = ds;
            }
            else 
            {
                // The structure-button path takes its configuration object from the globals and
                // rebuilds its rows from that object's PropertiesDs.
                editableClassViewConfiguration = (EditableClassView_ConfigurationData)mainPo.Globals["EditableClassView_ConfigurationData"];
                ds = GetEditableClassViewReportDataSet((AlfaPresentationDataSet)mainPo);
                configurator.Dataset = ds;
                ds.GenerateRowID();
            }

            return ds;
        }
        /// <summary>
        /// Builds one row per entry of reorderedColumns, labelled with the DataSetInfo show name
        /// when one exists and selected when its name is in visibleColumns; on error it records the
        /// error on the presentation and returns the rows built so far or null.
        /// </summary>
        public AlfaDataSet GetReportDataSet(AlfaPresentationDataSet anObject)
        {


            AlfaDataSet ds = null;
            
            try
            {
                // With no report columns this returns null before any dataset is made.
                if (dsColumns.Count == 0)
                {
                    return ds;
                }
                ds = Cntx.CreateDataSet();

                // Unlike the configurator's dataset there are no Class column and no Tag; Selected
                // is still the second column.
                ds.AddColumn(ColNames.PropertyName, AlfaValueType.String);
                ds.AddColumn(ColNames.Selected, AlfaValueType.Boolean);
                ds.AddColumn("Property", AlfaValueType.String);
                ds.AddColumn(ColNames.Hint, AlfaValueType.String);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(Tr.TranslateMM("Column Name"), ds.GetColIndex(ColNames.PropertyName), 80);
                ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), ds.GetColIndex(ColNames.Selected), 20).ReadOnly = false;


                // The loop index is both the position in reorderedColumns and the row index, since
                // one row is added on each turn.
                for (int i = 0; i < reorderedColumns.Count; i++)
                {
                    ds.AddEmptyRow();
                    string col = reorderedColumns[i];
                    int nIndex = dsColumns.IndexOf(col);
                    string caption;
                    // The show name is used only when the name is in dsColumns and column info
                    // exists at that index; otherwise the raw name is shown.
                    if (dsInfo != null && nIndex > -1)
                    {
                        AlfaDataSetColInfo colInfo = dsInfo.GetColInfo(nIndex);
                        if (colInfo != null)
                        {
                            col = colInfo.ShowName;
                        }
                    }
                    caption = col;

                    ds.PutValue(i, ColNames.PropertyName, col);
                    ds.PutValue(i, "Property", caption);
                    
                    // Matching uses the raw name from reorderedColumns, not the show name. For
                    // example, [Code, Name, Qty] with nothing visible on the first call selects
                    // all three, while a later call with visibleColumns [Name] selects only Name.
                    if ((visibleColumns.Count == 0 && bInit) || visibleColumns.Contains(reorderedColumns[i]))
                    {
                        ds.PutValue(i, ColNames.Selected, true);
                    }
                    else
                    {
                        ds.PutValue(i, ColNames.Selected, false);
                    }
                }

                // On the first build with nothing visible, every column is recorded as visible,
                // matching the all-selected rows above.
                if (visibleColumns.Count == 0 && bInit)
                {
                    for (int i = 0; i < reorderedColumns.Count; i++)
                    {
                        visibleColumns.Add(reorderedColumns[i]);
                    }
                }
                // Cleared only after a full pass, so an exception above keeps the first-time
                // default for the next call.
                bInit = false;
            }
            catch (Exception eGeneric)
            {
                // The error is shown on the presentation and its message is put in the caption
                // bar.
                anObject.ErrorState.Set(eGeneric, AppError.Error);
                anObject.CaptionBarString = eGeneric.Message;
            }
            return ds;
        }

        /// <summary>
        /// Copies PropertiesDs into a dataset with the shared column names, selected rows first and
        /// then unselected ones, each group in its original order; for example A (on), B (off), C
        /// (on) gives A, C, B.
        /// </summary>
        public AlfaDataSet GetEditableClassViewReportDataSet(AlfaPresentationDataSet anObject)
        {


            AlfaDataSet ds = null;

            try
            {
                ds = new AlfaDataSet();
                AlfaDataSet originalDS = editableClassViewConfiguration.PropertiesDs;
                ds = Cntx.CreateDataSet();

                // The Type and IsComputed columns are kept so
                // SaveStructureButtonReportConfiguration can copy them back; Property and Hint
                // stay empty in this mode.
                ds.AddColumn(ColNames.PropertyName, AlfaValueType.String);
                ds.AddColumn(ColNames.Selected, AlfaValueType.Boolean);
                ds.AddColumn("Property", AlfaValueType.String);
                ds.AddColumn(ColNames.Hint, AlfaValueType.String);
                ds.AddColumn("Type", AlfaValueType.String);
                ds.AddColumn("IsComputed", AlfaValueType.Boolean);
                //First add all selected properties, then all unselected ones
                for (int c = 0; c < 2; c++)
                {
                    for (int i = 0; i < originalDS.Count; i++)
                    {
                        bool select = originalDS.GetBool(i, ColNames.Selected);
                        // Pass 0 takes the selected rows and pass 1 the unselected ones.
                        if ((select && c == 0) || (!select && c == 1))
                        {
                            ds.AddEmptyRow();
                            ds.PutValue(ds.Count - 1, ColNames.Selected, select);
                            string columnName = originalDS.GetString(i, "Name");
                            ds.PutValue(ds.Count - 1, ColNames.PropertyName, columnName);
                            string colType = originalDS.GetString(i, "Type");
                            ds.PutValue(ds.Count - 1, "Type", colType);
                            bool isComputed = originalDS.GetBool(i, "IsComputed");
                            ds.PutValue(ds.Count - 1, "IsComputed", isComputed);
                            // The source row's Tag is carried over unchanged so it can be written
                            // back on save.
                            ds.Rows[ds.Count - 1].Tag = originalDS.Rows[i].Tag;

                        }
                    }
                    
                    
                }
                
                    // Column info is created after the rows, labelling the name and Visible
                    // columns with widths of 80 and 20.
                    ds.Info = new AlfaDataSetInfo();
                    ds.Info.CreateColInfo(Tr.TranslateMM("Column Name"), ds.GetColIndex(ColNames.PropertyName), 80);
                    ds.Info.CreateColInfo(Tr.TranslateMM("Visible"), ds.GetColIndex(ColNames.Selected), 20).ReadOnly = false;
                

            }
            catch (Exception eGeneric)
            {
                // On failure the error is shown on the presentation and the rows built so far, if
                // any, are returned.
                anObject.ErrorState.Set(eGeneric, AppError.Error);
                anObject.CaptionBarString = eGeneric.Message;
            }
            return ds;
        }

        #endregion DataSetView

        #region ControlsEvents
        /// <summary>
        /// Handles the sub-view's submit button by passing the list control's current dataset to
        /// SubmitControls.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnSubmit(IAlfaView aView, IAlfaControl aControl)
        {
            var ctr = aView.FindControl(DataSetCustomizeColumnsSubView.ListControlName) as AlfaControl;
            var ds = ctr.DataSet;
            // SubmitControls ignores this argument and saves from configurator.Dataset, which is
            // the same instance GetDataSet bound to the control.
            SubmitControls(aView, ds);
        }
        #endregion ControlsEvents

        
    }

}
