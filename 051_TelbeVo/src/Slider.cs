/*
 * Renders a slider panel for a PresentationSlider as a table with two rows per data item. The
 * first row holds an optional lock icon, the name, a track with one or two draggable thumbs, a
 * value cell and an optional unit. The second row holds the range labels. CreateContent sizes the
 * columns from the items' ranges and units, copies the slider's settings onto the table as
 * attributes, builds each item's rows and finally registers a client Slider object under
 * "_slider_" plus the control ID. Any failure, including a missing slider or data set, replaces
 * the content with the error message.
 */
namespace TelbeVo
{
	using System;
	using System.Globalization;
	using System.Drawing;

	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using PrideRen.Html;

	public class Slider : ViewControl
	{
		/// <summary>
		/// Stays null when the presentation object is not a PresentationSlider, because the
		/// constructor swallows the failed cast.
		/// </summary>
		private PresentationSlider slObject = null;

		public Slider(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, aControl, "div")
		{
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("slider");

			alfaControl = aControl;

			try
			{
				slObject = (PresentationSlider)aControl.PresentationObject;
			}
			catch { }
		}

		public string JsVarName
		{
			get { return "_slider_" + ID; }
		}

		private string SliderOpenImgSrc => AlfaRunTimeEnv.GetGalleryIconFullPath("Slider_Open", AlfaIconType.Unknown);

		private string SliderLockedImgSrc => AlfaRunTimeEnv.GetGalleryIconFullPath("Slider_Locked", AlfaIconType.Unknown);

		public static void PutControlData(AlfaControl aControl, string dataString)
		{
			// A direct cast, so a control whose presentation object is another type throws
			// InvalidCastException here.
			PresentationSlider owc = (PresentationSlider)aControl.PresentationObject;

			owc.PutControlData(dataString);
		}

		public override void CreateContent(bool bInsertScript)
		{
			try
			{
				// A null slider reports the translated "Slider object not set." text; a slider
				// without data reports its own EmptyMessage.
				if (slObject?.DataSet == null)
					throw new Exception(slObject != null ? slObject.EmptyMessage : Tr.Translate("Slider object not set."));

				GenericControl mainTable = CreateControl("table");
				SetControlCustomProperties(mainTable);

				// Add Size style for slider bar;
				GenericControl colDiv = null;

				// Lock col (optional)
				if (slObject.IsLockable)
				{
					colDiv = mainTable.CreateControl("col");
					colDiv.Style["width"] = "20px";
				}

				// Name col
				colDiv = mainTable.CreateControl("col");

				// Bar col
				colDiv = mainTable.CreateControl("col");

				// Value col
				colDiv = mainTable.CreateControl("col");

				// Value column width in characters: at least 3, widened to the longest
				// invariant-culture min or max of any item, or fixed at 10 in Combined mode.
				int max_w = 3;

				if(slObject.Mode != PresentationSlider.SliderSetType.Combined)
				{
					for(int i = 0; i < slObject.DataSet.Count; i++)
					{
						var range = slObject.GetItemRange(i);

						int w = range.MinValue.ToString(CultureInfo.InvariantCulture).Length;

						if(w > max_w)
							max_w = w;

						w = range.MaxValue.ToString(CultureInfo.InvariantCulture).Length;

						if(w > max_w)
							max_w = w;
					}
				}
				else
					max_w = 10;

				// A range shows two values, so the width doubles plus 3; bounds 0..1000 give 4
				// characters, or 11 for a range.
				if(slObject.RangeType)
					max_w = max_w * 2 + 3;

				// 8px per character plus 8, so 11 characters give 96px and 4 give 40px; colDiv
				// here is the value column, the last one created.
				int wi = max_w * 8 + 8;
				colDiv.Style["width"] = wi.ToString(CultureInfo.InvariantCulture) + "px";

				// Units col (optional) need to calculate maximum length
				max_w = 0;
				for(int i = 0; i < slObject.DataSet.Count; i++)
				{
					string unit = slObject.GetItemUnit(i);

					int w = unit.Length;

					if(w  > max_w)
						max_w = w;
				}

				// The unit column is added only when some item has a non-empty unit, sized at 8px
				// per character of the longest plus 10, so "km/h" gives 42px.
				if(max_w > 0)
				{
					colDiv = mainTable.CreateControl("col");

					wi = max_w * 8 + 10;
					colDiv.Style["width"] = wi.ToString(CultureInfo.InvariantCulture) + "px";
				}


				for (int i = 0; i < slObject.DataSet.Count; i++)
				{
					CreateLiderItemRow(mainTable, i);
				}

				// The jsobj class and var_name are set only after every row has been built.
				AddClass("jsobj");
				Attributes["var_name"] = JsVarName;

				if(bInsertScript)
					AddEmbededScripts();
			}
			catch (Exception x)
			{
				AddClass("error");
				InnerText = x.Message;
			}
		}

		private void CreateLiderItemRow(GenericControl mainTable, int rowNum)
		{
			// Each item yields a value row and a range row; every cell added to the first gets a
			// matching cell in the second so the columns stay aligned.
			GenericControl vTrDiv = mainTable.CreateControl("tr");
			GenericControl rTrDiv = mainTable.CreateControl("tr");
			vTrDiv.Attributes["val-row"] = "";
			rTrDiv.Attributes["r-row"] = "";

			GenericControl tbDiv = null;

			if (slObject.IsLockable)
			{
				tbDiv = vTrDiv.CreateControl("td");
				rTrDiv.CreateControl("td");
				tbDiv.AddClass("sllck");

				GenericControl imgDiv = tbDiv.CreateControl("img");
				imgDiv.Attributes["src"] = SliderOpenImgSrc;
				// The handler receives the item's row number so the client can toggle that item's
				// lock.
				imgDiv.Attributes["onclick"] = JsVarName + ".LockClicked(" + rowNum.ToString(CultureInfo.InvariantCulture) + ")";
			}

			string description = "";
			tbDiv = vTrDiv.CreateControl("td");
			rTrDiv.CreateControl("td");
			tbDiv.AddClass("slname");

			description = Tr.TranslateMM(slObject.GetItemName(rowNum));
			tbDiv.InnerText = description;
			tbDiv.Attributes["title"] = description;

			// Slider track bar
			tbDiv = vTrDiv.CreateControl("td");
			GenericControl dtbDiv = rTrDiv.CreateControl("td");
			tbDiv.AddClass("slsl");

			GenericControl layoutRailDiv = tbDiv.CreateControl("div");
			layoutRailDiv.AddClass("sllay");


			// An empty div becomes the rail's first child, ahead of the thumbs.
			layoutRailDiv.CreateControl("div");

			// Range sliders get two thumbs, marked from and to; all others get one thumb marked s.
			if(slObject.RangeType)
			{
				GenericControl thumbDiv = CreateThumb(layoutRailDiv, rowNum);
				thumbDiv.Attributes["from"] = "";
				thumbDiv = CreateThumb(layoutRailDiv, rowNum);
				thumbDiv.Attributes["to"] = "";
			}
			else
			{
				GenericControl thumbDiv = CreateThumb(layoutRailDiv, rowNum);
				thumbDiv.Attributes["s"] = "";
			}

			dtbDiv.AddClass("slrangecell");

			// Add title here, but visible/invisible display will be  determined by css
			GenericControl gluingDiv = dtbDiv.CreateControl("div");

			// Item1 fills the left range label (_lrv) and Item2 fills the right one (_rrv).
			var rgStr = slObject.GetStringsForRangeValues(rowNum);

			GenericControl rvDiv = gluingDiv.CreateControl("div");
			rvDiv.Attributes["_lrv"] = "";
			rvDiv.InnerText = rgStr.Item1;

			rvDiv = gluingDiv.CreateControl("div");
			rvDiv.Attributes["_rrv"] = "";
			rvDiv.InnerText = rgStr.Item2;

			// Slider data value
			tbDiv = vTrDiv.CreateControl("td");
			dtbDiv = rTrDiv.CreateControl("td");
			// The value cell gets only its class; the server writes no text into it.
			tbDiv.AddClass("slval");

			// Slider unit
			string unit = slObject.GetItemUnit(rowNum);

			// Rows whose item has no unit end without a unit cell, even when the table has a unit
			// column.
			if(!string.IsNullOrEmpty(unit))
			{
				tbDiv = vTrDiv.CreateControl("td");
				dtbDiv = rTrDiv.CreateControl("td");
				tbDiv.AddClass("slunt");

				description = Tr.TranslateMM(unit);
				tbDiv.InnerText = description;
				tbDiv.Attributes["title"] = description;
			}
		}

		private GenericControl CreateThumb(GenericControl layoutDiv, int rowNum)
		{
			GenericControl thumbDiv = layoutDiv.CreateControl("div");
			thumbDiv.Attributes["rn"] = rowNum.ToString(CultureInfo.InvariantCulture);
			// rn ties the thumb to its item row, and the handler receives both the event and the
			// thumb element.
			thumbDiv.Attributes["onmousedown"] = JsVarName + ".OnThumbMouseDown(event, this)";

			string color = slObject.GetItemColor(rowNum);

			if(!string.IsNullOrEmpty(color))
				thumbDiv.Style["background-color"] = color + " !important";

			return thumbDiv;
		}

		private void SetControlCustomProperties(GenericControl mainTable)
		{
			// lockable and the initial locks are written only for lockable sliders, and range_type
			// only when RangeType is set.
			if (slObject.IsLockable)
			{
				mainTable.Attributes["lockable"] = "true";
				mainTable.Attributes["locks"] = slObject.GetInitLocksStr();
			}

			if(slObject.RangeType)
				mainTable.Attributes["range_type"] = "true";

			mainTable.Attributes["openlockimg"] = SliderOpenImgSrc; 
			mainTable.Attributes["closedlockimg"] = SliderLockedImgSrc;

			mainTable.Attributes["comparevalue"] = slObject.CompareValue.ToString(CultureInfo.InvariantCulture);
			mainTable.Attributes["namepartwidth"] = slObject.ItemNameWidthInPercent.ToString(CultureInfo.InvariantCulture);
			// browser will calculate width depedning on AutoFade, ShowValue, Locks, etc
			mainTable.Attributes["barwidth"] = "0";
			// The mode is written as the enum member's name.
			mainTable.Attributes["mode"] = slObject.Mode.ToString();
			mainTable.Attributes["values"] = slObject.GetValuesStr();
			mainTable.Attributes["ranges"] = slObject.GetRangesStr();
		}

		private void AddEmbededScripts()
		{
			string description = System.Environment.NewLine + JsVarName + " = new Slider(\"" + JsVarName + "\", \"" + ID + "\");" + System.Environment.NewLine;
			owner.AddContentObject("", null, description);
		}
	}
}
