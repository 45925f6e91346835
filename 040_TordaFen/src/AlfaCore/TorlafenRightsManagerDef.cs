/*
 * Holds a rights-manager definition: the assembly and class that implement it, switches for LDAP,
 * propagation, inheritance and mandate mode, and an update period. It also holds method entries,
 * rights rules, per-class default rights, and lists of master users and groups. ReadXml rebuilds
 * these from an AlfaRightsManager element and turns each RightsRule child into one entry per
 * listed class. WriteXml writes the settings, methods, rules and master lists back out.
 */
using System;
using System.Xml;
using System.Collections;
using QuanoLix;
using System.Linq;

namespace AlfaCore
{
	public class AlfaRightsManagerDef : AlfaObjectDef
	{
		public const string XMLTAG = "AlfaRightsManager";
		public override string XmlElementTag {
			get { return XMLTAG; }
		}
		
		private string assemblyName = "";
		private string assemblyClass = "";
		
		private AlfaRightsRuleArray rules = new AlfaRightsRuleArray();
		/// <summary>
		/// Maps a full class name, either class or class:stereotype, to its AccessRights; it is
		/// filled from rules that carry no query.
		/// </summary>
		private Hashtable defaultRights = new Hashtable();

		private AlfaMethodArray methods = new AlfaMethodArray();
		private bool bPropagation = true;
		private bool bInheritance = true;
		private bool bLDAP = false;
		private bool bMandateMode = false;
		
		private int updatePeriod = 300;
		private AlfaStrArray masterUsers = new AlfaStrArray();
		private AlfaStrArray masterUserGroups = new AlfaStrArray();
		
		public AlfaRightsManagerDef ()
		{
		}
		
		public string AssemblyName {
			get { return assemblyName; }
			set { assemblyName = value; }
		}

		public string AssemblyClass {
			get { return assemblyClass; }
			set { assemblyClass = value; }
		}

		public bool LDAP {
			get { return bLDAP; }
			set { bLDAP = value; }
		}

		public bool Propagation {
			get { return bPropagation; }
			set { bPropagation = value; }
		}

		public bool Inheritance {
			get { return bInheritance; }
			set { bInheritance = value; }
		}

		public bool MandateMode {
			get { return bMandateMode; }
			set { bMandateMode = value; }
		}

		public AlfaMethodArray Methods {
			get { return methods; }
			set { methods = value; }
		}
		public AlfaRightsRuleArray Rules {
			get { return rules; }
		}
		public Hashtable DefaultRights {
			get { return defaultRights; }
		}
		public int UpdatePeriod {
			get { return updatePeriod; }
			set { updatePeriod = value; }
		}
		
		public AlfaStrArray MasterUsers {
			get { return masterUsers; }
		}

		public AlfaStrArray MasterUserGroups {
			get { return masterUserGroups; }
		}
		
		/// <summary>
		/// Returns null when the method list was set to null; otherwise the array's FindByType
		/// answers.
		/// </summary>
		public AlfaMethod FindMethodByType(string aMethodType)
		{
			if (methods == null)
			{
				return null;
			}
			return methods.FindByType(aMethodType);
		}
		
		/// <summary>
		/// Appends each method whose Type equals aMethodType to the caller's array without clearing
		/// it, so repeated calls accumulate; a null method list adds nothing.
		/// </summary>
		public void FindMethodsByType(string aMethodType, AlfaMethodArray array)
		{
			if (methods == null)
			{
				return;
			}
			
			for (int i = 0; i < methods.Count; i++)
			{
				if (methods[i].Type == aMethodType)
				{
					array.Add(methods[i]);
				}
			}
		}
		
		/// <summary>
		/// Methods, rules and default rights are cleared first, so a reread replaces them. The
		/// master user and group lists are not cleared. Boolean and UpdatePeriod attributes go
		/// through XmlConvert and throw on malformed text, and unlisted attributes are skipped.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader)
		{
			methods.Clear();
			rules.Clear();
			DefaultRights.Clear();
			
		    for (int i = 0; i < reader.AttributeCount; i++)
		    {
		        reader.MoveToAttribute(i);
		        switch (reader.Name)
		        {
		            case "AssemblyName":
		                assemblyName = reader.Value;
		                break;
		            case "AssemblyClass":
		                assemblyClass = reader.Value;
		                break;
		            case "LDAP":
		                bLDAP = XmlConvert.ToBoolean (reader.Value);
		                break;
		            case "Propagation":
		                bPropagation = XmlConvert.ToBoolean (reader.Value);
		                break;
		            case "Inheritance":
		                bInheritance = XmlConvert.ToBoolean (reader.Value);
		                break;
		            case "MandateMode":
		                bMandateMode = XmlConvert.ToBoolean (reader.Value);
		                break;
		            case "UpdatePeriod":
		                updatePeriod = XmlConvert.ToInt32(reader.Value);
		               	break;
         		}
      		}
      		reader.MoveToElement ();
			if (reader.IsEmptyElement) return;
		    while (reader.Read())
		    {
		        switch (reader.NodeType)
		        {
			        case XmlNodeType.Element:
			            if (reader.Name == "AlfaMethod")
			            {
			            	// The Methods property can set the list to null, so the list is
			            	// recreated before adding.
			            	if (methods == null)
			            	{
			            		methods = new AlfaMethodArray();
			            	}
			            	AlfaMethod method = new AlfaMethod();
			            	method.ReadXml(reader);
			            	methods.Add(method);
                        } else if (reader.Name == "RightsRule")
                        {
                            AlfaRightsRule r = new AlfaRightsRule();
                            r.ReadXml(reader);
                            
                            // A ClassName may list several classes separated by commas. Each
                            // trimmed name becomes its own copy of the rule, with class and
                            // stereotype split by the copying constructor, and for a duplicate
                            // FullClassName only the first is kept. For example, Order,
                            // Invoice:Draft, Order yields entries for Order and Invoice:Draft.
                            var clsNames = r.ClassName.Split(",", StringSplitOptions.None).Select(cln => new AlfaRightsRule(cln.Trim(), r)).DistinctBy(rl => rl.FullClassName).ToArray();
                            
                            if (clsNames.Any())
                            {
	                             // All copies share the source rule's query, so the first one
	                             // decides for all. A blank query turns the entries into per-class
	                             // default rights, overwriting any earlier default for the same
	                             // class. A non-blank query adds them as rules.
	                             if (String.IsNullOrEmpty(clsNames[0].Query.Trim()))
                                 {
                                     foreach (var cls in clsNames)
                                     {
                                         this.DefaultRights[cls.FullClassName] = cls.Rights;
                                     }
                                 }
                                 else
                                 {
                                     rules.AddRange(clsNames);
                                 }
                            }
                        } else if (reader.Name == "MasterUser") {
                        	ReadMasterName (reader, masterUsers);
                        } else if (reader.Name == "MasterUserGroup") {
                        	ReadMasterName (reader, masterUserGroups);
                        }
			        	break;
			        case XmlNodeType.EndElement:
                        return;
                }
            }                       	
        }
        
        /// <summary>
        /// Passes each Name attribute of a MasterUser or MasterUserGroup element to the list's
        /// Adjoin. It then skips any child content up to the next end tag, so the caller resumes
        /// after this element.
        /// </summary>
        private void ReadMasterName(System.Xml.XmlReader reader, AlfaStrArray masterNames)
        {
			for (int i = 0; i < reader.AttributeCount; i++)
			{
				reader.MoveToAttribute(i);

				if (reader.Name == "Name")
				{
					masterNames.Adjoin (reader.Value);
				}
			}
			reader.MoveToElement ();
      		if (reader.IsEmptyElement) return;
		    while (reader.Read())
		    {
 		        if (reader.NodeType == XmlNodeType.EndElement)
				{
					return;
				}
			}		    
        }
		
		/// <summary>
		/// XmlDef, AssemblyName and AssemblyClass are written only when non-empty, while the four
		/// switches and UpdatePeriod are always written. Then come the methods, the rules, and one
		/// element with a Name attribute for each master user and group.
		/// </summary>
		public override void WriteXml(AlfaXmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(AlfaRightsManagerDef.XMLTAG);
			if (XmlDef != "")
				xmlWriter.WriteAttributeString("XmlDef", XmlDef);
				
			if (assemblyName != "")
				xmlWriter.WriteAttributeString("AssemblyName", assemblyName);
			if (assemblyClass != "")
				xmlWriter.WriteAttributeString("AssemblyClass", assemblyClass);
			xmlWriter.WriteAttributeString ("LDAP", XmlConvert.ToString (bLDAP));
			xmlWriter.WriteAttributeString ("Propagation", XmlConvert.ToString (bPropagation));
			xmlWriter.WriteAttributeString ("Inheritance", XmlConvert.ToString (bInheritance));
			xmlWriter.WriteAttributeString ("MandateMode", XmlConvert.ToString (bMandateMode));
			xmlWriter.WriteAttributeString ("UpdatePeriod", XmlConvert.ToString (updatePeriod));
			
			for (int i = 0; i < methods.Count; i++)
			{
				methods[i].WriteXml (xmlWriter);
			}
			for (int i = 0; i < rules.Count; i++)
			{
				rules[i].WriteXml (xmlWriter);
			}
			
			for (int i = 0; i < this.masterUsers.Count; i++)
			{
 				xmlWriter.WriteStartElement("MasterUser");
				xmlWriter.WriteAttributeString("Name", masterUsers[i]);
				xmlWriter.WriteEndElement ();
			}
			
			for (int i = 0; i < this.masterUserGroups.Count; i++)
			{
 				xmlWriter.WriteStartElement("MasterUserGroup");
				xmlWriter.WriteAttributeString("Name", masterUserGroups[i]);
				xmlWriter.WriteEndElement ();
			}
			
			xmlWriter.WriteEndElement();
		}
	}
}
