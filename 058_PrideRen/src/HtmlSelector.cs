/*
 * Builds a popup selector (a caption, an optional close button and a list of clickable items) as a
 * tree of HTML-like controls and renders it to markup. The same class serves two hosts, chosen by
 * AlfaRunTimeEnv.AlfaMode: in web mode the root element is itself the table and clicks run script
 * calling document.callback and document.pp.hide; otherwise a scrolling div wraps a table whose
 * entries are plain anchors with href links. Callers first fill the selector, either through one
 * of the Create*Selector methods or through CreateItem plus the SelectedItem, ExitItem and Caption
 * properties, and then call a RenderHtml or GetHtmlText* method. Each render rebuilds the child
 * controls from that state. HtmlSelectorItemArray keeps the items in insertion order, which is
 * also their display order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace PrideRen
{
    /// <summary>
    /// One selectable entry: a display label, a numeric id, an optional icon URL and the link
    /// target used when it is clicked.
    /// </summary>
    public class HtmlSelectorItem
    {
        int id = 0;
        string name = "";
        string imageUrl = "";
        /// <summary>
        /// Starts empty and is not set by the constructor, so callers assign HRef after creating
        /// the item.
        /// </summary>
        string hRef = "";
        public HtmlSelectorItem(string aName, int anId, string anImageUrl)
        {
            name = aName;
            id = anId;
            this.imageUrl = anImageUrl;
        }
        public int Id { get { return id; } set { id = value; } }
        public string Name { get { return name; } set { name = value; } }
        public string ImageUrl { get { return imageUrl; } set { imageUrl = value; } }
        public string HRef { get { return hRef; } set { hRef = value; } }
    }

    /// <summary>
    /// ArrayList with a typed indexer, so callers get HtmlSelectorItem without casting.
    /// </summary>
    public class HtmlSelectorItemArray : ArrayList
    {
        public HtmlSelectorItemArray() { }
        /// <summary>
        /// The getter casts each element, so any non-item object stored through the untyped
        /// ArrayList methods throws InvalidCastException when read here.
        /// </summary>
        public HtmlSelectorItem this[int index] { get { return (HtmlSelectorItem)(base[index]); } set { base[index] = (object)value; } }
        /// <summary>
        /// Linear scan that returns the first item whose Id matches, or null when none does or the
        /// list is empty.
        /// </summary>
        public HtmlSelectorItem FindById(int anId)
        {
            HtmlSelectorItem result = null;
            for (int i = 0; i < Count; ++i)
            {
                HtmlSelectorItem item = this[i];
                if (item.Id == anId)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Popup list control whose root tag and styling depend on the runtime mode fixed at
    /// construction.
    /// </summary>
    public class HtmlSelector : OutlineControl
    {
        /// <summary>
        /// Compared by reference while rendering: the matching item is drawn bold, with a default
        /// cursor and no click handler.
        /// </summary>
        HtmlSelectorItem selectedItem = null;
        /// <summary>
        /// When null, no close row is rendered. It is not part of items, so its Name only appears
        /// as the close image's tooltip.
        /// </summary>
        HtmlSelectorItem exitItem = null;
        /// <summary>
        /// An empty caption still yields the caption row, just with nothing in it.
        /// </summary>
        string caption = "";
        HtmlSelectorItemArray items = new HtmlSelectorItemArray();

        /// <summary>
        /// Web mode renders the control itself as the table; other modes use a div that later
        /// receives an inner table.
        /// </summary>
        public HtmlSelector() : base(AlfaRunTimeEnv.AlfaMode == AlfaMode.Web ? "table" : "div")
        {
            // Suppresses the browser's context menu over the popup.
            this.Attributes["oncontextmenu"] = "return false";

            this.SetMembers();
        }
        bool IsWebMode { get { return AlfaRunTimeEnv.AlfaMode == AlfaMode.Web; } }
        /// <summary>
        /// Web mode draws a border around the popup. Other modes make the div fill its host and
        /// scroll when the list is longer than the visible area.
        /// </summary>
        void SetMembers()
        {
            if (IsWebMode)
            {
                Style["border"] = "Solid 1 " + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorBorderColor);
            }
            else
            {
                Style["overflow"] = "auto";
                Style["width"] = "100%";
                Style["height"] = "100%";
            }
            Style["background-color"] = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorBackColor);
        }
        public HtmlSelectorItem SelectedItem { get { return selectedItem; } set { selectedItem = value; } }
        public HtmlSelectorItem ExitItem { get { return exitItem; } set { exitItem = value; } }
        public string Caption { get { return caption; } set { caption = value; } }
        /// <summary>
        /// Combines the small-icons folder with the fixed close-cross file name. It is static, so
        /// it can be used without an instance.
        /// </summary>
        static public string GetClosePopupImageSource()
        {
            return Path.Combine(AlfaRunTimeEnv.SmallIconsPath, ClosePopupImageFileName);
        }
        /// <summary>
        /// Appends to items, so the order of calls sets the display order. Ids are not checked for
        /// uniqueness.
        /// </summary>
        public HtmlSelectorItem CreateItem(string aName, int anId, string imageUrl)
        {
            HtmlSelectorItem item = new HtmlSelectorItem(aName, anId, imageUrl);
            items.Add(item);
            return item;
        }
        /// <summary>
        /// Rebuilds the whole child tree from the current state. Rows are added in this order: the
        /// optional close row, the caption row, a 10px spacer, then one row per item.
        /// </summary>
        void CreateContents()
        {
            OutlineControl table;

            // Clearing first lets repeated renders rebuild the tree instead of appending a second
            // copy of every row.
            Controls.Clear();

            if (IsWebMode)
                table = this;
            else
            {
                table = new OutlineControl("table");
                Controls.Add(table);
            }
            table.Attributes["cellpadding"] = "0";
            table.Attributes["cellspacing"] = "0";
            if (!IsWebMode)
            {
                table.Style["table-layout"] = "fixed";
                table.Style["width"] = "100%";
            }

            // The 22-wide first column holds item icons. Full-width rows set colspan 2 so they
            // span both the icon column and the text column.
            if (!IsWebMode)
            {
                OutlineControl col = new OutlineControl("col");
                table.Controls.Add(col);
                col.Attributes["width"] = "22";
            }

            OutlineControl row = null, cell = null;
            if (exitItem != null)
            {
                row = new OutlineControl("tr");
                table.Controls.Add(row);
                cell = new OutlineControl("td");
                row.Controls.Add(cell);
                if (!IsWebMode)
                    cell.Attributes["colspan"] = "2";
                cell.Attributes["align"] = "right";
                if (IsWebMode)
                {
                    cell.Style["padding-right"] = "8px";
                    cell.Style["padding-top"] = "8px";
                }

                // In non-web mode the close image sits inside an anchor that navigates to the exit
                // item's HRef. In web mode it goes straight into the cell and closes the popup
                // through script.
                var parent = cell;
                if (!IsWebMode)
                {
                    parent = new OutlineControl("a");
                    cell.Controls.Add(parent);
                    if (!IsWebMode)
                        parent.Attributes["href"] = exitItem.HRef;
                }

                OutlineControl image = new OutlineControl("img");
                parent.Controls.Add(image);
                image.Style["border"] = "0px";
                image.Style["cursor"] = "pointer";
                image.Attributes["src"] = GetClosePopupImageSource();
                image.ToolTip = exitItem.Name;
                if (IsWebMode)
                    image.Attributes["onclick"] = "document.pp.hide();";
            }

            row = new OutlineControl("tr");
            table.Controls.Add(row);
            cell = new OutlineControl("td");
            row.Controls.Add(cell);
            if (!IsWebMode)
                cell.Attributes["colspan"] = "2";
            cell.Attributes["align"] = "left";
            cell.Attributes["nowrap"] = "true";

            if (caption != "")
            {
                AddCaptionCellContent(cell);
            }

            AddSeparatorRow(table, 10);

            for (int i = 0; i < items.Count; ++i)
            {
                HtmlSelectorItem item = items[i];

                row = new OutlineControl("tr");
                table.Controls.Add(row);
                cell = new OutlineControl("td");
                row.Controls.Add(cell);
                cell.Attributes["nowrap"] = "true";

                AddItemControls(row, cell, item);

                // Extra bottom padding on the last item keeps space under the list in the web
                // popup; with no items, no row gets it.
                if (IsWebMode && i == items.Count - 1)
                    cell.Style["padding-bottom"] = "20px";
            }
        }
        /// <summary>
        /// Non-web mode puts the caption as text directly in the given cell. Web mode HTML-encodes
        /// it, turns blanks into non-breaking spaces and newlines into breaks, so multi-line
        /// captions keep their line breaks. It then wraps the text in a padded single-cell table.
        /// </summary>
        void AddCaptionCellContent(OutlineControl aParentCell)
        {
            string sCaption = this.caption;

            OutlineControl aTable, aRow, aCell;
            LiteralControl captionControl;
            LiteralControl aSpan;

            if (!IsWebMode)
            {
                aSpan = new OutlineText(sCaption);
                aParentCell.SetFontAttributes(AlfaGuiScheme.CurrentScheme.PopupSelectorFont);
                aParentCell.ForeColor = AlfaGuiScheme.CurrentScheme.PopupSelectorForeColor;
                aParentCell.Controls.Add(aSpan);

                return;
            }
            // Encoding comes before the blank and newline replacement so that the inserted
            // entities and break tags are not escaped themselves.
            captionControl = new LiteralControl(WebUtility.HtmlEncode(sCaption));
            captionControl.Text = Utils.ReplaceBlanksWithHtmlNbsp(captionControl.Text);
            captionControl.Text = Utils.ReplaceNewLinesWithHtmlBreaks(captionControl.Text);
            aTable = new OutlineControl("table");
            aParentCell.Controls.Add(aTable);
            aTable.Attributes["cellpadding"] = "0";
            aTable.Attributes["cellspacing"] = "0";
            aRow = new OutlineControl("tr");
            aTable.Controls.Add(aRow);
            aCell = new OutlineControl("td");
            aRow.Controls.Add(aCell);
            aCell.SetFontAttributes(AlfaGuiScheme.CurrentScheme.PopupSelectorFont);
            aCell.Attributes["nowrap"] = "true";
            aCell.Style["padding-left"] = "10px";
            aCell.Style["padding-right"] = "40px";
            aCell.Style["padding-top"] = "10px";
            aCell.Controls.Add(captionControl);
            aCell.ForeColor = AlfaGuiScheme.CurrentScheme.PopupSelectorForeColor;

            return;
        }
        /// <summary>
        /// Adds an icon cell and a text cell for one item. In web mode both go into a nested table
        /// inside aParentCell, because aRow is replaced by the nested row. Otherwise the icon goes
        /// in aParentCell (the 22-wide column) and the text cell is appended to the outer row.
        /// </summary>
        void AddItemControls(OutlineControl aRow, OutlineControl aParentCell, HtmlSelectorItem item)
        {
            OutlineControl aAnchor = null;
            OutlineControl aCell = aParentCell;
            LiteralControl aText;

            if (IsWebMode)
            {
                aParentCell.Style["padding-left"] = "10";
                aParentCell.Style["padding-right"] = "40";

                OutlineControl aTable = new OutlineControl("table");
                aParentCell.Controls.Add(aTable);
                aTable.Attributes["cellpadding"] = "0";
                aTable.Attributes["cellspacing"] = "0";

                aRow = new OutlineControl("tr");
                aTable.Controls.Add(aRow);
                aCell = new OutlineControl("td");
                aRow.Controls.Add(aCell);
                aCell.Attributes["nowrap"] = "true";
                aCell.Attributes["width"] = "22";
            }

            // Items with an empty ImageUrl get no icon. In non-web mode the first column then
            // stays empty and the label still lands in the second column.
            if (item.ImageUrl != "")
            {
                if (!IsWebMode)
                {
                    aAnchor = new OutlineControl("a");
                    aCell.Controls.Add(aAnchor);
                    aAnchor.Attributes["href"] = item.HRef;
                }
                OutlineControl aImage = new OutlineControl("img");
                aImage.Attributes["src"] = item.ImageUrl;
                aImage.Attributes["border"] = "0";
                if (IsWebMode)
                {
                    aCell.Attributes["width"] = "22";
                    aCell.Controls.Add(aImage);
                    // The selected item gets no onclick, so clicking it neither calls back nor
                    // closes the popup.
                    aImage.Style["cursor"] = (selectedItem == item) ? "default" : "hand";
                    if (selectedItem != item)
                        aImage.Attributes["onclick"] = "document.callback(document.actionSource, document.actionName, '" + item.HRef + "');document.pp.hide()";
                }
                else
                {
                    aAnchor.Controls.Add(aImage);
                }
            }

            aCell = new OutlineControl("td");
            aRow.Controls.Add(aCell);
            aCell.Attributes["valign"] = "middle";

            // Web mode uses a span with script handlers because navigation happens through
            // document.callback. Other modes rely on the anchor's href.
            aAnchor = new OutlineControl(IsWebMode ? "span" : "a");
            aCell.Controls.Add(aAnchor);

            if (!IsWebMode)
            {
                aAnchor.Attributes["href"] = item.HRef;
            }
            else
            {
                aCell.Attributes["nowrap"] = "true";
                aAnchor.Style["cursor"] = (selectedItem == item) ? "default" : "hand";
                // Hover colors are set inline here because the web output does not include the
                // A:hover and A:link rules from GetCss.
                aAnchor.Attributes["onmouseenter"] = "this.style.color='" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeOverColor) + "'";
                aAnchor.Attributes["onmouseleave"] = "this.style.color='" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeAnchorColor) + "'";
                if (selectedItem != item)
                    aAnchor.Attributes["onclick"] = "document.callback(document.actionSource, document.actionName, '" + item.HRef + "');document.pp.hide()";
            }
            aAnchor.SetFontAttributes(AlfaGuiScheme.CurrentScheme.PopupSelectorFont);
            if (selectedItem == item)
                aAnchor.Style["font-weight"] = "bolder";

            aText = null;
            if (IsWebMode)
            {
                aText = new LiteralControl(WebUtility.HtmlEncode(item.Name));
                aText.Text = Utils.ReplaceBlanksWithHtmlNbsp(aText.Text);
                aText.Text = Utils.ReplaceNewLinesWithHtmlBreaks(aText.Text);
            }
            else
            {
                aText = new OutlineText(item.Name);
            }
            aAnchor.Controls.Add(aText);
        }
        void AddExitItemControls(OutlineControl aParentCell)
        {
            OutlineControl aCell = aParentCell;

            if (IsWebMode)
            {
                aParentCell.Style["padding-left"] = "10";
                aParentCell.Style["padding-right"] = "40";

                OutlineControl aTable = new OutlineControl("table");
                aParentCell.Controls.Add(aTable);
                aTable.Attributes["cellpadding"] = "0";
                aTable.Attributes["cellspacing"] = "0";

                OutlineControl aRow = new OutlineControl("tr");
                aTable.Controls.Add(aRow);
                aCell = new OutlineControl("td");
                aRow.Controls.Add(aCell);
                aCell.Attributes["nowrap"] = "true";
            }

            OutlineControl aAnchor = new OutlineControl(IsWebMode ? "span" : "a");
            aCell.Controls.Add(aAnchor);

            if (!IsWebMode)
            {
                aAnchor.Attributes["href"] = exitItem.HRef;
            }
            else
            {
                aCell.Attributes["nowrap"] = "true";
                aAnchor.Style["cursor"] = "hand";
                aAnchor.Attributes["onmouseenter"] = "this.style.color='" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeOverColor) + "'";
                aAnchor.Attributes["onmouseleave"] = "this.style.color='" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeAnchorColor) + "'";
                aAnchor.Attributes["onclick"] = "document.pp.hide();";
            }
            aAnchor.SetFontAttributes(AlfaGuiScheme.CurrentScheme.PopupSelectorFont);
            aAnchor.ForeColor = AlfaGuiScheme.CurrentScheme.PopupSelectorForeColor;

            LiteralControl aText = null;
            if (IsWebMode)
            {
                aText = new LiteralControl(WebUtility.HtmlEncode(exitItem.Name));
                aText.Text = Utils.ReplaceBlanksWithHtmlNbsp(aText.Text);
                aText.Text = Utils.ReplaceNewLinesWithHtmlBreaks(aText.Text);
            }
            else
            {
                aText = new OutlineText(exitItem.Name);
            }
            aAnchor.Controls.Add(aText);
        }
        void AddSeparatorRow(OutlineControl aTable, int aHeight)
        {
            OutlineControl aRow = new OutlineControl("tr");
            aTable.Controls.Add(aRow);

            aRow.Attributes["height"] = aHeight.ToString() + "px";

            OutlineControl aCell = new OutlineControl("td");
            aRow.Controls.Add(aCell);
            if (!IsWebMode)
                aCell.Attributes["colspan"] = "2";
        }
        /// <summary>
        /// Builds the two anchor color rules for the non-web page. If reading the scheme colors
        /// throws, the error is logged and an empty string is returned rather than a partial rule
        /// set.
        /// </summary>
        public string GetCss()
        {
            string result = "";
            try
            {
                result += "A:hover { color:" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeOverColor) + "; }\r\n";
                result += "A:link { color:" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorForeAnchorColor) + "; }";
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
                return "";
            }
            return result;
        }
        /// <summary>
        /// Rebuilds the contents and then renders them into an in-memory writer. The result holds
        /// only the selector markup, with no page wrapper.
        /// </summary>
        public string RenderHtml()
        {
            CreateContents();

            StringBuilder aText = new StringBuilder();
            StringWriter aWriter = new StringWriter(aText);

            RenderHtml(aWriter);
            aWriter.Flush();

            return aText.ToString();
        }
        /// <summary>
        /// Flush is needed because StreamWriter buffers its output. Without it, nothing might reach
        /// aStream when this method returns.
        /// </summary>
        public void RenderHtml(Stream aStream)
        {
            CreateContents();

            StreamWriter aWriter = new StreamWriter(aStream);

            RenderHtml(aWriter);
            aWriter.Flush();
        }
        /// <summary>
        /// Wraps the selector markup in a full HTML page with the anchor CSS, an 8px margin, no
        /// scrollbar and the scheme's background color, for hosts that display a whole document.
        /// </summary>
        public string GetHtmlTextForWindows()
        {
            string result =
                "<html>\r\n" +
                "<head>\r\n" +
                "<style>\r\n" +
                "\r\n" + GetCss() + "\r\n" +
                "</style>\r\n" +
                "</head>" +
                "<body scroll=\"no\" style=\"margin:8px;background-color:" + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.PopupSelectorBackColor) + ";\">\r\n" +
                RenderHtml() + "\r\n" +
                "</body>\r\n" +
                "</html>";
            return result;
        }
        /// <summary>
        /// Web hosts embed the fragment directly, so no page wrapper or CSS is added.
        /// </summary>
        public string GetHtmlTextForWeb()
        {
            return RenderHtml();
        }
        /// <summary>
        /// Adds one item per culture of the model, using the culture's BaseCulture as both the item
        /// id and the ChangeLanguage value in its link. Non-empty pictures are resolved to full
        /// small-icon gallery paths. The culture equal to ms.MMCulture becomes the selected item,
        /// and the exit item links with ChangeLanguage=-1.
        /// </summary>
        public void CreateLanguageSelector(AlfaModelSource ms)
        {
            this.caption = Tr.Translate("Click on one of the languages to change the interface language.");
            HtmlSelectorItem item = null;
            for (int i = 0; i < ms.MultiCultureManager.MMCultures.Count; ++i)
            {
                AlfaMMCulture mmCulture = ms.MultiCultureManager.MMCultures[i];
                string flag = mmCulture.Picture;
                if (flag != "")
                {
                    flag = AlfaRunTimeEnv.GetGalleryIconFullPath(flag, AlfaIconType.Small);
                }
                item = CreateItem(mmCulture.DisplayName, mmCulture.BaseCulture, flag);
                item.HRef = "http://AlfaProg?ChangeLanguage=" + mmCulture.BaseCulture.ToString();
                if (mmCulture.BaseCulture == ms.MMCulture)
                {
                    this.selectedItem = item;
                }
            }
            item = new HtmlSelectorItem(Tr.Translate("Click here to exit without changing the language."), -1, "");
            item.HRef = "http://AlfaProg?ChangeLanguage=-1";
            this.exitItem = item;
        }
        /// <summary>
        /// Builds a three-line caption, then one item per help entry. Only entries giving exactly
        /// two parts with the '|' separator are used, and the first part becomes the label. The
        /// counter num advances only for accepted entries. For example, entries "A|x", "bad", "B|y"
        /// yield A linked to HelpEntry=0 and B linked to HelpEntry=1.
        /// </summary>
        public void CreateHelpSelector(AlfaStrArray helpEntries)
        {
            caption = Tr.Translate("You can navigate to other topics in the online Help.");
            caption = caption + "\r\n";
            caption = caption + Tr.Translate("Click a link below to open the desired topic.");
            caption = caption + "\r\n";
            caption = caption + Tr.Translate("The last topic is typically context-sensitive for the current view you are working with.");
            HtmlSelectorItem item = null;
            int num = 0;
            for (int i = 0; i < helpEntries.Count; ++i)
            {
                AlfaStrArray arguments = new AlfaStrArray(helpEntries[i], '|');
                if (arguments.Count == 2)
                {
                    item = CreateItem(arguments[0], num, "");
                    item.HRef = "http://AlfaProg?HelpEntry=" + num.ToString();
                    num++;
                }
            }
            item = new HtmlSelectorItem(Tr.Translate("Click here to exit without opening the Help"), -1, "");
            item.HRef = "http://AlfaProg?HelpEntry=-1";
            this.exitItem = item;
        }
        /// <summary>
        /// Lists the user's mandates, and links each to its mandate Id. If the user has none, the
        /// method returns after setting the caption, leaving no items and no exit item. Mandate
        /// masters also get a first "All Mandates" entry linked to ChangeMandate=0, selected when
        /// CurrentMandate is -1. For example, with mandates of Id 5 and 9 the links are
        /// ChangeMandate=0, 5, 9, and the exit link uses -1.
        /// </summary>
        public void CreateMandateSelector(AlfaModelSource ms)
        {
            this.caption = Tr.Translate("Click on one of the mandates to change the current mandate.");
            this.caption = this.caption + "\r\n" + Tr.Translate("The current mandate is used as the default for newly created objects.");
            HtmlSelectorItem item = null;
            AlfaMandateArray userMandates = ms.MandateManager.GetUserMandates(ms.User);
            if (userMandates.Count == 0)
            {
                return;
            }
            if (ms.User.MandateMaster)
            {
                item = CreateItem("All Mandates", 0, "");
                item.HRef = "http://AlfaProg?ChangeMandate=0";
                if (ms.User.CurrentMandate == -1)
                {
                    selectedItem = item;
                }
            }
            for (int i = 0; i < userMandates.Count; ++i)
            {
                AlfaMandate alfaMandate = userMandates[i];
                item = CreateItem(alfaMandate.Name, i, "");
                item.HRef = "http://AlfaProg?ChangeMandate=" + alfaMandate.Id.ToString();
                if (ms.User.CurrentMandate == alfaMandate.Id)
                {
                    selectedItem = item;
                }
            }
            item = new HtmlSelectorItem(Tr.Translate("Click here to exit without changing the current mandate."), -1, "");
            item.HRef = "http://AlfaProg?ChangeMandate=-1";
            this.exitItem = item;
        }

        /// <summary>
        /// File name joined with AlfaRunTimeEnv.SmallIconsPath by GetClosePopupImageSource.
        /// </summary>
        const string ClosePopupImageFileName = "ClosePopupCross.gif";
    }
}
