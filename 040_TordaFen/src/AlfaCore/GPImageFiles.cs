using System;
using System.Collections.Generic;
using System.IO;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// The pictures used by a guide pages project. A picture is kept in the project's design
    /// picture folder under its source name; every node that shows it registers once, and the
    /// file goes when the last user releases it.
    /// </summary>
    public class GPImageFiles
    {
        private static readonly string[] allowedExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".svg", ".ico" };

        private readonly GPProject project;
        private readonly Dictionary<string, int> users = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public GPImageFiles(GPProject aProject)
        {
            project = aProject;
        }

        /// <summary>
        /// True when the file name has the extension of a picture format the pages can show.
        /// </summary>
        public static bool IsImageAllowed(string aFileName)
        {
            if (string.IsNullOrEmpty(aFileName))
                return false;
            string ext = Path.GetExtension(aFileName).ToLowerInvariant();
            return Array.IndexOf(allowedExtensions, ext) >= 0;
        }

        /// <summary>
        /// Copies the picture file into the design picture folder (under a new name when a
        /// different picture already has that name) and registers it. Returns its source name.
        /// </summary>
        public string AddImage(string aFileName)
        {
            if (!IsImageAllowed(aFileName))
                throw new AlfaSolutionException(Tr.Translate("The file is not an allowed picture: ") + aFileName);

            string dir = project.DesignImgDirectoryPath;
            Directory.CreateDirectory(dir);

            string baseName = Path.GetFileNameWithoutExtension(aFileName);
            string ext = Path.GetExtension(aFileName);
            string source = baseName + ext;
            string target = Path.Combine(dir, source);
            int i = 1;
            while (File.Exists(target) && !string.Equals(Path.GetFullPath(target), Path.GetFullPath(aFileName), StringComparison.OrdinalIgnoreCase))
            {
                source = baseName + "_" + i + ext;
                target = Path.Combine(dir, source);
                i++;
            }
            if (!File.Exists(target))
                File.Copy(aFileName, target);

            AddImageFromImgSource(source);
            project.Changed = true;
            return source;
        }

        /// <summary>
        /// Registers one more user of a picture that is already stored (e.g. read with the project).
        /// </summary>
        public void AddImageFromImgSource(string aSource)
        {
            if (string.IsNullOrEmpty(aSource))
                return;
            int count;
            users.TryGetValue(aSource, out count);
            users[aSource] = count + 1;
        }

        /// <summary>
        /// Releases one user of the picture; the last one removes it and deletes its design file.
        /// </summary>
        public void RemoveImage(string aSource)
        {
            int count;
            if (string.IsNullOrEmpty(aSource) || !users.TryGetValue(aSource, out count))
                return;
            if (count > 1)
            {
                users[aSource] = count - 1;
                return;
            }
            users.Remove(aSource);
            project.Changed = true;
            string file = Path.Combine(project.DesignImgDirectoryPath, aSource);
            if (File.Exists(file))
                File.Delete(file);
        }
    }
}
