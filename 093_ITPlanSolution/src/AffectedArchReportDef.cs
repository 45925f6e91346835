/*
 * AffectedArchReportDef holds the settings of a matrix report that links owner objects to
 * architecture objects through a connection class. The constructor sets the render type to
 * AffinityMatrix, sets the column and row reference indices to -1, and builds a fixed list of
 * built-in connection classes together with a lookup by name. ReadAttributes and WriteAttributes
 * save and load the settings as XML attributes, and Reset and ReadXml set the indices back to -1
 * after the base has run. GetConnectionClasses lists the built-in names first, then the qualifying
 * model classes. FindClassDef looks up only the built-in entries.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;


namespace ITPlanSolution
{
    public class AffectedArchReportDef : MatrixDiagramReportDef
    {
        #region Members

        /// <summary>
        /// Element name returned by GetXMLTAG.
        /// </summary>
        public const string XMLTAG = "AffectedArchReportDef";

        public bool SingleObject
        {
            get;
            set;
        } = false;
        /// <summary>
        /// Comma-separated list of class names; the descriptor splits it with FromCommaString and
        /// rebuilds it by joining with commas.
        /// </summary>
        public string ArchitectureClasses
        {
            get;
            set;
        }  = "";
        public bool ClassesSorting
        {
            get;
            set;
        }  = true;

        public string ConnectionClass
        {
            get;
            set;
        } = "";

        public string ArchitectureProperty
        {
            get;
            set;
        } = "";

        public string OwnerProperty
        {
            get;
            set;
        } = "";

        public string TypeProperty
        {
            get;
            set;
        } = "";

        public string TypeValue
        {
            get;
            set;
        } = "";

        /// <summary>
        /// Color.Empty means "not set": WriteAttributes leaves the attribute out in that case, so
        /// reading it back also gives Color.Empty.
        /// </summary>
        public Color HeaderItemBackColor
        {
            get;
            set;
        } = Color.Empty;

        /// <summary>
        /// Comma-separated property names, edited through the descriptor's collection editor in the
        /// same way as ArchitectureClasses.
        /// </summary>
        public string ShowProps
        {
            get;
            set;
        } = "";

        #endregion


        #region Constructor

        /// <summary>
        /// The body runs after the base constructor, and InitBaseConnectionClasses reads _ms to
        /// inspect the GenericAffectedArch class.
        /// </summary>
        public AffectedArchReportDef(AlfaModelSource aMs) : base(aMs)
        {
            renderType = "AffinityMatrix";
            // Reset and ReadXml set these same two -1 values again after their base calls, so the
            // indices are -1 whatever the base sets.
            columnRefIndex = -1;
            rowRefIndex = -1;
            InitBaseConnectionClasses();
            
        }


		protected override string GetXMLTAG()
		{
			return XMLTAG;
		}

        /// <summary>
        /// Describes one connection class: which reference properties point to the owner and to the
        /// architecture object, and an optional string TypeProperty whose allowed values are kept
        /// comma-separated in TypeValues. When the class is chosen, the descriptor copies
        /// InitialTypeValue into TypeValue. MultipleTypeValues decides whether TypeValue stays
        /// editable.
        /// </summary>
        public class ConnectionClassDef 
        {
            public string Name
            {
                get;
                set;
            } = "";
            public bool MultipleTypeValues
            {
                get;
                set;
            }
            public string ArchitectureProperty
            {
                get;
                set;
            } = "";

            public string OwnerProperty
            {
                get;
                set;
            } = "";

            public string TypeProperty
            {
                get;
                set;
            } = "";

            public string InitialTypeValue
            {
                get;
                set;
            } = "";

            public string TypeValues
            {
                get;
                set;
            } = "";
        }

        /// <summary>
        /// The list keeps the order used by GetConnectionClasses, and baseDict gives FindClassDef a
        /// lookup by name.
        /// </summary>
        List< ConnectionClassDef> BaseConnectionClasses;

        Dictionary<string,ConnectionClassDef> baseDict;

		/// <summary>
		/// Builds eight built-in entries. Their names must be unique, because Dictionary.Add throws
		/// on a duplicate key.
		/// </summary>
		private void InitBaseConnectionClasses()
		{
			BaseConnectionClasses = new List<ConnectionClassDef>();

			// add all base classes

			// built-in model classes

			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "AffectedArch", OwnerProperty = "Owner", ArchitectureProperty = "Object" });
			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "BusinessRoleArch", OwnerProperty = "BusinessRole", ArchitectureProperty = "Object" });
			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "DemandArch", OwnerProperty = "Demand", ArchitectureProperty = "Object" });
			// generic 
			ConnectionClassDef mmCD = new ConnectionClassDef { Name = "GenericAffectedArch", OwnerProperty = "Owner", ArchitectureProperty = "Object" };
			BaseConnectionClasses.Add(mmCD);
			// check is stereotype
			AlfaClass mmAC = _ms.FindClassByName(mmCD.Name);
			if (mmAC != null) 
			{
				if (mmAC.HasStereotypes)
				{
					mmCD.TypeProperty = "Stereotype";
					AlfaStrArray mmNames = mmAC.Stereotypes.GetNames();
					mmCD.TypeValues = mmNames.ToCommaString();
					mmCD.MultipleTypeValues = true;
				}
			}

			// Two allowed values, starting at "Implements". MultipleTypeValues lets the user
			// switch to "Is Affected".
			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "ITPolicyArch", OwnerProperty = "Policy", ArchitectureProperty = "Object", TypeProperty = "Type", InitialTypeValue="Implements", TypeValues = "Is Affected,Implements", MultipleTypeValues = true });
			// Only one value and MultipleTypeValues is false, so the descriptor fixes TypeValue at
			// "Input" and locks it.
			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "ProjectArch", OwnerProperty = "Project", ArchitectureProperty = "Object", TypeProperty = "Type", InitialTypeValue = "Input", TypeValues = "Input" });

			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "ValueNodeArch", OwnerProperty = "ValueNode", ArchitectureProperty = "Object" });

			BaseConnectionClasses.Add(new ConnectionClassDef { Name = "VMMeasureTypeArch", OwnerProperty = "MeasureType", ArchitectureProperty = "Object" });


			// fill dictionary

			baseDict = new Dictionary<string, ConnectionClassDef>();
			foreach (ConnectionClassDef iCD in BaseConnectionClasses)
			{
				baseDict.Add(iCD.Name, iCD);
			}
		}

		#endregion

		#region IAlfaSerializable

		public override void Reset()
        {
            base.Reset();
            columnRefIndex = -1;
            rowRefIndex = -1;
        }

        public override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            columnRefIndex = -1;
            rowRefIndex = -1;
        }

        /// <summary>
        /// Unknown attribute names are ignored. String values are taken as written. A boolean or
        /// colour that fails to parse is swallowed, and the property keeps its current value.
        /// </summary>
        public override void ReadAttributes(XmlReader reader)
        {
            base.ReadAttributes(reader);
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                switch (reader.Name)
                {
                    case "SingleObject":
                        {
                            try
                            {
                                SingleObject = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch { }
                        }
                        break;
                    case "ClassesSorting":
                        {
                            try
                            {
                                ClassesSorting = XmlConvert.ToBoolean(reader.Value);
                            }
                            catch { }
                        }
                        break;
                    case "ConnectionClass":
                        {
							ConnectionClass = reader.Value;
                        }
                        break;

                    case "ArchitectureProperty":
                        {
                            ArchitectureProperty = reader.Value;
                        }
                        break;

                    case "OwnerProperty":
                        {
                            OwnerProperty = reader.Value;
                        }
                        break;

                    case "TypeProperty":
                        {
                            TypeProperty = reader.Value;
                        }
                        break;

                    case "TypeValue":
                        {
                            TypeValue = reader.Value;
                        }
                        break;
                    case "ArchitectureClasses":
                        {
                            ArchitectureClasses = reader.Value;
                        }                       
                        break;

                    case "HeaderItemBackColor":
						{
							try
							{
								HeaderItemBackColor = ColorTranslator.FromHtml(reader.Value);
							}
							catch { }
						}
						break;
                    case "ShowProps":
                        {
                            ShowProps = reader.Value;

                        }
                        break;
					// RenderType is read and written here alongside the other settings, so the
					// chosen render mode persists.
					case "RenderType":
						{
							RenderType = reader.Value;
						}
						break;

                }
            }
        }

		public override void WriteAttributes(AlfaXmlWriter writer)
		{
			base.WriteAttributes(writer);
			writer.WriteAttributeString("SingleObject", XmlConvert.ToString(SingleObject));
            writer.WriteAttributeString("ClassesSorting", XmlConvert.ToString(ClassesSorting));
			writer.WriteAttributeString("ConnectionClass", ConnectionClass);
			writer.WriteAttributeString("ArchitectureProperty", ArchitectureProperty);
			writer.WriteAttributeString("OwnerProperty", OwnerProperty);
			writer.WriteAttributeString("TypeProperty", TypeProperty);
			writer.WriteAttributeString("TypeValue", TypeValue);
			writer.WriteAttributeString("ArchitectureClasses", ArchitectureClasses);
			if (HeaderItemBackColor != Color.Empty)
            {
                writer.WriteAttributeString("HeaderItemBackColor", AlfaColorTranslator.ToHtml(HeaderItemBackColor));
            }
            writer.WriteAttributeString("ShowProps", ShowProps);
			writer.WriteAttributeString("RenderType", RenderType);
		}

        /// <summary>
        /// Built-in names come first in their declared order. The classes found under SEMANTICCLASS
        /// follow, sorted.
        /// </summary>
        public AlfaStrArray GetConnectionClasses()
        {
            AlfaStrArray classNames = new AlfaStrArray();
            // add all base classes
            // built-in 
            foreach (ConnectionClassDef iCD in BaseConnectionClasses)
            {
                classNames.Add(iCD.Name);
            }

            // add semantic connection classes
            AddDescriptorClasses(new AlfaStrArray("SEMANTICCLASS"), classNames);
            return classNames;
        }

		
        /// <summary>
        /// Returns null for any name outside the built-in list, including the semantic classes
        /// added by GetConnectionClasses. The descriptor then treats the owner, architecture and
        /// type settings as free to edit.
        /// </summary>
        public ConnectionClassDef FindClassDef(string aClassName)
        {
			ConnectionClassDef mmCD;
			if (!baseDict.TryGetValue(aClassName, out mmCD))
            {
                return null;
            }
            return mmCD;
		}

		#endregion

		/// <summary>
		/// Appends to names, without repeats, the classes that derive from the given roots, have a
		/// table and have at least two reference-typed global properties. The added dictionary is
		/// seeded with the existing names, so a built-in class found under a root is not listed
		/// twice.
		/// </summary>
		void AddDescriptorClasses(AlfaStrArray rootClasses, AlfaStrArray names)
        {
            Dictionary<string, string> added = new Dictionary<string, string>();
            foreach (string name in names)
            {
                added.Add(name, name);
            }
            AlfaStrArray semNames = new AlfaStrArray();
            foreach (string rootName in rootClasses)
            {
                AlfaClass rootClass = _ms.FindClassByName(rootName);
                if (rootClass != null)
                {
                    AlfaClassArray classes = new AlfaClassArray(100);
                    rootClass.GetAllChildren(classes);
                    for (int i = 0; i < classes.Count; i++)
                    {
                        AlfaClass acSem = (AlfaClass)classes[i];
                        if (acSem.HasTable)
                        {
                            string semName = acSem.Name;
                            if (!added.TryGetValue(semName, out string semum))
                            {
                                // check if this class has both arch and owner reference props
                                int refProps = 0;
                                foreach (AlfaProperty ap in acSem.GlobalProperties)
                                {
                                    if (ap.Type == AlfaValueType.Reference)
                                    {
                                        refProps++;
                                    }
                                    // The test sits inside the loop so it stops at the second
                                    // reference property. For example, a class with Owner
                                    // (reference), Type (string) and Object (reference) is
                                    // accepted when Object is counted; a class with one reference
                                    // property is skipped.
                                    if (refProps == 2)
                                    {
                                        added.Add(semName, semName);
                                        semNames.Add(semName);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // append and sort
            semNames.Sort();
            names.AddRange(semNames);
        }
    }
}
