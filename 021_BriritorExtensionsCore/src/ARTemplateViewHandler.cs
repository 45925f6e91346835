/*
 * Builds and runs a report view that ranks the columns of a query result by variance and draws one
 * chart for each of the top-ranked columns. CreateView lays out the view: a parameters panel with
 * include/exclude combo boxes and buttons, and a flow panel holding one template chart panel.
 * OnEnterView reads the report definition XML stored on that flow panel, publishes its settings as
 * view globals and clones the template panel once per chart, tagging each clone with its position.
 * OnGetPresentationData reloads the data and reruns the analysis only when called for position 0;
 * other positions reuse the field state from that call. The include and exclude handlers flip the
 * display flags and the soft-exclusion flags, then save the whole definition back to the stored
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using System.IO;
using PrideRen;
using ZendeLin;
using FenmeTo;
using ITPlanSolution;
using Briritor.Extensions.Helpers;
using QuanoLix.Utilities;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML;

namespace Briritor.Extensions.Core
{
    /// <summary>
    /// View handler for the analysis report. Its fields hold state between OnEnterView, the
    /// presentation callbacks and the button handlers, so each instance serves one report view.
    /// </summary>
    public class ARTemplateViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate
    {
        #region Protected Declarations
        /// <summary>
        /// Data set loaded when the panel at position 0 asks for data. DoVarianceAnalysis trims it
        /// in place, and both chart builders read display values from it.
        /// </summary>
        protected AlfaDataSet varianceDataSet;
        /// <summary>
        /// Copy of varianceDataSet taken before any analysis. DoFactorAnalysis fills in indicator
        /// values, drops sparse rows and columns, and turns text into ordinal numbers in this set.
        /// CreateCategoricalchart reads its cells at the same row and column positions as
        /// varianceDataSet.
        /// </summary>
        protected AlfaDataSet factorDataSet;
        /// <summary>
        /// Definition deserialized in OnEnterView. The include and exclude handlers change its
        /// fields, and WriteReportDef saves the whole object back to the stored report.
        /// </summary>
        protected AugmentedReportsXMLDef reportDefxml;
        /// <summary>
        /// Property rows loaded from the definition for factor analysis. Each row's Tag holds an
        /// AlfaQueryProperty. Rows are matched on the "Property" column, and column 1 holds the
        /// value type that FillString and EliminateAndSetDefault switch on.
        /// </summary>
        protected AlfaDataSet variancePropertiesDS;
        /// <summary>
        /// Property caption table rebuilt on each OnEnterView. Code elsewhere reads it by position:
        /// 0 is the property name, 1 is the kind (such as "Indicator" or "RoleType"), and 3 is the
        /// caption.
        /// </summary>
        protected AlfaDataSet Translateds;
        /// <summary>
        /// Number of bars in the numeric histogram drawn by CreateLinechart. It also sets the
        /// bucket width.
        /// </summary>
        protected int NumberOfBuckets;
        /// <summary>
        /// Height and width given to every cloned chart panel in PopulatePresentations.
        /// </summary>
        protected int chartHeight;
        protected int chartWidth;
        /// <summary>
        /// Analysed columns in display order: visible entries first, then by descending variance. A
        /// chart panel's position is used as an index into this list to choose its column.
        /// </summary>
        private List<ColumnVariance> ColumnVarianceSortedList;
        /// <summary>
        /// Built in DoFactorAnalysis and keyed by indicator type reference. The first map holds the
        /// visualization. The second holds the positions, in the property list, of every property
        /// of that type. FillIndicators uses those positions as data set column indexes.
        /// </summary>
        private IDictionary<AlfaReference, IndicatorVisualization> IndicatorVisualizationsHash;
        private IDictionary<AlfaReference, ICollection<int>> IndicatorColumnsHash;
        protected AlfaReport alfaReport;
        /// <summary>
        /// Helper that loads property rows from the definition and adds class properties, role
        /// types and indicators to Translateds.
        /// </summary>
        private AugmentedReportDef reportDef = new AugmentedReportDef();
        #endregion

        #region AR View Generation
        /// <summary>
        /// Runs when the view is entered. It prepares everything that the presentation callbacks
        /// and combo box callbacks read later. Any exception is recorded in the view's error state
        /// instead of being thrown.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        override public void OnEnterView(PrideRen.IAlfaView aView)
        {
            // A view that already carries an error is left untouched, so the earlier error is not
            // overwritten.
            if (aView.ErrorState.IsError)
            {
                return;
            }
            try
            {
                // Reads the definition XML from the view's root control. The false flag makes
                // ReadReportDef also log the raw XML.
                reportDefxml = ReadReportDef(aView.ViewDef, false);

                // Makes "ID" the first field by inserting a property entry at position 0 when
                // another field is first. DoVarianceAnalysis and FillString start their column
                // loops at 1.
                if (reportDefxml.augmentedReportsFields.augmentedReportsFieldDef[0].Name != "ID")
                    reportDefxml.augmentedReportsFields.augmentedReportsFieldDef.Insert(0, new AugmentedReportsFieldDef { Caption = "ID", DisplayFieldType = "String", EditableCaption = "ID", FieldType = "Property", IsExcludedInFactorAnalysis = false, IsSoftExcludedInFactorAnalysis = false, Name = "ID", Reference = "0-0-0" });

                // Set before the globals are cleared. DeletePreviousSessionVariables does not
                // reset this key, so the value stays.
                aView.Activator.Globals["AugmentedAIReportDefXml"] = reportDefxml;

                // Must run before the new values are written below. Running it afterwards would
                // null NumberOfBuckets, the chart sizes, topRecords and the other keys again.
                DeletePreviousSessionVariables(aView);
                // Property rows for factor analysis. GetDataSet uses them as the query's shown
                // properties, and the elimination and string passes look up column types in them.
                variancePropertiesDS = reportDef.LoadFromConfig(reportDefxml, AugmentedReportDef.AnalysisType.FactorAnalysis);

                // The columns are added in a fixed order because captions are later read by
                // position: 0 for name, 1 for kind, 3 for caption.
                Translateds = new AlfaDataSet(string.Empty, string.Empty);
                AlfaClass alfaClass = Cntx.ModelSource.FindClassByName(reportDefxml.ClassName);
                aView.Activator.Globals["AIARCulture"] = Cntx.ModelSource.MMCulture.ToString();
                Translateds.AddColumn("Property", QuanoLix.AlfaValueType.String, false);
                Translateds.AddColumn("Type", QuanoLix.AlfaValueType.String, false);
                Translateds.AddColumn("Exclude", QuanoLix.AlfaValueType.Boolean, false);
                Translateds.AddColumn("Caption", QuanoLix.AlfaValueType.String, false);
                Translateds.AddColumn("OriginalCaption", QuanoLix.AlfaValueType.String, false);
                Translateds.AddColumn("SoftExclude", QuanoLix.AlfaValueType.Boolean, false);
                // Class properties are added first, then role types and indicators, so Translateds
                // ends up with a row for every property the report can show.
                reportDef.AddClassPropertiesToPropsDataSet(Cntx.ModelSource, Translateds, alfaClass);
                reportDef.AddRoleTypesAndIndicatorsToPropDataSet(Cntx.ModelSource, Translateds, alfaClass, true);

                // Number of chart panels to create. It also caps how many entries
                // IncludeComboBoxData lists.
                int numberOfViewsVariance = Convert.ToInt32(reportDefxml.NumberOfViewsVariance);
                NumberOfBuckets = Convert.ToInt32(reportDefxml.NumberOfBuckets);
                chartHeight = Convert.ToInt32(reportDefxml.chartHeight);
                chartWidth = Convert.ToInt32(reportDefxml.chartWidth);
                // Stored unconverted from the definition, unlike the field set above, which holds
                // the converted integer.
                aView.Activator.Globals["NumberOfBuckets"] = reportDefxml.NumberOfBuckets;
                aView.Activator.Globals["NumberOfDetailsViews"] = Convert.ToInt32(reportDefxml.NumberOfViewsFactor);
                aView.Activator.Globals["ARDetailViewCaption"] = reportDefxml.DetailViewCaption;
                aView.Activator.Globals["ARDetailViewDesc"] = reportDefxml.DetailViewDesc;
                aView.Activator.Globals["ARObjectViewCaption"] = reportDefxml.ObjectViewCaption;
                aView.Activator.Globals["ARObjectViewDesc"] = reportDefxml.ObjectViewDesc;
                aView.Activator.Globals["chartHeight"] = reportDefxml.chartHeight.ToString();
                aView.Activator.Globals["chartWidth"] = reportDefxml.chartWidth.ToString();
                aView.Activator.Globals["variancePropertiesDS"] = variancePropertiesDS;

                //adding topRecords
                aView.Activator.Globals["topRecords"] = reportDefxml.topRecords.ToString();
                aView.Activator.Globals["AITranslateds"] = Translateds;


                // With zero or fewer charts no clones are made, and the template panel stays as
                // CreateView defined it.
                if (numberOfViewsVariance > 0)
                    PopulatePresentations((AlfaView)aView, numberOfViewsVariance);
            }
            catch (Exception e)
            {
                // The exception is recorded on the view and not rethrown, so the framework shows
                // the error state instead.
                aView.ErrorState.Set(e, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// Resets to null every view global that this handler and related views use, so values from
        /// an earlier visit are not read during the new one.
        /// </summary>
        private void DeletePreviousSessionVariables(IAlfaView aView)
        {
            aView.Activator.Globals["colSelectList"] = null;
            aView.Activator.Globals["filterTableNumericDS"] = null;
            aView.Activator.Globals["filterTableDS"] = null;
            aView.Activator.Globals["SelectedColumnName"] = null;
            aView.Activator.Globals["SelectedColumnValue"] = null;
            aView.Activator.Globals["AugmentedAISortedList"] = null;
            aView.Activator.Globals["ARDetailViewCaption"] = null;
            aView.Activator.Globals["ARDetailViewDesc"] = null;
            aView.Activator.Globals["ARObjectViewCaption"] = null;
            aView.Activator.Globals["ARObjectViewDesc"] = null;
            aView.Activator.Globals["NumberOfBuckets"] = null;
            aView.Activator.Globals["chartHeight"] = null;
            aView.Activator.Globals["chartWidth"] = null;
            aView.Activator.Globals["AugmentedAIDatasetClassName"] = null;
            aView.Activator.Globals["variancePropertiesDS"] = null;
            aView.Activator.Globals["topRecords"] = null;
            aView.Activator.Globals["AITranslateds"] = null;
            aView.Activator.Globals["AIARCulture"] = null;
        }

        /// <summary>
        /// Replaces the template panel "AugmentedAIReportsPanel" with aNumberOfControls copies at
        /// the same place among its siblings. For example, a count of 3 on a container with Id "C"
        /// gives controls "C_0", "C_1" and "C_2", with TabIndex 1, 2 and 3 and tagged indexes 0, 1
        /// and 2.
        /// </summary>
        private void PopulatePresentations(AlfaView aView, int aNumberOfControls)
        {
            // If the template is gone, for instance because the clones already replaced it, the
            // method returns without changes.
            var dummyeControl = aView.FindControlByName("AugmentedAIReportsPanel");
            if (dummyeControl == null)
                return;

            IPresentationObject container = dummyeControl.Parent;
            // The template's parent may be a control or the view itself. Both expose a Controls
            // list, and without one there is nowhere to insert.
            AlfaControlArray controls = (container as AlfaControl)?.Controls ?? (container as AlfaView)?.Controls;
            if (controls == null)
                return;

            // The position is taken before removal, so the clones fill the slot the template held.
            int index = controls.IndexOf(dummyeControl);
            controls.RemoveAt(index);

            var templateDef = dummyeControl.ControlDef;

            AlfaControl[] children = Enumerable.Range(0, aNumberOfControls)
            .Select(anIndex =>
            {
                var controlDef = new AlfaControlDef();
                // Each clone's definition starts from the template's, including its child
                // presentation control, and then gets its own tab order.
                controlDef.Set(templateDef);
                controlDef.TabIndex = anIndex + 1;

                // Invariant culture keeps the numeric id suffix free of locale digits or
                // separators.
                return new AlfaControl(aView, controlDef, container.Id + "_" + anIndex.ToString(System.Globalization.CultureInfo.InvariantCulture))
                {
                    Width = chartWidth,
                    Height = chartHeight,
                    Parent = container,
                    Tag = new ControlIndex { index = anIndex }
                };
            })
            .ToArray();

            controls.InsertRange(index, children);
            FileHelper.WriteLogs("PopulatePresentations - Count " + aNumberOfControls.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
        }

        /// <summary>
        /// Builds the view definition for a report and stores it on the report twice, as the object
        /// and as serialized XML. The layout is a collapsible parameters panel docked at the top
        /// and a flow panel filling the rest, which holds the template chart panel with a
        /// BusinessGraphics presentation bound to the presentation object PO1.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            // View - AI container
            AlfaViewDef viewDef = new AlfaViewDef()
            {
                HasCancelButton = false,
                HasOKButton = false,
                HasObjectCaption = true,
                HasActionButton = false,
                HasCaptionBar = false,
                HasDeleteButton = false,
                HasToolBar = false,
                HasDetachButton = false,
                HasEditButton = false,
                HasExportButton = false,
                HasNavigateButton = false,
                HasShowButton = false,
                HasZoomButton = false,
                CanCreateBookmark = false,
                CanCreateExpressView = false,
                IsConfigurable = false,
                Caption = Tr.TranslateMM(aReport.Caption),
                Width = 1500,
                Height = 2000,
                Name = "AugmentedAIReports_View",
                Type = AlfaViewDef.Types.GraphicView,
                DesignType = AlfaViewDef.DesignTypes.ReportView,
                ObjectViewMode = ObjectViewMode.Show,
                AssemblyClass = typeof(ARTemplateViewHandler).FullName,
                AssemblyName = typeof(ARTemplateViewHandler).Assembly.GetName().Name,
                SaveContext = true,
                OwnerTag = aReport
            };

            // Binds the OnEnterView handler method to the view's entry event.
            viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

            //Main Container Panel
            AlfaControlDef mainPanel = new AlfaControlDef()
            {
                Name = "ParametersPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "Top",
                Height = 87,
                TabIndex = 0
            };

            viewDef.Controls.Add(mainPanel);

            AlfaControlDef submitButton = new AlfaControlDef()
            {
                Name = "SubmitButton",
                Type = "Button",
                DefaultButton = true,
                Height = 20,
                Width = 100,
                Top = 20,
                Left = 548,
                TabIndex = 0,
                Caption = Tr.TranslateMM("Update"),
                Submit = true
            };
            submitButton.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            mainPanel.Controls.Add(submitButton);

            // Names the controls linked to the exclude combo box: the presentation control and the
            // Exclude and Include buttons.
            AlfaStrArray list = new AlfaStrArray();
            list.Add("AugmentedAIReportsPresentationControl");
            list.Add("Exclude");
            list.Add("Include");

            AlfaControlDef excludeComboBox = new AlfaControlDef()
            {
                Name = "ExcludeComboBox",
                Type = "CheckedComboBox",
                DefaultButton = false,
                Height = 26,
                Width = 168,
                Top = 22,
                Left = 26,
                TabIndex = 0,
                Caption = ExtensionsTr.Translate("Ad-Hoc Excluded Measures", true),
                Submit = false,
                Hint = ExtensionsTr.Translate("Select the measures in this combo box that you wish to reintroduce to the portfolio diagnostics assessment and click the Reinclude button.", true),
                MasterNames = list
            };
            // The entries come from ExcludeComboBoxData, which lists the columns currently hidden
            // from display.
            excludeComboBox.Methods.Add(new AlfaMethod("ExcludeComboBoxData", "OnGetControlData"));
            mainPanel.Controls.Add(excludeComboBox);

            AlfaStrArray list3 = new AlfaStrArray();
            list3.Add("AugmentedAIReportsPresentationControl");
            list3.Add("Exclude");
            list3.Add("Include");

            AlfaControlDef includeComboBox = new AlfaControlDef()
            {
                Name = "IncludeComboBox",
                Type = "CheckedComboBox",
                DefaultButton = false,
                Height = 26,
                Width = 168,
                Top = 22,
                Left = 224,
                TabIndex = 0,
                Caption = ExtensionsTr.Translate("Critical Measures", true),
                Hint = ExtensionsTr.Translate("Shows the list of measures resulting from the variance analysis of portfolio diagnostics. Select measures in this combo box you consider irrelevant for the portfolio diagnostics assessment and click the button Exclude.", true),
                Submit = false,
                MasterNames = list3
            };
            // The entries come from IncludeComboBoxData, which lists the top-ranked visible
            // columns.
            includeComboBox.Methods.Add(new AlfaMethod("IncludeComboBoxData", "OnGetControlData"));
            mainPanel.Controls.Add(includeComboBox);

            AlfaStrArray list1 = new AlfaStrArray();
            list1.Add("AugmentedAIReportsPresentationControl");
            AlfaControlDef includeButton = new AlfaControlDef()
            {
                Name = "Include",
                Type = "Button",
                DefaultButton = false,
                Height = 18,
                Width = 97,
                Top = 60,
                Left = 52,
                TabIndex = 0,
                Caption = ExtensionsTr.Translate("Reinclude", true),
                Submit = false,
                Hint = ExtensionsTr.Translate("Select the measures in the Ad-Hoc Excluded Measures combo box that you wish to reintroduce to the portfolio diagnostics assessment and click the button.", true),
                MasterNames = list1
            };
            // The Reinclude button reads its selection from ExcludeComboBox through
            // IncludeComboBoxSubmit. The handler names follow what the action does to the measure,
            // not the combo box they read from.
            includeButton.Methods.Add(new AlfaMethod("IncludeComboBoxSubmit", "OnButtonClick"));
            mainPanel.Controls.Add(includeButton);

            AlfaStrArray list2 = new AlfaStrArray();
            list2.Add("AugmentedAIReportsPresentationControl");
            AlfaControlDef excludeButton = new AlfaControlDef()
            {
                Name = "Exclude",
                Type = "Button",
                DefaultButton = false,
                Height = 18,
                Width = 97,
                Top = 60,
                Left = 256,
                TabIndex = 0,
                Caption = ExtensionsTr.Translate("Exclude", true),
                Submit = false,
                Hint = ExtensionsTr.Translate("Select the measures in the Critical Measures combo box that you consider irrelevant for the portfolio diagnostics assessment and click the button.", true),
                MasterNames = list2
            };
            // The Exclude button reads its selection from IncludeComboBox through
            // ExcludeComboBoxSubmit.
            excludeButton.Methods.Add(new AlfaMethod("ExcludeComboBoxSubmit", "OnButtonClick"));
            mainPanel.Controls.Add(excludeButton);

            // Flow Panel for presentations
            AlfaControlDef presentationsContainer = new AlfaControlDef()
            {
                Name = "AugmentedAIReportsPresentationsContainer",
                Type = "FlowPanel",
                Dock = "Fill",
                Height = 1500,
                Left = 5,
                Top = 88,
                Width = 1500,
                TabIndex = 0
            };


            // This flow panel is the first top-level control whose type GetRootControlDef accepts,
            // because the parameters panel before it is a plain Panel. Its XmlDef is where the
            // report definition is read from and written to.
            viewDef.Controls.Add(presentationsContainer);

            // Panel that have collapsable area, that also be used as place holder to instance X number of presentations
            AlfaControlDef mainPresentationPanel = new AlfaControlDef()
            {
                Name = "AugmentedAIReportsPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "None",
                Height = 326,
                Left = 5,
                Top = 5,
                Width = 424,
                TabIndex = 1,
            };
            // The template panel's name is what PopulatePresentations looks up. It is replaced by
            // numbered clones when the view is entered.
            presentationsContainer.Controls.Add(mainPresentationPanel);

            // The Source "PO1" matches the presentation object defined below, which sets the
            // toolbar and button options for every chart.
            AlfaControlDef presentationControl = new AlfaControlDef()
            {
                Name = "AugmentedAIReportsPresentationControl",
                Type = "Presentation",
                SubType = "BusinessGraphics",
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = "PO1",
                Height = 300,
                Width = 400,
                Top = 10,
                Left = 10,
                TabIndex = 2,
            };
            // Each clone's presentation calls OnGetPresentationData to get its chart.
            presentationControl.Methods.Add(new AlfaMethod("OnGetPresentationData", "OnGetPresentationData"));
            mainPresentationPanel.Controls.Add(presentationControl);

            AlfaPresentationDef po1 = new AlfaPresentationDef
            {
                Name = "PO1",
                HasActionButton = false,
                HasDeleteButton = false,
                HasEditButton = false,
                HasShowButton = true,
                HasExportButton = false,
                HasNavigateButton = true,
                HasToolBar = true,
                HasCaptionBar = false,
                HasZoomButton = false
            };

            viewDef.PresentationObjects.Add(po1);

            // Both forms are set: the object for immediate use and the XML text for storage.
            aReport.ViewDef = viewDef;
            aReport.View = XmlSerializableUtils.WriteXml(viewDef);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Fills the "Ad-Hoc Excluded Measures" combo box with every analysed column whose display
        /// flag is off. Column 0 holds the translated caption and column 1 the qualified name,
        /// which the submit handlers read. Before any analysis the list is empty.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void ExcludeComboBoxData(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("TranslatedName", QuanoLix.AlfaValueType.String);
            ds.AddColumn("Name", QuanoLix.AlfaValueType.String);

            foreach (var item in ColumnVarianceSortedList ?? new List<ColumnVariance>())
            {
                if (!item.isDisplay)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row[0].Set(item.colNameTranslated);
                    row[1].Set(item.colName);
                }

            }

            if (ds != null)
            {
                aCtrl.DataSet = ds;
            }
        }

        /// <summary>
        /// Reinclude: every row selected in ExcludeComboBox turns the display flag back on for the
        /// matching ranked column and clears the soft exclusion of the matching definition field.
        /// The definition is then saved, whether or not anything was selected.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void IncludeComboBoxSubmit(IAlfaView aView, IAlfaControl aCtrl)
        { //Include
            AlfaDataSet filterTableDataSet = aView.FindControl("ExcludeComboBox").DataSet;
            AlfaDataSet newfilterTableDataSet = new AlfaDataSet();
            newfilterTableDataSet.AddColumn("TranslatedName", QuanoLix.AlfaValueType.String);
            newfilterTableDataSet.AddColumn("Name", QuanoLix.AlfaValueType.String);

            foreach (var item in filterTableDataSet.Rows)
            {
                if (item.IsSelected)
                {
                    // Collects only the selected rows, so the loop below sees just the measures
                    // the user ticked.
                    newfilterTableDataSet.AddRow(item, false);
                }

            }

            if (newfilterTableDataSet != null && newfilterTableDataSet.Rows.Count > 0)
            {
                foreach (var item in newfilterTableDataSet.Rows)
                {
                    foreach (var variance in ColumnVarianceSortedList)
                    {

                        // Column 1 holds the class-qualified name. For example, class "Project"
                        // and field "Cost" give "Project.Cost", and that is matched against both
                        // colName and ClassName + "." + field name.
                        if (variance.colName == item.Values[1].ToString())
                        {
                            variance.isDisplay = true;

                        }
                        
                    }

                    foreach (var augItem in reportDefxml.augmentedReportsFields.augmentedReportsFieldDef)
                    {
                        if ((reportDefxml.ClassName + "." + augItem.Name) == item.Values[1].ToString())
                        {
                            augItem.IsSoftExcludedInFactorAnalysis = false;
                        }
                    }
                }

            }
            // The ranked list is not reordered here. IncludeComboBoxData reorders it the next time
            // it supplies data.
            WriteReportDef(aView.ViewDef, false, reportDefxml);
        }

        /// <summary>
        /// Exclude: every row selected in IncludeComboBox turns off the display flag of the
        /// matching ranked column and sets the soft exclusion of the matching definition field. The
        /// saved flag lets DoVarianceAnalysis hide the column again on later runs.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void ExcludeComboBoxSubmit(IAlfaView aView, IAlfaControl aCtrl)
        { //Exclude
            AlfaDataSet filterTableDataSet = aView.FindControl("IncludeComboBox").DataSet;

            AlfaDataSet newfilterTableDataSet = new AlfaDataSet();
            newfilterTableDataSet.AddColumn("TranslatedName", QuanoLix.AlfaValueType.String);
            newfilterTableDataSet.AddColumn("Name", QuanoLix.AlfaValueType.String);

            foreach (var item in filterTableDataSet.Rows)
            {
                if (item.IsSelected)
                {
                    newfilterTableDataSet.AddRow(item, false);
                }

            }

            if (newfilterTableDataSet != null && newfilterTableDataSet.Rows.Count > 0)
            {
                foreach (var item in newfilterTableDataSet.Rows)
                {
                    foreach (var variance in ColumnVarianceSortedList)
                    {

                        if (variance.colName == item.Values[1].ToString())
                        {
                            variance.isDisplay = false;
                            
                        }
                    }
                    foreach (var augItem in reportDefxml.augmentedReportsFields.augmentedReportsFieldDef)
                    {
                        if ((reportDefxml.ClassName + "." + augItem.Name) == item.Values[1].ToString())
                        {
                            // The flag is written to the stored definition, so the exclusion lasts
                            // beyond this view session.
                            augItem.IsSoftExcludedInFactorAnalysis = true;
                        }
                    }
                }

            }
            WriteReportDef(aView.ViewDef, false, reportDefxml);
        }

        /// <summary>
        /// Fills the "Critical Measures" combo box. It first reorders the ranked list so visible
        /// columns come first, each group by descending variance, and keeps that order in the
        /// field. It then lists the first NumberOfViewsVariance entries. For example, 5 columns
        /// with one hidden and a limit of 4 list the four visible ones.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void IncludeComboBoxData(IAlfaView aView, IAlfaControl aCtrl)
        { //Include
            ColumnVarianceSortedList = ColumnVarianceSortedList?.OrderByDescending(o => o.isDisplay).ThenByDescending(b => b.colVariance).ToList();
            // With no analysis yet, or no columns, the control's data set is left as it was.
            if (ColumnVarianceSortedList != null && ColumnVarianceSortedList.Count > 0)
            {
                AlfaDataSet ds = new AlfaDataSet();
                int numberOfViewsVariance = Convert.ToInt32(reportDefxml.NumberOfViewsVariance);

                // The column names here pass through translation, while ExcludeComboBoxData uses
                // fixed names. The submit handlers read by position, not by name.
                ds.AddColumn(ExtensionsTr.Translate("TranslatedName", true), QuanoLix.AlfaValueType.String);
                ds.AddColumn(ExtensionsTr.Translate("Name", true), QuanoLix.AlfaValueType.String);

                for (int i = 0; i < numberOfViewsVariance; i++)
                {
                    if (ColumnVarianceSortedList.Count > i)
                    {
                        AlfaDataSetRow row = ds.AddEmptyRow();
                        row[0].Set(ColumnVarianceSortedList[i].colNameTranslated);
                        row[1].Set(ColumnVarianceSortedList[i].colName);

                    }

                }

                aCtrl.DataSet = ds;
            }

        }

        /// <summary>
        /// Finds the control that holds the report definition. It checks all controls on one level
        /// for a "Presentation" or "FlowPanel" before descending into each control's children in
        /// order. It returns null when none is found.
        /// </summary>
        public static AlfaControlDef GetRootControlDef(AlfaControlDefArray aControls)
        {
            AlfaControlDef result = aControls.Cast<AlfaControlDef>().FirstOrDefault(ctrl => ctrl.Type == "Presentation" || ctrl.Type == "FlowPanel");
            if (result != null)
            {
                return result;
            }

            foreach (AlfaControlDefArray array in aControls.Cast<AlfaControlDef>().Select(c => c.Controls))
            {
                result = GetRootControlDef(array);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the report's seed query and returns its rows. It returns null for a null query or
        /// one made only of whitespace. With a presentation object, the executor runs the query in
        /// that object's context and adds row stereotypes when the script needs them. Without one,
        /// parameters are substituted and the script runs either as an AQL query or as a native
        /// query.
        /// </summary>
        public static AlfaDataSet GetReportDataSet(AlfaReport aReport, PrideRen.AlfaPresentationBusinessGraphics anObject, string aQueryStr, bool aSetRowReference, AlfaReference anArtefactRef, AlfaReference aContextRef, IAlfaContext aContext)
        {
            if (aQueryStr == null)
            {
                return null;
            }

            // Only leading whitespace is trimmed, and only to test for an empty script. For
            // example, "\r\n  " becomes empty and returns null. The trimmed text is what runs.
            string aScript = aQueryStr.TrimStart(new char[]
            {
                '\r',
                '\n',
                '\t',
                ' '
            });
            if (aScript == string.Empty)
            {
                return null;
            }
            AlfaModelSource modelSource = aContext.ModelSource;
            AlfaDataSet dataSet = null;
            if (anObject != null)
            {
                PrideRen.CustomReportExecutor reportExecutor = GetCustomReportExecutor(aReport, aSetRowReference, modelSource);
                dataSet = reportExecutor.ExecuteQuery(anObject,
                                                      aScript,
                                                      string.Empty,
                                                      anArtefactRef,
                                                      aContextRef);
                if (PrideRen.CommonUtil.RequireRowStereotypes(aScript))
                {
                    PrideRen.CommonUtil.SetRowStereotypes(modelSource, dataSet);
                }
            }
            else
            {
                // Parameter substitution uses the artefact and context references before the
                // script is classified. AQL goes through GetDataSetByBriritorQuery and anything
                // else through GetDataSetByNativeQuery with no extra parameters.
                aScript = AlfaCore.AlfaSql.GetParametrizedSql(modelSource, aScript, anArtefactRef, aContextRef, null);
                if (AlfaCore.AlfaSqlParser.IsAQL(aScript))
                {
                    dataSet = GetCustomReportExecutor(aReport, aSetRowReference, modelSource).GetDataSetByBriritorQuery(aScript);
                }
                else
                {
                    dataSet = GetCustomReportExecutor(aReport, aSetRowReference, modelSource).GetDataSetByNativeQuery(aScript, new NameValueCollection());
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Creates a new executor for each call, with report-restricted database access and the
        /// model's auto-wildcard search setting. SetRowReference decides whether result rows carry
        /// object references, which GetDataSet needs.
        /// </summary>
        private static PrideRen.CustomReportExecutor GetCustomReportExecutor(AlfaReport aReport, bool bSetRowReference, AlfaModelSource aMs)
        {
            return new PrideRen.CustomReportExecutor(aMs, AlfaDbRestrictedUserType.Report, aReport)
            {
                AutoWildCard = aMs.SearchManager.AutoWildCard,
                SetRowReference = bSetRowReference
            };
        }

        /// <summary>
        /// Deserializes the report definition from the XmlDef of the root control. It returns null
        /// when there is no view definition, no root control or no XML content. The raw XML is
        /// logged except in translation scans.
        /// </summary>
        private AugmentedReportsXMLDef ReadReportDef(AlfaViewDef aViewDef, bool isTranslation)
        {
            if (aViewDef == null)
            {
                return null;
            }

            AlfaControlDef rootControlDef = GetRootControlDef(aViewDef.Controls);
            AugmentedReportsXMLDef aReportXMLDef = new AugmentedReportsXMLDef();

            if (rootControlDef != null && rootControlDef.XmlDef.HasContent())
            {
                if (!isTranslation)
                {
                    FileHelper.WriteLogs(rootControlDef.XmlDef, Cntx.LogWriter, AlfaLogEntryType.INFO);
                }
                XmlSerializer xSerializer = new XmlSerializer(typeof(AugmentedReportsXMLDef));

                using (Stream stream = FileHelper.GetStreamFromString(rootControlDef.XmlDef))
                {
                    aReportXMLDef = (AugmentedReportsXMLDef)xSerializer.Deserialize(stream);
                }
                return aReportXMLDef;
            }

            return null;
        }

        /// <summary>
        /// Saves the definition as UTF-8 XML into the XmlDef of the flow panel of the stored
        /// report, found by the view name without its "Report:" prefix. It marks the report changed
        /// and writes it to the database. The live view definition is not modified.
        /// </summary>
        private void WriteReportDef(AlfaViewDef aViewDef, bool isTranslation, AugmentedReportsXMLDef augmentedReportsXMLDef)
        {
            string xml = XmlSerializableUtils.SerializeToXml(augmentedReportsXMLDef, Encoding.UTF8);

            // For example, a view named "Report:Portfolio" looks up the report "Portfolio".
            AlfaReport alfaReport = Cntx.ModelSource.ReportManager.GetReport(aViewDef.Name.Replace("Report:", ""));

            AlfaControlDef alfaControlDef = alfaReport.ViewDef.FindControl("AugmentedAIReportsPresentationsContainer");
            alfaControlDef.XmlDef = xml;

            alfaReport.Changed = true;
            AlfaReportManager.SaveIntoDatabase(Cntx, alfaReport, false);
        }

        /// <summary>
        /// Prepares factorDataSet. It records which property positions are indicators, fills their
        /// values from the Indicator class, drops sparse rows and columns and fills gaps with
        /// defaults, and turns text columns into ordinal numbers. The result is published as the
        /// view global "AugmentedAIDataset".
        /// </summary>
        private void DoFactorAnalysis(AlfaDataSet aDs, AlfaDataSet propertiesDataSets, IAlfaView aView)
        {
            IndicatorVisualizationsHash = new Dictionary<AlfaReference, IndicatorVisualization>();
            IndicatorColumnsHash = new Dictionary<AlfaReference, ICollection<int>>();

            AlfaModelSource modelSource = Cntx.ModelSource;

            // Every properties row carries its AlfaQueryProperty in Tag, so the property list
            // keeps the row order of propertiesDataSets.
            AlfaQueryProperty[] propsRows = propertiesDataSets.Rows.Enumerate().Select(r => (AlfaQueryProperty)r.Tag).ToArray();
            AlfaClass alfaClass = modelSource.FindClassByName(reportDefxml.ClassName);

            foreach (AlfaQueryProperty queryProperty in propsRows.Where(qp => qp.Type == "Property"))
            {
                // Plain properties get their translated caption as the shown name. Indicators and
                // other kinds keep theirs.
                queryProperty.ShowName = PrideRen.CommonUtil.GetPropTrCaption(Cntx, alfaClass, queryProperty.Name);
            }

            for (int i = 0; i < propsRows.Count(); i++)
            {
                AlfaQueryProperty queryProperty = propsRows[i];

                // Several indicator properties can share one type, so each type keeps a list of
                // positions. For example, properties [ID, Cost, IndA, IndB] with IndA and IndB of
                // type T give IndicatorColumnsHash[T] = {2, 3}.
                if (queryProperty.Type == "Indicator")   // This is an indicator
                {
                    // Look for the indicator definition
                    IndicatorVisualization indVisu = modelSource.Solution.GetIndicatorVisualization(queryProperty.Name);
                    if (indVisu != null)
                    {
                        AlfaReference indTypeRef = indVisu.IndTypeRef;
                        IndicatorVisualizationsHash[indTypeRef] = indVisu;

                        ICollection<int> colRef;
                        bool bContained = IndicatorColumnsHash.TryGetValue(indTypeRef, out colRef);
                        if (!bContained)
                        {
                            colRef = new List<int>();
                            IndicatorColumnsHash.Add(indTypeRef, colRef);
                        }
                        colRef.Add(i);
                    }
                }
            }

            // Adding Indicator values in Dataset table columns
            AlfaDataSet ds = aDs;
            // FillIndicators writes into aDs and returns the same set.
            ds = FillIndicators(ds);

            // Removing empty or error rows and columns and Setting default values
            AlfaDataSet dsResult = EliminateAndSetDefault(ds);

            FillString(ds);

            FileHelper.WriteLogs("DoFactorAnalysis - Count " + dsResult.Columns.Count.ToString() + "," + dsResult.Rows.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);


            aView.Activator.Globals["AugmentedAIDataset"] = dsResult;

        }

        /// <summary>
        /// Replaces the text in every String, Reference or RoleType column (skipping column 0) with
        /// the ordinal of that text among the column's distinct values, stored as a string. For
        /// example, a column holding "Red", "Blue", "Red" becomes "0", "1", "0", numbered in the
        /// order Distinct yields the values.
        /// </summary>
        private void FillString(AlfaDataSet aDs)
        {
            AlfaClass alfaClass = Cntx.ModelSource.FindClassByName(reportDefxml.ClassName);

            List<string> stringColunmns = new List<string>();

            for (int i = 1; i < aDs.Columns.Count; i++)
            {
                string columnName = aDs.Columns[i];
                // The property name is the part after the first dot, so "Project.Cost" is looked
                // up as "Cost". Column 1 of the matched properties row is its value type.
                string aValueType = variancePropertiesDS.FindRowByValue("Property", columnName.Substring(columnName.IndexOf(".") + 1))[1].Datum.ToString();

                if (aValueType == "String" || aValueType == "Reference" || aValueType == "RoleType")
                {
                    stringColunmns.Add(columnName);
                }
            }

            List<stringColumnNameValue> colValues = new List<stringColumnNameValue>();
            foreach (string strcolumn in stringColunmns)
            {
                int colIndex = aDs.GetColIndex(strcolumn);
                List<string> strColValueOrdered = new List<string>();

                // Null cells are skipped by the replacement loop below, so they never match a
                // value.
                List<string> data_string_value = aDs.GetAllColData(strcolumn).GetStrings().Distinct().ToList<string>();

                int i = 0;
                foreach (var item in data_string_value)
                {
                    stringColumnNameValue stringColumnData = new stringColumnNameValue();
                    stringColumnData.ColumnName = strcolumn;
                    stringColumnData.ColumnValueString = item;
                    stringColumnData.ColumnValueNumeric = i.ToString();
                    stringColumnData.ColumnIndex = colIndex;
                    i++;
                    colValues.Add(stringColumnData);

                }

            }

            HashSet<Tuple<int, int>> replacedCells = new HashSet<Tuple<int, int>>();
            // For example, distinct values in the order "1", "0" map "1" to "0" and "0" to "1".
            // The set stops the second pass from turning a cell just set to "0" into "1".
            foreach (var item in colValues)
            {
                int columnIndex = aDs.GetColIndex(item.ColumnName);

                for (int i = 0; i < aDs.Rows.Count; i++)
                {
                    // Cells are compared by text. Since the ordinals are themselves strings, each
                    // cell is replaced only once so a later value such as "1" does not rewrite it.
                    if (aDs.Rows[i][columnIndex].Datum != null && aDs.Rows[i][columnIndex].Datum.ToString() == item.ColumnValueString && replacedCells.Add(Tuple.Create(i, columnIndex)))
                    {
                        aDs.Rows[i].Values[columnIndex].Set(item.ColumnValueNumeric);
                    }

                }

            }

        }
        /// <summary>
        /// Maps each object reference to the indexes of the rows that belong to it, for use in
        /// FillIndicators. A row's index is added once per indicator column position, so with two
        /// positions each index appears twice. The later writes then set the same value twice.
        /// </summary>
        private IDictionary<AlfaReference, ICollection<int>> FillReferencesHash(AlfaDataSet aDs, IDictionary<AlfaReference, ICollection<int>> aColumnsHash)
        {
            IDictionary<AlfaReference, ICollection<int>> retValue = new Dictionary<AlfaReference, ICollection<int>>();
            IDictionary<int, int> mappingColumns = new Dictionary<int, int>();


            for (int i = 0; i < aDs.Count; i++)
            {
                AlfaDataSetRow row = aDs.Rows[i];
                foreach (int columnIndex in aColumnsHash.Values.SelectMany(v => v))
                {
                    AlfaReference objRef;
                    int rowRefColumnIndex;
                    bool mapExists = mappingColumns.TryGetValue(columnIndex, out rowRefColumnIndex);
                    if (mapExists)
                    {
                        objRef = row.GetReference(rowRefColumnIndex);
                    }
                    else
                    {
                        objRef = row.Reference;
                    }
                    // Rows without an object reference get no indicator values.
                    if (!objRef.IsEmpty)
                    {
                        ICollection<int> rowsIndexColl;
                        bool bContained = retValue.TryGetValue(objRef, out rowsIndexColl);
                        if (!bContained)
                        {
                            rowsIndexColl = new List<int>();
                            retValue[objRef] = rowsIndexColl;
                        }
                        rowsIndexColl.Add(i);
                        
                    }
                }
            }

            return retValue;
        }
        #endregion

        #region Factor Analysis and Variance Charts
        /// <summary>
        /// Draws a chart for the column ranked at columnindex, using the value counts of its
        /// display text. Pie: 1 to 4 values, unless the smallest count is at most 1% of the total.
        /// Horizontal bar: 5 to 9 values. Doughnut: 10 to 14. Vertical bar: 15 to 19. Numeric
        /// histogram: 20 or more values that all parse as numbers, with a horizontal bar otherwise.
        /// The 0-value case also falls through to a horizontal bar.
        /// </summary>
        private AlfaSvgChartBusinessGraphics CreateCategoricalchart(int columnindex)
        {
            var colName = ColumnVarianceSortedList[columnindex].colName;

            int columnIndex = varianceDataSet.GetColIndex(colName);
            FileHelper.WriteLogs("CreateCategoricalchart " + colName + " varianceDataSet Count " + varianceDataSet.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
            List<string> ColumnList = new List<string>();
            List<ColumnRangeValueString> columnRangeValueStrings = new List<ColumnRangeValueString>();
            for (int i = 0; i < varianceDataSet.Rows.Count; i++)
            {
                ColumnList.Add(varianceDataSet.Rows[i][columnIndex].Datum.ToString());
                // The ordinal text from factorDataSet at the same row and column becomes the
                // value's Range, which sets the slice order in the pie and doughnut charts.
                columnRangeValueStrings.Add(new ColumnRangeValueString { RangeString = varianceDataSet.Rows[i][columnIndex].Datum.ToString(), RangeValue = factorDataSet.Rows[i][columnIndex].Datum.ToString() });
            }

            // Values are grouped by display text and ordered by descending count. Range comes from
            // the first row with that text.
            List<ColumnValues> ColumnValues = ColumnList.GroupBy(a => a).OrderByDescending(b => b.Count()).Select(b => new ColumnValues
            {
                Tag = b.Key,
                Count = b.Count(),
                Range = columnRangeValueStrings.FirstOrDefault(i => i.RangeString == b.Key).RangeValue
            }).ToList<ColumnValues>();


            string GraphName = string.Empty;
            string xmlname = string.Empty;
            bool isEditedCaption=false;

            // A field whose EditableCaption differs from Caption has been renamed. The renamed
            // caption is then translated and used as the chart title.
            if (reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef != null)
            {
                reportDefxml.augmentedReportsFields.augmentedReportsFieldDef.ForEach(row => {

                    if ((reportDefxml.ClassName + "." + row.Name) == varianceDataSet.Columns[columnIndex] && row.EditableCaption!=row.Caption)
                    {
                        isEditedCaption = true;
                        xmlname = row.EditableCaption;
                    }

                });
            }

            string valuetest = string.Empty;

            // Title order: an edited caption; for Indicator and RoleType rows the caption column
            // as stored; for other rows the translated caption; otherwise the property name. The
            // last matching row wins.
            foreach (var row in Translateds.Rows)
            {
                if ((reportDefxml.ClassName + "." + row[0].Datum.ToString()) == varianceDataSet.Columns[columnIndex])
                {
                    if (isEditedCaption)
                    {
                        GraphName = Tr.TranslateMM(xmlname);
                    } else
                    if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                    {
                        if (row[3].Datum != null)
                        {
                            GraphName = (row[3].Datum).ToString();
                        }
                        else
                        {
                            GraphName = row[0].Datum.ToString();
                        }
                    }
                    else if ((row[3].Datum) != null)
                    {
                        GraphName = Tr.TranslateMM((row[3].Datum).ToString());
                    }
                    else
                    {
                        GraphName = row[0].Datum.ToString();
                    }
                }
            }


            if (ColumnValues.Count > 0 && ColumnValues.Count <= 4)
            {
                // For example, counts 300 and 2 give a total of 302, whose 1% is 3.02. Since 2 ≤
                // 3.02, a bar chart is drawn instead of a pie with a near-invisible slice.
                if (ColumnValues.Min(item => item.Count) <= ColumnValues.Sum(item => item.Count) * 0.01)
                {
                    return CreateBarChart(ColumnValues, GraphName, columnIndex, true);
                }

                return CreatePieChart(ColumnValues, GraphName, columnIndex);

            }
            else if (ColumnValues.Count >= 5 && ColumnValues.Count <= 9)
            {
                return CreateBarChart(ColumnValues, GraphName, columnIndex, true);
            }
            else if (ColumnValues.Count >= 10 && ColumnValues.Count <= 14)
            {
                return CreateDoughnutChart(ColumnValues, GraphName, columnIndex);
            }
            else if (ColumnValues.Count >= 15 && ColumnValues.Count <= 19)
            {
                return CreateBarChart(ColumnValues, GraphName, columnIndex, false);
            }
            else if (ColumnValues.Count >= 20)
            {
                bool isNumericBar = true;
                // Parsing uses the current culture. A single text value among 20 or more switches
                // the chart to bars.
                ColumnList.ForEach(value =>
                {
                    double ColumnListout;
                    if (double.TryParse(value, out ColumnListout) == false)
                    {
                        isNumericBar = false;
                    }
                });

                if (isNumericBar == true)
                {
                    // CreateLinechart takes the rank index, not the data set column index used by
                    // the other builders, and finds the column itself.
                    return CreateLinechart(columnindex);
                }
                else
                {
                    return CreateBarChart(ColumnValues, GraphName, columnIndex, true);
                }

            }
            else
            {
                return CreateBarChart(ColumnValues, GraphName, columnIndex, true);
            }

        }

        /// <summary>
        /// Builds a pie chart with one slice per value, sized by its count and sorted by the Range
        /// string. Each slice links to the AugmentedAIDetailsView graphic view, passing the data
        /// set column index and the slice's text value.
        /// </summary>
        private AlfaPiechartGraphics CreatePieChart(List<ColumnValues> ColumnValuelist, string name, int index)
        {
            AlfaPiechartGraphics aGraphicObject = new AlfaPiechartGraphics();
            aGraphicObject.Header = name;
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.WriteValues = true;
            aGraphicObject.GetColorMap(); // initialize

            ColumnValuelist.OrderBy(o => o.Range).ToList().ForEach(columnvalue =>
            {
                AlfaPiechartItem anItem = new AlfaPiechartItem(columnvalue.Count);
                anItem.Text = columnvalue.Tag;
                anItem.View = "View=GraphicView:AugmentedAIDetailsView" + "&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                aGraphicObject.PiechartData.Add(anItem);
            });

            return aGraphicObject;
        }

        /// <summary>
        /// Same as CreatePieChart but with the doughnut subtype, used for 10 to 14 distinct values.
        /// </summary>
        private AlfaPiechartGraphics CreateDoughnutChart(List<ColumnValues> ColumnValuelist, string name, int index)
        {
            AlfaPiechartGraphics aGraphicObject = new AlfaPiechartGraphics();
            aGraphicObject.Header = name;
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.WriteValues = true;
            aGraphicObject.GetColorMap(); // initialize
            aGraphicObject.SubType = AlfaPiechartGraphics.ChartSubType.Doughnut;

            ColumnValuelist.OrderBy(o => o.Range).ToList().ForEach(columnvalue =>
            {
                AlfaPiechartItem anItem = new AlfaPiechartItem(columnvalue.Count);
                anItem.Text = columnvalue.Tag;
                anItem.View = "View=GraphicView:AugmentedAIDetailsView" + "&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                aGraphicObject.PiechartData.Add(anItem);
            });

            return aGraphicObject;
        }

        /// <summary>
        /// Builds a bar chart with a single series, one bar per value with its count as height,
        /// each linking to the details view. Horizontal bars sort by descending count. Vertical
        /// bars sort numerically when every tag parses as a number, otherwise as text. For example,
        /// tags "10", "9", "100" give 9, 10, 100 numerically but "10", "100", "9" as text.
        /// </summary>
        private AlfaSvgChartBusinessGraphics CreateBarChart(List<ColumnValues> ColumnValuelist, string name, int index, bool isHorizontal)
        {
            AlfaBarchartGraphics aGraphicObject = new AlfaBarchartGraphics();

            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;
            aGraphicObject.Header = name;

            PrideRen.AlfaBarchartSerie aSerie = new PrideRen.AlfaBarchartSerie("");
            List<ColumnValues> ColumnValues;

            if (!isHorizontal)
            {
                bool isNumericBar = true;
                ColumnValuelist.ForEach(value =>
                    {
                        double ColumnListout;
                        if (double.TryParse(value.Tag, out ColumnListout) == false)
                        {
                            isNumericBar = false;
                        }
                    });

                if (isNumericBar == true)
                {
                    ColumnValues = ColumnValuelist.OrderBy(o => Convert.ToDouble(o.Tag)).ToList();
                }
                else
                {
                    ColumnValues = ColumnValuelist.OrderBy(o => o.Tag).ToList();
                }
            }
            else
            {
                ColumnValues = ColumnValuelist.OrderByDescending(o => o.Count).ToList();
            }

            ColumnValues.ForEach(columnvalue =>
            {
                aGraphicObject.BarchartData.Labels.Add(columnvalue.Tag);
                AlfaBarchartItem anItem = new AlfaBarchartItem(columnvalue.Count);
                anItem.View = "View=GraphicView:AugmentedAIDetailsView" + "&ColumnIndex=" + index + "&ColumnValue=" + columnvalue.Tag;
                aSerie.Items.Add(anItem);
            });

            aGraphicObject.Horizontal = isHorizontal;
            aGraphicObject.BarSeriesPlacement = PrideRen.AlfaBarchartGraphics.BarSeriesPlacementType.Beside;

            aGraphicObject.WriteValues = true;
            // Value tags are shown with format "#0", which prints whole numbers with no decimals.
            aGraphicObject.CumulativeValues = true;
            aGraphicObject.ValueTagFormat = "#0";
            // The value tag text attributes are cloned and reassigned, so this chart gets its own
            // instance rather than the one it started with.
            TextAttributes tChild = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
            aGraphicObject.Style.ValueTagsTextAttributes = tChild;
            aGraphicObject.GetColorMap(); // initialize
            aGraphicObject.BarchartData.Series.Add(aSerie);

            return aGraphicObject; 
        }
        /// <summary>
        /// Draws the histogram for a numeric column: the values are counted into NumberOfBuckets
        /// equal-width ranges, and each bar is labelled with its range's upper edge. Values are
        /// read with the invariant culture, so the data set's numbers are not parsed with locale
        /// separators.
        /// </summary>
        private AlfaBarchartGraphics CreateLinechart(int columnindex)
        {
            AlfaBarchartGraphics aGraphicObject = new AlfaBarchartGraphics();
            aGraphicObject.EnableNavigation = true;
            aGraphicObject.ShowLegend = true;
            aGraphicObject.ShowTooltip = true;
            aGraphicObject.SelectionEnabled = true;

            aGraphicObject.Horizontal = false;
            var colName = ColumnVarianceSortedList[columnindex].colName;

            int columnIndex = varianceDataSet.GetColIndex(colName);
            FileHelper.WriteLogs("CreateLinechart " + colName + " varianceDataSet Count " + varianceDataSet.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
            List<double> ColumnList = new List<double>();
            for (int i = 0; i < varianceDataSet.Rows.Count; i++)
            {
                ColumnList.Add(Convert.ToDouble(varianceDataSet.Rows[i][columnIndex].Datum, System.Globalization.CultureInfo.InvariantCulture));
            }

            List<double> numbers = new List<double>();

            List<double> ordered = new List<double>(numbers.OrderBy(d => d));

            RangeVarianceList ranges = new RangeVarianceList();
            ranges.RangeVariance = new List<RangeVariance>();
            if (ColumnList.Count>0)
            {
                // The width is the spread divided by the bucket count, rounded up so the buckets
                // cover the whole spread.
                double range = Math.Ceiling((ColumnList.Max() - ColumnList.Min()) / NumberOfBuckets);

                // Buckets start at the floored minimum and have a width of
                // ceil(range/NumberOfBuckets). For example, values 0.5–9.5 with 3 buckets give a
                // width of 3 and edges 0,3,6,9. The upper bound is exclusive, except that the last
                // bucket also takes every value from its lower edge up, so the maximum is counted.
                double GroupRange = (Math.Floor(ColumnList.Min()) + range);
                double oldRange = Math.Floor(ColumnList.Min());

                for (int i = 0; i <= NumberOfBuckets - 1; i++)
                {
                    ranges.RangeVariance.Add(new RangeVariance { rangeCount = ColumnList.Where(c => c >= oldRange && (c < GroupRange || i == NumberOfBuckets - 1)).Count(), rangeValue = GroupRange });
                    // Each bucket's upper edge becomes the next one's lower edge, so the ranges
                    // touch without gaps or overlap.
                    oldRange = GroupRange;
                    GroupRange = GroupRange + range;

                }
            }
            
            string colName2 = varianceDataSet.Columns[columnIndex];
            string GraphName = string.Empty;
            string translatedString = string.Empty;
            string xmlname = string.Empty;
            bool isEditedCaption = false;

            if (reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef != null)
            {
                reportDefxml.augmentedReportsFields.augmentedReportsFieldDef.ForEach(row => {

                    if ((reportDefxml.ClassName + "." + row.Name) == varianceDataSet.Columns[columnIndex] && row.EditableCaption != row.Caption)
                    {
                        isEditedCaption = true;
                        xmlname = row.EditableCaption;

                    }

                });
            }
            foreach (var row in Translateds.Rows)
            {
                // Uses the same title rules as CreateCategoricalchart: edited caption, then the
                // stored or translated caption by kind, then the property name.
                if ((reportDefxml.ClassName + "." + row[0].Datum.ToString()) == varianceDataSet.Columns[columnIndex])
                {
                    if (isEditedCaption)
                    {
                        GraphName = Tr.TranslateMM(xmlname);
                    }
                    else
                    if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")
                    {
                        if (row[3].Datum != null)
                        {
                            GraphName = (row[3].Datum).ToString();
                        }
                        else
                        {
                            GraphName = row[0].Datum.ToString();
                        }
                    }
                    else if ((row[3].Datum) != null)
                    {
                        GraphName = Tr.TranslateMM((row[3].Datum).ToString());
                    }
                    else
                    {
                        GraphName = row[0].Datum.ToString();
                    }
                }
            }
            aGraphicObject.Header = GraphName;

            PrideRen.AlfaBarchartSerie aSerie = new PrideRen.AlfaBarchartSerie("");

            // A data set with no rows leaves the ranges empty, so the chart is drawn without bars.
            string oldvalue = ColumnList.Count > 0 ? ColumnList.Min().ToString() : string.Empty;
            // When every value is equal the spread is zero, so a single bar shows the value with
            // the full row count, and its link passes that exact value.
            if (ColumnList.Count > 0 && ColumnList.Min() == ColumnList.Max())
            {
                aGraphicObject.BarchartData.Labels.Add(ColumnList.Min().ToString());
                AlfaBarchartItem anItem = new AlfaBarchartItem(ColumnList.Count);
                anItem.View = "View=GraphicView:AugmentedAIDetailsView" + "&ColumnIndex=" + columnIndex + "&ColumnValue=" + ColumnList.Min();
                aSerie.Items.Add(anItem);
            }
            else
            {
                // Each bar's link passes "Range:" style text with RangeVariance.Range, then
                // lower~upper. The first lower edge is the raw minimum, not the floored one. For
                // example, minimum 0.5 and width 3 give links 0.5~3, 3~6 and 6~9.
                ranges.RangeVariance.ForEach(range =>
                {
                    aGraphicObject.BarchartData.Labels.Add(range.rangeValue.ToString());
                    AlfaBarchartItem anItem = new AlfaBarchartItem(range.rangeCount);
                    anItem.View = "View=GraphicView:AugmentedAIDetailsView" + "&ColumnIndex=" + columnIndex + "&ColumnValue=" + RangeVariance.Range + ":" + oldvalue + "~" + range.rangeValue;
                    aSerie.Items.Add(anItem);
                    oldvalue = range.rangeValue.ToString();
                });
            }

            aGraphicObject.BarSeriesPlacement = PrideRen.AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
            aGraphicObject.WriteValues = true;

            TextAttributes tChild = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
            aGraphicObject.Style.ValueTagsTextAttributes = tChild;
            aGraphicObject.GetColorMap(); // initialize
            aGraphicObject.BarchartData.Series.Add(aSerie);

            return aGraphicObject;
        }
        #endregion

        #region Eliminate & Factor Analysis
        /// <summary>
        /// Works in place on ds and returns it. It removes rows whose empty share reaches
        /// rowEliminationPercentage, then columns whose empty share among the remaining rows
        /// reaches featureEliminationPercentage, then fills the remaining empty cells with typed
        /// defaults. Shares are whole percents rounded with Math.Round: 3 empty cells out of 10
        /// give 30, and 1 out of 8 gives 12.5, which rounds to 12.
        /// </summary>
        private AlfaDataSet EliminateAndSetDefault(AlfaDataSet ds)
        {
            // Eliminating rows values from aReportResultString of factors containing empty values more than the EliminationPercetange
            AlfaDataSet aReportResultString = ds;
            List<AlfaDataSetRow> rows_removal = new List<AlfaDataSetRow>();
            for (int i = 0; i < aReportResultString.Rows.Count; i++)
            {
                int empty_count = 0;
                for (int j = 0; j < aReportResultString.Columns.Count; j++)
                {
                    if (!aReportResultString.Rows[i][j].Defined())
                    {
                        empty_count++;
                    }
                }
                if ((int)Math.Round((double)(100 * empty_count) / aReportResultString.Columns.Count) >= reportDefxml.rowEliminationPercentage)
                {
                    rows_removal.Add(aReportResultString.Rows[i]);
                }
            }
            FileHelper.WriteLogs("EliminateAndSetDefault - Rows Removed " + rows_removal.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
            // Rows are removed only after the scan, so the index-based loop above still sees every
            // row.
            rows_removal.ForEach(a => aReportResultString.Rows.Remove(a));

            // Eliminating columns values from aReportResultString of factors containing empty values more than the featureEliminationPercentage
            List<string> col_removal_list = new List<string>();
            for (int j = 0; j < aReportResultString.Columns.Count; j++)
            {
                int empty_count = 0;
                for (int i = 0; i < aReportResultString.Rows.Count; i++)
                {
                    if (!aReportResultString.Rows[i][j].Defined())
                    {
                        empty_count++;
                    }
                }
                if ((int)Math.Round((double)(100 * empty_count) / aReportResultString.Rows.Count) >= reportDefxml.featureEliminationPercentage)
                {
                    col_removal_list.Add(aReportResultString.Columns[j]);
                }
            }
            FileHelper.WriteLogs("EliminateAndSetDefault - Columns Removed " + col_removal_list.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
            // Columns are removed by name after the scan for the same reason. Column 0 is counted
            // too and can be removed.
            col_removal_list.ForEach(a => aReportResultString.RemoveColumn(a));

            // Replacing Empty Values with Default Values in aReportResultString
            for (int j = 0; j < aReportResultString.Columns.Count; j++)
            {
                object repvalue = null;
                string columnName = aReportResultString.Columns[j];
                // As in FillString, the type comes from the properties row named by the part after
                // the first dot.
                string aValueType = variancePropertiesDS.FindRowByValue("Property", columnName.Substring(columnName.IndexOf(".") + 1))[1].Datum.ToString();
                for (int i = 0; i < aReportResultString.Rows.Count; i++)
                {
                    // String cells take their translated value before the empty check, so the
                    // analysis counts and shows translated text.
                    if (aValueType == "String" && aReportResultString.Rows[i][j].TranslatedDatum != null)
                    {
                        aReportResultString.Rows[i][j].Set(aReportResultString.Rows[i][j].TranslatedDatum);
                    }

                   
                    if (!aReportResultString.Rows[i][j].Defined())
                    {
                        // Defaults: String, Reference and RoleType get the translated
                        // defaultString; Integer and Real get defaultInteger; Boolean gets 0; both
                        // indicator kinds get defaultIndicator as text. repvalue is declared per
                        // column, so any other type reuses the previous default in the column, or
                        // null at the start.
                        switch (aValueType)
                        {
                            case "String":
                                {
                                    repvalue = Tr.TranslateMM(reportDefxml.defaultString);
                                    break;
                                }
                            case "Reference":
                                {
                                    repvalue = Tr.TranslateMM(reportDefxml.defaultString);
                                    break;
                                }
                            case "Integer":
                                {
                                    repvalue = reportDefxml.defaultInteger;
                                    break;
                                }
                            case "Real":
                                {
                                    repvalue = reportDefxml.defaultInteger;
                                    break;
                                }
                            case "Boolean":
                                {
                                    repvalue = 0;
                                    break;
                                }
                            case "Indicator":
                                {
                                    int value= reportDefxml.defaultIndicator;
                                    repvalue = value.ToString();
                                    break;
                                }
                            case "Indicator Computed":
                                {
                                    int value = reportDefxml.defaultIndicator;
                                    repvalue = value.ToString();
                                    break;
                                }
                            case "RoleType":
                                {
                                    repvalue = Tr.TranslateMM(reportDefxml.defaultString);
                                    break;
                                }
                        }

                        aReportResultString.Rows[i][j].Set(repvalue);
                    }
                }
            }

            FileHelper.WriteLogs("EliminateAndSetDefault - Count " + aReportResultString.Columns.Count.ToString() + "," + aReportResultString.Rows.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);

            return aReportResultString;
        }

        /// <summary>
        /// Ranks columns by variance. It trims ds in place and publishes it as
        /// "AugmentedAIDatasetCaption". For each column after the first, it computes the sample
        /// variance of the values for Integer or Real columns, or of the per-value counts for other
        /// columns. For example, A, A, A, B give counts [3, 1] and variance 2, while numbers 1, 2,
        /// 3 give variance 1.
        /// </summary>
        private void DoVarianceAnalysis(AlfaDataSet ds, IAlfaView aView)
        {
            AlfaDataSet aReportResultString = EliminateAndSetDefault(ds);
            aView.Activator.Globals["AugmentedAIDatasetCaption"] = aReportResultString;

            var columnlist = new List<ColumnVariance>();
            for (int j = 1; j < aReportResultString.Columns.Count; j++)
            {
                List<string> ColumnList = new List<string>();
                for (int i = 0; i < aReportResultString.Rows.Count; i++)
                {
                    // Cells are read as text. EliminateAndSetDefault has filled every empty cell
                    // it could before this point.
                    ColumnList.Add(aReportResultString.Rows[i][j].Datum.ToString());
                }

                var ColumnValues = ColumnList.GroupBy(a => a).Select(b => new ColumnValues { Tag = b.Key, Count = b.Count() }).ToList();

                double[] arrClasses = new double[ColumnValues.Count];

                int index = 0;
                ColumnValues.ForEach(column =>
                {
                    arrClasses[index] = column.Count;
                    index++;
                });

                // OnGetPresentationData passes varianceDataSet itself, so its type list lines up
                // with the trimmed columns read here.
                AlfaValueType type = (AlfaValueType)varianceDataSet.ValueTypes.GetValue(j);
                if (type == QuanoLix.AlfaValueType.Integer || type == QuanoLix.AlfaValueType.Real)
                {
                    // Numeric columns are parsed with the current culture, and their own values
                    // replace the counts.
                    arrClasses = ColumnList.Select(r => double.Parse(r)).ToArray();
                }


                double result = variance(arrClasses);
                ColumnVariance columnvar = new ColumnVariance();
                columnvar.colName = aReportResultString.Columns[j];
                columnvar.colVariance = result;
                // Every column starts visible. Fields soft-excluded in the definition are hidden
                // just below.
                columnvar.isDisplay = true;
                columnlist.Add(columnvar);

            }

            // Sorted by variance before translation, then reordered below so hidden columns drop
            // after all visible ones.
            ColumnVarianceSortedList = columnlist.OrderByDescending(o => (o.colVariance)).ToList(); ;
            TranslateColumnVarianceSortedList();


            ColumnVarianceSortedList.ForEach(item =>
            {
                if (reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef != null)
                {
                    reportDefxml.augmentedReportsFields.augmentedReportsFieldDef.ForEach(row =>
                    {
                        if (((reportDefxml.ClassName + "." + row.Name) == item.colName) && row.IsSoftExcludedInFactorAnalysis)
                        item.isDisplay = false;

                    });

                }
            });

            ColumnVarianceSortedList = ColumnVarianceSortedList.OrderByDescending(o => o.isDisplay).ThenByDescending(b => b.colVariance).ToList();

            FileHelper.WriteLogs("DoVarianceAnalysis - Count " + ColumnVarianceSortedList.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);

        }

        /// <summary>
        /// Sets each ranked column's translated name using the same rules as the chart titles. A
        /// column with no row in Translateds gets an empty name.
        /// </summary>
        private void TranslateColumnVarianceSortedList()
        {
            ColumnVarianceSortedList.ForEach(Columnvar =>
            {
                string translatedString = "";
                bool isEditedCaption = false;
                string xmlname = "";

                if (reportDefxml?.augmentedReportsFields?.augmentedReportsFieldDef != null)
                {
                    reportDefxml.augmentedReportsFields.augmentedReportsFieldDef.ForEach(row => {

                        if ((reportDefxml.ClassName + "." + row.Name) == Columnvar.colName && row.EditableCaption != row.Caption)
                        {
                            isEditedCaption = true;
                            xmlname = row.EditableCaption;
                        }

                    });
                }

                foreach (var row in Translateds.Rows)
                {
                    if ((reportDefxml.ClassName + "." + row[0].Datum.ToString()) == Columnvar.colName)
                    {
                        if (isEditedCaption)
                        {
                            translatedString = Tr.TranslateMM(xmlname);
                        }
                        else
                        if (row[1].Datum.ToString() == "Indicator" || row[1].Datum.ToString() == "RoleType")

                        {
                            if (row[3].Datum != null)
                            {
                                translatedString = (row[3].Datum).ToString();
                            }
                            else
                            {
                                translatedString = row[0].Datum.ToString();
                            }
                        }
                        else if ((row[3].Datum) != null)
                        {
                            translatedString = Tr.TranslateMM((row[3].Datum).ToString());
                        }
                        else
                        {
                            translatedString = row[0].Datum.ToString();
                        }
                    }
                }

                Columnvar.colNameTranslated = translatedString;
            });

        }

        /// <summary>
        /// Returns the sample variance, dividing by n − 1. For example, [3, 1] has mean 2 and
        /// squared deviations summing to 2, which gives 2 / 1 = 2. Arrays with one value or none
        /// return 0 without computing a mean.
        /// </summary>
        private double variance(double[] nums)
        {
            if (nums.Length > 1)
            {
                double avg = getAverage(nums);
                double diff = 0;

                for (int i = 0; i < nums.Length; i++)
                {
                    diff += Math.Pow((nums[i] - avg), 2);
                }

                return diff / (nums.Length - 1);
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Returns the arithmetic mean. A one-element array returns that element directly.
        /// </summary>
        private double getAverage(double[] nums)
        {
            double sum = 0;
            if (nums.Length > 1)
            {
                foreach (var num in nums)
                {
                    sum += num;
                }
                return sum / nums.Length;
            }
            else
            {
                return nums[0];
            }
        }
        /// <summary>
        /// Writes stored indicator values into the data set. When any indicator positions exist, it
        /// groups rows by object reference, then queries the Indicator class for those objects and
        /// the known indicator types, one query per reference chunk from
        /// GetSizeAwareSequenceChunksForInExpression. Each value returned is written into every
        /// recorded position for that indicator type, in every row of that object.
        /// </summary>
        private AlfaDataSet FillIndicators(AlfaDataSet aDs)
        {
            AlfaModelSource ms = Cntx.ModelSource;
            if (IndicatorColumnsHash.Any())
            {
                IDictionary<AlfaReference, ICollection<int>> referencesHash = FillReferencesHash(aDs, IndicatorColumnsHash);
                // Comma-joined reference strings for all indicator types, used for every chunk.
                string lstIndTypes = string.Join(",", IndicatorVisualizationsHash.Keys.Select(k => k.ToRefString()));
                foreach (string lstRefs in ms.DB.GetSizeAwareSequenceChunksForInExpression(referencesHash.Keys).Select(chunk => string.Join(",", chunk.Select(r => r.ToRefString()))))
                {
                    AlfaSql sql = new AlfaSql("Indicator", "Object,IndicatorType,Value");
                    sql.Where = "(AND Object CONTAINSOR '" + lstRefs + "' IndicatorType CONTAINSOR '" + lstIndTypes + "')";

                    AlfaDataSet dataSet = ms.GetDataSet(sql);
                    if (!AlfaDataSet.IsNullOrEmpty(dataSet))
                    {
                        int objRefColumn = dataSet.Columns.IndexOf("Object");
                        int indTypeColumn = dataSet.Columns.IndexOf("IndicatorType");
                        int valueColumn = dataSet.Columns.IndexOf("Value");
                        foreach (AlfaDataSetRow row in dataSet.Rows)
                        {
                            AlfaReference objRef = row.GetReference(objRefColumn);
                            ICollection<int> indexes;

                            bool bContained = referencesHash.TryGetValue(objRef, out indexes);
                            if (bContained)
                            {
                                AlfaReference indTypeRef = row.GetReference(indTypeColumn);
                                IndicatorVisualization indVisu;
                                ICollection<int> colIndexes;
                                if (IndicatorVisualizationsHash.TryGetValue(indTypeRef, out indVisu)
                                      && IndicatorColumnsHash.TryGetValue(indTypeRef, out colIndexes))
                                {
                                    double val = row.GetReal(valueColumn);
                                    // double.MinValue from GetReal is treated as no value, so the
                                    // target cells stay as they were and the later default fill
                                    // can still apply.
                                    if (val != double.MinValue)
                                    {
                                        foreach (int colIndex in colIndexes)
                                        {
                                            foreach (int rowIndex in indexes)
                                            {
                                                aDs.Rows[rowIndex].Values[colIndex].Set(val);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                FileHelper.WriteLogs("FillIndicators - Count " + aDs.Columns.Count.ToString() + "," + aDs.Rows.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
            }

            return aDs;
        }
        #endregion

        #region Dataset Utils Functions
        /// <summary>
        /// Loads the analysis data. The report query gives only the references of its result rows.
        /// The class is then queried again for exactly those objects, showing the configured
        /// properties as text through report-restricted database access. Reference columns are then
        /// rewritten as string columns holding each object's image text.
        /// </summary>
        private AlfaDataSet GetDataSet(PrideRen.IAlfaView aView, PrideRen.AlfaPresentationBusinessGraphics anObject, AlfaDataSet propertiesDataSet)
        {
            this.artifactRef = aView.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
            PrideRen.IAlfaView aView2 = aView;
            AlfaDataSet dataSet2 = null;
            AlfaDataSet dataSet3 = new AlfaDataSet();
            AlfaRefArray rowsReferences;
            using (AlfaDataSet dataSet = GetReportDataSet(this.wj, anObject, reportDefxml.Query, true, this.artifactRef, AlfaReference.Empty, Cntx))
            {
                FileHelper.WriteLogs("GetDataSet - seedDs Count " + (dataSet != null ? dataSet.Count : 0).ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
                // An empty or missing seed result gives an empty data set, and the class query is
                // skipped.
                if (AlfaCore.AlfaDataSet.IsNullOrEmpty(dataSet))
                {
                    return new AlfaDataSet();
                }
                // Only the row references are kept. The seed set is disposed when the using block
                // ends.
                rowsReferences = dataSet.GetRowsReferences();
            }

            AlfaModelSource modelSource = Cntx.ModelSource;
            //Dataset Class Name
            aView2.Activator.Globals["AugmentedAIDatasetClassName"] = reportDefxml.ClassName;

            //initialize AlfaQueryProperty from PropertiesDataSet Rows
            AlfaQueryProperty[] propsRows = propertiesDataSet.Rows.Enumerate().Select(r => (AlfaQueryProperty)r.Tag).ToArray<AlfaQueryProperty>();
            AlfaClass alfaClass = modelSource.FindClassByName(reportDefxml.ClassName);


            foreach (AlfaQueryProperty queryProperty in propsRows.Where(qp => qp.Type == "Property"))
            {
                queryProperty.ShowName = PrideRen.CommonUtil.GetPropTrCaption(Cntx, alfaClass, queryProperty.Name);
            }

            AlfaCore.AlfaSql alfaSql = new AlfaSql(reportDefxml.ClassName, string.Empty);
            alfaSql.SetVersion5();
            string aqlQuery = alfaSql.GetQuery();
            AlfaCore.AlfaSqlQuery alfaSqlResult = AlfaCore.AlfaSqlParser.GetParser(aqlQuery, modelSource).CreateQuery(aqlQuery);
            alfaSqlResult.AutoDSInfo = true;
            alfaSqlResult.ExecuteInstructions = true;
            // WhereRefs limits the class query to the objects the report query returned.
            alfaSqlResult.WhereRefs.Set(rowsReferences);
            alfaSqlResult.ClearShowProperties();
            alfaSqlResult.ShowProperties.AddRange(propsRows);
            alfaSqlResult.TextOnly = true;
            // This model source holds a specific database access, which the finally block releases
            // together with the result.
            AlfaModelSource ms = modelSource.GetMSForSpecificDbAccess(AlfaDbRestrictedUserType.Report, null, default(TimeSpan?));

            try
            {
                dataSet2 = ms.GetDataSet(alfaSqlResult);
                FileHelper.WriteLogs("GetDataSet - Count " + dataSet2.Columns.Count.ToString() + "," + dataSet2.Rows.Count.ToString(), Cntx.LogWriter, AlfaLogEntryType.INFO);
                dataSet3.CopyFrom(dataSet2);

                            List<referenceColumnNameValue> colValues = new List<referenceColumnNameValue>();
                            List<int> removeReferenceIndex = new List<int>();
                            // For every Reference column, the non-null references are collected
                            // and their images fetched in one GetRefImages call per column. The
                            // column position is recorded for the rewrite below.
                            for (int i = 0; i < dataSet2.Columns.Count; i++)
                            {
                                referenceColumnNameValue referenceColumnName = new referenceColumnNameValue();
                                QuanoLix.AlfaValueType aValueType = (QuanoLix.AlfaValueType)dataSet2.ValueTypes.GetValue(i);
                                referenceColumnName.ColumnIndex = i;
                                if (aValueType == QuanoLix.AlfaValueType.Reference)
                                {
                                            removeReferenceIndex.Add(i);
                                            AlfaCore.AlfaRefArray refArrary = new AlfaRefArray();
                                    for (int j = 0; j < dataSet2.Rows.Count; j++)
                                    {
                                        if (dataSet2.Rows[j][i].Datum != null)
                                        {
                                            refArrary.Add(dataSet2.Rows[j][i].Datum);
                                        }
                                    }

                            if (refArrary.Count>0)
                            {
                                    AlfaCore.AlfaRefImageArray refImageArray = modelSource.GetRefImages(refArrary," ");
                                    referenceColumnName.alfaReferencesArray = refArrary;
                                    referenceColumnName.alfaReferencesImgArray = refImageArray;
                            }
                                    colValues.Add(referenceColumnName);

                                }
                            }

                            // Each reference column is removed and reinserted at the same position
                            // as a String column, so later code can compare cells as text. The
                            // cells are refilled with the reference strings.
                            for (int i = 0; i < removeReferenceIndex.Count; i++)
                            {

                            dataSet3.RemoveColumn(removeReferenceIndex[i]);
                            dataSet3.InsertColumn(removeReferenceIndex[i], dataSet2.Columns[removeReferenceIndex[i]], QuanoLix.AlfaValueType.String);

                            for (int j = 0; j < dataSet2.Rows.Count; j++)
                            {
                                if (dataSet2.Rows[j][removeReferenceIndex[i]].Datum != null)
                                {
                                    dataSet3.Rows[j][removeReferenceIndex[i]].Set(dataSet2.Rows[j][removeReferenceIndex[i]].Datum.ToString());
                                }
                            }
                            }


                            // Each reference string is replaced by the text of the first image
                            // whose reference string matches it. When the image's reference is
                            // null, the reference string is written back.
                            foreach (var column in colValues)
                            {
                                for (int i = 0; i < dataSet3.Rows.Count; i++)
                                {
                                    if (dataSet3.Rows[i][column.ColumnIndex].Datum != null && column.alfaReferencesImgArray != null)
                                {
                                        foreach (AlfaRefImage image in column.alfaReferencesImgArray)
                                    {
                                            if (dataSet3.Rows[i][column.ColumnIndex].Datum.ToString() == image.ToRefString())
                                            {
                                                if ((AlfaReference)image != (QuanoLix.AlfaReference)null)
                                                {
                                                    dataSet3.Rows[i][column.ColumnIndex].Set(image.ToString());
                                                }
                                                else
                                                {
                                                    dataSet3.Rows[i][column.ColumnIndex].Set(image.ToRefString());
                                                }
                                                break;
                                            }
                                    }
                                }
                                }
                            }



                            // Copies the data set info so the rebuilt set keeps the query's
                            // metadata.
                            dataSet3.Info = dataSet2.Info;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown. The finally block still releases the database
                // access.
                QuanoLix.LogHelper.WriteError(QuanoLix.LogSubjects.Error, ex.Message, ex, false);
                throw;
            }
            finally
            {
                ms.ClearSpecificDBAccess(dataSet2);
            }

            return dataSet3;
        }

        /// <summary>
        /// Walks from the presentation's control up through its parent controls and returns the
        /// first ControlIndex tag found. It returns null if none of them carries one.
        /// </summary>
        private System.Nullable<int> GetControlIndex(PrideRen.AlfaPresentationBusinessGraphics anObject)
        {
            var container = anObject.Control;

            for (AlfaControl current = container; current != null; current = current.Parent as AlfaControl)
            {
                var controlIndex = current.Tag as ControlIndex;
                if (controlIndex != null)
                    return controlIndex.index;
            }
            return null;
        }

        private class ControlIndex
        {
            internal int index;
        }
        #endregion

        /// <summary>
        /// Supplies one chart panel's graphic. The panel at position 0 reloads the data and reruns
        /// both analyses, storing the results in fields. Panels at higher positions use those
        /// stored results, so they depend on the position 0 call having run first. The ranked entry
        /// at the panel's position is drawn as a histogram when numeric and as a categorical chart
        /// otherwise.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(PrideRen.AlfaPresentationBusinessGraphics anObject)
        {
            var aillaIndex = GetControlIndex(anObject);
            int columnindex = aillaIndex.Value;
            if (columnindex == 0)
            {
                factorDataSet = new AlfaDataSet();
                varianceDataSet = GetDataSet(anObject.View, anObject, variancePropertiesDS);
                // The copy is taken before DoVarianceAnalysis trims varianceDataSet in place, so
                // the factor analysis starts from the untrimmed rows.
                factorDataSet.CopyFrom(varianceDataSet);

                DoVarianceAnalysis(varianceDataSet, anObject.View);
                DoFactorAnalysis(factorDataSet, variancePropertiesDS, anObject.View);
            }

            // A panel whose position is past the end of the ranked list gets no chart.
            if (ColumnVarianceSortedList != null && columnindex >= 0 && columnindex < ColumnVarianceSortedList.Count)
            {

                string colName = ColumnVarianceSortedList[columnindex].colName;

                int columnIndex = varianceDataSet.GetColIndex(colName);
                AlfaValueType type = (AlfaValueType)varianceDataSet.ValueTypes.GetValue(columnIndex);

                if (type == QuanoLix.AlfaValueType.Integer || type == QuanoLix.AlfaValueType.Real)
                {
                    anObject.GraphicObject = CreateLinechart(columnindex);
                }
                else
                {
                    anObject.GraphicObject = CreateCategoricalchart(columnindex);
                }

            }
        }

        /// <summary>
        /// Collects the report's texts for translation: edited field captions, the default string,
        /// the detail and object view captions and descriptions, and any strings found by scanning
        /// the query. Exceptions, including those from a report with no stored definition, are
        /// logged at debug level, and whatever was collected so far is returned.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray strArray = new AlfaStrArray();
            AugmentedReportsXMLDef aReportXMLDef = new AugmentedReportsXMLDef();
            try
            {
                aReportXMLDef = ReadReportDef(aReport.ViewDef, true);

                aReportXMLDef?.augmentedReportsFields?.augmentedReportsFieldDef?.ForEach(row => {

                    // Only captions that differ from the original and are not empty count as user
                    // text.
                    if (row.EditableCaption != row.Caption && !String.IsNullOrEmpty(row.EditableCaption))
                    {
                        strArray.Add(row.EditableCaption);
                    }
                });

                if (!String.IsNullOrEmpty(aReportXMLDef.defaultString))
                {
                    strArray.Add(aReportXMLDef.defaultString);
                }

                if (!String.IsNullOrEmpty(aReportXMLDef.DetailViewCaption))
                {
                    strArray.Add(aReportXMLDef.DetailViewCaption);
                }

                if (!String.IsNullOrEmpty(aReportXMLDef.DetailViewDesc))
                {
                    strArray.Add(aReportXMLDef.DetailViewDesc);
                }

                if (!String.IsNullOrEmpty(aReportXMLDef.ObjectViewCaption))
                {
                    strArray.Add(aReportXMLDef.ObjectViewCaption);
                }

                if (!String.IsNullOrEmpty(aReportXMLDef.ObjectViewDesc))
                {
                    strArray.Add(aReportXMLDef.ObjectViewDesc);
                }

                // Leading and trailing whitespace is trimmed first, so a whitespace-only query is
                // not scanned.
                string query = aReportXMLDef.Query.Trim();
                if (!String.IsNullOrEmpty(query))
                {
                    AlfaTranslationScanner.ScanReportQuery(query, strArray, Cntx.ModelSource);
                }
            }
            catch (Exception e)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, e.Message, e, false);
            }

            return strArray;
        }
    }
}
