/*
 * Hosts a rich-text HTML editor on a page: the server renders a div with the editor's starting
 * HTML, and a client-side DevExpBasedHtmlEditor object is built from a JSON setup block.
 * CreateContent chooses the starting content and creates two hidden modal forms, one for adding
 * links and one for adding images, on the page root. It then optionally calls AddEmbeddedScripts,
 * which reads those forms' names and IDs. So AddEmbeddedScripts only works after CreateContent has
 * created the forms. The translated UI texts are built once in the constructor and sent to the
 * client inside the setup JSON.
 */
using QuanoLix;
using QuanoLix.Utilities;

using AlfaCore;

using PrideRen;
using PrideRen.Html;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TelbeVo
{
	public class DevExpBasedHtmlEditor : GenericControl
	{
		private readonly AlfaControl _control;

		private ModalDialogForm _addLinkForm;
		private ModalDialogForm _addImageForm;

		/// <summary>
		/// Client variable name for this editor, for example ID "ed1" gives "_js_ed1". The var_name
		/// attribute and the script's var declaration both use it, so the two always agree.
		/// </summary>
		private string _jsVarName
		{
			get
			{
				return "_js_" + this.ID;
			}
		}

		/// <summary>
		/// UI texts for the client script, keyed by the names the script looks up. All values are
		/// nested under a single "en" key and are translated with Tr.Translate when the constructor
		/// runs.
		/// </summary>
		private JObject clientSideDictionary;

		public DevExpBasedHtmlEditor(IContentProvider anOwner, AlfaControl aCtrl)
			: base(anOwner, "div")
		{
			clientSideDictionary = new JObject()
			{
				{ "en", new JObject() 
					{
						{ "Yes", Tr.Translate("Yes") },
						{ "No", Tr.Translate("No") },
						{ "Cancel", Tr.Translate("Cancel") },
						{ "Clear", Tr.Translate("Clear") },
						{ "Done", Tr.Translate("Done") },
						{ "Loading", Tr.Translate("Loading...") },
						{ "Select", Tr.Translate("Select...") },
						{ "Search", Tr.Translate("Search") },
						{ "Back", Tr.Translate("Back") },
						{ "OK", Tr.Translate("OK") },
						{ "alfahtmledit-font-color", Tr.Translate("Font Color") },
						{ "alfahtmledit-font-color-hint", Tr.Translate("Define text color") },
						{ "alfahtmledit-back-color", Tr.Translate("Back Color") },
						{ "alfahtmledit-back-color-hint", Tr.Translate("Define background color") },
						{ "alfahtmledit-addlink-text", Tr.Translate("Add Link") },
						{ "alfahtmledit-addlink-hint", Tr.Translate("Add Link") },
						{ "alfahtmledit-addimage-text", Tr.Translate("Add Image") },
						{ "alfahtmledit-addimage-hint", Tr.Translate("Add Image") },
						{ "alfahtmledit-size-default", Tr.Translate("default") },

						{ "dxHtmlEditor-dialogColorCaption", Tr.Translate("Change Font Color") },
						{ "dxHtmlEditor-dialogBackgroundCaption", Tr.Translate("Change Background Color") },
						{ "dxHtmlEditor-dialogLinkCaption", Tr.Translate("Add Link") },
						{ "dxHtmlEditor-dialogLinkUrlField", Tr.Translate("URL") },
						{ "dxHtmlEditor-dialogLinkTextField", Tr.Translate("Text") },
						{ "dxHtmlEditor-dialogLinkTargetField", Tr.Translate("Open link in new window") },
						{ "dxHtmlEditor-dialogImageCaption", Tr.Translate("Add Image") },
						{ "dxHtmlEditor-dialogImageUrlField", Tr.Translate("URL") },
						{ "dxHtmlEditor-dialogImageAltField", Tr.Translate("Alternate text") },
						{ "dxHtmlEditor-dialogImageWidthField", Tr.Translate("Width (px)") },
						{ "dxHtmlEditor-dialogImageHeightField", Tr.Translate("Height (px)") },
						{ "dxHtmlEditor-dialogInsertTableRowsField", Tr.Translate("Rows") },
						{ "dxHtmlEditor-dialogInsertTableColumnsField", Tr.Translate("Columns") },
						{ "dxHtmlEditor-dialogInsertTableCaption", Tr.Translate("Insert Table") },

						{ "dxHtmlEditor-heading", Tr.Translate("Heading") },
						{ "dxHtmlEditor-normalText", Tr.Translate("Normal text") },
						{ "dxHtmlEditor-background", Tr.Translate("Background Color") },
						{ "dxHtmlEditor-bold", Tr.Translate("Bold") },
						{ "dxHtmlEditor-color", Tr.Translate("Font Color") },
						{ "dxHtmlEditor-font", Tr.Translate("Font") },
						{ "dxHtmlEditor-italic", Tr.Translate("Italic") },
						{ "dxHtmlEditor-link", Tr.Translate("Add Link") },
						{ "dxHtmlEditor-image", Tr.Translate("Add Image") },
						{ "dxHtmlEditor-size", Tr.Translate("Size") },
						{ "dxHtmlEditor-strike", Tr.Translate("Strikethrough") },
						{ "dxHtmlEditor-subscript", Tr.Translate("Subscript") },
						{ "dxHtmlEditor-superscript", Tr.Translate("Superscript") },
						{ "dxHtmlEditor-underline", Tr.Translate("Underline") },
						{ "dxHtmlEditor-blockquote", Tr.Translate("Blockquote") },
						{ "dxHtmlEditor-header", Tr.Translate("Header") },
						{ "dxHtmlEditor-increaseIndent", Tr.Translate("Increase Indent") },
						{ "dxHtmlEditor-decreaseIndent", Tr.Translate("Decrease Indent") },
						{ "dxHtmlEditor-orderedList", Tr.Translate("Ordered List") },
						{ "dxHtmlEditor-bulletList", Tr.Translate("Bullet List") },
						{ "dxHtmlEditor-alignLeft", Tr.Translate("Align Left") },
						{ "dxHtmlEditor-alignCenter", Tr.Translate("Align Center") },
						{ "dxHtmlEditor-alignRight", Tr.Translate("Align Right") },
						{ "dxHtmlEditor-alignJustify", Tr.Translate("Align Justify") },
						{ "dxHtmlEditor-codeBlock", Tr.Translate("Code Block") },
						{ "dxHtmlEditor-variable", Tr.Translate("Add Variable") },
						{ "dxHtmlEditor-undo", Tr.Translate("Undo") },
						{ "dxHtmlEditor-redo", Tr.Translate("Redo") },
						{ "dxHtmlEditor-clear", Tr.Translate("Clear Formatting") },
						{ "dxHtmlEditor-insertTable", Tr.Translate("Insert Table") },
						{ "dxHtmlEditor-insertRowAbove", Tr.Translate("Insert Row Above") },
						{ "dxHtmlEditor-insertRowBelow", Tr.Translate("Insert Row Below") },
						{ "dxHtmlEditor-insertColumnLeft", Tr.Translate("Insert Column Left") },
						{ "dxHtmlEditor-insertColumnRight", Tr.Translate("Insert Column Right") },
						{ "dxHtmlEditor-deleteColumn", Tr.Translate("Delete Column") },
						{ "dxHtmlEditor-deleteRow", Tr.Translate("Delete Row") },
						{ "dxHtmlEditor-deleteTable", Tr.Translate("Delete Table") },
						{ "dxHtmlEditor-list", Tr.Translate("List") },
						{ "dxHtmlEditor-ordered", Tr.Translate("Ordered") },
						{ "dxHtmlEditor-bullet", Tr.Translate("Bullet") },
						{ "dxHtmlEditor-align", Tr.Translate("Align") },
						{ "dxHtmlEditor-center", Tr.Translate("Center") },
						{ "dxHtmlEditor-left", Tr.Translate("Left") },
						{ "dxHtmlEditor-right", Tr.Translate("Right") },
						{ "dxHtmlEditor-indent", Tr.Translate("Indent") },
						{ "dxHtmlEditor-justify", Tr.Translate("Justify") },
					}
				}
			};

			// The wrapped control supplies the editor's starting content in CreateContent.
			_control = aCtrl;
			this.AddClass("jsobj viewctrl");

		}

		public override void CreateContent(bool bInsertScript)
		{
			// Set before the content is added, so the wrapper div lays out inline with its
			// content.
			this.Style["display"] = "inline-flex";

			// Each form gets this control's ClientID, while the setup script refers to the editor
			// by ID. It is hidden and appended to "page_root" rather than nested in the editor
			// div.
			this._addLinkForm = new AddLinkForm(owner, ClientID);
			this._addLinkForm.Style["display"] = "none";
			// Passing false builds the form's markup without its own script insertion.
			this._addLinkForm.CreateContent(false);
			owner.AddContentObject("page_root", _addLinkForm, "").HtmlInsertType = HtmlInsertType.AddItem;
			
			this._addImageForm = new AddImageForm(owner, ClientID);
			this._addImageForm.Style["display"] = "none";
			this._addImageForm.CreateContent(false);
			owner.AddContentObject("page_root", _addImageForm, "").HtmlInsertType = HtmlInsertType.AddItem;
			
			// Stored rich text wins whenever it has content. Otherwise the plain Data value is
			// converted to rich text, so an editor holding only plain text still opens with HTML.
			string value = _control.RichTextData.HasContent()
				? _control.RichTextData
				: _control.Data.ConvertPlainTextToRichText(true);

			// The HTML goes in as a literal child, so it is emitted as markup, after
			// CleanInvalidXmlChars has been applied to it.
			var contentControl = new LiteralControl(value.CleanInvalidXmlChars());
			this.Controls.Add(contentControl);

			this.Attributes["var_name"] = _jsVarName;

			if (bInsertScript)
				AddEmbeddedScripts();
		}

		/// <summary>
		/// Reads _addLinkForm and _addImageForm, so it may run only after CreateContent has
		/// assigned them.
		/// </summary>
		private void AddEmbeddedScripts()
		{
			// Setup object handed to the client constructor: this editor's div ID and tab index,
			// the variable name and div ID of each helper form, and the text dictionary.
			var controlClientSideSetup = new JObject()
				{
					{ "mainDivID", this.ID },
					{ "tabindex", this.tabIndex },
					{ "addLinkForm", new JObject() 
						{ 
							{ "varName", _addLinkForm.VarName },
							{ "mainDivID", _addLinkForm.ID }
						}
					},
					{ "addImageForm", new JObject() 
						{ 
							{ "varName", _addImageForm.VarName },
							{ "mainDivID", _addImageForm.ID }
						}
					},
					{ "clientSideDictionary", clientSideDictionary }
				};
			// Produces a script like var _js_ed1 = new
			// DevExpBasedHtmlEditor({"mainDivID":"ed1",...}); with the setup serialized as JSON.
			var eventScriptSegment = string.Format("var {0} = new DevExpBasedHtmlEditor({1});"
				, _jsVarName
				, JsonConvert.SerializeObject(controlClientSideSetup));
			// Registered with the owner as a script segment only, with no target container and no
			// control.
			owner.AddContentObject(string.Empty, null, eventScriptSegment);
		}

	}
}
