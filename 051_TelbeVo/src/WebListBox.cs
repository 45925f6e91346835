/*
 * Renders a list box as an HTML table with one row per item, optionally led by a picture cell. It
 * also writes a script element that carries the items as JSON. CreateContent builds this markup on
 * top of the base content and takes one number from the shared tabIndex counter. When asked, it
 * then calls AddEmbededScripts, which registers a client-side WebListBox built with the lowercased
 * SelType.
 */
using System;
using System.Globalization;

using QuanoLix;
using PrideRen;
using PrideRen.Html;
using TelbeVo;




namespace TelbeVo
{
	public class WebListBox : ListBoxBase
	{
		public WebListBox(IContentProvider anOwner, AlfaControl aControl)
				: base(anOwner, aControl)
		{
			AddClass("web_lbx");
			AddClass("dtlstcont");
		}

		/// <summary>
		/// Defaults to None; the only reader here is AddEmbededScripts, which sends it to the
		/// script in lowercase.
		/// </summary>
		private SelectionType selType = SelectionType.None;
		public SelectionType SelType
		{
			get { return selType; }
			set { selType = value; }
		}

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);
			GenericControl table = CreateControl("table");
			table.AddClass("itemstable");
			table.AddClass("noselect");

			GenericControl cell;

			// find out whether items contain pictures. If yes, create a column for pictures

			if (items.Count > 0)
			{
				bool bThereArePictures = false;
				// The loop stops at the first item with a non-empty Picture, because one such item
				// is enough to add the picture column.
				for (int i=0; i < this.items.Count; i++)
				{
					if (items[i].Picture != "")
					{
						bThereArePictures = true;
						break;
					}
			    }
			    
				if ( bThereArePictures )
				{
					GenericControl colPic = table.CreateControl("col");
				}
			    
				if(owner.IsMobileBrowser)
				{
					Style["-webkit-overflow-scrolling"] = "touch";
					Style["overflow"] = "scroll";
				}
			    
				// now create rows into table
				for (int i=0; i < this.items.Count; i++)
				{
					ValuePair action = items[i];
			    
					GenericControl row = table.CreateControl("tr");
					// The row number is the item's zero-based index in invariant digits, so the
					// third item gets "2".
					row.Attributes["rn"] = i.ToString(CultureInfo.InvariantCulture);
					row.Attributes["role"] = "menuitemcheckbox";
			    
					// A tabindex of -1 lets script focus the row while keeping it out of the Tab
					// key order.
					row.SetTabIndexAttribute(-1);
			    
					if (action.Selected)
					{
						row.Attributes["selected"] = "selected";
					    row.Attributes["aria-checked"] = "true";
					}
			    
					// Only rows whose item has a picture get the picture cell, so in a mixed list
					// the other rows have one cell fewer.
					if (action.Picture != "")
					{
						cell = row.CreateControl("td");
						cell.AddClass("lbxpc");
			    
						GenericControl image = cell.CreateControl("img");
						image.Attributes["src"] = action.Picture;
					}
			    
					cell = row.CreateControl("td");
					cell.AddClass("tx");
					cell.InnerText = action.Item.CleanInvalidXmlChars();
					if (bShowItemsTooltips)
						cell.Tooltip = action.Item.CleanInvalidXmlChars();
			    
				}
			}

			// create script element with json string of content
			GenericControl script = CreateControl("script");
			// This JSON element is written even when there are no items, because it sits outside
			// the items check.
			script.Controls.Add(new LiteralControl(items.GetJSON()));

			// The list takes the current counter value and then advances it, so with tabIndex 5
			// the list gets 5 and the next control gets 6.
			SetTabIndexAttribute(tabIndex);
			tabIndex++;
			AddClass("jsobj");

			Attributes["var_name"] = JsVarName;
			
			if (bInsertScript)
				AddEmbededScripts();
		}

		// ----------------------------------------------------------------------

		public enum SelectionType
		{
			None,
			Single,
			Multi
		}

		private void AddEmbededScripts()
		{
			// With JsVarName "lb1", SelType Multi and ID "c3", this gives lb1 = new
			// WebListBox("lb1", "multi", "c3");
			string  res = Environment.NewLine + JsVarName + " = new WebListBox(\"" +
							JsVarName + "\", \"" + selType.ToString().ToLowerInvariant() +
							"\", \"" + ID + "\");" + Environment.NewLine;

			owner.AddContentObject("", null, res);
		}


	}
}
