/*
 * Holds two related types: a serializable record that names an object by type and name with an
 * update mode, and a tree of errors. An error node carries a category, type, message kind, text,
 * source and attribute, and may have child errors. Each node's depth (Level) is set only through
 * AddChild, which updates the whole attached subtree. GetErrorsCount and WriteToDataSet both walk
 * the tree recursively. WriteToDataSet turns each node into a data set row, with children as
 * nested sub-rows beneath their parent's row.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using QuanoLix;
using MibeNor;
using Novell.Directory.Ldap;

namespace AlfaCore
{
    public class AlfaMMUpdateObjectInfo:IAlfaXmlSerializable
    {
        public const string XMLTAG = "AlfaMMUpdateObjectInfo";

        public string Type = "";
        public string Name = "";
        public enum Modes {NotSpecified, None, Merge, Replace, Delete};
        public Modes Mode;
        public string XmlElementTag { get { return XMLTAG; } }
        public void ReadXml(XmlReader xmlReader)
        {
            // A missing attribute leaves the field at its initial value, so Type and Name stay
            // empty strings.
            string attr = xmlReader.GetAttribute("Type");
            if (attr != null) Type = attr;
            attr = xmlReader.GetAttribute("Name");
            if (attr != null) Name = attr;
            attr = xmlReader.GetAttribute("Mode");
            // With no Mode attribute, Mode keeps its default NotSpecified. A value that Enum.Parse
            // rejects is logged and becomes None, so "absent" and "invalid" stay distinguishable.
            if (attr != null)
                try
                {
                    Mode = (Modes)Enum.Parse(typeof(Modes), attr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
                    Mode = Modes.None;
                }
        }
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Type", Type);
            xmlWriter.WriteAttributeString("Name", Name);
            // Writes the enum member name, which is the form ReadXml parses back.
            xmlWriter.WriteAttributeString("Mode", Mode.ToString());
            xmlWriter.WriteEndElement();
        }
    }
    public class AlfaMMError
    {
        /// <summary>
        /// Stays 0 for a root error; only AddChild on a parent changes it.
        /// </summary>
        private int level = 0;  //Set By the Framework
        private AlfaMMErrorCategory category;
        private AlfaMMErrorType type;
        private AlfaMMErrorMsgType msgType;
        private ArrayList children;
        private string message = "";
        private string source = "";
        private string attr = "";

        public AlfaMMError() { }

        public AlfaMMError(string aMsg)
        {
            message = aMsg;
        }
        public AlfaMMError(AlfaMMErrorCategory aCat, AlfaMMErrorType aType)
        {
            category = aCat;
            type = aType;
        }
        public AlfaMMError(AlfaMMErrorCategory aCat, AlfaMMErrorType aType, AlfaMMErrorMsgType aMsgType)
        {
            category = aCat;
            type = aType;
            msgType = aMsgType;
        }
        /// <summary>
        /// This read only property is set by the TorlafenMfw Frammework and
        /// should not be set by the developer.
        /// </summary>
        public int Level { get { return level; } }
        /// <summary>
        /// Represents the error category.
        /// </summary>
        public AlfaMMErrorCategory Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary>
        /// Represents the error type
        /// (Mandatory/string NotString/length/....)
        /// </summary>
        public AlfaMMErrorType Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// Represents the error message type: Error/Warning or Info
        /// </summary>
        public AlfaMMErrorMsgType MessageType
        {
            get { return msgType; }
            set { msgType = value; }

        }
        /// <summary>
        /// Represents the message to be displyed by the error.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        /// <summary>
        /// Represents the subject object (the error)
        /// i.e TorlafenMfo object
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
        public string Attr
        {
            get { return attr; }
            set { attr = value; }
        }
        public AlfaMMError GetChild(int index)
        {
            // Valid only for 0 <= index < ChildrenCount(); children is null until the first
            // AddChild.
            return (AlfaMMError)children[index];
        }
        public void AddChild(AlfaMMError aChild)
        {
            if (children == null) children = new ArrayList();
            children.Add(aChild);
            // Sets the child's depth and, through SetLevel, its whole subtree's depth. For
            // example, adding a child that already has one child to a root at level 0 gives the
            // child level 1 and the grandchild level 2.
            aChild.SetLevel(Level + 1);
        }
        /// <summary>
        /// Returns the children count.
        /// This method counts child errors
        /// </summary>
        /// <returns> Integer</returns>
        public int ChildrenCount()
        {
            if (children == null) return 0;
            return children.Count;
        }
        /// <summary>
        /// Recursion keeps each descendant one level deeper than its parent, including a subtree
        /// that was built before it was attached.
        /// </summary>
        private void SetLevel(int aLevel)
        {
            level = aLevel;
            for (int i = 0; i < ChildrenCount(); i++)
                GetChild(i).SetLevel(aLevel + 1);
        }
        public int GetErrorsCount()
        {
            int count = 0;
            // A node whose type is None only groups other errors and is not counted itself. For
            // example, a None root with two child errors of other types returns 2.
            if (type != AlfaMMErrorType.None) //error will be counted
                count++;
            if (children == null) return count;
            for (int i = 0; i < children.Count; i++)
            {
                AlfaMMError mmError = this.GetChild(i);
                count += mmError.GetErrorsCount();
            }
            return count;
        }
        public void WriteToDataSet(object anObj)
        {
            AlfaDataSetRow newRow = null;
            // Any object other than a data set or a row yields no row, and nothing is written for
            // this node or its children.
            if (anObj is AlfaDataSet)
                newRow = ((AlfaDataSet)anObj).AddEmptyRow();
            else if (anObj is AlfaDataSetRow)
                newRow = ((AlfaDataSetRow)anObj).CreateSubRow();
            if (newRow == null) return;
            // Any message type other than Error or Warning gets the "Info" caption.
            string msgCaption = Tr.Translate("Info"); ;
            if (msgType == AlfaMMErrorMsgType.Error)
                msgCaption = Tr.Translate("Error");
            else if (msgType == AlfaMMErrorMsgType.Warning)
                msgCaption = Tr.Translate("Warning");
            // Column 0 holds the message text and column 1 holds the translated caption.
            newRow[0].Set(message);
            newRow[1].Set(msgCaption);
            // Only Error and Warning rows get cell formatting on column 1: white and red for
            // errors, black and yellow for warnings.
            if (msgType == AlfaMMErrorMsgType.Error)
                newRow.CreateCellInfo(1, Color.White, Color.Red);
            else if (msgType == AlfaMMErrorMsgType.Warning)
                newRow.CreateCellInfo(1, Color.Black, Color.Yellow);
            // Rows for these categories are drawn in bold Arial 8, setting them apart from
            // ordinary error rows.
            if(category == AlfaMMErrorCategory.ClassCaption||
               category == AlfaMMErrorCategory.Digram||
               category == AlfaMMErrorCategory.Explorer||
               category == AlfaMMErrorCategory.GroupCaption||
               category == AlfaMMErrorCategory.View)
                newRow.RowInfo = new AlfaDataSetRowInfo(new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold));
            //Write Child Errors
            if (children != null && children.Count > 0)
            {
                // A row with children shows no caption of its own. Each child is then written as a
                // sub-row of this row, recursively, so the data set mirrors the error tree.
                newRow[1].Set("");
                for (int i = 0; i < children.Count; i++)
                {
                    AlfaMMError mmError = (AlfaMMError)children[i];
                    mmError.WriteToDataSet(newRow);
                }
            };
        }
    }
}
