using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
	/// <summary>
	/// Holds the icons and images of the model, one table per icon type (small, large and free
	/// gallery icons, original images, SVG images, help content images ...), and reads and writes
	/// them as instances of the ALFA_ICON class: NAME, ICONTYPE (the numeric icon type) and
	/// CONTENT (the icon's XML with the picture in base64).
	/// </summary>
	public partial class AlfaIconManager
	{
		public const string ICON_CLASS = "ALFA_ICON";
		public const string PROP_NAME = "NAME";
		public const string PROP_ICONTYPE = "ICONTYPE";
		public const string PROP_CONTENT = "CONTENT";

		/// <summary>
		/// Icon names without a type prefix name a small gallery icon.
		/// </summary>
		public const AlfaIconType DefaultIconType = AlfaIconType.Small;

		private AlfaModelSource ms;
		private readonly Dictionary<AlfaIconType, IconHashtable> tables = new Dictionary<AlfaIconType, IconHashtable>();
		private readonly object tablesLock = new object();

		/// <summary>
		/// The order in which an icon name without a type is looked up.
		/// </summary>
		private static readonly AlfaIconType[] lookupOrder = new AlfaIconType[]
		{
			AlfaIconType.Small, AlfaIconType.Large, AlfaIconType.Free, AlfaIconType.SVG,
			AlfaIconType.OriginalImage, AlfaIconType.HelpContentImage
		};

		public AlfaIconManager(AlfaModelSource aMS)
		{
			ms = aMS;
		}

		public void Initialize(AlfaModelSource curms)
		{
			ms = curms;
		}

		#region Properties

		public IconHashtable SmallIcons
		{
			get { return GetHashtableByType(AlfaIconType.Small); }
		}

		public IconHashtable LargeIcons
		{
			get { return GetHashtableByType(AlfaIconType.Large); }
		}

		public IconHashtable FreeIcons
		{
			get { return GetHashtableByType(AlfaIconType.Free); }
		}

		public IconHashtable OriginalImages
		{
			get { return GetHashtableByType(AlfaIconType.OriginalImage); }
		}

		public IconHashtable SvgImages
		{
			get { return GetHashtableByType(AlfaIconType.SVG); }
		}

		public IconHashtable HelpContentImages
		{
			get { return GetHashtableByType(AlfaIconType.HelpContentImage); }
		}

		#endregion

		/// <summary>
		/// The table of the icons of that type; created empty on first use, so it is never null.
		/// </summary>
		public IconHashtable GetHashtableByType(AlfaIconType anIconType)
		{
			lock (tablesLock)
			{
				IconHashtable table;
				if (!tables.TryGetValue(anIconType, out table))
				{
					table = new IconHashtable();
					tables[anIconType] = table;
				}
				return table;
			}
		}

		/// <summary>
		/// The prefix that names the icon type in a full icon name ("SVG:" for SVG:name); empty for
		/// the default type and for an unknown type, whose names stand without a prefix.
		/// </summary>
		public static string GetIconTypePrefix(AlfaIconType anIconType)
		{
			if (anIconType == DefaultIconType || anIconType == AlfaIconType.Unknown)
			{
				return "";
			}
			return anIconType.ToString() + ":";
		}

		/// <summary>
		/// Splits a full icon name "Type:Name" into the icon type and the name. Without a prefix
		/// naming an icon type (no colon, a colon first or last, or a text before it that is no
		/// type name), the whole text is the name of an icon of the default type.
		/// </summary>
		public static (AlfaIconType Type, string Value) ParseIconFullName(string aFullName)
		{
			if (string.IsNullOrEmpty(aFullName))
			{
				return (DefaultIconType, aFullName ?? "");
			}
			int splitIndex = aFullName.IndexOf(':');
			if (splitIndex > 0 && splitIndex < aFullName.Length - 1 && char.IsLetter(aFullName[0]))
			{
				AlfaIconType type;
				string prefix = aFullName.Substring(0, splitIndex);
				if (Enum.TryParse(prefix, out type) && Enum.IsDefined(typeof(AlfaIconType), type))
				{
					return (type, aFullName.Substring(splitIndex + 1));
				}
			}
			return (DefaultIconType, aFullName);
		}

		/// <summary>
		/// The type of the icon a name stands for: the one its prefix names, else the first table
		/// (small, large, free, SVG, original images, help content images, then the others) that
		/// holds it; Unknown when none does.
		/// </summary>
		public AlfaIconType GetIconType(string anIconName)
		{
			if (string.IsNullOrEmpty(anIconName))
			{
				return AlfaIconType.Unknown;
			}
			if (anIconName.IndexOf(':') > 0)
			{
				(AlfaIconType type, string name) = ParseIconFullName(anIconName);
				if (name != anIconName)
				{
					return type;
				}
			}
			foreach (AlfaIconType type in lookupOrder)
			{
				if (GetHashtableByType(type).ContainsKey(anIconName))
				{
					return type;
				}
			}
			lock (tablesLock)
			{
				foreach (KeyValuePair<AlfaIconType, IconHashtable> entry in tables)
				{
					if (entry.Value.ContainsKey(anIconName))
					{
						return entry.Key;
					}
				}
			}
			return AlfaIconType.Unknown;
		}

		/// <summary>
		/// SVG when an SVG image of that name exists, else the default (small) type when a small
		/// icon of that name exists, else Unknown.
		/// </summary>
		public AlfaIconType GetSvgOrDefaultIconType(string anIconName)
		{
			if (string.IsNullOrEmpty(anIconName))
			{
				return AlfaIconType.Unknown;
			}
			if (SvgImages.ContainsKey(anIconName))
			{
				return AlfaIconType.SVG;
			}
			if (GetHashtableByType(DefaultIconType).ContainsKey(anIconName))
			{
				return DefaultIconType;
			}
			return AlfaIconType.Unknown;
		}

		/// <summary>
		/// The sub type of an Icon control that shows the picture: IconLarge or IconFree for a
		/// large or free icon, Icon (small) otherwise.
		/// </summary>
		public string GetControlSubType(string aPicture)
		{
			switch (GetIconType(aPicture))
			{
				case AlfaIconType.Large:
					return "IconLarge";
				case AlfaIconType.Free:
					return "IconFree";
				default:
					return "Icon";
			}
		}

		/// <summary>
		/// The icon of that name and type, or null. For Unknown the type is
		/// looked up from the name first.
		/// </summary>
		public AlfaIcon GetIcon(string anIconName, AlfaIconType anIconType)
		{
			if (string.IsNullOrEmpty(anIconName))
			{
				return null;
			}
			if (anIconType == AlfaIconType.Unknown)
			{
				anIconType = GetIconType(anIconName);
				if (anIconType == AlfaIconType.Unknown)
				{
					return null;
				}
			}
			return GetHashtableByType(anIconType).FindByName(anIconName);
		}

		/// <summary>
		/// The icon a full name ("Type:Name", or a name alone) stands for, or null.
		/// </summary>
		public AlfaIcon GetIcon(string anIconFullName)
		{
			if (string.IsNullOrEmpty(anIconFullName))
			{
				return null;
			}
			(AlfaIconType type, string name) = ParseIconFullName(anIconFullName);
			if (name != anIconFullName)
			{
				return GetIcon(name, type);
			}
			return GetIcon(anIconFullName, AlfaIconType.Unknown);
		}

		/// <summary>
		/// Every icon of every type.
		/// </summary>
		public AlfaIconArray GetAllIcons()
		{
			AlfaIconArray result = new AlfaIconArray();
			lock (tablesLock)
			{
				foreach (IconHashtable table in tables.Values)
				{
					foreach (object icon in table.Values)
					{
						result.Add((AlfaIcon)icon);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The icons of one type, sorted by name (callers address them by position).
		/// </summary>
		public AlfaIconArray GetAllIcons(AlfaIconType anIconType)
		{
			AlfaIconArray result = new AlfaIconArray();
			foreach (object icon in GetHashtableByType(anIconType).Values)
			{
				result.Add((AlfaIcon)icon);
			}
			result.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
			return result;
		}

		public AlfaIconArray GetAllSmallIcons()
		{
			return GetAllIcons(AlfaIconType.Small);
		}

		public void Clear()
		{
			lock (tablesLock)
			{
				foreach (IconHashtable table in tables.Values)
				{
					table.Clear();
				}
			}
		}

		/// <summary>
		/// Checks that the storage class exists with NAME, ICONTYPE and CONTENT, and returns it;
		/// throws AlfaCoreException otherwise.
		/// </summary>
		public AlfaClass CheckModel()
		{
			AlfaClass anIconClass = ms.FindClassByName(ICON_CLASS);
			if (anIconClass == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize IconManager because: Class '{0}' has not been found."), ICON_CLASS));
			}
			foreach (string propName in new string[] { PROP_NAME, PROP_ICONTYPE, PROP_CONTENT })
			{
				if (anIconClass.GetProperty(propName) == null)
				{
					throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize IconManager because: Property '{0}' has not been found."), propName));
				}
			}
			return anIconClass;
		}

		/// <summary>
		/// Replaces the icons by those stored in the database; without a model source or
		/// database the manager is left empty.
		/// </summary>
		public void ReadFromDatabase()
		{
			Clear();

			if (ms == null || ms.DB == null)
			{
				return;
			}

			AlfaClass lrClass = this.CheckModel();
			AlfaInstArray lrInstances = new AlfaInstArray(100);
			ms.ReloadAllClassInstances(lrClass, lrInstances);

			for (int i = 0; i < lrInstances.Count; i++)
			{
				AlfaIcon icon = ReadFromInstance(lrInstances[i]);
				if (icon != null)
				{
					icon.Changed = false;
					IconHashtable table = GetHashtableByType(icon.IconType);
					// The first stored icon of a name and type wins.
					if (!table.ContainsKey(icon.Name))
					{
						table[icon.Name] = icon;
					}
				}
			}

			ms.FlushClassInstances(lrClass);
		}

		/// <summary>
		/// Rewrites the whole icon table of the database from the icons held.
		/// </summary>
		public void SaveIntoDatabase()
		{
			AlfaClass lrClass = this.CheckModel();
			AlfaIconArray icons = GetAllIcons();

			ms.DB.EmptyInstanceTable(lrClass, true, true);
			ms.StartInMemoryTransaction(true);

			bool bSuccess = false;
			try
			{
				ms.FlushClassInstances(lrClass);
				for (int i = 0; i < icons.Count; i++)
				{
					PutIntoInstance(icons[i], ms.CreateInstance(lrClass));
				}
				bSuccess = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bSuccess, false);
				if (bSuccess)
				{
					for (int i = 0; i < icons.Count; i++)
					{
						icons[i].Changed = false;
					}
				}
			}
		}

		/// <summary>
		/// Puts the icon into the table of its type (replacing one of the same name) and stores
		/// it in the database, updating its stored instance or creating one.
		/// </summary>
		public void SaveIcon(AlfaIcon anIcon)
		{
			if (anIcon == null)
			{
				throw new ArgumentNullException(nameof(anIcon));
			}
			GetHashtableByType(anIcon.IconType)[anIcon.Name] = anIcon;

			AlfaClass lrClass = this.CheckModel();
			AlfaInstArray lrInstances = new AlfaInstArray(100);
			ms.ReloadAllClassInstances(lrClass, lrInstances);

			ms.StartInMemoryTransaction(true);
			bool bSuccess = false;
			try
			{
				AlfaInstance lrInstance = null;
				for (int i = 0; i < lrInstances.Count && lrInstance == null; i++)
				{
					AlfaStrValue nameValue = lrInstances[i].GetStrValue(PROP_NAME);
					AlfaIntValue typeValue = lrInstances[i].GetIntValue(PROP_ICONTYPE);
					if (nameValue != null && nameValue.Datum == anIcon.Name
						&& typeValue != null && typeValue.Datum == (int)anIcon.IconType)
					{
						lrInstance = lrInstances[i];
					}
				}
				if (lrInstance == null)
				{
					lrInstance = ms.CreateInstance(lrClass);
				}
				PutIntoInstance(anIcon, lrInstance);
				bSuccess = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bSuccess, false);
				if (bSuccess)
				{
					anIcon.Changed = false;
				}
			}
		}

		private static void PutIntoInstance(AlfaIcon anIcon, AlfaInstance anInst)
		{
			anInst.PutValue(PROP_NAME, anIcon.Name);
			anInst.PutValue(PROP_ICONTYPE, (int)anIcon.IconType);

			using (MemoryStream stream = new MemoryStream())
			{
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);
				anIcon.WriteXml(xmlWriter);
				xmlWriter.Flush();
				anInst.PutValue(PROP_CONTENT, Encoding.UTF8.GetString(stream.ToArray()));
				xmlWriter.Close();
			}
		}

		private static AlfaIcon ReadFromInstance(AlfaInstance anInst)
		{
			AlfaTextValue lrContent = anInst.GetTextValue(PROP_CONTENT);
			if (lrContent == null || !lrContent.Defined())
			{
				return null;
			}
			string content = lrContent.Datum;
			int start = content.IndexOf('<');
			if (start < 0)
			{
				return null;
			}
			using (XmlTextReader lrReader = new XmlTextReader(new StringReader(content.Substring(start))))
			{
				// Disables external entity and DTD resolution while parsing stored content.
				lrReader.XmlResolver = null;
				while (lrReader.Read())
				{
					if (lrReader.NodeType == XmlNodeType.Element && lrReader.Name == AlfaIcon.XMLTAG)
					{
						AlfaIcon icon = new AlfaIcon();
						icon.ReadXml(lrReader);
						return icon;
					}
				}
			}
			return null;
		}
	}
}
