using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

namespace AlfaCore
{
	using QuanoLix;

	/// <summary>
	/// This class represents a configured property translatable provider.
	/// </summary>
	#region PropertyAutoTrInfo

	public class PropertyAutoTrInfo
	{
		public string PropName { get; set; } = "";
		/// <summary>
		/// A fresh entry is auto-translated unless a read or update says otherwise.
		/// </summary>
		public bool AutoTranslate { get; set; } = true;

		public PropertyAutoTrInfo()
		{
		}

		#region Buffer
		/// <summary>Puts the property information into a buffer.</summary>
		/// <param name="aBuffer">The buffer to put the information.</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(PropName);
			// The flag is stored as XmlConvert text, "true" or "false".
			aBuffer.Put(XmlConvert.ToString(AutoTranslate));
		}
		/// <summary>Puts the property information into a BinaryWriter.</summary>
		/// <param name="aWriter">The BinaryWriter to put the information.</param>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(this.PropName);
			aWriter.Write(XmlConvert.ToString(AutoTranslate));
		}
		/// <summary>Gets the property information from an buffer.</summary>
		/// <param name="aBuffer">The buffer with the information.</param>
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			PropName = aBuffer.GetString();
			// Any exception while reading or converting the flag is swallowed, so AutoTranslate
			// keeps its prior value.
			try
			{
				AutoTranslate = XmlConvert.ToBoolean(aBuffer.GetString());
			}
			catch (Exception)
			{
			}
		}
		/// <summary>Gets the property information from a BinaryReader.</summary>
		/// <param name="aReader">The BinaryReader with the information.</param>
		public void GetFromStream(BinaryReader aReader)
		{
			PropName = aReader.ReadString();
			try
			{
				AutoTranslate = XmlConvert.ToBoolean(aReader.ReadString());
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Xml
		public virtual void ReadXml(System.Xml.XmlReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				switch (reader.Name)
				{
				case "PropName":
					PropName = reader.Value;
					break;
				case "AutoTranslate":
					// An unparseable value keeps the current flag instead of failing the read.
					try
					{
						AutoTranslate = XmlConvert.ToBoolean(reader.Value);
					}
					catch (Exception)
					{
					}
					break;
				}
			}

			reader.MoveToElement();

			if (!reader.IsEmptyElement)
			{
				// Parse the file and display each of the nodes.
				while (reader.Read())
				{
					// Child content is skipped up to the first end tag.
					switch (reader.NodeType)
					{
					case XmlNodeType.EndElement:
						return;
					}
				}
			}
		}
		public virtual void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("PropertyAutomatedTranslation");

			xmlWriter.WriteAttributeString("PropName", PropName);
			xmlWriter.WriteAttributeString("AutoTranslate", XmlConvert.ToString(AutoTranslate));

			xmlWriter.WriteEndElement();
		}
		#endregion

		#region Json
		public void ReadJson(AlfaJsonReader aReader)
		{
			// Consumes tokens up to the end of the object without setting any field.
			while (aReader.Read() && !aReader.IsObjectEnd)
			{
			}
		}

		public bool IsEqual(PropertyAutoTrInfo val)
		{
			if (val == null)
			{
				return false;
			}
			if (val.AutoTranslate != this.AutoTranslate)
			{
				return false;
			}
			if (val.PropName != this.PropName)
			{
				return false;
			}
			return true;
		}
		#endregion
	};
	#endregion

	/// <summary>
	/// Summary description for PropertyAutoTrInfoArray.
	/// </summary>
	#region PropertyAutoTrInfoArray
	public class PropertyAutoTrInfoArray : List<PropertyAutoTrInfo>
	{
		public bool IsEqual(PropertyAutoTrInfoArray array)
		{
			if (array == null)
			{
				return false;
			}
			if (array.Count != this.Count)
			{
				return false;
			}
			// Order matters: elements are compared position by position.
			for (int i = 0; i < array.Count; i++)
			{
				PropertyAutoTrInfo val = array.GetItemAt(i);
				PropertyAutoTrInfo val2 = this.GetItemAt(i);

				if (val.IsEqual(val2) == false)
				{
					return false;
				}
			}
			return true;
		}

		public void RemoveByName(string name)
		{
			if (this == null)
			{
				return;
			}
			// Walking backwards keeps RemoveAt from skipping the next item. Every entry with that
			// name is removed.
			for (int i = this.Count - 1; i >= 0; i--)
			{
				if (this.GetItemAt(i).PropName == name)
				{
					this.RemoveAt(i);
				}
			}
		}

		public bool Contains(AlfaProperty prop)
		{
			for (int i = 0; i < Count; i++)
			{
				PropertyAutoTrInfo infoProp = GetItemAt(i);

				// True only when an entry has the same name and the same flag as the property's
				// IsAutoTranslatable.
				if (infoProp.PropName == prop.Name && prop.IsAutoTranslatable == infoProp.AutoTranslate)
				{
					return true;
				}
			}
			return false;
		}

		public bool Contains(PropertyAutoTrInfo prop)
		{
			for (int i = 0; i < Count; i++)
			{
				PropertyAutoTrInfo infoProp = GetItemAt(i);

				// prop must not be null.
				if (prop.IsEqual(infoProp))
				{
					return true;
				}
			}
			return false;
		}

		#region Buffer
		/// <summary>Gets the property auto translation info array from an buffer.</summary>
		/// <param name="aBuffer">The buffer with the information.</param>
		public virtual void GetFromBuffer(AlfaBuffer aBuffer)
		{
			Clear();
			int count = aBuffer.GetInt();
			Reallocate(count);
			for (int i = 0; i < count; i++)
			{
				PropertyAutoTrInfo info = new PropertyAutoTrInfo();
				info.GetFromBuffer(aBuffer);
				this.Add(info);
			}
		}
		/// <summary>Gets the property auto translation info array from a BinaryReader.</summary>
		/// <param name="aReader">The BinaryReader with the information.</param>
		public virtual void GetFromStream(BinaryReader aReader)
		{
			Clear();
			int count = aReader.ReadInt32();
			// Capacity only grows. A negative count reads nothing and leaves the array empty.
			Reallocate(count);
			for (int i = 0; i < count; i++)
			{
				PropertyAutoTrInfo info = new PropertyAutoTrInfo();
				info.GetFromStream(aReader);
				this.Add(info);
			}
		}
		/// <summary>Reallocates the internal container size.</summary>
		/// <param name="newSize"></param>
		public void Reallocate(int newSize)
		{
			if (newSize > this.Capacity)
				this.Capacity = newSize;
		}
		/// <summary>Puts the property auto translation info array into a BinaryWriter.</summary>
		/// <param name="aWriter">The BinaryWriter with the information.</param>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			int count = this.Count;
			aWriter.Write(count);
			for (int i = 0; i < count; i++)
			{
				this[i].PutIntoStream(aWriter);
			}
		}
		/// <summary>Puts the property auto translation info array into a buffer.</summary>
		/// <param name="aBuffer">The buffer to put the information.</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			int count = this.Count;
			aBuffer.Put(count);
			for (int i = 0; i < count; i++)
				this[i].PutIntoBuffer(aBuffer);
		}
		#endregion

		/// <summary>Gets the property translatable from its property name.</summary>
		/// <param name="aName">The property name.</param>
		public PropertyAutoTrInfo GetItem(string aName)
		{
			foreach (PropertyAutoTrInfo item in this)
			{
				if (item.PropName == aName)
					return item;
			}
			return null;
		}

		/// <summary>Gets the property translatable from its position.</summary>
		/// <param name="pos">The property position</param>
		public PropertyAutoTrInfo GetItemAt(int pos)
		{
			int index = 0;
			// A position of Count passes this check but matches no item, so it also yields null.
			if (pos <= this.Count && pos >= 0)
			{
				foreach (PropertyAutoTrInfo item in this)
				{
					if (index == pos)
						return item;
					index++;
				}
			}
			return null;
		}

		/// <summary>Removes from the array the entries whose property is not present in the props.</summary>
		/// <param name="props">The properties.</param>
		public void RemoveNoAutoTrPropsFromArray(AlfaPropertyArray props)
		{
			//removing props
			AlfaIntArray toRemove = new AlfaIntArray();
			// This is the same removal as the first half of UpdateArray, without adding missing
			// properties. Indexes are collected first and removed from the highest down.
			int pos = 0;
			foreach (PropertyAutoTrInfo item in this)
			{
				if (!props.Contains(item.PropName))
				{
					toRemove.Add(pos);
				}
				pos++;
			}
			for (int i = toRemove.Count - 1; i >= 0; i--)
			{
				this.RemoveAt(toRemove[i]);
			}
		}

		/// <summary>Updates the configuration information from an existing TorlafenPropertyArray.</summary>
		/// <param name="props">The properties.</param>
		/// <param name="aClass">The properties class.</param>
		public void UpdateArray(AlfaPropertyArray props, AlfaClass aClass)
		{
			//removing props
			AlfaIntArray toRemove = new AlfaIntArray();
			// Indexes are collected first because removing during foreach would throw. They are
			// removed from the highest down so the pending indexes stay valid.
			int pos = 0;
			foreach (PropertyAutoTrInfo item in this)
			{
				if (!props.Contains(item.PropName))
				{
					toRemove.Add(pos);
				}
				pos++;
			}
			for (int i = toRemove.Count - 1; i >= 0; i--)
			{
				this.RemoveAt(toRemove[i]);
			}
			//adding props
			for (int i = 0; i < props.Count; i++)
			{
				AlfaProperty prop = props[i];
				PropertyAutoTrInfo item = this.GetItem(prop.Name);
				if (item == null)
				{
					item = new PropertyAutoTrInfo();
					item.PropName = prop.Name;
					// New entries are enabled only when the class allows instance translation and
					// the property allows manual and automated translation. Existing entries keep
					// their flag.
					item.AutoTranslate = aClass.EnableInstanceTranslation && prop.DataTranslation == AlfaProperty.DataTranslatableOption.ManualAndAutomated;
					this.Add(item);
				}
			}
		}

		/// <summary>Sets the automatic translation flag of a property, adding the property if it is missing.</summary>
		/// <param name="propName">The property name.</param>
		/// <param name="bAuto">The property enabled bool.</param>
		public void UpdateProp(string propName, bool bAuto)
		{
			PropertyAutoTrInfo item = this.GetItem(propName);
			if (item != null)
			{
				item.AutoTranslate = bAuto;
			}
			else
			{
				item = new PropertyAutoTrInfo();
				item.PropName = propName;
				item.AutoTranslate = bAuto;
				this.Add(item);
			}
		}
	};
	#endregion
}
