/*
 * Renders the publication picker panel and handles two requests that come back from it.
 * CreateContent draws a top panel with a publication combobox and a single-document checkbox.
 * Below it goes either a tile list of the dataset's documents (Details mode) or the inherited
 * dataset grid, and then the client PublicationPO constructor is queued. PrepareForPublication
 * copies the posted combobox and checkbox values into the publication, and CommitSelection applies
 * a client selection to the dataset. CreateContent and PrepareForPublication share the combobox
 * value scheme, 0 for the blank entry and i+1 for Publications[i], so it must change in both.
 */
using System;
using System.Linq;
using System.Text;
using PrideRen;
using AlfaCore;
using System.Xml;
using PrideRen.Html;
using QuanoLix;

namespace TelbeVo {
    public class PublicationPO : DataSetControl {
        AlfaPresentationPublication publication = null;

        /// <summary>
        /// Top panel height in pixels. The document area starts one pixel lower, at 61px, under its
        /// 1px top border.
        /// </summary>
        int topPanelHeight = 60;
        /// <summary>
        /// Vertical offset of the label. The combobox and checkbox sit 20px lower, at 30px.
        /// </summary>
        int controlsY = 10;

        public PublicationPO(IContentProvider anOwner, AlfaPresentationPublication anObject)
            : base(anOwner, anObject) {
            publication = anObject;
            this.ClassName = "jsobj po";
            this.poDataSet.Control.ControlDef.CanPrint = false;
        }

        protected void AddEmbededScripts() {
            // Saves the current culture so the finally block can restore it after the script is
            // formatted under a fixed culture.
            curCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);

                // Arguments are the variable name, the publication ID, the element ID and the
                // owner's modal level. The modal level is written without quotes.
                string script = string.Format("{0} = new PublicationPO(\"{0}\", \"{1}\", \"{2}\", {3});{4}", this.varName, publication.Id, this.ID, owner.PresentationManager.ModalLevel, Environment.NewLine);

                owner.AddContentObject("", null, script);
            }
            finally {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }

        public static void SaveSettings(IContentProvider aCP, AlfaMatrix aMatrix) {
        }

        public override void CreateContent(bool bInsertScript) {
            // With no publication nothing is rendered and no script is queued.
            if (publication == null) return;

            GenericControl divTopPanel = CreateControl("div");
            divTopPanel.Style["position"] = "absolute";
            divTopPanel.Style["top"] = "0px";
            divTopPanel.Style["left"] = "0px";
            divTopPanel.Style["right"] = "0px";
            divTopPanel.Style["height"] = topPanelHeight.ToString() + "px";

            GenericControl l0 = divTopPanel.CreateControl("div");
            l0.Style["display"] = "block";
            l0.Style["position"] = "absolute";
            l0.Style["top"] = controlsY.ToString() + "px";
            l0.Style["left"] = "10px";
            l0.Style["overflow"] = "visible";
            l0.InnerText = Tr.Translate("Publications");

            Combobox cmb = new Combobox(owner);
            cmb.ID = "cmbPublication";
            cmb.Style["position"] = "absolute";
            cmb.Style["top"] = (controlsY + 20).ToString() + "px";
            cmb.Style["left"] = "10px";
            cmb.Style["width"] = "300px";
            cmb.Attributes["tabindex"] = "0";

            // The blank first item has value "0", and each publication gets its position plus one,
            // so Publications[2] has value "3". PrepareForPublication subtracts one again and
            // rejects 0.
            ValuePair v = new ValuePair(string.Empty, "0");
            cmb.Items.Add(v);
            for (int i = 0; i < publication.Publications.Count; i++) {
                AlfaPublicationDef pub = publication.Publications[i];
                v = new ValuePair(Tr.TranslateMM(pub.Caption), (i + 1).ToString());
                cmb.Items.Add(v);
                // Marks the entry of the publication already chosen, compared by reference, so the
                // combobox shows it as selected.
                if (publication.SelectedPublication == pub)
                    v.Selected = true;
            }
            cmb.CreateContent(true);
            divTopPanel.Controls.Add(cmb);

            WebCheckBox chkbox = new WebCheckBox(owner);
            chkbox.ID = "cbxPublication";
            chkbox.Caption = Tr.Translate("Single Document");
            chkbox.Attributes["tabindex"] = "0";
            chkbox.Checked = publication.SingleDocument;
            chkbox.Style["position"] = "absolute";
            chkbox.Style["top"] = (controlsY + 20).ToString() + "px";
            chkbox.Style["left"] = "320px";
            chkbox.Style["width"] = "300px";
            chkbox.Attributes["Title"] = Tr.Translate("Create a single MS Word document consolidating information for all selected objects in a ZIP file");

            chkbox.CreateContent(true);
            divTopPanel.Controls.Add(chkbox);


            GenericControl divPubObjectsPanel = CreateControl("div");
            divPubObjectsPanel.Style["position"] = "absolute";
            divPubObjectsPanel.Style["top"] = (topPanelHeight + 1).ToString() + "px";
            divPubObjectsPanel.Style["bottom"] = "0px";
            divPubObjectsPanel.Style["left"] = "0px";
            divPubObjectsPanel.Style["right"] = "0px";
            divPubObjectsPanel.Style["padding"] = "0px";
            divPubObjectsPanel.Style["border-top"] = "1px solid lightgray";

            // The toolbars are created inside the lower panel, and the returned control is the
            // container for the document tiles or the dataset grid.
            GenericControl l1 = this.CreateToolBars(divPubObjectsPanel);

            if (publication.PublicationViewMode == AlfaPresentationPublication.PublicationViewModes.Details) {
                AlfaDataSet indDocuments = publication.DataSet;
                if (!AlfaDataSet.IsNullOrEmpty(indDocuments)) {
                    // Looked up once before the loop. When the index is -1, every row keeps the
                    // plain Document.png icon.
                    int legacyColIndex = indDocuments.GetColIndex("Legacy");
                    for (int i = 0; i < indDocuments.Count; i++) {
                        AlfaDataSetRow row = indDocuments[i];
                        // The display name falls back to ALFA_IDOCUMENT.NAME when SHOW_NAME is
                        // empty.
                        string name = indDocuments.GetString(i, "ALFA_IDOCUMENT.SHOW_NAME");
                        if (string.IsNullOrEmpty(name))
                            name = indDocuments.GetString(i, "ALFA_IDOCUMENT.NAME");

                        GenericControl tbl = l1.CreateControl("table");
                        tbl.ClassName = "pub_item";
                        // Holds the row reference as text, the same form CommitSelection turns
                        // back into AlfaReference values from a space-separated list.
                        tbl.Attributes["alfaref"] = row.Reference.ToString();
                        GenericControl r = tbl.CreateControl("tr");
                        GenericControl c = r.CreateControl("td");
                        c.Style["text-align"] = "center";
                        GenericControl img = c.CreateControl("img");
                        string iconFile = "Document.png";
                        if (legacyColIndex != -1 && row.GetBool(legacyColIndex))
                            iconFile = "Document_Legacy.png";
                        string imageUrl = AlfaRunTimeEnv.GetSystemIconFullPath(iconFile);
                        img.Attributes["src"] = imageUrl;
                        img.Style["display"] = "inline-block";
                        // pointer-events none lets clicks on the icon reach the cell and table
                        // beneath it.
                        img.Style["pointer-events"] = "none";

                        r = tbl.CreateControl("tr");
                        c = r.CreateControl("td");
                        c.Style["text-align"] = "center";
                        GenericControl span = c.CreateControl("span");
                        // Characters not allowed in XML are stripped before the name goes into the
                        // markup.
                        span.InnerText = name.CleanInvalidXmlChars();
                        span.Style["display"] = "inline-block";
                    }
                }
            }
            else {
                CreateDataset(l1, bInsertScript);
            }

            if (bInsertScript) this.AddEmbededScripts();
        }

        public static void CommitSelection(IContentProvider cp, PresentationEvent ev) {
            AlfaPresentationPublication publication = ((AlfaPresentationPublication)ev.Sender);
            if (publication == null) return;


            if (publication.PublicationViewMode == AlfaPresentationPublication.PublicationViewModes.Details) {
                // Clears the selection first so the posted references replace it rather than add
                // to it, and an empty result just clears it. For example, "A B" selects exactly
                // the rows with references A and B.
                if (!string.IsNullOrEmpty(ev.Result)) {
                    publication.DataSet.ClearSelect();
                    AlfaStrArray refCol = new AlfaStrArray(ev.Result, ' ');
                    for (int j = 0; j < refCol.Count; j++) {
                        AlfaReference ir = new AlfaReference(refCol[j]);
                        publication.DataSet.Select(ir, true);
                    }
                }
                else {
                    publication.DataSet.ClearSelect();
                }

                // With a toolbar, the script from POToolBar.GetEnablerScript is queued once the
                // new selection is in place.
                if (((AlfaPresentationObject)publication).HasToolBar) {
                    string js = POToolBar.GetEnablerScript(cp, publication);
                    cp.AddContentObject("", null, js);
                }
                // Returning here keeps Details mode out of the base dataset handling used in the
                // else branch.
                return;
            }
            else {
                DataSetControlBase.CommitSelection(cp, ev);
            }


        }

        public static void PrepareForPublication(IContentProvider cp, PresentationEvent ev) {
            AlfaPresentationPublication publication = ((AlfaPresentationPublication)ev.Sender);
            if (publication == null) return;

            // A missing XML document, root element or data element leaves the publication
            // unchanged. Only the children of the first data element are read.
            if (ev.XmlDocument == null || ev.XmlDocument.DocumentElement == null) return;

            XmlNodeList listCOC = ev.XmlDocument.GetElementsByTagName("data");
            if (listCOC.Count == 0) return;

            XmlElement element = listCOC[0] as XmlElement;

            for (int i = 0; i < element.ChildNodes.Count; i++) {
                XmlElement child = element.ChildNodes[i] as XmlElement;
                string objId = child.GetAttribute("id");
                if (objId == null) continue;
                // These IDs match the combobox and checkbox created in CreateContent and are
                // compared ignoring case.
                if (objId.Equals("cmbPublication", StringComparison.InvariantCultureIgnoreCase)) {
                    int publicationIndex = 0;
                    // A value that is not an integer skips the element and keeps the previous
                    // selection. A value of 0 means the blank entry and stops the request with an
                    // AlfaException carrying the translated message.
                    if (!int.TryParse(child.GetAttribute("value"), out publicationIndex)) continue;
                    if (publicationIndex == 0) {
                        string msg = Tr.Translate("Please select a publication");
                        throw new AlfaException(new InvalidOperationException(msg), msg);
                    }
                    // For example, value "3" selects Publications[2].
                    AlfaPublicationDef selectedPublication = publication.Publications[publicationIndex - 1];//first item is an empty item
                    publication.SelectedPublication = selectedPublication;
                }
                else if (objId.Equals("cbxPublication", StringComparison.InvariantCultureIgnoreCase)) {
                    // Only "true", in any case, sets SingleDocument. Any other value, empty
                    // included, clears it.
                    if (child.GetAttribute("value").Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        publication.SingleDocument = true;
                    else
                        publication.SingleDocument = false;
                }
            }
        }
    }
}
