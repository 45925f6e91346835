/*
 * Holds diagram designer settings: per-class flags in a dictionary keyed by class name, and an
 * ordered list of custom actions, both stored in one DiagramDesigner XML element. GetFromDB
 * fetches the stored definition through the context's view manager and passes it to the string
 * overload of ReadXml. That overload finds the DiagramDesigner element and hands the reader to the
 * XmlReader overload, which passes each ClassEntry and CustomAction child to the nested classes.
 * Each nested ReadXml reads its element up to the end tag and returns. WriteXml emits the same
 * shape: class entries first, then custom actions.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
  public class DiagramDesignerInfo:IAlfaXmlSerializable
  {
    public const string      XMLTAG="DiagramDesigner";
    /// <summary>
    /// Keyed by ClassEntry.ClassName, so an entry read without a ClassName attribute is stored
    /// under its default empty name.
    /// </summary>
    Dictionary<string,ClassEntry> classes = new Dictionary<string,ClassEntry>();
    /// <summary>
    /// Kept in document order; actions with the same name are not merged.
    /// </summary>
    List<CustomAction>        customActions = new List<CustomAction>();

    public DiagramDesignerInfo()
    {
    }

    public Dictionary<string,ClassEntry> Classes
    {
      get { return classes; }
    }

    public List<CustomAction> Customactions
    {
      get { return customActions; }
    }

    #region ITorlafenXmlSerializable Members

    public string XmlElementTag
    {
      get
      {
        return DiagramDesignerInfo.XMLTAG;
      }
    }

    /// <summary>
    /// Parses a whole definition string; an empty one returns at once and leaves both collections
    /// as they are. The loop returns on the first end tag it reaches itself. End tags inside a
    /// DiagramDesigner element are read by the XmlReader overload and never reach this loop.
    /// </summary>
    public void ReadXml(string aDef)
    {
        if (aDef == "")
        {
            return;
        }
        XmlTextReader reader = null;
        System.IO.StringReader aDefStream = null;
        try
        {
            aDefStream = new System.IO.StringReader(aDef);
            reader = new XmlTextReader(aDefStream);
            // With no resolver set, external resources referenced by the definition are not
            // fetched.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == DiagramDesignerInfo.XMLTAG)
                        {
                            ReadXml(reader);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }
        finally
        {
            if (aDefStream != null)
            {
                aDefStream.Close();
            }
            if (reader != null)
            {
                reader.Close();
            }
        }
    }

    /// <summary>
    /// Expects the reader on the DiagramDesigner element or one of its attributes, and
    /// MoveToElement returns it to the element. The do-while examines that current node before
    /// reading on, so the start tag itself passes through the switch without matching either child
    /// name. Calling this on an already filled object merges rather than clears.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      reader.MoveToElement();
      // An empty element has no separate end tag to stop on, so returning here keeps the loop from
      // reading past it into sibling nodes.
      if (reader.IsEmptyElement) return;
      do 
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == "ClassEntry")
            {
                ClassEntry entry = new ClassEntry();
                // ClassEntry.ReadXml leaves the reader on the entry's end tag or on the empty
                // entry, so the next Read moves to the following sibling.
                entry.ReadXml(reader);
                // A later entry with the same class name replaces the earlier one.
                classes[entry.ClassName] = entry;
            }
            if (reader.Name == "CustomAction")
            {
              CustomAction action = new CustomAction();
              action.ReadXml(reader);
              customActions.Add(action);
            }
            break;
          case XmlNodeType.EndElement:
            if (reader.Name == DiagramDesignerInfo.XMLTAG) return;
            break;
        }
      } while (reader.Read());
    }

    /// <summary>
    /// Copies the keys into a list before looping. Entries are written in the dictionary's
    /// enumeration order, then custom actions in list order, all inside one element that ReadXml
    /// reads back.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(DiagramDesignerInfo.XMLTAG);
      List<string> keys= new List<string>(classes.Keys);
      foreach (string key in keys)
      {
        ClassEntry entry = classes[key];
        entry.WriteXml(writer);
      }
      foreach(CustomAction action in customActions)
      {
        action.WriteXml(writer);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Builds an empty object and fills it only when the view manager holds a definition under the
    /// DiagramDesigner tag; with none, callers get empty collections rather than null.
    /// </summary>
    public static DiagramDesignerInfo GetFromDB(IAlfaContext aCntx)
    {
      DiagramDesignerInfo info = new DiagramDesignerInfo();
      AlfaXmlObject xmlObj = aCntx.ModelSource.ViewManager.GetXmlObjectDef(XMLTAG);
      if (xmlObj != null)
      {
        info.ReadXml(xmlObj.XmlDef);
      }
      return info;
    }

    public AlfaStrArray GetCustomActionsNames()
    {
        AlfaStrArray names = new AlfaStrArray();
        foreach(CustomAction action in customActions)
        {
            names.Add(action.Name);
        }
        return names;
    }
    #endregion

    #region ClassEntry
      /// <summary>
      /// Per-class designer flags; all three booleans default to false and are always written as
      /// attributes.
      /// </summary>
      public class ClassEntry
    {
        public const string XMLTAG = "ClassEntry";

        string className = "";
        bool nodeDisabled = false;
        bool connectionDisabled = false;
        bool alwaysEditAfterCreate = false;

        public string ClassName
        {
          get { return className; }
          set { className = value; }
        }

        public bool NodeDisabled
        {
            get { return nodeDisabled; }
            set { nodeDisabled = value; }
        }

        public bool ConnectionDisabled
        {
            get { return connectionDisabled; }
            set { connectionDisabled = value; }
        }

        public bool AlwaysEditAfterCreate
        {
          get { return alwaysEditAfterCreate; }
          set { alwaysEditAfterCreate = value; }
        }

        /// <summary>
        /// Reads the four known attributes by name and ignores any others. XmlConvert.ToBoolean
        /// accepts true, false, 1 and 0. Other text throws and is swallowed, so the flag keeps its
        /// previous value, false on a fresh entry. Content is then skipped up to the ClassEntry end
        /// tag, where the reader is left for the caller.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "ClassName")
                {
                    ClassName = reader.Value;
                }
                else if (reader.Name == "NodeDisabled")
                {
                    try
                    {
                        NodeDisabled = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "ConnectionDisabled")
                {
                    try
                    {
                        ConnectionDisabled = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }
                else if (reader.Name == "AlwaysEditAfterCreate")
                {
                    try
                    {
                        AlwaysEditAfterCreate = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch
                    {
                    }
                }

            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            do
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                    break;
                    case XmlNodeType.EndElement:
                    if (reader.Name == XMLTAG) return;
                    break;
                }
            } while (reader.Read());
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            writer.WriteAttributeString("ClassName", ClassName);
            // XmlConvert writes lowercase true or false, which ReadXml parses back.
            writer.WriteAttributeString("NodeDisabled", XmlConvert.ToString(NodeDisabled));
            writer.WriteAttributeString("ConnectionDisabled", XmlConvert.ToString(ConnectionDisabled));
            writer.WriteAttributeString("AlwaysEditAfterCreate", XmlConvert.ToString(AlwaysEditAfterCreate));
            writer.WriteEndElement();
        }

    }
    #endregion

    #region CustomAction
    /// <summary>
    /// An instance of this class represents a custom designer action defined in XML
    /// </summary>
    public class CustomAction
    {
        public const string XMLTAG = "CustomAction";

        string name = "";
        string caption = "";

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string Caption
        {
          set { caption = value; }
          get { return caption; }
        }

        /// <summary>
        /// Copies Name and Caption as raw strings and ignores other attributes; a missing one keeps
        /// its empty default. Any content is then skipped up to the CustomAction end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    Name = reader.Value;
                }
                else if (reader.Name == "Caption")
                {
                    Caption = reader.Value;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            do 
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == DiagramDesignerInfo.CustomAction.XMLTAG) return;
                        break;
                }
            } while (reader.Read());
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(DiagramDesignerInfo.CustomAction.XMLTAG);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Caption", Caption);
            writer.WriteEndElement();
        }

    }

    #endregion
  }
}
