/*
 * Shows a modal dialog, fixed at 600 by 600, that lists one AlfaInstance. Three static rows give
 * its reference, GUID and mandates, then one row per global property of its class follows in
 * sorted order, with the type, the size for strings and the current value. The value cells carry
 * prop and valtype attributes, and a hidden textarea is added after the table. AddEmbededScripts
 * creates the client object under the fixed name _exEditForm, which is also the form's ID and
 * varName. The button flags take effect only if set before CreateFooterControls runs.
 */
using System;
using QuanoLix;
using AlfaCore;
namespace TelbeVo
{
	public class ExEditorForm : ModalDialogForm
	{
		/// <summary>
		/// Both buttons are on by default; the flags are read only in CreateFooterControls.
		/// </summary>
		bool bHasOKBtn = true;
		bool bHasCancelBtn = true;
		AlfaInstance instance = null;
		public ExEditorForm(IContentProvider anOwner, AlfaInstance anInst)
			: base(anOwner)
		{
			// ID and varName are fixed, so the client variable assigned in AddEmbededScripts is
			// always _exEditForm.
			ID = "_exEditForm";
			varName = ID;
			instance = anInst;
		}

		public bool HasOKButton
		{
			get
			{
				return bHasOKBtn;
			}
			set
			{
				bHasOKBtn = value;
			}
		}
		public bool HasCancelButton
		{
			get
			{
				return bHasCancelBtn;
			}
			set
			{
				bHasCancelBtn = value;
			}
		}
		protected override System.Drawing.Size GetFrameSize()
		{
			return new System.Drawing.Size(600, 600);
		}

		public override void CreateDlgViewControls(GenericControl aViewDiv)
		{
			// instance is dereferenced without a null check, so a null anInst fails here.
			SetDlgCaption(instance.Class.Name);

			//property table
			GenericControl tbl = aViewDiv.CreateControl("table");
			tbl.Style["width"] = "100%";
			GenericControl col = tbl.CreateControl("col");
			col.Attributes["width"] = "50%";
			col = tbl.CreateControl("col");
			col.Attributes["width"] = "50%";


			GenericControl tr = tbl.CreateControl("tr");
			GenericControl td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td";
			td.Attributes["tabindex"] = "0";
			td.Style["font-weight"] = "bold";
			// The three static rows use literal labels and exedt_value_static cells, unlike the
			// per-property rows below.
			td.InnerText = "REFSTR";
			td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td exedt_value_static";
			td.Attributes["tabindex"] = "0";
			GenericControl span = td.CreateControl("span");
			span.InnerText = instance.Reference.ToString();

			tr = tbl.CreateControl("tr");
			td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td";
			td.Attributes["tabindex"] = "0";
			td.Style["font-weight"] = "bold";
			td.InnerText = "GUID";
			td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td exedt_value_static";
			td.Attributes["tabindex"] = "0";
			span = td.CreateControl("span");
			span.InnerText = instance.Guid;

			tr = tbl.CreateControl("tr");
			td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td";
			td.Attributes["tabindex"] = "0";
			td.Style["font-weight"] = "bold";
			td.InnerText = "MANDATE";
			td = tr.CreateControl("td");
			td.ClassName = "ex_edt_td exedt_value_static";
			td.Attributes["tabindex"] = "0";
			span = td.CreateControl("span");
			span.InnerText = instance.Mandates.ToString();

			AlfaStrArray propNames = instance.Class.GetGlobalPropertiesNames();
			//sort
			propNames.Sort();
			for (int i = 0; i < propNames.Count; i++)
			{
				AlfaProperty prop = instance.Class.GetProperty(propNames[i]);
				tr = tbl.CreateControl("tr");
				td = tr.CreateControl("td");
				td.ClassName = "ex_edt_td";
				td.Attributes["tabindex"] = "0";
				// Label example: a String property "Name" of size 40 reads "Name [String 40]",
				// while other types omit the size; public properties are highlighted orange.
				string sName = propNames[i] + " [" + prop.Type.ToString();
				if (prop.Type == AlfaValueType.String)
					sName += (" " + prop.Size);
				sName += "]";
				td.InnerText = sName;
				if (prop.IsPublic)
					td.Style["background-color"] = "orange";
				td = tr.CreateControl("td");
				td.ClassName = "ex_edt_td exedt_value";
				td.Attributes["tabindex"] = "0";
				td.Attributes["prop"] = propNames[i];
				span = td.CreateControl("span");
				AlfaValue val = instance.GetValue(propNames[i]);
				// valtype records the value's own type; null or empty values leave the span blank
				// but still get both attributes.
				td.Attributes["valtype"] = val.Type.ToString();
				if (!AlfaValue.IsNullOrEmpty(val))
					span.InnerText = val.ToString();
			}
			//plain div
			GenericControl div = aViewDiv.CreateControl("div");
			div.Style["width"] = "100%";
			div.Style["height"] = "100px";
			// The textarea is appended to aViewDiv, not the table, and starts hidden and
			// absolutely positioned.
			GenericControl textbox = aViewDiv.CreateControl("textarea");
			textbox.ClassName = "exedt_input";
			textbox.Style["position"] = "absolute";
			textbox.Style["visibility"] = "hidden";
		}
		public override void CreateFooterControls(GenericControl aFooter)
		{
			// Cancel is created before OK, so it comes first in the footer.
			if (bHasCancelBtn)
				CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
			if (bHasOKBtn)
				CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
		}		
		protected override void AddEmbededScripts()
		{
			string script = "_exEditForm = new ExEditorForm(\"" + varName + "\", \"" + this.ID + "\");" + System.Environment.NewLine;
			owner.AddContentObject("", null, script);
		}

	}
}
