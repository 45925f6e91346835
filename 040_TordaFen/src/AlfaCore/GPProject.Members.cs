using System;
using System.IO;
using System.Reflection;

namespace AlfaCore
{
    public partial class GPProject
    {
        private GPImageFiles imageFiles;
        private GPPersonalInfoTopic personalInfoTopic;

        /// <summary>
        /// The pictures used by the project's nodes.
        /// </summary>
        public GPImageFiles ImageFiles
        {
            get
            {
                if (imageFiles == null)
                    imageFiles = new GPImageFiles(this);
                return imageFiles;
            }
        }

        /// <summary>
        /// The personal info topic of the project (the user's personal page).
        /// </summary>
        public GPPersonalInfoTopic PersonalInfoTopic
        {
            get
            {
                if (personalInfoTopic == null)
                    personalInfoTopic = new GPPersonalInfoTopic(this);
                return personalInfoTopic;
            }
        }

        /// <summary>
        /// Writes the default pictures of the guide pages (embedded picture resources of this
        /// assembly) into aPath; existing files are kept.
        /// </summary>
        public static void GetImagesFromResource(string aPath)
        {
            Directory.CreateDirectory(aPath);
            Assembly asm = typeof(GPProject).Assembly;
            foreach (string resName in asm.GetManifestResourceNames())
            {
                if (!GPImageFiles.IsImageAllowed(resName))
                    continue;
                // "Namespace.Folder.picture.png": the file name is the last two parts.
                string withoutExt = Path.GetFileNameWithoutExtension(resName);
                int pos = withoutExt.LastIndexOf('.');
                string fileName = (pos >= 0 ? withoutExt.Substring(pos + 1) : withoutExt) + Path.GetExtension(resName);
                string target = Path.Combine(aPath, fileName);
                if (File.Exists(target))
                    continue;
                using (Stream res = asm.GetManifestResourceStream(resName))
                {
                    if (res == null)
                        continue;
                    using (FileStream file = File.Create(target))
                        res.CopyTo(file);
                }
            }
        }
    }
}
