/*
 * Declares the members of the percentage distribution report that its descriptor presents for
 * editing. Each is a public int field tagged with AlfaDMember, which gives a display label, a
 * member name and a group. The Common group holds layout and colour settings such as width,
 * presentation mode, shape sizes and spacing. The Data group's labels name dataset columns for
 * item caption, colour, value, reference, view and tooltip, and for title text. The descriptor
 * finds this class by its assembly-qualified name, so the class name and assembly matter to it.
 */
using System.Web;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Cryptography;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class PercentageDistributionReportTemplate : ReportQueryBaseTemplate
	{
		#region Shared members
		[AlfaDMember("Width", "Width", Group = "Common") ]
        public int Width;
		[AlfaDMember("Presentation Mode", "ReportPresentationMode", Group = "Common")]
        public int ReportPresentationMode;
        [AlfaDMember("Distribution Bar Height", "BarHeight", Group = "Common")]
        public int BarHeight;
        /// <summary>
        /// The descriptor toggles this member by the string CircleDiameterInWidthPct, which matches
        /// the second attribute argument here rather than the field name.
        /// </summary>
        [AlfaDMember("Circle Diameter as Percentage of Width", "CircleDiameterInWidthPct", Group = "Common")]
        public int CircleDiameterInWidthsPct;
        [AlfaDMember("Foreground Color", "ForegroundColor", Group = "Common")]
        public int ForegroundColor;
        [AlfaDMember("Background Color", "BackgroundColor", Group = "Common")]
        public int BackgroundColor;
        [AlfaDMember("Border Color", "BorderColor", Group = "Common")]
        public int BorderColor;
        [AlfaDMember("Show List", "ShowItemsList", Group = "Common")]
        public int ShowItemsList;
        [AlfaDMember("Space Between List Rows", "SpaceBetweenListRows", Group = "Common")]
        public int SpaceBetweenListRows;
        [AlfaDMember("Space Between Graphics And List", "SpaceBetweenGraphicsAndList", Group = "Common")]
        public int SpaceBetweenGraphicsAndList;
		
		/// <summary>
		/// The members from here on belong to the Data group, and their labels each name a column
		/// of the report's query result.
		/// </summary>
		[AlfaDMember("Dimension Caption Column", "LabelColName", Group = "Data") ]
        public int LabelColName;
        [AlfaDMember("Dimension Color Column", "ItemColorColName", Group = "Data")]
        public int ItemColorColName;
        [AlfaDMember("Dimension Value Column", "ValueColName", Group = "Data")]
        public int ValueColName;
        [AlfaDMember("Dimension Reference Column", "ItemReferenceColName", Group = "Data")]
        public int ItemReferenceColName;
        [AlfaDMember("Dimension View Column", "ItemViewColName", Group = "Data")]
        public int ItemViewColName;
        [AlfaDMember("Tooltip Column", "ToolTipColName", Group = "Data")]
        public int ToolTipColName;
        [AlfaDMember("Title/Subtitle Color Column", "TextColorColName", Group = "Data")]
        public int TextColorColName;
        [AlfaDMember("Title/Subtitle Font Size Column", "TextFontSizeColName", Group = "Data")]
        public int TextFontSizeColName;
        [AlfaDMember("Title/Subtitle Content Column", "TextContentColName", Group = "Data")]
        public int TextContentColName;
        #endregion
	}
}
