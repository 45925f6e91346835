/*
 * Loads assemblies by simple name and caches them, together with types looked up by class name, so
 * later lookups skip reflection. GetAssembly and GetClass check the caches first and then fall
 * back to LoadAssembly. LoadAssembly searches the assemblies already in the current domain, then
 * DLL files in the solution folder, then DLL files in the base directory. The first instance also
 * answers the domain's AssemblyResolve through GetAssembly. AddAssembly and OnAssemblyReload
 * replace a cached assembly and drop the cached types the old one can resolve, so lookups then go
 * to the new one.
 */
#region Using Directives
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
#endregion

namespace QuanoLix
{
	/// <summary>
	/// Carries an assembly name or path to reload listeners; OnAssemblyReload receives a file path
	/// in it and raises AssemblyReloadEvent with a new one holding the stripped simple name.
	/// </summary>
	public class AlfaAssemblyEventArgs : EventArgs
	{
		readonly string asmName;
		public AlfaAssemblyEventArgs(String anAsmName)
		{
			asmName = anAsmName;
		}

		public string AssemblyName
		{
			get { return asmName; }
		}
	}

	/// <summary>
	/// Caches loaded assemblies by simple name and resolved types by class name, across all
	/// assemblies; the resolve hook is registered by one instance at a time through the static
	/// RunningDomain.
	/// </summary>
	public partial class AlfaAssemblyManager : IDisposable
	{
		/// <summary>
		/// Subfolder of the base directory searched by LoadAssembly and LoadSolutions_Design; being
		/// static, a change affects every instance.
		/// </summary>
		public static string SolutionAssemblyPath = DEFAULT_SOLUTION_PATH;

		public const string DEFAULT_SOLUTION_PATH = "solutions";
		public const string DEVELOPMENT_SOLUTION_PATH = @"..\platform\solutions";
		public const string BUILD_SOLUTION_PATH = @"..\programs\solutions";

		private protected static AppDomain RunningDomain = null;
		/// <summary>
		/// Set only on the instance that added the resolve handler, so Dispose removes the handler
		/// from that instance alone.
		/// </summary>
		private bool ownsResolveHandler;
		public event AlfaAssemblyReloadHandler AssemblyReloadEvent;
		Hashtable assemblies = new Hashtable();
		/// <summary>
		/// Keyed by class name alone, so the same class name from two assemblies shares one entry
		/// and GetClass returns whichever was cached first.
		/// </summary>
		Hashtable types = new Hashtable();

		/// <summary>
		/// Static, so all instances serialize on one lock even though each has its own caches.
		/// </summary>
		private static readonly object LockObject = new object();

		/// <summary>
		/// ClassType : ALFA_ASSEMBLY
		/// </summary>
		public readonly static string CLASS_ALFA_ASSEMBLY = "ALFA_ASSEMBLY";

		public AlfaAssemblyManager()
		{
			// Only one instance at a time hooks AssemblyResolve; later instances share the same
			// static domain and do not add another handler.
			if (RunningDomain == null)
			{
				RunningDomain = AppDomain.CurrentDomain;
				RunningDomain.AssemblyResolve += OnSourceResolveEventHandler;
				ownsResolveHandler = true;
			}
			LogHelper.WriteDebug(LogSubjects.System, "init AlfaAssemblyManager");
		}

		/// <summary>
		/// Clear all content
		/// </summary>
		public void Clear()
		{
			// New tables replace the old ones, so a caller still holding a table from Assemblies
			// or Classes keeps seeing the old contents.
			assemblies = new Hashtable();
			types = new Hashtable();
		}

		public Hashtable Assemblies
		{
			get
			{
				return assemblies;
			}
		}

		public Hashtable Classes
		{
			get
			{
				return types;
			}
		}

		/// <summary>
		/// Load assembly
		/// </summary>
		/// <param name="anAsmName">Name of the assmebly</param>
		/// <returns>Assembly</returns>
		public Assembly GetAssembly(String anAsmName)
		{
			//check if exists in the hastable
			Assembly asm = (Assembly)assemblies[anAsmName];
			// The first cache lookup runs outside the lock, so two callers can both miss; the
			// cache is checked again under the lock before loading.
			if (asm == null)
			{
				lock (LockObject)
				{
					asm = (Assembly)assemblies[anAsmName] ?? LoadAssembly(anAsmName);
					if (asm != null && !assemblies.ContainsKey(anAsmName))
						assemblies.Add(anAsmName, asm);
				}
			}
			return asm;
		}

		/// <summary>
		/// Registers under the simple name, replacing a cached assembly of that name.
		/// </summary>
		public void AddAssembly(Assembly anAsm)
		{
			lock (LockObject)
			{
				string key = anAsm.GetName().Name;
				Assembly oldAsm = (Assembly)assemblies[key];
				if (oldAsm != null)
				{
					assemblies.Remove(key);
					// Keys are collected first and removed afterwards, since changing a Hashtable
					// while enumerating it throws.
					AlfaStrArray keys = new AlfaStrArray(100);
					IDictionaryEnumerator tenum = types.GetEnumerator();
					while (tenum.MoveNext())
					{
						string asm = (string)tenum.Key;
						if (!string.IsNullOrWhiteSpace(asm) && oldAsm.GetType(asm, false) != null)
							keys.Add(asm);
					}
					for (int i = 0; i < keys.Count; i++)
					{
						types.Remove(keys[i]);
					}
				}
				assemblies.Add(key, anAsm);
			}
		}

		/// <summary>
		/// Get object type
		/// </summary>
		public Type GetClass(string anAsmName, string aClassName)
		{
			lock (LockObject)
			{
				// A cache hit is returned whatever anAsmName is.
				Type cType = (Type)types[aClassName];
				if (cType != null) return cType;

				try
				{
					Assembly asm = (Assembly)assemblies[anAsmName];
					if (asm != null)
					{
						// With throwOnError true, a class missing from a cached assembly throws,
						// is logged, and yields null without trying LoadAssembly; this lookup is
						// case-sensitive while the one at 177 ignores case.
						cType = asm.GetType(aClassName, true);
						if (cType != null)
						{
							if (types[aClassName] != null)
								types[aClassName] = cType;
							else
								types.Add(aClassName, cType);
						}
						return cType;
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
					return null;
				}
				// Reached only when anAsmName is not cached; the assembly is loaded, cached and
				// searched.
				try
				{
					Assembly asm = LoadAssembly(anAsmName);
					if (asm != null)
					{
						assemblies.Add(anAsmName, asm);
						cType = asm.GetType(aClassName, true, true);
						if (cType != null)
						{
							if (types[aClassName] != null)
								types[aClassName] = cType;
							else
								types.Add(aClassName, cType);
						}
						return cType;
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
				}
				return null;
			}
		}

		/// <summary>
		/// Reads only assemblies already cached, without loading or locking, and matches the class
		/// name ignoring case; any exception is logged and gives null.
		/// </summary>
		public Type GetDesignTimeClass(string anAsmName, string aClassName)
		{
			try
			{
				Assembly asm = (Assembly)assemblies[anAsmName];
				if (asm == null) return null;

				Type cType = (Type)types[aClassName];
				if (cType != null) return cType;

				cType = asm.GetType(aClassName, true, true);
				if (cType == null) return null;

				types.Add(aClassName, cType);
				return cType;
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
			}
			return null;
		}

		public AlfaStrArray GetAssemblyNamesForDesign()
		{
			lock (LockObject)
			{
				// Copies the keys under the lock, so the caller gets a snapshot.
				return new AlfaStrArray(assemblies.Keys);
			}
		}

		/// <summary>
		/// Loads the assembly through GetAssembly if needed and returns its public types, or an
		/// empty list if it cannot be found.
		/// </summary>
		public List<Type> GetAssemblyTypesForDesign(String anAsmName)
		{
			List<Type> result = new List<Type>();
			Assembly asm = GetAssembly(anAsmName);
			if (asm == null)
			{
				return result;
			}
			Type[] tarr = asm.GetExportedTypes();
			foreach (Type t in tarr)
			{
				result.Add(t);
			}
			return result;
		}

		public void OnAssemblyReload(Object sender, AlfaAssemblyEventArgs e)
		{
			// The simple name comes from the file name, e.g. "bin/Foo.dll" becomes "Foo".
			String asmName = new FileInfo(e.AssemblyName).Name;
			asmName = asmName.Replace(".dll", "");
			lock (LockObject)
			{
				Assembly oldAsm = (Assembly)assemblies[asmName];
				if (oldAsm != null)
				{
					assemblies.Remove(asmName);
					AlfaStrArray keys = new AlfaStrArray(100);
					IDictionaryEnumerator tenum = types.GetEnumerator();
					while (tenum.MoveNext())
					{
						string asm = (string)tenum.Key;
						if (!string.IsNullOrWhiteSpace(asm) && oldAsm.GetType(asm, false) != null)
							keys.Add(asm);
					}
					for (int i = 0; i < keys.Count; i++)
					{
						types.Remove(keys[i]);
					}
				}

				try
				{
					// Reads both the DLL and its PDB as bytes; a failure is logged, the name stays
					// uncached, and the event below is still raised.
					oldAsm = LoadDesignTimeAssembly(e.AssemblyName);
					if (oldAsm != null)
						assemblies.Add(asmName, oldAsm);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
				}
			}
			if (AssemblyReloadEvent != null)
			{
				e = new AlfaAssemblyEventArgs(asmName);
				AssemblyReloadEvent((object)this, e);
			}
		}

		/// <summary>
		/// Reads the whole file into a buffer sized from the stream length; FileShare.Read lets
		/// others read the file meanwhile.
		/// </summary>
		public static byte[] LoadFile(string filename)
		{
			using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] buffer = new byte[fs.Length];
				fs.Read(buffer, 0, buffer.Length);
				return buffer;
			}
		}

		/// <summary>
		/// Load assembly by default.
		/// </summary>
		private Assembly LoadAssembly(String anAsmName)
		{
			// PrideRen and AlfaCore are built into the core assembly, PelleTro is the solution assembly ITPlan.
			if (anAsmName == "PrideRen" || anAsmName == "AlfaCore")
				return typeof(AlfaAssemblyManager).Assembly;
			if (anAsmName == "PelleTro")
				anAsmName = "ITPlan";
			// Assemblies already in the domain win over files, so a loaded simple name is reused.
			AppDomain currentDomain = AppDomain.CurrentDomain;
			Assembly[] assemblies = currentDomain.GetAssemblies();
			for (int i = 0; i < assemblies.Length; i++)
			{
				if (assemblies[i].GetName().Name == anAsmName)
					return assemblies[i];
			}
			Assembly asm = null;
			//Try to load from solutions folder
			String filePath = Path.Combine(currentDomain.BaseDirectory, SolutionAssemblyPath, anAsmName) + ".dll";
			if (File.Exists(filePath))
			{
				asm = Assembly.LoadFrom(filePath);
			}
			else
			{
				//Try to load from base directory
				filePath = Path.Combine(currentDomain.BaseDirectory, anAsmName) + ".dll";
				if (File.Exists(filePath))
				{
					asm = Assembly.LoadFrom(filePath);
				}
			}
			return asm;
		}

		/// <summary>
		/// Load assembly on designtime
		/// </summary>
		/// <returns>Assemlby</returns>
		private Assembly LoadDesignTimeAssembly(String anAsmName)
		{
			// Expects a path to a .dll with a .pdb of the same name beside it; a missing PDB
			// throws from LoadFile.
			AppDomain currentDomain = AppDomain.CurrentDomain;
			var asmFile = anAsmName;
			var asm = LoadFile(asmFile);
			anAsmName = anAsmName.Replace(".dll", ".pdb");
			var pdbFile = anAsmName;
			var pdb = LoadFile(pdbFile);
			return currentDomain.Load(asm, pdb);
		}

		protected Assembly OnSourceResolveEventHandler(Object sender, ResolveEventArgs args)
		{
			// args.Name is a display name such as "Foo, Version=..."; only the text before the
			// first comma is used, so version and culture are ignored.
			String asmName = (args.Name.Split(new char[] { ',' }))[0];
			Assembly asm = GetAssembly(asmName);
			if (asm != null)
				return asm;
			if (asmName == "dtSearchNetApi4_SN")
				asmName = "dtSearchNetApi4";
			// The renamed lookup goes straight to LoadAssembly, so its result is not cached.
			return LoadAssembly(asmName);
		}

		/// <summary>
		/// Loads each DLL in the solution folder from bytes and registers it through AddAssembly.
		/// Returns the full names of those loaded. A failing file is logged and skipped, but an
		/// absent folder throws from GetFiles.
		/// </summary>
		public AlfaStrArray LoadSolutions_Design()
		{
			AlfaStrArray names = new AlfaStrArray();
			AppDomain currentDomain = AppDomain.CurrentDomain;
			DirectoryInfo di = new DirectoryInfo(Path.Combine(currentDomain.BaseDirectory, SolutionAssemblyPath));
			foreach (FileInfo fi in di.GetFiles("*.dll"))
			{
				try
				{
					var byteAssembly = LoadFile(fi.FullName);
					if (byteAssembly != null)
					{
						Assembly loadAssembly = currentDomain.Load(byteAssembly);
						if (loadAssembly != null)
						{
							AddAssembly(loadAssembly);
							names.Add(loadAssembly.FullName);
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.WriteError(LogSubjects.System, "Exception: " + ex.Message, ex);
					continue;
				}
			}
			return names;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// The instance that registered the handler removes it and resets RunningDomain, so a
			// later instance registers the handler again.
			if (RunningDomain != null && ownsResolveHandler)
			{
				try
				{
                    RunningDomain.AssemblyResolve -= OnSourceResolveEventHandler;
                    RunningDomain = null;
                    ownsResolveHandler = false;
				}
				catch (Exception ex)
				{
                    LogHelper.WriteError(LogSubjects.System, ex.Message, ex);
				}
			}
			// Runs on every instance, owner of the handler or not.
			Clear();
		}
		#endregion
	}
}
