using System;
using System.IO;
using System.Drawing;
using AlfaCore;

using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Summary daten.
	/// </summary>
	public class AlfaViewSummary
	{
		/// <summary>
		/// The form's model source. GetSummaryHtml declares a local MemoryStream with the same
		/// name, so this field is reached there as this.ms.
		/// </summary>
		private AlfaCore.AlfaModelSource ms;
		private AlfaViewSummaryItem rootItem = new AlfaViewSummaryItem();
		private bool bPopupPreview;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aPanel">Ctrl panel.</param>
		/// <param name="aPopupPreview">View for popup preview vs. preview.</param>
		public AlfaViewSummary(AlfaControl aPanel, bool aPopupPreview)
		{
			// Only the model source is kept from the panel. The item tree below is built once
			// here, so later changes to the controls do not show in the summary.
			ms = aPanel.View.ModelSource;
			bPopupPreview = aPopupPreview;
			// create tree
			rootItem.IsRoot = true;
			for (int i = 0; i < aPanel.Controls.Count; i++)
				CreateItem(rootItem, aPanel.Controls[i]);
			}	// constructor

		/// <summary>
		/// Root item.
		/// </summary>
		public AlfaViewSummaryItem RootItem { get { return rootItem; } }

		/// <summary>
		/// Empty indicator.
		/// </summary>
		public bool IsEmpty { get { return rootItem.Items.Count == 0; } }

		/// <summary>
		/// Add item for another summary.
		/// </summary>
		/// <param name="aSummary">Summary.</param>
		public void AddItems(AlfaViewSummary aSummary)
		{
			// Items are added by reference, not copied. Both summaries then share the same child
			// items.
			for (int i = 0; i < aSummary.RootItem.Items.Count; i++)
				rootItem.Items.Add(aSummary.rootItem.Items[i]);
			}	// AddItems

		/// <summary>
		/// Create a summary item.
		/// </summary>
		/// <param name="aParentItem">Parent item.</param>
		/// <param name="aCtrl">Controller.</param>
		private void CreateItem(AlfaViewSummaryItem aParentItem, AlfaControl aCtrl)
			{
			// The switch matches on the control type string exactly. Any type not listed here,
			// including a new one, is left out of the summary.
			switch (aCtrl.Type)
				{
				// A panel adds no level of its own. Its children attach straight to the parent
				// item, so nested panels flatten into the enclosing group.
				case "Panel":
					// ignore this control, but its inner elements
					for (int i = 0; i < aCtrl.Controls.Count; i++)
						CreateItem(aParentItem, aCtrl.Controls[i]);
					break;
				// A group box becomes a group item. It is only added if at least one child
				// survived the filtering, so groups that are empty after filtering disappear.
				case "GroupBox":
					// new item group
					AlfaViewSummaryItem item = new AlfaViewSummaryItem();
					item.Caption = aCtrl.Caption;
					for (int i = 0; i < aCtrl.Controls.Count; i++)
						CreateItem(item, aCtrl.Controls[i]);
					// empty groups
					if (!item.IsEmpty)
						aParentItem.Items.Add(item);
					break;
				// editable controls
				case "ComboBox":
				case "CheckBox":
				case "CheckedComboBox":
				case "EditSearch":
				case "RoleEditSearch":
				case "Edit":
					// relevant for summary
					if (aCtrl.ControlDef.SummaryRelevant)
						{
						// The value is read only for controls that are marked summary-relevant.
						// Empty values are then dropped, so such a control produces no caption
						// line.
						string val = GetControlValue(aCtrl);
						// empty values
						if (!String.IsNullOrEmpty(val))
							{
							AlfaViewSummaryItem vitem = new AlfaViewSummaryItem();
							vitem.Caption = aCtrl.Caption;
							vitem.Value = val;
							aParentItem.Items.Add(vitem);
							}	// if
						}	// if
					break;
				default:
					// not relevant --> ignore
					break;
				}	// switch
			}	// CreateItem	

		/// <summary>
		/// Get control value.
		/// </summary>
		/// <param name="aControl">Control.</param>
		/// <returns>Value.</returns>
		private string GetControlValue(AlfaControl aControl)
			{
			// The order of checks matters. A data set wins over a reference image, and the plain
			// Data is only the last fallback.
			string val = "";
			if (aControl.DataSet != null)
				{
				// Multi-selection joins each selected entry's text with a newline. For example,
				// selected indexes 2 and 5 give "entry2\r\nentry5" on Windows.
				for (int i = 0; i < aControl.DataSet.SelectedIndexes.Count; i++)
					{
					if (i > 0)
						val += System.Environment.NewLine;
					val += aControl.DataSet[aControl.DataSet.SelectedIndexes[i]].ToString(true);
					}	// for
				}
			else if (aControl.RefImage != null && !aControl.RefImage.Reference.IsEmpty)
				val = aControl.RefImage.Image;
			else
				val = aControl.Data;
			return val;
			}	// GetControlValue

		/// <summary>
		/// Get summary html.
		/// </summary>
		/// <returns>Html string.</returns>
		public string GetSummaryHtml()
			{
			string str = "";
			// On any failure the error is only logged, and the method returns an empty string
			// instead of partial HTML.
			MemoryStream ms = new MemoryStream(1024);
			// html
			try
				{
				TextWriter wr = AlfaHtmlUtility.CreateHtmlWriter(ms);
				wr.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(wr, bPopupPreview);
				AlfaHtmlUtility.WriteHtmlBodyForPreview(wr, AlfaCore.AlfaRunTimeEnv.DebugMode, bPopupPreview);
				// content table
				if (bPopupPreview)
					{
					// Only the popup preview uses the GUI scheme's background colour and the
					// larger padding.
					string backColor = ColorTranslator.ToHtml(this.ms.GuiScheme.PopupPreviewBackColor);
					wr.WriteLine("<div style=\"width:100%;height:100%;overflow:auto;padding:12px;background-color:" + backColor + ";\">");
					}
				else
					{
					wr.WriteLine("<div style=\"width:100%;height:100%;overflow:auto;padding:8px;\">");
					}
				WriteControlGroupSummaryHtml(rootItem, wr);
				wr.WriteLine("</div>");
				wr.WriteLine("</body>");
				wr.WriteLine("</html>");
				wr.Flush();
				str = AlfaHtmlUtility.GetStreamText(ms);
				}
			catch (Exception ex)
				{
				LogHelper.WriteDebug(LogSubjects.Presentation | LogSubjects.Exception, ex.Message, ex);
				}
			finally
				{
				ms.Close();
				}
			return str;
			}	// GetSummaryHtml

		/// <summary>
		/// Get summary style for web print.
		/// </summary>
		/// <returns>Html string.</returns>
		public string GetSummaryStyleForWebPrint()
			{
			string str = "";
			MemoryStream ms = new MemoryStream(1024);
			// html
			try
				{
				TextWriter wr = AlfaHtmlUtility.CreateHtmlWriter(ms);
				AlfaHtmlUtility.WriteHtmlStyleElementForPreview(wr);
				wr.Flush();
				str = AlfaHtmlUtility.GetStreamText(ms);
				}
			catch (Exception ex)
				{
				LogHelper.WriteDebug(LogSubjects.Presentation | LogSubjects.Exception, ex.Message, ex);
				}
			finally
				{
				ms.Close();
				}
			return str;
			}	// GetSummaryStyleForWebPrint

		/// <summary>
		/// Get summary content for web print.
		/// </summary>
		/// <returns>Html string.</returns>
		public string GetSummaryContentForWebPrint()
			{
			string str = "";
			MemoryStream ms = new MemoryStream(1024);
			// html
			try
				{
				TextWriter wr = AlfaHtmlUtility.CreateHtmlWriter(ms);
				// wrapper div to allow for page break
				wr.WriteLine("<div style=\"overflow:visible;page-break-after:always;\">");
				// No html or body wrapper is written here. The caller combines this with
				// GetSummaryStyleForWebPrint, and the always-page-break div starts each summary on
				// its own printed page.
				WriteControlGroupSummaryHtml(rootItem, wr);	// content
				wr.WriteLine("</div>");
				wr.Flush();
				str = AlfaHtmlUtility.GetStreamText(ms);
				}
			catch (Exception ex)
				{
				LogHelper.WriteDebug(LogSubjects.Presentation | LogSubjects.Exception, ex.Message, ex);
				}
			finally
				{
				ms.Close();
				}
			return str;
			}	// GetSummaryContentForWebPrint

		/// <summary>
		/// Write html code for unit with caption and value fields.
		/// </summary>
		/// <param name="anItem">Group item.</param>
		/// <param name="wr">Writer.</param>
		private void WriteControlGroupSummaryHtml(AlfaViewSummaryItem anItem, TextWriter wr)
			{
			// Groups with no children write nothing at all, not even an empty table.
			if (anItem.IsEmpty) return;
			// Only the root table gets the fixed id "_maintable". Nested tables get a new GUID on
			// each call, so their ids differ between renderings.
			string id = anItem.IsRoot ? "_maintable" : AlfaGuid.New();	// top level has fixed id
			string style = "width:100%";	// don't restrict inner tables to main table width (padding!)
			// group box is surounded by border
			if (!anItem.IsRoot) style += ";border:Solid 1 #CCCCCC";
			wr.WriteLine("<table id='" + id + "' class='contenttable' cellpadding='2px' style='" + style + "'>");

			// bToggle is never set to true in this loop, so each caption/value pair gets its own
			// row, and the pending-row branch below is never taken.
			bool bToggle = false;
			for (int i = 0; i < anItem.Items.Count; i++)
				{
				AlfaViewSummaryItem item = anItem.Items[i];
				// An item with no children is a value leaf. An item with children is a nested
				// group.
				if (item.IsEmpty)
					{
					// The value is HTML-encoded before the whitespace check, so values that are
					// only blanks are skipped.
					string val = AlfaHtmlUtility.HtmlEncodeText(item.Value);
					// only non empty values
					if (val.Trim() != "")
						{
						// make 2 column table
						if (!bToggle)
							wr.WriteLine("<tr>");
						WriteSumaryCaptionValuePair(wr, AlfaHtmlUtility.HtmlEncodeText(Tr.TranslateMM(item.Caption)), val);
						if (!bToggle)	// close tr if not spanning two cells
							wr.WriteLine("</tr>");
						}	// if
					}
				else
					{
					// end possible pending tr
					if (bToggle)
						{
						wr.WriteLine("<td colspan='2'></td>");
						wr.WriteLine("</tr>");
						}
					bToggle = false;
					// group box caption as a separate line goes above table with values
					wr.WriteLine("<tr>");
					// colspan 8 is meant to span the full width of the enclosing table, whatever
					// its column count.
					wr.WriteLine("<td colspan='8' style='padding:4px;'>");
					wr.WriteLine("<table style='width:100%;'>");
					wr.WriteLine("<tr>");
					wr.WriteLine("<td align='left' class='grouplabel'>");
					wr.WriteLine(AlfaHtmlUtility.HtmlEncodeText(Tr.TranslateMM(item.Caption)));
					wr.WriteLine("</td>");
					wr.WriteLine("</tr>");
					wr.WriteLine("<tr>");
					wr.WriteLine("<td>");
					// The recursion writes the group's inner table into this cell. Deep nesting
					// gives nested tables and one bordered box per level.
					WriteControlGroupSummaryHtml(item, wr);
					wr.WriteLine("</td>");
					wr.WriteLine("</tr>");
					wr.WriteLine("</td>");
					wr.WriteLine("</tr>");
					wr.WriteLine("</table>");
					}	// else - not item.IsControl
				}	// for
			wr.WriteLine("</table>");
			// panel end	
			}	// WriteControlGroupSummaryHtml

		/// <summary>
		/// Write summary caption anf value pair.
		/// </summary>
		/// <param name="wr">Writer.</param>
		/// <param name="caption">Caption.</param>
		/// <param name="val">Value.</param>
		private void WriteSumaryCaptionValuePair(TextWriter wr, string caption, string val)
			{
			int span = 1;
			// A caption of exactly "&nbsp" (no semicolon) drops the label cell. The value then
			// spans two columns instead of taking 35% width.
			if (caption != "&nbsp")
				wr.WriteLine("<td valign='top' class='label' style='width:15%'>" + caption + "</td>");
			else
				span++;
			if (span != 1)
				wr.WriteLine("<td class='value' colspan=" + span + ">" + val + "</td>");
			else
				wr.WriteLine("<td class='value' style='width:35%'>" + val + "</td>");
			}	// WriteSumaryCaptionValuePair

		/// <summary>
		/// Get summary items.
		/// </summary>
		/// <returns>Items.</returns>
		public AlfaViewSummaryItemArray GetAllItems()
			{
			AlfaViewSummaryItemArray aitems = new AlfaViewSummaryItemArray();
			// An empty summary still returns an empty array, never null.
			if (rootItem != null)
				rootItem.GetAllChildren(aitems);
			return aitems;
			}	// GetAllItems
		}	// class TorlafenViewSummary
	}	// namespace
