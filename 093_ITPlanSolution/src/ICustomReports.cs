/*
 * Small interfaces that report items and definitions implement to expose colours, indicators, a
 * reference and stereotype, a treemap size and a report context. ICustomReportBaseDef holds
 * display switches plus string properties naming data columns for images, tooltips, colours,
 * borders, lines and their caps and text, legend grouping, link ends and direction, and row and
 * column references.
 */
using QuanoLix;
using ObdaLix;
using PrideRen;
using System.Collections.Generic;
using System.Drawing;

namespace ITPlanSolution
{
   public interface IColorable
   {
      Color BackColor { get; set; }
      Color ForeColor { get; set; }
      Color BorderColor { get; set; }
   }

   public interface IIndicatorValue
   {
      IndicatorInfo IndicatorInfo { get; set; }
   }

   public interface IIndicatorsList
   {
      List<IndicatorInfo> Indicators { get; }
   }

   public interface IReferencable
   {
      AlfaReference Reference { get; set; }
   }

   /// <summary>
   /// Extends IReferencable, so an implementer supplies Reference as well as Stereotype.
   /// </summary>
   public interface IRefStereotypable : IReferencable
   {
      int Stereotype { get; set; }
   }

   public interface ITreemapSizeable
   {
      /// <summary>
      /// The size type is the ItemSize type nested in ReportSizeRule.
      /// </summary>
      ReportSizeRule.ItemSize Size { get; set; }
   }

   public interface IReportContext
   {
      AlfaPresentationObject PresentationObject { get; set; }
      AlfaReference BaseReference { get; set; }
      AlfaReference ContextReference { get; set; }
   }

   public interface ICustomReportBaseDef
   {
      bool ShowLegend { get; set; }
      bool ShowClassIcon { get; set; }
      bool ShowIndicator { get; set; }
      /// <summary>
      /// A flag separate from ShowIndicator; both can be set independently.
      /// </summary>
      bool ShowMultipleIndicators { get; set; }
      /// <summary>
      /// Chooses between LeftAlign and ByIndex from IndicatorFillPolicy.
      /// </summary>
      IndicatorFillPolicy FillPolicy { get; set; }
      string ImageColumn { get; set; }
      string ViewColumn { get; set; }
      string TooltipColumn { get; set; }
      string ColorColumn { get; set; }
      string BorderColorColumn { get; set; }
      string BorderWidthColumn { get; set; }
      string BorderStyleColumn { get; set; }
      string BorderRoundColumn { get; set; }
      string LineColorColumn { get; set; }
      string LineWidthColumn { get; set; }
      string LineStyleColumn { get; set; }
      string LineStartCapColumn { get; set; }
      string LineEndCapColumn { get; set; }
      string LineTextColumn { get; set; }
      string LineTextColorColumn { get; set; }
      string LegendGroupColumn { get; set; }
      string LegendEntryColumn { get; set; }
      /// <summary>
      /// FromColumn and ToColumn name the link ends; LinkDirectionColumn sits beside them.
      /// </summary>
      string FromColumn { get; set; }
      string ToColumn { get; set; }
      string LinkDirectionColumn { get; set; }
      string ColumnRefColumn { get; set; }
      string RowRefColumn { get; set; }
      string HeaderValueColumn { get; set; }
      string HeaderImageColumn { get; set; }
      string RelItemRefColumn { get; set; }
      string IconColumn { get; set; }
   }
}
