/*
 * Renders a combo box as a div with a one-row table holding a text input and a drop-down icon,
 * plus a hidden list container. It also registers a client-side EditableCombobox object. When
 * there are items, they are serialized as JSON into a script element inside the control, and the
 * list table itself gets only a column definition. SetFromAlfaControl fills the ID, items and text
 * from a data-bound control, so it must run before CreateContent for them to show.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class EditableCombobox : ViewControl
	{
		private string _jsVarName = "";
		private ValuePairArray items = new ValuePairArray();
		/// <summary>
		/// Assigned by CreateContent. SetName names this cell, and does nothing before
		/// CreateContent runs.
		/// </summary>
		private GenericControl txtCell = null;
		private string clientSelChangedFuncName = "";
		private bool bEditable = false;
		private string text = "";

		public EditableCombobox(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl, "div")
		{
            AddClass("ctrl22");
			AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("web_cmbx");
        }

		public EditableCombobox(IContentProvider anOwner)
			: this(anOwner, null)
		{
		}

		public string JsVarName
		{
			get
			{
				if (!string.IsNullOrEmpty(_jsVarName))
					return _jsVarName;
				else
					return "_cbx_" + ((AlfaHtmlControlCommonBase)this).ID;
			}
			set
			{
				_jsVarName = value;
			}
		}

		public ValuePairArray Items
		{
			get { return items; }
			set { items = value; }
		}

		public string ClientSelChangedFuncName
		{
			get { return clientSelChangedFuncName; }
			set { clientSelChangedFuncName = value; }
		}

		public bool Editable
		{
			get { return bEditable; }
			set { bEditable = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent (bInsertScript);
			// Two col elements: the first, with no style, takes the text input and the second is
			// 22px for the button.
			GenericControl tbl = CreateControl("table");
			GenericControl col = tbl.CreateControl("col");
			col = tbl.CreateControl("col");
			((HtmlGenericControl)col).Style["width"] = "22px";
			GenericControl tr = tbl.CreateControl("tr");
			txtCell = tr.CreateControl("td");
			txtCell.AddClass("cmbinpt");
			GenericControl txt = txtCell.CreateControl("input");
			((HtmlGenericControl)txt).Attributes["type"] = "text";
			((HtmlGenericControl)txt).Attributes["value"] = text;
			GenericControl buttonCell = tr.CreateControl("td");
			GenericControl button = buttonCell.CreateControl("span");
			button.AddClass("ico22");
			button.AddClass("ico22-dd");

			GenericControl divContainer = CreateControl("div");
			divContainer.AddClass("dtlstdd");
			((HtmlGenericControl)divContainer).Style["display"] = "none";
			// divContent first points at the container and is then replaced by an inner div. Any
			// list content therefore goes into the nested dtlstcont div.
			GenericControl divContent = divContainer;
			divContent = divContainer.CreateControl("div");
			divContent.AddClass("dtlstcont");
			if (owner.IsMobileBrowser)
			{
				((HtmlGenericControl)divContent).Style["-webkit-overflow-scrolling"] = "touch";
				((HtmlGenericControl)divContent).Style["overflow"] = "scroll";
			}
			if (items.Count > 0)
			{
				GenericControl tblCtrl = divContent.CreateControl("table");
				tblCtrl.AddClass("itemstable");
				col = tblCtrl.CreateControl("col");
				((HtmlGenericControl)col).Style["width"] = "22px";
				// The JSON goes into a script child of the control itself, not of the drop-down
				// container.
				GenericControl jСontrol = CreateControl("script");
				((AlfaHtmlControlCommonBase)jСontrol).Controls.Add(new LiteralControl(items.GetJSON()));
			}

			// One tab index is used for the whole combo box.
			SetTabIndexAttribute(tabIndex);
			tabIndex++;
            AddClass("jsobj");
            base.Attributes["var_name"] = JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
		}

		private void AddEmbededScripts()
		{
            string s = Environment.NewLine + JsVarName + " = new EditableCombobox(\"" + JsVarName + "\", \"" + ((AlfaHtmlControlCommonBase)this).ID + "\");" + Environment.NewLine;
			// OnValueChanged is assigned only when a handler name is given.
			if (!string.IsNullOrEmpty(clientSelChangedFuncName))
                s += Environment.NewLine + JsVarName + ".OnValueChanged = \"" + clientSelChangedFuncName + "\";" + Environment.NewLine;

			owner.AddContentObject("", null, s);
		}

		public override void SetName(string aStr)
		{
			if (txtCell != null)
				txtCell.SetName(aStr);
		}

		public void SetFromAlfaControl(AlfaControl aControl)
		{
			((AlfaHtmlControlCommonBase)this).ID = aControl.Id;
			if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(aControl.DataSet))
			{
				for (int j = 0; j < aControl.DataSet.Count; j++)
				{
					// Each row's image text is used for both parts of the pair. Items are
					// appended, so calling this twice duplicates them.
					AlfaRefImage refImage = aControl.DataSet.GetRefImage(j, " ", true, null);
					ValuePair pair = new ValuePair(refImage.Image, refImage.Image);
					Items.Add(pair);
				}
			}
			// The control's Data becomes the initial input text.
			Text = aControl.Data;
		}
	}
}
