/*
 * Exports one property of every instance of a class to an XML file, and imports such a file back
 * inside an in-memory transaction. Export writes a PropValueExport root carrying the class and
 * property names, with one Instance element per row holding its reference and value text. Import
 * finds the root and resolves class and property once in ReadXml. ReadInstance then loads or
 * creates each instance, sets the value, or adds relations for reference-typed properties.
 */
using QuanoLix;
using System.Xml;
using System.Text;
using System.IO;

namespace AlfaCore
{
    public class PropValueExport
    {
        public PropValueExport()
        {
        }
        public void Export(string aFileName, AlfaModelSource aMS, string aClassName, string aPropName)
        {
            AlfaSql aSql = new AlfaSql(aClassName, aPropName);
            AlfaDataSet ds = aMS.GetDataSet(aSql);
            AlfaXmlWriter writer = null;
            try
            {
                writer = new AlfaXmlWriter(aFileName, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("PropValueExport");
                writer.WriteAttributeString("Class", aClassName);
                writer.WriteAttributeString("Property", aPropName);
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaValue aVal = ds.GetValue(i, aPropName);
                    writer.WriteStartElement("Instance");
                    writer.WriteAttributeString("ID", ds[i].Reference.ToString());
                    // Reference arrays are written as a comma list so that ReadInstance can split
                    // them on ',' again.
                    if (aVal.Defined() && aVal.Type == AlfaValueType.ReferenceArray)
                        writer.WriteAttributeString("Val", ((AlfaRefCValue)aVal).Datum.ToCommaString());
                    else
                        writer.WriteAttributeString("Val", aVal.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
        public void Import(string aFileName, AlfaModelSource aMS)
        {
            XmlTextReader reader = null;
            // The transaction is opened before reading, and the finally block ends it with isOk.
            // That flag is set only after the read loop runs to its end without an exception.
            aMS.StartInMemoryTransaction(true);
            bool isOk = false;
            try
            {
                reader = new XmlTextReader(new StreamReader(aFileName, Encoding.UTF8));
                // A null resolver stops the reader from fetching external resources, such as a
                // DTD, named in the file.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "PropValueExport")
                            {
                                ReadXml(reader, aMS);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
                isOk = true;
            }
            finally
            {
                if (reader != null) reader.Close();
                aMS.EndInMemoryTransaction(isOk, false);
            }


        }
        /// <summary>
        /// Attribute order does not matter and unknown attributes are ignored. An empty root
        /// returns before the class lookup, so it imports nothing. A missing class or property
        /// throws, which ends the import through the caller's finally block.
        /// </summary>
        public void ReadXml(XmlReader reader, AlfaModelSource aMS)
        {
            string aClassName = "";
            string aPropName = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Class")
                {
                    aClassName = reader.Value;
                }
                else if (reader.Name == "Property")
                {
                    aPropName = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            AlfaClass aCls = aMS.FindClassByName(aClassName);
            if (aCls == null)
                throw new AlfaCoreException(Tr.Translate("The class has not been found."));
            int iProp = aCls.GetPropertyIndex(aPropName);
            if (iProp == -1)
                throw new AlfaCoreException(Tr.Translate("Property has not been found."));

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "Instance")
                        {
                            ReadInstance(reader, aMS, iProp);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        /// <summary>
        /// A missing ID leaves an empty reference. A failure in GetInstanceForUpdate is only
        /// logged, and the instance is then created with the reference's instance id, registered in
        /// memory and recorded in the active transaction.
        /// </summary>
        public void ReadInstance(XmlReader reader, AlfaModelSource aMS, int iProp)
        {
            AlfaReference aRef = AlfaReference.Empty;
            string strVal = "";
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "ID")
                {
                    aRef = new AlfaReference(reader.Value);
                }
                else if (reader.Name == "Val")
                {
                    strVal = reader.Value;
                }
            }
            reader.MoveToElement();
            AlfaClass aCls = aMS.FindClassById(aRef.ClassId);
            AlfaInstRef aInstRef = new AlfaInstRef(aRef);
            try
            {
                aMS.GetInstanceForUpdate(aInstRef);
            }
            catch (System.Exception anEx)
            {
                LogHelper.WriteDebug(LogSubjects.Debug, anEx.Message, anEx);
            }
            if (aInstRef.Instance == null)
            {
                aInstRef.Instance = aCls.CreateInstance(aRef.InstanceId);
                aMS.AddInstanceIntoMemory(aInstRef.Instance, false);
                aMS.GetActiveTransaction().CreateInstance(aInstRef.Instance);
            }
            AlfaValue aVal = aInstRef.Instance.GetValue(iProp);
            // An empty Val clears the property instead of parsing it.
            if (strVal == "")
            {
                aVal.Clear();
                return;
            }

            switch (aVal.Type)
            {
                case AlfaValueType.Reference:
                    {
                        AlfaReference aNewRef = new AlfaReference(strVal);
                        // A reference value is added as a relation named after the property rather
                        // than set on the value directly.
                        aMS.AddRelation(aRef, aCls.GlobalProperties[iProp].Name, aNewRef);
                        return;
                    }
                case AlfaValueType.ReferenceArray:
                    {
                        // Splits the comma list and adds one relation per element, e.g. "a,b"
                        // leads to two AddRelation calls.
                        AlfaRefArray aRefArray = new AlfaRefArray(strVal, ',');
                        for (int i = 0; i < aRefArray.Count; i++)
                            aMS.AddRelation(aRef, aCls.GlobalProperties[iProp].Name, aRefArray[i]);
                        return;
                    }
                default:
                    // All other types are parsed from the attribute text by Set.
                    aVal.Set(strVal);
                    break;
            }

        }
    }
}
