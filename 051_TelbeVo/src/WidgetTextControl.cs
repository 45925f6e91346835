/*
 * Renders a widget text as a span with class static_text whose HTML comes from the control's data.
 * Create constructs the span and initializes it; the initialization also applies the control's
 * style and prepares drill-down.
 */
using PrideRen;
using PrideRen.Html;
using AlfaCore;
using QuanoLix.Utilities;
using QuanoLix;
using System.Net;




namespace TelbeVo
{
	public class WidgetTextControl : WidgetControlBase
	{
		protected WidgetTextControl(IContentProvider anOwner) : base(anOwner, "span")
		{
		}

		public static WidgetTextControl Create(IContentProvider anOwner, AlfaControl aControl)
		{
			WidgetTextControl retControl = new WidgetTextControl(anOwner);
			retControl.InitializeFromControl(aControl);
			return retControl;
		}

		protected override void InitializeFromControl(AlfaControl aControl)
		{
			ClassName = "static_text";

			string controlData = aControl.Data.CleanInvalidXmlChars();
			ID = aControl.Id;

			// the label contents are the initial contents value
			// i.e. .innerHTML
			InnerHtml = controlData.IsEmptyOrNull() ? "&nbsp;" : Utils.ReplaceNewLinesWithHtmlBreaks(WebUtility.HtmlEncode(controlData));

			SetStyleFromControl(aControl);

			// Drill-down is prepared on the span itself.
			PrepareControlForDrillDown(this, aControl);
		}

	}
}
