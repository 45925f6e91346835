/*
 * Holds UI style attributes as strings tagged with a value type and shows them in a property grid.
 * UIStyleAttributeSupport keeps one attribute's value as text and converts it to and from
 * integers, HTML color strings, image paths and AlfaValue objects. UIStyleAttributeDictionary
 * assigns the technical names P_1, P_2 and so on, and the resulting dictionary feeds
 * UIStyleAttributeContainer, which reads and writes values by technical name.
 * UIStyleAttributeDictionaryDescriptor builds one UIStyleAttributeDescriptor per key and is its
 * own BaseObject. So a grid edit goes from the descriptor's SetValue to the owner's ChangeMember,
 * back to SetValueInternal, and then into the container's typed setters. Each attribute's TechName
 * must equal its dictionary key, so the technical dictionary has to exist before any descriptor is
 * built.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using static System.ComponentModel.TypeConverter;

namespace PrideRen
{
    /// <summary>
    /// One style attribute: Value is the only storage, and an empty string means unset for both
    /// integers and colors.
    /// </summary>
    public class UIStyleAttributeSupport
    {
        public AlfaReference Reference { get; set; }
        public string Name { get; set; }
        public string TechName { get; set; }
        public UIStyleAttributeValueType Type { get; set; }
        public string RawType { get; set; }
        public string Value { get; set; }
        public AlfaReference Style { get; set; }
        public object ControlInfo { get; set; } = "";   // dsg browser

        /// <summary>
        /// Starts from a string value, so Color, Image and any other type come back as
        /// AlfaStrValue. Int goes through GetInteger, so a blank or unparsable Value gives
        /// AlfaIntValue(int.MinValue), while "15" gives AlfaIntValue(15).
        /// </summary>
        public AlfaValue GetAlfaValue()
        {
            AlfaValue ret = new AlfaStrValue(Value);
            switch(Type)
            {
                case UIStyleAttributeValueType.String:
                    ret = new AlfaStrValue(Value);
                    break;
                case UIStyleAttributeValueType.Int:
                    ret = new AlfaIntValue(GetInteger());
                    break;
                case UIStyleAttributeValueType.Color:
                    break;
                case UIStyleAttributeValueType.Image:
                    break;
            }
            return ret;
        }
        /// <summary>
        /// An undefined value clears the attribute whatever its Type. Otherwise aValue must be the
        /// subclass that matches Type: AlfaIntValue for Int, and AlfaStrValue for String, Color and
        /// Image.
        /// </summary>
        public void SetAlfaValue(AlfaValue aValue)
        {
            if (!aValue.Defined())
            {
                Value = "";
                return;
            }
            switch (Type)
            {
                case UIStyleAttributeValueType.String:
                    string s = (aValue as AlfaStrValue).Datum;
                    SetString(s);
                    break;
                case UIStyleAttributeValueType.Int:
                    int i = (aValue as AlfaIntValue).Datum;
                    SetInteger(i);
                    break;
                case UIStyleAttributeValueType.Color:
                case UIStyleAttributeValueType.Image:
                    string v = (aValue as AlfaStrValue).Datum;
                    SetString(v);
                    break;
            }
        }
        /// <summary>
        /// Only the text before the first ':' is parsed as the enum name. For example, "Color:xyz"
        /// sets Type to Color and keeps the whole string in RawType. If the parse fails, both Type
        /// and RawType keep their previous values.
        /// </summary>
        public void SetType(string aRawType)
        {
            AlfaStrArray tokenArr = new AlfaStrArray(aRawType, ':');
            if (tokenArr.Count > 0)
            {
                if (Enum.TryParse(tokenArr[0],out UIStyleAttributeValueType res))
                {
                    Type = res;
                    RawType = aRawType;
                }
            }
        }
        /// <summary>
        /// Int returns a boxed int, which is int.MinValue when unset. The other three types return
        /// the raw string, and enum values outside these cases return an empty string.
        /// </summary>
        public object GetValue()
        {
            switch (Type)
            {
                case UIStyleAttributeValueType.String:
                    return (object)Value;
                case UIStyleAttributeValueType.Int:
                    return (object)GetInteger();
                case UIStyleAttributeValueType.Color:
                case UIStyleAttributeValueType.Image:
                    return (object)Value;
                default:
                    return "";
            }
        }
        /// <summary>
        /// int.MinValue is the "no value" marker and is stored as "". That makes it round-trip:
        /// SetInteger(int.MinValue) stores "", and GetInteger then returns int.MinValue. The
        /// invariant culture keeps stored numbers such as "-5" free of culture-specific signs or
        /// separators.
        /// </summary>
        public void SetInteger(int aValue)
        {
            if(aValue == int.MinValue)
            {
                Value = "";
                return;
            }
            Value = aValue.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Blank or non-integer text maps to the int.MinValue marker. For example, "42" gives 42,
        /// while "4.2" and "abc" give int.MinValue.
        /// </summary>
        public int GetInteger()
        {
            int ret = int.MinValue;
            if (!string.IsNullOrWhiteSpace(Value))
            {
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int k))
                {
                    ret = k;
                }
            }
            return ret;
        }
        /// <summary>
        /// Calls ToString on aValue, so a null argument throws NullReferenceException instead of
        /// clearing the value.
        /// </summary>
        public void SetString(string aValue)
        {
            Value = aValue.ToString();
        }
        public string GetString()
        {
            return Value;
        }

        /// <summary>
        /// Color.Empty means unset and is stored as "". ColorTranslator.ToHtml writes named colors
        /// by name (Color.Red becomes "Red") and other colors as #RRGGBB, dropping alpha. Only
        /// Color.Empty itself counts as empty; a transparent FromArgb color is not equal to it.
        /// </summary>
        public void SetColor(Color aValue)
        {
            if(aValue == Color.Empty)
            {
                Value = "";
                return;
            }
            Value = System.Drawing.ColorTranslator.ToHtml(aValue);
        }
        /// <summary>
        /// Any parse exception from FromHtml is swallowed, so blank or unreadable text gives
        /// Color.Empty, the same as unset.
        /// </summary>
        public Color GetColor()
        {
            Color ret = Color.Empty;
            if (!string.IsNullOrWhiteSpace(Value))
            {
                try
                {
                    ret = ColorTranslator.FromHtml(Value);
                }
                catch
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// Icons have no format of their own and are stored exactly like strings.
        /// </summary>
        public void SetIcon(string aValue)
        {
            SetString(aValue);
        }
        public string GetIcon()
        {
            return GetString();
        }
        /// <summary>
        /// Unlike the container's SetValue, Int here needs a boxed int; a string such as "5" makes
        /// the cast throw InvalidCastException. For String, Color and Image, the as-cast hands any
        /// non-string on to SetString as null.
        /// </summary>
        public void SetValue(object aValue)
        {
            if (aValue == null)
            {
                Value = "";
                return;
            }
            switch (Type)
            {
                case UIStyleAttributeValueType.String:
                    string s = aValue as string;
                    SetString(s);
                    break;
                case UIStyleAttributeValueType.Int:
                    int i = (int)aValue;
                    SetInteger(i);
                    break;
                case UIStyleAttributeValueType.Color:
                case UIStyleAttributeValueType.Image:
                    string v = aValue as string;
                    SetString(v);
                    break;
            }
        }
    }

    /// <summary>
    /// Grid property for one attribute. It reads and writes through the container when the owner's
    /// BaseObject is a UIStyleAttributeContainer, and otherwise goes to the attribute directly,
    /// which gives different value types for Int.
    /// </summary>
    public class UIStyleAttributeDescriptor : AlfaMemberDescriptor
    {
        private UIStyleAttributeSupport attr;
        /// <summary>
        /// attr must be set before CreateMemberAttribute runs because that method reads it.
        /// category then copies the group, which is always "Common".
        /// </summary>
        public UIStyleAttributeDescriptor(IAlfaObjDescriptor anOwner, string anId,
                             string aGetter, UIStyleAttributeSupport anAttr) : base(anOwner, anId, aGetter)
        {
            attr = anAttr;
            CreateMemberAttribute();
            category = attribute.Group;
        }
        /// <summary>
        /// The display name and technical name come from the attribute. Color gets the color
        /// editor, and Image gets a file dialog limited to existing files with the supported image
        /// extensions, joined by commas. String and Int keep the default editor.
        /// </summary>
        protected void CreateMemberAttribute()
        {
            attribute = new AlfaDMemberAttribute(attr.Name,attr.TechName);
            attribute.Group = "Common";
            switch (attr.Type)
            {
                case UIStyleAttributeValueType.Color:
                    attribute.DesignEditorType = AlfaPropGridEditorTypes.ColorEditor;
                    break;
                case UIStyleAttributeValueType.Image:
                    attribute.DesignEditorType = AlfaPropGridEditorTypes.OpenFileDialog;
                    attribute.FileMustExist = true;
                    attribute.FileFilter = UIThemeUtility.GetSupportedImageExtensionTypes().ToCommaString();
                    break;
            }
        }

        /// <summary>
        /// On the container path, Int comes back as a string ("" when unset), which matches
        /// PropertyType. On the direct path, Int comes back as a boxed int from
        /// UIStyleAttributeSupport.GetValue.
        /// </summary>
        public override object GetValue(object component)
        {
            if (owner.BaseObject is UIStyleAttributeContainer)
            {
                return (owner.BaseObject as UIStyleAttributeContainer).GetValue(attr);
            }
            return attr.GetValue();
        }

        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// An edit equal to the current value does nothing, so no change event is raised; for
        /// example "12" over "12" is skipped. The owner decides whether the change is accepted. A
        /// refusal throws the translated "Invalid value" message, and acceptance fires the owner's
        /// change event with the old and new values.
        /// </summary>
        public override void SetValue(object component, object aVal)
        {
            var oldValue = GetValue(component);
            if (oldValue.Equals(aVal))
            {
                return;     // new value is equal to old value, do nothing
            }
            if (owner.ChangeMember(this, aVal))
            {
                owner.CallOnMemberChangeEvent(this, oldValue, aVal);
                return;
            }
            throw new PrideRenException(Tr.Translate("Invalid value"));
        }

        /// <summary>
        /// Uses the same routing as GetValue, so a value read from one path is written back through
        /// that same path.
        /// </summary>
        public override void SetValueInternal(object aVal)
        {
            if (owner.BaseObject is UIStyleAttributeContainer)
            {
                (owner.BaseObject as UIStyleAttributeContainer).SetValue(attr, aVal);
                return;
            }
            attr.SetValue(aVal);
        }

        public override Type PropertyType
        {
            get
            {
                return GetPropertyType(attr);
            }
        }

        public override string DisplayName
        {
            get
            {
                return attr.Name;
            }
        }

        /// <summary>
        /// Every attribute can be edited, and the setter ignores assignments.
        /// </summary>
        public override bool IsEditable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Only Color is exposed as System.Drawing.Color. Int is exposed as string, so the grid
        /// edits text and UIStyleAttributeContainer.SetInteger parses it. Any enum value not listed
        /// falls back to string.
        /// </summary>
        private static Type GetPropertyType(UIStyleAttributeSupport anAttr)
        {
            Type valType = typeof(string);
            switch (anAttr.Type)
            {
                case UIStyleAttributeValueType.Color:
                    valType = typeof(Color);
                    break;
                case UIStyleAttributeValueType.Int:
                    valType = typeof(string);
                    break;
                case UIStyleAttributeValueType.String:
                    valType = typeof(string);
                    break;
                case UIStyleAttributeValueType.Image:
                    valType = typeof(string);
                    break;
            }
            return valType;
        }
    }

    public class UIStyleAttributeDictionary : Dictionary<string, UIStyleAttributeSupport>
    {
        public UIStyleAttributeDictionary() : base()
        {
        }
        /// <summary>
        /// Numbers the attributes in the order Values enumerates them, so three entries give P_1,
        /// P_2 and P_3. It sets TechName on the same attribute objects the source dictionary holds,
        /// so both dictionaries share instances. Calling it again renumbers everything starting
        /// from P_1.
        /// </summary>
        public UIStyleAttributeDictionary CreateTechDictionary()
        {
            UIStyleAttributeDictionary ret = new UIStyleAttributeDictionary();
            string pref = "P";
            int no = 1;
            foreach (var x in Values)
            {
                string tech = pref + "_" + no.ToString(CultureInfo.InvariantCulture);
                x.TechName = tech;
                no++;
                ret.Add(tech, x);
            }
            return ret;
        }
    }

    /// <summary>
    /// Every accessor looks up the attribute by technical name. An unknown name is ignored on set
    /// and gives "", an empty string or Color.Empty on get.
    /// </summary>
    public class UIStyleAttributeContainer
    {
        /// <summary>
        /// The initial empty dictionary is replaced by whatever the constructor receives.
        /// </summary>
        protected UIStyleAttributeDictionary techDict = new UIStyleAttributeDictionary();

        public UIStyleAttributeContainer(UIStyleAttributeDictionary aTechDict)
        {
            techDict = aTechDict;
        }
        /// <summary>
        /// Returns null when no attribute has that key.
        /// </summary>
        public UIStyleAttributeSupport GetAttribute(string aName)
        {
            if (techDict.TryGetValue(aName, out var res))
            {
                return res;
            }
            return null;
        }
        /// <summary>
        /// The return types match UIStyleAttributeDescriptor.PropertyType: Color for Color, and
        /// string for Int, String and Image.
        /// </summary>
        public object GetValue(UIStyleAttributeSupport anAttr)
        {
            switch (anAttr.Type)
            {
                case UIStyleAttributeValueType.Color:
                    return GetColor(anAttr.TechName);
                case UIStyleAttributeValueType.Int:
                    return GetInteger(anAttr.TechName);
                case UIStyleAttributeValueType.String:
                    return GetString(anAttr.TechName);
                case UIStyleAttributeValueType.Image:
                    return GetString(anAttr.TechName);
                default:
                    return "";
            }
        }
        /// <summary>
        /// null clears the value for any Type, because SetString with "" empties Value. Color needs
        /// a boxed Color, or the cast throws. Int needs its text form, which matches the string
        /// property type the grid uses.
        /// </summary>
        public void SetValue(UIStyleAttributeSupport anAttr, object aValue)
        {
            if (aValue == null)
            {
                SetString(anAttr.TechName, "");
                return;
            }
            switch (anAttr.Type)
            {
                case UIStyleAttributeValueType.Color:
                    Color c = (Color)aValue;
                    SetColor(anAttr.TechName, c);
                    break;
                case UIStyleAttributeValueType.Int:
                    string i = aValue as string;
                    SetInteger(anAttr.TechName, i);
                    break;
                case UIStyleAttributeValueType.String:
                    string s = aValue as string;
                    SetString(anAttr.TechName, s);
                    break;
                case UIStyleAttributeValueType.Image:
                    string v = aValue as string;
                    SetString(anAttr.TechName, v);
                    break;
            }
        }
        /// <summary>
        /// Blank text becomes the int.MinValue marker and is stored as "". Non-blank text goes
        /// through int.Parse with the current culture, so "12a" throws FormatException and
        /// "99999999999" throws OverflowException. An unknown name skips parsing entirely.
        /// </summary>
        public void SetInteger(string aName, string aValue)
        {
            if (techDict.TryGetValue(aName, out var res))
            {
                int iVal = int.MinValue;
                if(!string.IsNullOrWhiteSpace(aValue))
                {
                    iVal = int.Parse(aValue);
                }
                res.SetInteger(iVal);
            }
        }
        /// <summary>
        /// The int.MinValue marker is returned as "". Other values are formatted with the current
        /// culture, so a stored "7" comes back as "7".
        /// </summary>
        public string GetInteger(string aName)
        {
            string ret = "";
            if (techDict.TryGetValue(aName, out var res))
            {
                int val = res.GetInteger();
                if(val != int.MinValue)
                {
                    ret = val.ToString();
                }
            }
            return ret;
        }
        public void SetString(string aName, string aValue)
        {
            if (techDict.TryGetValue(aName, out var res))
            {
                res.SetString(aValue);
            }
        }
        public string GetString(string aName)
        {
            string val = "";
            if (techDict.TryGetValue(aName, out var res))
            {
                val = res.GetString();
            }
            return val;
        }
        public void SetIcon(string aName, string aValue)
        {
            SetString(aName, aValue);
        }
        public string GetIcon(string aName)
        {
            return GetString(aName);
        }
        /// <summary>
        /// A missing name leaves every attribute unchanged, and Color.Empty clears the named
        /// attribute.
        /// </summary>
        public void SetColor(string aName, Color aValue)
        {
            if (techDict.TryGetValue(aName, out var res))
            {
                res.SetColor(aValue);
            }
        }
        public Color GetColor(string aName)
        {
            Color ret = Color.Empty;
            if (techDict.TryGetValue(aName, out var res))
            {
                ret = res.GetColor();
            }
            return ret;
        }

        // TRANSLATION SUPPORT
        private string GetTranslatedValue(AlfaDataSet ds, string aValue)
        {
            // Looks for the first row whose first-column native string equals aValue, using a
            // case-sensitive ordinal comparison, and returns that row's translation. The input
            // comes back unchanged when the data set is empty, its first column is not
            // string-typed, or no row matches.
            if(AlfaDataSet.IsNullOrEmpty(ds))
            {
                return aValue;
            }
            if(ds.ValueTypes == null || ds.ValueTypes.Length == 0 || ds.ValueTypes[0] != AlfaValueType.String)
            {
                return aValue;
            }
            for (int i = 0; i < ds.Count; i++)
            {
                if(ds[i][0] is AlfaStrValue nv && nv.Defined() && nv.Datum == aValue && nv.TranslationDefined() && nv.TranslatedDatum is string transName)
                {
                    return transName;
                }
            }
            return aValue;
        }
        /// <summary>
        /// The reverse of GetTranslatedValue: it finds the first row whose translation equals
        /// aTransValue and returns that row's native string. Rows without a translation are
        /// skipped. For example, with a row "Red" translated as "Rot", "Rot" gives "Red", while
        /// "Red" comes back as "Red" because nothing matched.
        /// </summary>
        private string GetNativeValue(AlfaDataSet ds, string aTransValue)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return aTransValue;
            }
            if (ds.ValueTypes == null || ds.ValueTypes.Length == 0 || ds.ValueTypes[0] != AlfaValueType.String)
            {
                return aTransValue;
            }
            int gotIt = -1;
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i][0] is AlfaStrValue nv && nv.Defined() && nv.TranslationDefined() && nv.TranslatedDatum is string transName)
                {
                    if(transName == aTransValue)
                    { 
                        gotIt = i;
                        break;
                    }  
                }
            }
            // gotIt is set only on a match, so the row is read again just to take its native
            // Datum.
            if (gotIt != -1)
            {
                if (ds[gotIt][0] is AlfaStrValue nv)
                {
                    return nv.Datum;
                }
            }
            return aTransValue;
        }
        /// <summary>
        /// Builds the list shown to the user, taking the translation where there is one and the
        /// native text otherwise; undefined rows are skipped. An empty data set, or one whose first
        /// column is not string-typed, gives an empty array rather than null.
        /// </summary>
        public AlfaStrArray GetCollection(AlfaDataSet ds)
        {
            AlfaStrArray ret = new AlfaStrArray();
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                return ret;
            }
            if (ds.ValueTypes == null || ds.ValueTypes.Length == 0 || ds.ValueTypes[0] != AlfaValueType.String)
            {
                return ret;
            }
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds[i][0] is AlfaStrValue nv && nv.Defined() )
                {
                    string val = nv.Datum;
                    if (nv.TranslationDefined() && nv.TranslatedDatum is string transName)
                    {
                        val = transName;
                    }
                    ret.Add(val);
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// Object descriptor for a technical dictionary. Because BaseObject returns this, every
    /// UIStyleAttributeDescriptor it creates reads and writes through the container's typed
    /// methods. Many interface members here return null, false or empty values.
    /// </summary>
    public class UIStyleAttributeDictionaryDescriptor : UIStyleAttributeContainer, IAlfaObjDescriptor
    {
        protected IAlfaPropertyGrid grid;
        protected PropertyDescriptorCollection p_members;
        protected PropertyDescriptorCollection p_methods;
        protected Dictionary<string, bool> memCats = new Dictionary<string, bool>();             // category name to bool true
        /// <summary>
        /// The descriptors are built in the constructor, so the dictionary must already be complete
        /// and keyed by technical name.
        /// </summary>
        public UIStyleAttributeDictionaryDescriptor(IAlfaPropertyGrid aGrid, UIStyleAttributeDictionary aTechDict) : base(aTechDict)
        {
            grid = aGrid;
            CreateMemberDescriptors();
        }
        /// <summary>
        /// Each descriptor uses the key as both its id and its getter. Categories are collected
        /// once each in memCats, and keysAr is sized to the dictionary's Count, with one slot per
        /// key.
        /// </summary>
        public void CreateMemberDescriptors()
        {
            PropertyDescriptor[] keysAr = new PropertyDescriptor[techDict.Count];
            int no = 0;
            foreach (string key in techDict.Keys)
            {
                var attr = techDict[key];
                var mem = new UIStyleAttributeDescriptor(this, key, key, attr);
                if (!string.IsNullOrWhiteSpace(mem.Category))
                {
                    if (!memCats.ContainsKey(mem.Category))
                    {
                        memCats.Add(mem.Category, true);
                    }
                }
                keysAr[no++] = mem;
            }
            p_members = new PropertyDescriptorCollection(keysAr);
        }

        public virtual bool GetDisplayMemberValue(AlfaObjPropDescriptor pd, object val, out object displayVal)
        {
            displayVal = null;
            return false;
        }
        /// <summary>
        /// Linear search over the member descriptors; returns null when no id matches.
        /// </summary>
        public AlfaMemberDescriptor FindMemberById(string anId)
        {
            for (int i = 0; i < p_members.Count; i++)
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)p_members[i];
                if (md.Id == anId)    // ohne Group
                {
                    return md;
                }
            }
            return null;
        }
        public AlfaMethodDescriptor FindMethodById(string aPropID)
        {
            return null;
        }
        public System.Collections.Generic.Dictionary<string, bool> MemberCategories
        {
            get
            {
                return memCats;
            }
        }
        public System.Collections.Generic.Dictionary<string, bool> MethodCategories
        {
            get
            {
                return null;
            }
        }
        public void SortMembers(System.Collections.IComparer comparer)
        {
            if (p_members != null)
            {
                p_members.Sort(comparer);
            }
        }
        public void SortMethods(System.Collections.IComparer comparer)
        {
        }

        /// <summary>
        /// When an exclusive member collection exists and the field is not editable, aNewVal is a
        /// 1-based index into that collection: "2" selects the item at index 1. This class's
        /// HasMemberCollection returns false, so aNewVal comes back unchanged here.
        /// </summary>
        public object GetStringValue(AlfaMemberDescriptor md, string aNewVal, bool bEditable)
        {
            object ret;
            if (HasMemberCollection(md) && IsMemberCollectionExclusive(md))
            {
                if (bEditable)
                {
                    ret = aNewVal;
                }
                else
                {
                    int no = int.Parse(aNewVal);
                    no--;
                    ret = GetMemberCollection(md)[no].ToString(); // iz idx u ime
                }
            }
            else
            {
                ret = aNewVal;
            }
            return ret;
        }

        /// <summary>
        /// Matches on ProgName rather than Id, and returns null when nothing matches.
        /// </summary>
        public AlfaMemberDescriptor FindMember(string aName)
        {
            for (int i = 0; i < p_members.Count; i++)
            {
                AlfaMemberDescriptor md = (AlfaMemberDescriptor)p_members[i];
                if (md.ProgName == aName)    // ohne Group
                {
                    return md;
                }
            }
            return null;
        }
        public IAlfaDesignLightInfo DesignLightInfo
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        public bool ChildChanged(string aFullName, AlfaObjPropDescriptor md, object aVal)
        {
            return false;
        }

        #region IAlfaObjDescriptor Members

        /// <summary>
        /// Returning this lets member descriptors detect the container and use its typed GetValue
        /// and SetValue.
        /// </summary>
        public object BaseObject
        {
            get
            {
                return this;
            }
        }
        public bool IsDesign
        {
            get
            {
                return false;
            }
        }
        public bool IsDesignLight
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Accepts every change, so UIStyleAttributeDescriptor.SetValue does not throw its "Invalid
        /// value" error through this owner. Cast or parse exceptions from SetValueInternal still
        /// reach the caller.
        /// </summary>
        public bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            md.SetValueInternal(aVal);
            return true;
        }
        public void CallOnMemberChangeEvent(AlfaObjPropDescriptor fd, object oldValue, object aNewValue)
        {
        }
        public IAlfaPropertyGrid Grid
        {
            get
            {
                return grid;
            }
        }
        public bool ChangeMethod(AlfaMethodDescriptor md, object aVal)
        {
            return false;
        }
        public void CallOnMethodChangeEvent(AlfaObjPropDescriptor fd)
        {
        }

        public bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            return false;
        }
        public bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            return false;
        }
        /// <summary>
        /// No member offers a list of choices, so the collection is always empty.
        /// </summary>
        public StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            return new StandardValuesCollection(new AlfaStrArray());
        }



        /// <summary>
        /// Values pass through unconverted in both directions; the container's setters do the
        /// parsing instead.
        /// </summary>
        public object ConvertMemberFrom(AlfaMemberDescriptor md, CultureInfo ci, object val)
        {
            return val;
        }
        public object ConvertMemberTo(AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
        {
            return val;
        }

        public bool HasMemberChangeEvent()              // do not allow user defined event
        {
            return false;
        }
        public void CallOnMemberChangeEvent(IAlfaObjDescriptor od, AlfaDEventArgs earg)
        {
        }
        public PropertyDescriptorCollection Members
        {
            get
            {
                return p_members;
            }
        }
        public PropertyDescriptorCollection Methods
        {
            get
            {
                return null;
            }
        }
        public int Level
        {
            get
            {
                return 0;
            }
        }
        public IAlfaObjDescriptor Parent
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        public IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            return null;
        }
        public object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            return null;
        }
        public AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            return null;
        }
        public object GetObjectForEditor(AlfaObjPropDescriptor pd, object iniObject)
        {
            return null;
        }
        public object SetObjectFromEditor(AlfaObjPropDescriptor pd, object edObject)
        {
            return null;
        }

        public void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
        }
        public string GetChangeMemberPrompt(AlfaMemberDescriptor md)
        {
            return string.Empty;
        }
        #endregion
    }

    /// <summary>
    /// Descriptor for an arbitrary object that may be a UIStyleAttributeContainer. attrs is null
    /// when it is not one.
    /// </summary>
    public class UIStyleAttributeContainerDescriptor : AlfaObjDescriptor
    {
        UIStyleAttributeContainer attrs;
        public UIStyleAttributeContainerDescriptor(IAlfaPropertyGrid aGrid, object anObject, string aCaption, string aTemplate) : base(aGrid, anObject, aCaption, aTemplate)
        {
            attrs = anObject as UIStyleAttributeContainer;
        }
        /// <summary>
        /// Looks up the attribute by the member's Name when attrs is set, and returns the base
        /// class answer in every case.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            if (attrs != null)
            {
                var attr = attrs.GetAttribute(md.Name);
            }
            return base.HasMemberCollection(md);
        }
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            if (attrs != null)
            {
                var attr = attrs.GetAttribute(md.Name);
            }
            return base.IsMemberCollectionExclusive(md);
        }
        public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (attrs != null)
            {
                var attr = attrs.GetAttribute(md.Name);
            }
            return base.GetMemberCollection(md);
        }
    }
}
