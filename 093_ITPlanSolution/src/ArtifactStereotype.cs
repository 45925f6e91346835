/*
 * Describes artifact stereotypes as a tree that is read from XML, given captions from a model
 * source, and queried for allowed artifact names and typed custom properties. ReadXml maps known
 * attributes to fields and puts every other attribute in a property bag. It then reads nested
 * Stereotype elements as children, calling FillMembers on each child that has a name or class
 * name. FindStereotype, ArtifactStereotypeArray.Find and AddToDictionary walk the resulting tree
 * depth first. AssignmentType only holds two string constants.
 */
namespace ITPlanSolution
{
   using System.Xml;
   using System.Drawing;

   using QuanoLix;
   using AlfaCore;
   using ZendeLin;
   
   
   public class ArtifactStereotype
   {
      public ArtifactStereotype()
      {
      }

      public AlfaStrArray ArchitectureClasses
      {
         get { return architectureClasses; }
         set { architectureClasses = value; }
      }
      
      public string ClassName
      {
         get { return className; }
         set { className = value; }
      }

      public string Name
      {
         get { return name; }
         set { name = value; }
      }

      public string Caption
      {
         get { return caption; }
         set { caption = value; }
      }

      public string CaptionPlural
      {
         get { return captionPlural; }
         set { captionPlural = value; }
      }
      
      public string Description
      {
         get { return description; }
         set { description = value; }
      }

      public System.Drawing.Color ForeColor
      {
         get { return foreColor; }
         set { foreColor = value; }
      }
      
      public System.Drawing.Color BackColor
      {
         get { return backColor; }
         set { backColor = value; }
      }

      public AlfaStrArray AllowedArifacts
      {
         get { return allowedArtifacts; }
      }
   
      /// <summary>
      /// Tries the exact full name first, then the class name that AlfaClass.ParseClassName returns
      /// for it, and throws away that call's second output.
      /// </summary>
      public bool IsArtifactAllowed(string aFullClassName)
      {
         if (allowedArtifacts.Contains(aFullClassName))
            return true;

         {
            string tmp = "";
            string className = AlfaClass.ParseClassName(aFullClassName, ref tmp);
            return allowedArtifacts.Contains(className);
         }
      }

      /// <summary>
      /// An entry matches either as the bare class name or as "ClassName:StereotypeName". When the
      /// stereotype is null or empty, only the bare class name is checked.
      /// </summary>
      public bool IsArtifactAllowed(string aClassName, string aStereotype)
      {
         if (allowedArtifacts.Contains(aClassName))   // "ClassName" // Ex. "Node", "ArchOrgUnit",...
            return true;

         if (!string.IsNullOrEmpty(aStereotype))
         {
            // ClassName
            string className = aClassName + ":" + aStereotype;  // "ClassName:StereotypeName"	// Ex. "Artifact:ApplicationExchange" 
            if (allowedArtifacts.Contains(className))
               return true;
         }
         return false;
      }   
   
      /// <summary>
      /// Splits the stored value on commas. A null or empty value gives a new empty array rather
      /// than null.
      /// </summary>
      public AlfaStrArray GetStrArrayProperty(string aName)
      {
         string s = properties[aName];
         if (string.IsNullOrEmpty(s))
            return (new AlfaStrArray());

         return (new AlfaStrArray(s, ','));
      }

      /// <summary>
      /// A null or empty value reads as false. XmlConvert.ToBoolean accepts only "true", "false",
      /// "1" or "0" and throws FormatException on any other text.
      /// </summary>
      public bool GetBoolProperty(string aName)
      {
         string s = properties[aName];
         if (string.IsNullOrEmpty(s))
            return false;

         return XmlConvert.ToBoolean(s);
      }
     
      public string GetStringProperty(string aName)
      {
         return properties[aName];
      }

      /// <summary>
      /// int.MinValue marks an absent value, so callers must test for it rather than for zero. A
      /// non-integer value throws FormatException.
      /// </summary>
      public int GetIntProperty(string aName)
      {
         string s = properties[aName];
         if (string.IsNullOrEmpty(s))
            return int.MinValue;
         return XmlConvert.ToInt32(s);
      }

      /// <summary>
      /// double.MinValue marks an absent value, in the same way as GetIntProperty.
      /// </summary>
      public double GetDoubleProperty(string aName)
      {
         string s = properties[aName];
         if (string.IsNullOrEmpty(s))
            return double.MinValue;
         return XmlConvert.ToDouble(s);
      }

      public bool IsRecursive
      {
         get { return bRecursive; }
         set { bRecursive = value; }
      }
      
      public ArtifactStereotypeArray SubStereotypes
      {
         get { return subStereotypes; }
      }

      /// <summary>
      /// Expects the reader to be on a stereotype element. An unparseable BackColor or IsRecursive
      /// is swallowed, so the defaults (Blue, false) stay. Attributes that are not recognized are
      /// stored untrimmed under their own name. A second ExplorerSubClasses or AllowedArtifacts
      /// attribute replaces the first one.
      /// </summary>
      internal void ReadXml(XmlTextReader reader, AlfaModelSource aMS, AlfaClass aBaseClass)
      {
         for (int i = 0; i < reader.AttributeCount; i++)
         {
            reader.MoveToAttribute(i);

            string s = reader.Name;

            if (s == "ClassName")
            {
               className = reader.Value.Trim();
               continue;
            }

            if (s == "Name")
            {
               name = reader.Value.Trim();
               continue;
            }

            if (s == "BackColor")
            {
               try
               {
                  backColor = ColorTranslator.FromHtml(reader.Value);
               }
               catch
               {}
               continue;
            }

            if ((s == "ExplorerSubClasses") || (s == "AllowedArtifacts"))
            {
               // Allow data injection, so we can sim. a stereotype w/o loading the Metamodel.
               allowedArtifacts = new AlfaStrArray(reader.Value.Trim(), ',');
               continue;
            }
            
            if (s == "IsRecursive")
            {
               try
               {
                  // The value is lowercased because XmlConvert.ToBoolean rejects "True" or "TRUE".
                  bRecursive = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
               }
               catch{}
               continue;
            }
            
            if (s == "ArchitectureClasses")
            {
               string classesString = reader.Value.Trim();
               // An empty value leaves the existing architectureClasses array in place.
               if (string.IsNullOrEmpty(classesString))
                  continue;
               
               architectureClasses = AlfaStrArray.FromCommaString(classesString);
            
               continue;
            }               

            // default
            properties[reader.Name] = reader.Value;
         }

         // Move the reader back to the element node.
         reader.MoveToElement();

         // If there are no child elements then go back
         if (reader.IsEmptyElement)
            return;

         // The depth of this element is recorded so the loop stops at its matching end tag.
         // Without that stop, the loop would run on into sibling elements. Each child's own
         // ReadXml consumes the child's subtree up to its end tag, so the loop resumes after it.
         int depth = reader.Depth;

         while (reader.Read())
         {
            switch (reader.NodeType)
            {
               case XmlNodeType.Element:
               {
                  if (reader.Name == "Stereotype")
                  {
                     ArtifactStereotype art = new ArtifactStereotype();
                     // The child is read in full even if it is later dropped, which keeps the
                     // reader in step.
                     art.ReadXml(reader, aMS, aBaseClass);
                     if (!string.IsNullOrEmpty(art.name) || !string.IsNullOrEmpty(art.className))
                     {
                        art.FillMembers(aMS, aBaseClass);
                        subStereotypes.Add(art);
                     }
                     continue;
                  }
                  // Other elements are not skipped as a whole. Read() goes on into them, so a
                  // Stereotype nested inside one is still taken as a direct child.
                  continue;
               }
            
               case XmlNodeType.EndElement:
                  if (reader.Depth == depth)
                     return;
                  break;
            }
         }
      }
      
      /// <summary>
      /// If className is set, Caption comes from that class and is then overridden by a stereotype
      /// on it that matches name. If className is empty, it takes aBaseClass.Name, so aBaseClass
      /// must not be null. For example, className "" and name "X" give className = aBaseClass.Name,
      /// and captions come from that class's stereotype "X" if it exists.
      /// </summary>
      public void FillMembers(AlfaModelSource aMS, AlfaClass aBaseClass)
      {
         AlfaStereotype as2 = null;
         if (!string.IsNullOrEmpty(className))
         {
            AlfaClass class2 = aMS.FindClassByName(className); // OrgUnit
            if (class2 != null)
            {
               Caption = class2.Caption;
               if (!string.IsNullOrEmpty(name))
               {
                  as2 = class2.Stereotypes.Find(name); // Value chain
                  if (as2 != null)
                  {
                     Caption = as2.Caption;
                     CaptionPlural = as2.CaptionPlural;
                     Description = as2.Description;
                  }
               }
            }
         }
         else
         {
            className = aBaseClass.Name;
            as2 = aBaseClass.Stereotypes.Find(Name);
            if (as2 != null)
            {
               Caption = as2.Caption;
               CaptionPlural = as2.CaptionPlural;
               Description = as2.Description;
            }
         }
      }

      /// <summary>
      /// Searches pre-order: this node first, then each child subtree in order, returning the first
      /// match. string.Equals is case-sensitive.
      /// </summary>
      public ArtifactStereotype FindStereotype(string aName)
      {
         if (name.Equals(aName))
            return this;

         for (int i = 0; i < subStereotypes.Count; i++)
         {
            ArtifactStereotype artifactStereotype = subStereotypes[i].FindStereotype(aName);
            if (artifactStereotype != null)
               return artifactStereotype;
         }
         
         return null;
      }

      /// <summary>
      /// Adds nodes pre-order. If a name is already a key, that node and its whole subtree are
      /// skipped, so the first occurrence of a name wins.
      /// </summary>
      public void AddToDictionary(System.Collections.Generic.Dictionary<string, ArtifactStereotype> stereotypeDict)
      {
         if (stereotypeDict.ContainsKey(name) == false)
         {
            stereotypeDict[name] = this;
            foreach (ArtifactStereotype artifactStereotype in subStereotypes)
            {
               artifactStereotype.AddToDictionary(stereotypeDict);
            }
         }
      }
           
      private bool bRecursive = false;

      private string className = "";
      private string name = "";
      private string caption = "";
      private string captionPlural = "";
      private string description = "";
      
      /// <summary>
      /// These are the colors kept when the XML gives no color or an invalid one. ForeColor is
      /// never read from XML.
      /// </summary>
      private System.Drawing.Color backColor = System.Drawing.Color.Blue;
      private System.Drawing.Color foreColor = System.Drawing.Color.White;
      
      private AlfaStrArray allowedArtifacts = new AlfaStrArray();
      private ArtifactStereotypeArray subStereotypes = new ArtifactStereotypeArray();
      private AlfaNameValueCollection properties = new AlfaNameValueCollection();
      private AlfaStrArray architectureClasses = new AlfaStrArray();
   }

   
   /// <summary>
   /// A typed list of stereotypes over AlfaObjectArray. The indexer casts through the ArrayList
   /// view of the base class.
   /// </summary>
   public class ArtifactStereotypeArray : AlfaObjectArray
   {  
      public ArtifactStereotypeArray() : base(4)
      {
      }
      public new ArtifactStereotype this[int index]
      {
         get { return (ArtifactStereotype)((System.Collections.ArrayList)this)[index]; }
         set { ((System.Collections.ArrayList)this)[index] = value; }
      }
      /// <summary>
      /// With bRecursive, each element and its subtree are searched via FindStereotype. Without it,
      /// only the names of top-level elements are compared.
      /// </summary>
      public ArtifactStereotype Find(string aName, bool bRecursive) 
      {
         for (int i = 0; i < Count; i++)
         {
            if (bRecursive)
            {
               ArtifactStereotype artStereo = this[i].FindStereotype(aName);
               if (artStereo != null)
                  return artStereo;
            }
            else
            {
               if (this[i].Name.Equals(aName))
                  return this[i];
            }
         }
         
         return null;
      }
   }


   /// <summary>
   /// Holds the two assignment kinds as string constants.
   /// </summary>
   public class AssignmentType
   {
      public AssignmentType()
      {
      }

      public static readonly string Mandatory = "Mandatory";
      public static readonly string Optional  = "Optional";
   }
}
