/*
 * Holds a model source's enumerations in memory and moves them between that list, XML and database
 * instances of the ALFA_ENUM class. It also merges or diffs the list with another enum array and
 * resolves enum item colours through the theme manager. ReadFromDatabase clears the list,
 * validates the storage class with CheckModel, and parses each instance's CONTENT text through
 * ReadXml before sorting. SaveIntoDatabase empties the table and creates one instance per enum
 * inside an in-memory transaction. The model source set by the constructor or Initialize must be
 * present before the database and colour methods run.
 */
using System;
using System.Text;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using QuanoLix;
using AlfaCore.UIThemes.Models;

namespace AlfaCore
{
	public class AlfaEnumManager
	{
		public const string ENUM_CLASS = "ALFA_ENUM";
		public const string PROP_NAME  = "NAME";
		public const string PROP_CONTENT = "CONTENT";
		
		private AlfaModelSource ms;
		/// <summary>
		/// AddEnum rejects duplicate names, but ReadXml and MergeContent append without that check.
		/// </summary>
		private AlfaEnumArray   enums = new AlfaEnumArray();

		public AlfaEnumManager(AlfaModelSource aMS)
		{
			ms = aMS;
		}

		/// <summary>
		/// Only swaps the model source; the loaded enum list is kept as is.
		/// </summary>
		public void Initialize(AlfaModelSource curms)
		{
			ms = curms;
		}

		[JsonIgnore]
		public AlfaModelSource ModelSource
		{
			get { return ms; }
		}

		#region Properties
		
		
		public AlfaEnumArray Enums
		{
			get { return enums; }
		}


		[JsonIgnore]
		public AlfaStrArray EnumNames
		{
			// Builds a new array on each call, in list order, so editing the result does not
			// change the enums.
			get
			{
				AlfaStrArray lsNames = new AlfaStrArray();
				
				for (int i = 0; i < enums.Count; i++)
				{
					lsNames.Add(enums[i].Name);
				}

				return lsNames;
			}
		}

		#endregion

		public AlfaEnum FindEnum(string anEnumName)
		{
			return enums.Find(anEnumName);
		}

		public AlfaEnum FindEnumByGuid(string aGuid)
		{
			// Linear scan that returns the first enum whose Guid matches, or null when none does.
			for (int i = 0; i < enums.Count; i++)
			{
				AlfaEnum anEnum = enums[i];

				if (anEnum.Guid.Equals(aGuid))
				{
					return anEnum;
				}
			}

			return null;
		}

		/// <summary>
		/// The suffix is always added to the original name, not to the last candidate. Example:
		/// with "Color" and "Color_1" taken, "Color_1" is tried and then "Color_2" is returned.
		/// </summary>
		public string GetEnumUniqueName(string aName)
		{
			string lsName = aName;

			int j = 1;

			while (enums.Contains(lsName))
			{
				lsName = aName + "_" + j.ToString();
				j++;
			}

			return lsName;
		}

		public void AddEnum(AlfaEnum anEnum)
		{
			// The duplicate check runs before anything changes, so a rejected enum leaves the list
			// untouched.
			if (enums.Contains(anEnum.Name))
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("The enum name {0} is already used."), anEnum.Name));
			}

			// A missing Guid is filled in so FindEnumByGuid can locate the enum later.
			if (anEnum.Guid == null || anEnum.Guid == "")
			{
				anEnum.Guid = AlfaGuid.New();
			}

			enums.Add(anEnum);
		}

		public void DeleteEnum(string aName)
		{
			AlfaEnum anEnum = enums.Find(aName);

			if (anEnum == null)
			{
				// An unknown name throws instead of being ignored.
				throw new AlfaCoreException(string.Format(Tr.Translate("Enumeration '{0}' not found"), aName));
			}

			enums.Remove(anEnum);
		}

		public void Clear()
		{
			enums.Clear();
		}

		/// <summary>
		/// Checks that the storage class exists with NAME as text and CONTENT as text value, and
		/// returns that class; throws TordaFenException otherwise.
		/// </summary>
		public AlfaClass CheckModel()
		{
			AlfaClass anEnumClass;

			anEnumClass = ms.FindClassByName(ENUM_CLASS);

			if (anEnumClass == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize EnumManager because: Class '{0}' has not been found."),
														   ENUM_CLASS));
			}

			AlfaProperty activeProp, nameProp;

			// The checks run in a fixed order: class, then NAME presence and type, then CONTENT
			// presence and type; the first failure throws.
			nameProp   = anEnumClass.GetProperty(PROP_NAME);
			activeProp = anEnumClass.GetProperty(PROP_CONTENT);

			if (nameProp == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize EnumManager because: Property '{0}' has not been found."), PROP_NAME));
			}

  		  	if (nameProp.Type != AlfaValueType.Text)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize EnumManager because: Invalid Property '{0}' type."), PROP_NAME));
			}
		


			if (activeProp == null)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize EnumManager because: Property '{0}' has not been found."), PROP_CONTENT));
			}

  			if (activeProp.Type != AlfaValueType.Text)
			{
				throw new AlfaCoreException(string.Format(Tr.Translate("Cannot initialize EnumManager because: Invalid Property '{0}' type."), PROP_CONTENT));
			}

			return anEnumClass;
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			for (int i = 0; i < enums.Count; i++)
			{
				enums[i].WriteXml(writer);
			}
		}
		
		public void ReadXml(XmlReader reader)
		{
			// Reads to the end of the reader and appends every AlfaEnum element found; the list is
			// not cleared here, so callers that want a fresh load clear it first.
			while(reader.Read())
			{
				if ((reader.NodeType == XmlNodeType.Element) &&
					(reader.Name == "AlfaEnum"))
				{
					AlfaEnum curEnum = new AlfaEnum();
					curEnum.ReadXml(reader);
					enums.Add(curEnum);
				}
			}
		}


		/// <summary>
		/// Only appends lines to diffText and changes neither list: a source name already present
		/// gives "Overload", a new one "Add", and with bSubstitue local names absent from the
		/// source give "Remove".
		/// </summary>
		public void CompareContent(AlfaEnumArray srcEnums, 
								   ref string diffText,
								   bool bSubstitue)
		{
			for (int i = 0; i < srcEnums.Count; i++)
			{
				if (this.enums.Contains(srcEnums[i].Name))
					diffText += "Overload enum: " + srcEnums[i].Name + "\r\n";
				else
					diffText += "Add enum: " + srcEnums[i].Name + "\r\n";
			}

			if (bSubstitue)
			{
				for (int i = 0; i < this.enums.Count; i++)
				{
					if (!srcEnums.Contains(this.enums[i].Name))
						diffText += "Remove enum: " + this.enums[i].Name + "\r\n";
				}
			}
		}


		public bool MergeContent(AlfaEnumArray srcEnums,
							   	 bool bSubstitute)
		{
			bool bChanged = false;
 	
			for (int i = 0; i < srcEnums.Count; i++)
			{
				AlfaEnum srcEnum = srcEnums[i];
				AlfaEnum dstEnum = this.enums.Find(srcEnum.Name);

				if (dstEnum != null)
				{
					// An existing enum takes the source's content but keeps its own object; a new
					// name adds the source object itself.
					dstEnum.Set(srcEnum);
					dstEnum.Changed = true;
				}
				else
				{
					this.enums.Add(srcEnum);
					srcEnum.Changed = true;
				}

				// Any source entry counts as a change, even when its content is identical.
				bChanged = true;
			}

			if (bSubstitute)
			{
				// Iterates backwards so RemoveAt does not shift entries not yet visited.
				for (int i = enums.Count - 1; i >= 0; i--)
				{
					AlfaEnum dstEnum = enums[i];

					AlfaEnum srcEnum = srcEnums.Find(dstEnum.Name);

					if (srcEnum == null)
					{
						enums.RemoveAt(i);

						if (!(bChanged))
						{
							bChanged = true;
						}
					}
				}
			}

			return bChanged;
		}

		public void ReadFromDatabase()
		{
			enums.Clear();

			// Without a model source or database the list is left empty.
			if (ms == null || ms.DB == null)
			{
				return;
			}

			AlfaClass lrClass = this.CheckModel();

			AlfaInstArray lrInstances = new AlfaInstArray(100);

			ms.ReloadAllClassInstances(lrClass, lrInstances);


			for (int i = 0; i < lrInstances.Count; i++)
			{
				AlfaInstance lrInstance  = lrInstances[i];

				AlfaTextValue lrContent = lrInstance.GetTextValue(PROP_CONTENT);

				if (lrContent != null && lrContent.Defined())
				{
					XmlTextReader lrReader = null;

					try
					{
						MemoryStream stream = new MemoryStream(1024);

						// The text is UTF-8 encoded into the stream, which is rewound to the start
						// so the reader parses from the first byte.
						byte[] buf = System.Text.Encoding.UTF8.GetBytes(lrContent.Datum);

						stream.Write(buf, 0, buf.Length);

						stream.Seek(0, SeekOrigin.Begin);
						lrReader = new XmlTextReader(stream);
						// No resolver is set, so the reader does not fetch external resources
						// named in the XML.
						lrReader.XmlResolver = null;
						
						// One CONTENT value may hold several TorlafenEnum elements; each one found
						// is appended.
						this.ReadXml(lrReader);
					}
					finally
					{
						if (lrReader != null)
						{
							lrReader.Close();
						}
					}
				}
			}
			
			ms.FlushClassInstances(lrClass);

			// Sorting happens once, after every instance's content has been appended.
			enums.Sort();
		}

		public void SaveIntoDatabase()
		{
			AlfaClass lrClass = this.CheckModel();
						
			// The table is emptied before the in-memory transaction is started.
			ms.DB.EmptyInstanceTable(lrClass, true, true);

			ms.StartInMemoryTransaction(true);
			
			// bSuccess becomes true only after every enum is written. The finally block always
			// ends the transaction with it, and Changed flags are reset only on success.
			bool bSuccess = false;
			
			try
			{
				ms.FlushClassInstances(lrClass);

				for (int i = 0; i < enums.Count; i++) 
				{
		   			AlfaInstance lrInstance;
   		   
					lrInstance = ms.CreateInstance(lrClass) ;

					enums[i].PutIntoInstance(lrInstance);
				}
				
				bSuccess = true;
			}
			finally
			{
				ms.EndInMemoryTransaction(bSuccess, false);

				if (bSuccess)
				{
					for (int i = 0; i < enums.Count; i++)
					{
						enums[i].Changed = false;
					}
				} 
			}
		}

		public Color GetCharColor(AlfaEnumItem anForEnumItem)
		{
			// Chart and background colours fall back to the item's own value; border and
			// foreground fall back to Color.Empty.
			return GetColorFromEnumItem(anForEnumItem, anForEnumItem.ChartColor, UIStyleType.ChartColor);
		}

		public Color GetBackgroundColor(AlfaEnumItem anForEnumItem)
		{
			return GetColorFromEnumItem(anForEnumItem, anForEnumItem.BackgroundColor, UIStyleType.BackgroundColor);
		}

		public Color GetBorderColor(AlfaEnumItem anForEnumItem)
		{
			return GetColorFromEnumItem(anForEnumItem, Color.Empty, UIStyleType.BorderColor);
		}
		public Color GetForegroundColor(AlfaEnumItem anForEnumItem)
		{
			return GetColorFromEnumItem(anForEnumItem, Color.Empty, UIStyleType.Color);
		}

		private Color GetColorFromEnumItem(AlfaEnumItem anForEnumItem, Color anDefaultColor, UIStyleType anStyleType)
		{
			// A blank StyleGroup or Style skips the theme lookup. Otherwise the current user's
			// theme style is searched, and the first attribute of the requested type is converted
			// from its HTML colour text. When no attribute matches, the default is returned.
			if (string.IsNullOrWhiteSpace(anForEnumItem.StyleGroup) || string.IsNullOrWhiteSpace(anForEnumItem.Style))
				return anDefaultColor;
			else
			{
				IEnumerable<EffectiveUIStyleAttribute> lrStyle =
					ms.ThemeManager.GetCurrentStyle(ms.User.GetCurrentUIThemeReference(ms), anForEnumItem.StyleGroup, anForEnumItem.Style);

				foreach (EffectiveUIStyleAttribute lrStyleAttr in lrStyle)
				{
					if (lrStyleAttr.StyleType == anStyleType)
						return AlfaColorTranslator.FromHtml(lrStyleAttr.Value);
				}

				return anDefaultColor;
			}
		}
	}
}
