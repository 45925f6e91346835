/*
 * Presents one diagram on screen, on the web and in print. The class builds, clones or loads an
 * AlfaDiagram, ties it to one shared draw state, and passes zoom, scrolling, sizing and hit areas
 * to a PresentationDiagramConverter. Selection is stored as a reference plus an active area. It is
 * resolved through the diagram's interaction dictionaries or through the converter, depending on
 * UseInteractionDictionaries. A rescan clears the old diagram, saves zoom and selection under a
 * hash key, rebuilds the data and areas, then restores those settings. Button enabling, navigation
 * and client events all read the selected area, and web print renders the diagram and an optional
 * legend into PNG pages.
 */
namespace PrideRen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using QuanoLix;
    using QuanoLix.Utilities;
    using AlfaCore;

    using Newtonsoft.Json.Linq;

    public partial class AlfaPresentationDiagram : AlfaPresentationObject
    {
        /// <summary>
        /// Used as both the Id and the Name of the developer-only button made in
        /// AfterCreateAllButtons. CheckLayouterManagerButton and IsButtonEnabled look the button up
        /// by this name.
        /// </summary>
        public const string LayouterManagerButton = "DiagramLayouterManager";
        /// <summary>
        /// View link that PreprocessNavigationEvent uses when the selected area's class derives
        /// from ReportDiagram.
        /// </summary>
        public const string DefaultReportDiagramViewLink = "GraphicView:ReportDiagramStatusLink";
        public const string DefaultStaticDiagramViewLink = "GraphicView:DefaultStaticDiagram";

        /// <summary>
        /// Режим отображения обратных связей
        /// </summary>
        public enum ConnectorsDisplayModeType
        {
            /// <summary>
            /// HideAll is pinned to 0, so a default-initialised ConnectorsDisplayMode starts as
            /// HideAll; the later members count up from it (ShowAll is 1 and so on).
            /// </summary>
            HideAll = 0,
            ShowAll,
            ShowAllForSelection,
            ShowIncomingForSelection,
            ShowOutgoingForSelection,
        }

        public class NodeLegend
        {
            public string Caption = "";

            public NodeLegend(string aCaption)
            {
                Caption = aCaption;
            }
        }

        public class IconTableItem
        {
            public string Icon = "";
            public string Caption = "";

            public IconTableItem(string anIcon, string aCaption)
            {
                Icon = anIcon;
                Caption = aCaption;
            }
        }

        public class ItemTable
        {
            public string ItemType = "";
            public string Caption = "";

            public System.Collections.ArrayList Items = new System.Collections.ArrayList();

            public ItemTable(string anItemType, string aCaption)
            {
                ItemType = anItemType;
                Caption = aCaption;
            }
        }

        public class ColorTableItem
        {
            public System.Drawing.Color Color = System.Drawing.Color.Transparent;
            public string Caption = "";

            public ColorTableItem(System.Drawing.Color aColor, string aCaption)
            {
                Color = aColor;
                Caption = aCaption;
            }
        }

        /// <summary>
        /// Описание индикатора пользовательского объекта
        /// </summary>
        public class UserItemIndicatorDef
        {
            /// <summary>
            /// All four fields start as empty strings. The constructor sets only three of them, so
            /// indName stays empty until IndName is assigned.
            /// </summary>
            private string slTag = "";
            private string icon = "";
            private string iValue = "";
            private string indName = "";

            public UserItemIndicatorDef(string aSLTag, string anIcon, string aValue)
            {
                slTag = aSLTag;
                icon = anIcon;
                iValue = aValue;
            }

            public string SLTag
            {
                get { return slTag; }
                set { slTag = value; }
            }

            public string Icon
            {
                get { return icon; }
                set { icon = value; }
            }

            public string Value
            {
                get { return iValue; }
                set { iValue = value; }
            }

            public string IndName
            {
                get { return indName; }
                set { indName = value; }
            }
        }

        //***********************************************
        protected AlfaDiagram diagram;
        /// <summary>
        /// One draw state object, made in InitDrawState. SetDiagramState attaches this same object
        /// as State to every diagram it is given, so diagrams created or loaded here share it.
        /// </summary>
        protected AlfaDiagramDrawState drawState;
        /// <summary>
        /// Created in both constructors. Zoom, scroll position, virtual size, bitmap and the
        /// non-dictionary area lookup all delegate to it, so most members assume it is not null.
        /// </summary>
        internal PresentationDiagramConverter converter;
        /// <summary>
        /// Kept in step with selectedArea by the SelectedArea setter and both SetSelection
        /// overloads. The SelectedRef setter changes only the reference and leaves selectedArea
        /// untouched.
        /// </summary>
        protected AlfaReference selectedRef = AlfaReference.Empty;
        /// <summary>
        /// Can be null while selectedRef is set, for example when SetSelection finds no area for
        /// the chosen reference.
        /// </summary>
        protected IAlfaItemActiveArea selectedArea;
        protected bool bLayouterManagerEnabled;
        protected string silverLightFileName = "";
        protected string webHtmlObject = "";
        protected string layouterDefName = "";

        public ConnectorsDisplayModeType ConnectorsDisplayMode { get; set; }

        public bool EnableConnectionsHighlighting { get; set; }

        public Color ConnectionsHighlightingColor { get; set; } = Color.Empty;

        public Color ItemSelectorColor { get; set; } = Color.Empty;

        public bool IsDashboardView { get; set; }
        /// <summary>
        /// Nullable, but only the value true selects the interaction-dictionary path in
        /// RescanInternal and SetSelection. Both false and null take the converter path, because
        /// the tests compare with == true.
        /// </summary>
        public bool? UseInteractionDictionaries = true;

        /// <summary>
        /// Both constructors run the same two steps in the same order: the draw state is prepared
        /// first, then the converter is built around this presentation object.
        /// </summary>
        public AlfaPresentationDiagram(AlfaModelSource aMS, AlfaGlobalVars aGlobals, string anId) : base(aMS, aGlobals, anId)
        {
            this.InitDrawState();
            converter = new PresentationDiagramConverter(this, true);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="aView"></param>
        public AlfaPresentationDiagram(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            this.InitDrawState();
            converter = new PresentationDiagramConverter(this, true);
        }

        public bool LayouterManagerEnabled
        {
            get { return bLayouterManagerEnabled; }
            set { bLayouterManagerEnabled = value; }
        }

        public string LayouterDefName
        {
            get { return layouterDefName; }
            set { layouterDefName = value; }
        }

        public override bool HasZoomButton
        {
            get { return false; }
        }

        /// <summary>
        /// Текущий сдвиг изображения
        /// </summary>
        public System.Drawing.Point CurrScrollPosition
        {
            get
            {
                // The scroll offset lives only in the converter; this property reads it from there
                // and writes it back there.
                return converter.CurrScrollPosition;
            }

            set
            {
                converter.CurrScrollPosition = value;
            }
        }

        /// <summary>
        /// Reports empty both when no diagram has been built and when the diagram has zero objects.
        /// </summary>
        public override bool IsEmpty()
        {
            if (diagram == null)
            {   return true;
            }

            return (diagram.Objects.Count <= 0);
        }

        /// <summary>
        /// Конвертер
        /// </summary>
        public PresentationDiagramConverter Converter
        {
            get
            {
                return converter;
            }
        }

        /// <summary>
        /// Диаграмма
        /// </summary>
        public AlfaDiagram Diagram
        {
            get { return diagram; }
            set
            {
                // Only a non-null diagram receives the shared draw state through SetDiagramState;
                // assigning null just drops the reference.
                this.diagram = value;
                if (this.diagram != null)
                {   SetDiagramState(this.diagram);
                }
            }
        }

        /// <summary>
        /// Размер диаграммы
        /// </summary>
        public Size Size
        {
            get
            {
                // Without a diagram the size is 0x0 and the unit falls back to Millimeter, so
                // callers get a usable value before the first rescan.
                if (this.diagram == null)
                {   return new Size(0, 0);
                }

                return this.diagram.FormatSize;
            }
        }

        /// <summary>
        /// Единица измерения размера диаграммы
        /// </summary>
        public AlfaDiagramFormatSizeUnit FormatSizeUnit
        {
            get
            {
                if (this.diagram == null)
                {   return AlfaDiagramFormatSizeUnit.Millimeter;
                }

                return this.diagram.FormatSizeUnit;
            }
        }

        /// <summary>
        /// Выбранная активная зона
        /// </summary>
        public IAlfaItemActiveArea SelectedArea
        {
            get
            {
                return selectedArea;
            }

            set
            {
                // Setting an area also replaces selectedRef with that area's reference; setting
                // null resets the reference to Empty, so the two never disagree after this setter
                // runs.
                selectedArea = value;
                if (selectedArea != null)
                {   selectedRef = selectedArea.Reference;
                }
                else
                {   selectedRef = AlfaReference.Empty;
                }
            }
        }

        public AlfaReference SelectedRef
        {
            get { return selectedRef; }
            set { selectedRef = value; }
        }

        public string SilverLightFileName
        {
            get { return silverLightFileName; }
        }

        public string WebHtmlObject
        {
            get { return webHtmlObject; }
        }

        /// <summary>
        /// Очищает состояние (выполняется перед перерисовкой)
        /// </summary>
        public override void Clear()
        {
            // RescanInternal calls this first, so every rebuild starts by disposing the previous
            // diagram and clearing the field.
            base.Clear();

            if (diagram != null)
            {   diagram.Dispose();
            }
            diagram = null;
        }

        /// <summary>
        /// Освобождает занимаемые ресурсы
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (diagram != null)
            {   diagram.Dispose();
            }
            diagram = null;
        }

        public override void SetZoomFactor(float aZoomFactor)
        {
            // The base records the factor first, then the converter is rescaled to match; the null
            // check covers a call made before the converter exists.
            base.SetZoomFactor(aZoomFactor);
            if (converter != null)
            {   converter.ZoomToFactor(aZoomFactor);
            }
        }

        protected override AlfaStrArray GetExportFormatTypes()
        {
            // Each entry is a "caption|extension" string appended after the image export types.
            // .pptx is always offered, .ppt2 only outside Client mode, and .docx only for
            // dashboard views.
            var array = AlfaImage.GetExportImageTypes();
            array.Add("SVG|.svg");
            array.Add($"{Tr.Translate("PPTX")}|.pptx");
            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Client)
            {   array.Add($"{Tr.Translate("PPTX")}|.ppt2");
            }
            array.Add($"{Tr.Translate("PDF")}|.pdf");
            if (this.IsDashboardView)
            {   array.Add($"{Tr.Translate("DOC")}|.docx");
            }
            return array;
        }

        /// <summary>
        /// Returns JavaScript source defining onSilverlightError. Both variants ignore ImageError
        /// and MediaError and build the same message fields. In Client mode the text is built line
        /// by line, its message lines end in \r\n, and it ends with alert. Otherwise a verbatim
        /// string is used, with \n endings, and a JavaScript Error is thrown instead.
        /// </summary>
        public string GetClientOnErrorScript()
        {
            string script = "";
            string nl = Environment.NewLine;
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Client)
            {
                // The Client-mode script begins with a newline, so it starts on a fresh line
                // wherever it is inserted.
                script = nl;
                script += "function onSilverlightError(sender, args) {" + nl;
                script += "  var appSource = \"\";" + nl;
                script += "  if (sender != null && sender != 0) {" + nl;
                script += "    appSource = sender.getHost().Source;" + nl;
                script += "  }" + nl;
                script += "  var errorType = args.ErrorType;" + nl;
                script += "  var iErrorCode = args.ErrorCode;" + nl;
                script += "  if (errorType == \"ImageError\" || errorType == \"MediaError\") {" + nl;
                script += "    return;" + nl;
                script += "  }" + nl;
                script += "  var errMsg = \"Unhandled Error in Silverlight Application \" +  appSource + \"\\r\\n\";" + nl;
                script += "  errMsg += \"Code: \"+ iErrorCode + \"\\r\\n\";" + nl;
                script += "  errMsg += \"Category: \" + errorType + \"\\r\\n\";" + nl;
                script += "  errMsg += \"Message: \" + args.ErrorMessage + \"\\r\\n\";" + nl;
                script += "  if (errorType == \"ParserError\") {" + nl;
                script += "    errMsg += \"File: \" + args.xamlFile + \"\\r\\n\";" + nl;
                script += "    errMsg += \"Line: \" + args.lineNumber + \"\\r\\n\";" + nl;
                script += "    errMsg += \"Position: \" + args.charPosition + \"\\r\\n\";" + nl;
                script += "  }" + nl;
                script += "  else if (errorType == \"RuntimeError\") {" + nl;
                script += "    if (args.lineNumber != 0) {" + nl;
                script += "      errMsg += \"Line: \" + args.lineNumber + \"\\r\\n\";" + nl;
                script += "      errMsg += \"Position: \" +  args.charPosition + \"\\r\\n\";" + nl;
                script += "    }" + nl;
                script += "    errMsg += \"MethodName: \" + args.methodName + \"\\r\\n\";" + nl;
                script += "  }" + nl;
                script += "  alert(errMsg);" + nl;
                script += "}";
            }
            else
            {
                // С Написанием Error не очень как-то позиционно работает, из-за этого не много переделал.
                // При выхове нового окна появлялись сообщения об ошибках
                // Скорее всего функция работала не в контексте дивов
                script = @"function onSilverlightError(sender, args) {
					var appSource = """";
					if (sender != null && sender != 0) {
					  appSource = sender.getHost().Source;
					}
            
					var errorType = args.ErrorType;
					var iErrorCode = args.ErrorCode;

					if (errorType == ""ImageError"" || errorType == ""MediaError"") {
					  return;
					}

					var errMsg = ""Unhandled Error in Silverlight Application "" +  appSource + ""\n"" ;

					errMsg += ""Code: ""+ iErrorCode + ""    \n"";
					errMsg += ""Category: "" + errorType + ""       \n"";
					errMsg += ""Message: "" + args.ErrorMessage + ""     \n"";

					if (errorType == ""ParserError"") {
						 errMsg += ""File: "" + args.xamlFile + ""     \n"";
						 errMsg += ""Line: "" + args.lineNumber + ""     \n"";
						 errMsg += ""Position: "" + args.charPosition + ""     \n"";
					}
					else if (errorType == ""RuntimeError"") {           
						 if (args.lineNumber != 0) {
							  errMsg += ""Line: "" + args.lineNumber + ""     \n"";
							  errMsg += ""Position: "" +  args.charPosition + ""     \n"";
						 }
						 errMsg += ""MethodName: "" + args.methodName + ""     \n"";
					}

					throw new Error(errMsg);
			  }";
            }
            return script;
        }

        public AlfaDiagram CreateDiagram()
        {   return this.CreateDiagram(false);
        }

        // bPixelUnits - в пикселях
        public AlfaDiagram CreateDiagram(bool bPixelUnits)
        {
            // Uses this presentation object's own base and context references.
            return this.CreateDiagram(this.BaseReference, this.ContextReference, bPixelUnits);
        }

        public AlfaDiagram CreateDiagram(AlfaReference aBaseRef, AlfaReference aContextRef, bool bPixelUnits = false)
        {
            // The new diagram comes from the model source's diagram manager and is bound to the
            // given references.
            AlfaDiagram diag = new AlfaDiagram(ms.DiagramManager, ms);
            diag.ModelSource = ms;
            diag.BaseReference = aBaseRef;
            diag.ContextReference = aContextRef;

            // The unit is applied before SetDiagramState, because that call reads PixelUnits to
            // choose the draw state's initial state. When the flag is false, the diagram keeps its
            // own default unit.
            if (bPixelUnits)
            {   diag.PixelUnits = bPixelUnits;
                diag.FormatSizeUnit = AlfaDiagramFormatSizeUnit.Pixel;
            }

            SetDiagramState(diag);

            return diag;
        }

        // 23.04.25 Прототипный диаграммный документ (диаграмма в аттрибуте)
        public AlfaDiagram CreatePrototypeDiagram(
            AlfaReference aBaseRef, AlfaReference aContextRef,
            string aDiagramDefName, bool bPixelUnits = false)
        {
            // Builds an ordinary diagram, then names its definition and loads that definition
            // through the assembly manager; the name must be set before InitDiagramDefinition
            // runs.
            AlfaDiagram diag = CreateDiagram(aBaseRef, aContextRef, bPixelUnits);
            diag.DiagramDefName = aDiagramDefName;
            diag.InitDiagramDefinition(ms.AssemblyManager);

            return diag;
        }

        /// <summary>
        /// Parses the source string and takes one of three paths: a toolbox diagram wrapped as a
        /// user item, a cloned managed diagram, or a static runtime diagram. On any failure it sets
        /// errorState and returns null rather than a diagram.
        /// </summary>
        public AlfaDiagram GetDiagram(string aDiagramSource)
        {
            AlfaDiagramManager dm = ms.DiagramManager;
            AlfaDiagram res = null;
            AlfaDiagramSource ds = new AlfaDiagramSource(aDiagramSource);
            if (ds.StaticDiagram == false)
            {
                // A missing group or diagram name is reported through errorState together with the
                // requested source text.
                AlfaDiagram diag = dm.GetDiagram(ds.GroupName, ds.DiagramName);
                if (diag == null)
                {
                    this.errorState.SetError(Tr.Translate("The diagram has not been found: ") + aDiagramSource);
                    return null;
                }

                // A toolbox diagram is not cloned. A new diagram with the same format and size is
                // made, holding a single user item that covers the whole page, points at the
                // toolbox diagram by its source string and is bound to BaseReference.
                if (diag.IsToolbox)
                {
                    res = new AlfaDiagram(dm, ms);
                    res.Format = diag.Format;
                    res.FormatSize = diag.FormatSize;
                    var docRect = new AlfaDRect(new Point(0, 0), res.FormatSize);
                    string userItemSource = AlfaDiagramSource.GetSourceString(ds.GroupName, ds.DiagramName);
                    res.CreateUserItem(BaseReference,
                                       userItemSource,
                                       docRect,
                                       false,
                                       -1);
                }
                else
                {
                    // A cloned diagram is moved onto this model source, gets its code executor and
                    // definition set up, and has every object rebound to BaseReference.
                    res = (AlfaDiagram)diag.Clone();
                    res.ModelSource = ms;
                    res.InitCodeExecutor(ms.AssemblyManager);
                    res.InitDiagramDefinition(ms.AssemblyManager);

                    for (int i = 0; i < res.Objects.Count; i++)
                    {   res.Objects[i].ObjRef = BaseReference;
                    }
                }
            }
            else
            {
                // A static diagram is loaded at run time. If loading reports an error, its error
                // state is taken over and the diagram is disposed before returning null.
                res = dm.LoadRuntimeDiagram(ds, ms);
                if (res.ErrorState.IsError == true)
                {
                    this.errorState = res.ErrorState;
                    res.Dispose();
                    return null;
                }

                // Pixel-unit diagrams of Version 100 get the Sl_100 render type. This happens
                // before SetDiagramState, which copies DesignRenderType into the shared draw
                // state.
                if (res.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel && res.Version == 100)
                {   res.DesignRenderType = AlfaDiagramDesignRenderType.Sl_100;
                }
            }

            // Every path that succeeds then takes this object's references and the view and
            // control parameters.
            res.BaseReference = this.BaseReference;
            res.ContextReference = this.ContextReference;
            res.ViewParameters = View.Parameters;
            res.ControlParameters = Control.Parameters;

            // The draw state is attached before the diagram is marked dirty and rescanned. An
            // error raised by Rescan also discards the diagram and yields null.
            SetDiagramState(res);
            res.Dirty = true;
            res.Rescan();

            if (res.ErrorState.IsError == true)
            {
                this.errorState = res.ErrorState;
                res.Dispose();
                return null;
            }
            return res;
        }

        /// <summary>
        /// Works like the static branch of GetDiagram, but loads by reference and copies the error
        /// state into a new ErrorState. It does not mark the diagram dirty or rescan it.
        /// </summary>
        public AlfaDiagram LoadStaticDiagram(AlfaReference aDiagramRef)
        {
            AlfaDiagramManager dm = ms.DiagramManager;
            AlfaDiagram res = dm.LoadRuntimeDiagram(aDiagramRef, ms);
            if (res.ErrorState.IsError == true)
            {   this.errorState = new ErrorState(res.ErrorState);
                res.Dispose();
                return null;
            }
            if (res.FormatSizeUnit == AlfaDiagramFormatSizeUnit.Pixel && res.Version == 100)
            {   res.DesignRenderType = AlfaDiagramDesignRenderType.Sl_100;
            }

            res.BaseReference = this.BaseReference;
            res.ContextReference = this.ContextReference;
            res.ViewParameters = View.Parameters;
            res.ControlParameters = Control.Parameters;
            SetDiagramState(res);

            return res;
        }

        public AlfaDiagramDrawState DrawState
        {
            get
            {
                return drawState;
            }
        }

        private void InitDrawState()
        {
            // Made with no diagram or graphics yet (both null), only the GUI scheme, and an origin
            // of 0,0; later diagrams are attached through SetDiagramState.
            drawState = new AlfaDiagramDrawState(null, null, ms.GuiScheme);
            drawState.DefWinOrigin = new Point(0, 0);
            drawState.SetInitialState();
        }

        /// <summary>
        /// Copies the diagram's render type into the shared draw state, resets that state for pixel
        /// or non-pixel units, takes the smoothing length from the diagram's attributes and sets
        /// the state as the diagram's State. The smoothing length is mirrored onto the converter's
        /// own state so both draw alike.
        /// </summary>
        private void SetDiagramState(AlfaDiagram aDiagram)
        {
            if (drawState != null)
            {
                drawState.DesignRenderType = aDiagram.DesignRenderType;
                drawState.SetInitialState(aDiagram.PixelUnits);
                drawState.SmoothingLength = aDiagram.Attributes.SmoothingLength;
                aDiagram.State = drawState;

                if (converter != null)
                {   converter.State.SmoothingLength = drawState.SmoothingLength;
                }
            }
        }

        protected override void RescanInternal()
        {
            // Clear disposes the old diagram first. SaveRunTimeSettings then stores the zoom and
            // selected area of the previous build, and RestoreRunTimeSettings at the end puts them
            // back onto the new one.
            this.Clear();
            SaveRunTimeSettings();

            // clear all cached diagram instances in memory
            this.ms.RemoveAllPersistentInstancesFromMemory();

            // build a new diagram
            this.GetObjectData();

            // The rebuild may leave diagram null, so diagram-specific steps are guarded.
            if (diagram != null)
            {
                // Collapsed links are hidden before any areas are created.
                diagram.HideAllCollapsedLinks();
            }
            // The layout manager button's visibility is refreshed from bLayouterManagerEnabled on
            // every rescan.
            CheckLayouterManagerButton();

            // create areas
            if (this.UseInteractionDictionaries == true)
            {
                // Areas come from exactly one of two sources. SetSelection tests the same flag, so
                // the lookup it uses always matches the areas built here.
                diagram?.CreateInteractionDictionaries();
            }
            else
            {
                converter.CreateActiveAreas();
            }

            RestoreRunTimeSettings();
        }

        public override void SaveRunTimeSettings()
        {
            // Settings are keyed by a hash of this presentation object. An existing settings
            // object is reused, otherwise a new one is made, and nothing is stored when the model
            // source or its solution is null.
            string hash = PresentationDiagramSettings.CreateHashKey(this);
            PresentationDiagramSettings info = ms?.Solution?.GetSettings(hash) as PresentationDiagramSettings;
            if (info == null)
            {   info = new PresentationDiagramSettings();
            }

            // Records the converter's zoom scaling and the current area, or null when nothing is
            // selected.
            info.ZoomScaling = converter.ZoomScaling;

            if (SelectedArea != null)
            {   info.SelectedArea = SelectedArea;
            }
            else
            {   info.SelectedArea = null;
            }

            ms?.Solution?.SetSettings(hash, info);
        }

        public override void RestoreRunTimeSettings()
        {
            string hash = PresentationDiagramSettings.CreateHashKey(this);
            PresentationDiagramSettings info = ms?.Solution?.GetSettings(hash) as PresentationDiagramSettings;
            // Only applies when settings exist for this key. Going through the SelectedArea setter
            // also derives selectedRef from the stored area.
            if (info != null)
            {   this.SelectedArea = info.SelectedArea;
                this.converter.ZoomScaling = info.ZoomScaling;
            }
        }

        protected override void AfterCreateAllButtons()
        {
            // The button is added only for developer users with an expand manager. It applies to
            // the base instance and stays enabled in show mode, and CheckLayouterManagerButton
            // later controls whether it is visible.
            if ((this.ModelSource.ExpandManager != null) && this.ModelSource.ExpandManager.IsDeveloper)
            {
                AlfaButton b = rootButton.CreateChildButton();
                b.ApplyTo = "BaseInstance";
                b.IsStandard = true;
                b.Id = LayouterManagerButton;
                b.DisableInShowMode = false;
                b.Name = LayouterManagerButton;
                var caption = Tr.Translate("Layout Manager") + "...";
                b.Caption = caption;
                b.Operation = ButtonOperation.LayouterManager;
            }
            base.AfterCreateAllButtons();
        }

        protected void CheckLayouterManagerButton()
        {
            AlfaButton btn = FindButtonByName(LayouterManagerButton);
            if (btn != null)
            {
                btn.Visible = bLayouterManagerEnabled;
            }
        }

        public override bool IsButtonEnabled(AlfaButton aBtn)
        {
            // This button is always enabled; whether it appears is decided separately by its
            // Visible flag.
            if (aBtn.Name == LayouterManagerButton)
            {
                return true;
            }

            // While a navigation diagram area is selected, Edit and Navigate are forced on.
            if (selectedArea != null && AlfaItemActiveArea.IsNavigationDiagram(selectedArea))
            {
                if (aBtn.Operation == ButtonOperation.Edit ||
                    aBtn.Operation == ButtonOperation.Navigate)
                {
                    return true;
                }
                else
                {   return base.IsButtonEnabled(aBtn);
                }
            }
            else
            {   return base.IsButtonEnabled(aBtn);
            }
        }

        /// <summary>
        /// Yields zero or one reference: the current selectedRef, unless it is empty.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {   var sel = new AlfaRefArray();
            if (this.selectedRef.IsEmpty == false)
            {   sel.Add(selectedRef);
            }
            return sel;
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray sel = new POSelectionArray();
            if (this.selectedRef.IsEmpty == false)
            {
                POSelection posel = new POSelection(selectedRef);
                if (selectedArea != null && selectedArea.Category != "")
                {
                    // The area's category string is split on commas with StringSplitOptions.None,
                    // so empty pieces are kept: "A,,B" yields "A", "", "B".
                    posel.Categories.AddRange(selectedArea.Category.Split(',', StringSplitOptions.None));
                }

                sel.Add(posel);
            }
            return sel;
        }

        public override void SetSelection(AlfaRefArray aSel)
        {
            // Only the first reference is used and any others are ignored. An empty array clears
            // both the reference and the area, and OnSelectionCommited fires in every case.
            if (aSel.Count > 0)
            {
                selectedRef = aSel[0];
                if (this.UseInteractionDictionaries == true)
                {
                    selectedArea = null;
                    // When several areas share the reference, the last one registered in RefDict
                    // is taken. If none is found, selectedArea stays null while selectedRef stays
                    // set.
                    if (diagram != null && diagram.IDicts.RefDict.TryGetValue(selectedRef, out List<IAlfaItemActiveArea> areaList))
                    {
                        selectedArea = areaList.Last();

                    }
                }
                else
                {
                    selectedArea = converter.GetArea(selectedRef);
                }
            }
            else
            {
                selectedRef = AlfaReference.Empty;
                selectedArea = null;
            }
            this.OnSelectionCommited();
        }

        public void SetSelection(int anId)
        {
            // Both fields are cleared first, so an unknown id leaves an empty selection. Otherwise
            // the reference is taken from the area that was found.
            selectedRef = AlfaReference.Empty;
            selectedArea = null;
            if (this.UseInteractionDictionaries == true)
            {
                if (diagram != null && diagram.IDicts.IdDict.TryGetValue(anId, out IAlfaItemActiveArea areaSt))
                {
                    selectedArea = areaSt;
                }
            }
            else
            {
                selectedArea = converter.GetArea(anId);
            }

            if (selectedArea != null)
            {   selectedRef = selectedArea.Reference;
            }
            this.OnSelectionCommited();
        }

        /// <summary>
        /// Установить выделение (c клиента)
        /// </summary>
        /// <param name="anId">Идентификатор выделенной области</param>
        public void SetClientSelection(AlfaPresentationManager pm, int anId)
        {
            // The selection is saved right away, so the next rescan restores this client-chosen
            // area.
            SetSelection(anId);

            SaveRunTimeSettings();
        }

        public override bool EnableItemOperation(AlfaReference aRef, ButtonOperation anOperation)
        {
            // For the selected navigation area, only Edit and Navigate are allowed on its reference.
            // Every other operation is refused.
            if (selectedArea != null
                && selectedArea.Reference.Equals(aRef)
                && AlfaItemActiveArea.IsNavigationDiagram(selectedArea))
            {
                // Applies only when aRef is the selected area's own reference and that area is a
                // navigation diagram; any other reference goes to the base rule.
                if (anOperation == (ButtonOperation.Edit) || anOperation == (ButtonOperation.Navigate))
                {
                    return true;
                }
                else
                {   return false;
                }
            }
            else
            {   return base.EnableItemOperation(aRef, anOperation);
            }
        }

        /// <summary>
        /// For a navigation-diagram area, builds a view URL in layers, each one overriding the
        /// last. First a default is taken from the view: the control source for dashboards, the
        /// view name for report views, or else a GraphicView link to the view. Then the class can
        /// override it: ReportDiagram uses the report link, and USERPROJECT uses the class
        /// settings' graphic view. Finally, a matching connected diagram with a non-empty ViewLink
        /// overrides everything.
        /// </summary>
        public override void PreprocessNavigationEvent(AlfaActionInfo anInfo)
        {
            if (this.selectedArea != null)
            {
                if (AlfaItemActiveArea.IsNavigationDiagram(selectedArea))
                {
                    string url = "";
                    AlfaClass cls;
                    if (this.View.ViewType == AlfaViewType.Dashboard)
                    {
                        if (this.Control != null)
                        {   url = this.Control.Source;
                        }
                    }
                    else
                    {
                        AlfaViewType viewType = AlfaViewType.GraphicView;
                        if (this.View.IsReportView)
                        {
                            viewType = AlfaViewType.Report;
                            url = this.View.Name;
                        }
                        else
                        {   url = AlfaObjectDef.CreateViewLink(viewType, this.View.Name);
                        }
                    }

                    cls = ms.FindClassById(selectedArea.Reference.ClassId);
                    if (cls != null)
                    {
                        // The definition name used to match connected diagrams defaults to the
                        // class name; for report diagrams it is read from the DIAGRAMDEF attribute
                        // of the area's reference.
                        string diagramDef = cls.Name;
                        if (cls.HasParent("ReportDiagram"))
                        {
                            url = DefaultReportDiagramViewLink;
                            diagramDef = ms.Context.GetStrValue(selectedArea.Reference, "DIAGRAMDEF");
                        }
                        else if (cls.HasParent("USERPROJECT"))
                        {
                            AlfaClassSettings settings = this.ModelSource.Solution.GetClassSettings(cls.Name, false);
                            if (settings != null && !string.IsNullOrEmpty(settings.GraphicView))
                            {   url = AlfaObjectDef.CreateViewLink(AlfaViewType.GraphicView, settings.GraphicView);
                            }
                        }

                        if (this.diagram != null && this.diagram.DiagramDef != null)
                        {
                            // The first connected-diagram entry whose DiagramDef matches wins;
                            // null entries are skipped by the null-conditional access.
                            var connectionDescription = diagram.DiagramDef.ConnectedDiagrams.FirstOrDefault(n => n?.DiagramDef == diagramDef);
                            if (connectionDescription != null && !(string.IsNullOrEmpty(connectionDescription.ViewLink)))
                            {
                                url = connectionDescription.ViewLink;
                            }
                        }
                    }

                    // An empty URL leaves the area's existing NavigationUrl unchanged; otherwise
                    // it becomes "View=" followed by the URL.
                    if (!(string.IsNullOrEmpty(url)))
                    {   selectedArea.NavigationUrl = "View=" + url;
                    }
                }

                // Any area with a navigation URL, navigation diagram or not, turns the event into
                // a Navigate to that URL. The event's own reference is kept when it is already set.
                if (!string.IsNullOrEmpty(selectedArea.NavigationUrl))
                {
                    if (anInfo.Reference.IsEmpty)
                    {   anInfo.Reference = selectedArea.Reference;
                    }

                    anInfo.View = selectedArea.NavigationUrl;
                    anInfo.SetOperation(QuanoLix.ButtonOperation.Navigate);
                    return;
                }
            }
            // Reached when nothing is selected or the selected area has no navigation URL.
            base.PreprocessNavigationEvent(anInfo);
        }

        /// <summary>
        /// Увеличение значения масштаба
        /// </summary>
        public bool ZoomIn()
        {
            // The converter is rescaled only when the zoom object reports a change. ZoomOut and
            // ZoomTo follow the same rule.
            bool bZoomed = zoom.ZoomIn();
            if (bZoomed == true)
            {   converter.ZoomToFactor(zoom.Factor);
            }
            return bZoomed;
        }

        /// <summary>
        /// Уменьшение значения масштаба
        /// </summary>
        public bool ZoomOut()
        {
            bool bZoomed = zoom.ZoomOut();
            if (bZoomed == true)
            {   converter.ZoomToFactor(zoom.Factor);
            }
            return bZoomed;
        }

        /// <summary>
        /// Сброс масштаба к значению по умолчанию
        /// </summary>
        public bool ResetZoom()
        {
            bool bZoomed = zoom.ResetZoom();
            // Unlike the other zoom methods, the reset pushes the factor to the converter even
            // when the zoom value did not change.
            converter.ZoomToFactor(zoom.Factor);
            return bZoomed;
        }

        /// <summary>
        /// Установка произвольного значения фактора увеличения
        /// </summary>
        public bool ZoomTo(float aFactor)
        {
            bool bZoomed = zoom.ZoomTo(aFactor);
            if (bZoomed == true)
            {
                converter.ZoomToFactor(zoom.Factor);
            }
            return bZoomed;
        }

        public bool SetAreaInFocus(AlfaItemActiveArea anArea)
        {
            return converter.SetAreaInFocus(anArea);
        }

        public void AdjustScrollPosition(Size aControlSize)
        {
            converter.AdjustScrollPosition(aControlSize);
        }

        // Получить размер диаграммы (в пикселях). определяется по активным зонам.
        public Size GetVirtualSize()
        {
            return converter.GetVirtualSize();
        }

        /// <summary>
        /// Обрезка размера диаграммы с учётом сдвига
        /// </summary>
        public void TruncateDiagramSize()
        {
            if (diagram == null)
            {   return;
            }

            AlfaDRect r = new AlfaDRect();
            // The occupied rectangles of all objects are joined into one. The first rectangle
            // seeds the union, so the empty default is not part of it.
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDRect rect = diagram.Objects[i].OccupiedRectangle();
                if (i == 0)
                {   r = rect;
                }
                else
                {   r |= rect;
                }
            }

            // A margin of 5 is added to the right and bottom edges after truncating to int. For
            // example, Right 200.7 and Bottom 150.2 give 205 and 155.
            int width = (int)r.Right + 5;
            int height = (int)r.Bottom + 5;

            diagram.CustomFormatSize = new Size(height, width);
            diagram.Landscape = true;
            diagram.SetFormat(AlfaDiagramFormat.CustomFormatName);
        }


        /// <summary>
        /// Renders the diagram page by page into PNG files named "&lt;guid&gt;_&lt;page&gt;.PNG" in
        /// aDirectory. It returns the bare file names, registers the full paths in TmpFiles, and
        /// returns an empty list when there is no diagram.
        /// </summary>
        public override AlfaStrArray GetDataForWebPrint(SizeF aSize, int aResolution, float aScaling, string aDirectory)
        {
            AlfaStrArray res = new AlfaStrArray();

            if (diagram == null)
            {
                return res;
            }
            Color bkgColor = Color.White;
            string imageBaseName = AlfaGuid.New();
            // A copy of the diagram attributes is taken here and written back in the outer
            // finally, so the print setup's changes to them are undone even if rendering throws.
            var da = new AlfaDiagramAttributes();
            da.Set(diagram.Attributes);
            // Scale relative to 96 dpi, used for the legend image; a resolution of 300 gives
            // 3.125.
            float resScalingFactor = aResolution / 96.0f;

            Image imgLegend = null;
            Rectangle rLegend = Rectangle.Empty;
            try
            {
                // The area the objects occupy, widened by 1 on each side, gives the diagram offset
                // and size for printing.
                AlfaDRect r = diagram.Objects.OccupiedRectangle();
                r.Inflate(1, 1);
                Rectangle rc = r;

                AlfaDiagramPrintBase printBase = new AlfaDiagramPrintBase(diagram);
                // обнуление полей
                printBase.SetAttributesNullMargins();
                printBase.DiagramOffset = rc.Location;
                printBase.DiagramSize = rc.Size;
                printBase.Resolution = aResolution;
                printBase.PrintScale = aScaling;
                printBase.PhysicalMode = false;
                printBase.PaperSize = new AlfaDSize(aSize.Width, aSize.Height);
                printBase.BeginPrint();
                Size paperSize = printBase.PixelPageSize;

                // настройка легенды
                if (legend != null)
                {
                    imgLegend = legend.GetImage(ms, resScalingFactor);
                    // расчет числа страниц
                    if (imgLegend != null)
                    {
                        Size sizeDoc = Size.Empty;
                        Rectangle rectDiagram = new Rectangle(new Point(0, 0), printBase.PixelDiagramSize);
                        // The legend sits 10 pixels from the left and 10 below the diagram. The
                        // page grid uses ceiling division: a document 2500 wide on paper 1000 wide
                        // needs (2500+999)/1000 = 3 columns. Without a legend the page count is
                        // left to printBase.
                        rLegend = new Rectangle(10, rectDiagram.Bottom + 10, 0, 0);
                        rLegend.Size = imgLegend.Size;
                        sizeDoc.Width = Math.Max(rectDiagram.Right, rLegend.Right);
                        sizeDoc.Height = rLegend.Bottom;

                        Size pages = new Size();
                        pages.Width = (sizeDoc.Width + paperSize.Width - 1) / paperSize.Width;
                        pages.Height = (sizeDoc.Height + paperSize.Height - 1) / paperSize.Height;

                        printBase.Pages = pages;
                    }
                }

                // At least one page is always rendered; HasMorePages decides whether another
                // follows.
                bool bPrecessMore = true;
                while (bPrecessMore == true)
                {
                    // номер текущей страницы
                    int pageIndex = printBase.CurrentPage;

                    // выполняем рисование страницы
                    Bitmap bmpTmp = null;
                    Graphics graphics = null;
                    string fileName = imageBaseName + "_" + pageIndex.ToString(CultureInfo.InvariantCulture) + ".PNG";
                    string fileFullPath = System.IO.Path.Combine(aDirectory, fileName);
                    try
                    {
                        Rectangle prtAreaRect = new Rectangle(0, 0, paperSize.Width, paperSize.Height);
                        try
                        {
                            // A failed bitmap allocation is logged and rethrown as the "too large
                            // image" error.
                            bmpTmp = new Bitmap(prtAreaRect.Width, prtAreaRect.Height);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                            throw new PrideRenException(AlfaPresentationObject.TooLargeImageMessage);
                        }

                        graphics = Graphics.FromImage(bmpTmp);
                        using (SolidBrush brsh = new SolidBrush(bkgColor))
                        {
                            // A new Bitmap starts transparent, so each page is filled with white
                            // before drawing.
                            graphics.FillRectangle(brsh, prtAreaRect);
                        }

                        // вывод диаграммы
                        printBase.PrintPage(graphics);

                        // вывод легенды
                        if (imgLegend != null)
                        {
                            // The page's grid position times the paper size gives the page
                            // rectangle in document pixels; page (1,0) with 1000x1400 paper starts
                            // at (1000,0). Only the part of the legend inside that rectangle is
                            // drawn. p1 is where it lands on the page, and rLeg is shifted into
                            // the legend image's own coordinates to serve as the source rectangle.
                            Point ptPage = printBase.GetPagePos(pageIndex);
                            Point pMsPage = new Point(
                                paperSize.Width * ptPage.X,
                                paperSize.Height * ptPage.Y);

                            Rectangle rPage = new Rectangle(pMsPage, paperSize);

                            Rectangle rLeg = rLegend;
                            if (rLeg.IntersectsWith(rPage))
                            {
                                Region oldClip = new Region(new Rectangle(0, 0, paperSize.Width, paperSize.Height));
                                graphics.Clip = oldClip;

                                rLeg.Intersect(rPage);
                                Point p1 = new Point(rLeg.Left - rPage.Left, rLeg.Top - rPage.Top);
                                rLeg.Location = new Point(rLeg.Left - rLegend.Left, rLeg.Top - rLegend.Top);
                                graphics.DrawImage(imgLegend, p1.X, p1.Y, rLeg, GraphicsUnit.Pixel);

                                oldClip.Dispose();
                            }
                        }

                        // Graphics is disposed and nulled before saving, so the finally block does
                        // not dispose it twice; the bitmap is disposed there after the save.
                        graphics.Dispose();
                        graphics = null;
                        bmpTmp.Save(fileFullPath, ImageFormat.Png);
                    }
                    finally
                    {
                        if (graphics != null)
                        {   graphics.Dispose();
                        }
                        bmpTmp?.Dispose();
                    }

                    // сохранение изображения
                    res.Add(fileName);
                    this.TmpFiles.Add(fileFullPath);
                    bPrecessMore = printBase.HasMorePages();
                }

            }
            finally
            {
                if (imgLegend != null)
                {   imgLegend.Dispose();
                }
                diagram.Attributes.Set(da);
            }
            return res;
        }

        /// <summary>
        /// Размер изображения в пикселях
        /// </summary>
        public override Size PixelSize
        {
            get
            {
                // Without a converter there is no size or bitmap, so an empty size and null are
                // returned.
                if (converter == null)
                {   return Size.Empty;
                }
                return converter.GetVirtualSize();
            }
        }

        /// <summary>
        /// Возвращает буфер с изображением
        /// </summary>
        /// <returns></returns>
        public override Image GetBitmap()
        {
            if (converter == null)
            {   return null;
            }

            AlfaPOImage poImage = converter.GetBitmap();
            if (poImage != null)
            {   return poImage.Image;
            }
            else
            {   return null;
            }
        }

        public void SetDiagramSizeByWebContext(AlfaDiagram aDiagram, bool bUseConstraints)
        {
            // Does nothing when the diagram is null or there is no web device context. Otherwise
            // the screen size in pixels becomes logical width and height, rounded up.
            if (aDiagram != null && (ModelSource.WebDC != null))
            {
                Size sz = ModelSource.WebDC.ScreenSize;
                aDiagram.Width = GetLogCeilingValue(sz.Width);
                aDiagram.Height = GetLogCeilingValue(sz.Height);

                if (bUseConstraints == true)
                {
                    // Only the width is reduced: by 10, plus 12 for an Outside slide-in toolbar,
                    // or 2 for Inside. For example, Outside takes 22 off the width.
                    int adjustValue = 10;
                    adjustValue += ms.GuiScheme.SlideInMode == SlideInToolbarMode.Outside ? 12
                        : ms.GuiScheme.SlideInMode == SlideInToolbarMode.Inside ? 2 : 0;

                    aDiagram.Width -= adjustValue;
                }
            }
        }

        private int GetLogCeilingValue(double aDevValue)
        {
            // Divides device pixels by the pixels-per-millimetre constant and rounds up, so a
            // quotient of 264.2 becomes 265.
            return (int)Math.Ceiling(aDevValue / AlfaDiagramDrawState.DefPXMM);
        }

        public override (bool, AlfaReference) PreprocessRedirectedToButtonEvent(PresentationEvent ev, AlfaPresentationManager aPm, AlfaButton anAssociatedButton)
        {
            // Without a payload the event is reported as unhandled, with an empty reference.
            if (ev.EventPayload == null)
            {   return (false, AlfaReference.Empty);
            }

            // An integer "itemid" takes priority and selects by area id; an unknown id clears the
            // selection. Otherwise the "result" string is read as a reference, and an empty one
            // leaves the selection unchanged.
            var id = ev.EventPayload.Value<int?>("itemid");
            if (id.HasValue)
            {
                this.SetSelection(id.Value);
            }
            else
            {
                var itemRef = new AlfaReference(ev.EventPayload.Value<string>("result"));
                if (AlfaReference.IsNullOrEmpty(itemRef) == false)
                {   this.SetSelection(new AlfaRefArray(itemRef));
                }
            }

            // The resulting selection is saved, and its first reference, or Empty, is returned
            // together with true.
            this.SaveRunTimeSettings();
            var idNew = this.GetSelection().FirstOrDefault() ?? AlfaReference.Empty;

            return (true, idNew);
        }
    }
}
