/*
 * Renders the bookmarks of a desktop's data set as an icon grid: a table of empty cells large
 * enough to cover the highest stored ROW and COLUMN, into which each bookmark is then written at
 * its own position. Each filled cell carries the bookmark's reference, a selected marker when the
 * bookmark is in the comma-separated ClientSelection, an icon, a shortened name and a tooltip.
 * ClientSelection has to be set before CreateContent, and the optional client script that creates
 * the pane object is added after the table is built.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	/**
	 * HTML rendering of TorlafenBookmarkPane.
	 */
	public class BookmarkPane : POControl
	{
		public const string JsVarName = "_bmk_pane";

		protected AlfaBookmarkDesktop desktop = null;

		protected AlfaCore.AlfaDataSet ds = null;

		protected string clientSelection = "";

		public BookmarkPane(IContentProvider anOwner, AlfaBookmarkDesktop anObj)
			: base(anOwner, anObj)
		{
			this.desktop = anObj;
			this.ds = anObj.DataSet;
			ID = "bmk_panel";
		}

		public string ClientSelection
		{
			get { return clientSelection; }
			set { clientSelection = value; }
		}

		/// Render the bookmark table
		public override void CreateContent(bool bInsertScript)
		{
			GenericControl toolarea = CreateToolBars();
			toolarea.SetTabIndexAttribute(tabIndex++);

			// Keyboard navigation is enabled for the tool area in every view mode except object
			// view.
			if (viewMode != ObjectViewMode.ObjectView)
				ClientKeyNavHelper.EnableKeyNavigation(toolarea, "", Tr.Translate("Bookmarks Panel"));

			var bmkTable = toolarea.CreateControl("table");
			bmkTable.AddClass("bmklt");
			var tgroup = bmkTable.CreateControl("colgroup");
			var colDef = tgroup.CreateControl("col");
			// The column definition spans 100 columns, giving each a fixed width of 130px.
			colDef.Attributes["span"] = "100";
			colDef.Style["width"] = "130px";
			var tbody=bmkTable.CreateControl("tbody");

			AlfaRefArray refSelection = new AlfaRefArray(clientSelection, ',');

			int maxRow = 0;
			int maxCol = 0;

			// The first pass only finds the highest row and column, so the grid can be sized
			// before any bookmark is placed.
			for (int idx = 0; idx < this.desktop.DataSet.Count; idx++)
			{
				int row = this.desktop.DataSet.GetInt(idx, "ROW");
				maxRow = Math.Max(maxRow, row);
				int col = this.desktop.DataSet.GetInt(idx, "COLUMN");
				maxCol = Math.Max(maxCol, col);
			}

			// Two spare rows and columns are kept beyond the highest used position, with a minimum
			// of 30: a highest ROW of 5 gives 30 rows, a highest ROW of 40 gives 42.
			int rows = Math.Max(maxRow + 2, 30);
			int cols = Math.Max(maxCol + 2, 30);

			//create empty bookmarks
			for (int i = 0; i < rows; i++)
			{
				var tr= tbody.CreateControl("tr");
				for (int c = 0; c < cols; c++)
				{
					var td = tr.CreateControl("td");
					td.ClassName = "bmk_item";
					// Cell ids use invariant-culture numbers, e.g. row 2, column 7 becomes
					// bmkc_2_7.
					td.ID = "bmkc_" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "_" + c.ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			// write Bookmarks
			for (int idx = 0; idx < this.desktop.DataSet.Count; idx++)
			{
				bool isSelected = desktop.DataSet[idx].IsSelected;

				int row = this.desktop.DataSet.GetInt(idx, "ROW");
				int col = this.desktop.DataSet.GetInt(idx, "COLUMN");
				InsertItem(idx, row, col, refSelection, tbody);
			}

			if (bInsertScript)
				AddEmbededScripts();
		}

		/// render a bookmark into its table cell
		private void InsertItem(int dsIndex, int iRow, int iCol, AlfaRefArray selection, GenericControl tBody)
		{
			string name = desktop.DataSet.GetString(dsIndex, "NAME");			// bookmark name for title tooltip
			string desc = desktop.DataSet.GetString(dsIndex, "DESCRIPTION");	// bookmark description for title tooltip
			AlfaReference bmref = desktop.DataSet[dsIndex].Reference;

            // find a corresponding GenericControl
            GenericControl bm = (GenericControl) tBody.Controls[iRow].Controls[iCol];

			// The cell was found by position, which works because tbody holds only the rows
			// created above, in order; the reference stored here identifies the bookmark to the
			// client.
			bm.Attributes["alfaref"] = bmref.ToString();
            bm.SetTabIndexAttribute(tabIndex++);

			if (selection.Contains(bmref))
                bm.Attributes["selected"] = "selected";

			GenericControl bmt = bm.CreateControl("table");
			bmt.AddClass("bmkitem");
			// Disabled rows, such as those on the clipboard, are drawn at half opacity.
			if (!desktop.DataSet[dsIndex].IsEnabled)
				bmt.Style["opacity"] = "0.5";

			var bmtr1 = bmt.CreateControl("tr");
			var bmtd1 = bmtr1.CreateControl("td");

			// find a corresponding iconPath
			var bmimg = bmtd1.CreateControl("img");
            string iconPath = AlfaRunTimeEnv.GetSystemIconFullPath(this.desktop.GetBookmarkImageName(dsIndex) + ".png");
            bmimg.Attributes["src"] = iconPath;

			var bmtr2 = bmt.CreateControl("tr");
			var bmtd2 = bmtr2.CreateControl("td");
			bmtd2.AddClass("bmktxt");
			bmtd2.InnerText = TruncateName(name);

            // The tooltip shows the description, or the name when the description is empty.
            bmt.Attributes["title"] = string.IsNullOrEmpty(desc) ? name : desc;
		}

		/** In order to avoid long bookmark icon names to exceed border icon names are shortened
		 */
		private string TruncateName(string aName)
		{
			string retVal = aName;
			// Names longer than 39 characters are cut to 36, trimmed and given ..., so a
			// 50-character name becomes at most 39 characters.
			if (aName.Length > 39)
			{
				retVal = aName.Substring(0, 36);
				retVal = retVal.Trim() + "...";
			}
			return retVal;
		}
		private void AddEmbededScripts()
		{
			// Creates the client object _bmk_pane, bound to the desktop id and this pane's id.
			string s = Environment.NewLine + "_bmk_pane = new BookmarkPane(\"_bmk_pane\", \"" + desktop.Id +
				"\",'" + this.ID + "');" + Environment.NewLine;
			owner.AddContentObject("", null, s);
		}
	}
}
