/*
 * Builds a toolbox panel div. Callers add a header with a close link, get an item container, then
 * fill it with item rows and separators. Each item row holds an icon image with an optional
 * background color, an optional create-sign image and a caption span.
 */
using PrideRen.Html;
using System.Drawing;

namespace TelbeVo
{
	public class ToolboxPanelControl : GenericControl
	{
		public ToolboxPanelControl(IContentProvider anOwner)
			: base(anOwner, "div")
		{
			ClassName = "tbox";
		}

		#region Public methods

		public void CreateHeader(string aCaption, string aCloseId)
		{
			GenericControl header = CreateControl("div");
			header.AddClass("tbox-header");
			
			GenericControl txt = header.CreateControl("span");
			txt.InnerText = aCaption;
			
			GenericControl close = header.CreateControl("a");
			close.ID = aCloseId;
			close.AddClass("close fright");
			close.Attributes["href"] = "javascript:;";
			// A tabIndex of -1 keeps the close link out of keyboard tab order.
			close.Attributes["tabIndex"] = "-1";
			close.InnerText = "×";
		}

		public GenericControl CreateItemContainer()
		{
			GenericControl tbCont = CreateControl("div");
			// Every container gets the same fixed ID, "dd_tbox".
			tbCont.ID = "dd_tbox";
			tbCont.AddClass("tbox-cont");
			return tbCont;
		}

		public GenericControl CreateItem(GenericControl aTBCont, string aCaption, string aPicSrc, Color aColor)
		{
			return CreateItem(aTBCont, aCaption, aPicSrc, aColor, false);
		}

		public GenericControl CreateItem(GenericControl aTBCont, string aCaption, string aPicSrc, Color aColor, bool bAddCreateSign)
		{
			GenericControl row = aTBCont.CreateControl("div");
			row.AddClass("tbox-row");
			// Rows are focusable by default; when the shared tabIndex is positive, each row takes
			// the next number in sequence instead.
			row.Attributes["tabindex"] = "0";
            if (tabIndex > 0)
                row.SetTabIndexAttribute(tabIndex++);

			GenericControl rowIn = row.CreateControl("div");
			rowIn.AddClass("tbox-row-in");
			
			GenericControl rowI = rowIn.CreateControl("img");
			rowI.AddClass("tbox-row-i");
			rowI.Attributes["src"] = aPicSrc;

			// Color.Empty means the icon gets no background color.
			if (aColor != Color.Empty)
				rowI.Style["background-color"] = AlfaCore.AlfaColorTranslator.ToHtml(aColor);

			if (bAddCreateSign)
			{
				GenericControl createSign = rowIn.CreateControl("img");
				createSign.AddClass("tbox-row-ic");
				createSign.Attributes["src"] = "img/dd/d-create.png";
			}

			GenericControl rowText = rowIn.CreateControl("span");
			rowText.AddClass("tbox-row-text");
			rowText.InnerText = aCaption;
			
			return row;
		}
	
		public void CreateSeparator(GenericControl aTBCont)
		{
			GenericControl sep = aTBCont.CreateControl("div");
			sep.AddClass("tbox-sep");
		}

		#endregion Public methods
	}
}
