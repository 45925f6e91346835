/*
 * Stores meta-model assembly files as records of the assembly class in the model source, runs C#
 * script text compiled at runtime, and carries renames and deletions of definitions over to the
 * places that use them. Both upload paths look up an existing record by NAME and then write NAME,
 * DATE and BUFFER inside an in-memory transaction. An exception is caught, the transaction is
 * ended with a failure flag, and the exception is thrown again afterwards. The list and file-name
 * overloads feed these two upload paths. RenameObject and DeleteObject use AlfaMMAnalyzer to find
 * the usages of a definition and then rewrite or drop each reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Microsoft.CSharp;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using static System.Runtime.Loader.AssemblyLoadContext;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    public partial class AlfaMMDesignManager
    {
        #region Public Methods


        #region UploadMMAssembly (2 prototypes)

        /// <summary>
        /// The whole file is read into one buffer, sized from the stream length, before any query
        /// or transaction starts.
        /// </summary>
        public void UploadMMAssembly(AlfaMetaModelAssemblyInfo asmInfo)
        {
            FileStream fs = asmInfo.File.OpenRead();
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();

            AlfaReference asmRef = AlfaReference.Empty;

            AlfaSql sql = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "");
            // Single quotes are doubled for the SQL literal, so a name such as a'b becomes 'a''b'.
            // A null Name concatenates as empty text.
            sql.Where = "NAME like '" + asmInfo.Name?.Replace("'", "''") + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            // When several rows match, only the first row's reference is used, so that record is
            // the one overwritten.
            if (ds != null && ds.Count > 0) asmRef = ds[0].Reference;

            AlfaInstance asm = null;
            ms.StartInMemoryTransaction(true);
            bool bError = false;
            Exception exc = null;

            try
            {
                // A record that already exists is opened for update. Otherwise a new instance of
                // the assembly class is created, so repeated uploads of the same name replace the
                // earlier content.
                if (asmRef.IsEmpty == false)
                {
                    asm = ms.Context.GetInstanceForUpdate(asmRef);
                }
                else
                {
                    asm = ms.Context.CreateInstance(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);
                }

                asm.PutValue("NAME", asmInfo.Name);
                // DateTime.MinValue means no modification date. In that case today's short date
                // string is stored, so DATE receives a DateTime in one branch and a string in the
                // other.
                if (asmInfo.LastModified != DateTime.MinValue)
                    asm.PutValue("DATE", asmInfo.LastModified);
                else
                    asm.PutValue("DATE", DateTime.Now.ToShortDateString());

                // The wrapper is disposed as soon as PutValue returns.
                using (AlfaBuffer buf = new AlfaBuffer(buffer))
                {
                    asm.PutValue("BUFFER", buf);
                }
            }
            catch (Exception e)
            {
                // The exception is held here rather than thrown, so the finally block can end the
                // transaction first.
                exc = e;
                bError = true;
            }
            finally
            {
                // The first argument is true only when no exception occurred in the try block.
                ms.EndInMemoryTransaction(bError == false, false);
            }

            //If an error has occurred, throw an exception.
            if (exc != null)
                throw exc;

            if (bError == false)
                ms.RemoveInstanceFromMemory(asm);
        }

        /// <summary>
        /// Only entries whose Upload flag is set are sent. Each upload runs in its own transaction,
        /// so if one throws, the ones before it have already been ended successfully.
        /// </summary>
        public void UploadMMAssemblies(AlfaMMUpdateInfo updateInfo)
        {
            for (int i = 0; i < updateInfo.MetaModel.Assemblies.Count; i++)
            {
                AlfaMetaModelAssemblyInfo asm = updateInfo.MetaModel.Assemblies[i];
                if (asm.Upload)
                {
                    UploadMMAssembly(asm);
                }
            }
        }

        public void UploadMMAssemblies(string aFileNames)
        {
            // The argument is split on commas, so "a.dll,b.dll" gives two uploads, processed in
            // order.
            AlfaStrArray fileList = new AlfaStrArray(aFileNames, ',');
            for (int i = 0; i < fileList.Count; i++)
            {
                UploadMMAssembly(fileList[i]);
            }
        }

        public void UploadMMAssembly(string aFileName)
        {
            byte[] buffer = null;

            FileStream fs = null;

            try
            {
                // FileShare.Read lets other readers keep the file open meanwhile. The finally
                // block closes the stream even when opening or reading throws.
                fs = new FileStream(aFileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            // Only the file name without its directory is stored as NAME, so libs/x.dll is stored
            // as x.dll. The file's LastWriteTime becomes DATE.
            FileInfo docFileInfo = new FileInfo(aFileName);
            UploadMMAssembly(docFileInfo.Name, docFileInfo.LastWriteTime, buffer);
        }

        /// <summary>
        /// This is the core used by the file-name overload. It resolves the assembly class by name
        /// and goes through AlfaInstRef instead of the context.
        /// </summary>
        private void UploadMMAssembly(string aName, DateTime lastModified, byte[] buffer)
        {
            AlfaClass doClass = ms.FindClassByName(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY);

            AlfaInstance asm = null;
            AlfaReference asmRef = AlfaReference.Empty;

            AlfaSql sql = new AlfaSql(doClass.Name, "");
            sql.Where = "NAME like '" + aName?.Replace("'", "''") + "'";
            AlfaDataSet ds = ms.GetDataSet(sql);
            if (ds != null && ds.Count > 0) asmRef = ds[0].Reference;

            ms.StartInMemoryTransaction(true);
            bool bError = false;
            Exception exc = null;

            try
            {
                if (asmRef.IsEmpty == false)
                {
                    AlfaInstRef asmInst = new AlfaInstRef(asmRef);
                    // If the found record cannot be obtained for update, it is deleted and a new
                    // instance is created below in its place.
                    ms.GetInstanceForUpdate(asmInst);
                    if (asmInst.Instance != null)
                        asm = asmInst.Instance;
                    else
                        ms.DeleteInstance(asmRef);
                }

                if (asm == null)
                    asm = ms.CreateInstance(doClass);

                asm.PutValue("NAME", aName);
                // DATE is always written here as a short date string.
                asm.PutValue("DATE", lastModified.ToShortDateString());

                using (AlfaBuffer buf = new AlfaBuffer(buffer))
                {
                    asm.PutValue("BUFFER", buf);
                }
            }
            catch (Exception e)
            {
                exc = e;
                bError = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bError == false, false);
            }

            //If an error has occurred, throw an exception.
            if (exc != null) throw exc;

            if (bError == false)
                ms.RemoveInstanceFromMemory(asm);
        }

        /// <summary>
        /// Copies the standard product info from the given model source. The name, solution handler
        /// and help file are replaced only when the standard name is not empty. Images are then
        /// cleared, logo and icon are assigned, and the options are saved.
        /// </summary>
        public void UpdateStandardEnvOptions(AlfaModelSource standardMS)
        {
            if (standardMS.EnvOptions == null) return;

            ms.EnvOptions.UpdateProductInfo(standardMS.EnvOptions);

            if (standardMS.EnvOptions.Name != "")
            {
                ms.EnvOptions.Name = standardMS.EnvOptions.Name;
                ms.EnvOptions.SolutionHandlerAssembly = standardMS.EnvOptions.SolutionHandlerAssembly;
                ms.EnvOptions.SolutionHandlerClass = standardMS.EnvOptions.SolutionHandlerClass;
                ms.EnvOptions.HelpFile = standardMS.EnvOptions.HelpFile;
            }

            ms.EnvOptions.ClearImages(true, true, false);

            //Standard images cannot be deleted (no access), so we only need to uploaded them.
            ms.EnvOptions.SolutionLogo = standardMS.EnvOptions.SolutionLogo;
            // Logo and icon are assigned after ClearImages, so the cleared state is overwritten
            // with the standard images.
            ms.EnvOptions.SolutionIcon = standardMS.EnvOptions.SolutionIcon;

            ms.EnvOptions.SaveIntoDatabase(ms);
        }

        /// <summary>
        /// This is the configuration counterpart of UpdateStandardEnvOptions. It copies customer
        /// product info, and copies the configuration name and version only when the flag is set,
        /// then clears images with different flags and saves.
        /// </summary>
        public void UpdateConfigEnvOptions(AlfaModelSource configMS, bool bIncludeConfigurationNameAndVersion=true)
        {
            if (configMS.EnvOptions == null) return;

            ms.EnvOptions.UpdateCustomerProductInfo(configMS.EnvOptions, bIncludeConfigurationNameAndVersion);

            ms.EnvOptions.ClearImages(false, false, true);

            ms.EnvOptions.SaveIntoDatabase(ms);
        }

        /// <summary>
        /// Compiles the text with Roslyn into memory, loads the result, and drives a class named
        /// AlfaScript.Script by reflection: SetContext first, then ExecuteScript.
        /// </summary>
        public static void ExecuteScript(AlfaModelSource ms, string codeToCompile, AlfaStrArray aRefs)
        {
            LogHelper.WriteDebug(LogSubjects.Model, "ExecuteScript => Parsing the code into the SyntaxTree");
            SyntaxTree tree = CSharpSyntaxTree.ParseText(codeToCompile);
            var appBase = AppDomain.CurrentDomain.BaseDirectory;
            // A random file name gives every compiled script its own assembly identity.
            string assemblyName = Path.GetRandomFileName();

            // The framework DLLs are taken from the directory of the runtime assembly that
            // contains GCSettings. For the four product DLLs, appBase is an absolute path, so
            // Path.Combine returns appBase plus the file name and ignores the runtime directory.
            string[] dependecies = [
                typeof(object).GetTypeInfo().Assembly.Location,
                typeof(Console).GetTypeInfo().Assembly.Location,
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.Runtime.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.Collections.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.Core.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.XML.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), "System.Drawing.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), appBase+ "QuanoLix.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), appBase+ "AlfaCore.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), appBase+ "PrideRen.dll"),
                Path.Combine(Path.GetDirectoryName(typeof(System.Runtime.GCSettings).GetTypeInfo().Assembly.Location), appBase+ "BellaTra.dll")
            ];
            // Each path must point to an existing file, because CreateFromFile throws for a
            // missing one before compilation starts.
            MetadataReference[] references =
                dependecies.Select(r => MetadataReference.CreateFromFile(r)).ToArray();

            LogHelper.WriteDebug(LogSubjects.Model, "ExecuteScript => Adding the following references");

            foreach (var ddd in dependecies)
            {
                LogHelper.WriteDebug(LogSubjects.Model, "ExecuteScript => " + ddd);
            }

            LogHelper.WriteDebug(LogSubjects.Model, "ExecuteScript => Compiling...");

            // The script is built as a library, so it needs no entry point.
            CSharpCompilation compilation = CSharpCompilation.Create(
                assemblyName,
                syntaxTrees: new[] { tree },
                references: references,
                options: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            using (var stream = new MemoryStream())
            {
                EmitResult result = compilation.Emit(stream);

                // Only errors and warnings treated as errors are logged and collected into the one
                // exception that is thrown.
                if (!result.Success)
                {
                    StringBuilder errorBuilder = new System.Text.StringBuilder();
                    errorBuilder.AppendLine("Compilation failed!");

                    LogHelper.WriteError(LogSubjects.Model,"ExecuteScript => Compilation failed!");

                    IEnumerable<Diagnostic> failures = result.Diagnostics.Where(diagnostic =>
                        diagnostic.IsWarningAsError ||
                        diagnostic.Severity == DiagnosticSeverity.Error);

                    foreach (Diagnostic diagnostic in failures)
                    {
                        LogHelper.WriteError(LogSubjects.Model,$"ExecuteScript => {diagnostic.Id} {diagnostic.GetMessage()}");
                        errorBuilder.AppendLine($"{diagnostic.Id} {diagnostic.GetMessage()}");
                    }

                    throw new Exception(errorBuilder.ToString());
                }

                LogHelper.WriteDebug(LogSubjects.Model,"ExecuteScript => Compilation successful! Now instantiating and executing the code ...");

                // Emit leaves the stream positioned at its end, so it is rewound before loading.
                stream.Seek(0, SeekOrigin.Begin);

                // The assembly is loaded into the default load context, which does not unload it,
                // so it stays loaded for the life of the process.
                Assembly assembly = Default.LoadFromStream(stream);

                // The script must declare AlfaScript.Script with a public parameterless
                // constructor.
                var type = assembly.CreateInstance("AlfaScript.Script");

                var classType = type.GetType();

                // SetContext is looked up with public and non-public binding, and it is called
                // before ExecuteScript so the context is set when the script body runs.
                var eventInfo = classType.GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (eventInfo == null)
                {
                    throw new Exception(Tr.Translate("Cannot find the method 'SetContext'. Check if class has been derived from AlfaExecutable."));
                }
                eventInfo.Invoke(type, new object[] { ms.Context });

                // ExecuteScript must be public and take no parameters, because it is found by name
                // and invoked with no arguments.
                var doScript = classType.GetMethod("ExecuteScript");
                doScript.Invoke(type, null);

            }
        }

        #endregion

        #region RenameObject / DeleteObject

        /// <summary>
        /// aDef already carries the new name. The lookup uses oldName because existing references
        /// still hold the old one. The text collected in the in-memory log is returned.
        /// </summary>
        public static string RenameObject(AlfaModelSource ms, IDefAttributes aDef, string oldName, object embeddedObjectOwner = null)
        {
            AlfaLogWriter logWriter = new AlfaLogWriter();
            logWriter.OpenInMemory(1024);

            string sObjectType = DefTypes.GetDefType(aDef);
            DefAttributesInfo objDefInfo = new DefAttributesInfo(aDef, sObjectType);
            objDefInfo.Name = oldName;

            AlfaMMAnalyzer mmAnalyzer = new AlfaMMAnalyzer(ms);
            AlfaDataSet objectUsages = mmAnalyzer.GetObjectUsage(objDefInfo);

            for (int i = 0; i < objectUsages.Count; i++)
            {
                if (objectUsages[i].Tag is AlfaMMObjectUsageInfo)
                {
                    AlfaMMObjectUsageInfo objUsageInfo = (AlfaMMObjectUsageInfo)objectUsages[i].Tag;
                    // Usages are filtered by reference equality on MainObject when an owner is
                    // given. Null keeps every usage.
                    if (embeddedObjectOwner == null || embeddedObjectOwner == objUsageInfo.MainObject)
                    {
                        mmAnalyzer.RenameObjectReference(objUsageInfo, oldName, aDef.Name);
                        // Because of the else, each usage produces at most one warning. The main
                        // object is checked first, then the using object.
                        if (objUsageInfo.MainObject is AlfaWorkflowTemplate)
                        {
                            string message = string.Format(Tr.Translate("The renaming of {0} has caused automatic changes to the workflow template {1}."), aDef.Name, objUsageInfo.MainObject.Name) + "\r\n" +
                                             Tr.Translate("Please use the workflow migration option to update the runtime workflow templates.");

                            logWriter.WriteWarning(message);
                        }
                        else
                        if (objUsageInfo.UsingObject is AlfaWorkflowTemplate)
                        {
                            string message = string.Format(Tr.Translate("The renaming of {0} has caused automatic changes to the workflow template {1}."), 
                                                           aDef.Name, ((AlfaWorkflowTemplate)objUsageInfo.UsingObject).Name) + "\r\n" +
                                             Tr.Translate("Please use the workflow migration option to update the runtime workflow templates.");

                            logWriter.WriteWarning(message);
                        }
                    }
                }
            }

            return logWriter.CloseInMemory();
        }

        /// <summary>
        /// Usages are found under the definition's current name and each reference is dropped.
        /// Nothing is logged or returned.
        /// </summary>
        public static void DeleteObject(AlfaModelSource ms, IDefAttributes aDef, object embeddedObjectOwner = null)
        {
            string sObjectType = DefTypes.GetDefType(aDef);
            DefAttributesInfo objDefInfo = new DefAttributesInfo(aDef, sObjectType);
            objDefInfo.Name = aDef.Name;

            AlfaMMAnalyzer mmAnalyzer = new AlfaMMAnalyzer(ms);
            AlfaDataSet objectUsages = mmAnalyzer.GetObjectUsage(objDefInfo);

            for (int i = 0; i < objectUsages.Count; i++)
            {
                if (objectUsages[i].Tag is AlfaMMObjectUsageInfo)
                {
                    AlfaMMObjectUsageInfo objUsageInfo = (AlfaMMObjectUsageInfo)objectUsages[i].Tag;
                    if (embeddedObjectOwner == null || embeddedObjectOwner == objUsageInfo.MainObject)
                    {
                        mmAnalyzer.DeleteObjectReference(objUsageInfo, aDef.Name);
                    }
                }
            }
        }


        #endregion

        #region ClearAllWorkspacesOnAllObjects / AddWorkspaceToAllObjects

        /// <summary>
        /// This shares SetWorkspace with AddWorkspaceToAllObjects and differs only in the workspace
        /// argument.
        /// </summary>
        public static void ClearAllWorkspacesOnAllObjects(AlfaModelSource ms)
        {
            SetWorkspace(ms, "");
        }

        public static void AddWorkspaceToAllObjects(AlfaModelSource ms, string aWorkspace)
        {
            SetWorkspace(ms, aWorkspace);
        }
        #endregion

        #endregion
    }
}
