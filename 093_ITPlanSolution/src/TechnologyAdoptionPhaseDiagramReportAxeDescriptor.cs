/*
 * Lets a property grid edit one axis of the adoption phase diagram report. The template class only
 * lists the members to show, each with its grid label, getter name and group. The descriptor binds
 * an AxeDef to that template by its assembly-qualified type name. The EndingStyle member gets
 * special handling: the grid offers it a fixed list of values from AllowedAxeEndingStyles, shows
 * the chosen value as its string, and turns the string back into an AlfaLinkArrowStyle through
 * Enum.Parse.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using AlfaCore;

using QuanoLix;
using QuanoLix.Cryptography;

using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("AlfaDesignTemplate")]
	public class TechnologyAdoptionPhaseDiagramReportAxeTemplate
	{
		[AlfaDMember("Text", "Text", Group = "Common")]
		public int Text;

		[AlfaDMember("Text Color", "TextColor", Group = "Common")]
		public int TextColor;

		[AlfaDMember("Line Width", "LineWidth", Group = "Common")]
		public int LineWidth;

		[AlfaDMember("Line Color", "LineColor", Group = "Common")]
		public int LineColor;

		[AlfaDMember("Ending Style", "EndingStyle", Group = "Common")]
		public int EndingStyle;
	}


	public class TechnologyAdoptionPhaseDiagramReportAxeDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// The parent descriptor lets the axis appear as a nested node under the report descriptor,
		/// which passes itself when it builds the horizontal and vertical axes.
		/// </summary>
		public TechnologyAdoptionPhaseDiagramReportAxeDescriptor(IAlfaPropertyGrid aGrid, TechnologyAdoptionPhaseDiagramReportDef.AxeDef anObject,
																				     AlfaObjDescriptor aParent)
			: base(aGrid, anObject, "Axe Description",
			 		 typeof(TechnologyAdoptionPhaseDiagramReportAxeTemplate).FullName + "," + typeof(TechnologyAdoptionPhaseDiagramReportAxeTemplate).Assembly.GetName().Name, aParent)
		{
		} // public TechnologyAdoptionPhaseDiagramReportAxeDescriptor(...)

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndingStyle")
				return true;

			return base.HasMemberCollection(md);

		} // public override bool HasMemberCollection(...)

		/// <summary>
		/// Returning true for EndingStyle marks its value list as exclusive; every other member
		/// keeps the base behaviour.
		/// </summary>
		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndingStyle")
				return true;

			return base.IsMemberCollectionExclusive(md);

		} // public override bool IsMemberCollectionExclusive(...)

		/// <summary>
		/// The allowed ending styles are copied into an array each time this is called, so the list
		/// reflects AllowedAxeEndingStyles at that moment.
		/// </summary>
		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndingStyle")
				return new TypeConverter.StandardValuesCollection(TechnologyAdoptionPhaseDiagramReportDef.AllowedAxeEndingStyles.ToArray());

			return base.GetMemberCollection(md);

		} // public override StandardValuesCollection GetMemberCollection(...)

		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
		{
			if (md.Name == "EndingStyle")
				return val.ToString();

			return base.ConvertMemberTo(md, ci, val, aType);

		} // public override object ConvertMemberTo(...)

		/// <summary>
		/// The value must be a string naming an AlfaLinkArrowStyle member; Enum.Parse is
		/// case-sensitive here and throws ArgumentException for an unknown name, and the cast
		/// throws if the value is not a string.
		/// </summary>
		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
		{
			if (md.Name == "EndingStyle")
				return Enum.Parse(typeof(AlfaLinkArrowStyle), (string)val);

			return base.ConvertMemberFrom(md, ci, val);

		} // public override object ConvertMemberFrom(...)

	} // public class TechnologyAdoptionPhaseDiagramReportAxeDescriptor : AlfaObjDescriptor


}
