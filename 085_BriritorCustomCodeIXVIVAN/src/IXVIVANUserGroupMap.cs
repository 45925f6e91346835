/*
 * Builds a table from job-position prefixes to UserGroup references out of the XML object
 * definition IXVIVANUserGroupMap, then answers lookups by prefix. Init must run before
 * GetUserGroups. Init clears and reloads the table, and leaves it empty when the definition is
 * missing or blank. Each Entry element adds its Name as the key and the references of the groups
 * listed in its Groups attribute as the value.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace Briritor.CustomCode.IXVIVAN;

/// <summary>
/// Maps job-position prefixes to user-group references, read from the XML object definition named
/// IXVIVANUserGroupMap.
/// </summary>
public class IXVIVANUserGroupMap
{
    public void Init(IAlfaContext context)
    {
        _entries.Clear();

        const string profileName = "IXVIVANUserGroupMap";
        var xobj = context.ModelSource.ViewManager.GetXmlObjectDef(profileName);

        if (xobj != null)
        {
            ReadXml(context, xobj.XmlDef);
        }
    }

    /// <summary>
    /// Returns the groups of the first stored key that aStr starts with, or an empty array when no
    /// key matches. Hashtable order is unspecified, so when several keys are prefixes of aStr,
    /// which one is used is not fixed.
    /// </summary>
    public AlfaRefArray GetUserGroups(string aStr)
    {
        var enumerator = _entries.GetEnumerator();
        using (enumerator as IDisposable)
        {
            while (enumerator.MoveNext())
            {
                var key = (string)enumerator.Key;

                if (!string.IsNullOrEmpty(key) && aStr.StartsWith(key))
                {
                    var userGroups = (AlfaRefArray)enumerator.Value;

                    if (userGroups == null)
                    {
                        return new AlfaRefArray();
                    }

                    return new AlfaRefArray(userGroups);
                }
            }

            return new AlfaRefArray();
        }
    }

    private readonly Hashtable _entries = new();

    private void ReadXml(IAlfaContext context, string sourceString)
    {
        if (sourceString == "")
        {
            return;
        }

        MemoryStream memStream = null;

        try
        {
            memStream = new MemoryStream();
            var writer = new StreamWriter(memStream);
            writer.Write(sourceString);
            writer.Flush();

            memStream.Position = 0;

            var reader = new XmlTextReader(memStream);
            // DTDs are skipped and no external resources are resolved while parsing.
            reader.DtdProcessing = DtdProcessing.Ignore;
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Entry")
                {
                    ReadXml(context, reader);
                }
            }
        }
        finally
        {
            if (memStream != null)
            {
                memStream.Close();
            }
        }
    }

    private void ReadXml(IAlfaContext context, XmlTextReader reader)
    {
        var name = "";
        var groups = "";

        for (var i = 0; i < reader.AttributeCount; i++)
        {
            reader.MoveToAttribute(i);

            switch (reader.Name)
            {
                case "Name":
                    name = reader.Value;
                    break;
                case "Groups":
                    groups = reader.Value;
                    break;
            }
        }

        // An entry is skipped when its Name or Groups is empty or its Name is already stored, so
        // the first entry for a name wins.
        if (name != "" && !_entries.ContainsKey(name) && groups != "")
        {
            var groupNames = new AlfaStrArray(groups, ',');

            // For Groups "A,B" the filter becomes "(OR  Name = 'A' Name = 'B')", with single
            // quotes doubled in each name.
            var ufSql = new AlfaSql("UserGroup", "")
            {
                Where = "(OR "
            };
            
            foreach (var aGroupName in groupNames)
            {
                ufSql.Where = ufSql.Where + " Name = '" + aGroupName?.Replace("'", "''") + "'";
            }

            ufSql.Where += ")";

            var ds = context.GetDataSet(ufSql);
            var refs = ds.GetRowsReferences();

            // An entry whose groups match no UserGroup row is not stored.
            if (refs.Count > 0)
            {
                _entries.Add(name, refs); 
            }
        }

        // Moves the reader from its last attribute back to the element so the caller's Read loop
        // continues from there.
        reader.MoveToElement();
    }
}
