/*
 * Describes monetary columns, each with a code, name, caption and visible and read-only flags, and
 * gathers them in a list searchable by code, name or caption. GetDefault builds a fresh
 * five-column list on every call, with captions from SolTr.Translate, and the static
 * MonetaryColInfo helpers use it as their lookup table. ReadXml on a column takes the code from
 * the Type attribute and the matching name from that default table. The list can also combine the
 * codes of all visible or all editable columns.
 */
using System;
using System.Collections;
using System.Resources;
using System.Security.Principal;
using System.Xml;

using AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{
    /// <summary>
    /// Holds information about monetary column, visibility and read only
    /// </summary>
    public class MonetaryColInfo
    {
        MonetaryCode monetaryCode;
        bool bReadOnly = false;
        string name = "";
        string caption = "";
        bool bVisible = true;

        public MonetaryColInfo()
        {
        }
        public MonetaryColInfo(MonetaryCode aMonetaryCode, string aName, string aCaption, bool aReadOnly)
        {
            name = aName;
            caption = aCaption;
            monetaryCode = aMonetaryCode;
            bReadOnly = aReadOnly;
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }
        public MonetaryCode MonetaryCode
        {
            get { return monetaryCode; }
            set { monetaryCode = value; }
        }
        public bool ReadOnly
        {
            get { return bReadOnly; }
            set { bReadOnly = value; }
        }
        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }
        /// <summary>
        /// Copies every field from anInfo, so the two objects hold equal settings but stay
        /// separate; a null anInfo throws NullReferenceException.
        /// </summary>
        public void Set(MonetaryColInfo anInfo)
        {
            name = anInfo.name;
            caption = anInfo.caption;
            monetaryCode = anInfo.monetaryCode;
            bReadOnly = anInfo.bReadOnly;
            bVisible = anInfo.bVisible;
        }
        /// <summary>
        /// Each call rebuilds and re-translates the default list, so the result follows the current
        /// translation and ignores changes made to any other list. An unknown code gives an empty
        /// string.
        /// </summary>
        public static string GetCaption(MonetaryCode aMonetaryCode)
        {
            MonetaryColInfo info = MonetaryColInfoArray.GetDefault().Find(aMonetaryCode);
            if (info != null) return info.caption;
            return "";
        }
        public static string GetName(MonetaryCode aMonetaryCode)
        {
            MonetaryColInfo info = MonetaryColInfoArray.GetDefault().Find(aMonetaryCode);
            if (info != null) return info.name;
            return "";
        }
        /// <summary>
        /// Matches the fixed ids from MonetaryCodeId, so "Commited" gives MonetaryCode.Budget; an
        /// unmatched name gives MonetaryCode.None.
        /// </summary>
        public static MonetaryCode GetCodeByName(string aName)
        {
            MonetaryColInfo info = MonetaryColInfoArray.GetDefault().FindByName(aName);
            if (info != null) return info.monetaryCode;
            return MonetaryCode.None;
        }
        /// <summary>
        /// Captions are compared after translation, so a caption matches only in the language SolTr
        /// currently produces.
        /// </summary>
        public static MonetaryCode GetCodeByCaption(string aCaption)
        {
            MonetaryColInfo info = MonetaryColInfoArray.GetDefault().FindByCaption(aCaption);
            if (info != null) return info.monetaryCode;
            return MonetaryCode.None;
        }
        public static string GetNameByCaption(string aCaption)
        {
            MonetaryColInfo info = MonetaryColInfoArray.GetDefault().FindByCaption(aCaption);
            if (info != null) return info.name;
            return "";
        }
        /// <summary>
        /// Only Type, Visible and Editable are read, so Caption keeps its prior value.
        /// </summary>
        public void ReadXml(XmlTextReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type")
                {
                    try
                    {
                        monetaryCode = (MonetaryCode)Enum.Parse(typeof(MonetaryCode), reader.Value);

                        // Name comes from the default table, so a code outside that table leaves
                        // Name as an empty string. If Enum.Parse throws, neither field changes.
                        name = GetName(monetaryCode);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "Visible")
                {
                    try
                    {
                        bVisible = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "Editable")
                {
                    try
                    {
                        // Editable is stored inverted: Editable="true" gives ReadOnly false.
                        bReadOnly = !XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
            }

            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                }
            }
        }
    }

    public class MonetaryColInfoArray : ArrayList 
	{
		public MonetaryColInfoArray() : base(3)
		{
        }
		public static MonetaryColInfoArray GetDefault()
		{
			MonetaryColInfoArray arr = new MonetaryColInfoArray();
			arr.InitDefault();
			return arr;
		}
        /// <summary>
        /// The order is Request, Budget, Obligation, Current, Forecast, and lookups return the
        /// first match in that order. All five columns start editable, and only Forecast starts
        /// hidden.
        /// </summary>
        void InitDefault()
        {
            Add(new MonetaryColInfo(MonetaryCode.Request, MonetaryCodeId.Request, SolTr.Translate("Request"), false));
            Add(new MonetaryColInfo(MonetaryCode.Budget, MonetaryCodeId.Commited, SolTr.Translate("Budget"), false));
            Add(new MonetaryColInfo(MonetaryCode.Obligation, MonetaryCodeId.Obligation, SolTr.Translate("Obligation"), false));
            Add(new MonetaryColInfo(MonetaryCode.Current, MonetaryCodeId.Current, SolTr.Translate("Current"), false));
            MonetaryColInfo aInfo = new MonetaryColInfo(MonetaryCode.Forecast, MonetaryCodeId.Forecast, SolTr.Translate("Forecast"), false);
            aInfo.Visible = false;
            Add(aInfo);
		}
		/// <summary>
		/// Casts each stored item, so an object that is not a MonetaryColInfo, added through the
		/// untyped ArrayList.Add, throws InvalidCastException here.
		/// </summary>
		public new MonetaryColInfo this[int index]
		{
			get { return (MonetaryColInfo)base[index];  }
			set { base[index] = value; }
		}
		public MonetaryColInfo this[MonetaryCode aMonetaryCode]
		{
			get {return Find(aMonetaryCode); }
		}
		public MonetaryColInfo this[string aName]
		{
			get {return FindByName(aName); }
		}
		public MonetaryColInfo Find(MonetaryCode aMonetaryCode)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i].MonetaryCode == aMonetaryCode)
					return this[i];
			}
			return null;
		}
		public MonetaryColInfo FindByName(string aName)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i].Name == aName)
					return this[i];
			}
			return null;
		}
		public MonetaryColInfo FindByCaption(string aCaption)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i].Caption == aCaption)
					return this[i];
			}
			return null;
		}
		/// <summary>
		/// Combines codes with bitwise OR, so MonetaryCode is used as flags. On the default list
		/// this gives Request | Budget | Obligation | Current, and an empty list gives None.
		/// </summary>
		public MonetaryCode GetVisibleMonetaryCodes()
		{
			MonetaryCode code = MonetaryCode.None;
			for(int i=0; i< Count; i++)
			{
				if(this[i].Visible)
					code |= this[i].MonetaryCode;
			}
			return code;
		}
		public MonetaryCode GetEditableMonetaryCodes()
		{
			MonetaryCode code = MonetaryCode.None;
			for(int i=0; i< Count; i++)
			{
				if(!this[i].ReadOnly)
					code |= this[i].MonetaryCode;
			}
			return code;
		}
		/// <summary>
		/// A name not in the list counts as read-only, so only known, editable columns return
		/// false.
		/// </summary>
		public bool IsReadOnly(string aName)
		{
			MonetaryColInfo info = FindByName(aName);
			return (info == null || info.ReadOnly);
		}
	}
}
