/*
 * Runs two calls of the embedded browser component inside a fresh, collectible AssemblyLoadContext
 * per call and then drives that context to unload. Each public ALC_ method calls a NoInlining
 * Execute_ worker. The worker takes the directory of the executing assembly, creates the context,
 * loads the browser assembly and its EO dependencies from that directory, invokes the static
 * GetInterface to get an IObveVo, forwards the call and requests Unload. Only a WeakReference to
 * the context leaves the worker, so the caller can force garbage collections until it dies and log
 * whether unloading succeeded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using QuanoLix.Logging;
using ObveVo;

namespace QuanoLix.ALC
{
    public class ExecuteViaAssemblyLoadContext
    {
        /// <summary>
        /// Directory the four DLLs are loaded from; Initialize sets it and leaves it unchanged when
        /// that directory cannot be determined.
        /// </summary>
        private static string _sPath = "";

        public static void Initialize()
        {
            //Assmbly'nin çalıştığı klasör kim ise, onu alıyoruz 
            string? basePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (String.IsNullOrWhiteSpace(basePath))
            {
                return;
            }
            _sPath = basePath;
        }

        public static Size ALC_EnsureReasonableSnapshotSize(Size aSnapshotSize)
        {
            Size rtn = Execute_EnsureReasonableSnapshotSize(aSnapshotSize, out WeakReference alcWeakRef);
            UnLoadAssemblyfromALC(alcWeakRef);
            // !IsAlive is true when the context was collected within the ten rounds of
            // UnLoadAssemblyfromALC.
            LogHelper.WriteDebug(LogSubjects.REST, $"Unload success (ALC_EnsureReasonableSnapshotSize) : {!alcWeakRef.IsAlive}", null, false);
            return rtn;
        }

        public static Image ALC_GetHtmlAsImage(string html, Func<Size> aPredefinedSize,
            ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource,
            string aValidationToken)
        {
            Image iml = Execute_GetHtmlAsImage(html, aPredefinedSize, anAdjustableContainerIds, aResolverSource, aValidationToken, out WeakReference alcWeakRef);
            UnLoadAssemblyfromALC(alcWeakRef);
            LogHelper.WriteDebug(LogSubjects.REST, $"Unload success (ALC_GetHtmlAsImage) : {!alcWeakRef.IsAlive}", null, false);
            return iml;
        }

        private static void UnLoadAssemblyfromALC(WeakReference alcWeakRef)
        {
            // Runs at most ten collect-and-finalize rounds and stops as soon as the context is
            // unreachable; unloading completes only once the context and its assemblies lose every
            // strong reference.
            for (int i = 0; alcWeakRef.IsAlive && (i < 10); i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// NoInlining keeps myAlc, the loaded assembly and the interface object in this frame, so
        /// once it returns no caller local still roots the context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Size Execute_EnsureReasonableSnapshotSize(Size aSnapshotSize, out WeakReference alcWeakRef)
        {
            Initialize();
            AssemblyLoadContextPlugin myAlc = new AssemblyLoadContextPlugin(_sPath);
            alcWeakRef = new WeakReference(myAlc);
            Assembly browserAssemblyInAlc = LoadAdditionalAssembles(myAlc);
            MethodInfo? method = browserAssemblyInAlc.GetType("QuanoLix.Browser.AlfaInternalWebBrowser")?.GetMethod("GetInterface",
                BindingFlags.Public | BindingFlags.Static);

            // If the type or the method is not found, method is null, so i is null and the next
            // call throws NullReferenceException.
            IObveVo i = (IObveVo)method?.Invoke(null, null);
            Size outputVal = i.EnsureReasonableSnapshotSize(aSnapshotSize);

            // Unload only starts unloading; the collections in UnLoadAssemblyfromALC finish it.
            myAlc.Unload();

            return outputVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Image Execute_GetHtmlAsImage(string html, Func<Size> aPredefinedSize,
            ICollection<string> anAdjustableContainerIds, IInternalBrowserUrlResolverSource aResolverSource,
            string aValidationToken, out WeakReference alcWeakRef)
        {
            Initialize();
            AssemblyLoadContextPlugin myAlc = new AssemblyLoadContextPlugin(_sPath);
            alcWeakRef = new WeakReference(myAlc);
            Assembly browserAssemblyInAlc = LoadAdditionalAssembles(myAlc);
            MethodInfo? method = browserAssemblyInAlc.GetType("QuanoLix.Browser.AlfaInternalWebBrowser")?.GetMethod("GetInterface",
                BindingFlags.Public | BindingFlags.Static);

            IObveVo i = (IObveVo)method?.Invoke(null, null);
            Image outputVal;
            // The finally block requests unload even when rendering throws.
            try
            {
                outputVal = i.GetHtmlAsImage(html, aPredefinedSize, anAdjustableContainerIds, aResolverSource, aValidationToken);
            }
            finally
            {
                myAlc.Unload();
            }

            return outputVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Assembly LoadAdditionalAssembles(AssemblyLoadContextPlugin alc)
        {
            // The browser assembly is loaded first and returned; the three EO libraries go into
            // the same context explicitly because Load only looks in the default context.
            string path = System.IO.Path.Combine(_sPath, "QuanoLix.InternalWebBrowser.dll");
            Assembly a = alc.LoadFromAssemblyPath(path);
            // EO tarafı burada
            path = System.IO.Path.Combine(_sPath, "EO.WebBrowser.dll");
            alc.LoadFromAssemblyPath(path);
            path = System.IO.Path.Combine(_sPath, "EO.WebEngine.dll");
            alc.LoadFromAssemblyPath(path);
            path = System.IO.Path.Combine(_sPath, "EO.Base.dll");
            alc.LoadFromAssemblyPath(path);
            return a;
        }
    }
}
