using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore
{
    [Serializable]
    public class AlfaMSAliasWinAthorization
    {
      /// <summary>
      /// Relative name joined to the application base directory, used only by the parameterless
      /// ReadXml.
      /// </summary>
      private string  fileName ="BriritorServer.xml";

      public bool AllowAll
      {
         get {return allowAll;}
         set {allowAll = value;}
      }
      /// <summary>
      /// Starts true, so a fresh instance admits everyone; it also decides users of domains that
      /// are not listed.
      /// </summary>
      private bool allowAll = true;

      public AlfaMSAliasWinAthorization.WinDomainArray Domains
      {
        get{return domains;}
      }
      private AlfaMSAliasWinAthorization.WinDomainArray domains = new AlfaMSAliasWinAthorization.WinDomainArray();

      public AlfaMSAliasWinAthorization()
      {
      }

      /// <summary>
      /// A fresh instance, with no domains and allowAll still true, reports false; loading any
      /// domain or a root AllowAll="false" makes it true.
      /// </summary>
      public bool IsInitialized()
      {
         return Domains.Count>0 || !allowAll;       
      }

      public bool IsAllowedUser(string usrFullName) //DomainName\UserName
      {
        // Serializes checks made through this overload on one instance.
        lock(this) 
        {
          // With two or more parts, only the first two are used as domain and user. With one part
          // the domain is empty, which is refused once any domain is configured. With no parts the
          // result is false.
          AlfaStrArray names = new AlfaStrArray(usrFullName,'\\');
          if (names.Count>1)
          {
            return IsAllowedUser(names[0],names[1]);
          }  
          else 
          {
            if (names.Count>0)
              return IsAllowedUser("",names[0]);
          }
        }
        return false;
      }

      public bool IsAllowedUser(string domName,string usrName)
      {
        // No domains configured means the top-level AllowAll decides every login, even one with an
        // empty name.
        if (Domains.Count == 0)
          return allowAll;
        // Reached only when domains exist, so a login missing either part is refused here.
        if ((domName == "") || (usrName == ""))
          return false;
        AlfaMSAliasWinAthorization.WinDomain domain = Domains.FindByName(domName);
        // A domain that is not listed gets the top-level default.
        if (domain == null)
          return allowAll;
        // An open domain admits everyone except DenyUsers; a closed one admits only AllowUsers.
        // Example: AllowAll=false with AllowUsers ["USER1"] admits "user1" and refuses "user2".
        return ((domain.AllowAll && !ContainsUser(domain.DenyUsers, usrName)) || 
                (!domain.AllowAll && ContainsUser(domain.AllowUsers, usrName)));
      }

      private static bool ContainsUser(AlfaStrArray users, string usrName)
      {
        // Both sides are upper-cased, so the match ignores case even for lists not loaded through
        // WinDomain.ReadXml. Null entries are skipped.
        string s = usrName.ToUpperInvariant();
        for (int i = 0; i < users.Count; i++)
        {
          if (users[i] != null && s.Equals(users[i].ToUpperInvariant()))
            return true;
        }
        return false;
      }

      public void ReadXml(string aFileName)
      {
        XmlTextReader reader = null;
        // The reset happens before the existence check, so a missing file still restores the
        // permissive default but leaves Domains as they were.
        allowAll = true;
        if (!System.IO.File.Exists(aFileName))
          return;
        try
        {
          reader = new XmlTextReader(new System.IO.StreamReader(aFileName,System.Text.Encoding.UTF8));
          // Stops the reader from resolving external DTDs or entities named in the file.
          reader.XmlResolver = null;
          // If no Authorization element exists, the reader ends with no attributes, so the default
          // stays true and no domains are added.
          reader.ReadToFollowing("Authorization");
          ReadXml(reader);
        }
        finally
        {
          if (reader!=null)
            reader.Close();      
        }
      }

      /// <summary>
      /// Unlike the path overload, a missing file here returns without touching allowAll.
      /// </summary>
      public void ReadXml()
      {
        string fName = AppDomain.CurrentDomain.BaseDirectory+fileName;
        if (!System.IO.File.Exists(fName))
          return;
        XmlTextReader reader = null;
        try
        {
          reader = new XmlTextReader(new System.IO.StreamReader(fName,System.Text.Encoding.UTF8)); 
          reader.XmlResolver = null;
          reader.ReadToFollowing("Authorization");
          Domains.Clear();
          ReadXml(reader); 
        }
        finally
        {
          if (reader!=null)
            reader.Close();      
        }
      }

      protected void WriteAuthorizationAttr(QuanoLix.AlfaXmlWriter xmlWriter)
      {
        xmlWriter.WriteAttributeString("AllowAll",XmlConvert.ToString(allowAll));
      }

      protected void ReadAuthorizationAttr(XmlReader reader)
      {
        // A root element without attributes means allow all.
        if (!reader.HasAttributes)
        {
          allowAll = true;
          return;
        }
        for(int i = 0; i<reader.AttributeCount;i++) 
        {
          reader.MoveToAttribute(i);
          if (reader.Name == "AllowAll")
          {
            // XmlConvert accepts only "true", "false", "1" or "0" and throws on anything else.
            allowAll = XmlConvert.ToBoolean(reader.Value);
          }
        }
        // Returns the reader to the element so the Read loop in ReadXml continues after its
        // attributes.
        reader.MoveToElement();
      }

      public void ReadXml(XmlReader reader)
      {
        // Existing domains are discarded, so each load replaces the whole rule set.
        Domains.Clear();
        ReadAuthorizationAttr(reader); 
        while (reader.Read())
        {
           switch (reader.NodeType)
           {
             case XmlNodeType.Element:
              // A Domain is read from its attributes only; any child nodes pass through this loop
              // and are ignored unless they are Domain elements.
              if (reader.Name=="Domain")
              {
                AlfaMSAliasWinAthorization.WinDomain o = new AlfaMSAliasWinAthorization.WinDomain();
                o.ReadXml(reader);
                Domains.Add(o);
              }
              break; 
             case XmlNodeType.EndElement:
              if (reader.Name=="Authorization")
                return;
              break;
           }
        }             
      }


      public void WriteXml(string aFileName)
      {

        QuanoLix.AlfaXmlWriter xmlWriter = null;
        try
        {
          xmlWriter = new QuanoLix.AlfaXmlWriter(aFileName,System.Text.Encoding.UTF8);
          xmlWriter.WriteStartDocument();
          // Writes a declaration and the writer's own comment before the Authorization element,
          // giving a file that ReadXml(string) can load back.
          xmlWriter.WriteBriritorComment();
          WriteXml(xmlWriter);
          xmlWriter.WriteEndDocument();
        }
        finally
        {
          if (xmlWriter!=null)
            xmlWriter.Close();
        }
      }

      public void WriteXml(QuanoLix.AlfaXmlWriter writer)
      {
        writer.WriteStartElement("Authorization");
        WriteAuthorizationAttr(writer);
        for (int i=0; i<Domains.Count;i++)
        {
          Domains[i].WriteXml(writer);
        }
        writer.WriteEndElement();
      }

      /// <summary>
      /// One domain's rule, which either admits all users except those denied or admits only listed
      /// users.
      /// </summary>
      [Serializable] 
      public  class WinDomain
      {
        public WinDomain()
        {

        }

        public WinDomain(string aName) 
        {
          name = aName;
        }

        public WinDomain(string aName, bool allowAllUsers)
        {
          name = aName;
          allowAll = allowAllUsers;
        }

        public string Name   
        {
          get {return name;}
          set {name = value;} 
        }

        private string name;

        public bool AllowAll
        {
          get {return allowAll;}
          set {allowAll = value;}
        }

        public AlfaStrArray AllowUsers
        {
          get {return allowUsers;}
          set {allowUsers=value;}
        }

        public AlfaStrArray DenyUsers
        {
          get {return denyUsers;}
          set {denyUsers=value;}
        }
      
        private AlfaStrArray allowUsers = new AlfaStrArray();
        private AlfaStrArray denyUsers = new AlfaStrArray();
        /// <summary>
        /// A Domain without an AllowAll attribute admits every user not in DenyUsers.
        /// </summary>
        private bool allowAll = true;

        public void ReadXml(XmlReader reader)
        {
          // An element without attributes keeps the constructor defaults: empty name, empty lists
          // and AllowAll true.
          if (!reader.HasAttributes)
            return;
          for(int i = 0; i<reader.AttributeCount;i++) 
          {
            reader.MoveToAttribute(i);
            if (reader.Name == "AllowAll")
            {
              allowAll = XmlConvert.ToBoolean(reader.Value);
            }
            else if (reader.Name == "Name")
            {
              // Names are stored upper-cased, so a later write emits the upper-case form.
              name = reader.Value.ToUpperInvariant();
            }
            else if (reader.Name == "AllowUsers")
            {
               // The attribute is a comma-separated list. For example, "user1,User2" becomes
               // ["USER1","USER2"].
               allowUsers = new AlfaStrArray(reader.Value,',');
               for(int j = 0; j<allowUsers.Count;j++) 
               {
                 allowUsers[j] = allowUsers[j].ToUpperInvariant();
               }
            }
            else if (reader.Name == "DenyUsers")
            {
                denyUsers = new AlfaStrArray(reader.Value,',');
                for(int j = 0; j<denyUsers.Count;j++) 
                {
                  denyUsers[j] = denyUsers[j].ToUpperInvariant();
                }
            }
          }
          reader.MoveToElement();
        }

        public void WriteXml(QuanoLix.AlfaXmlWriter xmlWriter)
        {
          xmlWriter.WriteStartElement("Domain");
          xmlWriter.WriteAttributeString("Name",name);
          xmlWriter.WriteAttributeString("AllowAll",XmlConvert.ToString(allowAll));
          // Empty lists are left out, which reads back as empty lists.
          if (this.AllowUsers.Count>0)
            xmlWriter.WriteAttributeString("AllowUsers",this.AllowUsers.ToCommaString());
          if (this.DenyUsers.Count>0)
            xmlWriter.WriteAttributeString("DenyUsers",this.DenyUsers.ToCommaString());
          xmlWriter.WriteEndElement();
        }
      }

      [Serializable]
      public class WinDomainArray : QuanoLix.AlfaObjectArray
      {
        /// <summary>
        /// Creates the list with an initial capacity of four.
        /// </summary>
        public WinDomainArray() : base(4) {}

        public WinDomainArray(int aSize) : base(aSize) {}
        public new AlfaMSAliasWinAthorization.WinDomain this[int index]
        {
          // Elements are cast to WinDomain, so storing any other type through the base list makes
          // this getter throw.
          get {return ((AlfaMSAliasWinAthorization.WinDomain)(this as System.Collections.ArrayList)[index]); }
          set {(this as System.Collections.ArrayList)[index] = value; }
        }

        /// <summary>
        /// Returns the first domain whose name matches aName regardless of case, or null when none
        /// matches.
        /// </summary>
        public AlfaMSAliasWinAthorization.WinDomain FindByName(string aName)
        {
          string s = aName.ToUpperInvariant();
          for (int i=0; i<this.Count; i++)
          {
            if (s.Equals(this[i].Name.ToUpperInvariant()))
              return this[i];
          }
          return null;
        }
      }
    }
}
