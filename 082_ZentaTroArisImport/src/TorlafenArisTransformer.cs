using System;
using System.Xml;
using QuanoLix;

namespace ZentaTro.ArisImport
{
	//This is a base class of all meta-definitions: classes, object attributes, connection attributes.
	//Every element is referred to in the importing file as an arisName.
	//When corresponding TorlafenPlatform Class, object attribute or connection attribute is determined,
	//ArisName is mapped into TorlafenPlatform dictionary name (torlafenName).
	public class ArisDef
	{
		public string arisName; //predefined name
		public string alfaName; //custom name - for system dictionary

		/// <summary>
		/// Reads every attribute of the current element and passes each to ReadAttrXml; subclasses
		/// pick the names they know and ignore the rest.
		/// </summary>
		public virtual void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				ReadAttrXml(rd);
			}
			// Returns the reader to the element node so the caller can go on reading content or
			// children.
			rd.MoveToElement();
		}

		protected virtual void ReadAttrXml(XmlReader rd)
		{
		}
	}

	//This class contains sufficient data to create an TorlafenPlatform.Core object attribute,
	//with extra properties for connection attributes.
	public class ArisAttrDef : ArisDef
	{
		public string conClass = "";
		public string conFromProp = "";
		public string conToProp = "";
		public string conInputProp = "";
		public bool createTypeIfNotExist = false;
		public string conTypeClass = "";
		public string conTypeKeyVal = "";
		public string conTypeKeyProp = "";
		public string conTypeProp = "";

		protected override void ReadAttrXml(XmlReader rd)
		{
			switch (rd.Name)
			{
				case "ArisName":
					arisName = rd.Value;
					break;
				case "AlfaName":
					alfaName = rd.Value;
					break;
				case "InputProp":
					conInputProp = rd.Value;
					break;
				case "ConClass":
					conClass = rd.Value;
					break;
				case "ConFromProp":
					conFromProp = rd.Value;
					break;
				case "ConToProp":
					conToProp = rd.Value;
					break;
				case "ConTypeClass":
					conTypeClass = rd.Value;
					break;
				case "ConTypeKeyVal":
					conTypeKeyVal = rd.Value;
					break;
				case "ConTypeKeyProp":
					conTypeKeyProp = rd.Value;
					break;
				case "ConTypeProp":
					conTypeProp = rd.Value;
					break;
				case "CreateTypeIfNotExist":
					try
					{
						// XmlConvert accepts only "true", "false", "1" or "0"; any other value is
						// logged and the flag keeps false.
						createTypeIfNotExist = XmlConvert.ToBoolean(rd.Value);
					}
					catch (Exception ex)
					{
						QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, ex.Message, ex);
					}
					break;
			}
		}
	}

	//This class contains sufficient data to create an TorlafenPlatform.Core object instance (aka TorlafenInstance).
	public class ArisClassDef : ArisDef
	{
		public ArisAttrDefArray attributes = new ArisAttrDefArray();
		public AlfaStrArray importPropNames = new AlfaStrArray(); //fixed array of PlatformDictionary properties for a Class to import ModelElement attributes

		public AlfaStrArray tagAttributes = new AlfaStrArray(); // list of arisAttribute names for tag composing

		public int objectsCount;            // number of arisModel objects of this class in process
		public int createdObjectsCount;     // number of created torlafenInstances in process
		public int updatedObjectsCount;     // number of updated torlafenInstances in process

		public void SetImportPropNames()
		{
			for (int i = 0; i < attributes.Count; i++)
			{
				ArisAttrDef attrDef = attributes[i];
				importPropNames.Add(attrDef.alfaName);
			}
			//BusinessProcess has this additional attribute for correct import
			if (alfaName == "BusinessProcess")
			{
				// Adjoin is used for IDNum, while mapped names are added with Add; calling this
				// method twice adds every mapped name again.
				importPropNames.Adjoin("IDNum");
			}
		}

		protected override void ReadAttrXml(XmlReader rd)
		{
			switch (rd.Name)
			{
				case "ArisName":
					arisName = rd.Value;
					break;
				case "AlfaName":
					alfaName = rd.Value;
					break;
			}
		}
	}

	//this is a base class for arisObjects and arisConnections that have an assigned GUID
	public class ArisElement
	{
		public string arisGuid;
		public string alfaGuid;
		public string tag;  // all non aris attributes that identify the object: "name, id..."

		/// <summary>
		/// Same attribute walk as ArisDef.ReadXml; ends positioned on the element.
		/// </summary>
		public virtual void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				ReadAttrXml(rd);
			}
			rd.MoveToElement();
		}

		protected virtual void ReadAttrXml(XmlReader rd)
		{
		}
	}

	public class ArisObjectElementArray : AlfaObjectArray
	{
		public new ArisObjectElement this[int index]
		{
			get { return (ArisObjectElement)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Linear search; returns the first match, or null when none matches.
		/// </summary>
		public ArisObjectElement FindByAlfaGUID(string aGuid)
		{
			for (int i = 0; i < this.Count; i++)
			{
				ArisObjectElement oct = this[i];
				if (oct.alfaGuid == aGuid) return oct;
			}
			return null;
		}

		public ArisObjectElement FindByArisGUID(string aGuid)
		{
			for (int i = 0; i < this.Count; i++)
			{
				ArisObjectElement oct = this[i];
				if (oct.arisGuid == aGuid)
					return oct;
			}
			return null;
		}

		public ArisObjectElement FindByArisID(string anID)
		{
			for (int i = 0; i < this.Count; i++)
			{
				ArisObjectElement oct = this[i];
				if (oct.arisId == anID)
					return oct;
			}
			return null;
		}
	}

	public class ArisAttrElementArray : AlfaObjectArray
	{
		public new ArisAttrElement this[int index]
		{
			get { return (ArisAttrElement)base[index]; }
			set { base[index] = value; }
		}
	}

	//This class describes arisObject instance inside an import file
	public class ArisObjectElement : ArisElement
	{
		/// <summary>
		/// Needed to resolve TypeNum against the transformer's class definitions.
		/// </summary>
		private readonly ArisTransformer transf;

		public ArisClassDef classDef;
		public ArisAttrElementArray attributes = new ArisAttrElementArray();
		public string arisId;
		public AlfaCore.AlfaInstance instance;
		public bool alwaysUpdateable;

		public ArisObjectElement(ArisTransformer transf)
		{
			this.transf = transf;
		}

		public override void ReadXml(XmlReader rd)
		{
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				ReadAttrXml(rd);
			}
			rd.MoveToElement();
			// A self-closing element has no attributes or children to read for the tag, so tag
			// stays null.
			if (rd.IsEmptyElement)
				return;
			if (classDef == null)
				return;

			// This second pass over the same attributes runs only after TypeNum has set classDef,
			// so the tag does not depend on the attribute order in the file. Each match appends
			// "value;", e.g. tag attributes Name and Id give "Order;42;".
			for (int i = 0; i < rd.AttributeCount; i++)
			{
				rd.MoveToAttribute(i);
				for (int j = 0; j < classDef.tagAttributes.Count; j++)
				{
					string tagAttrName = classDef.tagAttributes[j];
					if (rd.Name == tagAttrName)
						tag = tag + rd.Value + ";";
				}
			}
		}

		protected override void ReadAttrXml(XmlReader rd)
		{
			switch (rd.Name)
			{
				case "ObjDef.ID":
					arisId = rd.Value;
					break;
				case "TypeNum":
					classDef = (ArisClassDef)transf.ArisClasses.GetByName(rd.Value);
					if (classDef == null)
						return;
					// Counted once per object element whose TypeNum names a known class; unknown
					// types leave classDef null and are not counted.
					classDef.objectsCount++;
					break;
			}
		}
	}

	//This class describes Attr instance of arisObject inside an import file
	public class ArisAttrElement : ArisElement
	{
		/// <summary>
		/// The element that owns this attribute: an object element, or another attribute element
		/// for nested definitions.
		/// </summary>
		private readonly ArisElement arisObj;

		public ArisAttrDefArray attrDefs;
		public string val;
		public string arisType;
		public string subType;
		public bool bConnection;
		public AlfaCore.AlfaInstance inst;

		public ArisAttrElement(ArisElement arisEl)
		{
			arisObj = arisEl;
		}

		protected override void ReadAttrXml(XmlReader rd)
		{
			if (rd.Name == "AttrDef.Type" || rd.Name == "CxnDef.Type")
			{
				if (arisObj == null) return;
				// When the owner is itself an attribute element, the type is stored as the owner's
				// subType and this element keeps no arisType or attrDefs of its own.
				if (arisObj is ArisAttrElement)
				{
					ArisAttrElement oA = arisObj as ArisAttrElement;
					oA.subType = rd.Value;
					return;
				}

				arisType = rd.Value;
				// Assumes the owner is an ArisObjectElement whose classDef is set; a missing
				// classDef throws here. attrDefs is null when the class maps nothing for this
				// type.
				attrDefs = ((ArisObjectElement)arisObj).classDef.attributes.GetByName(rd.Value);
				// CxnDef.Type marks this as a connection; its target id comes from ToObjDef.IdRef
				// into val.
				if (rd.Name == "CxnDef.Type")
				{
					bConnection = true;
					return;
				}
			}
			else if (rd.Name == "ToObjDef.IdRef")
			{
				val = rd.Value;
			}

		}
	}

	public class ArisAttrDefArray : AlfaObjectArray
	{
		public new ArisAttrDef this[int index]
		{
			get { return (ArisAttrDef)base[index]; }
			set { base[index] = value; }
		}

		public ArisAttrDefArray GetByName(string arisName)
		{
			ArisAttrDefArray arrayAttr = new ArisAttrDefArray();
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].arisName == arisName)
					arrayAttr.Add(this[i]);
			}
			// Returns null rather than an empty array, so callers must check for null. Several
			// defs may share one arisName, e.g. one attribute feeding two properties.
			if (arrayAttr.Count == 0) return null;
			return arrayAttr;
		}

		public ArisAttrDef GetByAlfaName(string alfaName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].alfaName == alfaName)
					return this[i];

			}
			return null;
		}
	}

	public class ArisDefArray : AlfaObjectArray
	{
		public new ArisDef this[int index]
		{
			get { return (ArisDef)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Returns only the first def with this arisName, unlike ArisAttrDefArray.GetByName which
		/// returns all of them.
		/// </summary>
		public ArisDef GetByName(string arisName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].arisName == arisName)
					return this[i];
			}
			return null;
		}

		public ArisDef GetByAlfaName(string alfaName)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].alfaName == alfaName)
					return this[i];
			}
			return null;
		}
	}
}
