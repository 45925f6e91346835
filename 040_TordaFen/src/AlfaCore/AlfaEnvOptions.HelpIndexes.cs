using System;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaEnvOptions
    {
        private AlfaStrArray helpIndexes = new AlfaStrArray();

        /// <summary>
        /// The help index names the designers offer (HTML pages of the solution help, relative to
        /// the help file's folder); empty until CreateHelpIndexes has run.
        /// </summary>
        public AlfaStrArray HelpIndexArray
        {
            get { return helpIndexes; }
        }

        /// <summary>
        /// Fills HelpIndexArray with the .htm/.html pages found in the folder of HelpFile and
        /// below it, sorted; a help file without a local folder gives none.
        /// </summary>
        public void CreateHelpIndexes()
        {
            AlfaStrArray indexes = new AlfaStrArray();
            string dir = HelpFile.Trim();
            if (dir != "" && !Directory.Exists(dir))
                dir = Path.GetDirectoryName(dir);
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.htm*", SearchOption.AllDirectories))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == ".htm" || ext == ".html")
                        indexes.Add(file.Substring(dir.Length).TrimStart('\\', '/').Replace('\\', '/'));
                }
                indexes.Sort();
            }
            helpIndexes = indexes;
        }
    }
}
