/*
 * Defines the rows the grid shows for a gauge report. Each attribute pairs a display label with a
 * GaugeReportDef member name, and GaugeReportDescriptor loads this template by type name. Those
 * member names are the strings the descriptor compares against, so the two files must stay in
 * step.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using PrideRen;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    
    public class GaugeReportTemplate {
        /// <summary>
        /// Points at TypeDesign, the string property for which the descriptor supplies the fixed
        /// HalfCircle, FullCircle and Linear list, rather than at the enum field itself.
        /// </summary>
        [AlfaDMember("Type", "TypeDesign", Group="Common", HasConverter=true)]
        public int Type;
        [AlfaDMember("Min. Value", "MinValueDesign", Group="Common")]
        public int MinValue;
        [AlfaDMember("Max. Value", "MaxValueDesign", Group="Common")]
        public int MaxValue;
        [AlfaDMember("Min. Value Caption", "MinValueCaption", Group="Common")]
        public int MinValueCaption;
        [AlfaDMember("Max. Value Caption", "MaxValueCaption", Group="Common")]
        public int MaxValueCaption;
        [AlfaDMember("Number Suffix", "NumberSuffix", Group="Common")]
        public int NumberSuffix;
        [AlfaDMember("Value Column", "ValueColumn", Group="Common")]
        public int ValueColumn;
        [AlfaDMember("Caption Column", "CaptionColumn", Group="Common")]
        public int CaptionColumn;
        [AlfaDMember("Primary Value Color", "PrimaryValueColor", Group="Common")]
        public int PrimaryValueColor;
        [AlfaDMember("Secondary Value Color", "SecondaryValueColor", Group="Common")]
        public int SecondaryValueColor;
        [AlfaDMember("Minor Tick Mark Number", "MinorTMNumber", Group="Common")]
        public int MinorTMNumber;
        [AlfaDMember("Major Tick Mark Number", "MajorTMNumber", Group="Common")]
        public int MajorTMNumber;
        [AlfaDMember("Show Tick Marks", "ShowTickMarks", Group="Common")]
        public int ShowTickMarks;
        [AlfaDMember("Auto Scale Tick Marks", "AutoScaleTickMarks", Group="Common")]
        public int AutoScaleTickMarks;
        [AlfaDMember("Show Chart Caption", "ShowChartCaption", Group="Common")]
        public int ShowChartCaption;
        [AlfaDMember("Show Primary Value Text", "ShowPrimaryValueText", Group="Common")]
        public int ShowPrimaryValueText;
        /// <summary>
        /// Not directly editable; the collection editor gets and sets the list through
        /// GaugeReportDescriptor, whose checks use exactly the names ColorRange and TrendPoints.
        /// </summary>
        [AlfaDMember("Color Range", "ColorRange", IsEditable = false , DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
        public string ColorRange;
        [AlfaDMember("Trend Points", "TrendPoints", IsEditable = false, DesignEditorType = AlfaPropGridEditorTypes.CollectionEditor)]
        public string TrendPoints;
        /// <summary>
        /// These border and background rows map to the inherited properties that GaugeReportDef
        /// reads and writes as ChartBackgroundColor, ShowChartBorder, ChartBorderColor and
        /// ChartBorderThickness.
        /// </summary>
        [AlfaDMember("Chart Background Color", "ChartBackgroundColor", Group="Common")]
        public int ChartBackgroundColor;
        [AlfaDMember("Show Chart Border", "ShowChartBorder", Group="Common")]
        public int ShowChartBorder;
        [AlfaDMember("Chart Border Color", "ChartBorderColor", Group="Common")]
        public int ChartBorderColor;
        [AlfaDMember("Chart Border Thickness", "ChartBorderThickness", Group="Common")]
        public int ChartBorderThickness;
    }
}
