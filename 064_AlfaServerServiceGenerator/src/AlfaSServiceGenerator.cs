/*
 * Generates and compiles a Windows service executable for one server alias. Settings come in
 * through five string properties that must be set before Execute is called. Execute writes a
 * temporary C# source file through CodeDom, then compiles it to an x64 executable, copies a
 * neighbouring config file next to it and deletes the temporary source. The source holds using
 * directives, assembly attributes copied from the running assembly, a service class with its entry
 * point, and an installer subclass. An empty property means that a default derived from the alias
 * is used.
 */
using System;
using System.IO;
using System.Linq;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Reflection;


namespace AlfaServerServiceGenerator
{
    public class AlfaSServiceGenerator
    {
        /// <summary>
        /// Every setting starts as an empty string, and Execute compares against the empty string
        /// to pick defaults. A null alias makes ReplaceNonAlphaNumerics fail at ToCharArray.
        /// </summary>
        private string aliasName	            = "";
        private string serviceName	            = "";
        private string serviceDisplayName         = "";
        private string serviceExeName             = "";
        private string serviceStartMode           = "";
        
        public string AliasName
        {
            get { return aliasName; }
            set { aliasName = value; }
        }
        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }
        public string ServiceDisplayName
        {
            get { return serviceDisplayName; }
            set { serviceDisplayName = value; }
        }
        public string ServiceExeName
        {
            get { return serviceExeName; }
            set { serviceExeName = value;}
        }
        public string ServiceStartMode
        {
            get { return serviceStartMode; }
            set { serviceStartMode = value; }
        }

        public	AlfaSServiceGenerator()
        {
        }
        
        /// <summary>
        /// Sets only the alias; the other settings keep their empty defaults.
        /// </summary>
        public	AlfaSServiceGenerator(string aliasName) 
        {
           this.aliasName = aliasName;   
        }

        /// <summary>
        /// Works on a char array copy and overwrites each character that is neither a letter nor a
        /// digit, so the length is unchanged: "my-srv 1" with '_' gives "my_srv_1".
        /// Char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private string ReplaceNonAlphaNumerics(string aStr, char toChar)
        {            
            char[] charA = aStr.ToCharArray();

            for(int i=0; i<charA.Length; i++)
            {   char c = charA[i];
                if (!Char.IsLetterOrDigit(c) )
                    charA[i] = toChar;
            }

            return new string(charA);
        }
        
        /// <summary>
        /// Counts a name as valid when its containing directory exists. A bare name like "x.exe"
        /// resolves against the current directory, which exists. If FileInfo throws on a malformed
        /// path, the exception becomes false.
        /// </summary>
        private bool IsValidFileName(string fileName)
        {   try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                return Directory.Exists(fileInfo.DirectoryName);
            }
            catch (Exception)
            {  return false;
            }
        }

        /// <summary>
        /// The order matters: the source must be fully written and its writer closed before
        /// CompileAssemblyFromFile reads the file. The finally block then deletes that file whether
        /// compilation worked or not. Exceptions from writing, from the executable-name check and
        /// from compiling reach the caller after this cleanup, while compiler errors are only
        /// printed.
        /// </summary>
        public void Execute()
        {   Stream stream		= null;
            StreamWriter streamWriter	= null;
            // Set once the generated source has been closed normally, so the finally block does
            // not close the writer and stream again.
            bool fileCompletedSuced = false;

            bool isDeleteNeeded = true;

            // A relative name, so the file lands in the current working directory and each run
            // overwrites it.
            string tmpServiceFileName = "tmpServiceCode.cs";
            
            // The sanitized alias goes into the namespace and class names. An empty alias becomes
            // DEFAULT, giving namespace AlfaServerDEFAULT and class AlfaSServiceDEFAULT.
            string RVL_ServerAlias = ReplaceNonAlphaNumerics(aliasName, '_');
            if (RVL_ServerAlias == "")
                RVL_ServerAlias = "DEFAULT";
            string assemblyCodeName	    = "AlfaServer" + RVL_ServerAlias;

            try
            {
                stream = File.Open(tmpServiceFileName, FileMode.Create);
                streamWriter = new StreamWriter(stream);

                CodeDomProvider   codeDomProvider   = new CSharpCodeProvider();
                ICodeGenerator	    codeGenerator	  = codeDomProvider.CreateGenerator(streamWriter);
                CodeGeneratorOptions codeGenOptions = new CodeGeneratorOptions();

                // Each using directive is emitted as its own snippet compile unit, written before
                // the assembly attributes and the namespace, as C# requires.
                CodeSnippetCompileUnit codeUnit = new CodeSnippetCompileUnit("using System;");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);

                codeUnit = new CodeSnippetCompileUnit("using System.Reflection;");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);

                codeUnit = new CodeSnippetCompileUnit("using AlfaServerService;");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);
                
                codeUnit = new CodeSnippetCompileUnit("using System.Configuration.Install;");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);
                
                codeUnit = new CodeSnippetCompileUnit("using System.ComponentModel;");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);
               
                //create assembly version from current dll version
                Assembly assembly = Assembly.GetExecutingAssembly();
                Version RVL_Version = assembly.GetName().Version;
                String RVL_FileVersion,rvl_Company,rvl_Copyright,rvl_InformationalVersion;

                // The generated executable carries the same assembly version as this generator.
                codeUnit = new CodeSnippetCompileUnit("[assembly: AssemblyVersion(\"" + RVL_Version.ToString() + "\")]");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);


                // Single throws when an attribute is missing or repeated. If any lookup in this
                // block fails, the file version falls back to the assembly version string.
                try {	//AssemblyFileVersion in  AlfaServerServiceGenerator.dll                            
                        AssemblyFileVersionAttribute rvar = (AssemblyFileVersionAttribute) assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true).Single();
	                    RVL_FileVersion = rvar.Version;
                        AssemblyCompanyAttribute ac       = (AssemblyCompanyAttribute) assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true).Single();
                        AssemblyCopyrightAttribute cc     = (AssemblyCopyrightAttribute) assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true).Single();
                     }
                catch 
	                 { RVL_FileVersion = RVL_Version.ToString();
	                 }
	                
	            try {   AssemblyCompanyAttribute ac = (AssemblyCompanyAttribute) assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true).Single();
	                    rvl_Company = ac.Company;
	            	}
        	    catch
	            	{    rvl_Company = "Example Vendor";
	            	}
	                
	            try {   AssemblyCopyrightAttribute ac = (AssemblyCopyrightAttribute) assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true).Single();
	            		rvl_Copyright = ac.Copyright;
				}
			    catch
				    {   rvl_Copyright = "Copyright © 2013-NOW Example Vendor, All Rights Reserved.";
				    }

	            // Falls back to the file version chosen above, so this block has to run after the
	            // file-version block.
	            try {   AssemblyInformationalVersionAttribute av = (AssemblyInformationalVersionAttribute) assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true).Single();
				    	rvl_InformationalVersion = av.InformationalVersion;
				}
		    	catch
				    {  rvl_InformationalVersion = RVL_FileVersion;
				    }
	           

                codeUnit = new CodeSnippetCompileUnit("[assembly: AssemblyFileVersion(\"" + RVL_FileVersion + "\")]");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);                

                codeUnit = new CodeSnippetCompileUnit("[assembly: AssemblyCompany(\"" + rvl_Company + "\")]");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);                

                codeUnit = new CodeSnippetCompileUnit("[assembly: AssemblyCopyright(\"" + rvl_Copyright + "\")]");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);

                codeUnit = new CodeSnippetCompileUnit("[assembly: AssemblyInformationalVersion(\"" + rvl_InformationalVersion + "\")]");
                codeGenerator.GenerateCodeFromCompileUnit(codeUnit, streamWriter, codeGenOptions);
                
                
                // The generated class derives from AlfaServerService.AlfaSService, which the
                // compiler must find in the referenced AlfaServerService.exe.
                string className = "AlfaSService" + RVL_ServerAlias;

		        CodeNamespace codeNamespace = new CodeNamespace(assemblyCodeName);
                CodeTypeDeclaration codeTypeDcl = new CodeTypeDeclaration();
                codeTypeDcl.BaseTypes.Add("AlfaServerService.AlfaSService");
                codeTypeDcl.Name = className;
                codeTypeDcl.IsClass = true;
                codeTypeDcl.TypeAttributes = TypeAttributes.Public;
                codeNamespace.Types.Add(codeTypeDcl);

                //default constructor
                CodeConstructor codeConstr  = new CodeConstructor();
                codeConstr.Attributes = MemberAttributes.Public;
                // The service-name default uses the raw alias, not the sanitized one. Alias "prod"
                // gives "AlfaSrvprod", and an empty alias gives "AlfaSrvDEFAULT". The installer
                // below reuses this value so the service and its installer agree.
                string serviceOrDefaultServiceName = serviceName;
                if (serviceOrDefaultServiceName == "")
                {   if (aliasName == "")
                        serviceOrDefaultServiceName = "AlfaSrvDEFAULT";
                    else
                        serviceOrDefaultServiceName = "AlfaSrv" + aliasName;
                }
                
                // These snippets assign members inherited from the base class. Values are pasted
                // verbatim between quotes, so a value containing a double quote or backslash
                // changes the generated code.
                codeConstr.Statements.Add(new CodeSnippetStatement("this.ServiceName = \"" + serviceOrDefaultServiceName + "\";"));
                codeConstr.Statements.Add(new CodeSnippetStatement("this.alfaServerName = \"" + aliasName + "\";"));
                
                codeTypeDcl.Members.Add(codeConstr);


                // entry point                
                CodeEntryPointMethod EntryPointMethod = new CodeEntryPointMethod();
                // The entry-point snippets form one block: the using statement opened in the next
                // snippet is closed by the brace ending the Run snippet. Run therefore executes
                // inside that scope, and the scope is disposed when Run returns.
                EntryPointMethod.Statements.Add(new CodeSnippetStatement("System.ServiceProcess.ServiceBase[] ServicesToRun;"));
                // The host set-up of AlfaServerService's Main: the services of the core (logging
                // options, model source services) live while the service runs.
                EntryPointMethod.Statements.Add(new CodeSnippetStatement("using (PrideRen.Infrastructure.PresentationServicesBuilder.CreateStandaloneAppScope(typeof(AlfaServerService.AlfaSService).Assembly.GetName().Name, null, null)) {"));
                EntryPointMethod.Statements.Add(new CodeSnippetStatement("ServicesToRun = new System.ServiceProcess.ServiceBase[] { new " + className + "() };"));
                EntryPointMethod.Statements.Add(new CodeSnippetStatement("System.ServiceProcess.ServiceBase.Run(ServicesToRun); }"));
                codeTypeDcl.Members.Add(EntryPointMethod);
                
                
                // project installer
                CodeTypeDeclaration codeTypeDcl2 = new CodeTypeDeclaration();
                // The installer subclass is always named ProjectInstaller inside the alias
                // namespace; only its InitInstaller override differs per alias.
                codeTypeDcl2.BaseTypes.Add("AlfaServerService.ProjectInstaller");
                codeTypeDcl2.Name = "ProjectInstaller";
                codeTypeDcl2.IsClass = true;
                codeTypeDcl2.TypeAttributes = TypeAttributes.Public;
                codeNamespace.Types.Add(codeTypeDcl2);


                // init installer    
                CodeMemberMethod Member_InitInstaller = new CodeMemberMethod();
                Member_InitInstaller.Name = "InitInstaller";
                Member_InitInstaller.ReturnType = new CodeTypeReference(Type.GetType("System.Void"));
                // Family | Override produces a protected override, so compilation needs an
                // overridable protected InitInstaller in AlfaServerService.ProjectInstaller.
                Member_InitInstaller.Attributes = MemberAttributes.Family | MemberAttributes.Override;
                
                // Like the service name, this falls back to a fixed prefix plus the raw alias, or
                // a fixed text when the alias is empty.
                string rvl_displayName = serviceDisplayName;
                if (rvl_displayName == "")
                {   if (aliasName == "")
                        rvl_displayName = "Briritor Server Service Default";
                    else
                        rvl_displayName = "Briritor Server Service " + aliasName;
                }

                Member_InitInstaller.Statements.Add(new CodeSnippetStatement("displayName = \"" + rvl_displayName + "\";"));
                Member_InitInstaller.Statements.Add(new CodeSnippetStatement("serviceName = \"" + serviceOrDefaultServiceName + "\";"));
                // Passed through as given, so it is empty when no start mode was supplied; no
                // default is substituted here.
                Member_InitInstaller.Statements.Add(new CodeSnippetStatement("startMode = \"" + serviceStartMode + "\";"));

                codeTypeDcl2.Members.Add(Member_InitInstaller);



                // The namespace is written last, after the usings and attributes. Closing the
                // writer flushes it so the compiler reads the complete file.
                codeGenerator.GenerateCodeFromNamespace(codeNamespace, streamWriter, codeGenOptions);
                streamWriter.Close();
                stream.Close();
                fileCompletedSuced = true;

                
                // code completed successfully, now generate the assembly
                string serviceExeNameOrDefault = serviceExeName;
                // Alias "prod" yields "AlfaServerServiceprod.exe"; an empty alias yields
                // "AlfaServerServiceDefault.exe".
                if (serviceExeNameOrDefault == "") {
                    if (aliasName == "")
                        serviceExeNameOrDefault = "AlfaServerServiceDefault.exe";
                    else 
                        serviceExeNameOrDefault = "AlfaServerService" + aliasName + ".exe";
                }

                // Stops before compiling when the path cannot be parsed or its directory does not
                // exist; Main prints the thrown message.
                if (!IsValidFileName(serviceExeNameOrDefault))
                {
                    string errMsg = "The name '"+serviceExeNameOrDefault+"' used or generated for the server process executable contains special characters.";
                    errMsg+="\r\nIf executable name not defined, it is generated from server alias file name.";
                    errMsg += "\r\nPlease use alpha-numeric characters and '_' in executable name (or server alias name).";
                    throw new System.Exception(errMsg);
                }

                // GenerateExecutable produces an .exe rather than a library, and the output path
                // is the chosen executable name.
                System.CodeDom.Compiler.CompilerParameters  compParameters = new CompilerParameters
                {
                    GenerateExecutable = true,
                    CompilerOptions = "/platform:x64",
                    OutputAssembly = serviceExeNameOrDefault
                };

                compParameters.ReferencedAssemblies.Add("System.dll");
                // The base service and installer types are taken from AlfaServerService.exe.
                compParameters.ReferencedAssemblies.Add("AlfaServerService.exe");
                compParameters.ReferencedAssemblies.Add("System.Configuration.Install.dll");
                compParameters.ReferencedAssemblies.Add("System.ServiceProcess.dll");
                // the host set-up's assemblies, beside the generator
                foreach (string hostAssembly in new string[] { "TordaFen.dll", "Microsoft.Extensions.DependencyInjection.Abstractions.dll", "Microsoft.Extensions.Hosting.Abstractions.dll" })
                    compParameters.ReferencedAssemblies.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, hostAssembly));

                System.CodeDom.Compiler.CompilerResults compResults = codeDomProvider.CompileAssemblyFromFile(
                    compParameters,
                    new string[] { tmpServiceFileName }
                );

                // Compilation problems are only printed, not thrown. Execute then goes on to the
                // config copy, and Main still reports completion.
                if (compResults == null || compResults.Errors.Count > 0) {
                    for (int i = 0; i < compResults.Output.Count; i++)
                        Console.WriteLine(compResults.Output[i]);
                    for (int i = 0; i < compResults.Errors.Count; i++)
                        Console.WriteLine(i.ToString() + ": " + compResults.Errors[i].ToString());
                    }
                
                // copy config file
                FileInfo fileInf = new FileInfo("AlfaServerService.exe.config");
                if (fileInf.Exists)
                {   try  {   
                         System.IO.File.Copy("AlfaServerService.exe.config", serviceExeNameOrDefault + ".config");
                         }
                    catch {}
                    }
                else
                    {    
                        fileInf = new FileInfo("AlfaServer.exe.config");
                        if (fileInf.Exists) {
                             try
                             { System.IO.File.Copy("AlfaServer.exe.config", serviceExeNameOrDefault + ".config");
                             }
                              catch { }
                        }
                    }
                
            }
            finally
            {   if (streamWriter != null)
                    if (!fileCompletedSuced) streamWriter.Close();
                if (stream != null)
                    if (!fileCompletedSuced) stream.Close();
                
                //delete temp file
                if (isDeleteNeeded) {
		            // Runs on every path, so the temporary source never outlives the call; a
		            // failed delete is ignored.
		            try {
		                File.Delete(tmpServiceFileName);
		                } 
		                catch {}
		        	}
            }

        }
    }
}
