/*
 * Fills its parent with an HTML control. A string starting with "<html>" is rendered as markup,
 * and anything else is treated as an address to navigate to.
 */
using System;


using System.Windows.Forms;
using QuanoLix;
using System.Security.Cryptography;

namespace BellaTra
{
	public class AlfaHtmlPanel : AlfaDecorPanel30
	{
		private AlfaHtmlControl htmlControl;

		public AlfaHtmlPanel(string html) : base()
		{
			// The prefix check is case-sensitive and allows no leading whitespace, so "<HTML>" or
			// " <html>" is navigated to.
			bool bUri = (html.StartsWith("<html>") == false);
				
			InitHtmlControl(html, bUri);
		}

		private void InitHtmlControl(string html, bool bUri)
		{
			Dock = DockStyle.Fill;
			
			htmlControl = new AlfaHtmlControl();

			htmlControl.Dock = DockStyle.Fill;
			
			if (bUri)	htmlControl.Navigate(html);
			else		htmlControl.Html = html;

			Controls.Add(htmlControl);
		}
	}
}
