using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

namespace AlfaCore
{
	using QuanoLix;

	/// <summary>
	/// This class represents a configured property anonymization information.
	/// </summary>
	#region PropertyAnonymizationInfo

	public class PropertyAnonymizationInfo
	{
		public string PropName { get; set; } = "";
		public AnonymizationType AnonymType { get; set; } = AnonymizationTypeDef.DefaultValue();

		public PropertyAnonymizationInfo()
		{
		}

		#region Buffer
		/// <summary>Puts the property information into a buffer.</summary>
		/// <param name="aBuffer">The buffer to put the information.</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			aBuffer.Put(PropName);
			// The type is stored as its ToString text and read back through ToAnonymizationType,
			// so the two must agree on the spelling.
			aBuffer.Put(AnonymType.ToString());
		}
		/// <summary>Puts the property information into a BinaryWriter.</summary>
		/// <param name="aWriter">The BinaryWriter to put the information.</param>
		public void PutIntoStream(BinaryWriter aWriter)
		{
			aWriter.Write(this.PropName);
			aWriter.Write(AnonymType.ToString());
		}
		/// <summary>Gets the property information from an buffer.</summary>
		/// <param name="aBuffer">The buffer with the information.</param>
		public void GetFromBuffer(AlfaBuffer aBuffer)
		{
			// Fields are read in the same order PutIntoBuffer writes them.
			PropName = aBuffer.GetString();

			AnonymType = AnonymizationTypeDef.ToAnonymizationType(aBuffer.GetString());
		}
		/// <summary>Gets the property information from a BinaryReader.</summary>
		/// <param name="aReader">The BinaryReader with the information.</param>
		public void GetFromStream(BinaryReader aReader)
		{
			PropName = aReader.ReadString();

			AnonymType = AnonymizationTypeDef.ToAnonymizationType(aReader.ReadString());
		}
		#endregion

		#region Xml
		public virtual void ReadXml(System.Xml.XmlReader reader)
		{
			// Unknown attributes are ignored and missing ones keep their current values.
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				switch (reader.Name)
				{
					case "PropName":
					PropName = reader.Value;
					break;

					case "AnonymType":
					AnonymType = AnonymizationTypeDef.ToAnonymizationType(reader.Value);
					break;
				}
			}

			// The reader is still on the last attribute and must return to the element before
			// IsEmptyElement is checked.
			reader.MoveToElement();

			if (!reader.IsEmptyElement)
			{
				// Parse the file and display each of the nodes.
				while (reader.Read())
				{
					// Child content is skipped up to the first end tag, which leaves the reader on
					// it.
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
			xmlWriter.WriteStartElement("PropertyAnonymization");

			xmlWriter.WriteAttributeString("PropName", PropName);
			xmlWriter.WriteAttributeString("AnonymType", AnonymType.ToString());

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

		public override bool Equals(object obj)
		{
			// A string argument is compared with PropName only, so an info equals its own property
			// name.
			if (obj is string)
			{
				return this.PropName.Equals(obj);
			}
			return IsEqual(obj as PropertyAnonymizationInfo);
		}

		public override int GetHashCode()
		{
			return PropName == null ? 0 : PropName.GetHashCode();
		}

		public bool IsEqual(PropertyAnonymizationInfo val)
		{
			if (val == null)
			{
				return false;
			}
			// Types are compared by their ToString text.
			if (val.AnonymType.ToString() != this.AnonymType.ToString())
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
	/// Summary description for PropertyAnonymizationInfoArray.
	/// </summary>
	#region PropertyAnonymizationInfoArray
	public class PropertyAnonymizationInfoArray : List<PropertyAnonymizationInfo>
	{
		public override bool Equals(object obj)
		{
			return IsEqual(obj as PropertyAnonymizationInfoArray);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public bool IsEqual(PropertyAnonymizationInfoArray array)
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
				PropertyAnonymizationInfo val = array.GetItemAt(i);
				PropertyAnonymizationInfo val2 = this.GetItemAt(i);

				if (val.IsEqual(val2) == false)
				{
					return false;
				}
			}
			return true;
		}

		#region Buffer
		/// <summary>Gets the propery anonymization info array from an buffer.</summary>
		/// <param name="aBuffer">The buffer with the information.</param>
		public virtual void GetFromBuffer(AlfaBuffer aBuffer)
		{
			Clear();
			int count = aBuffer.GetInt();
			// Capacity only grows here. A negative count reads nothing and leaves the array empty.
			Reallocate(count);
			for (int i = 0; i < count; i++)
			{
				PropertyAnonymizationInfo info = new PropertyAnonymizationInfo();
				info.GetFromBuffer(aBuffer);
				this.Add(info);
			}
		}
		/// <summary>Gets the propery anonymization info array from a BinaryReader.</summary>
		/// <param name="aReader">The BinaryReader with the information.</param>
		public virtual void GetFromStream(BinaryReader aReader)
		{
			Clear();
			int count = aReader.ReadInt32();
			Reallocate(count);
			for (int i = 0; i < count; i++)
			{
				PropertyAnonymizationInfo info = new PropertyAnonymizationInfo();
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
		/// <summary>Puts the propery anonymization info array into a BinaryWriter.</summary>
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
		/// <summary>Puts the propery anonymization info array into a buffer.</summary>
		/// <param name="aBuffer">The buffer to put the information.</param>
		public void PutIntoBuffer(AlfaBuffer aBuffer)
		{
			int count = this.Count;
			aBuffer.Put(count);
			for (int i = 0; i < count; i++)
				this[i].PutIntoBuffer(aBuffer);
		}
		#endregion

		/// <summary>Gets the property anonymization info from its property name.</summary>
		/// <param name="aName">The property name.</param>
		public PropertyAnonymizationInfo GetItem(string aName)
		{
			foreach (PropertyAnonymizationInfo item in this)
			{
				if (item.PropName == aName)
					return item;
			}
			return null;
		}

		/// <summary>Gets the property anonymization info from its position.</summary>
		/// <param name="pos">The property position</param>
		public PropertyAnonymizationInfo GetItemAt(int pos)
		{
			int index = 0;
			// A position of Count passes this check but matches no item, so it also yields null.
			// Out-of-range positions never throw.
			if (pos <= this.Count && pos >= 0)
			{
				foreach (PropertyAnonymizationInfo item in this)
				{
					if (index == pos)
						return item;
					index++;
				}
			}
			return null;
		}

		/// <summary>Updates the configuration information from an existing TorlafenPropertyArray.</summary>
		/// <param name="props">The properties.</param>
		public void UpdateArray(AlfaPropertyArray props)
		{
			//removing props
			AlfaIntArray toRemove = new AlfaIntArray();
			int pos = 0;
			// Indexes are collected first because removing during foreach would throw. They are
			// removed from the highest down so the pending indexes stay valid.
			foreach (PropertyAnonymizationInfo item in this)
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
				// Survivors keep their type. Properties not yet listed are appended in props order
				// with the default type.
				AlfaProperty prop = props[i];
				PropertyAnonymizationInfo item = this.GetItem(prop.Name);
				if (item == null)
				{
					item = new PropertyAnonymizationInfo();
					item.PropName = prop.Name;
					item.AnonymType = AnonymizationTypeDef.DefaultValue();
					this.Add(item);
				}
			}
		}

		/// <summary>Sets the anonymization type of a property, adding the property if it is missing.</summary>
		/// <param name="propName">The property name.</param>
		/// <param name="type">The anonymization type.</param>
		public void UpdateProp(string propName, AnonymizationType type)
		{
			PropertyAnonymizationInfo item = this.GetItem(propName);
			if (item != null)
			{
				item.AnonymType = type;
			}
			else
			{
				item = new PropertyAnonymizationInfo();
				item.PropName = propName;
				item.AnonymType = type;
				this.Add(item);
			}
		}
	};
	#endregion
}
