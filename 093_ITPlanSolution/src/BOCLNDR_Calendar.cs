using System;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	/// <summary>
	/// Represents a handler of a DataSetPO object
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class BOCLNDR_Calendar : AlfaExecutable
	{
		/// <summary>
		/// The defaults white-on-red are kept only when no class settings exist; once overwritten
		/// they persist on this handler instance for later calls.
		/// </summary>
		private Color fColor = Color.White;
		private Color bColor = Color.Red;
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationCalendar anObject)
		{
			try
			{
				int curYear = Cntx.GetIntValue(anObject.BaseReference, "Year");
				// Int32.MinValue is the value returned for an unset Year; without a year the
				// calendar cannot be laid out, so nothing is shown.
				if (curYear == Int32.MinValue)
				{
					return;
				}
				anObject.Year = curYear;
				string calName = Cntx.GetStrValue(anObject.BaseReference, "Name") + "-" + curYear.ToString();
				anObject.Caption = calName;
				// The calendar allows only creation at the area level; each item below allows edit
				// and delete.
				anObject.ItemCategories.Set(new AlfaStrArray("CREATE", ","));
				AlfaSql sql = new AlfaSql("BlockoutCalendarItem", "Name,Date,Hint", "Date");
				sql.Where = string.Format("Calendar = '{0}'", anObject.BaseReference);
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				AlfaClassSettings clSettings = Cntx.GetClassSettings("BlockoutCalendarItem");
				anObject.AreaBackColor = null;
				if (clSettings != null)
				{
					fColor = clSettings.ForeColor;
					bColor = clSettings.BackColor;
					// A white or transparent class colour would make the highlighted area
					// invisible, so the area then keeps its default.
					if (clSettings.BackColor != Color.White && clSettings.BackColor != Color.Transparent)
					{
						anObject.AreaBackColor = bColor;
					}
				}
				AlfaReference selectedItemRef = AlfaReference.Empty;
				for (int i = 0; i < ds.Count; i++)
				{
					DateTime itemDate = ds.GetDate(i, "Date");
					string itemName = ds.GetString(i, "Name");
					string itemHint = ds.GetString(i, "Hint");
					AlfaCalendarItem calItem = new AlfaCalendarItem(ds[i].Reference, itemDate, itemName, itemHint);
					anObject.Items.Add(calItem);
					calItem.BackColor = bColor;
					calItem.TextColor = fColor;
					calItem.Categories.Set(new AlfaStrArray("EDIT,DELETE", ","));
					// Checks whether the previously selected item still exists after the reload;
					// only the first match is taken.
					if (selectedItemRef.IsEmpty && anObject.SelectedItem != null && calItem.Reference.Equals(anObject.SelectedItem.Reference))
					{
						selectedItemRef = anObject.SelectedItem.Reference;
					}
				}
				// If the selected item is gone, for example after deletion, the selection falls
				// back to its date so the user stays on the same day.
				if (selectedItemRef.IsEmpty && anObject.SelectedItem != null)
				{
					anObject.SetSelection(anObject.DateAsString(anObject.SelectedItem.Date));
				}
				CreateLegend(anObject);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		private void CreateLegend(AlfaPresentationObject anObject)
		{
			// The legend group has no title; the single entry uses the same back colour as the
			// items, so it must run after the colours are read.
			AlfaPOLegendGroup gr = anObject.CreateLegend().CreateGroup(SolTr.Translate(""));
			gr.Layout = AlfaPOLegendLayoutType.Horizontal;
			gr.ColumnCount = 2;
			gr.CreateRectangle(SolTr.Translate("Blockout day"), bColor);
		}


		/// <summary>
		/// Executes when the DataSetPO object is going to create an object instance
		///  Sets the calendar date of the new Calendar item to the date selected in calendar table and 
		///  sets the Calendar relation with the current Calendar instance.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationCalendar anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// DateTime.MinValue means no day is selected; an item cannot be created without a
				// date.
				if (anObject.SelectedDate == DateTime.MinValue)
				{
					throw new AlfaSolutionException(SolTr.Translate("Specify a date that has not been selected."));
				}
				anInfo.Instance.PutValue("Calendar", anObject.BaseReference);
				anInfo.Instance.PutValue("Date", anObject.SelectedDate);
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when the DataSetPO object is going to add an object that already exists.
		///// If anInfo.Name = "CopyItems" 
		///// Copies the calendar items of the source calendar to the destination calendar. 
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationCalendar anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CopyItems")
				{
					BlockoutCalendarManager calManager = new BlockoutCalendarManager(Cntx);
					// The calendar chosen in the selector, anInfo.Reference, is the source; the
					// current calendar is the target.
					calManager.CopyCalendarItems(anInfo.Reference, anObject.BaseReference);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when actions assigned to the DataSetPO object are executed.
		/// If anInfo.Name = "ClearCalendar" - Clears all calendar items of the current calendar. 
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationCalendar anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ClearCalendar")
				{
					BlockoutCalendarManager calManager = new BlockoutCalendarManager(Cntx);
					// Removes every item of this calendar, not only the selected one.
					calManager.ClearCalendar(anObject.BaseReference);
				}
			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}

		/// <summary>
		/// Executes when a selector is shown.
		/// If anInfo.Name = "CopyItems" 
		/// Sets the where condition "Year = {current calendar year}" in the model source selector (class BlockoutCalendar), so that only the instance with the same year of the current instance will be shown.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "CopyItems")
				{
					//Here we show source calendars of the same year only.
					int calYear = Cntx.GetIntValue(anObject.BaseReference, "Year");
					// Limits the selector to calendars of the same year so copied items fall into
					// the target year.
					string whereCond = string.Format("Year = {0}", calYear);
					anInfo.SelectorInfo.AddClassSql("BlockoutCalendar", whereCond);
				}

			}
			catch (Exception exc)
			{
				anObject.ErrorState.Set(exc);
			}
		}
	} // end class BOCLNDR_Calendar
} // end namespace
