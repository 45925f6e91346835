/*
 * Defines GUIOperation, a pending editor action made of a GUIAction plus one main reference and
 * three extra references, and GUIOperationArray, a typed list of them. GUIOperation implements
 * IXmlSerializable itself. Each field is stored as an attribute of a single element, and reading
 * it back parses those attributes and then moves past the element.
 */
using System;
using QuanoLix;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace ITPlanSolution
{
    public class GUIOperation : IXmlSerializable
    {
        /// <summary>
        /// Every reference starts as AlfaReference.Empty, so any reference a constructor does not
        /// set stays Empty rather than null.
        /// </summary>
        protected GUIAction action;
        protected AlfaReference reference = AlfaReference.Empty;
        protected AlfaReference reference1 = AlfaReference.Empty;
        protected AlfaReference reference2 = AlfaReference.Empty;
        protected AlfaReference reference3 = AlfaReference.Empty;

        public GUIOperation() { }
        public GUIOperation(AlfaReference aRef)
        {
            reference = aRef;
        }
        public GUIOperation(AlfaReference aRef, GUIAction anAction)
        {
            reference = aRef;
            action = anAction;
        }
        public GUIOperation(GUIAction anAction)
        {
            action = anAction;
        }
        public GUIAction Action
        {
            get { return action; }
            set { action = value; }
        }
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }
        public AlfaReference Reference1
        {
            get { return reference1; }
            set { reference1 = value; }
        }
        public AlfaReference Reference2
        {
            get { return reference2; }
            set { reference2 = value; }
        }
        public AlfaReference Reference3
        {
            get { return reference3; }
            set { reference3 = value; }
        }

        #region Serializeble Interface



        public void WriteXml(XmlWriter writer)
        {
            // Only attributes are written, no child elements or text. ReadXml relies on this
            // layout.
            writer.WriteAttributeString("Operation", action.ToString());
            writer.WriteAttributeString("Ref", reference.ToString());
            writer.WriteAttributeString("Ref1", reference1.ToString());
            writer.WriteAttributeString("Ref2", reference2.ToString());
            writer.WriteAttributeString("Ref3", reference3.ToString());
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes are matched by name, so their order does not matter. Unknown names are
            // ignored, and missing ones keep the Empty default set by the parameterless
            // constructor.
            for (int i = 0; i < reader.AttributeCount; ++i)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "Operation":
                        string op = reader.Value;
                        // The action name is parsed ignoring case. A name that is not a GUIAction
                        // member makes Enum.Parse throw.
                        this.action = (GUIAction)Enum.Parse(typeof(GUIAction), op, true);
                        break;
                    case "Ref":
                        this.reference = new AlfaReference(reader.Value);
                        break;
                    case "Ref1":
                        this.reference1 = new AlfaReference(reader.Value);
                        break;
                    case "Ref2":
                        this.reference2 = new AlfaReference(reader.Value);
                        break;
                    case "Ref3":
                        this.reference3 = new AlfaReference(reader.Value);
                        break;
                }
            }
            // Returns the reader from the attributes to the element, then moves past the element.
            reader.MoveToElement();
            // Without Skip the reader would stay on this element, and the caller's next read would
            // find it again.
            reader.Skip();
        }

        public XmlSchema? GetSchema()
        {
            // No schema is provided. IXmlSerializable expects null here.
            return null;
        }
        #endregion
    }


    public class GUIOperationArray : AlfaObjectArray
    {
        /// <summary>
        /// Passes 4 to the base array when no size is given.
        /// </summary>
        public GUIOperationArray() : base(4) { }
        public GUIOperationArray(int aSize) : base(aSize) { }



        /// <summary>
        /// Hides the base indexer and casts on read, so an element that is not a GUIOperation
        /// causes an InvalidCastException.
        /// </summary>
        new public GUIOperation this[int index]
        {
            get
            {
                GUIOperation ret = (GUIOperation)base[index];
                return ret;
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// Linear search that returns the first operation whose Reference equals aRef, or null.
        /// Operations built only from an action keep Reference Empty, so searching for Empty
        /// matches the first such one.
        /// </summary>
        public GUIOperation? FindByReference(AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Reference.Equals(aRef))
                    return this[i];
            }
            return null;
        }
    }
}
