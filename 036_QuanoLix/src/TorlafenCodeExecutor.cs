/*
 * Binds the method descriptions of an owner to the methods of a class loaded through an assembly
 * manager, and calls those methods by reflection. AlfaCodeHandler owns one AlfaCodeExecutor, built
 * from its AssemblyName and AssemblyClass. InitCodeExecutor replaces that executor and runs Rescan
 * on it. Rescan finds the class, sets the MethodInfo of each entry in the owner's
 * GetExecutableMethods list by name, and creates an instance. Execute then passes a context to
 * that instance through its SetContext method, if the class has one, and invokes the bound
 * MethodInfo. AlfaMethod and AlfaMethodArray describe methods by name and type and read and write
 * them through a buffer, a binary stream or XML, and AlfaMethodSet groups them with assembly
 * details.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;



namespace QuanoLix
{
    /// <summary>
    /// Summary description for TorlafenCodeHandler.
    /// </summary>
    public class AlfaCodeHandler: IAlfaMethodContainer
    {
        /// <summary>
        /// Null when there is no usable executor; InitCodeExecutor and DisposeCodeExecutor dispose
        /// it before dropping it.
        /// </summary>
        protected AlfaCodeExecutor codeExecutor = null;
        protected string assemblyName = "";
        protected string assemblyClass = "";

        public AlfaCodeHandler()
        {
        }

        /// <summary>
        /// With no executor this answers false without any lookup.
        /// </summary>
        public bool IsExecutableAnInterface(string asmName, string className)
        {
            if (codeExecutor == null)
                return false;
            return codeExecutor.IsExecutableAnInterface(asmName, className);
        }

        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        public string AssemblyClass
        {
            get { return assemblyClass; }
            set { assemblyClass = value; }
        }
        [JsonIgnore]
        public AlfaCodeExecutor CodeExecutor
        {
            get { return codeExecutor; }
        }

        /// <summary>
        /// The old executor is disposed first so that its instance is released. The new executor's
        /// Rescan runs even when a name is empty, and in that case it only resets the method
        /// bindings; the executor is then discarded. Example: AssemblyName "Lib" with AssemblyClass
        /// "" leaves every method unbound, with its Index reset, and CodeExecutor null.
        /// </summary>
        public virtual void InitCodeExecutor(AlfaAssemblyManager anAsmManager)
        {
            try
            {
                if (codeExecutor != null)
                {
                    codeExecutor.Dispose();
                    codeExecutor = null;
                }
                codeExecutor = new AlfaCodeExecutor(anAsmManager, this, assemblyName, assemblyClass);
                codeExecutor.Rescan();
                if (assemblyName == "" || assemblyClass == "")
                {
                    codeExecutor.Dispose();
                    codeExecutor = null;
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
                codeExecutor.Dispose();
                codeExecutor = null;
            }
        }

        public virtual void DisposeCodeExecutor()
        {
            if (codeExecutor != null)
            {
                codeExecutor.Dispose();
                codeExecutor = null;
            }
        }


        /// <summary>
        /// The executor writes MethodInfo and Index into the list this returns, so an override must
        /// return the same stored array on every call for the bindings to last. This version
        /// returns a new empty list each time, so nothing gets bound.
        /// </summary>
        public virtual AlfaMethodArray GetExecutableMethods()
        {
            return new AlfaMethodArray();
        }
    }
    #region Method And ArrayMethod
    [Serializable]
    public partial class AlfaMethod: IAlfaDesignLightInfo
    {
        public const string XMLTAG = "AlfaMethod";
        private string name = "";
        private string type = "";
        /// <summary>
        /// Set to the position in the owner's list by the executor when bindings are cleared; it is
        /// written to the buffer and stream but not to XML.
        /// </summary>
        private int index = 0;
        /// <summary>
        /// Runtime-only binding: never serialized, and reset to null whenever a method is read from
        /// a buffer or stream.
        /// </summary>
        private MethodInfo methodInfo = null;

        /// <summary>
        /// Always Public; the setter discards the value it is given.
        /// </summary>
        [JsonIgnore]
        public AlfaAccessibility Accessibility
        {
            get { return AlfaAccessibility.Public; }
            set { return; }
        }
        /// <summary>
        /// Always Visible; the setter discards the value it is given.
        /// </summary>
        [JsonIgnore]
        public Visibility Visibility
        {
            get { return Visibility.Visible; }
            set { return; }
        }

        public AlfaMethod()
        {
        }

        public AlfaMethod(string aName, string aType)
        {
            name = aName;
            type = aType;
        }

        /// <summary>
        /// Copies the MethodInfo reference as well, so a copy stays bound to the same reflected
        /// method.
        /// </summary>
        public AlfaMethod(AlfaMethod aMethod)
        {
            name = aMethod.name;
            type = aMethod.type;
            methodInfo = aMethod.methodInfo;
            index = aMethod.index;
        }

        public void Set(AlfaMethod aMethod)
        {
            name = aMethod.name;
            type = aMethod.type;
            methodInfo = aMethod.methodInfo;
            index = aMethod.index;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        [JsonIgnore]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [JsonIgnore]
        public MethodInfo MethodInfo
        {
            get { return methodInfo; }
            set { methodInfo = value; }
        }

        /// <summary>
        /// Writes name, type, index in that order; GetFromBuffer reads them back in the same order.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(name);
            aBuffer.Put(type);
            aBuffer.Put(index);
        }

        /// <summary>
        /// BinaryWriter writes each string with a length prefix and the int as four bytes, which
        /// GetFromStream reads back with ReadString and ReadInt32.
        /// </summary>
        public void PutIntoStream(System.IO.BinaryWriter aWriter)
        {
            aWriter.Write(name);
            aWriter.Write(type);
            aWriter.Write(index);
        }

        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            name = aBuffer.GetString();
            type = aBuffer.GetString();
            index = aBuffer.GetInt();
            // Reading a method drops its binding, so it must be rescanned before Execute can call
            // it.
            methodInfo = null;
        }

        public void GetFromStream(System.IO.BinaryReader aReader)
        {
            name = aReader.ReadString();
            type = aReader.ReadString();
            index = aReader.ReadInt32();
            methodInfo = null;
        }


        /*****XML Serializable*****/

        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            // Only the Name and Type attributes are used. Other attributes are ignored, and a
            // missing attribute leaves the current value unchanged.
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "Type")
                {
                    type = reader.Value;
                }
            }
            // Moves back from the last attribute to the element, so that IsEmptyElement refers to
            // the element itself.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Index and MethodInfo are not written, so a method read from XML starts at index 0 and
        /// unbound.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(AlfaMethod.XMLTAG);
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Type", type);
            xmlWriter.WriteEndElement();
        }


        /// <summary>
        /// A null argument, or any type other than string or TorlafenMethod, throws instead of
        /// returning false.
        /// </summary>
        public override bool Equals(object obj)
        {
            // both are string
            if (obj is string)
            {
                return name.Equals(obj);
            }
            return name.Equals(((AlfaMethod)obj).name);
        }

        /// <summary>
        /// Hashes by name, matching Equals, which also compares only names.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public override string ToString()
        {
            return name.ToString();
        }

    }

    [Serializable]
    public class AlfaMethodArray : System.Collections.Generic.List<AlfaMethod>
    {
        public AlfaMethodArray()
            : base(2)
        {
        }
        public AlfaMethodArray(int aSize)
            : base(aSize)
        {
        }



        public void Set(AlfaMethodArray anArray)
        {
            Clear();
            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaMethod szMethod = new AlfaMethod(anArray[i]);
                Add(szMethod);
            }
        }



        /**
        * Adds new method with a specified type and name.
        * @param aMethodType
        * @param aMethodName
        */
        public void Add(string aMethodType, string aMethodName)
        {
            // The parameters come as type then name, the reverse of the AlfaMethod(name, type)
            // constructor.
            AlfaMethod szMethod = new AlfaMethod();
            szMethod.Type = aMethodType;
            szMethod.Name = aMethodName;
            Add(szMethod);
        }

        /**
        * Finds method with a specified name.
        * @param aMethodName
        * @return TorlafenMethod
        */
        public AlfaMethod Find(string aMethodName)
        {
            // Exact, case-sensitive comparison; the first match is returned.
            for (int i = 0; i < Count; i++)
            {
                if ((string)this[i].Name == (string)aMethodName)
                    return this[i];
            }
            return null;
        }
        /**
        * Finds method with the specified type.
        * @param aMethodType
        * @return TorlafenMethod
        */
        public AlfaMethod FindByType(string aMethodType)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Type == aMethodType)
                    return this[i];
            }
            return null;
        }

        /**
        * Puts array into TorlafenBuffer.
        * @param aBuffer
        */
        public void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            // The layout is the count, then three values for each method; GetFromBuffer expects
            // exactly this layout.
            int szCount = Count;
            aBuffer.Put(szCount);
            for (int i = 0; i < szCount; i++)
            {
                this[i].PutIntoBuffer(aBuffer);
            }
        }

        /**
        * Puts array into a stream.
        * @param aWriter
        */
        public void PutIntoStream(System.IO.BinaryWriter aWriter)
        {
            aWriter.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                this[i].PutIntoStream(aWriter);
            }
        }

        /**
        * Gets array from TorlafenBuffer.
        * @param aBuffer 
        */
        public void GetFromBuffer(AlfaBuffer aBuffer)
        {
            // Clearing first lets Capacity be set to the stored count. A negative count makes the
            // Capacity setter throw ArgumentOutOfRangeException, and a count of 0 gives an empty
            // array.
            Clear();
            int szCount = aBuffer.GetInt();
            Capacity = szCount;
            for (int i = 0; i < szCount; i++)
            {
                AlfaMethod szMethod = new AlfaMethod();
                szMethod.GetFromBuffer(aBuffer);
                Add(szMethod);
            }
        }

        /**
        * Gets array from a stream.
        * @param aReader 
        */
        public void GetFromStream(System.IO.BinaryReader aReader)
        {
            // Same layout and count rules as GetFromBuffer, read from a binary stream.
            Clear();
            int szCount = aReader.ReadInt32();
            Capacity = szCount;
            for (int i = 0; i < szCount; i++)
            {
                AlfaMethod szMethod = new AlfaMethod();
                szMethod.GetFromStream(aReader);
                Add(szMethod);
            }
        }

    }


    public class AlfaMethodSet: IAlfaXmlSerializable
    {
        public static string XMLTAG = "AlfaMethodSet";
        [JsonIgnore]
        public string XmlElementTag
        {
            get { return XMLTAG; }
        }
        private string type = "";
        private string assemblyName = "";
        private string assemblyClass = "";

        /// <summary>
        /// There is no setter, so callers change the methods by editing this array in place.
        /// </summary>
        private AlfaMethodArray methods = new AlfaMethodArray();

        public AlfaMethodSet()
        {
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        public string AssemblyClass
        {
            get { return assemblyClass; }
            set { assemblyClass = value; }
        }

        public AlfaMethodArray Methods
        {
            get { return methods; }
        }

        #region ITorlafenXmlSerializable Members

        public void WriteXml(AlfaXmlWriter writer)
        {
            // Uses the literal name and not XMLTAG, which ReadXml also checks as a literal.
            writer.WriteStartElement("AlfaMethodSet");
            writer.WriteAttributeString("Type", type);
            writer.WriteAttributeString("AssemblyName", assemblyName);
            writer.WriteAttributeString("AssemblyClass", assemblyClass);
            for (int i = 0; i < methods.Count; i++)
            {
                methods[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // GetAttribute returns null when an attribute is absent, so each value is mapped back
            // to "". Methods that are read are appended to the current array without clearing it.
            type = reader.GetAttribute("Type");
            assemblyName = reader.GetAttribute("AssemblyName");
            assemblyClass = reader.GetAttribute("AssemblyClass");

            if (type == null)
                type = "";
            if (assemblyName == null)
                assemblyName = "";
            if (assemblyClass == null)
                assemblyClass = "";

            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == "AlfaMethod")
                    {
                        AlfaMethod method = new AlfaMethod();
                        method.ReadXml(reader);
                        methods.Add(method);
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    // Checks the element name, since each TorlafenMethod element also ends with an
                    // EndElement.
                    if (reader.Name == "AlfaMethodSet")
                        return;
                }
            }
        }
        #endregion
    }

    public class AlfaMethodSetArray : System.Collections.Generic.List<AlfaMethodSet>
    {
        /// <summary>
        /// Returns a new array that holds the same set objects whose Type matches aType by ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public AlfaMethodSetArray GetByType(string aType)
        {
            AlfaMethodSetArray szArr = new AlfaMethodSetArray();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Type.Equals(aType))
                {
                    szArr.Add(this[i]);
                }
            }
            return szArr;
        }
    }

    #endregion


    /// <summary>
    /// Summary description for TorlafenCodeExecutor.
    /// </summary>
    public partial class AlfaCodeExecutor : IDisposable
    {
        /// <summary>
        /// The instance whose methods Execute calls; it is created by Rescan and stays null until
        /// the class has been resolved.
        /// </summary>
        private object executable = null;
        private readonly string asmName = null;
        private readonly string asmClassName = null;
        private readonly AlfaAssemblyManager asmManager = null;
        private Type asmClass = null;
        private readonly IAlfaMethodContainer owner = null;

        /// <summary>
        /// Only stores its arguments; nothing is loaded until Rescan runs.
        /// </summary>
        public AlfaCodeExecutor(AlfaAssemblyManager anAsmManager, IAlfaMethodContainer anOwner, string anAsmName, string aClassName)
        {
            this.asmManager = anAsmManager;
            this.owner = anOwner;
            this.asmName = anAsmName;
            this.asmClassName = aClassName;
        }

        public object Executable
        {
            get { return executable; }
        }

        /// <summary>
        /// Disposes the instance only if it implements IDisposable; the manager and the owner are
        /// left alone.
        /// </summary>
        public void Dispose()
        {
            if (executable is IDisposable)
                ((IDisposable)executable).Dispose();
        }
        public Type AssemblyClass
        {
            get { return asmClass; }
        }

        /// <summary>
        /// With an empty name, all bindings are cleared. With no manager, the method returns and
        /// leaves bindings as they are. With an unknown class, bindings are cleared. Otherwise
        /// methods are bound by name and a new instance is created with no constructor arguments.
        /// </summary>
        public void Rescan()
        {
            asmClass = null;
            if (asmName == "" || asmClassName == "")
            {
                ClearMethods();
                return;
            }
            if (asmManager == null)
                return;
            asmClass = asmManager.GetClass(asmName, asmClassName);
            if (asmClass == null)
            {
                ClearMethods();
                return;
            }
            RescanMethods();
            CreateExecutable(null);
        }

        /// <summary>
        /// True when the instance's runtime type can be assigned to the named type, such as a class
        /// that implements the named interface. An exception, such as the one thrown when no
        /// instance exists yet, is logged and the result is false.
        /// </summary>
        public bool IsExecutableAnInterface(string asmName, string className)
        {
            try
            {
                Type actionType = asmManager.GetClass(asmName, className);
                if (actionType != null)
                {
                    if (actionType.IsAssignableFrom(executable.GetType()))
                        return true;
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
            }
            return false;
        }

        /// <summary>
        /// Unbinds every described method and numbers it by position: three methods get Index 0, 1
        /// and 2.
        /// </summary>
        private void ClearMethods()
        {
            AlfaMethodArray methods = owner.GetExecutableMethods();
            for (int i = 0; i < methods.Count; i++)
            {
                methods[i].MethodInfo = null;
                methods[i].Index = i;
            }
        }

        /// <summary>
        /// With an empty member name and CreateInstance, InvokeMember runs a constructor that
        /// matches args, so null args select the parameterless one, and NonPublic lets it be
        /// private. If the constructor throws, the exception is logged and executable keeps its
        /// earlier value.
        /// </summary>
        private object CreateExecutable(object[] args)
        {
            try
            {
                executable = asmClass.InvokeMember("", BindingFlags.NonPublic |
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance,
                  null, null, args);
                return executable;
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
            }
            return null;
        }

        /// <summary>
        /// A missing instance and an unbound method both return null, the same result as a method
        /// that itself returns null. The context is set before the call so that the method can use
        /// it.
        /// </summary>
        public object Execute(object aCntx, MethodInfo mInfo, object[] args, Type aRetType)
        {
            if (executable == null)
                return null;
            if (mInfo == null)
                return null;
            SetExecutableContext(aCntx);

            object retVal = mInfo.Invoke(executable, args);
            if (retVal == null)
                return null;
            // A null aRetType skips the check. Otherwise the result must be exactly that type or
            // derive from it: with typeof(object), a string result passes.
            if (aRetType == null)
                return retVal;
            if (retVal.GetType() != aRetType && !(retVal.GetType().IsSubclassOf(aRetType)))
                throw new Exception("Return type of the method dismatched declared type.");
            return retVal;
        }

        protected void SetExecutableContext(object aCntx)
        {
            // Looks for an instance method named SetContext of any visibility; if the class has
            // none, the context is not passed on.
            MethodInfo mInfo = executable.GetType().GetMethod("SetContext", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (mInfo != null)
            {
                object[] args = { aCntx };
                mInfo.Invoke(executable, args);
            }
        }

        /// <summary>
        /// Gives one line per method in the form "  Void Run(String aName,Int32 aCount);", with no
        /// space after the comma. The result is empty when no class is resolved.
        /// </summary>
        public string DebugInfo()
        {
            string szDbgInfo = "";
            if (asmClass != null)
            {
                szDbgInfo += "Class:\t" + asmClass.FullName + "\n";
                MethodInfo[] pis = asmClass.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (MethodInfo method in pis)
                {
                    szDbgInfo += "  " + method.ReturnType.Name + " " + method.Name + "(";
                    ParameterInfo[] setPars = method.GetParameters();
                    for (int i = 0; i < setPars.Length; i++)
                    {
                        if (i > 0)
                            szDbgInfo += ",";
                        szDbgInfo += setPars[i].ParameterType.Name + " " + setPars[i].Name;
                    }
                    szDbgInfo += ");\n";
                }
            }
            return szDbgInfo;
        }

        private void RescanMethods()
        {
            if (asmClass == null)
                return;
            // Binds the list the owner returns, so the bindings only last if the owner keeps
            // returning the same array.
            AlfaMethodArray methods = owner.GetExecutableMethods();
            try
            {
                MethodInfo[] pis = asmClass.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                int cnt = 0;
                for (int i = 0; i < methods.Count; i++)
                {
                    bool neasiet = false;
                    for (int j = 0; j < pis.Length; j++)
                    {
                        // Names are compared exactly. Among overloads, the first one in the
                        // GetMethods result wins, and that order is not guaranteed.
                        if (methods[i].Name == pis[j].Name)
                        {
                            methods[i].MethodInfo = pis[j];
                            cnt++;
                            neasiet = true;
                            break;
                        }
                    }
                    // A described method with no method of that name in the class is left unbound,
                    // so Execute returns null for it. Index is not changed here.
                    if (!neasiet)
                        methods[i].MethodInfo = null;
                }
            }
            catch (Exception exc)
            {
                // On failure the message goes to the console, and bindings already set in this
                // pass are kept.
                Console.WriteLine(exc.Message);
                return;
            }
        }
    }

}
