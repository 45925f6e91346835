/*
 * Renders a gallery diagram presentation object as server-side HTML: a grid of absolutely
 * positioned node boxes built from the diagram's data set, plus the client script that creates the
 * matching GalleryDiagram object in the browser. CreateContent builds the toolbars, the content
 * div, the per-row nodes and an optional hidden POTool, then emits the script. Each node's
 * colours, icon and four corner attributes come from the diagram definition, mapped through
 * GetColumnName to data-set columns. CreatePrintFile reuses the same pipeline in print mode and
 * writes the markup to a temporary standalone HTML file. CommitSelection is the static handler
 * that stores a node selection sent back from the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Globalization;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace TelbeVo
{
    /// <summary>
    /// Gallery diagram ile çalışmayı sağlar.
    /// </summary>
    public class GalleryDiagramControl : POControl
    {
        /// <summary>
        /// Typed view of the presentation object, set once in the constructor and read by every
        /// rendering method.
        /// </summary>
        private AlfaGalleryDiagram poDiagram = null;
        private AlfaStrArray selectors = new AlfaStrArray();
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anOwner"></param>
        /// <param name="anObject"></param>
        public GalleryDiagramControl(IContentProvider anOwner, AlfaPresentationObject anObject)
            : base(anOwner, anObject)
        {
            // The cast throws if the object passed in is not an AlfaGalleryDiagram, so this
            // control can only be built for gallery diagrams.
            poDiagram = (AlfaGalleryDiagram)anObject;
            ClassName = "jsobj po";
        }

        /// <summary>
        /// Controls whether the POTool created in CreateContent is visible; while false, the tool
        /// is rendered with display:none.
        /// </summary>
        private bool bPOTool = false;
        /// <summary>
        /// Switched on by CreatePrintFile; it turns the content div into a relatively positioned,
        /// explicitly sized block.
        /// </summary>
        private bool bPrintVersion = false;

        /// <summary>
        /// Adds the client script that creates the gallery diagram object
        /// </summary>
        protected void AddEmbededScripts()
        {
            bool isMobile = this.owner.IsMobileBrowser;

            // The caller's culture is saved so the finally block can restore it even if building
            // the script throws.
            curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // Invariant culture makes the zoom factor format with a '.' decimal separator,
                // which the generated JavaScript requires regardless of the server locale.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(CultureInfo.InvariantCulture.LCID);
                StringBuilder sb = new StringBuilder();
                string sLine = "";
                // varName is used twice: as the global JavaScript variable and as the first string
                // argument, so the client object knows its own variable name.
                sLine = string.Format("{0} = new GalleryDiagram(\"{0}\", \"{1}\", \"{2}\", {3}, {4});", this.varName, this.poDiagram.Id, this.ID, this.owner.PresentationManager.ModalLevel, this.poDiagram.Zoom.Factor);
                sb.AppendLine(sLine);
                this.owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                // Back to the old one.
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
        /// <summary>
        /// İlk kurulum
        /// </summary>
        /// <param name="bInsertScript">Javascript codes wiil be inserted if it is true</param>
        public override void CreateContent(bool bInsertScript)
        {
            GenericControl host = this;

            // True for ordinary on-screen rendering and for web exports with no special rendering;
            // only a web export of the print version skips the toolbars.
            bool bPrint = this.presObj.RenderForWebExport == WebExportRenderingOptions.None || !this.bPrintVersion;
            // CreateToolBars returns the control that the content must be placed in, so later
            // children go inside the toolbar layout rather than directly into this control.
            if (bPrint) host = this.CreateToolBars();
            // Toolbars are already built at this point, so an empty or missing data set still
            // renders its toolbars but no nodes and no client script.
            if (poDiagram == null || AlfaDataSet.IsNullOrEmpty(poDiagram.DataSet)) return;

            try
            {
                // Keyboard navigation is skipped for the print view mode.
                if (viewMode != ObjectViewMode.Print) ClientKeyNavHelper.EnableKeyNavigation(host, "", Tr.Translate("Gallery Diagram Presentation"));

                AlfaRefArray arSel = poDiagram.GetSelection();
                // Only the first selected reference is passed to the client, as the selectedItem
                // attribute.
                if (arSel.Count > 0) this.Attributes["selectedItem"] = arSel[0].ToString();

                GenericControl container = CreateContentDiv(host);

                if (bPrint)
                {
                    POTool poTool = new POTool(this.owner, this.PO, this.ID);
                    poTool.HasLegend = this.PO.HasLegend;
                    poTool.HasPrint = true;
                    poTool.HasZoom = false;
                    poTool.CreateContent(true);
                    // The tool is still created and added to the page when hidden, so client code
                    // can show it later without a server round trip.
                    if (!this.bPOTool) poTool.Style["display"] = "none";
                    host.Controls.Add(poTool);
                }
            }
            finally
            {
            }

            // CreatePrintFile passes false, so the static print HTML carries no script.
            if (bInsertScript) AddEmbededScripts();
        }

        /// <summary>
        /// Creates the content div holding the gallery nodes.
        /// </summary>
        /// <param name="aContainer"></param>
        /// <returns></returns>
        public GenericControl CreateContentDiv(GenericControl aContainer)
        {
            // Lays out one node per data-set row and returns the div that holds them all.
            GenericControl div = aContainer.CreateControl("div");
            div.ID = "cont_" + this.PO.Id;
            div.ClassName = "tree_content";
            // On screen the div fills its host and scrolls; in print mode it flows normally and
            // gets an explicit size at the end.
            if (!this.bPrintVersion)
            {
                div.Style["position"] = "absolute";
                div.Style["left"] = "0px";
                div.Style["top"] = "0px";
                div.Style["bottom"] = "0px";
                div.Style["right"] = "0px";
                div.Style["overflow"] = "auto";
                if (this.owner.IsMobileBrowser)
                {
                    // Mobile browsers get forced scrolling with momentum scrolling so the node
                    // grid can be panned by touch.
                    div.Style["-webkit-overflow-scrolling"] = "touch";
                    div.Style["overflow"] = "scroll";
                }
            }
            else
            {
                div.Style["position"] = "relative";
                div.Style["overflow"] = "visible";
            }

            GalleryDiagramDef gd = poDiagram.DiagramDef;

            if (gd.AreaBackColor != System.Drawing.Color.Transparent) div.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(gd.AreaBackColor); 
            
            int em = gd.AreaMargin;
            int vm = gd.NodeSpaceVert;
            int tm = gd.NodeSpaceHorz;

            int left = em;
            int top = em;

            // gd.Rows is the number of lines of nodes; values outside 1..10 fall back to 2.
            int rowCount = gd.Rows;
            if (rowCount < 1 || rowCount > 10) rowCount = 2;
            // rowCount is reused as the number of nodes per line. Example: 7 rows in the data set
            // and Rows = 2 give ceil(7 / 2) = 4 nodes per line, so the grid is 4 + 3.
            rowCount = (int)Math.Ceiling(poDiagram.DataSet.Count * 1.0f / (rowCount * 1.0f));

            int maxWidth = 0, maxHeight = 0;
            int row = 0;
            GenericControl cell;
            for (int i = 0; i < poDiagram.DataSet.Count; i++)
            {
                cell = CreateObject(div, poDiagram.DataSet, i);
                // In right-to-left pages the same offset is applied from the right edge, mirroring
                // the grid.
                if (this.owner.IsRTL) cell.Style["right"] = left.ToString() + "px";
                else cell.Style["left"] = left.ToString() + "px";
                cell.Style["top"] = top.ToString() + "px";
                // tabIndex is a shared counter, so nodes get consecutive tab stops in data-set
                // order.
                cell.SetTabIndexAttribute(tabIndex++);
                row++;
                // When a line is full, left resets to the margin and top moves down by one node
                // height plus the vertical spacing.
                if (row >= rowCount)
                {
                    left = em;
                    top += gd.NodeHeight + vm;
                    maxHeight = Math.Max(maxHeight, top); // absolute pozisyonlanan fakat alt alta gelen nodelar kendi top değerlerine gore yüksekliği hesaplarlar.
                    row = 0;
                }
                else
                {
                    // maxWidth holds the left edge of the furthest node, not its right edge.
                    // Example: margin 10, spacing 5, node width 100 and 4 per line give 10 + 3 *
                    // 105 = 325.
                    left += tm + gd.NodeWidth;
                    maxWidth = Math.Max(maxWidth, left);
                }
            }
            if (bPrintVersion)
            {
                // Adding one node size turns the furthest left/top offsets into the grid's extent;
                // with the numbers above the width becomes 425px.
                div.Style["width"] = (maxWidth + gd.NodeWidth).ToString() + "px";
                div.Style["height"] = (maxHeight + gd.NodeHeight).ToString() + "px";
            }

            return div;
        }

        /// <summary>
        /// Builds one node box for data-set row iRow: a div with colours, border and radius,
        /// holding a three-row table of attribute cells and the main text.
        /// </summary>
        private GenericControl CreateObject(GenericControl aParent, AlfaDataSet ds, int iRow)
        {
            GalleryDiagramDef gd = poDiagram.DiagramDef;

            GenericControl obj = aParent.CreateControl("div");// Sayfada render edilecek <div> tag'ı
            AlfaReference objRef = ds[iRow].Reference;
            // The alfaref attribute links the client-side node to its model object; rows with an
            // empty reference get none.
            if (!objRef.IsEmpty) obj.Attributes["alfaref"] = objRef.ToString();
            obj.ClassName = "gallery_node";
            if(gd.Shadow) obj.AddClass("gallery_shadow");
            obj.Style["width"] = gd.NodeWidth.ToString() + "px";
            obj.Style["height"] = gd.NodeHeight.ToString() + "px";

           
            // Background
            string sBackgroundColumn = "";
            int iColIndex = -1;
            string className = "";
            // The colour and icon lookups use a key made from the model class name plus, when the
            // STEREOTYPE column has a value, ":" and that value; for example class Task with
            // stereotype Manual gives "Task:Manual".
            AlfaClass alfaClass = this.owner.App.ModelSource.FindClassById(ds[iRow].Reference.ClassId); 
            if (alfaClass != null)
            {
                className = alfaClass.Name;
                sBackgroundColumn = gd.GetColumnName("STEREOTYPE");
                iColIndex = ds.GetColIndex(sBackgroundColumn);
                if (iColIndex != -1)
                {
                    string tName = ds.GetString(iRow, sBackgroundColumn);
                    if (!string.IsNullOrEmpty(tName)) className = className + ":" + tName;
                }
            }

            try
            {
                // A definition-wide colour wins; only when it is Transparent is the class-specific
                // colour used. Any exception in this lookup just leaves the colour unset.
                if (gd.NodeBackColor != System.Drawing.Color.Transparent) obj.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(gd.NodeBackColor);
                else
                {
                     if (!string.IsNullOrEmpty(className))
                    {
                        System.Drawing.Color tColor = this.ms.Solution.GetClassBackgroundColor(className);
                        if (tColor != System.Drawing.Color.Empty) obj.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(tColor);
                    }
                }
            }
            catch { }

            // A per-row A_BACKCOLOR value is applied last and overrides both definition and class
            // colours; the raw string goes straight into CSS.
            sBackgroundColumn = gd.GetColumnName("A_BACKCOLOR");
            iColIndex = ds.GetColIndex(sBackgroundColumn);
            if (iColIndex != -1)
            {
                string colorString = ds.GetString(iRow, sBackgroundColumn);
                if (!string.IsNullOrEmpty(colorString))
                {                    
                    obj.Style["background-color"] = colorString;
                } 
            }


            // Border
            try
            {
                // Every node gets a 2px border in the definition colour, which a per-row
                // A_BORDERCOLOR value replaces below.
                obj.Style["border"] = string.Format("2px solid {0}", System.Drawing.ColorTranslator.ToHtml(gd.NodeBorderColor));
            }
            catch { }

            sBackgroundColumn = gd.GetColumnName("A_BORDERCOLOR");
            iColIndex = ds.GetColIndex(sBackgroundColumn);
            if (iColIndex != -1)
            {
                string colorString = ds.GetString(iRow, sBackgroundColumn);
                if (!string.IsNullOrEmpty(colorString))
                {                   
                    obj.Style["border"] = string.Format("2px solid {0}", colorString);
                } 
            }

            // Foreground
            try
            {
                // Text colour follows the same order as the background: definition colour, else
                // class colour, then a per-row A_FORECOLOR override.
                if (gd.NodeTextColor != System.Drawing.Color.Transparent) obj.Style["color"] = System.Drawing.ColorTranslator.ToHtml(gd.NodeTextColor);
                else
                {
                    if (!string.IsNullOrEmpty(className))
                    {
                        System.Drawing.Color tColor = this.ms.Solution.GetClassForegroundColor(className);
                        if (tColor != System.Drawing.Color.Empty) obj.Style["color"] = System.Drawing.ColorTranslator.ToHtml(tColor);
                    }
                }
            }
            catch { }

            sBackgroundColumn = gd.GetColumnName("A_FORECOLOR");
            iColIndex = ds.GetColIndex(sBackgroundColumn);
            if (iColIndex != -1)
            {
                string colorString = ds.GetString(iRow, sBackgroundColumn);
                if (!string.IsNullOrEmpty(colorString))
                {                    
                    obj.Style["color"] = colorString;
                }
            }

            int iRadius = gd.NodeRadius;
            // Only radii 1 to 9 are applied; 0 and anything 10 or above leave square corners.
            if (iRadius > 0 && iRadius < 10)
            {
                obj.Style["-webkit-border-radius"] = iRadius.ToString() + "px";               
                obj.Style["-moz-border-radius"] = iRadius.ToString() + "px";               
                obj.Style["border-radius"] = iRadius.ToString() + "px";               
            }

            // The table splits the node into 10%, 80% and 10% high bands: two attribute corners on
            // top, the main text in the middle, two at the bottom.
            GenericControl table = obj.CreateControl("table");
            table.Style["width"] = "100%";
            table.Style["height"] = "100%";

            GenericControl tr = table.CreateControl("tr");
            tr.Style["height"] = "10%";

            GenericControl td;
            td = CreateAttributeControl(gd, "A_COL1", ds, iRow, tr);
            td.AddClass("gallery_attr_tl");
            td = CreateAttributeControl(gd, "A_COL2", ds, iRow, tr);
            td.AddClass("gallery_attr_tr");

            tr = table.CreateControl("tr");
            tr.Style["height"] = "80%";

           
            InsertObjectImage(ds, iRow, gd, tr, className);

            tr = table.CreateControl("tr");

            tr.Style["height"] = "10%";
            // A_COL4 is created first so it becomes the bottom-left cell and A_COL3 the
            // bottom-right.
            td = CreateAttributeControl(gd, "A_COL4", ds, iRow, tr);
            td.AddClass("gallery_attr_bl");
            td = CreateAttributeControl(gd, "A_COL3", ds, iRow, tr);
            td.AddClass("gallery_attr_br");
            
            return obj;
        }

        /// <summary>
        /// Fills the middle band with the row's A_IMAGE column text in a cell spanning both
        /// columns; if that column is absent, no middle cell is created.
        /// </summary>
        private void InsertObjectImage(AlfaDataSet ds, int iRow, GalleryDiagramDef rd, GenericControl tr, string aClassName)
        {            
            string sColName = rd.GetColumnName("A_IMAGE");
            int iColIndex = ds.GetColIndex(sColName);
                      
            if (iColIndex != -1)
            {              
                string sAtt = ds.GetString(iRow, sColName);
                GenericControl td = tr.CreateControl("td");
                td.ClassName = "gallery_main_txt";
                td.Attributes["colspan"] = "2";
                if (rd.ShowClassIcon) // önce class'ını göster
                {
                    // The item icon column is looked up by the literal name A_ITEMICON, not
                    // through the definition's column mapping, and a per-row icon takes precedence
                    // over the class icon.
                    int nClassColIndex = ds.GetColIndex("A_ITEMICON");
                    string itemIconString = "";
                    if (nClassColIndex != -1)
                    {
                        itemIconString = ds[iRow].GetString(nClassColIndex, true);
                    }
                    if (String.IsNullOrWhiteSpace(itemIconString))
                    {
                        if (!String.IsNullOrEmpty(aClassName)) itemIconString = owner.App.ModelSource.Context.GetClassIcon(aClassName);
                    }
                    // With an icon the text goes into a span after the image; without one the text
                    // is set directly on the cell.
                    if (!String.IsNullOrWhiteSpace(itemIconString))
                    {
                        if (!string.IsNullOrEmpty(itemIconString))
                        {
                            GenericControl img = td.CreateControl("img");
                            img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(itemIconString);
                        }
                        GenericControl span = td.CreateControl("span");
                        span.InnerText = sAtt;
                    }
                    else td.InnerText = sAtt;
                }
                else td.InnerText = sAtt;
            }            
        }

        /// <summary>
        /// Builds a two-column cell showing the icon image followed by the icon string itself as
        /// text.
        /// </summary>
        private void InsertItemIcon(string iconString, AlfaDataSet ds, GalleryDiagramDef gd, GenericControl tr)
        {
            GenericControl td = tr.CreateControl("td");
            td.ClassName = "gallery_main_txt";
            td.Attributes["colspan"] = "2";
            GenericControl img = td.CreateControl("img");
            img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(iconString);
            GenericControl span = td.CreateControl("span");
            span.InnerText = iconString;
        }

        /// <summary>
        /// Like InsertObjectImage but the icon comes only from the class; when a class name exists
        /// a span is added even if the class has no icon.
        /// </summary>
        private void InsertClassIcon(AlfaDataSet ds, int iRow, GalleryDiagramDef rd, GenericControl tr, string aClassName)
        {
            string sColName = rd.GetColumnName("A_IMAGE");
            int iColIndex = ds.GetColIndex(sColName);

            if (iColIndex != -1)
            {
                string sAtt = ds.GetString(iRow, sColName);
                GenericControl td = tr.CreateControl("td");
                td.ClassName = "gallery_main_txt";
                td.Attributes["colspan"] = "2";
                if (rd.ShowClassIcon) // önce class'ı göster
                {
                    if (!string.IsNullOrEmpty(aClassName))
                    {
                        string iconString = owner.App.ModelSource.Context.GetClassIcon(aClassName);
                        if (!string.IsNullOrEmpty(iconString))
                        {
                            GenericControl img = td.CreateControl("img");
                            img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(iconString);
                        }
                        GenericControl span = td.CreateControl("span");
                        span.InnerText = sAtt;
                    }
                    else td.InnerText = sAtt;
                }
                else td.InnerText = sAtt;
            }
        }

        /// <summary>
        /// Builds one corner cell from the data-set column mapped to aColName, formatted the same
        /// way as a data-set grid cell.
        /// </summary>
        private GenericControl CreateAttributeControl(GalleryDiagramDef rd, string aColName, AlfaDataSet ds, int iRow, GenericControl tr)
        {
            string sColName = rd.GetColumnName(aColName);
            int iColIndex = ds.GetColIndex(sColName);
            GenericControl td = null;
            if (iColIndex != -1)
            {
                AlfaValue val = ds.GetValue(iRow, sColName);
                AlfaDataSetColInfo colInfo = ds.Info.GetColInfo(iColIndex);
                // When the data set has no column info, a minimal one is made so the cell-info
                // lookup below still has a column to work with.
                if (colInfo == null) colInfo = new AlfaDataSetColInfo(sColName, iColIndex);
                AlfaDataSetCellInfo cloneInfo = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, ds[iRow], colInfo);
                td = DataSetControl.CreateValueCell(this.owner.App, tr, cloneInfo, val, false, false);
                // The grid cell's text alignment is removed so the gallery_attr_* classes added by
                // CreateObject control alignment.
                td.Style.Remove("text-align");
                if (cloneInfo.LinkFilter != null)
                {
                    DataSetControl.CreateLinkCell(td, cloneInfo);
                    // Link cells carry the row id so the client can resolve which row was clicked.
                    td.Attributes["rid"] = ds[iRow].RowID.ToString();
                    string title = td.Attributes["title"];
                    // The column's display name is prefixed to any existing tooltip, e.g. "Owner
                    // (open details)".
                    if (!string.IsNullOrEmpty(title)) td.Attributes["title"] = colInfo.ShowName + " (" + title + ")";
                    else td.Attributes["title"] = colInfo.ShowName;
                }
                else
                {
                    td.Attributes["title"] = colInfo.ShowName;
                }
            }
            // A missing column still yields an empty cell, so every table row keeps two cells and
            // the layout stays aligned.
            if (td == null)  // Empty cell
                td = tr.CreateControl("td");
            return td;
        }
    

        #region DiagramEvents
        /// <summary>
        /// Handles a selection event from the client: ev.Result is parsed into a reference, stored
        /// as the diagram's selection and persisted with the run-time settings.
        /// </summary>
        public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
        {
            AlfaGalleryDiagram poDiagram = ev.Sender as AlfaGalleryDiagram;
            if (poDiagram == null) return;
            AlfaReference nodeRef = new AlfaReference(ev.Result);
            poDiagram.SetSelection(nodeRef);
            poDiagram.SaveRunTimeSettings();

            if (poDiagram.HasToolBar)
            {
                // The selection may have changed through a context menu or another path, so the
                // toolbar enabler script is re-sent to update button states.
                string sLine = POToolBar.GetEnablerScript(cp, poDiagram); // kontext menüsü ile veya başka şekilde node seçmiş olabiliriz.
                cp.AddContentObject("", null, sLine);
            }
        }
        #endregion DiagramEvents

        /// <summary>
        /// Renders the diagram in print mode and saves it as a standalone HTML page, returning a
        /// path through which the owner can stream the file.
        /// </summary>
        public string CreatePrintFile()
        {
            // Must be set before CreateContent so the content div is sized for printing; it stays
            // set on this control afterwards.
            this.bPrintVersion = true;
            this.CreateContent(false);

            // A new GUID in the name keeps concurrent print requests from overwriting each other's
            // files.
            string sFileName = "_gallery" + AlfaGuid.New() + ".html";
            string sRelTmpDir = AlfaRunTimeEnv.TmpRelativePath;

            string sPhyTmpDir = AlfaRunTimeEnv.TmpPhysicalPath;
            string sPhyFilePath = System.IO.Path.Combine(sPhyTmpDir, sFileName);

            StringBuilder bPrint = new StringBuilder();
            bPrint.AppendLine("<!DOCTYPE html>");
            bPrint.AppendLine("<html>");
            bPrint.AppendLine("<head>");
            // Path.Combine may produce a backslash on Windows, so it is replaced to form a valid
            // relative URL.
            string sComCssPath = System.IO.Path.Combine("css", "common.css").Replace("\\", "/");
            bPrint.AppendLine("<link type=\"text/css\" rel=\"stylesheet\" href=\"" + sComCssPath + "\">");
            bPrint.AppendLine("</head>");
            bPrint.AppendLine("<body>");
            // Overflow is made visible on the outer control so the whole grid prints instead of
            // being clipped to a scroll area.
            Style["overflow"] = "visible";
            string sHtmlString = this.GetOuterHtml();
            bPrint.AppendLine(sHtmlString);
            bPrint.AppendLine("</body>");
            bPrint.AppendLine("</html>");

            System.IO.File.WriteAllText(sPhyFilePath, bPrint.ToString(), System.Text.Encoding.UTF8);
            // The file is registered with the model source's temporary files so it is tracked with
            // the other temporary outputs.
            this.owner.ModelSource.TmpFiles.Add(sPhyFilePath);

            return this.owner.CreateStreamFilePath(sFileName, "", true);
        }
    }
}
