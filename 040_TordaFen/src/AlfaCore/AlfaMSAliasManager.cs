/*
 * Keeps a list of aliases plus one admin access mode, and saves both as an XML file that by
 * default sits in the application base directory. ReadXml(string) resolves the path and stores it
 * in static state shared by every instance. If the file is missing it creates one; otherwise it
 * streams the file into ReadXml(XmlReader), which takes the mode from the root attribute and then
 * appends each valid alias stamped with that mode. WriteXml(AlfaXmlWriter) writes the same root
 * element, the mode attribute and the aliases.
 */
using System;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// A list of aliases. It is saved and read to and from a file
/// </summary>
public class AlfaMSAliasManager
{
    private AlfaMSAliasArray aliases;
    private string _sqlServerAdminAccessMode;
    private const string fileName = "briritorms.xml";
    /// <summary>
    /// Static, so a path set by ReadXml(string) in one instance becomes the default file for every
    /// later parameterless read or write in any instance.
    /// </summary>
    static private string _fileFullName;

    public string SqlServerAdminAccessMode
    {
        get
        {
            return _sqlServerAdminAccessMode;
        }
        set
        {
            _sqlServerAdminAccessMode = value;
        }
    }

    static public string FileFullName
    {
        get
        {
            return _fileFullName;
        }
    }

    static AlfaMSAliasManager()
    {
        // Defaults the file to the application base directory until ReadXml(string) replaces it.
        _fileFullName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
    }

    public AlfaMSAliasManager()
    {
        // This is the default mode: WriteXml omits the attribute for it, and reading keeps it when
        // the root element has no such attribute.
        _sqlServerAdminAccessMode = "DMO";
        aliases = new AlfaMSAliasArray();
    }

    public AlfaMSAliasArray Aliases
    {
        get
        {
            return aliases;
        }
        set
        {
            aliases = value;
        }
    }

    public AlfaStrArray GetAllAliasesNames()
    {
        // Presized to the alias count; names are added in list order.
        var a = new AlfaStrArray(aliases.Count);
        for (var b = 0; b < aliases.Count; b++)
        {
            a.Add(aliases[b].Name);
        }
        return a;
    }

    public void CreateNewAliasFile()
    {
        CreateNewAliasFile(FileFullName);
    }

    public void CreateNewAliasFile(string filePath)
    {
    System.IO.FileStream
    a = null;
    AlfaXmlWriter
    b = null;
    try
    {
        // CreateNew makes this throw if the file already exists, so an existing alias file is
        // never overwritten here.
        a = new System.IO.FileStream(filePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite);
        b = new AlfaXmlWriter(a, System.Text.Encoding.UTF8);
        WriteXml(b);
      }
      finally
      {
          // The writer is closed before the stream it writes to, so anything it still buffers can
          // reach the stream first.
          if (b != null)
          {
              b.Close();
        }
          if (a != null)
          {
              a.Close();
        }
      }
    }

    public virtual void ReadXml(string filePath)
    {
        // IsNullOrWhiteSpace alone already covers null and empty; either way a blank path is
        // rejected.
        if (string.IsNullOrEmpty(filePath) || string.IsNullOrWhiteSpace(filePath))
        {
            throw new AlfaCoreException(Tr.Translate(fileName) + ": " + filePath + " " + Tr.Translate("was incorrectly defined"));
        }
        if (!System.IO.Path.IsPathRooted(filePath))
        {
            // Relative paths are resolved against the process's current directory, not the
            // application base directory.
            filePath = System.IO.Path.GetFullPath(filePath);
        }
        // Stored before the existence check, so even a missing file becomes the default target of
        // later WriteXml() calls.
        _fileFullName = filePath;
        if (!System.IO.File.Exists(filePath))
        {
            // Writes the manager's current contents so the file exists, and still throws to tell
            // the caller that nothing was loaded.
            WriteXml(filePath);
            throw new AlfaCoreException(Tr.Translate("Could not find file") + ":" + filePath + "\n\n" + Tr.Translate("A new (empty) file has been created."));
        }
        try
        {
        System.IO.StreamReader
        a = null;
        System.Xml.XmlTextReader
        b = null;
        try
        {
            a = new System.IO.StreamReader(filePath, System.Text.Encoding.UTF8);
            b = new System.Xml.XmlTextReader(a);
            ReadXml(b);
          }
          finally
          {
              if (b != null)
              {
                  b.Close();
            }
              if (a != null)
              {
                  a.Close();
            }
          }
        }
        catch (Exception exc)
        {
            QuanoLix.LogHelper.WriteDebug(LogSubjects.Audit, filePath + "-" + exc.Message, exc);
            // Failures are logged with the path and rethrown unchanged.
            throw;
        }
    }

    public virtual void ReadXml()
    {
        if (System.IO.File.Exists(FileFullName))
        {
            ReadXml(FileFullName);
            return;
        }
        // Fallback when the remembered path does not exist: the base directory plus the fixed
        // name, which ReadXml(string) then creates if it is absent.
        var a = AppDomain.CurrentDomain.BaseDirectory + fileName;
        ReadXml(a);
    }

    public virtual void ReadXml(System.Xml.XmlReader reader)
    {
        // Aliases are appended to the current list without clearing it, so reading twice into one
        // manager duplicates the entries.
        while (reader.Read())
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                // Prefix match so root names with any version suffix, such as "BriritorAliases5.2",
                // are accepted.
                if (reader.Name.IndexOf("BriritorAliases", StringComparison.Ordinal) == 0)
                {
                    ReadAttrXml(reader);
                }
                else if (reader.Name == "AlfaMSAlias")
                {
                    AlfaMSAlias a = new AlfaMSAlias();
                a.ReadXml(reader);
                // Aliases that report themselves invalid are dropped. Each valid one takes the
                // mode as read so far, and the root attribute sets that mode before any alias
                // element is reached.
                if (a.IsValid)
                {
                        a.SqlServerAdminAccessMode = _sqlServerAdminAccessMode;
                        aliases.Add(a);
                }
              }
          }
        }
    }

    public virtual void WriteXml()
    {
        WriteXml(FileFullName);
    }

    public virtual void WriteXml(string aFileName)
    {
    AlfaXmlWriter
    a = null;
    try
    {
        a = new AlfaXmlWriter(aFileName, System.Text.Encoding.UTF8);
        WriteXml(a);
      }
      finally
      {
          if (a != null)
          {
              a.Close();
        }
      }
    }

    public void
    WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartDocument();
      writer.WriteStartElement("BriritorAliases5.2");
      // The comparison ignores case, so DMO in any case is left out and reads back as the
      // constructor default.
      if (_sqlServerAdminAccessMode.ToUpperInvariant() != "DMO")
      {
          writer.WriteAttributeString("SqlServerAdminAccessMode", _sqlServerAdminAccessMode);
    }
    for (var b = 0; b < aliases.Count; b++)
    {
        aliases[b].WriteXml(writer);
      }
      writer.WriteEndElement();
      writer.WriteEndDocument();
    }

    protected void ReadAttrXml(System.Xml.XmlReader reader)
    {
        if (!reader.HasAttributes)
        {
            return;
    }
    for (var a = 0; a < reader.AttributeCount; a++)
    {
        reader.MoveToAttribute(a);
        if (reader.Name.ToUpperInvariant() == "SQLSERVERADMINACCESSMODE")
        {
            // Stored upper-cased, so a file value of 'dmo' becomes 'DMO'.
            _sqlServerAdminAccessMode = reader.Value.ToUpperInvariant();
      }
    }
    // Returns the reader to the element so the caller's Read loop continues from the root rather
    // than from an attribute.
    reader.MoveToElement();
    }

    /// <summary>
    /// errors must be non-null. For each alias whose server variables fail the check, a translated
    /// heading naming the alias is added, followed by that alias's own messages; aliases that pass
    /// add nothing.
    /// </summary>
    public void CheckServerVars(AlfaStrArray errors)
    {
        for (var a = 0; a < aliases.Count; a++)
    {
        var b = aliases[a];
        AlfaStrArray
        c = new AlfaStrArray();
        if (!b.ServerOptions.ServerVars.Check(c, false))
        {
            var
            d = string.Format(Tr.Translate("Alias '{0}' server variable errors:"), b.Name);
            errors.Add(d);
            errors.AddRange(c);
      }
    }
    }
}
