/*
 * Compiles the C# source attached to editor views, custom editors, graphic views, wizards and
 * design-time workflow templates into in-memory assemblies, and keeps each compiled image as one
 * ALFA_DYNAMICASSEMBLY row keyed by the owner's reference. CompileAll walks every owner in a model
 * source, while CompileOnlyUpdatedObjects walks only owners whose names appear in a second
 * metamodel. Both pass each owner to Compile(ms, IAlfaDynamicCodeOwner, bool), which deletes
 * stored rows for emptied code, builds the assembly through the array overload and optionally
 * hands the bytes to SaveIntoDatabase. ReadFromDatabase later turns a stored row back into an
 * Assembly, and GetStandardSolutionAssemblies supplies the extra compiler references.
 */
using System;
using System.IO;

using System.CodeDom.Compiler;
using System.Reflection;

using QuanoLix;
using Microsoft.CSharp;

namespace AlfaCore {
	/// <summary>
	/// This class is used to manage dynamic code associated to
	/// Editor Views, WHERE clauses, Classes.
	/// Compilation and association of source/object code is
	/// the basic functionality of this class.
	/// </summary>
	internal class AlfaDynamicCodeManager {
		/// <summary>
		/// Class name of the table that holds compiled images; the emptying, delete, select and
		/// create calls all use it, and rows are matched by their OWNER field.
		/// </summary>
		private const string CLASS_DYNAMICASSEMBLY = "ALFA_DYNAMICASSEMBLY";
		/// <summary>
		/// Compiles every owner, one kind at a time. Each kind runs in its own loop, and every
		/// compile is wrapped separately, so one failing owner is logged with its message and stack
		/// trace and the rest still compile. Per-owner results go into log.
		/// </summary>
		public static AlfaStrArray CompileAll(AlfaModelSource ms, AlfaStrArray log, bool bEmptyDBTable, bool bSaveIntoDB) {
			AlfaStrArray err = new AlfaStrArray();
			// Clearing the table first means rows are left only for owners that are saved again
			// during this run.
			if (bEmptyDBTable)
				ms.EmptyClassTable(CLASS_DYNAMICASSEMBLY);
			for (int i = 0; i < ms.ViewManager.EditViews.Count; i++) {
				AlfaViewDef vDef = ms.ViewManager.EditViews[i];
				string errorMessage = String.Format("Editor '{0}' Dynamic Assembly", vDef.Name);
				try {
					// A null result means there was no code or the code was empty, so nothing is
					// logged for that owner; only a real assembly logs success.
					if (Compile(ms, vDef, bSaveIntoDB) != null)
						log.Add(errorMessage + " compiled successfully");
				}
				catch (Exception e) {
					errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
					log.Add(errorMessage);
				}
			}
			for (int i = 0; i < ms.ViewManager.CustomEditors.Count; i++) {
				AlfaViewDef vDef = ms.ViewManager.CustomEditors[i];
				string errorMessage = String.Format("Custom Editor '{0}' Dynamic Assembly", vDef.Name);
				try {
					if (Compile(ms, vDef, bSaveIntoDB) != null)
						log.Add(errorMessage + " compiled successfully");
				} catch (Exception e) {
					errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
					log.Add(errorMessage);
				}
			}
			for (int i = 0; i < ms.ViewManager.Views.Count; i++) {
				AlfaViewDef vDef = ms.ViewManager.Views[i];
				string errorMessage = String.Format("Graphic View '{0}' Dynamic Assembly", vDef.Name);
				try {
					if (Compile(ms, vDef, bSaveIntoDB) != null)
						log.Add(errorMessage + " compiled successfully");
				}
				catch (Exception e) {
					errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
					log.Add(errorMessage);
				}
			}
			for (int i = 0; i < ms.ViewManager.Wizards.Count; i++) {
				AlfaWizardDef wDef = ms.ViewManager.Wizards[i];
				string errorMessage = String.Format("Wizard '{0}' Dynamic Assembly", wDef.Name);
				try {
					if (Compile(ms, wDef, bSaveIntoDB) != null)
						log.Add(errorMessage + " compiled successfully");
				}
				catch (Exception e) {
					errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
					log.Add(errorMessage);
				}
			}
			AlfaWorkflowTemplateArray DesignTimeTemplates = ms.WorkflowManager.DesignTimeTemplates;
			for (int i = 0; i < DesignTimeTemplates.Count; i++) {
				AlfaWorkflowTemplate wTemplate = DesignTimeTemplates[i];
				string errorMessage = String.Format("Workflow '{0}' Dynamic Assembly", wTemplate.Name);
				try {
					// Workflow templates are always compiled without saving, whatever bSaveIntoDB
					// says.
					if (Compile(ms, wTemplate, false) != null)
						log.Add(errorMessage + " compiled successfully");
				}
				catch (Exception e) {
					errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
					log.Add(errorMessage);
				}
			}
			return err;
		}

		/// <summary>
		/// Same per-kind loops as CompileAll, but driven by srcMM's model source. Each source
		/// definition is matched by name in ms, and it is ms's definition that gets compiled. Names
		/// not found in ms are skipped silently, and the table is never emptied here.
		/// </summary>
		public static AlfaStrArray CompileOnlyUpdatedObjects(AlfaModelSource ms, AlfaMetaModel srcMM, AlfaStrArray log, bool bSaveIntoDB) {
			AlfaStrArray err = new AlfaStrArray();

			AlfaModelSource srcms = srcMM.ModelSource;
			AlfaWorkflowManager srcWfm = srcms.WorkflowManager;

			// EDIT VIEW
			for (int i = 0; i < srcms.ViewManager.EditViews.Count; i++) {
				AlfaViewDef xDef = srcms.ViewManager.EditViews[i];
				// Looked up by name only, so a source entry whose name matches a definition in ms
				// selects that definition even if the two differ.
				AlfaViewDef mvDef = ms.ViewManager.GetEditViewDef(xDef.Name);
				if (mvDef != null) {
					string errorMessage = String.Format("Editor '{0}' Dynamic Assembly", mvDef.Name);
					try {
						if (Compile(ms, mvDef, bSaveIntoDB) != null)
							log.Add(errorMessage + " compiled successfully");
					}
					catch (Exception e) {
						errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
						log.Add(errorMessage);
					}
				}
			}

			// CUSTOM EDITOR
			for (int i = 0; i < srcms.ViewManager.CustomEditors.Count; i++) {
				AlfaViewDef xDef = srcms.ViewManager.CustomEditors[i];
				AlfaViewDef mvDef = ms.ViewManager.GetCustomEditorDef(xDef.Name);
				if (mvDef != null) {
					string errorMessage = String.Format("Custom Editor '{0}' Dynamic Assembly", mvDef.Name);
					try {
						if (Compile(ms, mvDef, bSaveIntoDB) != null)
							log.Add(errorMessage + " compiled successfully");
					} catch (Exception e) {
						errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
						log.Add(errorMessage);
					}
				}
			}

			// GRAPHIC VIEW
			for (int i = 0; i < srcms.ViewManager.Views.Count; i++) {
				AlfaViewDef xDef = srcms.ViewManager.Views[i];
				AlfaViewDef mvDef = ms.ViewManager.GetGraphicViewDef(xDef.Name);
				if (mvDef != null) {
					string errorMessage = String.Format("Graphic View '{0}' Dynamic Assembly", mvDef.Name);
					try {
						if (Compile(ms, mvDef, bSaveIntoDB) != null)
							log.Add(errorMessage + " compiled successfully");
					}
					catch (Exception e) {
						errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
						log.Add(errorMessage);
					}
				}
			}
			
			// WIZARD
			for (int i = 0; i < srcms.ViewManager.Wizards.Count; i++) {
				AlfaWizardDef xDef = srcms.ViewManager.Wizards[i];
				AlfaWizardDef mvDef = ms.ViewManager.GetWizardDef(xDef.Name);
				if (mvDef != null) {
					string errorMessage = String.Format("Wizard '{0}' Dynamic Assembly", mvDef.Name);
					try {
						if (Compile(ms, mvDef, bSaveIntoDB) != null)
							log.Add(errorMessage + " compiled successfully");
					}
					catch (Exception e) {
						errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
						log.Add(errorMessage);
					}
				}
			}

			// WORKFLOW
			for (int i = 0; i < srcWfm.DesignTimeTemplates.Count; i++) {
				AlfaWorkflowTemplate srcTemplate = srcWfm.DesignTimeTemplates[i];
				AlfaWorkflowTemplate dstTemplate = ms.WorkflowManager.DesignTimeTemplates.FindByName(srcTemplate.Name);
				if (dstTemplate != null) {
					string errorMessage = String.Format("Workflow '{0}' Dynamic Assembly", dstTemplate.Name);
					try {
						// As in CompileAll, workflows are never saved into the database.
						if (Compile(ms, dstTemplate, false) != null)
							log.Add(errorMessage + " compiled successfully");
					}
					catch (Exception e) {
						errorMessage += " compilation failed:\r\n" + e.Message + "\r\n" + e.StackTrace;
						log.Add(errorMessage);
					}
				}
			}

			return (err);
		}

		/// <summary>
		/// Compiles one owner's code. It returns null when DynamicCode is null, when the code is
		/// empty, or when the array overload returns null (a blank assembly name). Compiler errors
		/// come back as an AlfaCoreException from the array overload.
		/// </summary>
		public static Assembly Compile(AlfaModelSource ms, IAlfaDynamicCodeOwner aDef, bool bSaveIntoDB) {
			if (aDef.DynamicCode == null)
				return null;
			// Empty code that is flagged ToBeDeleted removes the owner's stored row, but only when
			// saving is requested. Clearing the flag afterwards keeps later calls from issuing the
			// delete again.
			if (aDef.DynamicCode.IsEmpty) {
				if (bSaveIntoDB && aDef.DynamicCode.ToBeDeleted) {
					AlfaDeleteSql dSql = new AlfaDeleteSql(CLASS_DYNAMICASSEMBLY);
					dSql.Where = "OWNER CONTAINS " + aDef.Reference.ToSqlString();
					ms.ExecuteCommandSql(dSql);
					aDef.DynamicCode.ToBeDeleted = false;
				}
				return null;
			}
			// Filled by the array overload's finally block from the .dll found on disk. It stays
			// null if no such file was found.
			byte[] buffer = null;
			Assembly asm = Compile(ms, aDef.DynamicCode, aDef.AssemblyName, ref buffer);
			if (asm == null)
				return null;
			if (bSaveIntoDB)
				SaveIntoDatabase(ms, asm, aDef.Reference, buffer);
			return asm;
		}

		/// <summary>
		/// Inserts or updates the single row for anOwner. If a matching row exists, the first one
		/// returned is updated; otherwise a new instance is created. NAME, TIMESTAMP (local time),
		/// BUFFER and OWNER are all written, and the instance reference is returned.
		/// </summary>
		public static AlfaReference SaveIntoDatabase(AlfaModelSource ms, Assembly asm, AlfaReference anOwner, byte[] asmBytes) {
			string name = asm.GetName().Name;

			bool newTrn;
			// Opens an in-memory transaction only when the caller has none. A caller's own
			// transaction is left for the caller to finish.
			if (ms.GetActiveTransaction() == null) {
				ms.StartInMemoryTransaction(true);
				newTrn = true;
			}
			else
				newTrn = false;

			bool bSuccess = false;
			try {
				AlfaInstance instance = null;
				AlfaSql select = new AlfaSql(CLASS_DYNAMICASSEMBLY, "");
				select.Where = "OWNER CONTAINS " + anOwner.ToSqlString();
				AlfaDataSet ds = ms.GetDataSet(select);
				if (ds.Count == 0)
					instance = ms.Context.CreateInstance(CLASS_DYNAMICASSEMBLY);
				else
					instance = ms.Context.GetInstanceForUpdate(ds[0].Reference);
				ms.PutValue(instance, "NAME", name);
				ms.PutValue(instance, "TIMESTAMP", DateTime.Now);
				ms.PutValue(instance, "BUFFER", asmBytes);
				ms.PutValue(instance, "OWNER", anOwner);

				// Set only after every PutValue has succeeded, so an exception leaves it false and
				// the transaction this method opened is ended with false.
				bSuccess = true;
				return (instance.Reference);
			}
			finally {
				if (newTrn)
					ms.EndInMemoryTransaction(bSuccess);
			}
		}

		/// <summary>
		/// Returns null when no row matches anOwner or its BUFFER is undefined. Otherwise it loads
		/// the first matching row's bytes with Assembly.Load.
		/// </summary>
		public static Assembly ReadFromDatabase(AlfaModelSource ms, AlfaReference anOwner) {
			Assembly asm = null;

			AlfaSql select = new AlfaSql(CLASS_DYNAMICASSEMBLY, "BUFFER");
			select.Where = "OWNER CONTAINS " + anOwner.ToSqlString();
			AlfaDataSet ds = ms.GetDataSet(select);
			if (ds.Count == 0)
				return null;
			AlfaBufferValue bufferData = (AlfaBufferValue)ds.GetData(0, "BUFFER");
			if (bufferData != null && bufferData.Defined())
				asm = Assembly.Load(bufferData.Datum);
			return (asm);
		}

		/// <summary>
		/// Returns the list of names of standard System assemblies relative to the .NET platform.
		/// It returns: System.dll, System.XML.dll, System.Drawing.dll
		/// </summary>
		public static AlfaStrArray StandardSystemAssemblies {
			get {
				// A new array is built on each get. The array compile overload adds per-source
				// references into the returned arrays, so sharing one array would carry those
				// additions into later compiles.
				AlfaStrArray err = new AlfaStrArray();
				err.Add("System.dll");
				err.Add("System.XML.dll");
				err.Add("System.Drawing.dll");
				return (err);
			}
		}

		/// <summary>
		/// Returns the list of names of standard platform assemblies.
		/// It returns: QuanoLix.dll, AlfaCore.dll, PrideRen.dll, BellaTra.dll
		/// </summary>
		public static AlfaStrArray StandardPlatformAssemblies {
			get {
				AlfaStrArray err = new AlfaStrArray();
				err.Add("QuanoLix.dll");
				err.Add("AlfaCore.dll");
				err.Add("PrideRen.dll");
				err.Add("BellaTra.dll");
				return (err);
			}
		}

		/// <summary>
		/// Returns the list of names of standard solution assemblies, based on the current
		/// context.
		/// It checks for existence of assemblies.
		/// In LOCAL or DEFAULT environments it gets assemblies from the AlfaEnvOptions options.
		/// In DATABASE envioronment it gets all assemblies from Database.
		/// </summary>
		public static AlfaStrArray GetStandardSolutionAssemblies (AlfaModelSource ms, string aSolutionPath)
		{
			// With an empty path, it keeps the trimmed EnvOptions assembly paths that exist on
			// disk. With a path, it reads every stored assembly, writes each one as a file named
			// after its NAME into that directory (overwriting any existing file), and returns
			// those file paths. A row with an empty buffer aborts the whole call with an
			// AlfaCoreException.
			AlfaStrArray assemblies = new AlfaStrArray();
			if (aSolutionPath == "") {
				AlfaStrArray list = ms.EnvOptions.Assemblies;
				AlfaStrArray checkedList = new AlfaStrArray();
                for (int i = 0; i < list.Count; i++) {
					string item = list[i].Trim();
					if (File.Exists(item))
						assemblies.Adjoin(item);
				}
			}
			else {
				// No Where is set, so every row of the assembly class is extracted.
				AlfaSql select = new AlfaSql(AlfaAssemblyManager.CLASS_ALFA_ASSEMBLY, "NAME,BUFFER");
				AlfaDataSet ds = ms.GetDataSet(select);
				for (int i = 0; i < ds.Count; i++) {
					string name = ds.GetString(i, "NAME");
					string fileName = Path.Combine(aSolutionPath, name);					
					AlfaBufferValue buffer = (AlfaBufferValue)ds.GetData(i, "BUFFER");
					if (buffer == null || !buffer.Defined())
						throw new AlfaCoreException(String.Format(Tr.Translate("Assembly {0} is empty"), name));
					byte[] data = buffer.Datum;
					FileStream fs = null;
					try {
						FileInfo fi = new FileInfo(fileName);
						fs = fi.Create();
						fs.Write(data, 0, data.Length);
						assemblies.Adjoin(fileName);
					}
					finally {
						if (fs != null) fs.Dispose();
					}
				}
			}
			return (assemblies);
		}

		/// <summary>
		/// Compiles dynamic assembly code (C#) and returns the corresponding .NET assembly instance.
		/// The assembly is generated in memory, not in disk.
		/// This metodh does not use app.config files.
		/// </summary>
		/// <param name="ms">Current model source.</param>
		/// <param name="aSource">An AlfaDynamicCodeInfo instance holding C# source code.</param>
		/// <param name="outputAssemblyName">Name of the output assembly.</param>
		public static Assembly Compile(AlfaModelSource ms, AlfaDynamicCodeInfo aSource, string outputAssemblyName) {
			AlfaDynamicCodeInfoArray array = new AlfaDynamicCodeInfoArray();
			array.Add(aSource);
			byte[] bytes = null;
			return (Compile(ms, array, outputAssemblyName, ref bytes));
		}

		/// <summary>
		/// Compiles dynamic assembly code (C#) and returns the corresponding .NET assembly instance.
		/// The assembly is created on disk and returned as a byte array.
		/// This metodh does not use app.config files.
		/// </summary>
		/// <param name="ms">Current model source.</param>
		/// <param name="aSource">An AlfaDynamicCodeInfo instance holding C# source code.</param>
		/// <param name="outputAssemblyName">Name of the output assembly.</param>
		/// <param name="bytes">An output generate .NET assembly as a byte array.</param>
		public static Assembly Compile(AlfaModelSource ms, AlfaDynamicCodeInfo aSource, string outputAssemblyName, ref byte[] bytes) {
			AlfaDynamicCodeInfoArray array = new AlfaDynamicCodeInfoArray();
			array.Add(aSource);
			return (Compile(ms, array, outputAssemblyName, ref bytes));
		}

		/// <summary>
		/// Compiles an array of dynamic assemblies code (C#) and returns the corresponding .NET assembly instance.
		/// The assembly is created on disk and returned as a byte array.
		/// This metodh does not use app.config files.
		/// </summary>
		/// <param name="ms">Current model source.</param>
		/// <param name="array">an array of  AlfaDynamicCodeInfo instances holding C# source code.</param>
		/// <param name="outputAssemblyName">Name of the output assembly.</param>
		/// <param name="bytes">An output generate .NET assembly as a byte array.</param>
		public static Assembly Compile(AlfaModelSource ms, AlfaDynamicCodeInfoArray array, string outputAssemblyName, ref byte[] bytes) {

			// A blank name returns null before any temporary directory is created or any reference
			// is gathered.
			if (outputAssemblyName.Trim().Length == 0)
				return(null);

			string applicationDir = AppDomain.CurrentDomain.BaseDirectory;
			string solutionPath = "";
			// Only in expand mode do solution assemblies come from the database. They are
			// extracted into a fresh directory named by a new guid under the runtime base path,
			// and the finally block deletes that directory.
			if (ms.ExpandManager != null && ms.ExpandManager.IsExpand) {
				solutionPath = Path.Combine(AlfaRunTimeEnv.GetRunTimeBasePath(), AlfaGuid.New());
				Directory.CreateDirectory(solutionPath);
			}

			CSharpCodeProvider cs = new CSharpCodeProvider();

			string outputAssemblyFullName = "";

			try {
				CompilerParameters xOptions = new CompilerParameters();
				xOptions.OutputAssembly = outputAssemblyName + ".dll";

				xOptions.GenerateExecutable = false;
				// The assembly is loaded straight into the current domain. The finally block
				// separately looks for outputAssemblyName.dll in the base directory to recover its
				// bytes.
				xOptions.GenerateInMemory = true;
				xOptions.IncludeDebugInformation = false;

				string[] source = new string[array.Count];

				AlfaStrArray systemAssemblies = StandardSystemAssemblies;
				AlfaStrArray alfaAssemblies = StandardPlatformAssemblies;
				AlfaStrArray solutionAssemblies = GetStandardSolutionAssemblies(ms, solutionPath);
				// Each source contributes its own system and platform references. They are merged
				// into the standard lists, and all sources are compiled together into one
				// assembly.
				for (int i = 0; i < array.Count; i++) {
					AlfaDynamicCodeInfo item = array[i];
					systemAssemblies.Adjoin(item.SystemReferences);
					alfaAssemblies.Adjoin(item.PlatfromReferences);
					source[i] = item.SourceCode;
				}

				for (int i = 0; i < systemAssemblies.Count; i++)
					xOptions.ReferencedAssemblies.Add(systemAssemblies[i]);
				// Platform assemblies are given as full paths in the application directory, system
				// assemblies by bare file name, and solution assemblies by the paths
				// GetStandardSolutionAssemblies returned.
				for (int i = 0; i < alfaAssemblies.Count; i++) {
					string cmp = Path.Combine(applicationDir, alfaAssemblies[i]);
					xOptions.ReferencedAssemblies.Add(cmp);
				}
				for (int i = 0; i < solutionAssemblies.Count; i++)
					xOptions.ReferencedAssemblies.Add(solutionAssemblies[i]);

				CompilerResults xCompilerResults = cs.CompileAssemblyFromSource(xOptions, source);
				// CompilerResults.Errors also holds warnings, so any entry, warnings included, is
				// joined one per line and thrown as a single AlfaCoreException.
				if (xCompilerResults.Errors.Count != 0) {
					string errString = "";
					foreach (CompilerError ce in xCompilerResults.Errors) {
						errString += ce.ToString() + "\r\n";
					}
					throw new AlfaCoreException(errString);
				}
				return xCompilerResults.CompiledAssembly;
			}
			finally {
				try {
					if (cs != null)
						cs.Dispose();
				}
				catch (Exception e) {
					LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
				}
				try {
					if (solutionPath != "")
						Directory.Delete(solutionPath, true);
				}
				catch (Exception e) {
					LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
				}
				try {
					// Example: an outputAssemblyName of "X" gives BaseDirectory\X.dll. If that
					// file exists, its bytes go into bytes and the file is deleted; otherwise
					// bytes keeps its incoming value.
					outputAssemblyFullName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, outputAssemblyName + ".dll");
					if (File.Exists(outputAssemblyFullName)) {
						FileStream fs = null; 
						try {
							fs = File.OpenRead(outputAssemblyFullName);
							bytes = new byte[fs.Length];
							fs.Read(bytes, 0, (int)fs.Length);
						}
						finally {
							if (fs != null) fs.Dispose();
						}
						File.Delete(outputAssemblyFullName);
					}
				}
				catch (Exception e) {
					LogHelper.WriteDebug(LogSubjects.Error, e.Message, e);
				}
			}
		}
	}
}
