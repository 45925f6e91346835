/*
 * Builds a collapsible HTML outline page from topics, navigation entries, attribute groups and
 * dataset tables, and writes the JavaScript that drives it. Callers fill Topics through AddTopic
 * and AddNavigationEntry and may call ApplySettings. GetHtml or RenderHtml then runs
 * CreateContents, which clears the control tree and rebuilds it from the top: header, collapse-all
 * bar, caption, description, then a table for each visible topic or root entry. During the build,
 * collapse boxes are tied to the rows they hide through tocollapse attributes and listed in the
 * outline's bxids and in the collapse-all table, and every focusable element takes the next value
 * of a shared tab counter. In Web mode, links become _webclick calls that pass an argument and the
 * saved client state to the hosting frame element; in other modes they are plain anchors. The
 * generated script can serialise the scroll position and collapse states, which ApplySettings
 * later applies before the next render.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Net;

using AlfaCore;
using PrideRen.Html;
using QuanoLix;

namespace PrideRen
{
   /// <summary>
   /// The outline is itself a table element, since the base is constructed with "table". Its child
   /// controls are cleared and rebuilt from topics on each call to CreateContents.
   /// </summary>
   public class HtmlOutlineEx : OutlineControl
   {
      #region Consts
      /// <summary>
      /// Id of the scrolling div that GetHtml wraps around the rendered outline. _adjs scrolls the
      /// outline's parent element, and in a page from GetHtml that parent is this div.
      /// </summary>
      public const string MainDivId = "OutlineMainDiv";

      /// <summary>
      /// Shared by all instances and incremented under a lock on the type in the constructor, so
      /// each outline gets its own scriptPrefix such as "_1" or "_2".
      /// </summary>
      protected static int scriptPrefixCounter = 0;
      /// <summary>
      /// Prefix for links from dataset cells whose RefImage value has a non-empty reference; the
      /// reference text is appended directly. Like the three prefixes below it, this is a public
      /// static field, so changing it affects every outline.
      /// </summary>
      public static string NavigateObjectViewPrefix = "http://AlfaProg.html?Navigate_OpenObjectView=";
      public static string NavigateGraphicViewPrefix = "http://AlfaProg.html?Navigate_OpenGraphicView=";
      public static string NavigateReportPrefix = "http://AlfaProg.html?Navigate_OpenReportView=";
      public static string NavigateRescanPrefix = "http://AlfaProg.html?Navigate_Rescan=";
      #endregion

      #region Variables
      /// <summary>
      /// The one cell that receives the script, the collapse-all bar, the caption, the description
      /// and every topic table. It is created anew in CreateContents and must exist before any
      /// Create method that adds to it runs.
      /// </summary>
      protected OutlineControl contentsCell;
      /// <summary>
      /// The collapse-all table. While it is non-null, each topic collapse box is added to its
      /// comma-separated tocollapse list and points back to it through caid. It is assigned only in
      /// CreateCollapseAll, which runs only in Normal view mode.
      /// </summary>
      protected OutlineControl collapseAll;
      /// <summary>
      /// Created only in Web mode, with the id _settingsgetter. A click on it runs _weboutercall,
      /// which stores the current client settings on the hosting frame element.
      /// </summary>
      protected OutlineControl hiddenWebDiv;
      protected QuanoLix.HorAlignment captionAlign;
      /// <summary>
      /// Scroll offsets that the generated _adjs call restores; ApplySettings sets them from saved
      /// client settings.
      /// </summary>
      protected int scrollLeft = 0;
      protected int scrollTop = 0;
      /// <summary>
      /// Normal mode draws topic caption rows and the collapse-all bar, and other modes skip both.
      /// BaseControl mode also adds a top border to attribute sections.
      /// </summary>
      protected ObjectViewMode objectViewMode = ObjectViewMode.Normal;
      protected OutlineControl header = null;
      /// <summary>
      /// Running tab index given to each focusable element in build order. It is a short and is
      /// incremented at every use.
      /// </summary>
      protected short tabIndex = 0;
      /// <summary>
      /// Gives GetHtml the style tag for the head. It is created only after InitLayout has applied
      /// the current scheme.
      /// </summary>
      protected OutlineCssManager cssManager = null;
      /// <summary>
      /// Per-instance prefix for the script variable and function that hold the saved settings, so
      /// two outlines on one page get different _settings and _SaveSettings names.
      /// </summary>
      protected string scriptPrefix = "";

      /// <summary>
      /// Initial values only: InitLayout, called from the constructor, overwrites each font and
      /// color below and entrySplitterHeight with the current scheme's values before anything reads
      /// them.
      /// </summary>
      protected TextAttributes font = new TextAttributes("arial", 9);
      protected TextAttributes topicFont = new TextAttributes("arial", 9, FontStyle.Bold);
      protected TextAttributes captionFont = new TextAttributes("arial", 9, FontStyle.Bold);
      protected TextAttributes attrFont = new TextAttributes("arial", 9, FontStyle.Bold);
      protected TextAttributes valueFont = new TextAttributes("arial", 9, FontStyle.Regular);
      protected TextAttributes commentsFont = new TextAttributes("arial", 9, FontStyle.Regular);
      protected TextAttributes dsCaptionFont = new TextAttributes("arial", 9, FontStyle.Bold);
      protected TextAttributes dsFont = new TextAttributes("arial", 9, FontStyle.Regular);

      protected Color captionBackColor = Color.Transparent;
      protected Color anchorForeColor = Color.Blue;
      /// <summary>
      /// Hover color written into the onmouseenter handlers of entry captions and dataset links,
      /// and into each dataset table's rmecolor attribute for SetupDataRow.
      /// </summary>
      protected Color foreOverColor = ColorTranslator.FromHtml("#B70004");
      protected Color commentsBackColor = Color.White;
      protected Color dsBackColor = Color.White;
      protected Color dsCaptionBackColor = Color.White;
      protected Color gridColor = Color.Gray;

      /// <summary>
      /// Height in pixels of the separator row that AddSeparatorRow places before each entry.
      /// </summary>
      protected int entrySplitterHeight = 5;

      protected string caption = "";
      protected string category = "";
      protected string description = "";
      protected string entryNameTitle = Tr.Translate("Click to open.");
      /// <summary>
      /// Copied into each dataset table's rtitle attribute, and SetupDataRow assigns it as the
      /// tooltip of rows that have an onclick or a ref. Both strings pass through Tr.Translate
      /// once, when the instance is created.
      /// </summary>
      protected string dsRowTitle = Tr.Translate("Click to view object profile.");

      /// <summary>
      /// Root nodes in display order. Topics and root navigation entries share this list, and
      /// CreateTree chooses how to render each node from its Type.
      /// </summary>
      protected HtmlOutlineNodeArray topics = new HtmlOutlineNodeArray();

      /// <summary>
      /// Hides only the collapse-all div. When this is false the bar and its box are still built
      /// and wired.
      /// </summary>
      protected bool bShowCollapseAll = true;
      /// <summary>
      /// When non-empty, a hidden link to this href is attached to the collapse-all table, and _tca
      /// follows it when expanding.
      /// </summary>
      protected string expandAllHref = "";
      /// <summary>
      /// Initial state of the collapse-all box and of its label; ApplySettings overwrites it from
      /// saved settings.
      /// </summary>
      protected bool bAllCollapsed = true;
      /// <summary>
      /// Decides only whether GetScript schedules the _adjs scroll restore; SetupDataRows is
      /// scheduled in either case.
      /// </summary>
      protected bool bGenerateOnLoadScript = true;

      /// <summary>
      /// Full paths of the gallery icons referenced during the build, collected by
      /// AddRuntimeIconFile.
      /// </summary>
      private AlfaStrArray runtimeIcons = new AlfaStrArray();
      #endregion

      #region Constructor & destructor
      /// <summary>
      /// Order matters here. InitLayout applies the scheme before the CSS manager is created, and
      /// the lock keeps two constructions running at once from taking the same counter value.
      /// Example: the third outline constructed in the process gets scriptPrefix "_3" and
      /// SaveSettingsScript "_3_SaveSettings".
      /// </summary>
      public HtmlOutlineEx(string anId) : base("table")
      {
         ID = anId;

         lock (typeof(HtmlOutlineEx))
         {
            scriptPrefixCounter++;
            scriptPrefix = "_" + scriptPrefixCounter.ToString();
         }

         InitLayout();
         cssManager = new OutlineCssManager(this);
      }

      /// <summary>
      /// Runs the other constructor first, then replaces the default Normal view mode.
      /// </summary>
      public HtmlOutlineEx(string anId, ObjectViewMode anObjViewMode) : this(anId)
      {
         objectViewMode = anObjViewMode;
      }

      /// <summary>
      /// Copies the profile fonts, colors and splitter height from AlfaGuiScheme.CurrentScheme into
      /// this outline. Calling it again after setting CaptionFont, AttrFont, ForeOverColor or
      /// similar properties replaces those values with the scheme's values.
      /// </summary>
      public void InitLayout()
      {
         font = AlfaGuiScheme.CurrentScheme.ProfileFont;
         BackColor = AlfaGuiScheme.CurrentScheme.ProfileBackColor;
         ForeColor = AlfaGuiScheme.CurrentScheme.ProfileForeColor;
         gridColor = AlfaGuiScheme.CurrentScheme.ProfileGridColor;
         topicFont = AlfaGuiScheme.CurrentScheme.ProfileTopicFont;
         attrFont = AlfaGuiScheme.CurrentScheme.ProfileAttrFont;
         valueFont = AlfaGuiScheme.CurrentScheme.ProfileValueFont;
         captionFont = AlfaGuiScheme.CurrentScheme.ProfileCaptionFont;
         commentsFont = AlfaGuiScheme.CurrentScheme.ProfileCommentsFont;
         captionBackColor = AlfaGuiScheme.CurrentScheme.ProfileCaptionBackColor;
         anchorForeColor = AlfaGuiScheme.CurrentScheme.ProfileAnchorForeColor;
         foreOverColor = AlfaGuiScheme.CurrentScheme.ProfileForeOverColor;
         commentsBackColor = AlfaGuiScheme.CurrentScheme.ProfileCommentsBackColor;
         dsBackColor = AlfaGuiScheme.CurrentScheme.ProfileDSBackColor;
         dsFont = AlfaGuiScheme.CurrentScheme.ProfileDSFont;
         dsCaptionFont = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont;
         entrySplitterHeight = AlfaGuiScheme.CurrentScheme.ProfileEntrySpliiterHeight;
         dsCaptionBackColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;
      }
      #endregion

      #region Properties
      /// <summary>
      /// Optional control that CreateContents places in its own row above the contents cell.
      /// </summary>
      public OutlineControl Header
      {
         get{return header;}
         set{header = value;}
      }

      public string Caption
      {
         get{return this.caption;}
         set{caption = value;}
      }

      public string Description
      {
         get{return this.description;}
         set{description = value;}
      }

      public string Category
      {
         get{return category;}
         set{category = value;}
      }

      public HorAlignment CaptionAlign
      {
         get{return captionAlign;}
         set{captionAlign = value;}
      }
      
      public TextAttributes CaptionFont
      {
         get{return captionFont;}
         set{captionFont = value;}
      }
      
      public TextAttributes AttrFont
      {
         get{return attrFont;}
         set{attrFont = value;}
      }
      
      public Color AnchorForeColor
      {
         get{return anchorForeColor;}
         set{anchorForeColor = value;}
      }

      public Color ForeOverColor
      {
         get{return foreOverColor;}
         set{foreOverColor = value;}
      }

      public bool GenerateOnLoadScript
      {
         get{return bGenerateOnLoadScript;}
         set{bGenerateOnLoadScript = value;}
      }

      public Color CaptionBackColor
      {
         get{return this.captionBackColor;}
         set{captionBackColor = value;}
      }

      internal TextAttributes TopicFont
      {
         get{return this.topicFont;}
      }

      internal TextAttributes DsFont
      {
         get{return dsFont;}
      }

      public string EntryNameTitle
      {
         get{return entryNameTitle;}
         set{entryNameTitle = value;}
      }

      public string DsRowTitle
      {
         get{return dsRowTitle;}
         set{dsRowTitle = value;}
      }

      public bool ShowCollapseAll
      {
         get{return bShowCollapseAll;}
         set{bShowCollapseAll = value;}
      }

      /// <summary>
      /// Returns the live root list itself. Adding to it directly skips the Id assignment done by
      /// AddTopic and AddNavigationEntry.
      /// </summary>
      public HtmlOutlineNodeArray Topics
      {
         get{return topics;}
      }

      public int ScrollLeft
      {
         get{return scrollLeft;}
         set{scrollLeft = value;}
      }
      
      public int ScrollTop
      {
         get{return scrollTop;}
         set{scrollTop = value;}
      }
      
      public string ExpandAllHref
      {
         get{return expandAllHref;}
         set{expandAllHref = value;}
      }

      /// <summary>
      /// The name under which GetScript defines the function that returns the serialised settings,
      /// for example "_2_SaveSettings".
      /// </summary>
      public string SaveSettingsScript
      {
         get{return scriptPrefix + "_SaveSettings";}
      }

      protected bool IsWebMode
      {
         get{return AlfaRunTimeEnv.AlfaMode == AlfaMode.Web;}
      }

      public AlfaStrArray RuntimeIcons
      {
         get{return runtimeIcons;}
         set{runtimeIcons = value;}
      }

      #endregion

      #region New variables & methods
      /// <summary>
      /// The Id is the list count taken before the add, so the first root entry added to an empty
      /// list gets "0" and the second gets "1".
      /// </summary>
      private HtmlOutlineNode AddNavigationEntry()
      {
         HtmlOutlineNode result = new HtmlOutlineNode(this);
         result.Type = HtmlOutlineNodeType.NavigationEntry;

         result.Id = topics.Count.ToString();
         topics.Add(result);

         return result;
      }

      public HtmlOutlineNode AddNavigationEntry(string aName)
      {
         HtmlOutlineNode result = AddNavigationEntry();
         result.Name = aName;
         return result;
      }

      /// <summary>
      /// Wraps one root-level entry in its own two-column table (3% and 97%) inside contentsCell
      /// and renders it the same way as an entry inside a topic, with no caption and no collapse
      /// box.
      /// </summary>
      protected void CreateRootNavigationEntry(HtmlOutlineNode anEntry)
      {
         OutlineControl entryTable = new OutlineControl("table");
         contentsCell.Controls.Add(entryTable);
         entryTable.Attributes["cellpadding"] = "0";
         entryTable.Attributes["cellspacing"] = "0";
         entryTable.AddClass("tfl");

         OutlineControl col = new OutlineControl("col");
         entryTable.Controls.Add(col);
         col.Attributes["width"] = "3%";

         col = new OutlineControl("col");
         entryTable.Controls.Add(col);
         col.Attributes["width"] = "97%";

         CreateTopicEntry(entryTable, anEntry);
      }

      /// <summary>
      /// Builds one topic table in contentsCell and returns its collapse box. It returns null when
      /// the topic is invisible, when its caption is hidden, or when the view mode is not Normal.
      /// </summary>
      protected OutlineControl CreateTopic(HtmlOutlineNode aTopic)
      {
         CollapseExpandBox collapseBox = null;
         if ( aTopic.Visible )
         {
            OutlineControl topicMainTable = new OutlineControl("table");
            contentsCell.Controls.Add(topicMainTable);

            topicMainTable.Attributes["cellpadding"] = "0";
            topicMainTable.Attributes["cellspacing"] = "0";
            topicMainTable.AddClass("wh");
            topicMainTable.AddClass("tfl");

            // Only Normal mode has a caption row; in other modes the contents row is the first row
            // of the topic table.
            if ( objectViewMode == ObjectViewMode.Normal )
            {
               OutlineControl captionRow = new OutlineControl("tr"); 
               topicMainTable.Controls.Add(captionRow);
               OutlineControl spacerCell = null;

               if ( aTopic.CaptionVisible )
               {
                  collapseBox = CreateTopicCaption(aTopic, captionRow);
               }
               else
               {
                  // With no caption, a 40-high row of two empty cells keeps the two-column layout
                  // that the contents row spans.
                  captionRow.Style["height"] = "40";
                  spacerCell = new OutlineControl("td");
                  captionRow.Controls.Add(spacerCell);
                  OutlineText spacerText = new OutlineText("");
                  spacerCell.Controls.Add(spacerText);

                  spacerCell = new OutlineControl("td");
                  captionRow.Controls.Add(spacerCell);
                  spacerText = new OutlineText("");
                  spacerCell.Controls.Add(spacerText);
               }
            }

            if ( aTopic.Nodes.Count > 0 )
            {
               // Contents are built only when no ExpandHref is set or the topic is already
               // expanded. A collapsed topic with an ExpandHref gets no contents row: its box
               // carries the hidden link that _tc clicks on expand, and that navigation is what
               // supplies the contents.
               if ( aTopic.ExpandHref == "" || aTopic.Expanded )
               {
                  HtmlOutlineNode firstNode = aTopic.Nodes[0];
                  OutlineControl topicContents = null;
                  // The first child decides the layout of the whole topic. If it is a navigation
                  // entry, every child renders as an entry; otherwise the children render as
                  // attribute groups.
                  if ( firstNode.Type == HtmlOutlineNodeType.NavigationEntry )
                  {
                     topicContents = CreateTopicNavigationEntries(topicMainTable, aTopic);
                  }
                  else
                  {
                     topicContents = CreateTopicAttrubutesSection(topicMainTable, aTopic);
                  }

                  if ( topicContents != null && collapseBox != null )
                  {
                     // tocollapse names the contents row that _ce shows or hides when the box
                     // toggles.
                     collapseBox.Attributes["tocollapse"] = topicContents.AlfaID;
                  }
               }
            }
         }

         return collapseBox;
      }

      /// <summary>
      /// Fills the caption row with two cells, each holding a table whose first row is an r6
      /// spacer. The narrow left cell holds the collapse box and the right cell holds the caption
      /// text. Their borders (left, top and bottom, then top, right and bottom) together draw one
      /// closed frame around the caption.
      /// </summary>
      protected CollapseExpandBox CreateTopicCaption(HtmlOutlineNode aTopic, OutlineControl parentRow)
      {
         CollapseExpandBox result = null;

         parentRow.Style["height"] = "34px";
         OutlineControl bulletCell = new OutlineControl("td");
         parentRow.Controls.Add(bulletCell);
         bulletCell.Style["width"] = "14px";
         bulletCell.Attributes["valign"] = "middle";
         // The onresizeend script sets the top of the cell's first child to half the cell's client
         // height plus 6.
         bulletCell.Attributes["onresizeend"] = "this.children[0].style.top=this.clientHeight/2+6;";
         OutlineControl bulletMainTable = new OutlineControl("table");
         bulletCell.Controls.Add(bulletMainTable);
         bulletMainTable.Attributes["cellpadding"] = "0";
         bulletMainTable.Attributes["cellspacing"] = "0";
         bulletMainTable.AddClass("wh");
         bulletMainTable.AddClass("hh");
         bulletMainTable.AddClass("tfl");
         OutlineControl bulletRow = new OutlineControl("tr");
         bulletMainTable.Controls.Add(bulletRow);
         bulletRow.AddClass("r6");
         bulletCell = new OutlineControl("td");
         bulletRow.Controls.Add(bulletCell);
         OutlineText spacerText = new OutlineText("");
         bulletCell.Controls.Add(spacerText);

         bulletRow = new OutlineControl("tr");
         bulletMainTable.Controls.Add(bulletRow);
         bulletCell = new OutlineControl("td");
         bulletRow.Controls.Add(bulletCell);  
         this.SetCellBorders(bulletCell, true, true, false, true);

         bulletCell.Attributes["align"] = "right"; 
         bulletCell.AddClass("pcbkc");
         // The box is created before the caption span because AddTopicCaptionSpan needs its AlfaID
         // for the _tcc click handler.
         result = this.AddCollapseBoxToTopic(aTopic, bulletCell);

         bulletCell = new OutlineControl("td");
         parentRow.Controls.Add(bulletCell);

         OutlineControl bulletMainTable1 = new OutlineControl("table");
         bulletCell.Controls.Add(bulletMainTable1);
         bulletMainTable1.Attributes["cellpadding"] = "0";
         bulletMainTable1.Attributes["cellspacing"] = "0";
         bulletMainTable1.AddClass("wh");
         bulletMainTable1.AddClass("hh");
         bulletMainTable1.AddClass("tfl");
         bulletRow = new OutlineControl("tr");
         bulletMainTable1.Controls.Add(bulletRow);
         bulletRow.AddClass("r6");
         bulletCell = new OutlineControl("td");
         bulletRow.Controls.Add(bulletCell);
         spacerText = new OutlineText("");
         bulletCell.Controls.Add(spacerText);

         bulletRow = new OutlineControl("tr");
         bulletMainTable1.Controls.Add(bulletRow);
         bulletCell = new OutlineControl("td");
         bulletRow.Controls.Add(bulletCell);
         bulletCell.Attributes["valign"] = "middle";
         bulletCell.AddClass("pl8");
         bulletCell.AddClass("pcbkc");
         SetCellBorders(bulletCell, false, true, true, true);
         AddTopicCaptionSpan(aTopic, bulletCell, result);
         return result;
      }

      /// <summary>
      /// Creates the topic's collapse box and wires it for the client script. nodeid and the
      /// outline's bxids list let _SaveSettings report its state. explink lets _tc load the
      /// contents, and built stops that load once contents exist. caid and the collapse-all
      /// tocollapse list let expanding one topic collapse the others.
      /// </summary>
      private CollapseExpandBox AddCollapseBoxToTopic(HtmlOutlineNode aTopic, OutlineControl parentCell)
      {
         CollapseExpandBox collapseBox = CollapseExpandBox.Create();
         parentCell.Controls.Add(collapseBox);

         collapseBox.Expanded = aTopic.Expanded;
         AddCollapseBoxIdToOutline(collapseBox, aTopic.Id);
         if ( aTopic.ExpandHref != "" )
         {
            AddExpandHrefLink(collapseBox, aTopic.ExpandHref);
         }

         if ( aTopic.Built )
         {
            collapseBox.Attributes["built"] = "true";
         }
         // A click or the Enter key (key code 13) calls _tc, which expands the box when it is
         // collapsed and collapses it otherwise.
         collapseBox.Attributes["onclick"] = "_tc(this);";
         collapseBox.Attributes["onkeydown"] = "if (window.event.keyCode == 13) _tc(this);";
         collapseBox.TabIndex = tabIndex++;

         if ( collapseAll != null )
         {
            collapseBox.Attributes["caid"] = collapseAll.AlfaID;
            // The first box starts the list and later boxes are appended after a comma, so after
            // three topics the list holds three ids in build order. _cea splits the list on ','.
            string expCollIds = collapseAll.Attributes["tocollapse"];
            expCollIds = expCollIds == null ? collapseBox.AlfaID : expCollIds + "," + collapseBox.AlfaID;
            collapseAll.Attributes["tocollapse"] = expCollIds;
         }
         return collapseBox;
      }

      /// <summary>
      /// Adds the clickable caption text, which passes clicks to the topic's box through _tcc. A
      /// NameAddition follows inside an italic element, after a space.
      /// </summary>
      private OutlineControl AddTopicCaptionSpan(HtmlOutlineNode aTopic, OutlineControl parentCell, CollapseExpandBox collapseBox)
      {
         OutlineControl captionSpan = new OutlineControl("span");
         parentCell.Controls.Add(captionSpan);
         captionSpan.AddClass("ptf");

         // For navigation topics, the caption cell's tooltip lists every child name, numbered with
         // two digits and separated by CRLF. Example: children "Alpha" and "Beta" give " 01. Alpha
         // " and " 02. Beta " on two lines.
         if ( aTopic.Nodes.Count > 0 && aTopic.Nodes[0].Type == HtmlOutlineNodeType.NavigationEntry )
         {
            string captionTitle = "";
            for ( int j = 0; j < aTopic.Nodes.Count; j++ )
            {
               if ( captionTitle != "" )
               {
                  captionTitle += "\r\n";
               }
               captionTitle += " " + (j+1).ToString("D2") + ". " + aTopic.Nodes[j].Name + " ";
            }
            parentCell.Attributes["title"] = captionTitle;
         }

         captionSpan.AddClass("ch");
         captionSpan.Attributes["onclick"] = "_tcc('" + collapseBox.AlfaID + "');";

         OutlineText ot = new OutlineText(aTopic.Name);
         captionSpan.Controls.Add(ot);
         if ( aTopic.NameAddition != "" )
         {
            OutlineControl spanAddition = new OutlineControl("i");
            captionSpan.Controls.Add(spanAddition);
            ot = new OutlineText(" " + aTopic.NameAddition);
            spanAddition.Controls.Add(ot);
         }
         return captionSpan;
      }

      /// <summary>
      /// Adds the hideable contents row of a navigation topic and returns it so the caller can make
      /// it the box's tocollapse target. The row starts hidden when the topic is collapsed. Its
      /// cell spans the two caption cells, and the inner table takes its two column widths from the
      /// topic's percentages.
      /// </summary>
      protected OutlineControl CreateTopicNavigationEntries(OutlineControl topicMainTable, HtmlOutlineNode aTopic)
      {
         OutlineControl entriesRow = new OutlineControl("tr");
         topicMainTable.Controls.Add(entriesRow);
         entriesRow.Style["display"] = aTopic.Expanded ? "" : "none";
         OutlineControl entriesCell = new OutlineControl("td");
         entriesRow.Controls.Add(entriesCell);
         entriesCell.Attributes["colspan"] = "2";
         entriesCell.AddClass("pl11");
         entriesCell.AddClass("pr4");
         this.SetCellBorders(entriesCell, true, false, true, true);
         entriesCell.AddClass("pt2");
         entriesCell.AddClass("pb6");

         OutlineControl entriesTable = new OutlineControl("table");
         entriesCell.Controls.Add(entriesTable);
         entriesTable.Attributes["cellpadding"] = "0";
         entriesTable.Attributes["cellspacing"] = "0";
         entriesTable.AddClass("tfl");

         OutlineControl col = new OutlineControl("col");
         entriesTable.Controls.Add(col);
         col.Attributes["width"] = aTopic.TopicNavEntriesFirstColWidth.ToString() + "%";

         col = new OutlineControl("col");
         entriesTable.Controls.Add(col);
         col.Attributes["width"] = aTopic.TopicNavEntriesSecondColWidth.ToString() + "%";

         for ( int i = 0; i < aTopic.Nodes.Count; i++ )
         {
            HtmlOutlineNode entryNode = aTopic.Nodes[i];
            this.CreateTopicEntry(entriesTable, entryNode);
         }

         return entriesRow;
      }

      /// <summary>
      /// Writes one entry as a separator row, then a main row (an optional picture cell plus the
      /// name cell), then optional rows in this order: dataset, HTML text, image. It returns the
      /// last row it created.
      /// </summary>
      protected OutlineControl CreateTopicEntry(OutlineControl mainEntriesTable, HtmlOutlineNode anEntry)
      {
         this.AddSeparatorRow(mainEntriesTable, 2, entrySplitterHeight);

         OutlineControl entryRow = new OutlineControl("tr");
         entryRow.AddClass("pcfc");
         mainEntriesTable.Controls.Add(entryRow);
         OutlineControl imageCell = null;

         bool bDSBottom = false;
         // The main row gets a bottom border only when no dataset row follows it; otherwise the
         // dataset row below closes the frame.
         if ( anEntry.DataSet == null || anEntry.DataSet.Count == 0 ) bDSBottom = true;
         
         if ( anEntry.Picture != "" ) 
         {
            imageCell = new OutlineControl("td");
            entryRow.Controls.Add(imageCell);
            imageCell.Attributes["align"] = "center";
            imageCell.Attributes["valign"] = "top";
            SetCellBorders(imageCell, true, true, false, bDSBottom); 

            OutlineControl entryImage = new OutlineControl("img");
            // In Web mode the image itself calls _webclick, with the Href escaped by
            // JavaScriptStringEncode so it fits inside the single-quoted script literal. In other
            // modes the image sits inside an ordinary anchor.
            if (	IsWebMode  )
            {
               imageCell.Controls.Add(entryImage);
               entryImage.AddClass("ch");

               entryImage.Attributes["title"] = anEntry.Hint;
               entryImage.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(anEntry.Href) + "');";
            }
            else
            {
               OutlineControl entryImageLink = new OutlineControl("a");
               imageCell.Controls.Add(entryImageLink);
               entryImageLink.AddClass("ch");
               entryImageLink.Attributes["title"] = anEntry.Hint;
               entryImageLink.Attributes["href"] = anEntry.Href;
               entryImageLink.Controls.Add(entryImage);
            }
            
	         // The gallery path is recorded in runtimeIcons and is also used as the image src.
	         string entryPictureFile = this.AddRuntimeIconFile(anEntry.Picture, AlfaIconType.Small);
            entryImage.Attributes["src"] = entryPictureFile;
            entryImage.Attributes["border"] = "0";
         }

         OutlineControl entryMainCell = new OutlineControl("td");
         entryRow.Controls.Add(entryMainCell);
         bool  b1 = false;
         // With no picture cell, the name cell spans both columns and takes the left border
         // itself.
         if ( anEntry.Picture == "" )
         {
            entryMainCell.Attributes["colspan"] = "2";
            b1 = true;
         }
         this.SetCellBorders(entryMainCell, b1, true, true, bDSBottom); 
         
         entryMainCell.Attributes["valign"] = "middle";
         CollapseExpandBox collapseBox = this.CreateEntryCellContents(entryMainCell, anEntry);

         // The dataset row follows the main row and starts hidden unless the entry is expanded.
         // Its cell spans both columns.
         if (  anEntry.DataSet != null 
            && anEntry.DataSet.Count > 0 )
         {
            if ( collapseBox != null )
            {
               if ( anEntry.ExpandHref != "" )
               {
                  this.AddExpandHrefLink(collapseBox, anEntry.ExpandHref);
               }
               collapseBox.TabIndex = tabIndex++;
               collapseBox.Attributes["onclick"] = "_tc(this);";
               collapseBox.Attributes["onkeydown"] = "if (window.event.keyCode == 13) _tc(this);";

               if ( anEntry.Built ) collapseBox.Attributes["built"] = "true";
            }                  
            entryRow = new OutlineControl("tr");
            if ( collapseBox != null )
            {
               collapseBox.Attributes["tocollapse"] = entryRow.AlfaID;
            }
            mainEntriesTable.Controls.Add(entryRow);
            entryRow.Style["display"] = anEntry.Expanded ? "" : "none";
            entryMainCell = new OutlineControl("td");
            entryRow.Controls.Add(entryMainCell);
            this.SetCellBorders(entryMainCell, true, false, false, false); 
            entryMainCell.Attributes["colspan"] = "2";
            entryMainCell.AddClass("pdsbkc");
            this.CreateDatasetTable(entryMainCell, anEntry);             
         }

         // HtmlText holds either inline markup or an address. IsHtmlText decides which, and an
         // address is loaded into an iframe that fills the cell.
         if ( anEntry.HtmlText != "" )
         {
            if ( collapseBox != null )
            {
               if ( anEntry.ExpandHref != "" )
               {
                  this.AddExpandHrefLink(collapseBox, anEntry.ExpandHref);
               }
               collapseBox.TabIndex = tabIndex++;
               collapseBox.Attributes["onclick"] = "_tc(this);";
               collapseBox.Attributes["onkeydown"] = "if (window.event.keyCode == 13) _tc(this);";
               if ( anEntry.Built ) collapseBox.Attributes["built"] = "true";
            }
            entryRow = new OutlineControl("tr");
            if ( collapseBox != null )
            {
               collapseBox.Attributes["tocollapse"] = entryRow.AlfaID;
            }
            mainEntriesTable.Controls.Add(entryRow);
            entryRow.Style["display"] = anEntry.Expanded ? "" : "none";
            entryMainCell = new OutlineControl("td");
            entryRow.Controls.Add(entryMainCell);
            entryMainCell.AddClass("pdsbkc");
            entryMainCell.AddClass("p10");
            entryMainCell.Attributes["colspan"] = "2";
            if ( IsHtmlText(anEntry.HtmlText) )
            {
               LiteralControl ltControl = new LiteralControl(anEntry.HtmlText);
               entryMainCell.Controls.Add(ltControl);
            }
            else
            {
               OutlineControl ifControl = new OutlineControl("iframe");
               ifControl.Attributes["src"] = anEntry.HtmlText;
               ifControl.AddClass("wh");
               ifControl.AddClass("hh");
               entryMainCell.Controls.Add(ifControl);
            }
         }

         // Like the rows above, the image row takes its initial display from the entry's Expanded
         // flag.
         if ( anEntry.Image != "" )
         {
            entryRow = new OutlineControl("tr");
            mainEntriesTable.Controls.Add(entryRow);
            entryRow.Style["display"] = anEntry.Expanded ? "" : "none";
            entryMainCell = new OutlineControl("td");
            entryRow.Controls.Add(entryMainCell);
            
            entryMainCell.AddClass("pdsbkc");
            entryMainCell.AddClass("p10");
            entryMainCell.Attributes["colspan"] = "2";
            OutlineControl img = new OutlineControl("img");
            img.Attributes["src"] = anEntry.Image;
            entryMainCell.Controls.Add(img);
         }

         return entryRow;         
      }

      /// <summary>
      /// Treats the text as markup when it is empty or contains the exact tag "&lt;html&gt;" in any
      /// letter case. Example: "&lt;HTML&gt;&lt;body&gt;x" counts as markup, while "&lt;html
      /// lang=en&gt;" and "page.htm" do not, so those two become an iframe src.
      /// </summary>
      protected bool IsHtmlText(string aText)
      {
         return aText == "" || aText.ToLowerInvariant().IndexOf("<html>") >= 0;
      }

      /// <summary>
      /// Builds the entry's inner table: a name row, plus a description row when Description is
      /// non-empty. With an EntryNavigationPicture, the name row holds a nested table with the
      /// caption and the navigation picture, and, if the entry has buttons, the first button's
      /// operation picture aligned right. The method returns null.
      /// </summary>
      protected CollapseExpandBox CreateEntryCellContents(OutlineControl mainEntryCell, HtmlOutlineNode anEntry)
      {
         OutlineText nameText =  null;

         OutlineControl mainEntryTable = new OutlineControl("table");
         mainEntryCell.Controls.Add(mainEntryTable);
         mainEntryTable.AddClass("tfl");
         mainEntryTable.AddClass("wh");
         mainEntryTable.Attributes["cellpadding"] = "0";
         mainEntryTable.Attributes["cellspacing"] = "0";
         OutlineControl mainEntryRow = new OutlineControl("tr");
         mainEntryTable.Controls.Add(mainEntryRow);

         //нзвание записи 
         OutlineControl entryNameCell = null;
         entryNameCell = new OutlineControl("td");
         mainEntryRow.Controls.Add(entryNameCell);
         entryNameCell.AddClass("pl4");
         entryNameCell.Attributes["valign"] = "middle";
         entryNameCell.Attributes["nowrap"] = "true"; 
         if ( null == null )
         {
            entryNameCell.Attributes["colspan"] = "2";
         }

         if ( anEntry.EntryNavigationPicture != "" )
         {
            OutlineControl navigatePicTable = new OutlineControl("table");
            entryNameCell.Controls.Add(navigatePicTable);
            navigatePicTable.Attributes["cellpadding"] = "0";
            navigatePicTable.Attributes["cellspacing"] = "0";
            navigatePicTable.AddClass("wh");
            OutlineControl navigatePicRow = new OutlineControl("tr");
            navigatePicTable.Controls.Add(navigatePicRow);
            OutlineControl navigatePicCell = new OutlineControl("td");
            navigatePicCell.Attributes["align"] = "left";
            navigatePicRow.Controls.Add(navigatePicCell);

            OutlineControl navCaptTable = new OutlineControl("table");
            navigatePicCell.Controls.Add(navCaptTable);
            navCaptTable.Attributes["cellpadding"] = "0";
            navCaptTable.Attributes["cellspacing"] = "0";

            OutlineControl navCaptTabRow = new OutlineControl("tr");
            navCaptTable.Controls.Add(navCaptTabRow);
            OutlineControl navCaptCell = new OutlineControl("td");
            navCaptCell.Attributes["nowrap"] = "true";
            navCaptCell.AddClass("pr4");
            navCaptTabRow.Controls.Add(navCaptCell);
            AddTopicEntryCaption(navCaptCell, anEntry);

            navCaptCell = new OutlineControl("td");
            navCaptTabRow.Controls.Add(navCaptCell);
            AddTopicEntryNavigationPicture(navCaptCell, anEntry);

            if ( anEntry.Buttons.Count > 0 )
            {
               OutlineControl operationsCell = new OutlineControl("td");
               navigatePicRow.Controls.Add(operationsCell);
               operationsCell.Attributes["align"] = "right";

               AddTopicEntryOperationPicture(operationsCell, anEntry, anEntry.Buttons[0]);
            }
         }
         else
         {
            AddTopicEntryCaption(entryNameCell, anEntry);
         }

         if ( anEntry.Description != "" )
         {
            mainEntryRow = new OutlineControl("tr");
            mainEntryTable.Controls.Add(mainEntryRow);
            entryNameCell = new OutlineControl("td");
            mainEntryRow.Controls.Add(entryNameCell);
            entryNameCell.Attributes["colspan"] = "2";
            entryNameCell.AddClass("p4");
            this.SetCellBorders(entryNameCell, false, false, false, false); 
            entryNameCell.AddClass("pcmfc");
            entryNameCell.AddClass("pcmf");

            // CRLF pairs are removed, not replaced by spaces, so "line1\r\nline2" becomes
            // "line1line2".
            nameText = new OutlineText(anEntry.Description.Replace("\r\n", ""));
            entryNameCell.Controls.Add(nameText);
         }
         return null;
      }

      /// <summary>
      /// Renders the entry name as a link when Href is set: a span that calls _webclick in Web
      /// mode, or an anchor with href in other modes. Without Href it is a plain span. Every
      /// caption takes a tab index and hover handlers that switch between foreOverColor and the
      /// caption font's color, both written with ColorTranslator.ToHtml.
      /// </summary>
      private void AddTopicEntryCaption(OutlineControl parentCell, HtmlOutlineNode anEntry)
      {
         bool bAnchor = false;
         if ( anEntry.Href != "" ) bAnchor = true;

         OutlineControl caption = null;
         if ( bAnchor )
         {
            caption = new OutlineControl(IsWebMode ? "span" : "a");
         }
         else
         {
            caption = new OutlineControl("span");
         }
         parentCell.Controls.Add(caption);

         if ( bAnchor )
         {
            caption.AddClass("ch");
         }

         caption.AddClass("tdn");
         caption.Attributes["title"] = anEntry.Hint;
         if ( bAnchor )
         {
            if (  IsWebMode )
            {
               caption.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(anEntry.Href) +"');";
            }
            else
            {
               caption.Attributes["href"] = anEntry.Href;
            }
         }
         caption.TabIndex = tabIndex++;

         caption.AddClass("pcfc");
         caption.AddClass("pcpf");
         caption.Attributes["onmouseenter"] = "this.style.color='" + ColorTranslator.ToHtml(foreOverColor) + "';";
         caption.Attributes["onmouseleave"] = "this.style.color='" + ColorTranslator.ToHtml(captionFont.Color) + "';";



         OutlineText nameText =  new OutlineText(anEntry.Name);
         caption.Controls.Add(nameText);

         if ( anEntry.NameAddition != "" )
         {
            OutlineControl spanAddition = new OutlineControl("i");
            caption.Controls.Add(spanAddition);
            nameText = new OutlineText(" " + anEntry.NameAddition);
            spanAddition.Controls.Add(nameText);
         }
      }

      /// <summary>
      /// Uses the same link pattern as the entry picture: in Web mode the image calls _webclick,
      /// and in other modes it is wrapped in an anchor to the entry's Href.
      /// </summary>
      private void AddTopicEntryNavigationPicture(OutlineControl parentCell, HtmlOutlineNode anEntry)
      {
         OutlineControl picture = new OutlineControl("img");
         if ( IsWebMode )
         {
            parentCell.Controls.Add(picture);
            picture.AddClass("ch");

            picture.Attributes["title"] = anEntry.Hint;
            picture.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(anEntry.Href) + "');";
         }
         else
         {
            OutlineControl imgLink = new OutlineControl("a");
            parentCell.Controls.Add(imgLink);
            imgLink.AddClass("ch");
            imgLink.Attributes["title"] = anEntry.Hint;
            imgLink.Attributes["href"] = anEntry.Href;
            imgLink.Controls.Add(picture);
         }
         string iconFile = this.AddRuntimeIconFile(anEntry.EntryNavigationPicture, AlfaIconType.Small);
         picture.Attributes["src"] = iconFile;
         picture.Attributes["border"] = "0";
      }

      /// <summary>
      /// The target is the inline-operation navigation address followed by the button Id, '&amp;'
      /// and the entry's Parameters string, joined as-is. The non-Web anchor uses it as its href.
      /// </summary>
      private void AddTopicEntryOperationPicture(OutlineControl parentCell, HtmlOutlineNode anEntry, AlfaButton aBtn)
      {
         string urlString = "http://AlfaProg.html?Navigate_InlineOperation=" + aBtn.Id + "&" 
            + anEntry.Parameters;
         OutlineControl picture = new OutlineControl("img");
         if ( IsWebMode )
         {
            parentCell.Controls.Add(picture);
            picture.AddClass("ch");

            picture.Attributes["title"] = aBtn.Hint;
         }
         else
         {
            OutlineControl imgLink = new OutlineControl("a");
            parentCell.Controls.Add(imgLink);
            imgLink.AddClass("ch");
            imgLink.Attributes["title"] = aBtn.Hint;
            imgLink.Attributes["href"] = urlString;
            imgLink.Controls.Add(picture);
         }
         string iconFile = this.AddRuntimeIconFile(aBtn.Picture, AlfaIconType.Small);
         picture.Attributes["src"] = iconFile;
         picture.Attributes["border"] = "0";
      }

      /// <summary>
      /// Renders anEntry.DataSet as a table: header rows from the column tree, then one row for
      /// each dataset row with one cell per end column, honouring column spans. Any exception is
      /// written to the debug log and not rethrown, so the rest of the outline still builds, and
      /// whatever part of this table was already added stays.
      /// </summary>
      protected void CreateDatasetTable(OutlineControl mainCell, HtmlOutlineNode anEntry)
      {
         try
         {
            AlfaHtmlControlCommonBase desCell = null;

            OutlineControl datasetTable = new OutlineControl("table");
            mainCell.Controls.Add(datasetTable);
            datasetTable.Attributes["cellpadding"] = "0";
            datasetTable.Attributes["cellspacing"] = "0";
            datasetTable.AddClass("wh");
            // The generated SetupDataRows and SetupDataRow script reads these four attributes:
            // hover colors, the click argument template and the row tooltip. rclckparam keeps the
            // literal placeholder __ref__, which SetupDataRow replaces with a row's ref. Example:
            // prefix " view?id=" and suffix "&m=1" give "view?id=__ref__&m=1".
            datasetTable.Attributes["rmecolor"] = ColorTranslator.ToHtml(foreOverColor);
            datasetTable.Attributes["rmlcolor"] = ColorTranslator.ToHtml(dsFont.Color);
            datasetTable.Attributes["rclckparam"] = anEntry.DatasetRowHrefPrefix.Trim() + "__ref__" + anEntry.DatasetRowHrefSuffix;
            datasetTable.Attributes["rtitle"] = dsRowTitle;
            

            AlfaDataSet ds = anEntry.DataSet;
            // With no column info, a default is created on the dataset object itself, so rendering
            // changes the dataset.
            if ( ds.Info == null )
            {
               ds.CreateDefaultInfo();
            }
            // GetEndColumns gives the columns that receive cells; each one's ColIndex selects the
            // matching entry in a row's Values.
            AlfaDataSetColInfoArray dsInfoColumns = ds.Info.GetEndColumns();
            datasetTable.AddClass("tfl");
            CreateDatasetTableColHeaders(datasetTable, ds, dsInfoColumns);

            for ( int index = 0; index < ds.Count; index++)
            {
               AlfaDataSetRow dsRow = ds[index];
               OutlineControl dsRowControl = new OutlineControl("tr");
               datasetTable.Controls.Add(dsRowControl);
               // SetupDataRows finds rows by the exact class string 'pdsbkc pdsfc ch'. The order
               // of these two AddClass calls and the "ch" one below must therefore stay as it is,
               // or navigable rows are not set up.
               dsRowControl.AddClass("pdsbkc");
               dsRowControl.AddClass("pdsfc");
               // A row navigates only when all four hold: the column info allows row navigation,
               // the row has a non-empty reference, the entry has a row href prefix, and the row
               // allows navigation.
               if (  ds.Info.NavigateOnRow 
                  && !dsRow.Reference.IsEmpty 
                  && anEntry.DatasetRowHrefPrefix != "" 
                  && dsRow.CanNavigate )
               {
                  dsRowControl.AddClass("ch");
                  // In Web mode only the reference is stored, and SetupDataRow turns it into an
                  // onclick built from rclckparam. In other modes a hidden anchor holds the full
                  // address (trimmed prefix, then reference, then suffix), and the row's onclick
                  // clicks that anchor through its AlfaID.
                  if ( IsWebMode )
                  {
                     dsRowControl.Attributes["ref"] = dsRow.Reference.ToString();
                  }
                  else
                  {
                     OutlineControl dsRowHref = new OutlineControl("a");
                     dsRowControl.Controls.Add(dsRowHref);

                     dsRowHref.Attributes["href"] = anEntry.DatasetRowHrefPrefix.Trim()
                                                   + dsRow.Reference.ToString()
                                                   + anEntry.DatasetRowHrefSuffix;
                     dsRowHref.Style["display"] = "none";
                     dsRowControl.Attributes["onclick"] = dsRowHref.AlfaID + ".click()";
                  }
               }
               // Number of following columns still covered by an earlier cell's span; those
               // columns produce no td. Example with 5 end columns: a cell at dscol 1 with ColSpan
               // 3 gives min(3, 5-1) = 3, so countersVal becomes 2, the td gets colspan 3, and
               // dscol 2 and 3 are skipped. A span that would run past the last column is cut
               // short: ColSpan 5 at dscol 3 gives colspan 2.
               int countersVal = 0;
               
               for ( int dscol = 0; dscol < dsInfoColumns.Count; dscol++ )
               {
                  AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(index, dsInfoColumns[dscol].ColIndex);
                  if ( countersVal > 0 )
                  {
                     countersVal--;
                  }
                  else
                  {
                     if ( cellInfo != null && cellInfo.ColSpan > 1 )
                     {
                        countersVal = Math.Min(cellInfo.ColSpan, dsInfoColumns.Count - dscol);
                        countersVal--;
                     }

                     string nameLevelPrefix = "";
                     // Only the first column is indented, by four spaces per level, so a level-2
                     // row gets eight spaces before its text.
                     if ( dscol == 0 && dsRow.Level != 0 )
                     {
                        nameLevelPrefix = new String(' ', dsRow.Level*4);
                     }
                     string dsCellText = "";
                     AlfaValue val = dsRow.Values[dsInfoColumns[dscol].ColIndex];

                     // A null or undefined value leaves the text empty, and empty text later
                     // renders as &nbsp;.
                     if ( val != null && val.Defined() )
                     {
                        switch ( val.Type )
                        {
                           // Real values use the "N2" format in the current culture, so 1234.5
                           // becomes "1,234.50" under en-US. A true Boolean shows "x" and false
                           // shows nothing.
                           case AlfaValueType.Real:
                              dsCellText = ((AlfaRealValue)val).Datum.ToString("N2");
                              break;
                           case AlfaValueType.Boolean:
                              if ( ((AlfaBoolValue)val).Datum == true )
                              {
                                 dsCellText = "x";
                              }
                              break;
                           case AlfaValueType.RefImage:
                              dsCellText = ((AlfaRefImageValue)val).Datum.Image;
                              break;
                           default:
                              dsCellText = val.ToTranslatedString();
                              break;
                        }
                     }

                     desCell = null;

                     bool bPrependWithLabel = false;
                     OutlineControl descrTr = null;

                     if ( dsCellText == "" )
                     {
                        desCell = new LiteralControl("&nbsp;");
                     }
                     else if ( dsInfoColumns[dscol].SubType == AlfaDataSetColSubType.Text )
                     {
                        string dscelRef = "";
                        string dsTxt = "";
                        string htmlTarget = "";

                        if ( val != null && val.Type == AlfaValueType.RefImage )
                        {
                           dsTxt = dsCellText;
                           AlfaReference val_ref = ((AlfaRefImageValue)val).Datum.Reference;
                           if ( !val_ref.IsEmpty )
                           {
                              dscelRef = NavigateObjectViewPrefix + val_ref;
                           }
                        }
                        else
                        {
                           AlfaStrArray dscellParts = new AlfaStrArray(dsCellText, '|');
                           if ( dscellParts.Count == 2 )
                           {
                              dsTxt = dscellParts[0];
                              dscelRef = dscellParts[1];
                              htmlTarget = "_blank";
                           }
                        }

                        if ( dscelRef != "" )
                        {
                           // Only a same-window link in Web mode becomes a span that calls
                           // _webclick; _blank links, and all links outside Web mode, stay real
                           // anchors. bPrependWithLabel records that desCell is already the styled
                           // span, so it is not wrapped again.
                           if ( IsWebMode && htmlTarget == "" )
                           {
                              bPrependWithLabel = true;
                              OutlineControl sp = new OutlineControl("span");
                              sp.AddClass("pdsfc");
                              sp.AddClass("ch");
                              sp.AddClass("tdn");
                              sp.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(dscelRef) + "')";
                              sp.Attributes["onmouseenter"] = "this.style.color='" + ColorTranslator.ToHtml(foreOverColor) + "';";
                              sp.Attributes["onmouseleave"] = "this.style.color='" + ColorTranslator.ToHtml(dsFont.Color) + "';";
                              desCell = new OutlineText(nameLevelPrefix + dsTxt);
                              sp.Controls.Add(desCell);
                              desCell = sp;
                           }
                           else
                           {
                              OutlineControl a = new OutlineControl("a");
                              a.AddClass("pdsfc");
                              a.AddClass("ch");
                              a.AddClass("tdn");
                              a.Attributes["href"] = dscelRef;
                              if ( htmlTarget != "" )
                              {
                                 a.Attributes["target"] = htmlTarget;
                              }
                              a.Attributes["onmouseenter"] = "this.style.color='" + ColorTranslator.ToHtml(foreOverColor) + "';";
                              a.Attributes["onmouseleave"] = "this.style.color='" + ColorTranslator.ToHtml(dsFont.Color) + "';";
                              desCell = new OutlineText(nameLevelPrefix + dsTxt);
                              a.Controls.Add(desCell);
                              desCell = a;
                           }
                        }
                        else
                        {
                           // Text with no link is HTML-encoded into a literal, and empty text
                           // becomes &nbsp;.
                           dsTxt = dsTxt == "" ? "&nbsp;" : System.Net.WebUtility.HtmlEncode(dsTxt);
                           desCell = new LiteralControl(dsTxt);
                        }
                     }
                     else
                     {
                        // Non-text columns may hold an icon written as "Icon:" followed by a name.
                        // The prefix is removed, and for Icon columns the name is resolved to a
                        // gallery path. The image is emitted in Web mode in any case, and in other
                        // modes only when the file exists on disk. Other text is shown as it is,
                        // with the level indent.
                        string iconPrefix = "Icon:";

                        if ( dsCellText.IndexOf("Icon:") == 0 )
                        {
                           AlfaDataSetColInfo col = dsInfoColumns[dscol];
                           dsCellText = dsCellText.Substring(iconPrefix.Length);
                           string iconFile = "";
                           if ( col.SubType == AlfaDataSetColSubType.Icon )
                           {
                              iconFile = this.AddRuntimeIconFile(dsCellText, AlfaIconType.Small);
                           }
                           if ( AlfaRunTimeEnv.AlfaMode == AlfaMode.Web || File.Exists(iconFile) )
                           {
                              descrTr = new OutlineControl("img");
                              descrTr.Attributes["border"] = "0";
                              descrTr.Attributes["src"] = iconFile;
                           }
                        }
                        else
                        {
                           desCell = new OutlineText(nameLevelPrefix + dsCellText);
                        }
                     }

                     OutlineControl entryValCell = new OutlineControl("td");
                     dsRowControl.Controls.Add(entryValCell);
                     // The td's colspan repeats the shortened span used for countersVal above, so
                     // the skipped columns and the colspan agree.
                     if ( cellInfo != null && cellInfo.ColSpan > 1 )
                     {
                        entryValCell.Attributes["colspan"] = Math.Min(cellInfo.ColSpan, dsInfoColumns.Count - dscol).ToString();
                     }
                     entryValCell.Attributes["nowrap"] = "true";
                     entryValCell.Attributes["valign"] = "middle";
                     entryValCell.AddClass("pl4");
                     this.SetCellBorders(entryValCell, false, false, true, true); 
                     if ( descrTr != null )
                     {
                        entryValCell.Controls.Add(descrTr);
                     }
                     else if ( desCell != null )
                     {
                        // sp is always an OutlineControl here, either the span built for a Web
                        // link or the new wrapper span, and the cast on the following statement
                        // depends on that.
                        AlfaHtmlControlCommonBase sp = null;
                        if ( bPrependWithLabel )
                        {
                           sp = desCell;
                        }
                        else
                        {
                           OutlineControl sp1 = new OutlineControl("span");
                           sp = sp1;
                           sp1.Controls.Add(desCell);
                        }
                        entryValCell.Controls.Add(sp);
                        ((OutlineControl)sp).AddClass("pdsf");
                     }
                  }
               }
            }                              
         }
         catch ( Exception exc )
         {
            // Only the message and the exception go to the debug log, and nothing is rethrown, so
            // the caller keeps building the entry's later rows.
            LogHelper.WriteDebug(LogSubjects.Exception, exc.Message, exc);
         }
      }

      /// <summary>
      /// Emits one header row per level of the column tree, walking it breadth-first. Each pass
      /// renders the current level, then gathers all children of that level's columns as the next
      /// level, and the loop stops at an empty level. Example: top columns A (children A1 and A2)
      /// and B give a first row A, B and a second row A1, A2.
      /// </summary>
      private void CreateDatasetTableColHeaders(OutlineControl aTable, AlfaDataSet ds, AlfaDataSetColInfoArray endCols)
      {
         AlfaDataSetColInfoArray headersLevel = ds.Info.Columns;

         while ( headersLevel.Count > 0 )
         {
            CreateDatasetTableColHeadersRow(aTable, ds, headersLevel);
            AlfaDataSetColInfoArray nextLevel = new AlfaDataSetColInfoArray();
            for ( int i = 0; i < headersLevel.Count; i++ )
            {
               AlfaDataSetColInfo topCol = (AlfaDataSetColInfo)headersLevel[i];
               for ( int j = 0; j < topCol.Columns.Count; j++ )
               {
                  nextLevel.Add(topCol.Columns[j]);
               }
            }

            headersLevel = nextLevel;
         }
      }

      /// <summary>
      /// Each header cell spans as many columns as GetEndColumns collects under it. A column for
      /// which it collects none gets no colspan and gets a bottom border instead. The align
      /// attribute is the CaptionAlignment enum name as text.
      /// </summary>
      private void CreateDatasetTableColHeadersRow(OutlineControl aTable
                                                  ,AlfaDataSet ds
                                                  ,AlfaDataSetColInfoArray colInfos)
      {
         OutlineControl colCaptRow = new OutlineControl("tr");

         aTable.Controls.Add(colCaptRow);
         for ( int i = 0; i < colInfos.Count; i++ )
         {
            AlfaDataSetColInfo col = (AlfaDataSetColInfo)colInfos[i];

            string colCaptText = col.ShowName;    

            OutlineControl colCaptCell = new OutlineControl("td");
            colCaptRow.Controls.Add(colCaptCell);
            AlfaDataSetColInfoArray endCols = new AlfaDataSetColInfoArray();
            col.GetEndColumns(endCols);
            if ( endCols.Count > 0 )
            {
               colCaptCell.Attributes["colspan"] = endCols.Count.ToString(CultureInfo.InvariantCulture);
            }
            this.SetCellBorders(colCaptCell, false, true, true, endCols.Count == 0); 

            colCaptCell.Attributes["align"] = col.CaptionAlignment.ToString();
            colCaptCell.AddClass("pdscbkc");
            colCaptCell.AddClass("pl4");
            colCaptCell.AddClass("pr4");
            colCaptCell.AddClass("pdscfc");
            colCaptCell.AddClass("pdscf");
   
            OutlineText colCaptText1 = new OutlineText(colCaptText);
            colCaptCell.Controls.Add(colCaptText1);
         }
      }

      /// <summary>
      /// Builds the hideable contents row of an attribute topic and returns it as the box's
      /// tocollapse target. Children with no children of their own are dropped, and each remaining
      /// group gets a row, padded below except for the last. Named groups use the multi-column
      /// layout and unnamed ones the stacked caption and value layout.
      /// </summary>
      protected OutlineControl CreateTopicAttrubutesSection(OutlineControl topicMainTable, HtmlOutlineNode aTopic)
      {
         OutlineControl topicAttrsRow = new OutlineControl("tr");
         topicMainTable.Controls.Add(topicAttrsRow);
         topicAttrsRow.Style["display"] = aTopic.Expanded ? "" : "none";
         OutlineControl oneTopicAttrsCell = new OutlineControl("td");
         topicAttrsRow.Controls.Add(oneTopicAttrsCell);
         oneTopicAttrsCell.Attributes["colspan"] = "2";
         oneTopicAttrsCell.AddClass("pl11");
         oneTopicAttrsCell.AddClass("pr4");
         oneTopicAttrsCell.AddClass("pt7");
         oneTopicAttrsCell.AddClass("pb5");
         // The top border is added only in BaseControl mode.
         bool b5 = objectViewMode == ObjectViewMode.BaseControl;
         SetCellBorders(oneTopicAttrsCell, true, b5, true, true); 

         OutlineControl oneTopicAttrsTable = new OutlineControl("table");
         oneTopicAttrsCell.Controls.Add(oneTopicAttrsTable);
         oneTopicAttrsTable.Attributes["cellpadding"] = "0";
         oneTopicAttrsTable.Attributes["cellspacing"] = "0";
         oneTopicAttrsTable.AddClass("wh");

         HtmlOutlineNodeArray subAttrGroups = new HtmlOutlineNodeArray();
         for ( int i = 0; i < aTopic.Nodes.Count; i++ )
         {
            HtmlOutlineNode subGroup = aTopic.Nodes[i];
            if ( subGroup.Nodes.Count > 0 )
            {
               subAttrGroups.Add(subGroup);
            }
         }

         for ( int i = 0; i < subAttrGroups.Count; i++ )
         {
            HtmlOutlineNode subGroup = subAttrGroups[i];
            OutlineControl attrSubGrTableRow = new OutlineControl("tr");
            oneTopicAttrsTable.Controls.Add(attrSubGrTableRow);

            OutlineControl attrSubGrTableRowCell = new OutlineControl("td");
            attrSubGrTableRow.Controls.Add(attrSubGrTableRowCell);
            if ( i < subAttrGroups.Count-1 )
            {
               attrSubGrTableRowCell.AddClass("pb5");
            }

            if ( subGroup.Name != "" )
            {
               CreateTopicCustomAttributesGroup(attrSubGrTableRowCell, subGroup, aTopic);
            }
            else
            {
               SetCellBorders(attrSubGrTableRowCell, false, false, false, false); 
               this.CreateTopicAttributesGroup(attrSubGrTableRowCell, subGroup, aTopic);
            }
         }
         return topicAttrsRow;
      }

      /// <summary>
      /// For each entry, adds a caption row (name, optional asterisk, hint as tooltip) followed by
      /// a value row. An entry with two or more children lists each child's value in a nested
      /// table; with zero or one child, the entry's own Value and Href are shown.
      /// </summary>
      protected void CreateTopicAttributesGroup(OutlineControl groupMainCell, HtmlOutlineNode aGroupNode, HtmlOutlineNode aTopic)
      {
         OutlineControl entAttrsTable = new OutlineControl("table");

         groupMainCell.Controls.Add(entAttrsTable);
         entAttrsTable.Attributes["cellpadding"] = "0";
         entAttrsTable.Attributes["cellspacing"] = "0";
         entAttrsTable.AddClass("wh");
         entAttrsTable.AddClass("tfl");
         entAttrsTable.AddClass("pfc");
         entAttrsTable.AddClass("pbkc");

         for ( int itemIndex = 0; itemIndex < aGroupNode.Nodes.Count; itemIndex++ )
         {
            HtmlOutlineNode anEntry = aGroupNode.Nodes[itemIndex];
            OutlineControl entryLineRow = new OutlineControl("tr");
            entAttrsTable.Controls.Add(entryLineRow);

            OutlineControl entryLineColCell = this.CreateEntriesTableCaptionCell(entryLineRow, 
                                                                                 anEntry.Name, 
                                                                                 1,
                                                                                 anEntry.Asterisk);
            if ( anEntry.Hint != "" )
            {
               entryLineColCell.Attributes["title"] = anEntry.Hint;
            }
 
            entryLineRow = new OutlineControl("tr");
            entAttrsTable.Controls.Add(entryLineRow);
            entryLineColCell = this.CreateNameValueRightCell(entryLineRow, true, true);
            if ( anEntry.Nodes.Count > 1 )
            {
               OutlineControl entryLineDataTable = new OutlineControl("table");
               entryLineColCell.Controls.Add(entryLineDataTable);
               for ( int i = 0; i < anEntry.Nodes.Count; i++ )
               {
                  entryLineRow = new OutlineControl("tr");
                  entryLineDataTable.Controls.Add(entryLineRow);
                  entryLineColCell = this.CreateNameValueRightCell(entryLineRow, false, true);
                  CreateValueItem(entryLineColCell, anEntry.Nodes[i]);
               }
            }
            else
            {
               CreateValueItem(entryLineColCell, anEntry);
            }
         }
      }

      /// <summary>
      /// Lays out the group's entries as name and value column pairs under a caption row that spans
      /// all columns. AttributesSectionColCount must be at least 1, because the column count is
      /// used as a divisor below. CreateTopicAttrubutesSection passes only groups that have
      /// entries, so from there the entry count is not zero.
      /// </summary>
      protected void CreateTopicCustomAttributesGroup(OutlineControl groupMainCell, HtmlOutlineNode groupNode, HtmlOutlineNode aTopic)
      {
         int columnCount = Math.Min(groupNode.AttributesSectionColCount, groupNode.Nodes.Count);

         OutlineControl entAttrsTable = new OutlineControl("table");
         groupMainCell.Controls.Add(entAttrsTable);
         entAttrsTable.Attributes["cellpadding"] = "0";
         entAttrsTable.Attributes["cellspacing"] = "0";
         entAttrsTable.AddClass("tfl");
         entAttrsTable.AddClass("wh");

         // Each pair gets its share of the topic's first and second column widths, at least 1%
         // each, and the last value column takes what is left of 100. Example: widths 30 and 70
         // with two columns give 15%, 35%, 15%, and then 100 - 65 = 35%.
         int totalWidth = 0;
         for ( int i = 0; i < columnCount; i++ )
         {
            OutlineControl effToWidth = new OutlineControl("col");
            entAttrsTable.Controls.Add(effToWidth);
            int width = Math.Max(1, (int)(aTopic.NameValueFirstColWidth/columnCount));
            effToWidth.Attributes["width"] = width.ToString() + "%";
            totalWidth += width;

            effToWidth = new OutlineControl("col");
            entAttrsTable.Controls.Add(effToWidth);
            width = Math.Max(1, (int)(aTopic.NameValueSecondColWidth/columnCount));
            width = i < columnCount-1 ? width : Math.Max(1, 100-totalWidth);
            effToWidth.Attributes["width"] = width.ToString() + "%";
            totalWidth += width;
         }

         OutlineControl entAttrsTableRow = new OutlineControl("tr");
         entAttrsTable.Controls.Add(entAttrsTableRow);
         this.CreateEntriesTableCaptionCell(entAttrsTableRow, 
                                            groupNode.Name,
                                            columnCount*2,
                                            false);

         // Entries fill the grid column by column. Example: 7 entries in 3 columns give nRests 1
         // and nRows 3; column 0 shows entries 0 to 2, column 1 shows 3 to 5, and column 2 shows
         // entry 6 followed by two empty cell pairs.
         int nRests = groupNode.Nodes.Count%columnCount;

         int nRows = (groupNode.Nodes.Count - nRests)/columnCount;
         if ( nRests > 0 ) 
         {
            nRows++;
         }

         for ( int row = 0; row < nRows; row++ )
         {
            OutlineControl attrsRow = new OutlineControl("tr");
            entAttrsTable.Controls.Add(attrsRow);
            for ( int col = 0; col < columnCount; col++ )
            {
               int index = col * nRows + row; // <- sort to columns!
               HtmlOutlineNode attrEntry = null;
               if ( index < groupNode.Nodes.Count )
               {
                  attrEntry = groupNode.Nodes[index];
               }
                
               OutlineControl captColCell = new OutlineControl("td");
               attrsRow.Controls.Add(captColCell);
               captColCell.Attributes["align"] = "left";
               captColCell.Attributes["valign"] = "top";
               if ( attrEntry != null && attrEntry.Hint != "" )
               {
                  captColCell.Attributes["title"] = attrEntry.Hint;
               }

               // Only the first caption column gets a left border; every cell gets right and
               // bottom borders, so the grid is closed.
               this.SetCellBorders(captColCell, col == 0, false, true, true); 
               captColCell.AddClass("pl4");
            
               bool b = attrEntry == null ? false : attrEntry.Asterisk;
               this.AddTextToCaption(captColCell, attrEntry == null ? "" : attrEntry.Name, "patfc", "patf", b);

               OutlineControl valueColCell  = this.CreateNameValueRightCell(attrsRow, true, false);
               if ( attrEntry != null ) 
               {
                  if ( attrEntry.Nodes.Count > 1 )
                  {
                     OutlineControl valTable = new OutlineControl("table");
                     valueColCell.Controls.Add(valTable);
                     for ( int i = 0; i < attrEntry.Nodes.Count; i++ )
                     {
                        OutlineControl valTableRow = new OutlineControl("tr");
                        valTable.Controls.Add(valTableRow);
                        OutlineControl valTableCell = this.CreateNameValueRightCell(valTableRow, false, false);
                        CreateValueItem(valTableCell, attrEntry.Nodes[i]);
                     }
                  }
                  else
                  {
                     CreateValueItem(valueColCell, attrEntry);
                  }
               }
               else 
               {
                  // Positions past the last entry still get an empty caption cell and value cell,
                  // so every row has columnCount pairs.
                  OutlineText ot = new OutlineText("");
                  valueColCell.Controls.Add(ot);
               }
            }
         }
      }

      /// <summary>
      /// Puts the entry's Value into the cell, inside a link when Href is set: a span that calls
      /// _webclick in Web mode, or an anchor in other modes. Only linked values take a tab index.
      /// </summary>
      protected void CreateValueItem(OutlineControl aCell, HtmlOutlineNode anEntry)
      {
         OutlineControl result = aCell;

         if ( anEntry.Href != "" )
         {
            OutlineControl hrefLink = new OutlineControl(IsWebMode ? "span" : "a");
            aCell.Controls.Add(hrefLink);

            hrefLink.AddClass("pafc");
            hrefLink.AddClass("ch");
            hrefLink.TabIndex = tabIndex++;
            if ( IsWebMode )
            {
               hrefLink.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(anEntry.Href) +"');";
            }
            else
            {
               hrefLink.Attributes["href"] = anEntry.Href;
            }
            result = hrefLink;
         }

         OutlineText ot = new OutlineText(anEntry.Value);
         result.Controls.Add(ot);
      }

      /// <summary>
      /// Value cells always get left and top alignment and the value color and font classes. With
      /// bBorders they also get right and bottom borders, the left border only when bLeftBorder is
      /// set, and left padding.
      /// </summary>
      protected OutlineControl CreateNameValueRightCell(OutlineControl aRow
                                                      , bool bBorders
                                                      , bool bLeftBorder)
      {
         OutlineControl valueColCell  = new OutlineControl("td");
         aRow.Controls.Add(valueColCell);
         if ( bBorders )
         {
            SetCellBorders(valueColCell, bLeftBorder, false, true, true); 
            valueColCell.AddClass("pl4");
         }
         valueColCell.Attributes["align"] = "left";
         valueColCell.Attributes["valign"] = "top";
         valueColCell.AddClass("pvfc");
         valueColCell.AddClass("pvf");
         
         return valueColCell;
      }

      /// <summary>
      /// A caption cell with borders on all four sides; colspan is written only when the span is
      /// above 1.
      /// </summary>
      protected OutlineControl CreateEntriesTableCaptionCell(OutlineControl aRow
                                                            ,string aText
                                                            ,int colSpan
                                                            ,bool bAsterisk)
      {
         OutlineControl captionCell = new OutlineControl("td");
         aRow.Controls.Add(captionCell);
         if ( colSpan > 1 )
         {
            captionCell.Attributes["colspan"] = colSpan.ToString();
         }
         SetCellBorders(captionCell, true, true, true, true); 
         captionCell.AddClass("p2");
         captionCell.AddClass("pdscbkc");
         AddTextToCaption(captionCell, aText, "pcfc", "pcpf", bAsterisk);
         return captionCell;
      }

      /// <summary>
      /// Without an asterisk, the color and font classes go on the cell itself. With one, the text
      /// goes in its own span, followed by a sibling asterisk span that shares the font class.
      /// </summary>
      private void AddTextToCaption(OutlineControl aCell, string text, string forColorClass, string fontClass, bool bAsterisk)
      {
         OutlineControl captionControl = aCell;
         if ( bAsterisk )
         {
            captionControl = new OutlineControl("span");
            aCell.Controls.Add(captionControl);
         }
         captionControl.AddClass(forColorClass);
         captionControl.AddClass(fontClass);

         OutlineText ot = new OutlineText(text);
         captionControl.Controls.Add(ot);
         if ( bAsterisk )
         {
            OutlineControl captionAsterisk = new OutlineControl("span");
            aCell.Controls.Add(captionAsterisk);
            captionAsterisk.AddClass("astrksc");
            captionAsterisk.AddClass(fontClass);
            captionAsterisk.AddClass("pl2");
            ot = new OutlineText("*");
            captionAsterisk.Controls.Add(ot);
         }
      }

      /// <summary>
      /// Produces a complete HTML document around the rendered outline. In Web mode the script goes
      /// in the head; in other modes it is not added here, because CreateContents puts it inside
      /// the contents cell. The body background comes from the current scheme, and the context menu
      /// is turned off unless debug mode is on.
      /// </summary>
      public virtual string GetHtml()
      {
         string bkColor = ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.ProfileBackColor);

         string scriptString = AlfaRunTimeEnv.AlfaMode == AlfaCore.AlfaMode.Web ? GetScript() : ""; 
         string result = "";

         result = "<html>\r\n" 
                + "<head>" + Environment.NewLine
                + scriptString + Environment.NewLine
                + cssManager.GetStyleTagString() + Environment.NewLine
                + "</head>" + Environment.NewLine
                + "<body style=\"border:none;overflow:auto;margin:0px;background-color:"
                + bkColor + ";\"";

         if ( !AlfaRunTimeEnv.DebugMode )
         {
            result += " oncontextmenu='return false'";
         }

         result += ">\r\n";
         result += "<div id=\"" + MainDivId + "\" style=\"overflow:auto;width:100%;height:100%;\">\r\n";
         // RenderHtml rebuilds all controls through CreateContents, so values set by ApplySettings
         // before this call appear in the output.
         result += RenderHtml() + "\r\n";
         result += "</div>";
         result += "</body>\r\n";
         result += "</html>";

         return result;
      }

      /// <summary>
      /// Builds the client script as text. Names that include scriptPrefix belong to one outline;
      /// the rest, such as _tc, _ce and _ic, have fixed names. _webclick and _weboutercall exist
      /// only in Web mode, which is also the only mode that produces ref-based row clicks calling
      /// _webclick.
      /// </summary>
      public string GetScript()
      {
         string script = "";
         script += "\r\n<script language=\"javascript\">\r\n";
         // The _settings variable caches the serialised state: _SaveSettings returns it while it
         // is non-empty, and _elc refills it just before following an expand link.
         script += "  var " + scriptPrefix + "_settings = \"\";\r\n";
         script += "  var __ge = document.getElementById;\r\n"; 

         // _SaveSettings writes an XML fragment. It has a settings element with the outline's
         // AlfaID and the parent element's scroll offsets, a collapseall element read from the box
         // named by the outline's caid, and one nodestate for each id in bxids with that box's
         // nodeid and state. On a script error it returns whatever it had built so far.
         script += "  function " + scriptPrefix + "_SaveSettings()\r\n";
         script += "  {\r\n";
         script += "    if ( " + scriptPrefix + "_settings != \"\" )\r\n";
         script += "       return " + scriptPrefix + "_settings;\r\n"; 
         script += "    var ss = \"\";\r\n";
         script += "    try {\r\n";
         script += "      var ol = __ge('" + AlfaID + "');\r\n";
         script += "      var p = ol.parentElement;\r\n";
         script += "      var x = p.scrollLeft.toString();\r\n";
         script += "      var y = p.scrollTop.toString();\r\n";
         script += "      ss = \"<settings id=\\\"" + AlfaID + "\\\" xscroll=\\\"\" + x + \"\\\" yscroll=\\\"\" + y + \"\\\">\\r\\n\";\r\n";
         script += "      var bb = __ge(ol.caid);\r\n";
         script += "      if ( bb )\r\n";
         script += "        ss += \"  <collapseall collapsed=\\\"\" + _ic(bb).toString().toLowerCase() + \"\\\"/>\\r\\n\"\r\n";
         script += "      var bxids = ol.bxids;\r\n";
         script += "      if ( bxids ) {\r\n";
         script += "        var ids = bxids.split('|');\r\n";
         script += "        for ( var i = 0; i < ids.length; i++ ) {\r\n";
         script += "          bb = __ge(ids[i]);\r\n";
         script += "          ss += \"  <nodestate nodeid=\\\"\" + bb.nodeid + \"\\\" collapsed=\\\"\" + _ic(bb).toString().toLowerCase() + \"\\\"/>\\r\\n\"\r\n";
         script += "        }\r\n";
         script += "      }\r\n";
         script += "      ss += \"</settings>\\r\\n\";\r\n";
         script += "    }\r\n";
         script += "    catch ( er ) {;}\r\n";
         script += "    return ss;\r\n";
         script += "  }\r\n";
         // _otr clears the vAlign of the element with the given id and then sets it to 'middle'
         // again.
         script += "  function _otr(anId)\r\n";
         script += "  {\r\n";
         script += "    var c = __ge(anId);\r\n";
         script += "    if ( c ) {\r\n";
         script += "      c.vAlign = '';\r\n";
         script += "      c.vAlign = 'middle';\r\n";
         script += "    }\r\n";
         script += "  }\r\n";
         script += "  function _tcc(boxId)\r\n";
         script += "  {\r\n";
         script += "    try {\r\n";
         script += "      var bb = __ge(boxId);\r\n";
         script += "      _tc(bb);\r\n";
         script += "    }\r\n";
         script += "    catch ( er ) {;}\r\n";
         script += "  }\r\n";
         // _tc collapses an expanded box and expands a collapsed one; _ic reports true while the
         // box's vertdivid element is visible, which is the collapsed state. On expand, _tc first
         // collapses every box listed by the collapse-all table named in caid, then expands this
         // box. It then clicks the explink once if the box is not marked built.
         script += "  function _tc(bb)\r\n";
         script += "  {\r\n";
         script += "    try {\r\n";
         script += "      var bC = _ic(bb);\r\n";
         script += "      if ( bC ) {\r\n";
         script += "        if ( bb.caid ) {\r\n";
         script += "          var el = __ge(bb.caid);\r\n";
         script += "          _cea(el, !bC);\r\n";
         script += "        }\r\n";
         script += "        _ce(bb, bC);\r\n";
         script += "        if ( bb.explink && !bb.built ) {\r\n";
         script += "          _elc(bb.explink);\r\n";
         script += "        }\r\n";
         script += "      }\r\n";
         script += "      else\r\n";
         script += "        _ce(bb, bC);\r\n";
         script += "    }\r\n";
         script += "    catch ( er ) {;}\r\n";
         script += "  }\r\n";
         // _elc resets the cache, stores fresh settings in it, and then clicks the hidden link, so
         // the state saved before navigation matches the page as it is now.
         script += "  function _elc(lId)\r\n";
         script += "  {\r\n";
         script += "    try {\r\n";
         script += "      var l = __ge(lId);\r\n";
		 script += "      " + scriptPrefix + "_settings = \"\";\r\n";
		 script += "      " + scriptPrefix + "_settings = " + scriptPrefix + "_SaveSettings();\r\n";
         script += "      l.click();\r\n";
         script += "    }\r\n";
         script += "    catch ( er ) {;}\r\n";
         script += "  }\r\n";

         if ( AlfaRunTimeEnv.AlfaMode == AlfaMode.Web )
         {
            // _webclick cancels the event, then hands the argument and freshly saved settings to
            // window.frameElement and clicks it, so it works only when the page sits in a frame.
            // Errors are swallowed.
            script += "  function _webclick(arg)\r\n";
            script += "  {\r\n";
            script += "    try{\r\n";
            script += "       window.event.cancelBubble = true;\r\n";
            script += "       window.event.returnValue = false;\r\n";
            script += "       var stt = " + scriptPrefix + "_SaveSettings();\r\n";
            script += "       var fr = window.frameElement;\r\n";
            script += "       fr.eventargument = arg;\r\n";
            script += "       fr.clientsettings = stt;\r\n";
            script += "       fr.click();\r\n";
            script += "    }catch(er){;}\r\n";
            script += "  }\r\n";
            script += "  function _weboutercall()\r\n";
            script += "  {\r\n";
            script += "    try{\r\n";
            script += "       var stt = " + scriptPrefix + "_SaveSettings();\r\n";
            script += "       var fr = window.frameElement;\r\n";
            script += "       fr.clientsettings = stt;\r\n";
            script += "    }catch(er){;}\r\n";
            script += "  }\r\n";
         }
         script += "  function _ic(bb)\r\n";
         script += "  {\r\n";
         script += "    var vd = __ge(bb.vertdivid);\r\n";
         script += "    return (vd.style.display != 'none');\r\n";
         script += "  }\r\n";
         // _ce sets the box glyph through _cbs and shows or hides the element named by the box's
         // tocollapse.
         script += "  function _ce(bb, bExp)\r\n";
         script += "  {\r\n";
         script += "    try{\r\n";
         script += "      _cbs(bb, bExp);\r\n";
         script += "      var tc = __ge(bb.tocollapse);\r\n";
         script += "      tc.style.display = bExp ? '' : 'none';\r\n";
         script += "    }catch(er){;}\r\n";
         script += "  }\r\n";
         script += "  function _cbs(bb, bExp)\r\n";
         script += "  {\r\n";
         script += "    try{\r\n";
         script += "      var vd = __ge(bb.vertdivid);\r\n";
         script += "      vd.style.display = bExp ? 'none' : '';\r\n";
         script += "    }catch(er){;}\r\n";
         script += "  }\r\n";
         // _tca handles the collapse-all bar. When its box is collapsed it expands every listed
         // box, otherwise it collapses them. It then flips its own box, swaps the label between
         // collapsecapt and expandecapt, and follows its explink only when expanding.
         script += "  function _tca(el)\r\n";
         script += "  {\r\n";
         script += "    try{\r\n";
         script += "      var bb = __ge(el.boxid);\r\n";
         script += "      var bC = _ic(bb);\r\n";
         script += "      _cea(el, bC)\r\n";
         script += "      _cbs(bb, bC);\r\n";
         script += "      var tc = __ge(el.textcell);\r\n";
         script += "      if ( tc )\r\n";
         script += "        tc.innerText = bC ? el.collapsecapt : el.expandecapt;\r\n";
         script += "      if ( bC && el.explink ) {\r\n";
         script += "        _elc(el.explink);\r\n";
         script += "      }\r\n";
         script += "    }catch(er){;}\r\n";
         script += "  }\r\n";
         script += "  function _cea(el, bC)\r\n";
         script += "  {\r\n";
         script += "    var ids = el.tocollapse.split(',');\r\n";
         script += "    for ( var i = 0; i < ids.length; i++ ) {\r\n";
         script += "      var b = __ge(ids[i]);\r\n";
         script += "      if ( b )\r\n";
         script += "        _ce(b, bC);\r\n";
         script += "    }\r\n";
         script += "  }\r\n";
         // _adjs takes text of the form "id|x|y", for example "X|0|120", and scrolls the parent of
         // element X to left 0 and top 120.
         script += "  function _adjs(sd)\r\n";
         script += "  {\r\n";
         script += "    try {\r\n";
         script += "      ss = sd.split('|');\r\n";
         script += "      if ( ss.length > 0 ) {\r\n";
         script += "        var p = __ge(ss[0]).parentElement;\r\n";
         script += "        p.scrollLeft = parseInt(ss[1]);\r\n";
         script += "        p.scrollTop = parseInt(ss[2]);\r\n";
         script += "      }\r\n";
         script += "    }catch(er){;}\r\n";
         script +=  "  }\r\n";
 
         script += "  function SetFocus() { if ( document.body ) document.body.focus(); return '1';}\r\n";

         // SetupDataRows finds every table that carries rclckparam and passes each of its rows
         // whose class string equals the navigable-row classes to SetupDataRow.
         script += "  function SetupDataRows()\r\n";
         script += "  {\r\n";
         script += "    var tables = document.getElementsByTagName(\"table\");\r\n";
         script += "    for ( var i = 0; i < tables.length; i++ ) {\r\n";
         script += "      var tbl = tables[i];\r\n";
         script += "      if (tbl.rclckparam) {\r\n";
         script += "        var rr = tbl.rows;\r\n";

         script += "        for (var j = 0; j < rr.length; j++) {\r\n";
         script += "          var r = rr[j];\r\n";
         script += "          if (r.className == 'pdsbkc pdsfc ch') {\r\n";
         script += "            SetupDataRow(r, tbl);\r\n";
         script += "          }\r\n";
         script += "        }\r\n";

         script += "      }\r\n";
         script += "    }\r\n";
         script += "  }\r\n";
         // SetupDataRow gives the row hover colors from the table's rmecolor and rmlcolor. Rows
         // with an onclick or a ref get the table's rtitle as tooltip. A ref row also gets a click
         // that puts its ref in place of __ref__ and calls _webclick.
         script += "  function SetupDataRow(r, tbl)\r\n";
         script += "  {\r\n";
         script += "    r.onmouseenter = function()\r\n";
         script += "    {\r\n";
         script += "      r.style.color = tbl.rmecolor;\r\n";
         script += "    }\r\n";
         script += "    r.onmouseleave = function()\r\n";
         script += "    {\r\n";
         script += "      r.style.color = tbl.rmlcolor;\r\n";
         script += "    }\r\n";

         script += "    if (r.onclick || r.ref) {\r\n";
         script += "      r.title = tbl.rtitle;\r\n";
         script += "      if (r.ref) {\r\n";
         script += "        r.onclick = function()\r\n";
         script += "        {\r\n";
         script += "          var arg = tbl.rclckparam.replace('__ref__', r.ref);\r\n";
         script += "          _webclick(arg);\r\n";
         script += "        }\r\n";
         script += "      }\r\n";
         script += "    }\r\n";

         script += "  }\r\n";

         // Outside Web mode the script sits in the body, so the scroll restore and row setup are
         // scheduled after 50 ms. In Web mode they go in a separate onload script block, with
         // delays of 10 and 11 ms.
         if ( AlfaRunTimeEnv.AlfaMode != AlfaCore.AlfaMode.Web )
         {
            if ( bGenerateOnLoadScript )
            {
               script += "  window.setTimeout(\"_adjs('" + AlfaID 
                  + "|" + scrollLeft.ToString() + "|" + scrollTop.ToString() + "')\", 50);\r\n";
            }
            script += "  window.setTimeout(\"SetupDataRows()\", 50);\r\n";
            script += "</script>\r\n";
         }
         else
         {
            script += "</script>\r\n";
         
            script += "\r\n<script language=\"javascript\" for=\"window\" event=\"onload\">\r\n";
            if ( bGenerateOnLoadScript )
            {
               script += "  window.setTimeout(\"_adjs('" + AlfaID 
                  + "|" + scrollLeft.ToString() + "|" + scrollTop.ToString() + "')\", 10);\r\n";
            }
            script += "  window.setTimeout(\"SetupDataRows()\", 11);\r\n";
            script += "</script>\r\n";
         }
         return  script;
      }

      /// <summary>
      /// Inserts the script as a literal into contentsCell. It is used only outside Web mode, where
      /// GetHtml leaves the head without script.
      /// </summary>
      protected void AddScript()
      {
         LiteralControl scriptText = new LiteralControl(GetScript());
         contentsCell.Controls.Add(scriptText);
      }

      /// <summary>
      /// Rebuilds the control tree and renders it into a string through the TextWriter overload of
      /// RenderHtml.
      /// </summary>
      protected virtual string RenderHtml()
      {
         CreateContents();

         StringBuilder writer = new StringBuilder();
         StringWriter stringWriter = new StringWriter(writer);
         RenderHtml(stringWriter);
         stringWriter.Flush();
         return writer.ToString();
      }

      /// <summary>
      /// Writes the rendered outline to aStream through a StreamWriter with its default UTF-8
      /// encoding. The writer is flushed but not disposed, so aStream stays open for the caller.
      /// </summary>
      protected void RenderHtml(Stream aStream)
      {
         CreateContents();

         StreamWriter writer = new StreamWriter(aStream);
         RenderHtml(writer);
         writer.Flush();
      }

      /// <summary>
      /// Rebuilds every child control, and the order of steps is required. contentsCell must exist
      /// before anything adds to it, and the collapse-all table must exist before CreateTree so
      /// each topic box can join its tocollapse list. In Web mode a hidden _settingsgetter div is
      /// added; in other modes the script is placed here.
      /// </summary>
      protected void CreateContents()
      {
         AddClass("pbkc");
         // Clearing first means each render starts from the current topics and settings and drops
         // the rows of any earlier render.
         Controls.Clear();

         if ( header != null ) 
         {
            OutlineControl headerRow = new OutlineControl("tr");
            headerRow.AddClass("pbkc");
            this.Controls.Add(headerRow);
            OutlineControl cell = new OutlineControl("td");
            headerRow.Controls.Add(cell);
            cell.AddClass("p4");
            cell.Controls.Add(header);
         }

         OutlineControl topRow = new OutlineControl("tr");
         topRow.AddClass("pbkc");
         this.Controls.Add(topRow);

         this.contentsCell = new OutlineControl("td");
         topRow.Controls.Add(this.contentsCell);
         this.contentsCell.AddClass("p4");

         AddClass("wh");                                     
         this.Attributes["cellpadding"] = "0";
         this.Attributes["cellspacing"] = "0";

         if ( AlfaRunTimeEnv.AlfaMode == AlfaCore.AlfaMode.Web)
         {
            hiddenWebDiv = new OutlineControl("div");
            this.contentsCell.Controls.Add(hiddenWebDiv);
            hiddenWebDiv.Style["overflow"] = "hidden";
            hiddenWebDiv.Style["visibility"] = "hidden";
            hiddenWebDiv.Style["display"] = "none";
            hiddenWebDiv.Style["width"] = "100%";
            hiddenWebDiv.Style["height"] = "100%";
            hiddenWebDiv.Attributes["onclick"] ="_weboutercall()";
            hiddenWebDiv.ID = "_settingsgetter";
         }

         if ( AlfaRunTimeEnv.AlfaMode != AlfaCore.AlfaMode.Web )
         {
            AddScript();
         }
         if ( objectViewMode == ObjectViewMode.Normal )
         {
           CreateCollapseAll();
         }

         OutlineControl paragraph = new OutlineControl("p");
         contentsCell.Controls.Add(paragraph);

         this.CreateCaption();
         this.CreateDescription();

         this.CreateTree();
      }

      protected void CreateCaption()
      {
         if ( caption != "" )
         {
            OutlineControl captionDiv = new OutlineControl("div");
            contentsCell.Controls.Add(captionDiv);
            captionDiv.AddClass("pcpf");
            captionDiv.Style["overflow"] = "visible";

            OutlineText captionText = new OutlineText(this.caption);
            captionDiv.Controls.Add(captionText);
         }
      }

      protected void CreateDescription()
      {
         if ( description != "" )
         {
            OutlineControl descriptionDiv = new OutlineControl("div");
            contentsCell.Controls.Add(descriptionDiv);
            descriptionDiv.AddClass("pcmf");
            descriptionDiv.Style["overflow"] = "visible";
            descriptionDiv.AddClass("pt20");

            OutlineText descriptionText = new OutlineText(this.description);
            descriptionDiv.Controls.Add(descriptionText);
         }
      }

      /// <summary>
      /// Topics go through CreateTopic, and any other root node type is rendered as a root
      /// navigation entry.
      /// </summary>
      protected void CreateTree()
      {
         for ( int i = 0; i < topics.Count; i++ )
         {
            HtmlOutlineNode topic = topics[i];
            if ( topic.Type == HtmlOutlineNodeType.Topic )
            {
               this.CreateTopic(topic);
            }
            else 
            {
               CreateRootNavigationEntry(topic);
            }
         }
      }

      /// <summary>
      /// Builds the collapse-all bar: a table that acts as the button, holding a box cell and a
      /// label cell. Its attributes feed _tca (boxid, textcell, collapsecapt, expandecapt,
      /// explink). The outline's own caid points at the same box so _SaveSettings can report the
      /// collapse-all state.
      /// </summary>
      protected void CreateCollapseAll()
      {
         OutlineControl div = new OutlineControl("div");
         contentsCell.Controls.Add(div);
         div.Style["overflow"] = "visible";
         div.AddClass("wh");
         div.AddClass("pb2");
         div.AddClass("pgb1");
         div.Style["display"] = bShowCollapseAll ? "" : "none";

         collapseAll = new OutlineControl("table");
         div.Controls.Add(collapseAll);
         collapseAll.AddClass("ch");
         collapseAll.Attributes["cellpadding"] = "0";
         collapseAll.Attributes["cellspacing"] = "0";
         collapseAll.TabIndex = tabIndex++;
         collapseAll.Attributes["onclick"] = "_tca(this);";
         collapseAll.Attributes["onkeydown"] = "if (window.event.keyCode == 13) _tca(this);";
         collapseAll.Attributes["collapsecapt"] = Tr.Translate("Collapse All");
         collapseAll.Attributes["expandecapt"] = Tr.Translate("Expand All");
         if ( this.expandAllHref != "" )
         {
            AddExpandHrefLink(collapseAll, this.expandAllHref);
         }
         OutlineControl row = new OutlineControl("tr");
         collapseAll.Controls.Add(row);
         OutlineControl cell = new OutlineControl("td");
         row.Controls.Add(cell);
         cell.AddClass("pf");
         CollapseExpandBox cea = CollapseExpandBox.Create();
         // The box and the label both start from bAllCollapsed: when collapsed the label shows
         // "Expand All", and when expanded it shows "Collapse All".
         cea.Expanded = !bAllCollapsed; 
         cell.Controls.Add(cea);
         collapseAll.Attributes["boxid"] = cea.AlfaID;
         this.Attributes["caid"] = cea.AlfaID; 

         cell = new OutlineControl("td");
         row.Controls.Add(cell);
         cell.AddClass("pf");
         cell.Attributes["nowrap"] = "true";
         cell.AddClass("pl8");

         OutlineText InfoText = new OutlineText(
            this.bAllCollapsed ? Tr.Translate("Expand All") : Tr.Translate("Collapse All"));
         cell.Controls.Add(InfoText);

         collapseAll.Attributes["textcell"] = cell.AlfaID;
      }

      /// <summary>
      /// Adds an empty spacer row aHeight pixels high, whose single cell spans aColSpan columns.
      /// CreateTopicEntry calls it with 2 and entrySplitterHeight.
      /// </summary>
      protected void AddSeparatorRow(OutlineControl aTable, int aColSpan, int aHeight)
      {
         OutlineControl r = new OutlineControl("tr");
         aTable.Controls.Add(r);
         r.Style["height"] = aHeight.ToString() + "px";
         OutlineControl c = new OutlineControl("td");
         r.Controls.Add(c);
         c.Attributes["colspan"] = aColSpan.ToString();
         c.AddClass("pbkc");
      }

      /// <summary>
      /// Adds a hidden link inside the box and stores its AlfaID in explink; _elc saves the
      /// settings and then clicks this link. In Web mode the link is a span whose click calls
      /// _webclick with the escaped href.
      /// </summary>
      protected void AddExpandHrefLink(OutlineControl collapseBox, string expandHref)
      {
         OutlineControl expLink = new OutlineControl(IsWebMode ? "span" : "a");
         collapseBox.Controls.Add(expLink);
         expLink.Style["display"] = "none";
         if ( IsWebMode )
         {
            expLink.Attributes["onclick"] = "_webclick('" + System.Web.HttpUtility.JavaScriptStringEncode(expandHref) +"');";
         }
         else
         {
            expLink.Attributes["href"] = expandHref;
         }
         collapseBox.Attributes["explink"] = expLink.AlfaID;
      }

      /// <summary>
      /// Maps each flag to one class: left to pgl1, top to pgt1, right to pgr1, bottom to pgb1. A
      /// false flag adds nothing, and no class is ever removed.
      /// </summary>
      protected void SetCellBorders(OutlineControl aCell, bool bLeft, bool bTop, bool bRight, bool bBottom)
      {
         if ( bLeft )
         {
            aCell.AddClass("pgl1");
         }
         if ( bTop )
         {
            aCell.AddClass("pgt1");
         }
         if ( bRight )
         {
            aCell.AddClass("pgr1");
         }
         if ( bBottom )
         {
            aCell.AddClass("pgb1");
         }
      }

      /// <summary>
      /// Returns the ShowName of each end column when column info exists, and the dataset's own
      /// Columns list otherwise.
      /// </summary>
      protected AlfaStrArray GetDataSetCaptions(AlfaDataSet ds)
      {
         if ( ds.Info != null )
         {
            AlfaStrArray dsColumns = new AlfaStrArray();
            AlfaDataSetColInfoArray endCols = ds.Info.GetEndColumns();
            for ( int i = 0; i < endCols.Count; i++ )
            {
               AlfaDataSetColInfo col = (AlfaDataSetColInfo)endCols[i];
               dsColumns.Add(col.ShowName);
            }
            return dsColumns;
         }
         return ds.Columns;
      }

      /// <summary>
      /// Turns end-column widths into integer percentages of at least 1 each, with the last column
      /// taking what is left of 100. Example: widths 1, 1 and 1 give 33, 33 and 34. Returns null
      /// when there is no column info or the widths add up to zero or less.
      /// </summary>
      protected AlfaIntArray GetDsColWidths(AlfaDataSet aDataset)
      {
         AlfaIntArray result = null;
         if ( aDataset.Info != null )
         {
            AlfaDataSetColInfoArray endCols = aDataset.Info.GetEndColumns();
            int totalWidth = 0;
            for ( int i = 0; i < endCols.Count; i++ )
            {
               AlfaDataSetColInfo col = (AlfaDataSetColInfo)endCols[i];
               totalWidth += col.Width;
            }

            if ( totalWidth > 0 )
            {
               result = new AlfaIntArray(endCols.Count);
               int realTotalWidth = 0;
               for ( int i = 0; i < endCols.Count; i++ )
               {
                  AlfaDataSetColInfo col = (AlfaDataSetColInfo)endCols[i];
                  if ( i < endCols.Count-1 )
                  {
                     int width = Math.Max(1, col.Width*100/totalWidth);
                     result.Add(width);
                     realTotalWidth += width;
                  }
                  else
                  {
                     result.Add(100 - realTotalWidth);
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Returns the end columns' ColIndex values in order, or 0 to n-1 over ds.Columns when there
      /// is no column info.
      /// </summary>
      protected AlfaIntArray GetDataSetColIndexes(AlfaDataSet ds)
      {
         if ( ds.Info != null )
         {
            AlfaIntArray dsColumns = new AlfaIntArray();
            AlfaDataSetColInfoArray endCols = ds.Info.GetEndColumns();
            for ( int i = 0; i < endCols.Count; i++ )
            {
               AlfaDataSetColInfo col = (AlfaDataSetColInfo)endCols[i];
               dsColumns.Add(col.ColIndex);
            }
            return dsColumns;
         }
         else
         {
            AlfaIntArray result = new AlfaIntArray();
            for ( int i = 0; i < ds.Columns.Count; i++ )
            {
               result.Add(i);
            }
            return result;
         }
      }

      /// <summary>
      /// Returns names from ds.Columns chosen by each end column's ColIndex, or all of ds.Columns
      /// when there is no column info.
      /// </summary>
      protected AlfaStrArray GetDataSetColumns(AlfaDataSet ds)
      {
         if ( ds.Info != null )
         {
            AlfaStrArray dsColumnsNames = new AlfaStrArray();
            AlfaDataSetColInfoArray endCols = ds.Info.GetEndColumns();
            for ( int i = 0; i < endCols.Count; i++ )
            {
               AlfaDataSetColInfo col = (AlfaDataSetColInfo)endCols[i];
               dsColumnsNames.Add(ds.Columns[col.ColIndex]);
            }
            return dsColumnsNames;
         }
         return ds.Columns;
      }

      /// <summary>
      /// Appends the box to the outline's bxids list, separated by '|' (the collapse-all list uses
      /// ',' instead), and _SaveSettings splits it on '|'. The box's nodeid lets ApplySettings
      /// match a saved state back to its node through FindNodeById.
      /// </summary>
      protected void AddCollapseBoxIdToOutline(OutlineControl box, string aNodeId)
      {
         string ids = this.Attributes["bxids"];
         if ( ids == null ) ids = "";
         if ( ids != "" )
         {
            ids += "|" + box.AlfaID;
         }
         else
         {
            ids += box.AlfaID;
         }
         this.Attributes["bxids"] = ids;

         box.Attributes["nodeid"] = aNodeId;
      }

      /// <summary>
      /// Searches breadth-first from the root topics through all their descendants. Returns the
      /// first node whose Id equals nodeId, or null when there is none; if Ids repeat, the
      /// shallower or earlier node is returned.
      /// </summary>
      public HtmlOutlineNode FindNodeById(string nodeId)
      {
         HtmlOutlineNodeArray nodesToSearch = new HtmlOutlineNodeArray();
         for ( int i = 0; i < this.topics.Count; i++ )
         {
            nodesToSearch.Add(this.topics[i]);
         }

         HtmlOutlineNode nodeFound = null;
         while ( nodesToSearch.Count > 0 )
         {
            HtmlOutlineNode node = nodesToSearch[0];
            nodesToSearch.RemoveAt(0);
            if ( node.Id == nodeId )
            {
               nodeFound = node;
               break;
            }
            for ( int j = 0; j < node.Nodes.Count; j++ )
            {
               HtmlOutlineNode sugrNode = node.Nodes[j];
               nodesToSearch.Add(sugrNode);
            }
         }
         return nodeFound;
      }

      /// <summary>
      /// Walks every node at every depth breadth-first and collects each one whose Expanded is set,
      /// whether or not it has a dataset.
      /// </summary>
      public HtmlOutlineNodeArray GetAllExpandedDatasetNodes()
      {
         HtmlOutlineNodeArray result = new HtmlOutlineNodeArray();
         HtmlOutlineNodeArray nodesToSearch = new HtmlOutlineNodeArray();
         for ( int i = 0; i < this.topics.Count; i++ )
         {
            nodesToSearch.Add(this.topics[i]);
         }

         while ( nodesToSearch.Count > 0 )
         {
            HtmlOutlineNode node = nodesToSearch[0];
            nodesToSearch.RemoveAt(0);
            if ( node.Expanded )
            {
               result.Add(node);
            }
            for ( int j = 0; j < node.Nodes.Count; j++ )
            {
               HtmlOutlineNode sugrNode = node.Nodes[j];
               nodesToSearch.Add(sugrNode);
            }
         }
         return result;
      }

      /// <summary>
      /// Applies saved client state: the scroll offsets, the collapse-all flag, and for each node
      /// state whose id is found, Expanded = !Collapsed. Ids with no matching node are skipped, and
      /// an empty string changes nothing. The values take effect only when this runs before the
      /// next GetHtml or RenderHtml.
      /// </summary>
      public void ApplySettings(string anXml)
      {
         if ( anXml != "" )
         {
            OutlineClientSettings clientSettings = new OutlineClientSettings();
            clientSettings.ReadXml(anXml);

            this.scrollLeft = clientSettings.ScrollLeft;
            this.scrollTop = clientSettings.ScrollTop;
            this.bAllCollapsed = clientSettings.AllCollapsed;
            for ( int i = 0; i < clientSettings.NodeStates.Count; i++ )
            {
               OutlineNodeClientState state = (OutlineNodeClientState)clientSettings.NodeStates[i];
               HtmlOutlineNode node = this.FindNodeById(state.NodeId);
               if ( node != null )
               {
                  node.Expanded = !state.Collapsed;
               }
            }
         }
      }

      /// <summary>
      /// The Id is taken after the add, so topics added to an empty list get "1", "2" and so on,
      /// while root navigation entries use the count from before the add.
      /// </summary>
      public HtmlOutlineNode AddTopic()
      {
         HtmlOutlineNode result = new HtmlOutlineNode(this);
         result.Type = HtmlOutlineNodeType.Topic;
         topics.Add(result);

         result.Id = topics.Count.ToString();
         return result;
      }

      public HtmlOutlineNode AddTopic(string aName)
      {
         HtmlOutlineNode result = AddTopic();
         result.Name = aName;
         return result;
      }

      public OutlineControl AddRow()
      {
         OutlineControl row = new OutlineControl("tr");
         this.Controls.Add(row);
         return row;
      }

      /// <summary>
      /// Encodes the text as HTML before ReplaceNewLinesWithHtmlBreaks runs on it, then adds the
      /// result as a literal to a cell that gets the given font.
      /// </summary>
      public OutlineControl AddTextCell(OutlineControl aRow, string aText, TextAttributes aFont)
      {
         OutlineControl cell = new OutlineControl("td");
         aRow.Controls.Add(cell);

         aText = System.Net.WebUtility.HtmlEncode(aText);
         aText = QuanoLix.Utils.ReplaceNewLinesWithHtmlBreaks(aText);
         LiteralControl caption = new LiteralControl(aText);
         cell.SetFontAttributes(aFont);
         cell.Controls.Add(caption);
         return cell;
      }

      public OutlineControl AddTextCenterCell(OutlineControl aRow, string aText, TextAttributes aFont)
      {
         OutlineControl cell = AddTextCell(aRow, aText, aFont);
         cell.Attributes["Align"] = "Center";
         cell.Attributes["VAlign"] = "Middle";
         return cell;
      }

      /// <summary>
      /// This overload uses the Medium icon size.
      /// </summary>
      public OutlineControl AddImageCell(OutlineControl aRow, string anIconName)
      {
         return AddImageCell(aRow, anIconName, AlfaIconType.Medium);
      }

      public OutlineControl AddImageCell(OutlineControl aRow, string anIconName, AlfaIconType anIconType)
      {
         OutlineControl cell = new OutlineControl("td");
         aRow.Controls.Add(cell);
         cell.Attributes["Align"] = "Center";
         cell.Attributes["VAlign"] = "Middle";

         OutlineControl img = new OutlineControl("img");
         cell.Controls.Add(img);
         string iconFile = this.AddRuntimeIconFile(anIconName, anIconType);
         img.Attributes["src"] = iconFile;
         return cell;
      }

      /// <summary>
      /// Resolves an icon name to its gallery path for the given size, records the path in
      /// runtimeIcons through Adjoin, and returns it for use as an image src.
      /// </summary>
      public string AddRuntimeIconFile(string iconName, AlfaIconType aType)
      {
         string pictureFile = AlfaRunTimeEnv.GetGalleryIconFullPath(iconName, aType);
         this.runtimeIcons.Adjoin(pictureFile);
         return pictureFile;
      }
      #endregion
   }
}
