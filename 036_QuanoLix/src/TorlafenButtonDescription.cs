/*
 * Holds the settings of one button description as plain fields with defaults, exposes them through
 * properties, and persists them as a single "Button" XML element through ReadXml and WriteXml.
 * ReadXml first calls Reset, so any attribute missing from the element falls back to the same
 * default the field initializers give. WriteXml always emits Type, Name and ClassName but leaves
 * out the other string attributes when they are empty, and that reset restores them as empty on
 * reading. The type string chooses between name-based and class-based display in ShowName,
 * GetDesignCaption and ToString. When SubstituteDescr is set, assigning ShapeTemplateDesign moves
 * the template between entries of that description's SubstitutableShapes list.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using static System.Convert;

namespace QuanoLix
{
	public class AlfaButtonDescription : IAlfaXmlSerializable, INameable
	{
        //Button's Types
        public const string Standard = "Standard";
        /// <summary>
        /// These are the three values the type field is compared against; the Type setter accepts
        /// any string, but IsStandard and IsDesignedShape only ever write one of these.
        /// </summary>
        public const string Custom = "Custom";
        public const string DesignedShape = "DesignedShape";

        /// <summary>
        /// Newtonsoft JSON serialization ignores this property; the copy constructor copies the
        /// reference, so a copy and its source share the same linked description.
        /// </summary>
        [JsonIgnore]
        public IAlfaDiagramObjectDescription SubstituteDescr { get; set; }

		/// <summary>
		/// These defaults match Reset, which ReadXml relies on to give missing attributes the same
		/// values.
		/// </summary>
		private string type            = Standard;
		private string name            = "";
		private string className       = "";
		private string parameters      = "";
        private string hint            = "";
        private string picture         = "";
		private bool   bMultiSelect    = true;
        private bool   bEditAfterCreate = false;
        private bool   bVisible         = true;
        private bool   bUserLink        = false;
        private ButtonOperation operation = ButtonOperation.Add;
        private string objSelector      = "";
        private bool bShowStereotypeDlg = true;
        private string shapeTemplate    = "";
        private bool bExpandDerivatives = true;
        private bool   bAllowShapeSubstitute = false;
        private string caption          = "";
        private string selectedClass    = "";
        private string relationToBase   = "";

		public AlfaButtonDescription()
		{
		}
        public AlfaButtonDescription(string aClassName)
        {
            className = aClassName;
        }

        /// <summary>
        /// Copies each field one by one; SubstituteDescr is an object reference, so both buttons
        /// point at the same description afterwards.
        /// </summary>
        public AlfaButtonDescription(AlfaButtonDescription aButton)
		{
			type            = aButton.type;
			name            = aButton.name;
			className       = aButton.className;
			parameters      = aButton.parameters;
            hint            = aButton.hint;
            picture         = aButton.picture;
			operation       = aButton.operation;
            objSelector     = aButton.objSelector;
			bMultiSelect    = aButton.bMultiSelect;
            bEditAfterCreate = aButton.bEditAfterCreate;
            bVisible         = aButton.bVisible;
            bUserLink        = aButton.bUserLink;
            bShowStereotypeDlg = aButton.bShowStereotypeDlg;
            shapeTemplate = aButton.shapeTemplate;
            bExpandDerivatives = aButton.bExpandDerivatives;
            bAllowShapeSubstitute = aButton.bAllowShapeSubstitute;
            caption         = aButton.caption;
            selectedClass   = aButton.selectedClass;
            relationToBase  = aButton.relationToBase;
            SubstituteDescr = aButton.SubstituteDescr;
        }

        //For design new shape
        [JsonIgnore]
        public string ShapeTemplateDesign
        {
            get
            {
                return shapeTemplate;
            }
            // Keeps the previous template so ChangeSubstitutableShape can remove it from the
            // linked description's list before adding the new one; assigning ShapeTemplate instead
            // changes only the field.
            set
            {
                string oldValue = shapeTemplate;

                shapeTemplate = value;
                ChangeSubstitutableShape(oldValue, shapeTemplate);
            }
        }
        [JsonIgnore]
        public string SubstituteDescrDesign
        {
            // Shows the linked description's ShowName, or an empty string when none is linked;
            // values assigned through the setter are ignored.
            get
            {
                if (SubstituteDescr == null)
                    return "";
                return SubstituteDescr.ShowName;
            }
            set
            {
            }
        }

        public string XmlElementTag => "Button";
        public string RelationToBase
        {
            get => relationToBase;
            set => relationToBase = value;
        }
        public string SelectedClass
        {
            get => selectedClass;
            set => selectedClass = value;
        }
        public string Caption { get => caption; set => caption = value; }
        public bool AllowShapeSubstitute
        {
            get => bAllowShapeSubstitute;
            set => bAllowShapeSubstitute = value;
        }
        public bool ExpandDerivatives { get => bExpandDerivatives; set => bExpandDerivatives = value; }
        public string ShapeTemplate { get => shapeTemplate; set => shapeTemplate = value; }
        public ButtonOperation Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation  = value;
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				type  = value;
			}
		}
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name  = value;
			}
		}
        public string ShowName
        {
            get
            {
                // Standard buttons are identified by name and all others by class name; for
                // example Type Custom, name "x" and className "Y" shows "Y".
                if (type == Standard)
                    return name;
                return className;
            }
        }

        public string ClassName
		{
			get
			{
				return className;
			}
			set
			{
				className  = value;
			}
		}
        public string Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                parameters = value;
            }
        }
        public string Picture
        {
            get
            {
                return picture;
            }
            set
            {
                picture = value;
            }
        }
        public bool MultiSelect
        {
            get
            {
                return bMultiSelect;
            }
            set
            {
                bMultiSelect = value;
            }
        }
        public string ObjSelector
        {
            get
            {
                return objSelector;
            }
            set
            {
                objSelector = value;
            }
        }
        public string Hint
        {
            get
            {
                return hint;
            }
            set
            {
                hint = value;
            }
        }
        public bool ShowStereotypeDlg
        {
            get
            {
                return bShowStereotypeDlg;
            }
            set
            {
                bShowStereotypeDlg = value;
            }
        }
        public bool EditAfterCreate
        {
            get
            {
                return bEditAfterCreate;
            }
            set
            {
                bEditAfterCreate = value;
            }
        }
        public bool Visible
        {
            get
            {
                return bVisible;
            }
            set
            {
                bVisible = value;
            }
        }
        public bool IsUserLink
        {
            get
            {
                return bUserLink;
            }
            set
            {
                bUserLink = value;
            }
        }
        public bool IsStandard
        {
            get
            {
                return type == Standard;
            }
            // Clearing this flag always yields Custom, even from DesignedShape; for example a
            // DesignedShape button given IsStandard = false becomes Custom.
            set
            {
                if (value)
                    type = Standard;
                else
                    type = Custom;
            }
        }
        public bool IsDesignedShape
        {
            get
            {
                return type == DesignedShape;
            }
            // Clearing this flag falls back to Standard, not Custom, so this setter and
            // IsStandard's do not mirror each other.
            set
            {
                if (value)
                    type = DesignedShape;
                else
                    type = Standard;
            }
        }
        public string OperationDesign
        {
            get
            {
                return operation.ToString();
            }
            // A name that does not parse is ignored and leaves the current operation in place, as
            // ReadXml does for the Operation attribute.
            set
            {
                if (System.Enum.TryParse(value, out ButtonOperation operation1))
                    operation = operation1;
            }
        }

        /// <summary>
        /// Puts every field back to its initial default; SubstituteDescr is left unchanged.
        /// </summary>
        protected void Reset()
		{
			type            = Standard;
			name            = "";
			className       = "";
			parameters      = "";
            hint            = "";
			picture         = "";
			operation       = ButtonOperation.Add;
			bMultiSelect    = true;
            bEditAfterCreate = false;
            bVisible         = true;
            bUserLink        = false;
            objSelector      = "";
            bShowStereotypeDlg = true;
            shapeTemplate = "";
            bExpandDerivatives = true;
            bAllowShapeSubstitute = false;
            caption = "";
            selectedClass = "";
            relationToBase = "";
        }
        public bool IsDefined
        {
            get
            {
                // A button counts as defined when it has a name or a class name; both empty means
                // undefined.
                return (name != "" || className != "");
            }
        }
        //Переопределяем оператор, дабы не сравнивать все независимые параметры
        public override bool Equals(object obj)
        {
            //Проверка на null
            if (obj == null)
                return false;
            // Only name, type, className, operation and parameters decide equality; hint, picture,
            // caption, the flags and the other settings are ignored.
            if (!(obj is AlfaButtonDescription))
                return false;
            // Если ссылка указывает на текущий объект, значит, объекты равны
            if (object.ReferenceEquals(obj, this))
                return true;

            AlfaButtonDescription desc = (AlfaButtonDescription)obj;
            return ((name == desc.name) && (type == desc.type) && (className == desc.className)
                && (Operation == desc.Operation) && (parameters == desc.parameters));
        }
        /// <summary>
        /// Built from a subset of the fields Equals compares, so equal buttons always get equal
        /// hash codes; buttons differing only in operation or parameters share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (type + name + className).GetHashCode();
        }

        public void ReadXml(XmlReader reader)
		{
			// Reset runs first so that any attribute absent from the element keeps its default
			// rather than a value left from an earlier state.
			Reset();

            //Read attributes
            string sValue = reader.GetAttribute("Type");
			if (sValue != null)
				type = sValue;
			sValue = reader.GetAttribute("Name");
			if (sValue != null)
				name = sValue;
			sValue = reader.GetAttribute("ClassName");
			if (sValue != null)
				className = sValue;
            sValue = reader.GetAttribute("Parameters");
            if (sValue != null)
                parameters = sValue;
            sValue = reader.GetAttribute("Picture");
            if (sValue != null)
                picture = sValue;
            sValue = reader.GetAttribute("Hint");
            if (sValue != null)
                hint = sValue;
            sValue = reader.GetAttribute("ObjSelector");
            if (sValue != null)
                objSelector = sValue;
            sValue = reader.GetAttribute("MultiSelect");
            // XmlConvert.ToBoolean accepts only the XML forms true, false, 1 and 0 and throws a
            // FormatException for anything else, which stops the read part-way with earlier
            // attributes already applied.
            if (sValue != null)
                bMultiSelect = XmlConvert.ToBoolean(sValue);
            sValue = reader.GetAttribute("Operation");
            if (sValue != null)
            {
                ButtonOperation oper;
                // An unknown operation name is skipped, leaving Operation at its reset value Add.
                if (System.Enum.TryParse(sValue, out oper))
                    operation = oper;
            }
            sValue = reader.GetAttribute("EditAfterCreate");
            if (sValue != null)
                bEditAfterCreate = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("UserLink");
            if (sValue != null)
                bUserLink = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("ShowStereotypeDlg");
            if (sValue != null)
                bShowStereotypeDlg = XmlConvert.ToBoolean(sValue);
            sValue = reader.GetAttribute("ShapeTemplate");
            if (sValue != null)
                shapeTemplate = sValue;
            sValue = reader.GetAttribute("ExpandDerivatives");
            if (sValue != null)
                bExpandDerivatives = XmlConvert.ToBoolean(sValue);
            sValue = reader.GetAttribute("AllowShapeSubstitute");
            if (sValue != null)
                bAllowShapeSubstitute = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("Caption");
            if (sValue != null)
                caption = sValue;
            sValue = reader.GetAttribute("SelectedClass");
            if (sValue != null)
                selectedClass = sValue;
            sValue = reader.GetAttribute("RelationToBase");
            if (sValue != null)
                relationToBase = sValue;

            // Moves the reader back from the attributes to the element node so IsEmptyElement can
            // be checked; a self-closing element has no end tag to wait for.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            // Any child content is read past and discarded until the closing Button tag, which
            // leaves the reader on that end tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Name == "Button")
                            return;
                        break;
                }
            }
        }
		public void WriteXml(AlfaXmlWriter writer)
		{
			// Type, Name, ClassName and most flags are written unconditionally; the optional
			// strings are left out when empty, which ReadXml turns back into the empty default.
			writer.WriteStartElement(XmlElementTag);

			writer.WriteAttributeString("Type", type);
			writer.WriteAttributeString("Name", name);
			writer.WriteAttributeString("ClassName", className);
			if (parameters != "")
				writer.WriteAttributeString("Parameters", parameters);
            if (picture != "")
                writer.WriteAttributeString("Picture", picture);
            if (hint != "")
                writer.WriteAttributeString("Hint", hint);
            if (objSelector != "")
                writer.WriteAttributeString("ObjSelector", objSelector);

            writer.WriteAttributeString("MultiSelect", XmlConvert.ToString(bMultiSelect));
            writer.WriteAttributeString("Operation", operation.ToString());
            writer.WriteAttributeString("EditAfterCreate", XmlConvert.ToString(bEditAfterCreate));
            writer.WriteAttributeString("ShowStereotypeDlg", XmlConvert.ToString(bShowStereotypeDlg));

            // UserLink is written only when true, since false is the value ReadXml restores when
            // the attribute is absent.
            if (bUserLink)
                writer.WriteAttributeString("UserLink", XmlConvert.ToString(bUserLink));

            if (shapeTemplate != "")
                writer.WriteAttributeString("ShapeTemplate", shapeTemplate);
            writer.WriteAttributeString("ExpandDerivatives", XmlConvert.ToString(bExpandDerivatives));
            writer.WriteAttributeString("AllowShapeSubstitute", XmlConvert.ToString(bAllowShapeSubstitute));

            if (caption != "")
                writer.WriteAttributeString("Caption", caption);
            if (selectedClass != "")
                writer.WriteAttributeString("SelectedClass", selectedClass);
            if (relationToBase != "")
                writer.WriteAttributeString("RelationToBase", relationToBase);

            writer.WriteEndElement();
		}
        public string GetDesignCaption()
        {
            // Standard buttons show their name; the others take the first non-empty of caption,
            // shape template, class name and hint, then fall back to name, so caption "" with
            // shapeTemplate "Box" gives "Box".
            if (IsStandard)
                return name;
            if (!String.IsNullOrEmpty(caption))
                return caption;
            else
            if (!String.IsNullOrEmpty(shapeTemplate))
                return shapeTemplate;
            else
            if (!String.IsNullOrEmpty(className))
                return className;
            else
            if (!String.IsNullOrEmpty(hint))
                return hint;
            return name;
        }
        public override string ToString()
        {
            if (type == Standard)
                return name;
            return GetDesignCaption();
        }
        /// <summary>
        /// Moves one shape name between two descriptions' substitutable lists; an empty name does
        /// nothing, and a null source or target skips only that side.
        /// </summary>
        public void MoveSubstitutableShape(string aShape, IAlfaDiagramObjectDescription aFrom, IAlfaDiagramObjectDescription aTo)
        {
            if (aShape == "")
                return;
            if (aFrom != null)
                aFrom.SubstitutableShapes.Remove(aShape);
            if (aTo != null)
                aTo.SubstitutableShapes.Adjoin(aShape);
        }
        /// <summary>
        /// Does nothing without a linked description; the old value is always removed, but an empty
        /// new value is not added, so clearing the template only drops the old shape.
        /// </summary>
        public void ChangeSubstitutableShape(string oldValue, string newValue)
        {
            if (SubstituteDescr == null)
                return;
            SubstituteDescr.SubstitutableShapes.Remove(oldValue);
            if (newValue != "")
                SubstituteDescr.SubstitutableShapes.Adjoin(newValue);
        }
    }
}
