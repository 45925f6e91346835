/*
 * Renders a text input with a search-lens selector cell, an optional role-editor cell and a hidden
 * dropdown div, and emits client script that binds them to a client-side EditSearch object. The
 * constructors only record ids, flags and the initial role, and edt stays null until CreateContent
 * builds the markup. Because of that, a Tooltip set earlier is stored and applied later, while
 * placeholder, aria and name calls made earlier leave the input untouched. CreateContent also uses
 * up one tab index and, when asked, calls AddEmbededScripts. The client variable name comes from
 * GetJsVarName(ID), and GetCallbackScript builds calls on that same name.
 */
using System;

namespace TelbeVo
{
	/// <summary>
	/// Editsearch datamgt widget.
	/// </summary>
	public class EditSearch : ViewControl
	{
		private AlfaCore.AlfaRefImage refImage = null;
		/// <summary>
		/// Starts as AlfaReference.Empty; the constructor replaces it only with a non-null,
		/// non-empty role, and CreateContent enables the role-editor cell only when it is
		/// non-empty.
		/// </summary>
		private QuanoLix.AlfaReference iniRole = QuanoLix.AlfaReference.Empty;
		/// <summary>
		/// The inner text input, created in CreateContent; it is null before that, which the
		/// attribute overrides check for.
		/// </summary>
		private GenericControl edt = null;

		private string ctrlId = "";
		private string viewId = "";

		private string _title = "";
		private bool withSelector = true;
		private bool allowBlankInput = false;

        /// <summary>
        /// client function name executed onchange of the edit control
        /// </summary>
        public string ClientSelChangedFuncName { get; set; } = string.Empty;
		/// <summary>
		/// Set when the control's Type is "RoleEditSearch"; it adds the rl_edt_srch attribute and
		/// makes CreateContent add a third, role-editor cell.
		/// </summary>
		private bool bIsRoleEditSearch = false;
		private bool withEditor = true;
		#region constructor

		/// <summary>
		/// With a null aControl, viewId and ctrlId stay empty, and the id-based overload relies on
		/// that to fill them afterwards; the four CSS classes are added in every case.
		/// </summary>
		public EditSearch(IContentProvider anOwner, PrideRen.AlfaControl aControl, bool bWithSelector = true, bool bAllowBlankInput = false, QuanoLix.AlfaReference aRoleReference = null)
			: base(anOwner, aControl, "div")
		{
            if (aControl != null)
            {
                viewId = aControl.View.Id;
                ctrlId = aControl.Id;
            }
			withSelector = bWithSelector;
			allowBlankInput = bAllowBlankInput;
			if (!QuanoLix.AlfaReference.IsNullOrEmpty(aRoleReference))
				iniRole = aRoleReference;
			AddClass("ctrl22");
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("web_edtsrch");

			if (aControl?.Type == "RoleEditSearch")
			{
				bIsRoleEditSearch = true;
				Attributes["rl_edt_srch"] = "true";
			}
		}

		/// <summary>   
		/// overload constructor taking the view and control ids   
		/// </summary>       
		public EditSearch(IContentProvider anOwner, string aViewId, string aCtrlId, bool bWithSelector = true, bool bAllowBlankInput = false)
			: this(anOwner, (PrideRen.AlfaControl)null, bWithSelector, bAllowBlankInput)
		{
			// Runs after the chained constructor, so these ids overwrite the empty ones it left.
			viewId = aViewId;
			ctrlId = aCtrlId;
		}

		#endregion constructor

		public QuanoLix.AlfaReference IniRole
		{
			get { return iniRole; }
			set { iniRole = value; }
		}

		public string JsVarName
		{
			get { return GetJsVarName(ID); }
		}

		public AlfaCore.AlfaRefImage RefImage
		{
			get { return refImage; }
			set { refImage = value; }
		}

		public override string Tooltip
		{
			get { return _title; }
			// The title is always stored, but it is pushed to the input only once the input exists
			// and the title is non-empty; a title set before CreateContent is applied there
			// instead.
			set { _title = value; if (edt != null && _title != "") edt.Tooltip = _title; }
		}

		/// <summary>
		/// builds the client script that updates the edit search object with the given control id
		/// </summary>
		public static string GetCallbackScript(string ctrlId, string which)
		{
			// Any other value of which returns the empty string. Example: ctrlId "c7" with which
			// "1" gives "if ( _edtsrch_c7 ) _edtsrch_c7.UpdateDD()", guarded so it does nothing on
			// the client when the variable is unset. ctrlId must equal the widget's ID for the
			// name to match JsVarName.
			string str = "";
			string varName = GetJsVarName(ctrlId);

			string thing = "if ( " + varName + " ) " + varName;
			switch (which)
			{
				case "1":
					//update datasource (combo list)
					str = thing + ".UpdateDD()";
					break;
				case "2":
					//update current reference 
					str = thing + ".CheckSelection()";
					break;
			}
			return str;
		}

		#region Attribute methods
		/// <summary>
		/// Before CreateContent edt is null and the call has no effect; the same holds for
		/// SetAriaRequired and SetName.
		/// </summary>
		public override void SetPlaceholderAttribute(string aStr)
		{
			if (edt != null)
				edt.SetPlaceholderAttribute(aStr);
		}

        public override void SetAriaRequired()
        {
            if (edt != null)
                edt.SetAriaRequired();
        }
        #endregion // Attribute methods

        #region GenericControl methods

        public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			//table stuff
			GenericControl tbl = CreateControl("table");
			// Two col elements: the first is left unsized and the second fixes the selector-button
			// column at 22px.
			GenericControl col = tbl.CreateControl("col");
			col = tbl.CreateControl("col");
			col.Style["width"] = "22px";
			GenericControl tr = tbl.CreateControl("tr");

			//content
			GenericControl td = tr.CreateControl("td");

			// The input's id is the widget id plus "_edt", e.g. "s1_edt".
			edt = td.CreateControl("input");
			edt.Attributes["type"] = "text";
			edt.ID = ID + "_edt";

			edt.AddClass("composite");
			edt.Attributes["aria-autocomplete"] = "list";
			edt.Attributes["aria-readonly"] = "false";
			edt.Attributes["aria-describedby"] = "ariaedtsrch";
			if (_title != "")
				edt.Tooltip = _title;
			edt.SetPlaceholderAttribute(placeholder);
			// Prefills the visible text with the reference image; the matching reference is sent
			// separately as JSON further down.
			if (RefImage != null)
			{
				edt.Attributes["value"] = RefImage.Image;
			}

			//button dropdown
			td = tr.CreateControl("td");
			// Without a selector, the cell is marked no_act and dimmed instead of getting the
			// shortcut hint.
			if(withSelector)
				td.Attributes["title"] = AlfaCore.Tr.Translate("Click or use CTRL+S to open selector.");
			else
			{
				td.AddClass("no_act");
				td.Style["opacity"] = "0.5";
			}
			GenericControl icon = td.CreateControl("img");
			icon.Attributes["src"] = SysGalleryImagePaths.SearchLensGrey;
			icon.AddClass("srchbtn");
			if (bIsRoleEditSearch)
			{
				td.Attributes["width"] = "20";
				td.Attributes["heigth"] = "20";
				GenericControl tdEditRole = tr.CreateControl("td");
				tdEditRole.Attributes["width"] = "20";
				tdEditRole.Attributes["heigth"] = "20";
				// The editor cell is enabled only when the editor is allowed and a role is set;
				// title-bkp carries the editor hint in both branches, while title is set only when
				// enabled.
				if(withEditor && !QuanoLix.AlfaReference.IsNullOrEmpty(iniRole))
				{
						tdEditRole.Attributes["disabled"] = "enabled";
						tdEditRole.Style["opacity"] = "1";
						tdEditRole.Attributes["title"] = AlfaCore.Tr.Translate("Click to open editor.");
						tdEditRole.Attributes["title-bkp"] = AlfaCore.Tr.Translate("Click to open editor.");
				}
				else
				{
					tdEditRole.Attributes["disabled"] = "disabled";
					tdEditRole.Style["opacity"] = "0.5";
					tdEditRole.Attributes["title-bkp"] = AlfaCore.Tr.Translate("Click to open editor.");
				}

				tdEditRole.AddClass("role_edit_search_editicon");
				GenericControl iconRoleMaint = tdEditRole.CreateControl("span");
				iconRoleMaint.AddClass("ico22");
				iconRoleMaint.AddClass("ico22-edit");
				iconRoleMaint.AddClass("role_edit_search_edit");
			}
			// Script element whose id comes from GetScriptControlId(ID); it carries the initial
			// value JSON.
			GenericControl script = CreateControl("script");
			script.ID = GetScriptControlId(ID);

			//dropdown 
			GenericControl dd = CreateControl("div");
			dd.AddClass("dtlstdd");
			dd.AddClass("dtlstcont");
			dd.Style["display"] = "none";

			// Mobile browsers get touch scrolling on the hidden dropdown.
			if (owner.IsMobileBrowser)
			{
				dd.Style["-webkit-overflow-scrolling"] = "touch";
				dd.Style["overflow"] = "scroll";
			}

			//initvalue
			if (refImage != null)
			{ //add the data so that it sent to client along with the control creation -> helps as script is sent only once per session
				// A single image/reference pair, serialized with GetJSON into the script element.
				ValuePairArray initVal = new ValuePairArray();
				initVal.AddItem(refImage.Image, refImage.Reference.ToString());
				script.Controls.Add(new PrideRen.Html.LiteralControl(initVal.GetJSON()));
			}

			// tabIndex is incremented after use so the next control gets the following index.
			edt.SetTabIndexAttribute(tabIndex);
			tabIndex++;

			AddClass("jsobj");
			// var_name ties the element to the client object named by JsVarName.
			Attributes["var_name"] = JsVarName;
			if (bInsertScript)
				AddEmbededScripts();
		}
		public bool CanEditRole()
		{
			return true;
		}

		private void AddEmbededScripts()
		{
			// For ID "s1" this emits a line like _edtsrch_s1 = new EditSearch("_edtsrch_s1", "s1",
			// "<viewId>", "<ctrlId>", false); the fifth argument is the blank-input flag as an
			// unquoted JavaScript boolean.
			string sStr = allowBlankInput ? "true" : "false";
			string script = System.Environment.NewLine + JsVarName +
				" = new EditSearch(\"" +
				/*1*/ JsVarName + "\", \"" +
				/*2*/ ID + "\", \"" +
				/*3*/ viewId + "\", \"" +
				/*4*/ ctrlId + "\", " +
				/*5*/ sStr + ");" + System.Environment.NewLine;

			// The callback is passed by name as a quoted string, not as a function reference.
			if (!string.IsNullOrEmpty(ClientSelChangedFuncName))
				script += System.Environment.NewLine + JsVarName + ".OnValueChanged = \"" + ClientSelChangedFuncName + "\";" + System.Environment.NewLine;

			// GetInitSelection is queued only when an initial image exists, matching the JSON
			// added in CreateContent.
			if (refImage != null)
			{
				script += JsVarName + ".GetInitSelection();" + System.Environment.NewLine;
			}

			owner.AddContentObject("", null, script);
		}

		public override void SetName(string aStr)
		{
			if (edt != null)
				edt.SetName(aStr);
		}
		#endregion

		#region static aux

		/// <summary>
		/// used to generate javascript variable name with ctrl id (like _edtsrch_id)
		/// </summary>
		public static string GetJsVarName(string ctrlId)
		{
			// Example: "s1" gives "_edtsrch_s1".
			return "_edtsrch_" + ctrlId;
		}

		/// <summary>
		/// aux to create a value pair array sized for the dataset
		/// </summary>
		public static ValuePairArray GetDataFromDataset(AlfaCore.AlfaDataSet aDataset)
		{
			// A null aDataset throws here; the array is created from the dataset count and
			// returned with no items added.
			ValuePairArray ret = new ValuePairArray(aDataset.Count);

			return ret;
		}
		#endregion
	}
}
