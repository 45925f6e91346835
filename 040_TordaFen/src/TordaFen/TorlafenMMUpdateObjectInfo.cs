using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using QuanoLix;
using MibeNor;
using Novell.Directory.Ldap;

namespace TordaFen
{
    public class TorlafenMMUpdateObjectInfo:ITorlafenXmlSerializable
    {
        public const string XMLTAG = "TorlafenMMUpdateObjectInfo";

        public string Type = "";
        public string Name = "";
        public enum Modes {NotSpecified, None, Merge, Replace, Delete};
        public Modes Mode;
        public string XmlElementTag { get { return XMLTAG; } }
        /// <summary>
        /// Attributes missing from the element leave the current field values unchanged.
        /// </summary>
        public void ReadXml(XmlReader xmlReader)
        {
            string attr = xmlReader.GetAttribute("Type");
            if (attr != null) Type = attr;
            attr = xmlReader.GetAttribute("Name");
            if (attr != null) Name = attr;
            attr = xmlReader.GetAttribute("Mode");
            // Enum.Parse is case-sensitive, so a name in the wrong case ends in the catch. Numeric
            // text such as "7" parses without error, even outside the defined values.
            if (attr != null)
                try
                {
                    Mode = (Modes)Enum.Parse(typeof(Modes), attr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Ignor, ex.Message, ex);
                    // An unreadable mode becomes None, not NotSpecified.
                    Mode = Modes.None;
                }
        }
        public void WriteXml(TorlafenXmlWriter xmlWriter)
        {
            // All three attributes are always written, even when empty. Mode is written by name so
            // ReadXml can parse it back.
            xmlWriter.WriteStartElement(XMLTAG);
            xmlWriter.WriteAttributeString("Type", Type);
            xmlWriter.WriteAttributeString("Name", Name);
            xmlWriter.WriteAttributeString("Mode", Mode.ToString());
            xmlWriter.WriteEndElement();
        }
    }
    public class TorlafenMMError
    {
        private int level = 0;  //Set By the Framework
        private TorlafenMMErrorCategory category;
        private TorlafenMMErrorType type;
        private TorlafenMMErrorMsgType msgType;
        private ArrayList children;
        private string message = "";
        private string source = "";
        private string attr = "";

        public TorlafenMMError() { }

        public TorlafenMMError(string aMsg)
        {
            message = aMsg;
        }
        public TorlafenMMError(TorlafenMMErrorCategory aCat, TorlafenMMErrorType aType)
        {
            category = aCat;
            type = aType;
        }
        public TorlafenMMError(TorlafenMMErrorCategory aCat, TorlafenMMErrorType aType, TorlafenMMErrorMsgType aMsgType)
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
        public TorlafenMMErrorCategory Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary>
        /// Represents the error type
        /// (Mandatory/string NotString/length/....)
        /// </summary>
        public TorlafenMMErrorType Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// Represents the error message type: Error/Warning or Info
        /// </summary>
        public TorlafenMMErrorMsgType MessageType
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
        /// <summary>
        /// Throws when no child has been added yet, because the list is created lazily. Check
        /// ChildrenCount first.
        /// </summary>
        public TorlafenMMError GetChild(int index)
        {
            return (TorlafenMMError)children[index];
        }
        /// <summary>
        /// The same instance added twice is listed and counted twice.
        /// </summary>
        public void AddChild(TorlafenMMError aChild)
        {
            if (children == null) children = new ArrayList();
            children.Add(aChild);
            // The child's whole subtree is renumbered, so adding order doesn't matter. For
            // example, a root at 0 gets a child at 1 and a grandchild at 2.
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
        private void SetLevel(int aLevel)
        {
            level = aLevel;
            for (int i = 0; i < ChildrenCount(); i++)
                GetChild(i).SetLevel(aLevel + 1);
        }
        /// <summary>
        /// Counts every node in the tree whose Type is not None, whatever its MessageType. A root
        /// of type None with two typed children returns 2.
        /// </summary>
        public int GetErrorsCount()
        {
            int count = 0;
            if (type != TorlafenMMErrorType.None) //error will be counted
                count++;
            if (children == null) return count;
            for (int i = 0; i < children.Count; i++)
            {
                TorlafenMMError mmError = this.GetChild(i);
                count += mmError.GetErrorsCount();
            }
            return count;
        }
        /// <summary>
        /// A dataset gets a new top row and a row gets a sub-row. Any other argument writes
        /// nothing.
        /// </summary>
        public void WriteToDataSet(object anObj)
        {
            TorlafenDataSetRow newRow = null;
            if (anObj is TorlafenDataSet)
                newRow = ((TorlafenDataSet)anObj).AddEmptyRow();
            else if (anObj is TorlafenDataSetRow)
                newRow = ((TorlafenDataSetRow)anObj).CreateSubRow();
            if (newRow == null) return;
            // Any message type other than Error or Warning is captioned as Info and keeps the
            // default colours.
            string msgCaption = Tr.Translate("Info"); ;
            if (msgType == TorlafenMMErrorMsgType.Error)
                msgCaption = Tr.Translate("Error");
            else if (msgType == TorlafenMMErrorMsgType.Warning)
                msgCaption = Tr.Translate("Warning");
            newRow[0].Set(message);
            newRow[1].Set(msgCaption);
            if (msgType == TorlafenMMErrorMsgType.Error)
                newRow.CreateCellInfo(1, Color.White, Color.Red);
            else if (msgType == TorlafenMMErrorMsgType.Warning)
                newRow.CreateCellInfo(1, Color.Black, Color.Yellow);
            // These categories are headings and are shown in bold.
            if(category == TorlafenMMErrorCategory.ClassCaption||
               category == TorlafenMMErrorCategory.Digram||
               category == TorlafenMMErrorCategory.Explorer||
               category == TorlafenMMErrorCategory.GroupCaption||
               category == TorlafenMMErrorCategory.View)
                newRow.RowInfo = new TorlafenDataSetRowInfo(new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold));
            //Write Child Errors
            if (children != null && children.Count > 0)
            {
                // A row with children loses its caption text but keeps the cell colours set above.
                // Its children are written as its sub-rows.
                newRow[1].Set("");
                for (int i = 0; i < children.Count; i++)
                {
                    TorlafenMMError mmError = (TorlafenMMError)children[i];
                    mmError.WriteToDataSet(newRow);
                }
            };
        }
    }
}
