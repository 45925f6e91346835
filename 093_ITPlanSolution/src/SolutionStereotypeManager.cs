/*
 * Reads stereotype definitions and per-class access lists from the solution XML and answers which
 * stereotypes a class or object may use. Init clears all state and calls base.Init; it then builds
 * a name dictionary from the stereotypes and removes access entries that name unknown stereotypes,
 * so the last two steps depend on each other's order. Lookups walk the root stereotype list.
 * GetClassStereotypes checks the exact name, then the plain class name, then root names for other
 * classes, then substereotypes of the parsed stereotype. UpdateCreateButton uses that answer to
 * restrict or disable a create-as-copy button.
 */
using Core = AlfaCore;
using Common = QuanoLix;
using System;
using System.Collections.Generic;
using System.Xml;
using Pres = PrideRen;

namespace ITPlanSolution
{
	public class SolutionStereotypeManager : SolutionXmlManager
    {
        /// <summary>
        /// Class the stereotypes belong to; passed to each stereotype while reading, used as the
        /// query table by GetObjectStereotype, and compared by Name in GetClassStereotypes and
        /// UpdateCreateButton.
        /// </summary>
        protected Core.AlfaClass baseClass = null;
        protected ArtifactStereotypeArray stereotypes = new ArtifactStereotypeArray();
        /// <summary>
        /// Keyed by stereotype name and filled through each root's AddToDictionary after reading;
        /// CheckClassAccessStereotypes tests access lists against it.
        /// </summary>
        protected Dictionary<string, ArtifactStereotype> stereotypeDict = new Dictionary<string, ArtifactStereotype>();
        /// <summary>
        /// One entry per ClassName; a later ClassAccess element for the same class replaces the
        /// earlier one.
        /// </summary>
        protected Dictionary<string, SolutionStereotypeManager.ClassAccess> classAccessDict = new Dictionary<string, SolutionStereotypeManager.ClassAccess>();
        protected Common.AlfaStrArray architectureClasses = new Common.AlfaStrArray();

        public SolutionStereotypeManager(AlfaCore.IAlfaContext aCntx)
            : base(aCntx)
        {
        }

        public Common.AlfaStrArray ArchitectureClasses
        {
            get { return architectureClasses; }
            set { architectureClasses = value;  }
        }

        public ArtifactStereotypeArray Stereotypes
        {
            get { return stereotypes; }
        }

        public Core.AlfaClass BaseClass
        {
            get { return baseClass; }
            set { baseClass = value; }
        }

        public bool HasStereotypes
        {
            get { return stereotypes.Count > 0;  }
        }


        /// <summary>
        /// Clearing first lets Init run again without stale entries; the dictionary is built from
        /// the stereotypes list and the access check reads that dictionary, so these two calls must
        /// stay in this order.
        /// </summary>
        public override void Init()
        {   
            stereotypes.Clear();
            stereotypeDict.Clear();
            classAccessDict.Clear();
            base.Init();
            CreateStereotypeDictionary();
            
            CheckClassAccessStereotypes();
        }

        protected override void ReadAttributes(XmlTextReader reader)
        {
            int count = reader.AttributeCount;
            for (int i = 0; i < count; i++)
            {
                reader.MoveToAttribute(i);                
                if (reader.Name == "ArchitectureClasses")
                {
                    String name = reader.Value.Trim();
                    if (!String.IsNullOrEmpty(name))
                    {
                        // A blank attribute keeps the current list; otherwise FromCommaString
                        // splits a value like "A,B" into separate class names.
                        architectureClasses = Common.AlfaStrArray.FromCommaString(name);
                    }
                }
            }
        }

        protected override void ReadXmlElement(XmlTextReader reader)
        {
            switch (reader.Name)
            {
                case "Stereotype":
                    ArtifactStereotype anStereotype = new ArtifactStereotype();
                    // Each stereotype reads its own element from the shared reader, given the
                    // model source and base class.
                    anStereotype.ReadXml(reader, Cntx.ModelSource, baseClass);
                    stereotypes.Add(anStereotype);
                   
                    // fill members only after the stereotypes are already added
                    anStereotype.FillMembers(Cntx.ModelSource, baseClass);
                    break;
                case "ClassAccess":
                    SolutionStereotypeManager.ClassAccess acc = new SolutionStereotypeManager.ClassAccess();
                    acc.ReadXml(reader);
                    // An element without a ClassName attribute is stored under the empty string.
                    classAccessDict[acc.ClassName] = acc;
                    break;
            }
        }

        // return the architecture class names for a given stereotype
        public Common.AlfaStrArray GetArchitectureClasses(String aStereotypeName)
        {
           // Uses the manager-wide list unless the named stereotype has a non-empty list of its
           // own, and wraps the chosen list in a new array.
           Common.AlfaStrArray classes = ArchitectureClasses;
            ArtifactStereotype stereo = FindStereotype(aStereotypeName);
            if (stereo != null && stereo.ArchitectureClasses.Count > 0)
            {
                classes = stereo.ArchitectureClasses;
            }
            return new Common.AlfaStrArray(classes);
        }

        protected void CreateStereotypeDictionary()
        {
            foreach (ArtifactStereotype stereo in stereotypes)
            {
                stereo.AddToDictionary(stereotypeDict);
            }
        }

        public ArtifactStereotype GetObjectStereotype(Common.AlfaReference aRef)
        {
            // query the Stereotype from db
            Core.AlfaSql sql = new Core.AlfaSql(baseClass.Name, "Stereotype");
            // Reads only the Stereotype column of the object's row; no row gives null, otherwise
            // the stored name is resolved through stereotypes.Find.
            sql.Where = "REFSTR = '" + aRef + "'";
            Core.AlfaDataSet ds = Cntx.GetDataSet(sql);
            if(Core.AlfaDataSet.IsNullOrEmpty(ds))
                return null;

            String stereotype = ds.GetString(0, "Stereotype");
            return stereotypes.Find(stereotype, true);
        }

        /// <summary>
        /// Asks each root's FindStereotype in list order and returns the first hit, so a name found
        /// under two roots resolves to the earlier root's entry.
        /// </summary>
        public ArtifactStereotype FindStereotype(String aStereotypeName)
        {
            for (int ii = 0; ii < stereotypes.Count; ii++)
            {
                ArtifactStereotype founded = stereotypes[ii].FindStereotype(aStereotypeName);
                if (founded != null)
                {
                    return founded;
                }
            }
            return null;
        }

        // root stereotype
        public ArtifactStereotype FindRooStereotype(String aStereotypeName)
        {
            // Matches only top-level entries by Name with case-sensitive Equals, so a
            // substereotype name returns null here.
            for (int ii = 0; ii < stereotypes.Count; ii++)
            {
                if (stereotypes[ii].Name.Equals(aStereotypeName))
                {
                    return stereotypes[ii];
                }
            }
            return null;
        }

        public Common.AlfaStrArray GetRootStereotypeNames()
        {
            Common.AlfaStrArray list = new Common.AlfaStrArray();
            for (int ii = 0; ii < stereotypes.Count; ii++)
            {
                list.Add(stereotypes[ii].Name);
            }
            return list;
        }

        // aName is the stereotype id
        public ArtifactStereotypeArray GetSubStereotypes(String aName)
        {
            // Returns a new array, empty when the id is unknown; a recursive stereotype lists
            // itself first, then the entries of its SubStereotypes.
            ArtifactStereotypeArray stereoArray = new ArtifactStereotypeArray();
            ArtifactStereotype stereo = stereotypes.Find(aName, true);
            if (stereo == null)
            {
                return stereoArray;
            }
            if (stereo.IsRecursive)
            {
                stereoArray.Add(stereo);
            }
            for (int ii = 0; ii < stereo.SubStereotypes.Count; ii++)
            {
                stereoArray.Add(stereo.SubStereotypes[ii]);
            }
            return stereoArray;
        }

        // get list of stereotypes for aName:= stereotype id
        public Common.AlfaStrArray GetSubStereotypeNames(String aName)
        {
            // Same selection as GetSubStereotypes, but returns names only.
            Common.AlfaStrArray list = new Common.AlfaStrArray();
            ArtifactStereotype stereo = stereotypes.Find(aName, true);
            if (stereo == null)
            {
                return list;
            }

            // for the recursive case add the root
            if (stereo.IsRecursive)
            {
                list.Add(stereo.Name);
            }

            for (int ii = 0; ii < stereo.SubStereotypes.Count; ii++)
            {
                list.Add(stereo.SubStereotypes[ii].Name);
            }
            return list;
        }

        /// <summary>
        /// Without a button name, finds a leaf menu item that creates a copy of the base class; the
        /// button then offers only the stereotypes GetClassStereotypes allows for the object's
        /// class-and-stereotype name.
        /// </summary>
        public virtual void UpdateCreateButton(Pres.AlfaPresentationObject anObject, String aButtonName="")
        {
            if (HasStereotypes && baseClass != null)
            {
                String cname = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                Common.AlfaButton button = null;

                if (aButtonName != "")
                {
                    button = anObject.FindButtonByName(aButtonName);
                }
                else
                {
                    // The null-conditional chain yields null when there is no root button or menu,
                    // so nothing is updated.
                    button = anObject.RootButton?.MenuItems?.FindRecursive(b => b.MenuItems.Count == 0 &&
                                (b.Operation == Common.ButtonOperation.CreateAsCopy) &&
                                 b.ClassName == baseClass.Name);
                }
                if (button != null)
                {
                    Common.AlfaStrArray allowedStereotypeNames = GetClassStereotypes(cname);

                    // An empty list disables the button and returns before ClassName and
                    // Stereotypes are set.
                    if (allowedStereotypeNames.Count == 0)
                    {
                        button.Enabled = false;
                        return;
                    }

                    button.ClassName = baseClass.Name;
                    button.Stereotypes.Set(allowedStereotypeNames);
                }
            }
        }

        /// <summary>
        /// Maps one class name to the stereotypes it may use, read from the attributes of a
        /// ClassAccess element.
        /// </summary>
        protected class ClassAccess
        {
            public const String XMLTAG = "ClassAccess";

            public String ClassName { get; set; } = "";
            public Common.AlfaStrArray Stereotypes { get; set; } = new Common.AlfaStrArray();

            public void ReadXml(XmlTextReader reader)
            {
                int count = reader.AttributeCount;
                for (int ii = 0; ii < count; ii++)
                {
                    reader.MoveToAttribute(ii);

                    switch (reader.Name)
                    {
                        case "ClassName":
                            ClassName = reader.Value;
                            break;
                        case "Stereotypes":
                            Stereotypes = Common.AlfaStrArray.FromCommaString(reader.Value);
                            break;
                        // On the first unrecognised attribute the reader moves to the element and,
                        // for a non-empty element, reads to the ClassAccess end tag, so attributes
                        // after it are not read.
                        default:
                            reader.MoveToElement();
                            if (reader.IsEmptyElement)
                                return;

                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
                                    return;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after CreateStereotypeDictionary; names missing from the dictionary are removed in
        /// place, so an access list can end up empty, and UpdateCreateButton then disables its
        /// button.
        /// </summary>
        protected void CheckClassAccessStereotypes()
        {
            // remove invalid stereotypes
            foreach (String aClassName in classAccessDict.Keys)
            {
                ClassAccess cAcc = classAccessDict[aClassName];
                // Iterating from the end lets RemoveAt run without shifting entries not yet
                // checked; e.g. removing index 3 of 5 leaves indexes 0 to 2 where they are.
                for (int ii = cAcc.Stereotypes.Count - 1; ii >= 0; ii--)
                {
                    if (!stereotypeDict.ContainsKey(cAcc.Stereotypes[ii]))
                    {
                        cAcc.Stereotypes.RemoveAt(ii);
                    }
                }
            }
        }

        /// <summary>
        /// E.g. the base class with stereotype S and no access entry for either name gets the
        /// substereotype names of S, with S itself first when it is recursive.
        /// </summary>
        public Common.AlfaStrArray GetClassStereotypes(string aClassName)
        {
            ClassAccess acc;
            if(classAccessDict.TryGetValue(aClassName, out acc))
            {
                return acc.Stereotypes;
            }

            String stereoName = "";
            string pureClasName = Core.AlfaClass.ParseClassName(aClassName, ref stereoName);
            if (classAccessDict.TryGetValue(pureClasName, out acc))
            {
                return acc.Stereotypes;
            }
            if (pureClasName != baseClass.Name)
            {
                // return stereotypes from root down
                return GetRootStereotypeNames();
            }
            // stereoName is filled by ParseClassName through ref; a name that stereotypes.Find
            // does not resolve gives an empty list.
            return GetSubStereotypeNames(stereoName);
        }
    }
}
