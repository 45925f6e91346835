/*
 * Converts a control's style settings into an ExactControlStyleModel, with colours written as HTML
 * strings. When the current culture is right-to-left, the horizontal sides are mirrored. Create
 * fills the model only when the control has UseStyle set; otherwise it returns an empty model.
 * SetFullControlStyle applies, in order, borders, font, background, alignment, padding and margin.
 * After those, it sets border radius and line height only when they are positive. Each helper
 * reads the current culture on every call, so the result depends on the thread's culture at that
 * moment.
 */
using System.Drawing;
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;

namespace PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;

internal class ExactControlStyleModelFactory
{
    public ExactControlStyleModel Create(AlfaControl alfaControl)
    {
        var result = new ExactControlStyleModel();
        if (alfaControl.UseStyle)
        {
            // The design font size is used only when the control definition asks for it.
            SetFullControlStyle(result, alfaControl, alfaControl.ControlDef.UseDesignFontSize);
        }
        return result;
    }

    public void SetFullControlStyle(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle, bool bSetFontSize)
    {
        SetBordersFromControl(resultModel, ctrlStyle);

        TextAttributes ta = ctrlStyle.Style.Font;

        // When the font size is not requested, 0 is passed as the size.
        float size = bSetFontSize ? ta.Size : 0;
        resultModel.TextStyle = new TextStyleModel(size, ColorTranslator.ToHtml(ta.Color),
            new FontStyleModel { Bold = ta.Bold, Italic = ta.Italic, Strikeout = ta.Strikeout, Underline = ta.Underline });
        resultModel.BackgroundColor = ColorTranslator.ToHtml(ctrlStyle.Style.BgColor);

        SetTextAlignmentFromControl(resultModel, ctrlStyle);
        SetPaddingFromControl(resultModel, ctrlStyle);
        SetMarginFromContol(resultModel, ctrlStyle);

        AlfaControlStyle inlineStyleFromControl = ctrlStyle.Style;
        // Only positive values are written. Zero or negative values leave the model's existing
        // values unchanged.
        if (inlineStyleFromControl.BorderRadius > 0)
            resultModel.BorderRadiusPixels = inlineStyleFromControl.BorderRadius;
        if (inlineStyleFromControl.LineHeight > 0)
            resultModel.LineHeightPixels = inlineStyleFromControl.LineHeight;
    }

    /// <summary>
    /// Reads the current culture's TextInfo on every call, so a culture change between calls
    /// affects later helpers.
    /// </summary>
    private bool IsRtl() => System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft;

    public void SetBordersFromControl(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle)
    {
        bool isRtl = IsRtl();

        AlfaBorderStyle left = ctrlStyle.Style.BorderLeft;
        BorderStyleModel leftBorder = new BorderStyleModel(left.Border, ColorTranslator.ToHtml(left.Color));

        AlfaBorderStyle right = ctrlStyle.Style.BorderRight;
        BorderStyleModel rightBorder = new BorderStyleModel(right.Border, ColorTranslator.ToHtml(right.Color));

        // In right-to-left mode the control's left border goes to the model's right side and vice
        // versa. Top and bottom are copied unchanged.
        if (isRtl)
        {
            resultModel.BorderRight = leftBorder;
            resultModel.BorderLeft = rightBorder;
        }
        else
        {
            resultModel.BorderLeft = leftBorder;
            resultModel.BorderRight = rightBorder;
        }

        AlfaBorderStyle top = ctrlStyle.Style.BorderTop;
        resultModel.BorderTop = new BorderStyleModel(top.Border, ColorTranslator.ToHtml(top.Color));

        AlfaBorderStyle bottom = ctrlStyle.Style.BorderBottom;
        resultModel.BorderBottom = new BorderStyleModel(bottom.Border, ColorTranslator.ToHtml(bottom.Color));
    }

    public void SetBoxShadowFromControl(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle)
    {
        BoxShadow boxShadow = ctrlStyle.Style.BoxShadow;
        // An empty shadow returns early and leaves the model's BoxShadow unchanged.
        if (boxShadow.IsEmpty) { return; }

        bool isRtl = IsRtl();
        // In right-to-left mode the horizontal offset is negated; for example, XOffset 4 becomes
        // -4. The vertical offset, blur and spread are kept as they are.
        int rtlMultiplier = isRtl ? -1 : 1;
        resultModel.BoxShadow = new BoxShadowStyleModel(boxShadow.XOffset * rtlMultiplier, boxShadow.YOffset,
            boxShadow.BlurRadius, boxShadow.Spread, ColorTranslator.ToHtml(boxShadow.Color));
    }

    public void SetTextAlignmentFromControl(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle)
    {
        HorAlignment horAlign = ctrlStyle.Style.Font.HorAlign;

        // Center is unaffected by text direction. In right-to-left mode, Left maps to Right and
        // any other value maps to Left. In left-to-right mode, Left stays Left and any other value
        // maps to Right.
        if (horAlign == HorAlignment.Center)
        {
            resultModel.HorizontalAlignment = HorizontalAlignmentStyle.Center;
        }
        else if (IsRtl())
        {
            resultModel.HorizontalAlignment = horAlign == HorAlignment.Left ? HorizontalAlignmentStyle.Right : HorizontalAlignmentStyle.Left;
        }
        else
        {
            resultModel.HorizontalAlignment = horAlign == HorAlignment.Left ? HorizontalAlignmentStyle.Left : HorizontalAlignmentStyle.Right;
        }

        // Center maps to Middle, and any value not listed here maps to None.
        resultModel.VerticalAlignment = ctrlStyle.Style.Font.VerAlign switch
        {
            VerAlignment.Center => VerticalAlignmentStyle.Middle,
            VerAlignment.Bottom => VerticalAlignmentStyle.Bottom,
            VerAlignment.Top => VerticalAlignmentStyle.Top,
            _ => VerticalAlignmentStyle.None
        };
    }

    public void SetPaddingFromControl(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle)
    {
        bool isRtl = IsRtl();
        AlfaPadding paddingFromControl = ctrlStyle.Style.Padding;

        // Left and right padding are swapped in right-to-left mode. For example, Left 2 and Right
        // 8 give LeftPixels 8 and RightPixels 2. Top and bottom are unchanged.
        BoxPaddingStyleModel paddingModel = new BoxPaddingStyleModel(
                LeftPixels: isRtl ? paddingFromControl.Right : paddingFromControl.Left,
                RightPixels: isRtl ? paddingFromControl.Left : paddingFromControl.Right,
                TopPixels: paddingFromControl.Top,
                BottomPixels: paddingFromControl.Bottom
        );

        resultModel.Padding = paddingModel;
    }

    public void SetMarginFromContol(ExactControlStyleModel resultModel, IAlfaStyle ctrlStyle)
    {
        bool isRtl = IsRtl();
        AlfaPadding marginFromControl = ctrlStyle.Style.Margin;

        // Margin uses the same left/right swap as padding and is built as a BoxPaddingStyleModel.
        BoxPaddingStyleModel marginModel = new BoxPaddingStyleModel(
                LeftPixels: isRtl ? marginFromControl.Right : marginFromControl.Left,
                RightPixels: isRtl ? marginFromControl.Left : marginFromControl.Right,
                TopPixels: marginFromControl.Top,
                BottomPixels: marginFromControl.Bottom
        );

        resultModel.Padding = marginModel;
    }
}
