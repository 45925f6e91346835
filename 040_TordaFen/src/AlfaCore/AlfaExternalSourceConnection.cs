/*
 * Holds the settings for one connection to an external source and carries them to and from XML
 * attributes, with a typed list that finds a connection by its GUID. WriteXml writes every setting
 * as an attribute of a single element and encrypts the password, leaving it out when it is empty.
 * ReadXml takes the attributes back in any order and decrypts the password. It then moves past any
 * content, so the next read continues after this element. A new connection gets a GUID from
 * AlfaGuid.New and LDAP protocol version 3.
 */
using System;
using System.Xml;
using QuanoLix;
using QuanoLix.Cryptography;

namespace AlfaCore
{
    /// <summary>
    ///   One way to reach an external source: a database connection string or an LDAP server with
    ///   its login. A source lists several; the connectors try them in order and remember the one
    ///   that opened (AlfaExternalSourceManager.SetLastSucceedConnection). The password is written
    ///   encrypted.
    /// </summary>
    public class AlfaExternalSourceConnection : IAlfaXmlSerializable
    {
        public const string XMLTAG = "Connection";

        public AlfaExternalSourceConnection()
        {
            // These defaults hold until ReadXml finds the matching attribute, so an element read
            // without a GUID attribute keeps the GUID generated here.
            GUID = AlfaGuid.New();
            ProtocolVersion = AlfaExtLDAPConnector.ProtocolVersions.V3;
        }

        public string XmlElementTag
        {
            get { return XMLTAG; }
        }

        /// <summary>
        /// Identifies the connection within its source.
        /// </summary>
        public string GUID { get; set; }

        public string Caption { get; set; } = "";

        /// <summary>
        /// Database connection string, or the LDAP server address.
        /// </summary>
        public string ConnectionString { get; set; } = "";

        public string LoginName { get; set; } = "";

        public string LoginPassword { get; set; } = "";

        /// <summary>
        /// LDAP: the entry the searches start from.
        /// </summary>
        public string BaseDN { get; set; } = "";

        /// <summary>
        /// LDAP: the name of the authentication type used to bind.
        /// </summary>
        public string AuthenticationMode { get; set; } = "";

        public AlfaExtLDAPConnector.ProtocolVersions ProtocolVersion { get; set; }

        public bool CaseSensitive { get; set; }

        public bool DisposeAfterQuery { get; set; }

        /// <summary>
        /// LDAP: ask the server to sort the results.
        /// </summary>
        public bool UseSortOptions { get; set; }

        /// <summary>
        /// Falls back to the connection string when no caption is set, so an unnamed connection is
        /// still listed by what it connects to.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Caption) ? ConnectionString : Caption;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes may come in any order, and unknown names are ignored, so a file with
            // extra attributes still loads.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "GUID":
                        GUID = reader.Value;
                        break;
                    case "Caption":
                        Caption = reader.Value;
                        break;
                    case "ConnectionString":
                        ConnectionString = reader.Value;
                        break;
                    case "LoginName":
                        LoginName = reader.Value;
                        break;
                    case "LoginPassword":
                        // An empty attribute gives an empty password without calling the
                        // decryptor. This matches WriteXml, which omits the attribute for an empty
                        // password.
                        LoginPassword = string.IsNullOrEmpty(reader.Value) ? "" : AlfaSymmetricCryptographyManager.DecryptDataFromString(reader.Value);
                        break;
                    case "BaseDN":
                        BaseDN = reader.Value;
                        break;
                    case "AuthenticationMode":
                        AuthenticationMode = reader.Value;
                        break;
                    case "ProtocolVersion":
                        // Parsed ignoring case. A name not in ProtocolVersions makes Enum.Parse
                        // throw, as a malformed boolean does for XmlConvert below.
                        ProtocolVersion = (AlfaExtLDAPConnector.ProtocolVersions)Enum.Parse(typeof(AlfaExtLDAPConnector.ProtocolVersions), reader.Value, true);
                        break;
                    case "CaseSensitive":
                        CaseSensitive = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "DisposeAfterQuery":
                        DisposeAfterQuery = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "UseSortOptions":
                        UseSortOptions = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            }
            // Returns the reader from the last attribute to the element node, so IsEmptyElement
            // and Depth below describe the element itself.
            reader.MoveToElement();

            // Connections carry only attributes; any content up to the end tag is skipped.
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                // Stops at the first end tag at the element's own depth. That is this element's
                // closing tag, even when a nested child has the same name.
                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                {
                }
            }
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // Null properties are written as empty strings and come back from ReadXml as empty,
            // not null.
            writer.WriteAttributeString("GUID", GUID ?? "");
            writer.WriteAttributeString("Caption", Caption ?? "");
            writer.WriteAttributeString("ConnectionString", ConnectionString ?? "");
            writer.WriteAttributeString("LoginName", LoginName ?? "");
            if (!string.IsNullOrEmpty(LoginPassword))
            {
                writer.WriteAttributeString("LoginPassword", AlfaSymmetricCryptographyManager.EncryptDataToString(LoginPassword));
            }
            writer.WriteAttributeString("BaseDN", BaseDN ?? "");
            writer.WriteAttributeString("AuthenticationMode", AuthenticationMode ?? "");
            // Written by enum name, so ReadXml's Enum.Parse can read it back.
            writer.WriteAttributeString("ProtocolVersion", ProtocolVersion.ToString());
            writer.WriteAttributeString("CaseSensitive", XmlConvert.ToString(CaseSensitive));
            writer.WriteAttributeString("DisposeAfterQuery", XmlConvert.ToString(DisposeAfterQuery));
            writer.WriteAttributeString("UseSortOptions", XmlConvert.ToString(UseSortOptions));
            writer.WriteEndElement();
        }
    }

    public class AlfaExternalSourceConnectionArray : AlfaObjectArray
    {
        public AlfaExternalSourceConnectionArray() : base(2) { }

        public new AlfaExternalSourceConnection this[int index]
        {
            get { return (AlfaExternalSourceConnection)base[index]; }

            set { base[index] = value; }
        }

        /// <summary>
        /// The connection with the given GUID, or null.
        /// </summary>
        public AlfaExternalSourceConnection FindByGUID(string aGUID)
        {
            for (int i = 0; i < Count; i++)
            {
                // Uses ordinal, case-sensitive string equality, and the first match wins if two
                // connections share a GUID.
                if (this[i].GUID == aGUID)
                {
                    return this[i];
                }
            }

            return null;
        }
    }
}
