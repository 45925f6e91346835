/*
 * Describes a QueryInfo for the property grid through QueryInfoTemplate, and supplies a
 * caption-value pair for combo lists.
 */
using QuanoLix;

using PrideRen;

namespace AlfaDesign
{
	public class QueryInfoDescriptor : AlfaObjDescriptor
	{
		public QueryInfoDescriptor(IAlfaPropertyGrid aGrid, QueryInfo queryInfo) :
			base(aGrid, queryInfo, "Briritor Class", "AlfaDesign.QueryInfoTemplate,AlfaDesign")
		{
			// Query and Message become read-only but stay enabled; a member lookup that returns
			// null is skipped.
			AlfaMemberDescriptor member = FindMember("Query");

			if (member != null)
				{ member.IsEditable = false; member.IsEnabled = true; }

			member = FindMember("Message");

			if (member != null)
				{ member.IsEditable = false; member.IsEnabled = true; }
		}
	};

	public struct CmbItem
	{
		string caption;
		object val;

		public CmbItem(string aCaption, object aValue)
		{
			caption = aCaption;
			val = aValue;
		}

		public object Value { get { return val; } }

		/// <summary>
		/// The caption is the display text, while Value carries the paired object.
		/// </summary>
		public override string ToString()
		{
			return caption;
		}
	};
}
