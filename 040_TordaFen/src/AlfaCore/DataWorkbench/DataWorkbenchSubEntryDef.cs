/*
 * Defines a tree of sub entries. Each entry names a class stereotype and a property that links it
 * to its parent, in the direction given by RelationalConnectionType. Entries copy deeply and read
 * and write themselves as nested XML elements sharing one tag, recursing into children. They also
 * produce short and detailed text forms. The list type adds lookups by stereotype name and
 * collects class names across the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;

namespace AlfaCore.DataWorkbench
{
	public class DataWorkbenchSubEntryDefArray : List<DataWorkbenchSubEntryDef>
	{
		/// <summary>
		/// Pouziva sa pri pocitani ClassesList, 
		/// vyhladaju sa iba Type regulary.
		/// </summary>
		/// <param name="aClassStereotypeName"></param>
		/// <returns></returns>
		public bool HasClassStereotype(string aClassStereotypeName)
		{
			// Only the entries directly in this list are checked; nested SubEntries are not
			// searched.
			return Find(s => s.ClassStereotypeName == aClassStereotypeName) != null;
		}

		public DataWorkbenchSubEntryDef GetSubElement(string aClassStereotypeName)
		{
			// Returns the first direct entry with the given stereotype name, or null if there is
			// none.
			return Find(s => s.ClassStereotypeName == aClassStereotypeName);
		}

		/// <summary>
		/// Collects each class name once from every entry and its descendants. bOnlyVisible filters
		/// only the entries in this list, because GetEntryClasses passes false to their children.
		/// </summary>
		public AlfaStrArray GetSubEntriesClasses(bool bOnlyVisible = false)
		{
			AlfaStrArray toRet = new AlfaStrArray();
			foreach (DataWorkbenchSubEntryDef subEntry in this)
			{
				subEntry.GetEntryClasses(ref toRet, bOnlyVisible);
			}

			return toRet;
		}

		public void SetToPublicVisible()
		{
			foreach (DataWorkbenchSubEntryDef subEntry in this)
			{
				subEntry.SetToPublicVisible();
			}
		}
	}

	/// <summary>
	/// Entries sort by their ToString text, "Class.Property".
	/// </summary>
	public class DataWorkbenchSubEntryDef : IAlfaDesignLightInfo, IComparable
	{
		public const string XMLTAG = "DataWorkbenchSubEntry";

		#region Filling defintion GUI part - just default values!
		/// <summary>
		/// These placeholders stand in for empty fields in ToString and PrintDetails only; ReadXml
		/// and WriteXml never write them.
		/// </summary>
		private const string EmptyClassNameDefinition = "ClassNameNotDefined";
		private const string EmptyPropertyDefinition = "PropertyNotDefined";
		#endregion

		public enum RelationalConnectionTypes
		{
			/// <summary>
			/// PrintDetails shows "&gt;" between the names for FromUpToDown and "&lt;" for
			/// FromDownToUp.
			/// </summary>
			FromUpToDown = 0, // from parent to child
			FromDownToUp = 1,  // from child to parent
		}
					
		public RelationalConnectionTypes RelationalConnectionType { get; set; }
 
        #region ITorlafenDesignLightInfo data members
        public AlfaAccessibility Accessibility { get; set; }

		public Visibility Visibility { get; set; }
		#endregion

		public string ClassStereotypeName { get; set; } = string.Empty;

		public string Property { get; set; } = string.Empty;			// co sa ma zobrazit vo workbenchi - pozri UsageType

		public bool Visualize { get; set; } = true;

        public DataWorkbenchSubEntryDefArray SubEntries { get; set; } = new DataWorkbenchSubEntryDefArray();

		/// <summary>
		/// Applies public accessibility and visible visibility to this entry and to its whole
		/// subtree.
		/// </summary>
		public void SetToPublicVisible()
		{
			this.Accessibility = AlfaAccessibility.Public;
			this.Visibility = Visibility.Visible;

			foreach (var subEntry in SubEntries)
			{
				subEntry.SetToPublicVisible();
			}
		}

		public bool IsValid()
		{
			// Sub entries are not checked, so a valid entry can have invalid children.
			return  !string.IsNullOrEmpty(ClassStereotypeName) && !string.IsNullOrEmpty(Property);
		}
		public int CompareTo(object anObj)
		{
			// Any argument that is not a DataWorkbenchSubEntryDef throws InvalidCastException.
			// Example: "A.X" sorts before "B.X".
			DataWorkbenchSubEntryDef srcDef = (DataWorkbenchSubEntryDef)anObj;

			return ToString().CompareTo(srcDef.ToString());
		}

		/// <summary>
		/// Copies the fields and rebuilds the subtree recursively, appending to aDef.SubEntries
		/// without clearing it first. Accessibility and Visibility are not copied.
		/// </summary>
		public void CopyTo(DataWorkbenchSubEntryDef aDef)
		{
			aDef.ClassStereotypeName = ClassStereotypeName;
			aDef.Property = Property;
			aDef.Visualize = Visualize;
			aDef.RelationalConnectionType = RelationalConnectionType;
			foreach (DataWorkbenchSubEntryDef subEntryDef in  SubEntries)
			{
                DataWorkbenchSubEntryDef newSubEntryDef = new DataWorkbenchSubEntryDef();
                subEntryDef.CopyTo(newSubEntryDef);
                aDef.SubEntries.Add(newSubEntryDef);
            }
		}

        #region XML methods
        public void ReadXml(XmlReader reader)
		{
			ClassStereotypeName = XmlSerializableUtils.GetString(reader, "ClassStereotypeName");
			Property = XmlSerializableUtils.GetString(reader, "Property");

			// Missing attributes fall back to defaults: FromUpToDown, Visualize true, System
			// accessibility and Visible.
			RelationalConnectionType = XmlSerializableUtils.GetEnum<RelationalConnectionTypes>(reader, "RelationalConnectionType", RelationalConnectionTypes.FromUpToDown);

			Visualize = XmlSerializableUtils.GetBoolean(reader, "Visualize", true);

			this.Accessibility = XmlSerializableUtils.GetEnum<AlfaAccessibility>(reader, "Accessibility", AlfaAccessibility.System);
			this.Visibility = XmlSerializableUtils.GetEnum<Visibility>(reader, "Visibility", Visibility.Visible);

			// Returning to the element node lets IsEmptyElement describe the element itself.
			reader.MoveToElement(); //Moves the reader back to the element node

			//nasledne elementy
			if (reader.IsEmptyElement)
				return;

			// Each nested element with XMLTAG is read recursively. The recursive call consumes the
			// child's end tag, so the next EndElement seen here closes this element.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == XMLTAG)
						{
							var aDef = new DataWorkbenchSubEntryDef();
							aDef.ReadXml(reader);

							SubEntries.Add(aDef);
						}
						break;

					case XmlNodeType.EndElement:      //Display the end of the element.
						return;
				}
			}
		}

		/// <summary>
		/// Writes the attributes, then each child recursively, then the end tag. This is the layout
		/// ReadXml expects.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(XMLTAG);

			XmlSerializableUtils.WriteString(xmlWriter, "ClassStereotypeName", ClassStereotypeName, false);
			XmlSerializableUtils.WriteString(xmlWriter, "Property", Property, false);

			XmlSerializableUtils.WriteEnum(xmlWriter, "RelationalConnectionType", RelationalConnectionType);

			XmlSerializableUtils.WriteBoolean(xmlWriter, "Visualize", Visualize);

			XmlSerializableUtils.WriteEnum(xmlWriter, "Accessibility", this.Accessibility);
			XmlSerializableUtils.WriteEnum(xmlWriter, "Visibility", this.Visibility);

			for (int i = 0; i < SubEntries.Count; i++)
			{
				var aDef = SubEntries[i];

				aDef.WriteXml(xmlWriter);
			}

			xmlWriter.WriteEndElement();
		}
		#endregion

		public override string ToString()
		{
			// Example: an empty ClassStereotypeName with Property "NAME" gives
			// "ClassNameNotDefined.NAME".
			string actualClassStereotypeName = string.IsNullOrEmpty(ClassStereotypeName)
									? EmptyClassNameDefinition
									: ClassStereotypeName;

			string actualProperty = string.IsNullOrEmpty(Property)
									? EmptyPropertyDefinition
									: Property;

			return $"{actualClassStereotypeName}.{actualProperty}";
		}

		/// <summary>
		/// Example: parent "ORDER", class "ITEM", property "ORDER_REF" and FromDownToUp give "ORDER
		/// &lt; ORDER_REF &lt; ITEM". If Visualize is false, the result is wrapped in square
		/// brackets.
		/// </summary>
		public string PrintDetails(string parentClassStereotypeName)
		{
			var actualClassStereotypeName = string.IsNullOrEmpty(ClassStereotypeName)
									? EmptyClassNameDefinition
									: ClassStereotypeName;

			var actualParentClassStereotypeName = string.IsNullOrEmpty(parentClassStereotypeName)
												? EmptyClassNameDefinition
												: parentClassStereotypeName;

			string relationshipSymbol = ">";
			if (this.RelationalConnectionType == RelationalConnectionTypes.FromDownToUp)
				relationshipSymbol = "<";
				
			var ret = $"{actualParentClassStereotypeName} {relationshipSymbol} {(string.IsNullOrEmpty(Property) ? EmptyPropertyDefinition : Property)} {relationshipSymbol} {actualClassStereotypeName}";

			if(!Visualize)
			{
				ret = "[" + ret + "]";
			}

			return ret;
		}

		/// <summary>
		/// Adds this entry's class only when it is not already present, and applies bOnlyVisible
		/// only at this level. A hidden entry is left out under bOnlyVisible, yet its children are
		/// still collected.
		/// </summary>
		public void GetEntryClasses(ref  AlfaStrArray toRet, bool bOnlyVisible = false)
		{
			if (!toRet.Contains(this.ClassStereotypeName))
			{
				if (!bOnlyVisible || (bOnlyVisible && this.Visualize))
                    toRet.Add(this.ClassStereotypeName);
			}

			foreach(DataWorkbenchSubEntryDef subEntry in SubEntries)
			{
				//aj pre skryte urovne
				subEntry.GetEntryClasses(ref toRet, false);
            }
		}
	}
}
