/*
 * Renders a time entry control: a div with a one-row table holding a text input, plus an AM/PM
 * cell when the model culture uses a 12-hour clock. The attributes h24, tsep, amdes, pmdes and
 * var_name pass the format to the client TimePicker object, which AddEmbededScripts creates with
 * an invalid-input prompt. Time is normalized on assignment, and DateTime.MinValue means no value,
 * which leaves the input empty.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System;
using System.Globalization;
using System.IO;

namespace TelbeVo
{
	public class TimePicker : ViewControl
	{
		private string jsVarName = "";
		private DateTime time = DateTime.MinValue;
		private GenericControl edt = null;
		private string _title = "";

		#region Constructors

		public TimePicker(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl, "div")
		{
			AddClass("ctrl22");
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("web_timepicker");
		}

		public TimePicker(IContentProvider anOwner)
			: this(anOwner, null)
		{
		}

		#endregion

		#region Public Properties

		public string JsVarName
		{
			get
			{
				// If no name is set, it falls back to "_tmpk_" plus the control ID.
				return !string.IsNullOrEmpty(jsVarName) ? jsVarName : "_tmpk_" + ID;
			}

			set
			{
				jsVarName = value;
			}
		}

		public DateTime Time
		{
			get
			{
				return time;
			}

			set
			{
				time = AlfaDateTimeValue.GetTimeValue(value);
			}
		}
		#endregion Public Properties


		#region Public methods

        /// <summary>
        /// Splits the long time pattern on the culture's separator and checks the hour part for
        /// "H": "h:mm:ss tt" gives true, "HH:mm:ss" gives false.
        /// </summary>
        public bool HasAMPM()
        {
            CultureInfo ci = owner.App.ModelSource.GetMMCultureInfo();
            AlfaStrArray time = new AlfaStrArray(ci.DateTimeFormat.LongTimePattern, ci.DateTimeFormat.TimeSeparator);
            bool has24HourSystem = time[0].Contains("H");
            return !has24HourSystem;
        }


        private int GetWidth()
        {
            return HasAMPM() ? 84 : 54;
        }


		protected override void Render(TextWriter writer)
		{
			// Width and height are removed from the style just before output, so no inline size is
			// rendered for this control.
			Style.Remove("width");
			Style.Remove("height");
			base.Render(writer);
		}

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			CultureInfo ci = owner.App.ModelSource.GetMMCultureInfo();

			bool b24hDisplay = !HasAMPM();
			if (b24hDisplay)
				Attributes["h24"] = "true";

			Attributes["tsep"] = ":";
			Attributes["amdes"] = HasAMPM() ? ci.DateTimeFormat.AMDesignator : "";
			Attributes["pmdes"] = HasAMPM() ? ci.DateTimeFormat.PMDesignator : "";

			GenericControl table = CreateControl("table");
			GenericControl tr = table.CreateControl("tr");
			GenericControl td = tr.CreateControl("td");

			edt = td.CreateControl("input");
			edt.Attributes["type"] = "text";
			string timePattern = GetTimePattern(ci);
			edt.SetPlaceholderAttribute(timePattern);

			if (time != DateTime.MinValue)
			{
				string timeStr = "";
				// On a 12-hour clock, 13 becomes 1, 0 becomes 12 and 12 stays 12; on a 24-hour
				// clock the hour is unchanged.
				int hour = HasAMPM() ? (time.Hour > 12 ? time.Hour % 12 : (time.Hour == 0 ? 12 : time.Hour)) : time.Hour;
				string tO = hour.ToString("0", CultureInfo.InvariantCulture);
				string tD = ci.DateTimeFormat.TimeSeparator;
				int num = time.Minute;
				// For example, 13:05 on a 12-hour clock with ":" gives "1:05"; minutes are always
				// padded to two digits.
				timeStr = tO + tD + num.ToString("D2", CultureInfo.InvariantCulture);

                edt.Attributes["value"] = timeStr;
			}

            // Post-increment gives the input the current index and moves the counter on for the
            // next control.
            edt.SetTabIndexAttribute(this.tabIndex++);

			if (HasAMPM())
			{
				td = tr.CreateControl("td");
				td.AddClass("_ampm");
				// Hours from 12 on take the PM designator; with no time set the hour is 0, so AM
				// is shown.
				string timeMarker = time.Hour >= 12 ? ci.DateTimeFormat.PMDesignator : ci.DateTimeFormat.AMDesignator;
				td.InnerText = timeMarker;
			}

			if (_title != "")
				Tooltip = _title;
			if (alfaControl != null && alfaControl.Enabled == false)
				edt.Disabled = true;

			AddClass("jsobj");
			Attributes["var_name"] = JsVarName;

			if (bInsertScript)
				AddEmbededScripts();
		}
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Returns the hour and minute parts of the long pattern, so "h:mm:ss tt" becomes "h:mm";
        /// if building that throws, the full long pattern is returned.
        /// </summary>
        private string GetTimePattern(CultureInfo ci)
        {
            string pattern = ci.DateTimeFormat.LongTimePattern;
			try
			{
				AlfaStrArray timePattern = new AlfaStrArray(ci.DateTimeFormat.LongTimePattern, ci.DateTimeFormat.TimeSeparator);
				pattern = timePattern[0] + ci.DateTimeFormat.TimeSeparator + timePattern[1];
			}
			catch { }
			return pattern;
        }
        private void AddEmbededScripts()
		{
            // Creates the client object with the variable name and element ID, then sets its
            // prompt to include the same pattern shown as the placeholder.
            string initScript = JsVarName + " = new TimePicker(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;
			CultureInfo ci = owner.App.ModelSource.GetMMCultureInfo();
			initScript += JsVarName + ".invalidInputPrompt = \"" + Tr.Translate("Invalid input. Please input time as follows:") + " " + GetTimePattern(ci) + ".\";";
			owner.AddContentObject("", null, initScript);
		}

		#endregion Private methods
	}
}
