/*
 * Property-grid descriptor for a connection rule that reads its query text from the rule's Query.
 * For the members EndCapStyle, StartCapStyle and DashStyle, it offers a closed drop-down list of
 * names and converts between the chosen name and the enum value. Every other member is handled by
 * the base descriptor.
 */
using System;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.ComponentModel;
using System.Collections;

using AlfaCore;
using QuanoLix;

using PrideRen;

namespace ITPlanSolution
{
	public class ReportConnectionRuleDescriptor : ReportQueryBaseDescriptor
	{
		/// <summary>
		/// Only these four line cap names are offered for both cap members.
		/// </summary>
		private static readonly string[] _allowedLineCaps = {
																ReportLineCap.NoAnchor.ToString(),
																ReportLineCap.ArrowAnchor.ToString(),
																ReportLineCap.DiamondAnchor.ToString(),
																ReportLineCap.RoundAnchor.ToString()
															};
		public ReportConnectionRuleDescriptor(IAlfaPropertyGrid aGrid, ReportConnectionRule anObject) : base(aGrid, (IReportQuery) anObject, "Connection Rule Description", "ITPlanSolution.ReportConnectionRuleTemplate,ITPlan")
		{
		}

		protected override string GetQueryString()
		{
			return ((ReportConnectionRule) BaseObject).Query;
		}

		public override bool HasMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndCapStyle" || md.Name == "StartCapStyle" || md.Name == "DashStyle")
			{
				return true;
			}
			return base.HasMemberCollection (md);
		}

		public override object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
		{
			if (md.Name == "EndCapStyle" || md.Name == "StartCapStyle")
			{
				// Parsing ignores case, so "arrowanchor" yields ArrowAnchor; a name that matches
				// no enum member makes Enum.Parse throw.
				return (ReportLineCap)Enum.Parse(typeof(ReportLineCap), Convert.ToString(val, ci), true);
			}
			if (md.Name == "DashStyle")
			{
				return (DashStyle)Enum.Parse(typeof(DashStyle), Convert.ToString(val, ci), true);
			}
			return base.ConvertMemberFrom (md, ci, val);
		}

		public override object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
		{
			if (md.Name == "EndCapStyle" || md.Name == "StartCapStyle" || md.Name == "DashStyle")
			{
				// Converts the stored enum value back to its name, so it matches an entry of the
				// drop-down list.
				return Convert.ToString(val, ci);
			}
			return base.ConvertMemberTo (md, ci, val, aType);
		}

		public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndCapStyle" || md.Name == "StartCapStyle" || md.Name == "DashStyle")
			{
				return true;
			}
			return base.IsMemberCollectionExclusive (md);
		}

		public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
		{
			if (md.Name == "EndCapStyle" || md.Name == "StartCapStyle")
			{
				return new TypeConverter.StandardValuesCollection(_allowedLineCaps);
			}
			if (md.Name == "DashStyle")
			{
				// Offers every DashStyle name except Custom, sorted alphabetically, and rebuilds
				// the list on each call.
				ArrayList strArr = new ArrayList(Enum.GetNames(typeof(DashStyle)));
				strArr.Remove(DashStyle.Custom.ToString());
				strArr.Sort();
				return new TypeConverter.StandardValuesCollection(strArr);
			}
			return base.GetMemberCollection (md);
		}
	}
}
