/*
 * Defines the XML-persisted parts of an import setup: update entries, workflow and event entries
 * that each own a list of SQL commands, and a button definition. It also holds helpers for
 * parameter substitution, temporary table names, a temporary binary file of instances, a watermark
 * XML document, and a by-type view over a container's commands. Each ReadXml expects the reader to
 * sit on its element's start tag. It reads the attributes first, then consumes child nodes up to
 * an end tag, and WriteXml emits the same attribute names, so values survive a write and re-read.
 * Commands added through AddCommand get their Owner set to the workflow or event entry that holds
 * them.
 */
using System;
using System.Xml;
using QuanoLix;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Specialized;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using System.Dynamic;
using System.Data.Common;

namespace AlfaCore
{
    //-------------------------------------------------------------------------

    public class ADIF_UpdateEntry
    {
        /// <summary>
        /// Element name written by WriteXml; ReadXml never checks it, so the caller must already
        /// have matched the element before handing over the reader.
        /// </summary>
        public const string XMLTAG = "UpdateEntry";

        /// <summary>
        /// These initial values stay in place for any attribute missing from the XML: operation
        /// None, empty strings, and active.
        /// </summary>
        private ADIF_UpdateOperation operation = ADIF_UpdateOperation.None;
        private string name = "";
        private string operationSubject = "";
        private string applyTo = "";
        private string oldValue = "";
        private string newValue = "";
        private bool bActive = true;

        //---------------------------------------------------------------------
        public ADIF_UpdateEntry()
        {
        }

        //---------------------------------------------------------------------
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        //---------------------------------------------------------------------
        public ADIF_UpdateOperation Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        //---------------------------------------------------------------------
        public string OperationSubject
        {
            get
            {
                return operationSubject;
            }
            set
            {
                operationSubject = value;
            }
        }

        //---------------------------------------------------------------------
        public string ApplyTo
        {
            get
            {
                return applyTo;
            }
            set
            {
                applyTo = value;
            }
        }

        //---------------------------------------------------------------------
        public string OldValue
        {
            get
            {
                return oldValue;
            }
            set
            {
                oldValue = value;
            }
        }

        //---------------------------------------------------------------------
        public string NewValue
        {
            get
            {
                return newValue;
            }
            set
            {
                newValue = value;
            }
        }

        //---------------------------------------------------------------------
        public bool IsActive
        {
            get
            {
                return bActive;
            }
            set
            {
                bActive = value;
            }
        }

        //---------------------------------------------------------------------
        public void ReadXml(XmlReader reader)
        {
            // Visits every attribute by index. Names are compared case-sensitively, and unknown
            // attributes are ignored.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Operation")
                {
                    // ignoreCase is true, so "update" and "Update" parse the same. An empty or
                    // unknown value makes Enum.Parse throw; that exception is not caught here and
                    // ends the read, leaving the remaining attributes unread.
                    operation = (ADIF_UpdateOperation)Enum.Parse(typeof(ADIF_UpdateOperation), reader.Value, true);
                }
                else if (reader.Name == "OperationSubject")
                {
                    operationSubject = reader.Value;
                }
                else if (reader.Name == "ApplyTo")
                {
                    applyTo = reader.Value;
                }
                else if (reader.Name == "OldValue")
                {
                    oldValue = reader.Value;
                }
                else if (reader.Name == "NewValue")
                {
                    newValue = reader.Value;
                }
                else if (reader.Name.Equals("IsActive"))
                {
                    // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0" (whitespace
                    // trimmed, case-sensitive). A value such as "True" or "yes" is logged at debug
                    // level and bActive keeps its previous value, which is true on a fresh entry.
                    try
                    {
                        bActive = XmlConvert.ToBoolean(reader.Value);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                    }
                }
            }

            // Moves back from the last attribute to the element node, so IsEmptyElement and Read
            // act on the element rather than on an attribute.
            reader.MoveToElement();
            // A self-closing element has no end tag; reading on from here would run into the
            // parent's content, so the method returns with the reader still on this element.
            if (reader.IsEmptyElement) return;
            // Discards any content and stops at the first EndElement met. For the expected
            // attribute-only element, that is this element's own closing tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }

        //---------------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter writer)
        {
            // All seven attributes are always written, even when empty. Enum.GetName produces the
            // member name that Enum.Parse in ReadXml accepts, and XmlConvert.ToString writes
            // "true"/"false", which ReadXml's XmlConvert.ToBoolean reads back.
            writer.WriteStartElement(ADIF_UpdateEntry.XMLTAG);

            writer.WriteAttributeString("Name", name);
            writer.WriteAttributeString("Operation", Enum.GetName(typeof(ADIF_UpdateOperation), operation));
            writer.WriteAttributeString("OperationSubject", operationSubject);
            writer.WriteAttributeString("ApplyTo", applyTo);
            writer.WriteAttributeString("OldValue", oldValue);
            writer.WriteAttributeString("NewValue", newValue);
            writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));

            writer.WriteEndElement();
        }
    }

    //-----------------------------------------------------------------------------
    public class ADIF_UpdateEntryArray : AlfaObjectArray
    {
        /// <summary>
        /// The parameterless form passes 2 to the base as the initial size. The indexer hides the
        /// base one and casts on get, so a stored object of another type throws
        /// InvalidCastException when read through this typed indexer.
        /// </summary>
        public ADIF_UpdateEntryArray() : base(2) { }

        //---------------------------------------------------------
        public ADIF_UpdateEntryArray(int aSize) : base(aSize) { }

        //---------------------------------------------------------
        public new ADIF_UpdateEntry this[int index]
        {
            get
            {
                return (ADIF_UpdateEntry)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
    }

    //-----------------------------------------------------------------------------
    public class ADIF_WorkflowEntry : ADIF_BaseObject, ADIF_ICommandContainer, QuanoLix.IAlfaXmlSerializable
    {
        public const string XMLTAG = "Workflow";
        public string XmlElementTag { get { return ADIF_WorkflowEntry.XMLTAG; } }
        /// <summary>
        /// Owning scheme, set only by the constructor and not used elsewhere in this class.
        /// </summary>
        private ADIF_ImportScheme scheme;   //owner

        private string comments = "";
        private string wfTemplate = "";
        private bool bActive = true;
        /// <summary>
        /// Unlike bActive, this flag is neither written nor read as XML, so every new entry starts
        /// runtime-active whatever the saved file says.
        /// </summary>
        protected bool bRunTimeActive = true;

        /// <summary>
        /// Public list also returned by SqlCommands. Adding through AddCommand sets the command's
        /// Owner; adding straight to this field does not.
        /// </summary>
        public ADIF_SqlCommandArray commands = new ADIF_SqlCommandArray();

        //---------------------------------------------------------
        public ADIF_WorkflowEntry(ADIF_ImportScheme aScheme)
        {
            scheme = aScheme;
        }

        //---------------------------------------------------------
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }

        //---------------------------------------------------------
        public string WFTemplate
        {
            get
            {
                return wfTemplate;
            }
            set
            {
                wfTemplate = value;
            }
        }

        //---------------------------------------------------------
        public bool IsActive
        {
            get
            {
                return bActive;
            }
            set
            {
                bActive = value;
            }
        }
        //---------------------------------------------------------
        public bool IsRuntimeActive
        {
            get
            {
                return bRunTimeActive;
            }
            set
            {
                bRunTimeActive = value;
            }
        }


        //---------------------------------------------------------
        public ADIF_SqlCommandArray SqlCommands
        {
            get
            {
                return commands;
            }
        }

        //---------------------------------------------------------
        public void AddCommand(ADIF_SqlCommand aCmd)
        {
            // Setting Owner before the add keeps the rule that each command in the list points
            // back to the container holding it.
            aCmd.Owner = this;
            commands.Add(aCmd);
        }

        //------------------------------------------------------------------------
        public override string ToString()
        {
            // Returns the name inherited from ADIF_BaseObject.
            return name;
        }

        //---------------------------------------------------------
        public void ReadXml(XmlReader reader)
        {
            // Clearing first makes a repeated ReadXml on the same object replace its commands
            // instead of appending to them.
            commands.Clear();
            // The inherited ReadXmlAttributes reads the shared base attributes; the loop below
            // rescans all attributes and picks only this class's own.
            this.ReadXmlAttributes(reader);

            // The finally block runs on every exit: the empty-element return, the end-tag return,
            // and an exception thrown while reading a child command. Commands read so far
            // therefore still get names.
            try
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    switch (reader.Name)
                    {
                        case "Comments": comments = reader.Value; break;
                        // The XML attribute is called "Template", while the property is
                        // WFTemplate.
                        case "Template": wfTemplate = reader.Value; break;
                        case "IsActive":
                            try
                            {
                                // A malformed value is logged and leaves bActive unchanged, the
                                // same rule as in ADIF_UpdateEntry.
                                bActive = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                            }
                            break;
                    }
                }

                // Return to the element node before testing IsEmptyElement; on an attribute node
                // that test would not describe the element.
                reader.MoveToElement();
                if (reader.IsEmptyElement) return;
                // Walks the children. The next EndElement seen is taken as this workflow's closing
                // tag, so each child's ReadXml has to consume its own element through its end tag.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only SqlCommand elements become commands. Each one is parsed by
                            // ADIF_SqlCommand.ReadXml and added through AddCommand, so its Owner
                            // is set to this workflow.
                            if (reader.Name == "SqlCommand")
                            {
                                ADIF_SqlCommand aCmd = new ADIF_SqlCommand();
                                aCmd.ReadXml(reader);
                                this.AddCommand(aCmd);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                return;
                            }
                    }
                }
            }
            finally
            {
                // A command without a name gets "SQL_CMD_" plus its list index. For example, an
                // unnamed third command (index 2) becomes "SQL_CMD_2", while named commands keep
                // their names.
                for (int i = 0; i < SqlCommands.Count; i++)
                {
                    if (String.IsNullOrEmpty(SqlCommands[i].Name))
                    {
                        SqlCommands[i].Name = "SQL_CMD_" + i.ToString();
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ADIF_WorkflowEntry.XMLTAG);

            // Base attributes are written first by the inherited WriteXmlAttributes, then this
            // class's three, using the same names ReadXml's switch looks for.
            this.WriteXmlAttributes(writer);

            writer.WriteAttributeString("Comments", comments);
            writer.WriteAttributeString("Template", wfTemplate);
            // Only IsActive is saved; IsRuntimeActive is not.
            writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));

            // Commands are written in list order, so a re-read restores the same order and the
            // index-based fallback names come out the same.
            for (int i = 0; i < SqlCommands.Count; i++)
            {
                SqlCommands[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    };

    //------------------------------------------------------------------------
    public class ADIF_EventEntry : ADIF_BaseObject, ADIF_ICommandContainer, QuanoLix.IAlfaXmlSerializable
    {
        public const string XMLTAG = "Event";
        public string XmlElementTag { get { return ADIF_EventEntry.XMLTAG; } }
        /// <summary>
        /// Owning import entry, set only by the constructor and not used elsewhere in this class.
        /// </summary>
        private ADIF_ImportEntry entry;   //owner

        /// <summary>
        /// Saved as the "ClassName" attribute; only this event type carries it, unlike the workflow
        /// entry.
        /// </summary>
        private string className = "";
        private string comments = "";
        private string evTemplate = "";
        private bool bActive = true;
        /// <summary>
        /// Not saved to XML; a new event entry always starts runtime-active.
        /// </summary>
        protected bool bRunTimeActive = true;

        /// <summary>
        /// Same rule as the workflow list: only AddCommand sets the command's Owner.
        /// </summary>
        public ADIF_SqlCommandArray commands = new ADIF_SqlCommandArray();

        //---------------------------------------------------------
        public ADIF_EventEntry(ADIF_ImportEntry aEntry)
        {
            entry = aEntry;
        }

        //---------------------------------------------------------
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                comments = value;
            }
        }

        //---------------------------------------------------------
        public string ClassName
        {
            get
            {
                return className;
            }
            set
            {
                className = value;
            }
        }

        //---------------------------------------------------------
        public string EvTemplate
        {
            get
            {
                return evTemplate;
            }
            set
            {
                evTemplate = value;
            }
        }

        //---------------------------------------------------------
        public bool IsActive
        {
            get
            {
                return bActive;
            }
            set
            {
                bActive = value;
            }
        }

        //---------------------------------------------------------
        public bool IsRuntimeActive
        {
            get
            {
                return bRunTimeActive;
            }
            set
            {
                bRunTimeActive = value;
            }
        }

        //---------------------------------------------------------
        public ADIF_SqlCommandArray SqlCommands
        {
            get
            {
                return commands;
            }
        }

        //---------------------------------------------------------
        public void AddCommand(ADIF_SqlCommand aCmd)
        {
            // Links the command back to this event before adding it, so its Owner is this event
            // entry.
            aCmd.Owner = this;
            commands.Add(aCmd);
        }

        //------------------------------------------------------------------------
        public override string ToString()
        {
            return name;
        }

        //---------------------------------------------------------
        public void ReadXml(XmlReader reader)
        {
            // Same read sequence as ADIF_WorkflowEntry.ReadXml: clear the commands, read the base
            // attributes, then this class's attributes, then the SqlCommand children, and name
            // unnamed commands at the end.
            commands.Clear();
            this.ReadXmlAttributes(reader);

            try
            {
                for (int i = 0; i < reader.AttributeCount; i++)
                {
                    reader.MoveToAttribute(i);
                    switch (reader.Name)
                    {
                        case "Comments": comments = reader.Value; break;
                        // The property EvTemplate maps to the XML attribute "Template", the same
                        // name the workflow entry uses.
                        case "Template": evTemplate = reader.Value; break;
                        case "ClassName": className = reader.Value; break;
                        case "IsActive":
                            try
                            {
                                // A malformed IsActive is only logged, and bActive keeps its prior
                                // value.
                                bActive = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                            }
                            break;
                    }
                }

                reader.MoveToElement();
                if (reader.IsEmptyElement) return;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Other child element names are not turned into commands.
                            if (reader.Name == "SqlCommand")
                            {
                                ADIF_SqlCommand aCmd = new ADIF_SqlCommand();
                                aCmd.ReadXml(reader);
                                this.AddCommand(aCmd);
                            }
                            break;
                        case XmlNodeType.EndElement:
                            {
                                return;
                            }
                    }
                }
            }
            finally
            {
                // Runs even if a child command throws, giving index-based names such as
                // "SQL_CMD_0" to any command left unnamed.
                for (int i = 0; i < SqlCommands.Count; i++)
                {
                    if (String.IsNullOrEmpty(SqlCommands[i].Name))
                    {
                        SqlCommands[i].Name = "SQL_CMD_" + i.ToString();
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(ADIF_EventEntry.XMLTAG);

            // Attributes must be written before any child element, so the base attributes and
            // these four come before the SqlCommand children.
            this.WriteXmlAttributes(writer);

            writer.WriteAttributeString("Comments", comments);
            writer.WriteAttributeString("Template", evTemplate);
            writer.WriteAttributeString("ClassName", className);
            writer.WriteAttributeString("IsActive", XmlConvert.ToString(bActive));

            // List order is kept on write, so the index-based names given on read stay stable
            // across a save and reload.
            for (int i = 0; i < SqlCommands.Count; i++)
            {
                SqlCommands[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    };

    //-----------------------------------------------------------------------------
    public class ADIF_WorkflowEntryArray : AlfaObjectArray
    {
        /// <summary>
        /// Typed wrapper over AlfaObjectArray with an initial size of 2; the indexer casts each
        /// stored object to ADIF_WorkflowEntry.
        /// </summary>
        public ADIF_WorkflowEntryArray() : base(2) { }

        //---------------------------------------------------------
        public ADIF_WorkflowEntryArray(int aSize) : base(aSize) { }

        //---------------------------------------------------------
        public new ADIF_WorkflowEntry this[int index]
        {
            get
            {
                return (ADIF_WorkflowEntry)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        //---------------------------------------------------------
        public string GetUniqueName(string aPrefix)
        {
            // Tries aPrefix_1, aPrefix_2 and so on, returning the first one not taken. With "WF_1"
            // and "WF_2" present, "WF" gives "WF_3"; with only "WF_2" present it gives "WF_1", so
            // gaps are reused.
            string aSym;
            int iC = 1;
            do
            {
                aSym = aPrefix + "_" + iC.ToString();
                iC++;
            }
            while (this.FindByName(aSym) != null);

            return aSym;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Name equals aName exactly (ordinal,
        /// case-sensitive), or null if none does.
        /// </summary>
        public ADIF_IBase FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((this[i]).Name == aName) return (this[i]);
            }
            return null;
        }
    }
    //-----------------------------------------------------------------------------
    public class ADIF_EventEntryArray : AlfaObjectArray
    {
        /// <summary>
        /// Same design as ADIF_WorkflowEntryArray, typed for event entries.
        /// </summary>
        public ADIF_EventEntryArray() : base(2) { }

        //---------------------------------------------------------
        public ADIF_EventEntryArray(int aSize) : base(aSize) { }

        //---------------------------------------------------------
        public new ADIF_EventEntry this[int index]
        {
            get
            {
                return (ADIF_EventEntry)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        //---------------------------------------------------------
        public string GetUniqueName(string aPrefix)
        {
            // Counts from 1 up to the first free aPrefix_N, checked through FindByName below.
            string aSym;
            int iC = 1;
            do
            {
                aSym = aPrefix + "_" + iC.ToString();
                iC++;
            }
            while (this.FindByName(aSym) != null);

            return aSym;
        }

        /// <summary>
        /// Exact-match linear search returning the first hit or null.
        /// </summary>
        public ADIF_IBase FindByName(string aName)
        {
            for (int i = 0; i < Count; i++)
            {
                if ((this[i]).Name == aName) return (this[i]);
            }
            return null;
        }
    }

    //-----------------------------------------------------------------------------
    public class ADIF_Button : IAlfaXmlSerializable
    {
        public const string XMLTAG = "ADIF_Button";
        public string XmlElementTag { get { return ADIF_Button.XMLTAG; } }

        /// <summary>
        /// Defaults kept when an attribute is absent: Type "Export", FileRequired true, Verbose and
        /// WithoutCommit false, and (below) Synchron true.
        /// </summary>
        private string type = "Export";
        private string scheme = "";
        private string file = "";
        /// <summary>
        /// ControlID is neither read nor written by the XML methods, so it exists only in memory.
        /// </summary>
        private string controlID = "";
        private bool fileRequired = true;
        private bool verbose = false;
        private bool withoutCommit = false;
        public bool Synchron = true;
        public string ReadTables = "";
        public string WriteTables = "";
        public string IndexTables = "";
        public string RuntimeTemplateName = "";
        //---------------------------------------------------------
        public ADIF_Button()
        {
        }

        //---------------------------------------------------------
        public bool WithoutCommit
        {
            get
            {
                return withoutCommit;
            }
            set
            {
                withoutCommit = value;
            }
        }

        //---------------------------------------------------------
        public bool Verbose
        {
            get
            {
                return verbose;
            }
            set
            {
                verbose = value;
            }
        }

        //---------------------------------------------------------
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        //---------------------------------------------------------
        public string Scheme
        {
            get
            {
                return scheme;
            }
            set
            {
                scheme = value;
            }
        }

        //---------------------------------------------------------
        public string File
        {
            get
            {
                return file;
            }
            set
            {
                file = value;
            }
        }

        //---------------------------------------------------------
        public string ControlID
        {
            get
            {
                return controlID;
            }
            set
            {
                controlID = value;
            }
        }

        //---------------------------------------------------------
        public bool FileRequired
        {
            get
            {
                return fileRequired;
            }
            set
            {
                fileRequired = value;
            }
        }

        //------------------------------------------------------------------------
        public void ReadXml(string anXmlDef)
        {
            // An empty string returns at once and keeps the current values. A null string reaches
            // StringReader, which throws ArgumentNullException.
            if (anXmlDef == "") return;
            using (StringReader reader = new StringReader(anXmlDef))
            {
                using (XmlTextReader xReader = new XmlTextReader(reader))
                {
                    // With Ignore, a DOCTYPE in the text is skipped instead of being processed.
                    xReader.DtdProcessing = DtdProcessing.Ignore;
                    // Finds the first ADIF_Button element at any depth and hands it to the
                    // XmlReader overload. The first end tag not consumed by that call, typically a
                    // wrapper's, ends the method.
                    while (xReader.Read())
                    {
                        switch (xReader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xReader.Name == ADIF_Button.XMLTAG)
                                {
                                    ReadXml(xReader);
                                }
                                break;
                            case XmlNodeType.EndElement:
                                {
                                    return;
                                }
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Type")
                {
                    // Unlike the entry classes, every value here is trimmed before use.
                    type = reader.Value.Trim();
                }
                else if (reader.Name == "Scheme")
                {
                    scheme = reader.Value.Trim();
                }
                else if (reader.Name == "RuntimeTemplateName")
                {
                    RuntimeTemplateName = reader.Value.Trim();
                }
                else if (reader.Name == "File")
                {
                    file = reader.Value.Trim();
                }
                else if (reader.Name == "Verbose")
                {
                    // Boolean.TryParse is case-insensitive ("True" works) but rejects "1". On
                    // failure it sets the out field to false, so an invalid Verbose becomes false
                    // instead of keeping its previous value.
                    Boolean.TryParse(reader.Value.Trim(), out verbose);
                }
                else if (reader.Name == "WithoutCommit")
                {
                    // The same rule applies: an unparsable WithoutCommit is reset to false.
                    Boolean.TryParse(reader.Value.Trim(), out withoutCommit);
                }
                else if (reader.Name == "FileRequired")
                {
                    try
                    {
                        // XmlConvert accepts "1"/"0" but not "True". A failure is logged and
                        // fileRequired keeps its previous value, unlike the TryParse fields above.
                        fileRequired = XmlConvert.ToBoolean(reader.Value.Trim());
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.All, ex.Message, ex);
                    }
                }
                else if (reader.Name == "Synchron")
                {
                    // Not guarded and not trimmed. A value such as "yes" or "True" throws
                    // FormatException out of ReadXml, and attributes after it stay unread.
                    Synchron = XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "ReadTables")
                {
                    // These three table lists go through XmlSerializableUtils.GetString, which
                    // receives the reader and the field's current value; WriteXml uses the
                    // matching WriteString helper.
                    ReadTables = XmlSerializableUtils.GetString(reader, ReadTables);
                }
                else if (reader.Name == "WriteTables")
                {
                    WriteTables = XmlSerializableUtils.GetString(reader, WriteTables);
                }
                else if (reader.Name == "IndexTables")
                {
                    IndexTables = XmlSerializableUtils.GetString(reader, IndexTables);
                }
            }

            // Back on the element node so the empty-element test and the skip loop refer to the
            // button element itself.
            reader.MoveToElement();
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement) return;
            }
        }

        //-----------------------------------------------------------------------------
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            // Booleans are written with XmlConvert as "true"/"false", a form that both
            // Boolean.TryParse and XmlConvert.ToBoolean accept when it is read back.
            xmlWriter.WriteStartElement(ADIF_Button.XMLTAG);

            xmlWriter.WriteAttributeString("Type", type);
            xmlWriter.WriteAttributeString("Scheme", scheme);
            xmlWriter.WriteAttributeString("RuntimeTemplateName", RuntimeTemplateName);
            xmlWriter.WriteAttributeString("File", file);
            xmlWriter.WriteAttributeString("FileRequired", XmlConvert.ToString(fileRequired));
            xmlWriter.WriteAttributeString("Verbose", XmlConvert.ToString(verbose));
            xmlWriter.WriteAttributeString("WithoutCommit", XmlConvert.ToString(withoutCommit));
            xmlWriter.WriteAttributeString("Synchron", XmlConvert.ToString(Synchron));

            XmlSerializableUtils.WriteString(xmlWriter, "ReadTables", ReadTables);
            XmlSerializableUtils.WriteString(xmlWriter, "WriteTables", WriteTables);
            XmlSerializableUtils.WriteString(xmlWriter, "IndexTables", IndexTables);
            xmlWriter.WriteEndElement();
        }
    };

    //-----------------------------------------------------------------------------
    public class ADIF_Util
    {
        public static string ReplaceParameters(string aStr, NameValueCollection aParams)
        {
            for (int i = 0; i < aParams.Count; i++)
            {
                string aName = aParams.GetKey(i);
                string aVal = aParams[i];
                aStr = aStr.Replace(aName, aVal);
            }

            return (aStr);
        }

        /// <summary>
        /// The name is "TMP_" followed by the string AlfaGuid.New(24) returns, so each call can
        /// give a fresh name.
        /// </summary>
        public static string GetTempTableName(AlfaModelSource aMS)
        {            
            return ("TMP_" + AlfaGuid.New(24));
        }
    }
    //-----------------------------------------------------------------------------
    public class ADIFInstanceStorage : IDisposable
    {
        /// <summary>
        /// One temporary file is shared by a writer and a lazily created reader over the same
        /// FileStream: instances are appended first, then read back in order.
        /// </summary>
        private FileStream fs;
        private BinaryWriter sw = null;
        private BinaryReader sr = null;
        private string fileName = "";
        private bool disposedValue;

        public ADIFInstanceStorage(string aTempDir)
        {
            // The file gets a generated name with ".inst" in aTempDir. FileInfo.Create creates or
            // truncates it and opens it for read and write without sharing.
            fileName = Path.Combine(aTempDir, AlfaGuid.New() + ".inst");
            FileInfo fInfo = new FileInfo(fileName);
            fs = fInfo.Create();
            sw = new BinaryWriter(fs);
        }

        public void WriteInstance(AlfaInstance anInst)
        {
            // Flushing pushes buffered bytes into the FileStream so that a later rewind and read
            // sees the complete instance.
            anInst.PutIntoStreamComplete(sw);
            sw.Flush();
        }

        public AlfaInstance ReadInstance()
        {
            // The first read rewinds the shared stream to position 0 and creates the reader once.
            // Later calls continue from where the previous one stopped, returning instances in the
            // order they were written.
            if (sr == null)
            {
                fs.Position = 0;
                sr = new BinaryReader(fs);
            }
            AlfaInstance anInst = new AlfaInstance();

            anInst.GetFromStreamComplete(sr);
            return anInst;
        }

        /// <summary>
        /// Disposing the stream releases the file handle so File.Delete can remove it. Dispose
        /// never deletes the file, so Close is what removes it from disk.
        /// </summary>
        public void Close()
        {
            if (fs != null) fs.Dispose();
            File.Delete(fileName);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes a second Dispose do nothing. Disposing the stream
            // before the writer and reader is harmless, because disposing an already closed stream
            // has no effect.
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (fs != null) fs.Dispose();
                    if (sw != null) sw.Dispose();
                    if (sr != null) sr.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);          
        }
    }

    //-----------------------------------------------------------------------------
    public class ADIF_WaterSign : XmlDocument
    {
        //----------------------------------------------------------------
        public ADIF_WaterSign(string aText) : base()
        {
            // Non-empty text is parsed with LoadXml, which throws XmlException on malformed input.
            // Null or empty text gives a document with a single empty <WaterSign/> root.
            if (!String.IsNullOrEmpty(aText))
            {
                LoadXml(aText);
            }
            else
            {
                AppendChild(CreateElement("WaterSign"));
            }
        }

        //-------------------------------------------------------------------
        public XmlElement Root
        {
            get
            {
                // FirstChild is the root element only when nothing, such as an XML declaration or
                // a comment, comes before it; otherwise this cast throws. The attribute methods
                // below use DocumentElement instead.
                return (XmlElement)FirstChild;
            }
        }

        //-------------------------------------------------------------------
        public string GetAttribute(string anAttrName)
        {
            // XmlElement.GetAttribute returns an empty string when the attribute is absent.
            return DocumentElement.GetAttribute(anAttrName);
        }

        //------------------------------------------------------------------
        public void SetAttribute(string anAttrName, string aVal)
        {
            // Creates the attribute on the root if it is missing, or overwrites its value if it
            // exists.
            DocumentElement.SetAttribute(anAttrName, aVal);
        }

        //--------------------------------------------------------------
        public void RemoveElementsByTagName(string aTagName)
        {
            // Matches elements at any depth. The list is live, so removing from the last index
            // down keeps the lower indexes valid; with three matches it removes index 2, then 1,
            // then 0.
            XmlNodeList aNodes = base.GetElementsByTagName(aTagName);
            for (int ij = aNodes.Count - 1; ij >= 0; ij--)
            {
                XmlElement xeItem = (XmlElement)aNodes[ij];
                xeItem.ParentNode.RemoveChild(xeItem);
            }
        }
    }

    //-----------------------------------------------------------------------------
    public class ADIF_CommandGroup
    {
        /// <summary>
        /// Presents the owner's commands of one Type as a group; it keeps no list of its own.
        /// </summary>
        private ADIF_ICommandContainer owner;
        private string type = "";

        //--------------------------------------------------------------
        public ADIF_CommandGroup(ADIF_ICommandContainer anOwner, string aType)
        {
            owner = anOwner;
            type = aType;
        }

        //--------------------------------------------------------------
        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        //--------------------------------------------------------------
        public ADIF_ICommandContainer Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        //--------------------------------------------------------------
        public ADIF_SqlCommandArray SqlCommands
        {
            get
            {
                // Each get asks the owner's list for the commands of this Type, so later changes
                // to the owner's list show up on the next read.
                return owner.SqlCommands.GetByType(Type);
            }
            set
            {
                // A null assignment is ignored.
                if (value == null) return;

                // Each given command is first passed to RemoveObject and only then are all of them
                // appended. A command already in the owner's list is thus moved to the end, in the
                // order given, instead of appearing twice. Commands of this Type that are not in
                // value stay where they are.
                for (int i = 0; i < value.Count; i++)
                {
                    owner.SqlCommands.RemoveObject(value[i]);
                }

                for (int i = 0; i < value.Count; i++)
                {
                    owner.SqlCommands.Add(value[i]);
                }
            }
        }
    }
}
