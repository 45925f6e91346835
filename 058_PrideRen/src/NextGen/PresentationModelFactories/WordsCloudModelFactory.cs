/*
 * Converts a business-graphics presentation object whose graphic is a WordsCloudGraphics into a
 * WordsCloudGraphicsModel. Create validates the object, stores it and the working size in instance
 * fields, and then calls CreateWordsCloud. That method builds an HTML div with an optional header
 * and an SVG element, and turns each word into a dictionary through PrepareforJson. The helpers
 * read presObj, bg, portfolio and the object size from fields instead of parameters, so Create
 * must assign them first. When a fitted size applies, the portfolio's width and height are changed
 * only for the duration of the build and restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen.Html;
using PrideRen.Model;
using MibeNor.Model.Response;
using QuanoLix;

namespace PrideRen.NextGen.PresentationModelFactories;

public class WordsCloudModelFactory : AlfaPresObjectModelFactory
{
    private AlfaPresentationBusinessGraphics bg;
    private WordsCloudGraphics portfolio;
    private AlfaPresentationObject presObj;
    // Predefined width of generated image.
    int objectWidth;
    // Predefined height of generated image
    int objectHeight;
    // Html tag based offset properties 
    const int captionPadding = 20;
    const int captionFontSize = 13;

    #region member variables
    private string mainDiv = "";
    private string contentPanel = "";
    private string svgPanel = "";
    private bool _needResize;
    private bool bFixedSize;
    /// <summary>
    /// Used as the top, right and bottom margins in CreateWordsCloud. The SVG call passes
    /// objectWidth - 40 and objectHeight - 40.
    /// </summary>
    int minTextHeight = 40;
    int maxTextHeight = 100;
    int offMargin = 20;
    Size _fittedSize = Size.Empty;
    /// <summary>
    /// Create saves this value before rendering and writes it back after a resized render.
    /// </summary>
    float contentWidth = 1000;
    float contentHeight = 1000;
    string varName = "";
    string poId = "";

    #endregion member variables
    #region begin of contructors
    readonly NoDataPresentationObjectFactory _noDataFactory;
    readonly PresentationObjectCaptionbarModelFactory _presentationObjectCaptionbarModelFactory;
    readonly AlfaPresentationBusinessGraphics _bg;
    readonly WordsCloudGraphics _gr;
    private readonly string _textAnchor;

    public WordsCloudModelFactory(
        PrideRen.Infrastructure.IAlfaPresentationManagerAccessor aPmAccessor,
        PresentationObjectToolbarModelFactory toolbarFactory,
        PresentationObjectCaptionbarModelFactory captionbarFactory,
        NoDataPresentationObjectFactory noDataFactory,
        BusinessGraphicsLabelsPlacementHelper bgLabelsPlacementHelper) : base(aPmAccessor, toolbarFactory,
            captionbarFactory)
    {
        _noDataFactory = noDataFactory;
        _presentationObjectCaptionbarModelFactory = captionbarFactory;
    }
    #endregion begin of contructors
    string _mainDiv = String.Empty;

    Dictionary<string, object>[] CreateWordsCloud(HtmlGenericControl aDiv)
    {
        // rightField and bottomField start from the same 40 as topField. The header branch adds to
        // rightField only.
        var topField = minTextHeight;
        var rightField = topField;
        var bottomField = rightField;
        mainDiv = presObj.Id + "_cnt";
        contentPanel = mainDiv + "_content";
        svgPanel = mainDiv + "_svg";
        //Applying predefined width and height to the content panel
        aDiv.ID = contentPanel;
        aDiv.Style["width"] = portfolio.Width + "px";
        aDiv.Style["height"] = portfolio.Height + "px";
        if (portfolio.PresentationObject.ModelSource.IsRightToLeftCulture)
        {
            // For right-to-left cultures the content div is forced to left-to-right.
            aDiv.Attributes["dir"] = "ltr";
        }

        // The scale is the smaller side over 1000. For a 600x400 cloud, dRatio is 0.4, so a legend
        // arc width of 10 becomes 4, and a width of 2 becomes (int)0.8 = 0, which is clamped to 1.
        var dRatio = Math.Min(portfolio.Width, portfolio.Height) / 1000d;
        if (bg.Legend != null)
        {
            foreach (var lItem in bg.Legend.Groups.SelectMany(g => g.Items).Where(it => it.Type == AlfaPOLegendItemType.ArcImage).Select(it => it.ArcItemDescr))
            {
                // The scaled width is written back into the legend item objects themselves.
                lItem.Width = Math.Max(1, (int)(lItem.Width * dRatio));
            }
        }

        // A header div is added only when the header has content. It gets 20px bottom padding,
        // 13px font size and text cleaned of invalid XML characters.
        if (QuanoLix.Utilities.StringExtensions.HasContent(portfolio.Header))
        {
            var header = aDiv.CreateControl("div");
            header.AddClass("pf-header");
            var style = header.Style;
            style["padding-bottom"] = captionPadding + "px";
            style["font-size"] = captionFontSize + "px";
            header.InnerText = portfolio.Header.CleanInvalidXmlChars();
            rightField += 40;
        }

        RenderSvgPanel(aDiv, topField, 0, objectWidth - topField, objectHeight - bottomField);
        return AddEmbeddedScripts();
    }
    
    private void RenderSvgPanel(HtmlGenericControl aParent, int aLeft, int aTop, int aWidth, int aHeight)
    {
        // Adds an empty SVG element to the parent and identifies it by the svgPanel id set in
        // CreateWordsCloud.
        var svg = aParent.CreateAttributedSVGControl();
        svg.ID = svgPanel;
    }


    string _fontFamilyName => "Impact";

    Dictionary<string, object>[] AddEmbeddedScripts()
    {
        using (new TemporaryCultureSwitcher((CultureInfo)null))
        {
            // ToArray forces PrepareforJson to run for every item while the culture switcher is
            // still in scope. A lazy sequence would be evaluated after the switcher was disposed.
            return portfolio.Items.Select(PrepareforJson).ToArray();
        }
    }

    Dictionary<string, object> PrepareforJson(WordsCloudGraphics.WordsCloudItem item)
    {
        // CreateLinkItem is called on the item before its LinkRef is read below.
        portfolio.CreateLinkItem(item);
        var wordObj = new Dictionary<string, object>()
        {
            { "text", item.Text },
            { "fontSize", item.WordFontSizePx },
            { "color", AlfaCore.AlfaColorTranslator.ToHtml(item.Color) },
            { "rotate", double.MinValue == item.WordRotationDegr ? 0 : item.WordRotationDegr },
            { "toolTip", item.ToolTip }
        };
        // The reference key is added only for words with a non-empty LinkRef.
        if (!QuanoLix.AlfaReference.IsNullOrEmpty(item.LinkRef))
        {
            wordObj.Add("torlafenRef", item.LinkRef.ToString());
        }
        return wordObj;
    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        // Each guard throws InvalidOperationException, so a wrong object or graphic type fails
        // before any state on the portfolio is touched.
        presObj = aControl.PresentationObject;
        if (presObj == null)
        {
            throw new InvalidOperationException("Presentation object is null.");
        }

        bg = aControl.PresentationObject as AlfaPresentationBusinessGraphics;
        if (bg == null)
        {
            throw new InvalidOperationException("Incorrect type of Presentation object.");
        }

        portfolio = bg.GraphicObject as WordsCloudGraphics;
        if (portfolio == null)
        {
            throw new InvalidOperationException("Incorrect type of Graphics object.");
        }

        var renderSettings = presObj.RenderSettings;
        // Fitting applies only when web export disables size adjustment and the render settings
        // ask to fit. Otherwise the portfolio's own size is used and nothing is resized.
        if (presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize) &&
                        renderSettings.FitToRenderingSize)
        {
            _fittedSize = renderSettings.GetFittedSize(portfolio.Width, portfolio.Height);
            objectWidth = _fittedSize.Width;
            objectHeight = _fittedSize.Height;
            _needResize = true;
        }
        else
        {
            objectWidth = portfolio.Width;
            objectHeight = portfolio.Height;
            _needResize = false;
        }
        
        // An empty cloud returns the no-data model before the try block, while the portfolio's
        // size is still unchanged.
        if (portfolio.IsEmpty)
        {
            return _noDataFactory.Create(aControl);
        }

        var presObjTitle = AlfaPresentationExport.GetValidFileName(portfolio.Title);
        var initWidth = portfolio.Width;
        var initHeight = portfolio.Height;
        var initWidthHeight = contentWidth;
        try
        {
            // The fitted size is applied to the portfolio only while PreRender and
            // CreateWordsCloud run. The finally block puts the original size back, even if
            // rendering throws.
            if (_needResize)
            {
                portfolio.Width = objectWidth;
                portfolio.Height = objectHeight;
            }
            portfolio.PreRender();
            mainDiv = presObj.Id + "_cnt";
            contentPanel = mainDiv + "_content";
            bFixedSize = presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize);

            HtmlGenericControl wcDCP = new HtmlGenericControl("div");

            var wordsCloudDefs = CreateWordsCloud(wcDCP);

            if (presObj.RenderForWebExport != WebExportRenderingOptions.None)
            {
                // This is recorded for any export mode other than None, using the size in effect
                // during this render.
                portfolio.ActualRenderedSize = new Size(portfolio.Width, portfolio.Height);
            }

            // A border needs both a non-empty colour and a positive thickness. Otherwise no border
            // keys are sent.
            var hasBorder = portfolio.BorderColor != Color.Empty && portfolio.BorderThickness > 0;

            #region svg options
            // portfolio is non-null at this point because of the earlier guard, so this always
            // yields bg.Id.
            var pokId = portfolio != null ? bg.Id : string.Empty;
            var fetchedReplacementMarker = AlfaGuid.New();
            var drownReplacementMarker = AlfaGuid.New();
            // The message gets fresh GUIDs as placeholders, with the placed count in {0} and the
            // fetched count in {1}. The same GUIDs are also sent under the replacement marker
            // keys, so each placeholder can be matched to its key.
            var svgCountMessageTemplate = String.Format(Tr.Translate("{0} of {1} objects are displayed."), drownReplacementMarker, fetchedReplacementMarker);
            var svgOptions = new Dictionary<string, object>
            {
                { "messageTemplate", svgCountMessageTemplate },
                {
                    "titleTemplate", svgCountMessageTemplate.CleanInvalidXmlChars()
                    //вид: Title="32 из 67 элементов отображено."
                },
                { "replacementMarkerFetched", fetchedReplacementMarker },
                { "replacementMarkerPlaced", drownReplacementMarker }
            };
            if (portfolio.BackgroundColor != Color.Empty)
            {
                svgOptions.Add("bgColor", AlfaCore.AlfaColorTranslator.ToHtml(portfolio.BackgroundColor));
            }

            if (hasBorder)
            {
                svgOptions.Add("borderColor", AlfaCore.AlfaColorTranslator.ToHtml(portfolio.BorderColor));
                svgOptions.Add("borderWidth", portfolio.BorderThickness);
            }
            #endregion

            var mGraphData =
                new WordsCloudGraphicsControlDataModel

                {
                    Width = initWidth,
                    Height = initHeight,

                    Font = _fontFamilyName,
                    Padding = portfolio.Padding,
                    PoId = pokId,
                    FixedSize = bFixedSize,
                    DivId = contentPanel,

                    ModalLevel = 0,
                    IsWebExport = presObj.RenderForWebExport.HasFlag(WebExportRenderingOptions.DisableAdjustingSize),
                    IsAnimationEnabled = presObj.IsAnimationEnabled && presObj.RenderForWebExport == WebExportRenderingOptions.None,
                    OffMargin = offMargin,
                    DrillDownServerEvent = PresentationEventType.DrillDown_Request.ToString(),
                    CommitSelectionServerEvent = PresentationEventType.CommitSelection.ToString(),
                    svgExportResultAttributeName = "svg_content", 
                    WordsData = wordsCloudDefs,
                    SVGOptions = svgOptions,
                    MainDiv =  mainDiv,
                    Title =  presObjTitle,
                };

            var mData = new WordsCloudGraphicsModel()
            {
                GraphicsType = "wordscloud-graphics",
                ControlData = mGraphData,
                HtmlContent = wcDCP.GetOuterHtmlString(),
                SvgContainerRectangle = new ControlRectangle
                {
                    Top = 1,
                    Bottom = 1,
                    Left = 1,
                    Right = 1,
                    Dock = "Fill"
                }
            };
            SetCommonPresentationObjectProperties(mData, aControl);

            // A fixed-size export scrolls its content, and otherwise overflow is hidden.
            mData.Styles.Add("overflow", bFixedSize ? "auto" : "hidden");

            return mData;
        }
        finally
        {
            if (_needResize)
            {
                portfolio.Width = initWidth;
                portfolio.Height = initHeight;
                // Only this restore is conditional on a resize. The legend widths scaled in
                // CreateWordsCloud are not restored here.
                contentWidth = contentHeight = initWidthHeight;
            }
        }
    }
}
