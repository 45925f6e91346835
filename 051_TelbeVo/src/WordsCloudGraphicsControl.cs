/*
 * Renders a word-cloud graphic into the page as a control. CreateContent sizes the control from
 * the graphic and shows a no-data placeholder when there is nothing to draw. Otherwise it builds a
 * container div. For normal viewing that div sits with toolbars and a hidden tool control; for web
 * export it receives the graphic's SVG export data. When scripting is requested,
 * AddEmbeddedScripts emits client code that creates a cloud object, lays out the words prepared by
 * PrepareforJson and then, in a callback, generates the SVG and reports the rendering as done.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrideRen.Html;
using System.Text;
using QuanoLix.Utilities;
using static PrideRen.WordsCloudGraphics;


namespace TelbeVo
    {
    public class WordsCloudGraphicsControl : POControl
        {
        private readonly AlfaPresentationBusinessGraphics _bg;
        private readonly WordsCloudGraphics _gr;
        private readonly string _textAnchor;
        /// <summary>
        /// ID of the div that holds the cloud. It is set in CreateContent and passed to the script
        /// as divId, so AddEmbeddedScripts must run after it is set.
        /// </summary>
        private string _mainDiv = string.Empty;

        public WordsCloudGraphicsControl(IContentProvider anOwner, AlfaPresentationBusinessGraphics anObject)
            : base(anOwner, anObject)
            {
            this._bg = anObject;
            // The cast throws if GraphicObject has another type; a null GraphicObject leaves _gr
            // null, and CreateContent handles that case.
            this._gr = (WordsCloudGraphics) anObject.GraphicObject;
            this.ClassName = "jsobj po";
            this._textAnchor = anObject.ModelSource.IsRightToLeftCulture ? "end" : "start";
        }


        public override void CreateContent(bool bInsertScript)
            {
            base.Style["overflow"] = "auto";
            if (this._gr == null || this._gr.IsEmpty)
                {
                CreateNoDataControl(this);
                }
            else
                {
                // These sizes are read again in AddEmbeddedScripts, where a border is subtracted
                // from them.
                this.contentWidth = this._gr.Width;
                this.contentHeight = this._gr.Height;

                GenericControl parent = this;
                // Toolbars, key navigation and the tool control are added only when no web export
                // option is set; otherwise the content div goes directly under this control.
                if (PO.RenderForWebExport == WebExportRenderingOptions.None)
                    {
                    // The caption starts as a placeholder, and the script's message container
                    // provider later looks up the caption text element inside this object's
                    // element.
                    if (PO.CaptionBarString.IsEmptyOrNull())
                        {
                        PO.CaptionBarString = AlfaCore.Tr.Translate("Calculating...");
                        }

                    parent = this.CreateToolBars();
                    parent.Style["overflow"] = "auto";
                    // Print mode gets no keyboard navigation.
                    if (this.viewMode != QuanoLix.ObjectViewMode.Print)
                        ClientKeyNavHelper.EnableKeyNavigation(parent, string.Empty,
                            AlfaCore.Tr.Translate("Words Cloud Presentation"));
                    }


                // The div ID is derived from the control ID, so a control "po1" gets "po1_cnt".
                this._mainDiv = this.ID + "_cnt";
                GenericControl ccParent = parent.CreateControl("div");
                ccParent.ID = this._mainDiv;

                if (PO.RenderForWebExport == WebExportRenderingOptions.None)
                    {
                    POTool poTool = new POTool(this.owner, this.PO, this.ID);
                    poTool.HasLegend = PO.HasLegend;
                    poTool.HasPrint = true;
                    poTool.PageNext = false;
                    poTool.PagePrevious = false;
                    poTool.PageTop = false;
                    poTool.PageBottom = false;
                    poTool.HasZoom = false;
                    poTool.CreateContent(true);
                    // The tool control is created and added to the page but hidden.
                    poTool.Style["display"] = "none";
                    parent.Controls.Add(poTool);
                    }
                else
                    {
                    // For web export, any SVG export data is inserted as literal markup, and
                    // bInsertScript is cleared so that no layout script is emitted. If there is no
                    // such data, the script still runs when requested.
                    string svgContent = this._gr.SvgExportData;
                    if (svgContent.HasContent())
                        {
                        PrideRen.Html.LiteralControl cLit =
                            new PrideRen.Html.LiteralControl(svgContent);
                        ccParent.Controls.Add(cLit);
                        bInsertScript = false;
                        }
                    }

                if (bInsertScript)
                    {
                    this.AddEmbeddedScripts();
                    }
                }
            }

        private string _fontFamilyName
            {
            get => "Impact";
            }

        private void AddEmbeddedScripts()
            {
            string[]
                anExportButtonIds = new
                    string[0];
            // Only Export buttons that have both operation info and an id are passed on. The list
            // stays empty when there is no export button or its menu items are not an
            // AlfaButtonArray.
            if (this._bg.ExportButton?.MenuItems is AlfaButtonArray na)
                {
                anExportButtonIds = na
                    .Cast<AlfaButton>()
                    .Where(b => b.Operation == ButtonOperation.Export &&
                        b.OperationInfo.HasContent() && b.Id.HasContent())
                    .Select(b => b.Id)
                    .ToArray();
                }

            using (new TemporaryCultureSwitcher(null))
                {
                StringBuilder script = new StringBuilder();
                float width = this.contentWidth;
                float height = this.contentHeight;
                // A border counts only when its color is set and its thickness is positive.
                bool hasBorder = this._gr.BorderColor != Color.Empty && this._gr.BorderThickness > 0.0;

                if (hasBorder)
                    {
                    // The border takes space on both sides; width 400 with thickness 2 leaves 396
                    // for the cloud.
                    float borderSum = (float)(this._gr.BorderThickness + this._gr.BorderThickness);
                    width -= borderSum;
                    height -= borderSum;
                    }

                // The same id is passed to the client and also used in the selector that finds the
                // caption text element.
                string poId = this._bg != null ? this._bg.Id : string.Empty;
                script.AppendLine("alfapublicationservices.registerRenderingObject();");

                    QuanoLix.AlfaGuiScheme.VisualSelectionLayout layout = this.owner.GuiScheme.MatrixVisualSelectionLayout;
                    Dictionary<string, object> ojDiv = new Dictionary<string, object>
                        {
                            { "width", width },
                            { "height", height },
                            { "font", this._fontFamilyName },
                            { "padding", this._gr.Padding },
                            { "divId", this._mainDiv },
                            { "poId", poId },
                            { "modalLevel", this.owner.PresentationManager.ModalLevel },
                            { "exportButtonIds", anExportButtonIds },
                            { "svgExportResultAttributeName", "svg_content" },
                            {
                                "markerStyle", new
                                    Dictionary<string, object>
                                        {
                                            { "width", layout.MarkerWidthAndHeight },
                                            { "height", layout.MarkerWidthAndHeight },
                                            {
                                                "color", ColorTranslator.ToHtml(layout.MarkerColor)
                                            },
                                            { "opacity", layout.Opacity }
                                        }
                            }
                        };


                    // The client object is held in a script variable named by varName; the later
                    // startLayout and generateSvg calls depend on it, so this line must come
                    // first.
                    script.AppendLine("var " + this.varName + " = window.AlfaWordsCloud(" + JsonConvert.SerializeObject(ojDiv) + ");");
                    // Two fresh GUIDs act as placeholders in the translated message. The client
                    // replaces them with the placed and fetched counts, as the replacementMarker
                    // keys name them.
                    string orretrievedMarker = AlfaGuid.New();
                    string orplacedMarker = AlfaGuid.New();
                    string messageTemplate = string.Format(AlfaCore.Tr.Translate("{0} of {1} objects are displayed."),
                        orplacedMarker, orretrievedMarker);

                    Dictionary<string, object> messageOjDiv = new Dictionary<string, object>{
                        { "messageTemplate", messageTemplate },
                        { "titleTemplate", QuanoLix.StringExtensions.CleanInvalidXmlChars(messageTemplate) },
                        { "replacementMarkerFetched", orretrievedMarker },
                        { "replacementMarkerPlaced", orplacedMarker },
                        {
                            "messageContainerProvider",
                            new JRaw("function() { return document.querySelector(\"#" + poId + " .po_captionbar_txt\"); }")
                        }
                        };

                    if (this._gr.BackgroundColor != Color.Empty)
                        messageOjDiv.Add("bgColor", AlfaColorTranslator.ToHtml(this._gr.BackgroundColor));

                    if (hasBorder)
                        {
                        messageOjDiv.Add("borderColor", AlfaColorTranslator.ToHtml(this._gr.BorderColor));
                        messageOjDiv.Add("borderWidth", this._gr.BorderThickness);
                        }

                    string jsonOjDiv = JsonConvert.SerializeObject(messageOjDiv);
                    // This text becomes the layout callback: it builds the SVG from the laid-out
                    // words wds with the message and colour options, then reports the object as
                    // rendered.
                    string onLayouted = this.varName + ".generateSvg(wds," + jsonOjDiv + "); alfapublicationservices.notifyObjectRendered();";

                    // Each item is converted in order by PrepareforJson.
                    Dictionary<string, object>[] wordsToJson = this._gr.Items.Select(PrepareforJson).ToArray();

                    string words = JsonConvert.SerializeObject(wordsToJson);
                    // The emitted call passes the word list and a function that receives the
                    // laid-out words and runs the callback text.
                    script.AppendLine(this.varName + ".startLayout(" + words + ",\n function(wds){ " + onLayouted + " })");
                    this.owner.AddContentObject(string.Empty, null, script.ToString());
                }
            }

        private Dictionary<string, object> PrepareforJson(WordsCloudItem item)
            {
            // CreateLinkItem is called on the item before its LinkRef is read below.
            this._gr.CreateLinkItem(item);
            Dictionary<string, object> ojDiv = new Dictionary<string, object>
                        {
                            { "text", item.Text },
                            { "fontSize", item.WordFontSizePx },
                            {
                                "color", AlfaColorTranslator.ToHtml(item.Color)
                            },
                            { "rotate", item.WordRotationDegr },
                            { "toolTip", item.ToolTip },
                        };

            // Words without a link reference carry no link key at all, rather than an empty value.
            if (!AlfaReference.IsNullOrEmpty(item.LinkRef))
                {
                ojDiv.Add("torlafenRef", item.LinkRef.ToString());
                }

            return ojDiv;
            }
        }
    }
