/*
 * Builds the modal Add Image dialog: labelled text inputs for url, width, height and alt text, a
 * hidden error label after the url input, and Close and Insert Image buttons. AddEmbededScripts
 * registers no client script.
 */
using System.Drawing;

using AlfaCore;

namespace TelbeVo
{
	public class AddImageForm : ModalDialogForm
	{
		private const string inputWidth = "250px";

        private const string identifyingClassName = "popup-form";

		public AddImageForm(IContentProvider anOwner, string aParentObjectId) : base(anOwner)
		{
			// ID and varName both become "_addImageForm_" plus the parent id, e.g.
			// "_addImageForm_ed1", so each parent gets its own dialog.
			this.ID = varName = "_addImageForm_" + aParentObjectId;
            AddClass(identifyingClassName);
        }

		/// <summary>
		/// Each call adds a label, a clearing div, an input tagged with aDataId in data-element,
		/// and another clearing div; tabIndex is incremented per input, so tab order follows call
		/// order.
		/// </summary>
		private void CreateInputControl(GenericControl aParentCtrl, string aCaption, string aDataId)
		{
			GenericControl aLabel = aParentCtrl.CreateControl("span");
			aLabel.Style["display"] = "inline-block";
			aLabel.Style["float"] = "left";
			aLabel.Style["margin"] = "4px";
			aLabel.InnerText = aCaption;
			aParentCtrl.Controls.Add(CreateClearDiv());

			GenericControl anInput = aParentCtrl.CreateControl("input");
            anInput.ClassName = FocusMarkerClass;
			anInput.Style["display"] = "inline-block";
			anInput.Style["float"] = "left";
			anInput.Style["margin"] = "4px";
			anInput.Style["width"] = inputWidth;
			anInput.Attributes["data-element"] = aDataId;
			anInput.SetTabIndexAttribute(tabIndex++);
			aParentCtrl.Controls.Add(CreateClearDiv());
		}

		public override void CreateDlgViewControls(GenericControl aViewDiv)
		{
			SetDlgCaption(Tr.Translate("Add Image"));
			
			CreateInputControl(aViewDiv, Tr.Translate("Image Url:"), "url");

			GenericControl aErrorLabel = aViewDiv.CreateControl("span");
			// Starts hidden with display none; nothing in this class makes it visible.
			aErrorLabel.Style["display"] = "none";
            aErrorLabel.InnerText = Tr.Translate("Embedded images are prohibited");
			aErrorLabel.AddClass("error_label");
			aViewDiv.Controls.Add(CreateClearDiv());

			CreateInputControl(aViewDiv, Tr.Translate("width:"), "width");
			CreateInputControl(aViewDiv, Tr.Translate("height:"), "height");
			CreateInputControl(aViewDiv, Tr.Translate("Alt Text:"), "alt");
		}


		public override void CreateFooterControls(GenericControl aFooter)
		{
			WebButton cancelBtn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
			WebButton okBtn = CreateButton(aFooter, DlgResOk, Tr.Translate("Insert Image"));
			okBtn.SetPrimaryStyle();
		}			

		protected override void AddEmbededScripts()
		{
		}

		protected override Size GetFrameSize() => new Size(300, 300);
	}
}
