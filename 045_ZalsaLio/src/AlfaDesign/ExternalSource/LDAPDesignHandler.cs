/*
 * Presents an LDAP directory as a tree that is expanded on demand, and lists an entry's attributes
 * as name/value rows, branching everywhere on the protocol version of the open test connection.
 * For V2, node tags hold DirectoryEntry objects and children come from DirectoryEntry.Children.
 * For V3, a tag holds either the base DN string on the root node or a SearchResultEntry, and
 * children come from a subtree search limited to the source's "Person" mapping. BuildRootNodes
 * must run first, because it caches the typed connector in _connector, and testConn must already
 * be set through OpenConnection.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Text;
using System.Windows.Forms;

namespace AlfaDesign.ExternalSource
{
    public class LDAPDesignHandler : ExternalSourceDesignHandler
    {
        /// <summary>
        /// Typed view of the base connector, assigned in BuildRootNodes; null until then.
        /// </summary>
        private AlfaExtLDAPConnector _connector;

        public LDAPDesignHandler(AlfaExternalSource extSrc)
        {
            this.extSrc = extSrc;
        }

        public override void BuildRootNodes(TreeView aTree)
        {
            _connector = (connector as AlfaExtLDAPConnector)!;
            // Stores the current test connection as the last successful one for this source ID
            // before the tree is built.
            AlfaExternalSourceManager.SetLastSucceedConnection(_connector.Source.SourceID, testConn);
            aTree.Nodes.Clear();
            // The root node is labelled with the current handler's path and is the only top-level
            // node.
            TreeNode node = aTree.Nodes.Add(_connector.CurrentHandler.Path);
            // V2 roots carry the handler's DirectoryEntry; V3 roots carry only the base DN string,
            // which the V3 branches below recognise by type.
            if (testConn.ProtocolVersion == AlfaExtLDAPConnector.ProtocolVersions.V2)
            {
                node.Tag = ((LDAPConnector_V2)_connector.CurrentHandler).LdapEntry;
            }
            else
            {
                node.Tag = testConn.BaseDN;
            }

            node.ExpandAll();
        }

        public override void BuildSubNodes(TreeNode parentNode)
        {
            IEnumerator enumerator;
            if (testConn.ProtocolVersion == AlfaExtLDAPConnector.ProtocolVersions.V2)
            {
                // LDAP v2
                DirectoryEntries ldapEntries = ((DirectoryEntry)parentNode.Tag).Children;
                parentNode.Nodes.Clear();
                enumerator = ldapEntries.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    DirectoryEntry childEntry = (DirectoryEntry)enumerator.Current;
                    TreeNode node = parentNode.Nodes.Add(childEntry.Name);
                    node.Tag = childEntry;
                }
            }
            else
            {
                // LDAP v3
                string? root;
                // The tag is a SearchResultEntry for nodes added by an earlier search, or the base
                // DN string for the root; either way root ends up as the DN used as the search
                // base.
                SearchResultEntry rootEntry = parentNode.Tag as SearchResultEntry;
                if (rootEntry != null)
                {
                    root = rootEntry.DistinguishedName;
                }
                else
                {
                    root = parentNode.Tag as string;
                }

                LDAPConnector_V3 conn = (LDAPConnector_V3)_connector.CurrentHandler;

                // Without a "Person" mapping the method returns early and leaves any existing
                // child nodes in place.
                AlfaExternalObject contactClass = _connector.Source.Objects.FindFirstMapping("Person");
                if (contactClass == null)
                {
                    return;
                }

                _connector.ClassMapping = contactClass;
                AlfaExternalAttribute userIDAttr = contactClass.Attributes.FindByAlfaProp("USER_NAME");
                // Only the mapped external attribute names are requested, so returned entries
                // carry just those attributes.
                string[] attrNames = contactClass.GetMappingExternalNames().GetAsArray();
                // The object filter is built with an empty value and then has its special
                // characters replaced before use.
                string filter = _connector.GetExternalObjectSearchFilter(string.Empty);
                filter = _connector.ReplaceSpecialCharacters(filter);
                // Subtree scope returns every descendant at any depth, so one expansion lists the
                // whole subtree flat under the node, and the base entry itself is part of the
                // result.
                SearchRequest request = new SearchRequest(root, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attrNames);
                SearchResponse? response = conn.LdapConn.SendRequest(request) as SearchResponse;
                parentNode.Nodes.Clear();
                foreach (SearchResultEntry entry in response.Entries)
                {
                    // Skipping the entry whose DN equals the search base keeps a node from listing
                    // itself as its own child.
                    if (entry.DistinguishedName == root)
                    {
                        // skip this base entry
                        continue;
                    }

                    TreeNode childNode = parentNode.Nodes.Add(entry.DistinguishedName);
                    childNode.Tag = entry;
                }
            }
        }

        /// <summary>
        /// Builds a two-column string data set with translated headers; the V2 branch also adds DN
        /// and schema class rows before the properties.
        /// </summary>
        public override AlfaDataSet GetAttributeDataSet(TreeNode aNode)
        {
            AlfaDataSet ds = new AlfaDataSet(string.Empty, string.Empty);
            ds.AddColumn("Name", AlfaValueType.String);
            ds.AddColumn("Value", AlfaValueType.String);

            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(Tr.Translate("Value"), ds.GetColIndex("Value"));

            if (testConn.ProtocolVersion == AlfaExtLDAPConnector.ProtocolVersions.V2)
            {
                // LDAP v2
                DirectoryEntry entry = (DirectoryEntry)aNode.Tag;
                IEnumerator enumerator = entry.Properties.GetEnumerator();
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("Name")].Set("DN");
                row.Values[ds.GetColIndex("Value")].Set(entry.Path);

                row = ds.AddEmptyRow();
                row.Values[ds.GetColIndex("Name")].Set("Scheme Class");
                row.Values[ds.GetColIndex("Value")].Set(entry.SchemaClassName);
                while (enumerator.MoveNext())
                {
                    PropertyValueCollection property = (PropertyValueCollection)enumerator.Current;
                    row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set(property.PropertyName);

                    // concat property values
                    string? propertyValue = string.Empty;
                    // Byte arrays are decoded as UTF-8 and strings are trimmed; values of any
                    // other type are skipped, and multiple values are joined with CRLF.
                    foreach (object value in property)
                    {
                        if (value != null)
                        {
                            if (value.GetType() == typeof(byte[]))
                            {
                                byte[] bytes = (byte[])value;
                                string? str = Encoding.UTF8.GetString(bytes);
                                str = str.Trim();
                                if (propertyValue != "") propertyValue += "\r\n";
                                propertyValue += str;
                            }

                            if (value.GetType() == typeof(string))
                            {
                                string? str = (string)value;
                                str = str.Trim();
                                if (propertyValue != "") propertyValue += "\r\n";
                                propertyValue += str;
                            }
                        }
                    }

                    // Removes the separator left when the last value trims to empty, e.g. values
                    // "a" and " " give "a\r\n", which becomes "a".
                    propertyValue = propertyValue.TrimEnd(new char[] { '\r', '\n' });
                    row.Values[ds.GetColIndex("Value")].Set(propertyValue);
                }
            }
            else
            {
                // LDAP v3
                SearchResultEntry? entry = aNode.Tag as SearchResultEntry;
                // The V3 root carries only a DN string, so its data set has a single DN row.
                if (entry == null)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set("DN");
                    row.Values[ds.GetColIndex("Value")].Set(aNode.Tag as string);
                    return ds;
                }

                AlfaDataSetRow row2 = ds.AddEmptyRow();
                row2.Values[ds.GetColIndex("Name")].Set("DN");
                row2.Values[ds.GetColIndex("Value")].Set(entry.DistinguishedName);
                foreach (DirectoryAttribute ldapAttr in entry.Attributes.Values)
                {
                    // Each attribute's values are formatted by the current connector handler, with
                    // an empty string passed as its second argument.
                    string? ldapAttrValue = _connector.CurrentHandler!.GetDirectoryAttributeValue(ldapAttr, string.Empty);
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set(ldapAttr.Name);
                    row.Values[ds.GetColIndex("Value")].Set(ldapAttrValue);
                }
            }

            return ds;
        }

        /// <summary>
        /// Each selected index picks a row, and that row's Name column becomes the attribute name;
        /// the Value column is ignored, so selecting row 0 yields an attribute named "DN".
        /// </summary>
        public override AlfaExternalAttributeArray CreateExternalAttributes(AlfaDataSet ds, QuanoLix.AlfaIntArray selected)
        {
            AlfaExternalAttributeArray attrs = new AlfaExternalAttributeArray();
            for (int i = 0; i < selected.Count; i++)
            {
                AlfaExternalAttribute att = new AlfaExternalAttribute(ds[selected[i]].GetString(ds.GetColIndex("Name"), true));
                attrs.Add(att);
            }

            return attrs;
        }
    }
}
