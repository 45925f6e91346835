/*
 * Describes one kind of connection between a source class and a target class: the class carrying
 * the link, the property names at each end, display and selection options, allowed operations, and
 * attached images, methods, views and decorations. ReadXml fills these from a
 * "ConnectionDescription" element's attributes and child elements, and WriteXml emits them again
 * in the same shape. Equality and hashing rest on the class and property names plus the link
 * class, and Equals also accepts a comma-separated string in either of two layouts, one of which
 * ToCommaString produces. CompareTo orders descriptions by link class and then by that comma
 * string, and the object serves as its own method container by returning its Methods list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuanoLix
{
	public class AlfaConnectionDescription : IAlfaDiagramObjectDescription, IAlfaXmlSerializable, IAlfaMethodContainer, IComparable
	{
        protected bool bImplicit          = false;
        /// <summary>
        /// The optional main image; null means none, and ShapeTemplate, Source and HasImage all
        /// read it.
        /// </summary>
        protected AlfaDiagramObjectImage source = null;
        protected bool bCanChangeSource = false;
        protected bool bAllowSelfConnection = false;

        /// <summary>
        /// ReadXml replaces this list outright when a SubstitutableShapes attribute is present, and
        /// WriteXml writes it as one comma string only when it is not empty.
        /// </summary>
        public AlfaStrArray SubstitutableShapes { get; set; } = new AlfaStrArray();
        public DecorationDescriptionArray Decorations { get; set; } = new DecorationDescriptionArray();

        /// <summary>
        /// IsDefined and Equals compare these with empty strings, so they start empty rather than
        /// null.
        /// </summary>
        protected string fromClass        = "";
		protected string fromProperty     = "";
		protected string toClass          = "";
		protected string toProperty       = "";
		protected string linkClass        = "";
		protected string inputProperty    = "";
		protected string outputProperty   = "";
		protected bool   useSubclasses    = true;
		protected bool   rescan           = true;
		/// <summary>
		/// The images, methods and views lists are created once and never reassigned here, so Reset
		/// clears and ReadXml appends to the same instances.
		/// </summary>
		protected List<AlfaDiagramObjectImage> images      = new List<AlfaDiagramObjectImage>();
        protected AlfaMethodArray methods = new AlfaMethodArray();
        protected AlfaDiagramRefViewArray views = new AlfaDiagramRefViewArray();
        protected string showProps        = "";
        protected string sortProps        = "";
        protected string createSelector   = "";
        protected string addSelector      = "";

        protected string implicitInput    = "";
        protected string implicitOutput   = "";

        /// <summary>
        /// This default matches Reset; an empty ItemOperations attribute on read means None, not
        /// this default.
        /// </summary>
        protected DiagramItemOperations itemOperations = DiagramItemOperations.DefaultForConnection;
        protected ButtonOperations buttonOperations = new ButtonOperations();
        /// <summary>
        /// Isolation defaults to on, but CommitedIsolation also needs a link class before it
        /// reports true.
        /// </summary>
        protected bool bIsolated = true;
        /// <summary>
        /// True by default, so WriteXml writes this attribute only when it is false.
        /// </summary>
        protected bool bGenerateNetAvailable = true;
        protected string caption = "";

		public AlfaConnectionDescription()
		{
		}

        public string XmlElementTag => "ConnectionDescription";

        public string Caption { get => caption; set => caption = value; }

        public bool AllowSelfConnection
        {
            get
            {
                return bAllowSelfConnection;
            }
            set
            {
                bAllowSelfConnection = value;
            }
        }
        public bool CanChangeSource
        {
            get
            {
                return bCanChangeSource;
            }
            set
            {
                bCanChangeSource = value;
            }
        }
        public DiagramItemOperations ItemOperations { get => itemOperations; 
            set => itemOperations = value; }

        /// <summary>
        /// Every read builds a new wrapper from the current flags; the setter copies the wrapper's
        /// ItemOperations back into the field.
        /// </summary>
        public ItemOperationsWrapper ItemOperationsWrapper 
        {
            get
            {
                return new ItemOperationsWrapper(itemOperations);
            }
            set
            {
                itemOperations = value.ItemOperations;
            }
        }
        /// <summary>
        /// Follows the same pattern for the button operation flags, which the setter applies
        /// through SetFromFlags.
        /// </summary>
        public CreateOperationsWrapper CreateOperationsWrapper
        {
            get
            {
                return new CreateOperationsWrapper(buttonOperations.Flags);
            }
            set
            {
                buttonOperations.SetFromFlags(value.Flags);
            }
        }
        public string ShapeTemplate 
        {
            get
            {
                if (source != null)
                    return source.ItemSource;
                return "";
            }
            set
            {
                // A null or empty template clears the image; any other string is parsed into a new
                // image by FromItemSource, whose ItemSource the getter then returns.
                if (String.IsNullOrEmpty(value))
                    source = null;
                else
                    source = AlfaDiagramObjectImage.FromItemSource(value);
            }
        }
        public AlfaDiagramObjectImage Source
        {
            get
            {
                if (source != null)
                    return source;
                return null;
            }
            set
            {
                source = value;
            }
        }

        public string FromClass
		{
			get
			{
				return fromClass;
			}
			set
			{
				fromClass  = value;
			}
		}
        public string FromProperty
        {
            get
            {
                return fromProperty;
            }
            set
            {
                fromProperty = value;
            }
        }
        public string ToClass
		{
			get
			{
				return toClass;
			}
			set
			{
				toClass  = value;
			}
		}
        public string ToProperty
        {
            get
            {
                return toProperty;
            }
            set
            {
                toProperty = value;
            }
        }
		public string LinkClass
		{
			get
			{
				return linkClass;
			}
			set
			{
				linkClass  = value;
			}
		}
        /// <summary>
        /// Another name for LinkClass; both read and write the same field.
        /// </summary>
        public string ClassName
        {
            get
            {
                return linkClass;
            }
            set
            {
                linkClass = value;
            }
        }
        public string InputProperty
        {
            get
            {
                return inputProperty;
            }
            set
            {
                inputProperty  = value;
            }
        }
        public string OutputProperty
        {
            get
            {
                return outputProperty;
            }
            set
            {
                outputProperty  = value;
            }
        }

        public string ShowProperties
        {
            get
            {
                return showProps;
            }
            set
            {
                showProps = value;
            }
        }
        public string SortProperties
        {
            get
            {
                return sortProps;
            }
            set
            {
                sortProps = value;
            }
        }
        public string CreateSelector
        {
            get
            {
                return createSelector;
            }
            set
            {
                createSelector = value;
            }
        }
        public string AddSelector
        {
            get
            {
                return addSelector;
            }
            set
            {
                addSelector = value;
            }
        }
        public bool UseSubclasses
        {
            get
            {
                return useSubclasses;
            }
            set
            {
                useSubclasses  = value;
            }
        }
        public bool Rescan
        {
            get
            {
                return rescan;
            }
            set
            {
                rescan = value;
            }
        }
        public List<AlfaDiagramObjectImage> Images
        {
            get
            {
                return images;
            }
        }
        public AlfaMethodArray Methods
        {
            get
            {
                return methods;
            }
        }
        public AlfaDiagramRefViewArray Views
        {
            get
            {
                return views;
            }
        }

        public bool Implicit
        {
            get 
            {
                return bImplicit;
            }
            set
            {
                bImplicit = value;
            }
        }
        public bool Isolated
        {
            get
            {
                return bIsolated;
            }
            set
            {
                bIsolated = value;
            }
        }
        public bool GenerateNetAvailable
        {
            get
            {
                return bGenerateNetAvailable;
            }
            set
            {
                bGenerateNetAvailable = value;
            }
        }
        public bool CommitedIsolation
        {
            get
            {
                // True only when isolation is on and a link class is set; for example Isolated
                // true with linkClass "" gives false.
                if (!bIsolated)
                    return false;
                return !String.IsNullOrEmpty(linkClass);
            }
        }
		public string ShowName
		{
			get
			{
                // Produces "From --> To" and appends " (Implicit)" for implicit connections, so
                // classes A and B give "A --> B (Implicit)".
                string sName = fromClass + " --> " + toClass;

                if (bImplicit)
                    sName += " (Implicit)";

				return sName;
			}
		}
        public bool IsDefined
        {
            get
            {
                // All four of source class, output property, target class and input property must
                // be non-empty; fromProperty, toProperty and linkClass are not checked.
                return (fromClass != "" && outputProperty != "" && toClass != "" && inputProperty != "");
            }
        }
        public override bool Equals(object obj)
        {
            //Проверка на null
            if (obj == null)
                return false;
            // Если ссылка указывает на текущий объект, значит, объекты равны
            if (object.ReferenceEquals(obj, this))
                return true;

            // Another description is equal when both classes, both end properties, the link class
            // and the implicit flag match; input and output properties and every other setting are
            // ignored.
            if (obj is AlfaConnectionDescription)
            {
                AlfaConnectionDescription desc = (AlfaConnectionDescription)obj;

                return ((fromClass == desc.fromClass)
                     && (fromProperty == desc.fromProperty)
                     && (toClass == desc.toClass)
                     && (toProperty == desc.toProperty)
                     && (linkClass == desc.linkClass)
                     && (bImplicit == desc.bImplicit));
            }
            if (obj is string)
            {
                // A string is split on commas, and its first field picks which layout the
                // remaining fields follow.
                AlfaStrArray arr = new AlfaStrArray((string)obj, ',');
                if (arr.Count == 0)
                    return false;

                // The older layout holds output and input properties in fields 2 and 4, where the
                // V2 layout holds the from and to properties; both need exactly seven fields and
                // mark an implicit connection by "(Implicit)" in the last.
                if (arr[0] == XmlElementTag)
                {
                    if (arr.Count != 7)
                        return false;
                    return ((fromClass == arr[1])
                        && (outputProperty == arr[2])
                        && (toClass == arr[3])
                        && (inputProperty == arr[4])
                        && (linkClass == arr[5])
                        && (bImplicit == (arr[6] == "(Implicit)")));
                }
                else if (arr[0] == "ConnectionDescriptionV2")
                {
                    if (arr.Count != 7)
                        return false;
                    return ((fromClass == arr[1])
                        && (fromProperty == arr[2])
                        && (toClass == arr[3])
                        && (toProperty == arr[4])
                        && (linkClass == arr[5])
                        && (bImplicit == (arr[6] == "(Implicit)")));
                }
            }
            // Any other type, or a string with an unrecognised first field, is never equal.
            return false;
        }
        public string ToCommaString()
        {
            // Writes the V2 layout the string branch of Equals reads; from "A", property "p", to
            // "B", property "q", link "L" and implicit give
            // "ConnectionDescriptionV2,A,p,B,q,L,(Implicit)", and when not implicit the string
            // ends with the comma after L.
            string sRes = $"ConnectionDescriptionV2,{fromClass},{fromProperty},{toClass},{toProperty},{linkClass},";
            if (bImplicit)
                sRes += "(Implicit)";
            return sRes;
        }
        public override int GetHashCode()
		{
            // The hash leaves out the implicit flag that Equals compares, so descriptions
            // differing only in that flag share a hash while equal ones still always hash the
            // same.
            return (fromClass + "-" + fromProperty + "-" + toClass + "-" + toProperty + "-" + 
                linkClass).GetHashCode();
		}
        public int CompareTo(object obj)
        {
            // A null argument sorts before this one, and an argument that is not a description
            // compares as 0.
            if (obj == null)
                return 1;

            int iRes = 0;
            if (obj is AlfaConnectionDescription)
            {
                AlfaConnectionDescription desc = obj as AlfaConnectionDescription;
                // string.CompareTo is culture-sensitive; ties on link class are broken by the full
                // comma strings, which after the shared prefix begin with the from class.
                iRes = linkClass.CompareTo(desc.linkClass);
                if (iRes == 0)
                    iRes = ToCommaString().CompareTo(desc.ToCommaString());
            }
            return iRes;
        }
        public override string ToString()
        {
            return ShowName;
        }
        public bool EqualsClassProps(AlfaConnectionDescription aConDef)
        {
            // Matches only the link class and the two end property names and ignores the classes
            // at each end; aConDef must not be null, since its fields are read directly.
            return (linkClass == aConDef.linkClass) &&
                 (fromProperty == aConDef.fromProperty) &&
                 (toProperty == aConDef.toProperty);
        }
        public AlfaMethodArray GetExecutableMethods()
        {
            // Returns the same list instance as Methods, not a copy.
            return methods;
        }

		protected void Reset()
		{
            // Collections are cleared in place, so references already taken to Images, Methods,
            // Views or Decorations stay valid but become empty.
            fromClass         = "";
            fromProperty      = "";
            toClass           = "";
            toProperty        = "";
            linkClass         = "";
            inputProperty     = "";
            outputProperty    = "";
			useSubclasses     = true;
            rescan            = true;
            showProps         = "";
            sortProps         = "";
            createSelector    = "";
            addSelector       = "";

            bImplicit         = false;
            bIsolated         = true;
            bGenerateNetAvailable = true;
            source            = null;
            itemOperations    = DiagramItemOperations.DefaultForConnection;
            buttonOperations.Reset();
            Decorations.Clear();

            images.Clear();
            methods.Clear();
            views.Clear();

            bCanChangeSource = false;
            bAllowSelfConnection = false;
            caption = "";
        }

		public void ReadXml(XmlReader reader)
		{
            //Read attributes
            string sValue = reader.GetAttribute("FromClass");
            // Only attributes present on the element change fields; absent ones keep their current
            // values, since Reset is not called here.
            if (sValue != null)
                fromClass = sValue;

            sValue = reader.GetAttribute("FromProperty");
            if (sValue != null)
                fromProperty = sValue;

            sValue = reader.GetAttribute("ToClass");
            if (sValue != null)
                toClass = sValue;

            sValue = reader.GetAttribute("ToProperty");
            if (sValue != null)
                toProperty = sValue;

            sValue = reader.GetAttribute("LinkClass");
            if (sValue != null)
                linkClass = sValue;

            sValue = reader.GetAttribute("InputProperty");
            if (sValue != null)
                inputProperty = sValue;

            sValue = reader.GetAttribute("OutputProperty");
            if (sValue != null)
                outputProperty = sValue;

            sValue = reader.GetAttribute("ItemOperations");
            if (sValue != null)
            {
                // An empty attribute means no operations; otherwise the enum's TypeDescriptor
                // converter parses the text that WriteXml produced with the same converter.
                if (sValue == "")
                    itemOperations = DiagramItemOperations.None;
                else
                    itemOperations = (DiagramItemOperations)TypeDescriptor.GetConverter(itemOperations).ConvertFrom(sValue);
            }
            sValue = reader.GetAttribute("ButtonOperations");
            if (sValue != null)
            {
                InstOperations cr = InstOperations.None;
                // Empty text leaves the flags at None, which is still applied and so clears any
                // earlier button operations.
                if (sValue != "")
                    cr = (InstOperations)TypeDescriptor.GetConverter(cr).ConvertFrom(sValue);
                buttonOperations.SetFromFlags(cr);
            }
            sValue = reader.GetAttribute("UseSubclasses");
            if (sValue != null)
                useSubclasses = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("Rescan");
            if (sValue != null)
                rescan = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("ShowProperties");
            if (sValue != null)
                showProps = sValue;

            sValue = reader.GetAttribute("SortProperties");
            if (sValue != null)
                sortProps = sValue;

            sValue = reader.GetAttribute("CreateSelector");
            if (sValue != null)
                createSelector = sValue;

            sValue = reader.GetAttribute("AddSelector");
            if (sValue != null)
                addSelector = sValue;

            sValue = reader.GetAttribute("Implicit");
            if (sValue != null)
                bImplicit = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("Isolated");
            if (sValue != null)
                bIsolated = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("GenerateNetAvailable");
            if (sValue != null)
                bGenerateNetAvailable = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("Source");
            if (sValue != null)
            {
                // The parsed image goes through ToStandardImage and is kept only if defined;
                // otherwise source keeps its previous value.
                AlfaDiagramObjectImage img = AlfaDiagramObjectImage.FromItemSource(sValue);
                img = AlfaDiagramUserLink.ToStandardImage(img);
                if (img.IsDefined)
                    source = img;
            }
            sValue = reader.GetAttribute("CanChangeSource");
            if (sValue != null)
                bCanChangeSource = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("AllowSelfConnection");
            if (sValue != null)
                bAllowSelfConnection = XmlConvert.ToBoolean(sValue);

            sValue = reader.GetAttribute("Caption");
            if (sValue != null)
                caption = sValue;

            sValue = reader.GetAttribute("SubstitutableShapes");
            // Replaces the whole list rather than merging into it.
            if (sValue != null)
                SubstitutableShapes = AlfaStrArray.FromCommaString(sValue);

            // Moves the reader back from the attributes to the element; a self-closing element has
            // no children to read.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Each recognised child element is passed to a new object's ReadXml and
                        // appended; elements with other names are passed over by the loop.
                        if (reader.Name == "Decoration")
                        {
                            DecorationDescription decr = new DecorationDescription();
                            decr.ReadXml(reader);
                            Decorations.Add(decr);
                        }
                        else
                        if (reader.Name == "Image")
                        {
                            AlfaDiagramObjectImage img = new AlfaDiagramObjectImage();
                            img.ReadXml(reader);
                            // Child images go through the same standardising step and defined
                            // check as the Source attribute.
                            img = AlfaDiagramUserLink.ToStandardImage(img);
                            if (img.IsDefined)
                                images.Add(img);
                        }
                        else
                        if (reader.Name == "AlfaMethod")
                        {
                            AlfaMethod method = new AlfaMethod();
                            method.ReadXml(reader);
                            methods.Add(method);
                        }
                        else
                        if (reader.Name == "AlfaDiagramRefView")
                        {
                            AlfaDiagramRefView refView = new AlfaDiagramRefView();
                            refView.ReadXml(reader);
                            views.Add(refView);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Reading stops on the closing ConnectionDescription tag.
                        if (reader.Name == XmlElementTag)
                            return;
                        break;
                }
            }
        }

		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XmlElementTag);

			// Core names and options are always written, even when empty; Caption and
			// SubstitutableShapes are skipped when empty, and GenerateNetAvailable,
			// CanChangeSource and AllowSelfConnection only when they differ from their defaults.
			writer.WriteAttributeString("FromClass", fromClass);
            writer.WriteAttributeString("FromProperty", fromProperty);
			writer.WriteAttributeString("ToClass", toClass);
            writer.WriteAttributeString("ToProperty", toProperty);
            writer.WriteAttributeString("LinkClass", linkClass);
			writer.WriteAttributeString("InputProperty", inputProperty);
			writer.WriteAttributeString("OutputProperty", outputProperty);

			writer.WriteAttributeString("UseSubclasses", XmlConvert.ToString(useSubclasses));
			writer.WriteAttributeString("Rescan", XmlConvert.ToString(rescan));
            writer.WriteAttributeString("ShowProperties", showProps);
            writer.WriteAttributeString("SortProperties", sortProps);
            writer.WriteAttributeString("CreateSelector", createSelector);
            writer.WriteAttributeString("AddSelector", addSelector);

			writer.WriteAttributeString("Implicit",   XmlConvert.ToString(bImplicit));
            writer.WriteAttributeString("Isolated",   XmlConvert.ToString(bIsolated));
            if (!bGenerateNetAvailable)
                writer.WriteAttributeString("GenerateNetAvailable", XmlConvert.ToString(bGenerateNetAvailable));
            if (source != null)
                writer.WriteAttributeString("Source", source.ItemSource);

            // Both flag sets are written in their TypeDescriptor string form, which ReadXml
            // converts back with the same converters.
            writer.WriteAttributeString("ItemOperations", (string)TypeDescriptor.GetConverter(itemOperations).ConvertTo(itemOperations, typeof(string)));
            writer.WriteAttributeString("ButtonOperations", (string)TypeDescriptor.GetConverter(buttonOperations.Flags).ConvertTo(buttonOperations.Flags, typeof(string)));

            if (bCanChangeSource)
                writer.WriteAttributeString("CanChangeSource", XmlConvert.ToString(bCanChangeSource));

            if (bAllowSelfConnection)
                writer.WriteAttributeString("AllowSelfConnection", XmlConvert.ToString(bAllowSelfConnection));

            if (caption != "")
                writer.WriteAttributeString("Caption", caption);

            if (SubstitutableShapes.Count > 0)
                writer.WriteAttributeString("SubstitutableShapes", SubstitutableShapes.ToCommaString());

            // Children follow the attributes in a fixed order of decorations, images, methods,
            // then views; ReadXml accepts them in any order.
            for (int j=0; j < Decorations.Count; j++)
                Decorations[j].WriteXml( writer );
            for (int j = 0; j < images.Count; j++)
                    images[j].WriteXml(writer);
            for (int j = 0; j < methods.Count; j++)
                    methods[j].WriteXml(writer);
            for (int j = 0; j < views.Count; j++)
                    views[j].WriteXml(writer);

            writer.WriteEndElement();
		}

        public bool HasImage(string aSource)
        {
            // Checks the main source image first and then each entry in Images, matching on the
            // exact ItemSource text.
            if (source != null && source.ItemSource == aSource)
                return true;

            for (int j = 0; j < images.Count; j++)
            {
                if (images[j].ItemSource == aSource)
                    return true;
            }
            return false;
        }
        public bool IsDecorationId(int id)
        {
            const int LT_Dec = (int)DecorationPosition.LeftTop;
            const int MT_Dec = (int)DecorationPosition.MiddleTop;
            const int RT_Dec = (int)DecorationPosition.RightTop;
            const int RM_Dec = (int)DecorationPosition.RightMiddle;
            const int RB_Dec = (int)DecorationPosition.RightBottom;
            const int LM_Dec = (int)DecorationPosition.LeftMiddle;

            // True only for the integer values of the six listed positions; any other id gives
            // false.
            if (id == LT_Dec || id == MT_Dec || id == RT_Dec || id == RM_Dec || id==RB_Dec || id == LM_Dec)
                return true;

            return false;
        }
        public bool HasDecoration(int id)
        {
            // True as soon as any decoration's Position, taken as an integer, equals id.
            for (int j = 0; j < Decorations.Count; j++)
            {
                if (id == (int)Decorations[j].Position)
                    return true;
            }
            return false;
        }
        public QueryInfoObject ScanForQueries()
        {
            // Builds a query entry named by ShowName, with this description as its owner.
            return new QueryInfoObject { Name = ShowName, Owner = this };
        }
    }
}
