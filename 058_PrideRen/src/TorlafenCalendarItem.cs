/*
 * Plain data item for a calendar. It holds an object reference, a date, a name and a hint, plus
 * display attributes (background and text colors, bold, selected) and a list of category strings.
 */
using System;
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
    public class AlfaCalendarItem
    {
        private bool bBold = false;
        private bool bSelected = false;
        private AlfaReference reference = AlfaReference.Empty;
        /// <summary>
        /// With the parameterless constructor the date stays DateTime.MinValue, the name and hint
        /// stay empty and the reference stays empty.
        /// </summary>
        private DateTime date = DateTime.MinValue;
        private string name = "";
        private string hint = "";
        /// <summary>
        /// Items are drawn with black text on light blue unless these colors are changed.
        /// </summary>
        private Color backColor = Color.LightBlue;
        private Color textColor = Color.Black;
        private AlfaStrArray categories = new AlfaStrArray();

        public AlfaCalendarItem()
        {
        }

        /// <summary>
        /// Sets only the identifying data. Colors, bold, selection and categories keep their
        /// defaults.
        /// </summary>
        public AlfaCalendarItem(AlfaReference aRef, DateTime aDate, string aName, string aHint)
        {
            reference = aRef;
            date = aDate;
            name = aName;
            hint = aHint;
        }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public bool Bold
        {
            get { return bBold; }
            set { bBold = value; }
        }

        public bool IsSelected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }

        /// <summary>
        /// There is no setter, so callers fill the list created with the item instead of replacing
        /// it.
        /// </summary>
        public AlfaStrArray Categories
        {
            get { return categories; }
        }
    }
}
