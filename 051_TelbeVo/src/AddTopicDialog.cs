using System;
using System.IO;
using System.Web;
using System.Collections.Generic;

using PrideRen;

namespace TelbeVo
{
    /// <summary>
    /// Display of topic list for choicing of topic according object kind.
    /// </summary>
    public class AddTopicDialog : ModalDialogForm
    {
        /// <summary>
        /// Embedded JavaScript variable name.
        /// </summary>
        public const string JsVarName = "_addTopicDialog";
        /// <summary>
        /// Dialog control id.
        /// </summary>
        public const string DlgId = "addTopicPad";
        /// <summary>
        /// Reference to the active Guide Page Designer.
        /// </summary>
        ZendeLin.GPDesigner designer = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="anOwner">Owner content provider.</param>
        /// <param name="aDesigner">Reference to the active Guide Page Designer.</param>
        public AddTopicDialog(TelbeVo.IContentProvider anOwner, ZendeLin.GPDesigner aDesigner)
            : base(anOwner)
        {
            // Set control Id, JS variable name and public access to Guide Page Designer:
            this.ID = DlgId;
            // The client script built in AddEmbededScripts uses this name, so it must be set
            // before that runs.
            this.varName = JsVarName;
            designer = aDesigner;
        }

        /// <summary>
        /// Returns dialog frame size.
        /// </summary>
        /// <returns>Dialog frame size.</returns>
        protected override System.Drawing.Size GetFrameSize()
        {
            // Fixed frame size in pixels: 600 wide by 475 high.
            return new System.Drawing.Size(600, 475);
        }

        /// <summary>
        /// Create dialog view controls.
        /// </summary>
        /// <param name="aViewDiv">Dialog view frame.</param>
        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            // Attach CSS class to the main dialog HTML node:
            dlgFrame.AddClass("addtopicdlg");

            // Caption and view are built here; footer buttons come separately through
            // CreateFooterControls.
            SetDlgCaption(AlfaCore.Tr.Translate("Add Topic"));
            CreateViewControls(aViewDiv);
        }

        /// <summary>
        /// Create dialog footer controls.
        /// </summary>
        /// <param name="aFooter">Control - owner for footer buttons.</param>
        public override void CreateFooterControls(GenericControl aFooter)
        {
            // Cancel is added before OK, so it appears first in the footer.
            CreateButton(aFooter, DlgResCancel, AlfaCore.Tr.Translate("Cancel"));
            WebButton okBut = CreateButton(aFooter, DlgResOk, AlfaCore.Tr.Translate("OK"));
            okBut.SetPrimaryStyle();
            // OK starts disabled, so the dialog cannot be confirmed before a topic is chosen in
            // the list.
            okBut.Disabled = true;
        }

        /// <summary>
        /// Creates embedded JavaScript querry with help of HTML provider.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            // Create JS variable:
            string script = string.Format("{0} = new AddTopicDialog(\"{0}\", \"{1}\");", this.varName, this.ID) + Environment.NewLine;
            // The script assigns a global JavaScript variable; with the constants above it reads
            // _addTopicDialog = new AddTopicDialog("_addTopicDialog", "addTopicPad");.
            owner.AddContentObject("", null, script);
        }

        /// <summary>
        /// Creates content of the middle part of the dialog.
        /// </summary>
        /// <param name="aParent">Parent control.</param>
        private void CreateViewControls(GenericControl aParent)
        {
            WebListBox topicListBox = new WebListBox(owner, null);
            aParent.Controls.Add(topicListBox);
            topicListBox.ID = "addTopicListView";
            topicListBox.Style["width"] = "100%";
            topicListBox.Style["height"] = "100%";
            // Single selection, so at most one topic is picked per confirmation.
            topicListBox.SelType = WebListBox.SelectionType.Single;

            // An empty list leaves the list box with no items and the OK button stays disabled.
            List<AlfaCore.GPTopic> allTopics = designer.GetTopicsForTopicSelector();
            for (int i = 0; i < allTopics.Count; i++)
            {
                AlfaCore.GPTopicBase topic = allTopics[i];
                // The topic name is shown and the topic Id is the item value returned on
                // selection.
                ValuePair newPair = topicListBox.Items.AddItem(topic.Name, topic.Id);
                // Only the file name of the picture source is kept and joined to the design image
                // folder; backslashes become slashes for use in a URL, e.g. "img\\design" +
                // "a.png" gives "img/design/a.png".
                newPair.Picture = System.IO.Path.Combine(designer.Project.DesignRelativeImgDirectoryPath, System.IO.Path.GetFileName(topic.PictureSource)).Replace('\\', '/');
            }
            // Content is created only after all items are added, so the rendered list holds every
            // topic.
            topicListBox.CreateContent(true);
        }
    }      
}
