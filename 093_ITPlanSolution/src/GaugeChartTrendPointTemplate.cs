/*
 * Lists the GaugeChartTrendPoint members shown in the grid. Each attribute pairs a display label
 * with a member name, so the Min. Value row edits MinValueDesign. GaugeChartTrendPointDescriptor
 * loads this template by type name.
 */
using System;
using System.Drawing;

using PrideRen;
using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("AlfaDesignTemplate")]
    
    public class GaugeChartTrendPointTemplate {
        [AlfaDMember("Type", "Type", Group="Common")]
        public int Type;
        [AlfaDMember("Caption", "Caption", Group="Common")]
        public int Caption;
        [AlfaDMember("Min. Value", "MinValueDesign", Group="Common")]
        public int MinValue;
		[AlfaDMember("Max. Value", "MaxValueDesign", Group="Common")]
		public int MaxValue;
		[AlfaDMember("Color", "Color", Group="Common")]
		public int Color;
		[AlfaDMember("Color Alpha", "Alpha", Group="Common")]
		public int Alpha;
    }
}
