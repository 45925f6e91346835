/*
 * Renders an HTML title element whose text is the given value, empty by default.
 */
using PrideRen.Html;

namespace TelbeVo
{
	public class TitleControl : GenericControl
	{
		#region Constructors

		public TitleControl()
			: this(string.Empty)
		{
		}
		
		public TitleControl(string value)
			: base("title")
		{
			InnerText = value;
		}

		#endregion Constructors
	}
}
