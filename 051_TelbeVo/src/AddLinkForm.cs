/*
 * Builds the modal Add Link dialog: labelled url and text inputs, a hidden error label after the
 * url, a new-tab checkbox, and Close and Insert Link buttons. AddEmbededScripts registers nothing.
 */
using System.Drawing;

using AlfaCore;

namespace TelbeVo
{
	public class AddLinkForm : ModalDialogForm
	{
		private const string inputWidth = "250px";

        private const string identifyingClassName = "popup-form";

		public AddLinkForm(IContentProvider anOwner, string aParentObjectId) : base(anOwner)
		{
			// ID and varName both become "_addLinkForm_" plus the parent id, e.g.
			// "_addLinkForm_ed1".
			this.ID = varName = "_addLinkForm_" + aParentObjectId;
            AddClass(identifyingClassName);
        }

		/// <summary>
		/// Same layout as the image form's helper, except the label also gets data-element set to
		/// "label-" plus aDataId (e.g. "label-url"), so the label and the input can be told apart.
		/// </summary>
		private void CreateInputControl(GenericControl aParentCtrl, string aCaption, string aDataId)
		{
			GenericControl aLabel = aParentCtrl.CreateControl("span");
			aLabel.Style["display"] = "inline-block";
			aLabel.Style["float"] = "left";
			aLabel.Style["margin"] = "4px";
			aLabel.Attributes["data-element"] = "label-" + aDataId;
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
			SetDlgCaption(Tr.Translate("Add Link"));
			
			CreateInputControl(aViewDiv, Tr.Translate("Url:"), "url");

            GenericControl aErrorLabel = aViewDiv.CreateControl("span");
			// Starts hidden with display none; its text concerns uri schemes that are not allowed.
			aErrorLabel.Style["display"] = "none";
			aErrorLabel.InnerText = Tr.Translate("Uri scheme is not allowed");
			aErrorLabel.AddClass("error_label");
			aViewDiv.Controls.Add(CreateClearDiv());


			CreateInputControl(aViewDiv, Tr.Translate("Text:"), "text");

            // The checkbox is tagged "newtab" and takes the next tab index after the text input,
            // which makes it last in tab order.
            GenericControl anInput = aViewDiv.CreateControl("input");
            anInput.ClassName = FocusMarkerClass;
            anInput.Style["display"] = "inline-block";
            anInput.Style["float"] = "left";
            anInput.Style["margin"] = "4px";
            anInput.Attributes["type"] = "checkbox";
            anInput.Attributes["data-element"] = "newtab";
            anInput.InnerText = Tr.Translate("Open link in a new tab");
            anInput.SetTabIndexAttribute(tabIndex++);
            aViewDiv.Controls.Add(CreateClearDiv());
        }


		public override void CreateFooterControls(GenericControl aFooter)
		{
			WebButton cancelBtn = CreateButton(aFooter, DlgResCancel, Tr.Translate("Close"));
			WebButton okBtn = CreateButton(aFooter, DlgResOk, Tr.Translate("Insert Link"));
			okBtn.SetPrimaryStyle();
		}			

		protected override void AddEmbededScripts()
		{
		}

		/// <summary>
		/// Fifty pixels shorter than the image dialog, which has more inputs.
		/// </summary>
		protected override Size GetFrameSize() => new Size(300, 250);
	}
}
