/*
 * Drives the editor view of a data quality report in the report designer. OnEnterView reads the
 * saved definition from the root control's XmlDef, or uses defaults if there is none, into
 * reportDef and config, and copies the values into fields of the view instance. layoutDs holds one
 * grid row per property. It is rebuilt from the class behind the report query whenever the query
 * changes, and the row actions, buttons and refresh merge then reorder, flag or extend it. The
 * drop-down lists for parent group, stereotype and report reference are filled from the class
 * group mapping XML and the model. When the view closes with a positive result,
 * SaveLayoutDefinition checks the view fields and writes them into reportDef, and
 * reportDef.ARDefXML is stored back on the control definition. Every later handler depends on the
 * fields that OnEnterView sets.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin.Expand;
using PrideRen;
using PrideRen.Expand;
using FenmeTo;
using static PrideRen.EditableClassViewReportDef;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using System.Xml.Serialization;
using Briritor.Extensions.Core;
using System.Linq;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// The registered editor handler for the report's view. Its handler methods are bound to view
    /// events by the AlfaMethod attributes, and they share state through the fields below.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class DataQualityReportWebDesigner : WebReportDesignerBase
    {
        /// <summary>
        /// Collects the messages of exceptions caught in RescanTree. Nothing in this class shows
        /// them to the user.
        /// </summary>
        protected QuanoLix.AlfaStrArray errors = new QuanoLix.AlfaStrArray();
        /// <summary>
        /// Set in OnEnterView from the designer tree that activated the view. OnExitView uses it to
        /// flag the report as changed.
        /// </summary>
        protected ReportDesigner reportDesigner;
        /// <summary>
        /// Not used by the code shown here.
        /// </summary>
        protected AlfaPresentationDesignTree dTree;
        protected AlfaModelSource ms;
        protected AlfaReport alfaReport;
        /// <summary>
        /// The root control definition of the report view. OnEnterView deserializes its XmlDef into
        /// config, and OnExitView overwrites XmlDef with the saved definition. It can be null, and
        /// then nothing is loaded or written back.
        /// </summary>
        protected AlfaControlDef controlDef;
        protected AlfaExplNode reportRoot;
        protected string pasteErrorMsg = "";
        /// <summary>
        /// The settings read from XmlDef. When there is no XML it is an empty DataQualityXMLDef, so
        /// AddShowPropertiesOnRefresh finds no saved entries.
        /// </summary>
        private DataQualityXMLDef config;
        /// <summary>
        /// The working report definition. OnEnterView fills it, the rescans and the query
        /// descriptor change it, and SaveLayoutDefinition writes the view values into it.
        /// </summary>
        private DataQualityReportDef reportDef;
        /// <summary>
        /// The grid of layout rows. Column 0 holds the property or column name, column 1 the
        /// display field type such as "Show Property", and column 2 the factor analysis exclusion
        /// flag. Null means there is no valid layout, and most handlers then return without doing
        /// anything.
        /// </summary>
        private AlfaDataSet layoutDs;
        private AlfaDataSet sortByDs;
        private AlfaViewDef viewDef;
        /// <summary>
        /// The editable class view definition. It comes from the XML in OnEnterView, or RescanTree
        /// builds it from layoutDs. It is passed to SaveLayout.
        /// </summary>
        private PrideRen.EditableClassViewReportDef reportDefEditable = new PrideRen.EditableClassViewReportDef();
        /// <summary>
        /// Created again on every RescanTree. SetPropertyGridObject passes calls to it, so a tree
        /// rescan must run before it is used.
        /// </summary>
        private EditableClassViewOptionsDesignerHandler _optionsDesignerHandler;
        /// <summary>
        /// The names of the view instance variables and controls. The same constants are written in
        /// OnEnterView and read back in SaveLayoutDefinition, so a rename has to match the view
        /// definition on both sides.
        /// </summary>
        private const string ErrorsVarName = "txtErrors";
        private const string ErrorsControlName = "txtErrorsCtrl";
        private const string PropertiesControlName = "pnlProps";
        private const string PropertyIconName = "SqlPropProp";
        private const string IndicatorIconName = "SqlPropIndicator";
        private const string RoleTypeIconName = "SqlPropRole";
        private const string DefaultHeight = "DefaultHeight";
        private const string Threshold = "Threshold";
        private const string MinCluster = "MinCluster";
        private const string MaxStringComplex = "MaxStringComplex";
        private const string DefaultMarker = "DefaultMarker";
        private const string ParentGroupRef = "ParentGroupRef";
        private const string DefaultStereotype = "DefaultStereotype";
        private const string ChkShowProperty = "ChkShowProperty";
        private const string Prefix = "Prefix";
        private const string ForeColor = "ForeColor";
        private const string BackColor = "BackColor";
        private const string ReportRef = "ReportRef";
        private const string NumberOfFrozenColumns = "NumberOfFrozenColumns";

        /// <summary>
        /// Runs when the view opens and sets up every field the other handlers use. The steps must
        /// stay in order: the designer and report come first, then the view definition, then the
        /// config, and last the values copied into the view instance. Any exception is caught, and
        /// the view shows it as its error state.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(AlfaView aView)
        {
            try
            {                
                    //Set up basic stuff and get access to the report designer
                    reportDesigner = (aView.Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                    // If the activator is not a design tree, reportDesigner is null and this line
                    // throws. The catch below handles that exception.
                    alfaReport = reportDesigner.SelectedNode.Tag as AlfaReport;

                    InitBase(aView);

                    ms = Cntx.ModelSource;
                    ms = Cntx.ModelSource;

                    //GetNSetup viewDef
                    viewDef = alfaReport.ViewDef;
                    // A report without a view definition gets a custom report view here, so
                    // viewDef.Controls can be read on the next steps.
                    if (viewDef == null)
                    {
                        viewDef = alfaReport.CreateCustomReportView(ms);
                    }

                    // The root control definition stores the serialized DataQualityXMLDef. If it
                    // is null or its XML is empty, the default branch below runs instead.
                    controlDef = ARTemplateViewHandler.GetRootControlDef(viewDef.Controls);

                    // Both objects are new on each entry. Values from a previously opened report
                    // therefore never leak into this one.
                    reportDef = new DataQualityReportDef();
                    config = new DataQualityXMLDef();

                    // A saved definition exists. Its fields are copied one by one into reportDef,
                    // and layoutDs is built from the saved field list.
                    if (controlDef != null && !controlDef.XmlDef.IsEmptyOrNull())
                    {
                        // Load layout definitions from config - if it exists.

                        XmlSerializer xmlser = new XmlSerializer(typeof(DataQualityXMLDef));

                        //Using stream to dispose the stream
                        using (System.IO.Stream stream = FileHelper.GetStreamFromString(controlDef.XmlDef))
                        {
                            // A malformed XmlDef throws here. The catch then sets the view's error
                            // state, and layoutDs stays unset.
                            config = (DataQualityXMLDef)xmlser.Deserialize(stream);
                        }

                        // Freezing one column keeps the name column in view while the grid scrolls
                        // sideways.
                        layoutDs = reportDef.LoadFromConfig(config, DataQualityReportDef.AnalysisType.None);
                        layoutDs.Info.FixedColCount = 1;

                        reportDef.Query = config.Query;
                        reportDef.ClassName = config.ClassName;
                        reportDef.Threshold = config.Threshold;
                        // A stored zero is treated as missing. The default of 10 is written back
                        // into config as well, so any later read of config sees the same value.
                        if (config.ClusterSize == 0)
                        {
                            config.ClusterSize = 10;
                        }
                        reportDef.ClusterSize = config.ClusterSize;
                        // Same rule as the cluster size: a zero becomes 5 in both config and
                        // reportDef.
                        if (config.MaxStringComplex == 0)
                        {
                            config.MaxStringComplex = 5;
                        }
                        reportDef.MaxStringComplex = config.MaxStringComplex;
                        reportDef.MaxColumnHeaderLength = config.MaxColumnHeaderLength;
                        reportDef.defaultString = config.defaultString;
                        reportDef.ParentGroupRef = config.ParentGroupRef;
                        reportDef.Stereotype = config.Stereotype;
                        reportDef.Prefix = config.Prefix;
                        reportDef.ForeColor = config.ForeColor;
                        reportDef.BackColor = config.BackColor;
                        reportDef.ReportRef = config.ReportRef;
                        reportDef.displayShowProperty = config.displayShowProperty;
                        reportDef.NumberOfFrozenColumns = config.NumberOfFrozenColumns;
                        // Rebuilding the editable definition from the XML fills its field list.
                        // RescanTree checks that list and then does not replace it with an initial
                        // one.
                        reportDefEditable = reportDef.EditableClassViewReportDefFromXML(config);
                    }
                    else
                    {
                        // There is no saved definition, so defaults are used. layoutDs stays null,
                        // and the save and grid handlers do nothing until a query is entered and
                        // rescanned.
                        reportDef.defaultString = ExtensionsTr.Translate("To Be Filled", true);
                        reportDef.ParentGroupRef = string.Empty;
                        reportDef.Stereotype = string.Empty;
                        reportDef.Prefix = string.Empty;
                        reportDef.ReportRef = string.Empty;
                        reportDef.MaxColumnHeaderLength = 30;
                        // ClusterNumber is set only in this default branch. The XML branch leaves
                        // it as DataQualityReportDef sets it.
                        reportDef.ClusterNumber = 10; // Set Default Cluster Number
                        reportDef.Threshold = 80;
                        reportDef.ClusterSize = 10;
                        reportDef.MaxStringComplex = 5;
                        reportDef.displayShowProperty = false;
                        reportDef.ForeColor = string.Empty;
                        reportDef.BackColor = string.Empty;
                        reportDef.NumberOfFrozenColumns = string.Empty;
                    }

                    //Setup view
                    AlfaInstance viewInstance = aView.BaseInstance;

                    // These view fields are what the user edits. SaveLayoutDefinition reads them
                    // back under the same names, so each PutValue here needs a matching read
                    // there.
                    viewInstance.PutValue("Query", reportDef.Query);
                    viewInstance.PutValue(Threshold, reportDef.Threshold);
                    viewInstance.PutValue(MinCluster, reportDef.ClusterSize);
                    viewInstance.PutValue(MaxStringComplex, reportDef.MaxStringComplex);
                    viewInstance.PutValue(DefaultHeight, reportDef.MaxColumnHeaderLength);
                    viewInstance.PutValue(DefaultMarker, reportDef.defaultString);
                    viewInstance.PutValue(ParentGroupRef, reportDef.ParentGroupRef);

                    viewInstance.PutValue(DefaultStereotype, reportDef.Stereotype);

                    viewInstance.PutValue(ChkShowProperty, reportDef.displayShowProperty);
                    viewInstance.PutValue(Prefix, reportDef.Prefix);
                    viewInstance.PutValue(ForeColor, reportDef.ForeColor);
                    viewInstance.PutValue(BackColor, reportDef.BackColor);
                    viewInstance.PutValue(ReportRef, reportDef.ReportRef);
                    viewInstance.PutValue(NumberOfFrozenColumns, reportDef.NumberOfFrozenColumns);
                }
            catch (Exception ex)
            {
                // Failures during setup are reported in the view instead of being thrown to the
                // designer.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Commits the definition when the view closes. A false bRes means the view was cancelled,
        /// and nothing is saved.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(AlfaView aView, Boolean bRes)
        {
            if (!bRes)
            {
                return;
            }

            // reportDef is null only if OnEnterView failed before it created one. There is nothing
            // to write in that case.
            if (reportDef == null)
            {
                return;
            }

            // Returns false after a validation error, which is also placed in the view's error
            // state. The control definition then keeps its old XML.
            bool layoutSaved = SaveLayoutDefinition(aView);

            if (controlDef != null && layoutSaved)
            {
                // ARDefXML is not written when SaveLayoutDefinition just reported a validation
                // error.
                controlDef.XmlDef = reportDef.ARDefXML;
                // Tells the designer the report has unsaved changes, so the new XmlDef gets
                // persisted with it.
                reportDesigner.SetChanges(alfaReport);
            }
        }

        /// <summary>
        /// Puts the message into the bound text variable and shows its control. HideErrorMessage
        /// below reverses both steps.
        /// </summary>
        private void SetErrorMessageVisible(AlfaView aView, string aMessage)
        {
            aView.BaseInstance.PutValue(ErrorsVarName, aMessage);
            aView.SetControlVisible(ErrorsControlName, true);
        }

        private void HideErrorMessage(AlfaView aView)
        {
            aView.BaseInstance.PutValue(ErrorsVarName, string.Empty);
            aView.SetControlVisible(ErrorsControlName, false);
        }

        //Allows clean creation of a new report grid definition
        private void CreateLayoutDs()
        {
            layoutDs = reportDef.CreatePropsDataSet(ms, reportDef.ClassName);
            layoutDs.Info.FixedColCount = 1;
        }

        //OnGetQuery
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetQuery(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                anObject.IsOneValueEditor = true;
                anObject.SelectedObject = new ReportQueryDescriptor(this, anObject);

                // Check if we need to rescan for class properties
                String sqlInReportDef = reportDef.Query;
                AlfaInstance viewInstance = anObject.View.BaseInstance;

                String sqlInView = viewInstance.GetTextValue("Query").ToString();

                // Example: the user picks a new AQL query in the grid, so reportDef.Query holds
                // the new text and the view still holds the old one. The strings differ, so the
                // rescan runs once. After that the two match, and later calls do nothing here.
                if (!string.Equals(sqlInReportDef, sqlInView))
                {
                    reportDef.Query = sqlInReportDef;
                    viewInstance.PutValue("Query", sqlInReportDef);
                    RescanClassProperties(anObject.View);
                }
            }
            catch (Exception ex)
            {
                // Errors appear on the property grid itself and do not propagate.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        //OnPutLayoutData
        [AlfaMethod("EditorHandler", "OnPutControlData")]
        public void OnPutLayoutData(AlfaView aView, IAlfaControl aCtrl)
        {
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            // The result is ignored here. A validation failure already shows in the view's error
            // state.
            SaveLayoutDefinition(aView);
        }

        //OnExecutePropertyAction
        [AlfaMethod("EditorHandler", "OnExecuteAction")]
        public void OnExecutePropertyAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            switch (anInfo.Name)
            {
                case "btnPropMoveUp":
                    DoPropUp();
                    break;
                case "btnPropMoveDown":
                    DoPropDown();
                    break;
                case "btnPropMoveToTop":
                    DoPropMoveToTop();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves every selected row up by one. The indices are sorted ascending so neighbouring
        /// selections keep their order. With {2,3} selected, row 2 swaps with row 1, then row 3
        /// swaps with the new row 2, and {1,2} ends up selected. Nothing moves when row 0 is among
        /// the selection.
        /// </summary>
        private void DoPropUp()
        {
            // Guard
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            int[] indices = layoutDs.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();

            int count = indices.Length;
            if (count == 0)
            {
                return;
            }

            if (indices.First() <= 0)
            {
                return;
            }

            // Swap selected rows
            AlfaDataSetRowArray rows = layoutDs.Rows;
            AlfaIntArray toBeSelected = new AlfaIntArray(count);
            foreach (int i in indices)
            {
                // The old selection flags are cleared row by row. The new selection is set once,
                // after all the swaps.
                layoutDs.Rows[i].IsSelected = false;
                AlfaDataSetRow row = rows[i];
                int idx = i - 1;
                rows[i] = rows[idx];
                rows[idx] = row;

                toBeSelected.Add(idx);
            }

            layoutDs.SelectedIndexes = toBeSelected;
        }

        /// <summary>
        /// Moves every selected row down by one. The indices are processed highest first. With 6
        /// rows and {3,4} selected, row 4 swaps with 5, then row 3 swaps with the new row 4, and
        /// {5,4} is selected.
        /// </summary>
        private void DoPropDown()
        {
            // Guard
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            int[] indices = layoutDs.SelectedIndexes.Cast<int>().OrderByDescending(i => i).ToArray();

            int count = indices.Length;
            if (count == 0)
            {
                return;
            }

            AlfaDataSetRowArray rows = layoutDs.Rows;

            // After the descending sort, First() is the highest selected index. If that is the
            // last row, no row moves at all.
            if (indices.First() >= rows.Count - 1)
            {
                return;
            }

            // Swap selected rows
            AlfaIntArray toBeSelected = new AlfaIntArray(count);
            foreach (int i in indices)
            {
                layoutDs.Rows[i].IsSelected = false;

                int idx = i + 1;
                AlfaDataSetRow row = rows[idx];
                rows[idx] = rows[i];
                rows[i] = row;

                toBeSelected.Add(idx);
            }

            layoutDs.SelectedIndexes = toBeSelected;
        }

        /// <summary>
        /// Moves the selected rows to the top and keeps their relative order. Each row is removed
        /// at i and inserted at a lower index, so the rows above i keep their indices. The later,
        /// higher indices in the sorted list therefore stay valid. Example: selecting {2,5} in rows
        /// 0 to 5 gives the order 2,5,0,1,3,4, with {0,1} selected.
        /// </summary>
        private void DoPropMoveToTop()
        {
            // Guard
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            int[] indices = layoutDs.SelectedIndexes.Cast<int>().OrderBy(i => i).ToArray();

            int count = indices.Count();
            if (count == 0)
            {
                return;
            }

            // If row 0 is selected, nothing moves, even when other rows further down are selected
            // too.
            if (indices.First() == 0)
            {
                return;
            }

            AlfaDataSetRowArray rows = layoutDs.Rows;

            int current = 0;
            AlfaIntArray toBeSelected = new AlfaIntArray();
            foreach (int i in indices)
            {
                layoutDs.Rows[i].IsSelected = false;

                toBeSelected.Add(current);

                AlfaDataSetRow row = rows[i];
                rows.RemoveAt(i);
                rows.Insert(current++, row);
            }

            layoutDs.SelectedIndexes = toBeSelected;
        }

        //OnPutControlData
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetNumberOfFixedColumns(AlfaView aView, AlfaControl aCtrl)
        {
            if (aCtrl == null)
            {
                return;
            }

            if (aView == null)
            {
                return;
            }

            if (layoutDs == null)
            {
                // There is no layout yet, so the list is empty and nothing can be selected.
                aCtrl.DataSet = Cntx.CreateStringDataSet(new AlfaStrArray(), false, false, false);
                return;
            }

            AlfaStrArray colPositions = new AlfaStrArray(Enumerable.Range(0, layoutDs.Count).Select(n => n.ToString("0")).ToArray());

            AlfaDataSet colPositionsDs = aCtrl.DataSet = Cntx.CreateStringDataSet(colPositions, false, false, false);

            // When parsing fails, value stays 0, so the first entry is selected if the list has
            // one.
            int.TryParse(aView.BaseInstance.GetStrValue(NumberOfFrozenColumns).Datum, out int value);

            // The upper bound keeps value below Count, the last index of the list.
            if (value >= 0 && value < colPositionsDs.Count)
            {
                colPositionsDs.Select(value, true);
            }
        }

        //OnGetPropertiesDataSet
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertiesDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = layoutDs;
                anObject.ToolbarIconType = AlfaIconType.Small;
            }
            catch (Exception ex)
            {
                // Errors appear in the grid's caption bar.
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Returns the class group name mapped to the class of the report query. If several mapping
        /// entries name that class, the last one wins. Any failure, such as an unparsable query or
        /// a class missing from the mapping, is shown in the error text control, and an empty
        /// string is returned.
        /// </summary>
        public string getParentGroup(AlfaView view)
        {
            //Finds the configured class group that the class of the query belongs to
            string classGroupName = "";
            try
            {
                AlfaClass alfaConfigClass = GetClassFromQuery(reportDef.Query);
                ClassGroupMap map = new ClassGroupMap();
                // The mapping is read and deserialized from its XML object on every call. The
                // object created on the line above is replaced at once.
                map = ReportQueryDescriptor.ClassGroupMapping();

                map.ClassGroupMapping.ForEach(delegate (ClassGroup a)
                {
                    if (a.ClassName == alfaConfigClass.Name)
                    {
                        classGroupName = a.ClassGroupName;
                    }
                });

                //If the class is not found in the mapping, the user is forced to change the query
                if (classGroupName == "")
                {
                    // This exception is caught by the handler just below. It turns into the
                    // visible error message and the empty return value.
                    throw new AlfaSolutionException(ExtensionsTr.Translate("Please select only the classes that are enabled for data quality reports.", true));
                }
            }
            catch (Exception ex)
            {
                SetErrorMessageVisible(view, ex.Message);
            }
            return classGroupName;
        }


        /// <summary>
        /// Lists the top-level instances of the parent group class, meaning those whose parent or
        /// belongs-to property is null, and selects the stored reference.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetParentGroupRef(AlfaView view, IAlfaControl ctrl)
        {
            // An empty result here means the error message is already visible. There is then no
            // group to look up.
            String parentGroup = getParentGroup(view);
            if (string.IsNullOrEmpty(parentGroup))
            {
                return;
            }

            // getParentGroup should hold the class group from the classgroup mapping
            AlfaPropertyArray classProperties = ms.FindClassByName(parentGroup).Properties;
            var parentRef = "";
            // The property with tech name PARENT or BELONGSTO names the column used in the null
            // filter. If both kinds occur, the later property in the list is used.
            for (var i = 0; i < classProperties.Count; i++)
            {
                if (classProperties[i].TechName == "PARENT")
                {
                    parentRef = classProperties[i].Name;
                }
                if (classProperties[i].TechName == "BELONGSTO")
                {
                    parentRef = classProperties[i].Name;
                }
            }
            // Selects the Name of instances of the group class. The Where clause is set on the
            // next line.
            AlfaSql stattement = new AlfaSql(parentGroup, "Name", "");
            stattement.Where = parentRef + " IS NULL";

            AlfaDataSet ds = view.ModelSource.GetDataSet(stattement);

            ctrl.DataSet = ds;
            AlfaReference reference = new AlfaReference();
            // The stored parent group value is a reference string. It is turned back into a
            // reference so the matching row can be selected.
            reference.Set(view.BaseInstance.GetStrValue(ParentGroupRef).Datum);
            ctrl.DataSet.Select(reference, true);
        }


        /// <summary>
        /// Fills the stereotype list with the stereotype names of the mapped class group, and
        /// selects the stored name.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetStereotype(AlfaView view, IAlfaControl ctrl)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.Text, true);

            String defaultClassGroup = getParentGroup(view);
            // Without a group, the control's data set is never assigned and keeps whatever it held
            // before.
            if (string.IsNullOrEmpty(defaultClassGroup))
            {
                return;
            }

            AlfaStereotypeArray stereotypes = view.ModelSource.FindClassByName(defaultClassGroup).Stereotypes;

            for (int i = 0; i < stereotypes.Count; i++)
            {
                ds.AddRow(stereotypes[i].Name);
            }

            ctrl.DataSet = ds;
            ctrl.DataSet.Select(view.BaseInstance.GetStrValue(DefaultStereotype).Datum, true);
        }


        /// <summary>
        /// Lists the properties of the mapped class group whose type info is "ALFA_REPORT", and
        /// selects the stored report reference.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void GetReportRef(AlfaView view, IAlfaControl ctrl)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("Name", AlfaValueType.Text, true);

            String defaultClassGroup = getParentGroup(view);

            if (string.IsNullOrEmpty(defaultClassGroup))
            {
                return;
            }
            AlfaPropertyArray classProperties = ms.FindClassByName(defaultClassGroup).Properties;

            for (int i = 0; i < classProperties.Count; i++)
            {
                if (classProperties[i].TypeInfoAsString == "ALFA_REPORT")
                {
                    // Each row holds the property's ToString text. The stored ReportRef is matched
                    // against that text when selecting.
                    ds.AddRow(classProperties[i].ToString());
                }
            }

            ctrl.DataSet = ds;
            ctrl.DataSet.Select(view.BaseInstance.GetStrValue(ReportRef).Datum, true);
        }

        /// <summary>
        /// Checks the view fields in a fixed order, and the first failure throws. Fields already
        /// copied into reportDef stay changed. When layoutDs is null or empty, nothing is checked
        /// or copied and true is returned, so OnExitView still writes ARDefXML from the current
        /// reportDef.
        /// </summary>
        private bool SaveLayoutDefinition(AlfaView aView)
        {
            try
            {
                if (!AlfaDataSet.IsNullOrEmpty(layoutDs))
                {
                    reportDef.Threshold = aView.BaseInstance.GetIntValue(Threshold).Datum;

                    // The allowed range is 1 to 99 inclusive, so 0 and 100 are rejected. The
                    // cluster size and string complexity below use the same bounds.
                    if ((reportDef.Threshold < 1) || (reportDef.Threshold > 99))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please enter a valid Property Completion Threshold.", true));
                    }

                    reportDef.ClusterSize = aView.BaseInstance.GetIntValue(MinCluster).Datum;

                    if ((reportDef.ClusterSize < 1) || (reportDef.ClusterSize > 99))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please enter a valid Minimum Cluster Size for Gap Detection.", true));
                    }

                    reportDef.MaxStringComplex = aView.BaseInstance.GetIntValue(MaxStringComplex).Datum;

                    if ((reportDef.MaxStringComplex < 1) || (reportDef.MaxStringComplex > 99))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please enter a valid Maximum Sting Complexity.", true));
                    }

                    reportDef.displayShowProperty = aView.BaseInstance.GetBoolValue(ChkShowProperty).Datum;

                    reportDef.MaxColumnHeaderLength = aView.BaseInstance.GetIntValue(DefaultHeight).Datum;
                    // Only a lower bound of 1 applies. Any larger header length is accepted.
                    if (reportDef.MaxColumnHeaderLength < 1)
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please enter a Max Column Header Length.", true));
                    }

                    reportDef.defaultString = aView.BaseInstance.GetStrValue(DefaultMarker).Datum;
                    if (string.IsNullOrEmpty(reportDef.defaultString))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please enter the Data Completion Recommendation Marker.", true));
                    }

                    //ParentGroupRef is a popup list; without a chosen value "GetSelectedItem" would raise an exception
                    if (string.IsNullOrEmpty(aView.BaseInstance.GetStrValue(ParentGroupRef).Datum))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a Parent Group.", true));
                    }

                    // The saved value is the reference of the selected row in the parent group
                    // combo box, not the text of the view field that was checked above.
                    reportDef.ParentGroupRef = GetSelectedItem("cmbParentGroupRef", aView);

                    reportDef.Stereotype = aView.BaseInstance.GetStrValue(DefaultStereotype).Datum;
                    if (string.IsNullOrEmpty(reportDef.Stereotype))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a Stereotype.", true));
                    }

                    reportDef.Prefix = aView.BaseInstance.GetStrValue(Prefix).Datum;
                    if (string.IsNullOrEmpty(reportDef.Prefix))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a Prefix.", true));
                    }

                    reportDef.ForeColor = aView.BaseInstance.GetStrValue(ForeColor).Datum;
                    if (string.IsNullOrEmpty(reportDef.ForeColor))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a foreground color.", true));
                    }

                    reportDef.BackColor = aView.BaseInstance.GetStrValue(BackColor).Datum;
                    if (string.IsNullOrEmpty(reportDef.BackColor))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a background Color.", true));
                    }

                    if (string.IsNullOrEmpty(aView.BaseInstance.GetStrValue(ReportRef).Datum))
                    {
                        throw new AlfaSolutionException(ExtensionsTr.Translate("Please select a Report Reference property.", true));
                    }

                    // An empty frozen-columns choice is stored as "0".
                    if (!string.IsNullOrEmpty(aView.BaseInstance.GetStrValue(NumberOfFrozenColumns).Datum))
                    {
                        reportDef.NumberOfFrozenColumns = aView.BaseInstance.GetStrValue(NumberOfFrozenColumns).Datum.ToString();
                    }
                    else
                    {
                        reportDef.NumberOfFrozenColumns = "0";
                    }

                    reportDef.ReportRef = aView.BaseInstance.GetStrValue(ReportRef).Datum.ToString();

                    PrideRen.EditableClassViewReportDef editableClassViewReportDef = reportDefEditable;

                    // Writes the layout rows and the editable definition into reportDef.
                    // OnExitView reads ARDefXML after this step.
                    reportDef.SaveLayout(layoutDs, editableClassViewReportDef);
                }
                return true;
            }
            catch (Exception ex)
            {
                // The first validation message is shown through the view's error state. The false
                // result keeps OnExitView from writing XML.
                aView.ErrorState.Set(ex, AppError.Error);
                return false;
            }
           
        }

        /// <summary>
        /// Returns the reference string of the selected row in the named control's data set. With
        /// several selected rows, the last one is returned. With none, the result is empty.
        /// </summary>
        private string GetSelectedItem(string control, IAlfaView alfaView)
        {
            AlfaDataSet dataSet = alfaView.FindControl(control).DataSet;
            string selectedItem = "";
            foreach (AlfaDataSetRow row in dataSet.Rows)
            {
                if (row.IsSelected)
                {
                    selectedItem = row.Reference.ToRefString();
                }
            }
            return selectedItem;
        }
                
        /// <summary>
        /// Takes the class from the current query and rebuilds layoutDs from its properties. Then
        /// it appends a "Show Property" row for each query column that has no row yet. On any
        /// failure layoutDs becomes null and the message is shown, so the save and grid handlers do
        /// nothing until a valid query is set.
        /// </summary>
        private void RescanClassProperties(AlfaView aView)
        {
            try
            {
                // First, get AlfaClass from the query
                AlfaClass anAlphaClass = GetClassFromQuery(reportDef.Query);

                if (anAlphaClass.Name != reportDef.ClassName)
                {
                    // Reset reportdef
                    ResetReportDefinition(aView);
                    // The class name is set after the reset, because the reset clears it.
                    reportDef.ClassName = anAlphaClass.Name;
                }

                // Compute new layout definitions
                layoutDs = reportDef.CreatePropsDataSet(ms, anAlphaClass);
                layoutDs.Info.FixedColCount = 1;

                // This runs the query. A query that fails to run goes to the catch below, even if
                // the class was resolved.
                PopulateShowProperties();

                if (AlfaDataSet.IsNullOrEmpty(layoutDs))
                {
                    throw new AlfaSolutionException(ExtensionsTr.Translate("No editable properties found.", true));
                }

                // Success clears any message left from an earlier failed rescan.
                HideErrorMessage(aView);
            }
            catch (Exception Error)
            {
                ResetReportDefinition(aView);
                layoutDs = null;

                SetErrorMessageVisible(aView, Error.Message);
            }
        }

        /// <summary>
        /// Adds a row for each result column of the query whose name does not match the column 0
        /// value of any layout row. Example: the query returns Name and Owner, and the layout
        /// already has Name, so one row is added for Owner. layoutDs must already be set, since
        /// rows are added to it directly.
        /// </summary>
        private void PopulateShowProperties()
        {
            AlfaDataSet listTest = ExecuteQuery(reportDef.Query, "");
            
            //add all the column lists to a generic list
            List<String> referencesColumnList = new List<String>();
            List<string> PropertiesNotInQuery = new List<string>();

            for (int i = 0; i < listTest.Columns.Count; i++)
            {
                referencesColumnList.Add(listTest.Columns[i]);
            }

            //first get all the row columns except the reference as the reference is the dataset ID
            for (int i = 0; i < referencesColumnList.Count; i++)
            {
                Boolean exists = false;
                for (int j = 0; j < layoutDs.Count; j++)
                {
                    if (referencesColumnList[i] == layoutDs[j][0].Datum.ToString())
                    {
                        exists = true;
                    }
                }

                if (!exists)
                {
                    PropertiesNotInQuery.Add(referencesColumnList[i]);
                }
            }

            //next add the new rows to the layout def
            for (int i = 0; i < PropertiesNotInQuery.Count; i++)
            {
                // New rows get fixed defaults in columns 0 to 7. Only the name and the "Show
                // Property" type come from the query.
                AlfaDataSetRow atoadar = layoutDs.AddEmptyRow();
                atoadar.Values[0].Set(PropertiesNotInQuery[i]);
                atoadar.Values[1].Set("Show Property");
                atoadar.Values[2].Set("False"); //exclude from fact analysis
                atoadar.Values[3].Set("False"); //turn off charts
                atoadar.Values[4].Set("True"); //show in classic view
                atoadar.Values[5].Set("False"); //hide from quality property drop down
                atoadar.Values[6].Set("");
                atoadar.Values[7].Set("");
            }
        }

        /// <summary>
        /// Chooses the AQL or native SQL path from the query text. anInstructions is used only on
        /// the native path.
        /// </summary>
        private AlfaDataSet ExecuteQuery(string anSql, string anInstructions)
        {
            // Check if query is an AQL or native SQL query.
            if (AlfaSqlParser.IsAQL(anSql))
            {
                return ExecuteBriritorQuery(anSql);
            }
            else
            {
                return ExecuteNativeQuery(anSql, anInstructions);
            }
        }

        /// <summary>
        /// Parses the AQL with empty references, resolves the root class, and runs the query with
        /// at most 100 records. Callers here use only the column names of the result.
        /// </summary>
        private AlfaDataSet ExecuteBriritorQuery(string anSql)
        {
            // Get parsed Alphabet Query.
            anSql = AlfaSql.GetParametrizedSql(ms, anSql, AlfaReference.Empty, AlfaReference.Empty, null);

            var anAlfaSqlParser = AlfaSqlParser.GetParser(anSql, ms);
            var anAlfaSqlQuery = anAlfaSqlParser.CreateQuery(anSql);

            if ((anAlfaSqlQuery == null) || (anAlfaSqlQuery.SearchRoot == null))
            {
                throw new AlfaSolutionException(Tr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again."));
            }

            AlfaClass anAlphaClass = null;

            if (anAlfaSqlQuery.IsStandardQuery)
            {
                // If the query is a standard query, the search root is the class name.
                anAlphaClass = ms.FindClassByName(anAlfaSqlQuery.SearchRoot.Name);
            }
            else
            {
                // If the query is a user-defined query, the search root is the alias name for the class, which is found in a different list of the query.
                anAlphaClass = ms.FindClassByName((string)anAlfaSqlQuery.ClassAliasList[anAlfaSqlQuery.SearchRoot.Name]);
            }

            if (anAlphaClass == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found."), anAlfaSqlQuery.SearchRoot.Name));
            }

            anAlfaSqlQuery.PrepareSearchRoot(anAlphaClass);
            anAlfaSqlQuery.Mandates = ms.Context.UserMandateMask;
            anAlfaSqlQuery.MaxRecCount = 100;

            AlfaQueryParamArray parameters = new AlfaQueryParamArray();

            parameters = anAlfaSqlQuery.GetParameters();

            // Every query item that depends on a parameter is removed, so the query can run
            // without parameter values.
            for (int i = 0; i < parameters.Count; i++)
            {
                var parameter = parameters[i];
                for (int j = 0; j < parameter.Parameters.Count; j++)
                {
                    string replacementParameter = parameter.Parameters[j];
                    anAlfaSqlQuery.RemoveItemsByParameter(replacementParameter);
                }
            }


            // Automatic info is turned off. When the result comes back without info, it is built
            // from the column names below.
            anAlfaSqlQuery.AutoDSInfo = false;

            AlfaDataSet dataSet = ms.GetDataSet(anAlfaSqlQuery);

            // Verify if the query result have DS.Info.
            if (dataSet.Info == null)
            {
                dataSet.Info = new AlfaDataSetInfo();
                for (int i = 0; i < dataSet.Columns.Count; i++)
                {
                    dataSet.Info.CreateColInfo(dataSet.Columns[i], i);
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Runs the native SQL. The first result column is treated as the row ID: it becomes each
        /// row's reference and is then removed. Example: SELECT ID, Name, Owner leaves the columns
        /// Name and Owner, so the ID never becomes a "Show Property" row.
        /// </summary>
        private AlfaDataSet ExecuteNativeQuery(string anSql, string anInstructions)
        {
            AlfaNativeSql nativeSql = new AlfaNativeSql(anSql, anInstructions);

            NativeSqlParser parser = new NativeSqlParser(ms);
            parser.Parse(anSql, false);

            NativeSqlParamArray anArray = parser.GetParams();

            parser.SetVars(nativeSql, anArray, AlfaReference.Empty, AlfaReference.Empty);

            anSql = nativeSql.Statement;

            AlfaDataSet dataset = ms.GetDataSetSql(nativeSql, -1);

            if (dataset.Columns.Count >= 1)
            {
                for (int i = 0; i < dataset.Count; i++)
                {
                    dataset[i].Reference = new AlfaReference(dataset[i][0].ToString());    // Set reference into the Dataset
                }
                dataset.RemoveColumn(0);    //Remove ID colummn from dataset
            }
            // The default info is created after the ID column is removed, so it covers only the
            // remaining columns.
            dataset.CreateDefaultInfo();

            return dataset;
        }

        /// <summary>
        /// Clears the class name and the layout. A following rescan then builds everything from
        /// scratch.
        /// </summary>
        private void ResetReportDefinition(AlfaView aView)
        {
            reportDef.ClassName = string.Empty;
            layoutDs = null;
        }

        /// <summary>
        /// Sets column 2 to false on every row. AddShowPropertiesOnRefresh fills that column from
        /// IsExcludedInFactorAnalysis, so this includes every row in the factor analysis.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSelectAllProps(IAlfaView aView, IAlfaControl aBtn)
        {
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            foreach (AlfaDataSetRow row in layoutDs.Rows)
            {
                row[2].Set(new AlfaBoolValue(false));
            }
        }

        /// <summary>
        /// Sets column 2 to true on every row, which marks all rows as excluded from the factor
        /// analysis.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUnselectAllProps(IAlfaView aView, IAlfaControl aBtn)
        {
            if (AlfaDataSet.IsNullOrEmpty(layoutDs))
            {
                return;
            }

            foreach (AlfaDataSetRow row in layoutDs.Rows)
            {
                row[2].Set(new AlfaBoolValue(true));
            }
        }

        //Button on Data Quality Report to Add Missing properties from Query
        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnRefreshProperties(IAlfaView aView, IAlfaControl aBtn)
        {
            var iaAlfaView = (AlfaView)aView;

            // Unlike RescanClassProperties, this keeps the current rows, their order and their
            // settings. It only drops rows the class no longer has and appends new ones. Nothing
            // is done while layoutDs is null.
            if (layoutDs == null)
            {
                return;
            }
            RescanClassDefinition();
        }

        /// <summary>
        /// Merges the current layout with a fresh one built from the query's class, matching rows
        /// by their column 0 name. Rows with no match in the fresh set are deleted, and whatever
        /// their type, fresh rows not yet present are appended at the end. Example: the current
        /// rows are C,A,B and the class now yields A,C,D, which gives C,A,D, and then missing query
        /// columns are added.
        /// </summary>
        public void RescanClassDefinition()
        {
            // First, get AlfaClass from the query
            AlfaClass anAlphaClass = GetClassFromQuery(reportDef.Query);
            reportDef.ClassName = anAlphaClass.Name;

            // The class is looked up again by the name just taken from the query, and the fresh
            // layout is built from that lookup.
            var alfaClass = ms.FindClassByName(reportDef.ClassName);

            AlfaDataSet newLayoutDs = reportDef.CreatePropsDataSet(ms, alfaClass);

            List<AlfaDataSetRow> rowsToAdd = new List<AlfaDataSetRow>();
            List<AlfaDataSetRow> rowsToDelete = new List<AlfaDataSetRow>();

            for (int layoutRowIndex = 0; layoutRowIndex < layoutDs.Rows.Count; layoutRowIndex++)
            {
                var itExists = false;
                for (int layoutNewDsRowIndex = 0; layoutNewDsRowIndex < newLayoutDs.Rows.Count; layoutNewDsRowIndex++)
                {
                    if (layoutDs.Rows[layoutRowIndex][0].Datum.ToString().Equals(newLayoutDs.Rows[layoutNewDsRowIndex][0].Datum.ToString()))
                    {
                        itExists = true;
                    }
                }

                if (!itExists)
                {
                    rowsToDelete.Add(layoutDs.Rows[layoutRowIndex]);
                }
            }

            // Deletion happens after the scan. Removing rows while iterating by index would skip
            // the row after each one removed.
            foreach (var rowToDelete in rowsToDelete)
            {
                layoutDs.Rows.Remove(rowToDelete);
            }

            for (int newLayoutRowIndex = 0; newLayoutRowIndex < newLayoutDs.Rows.Count; newLayoutRowIndex++)
            {
                var itExists = false;
                for (int layoutRowIndex = 0; layoutRowIndex < layoutDs.Rows.Count; layoutRowIndex++)
                {
                    if (newLayoutDs.Rows[newLayoutRowIndex][0].Datum.ToString().Equals(layoutDs.Rows[layoutRowIndex][0].Datum.ToString()))
                    {
                        itExists = true;
                    }
                }

                if (!itExists)
                {
                    rowsToAdd.Add(newLayoutDs.Rows[newLayoutRowIndex]);
                }
            }

            foreach (var rowToAdd in rowsToAdd)
            {
                layoutDs.AddRow(rowToAdd, true);
            }
            AddShowPropertiesOnRefresh(layoutDs);
        }

        //defaults properties not found in refreshed records to new view properties.
        private void AddShowPropertiesOnRefresh(AlfaDataSet layoutDs)
        {
            AlfaDataSet listTest = ExecuteQuery(reportDef.Query, "");             

            //add all the column lists to a generic list
              List<string> referencesColumnList = new List<string>();
              List<string> PropertiesNotInQuery = new List<string>();

              for (int i = 0; i < listTest.Columns.Count; i++)
              {
                  referencesColumnList.Add(listTest.Columns[i]);
              }

                //first get all the row columns except the reference as the reference is the dataset ID
              for (int i = 0; i < referencesColumnList.Count; i++)
              {
                  Boolean exists = false;
                  for (int j = 0; j < layoutDs.Count; j++)
                  {
                      if (referencesColumnList[i] == layoutDs[j][0].Datum.ToString())
                      {
                          exists = true;
                      }
                  }

                  if (!exists)
                  {
                      PropertiesNotInQuery.Add(referencesColumnList[i]);
                 }
            }

                //next add the new rows to the layout def
                for (int i = 0; i < PropertiesNotInQuery.Count; i++)
                {
                    AlfaDataSetRow atoadar = layoutDs.AddEmptyRow();
                    atoadar.Values[0].Set(PropertiesNotInQuery[i]);
                    atoadar.Values[1].Set("Show Property");
                    atoadar.Values[3].Set("True");
                    atoadar.Values[4].Set("False");
                    atoadar.Values[5].Set("False"); //hide from quality property drop down
                    atoadar.CreateCellInfo(4, true).ReadOnly = true;
                    atoadar.CreateCellInfo(3, true).ReadOnly = true;

                    Boolean IsPropertyFoundInXML = false;
                    if (config != null)
                    {
                        foreach (DataQualityFieldDef def in config.DataQualityFields.DataQualityFieldDef)
                        {
                            if (def.DisplayFieldType == "Show Property")
                            {
                                // If config holds several "Show Property" entries with the same
                                // name, the last one's values remain.
                                if (def.Name == PropertiesNotInQuery[i])
                                {
                                    atoadar.Values[2].Set(def.IsExcludedInFactorAnalysis);//exclude from fact analysis
                                    atoadar.Values[6].Set(def.EditableCaption);
                                    atoadar.Values[7].Set(def.ResolutionHint);
                                    atoadar.Values[8].Set(def.ResolutionView);
                                    atoadar.Values[9].Set(def.Caption);
                                    IsPropertyFoundInXML = true;
                                }
                            }
                        }
                    }
                    if (!IsPropertyFoundInXML)
                    {
                        atoadar.Values[2].Set("False");
                        atoadar.Values[6].Set("");
                        atoadar.Values[7].Set("");
                        atoadar.Values[8].Set("");
                        atoadar.Values[9].Set("");
                    }
                }
        }

        /// <summary>
        /// Resolves the class from the query without running it for AQL. A native query has to be
        /// run, as shown below.
        /// </summary>
        private AlfaClass GetClassFromQuery(string aSql)
        {
            if (!AlfaSqlParser.IsAQL(aSql))
            {
                return GetClassFromNativeQuery(aSql);
            }

            return GetClassFromBriritorQuery(aSql);
        }

        /// <summary>
        /// Follows the same parsing steps as ExecuteBriritorQuery but stops after resolving the
        /// class. It throws when the query does not parse or the class is unknown.
        /// </summary>
        private AlfaClass GetClassFromBriritorQuery(string aSql)
        {
            // Get parsed Alphabet Query.
            aSql = AlfaSql.GetParametrizedSql(ms, aSql, AlfaReference.Empty, AlfaReference.Empty, null);

            var anAlfaSqlParser = AlfaSqlParser.GetParser(aSql, ms);
            var anAlfaSqlQuery = anAlfaSqlParser.CreateQuery(aSql);

            if ((anAlfaSqlQuery == null) || (anAlfaSqlQuery.SearchRoot == null))
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("An error has occurred starting the Briritor query. Please try to run the Briritor query again.", true));
            }

            string className;

            if (anAlfaSqlQuery.IsStandardQuery)
            {
                // If the query is a standard query, the search root is the class name.
                className = anAlfaSqlQuery.SearchRoot.Name;
            }
            else
            {
                // If the query is a user-defined query, the search root is the alias name for the class, which is found in a different list of the query.
                className = (string)anAlfaSqlQuery.ClassAliasList[anAlfaSqlQuery.SearchRoot.Name];
            }

            AlfaClass anAlphaClass = ms.FindClassByName(className);

            if (anAlphaClass == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class {0} has not been found.", true), className));
            }

            return anAlphaClass;
        }

        /// <summary>
        /// Runs the native query and takes the class from the first row whose column 0 value is a
        /// non-empty reference. A query that returns no such row throws, so it cannot be used to
        /// pick a class.
        /// </summary>
        private AlfaClass GetClassFromNativeQuery(string aSql)
        {
            AlfaNativeSql oNativeSql = new AlfaNativeSql(aSql, string.Empty);

            NativeSqlParser parser = new NativeSqlParser(ms);
            parser.Parse(aSql, false);

            NativeSqlParamArray anArray = parser.GetParams();

            parser.SetVars(oNativeSql, anArray, AlfaReference.Empty, AlfaReference.Empty);

            aSql = oNativeSql.Statement;

            var dataset = ms.GetDataSetSql(oNativeSql, -1);

            var reference = dataset.Rows.Cast<AlfaDataSetRow>()
                                .Select(row => new AlfaReference(row[0].ToString()))
                                .FirstOrDefault(r => !r.IsEmpty);

            if (AlfaReference.IsNullOrEmpty(reference))
            {
                throw new AlfaSolutionException(ExtensionsTr.Translate("It was not possible to get the class reference from the native SQL query.", true));
            }

            var anAlphaClass = ms.FindClassById(reference.ClassId);

            if (anAlphaClass == null)
            {
                throw new AlfaSolutionException(string.Format(ExtensionsTr.Translate("Class for reference {0} has not been found.", true), reference));
            }

            return anAlphaClass;
        }

        /// <summary>
        /// New Properties.xml implementation
        /// </summary>
        #region New properties.xml implementation
        protected override void RescanTree(AlfaPresentationDesignTree aTree, Object aSelObj)
        {
            //handle no default definition in the meta before the onenter view
            try
            {
                // An initial editable definition is built only when there is no saved XML, there
                // is a layout, and the editable definition has no ordered fields yet. If
                // controlDef is null, this throws, and the message goes into errors.
                if (controlDef.XmlDef.IsEmptyOrNull() && !AlfaDataSet.IsNullOrEmpty(layoutDs) && reportDefEditable.OrderedFields.Count <=0)
                {
                    reportDefEditable = reportDef.CreateInitialEditableClassViewObj(layoutDs);
                }

                //new instance to work with, not shared
                _optionsDesignerHandler = new EditableClassViewOptionsDesignerHandler(this, reportDefEditable, reportDefEditable.FieldsWithOptionsFilter);

                //Only reference and role type rows are passed on to the design time properties
                AlfaDataSet lockedLayoutDs = new AlfaDataSet();
                // The filtering below removes rows from lockedLayoutDs, not from layoutDs, so the
                // grid keeps all its rows.
                lockedLayoutDs.CopyFrom(layoutDs);

                List<AlfaDataSetRow> rowsToRemove = new List<AlfaDataSetRow>();
                for (int i = 0; i < lockedLayoutDs.Rows.Count; i++)
                {
                    // Column 1 holds the display field type. Rows of any other type are collected
                    // for removal.
                    string displayFieldType = lockedLayoutDs.Rows[i][1].Datum.ToString();
                    if (displayFieldType != "Reference" && displayFieldType != "RoleType")
                    {
                        rowsToRemove.Add(lockedLayoutDs.Rows[i]);
                    }
                }
                // Rows are removed after the scan, so the index loop above does not skip any.
                rowsToRemove.ForEach(delegate (AlfaDataSetRow row) { lockedLayoutDs.Rows.Remove(row); });

                reportDefEditable.InitDesignTimeProperties(lockedLayoutDs, viewDef, ms);
                _optionsDesignerHandler.RescanTree(aTree, aSelObj);
            }
            catch (Exception ex)
            {
                // Errors are collected only. The tree rescan stops at the failing step without a
                // visible message.
                errors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Passes the call to the options handler that RescanTree created, so it must follow a tree
        /// rescan.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            _optionsDesignerHandler.SetPropertyGridObject(aNode);
        }
        #endregion

        #region ReportQueryDescriptor Class
        /// <summary>
        /// The object edited in the query property grid. It starts from the designer's current
        /// query and writes changed query text back into the designer's reportDef. The AQL selector
        /// lists the classes from the class group mapping.
        /// </summary>
        private class ReportQueryDescriptor : ReportQueryBaseDescriptor
        {
            private DataQualityReportWebDesigner _parent;

            /// <summary>
            /// The grid edits a query object holding the designer's report query; a changed query
            /// is written back to the designer's definition (ChangeMember).
            /// </summary>
            public ReportQueryDescriptor(DataQualityReportWebDesigner parent, IAlfaPropertyGrid aGrid)
                : base(aGrid, new ReportQueryDef { Query = parent.reportDef?.Query })
            {
                // The descriptor keeps the designer so ChangeMember can reach its private
                // reportDef.
                _parent = parent;
            }

            /// <summary>
            /// The base class applies the change first. For the three query members, the new text
            /// is then copied into reportDef.Query, and OnGetQuery later sees that it differs from
            /// the view and rescans.
            /// </summary>
            public override bool ChangeMember(AlfaMemberDescriptor md, Object aVal)
            {
                DataQualityReportWebDesigner _editor = _parent as DataQualityReportWebDesigner;
                bool result = base.ChangeMember(md, aVal);
                if (md.Name == "NativeSqlEditor" || md.Name == "AQLEditor" || md.Name == "Query")
                {
                    string newQuery = (string)aVal;
                    if (newQuery != _editor.reportDef.Query)
                    {
                        _editor.reportDef.Query = newQuery;
                    }
                }
                return result;
            }

            public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
            {
                // The AQL editor offers only the mapped class names, sorted, so queries can be
                // built only on classes enabled for these reports. Other selectors get null.
                if (pd.Name == "AQLEditor")
                {
                    ClassGroupMap map = new ClassGroupMap();
                    map = ClassGroupMapping();

                    AlfaStrArray classes = new AlfaStrArray();
                    map.ClassGroupMapping.ForEach(delegate (ClassGroup a) {classes.Add(a.ClassName); });
                    classes.Sort();
                    return classes;
                }
                return null;
            }

            /// <summary>
            /// Reads the "AugmentedAIClassGroupMapping" XML object through the runtime model
            /// source's view manager and deserializes it. It is read again on every call, both for
            /// getParentGroup and for the selector.
            /// </summary>
            public static ClassGroupMap ClassGroupMapping()
            {
                AlfaXmlObject classGroupMappingObj = AlfaRunTimeEnv.ModelSource.ViewManager.GetXmlObjectDef("AugmentedAIClassGroupMapping");
                ClassGroupMap con = new ClassGroupMap();
                XmlSerializer ser = new XmlSerializer(typeof(ClassGroupMap));

                //Using stream to dispose the stream
                using (System.IO.Stream stream = FileHelper.GetStreamFromString(classGroupMappingObj.XmlDef))
                {
                    con = (ClassGroupMap)ser.Deserialize(stream);
                }
                return con;
            }
        }
        #endregion
    }
}
