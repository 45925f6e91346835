/*
 * Builds an inline CSS declaration string from an exact style model and joins the declarations
 * with semicolons in a fixed order: borders (top, bottom, left, right), text, background, radius,
 * line height, alignment, shadow, padding, margin. Each declaration is written only when its value
 * is set: positive sizes, non-empty colors, alignments other than None, and non-zero box values. A
 * null model, or one with nothing set, therefore yields an empty string. Numbers are formatted
 * with the invariant culture, so decimals keep a dot whatever the server's locale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using MibeNor.Model.Response.AlfaControlModels.ExactStyle;
using System.Linq;

namespace TalleRia.PresentationResponseConverters
{
    public class ExactControlStyleConverter
    {
        /// <summary>
        /// Example: a model with only BackgroundColor "red" and LineHeightPixels 20 gives
        /// "background-color:red;line-height:20px". The flag chooses between vertical-align and a
        /// flex column for vertical placement.
        /// </summary>
        public string CreateStyleString(ExactControlStyleModel model, bool bVerticalAlignmentWithFlex = false) {
            if (model == null)
                return string.Empty;
            
            var result=new List<string>();
            TryReadBorder(model.BorderTop, "top", result);
            TryReadBorder(model.BorderBottom, "bottom", result);
            TryReadBorder(model.BorderLeft, "left", result);
            TryReadBorder(model.BorderRight, "right", result);
            var textStyle = model.TextStyle;
            if(textStyle!=null){
                if(textStyle.FontSizePixels> 0) result.Add($"font-size:{textStyle.FontSizePixels.ToString(CultureInfo.InvariantCulture)}px !important");
                var fontStyle = textStyle.Style;
                if (fontStyle.Bold) result.Add("font-weight:bold");
                if (fontStyle.Italic) result.Add("font-style:italic");
                // Only one text-decoration is written, and underline wins when both underline and
                // strikeout are set.
                if (fontStyle.Underline) result.Add("text-decoration:underline");
                else if (fontStyle.Strikeout) result.Add("text-decoration:line-through");
                if (!string.IsNullOrEmpty(textStyle.Color)) result.Add($"color:{textStyle.Color}");
            }
            if (!string.IsNullOrEmpty(model.BackgroundColor)) result.Add($"background-color:{model.BackgroundColor}");
            if (model.BorderRadiusPixels > 0) result.Add($"border-radius:{model.BorderRadiusPixels.ToString(CultureInfo.InvariantCulture)}px");
            if (model.LineHeightPixels > 0) result.Add($"line-height:{model.LineHeightPixels.ToString(CultureInfo.InvariantCulture)}px");
            if (model.HorizontalAlignment != HorizontalAlignmentStyle.None){
                // An alignment value outside the three known ones throws InvalidOperationException
                // instead of being silently dropped.
                string txtAlign = model.HorizontalAlignment switch {
                    HorizontalAlignmentStyle.Center=>"center",
                    HorizontalAlignmentStyle.Left=>"left",
                    HorizontalAlignmentStyle.Right=>"right",
                    _=> throw new InvalidOperationException("unknown horizontal alignment style value")
                };
                result.Add($"text-align:{txtAlign}");
            }
            if (model.VerticalAlignment != VerticalAlignmentStyle.None){
                if (!bVerticalAlignmentWithFlex)
                {
                    string vAlign = model.VerticalAlignment switch
                    {
                        VerticalAlignmentStyle.Middle => "middle",
                        VerticalAlignmentStyle.Top => "top",
                        VerticalAlignmentStyle.Bottom => "bottom",
                        _ => throw new InvalidOperationException("unknown vertical alignment style value")
                    };
                    result.Add($"vertical-align:{vAlign}");
                }
                else
                {
                    // In flex mode Top still uses vertical-align, while Bottom and Middle become a
                    // flex column justified to the end or the center. That entry holds three
                    // declarations, which sit correctly in the string because entries are joined
                    // with semicolons.
                    switch (model.VerticalAlignment)
                    {
                        case VerticalAlignmentStyle.Top:
                            result.Add("vertical-align:top");
                            break;
                        case VerticalAlignmentStyle.Bottom:
                            result.Add("display:flex;justify-content:flex-end;flex-direction:column");
                            break;
                        case VerticalAlignmentStyle.Middle:
                            result.Add("display:flex;justify-content:center;flex-direction:column");
                            break;
                        default:
                            break;
                    }
                }
            }

            var boxShadow = model.BoxShadow;
            if(boxShadow!=null){
                // A shadow needs a non-zero spread or blur; offsets alone write nothing. Example:
                // offsets 2 and 3, blur 4, spread 0, color "#000" gives "box-shadow:2px 3px 4px
                // 0px #000 !important".
                if(boxShadow.SpreadPixels != 0 || boxShadow.BlurRadiusPixels != 0) {
                    result.Add($"box-shadow:{boxShadow.XOffsetPixels.ToString(CultureInfo.InvariantCulture)}px {boxShadow.YOffsetPixels.ToString(CultureInfo.InvariantCulture)}px {boxShadow.BlurRadiusPixels.ToString(CultureInfo.InvariantCulture)}px {boxShadow.SpreadPixels.ToString(CultureInfo.InvariantCulture)}px {boxShadow.Color} !important");
                }
            }
            TryAddPaddingMarginStyle(model.Padding, "padding", result);
            TryAddPaddingMarginStyle(model.Margin, "margin", result);
            return string.Join(";", result);
        }
        
        /// <summary>
        /// A border needs both a color and a positive width and is always drawn solid. Example:
        /// width 1, color "#ccc", suffix "top" gives "border-top:1px solid #ccc !important".
        /// </summary>
        private static void TryReadBorder(BorderStyleModel border, string suffix, List<string> result){
            if(border == null) return;
            if(string.IsNullOrEmpty(border.Color)) return;
            if(border.BorderWidthPixels <= 0) return;
            var borderStr = $"border-{suffix}:{border.BorderWidthPixels.ToString(CultureInfo.InvariantCulture)}px solid {border.Color} !important";
            result.Add(borderStr);
        }

        /// <summary>
        /// Skipped when all four sides are zero. Values follow the CSS shorthand order top, right,
        /// bottom, left; Join puts "px " between them and the last "px" is added after. Example:
        /// top 1, right 2, bottom 3, left 4 gives "padding:1px 2px 3px 4px !important".
        /// </summary>
        private static void TryAddPaddingMarginStyle(BoxPaddingStyleModel padding, string attrName, List<string> result) {
            if(padding==null) return;
            if(padding.TopPixels == 0 && padding.BottomPixels == 0 && padding.LeftPixels == 0 && padding.RightPixels == 0) return;
            string paddingWithUnits = string.Join("px ", new []{
                padding.TopPixels.ToString(CultureInfo.InvariantCulture),
                padding.RightPixels.ToString(CultureInfo.InvariantCulture),
                padding.BottomPixels.ToString(CultureInfo.InvariantCulture),
                padding.LeftPixels.ToString(CultureInfo.InvariantCulture),
            });
            var propStr = $"{attrName}:{paddingWithUnits}px !important";
            result.Add(propStr);
        }
    }
}
