/*
 * Builds server-side HTML control trees and client-script snippets for a workbench designer body,
 * a date picker, a diagram zoom toolbar and two dialog forms. Each control builds its children
 * through CreateControl or Controls.Add and sets IDs, classes, styles and attributes on them.
 * Every class here except the toolbar also has an AddEmbededScripts method, which passes a
 * JavaScript statement that constructs the matching client object to owner.AddContentObject. That
 * statement finds its markup through the element ID and a JS variable name, so these must match
 * between the HTML and the script. Culture-dependent text is built by switching the thread culture
 * and restoring it in a finally block.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Html;
using System;
using System.Globalization;
using System.Threading;
using System.Text;

namespace TelbeVo
{
	/// <summary>
	/// Body of a workbench
	/// </summary>
	public class DataWorkbenchDesignerControl : DesignerControlBase
	{
        /// <summary>
        /// Passes the owner and the designer object to the base class, which keeps them for
        /// AddEmbededScripts.
        /// </summary>
        public DataWorkbenchDesignerControl(IContentProvider anOwner, ZendeLin.AlfaDataWorkbenchDesigner anObj)
			: base(anOwner, anObj)
		{
        }

        /// <summary>
        /// Emits one statement that assigns a new client DataWorkbenchDesigner to varName, passing
        /// varName, the control ID and the designer's Id as quoted string arguments.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            // The culture is cloned and stored before it is replaced, so the finally block can put
            // the thread back into its previous culture.
            curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // The script is formatted under a culture built from a fixed identifier rather
                // than the caller's culture, so any culture-sensitive formatting here does not
                // depend on the request.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
                string str = "";

                var sb = new StringBuilder();

                str = String.Format("{0} = new DataWorkbenchDesigner(\"{0}\", \"{1}\", \"{2}\");", varName, ID, designer.Id);
                sb.AppendLine(str);

                // The assembled text goes to the owner as a content object, with an empty first
                // argument and null as the second.
                owner.AddContentObject("", null, sb.ToString());
            }
            finally
            {
                // Runs even if formatting or AddContentObject throws, so the thread never keeps
                // the temporary culture.
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
    }

    /// <summary>
    /// Renders a date input as a div that holds a one-row table: a text input, plus a calendar icon
    /// cell. When bInsertScript is set, it also emits the script that creates and initialises the
    /// client DatePicker.
    /// </summary>
    public class DatePickerHtmlControl : ViewControl
    {

        /// <summary>
        /// JS variable name of component
        /// </summary>
        private string jsVarName = "";
        /// <summary>
        /// Tooltip text stored until the input element exists; an empty string means no tooltip is
        /// applied.
        /// </summary>
        string _title = "";

        public DatePickerHtmlControl(IContentProvider anOwner, PrideRen.AlfaControl aControl)
            : base(anOwner, aControl, "div")
        {
            // The four classes are added in the constructor, so they are present whether or not
            // CreateContent is called later.
            AddClass("ctrl22");
            AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("web_datepicker");
        }

        public DatePickerHtmlControl(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }

        /// <summary>
        /// JS variable name
        /// </summary>
        public string JsVarName
        {
            get
            {
                // Falls back to "_dtpk_" plus the control ID when no name was set; an ID of "d1"
                // gives "_dtpk_d1". The name is computed on each read, so changing ID later
                // changes the fallback name.
                return (!String.IsNullOrEmpty(jsVarName) ? jsVarName : "_dtpk_" + ID);
            }
            set
            {
                jsVarName = value;
            }
        }

        /// <summary>
        /// DateTime.MinValue means no date was chosen, and then no SelectDate call is emitted.
        /// </summary>
        DateTime date = DateTime.MinValue;

        /// <summary>
        /// Date
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                // Only stored here: the value reaches the client solely through the script built
                // in CreateContent, so a change made after that call is not rendered.
                date = value;
            }
        }

        /// <summary>
        /// The text input, created in CreateContent; it stays null until then, and the forwarding
        /// overrides below do nothing while it is null.
        /// </summary>
        GenericControl edt = null;
        string clientChangeHook = "";

        /// <summary>
        /// Name of the client function that shall be executed when the selection
        /// is changed
        /// </summary>
        public string ClientChangeHook
        {
            get { return clientChangeHook; }
            set { clientChangeHook = value; }
        }

        string onClientValueChanged = "";

        /// <summary>
        /// Name of the client function that shall be executed when the value is changed
        /// </summary>
        public string OnClientValueChanged
        {
            get { return onClientValueChanged; }
            set { onClientValueChanged = value; }
        }

        /// <summary>
        /// Tooltip
        /// </summary>
        public override string Tooltip
        {
            get { return _title; }
            set
            {
                _title = value;
                // Before CreateContent the value is only stored, and CreateContent applies it
                // later. An empty value is stored but does not clear a tooltip already on the
                // input.
                if (edt != null) if (_title != "") edt.Tooltip = _title;
            }
        }

        public override void SetPlaceholderAttribute(String aStr)
        {
            if (edt != null) edt.SetPlaceholderAttribute(aStr);
        }

        public override void SetAriaRequired()
        {
            if (edt != null) edt.SetAriaRequired();
        }

        /// <summary>
        /// Lets the base build its part first, then adds the table, the input and the icon, sets
        /// the attributes and finally, on request, the script. The script must come last because it
        /// reads JsVarName, ID and date.
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            // The hook name is set as a "changehook" attribute on the outer div and is left out
            // when empty.
            if (!String.IsNullOrEmpty(clientChangeHook)) Attributes["changehook"] = clientChangeHook;

            var tbl = CreateControl("table");
            // Two col elements are created and only the second is kept: it is 20px wide for the
            // icon cell, and the first column takes the rest.
            var clg = tbl.CreateControl("col");
            clg = tbl.CreateControl("col");
            clg.Style["width"] = "20px";

            var row = tbl.CreateControl("tr");
            var cell = row.CreateControl("td");
            edt = cell.CreateControl("input");
            edt.Attributes["type"] = "text";
            // The input ID is derived from the control ID, so control "d1" gets the input
            // "d1_edt".
            edt.ID = ID + "_edt";
            edt.SetPlaceholderAttribute(placeholder);
            edt.Attributes["aria-describedby"] = "ariadatepicker";
            if (_title != "") edt.Tooltip = _title;
            edt.AddClass("composite");

            cell = row.CreateControl("td");
            // The calendar image is added only when the owner does not use ARIA; the second cell
            // is still created, empty, in that case.
            if (!owner.UseAria)
            {
                var icon = cell.CreateControl("img");
                icon.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("DlCalendarDarkGrey", AlfaIconType.Small);
                icon.AddClass("dpclndbtn");
            }

            AddClass("jsobj");

            // Publishes the JS variable name on the outer div so client code can find the
            // DatePicker object that the script assigns to that variable.
            Attributes["var_name"] = JsVarName;
            edt.SetTabIndexAttribute(tabIndex);
            // The input takes the current tabIndex, and the counter is then advanced by one for
            // whatever is rendered next.
            tabIndex++;

            if (bInsertScript)
                AddEmbededScripts();
        }

        /// <summary>
        /// Builds the constructor call, then adds SelectDate only for a set date and OnValueChanged
        /// only for a non-empty handler name, each on its own line.
        /// </summary>
        private void AddEmbededScripts()
        {
            string str;
            str = JsVarName + " = new DatePicker(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;
            if (date != DateTime.MinValue)
                str += JsVarName + ".SelectDate(\"" + GetInternalFormatDateString(date) + "\");" + Environment.NewLine;

            if (onClientValueChanged != "")
                str += JsVarName + ".OnValueChanged = \"" + onClientValueChanged + "\";" + Environment.NewLine;

            owner.AddContentObject("", null, str);
        }

        public override void SetName(string aStr)
        {
            if (edt != null) edt.SetName(aStr);
        }

        /// <summary>
        /// Returns script that sets defaults on Calendar.prototype from the current thread
        /// culture's DateTimeFormat: the first weekday, the short date pattern, the separator,
        /// weekday and month names, and two translated texts. The caller must therefore have the
        /// page culture in place before calling.
        /// </summary>
        public static string GetGlobalScript()
        {
            string str = "";
            CultureInfo curCulture = Thread.CurrentThread.CurrentCulture;
            System.Globalization.DateTimeFormatInfo dtf = curCulture.DateTimeFormat;

            var firstDayOfWeek = (int)dtf.FirstDayOfWeek;
            str = "Calendar.prototype.firstWeekDay = " + firstDayOfWeek.ToString(CultureInfo.InvariantCulture) + ";" + Environment.NewLine;
            str += "Calendar.prototype.datePattern = \"" + dtf.ShortDatePattern + "\";" + Environment.NewLine;
            str += "Calendar.prototype.dateSeparator = \"" + dtf.DateSeparator + "\";" + Environment.NewLine;

            string weekDays = "";

            // Rotates the weekday names to begin at the culture's first day. With Monday as first
            // day (1), i = 0..6 gives (1..7) % 7 = Monday..Saturday, then Sunday (0).
            for (int i = 0; i < 7; i++)
            {
                var dow = (DayOfWeek)((firstDayOfWeek + i) % 7);
                if (weekDays != "") weekDays += ",";
                weekDays += "\"" + dtf.GetAbbreviatedDayName(dow) + "\"";
            }

            str += "Calendar.prototype.weekDays = [" + weekDays + "];" + Environment.NewLine;

            string months = "";
            // Month numbers run from 1 to 12; a thirteenth month name is never requested.
            for (int i = 1; i < 13; i++)
            {
                if (months != "") months += ",";
                months += "\"" + dtf.GetMonthName(i) + "\"";
            }

            str += "Calendar.prototype.months = [" + months + "];" + Environment.NewLine;
            // Escapes double quotes in the translated text so it stays inside the JavaScript
            // string literal.
            str += "Calendar.prototype.todayName = \"" + Tr.Translate("Today").Replace("\"", "\\\"") + "\";" + Environment.NewLine;
            // The format placeholder in the translated message is filled with a literal "$"
            // instead of a real pattern.
            str += "Calendar.prototype.invalidInputWarning = \"" + String.Format(Tr.Translate("Invalid input. Please enter the date as follows: '{0}'"), "$").Replace("\"", "\\\"") + "\";" + Environment.NewLine;
            str += "Calendar.prototype.imgTody = \"" + AlfaRunTimeEnv.GetGalleryIconFullPath("DlCalendarToday", AlfaIconType.Small) + "\";" + Environment.NewLine;

            return str;
        }

        /// <summary>
        /// Formats a date as a short date under the en-GB culture, which puts the day first, then
        /// the month, then the four-digit year, separated by slashes. The fifth of March becomes
        /// "05/03/" followed by the year. The previous culture is restored in finally, even if
        /// formatting throws.
        /// </summary>
        public static string GetInternalFormatDateString(DateTime aDate)
        {
            string result = "";
            CultureInfo curCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                result = aDate.ToShortDateString();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = curCulture;
            }
            return result;
        }

    }

    /// <summary>
    /// A floating toolbar div that is marked as pinned and holds four zoom buttons. Its markup is
    /// complete as soon as it is constructed.
    /// </summary>
    public class DDTool : GenericControl
    {
        public DDTool()
            : base("div")
        {
            ClassName = "po_tool_div";

            Attributes["pinned"] = "1";
            // Called from the constructor, so every new instance already holds its list of
            // buttons.
            CreateContent();
        }

        private void CreateContent()
        {		
            var ul = CreateControl("ul");
			ul.ClassName = "po_tool";

			// The li IDs ("ddc-fit", "ddc-z100", "ddc-zout", "ddc-zin") are the only identifiers
			// given to the buttons, and each hint is translated when the toolbar is constructed.
			CreateButton(ul, "ddc-fit", "img/fitwindow_16.png", Tr.Translate("Fit to window"));
			CreateButton(ul, "ddc-z100", "img/100_percent_16.png", Tr.Translate("Original size"));
			CreateButton(ul, "ddc-zout", "img/zoomout_16.png", Tr.Translate("Zoom Out"));
			CreateButton(ul, "ddc-zin", "img/zoomin_16.png", Tr.Translate("Zoom In"));
		}		

		/// <summary>
		/// Adds one li carrying the ID and the title hint. The li holds a button, and the button
		/// holds the image.
		/// </summary>
		private void CreateButton(GenericControl ul, string anId, string anImage, string aHint)
		{
			GenericControl li = null;
			GenericControl b = null;
			GenericControl img = null;
			
			li = ul.CreateControl("li");
			li.ID = anId;
			li.Attributes["title"] = aHint;

			b = li.CreateControl("button");
			// The button and the image both get tabindex -1, which keeps them out of keyboard tab
			// order.
			b.Attributes["tabindex"] = "-1";
			
			img = b.CreateControl("img");
			img.Attributes["src"] = anImage;
			img.Attributes["tabindex"] = "-1";
		}		
	}

    /// <summary>
    /// A dialog with one multi-line edit, pre-filled with the diagram's change comment when the
    /// dialog's view controls are built.
    /// </summary>
    public class DD_ChangeCommentForm : DD_DialogForm
    {
        /// <summary>
        /// Read in CreateViewControls, so it must be non-null by the time the dialog content is
        /// built.
        /// </summary>
        private AlfaDiagram diagram = null;

        public DD_ChangeCommentForm(IContentProvider anOwner, AlfaDiagram aDiagram)
            : base(anOwner)
        {
            diagram = aDiagram;
            caption = Tr.Translate("Change Comment");

            // The ID and the JS variable name are fixed strings, and AddEmbededScripts uses them
            // to bind the client DD_DialogForm.
            ID = "dd_changecomform";
            varName = "_dd_changecomform";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "450px";
            aFrame.Style["height"] = "540px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int x = 0;
            int y = 0;

            x = 10;
            y = 10;

            // The edit sits at (10, 10) in a 450x540 frame, and its 380x450 size leaves room
            // around it inside that frame.
            Edit edt = new Edit(owner);
            edt.ID = "dlg_comment";
            edt.MultiLine = true;
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "380px";
            edt.Style["height"] = "450px";
            // Copies the comment when the content is built, so a later change to the diagram's
            // comment is not reflected.
            edt.Text = diagram.ChangeComment;
            edt.CreateContent(true);
            aParent.Controls.Add(edt);
        }

        protected override void AddEmbededScripts()
        {
            string str;
            str = String.Format("{0} = new DD_DialogForm(\"{0}\", \"{1}\");", varName, ID) + Environment.NewLine;
            owner.AddContentObject("", null, str);
        }
    }

    /// <summary>
    /// A colour dialog that starts hidden, with a high z-index. It lays out gradient controls,
    /// saturation and hue areas, RGB and code edits, and a preview, all placed absolutely in a
    /// 600x350 frame.
    /// </summary>
    public class DD_ColorPickerForm : DD_DialogForm
    {
        public DD_ColorPickerForm(IContentProvider anOwner)
            : base(anOwner)
        {
            caption = Tr.Translate("Color");

            ID = "dd_cp_form";
            varName = "_dd_cp_form";

            AddClass("dd-colorpicker");
            Style["display"] = "none";
            // A z-index of 15000 keeps the dialog above page elements that have a lower stacking
            // value.
            Style["z-index"] = "15000";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "600px";
            aFrame.Style["height"] = "350px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            Edit edt = null;

            int x = 0;
            int y = 0;    

            x = 10;
            y = 7;

            WebCheckBox checkbox = new WebCheckBox(owner);
            checkbox.ID = "dlg_cp_gradient";
            checkbox.JsVarName = "_dlg_cp_gradient";
            SetControlPosition(checkbox, x, y);
            checkbox.Caption = Tr.Translate("Gradient");
            checkbox.Attributes["tabindex"] = "0";
            checkbox.Style["display"] = "inline-block";
            checkbox.Style["width"] = "100px";
            checkbox.CreateContent(true);
            aParent.Controls.Add(checkbox);

            // The three colour swatches are placed at x = 150, 220 and 290, 70px apart on the same
            // row (y = 7). The third has no initial background colour.
            x = 150;
            y = 7;

            GenericControl divSampleP1 = new GenericControl("div");
            divSampleP1.ID = "dlg_cp_start";
            SetControlPosition(divSampleP1, x, y);
            divSampleP1.AddClass("active-item");
            divSampleP1.AddClass("color-btn");
            divSampleP1.Attributes["tabindex"] = "0";
            divSampleP1.Style["background-color"] = "green";
            divSampleP1.Style["display"] = "inline-block";

            aParent.Controls.Add(divSampleP1);

            x = 220;
            y = 7;

            GenericControl divSample2 = new GenericControl("div");
            divSample2.ID = "dlg_cp_middle";
            SetControlPosition(divSample2, x, y);
            divSample2.AddClass("active-item");
            divSample2.AddClass("color-btn");
            divSample2.Attributes["tabindex"] = "0";
            divSample2.Style["background-color"] = "blue";
            divSample2.Style["display"] = "inline-block";

            aParent.Controls.Add(divSample2);

            x = 290;
            y = 7;

            GenericControl divSampleP3 = new GenericControl("div");
            divSampleP3.ID = "dlg_cp_end";
            SetControlPosition(divSampleP3, x, y);
            divSampleP3.AddClass("active-item");
            divSampleP3.AddClass("color-btn");
            divSampleP3.Attributes["tabindex"] = "0";
            divSampleP3.Style["display"] = "inline-block";

            aParent.Controls.Add(divSampleP3);

            x = 400;
            y = 7;

            Combobox cb = new Combobox(owner);

            AlfaStrArray items = new AlfaStrArray();
            items.Add(Tr.Translate("Horizontal"));
            items.Add(Tr.Translate("Vertical"));

            // Fills the direction combobox with the two translated orientation names before its ID
            // and content are set.
            SetComboboxItems(cb, items, 0);
            cb.ID = "dlg_cp_direction";
            cb.JsVarName = "_dlg_cp_direction";
            SetControlPosition(cb, x, y);
            cb.Attributes["tabindex"] = "0";
            cb.Style["display"] = "inline-block";
            cb.Style["width"] = "150px";
            cb.CreateContent(true);
            aParent.Controls.Add(cb);

            // The stop edit is at y = 31, one row below the top row at y = 7, and lines up under
            // the right-hand part of the combobox that starts at x = 400.
            x = 480;
            y = 31;

            edt = new Edit(owner);
            edt.ID = "dlg_cp_stop";
            edt.JsVarName = "_dlg_cp_stop";
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "70px";
            edt.Text = "";
            edt.CreateContent(true);
            aParent.Controls.Add(edt);

            x = 10;
            y = 60;

            // Saturation area, 150x150 at (10, 60); the hue strip beside it is 20x150 at (180,
            // 60), so both cover the same vertical range.
            GenericControl divSaturation = new GenericControl("div");
            divSaturation.ID = "dlg_cp_sat";
            SetControlPosition(divSaturation, x, y);
            divSaturation.AddClass("active-item");
            divSaturation.AddClass("color-saturation");
            divSaturation.Style["background-color"] = "green";
            divSaturation.Style["display"] = "inline-block";
            divSaturation.Style["width"] = "150px";
            divSaturation.Style["height"] = "150px";
            divSaturation.Style["cursor"] = "crosshair";
            aParent.Controls.Add(divSaturation);

            x = 180;
            y = 60;

            GenericControl divHue = new GenericControl("div");
            divHue.ID = "dlg_cp_hue";
            SetControlPosition(divHue, x, y);
            divHue.AddClass("active-item");
            divHue.AddClass("color-hue");
            divHue.Style["display"] = "inline-block";
            divHue.Style["width"] = "20px";
            divHue.Style["height"] = "150px";
            divHue.Style["cursor"] = "row-resize";
            aParent.Controls.Add(divHue);

            x = 230;
            y = 60;

            // The edit variable is reused for each new Edit, and each one is added to the parent
            // before the next is built. The red, green, blue and code edits are stacked at x = 230
            // on y = 60, 100, 140 and 180, 40px apart, each with its own caption.
            edt = new Edit(owner);
            edt.ID = "dlg_cp_red";
            edt.JsVarName = "_dlg_cp_red";
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "70px";
            edt.Text = "";
            edt.CreateContent(true);
            aParent.Controls.Add(edt);

            CreateCaptionControl(aParent, x, y, Tr.Translate("Red"));

            x = 230;
            y = 100;

            edt = new Edit(owner);
            edt.ID = "dlg_cp_green";
            edt.JsVarName = "_dlg_cp_green";
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "70px";
            edt.Text = "";
            edt.CreateContent(true);
            aParent.Controls.Add(edt);

            CreateCaptionControl(aParent, x, y, Tr.Translate("Green"));

            x = 230;
            y = 140;

            edt = new Edit(owner);
            edt.ID = "dlg_cp_blue";
            edt.JsVarName = "_dlg_cp_blue";
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "70px";
            edt.Text = "";
            edt.CreateContent(true);
            aParent.Controls.Add(edt);

            CreateCaptionControl(aParent, x, y, Tr.Translate("Blue"));

            x = 230;
            y = 180;

            edt = new Edit(owner);
            edt.ID = "dlg_cp_code";
            edt.JsVarName = "_dlg_cp_code";
            SetControlPosition(edt, x, y);
            edt.Attributes["tabindex"] = "0";
            edt.Style["display"] = "inline-block";
            edt.Style["width"] = "70px";
            edt.Text = "";
            edt.CreateContent(true);
            aParent.Controls.Add(edt);

            CreateCaptionControl(aParent, x, y, Tr.Translate("Color Code"));

            x = 395;
            y = 55;

            // The canvas width and height attributes set its drawing buffer size, and the style
            // entries set its displayed size.
            GenericControl canvas = new GenericControl("canvas");
            canvas.ID = "dlg_cp_preview_canvas";
            canvas.Attributes["width"] = "160px";
            canvas.Attributes["height"] = "160px";
            SetControlPosition(canvas, x, y);
            canvas.Style["display"] = "block";
            canvas.Style["width"] = "160px";
            canvas.Style["height"] = "160px";
            aParent.Controls.Add(canvas);

            x = 400;
            y = 60;

            // The 150x150 preview at (400, 60) sits inside the 160x160 canvas at (395, 55) with a
            // 5px margin on each side: 395 + 5 = 400, 55 + 5 = 60 and 160 − 150 = 10. Its
            // transparent background lets the canvas show through.
            GenericControl divPreview = new GenericControl("div");
            divPreview .AddClass("active-item");
            divPreview.ID = "dlg_cp_preview";
            SetControlPosition(divPreview, x, y);
            divPreview.Style["display"] = "inline-block";
            divPreview.Style["width"] = "150px";
            divPreview.Style["height"] = "150px";
            divPreview.Style["background"] = "rgba(0, 0, 0, 0)";
            aParent.Controls.Add(divPreview);            
        }

        /// <summary>
        /// Binds a client DD_ColorPickerForm to the fixed variable name and ID set in the
        /// constructor.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            string str;
            str = String.Format("{0} = new DD_ColorPickerForm(\"{0}\", \"{1}\");", varName, ID) + Environment.NewLine;
            owner.AddContentObject("", null, str);
        }
    }
}
