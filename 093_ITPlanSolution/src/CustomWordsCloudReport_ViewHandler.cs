/*
 * Builds a report view that draws a words cloud, and fills that graphic at run time from the
 * report's words query. CreateView assembles the view definition: a parameters panel with an
 * Update button, and a BusinessGraphics presentation control bound to presentation object PO1. The
 * definition is stored on the report both as an object and as XML. When data is requested,
 * OnGetData parses the control's XML definition into _reportDef on first use, chooses the artifact
 * reference, runs the query through GetDataSet and turns each result row into a cloud item.
 * GetTranslatableStrings and ScanForQueries find the same control through GetGraphicControlDef and
 * parse their own copy of the definition, logging failures instead of throwing.
 */
using System;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// Besides handling the view, the two interfaces let report tooling read the words query
    /// straight from the control XML without running the view.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CustomWordsCloudReport_ViewHandler : CustomReport_ViewHandler,
        ITranslatableReportTemplate,
        IQueryOwner
    {
        /// <summary>
        /// Filled by Init on the first data request where bExecute is true; CreateGraphics reads
        /// it, so it must not run before Init.
        /// </summary>
        private CustomWordsCloudReportDef _reportDef;
        /// <summary>
        /// Set once by Init and never cleared, so later changes to the control XML are not reread
        /// by the same handler instance.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Returns the first control, in traversal order, whose Type is "Presentation" and SubType
        /// is "BusinessGraphics", or null when there is no view or no match; CreateView creates its
        /// control with these same two strings.
        /// </summary>
        public static AlfaControlDef? GetGraphicControlDef(AlfaViewDef? aViewDef)
        {
            if (aViewDef == null)
            {
                return null;
            }

            return aViewDef.TraverseControlDefs().FirstOrDefault(
                c => c.Type == "Presentation"
                     && c.SubType == "BusinessGraphics"
            );
        }

        #region ITranslatableReportTemplate Members

        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray result = new AlfaStrArray();
            if (aReport.ViewDef == null)
            {
                return result;
            }

            AlfaControlDef? controlDef = GetGraphicControlDef(aReport.ViewDef);
            // With no graphics control, or a control without XML, there is no query to scan, so
            // the empty array is returned.
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
            {
                return result;
            }

            // A fresh definition is parsed on every call instead of using _reportDef, so this
            // works even if OnGetData has never run on this instance.
            CustomWordsCloudReportDef reportDef = new CustomWordsCloudReportDef();
            reportDef.ReadXml(controlDef.XmlDef);

            string? query = reportDef.WordsQueryDef?.Query;
            if (query.HasContent())
            {
                try
                {
                    // Scanner errors are only logged at debug level, and result is returned as it
                    // stands.
                    AlfaTranslationScanner.ScanReportQuery(query, result, Cntx.ModelSource);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Report, ex.Message, ex);
                }
            }

            return result;
        }

        #endregion

        #region IQueryOwner Members

        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            // Owners that are not reports are ignored without any error.
            if (aQueryInfoObj.Owner is not AlfaReport report)
            {
                return;
            }

            AlfaControlDef? controlDef = GetGraphicControlDef(report.ViewDef);
            if (controlDef == null || controlDef.XmlDef.IsEmptyOrNull())
            {
                return;
            }

            CustomWordsCloudReportDef reportDef = new CustomWordsCloudReportDef();
            reportDef.ReadXml(controlDef.XmlDef);

            try
            {
                // The words query is registered under a translated label; any exception from
                // AddQuery is logged and not passed to the caller.
                aQueryInfoObj.AddQuery(reportDef.WordsQueryDef, SolTr.Translate("Words Query"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Report, ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Always builds a new view definition and replaces any view the report already has;
        /// AssemblyName and AssemblyClass point the view back at this handler type.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef viewDef = new AlfaViewDef
            {
                CanCreateBookmark = true,
                OwnerTag = aReport,
                Name = "Report_View",
                Caption = Tr.TranslateMM(aReport.Caption),
                SaveContext = true,
                Type = AlfaViewDef.Types.GraphicView,
                DesignType = AlfaViewDef.DesignTypes.GraphicView,
                Accessibility = AlfaAccessibility.Private,
                ObjectViewMode = ObjectViewMode.ContentArea,

                AssemblyName = typeof(CustomWordsCloudReport_ViewHandler).Assembly.GetName().Name,
                AssemblyClass = typeof(CustomWordsCloudReport_ViewHandler).FullName
            };

            // Method
            AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            viewDef.Methods.Add(method);

            //Panel
            AlfaControlDef panelControlDef = new AlfaControlDef
            {
                Name = "ParametersPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "Top",
                Height = 87,
                TabIndex = 0
            };
            viewDef.Controls.Add(panelControlDef);

            // Submit button
            AlfaControlDef submitButtonControlDef = new AlfaControlDef
            {
                Name = "SubmitButton",
                Type = "Button",
                DefaultButton = true,
                Height = 20,
                Width = 100,
                Caption = "Update",
                Submit = true,
                Left = 300,
                Top = 20,
                TabIndex = 0
            };
            // Submit together with RefreshOnSubmit on the presentation control means pressing
            // Update asks the graphic for fresh data.
            submitButtonControlDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            panelControlDef.Controls.Add(submitButtonControlDef);

            // Presentation

            // Creating Presentation OBJECT
            string poAlias = "PO1";

            // Type and SubType must stay as GetGraphicControlDef expects, and Source must equal
            // the presentation object's Name (poAlias) for the two to be linked.
            AlfaControlDef controlDef = new AlfaControlDef
            {
                Name = "CustomWordsCloud",
                Type = "Presentation",
                SubType = "BusinessGraphics",
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = poAlias,
                TabIndex = 1
            };
            // Binds the control's OnGetPresentationData event to OnGetData in this class.
            controlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
            controlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
            viewDef.Controls.Add(controlDef);

            AlfaPresentationDef presentationDef = new AlfaPresentationDef
            {
                Name = poAlias,
                AssemblyName = string.Empty,
                AssemblyClass = string.Empty,
                HasActionButton = false,
                HasDeleteButton = false,
                HasDetachButton = false,
                HasEditButton = false,
                HasShowButton = false,
                HasExportButton = true,
                HasNavigateButton = true,
                HasToolBar = true,
                HasCaptionBar = true,
                HasZoomButton = false
            };

            viewDef.PresentationObjects.Add(presentationDef);

            // Artifact items in the graphic can only be navigated; edit, show, delete and detach
            // are turned off.
            AlfaPresentationItemDef presentationItemDef = new AlfaPresentationItemDef("Artifact")
            {
                CanDelete = false,
                CanDetach = false,
                CanEdit = false,
                CanShow = false,
                CanNavigate = true
            };
            presentationDef.Items.Add(presentationItemDef);

            // A publication control is inserted only when the report has at least one publication
            // definition.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(viewDef, controlDef);
            }

            aReport.ViewDef = viewDef;
            // The object and its serialized XML are set together, so both describe the same view.
            aReport.View = viewDef.WriteXml();
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                if (!bExecute)
                {
                    return;
                }

                // Init runs lazily on the first call that gets past the bExecute check.
                if (!_initialized)
                {
                    Init(anObject);
                }

                AlfaReference artefactReference = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterReference = anObject.MasterReference;
                // For example, when the view was opened from a master object, that object's
                // reference is used and the context selector value is ignored.
                if (!masterReference.IsEmpty)
                {
                    artefactReference = masterReference; //masterReference is greater priority than BASEARTIFACTSELECTOR
                }

                CreateGraphics(anObject, artefactReference, anObject.ContextReference);
            }
            catch (Exception e)
            {
                // Exceptions are recorded on the presentation object's error state instead of
                // being propagated to the caller.
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// When the object, its control or the XML is missing, _reportDef keeps the defaults of a
        /// new definition, and _initialized is still set to true.
        /// </summary>
        private void Init(AlfaPresentationObject anObject)
        {
            _reportDef = new CustomWordsCloudReportDef();
            string? reportDefXml = anObject?.Control?.XmlDef;
            if (reportDefXml.HasContent())
            {
                _reportDef.ReadXml(reportDefXml);
            }

            _initialized = true;
        }

        private void CreateGraphics(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef,
            AlfaReference aContextReference)
        {
            // Padding is clamped so that it is never negative: a value of -5 becomes 0, while 8
            // stays 8.
            WordsCloudGraphics df = new WordsCloudGraphics
            {
                Width = _reportDef.Width,
                Height = _reportDef.Height,
                BackgroundColor = _reportDef.BackgroundColor,
                BorderColor = _reportDef.BorderColor,
                BorderThickness = _reportDef.BorderThickness,
                Padding = Math.Max(0d, _reportDef.Padding),
                Title = anObject.View.Caption
            };

            AlfaDataSet? ds = GetDataSet(anObject, _reportDef.WordsQueryDef, anArtefactRef, aContextReference);

            // With no data the method returns before GraphicObject is set, so this call assigns no
            // graphic.
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return;
            }

            if (_reportDef.ShowLegend)
            {
                anObject.CreateLegend();
            }
            else
            {
                anObject.DisableStandardLegend();
            }

            // The factory turns each data row into one cloud item, and items are added in row
            // order.
            CustomWordsCloudReportItemFactory factory = new CustomWordsCloudReportItemFactory(ds, _reportDef, anObject);

            AlfaPortfolioItemArray portfolioData = df.PortfolioData;

            // ds cannot be null here, because the IsNullOrEmpty check above returned early for
            // null.
            foreach (WordsCloudGraphics.WordsCloudItem item in ds!.Rows.Enumerate().Select(factory.CreateItem))
            {
                portfolioData.Add(item);
            }

            anObject.GraphicObject = df;
        }

        /// <summary>
        /// Returns null when there is no query definition or no query text, or when the text is
        /// only whitespace; for example "\r\n  " trims to an empty string.
        /// </summary>
        private AlfaDataSet? GetDataSet(AlfaPresentationObject anObject, ReportQueryDef? aQueryDef,
            AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            if (aQueryDef == null || aQueryDef.Query == null)
            {
                return null;
            }

            string queryText = aQueryDef.Query.TrimStart('\r', '\n', '\t', ' ');
            if (queryText == string.Empty)
            {
                return null;
            }

            CustomReportExecutor rptManager =
                new CustomReportExecutor(
                    Cntx.ModelSource,
                    AlfaDbRestrictedUserType.Report,
                    GetReport(anObject));
            rptManager.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            AlfaDataSet? ds;
            // In this file the only caller is CreateGraphics, and it always passes a non-null
            // object, so the query runs in that object's context; row stereotypes are added only
            // when the query text requires them.
            if (anObject != null)
            {
                ds = rptManager.ExecuteQuery(anObject, queryText, string.Empty, anArtefactRef, aContextRef);
                if (CommonUtil.RequireRowStereotypes(queryText))
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
            }
            else
            {
                // Without a presentation object, the artifact and context references are
                // substituted into the SQL before it is run directly.
                queryText = AlfaSql.GetParametrizedSql(Cntx.ModelSource,
                    queryText, anArtefactRef, aContextRef);
                ds = rptManager.GetDataSetByBriritorQuery(queryText);
            }

            return ds;
        }
    }
}
