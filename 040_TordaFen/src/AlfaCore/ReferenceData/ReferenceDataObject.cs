/*
 * Holds one reference-data record: a class name, an identifying ReferenceDataID, named typed
 * property values, named relations to other records, nested records and design info. WriteXml
 * emits these as child elements and ReadXml rebuilds them, recursing into nested records and
 * relations, which read up to their own end tags. GetFromInstance copies an AlfaInstance's
 * defined, non-reference, non-static property values into the record, while PutIntoInstance writes
 * them back, clearing target values the record lacks. Equality and hashing follow the ID's text,
 * so records with equal IDs are treated as the same.
 */
using System;
using QuanoLix;

namespace AlfaCore.ReferenceData {
   public class ReferenceDataObject : IAlfaXmlSerializable, IDefAttributes, IDesignInfoObject {
      /// <summary>
      /// Taken from the instance by GetFromInstance and overwritten with the target's reference by
      /// both PutIntoInstance methods; WriteXml does not write it.
      /// </summary>
      public AlfaReference Reference { get; set; } = AlfaReference.Empty;

      public const string XMLTAG = "ReferenceDataObject";
      public string XmlElementTag {
         get { return XMLTAG; }
      }

      private string className = "";
      private ReferenceDataID id = new ReferenceDataID();
      /// <summary>
      /// Maps property names to AlfaValue objects, which are cast back to AlfaValue on read.
      /// </summary>
      private AlfaNameObjectCollection properties = new AlfaNameObjectCollection();
      private ReferenceDataRelationArray relations = new ReferenceDataRelationArray();
      private ReferenceDataObjectArray subobjects = new ReferenceDataObjectArray();

      public ReferenceDataObject() { }

      public ReferenceDataObject(ReferenceDataID anID) {
         id = anID;
      }

      public ReferenceDataID ID {
         get { return id; }
         set { id = value; }
      }

      /// <summary>
      /// A record equals another record or an ID with equal ID pairs, or an AlfaReference equal to
      /// its Reference; anything else falls back to reference equality.
      /// </summary>
      public override bool Equals(object obj) {
         if(obj is ReferenceDataObject) {
            return id.Equals(((ReferenceDataObject)obj).ID);
         } else if(obj is ReferenceDataID) {
            return id.Equals(obj);
         } else if(obj is AlfaReference) {
            return Reference.Equals(obj);
         }
         return base.Equals(obj);
      }

      /// <summary>
      /// Hashes the ID's string form, the same text ReferenceDataID hashes, so records with equal
      /// IDs share a hash.
      /// </summary>
      public override int GetHashCode() {
         return this.ToString().GetHashCode();
      }

      public override string ToString() {
         return id.ToString();
      }

      public string ClassName {
         get { return className; }
         set { className = value; }
      }
      public ReferenceDataObjectArray SubObjects {
         get { return subobjects; }
         set { subobjects = value; }
      }
      public ReferenceDataRelationArray Relations { get { return relations; } }

      public AlfaStrArray GetPropertyNames() {
         return new AlfaStrArray(properties.Keys);
      }

      /// <summary>
      /// The cast lets a null entry through; PutIntoInstance treats a null result as an absent
      /// property.
      /// </summary>
      public AlfaValue GetPropertyValue(string aPropName) {
         return (AlfaValue)properties[aPropName];
      }

      public void AddProperty(string aPropName, AlfaValue aVal) {
         properties.Add(aPropName, aVal);
      }

      /// <summary>
      /// The given ID object is stored itself, so later changes to that ID also show in the
      /// relation.
      /// </summary>
      public ReferenceDataRelation AddRelation(string aRelName, ReferenceDataID objID) {
         ReferenceDataRelation rel = new ReferenceDataRelation();
         rel.Name = aRelName;
         rel.ID = objID;
         relations.Add(rel);
         return rel;
      }

      public ReferenceDataRelation AddRelation(string aRelName, string anIDName, string anIDVal) {
         ReferenceDataRelation rel = new ReferenceDataRelation();
         rel.Name = aRelName;
         // The pair goes through the inherited two-argument Add, so the value is stored as given,
         // without the upper-casing and blank checks of the ID's own Add.
         rel.ID.Add(anIDName, anIDVal);
         relations.Add(rel);
         return rel;
      }

      public ReferenceDataRelation GetRelation(string aRelName) {
         return relations.GetRelation(aRelName);
      }

      public ReferenceDataRelationArray GetRelations(string aRelName) {
         return relations.GetRelations(aRelName);
      }

      /// <summary>
      /// Expects the reader to be on the record's start element; a missing ClassName becomes an
      /// empty string.
      /// </summary>
      public void ReadXml(System.Xml.XmlReader xmlReader) {
         className = xmlReader.GetAttribute("ClassName");
         if(className == null) {
            className = "";
         }

         // A self-closing element has no children and no end tag to wait for.
         if(xmlReader.IsEmptyElement) return;

         // Children may come in any order, and unknown element names are ignored. The loop returns
         // at the first end tag it meets, which is this element's own as long as each child reader
         // has consumed its own end tag, as the relation and nested-record readers do.
         while(xmlReader.Read()) {
            switch(xmlReader.NodeType) {
            case System.Xml.XmlNodeType.Element:
               if(xmlReader.Name == "ID") {
                  // The ID reader takes only attributes, so several ID elements add their pairs to
                  // the same ID.
                  id.ReadXml(xmlReader);
               } else if(xmlReader.Name == "AlfaPropertyValue") {
                  string name = xmlReader.GetAttribute("Name");
                  string aValType = xmlReader.GetAttribute("Type");
                  // Enum.Parse throws on a missing or unrecognised type name; a name that parses
                  // to Unknown is rejected separately.
                  AlfaValueType type = (AlfaValueType)Enum.Parse(typeof(AlfaValueType), aValType);
                  if(type == AlfaValueType.Unknown) {
                     throw new AlfaCoreException(Tr.Translate("Unknown AlfaValue type."));
                  }
                  AlfaValue val = AlfaValue.MakeValue(type);
                  val.ReadXmlDatum(xmlReader);
                  properties.Add(name, val);
               } else if(xmlReader.Name == ReferenceDataRelation.XMLTAG) {
                  ReferenceDataRelation rel = new ReferenceDataRelation();
                  rel.ReadXml(xmlReader);
                  relations.Add(rel);
               } else if(xmlReader.Name == ReferenceDataObject.XMLTAG) {
                  ReferenceDataObject refObj = new ReferenceDataObject();
                  // The recursive call builds the nested record and stops at that record's own end
                  // tag.
                  refObj.ReadXml(xmlReader);
                  subobjects.Add(refObj);
               } else if(xmlReader.Name == "ObjectDesignInfo") {
                  // A fresh ObjectDesignInfo replaces the default one before reading.
                  this.DesignInfo = new ObjectDesignInfo();
                  DesignInfo.ReadXml(xmlReader);
               }
               break;
            case System.Xml.XmlNodeType.EndElement:
               return;
            }
         }
      }
      /// <summary>
      /// Writes the record as one element: the ClassName attribute, the ID pairs, properties with
      /// their type names, relations, nested records, then design info.
      /// </summary>
      public void WriteXml(AlfaXmlWriter xmlWriter) {
         xmlWriter.WriteStartElement(XMLTAG);
         xmlWriter.WriteAttributeString("ClassName", className);

         id.WriteXml(xmlWriter);

         AlfaStrArray keys = new AlfaStrArray(properties.Keys);
         for(int i_key = 0; i_key < keys.Count; i_key++) {
            string key = keys[i_key];

            AlfaValue val = (AlfaValue)properties[key];
            // Null property values are skipped, so they are absent after a read.
            if(val != null) {
               xmlWriter.WriteStartElement("AlfaPropertyValue");
               xmlWriter.WriteAttributeString("Name", key);

               // The type name is written so that ReadXml can create the matching AlfaValue
               // through Enum.Parse and MakeValue.
               xmlWriter.WriteAttributeString("Type", val.TypeToString());

               val.WriteXmlDatum(xmlWriter);

               xmlWriter.WriteEndElement();
            }
         }

         for(int i_relation = 0; i_relation < relations.Count; i_relation++) {
            relations[i_relation].WriteXml(xmlWriter);
         }

         for(int i_subobject = 0; i_subobject < subobjects.Count; i_subobject++) {
            subobjects[i_subobject].WriteXml(xmlWriter);
         }

         DesignInfo.WriteXml(xmlWriter);

         xmlWriter.WriteEndElement();
      }

      #region converting from/to AlfaInstance
      /// <summary>
      /// puts the content of an given instance into this reference data
      /// object
      /// </summary>
      public void GetFromInstance(AlfaInstance anInst) {
         // The existing property collection is not cleared first, so values copied here are added
         // to any already present.
         Reference = anInst.Reference;
         this.className = anInst.Class.Name;
         for(int i_prop = 0; i_prop < anInst.Class.GlobalProperties.Count; i_prop++) {
            AlfaProperty prop = anInst.Class.GlobalProperties[i_prop];

            // Reference and static properties are not copied, and neither are values that are null
            // or have neither a value nor a translation defined.
            if(prop.IsReference() || prop.IsStatic) continue;

            AlfaValue v = anInst.GetValue(prop.Name);
            if(v != null) {
               if(v.Defined() || v.TranslationDefined()) {
                  properties.Add(prop.Name, v);
               }
            }
         }
      }
      /// <summary>
      /// Handles only the PRES_OBJ_CONFIG property: it sets the instance value from this record's
      /// CONTENT property, or clears the instance value when CONTENT is absent or undefined. Every
      /// other property of the target is left alone.
      /// </summary>
      public void PutIntoInstanceOldDwbUsage(AlfaInstance trgInst) {
         this.Reference = trgInst.Reference;
         for(int i_prop = 0; i_prop < trgInst.Class.GlobalProperties.Count; i_prop++) {
            AlfaProperty prop = trgInst.Class.GlobalProperties[i_prop];

            if(prop.IsReference() || prop.IsStatic) continue;

            // OLD DWB DATABASE USAGE BEGIN
            if(prop.Name != "PRES_OBJ_CONFIG") continue;


            AlfaValue v = trgInst.GetValue(prop.Name);
            if(v != null) {
               string subPropName = "CONTENT"; // PRES_OBJ_CONFIG

               AlfaValue subPropVal = GetPropertyValue(subPropName);
               if(subPropVal == null) {
                  v.Clear();
                  continue;
               } else if(subPropVal.Defined() || subPropVal.TranslationDefined()) {
                  v.Set(subPropVal);
               } else {
                  v.Clear();
                  continue;
               }
            }
            // OLD DWB DATABASE USAGE END
         }
      }

      /// <summary>
      /// puts the content of this reference data object into an
      /// existing Alfa instance
      /// </summary>
      public void PutIntoInstance(AlfaInstance trgInst) {
         // Reference is overwritten from the target, the opposite direction to the property copy.
         this.Reference = trgInst.Reference;
         for(int i_prop = 0; i_prop < trgInst.Class.GlobalProperties.Count; i_prop++) {
            AlfaProperty prop = trgInst.Class.GlobalProperties[i_prop];

            // The ID property is skipped along with reference and static ones.
            if(prop.IsReference() || prop.IsStatic || prop.Name == "ID") continue;

            AlfaValue v = trgInst.GetValue(prop.Name);
            if(v != null) {
               AlfaValue val = GetPropertyValue(prop.Name);
               // Unlike GetFromInstance, a property the record lacks or leaves undefined clears
               // the target value, so target values the record does not hold do not survive the
               // call.
               if(val == null) {
                  v.Clear();
                  continue;
               } else if(val.Defined() || val.TranslationDefined()) {
                  v.Set(val);
               } else {
                  v.Clear();
                  continue;
               }
            }
         }
      }
      #endregion // converting from/to AlfaInstance


      #region IDefAttributes members
      /// <summary>
      /// Name is the ID's text and cannot be set; Changed and CachedDef always read false and
      /// ignore writes.
      /// </summary>
      public string Name {
         get { return id.ToString(); }
         set { }
      }
      public bool Changed {
         get { return false; }
         set { }
      }
      public bool CachedDef {
         get { return false; }
         set { }
      }

      #endregion IDefAttributes members

      #region IDesignInfoObject
      /// <summary>
      /// Starts non-null, so WriteXml has design info to write for records that never read an
      /// ObjectDesignInfo element.
      /// </summary>
      public ObjectDesignInfo DesignInfo { get; set; } = new ObjectDesignInfo();
      #endregion
   }
}
