using System;
using System.Globalization;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// One element of a diagram user item (a node of its toolbox diagram) bound to properties of
    /// the item's class: the property definition names one property or several, separated by
    /// commas ("Start" or "Owner,State"). The values are read from a data set row that holds those
    /// columns (as the data set's values), and the element shows them as text, as an image file
    /// name for visual elements, or as the icon of an icon element.
    /// </summary>
    public class UserItemPropDef
    {
        private readonly AlfaClass alfaClass;
        private readonly AlfaDiagramNodeBase item;
        private readonly string propertyDef;
        private readonly AlfaStrArray properties = new AlfaStrArray();

        public UserItemPropDef(AlfaClass aClass, AlfaDiagramNodeBase anItem, string aPropertyDef)
        {
            alfaClass = aClass;
            item = anItem;
            propertyDef = aPropertyDef ?? "";
            foreach (string part in propertyDef.Split(','))
            {
                string prop = part.Trim();
                if (prop.Length > 0)
                    properties.Adjoin(prop);
            }
        }

        /// <summary>An element bound to no class: the values come from a query's data set.</summary>
        public UserItemPropDef(AlfaDiagramNodeBase anItem, string aPropertyDef)
            : this(null, anItem, aPropertyDef)
        {
        }

        /// <summary>The class whose instances the item shows.</summary>
        public AlfaClass Class { get { return alfaClass; } }

        /// <summary>The element of the user item that shows the values (null for a decoration).</summary>
        public AlfaDiagramNodeBase Item { get { return item; } }

        /// <summary>The property definition as given.</summary>
        public string PropertyDef { get { return propertyDef; } }

        /// <summary>The property names of the definition, in order.</summary>
        public AlfaStrArray Properties { get { return properties; } }

        /// <summary>The property names of the definition, separated by commas.</summary>
        public string ShowString { get { return properties.ToCommaString(); } }

        /// <summary>Date and time values are shown in the short date and time format of the current culture.</summary>
        public bool ShortDateTimeFormat { get; set; }

        /// <summary>The node decoration the values are shown in, or null.</summary>
        public DecorationDescription Decoration { get; set; }

        /// <summary>Adds the properties of this definition to aProps, each once.</summary>
        public void GetShowProperties(AlfaStrArray aProps)
        {
            for (int i = 0; i < properties.Count; i++)
                aProps.Adjoin(properties[i]);
        }

        /// <summary>
        /// The values of the properties in the row aRow of aSet, in the order of the definition;
        /// null for a property the data set has no column for.
        /// </summary>
        public object[] GetImageValues(AlfaDataSet aSet, int aRow)
        {
            if (aSet == null || aRow < 0 || aRow >= aSet.Count)
                return new object[properties.Count];
            return GetImageValues(aSet, aSet[aRow]);
        }

        /// <summary>The values of the properties in aRow, a row of aSet (see the other overload).</summary>
        public object[] GetImageValues(AlfaDataSet aSet, AlfaDataSetRow aRow)
        {
            object[] values = new object[properties.Count];
            for (int i = 0; i < properties.Count; i++)
            {
                int col = aSet != null && aRow != null ? aSet.Columns.IndexOf(properties[i]) : -1;
                if (col != -1)
                    values[i] = aRow[col];
            }
            return values;
        }

        /// <summary>True when the element is an icon: its values name the icon it shows.</summary>
        public bool IsIconItem()
        {
            return item is AlfaDiagramIcon;
        }

        /// <summary>The icon name the values of the row aRow of aSet give ("" when none is set).</summary>
        public string GetIconValue(AlfaDataSet aSet, int aRow)
        {
            return GetImage(GetImageValues(aSet, aRow));
        }

        /// <summary>The icon name the values of aRow, a row of aSet, give ("" when none is set).</summary>
        public string GetIconValue(AlfaDataSet aSet, AlfaDataSetRow aRow)
        {
            return GetImage(GetImageValues(aSet, aRow));
        }

        /// <summary>The first reference the values hold (the object an active element navigates to), or null.</summary>
        public AlfaReference GetImageReference(object[] values)
        {
            if (values == null)
                return null;
            for (int i = 0; i < values.Length; i++)
            {
                AlfaReference aRef = values[i] as AlfaReference;
                if (values[i] is AlfaValue)
                {
                    AlfaRefArray refs = ((AlfaValue)values[i]).GetReferences();
                    aRef = refs != null && refs.Count > 0 ? refs[0] : null;
                }
                if (aRef != null && !aRef.IsEmpty)
                    return aRef;
            }
            return null;
        }

        /// <summary>True when any value is set: not null, not an empty text, not false, not an empty reference.</summary>
        public bool IsImageDefined(object[] values)
        {
            if (values == null)
                return false;
            for (int i = 0; i < values.Length; i++)
            {
                if (IsValueDefined(values[i]))
                    return true;
            }
            return false;
        }

        /// <summary>The defined values as text, separated by a blank (dates in the short format when ShortDateTimeFormat is set).</summary>
        public string GetImage(object[] values)
        {
            if (values == null)
                return "";
            string result = "";
            for (int i = 0; i < values.Length; i++)
            {
                if (!IsValueDefined(values[i]))
                    continue;
                string text = FormatValue(values[i]);
                if (text.Length == 0)
                    continue;
                result = result.Length == 0 ? text : result + " " + text;
            }
            return result;
        }

        private static bool IsValueDefined(object aValue)
        {
            if (aValue is AlfaValue)
                aValue = ((AlfaValue)aValue).Defined() ? ((AlfaValue)aValue).Datum : null;
            if (aValue == null || aValue is DBNull)
                return false;
            if (aValue is string)
                return ((string)aValue).Length > 0;
            if (aValue is bool)
                return (bool)aValue;
            if (aValue is AlfaReference)
                return !((AlfaReference)aValue).IsEmpty;
            if (aValue is DateTime)
                return (DateTime)aValue != DateTime.MinValue;
            return true;
        }

        private string FormatValue(object aValue)
        {
            if (aValue is AlfaValue)
            {
                AlfaValue val = (AlfaValue)aValue;
                if (!(val.Datum is DateTime))
                    return val.ToString();
                aValue = val.Datum;
            }
            if (aValue is DateTime)
            {
                DateTime dt = (DateTime)aValue;
                return ShortDateTimeFormat ? dt.ToString("g", CultureInfo.CurrentCulture) : dt.ToString(CultureInfo.CurrentCulture);
            }
            return Convert.ToString(aValue, CultureInfo.CurrentCulture) ?? "";
        }
    }
}
