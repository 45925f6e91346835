/*
 * Describes how an indicator is shown: a list of icons, each covering a value range.
 * SetIconsFromText parses the icon text, and GetIndicatorPicture and GetIndicatorPictureCaption
 * pick an icon for a value. GetIconDataSet lays an icon group out as an editable grid, and
 * GetIconDataSetText writes the grid back in the same text form. GetTranslatedValue and
 * AdaptSemanticValueFromRange format semantic value texts, translating their text parts through
 * Tr.TranslateMM.
 */
using QuanoLix;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace AlfaCore {
    /// <summary>
    /// Defines how the indicator it is the visulization parttern: the icons and its ranges
    /// </summary>
    public class IndicatorVisualization {     
        /// <summary>
        /// With bCheckNumbers set, GetTranslatedValue uses this flag to return only the text part
        /// of a "number - text" value.
        /// </summary>
        protected bool bHideNumbers = false;

        public const string IndicatorTypeClassName = "IndicatorType";
        public const string IndicatorTypeRangeClassName = "IndicatorTypeRange";

        protected AlfaReference indTypeRef = AlfaReference.Empty;
        
        protected string name = "";
        protected string trName = "";
        protected string iconGroup = "";
        /// <summary>
        /// IndicatorTypeIcon entries in text order. Icon selection depends on this order.
        /// </summary>
        protected ArrayList icons = new ArrayList();

        public IndicatorVisualization() {
        }

        public ArrayList Icons { get { return icons; } }

        public AlfaReference IndTypeRef {
            get { return indTypeRef; }
            set { indTypeRef = value; }
        }
        
        
        public string Name {
            get { return name; }
            set { name = value; }
        }

        public string TranslatedName {
            get { return trName; }
            set { trName = value; }
        }


        public bool HideNumbers {
            get { return bHideNumbers; }
            set { bHideNumbers = value; }
        }

       

        public string NameInvariant { get; set; }

        /// <summary>
        /// Replaces all icons. Null or empty text leaves none. Each item is "picture:min:max" with
        /// an optional ":caption". Example: "green:0:50:Good" gives picture green for 0..50
        /// captioned Good. Items with fewer than three parts are skipped, and a fifth part means no
        /// caption is set. A bound that does not parse, such as the "x" written by
        /// GetIconDataSetText, stays open.
        /// </summary>
        public void SetIconsFromText(string aDef) {
            icons.Clear();
            if (string.IsNullOrEmpty(aDef)) {
                return;
            }
            AlfaStrArray arr = new AlfaStrArray();
            arr.Set(aDef);
            char[] charSeparators = new char[] { ':' };
            for (int i = 0; i < arr.Count; i++) {
                string[] values = arr[i].Split(charSeparators);
                if (values.Length >= 3) {
                    IndicatorTypeIcon icon = new IndicatorTypeIcon();
                    icon.picture = values[0];
                    if (Double.TryParse(values[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double val)) {
                        icon.minVal = val;
                    }
                    if (Double.TryParse(values[2], NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out val)) {
                        icon.maxVal = val;
                    }
                    if (values.Length == 4) {
                        icon.caption = values[3];
                    }
                    icons.Add(icon);
                }
            }
        }


        /// <summary>
        /// Builds one row per icon of the named group, in group order, and fills Min, Max and
        /// Caption from the first icon here with the same picture. Returns null for an empty or
        /// unknown group name. Icons here whose picture is not in the group do not appear.
        /// </summary>
        public AlfaDataSet GetIconDataSet(AlfaModelSource aMS, string anIconGroup) {
            if (anIconGroup == "") {
                return null;
            }
            AlfaIconGroupDef ig = aMS.ViewManager.GetIconGroupDef(anIconGroup);
            if (ig == null) {
                return null;
            }
            AlfaDataSet ds = new AlfaDataSet();
            ds.ModelSource = aMS;
            ds.AddColumn("Icon", AlfaValueType.String, false);
            ds.AddColumn("Min", AlfaValueType.Real, false);
            ds.AddColumn("Max", AlfaValueType.Real, false);
            ds.AddColumn("Caption", AlfaValueType.String, false);
            AlfaIconManager im = aMS.IconManager;

            bool bAggregation = false;
            IndicatorType it = null;
            // For an IndicatorType, each icon cell also carries a new IndicatorType with the same
            // name and evaluation type in Tag, and the bare picture name in Data.
            if (this is IndicatorType indType) {
                bAggregation = true;
                it = indType;
            }


            int iiCol = ds.GetColIndex("Icon");

            for (int i = 0; i < ig.Icons.Count; i++) {
                ds.AddEmptyRow();
                string pic = ig.Icons[i].Picture;
                AlfaIconType iconType = im.GetSvgOrDefaultIconType(pic);
                // The stored icon name gets a prefix for its icon type. GetIconDataSetText strips
                // it again through ParseIconFullName.
                ds.SetValue(ds.Count - 1, "Icon", AlfaIconManager.GetIconTypePrefix(iconType) + pic);
                if (bAggregation) {
                    AlfaDataSetCellInfo ci = ds.CreateCellInfo(ds.Count - 1, iiCol, true);
                    ci.Tag = new IndicatorType(it.Name, it.EvaluationType);
                    ci.Data = pic;
                }
                for (int j = 0; j < icons.Count; j++) {
                    IndicatorTypeIcon icon = (IndicatorTypeIcon)icons[j];
                    if (icon.picture == pic) {
                        // Open bounds stay empty cells and are not written as numbers.
                        if (icon.minVal != double.MinValue) {
                            ds.SetValue(ds.Count - 1, "Min", icon.minVal);
                        }
                        if (icon.maxVal != double.MaxValue) {
                            ds.SetValue(ds.Count - 1, "Max", icon.maxVal);
                        }
                        ds.SetValue(ds.Count - 1, "Caption", icon.caption);
                        break;
                    }
                }
            }
            ds.Info = new AlfaDataSetInfo();
            ds.Info.RowHeight = 23;
            ds.Info.ShowRowNumbers = false;
            ds.Info.CreateColInfo(Tr.Translate("Icon"), ds.Columns.IndexOf("Icon"), 22, true).SubType = AlfaDataSetColSubType.Icon;
            ds.Info.CreateColInfo(Tr.Translate("Min. Value"), ds.Columns.IndexOf("Min"), 15, false);
            ds.Info.CreateColInfo(Tr.Translate("Max. Value"), ds.Columns.IndexOf("Max"), 15, false);
            ds.Info.CreateColInfo(Tr.Translate("Caption"), ds.Columns.IndexOf("Caption"), 46, false);
            return ds;
        }



        /// <summary>
        /// Writes the grid back as "picture:min:max[:caption]" items. A Min or Max that reads as
        /// double.MinValue is written as "x", which SetIconsFromText fails to parse and so keeps
        /// open. Example: an icon named red, empty Min, Max 10 and no caption give "red:x:10".
        /// </summary>
        public static string GetIconDataSetText(AlfaDataSet ds) {
            if (ds == null || ds.Count == 0) {
                return "";
            }
            AlfaStrArray arr = new AlfaStrArray();
            for (int i = 0; i < ds.Count; i++) {
                string pic = AlfaIconManager.ParseIconFullName(ds.GetString(i, "Icon", false)).Item2 + ":";
                double minv = ds.GetReal(i, "Min");
                if (minv != double.MinValue) {
                    pic += minv.ToString(CultureInfo.InvariantCulture) + ":";
                } else { 
                    pic +="x:";
                }
                minv = ds.GetReal(i, "Max");
                if (minv != double.MinValue) {
                    pic += (minv.ToString(CultureInfo.InvariantCulture));
                } else { 
                    pic +="x";
                }
                string cap = ds.GetString(i, "Caption").Trim();
                if (cap != "") {
                    pic += ":" + cap;
                }
                arr.Add(pic);
            }
            return arr.ToString();
        }

        /// <summary>
        /// For a value, ranged icons are tested in list order with inclusive bounds, and the first
        /// match wins. An icon with both bounds open is kept only as a fallback. Example: with open
        /// A followed by B for 0..50, the value 20 gives B and 80 gives A. For double.MinValue, the
        /// first fully open icon is returned, or null if there is none.
        /// </summary>
        private IndicatorTypeIcon GetIndicatorIcon(double aVal) {
            //if val == nullvalue 
            if (aVal == double.MinValue) {
                return icons.Cast<IndicatorTypeIcon>().FirstOrDefault(ic => ic.minVal == double.MinValue && ic.maxVal == double.MaxValue);
            }

            IndicatorTypeIcon icon = null ;
            foreach (IndicatorTypeIcon ic in icons) {
                if (ic.minVal == double.MinValue && ic.maxVal == double.MaxValue) {
                    if (icon == null) {
                        icon = ic;
                    }
                } else if (aVal >= ic.minVal && aVal <= ic.maxVal) {
                    icon = ic;
                    break;
                }
            }
            return icon;
        
        }
        /// <summary>
        /// Returns an empty string when no icon matches.
        /// </summary>
        public string GetIndicatorPicture(double aVal) {
            var fIcon = this.GetIndicatorIcon(aVal);
            return fIcon?.picture ?? String.Empty;
        }

        public string GetIndicatorPictureCaption(double aVal) {
            var fIcon = this.GetIndicatorIcon(aVal);
            return fIcon?.caption ?? String.Empty;
        }

        public bool HasIcons() {
            return icons.Count> 0;
        }

        
        /// <summary>
        /// Digits, an optional sign first, and '.' or ',' only after a digit and before the last
        /// two characters. So "12.50" and "1,234" pass but "1.5" fails. An empty string returns
        /// true.
        /// </summary>
        protected static bool StringIsNumber(string aStr) {
            bool bDigits = false;
            for (int i = 0; i < aStr.Length; i++) {
                if (Char.IsDigit(aStr[i])) {
                    bDigits = true;
                } else {
                    if (i == 0 && (aStr[i] == '+' || aStr[i] == '-')) {
                        //It's OK
                    } else if (i>0 && i<(aStr.Length-2) && bDigits && (aStr[i] == '.' || aStr[i] == ',')) {
                        //It's OK
                    } else {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds display text from a semantic value and its number. With no usable semantic text,
        /// it shows the number formatted N2 in the current culture, but only if requested, or else
        /// returns "". Text without '-' is translated, unless it is exactly the number formatted N2
        /// in en-GB, which is then reformatted N2 in the current culture. For "number - text", the
        /// text after the first dash is translated in place, or returned alone when bCheckNumbers
        /// and HideNumbers are both set.
        /// </summary>
        public string GetTranslatedValue(string aSemValue, double aVal, bool showValueIfSemanticIsNull, bool bCheckNumbers = false) {
            //If value is like -0", translates to "-" + Tr.Translate("0")
            aSemValue = aSemValue.Trim();
            
            //if semantic value is null use the val
            string semanticValue;
            if (string.IsNullOrEmpty(aSemValue) || aVal == double.MinValue) {
                if (showValueIfSemanticIsNull && string.IsNullOrEmpty(aSemValue) && aVal != double.MinValue) {
                    try {
                        semanticValue = aVal.ToString("N2");
                    } catch (Exception) {
                        semanticValue = "";
                    }

                } else {

                    return "";
                }
            } else { 
                int iSep = aSemValue.IndexOf('-');
                if (iSep == -1) {
                    if (StringIsNumber(aSemValue)) {
                        // Example: 1234.5 gives "1,234.50" in en-GB. If aSemValue reads
                        // "1,234.50", the number is returned in current-culture N2 form.
                        CultureInfo culture = new CultureInfo("en-GB");
                        var strVal = aVal.ToString("N2", culture);
                        if (aSemValue == strVal) {
                            aSemValue = aVal.ToString("N2");
                            return aSemValue;
                        }
                    }
                    // Text that looks numeric but does not match the value is translated as well.
                    return Tr.TranslateMM(aSemValue);
                } else {
                    if (iSep < (aSemValue.Length - 2)) { //-0
                        bool bImageOnly = bCheckNumbers && this.bHideNumbers;
                        // Only the part after the first dash is examined. Any dashes after it are
                        // part of val.
                        string val = aSemValue.Substring(iSep + 1).Trim();
                        if (StringIsNumber(val)) { //It is a vale
                            return aSemValue;//---> don't need to be translated
                        } else {
                            string transVal = Tr.TranslateMM(val);
                            if (val.Equals(transVal)) {
                                if (bImageOnly) { //In case of a image indicator with image, shows the image if exists
                                    return val;
                                } else {
                                    return aSemValue;
                                }
                            } else { 
                                if (!bImageOnly) {
                                    return aSemValue.Replace(val, transVal);
                                } else {
                                    return transVal;
                                }
                            }
                        }
                    } else {
                        // A dash among the last two characters leaves the text untouched.
                        return aSemValue;
                    }
                }
            }
            return semanticValue;
        }

        /// <summary>
        /// Static variant of the dash handling in GetTranslatedValue, with these differences: null
        /// or empty text is returned as is, and numeric text without a dash is returned unchanged.
        /// A numeric part after the dash is returned alone, without the text before it.
        /// </summary>
        public static string AdaptSemanticValueFromRange(string aSemValue, bool bHideNumbers, bool bCheckNumbers) {
            if (string.IsNullOrEmpty(aSemValue)) {
                return aSemValue;
            }
            int iSep = aSemValue.IndexOf('-');
            if (iSep == -1) {
                if (StringIsNumber(aSemValue)) {
                    return aSemValue;
                }
                return Tr.TranslateMM(aSemValue);
            } else {
                // The first dash must come after other characters once spaces are removed. A text
                // such as "-5" or "-0-1" starts with a dash and is returned unchanged.
                if (aSemValue.Replace(" ", "").IndexOf('-') > 0) { //-0-1 is a real value
                    bool bImageOnly = bCheckNumbers && bHideNumbers;
                    string val = aSemValue.Substring(iSep + 1).Trim();
                    if (StringIsNumber(val)) { //It is a vale
                        return val;
                    } else {
                        string transVal = Tr.TranslateMM(val);
                        if (val.Equals(transVal)) {
                            if (bImageOnly) { //In case of a image indicator with image, shows the image if exists
                                return val;
                            } else {
                                return aSemValue;
                            }
                        } else {
                            if (!bImageOnly) {
                                return aSemValue.Replace(val, transVal);
                            } else {
                                return transVal;
                            }
                        }
                    }
                } else {
                    return aSemValue;
                }
            }
        }
    }
}
