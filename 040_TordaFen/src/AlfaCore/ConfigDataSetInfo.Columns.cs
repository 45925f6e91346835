/*
 * Holds a tree of column descriptors for a configured data set, where each node has display and
 * column names, width, height, a read-only flag, a style and child nodes that link back to it.
 * Trees are built with CreateColInfo or ReadXml and saved by WriteXml, which leaves out attributes
 * still at their initial values. InfoFromDataSet copies the children into a matching
 * AlfaDataSetColInfo tree, looking each column name up in the data set. ConfigDataSetColInfoArray
 * is the typed child list and can find a child by column name.
 */
using System;
using System.Collections;
using System.Xml;
using System.ComponentModel;

using QuanoLix;
using System.Runtime.CompilerServices;

namespace AlfaCore
{
	public class ConfigDataSetColInfo 
	{
		private ConfigDataSetColInfo parent = null;
		private ConfigDataSetColInfoArray columns = new ConfigDataSetColInfoArray();
		private string showName = "";
		private string colName = "";
		/// <summary>
		/// These initial values of width, height, bReadOnly and the empty strings are the defaults
		/// that WriteXml skips, so changing one here changes what an omitted attribute means.
		/// </summary>
		private int width = 32;
		private int height = 1;
		private bool bReadOnly = true;
		private string style = "";

		public ConfigDataSetColInfo()
		{
		}

		public ConfigDataSetColInfo(string aShowName, string aColName)
		{
			showName = aShowName;
			colName = aColName;
		}

		public ConfigDataSetColInfo(string aShowName, string aColName, int aWidth)
		{
			showName = aShowName;
			colName = aColName;
			width = aWidth;
		}

		public ConfigDataSetColInfo(string aShowName, string aColName, int aWidth, bool aReadOnly)
		{
			showName = aShowName;
			colName = aColName;
			width = aWidth;
			bReadOnly = aReadOnly;
		}

		/// <summary>
		/// Each overload adds the new node to this node's children and sets its parent link, which
		/// the bare constructors do not.
		/// </summary>
		public ConfigDataSetColInfo CreateColInfo(string aShowName, string aColName)
		{
			ConfigDataSetColInfo ci = new ConfigDataSetColInfo(aShowName, aColName);
			this.columns.Add(ci);
			ci.parent = this;
			return ci;
		}

		public ConfigDataSetColInfo CreateColInfo(string aShowName, string aColName, int aWidth)
		{
			ConfigDataSetColInfo ci = new ConfigDataSetColInfo(aShowName, aColName, aWidth);
			this.columns.Add(ci);
			ci.parent = this;
			return ci;
		}

		public ConfigDataSetColInfo CreateColInfo(string aShowName, string aColName, int aWidth, bool aReadOnly)
		{
			ConfigDataSetColInfo ci = new ConfigDataSetColInfo(aShowName, aColName, aWidth, aReadOnly);
			this.columns.Add(ci);
			ci.parent = this;
			return ci;
		}

		public ConfigDataSetColInfo Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		public bool ReadOnly
		{
			get { return bReadOnly; }
			set { bReadOnly = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}

		public string ShowName
		{
			get { return showName; }
			set { showName = value; }
		}

		public string ColName
		{
			get { return colName; }
			set { colName = value; }
		}

		public string Style
		{
			get { return style; }
			set { style = value; }
		}

		public ConfigDataSetColInfoArray Columns
		{
			get { return columns; }
		}

		public int Depth
		{
			get
			{
				// Only the first child is followed, so a leaf gives 1 and a node whose first child
				// has one child of its own gives 3.
				if (columns.Count == 0)
					return 1;

				return columns[0].Depth + 1;
			}
		}

		public void InfoFromDataSet(AlfaDataSetColInfo aColInfo, AlfaDataSet ds)
		{
			// Only the children are copied, not this node itself; the recursive call then fills
			// each new node with its own descendants, keeping the same shape.
			for (int i = 0; i < columns.Count; i++)
			{
				ConfigDataSetColInfo cci = columns[i];
				int columnIdx = ds.Columns.IndexOf(cci.ColName);
				// translate header of TorlafenDataSetColInfo created in ConfigDataSetColInfo
				AlfaDataSetColInfo ci = aColInfo.CreateColInfo(Tr.TranslateMM(cci.ShowName), columnIdx, cci.Width, cci.ReadOnly);
				ci.Height = cci.Height;
				cci.InfoFromDataSet(ci, ds);
			}
		}

		public void RemoveColInfo(string aColName)
		{
			// Children are checked from last to first, and each child's subtree is searched before
			// earlier siblings. At most one node is removed, since the method returns at the first
			// match and does not search below the removed node.
			for (int i = this.columns.Count-1; i >= 0; i--)
			{
				ConfigDataSetColInfo col = this.columns[i];
				if (col.ColName == aColName)
				{
					this.columns.RemoveAt(i);
					return;
				}
				col.RemoveColInfo(aColName);
			}
		}

		public override bool Equals(object obj)
		{
			// Equality, and the hash below, use only colName, so a node also equals a plain string
			// holding its column name.
			if (obj is string)
				return this.colName == (string)obj;
			if (obj is ConfigDataSetColInfo)
				return this.colName == ((ConfigDataSetColInfo)obj).colName;
			return base.Equals (obj);
		}

		public override int GetHashCode()
		{
			return colName.GetHashCode ();
		}

		/// <summary>
		/// The reader must be on this node's DataSetColInfo element, and fields with no attribute
		/// keep their current values.
		/// </summary>
		public void ReadXml(XmlTextReader reader)
		{
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);
				if (reader.Name == "ColumnName")
					this.colName = reader.Value;
				else if (reader.Name == "ShowName")
					this.showName = reader.Value;
				else if (reader.Name == "Width")
				{
					// A Width or Height that does not parse is logged and the old value is kept;
					// an invalid ReadOnly value is not caught here.
					try
					{
						this.width = Int32.Parse(reader.Value);
					}
					catch(Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
					}
				}
				else if (reader.Name == "Height")
				{
					try
					{
						this.height = Int32.Parse(reader.Value);
					}
					catch(Exception e)
					{
						LogHelper.WriteDebug(LogSubjects.General, e.Message, e, false);
					}
				}
				else if (reader.Name == "ReadOnly")
					this.bReadOnly = XmlConvert.ToBoolean(reader.Value);
				else if (reader.Name == "Style")
					this.style = reader.Value;
			}

			reader.MoveToElement(); //Moves the reader back to the element node.
			if (reader.IsEmptyElement)
				return;

			// Each DataSetColInfo child element is read recursively and returns at its own end
			// element, so the next EndElement seen here closes this node. Other elements are
			// skipped.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element :
						if (reader.Name == "DataSetColInfo")
						{
							ConfigDataSetColInfo ci = new ConfigDataSetColInfo();
							ci.ReadXml(reader);
							ci.parent = this;
							this.columns.Add(ci);
						}
						break;
					case XmlNodeType.EndElement :
						return;
				}
			}
		}

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement("DataSetColInfo");
			if (this.colName != "")
				writer.WriteAttributeString("ColumnName", this.colName);
			if (this.showName != "")
				writer.WriteAttributeString("ShowName", this.showName);
			// An attribute is written only if its value differs from the field's initial value,
			// and all attributes come before the child elements.
			if (this.width != 32)
				writer.WriteAttributeString("Width", XmlConvert.ToString(this.width));
			if (this.height != 1)
				writer.WriteAttributeString("Height", XmlConvert.ToString(this.height));
			if (this.bReadOnly != true)
				writer.WriteAttributeString("ReadOnly", XmlConvert.ToString(this.bReadOnly));
			if (this.style != "")
				writer.WriteAttributeString("Style", this.style);

			for (int i = 0; i < this.columns.Count; i++)
				this.columns[i].WriteXml(writer);

			writer.WriteEndElement();
		}

		public void GetShowNames(AlfaStrArray names)
		{
			// Names are gathered in pre-order: this node first, then each child's subtree in list
			// order.
			names.Adjoin(this.showName);
			for (int i = 0; i < this.columns.Count; i++)
				this.columns[i].GetShowNames(names);
		}

	}

	public class ConfigDataSetColInfoArray : AlfaObjectArray
	{
		
		public ConfigDataSetColInfoArray()
		{
		}

		public ConfigDataSetColInfoArray(int aSize) : base(aSize)
		{
		}

		public new ConfigDataSetColInfo this[int index] 
		{
			get 
			{
				return (ConfigDataSetColInfo)((ArrayList)this)[index];
			}
			set
			{
				// Replaces the element at index
				((ArrayList)this)[index] = value;
			}
		}

		/// <summary>
		/// Only the direct children are included, in list order.
		/// </summary>
		public AlfaStrArray GetAllColNames()
		{
			AlfaStrArray cnames = new AlfaStrArray();
			for (int i = 0; i < this.Count; i++)
			{
				cnames.Adjoin(this[i].ColName);
			}
			return cnames;
		}

		public int Add(ConfigDataSetColInfo aColInfo)
		{
			return base.Add (aColInfo);
		}

		/// <summary>
		/// Only the direct children are searched; the first match is returned, or null if none has
		/// that name.
		/// </summary>
		public ConfigDataSetColInfo FindByColName(string aClnName)
		{
			for (int i = 0; i < this.Count; i++)
				if (this[i].ColName == aClnName)
					return this[i];
			return null;
		}

	}

}
