/*
 * Renders an explorer node's XHTML template and, when buttons were supplied, puts a workflow
 * button bar at the top of the body. The caller fills Buttons and ShowMyActivitiesButton before
 * rendering. The PreprocessBody override then builds one table row with a cell per button, each
 * calling alfaHtmlEvent with an operation name and the node reference. A separator div and an
 * empty paragraph follow the bar, ahead of the template's own content.
 */
using System.Xml;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	public class CustomExplorerNodeHtmlTemplate : AlfaXHtmlDocument
	{
		protected bool bMyActivities = false;
		protected AlfaButtonArray buttons = new AlfaButtonArray();
		/// <summary>
		/// The node reference is written into every button's onclick script.
		/// </summary>
		protected AlfaReference nodeRef = AlfaReference.Empty;

		
		public CustomExplorerNodeHtmlTemplate(AlfaModelSource aMS, AlfaReference aRef)
			: base(aMS)
		{
			this.nodeRef = aRef;
		}

		public AlfaButtonArray Buttons
		{
			get { return this.buttons; }
		}
		
		public bool ShowMyActivitiesButton
		{
			get { return bMyActivities; }
			set { bMyActivities = value; }
		}

		/// <summary>
		/// Base preprocessing runs first, and the body's context menu is always suppressed. The bar
		/// is added only when there is at least one button, so ShowMyActivitiesButton alone adds
		/// nothing.
		/// </summary>
		protected override void PreprocessBody(XmlNode aBodyNode, NameValueCollection aParams)
		{
			base.PreprocessBody(aBodyNode, aParams);
			((XmlElement)aBodyNode).SetAttribute("oncontextmenu", "return false;");
			if (buttons.Count > 0)
			{
				XmlElement tbl = this.CreateElement("table");
				// The table becomes the body's first child. The separator goes after it and the
				// paragraph after that, giving table, div, p, then the original content.
				aBodyNode.PrependChild(tbl);
				tbl.SetAttribute("class", "wfButtons");
				XmlElement tr = this.CreateElement("tr");
				tbl.AppendChild(tr);

				for (int i = 0; i < buttons.Count; i++)
				{
					XmlElement ltd = this.CreateElement("td");
					tr.AppendChild(ltd);
					ltd.SetAttribute("class", "wfButton");
					ltd.SetAttribute("style", "cursor:pointer;");

					// A button whose operation matches none of these cases gets a cell without an
					// onclick handler.
					switch (buttons[i].Operation)
					{
						case ButtonOperation.WorkflowStepPerform:
							ltd.SetAttribute("onclick", "alfaHtmlEvent(this, \'WF_StepPerform\', \'" + nodeRef + "\', null);");
							break;
						case ButtonOperation.WorkflowStepComplete:
							ltd.SetAttribute("onclick", "alfaHtmlEvent(this, \'WF_StepComplete\', \'" + nodeRef + "\', null);");
							break;
						case ButtonOperation.WorkflowStepConfirm:
							ltd.SetAttribute("onclick", "alfaHtmlEvent(this, \'WF_StepConfirm\', \'" + nodeRef + "\', null);");
							break;
						case ButtonOperation.WorkflowStepDelegate:
							ltd.SetAttribute("onclick", "alfaHtmlEvent(this, \'WF_StepDelegate\', \'" + nodeRef + "\', null);");
							break;

						case ButtonOperation.WorkflowStepRefuse:
							ltd.SetAttribute("onclick", "alfaHtmlEvent(this, \'WF_StepRefuse\', \'" + nodeRef + "\', null);");
							break;
					}
					XmlElement itbl = this.CreateElement("table");
					ltd.AppendChild(itbl);
					XmlElement itr = this.CreateElement("tr");
					itbl.AppendChild(itr);

					// Each button cell holds a nested one-row table: an icon cell, left empty when
					// there is no picture, and a caption cell.
					XmlElement imitd = this.CreateElement("td");
					itr.AppendChild(imitd);
					if (!string.IsNullOrEmpty(buttons[i].Picture))
					{
						XmlElement im = this.CreateElement("img");
						// IsEmpty makes the img element serialize as a self-closing tag.
						im.IsEmpty = true;
						imitd.AppendChild(im);

						string sHtmlIconPath = AlfaRunTimeEnv.GetGalleryIconFullPath(buttons[i].Picture, AlfaIconType.Small);
						im.SetAttribute("src", sHtmlIconPath);
						im.SetAttribute("style", "text-align:left;vertical-align:middle;");
					}
					XmlElement txttd = this.CreateElement("td");
					itr.AppendChild(txttd);
					txttd.InnerText = buttons[i].Caption;
				}

				// The link to all workflow activities is added as a last cell in the same row as
				// the buttons.
				if (bMyActivities)
				{
					XmlElement txttd = this.CreateElement("td");
					tr.AppendChild(txttd);
					txttd.InnerText = SolTr.Translate("Show All Workflow Activities...");
					txttd.SetAttribute("class", "wfButton");
					txttd.SetAttribute("style", "cursor:pointer;");
					txttd.SetAttribute("onclick", "alfaHtmlEvent(this, \'Navigate_BusinessFunction=WFS_Explorer\', null, null);");
				}
				
				XmlElement sep = this.CreateElement("div");
				// IsEmpty false forces the empty div to be written with an explicit end tag.
				sep.IsEmpty = false;
				sep.SetAttribute("class", "wfButtonSeparator");
				aBodyNode.InsertAfter(sep, tbl);

				XmlElement p = this.CreateElement("p");
				aBodyNode.InsertAfter(p, sep);
			}
		}
	}
}
