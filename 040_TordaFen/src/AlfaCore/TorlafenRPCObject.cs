/*
 * Describes a call to a named method of a class in a loaded assembly, and round-trips it through
 * an AlfaRPCObject XML element. The element carries the arguments, the caller, the mandate mask
 * and an optional context instance. ToString serializes through WriteXml and Parse feeds ReadXml,
 * so both must keep the same attribute names. Run resolves the type through the model source's
 * assembly manager and creates an instance. It hands the instance the model source context through
 * SetContext, then invokes the method with this object as its only argument and returns whatever
 * Result holds afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Data.Common;

using QuanoLix;

namespace AlfaCore
{
	public class AlfaRPCObject
	{
		private string name = "";
		private string assemblyName = "";
		private string asmClass = "";
		private string method = "";
		private bool bAsync = false;
		private string args = "";
		private string result = "";
		private AlfaReference baseRef = AlfaReference.Empty;
		private AlfaInstance cntxInstance= null;
		private AlfaReference user = AlfaReference.Empty;
		private string userName = "";
		private int mmCulture = AlfaMultiCultureManager.Invariant;
		private int dataCulture = AlfaMultiCultureManager.Invariant;
		private int mandateMask = 0;

		private string xml = "";
		
		public AlfaRPCObject()
		{
		}
		
		public AlfaRPCObject(string anAsmName, string aClassName, string aMethodName)
		{
			assemblyName = anAsmName;
			asmClass = aClassName;
			method = aMethodName;
		}
		
		public string Name {
			// When name is empty the name is composed from assembly, class and method; for example
			// Lib, Tools and Run give Lib:Tools.Run.
			get { return name != "" ? name : (assemblyName + ":" + asmClass + "." + method); }
		}		
		public string UserName {
			get { return userName; }
			set { userName = value; }
		}
		public string AssemblyName {
			get { return assemblyName; }
			set { assemblyName = value; }
		}
		public string AssemblyClass {
			get { return asmClass; }
			set { asmClass = value; }
		}
		public string Method {
			get { return method; }
			set { method = value; }
		}
		public bool Async {
			get { return bAsync; }
			set { bAsync = value; }
		}
		public string Args {
			get { return args; }
			set { args = value; }
		}
		public string Result {
			get { return result; }
			set { result = value; }
		}
		public string Xml {
			get { return xml; }
			set { xml = value; }
		}
		public AlfaReference BaseReference {
			get { return baseRef; }
			set { baseRef = value; }
		}
		public AlfaInstance ContextInstance {
			get { return cntxInstance; }
			set { cntxInstance = value; }
		}
		public AlfaReference User {
			get { return user; }
			set { user = value; }
		}
		public int DataCulture {
			get { return dataCulture; }
			set { dataCulture = value; }
		}
		public int MMCulture {
			get { return mmCulture; }
			set { mmCulture = value; }
		}
		public int MandateMask {
			get { return mandateMask; }
			set { mandateMask = value; }
		}
		
		/// <summary>
		/// Writes each scalar field as an attribute, empty strings included. Result and the two
		/// culture values are not part of the element. When a context instance exists, its class
		/// name goes into CntxClass and the instance follows as a child element, which lets ReadXml
		/// recreate it.
		/// </summary>
		public void WriteXml(AlfaXmlWriter xmlWriter)
		{
 			xmlWriter.WriteStartElement("AlfaRPCObject");

 			xmlWriter.WriteAttributeString("AssemblyName", assemblyName);
 			xmlWriter.WriteAttributeString("AssemblyClass", asmClass);
 			xmlWriter.WriteAttributeString("Method", method);
 			xmlWriter.WriteAttributeString("Args", args);
 			xmlWriter.WriteAttributeString("User", user.ToString());
	 		xmlWriter.WriteAttributeString("UserName", userName);
	 		xmlWriter.WriteAttributeString("Async", XmlConvert.ToString(bAsync));
	 		xmlWriter.WriteAttributeString("MandateMask", XmlConvert.ToString(mandateMask));

 			xmlWriter.WriteAttributeString("Xml", xml);
 			xmlWriter.WriteAttributeString("BaseReference", baseRef.ToRefString());
 			if (cntxInstance != null)
 			{
 				xmlWriter.WriteAttributeString("CntxClass", cntxInstance.Class.Name);
	 			AlfaStrArray uneditables = cntxInstance.Class.GetGlobalPropertiesNames();
	 			cntxInstance.WriteXml(xmlWriter, uneditables, true);
 			}
 			
 			xmlWriter.WriteEndElement();
		}
		
		/// <summary>
		/// Expects the reader on the AlfaRPCObject start tag. Attributes are read first, so
		/// CntxClass is known before a child AlfaInstance needs it. Unknown attributes are ignored,
		/// and invalid Async or MandateMask text makes XmlConvert throw a FormatException.
		/// </summary>
		public void ReadXml(AlfaModelSource aMS, XmlReader reader)
		{
			string cntxClass = "";
		    for (int i = 0; i < reader.AttributeCount; i++)
		    {
		        reader.MoveToAttribute(i);
		        switch (reader.Name)
		        {
		            case "AssemblyName":
		                assemblyName = reader.Value;
		                break;

		            case "AssemblyClass":
		                asmClass = reader.Value;
		                break;
		                
		            case "Method":
		                method = reader.Value;
		                break;
		                
		            case "Args":
		                args = reader.Value;
		                break;
		                
		            case "User":
		                user = new AlfaReference(reader.Value);
		                break;
		                
		            case "UserName":
		                userName = reader.Value;
		                break;
		                
		            case "Async":
		                bAsync = System.Xml.XmlConvert.ToBoolean(reader.Value);
		                break;
		                
		            case "MandateMask":
		                mandateMask = XmlConvert.ToInt32(reader.Value);
		                break;

		            case "CntxClass":
		                cntxClass = reader.Value;
		                break;
		                
		            case "Xml":
		                xml = reader.Value;
		                break;
		                
		            case "BaseReference":
		                // A BaseReference value that AlfaReference cannot be built from is
		                // swallowed, and the previous reference stays in place.
		                try
		                {
		                	baseRef = new AlfaReference(reader.Value);
		                }
		                catch
		                {
		                    // do nothing
		                }
		                break;
		                
		            default:
		                // do nothing
		                break;
		        }
		    }
			reader.MoveToElement ();
			// An empty element has no children, so reading stops here and any earlier context
			// instance is kept; only a non-empty element clears it below.
			if (reader.IsEmptyElement) return;
			
			cntxInstance = null;
		    while (reader.Read())
		    {
		        switch (reader.NodeType)
		        {
			        case XmlNodeType.Element:
			            if (reader.Name == "AlfaInstance")
			            {
			            	AlfaClass cls = aMS.FindClassByName(cntxClass);
			            	if (cls == null)
			            	{
			            		// An unknown context class aborts the read before any instance is
			            		// created.
			            		throw new AlfaCoreException (String.Format (Tr.Translate ("The context class {0} does not exist."), cntxClass));
			            	}
			            	this.cntxInstance = cls.CreateInstance(-1);
			            	// The new instance reads its own element from the reader's current
			            	// position.
			            	cntxInstance.ReadXml(reader);
			            }
			        	break;
						
		            case XmlNodeType.EndElement:
		                // The first end tag the loop meets ends the read, so the caller's loop
		                // continues after this element.
		                return;
		        }
		    }
		}
		
		/// <summary>
		/// Serializes into a UTF-8 memory stream and flushes the writer so every byte reaches the
		/// stream. It then rewinds and reads the bytes back as text. The stream is closed even when
		/// writing throws.
		/// </summary>
		public override string ToString()
		{
			MemoryStream aStream = null;
			try
			{
				aStream = new MemoryStream ();
				AlfaXmlWriter xmlWriter = new AlfaXmlWriter (aStream, System.Text.Encoding.UTF8);
			
				this.WriteXml(xmlWriter);
		  		xmlWriter.Flush();
		  		aStream.Position = 0;
			
				StreamReader reader = new StreamReader(aStream);
				return reader.ReadToEnd();
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
			}
		}
		
		/// <summary>
		/// Fills this object from text such as ToString produces, and an empty string leaves every
		/// field untouched. Each element the outer loop reaches is handed to ReadXml, which
		/// consumes its attributes and children.
		/// </summary>
		public void Parse(AlfaModelSource aMS, string aStr)
		{
			if (aStr == "")
			{
				return;
			}
			
			MemoryStream aStream = null;
			try
			{
				aStream = new MemoryStream ();
				StreamWriter writer = new StreamWriter(aStream, System.Text.Encoding.UTF8);

				writer.Write(aStr);
				writer.Flush();
				aStream.Position = 0;

				XmlTextReader reader = new XmlTextReader(aStream);
				// With no resolver, external entities or DTDs named in the text are not fetched.
				reader.XmlResolver = null;
		  		while (reader.Read()) 
		  		{
		    		switch (reader.NodeType) 
		    		{
		      			case XmlNodeType.Element: 
		      				this.ReadXml(aMS, reader);
		        			break;
		    		}
		  		}
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
			}
		}
		
		/// <summary>
		/// Stores the model source user's name and the async flag before running. When the model
		/// source has no user, the stored user name is kept.
		/// </summary>
		public string Execute(AlfaModelSource aMS, bool async)
		{
			if (aMS.User != null)
			{
				this.userName = aMS.User.Name;
			}
			this.bAsync = async;
			return this.Run(aMS);
		}

		public virtual string Run(AlfaModelSource aMS)
		{
			// An empty User reference is taken from the model source's current user, if there is
			// one.
			if (user.IsEmpty && aMS.User != null)
			{
				user = aMS.User.Reference;
			}
			Type t = aMS.AssemblyManager.GetClass(assemblyName, asmClass);
			if (t == null)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("Assembly/Class {0}/{1} has not been found."), assemblyName, asmClass));
			}
			
			// The lookup is by name among public methods. An overloaded name makes GetMethod throw
			// AmbiguousMatchException, and a missing one is reported as AlfaCoreException.
			MethodInfo methodInfo = t.GetMethod(method);
			if (methodInfo == null)
			{
				throw new AlfaCoreException(String.Format(Tr.Translate("The method {0} {1} {2} has not been found."), assemblyName, asmClass, method));
			}
			// Creates the target through its parameterless constructor, public or not; a class
			// without one makes InvokeMember throw MissingMethodException.
			object obj = t.InvokeMember("", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);
			MethodInfo mth = obj.GetType().GetMethod("SetContext", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (mth == null)
			{
				throw new AlfaCoreException(Tr.Translate("Cannot find the method 'SetContext'"));
			}

			// SetContext must run before the target method, so the target has the context when it
			// receives this object and writes its output into Result.
			mth.Invoke(obj, new object[] {aMS.Context});
			methodInfo.Invoke(obj, new object[] {this});

			return Result;
		}
		
		/// <summary>
		/// Scans the XML for Parameter elements and returns the Value attribute of the first one
		/// whose Name equals aParamName. It returns an empty string when none matches or when the
		/// match has no Value. For example, a Parameter with Name id and Value 7 gives 7 for id. No
		/// field of this object is read or changed.
		/// </summary>
		public string GetParameterFromXml(string aXml, string aParamName)
		{
			MemoryStream aStream = null;
			StreamWriter writer= null;
			XmlTextReader reader = null;

			try
			{
				aStream = new MemoryStream ();
				writer = new StreamWriter(aStream);

				writer.Write(aXml);
				writer.Flush();
				aStream.Position = 0;
				
				reader = new XmlTextReader(aStream);
				reader.XmlResolver = null;

		  		while (reader.Read()) 
		  		{
		    		switch (reader.NodeType) 
		    		{
		      			case XmlNodeType.Element: 
		      				if (reader.Name == "Parameter")
		      				{
		      					string pName = "";
		      					string pValue= "";
		      					
								for (int i = 0; i < reader.AttributeCount; i++)
								{
									reader.MoveToAttribute(i);
									switch(reader.Name)
									{
										case "Name":
					                		pName = reader.Value;
											break;
											
										case "Value":
					                		pValue = reader.Value;
											break;
									}
								}
								if (pName == aParamName)
								{
									return pValue;
								}
		      				}
		        			break;
		    		}
		  		}
		  		return "";
			}
			finally
			{
				if (aStream != null)
				{
					aStream.Close();
				}
				if (writer != null)
				{
					writer.Close();
				}
				if (reader != null)
				{
					reader.Close();
				}
			}
		}
	}

}
