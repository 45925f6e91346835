/*
 * Converts one page of CommandCentral license records into Briritor License models and tags each
 * with the configured data connection name. Import calls the client once, copies its paging values
 * and maps every returned item. When a license key is an XML document, it is flattened into a list
 * of LicenseKeyAttribute rows. Each row gets a sequential NodeId and the NodeId of its enclosing
 * element as ParentNodeId, so the tree can be rebuilt from the flat list. Attributes become child
 * rows of their element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Briritor.Extensions.CommandCentralDataImport.Data.BriritorModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;

namespace Briritor.Extensions.CommandCentralDataImport.Importers
{
    public class ListOfLicensesImporter : IDataImporter<License>
    {
        public string DataConnectionName { get; set; }
        public ICommandCentralClient Client { get; set; }

        /// <summary>
        /// The client is required, but dataConnectionName is not checked and may be null, in which
        /// case every imported record carries null.
        /// </summary>
        public ListOfLicensesImporter(ICommandCentralClient client, string dataConnectionName)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            Client = client;
            DataConnectionName = dataConnectionName;
        }

        public IImportResponse<License> Import()
        {
            ImportResponse<License> returnResult = new ImportResponse<License>();
            // Only one Execute call is made per Import; the paging values copied below let a
            // caller decide whether to import again.
            ICommandCentralResponse commandCentralResponse = Client.Execute();

            returnResult.NextPageAvailable = commandCentralResponse.NextPageAvailable;
            returnResult.NextStartPage = commandCentralResponse.NextStartPage;
            returnResult.Data.AddRange(ProcessResponse(commandCentralResponse));

            return returnResult;
        }

        private IList<License> ProcessResponse(ICommandCentralResponse commandCentralResponse)
        {
            List<License> licenses = new List<License>();

            foreach(var ccData in commandCentralResponse.Data)
            {
                // Every item must be a CommandCentral License: for any other type the as cast
                // yields null, and TransformLicense throws when it reads its properties.
                var ccLicense = ccData as Data.CommandCentralModels.License;

                licenses.Add(TransformLicense(ccLicense));
            }

            return licenses;
        }

        private License TransformLicense(Data.CommandCentralModels.License ccLicense)
        {
            return new License()
            {
                DataConnectionName = this.DataConnectionName,
                AddedBy = ccLicense.AddedBy,
                AddedDate = ccLicense.AddedDate,
                Alias = ccLicense.Alias,
                ExpirationDate = ccLicense.ExpirationDate,
                InstallationType = ccLicense.InstallationType,
                LicenseKeyType = ccLicense.LicenseKeyType,
                OS = ccLicense.OS,
                PlatformCodes = ccLicense.PlatformCodes,
                ProductCode = ccLicense.ProductCode,
                ProductName = ccLicense.ProductName,
                LicenseKeyAttributes = TransformLicenseKeyXmlToLicenseKeyAttributes(ccLicense.LicenseKey)
            };
        }

        private List<LicenseKeyAttribute> TransformLicenseKeyXmlToLicenseKeyAttributes(string licenseKeyXmlString)
        {
            // A null or empty key yields an empty list rather than null, so LicenseKeyAttributes
            // always holds a list.
            if(string.IsNullOrEmpty(licenseKeyXmlString))
            {
                return new List<LicenseKeyAttribute>();
            }

            // A key that does not start exactly with the XML declaration, including one with
            // leading whitespace, is treated as having no attributes.
            if (!licenseKeyXmlString.StartsWith("<?xml"))
            {
                return new List<LicenseKeyAttribute>();
            }

            // Malformed XML makes the reader throw an XmlException, which is not caught here and
            // ends the whole Import.
            using (System.IO.StringReader stringReader = new System.IO.StringReader(licenseKeyXmlString))
            using (XmlReader reader = XmlReader.Create(stringReader, GetXmlReaderSettings()))
            {
                var licenseKeyAttributes = CreateLicenceKeyAttributes(reader);
               
                return licenseKeyAttributes;
            }
            
        }

        private XmlReaderSettings GetXmlReaderSettings()
        {
            // Comments, processing instructions and whitespace-only nodes are not reported by the
            // reader, so fewer node types reach the loop below.
            return new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true
            };
        }

        /// <summary>
        /// Reads an XML string and turns it into a flat list of LicenseKeyAttributes
        /// </summary>
        /// <param name="reader">XML input as XMLReader</param>
        /// <returns>List of LicenseKeyAttributes</returns>
        private List<LicenseKeyAttribute> CreateLicenceKeyAttributes(XmlReader reader)
        {
            List<LicenseKeyAttribute> licenceKeyAttributes = new List<LicenseKeyAttribute>();
            // lka always holds the most recently created element row, so a Text node's value is
            // stored on the element whose start tag came last.
            LicenseKeyAttribute lka = new LicenseKeyAttribute();

            // nodeId is passed by reference to the helpers, so elements and attributes draw from
            // one counter that starts at 0 for each key.
            int nodeId = 0;
            // The stack holds the NodeId of each open element; its top is the parent of the next
            // element or attribute.
            var parentStack = new Stack<int?>();

            // Example: <k a=" x "><v>5</v></k> gives k (NodeId 0, parent null), a (1, parent 0,
            // value x) and v (2, parent 0, value 5).
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A self-closing element without attributes, such as <e/>, produces no row
                        // and no push, because the reader reports no end tag for it.
                        if (!reader.IsEmptyElement || reader.HasAttributes)
                        {
                            // Depth 0 is the root element, which has no parent; at deeper levels
                            // the enclosing element's id is on top of the stack.
                            int? parentId = (reader.Depth == 0) ? (int?)null : parentStack.Peek();
                            lka = CreateLicenseKeyAttribute(reader.Name, ref nodeId, null, parentId);
                            licenceKeyAttributes.Add(lka);
                            parentStack.Push(lka.NodeId);

                            if (reader.HasAttributes)
                            {
                                List<LicenseKeyAttribute> attributesFromNode = CreateLicenceKeyAttributesFromNodeAttributes(reader, ref nodeId, parentStack.Peek());
                                licenceKeyAttributes.AddRange(attributesFromNode);
                            }

                            // A self-closing element with attributes gets no EndElement node, so
                            // its id is popped here to keep the stack matched.
                            if (reader.IsEmptyElement)
                            {
                                parentStack.Pop();
                            }
                        }
                        break;
                    case XmlNodeType.Text:
                        lka.NodeValue = reader.Value;
                        break;
                    case XmlNodeType.EndElement:
                        parentStack.Pop();
                        break;
                }
            }

            return licenceKeyAttributes;
        }

        private List<LicenseKeyAttribute> CreateLicenceKeyAttributesFromNodeAttributes(XmlReader reader, ref int nodeId, int? parentId)
        {
            List<LicenseKeyAttribute> licenceKeyAttributes = new List<LicenseKeyAttribute>();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                // Attribute values are trimmed, while element text is stored exactly as read.
                var licenseKeyAttribute = CreateLicenseKeyAttribute(reader.Name, ref nodeId, reader.Value.Trim(), parentId);

                licenceKeyAttributes.Add(licenseKeyAttribute);
            }

            // Without this, the caller's IsEmptyElement check would run on the last attribute
            // instead of on the element.
            reader.MoveToElement(); // Moves the reader back to the element node.
            return licenceKeyAttributes;
        }

        /// <summary>
        /// Returns the current counter value as NodeId and then advances it, so ids are unique
        /// within one license key.
        /// </summary>
        private LicenseKeyAttribute CreateLicenseKeyAttribute(string nodeName, ref int nodeId, string value, int? parentId)
        {
            return new LicenseKeyAttribute()
            {
                NodeId = nodeId++,
                NodeName = nodeName,
                NodeValue = value,
                ParentNodeId = parentId
            };
        }
    }
}
