using System;
using System.IO;
using System.Web;

namespace TelbeVo
{
    /***
     * El directorio para el proyecto
     * -Runtime
     *  -Logs       Directorio para los ficheros log (si aplica)
     *  -Images     Donde se colocan las imagenes (cuando se necesiten saber los paths)
     *  -Tmp        directorio temporal
     * 
     */
    public class WebDirectory
    {
        /// <summary>
        /// Runtime contains Logs, Images and Tmp, and Tmp contains Download and Preview.
        /// </summary>
        public const string RuntimeDirName = "Runtime";
        public const string DownloadDirName = "Download";
        public const string Scripts = "js";
        public const string Styles = "css";
        public const string WebAssemblyName = "SolnoLor";

        public static string PhysicalBasePath
        {
            get
            {
                // Physical root folder of the running application domain.
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        //Directorio que contiene todos los subdirectrios para el deploy
        public static string RuntimeDirectoryPath
        {
            // Relative URL form with a trailing slash, for building web paths rather than file
            // paths.
            get { return RuntimeDirName + "/"; }
        }

        public static string RuntimeDirectoryPhysicalPath
        {
            get { return Path.Combine(PhysicalBasePath, RuntimeDirName); }
        }

        public static string LogPath
        {
            get { return Path.Combine(RuntimeDirectoryPhysicalPath, "Logs"); }
        }

        public static string RuntimeImagesPhysicalPath
        {
            get { return Path.Combine(RuntimeDirectoryPhysicalPath, "Images"); }
        }

        public static string TmpDirectoryPhysicalPath
        {
            get { return Path.Combine(RuntimeDirectoryPhysicalPath, "Tmp"); }
        }

        public static string DownloadDirectoryPhysicalPath
        {
            // Downloads and previews live under Tmp, not directly under Runtime.
            get { return Path.Combine(TmpDirectoryPhysicalPath, "Download"); }
        }

        public static string PreviewDirectoryPhysicalPath
        {
            get { return Path.Combine(TmpDirectoryPhysicalPath, "Preview"); }
        }

        public const string FileExportHandlerSuppresContentDispositionParam = "FEH_SuupresDispositionParam";
    }
}
