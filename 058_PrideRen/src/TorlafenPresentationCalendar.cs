/*
 * Models a calendar view as a list of dated items with a single selection, which is either one
 * item or a bare date. The selection is written to a string, either an item reference or "D:" plus
 * the year, month and day. That string is kept in per-calendar solution settings and parsed back
 * when data is rescanned. CreateItemsHash groups the loaded items by date for lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObdaLix;
using QuanoLix;
using AlfaCore;
using System.Drawing;
using System.Globalization;
namespace PrideRen
{
    /// <summary>
    /// Summary description for TorlafenPresentationCalendar.
    /// </summary>
    public class AlfaPresentationCalendar : AlfaPresentationObject
    {
        public AlfaPresentationCalendar(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
        }

        /// <summary>
        /// Set by SetSelection or the SelectedItem setter. When it is non-null, it takes priority
        /// over selectedDate in every selection query.
        /// </summary>
        AlfaCalendarItem selectedItem;

        /// <summary>
        /// Emptied at the start of each GetObjectData call. It is searched by date and by reference
        /// when a selection is resolved.
        /// </summary>
        List<AlfaCalendarItem> items = new List<AlfaCalendarItem>();
        public List<AlfaCalendarItem> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Starts at int.MinValue, and only the Year property changes it.
        /// </summary>
        int year = int.MinValue;
        public int Year
        {
            get
            {
                return year;
            }
            set
            {
                year = value;
            }

        }


        bool bShadow = true;
        public bool Shadow
        {
            get
            {
                return bShadow;
            }
            set
            {
                bShadow = value;
            }
        }

        int areaMargin = 20;
        public int AreaMargin
        {
            get
            {
                return areaMargin;
            }
            set
            {
                areaMargin = value;
            }
        }

        Color? areaBackColor = Color.AntiqueWhite;

        public Color? AreaBackColor
        {
            get
            {
                return areaBackColor;
            }
            set
            {
                areaBackColor = value;
            }
        }

        int columns = 3;
        public int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }

        /// <summary>
        /// Categories reported for a date-only selection, when no item backs the chosen day.
        /// </summary>
        AlfaStrArray itemCategories = new AlfaStrArray();
        public AlfaStrArray ItemCategories
        {
            get
            {
                return itemCategories;
            }
        }

        public AlfaCalendarItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
            }
        }

        /// <summary>
        /// DateTime.MinValue means that no date is selected. HasSelection and the selection getters
        /// test against it.
        /// </summary>
        DateTime selectedDate = DateTime.MinValue;

        public DateTime SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set { selectedDate = value; }
        }


        /// <summary>
        /// Rescans by clearing, reloading data and then restoring the saved selection. The restore
        /// runs only when HasSelection is false after the reload, so an existing selection is not
        /// replaced by the stored one.
        /// </summary>
        protected override void RescanInternal()
        {
            bRescaned = true;
            Clear();

            GetObjectData();
            if (!HasSelection)
            {
                RestoreRunTimeSettings();
            }
        }

        public override bool GetObjectData()
        {
            // The items list is emptied before the base reload runs, and the export button is
            // removed after it.
            items.Clear();
            bool ret = base.GetObjectData();
            RemoveExportButton();
            return ret;
        }
        #region Selection

        /// <summary>
        /// Resets both parts of the selection first. Empty input therefore leaves nothing selected
        /// and returns without raising OnSelectionCommited. A "D:" string selects that date and
        /// also selects the item on that date, but only if the item has a non-empty reference. Any
        /// other string is treated as a reference. OnSelectionCommited is raised even when no item
        /// matches.
        /// </summary>
        public void SetSelection(string aSel)
        {
            selectedItem = null;
            selectedDate = DateTime.MinValue;
            if (string.IsNullOrEmpty(aSel))
            {
                return;
            }
            if (aSel.StartsWith("D:"))
            {
                selectedDate = ParseDate(aSel);
                AlfaCalendarItem item = items.Find(i => i.Date == selectedDate);
                if (item != null && !AlfaReference.IsNullOrEmpty(item.Reference))
                {
                    selectedItem = item;
                }
            }
            else
            {
                AlfaReference r = new AlfaReference(aSel);
                selectedItem = FindItemByReference(r);
            }
            OnSelectionCommited();
        }

        /// <summary>
        /// Returns the first item whose reference equals the given one, or null if none matches.
        /// </summary>
        AlfaCalendarItem FindItemByReference(AlfaReference aRef)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Reference.Equals(aRef))
                    return items[i];
            }
            return null;
        }


        /// <summary>
        /// An item selection yields its reference with the item's own categories. A date-only
        /// selection yields an empty reference with itemCategories, and no selection yields an
        /// empty array.
        /// </summary>
        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray res = new POSelectionArray();
            if (selectedItem != null)
            {
                res.Add(new POSelection(selectedItem.Reference, selectedItem.Categories));
            }
            else if (selectedDate != DateTime.MinValue)
            {
                res.Add(new POSelection(AlfaReference.Empty, itemCategories));
            }
            return res;
        }


        /// <summary>
        /// Only a selected item with a non-empty reference is returned. A date-only selection gives
        /// an empty array.
        /// </summary>
        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray arr = new AlfaRefArray();
            if (selectedItem != null)
            {
                AlfaReference r = selectedItem.Reference;
                if (!r.IsEmpty)
                {
                    arr.Add(r);
                }
            }
            return arr;
        }
        public bool HasSelection
        {
            get
            {
                return selectedItem != null
                    || selectedDate != DateTime.MinValue;
            }
        }

        /// <summary>
        /// Produces the string that SetSelection accepts back: the item's reference text, or the
        /// date through DateAsString, or an empty string when nothing is selected.
        /// </summary>
        public string GetSelectionAsString()
        {
            if (selectedItem != null)
            {
                return selectedItem.Reference.ToString();
            }
            else if (selectedDate != DateTime.MinValue)
            {
                return DateAsString(selectedDate);
            }
            return "";
        }


        /// <summary>
        /// Month and day have no zero padding, so month 3 and day 5 are written as "3" and "5".
        /// </summary>
        public string DateAsString(DateTime aDate)
        {
            return "D:" + aDate.Year.ToString() + "-" +
                aDate.Month.ToString() + "-" +
                aDate.Day.ToString();
        }

        /// <summary>
        /// Strips the "D:" prefix and parses the rest with a custom culture. Input without the
        /// prefix, or any text that fails to parse, returns DateTime.MinValue, which callers read
        /// as no date selected.
        /// </summary>
        public DateTime ParseDate(string aDateStr)
        {
            if (aDateStr.StartsWith("D:"))
            {
                aDateStr = aDateStr.Substring(2);
                System.Globalization.CultureInfo dtCultureInfo = new CultureInfo(0x7F);
                dtCultureInfo.DateTimeFormat = new System.Globalization.DateTimeFormatInfo();
                dtCultureInfo.DateTimeFormat.ShortDatePattern = "yyyy-mm-dd";
                if (DateTime.TryParse(aDateStr, dtCultureInfo, DateTimeStyles.None, out DateTime dt))
                {
                    return dt;
                }                
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Reuses any settings object already stored under this calendar's key and only overwrites
        /// its Selection, so its other fields are kept.
        /// </summary>
        public override void SaveRunTimeSettings()
        {
            string key = CalendarWebSettings.CreateHashKey(this);
            CalendarWebSettings settings = ms.Solution.GetSettings(key) as CalendarWebSettings;
            if (settings == null)
            {
                settings = new CalendarWebSettings();
            }
            settings.Selection = GetSelectionAsString();            
            ms.Solution.SetSettings(key, settings);
        }
        /// <summary>
        /// Does nothing if no settings are stored or the stored selection is empty. Otherwise it
        /// replays the string through SetSelection, which raises OnSelectionCommited.
        /// </summary>
        public override void RestoreRunTimeSettings()
        {
            string key = CalendarWebSettings.CreateHashKey(this);
            CalendarWebSettings settings = ms.Solution.GetSettings(key) as CalendarWebSettings;
            if (settings == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(settings.Selection))
            {
                SetSelection(settings.Selection);
            }
        }




        #endregion

        /// <summary>
        /// Keys are item dates, and each value is one item or a list of items. For three items on
        /// the same day, the first is stored alone. The second replaces it with a two-item list,
        /// and the third is appended to that list. Callers must check the type of each value.
        /// </summary>
        public Hashtable CreateItemsHash()
        {
            Hashtable result = new Hashtable();
            for (int i = 0; i < items.Count; i++)
            {
                object datehash = result[items[i].Date];
                if (datehash == null)
                {                    
                    result[items[i].Date] = items[i];
                }
                else if (datehash is AlfaCalendarItem)
                {
                    List<AlfaCalendarItem> li = new List<AlfaCalendarItem>();                    
                    li.Add(datehash as AlfaCalendarItem); // add the old one
                    li.Add(items[i]); // now the new one
                    result[items[i].Date] = li;
                }
                else if (datehash is List<AlfaCalendarItem>)
                {
                    (datehash as List<AlfaCalendarItem>).Add(items[i]);
                }
            }
            return result;

        }

    }
}
