/*
 * Gives editor handlers a status area in an HTML control. ShowProcessingMessage appends each
 * message as a coloured HTML list item to lstDisplayMessages and re-renders the whole list into
 * the named control. An empty message, as sent by ResetProcessingMessageControl, empties both the
 * list and the control. SetResultMessage instead stores a message in the presentation app's
 * globals.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using System.Drawing;

namespace PrideRen
{
	public partial class EditorHandlerBase : AlfaExecutable
	{
		/// <summary>
		/// Persists across calls on this handler, so messages accumulate until an empty message
		/// resets the list.
		/// </summary>
		protected List<string> lstDisplayMessages = new List<string>();

		protected void ShowProcessingMessage(string aControl, string aMessage, IAlfaView aView, MessageType msgType = MessageType.Warning)
		{
			// A missing control ends the call without touching the list; a control that is found
			// but is not an AlfaControl makes the cast throw.
			AlfaControl oControl = (AlfaControl)aView.FindControl(aControl);
			if (oControl == null)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(aMessage))
			{
				this.lstDisplayMessages = new List<string>();
				oControl.HtmlSource = "<html><body></body></html>";
				return;
			}

			// Warning colours are the default, so any type other than Info or Error, None
			// included, is shown as a warning.
			Color bkColor = Cntx.ModelSource.GuiScheme.WarningBackColor;
			Color frColor = Cntx.ModelSource.GuiScheme.WarningForeColor;
			string sColor = "";
			// Encoded before it is embedded in the HTML.
			aMessage = AlfaHtmlUtility.EncodeStr(aMessage);

			switch (msgType)
			{
				case MessageType.Info:
					bkColor = Cntx.ModelSource.GuiScheme.InfoBackColor;
					frColor = Cntx.ModelSource.GuiScheme.InfoForeColor;
					break;
				case MessageType.Error:
					bkColor = Cntx.ModelSource.GuiScheme.ErrorBackColor;
					frColor = Cntx.ModelSource.GuiScheme.ErrorForeColor;
					break;
			}

			var strFrColor = ColorTranslator.ToHtml(frColor);
			var strBkColor = ColorTranslator.ToHtml(bkColor);
			this.lstDisplayMessages.Add($"<li style=\"list-style:none;color:{strFrColor};background-color:{strBkColor};\">{aMessage}</li>");
			oControl.HtmlSource = $"<html><body><font color=\"{sColor}\"><span>{string.Join("", this.lstDisplayMessages)}</span></font></body></html>";

			// Data is only set when it differs from the HTML, so it always ends up matching the
			// HTML.
			if (!string.Equals(oControl.Data, oControl.HtmlSource, StringComparison.Ordinal))
			{
				oControl.Data = oControl.HtmlSource;
			}
		}

		/// <summary>
		/// PresentationApp must be an AlfaPresentationApp; otherwise myApp is null and the
		/// assignment throws.
		/// </summary>
		protected void SetResultMessage(string aMessage)
		{
			AlfaPresentationApp myApp = Cntx.ModelSource.PresentationApp as AlfaPresentationApp;
			myApp.Globals["DESIGN_MESSAGE"] = aMessage;
		}

		protected void ResetProcessingMessageControl(string aControl, IAlfaView view)
		{
			// The type argument has no effect here, because an empty message returns before the
			// colours are chosen.
			this.ShowProcessingMessage(aControl, string.Empty, view, MessageType.None);
		}
	}
}
