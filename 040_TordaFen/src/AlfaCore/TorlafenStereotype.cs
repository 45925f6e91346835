/*
 * Holds named stereotype definitions and moves them, singly and as lists, between memory and four
 * formats: a binary buffer, a BinaryWriter/BinaryReader stream, XML and JSON. AlfaStereotypeArray
 * is a typed list over the base object array. It looks items up by name and, for binary data,
 * writes an Int32 count followed by each item's fields in a fixed order. The binary readers branch
 * on the global AlfaRunTimeEnv.AdbVersion, so that value must match the data before any GetFrom
 * call. The writers always emit the newest layout, including a placeholder boolean that the
 * readers skip.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore
{
    public class AlfaStereotypeArray : AlfaObjectArray, System.Collections.Generic.IEnumerable<AlfaStereotype>
    {
        // Constructors
        public AlfaStereotypeArray()
        {
            return;
        }
        public AlfaStereotypeArray(int aSize)
            : base(aSize)
        {
            return;
        }
        // Properties
        public AlfaStereotype this[int index]
        {
            // The cast throws InvalidCastException if an object of another type was stored through
            // the base class.
            get { return (AlfaStereotype)(base[index]); }
            set { base[index] = value; }
        }

        // Methods
        public void Set(AlfaStereotypeArray anArray)
        {
            // Replaces the current contents with the items of anArray, keeping their order.
            Clear();
            for (Int32 N = 0; N < anArray.Count; ++N)
                base.Add(anArray[N]);
        }
        public bool Contains(string aName)
        {
            // Matching uses String.CompareTo, a culture-sensitive comparison, and returns on the
            // first item whose Name compares equal; a null aName never matches because any string
            // compares greater than null.
            for (Int32 N = 0; N < Count; ++N)
            {
                if (this[N].Name.CompareTo(aName) == 0)
                    return true;
            }
            return false;
        }
        public AlfaStereotype? Find(string aName)
        {
            // Same search as Contains but returns the item itself, so with duplicate names only
            // the first is ever found; null when nothing matches.
            for (Int32 N = 0; N < Count; ++N)
            {
                if (this[N].Name.CompareTo(aName) == 0)
                    return this[N];
            }
            return null;
        }
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            Int32 size;

            // Layout is an Int32 count, then each item's fields as written by
            // AlfaStereotype.PutIntoBuffer; GetFromBuffer reads it back in the same order.
            size = Count;
            aBuffer.Put(size);
            for (Int32 N = 0; N < size; ++N)
                this[N].PutIntoBuffer(aBuffer);
        }
        public void PutIntoStream(BinaryWriter aWriter)
        {
            Int32 size;

            // Same count-then-items layout as PutIntoBuffer, read back by GetFromStream.
            size = Count;
            aWriter.Write(size);
            for (Int32 N = 0; N < size; ++N)
                this[N].PutIntoStream(aWriter);
        }
        public virtual void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // Existing items are discarded first, and each entry becomes a fresh AlfaStereotype
            // whose field layout depends on AlfaRunTimeEnv.AdbVersion; a count of 0 leaves the
            // list empty.
            Clear();
            Int32 size = aBuffer.GetInt();
            Reallocate(size);
            for (Int32 N = 0; N < size; ++N)
            {
                AlfaStereotype stereotype = new AlfaStereotype();
                stereotype.GetFromBuffer(aBuffer);
                Add(stereotype);
            }
        }
        public virtual void GetFromStream(BinaryReader aReader)
        {
            Clear();
            // The count must precede the items, exactly as PutIntoStream wrote it.
            Int32 size = aReader.ReadInt32();
            Reallocate(size);
            for (Int32 N = 0; N < size; ++N)
            {
                AlfaStereotype stereotype = new AlfaStereotype();
                stereotype.GetFromStream(aReader);
                Add(stereotype);
            }
        }       
        public AlfaStrArray GetNames()
        {
            // Names are collected in list order, duplicates included.
            AlfaStrArray list = new AlfaStrArray();

            for (Int32 N = 0; N < this.Count; ++N)
                list.Add(this[N].Name);
            return list;
        }
        public void ReadFromXml(string xml)
        {
            // Null, empty or whitespace-only input clears the list instead of being parsed.
            if (string.IsNullOrWhiteSpace(xml))
            {
                this.Clear();
                return;
            }
            // Parsing fills a separate list and only replaces the contents after the whole
            // document has been read, so on a parse error this array keeps its previous items.
            AlfaStereotypeArray items = new AlfaStereotypeArray();
            Stream stream = new MemoryStream();
            try
            {                
                StreamWriter sw = new StreamWriter(stream, System.Text.Encoding.UTF8);
                sw.Write(xml);
                sw.Flush();
                stream.Position = 0;
                XmlTextReader reader = new XmlTextReader(stream);
                // With no resolver the reader does not fetch external DTDs or entities referenced
                // by the text.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Every Stereotype element at any depth becomes an item and other elements
                        // are passed over, so a document without one yields an empty list.
                        if (reader.Name.CompareTo("Stereotype") == 0)
                        {
                            AlfaStereotype item = new AlfaStereotype();
                            // ReadXml consumes the element's attributes and its content up to the
                            // first end tag, after which this loop resumes with the following
                            // nodes.
                            item.ReadXml(reader);
                            items.Add(item);
                        }
                    }
                }
                Clear();
                this.Set(items);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown unchanged, and the finally block still closes
                // the stream.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        System.Collections.Generic.IEnumerator<AlfaStereotype> System.Collections.Generic.IEnumerable<AlfaStereotype>.GetEnumerator()
        {
            // Enumerates the base ArrayList storage; the typed foreach casts each element and
            // throws InvalidCastException for an object of another type.
            foreach (AlfaStereotype item in (ArrayList)this)
            {
                yield return item;
            }
        }
    }


    public class AlfaStereotype : IAlfaJsonSerializable
    {
        /// <summary>
        /// String fields start empty rather than null, so every writer below has a value for each
        /// field on a freshly constructed object.
        /// </summary>
        private string name = "";
        private string caption = "";
        private string description = "";
        private string captionPlural = "";
        private string comment = "";
        private bool bHasMandates;
        private string idPrefix = string.Empty;

        // Methods
        public AlfaStereotype()
        {
            return;
        }
        /// <summary>
        /// Only a string or a TorlafenClass with an equal name matches. Any other object returns
        /// false, including another TorlafenStereotype.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                if (name.Equals((string)obj))
                    return true;
            }
            else if (obj is AlfaClass)
            {
                if (name.Equals(((AlfaClass)obj).Name))
                    return true;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Hashes the name only, in line with Equals, which compares by name against strings
            // and classes.
            return name.GetHashCode();
        }
        /// <summary>
        /// Any argument that is not a string is cast to TorlafenStereotype. Another type throws
        /// InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is string)
                return name.CompareTo((string)obj);
            AlfaStereotype stereotype = (AlfaStereotype)obj;
            return name.CompareTo(stereotype.name);
        }

        // Properties
        public string Name { get { return name; } set { name = value; } }
        public bool HasMandates { get { return bHasMandates; } set { bHasMandates = value; } }
        public string Caption 
        { 
            get 
            { 
                // An empty caption falls back to the name: with name "Risk" and caption "",
                // Caption returns "Risk", while the stored value stays empty.
                if (caption != "") 
                    return caption; 
                return name; 
            } 
            set 
            {
                caption = value;
            }
        }

        public string Description { get { return description; } set { description = value; } }
        public string CaptionPlural { get { return captionPlural; } set { captionPlural = value; } }
        [JsonIgnore]
        public string CaptionRealValue { get { return caption; } set { caption = value; } } // Caption property can derive and it is needed for serialization because '0' is saved for propertises derived by default  
        public string Comment { get { return comment; } set { comment = value; } }
        /// <summary>
        /// Three states, true, false or null for unset, which the binary formats encode as 1, 0 and
        /// 2.
        /// </summary>
        public bool? StatutoryLanguage {get; set;}
        public string IDPrefix { get { return idPrefix; } set { idPrefix = value; } }

        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {

            aBuffer.Put(name);
            aBuffer.Put(caption);
            aBuffer.Put(captionPlural);
            aBuffer.Put(comment);
            aBuffer.Put(bHasMandates);
            // A placeholder boolean kept in the layout; readers at version 524 and above read and
            // discard it.
            aBuffer.Put(false);

            // Encodes null as 2, true as 1 and false as 0.
            byte _sl = 2;
            if ( this.StatutoryLanguage != null )
            {
                _sl = ( StatutoryLanguage == true ? (byte)1 : (byte)0 );
            }
            aBuffer.Put(_sl);
            aBuffer.Put(description);
            aBuffer.Put(idPrefix);
        }
        public void PutIntoStream(BinaryWriter aWriter)
        {
            aWriter.Write(name);
            aWriter.Write(caption);
            aWriter.Write(captionPlural);
            aWriter.Write(comment);
            aWriter.Write(bHasMandates);
            // Same placeholder and encoding as PutIntoBuffer, so both binary forms share one field
            // order.
            aWriter.Write(false);

            byte _sl = 2;
            if ( this.StatutoryLanguage != null )
            {
                _sl = ( StatutoryLanguage == true ? (byte)1 : (byte)0 );
            }
            aWriter.Write(_sl);
            aWriter.Write(description);
            aWriter.Write(idPrefix);
        }
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            name = aBuffer.GetString();
            caption = aBuffer.GetString();
            captionPlural = aBuffer.GetString();
            comment = aBuffer.GetString();
            bHasMandates = aBuffer.GetBoolean();
            // Versions 524 and above carry the placeholder boolean, and versions 524 through 701
            // also carry a string after it; both are read only to advance past them.
            if (AlfaRunTimeEnv.AdbVersion >= 524)
            {
                aBuffer.GetBoolean();
                if (AlfaRunTimeEnv.AdbVersion <= 701)
                    aBuffer.GetString();
            }
            // The byte is read here with no version check, unlike GetFromStream; any value other
            // than 0 or 1, including the 2 written for null, leaves the property null.
            StatutoryLanguage = null;
            byte _statutoryLanguage = aBuffer.GetByte();
            switch(_statutoryLanguage)
            {
                case 0:
                    StatutoryLanguage = false; 
                    break;
                case 1: 
                    StatutoryLanguage = true; 
                    break;
            }

            // Below version 10040007 description and idPrefix are not read and keep their previous
            // values.
            if (AlfaRunTimeEnv.AdbVersion >= 10040007)
            {
                description = aBuffer.GetString();
                idPrefix = aBuffer.GetString();
            }
        }
        public void GetFromStream(BinaryReader aReader)
        {
            name = aReader.ReadString();
            caption = aReader.ReadString();
            captionPlural = aReader.ReadString();
            comment = aReader.ReadString();
            bHasMandates = aReader.ReadBoolean();

            // Same placeholder handling as GetFromBuffer.
            if (AlfaRunTimeEnv.AdbVersion >= 524)
            {
                aReader.ReadBoolean();
                if (AlfaRunTimeEnv.AdbVersion <= 701)
                    aReader.ReadString();
            }
            StatutoryLanguage = null;
            // In the stream format the statutory-language byte exists only from version 10040006;
            // earlier data leaves the property null.
            if (AlfaRunTimeEnv.AdbVersion >= 10040006)
            {
                byte _statutoryLanguage = aReader.ReadByte();
                switch(_statutoryLanguage)
                {
                    case 0: 
                        StatutoryLanguage = false; 
                        break;
                    case 1: 
                        StatutoryLanguage = true; 
                        break;
                }
            }
            // Description and idPrefix are gated separately here, from 10040007 and from 10090002,
            // so data between the two leaves idPrefix unchanged.
            if (AlfaRunTimeEnv.AdbVersion >= 10040007)
            {
                description = aReader.ReadString();
            }
            if ( AlfaRunTimeEnv.AdbVersion >= 10090002 )
            {
                idPrefix = aReader.ReadString();
            }
        }
        public virtual void ReadXml(XmlReader reader)
        {
            // Attributes are matched by exact, case-sensitive name; unknown ones are ignored and
            // missing ones leave the field as it was. HasMandates is lowercased first, so "True"
            // parses like "true".
            for (Int32 N = 0; N < reader.AttributeCount; ++N)
            {
                reader.MoveToAttribute(N);
                switch (reader.Name)
                {
                    case "Name":
                        this.name = reader.Value;
                        break;
                    case "Caption":
                        this.caption = reader.Value;
                        break;
                    case "CaptionPlural":
                        this.captionPlural = reader.Value;
                        break;
                    case "Description":
                        this.description = reader.Value;
                        break;                        
                    case "Comments":
                        this.comment = reader.Value;
                        break;
                    case "HasMandates":
                        this.bHasMandates = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                        break;
                    case "StatutoryLanguage":
                        this.StatutoryLanguage = XmlSerializableUtils.GetNullableBoolValue(reader, "StatutoryLanguage");
                        break;
                    case "IDPrefix":
                        this.idPrefix = reader.Value;
                        break;
                }
            }
            // Returns from the last attribute to the element itself so that IsEmptyElement refers
            // to the element.
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return;

            // Child content is not read into fields; nodes are consumed until the first end tag,
            // which for a Stereotype without nested elements is its own closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }
        public virtual void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Writes the stored caption rather than the derived Caption, so an empty caption
            // round-trips as empty; StatutoryLanguage is omitted when null, and ReadXml then
            // leaves it unset.
            xmlWriter.WriteStartElement("Stereotype");
            xmlWriter.WriteAttributeString("Name", this.name);
            xmlWriter.WriteAttributeString("Caption", this.caption);
            xmlWriter.WriteAttributeString("Description", this.description);
            xmlWriter.WriteAttributeString("CaptionPlural", this.captionPlural);
            xmlWriter.WriteAttributeString("Comments", this.comment);
            xmlWriter.WriteAttributeString("HasMandates", XmlConvert.ToString(this.bHasMandates));
            if (this.StatutoryLanguage != null)
            {
                xmlWriter.WriteAttributeString("StatutoryLanguage", XmlConvert.ToString(this.StatutoryLanguage.Value));
            }
            xmlWriter.WriteAttributeString("IDPrefix", this.idPrefix);
            xmlWriter.WriteEndElement();
        }

        public void WriteJson(AlfaJsonWriter aWriter)
        {
            aWriter.WriteStartObject();

            // Uses the key "comment" in lowercase where the XML form uses "Comments", and writes
            // the stored caption, not the fallback to the name.
            aWriter.WriteProperty("Name", name);
            aWriter.WriteProperty("Caption", caption);
            aWriter.WriteProperty("CaptionPlural", captionPlural);
            aWriter.WriteProperty("Description", description);
            aWriter.WriteProperty("comment", comment);
            aWriter.WriteProperty("HasMandates", bHasMandates);
            aWriter.WriteProperty("StatutoryLanguage", StatutoryLanguage);
            aWriter.WriteProperty("IDPrefix", idPrefix);

            aWriter.WriteEndObject();
        }

        public void ReadJson(AlfaJsonReader aReader)
        {
            // Advances the reader to the end of the current object without assigning any field, so
            // reading JSON leaves this instance as it was.
            while (aReader.Read())
            {
                if ( aReader.IsObjectEnd )
                    break;
            }

            return;
        }
    }
}
