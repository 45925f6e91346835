using System;
using System.IO;
using System.Reflection;
using System.Text;
using QuanoLix;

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

        /// <summary>
        /// The class whose one instance holds the current (runtime) guide pages project as xml in
        /// its text property PROJECT. The name is this project's choice, beside
        /// GuidePagesManager.DesignClassName, which holds the design projects.
        /// </summary>
        public const string RuntimeClassName = "ALFA_GP_PROJECT";

        /// <summary>
        /// The instance that stores the current project, or null when its class or its row is missing.
        /// </summary>
        public static AlfaInstance GetProjectInstance(AlfaModelSource ms)
        {
            if (ms.FindClassByName(RuntimeClassName) == null)
                return null;
            AlfaDataSet ds = ms.GetDataSet(new AlfaSql(RuntimeClassName, "PROJECT"));
            if (ds == null || ds.Count == 0)
                return null;
            return ms.GetActualInstance(ds[0].Reference);
        }

        /// <summary>
        /// True when the database holds a current project with a non-blank xml definition.
        /// </summary>
        public static bool IsProjectDefinedInDB(AlfaModelSource ms)
        {
            return GetProjectXml(GetProjectInstance(ms)) != null;
        }

        private static string GetProjectXml(AlfaInstance inst)
        {
            if (inst == null)
                return null;
            AlfaTextValue xml = inst.GetValue("PROJECT") as AlfaTextValue;
            if (xml == null || !xml.Defined() || xml.Datum.Trim() == "")
                return null;
            return xml.Datum;
        }

        /// <summary>
        /// Reads the current project from the database, its pictures going into aImgDir; null when
        /// no project is stored.
        /// </summary>
        private static GPProject ReadFromDb(AlfaModelSource ms, string aImgDir)
        {
            string sXml = GetProjectXml(GetProjectInstance(ms));
            if (sXml == null)
                return null;
            GPProject prj = new GPProject();
            Directory.CreateDirectory(aImgDir);
            GetImagesFromResource(aImgDir);
            prj.WriteImagesToDisk = true;
            prj.ProjectImgDir = aImgDir;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sXml)))
                prj.ReadXml(stream);
            prj.IsLoaded = true;
            return prj;
        }

        /// <summary>
        /// Reads the current project with its pictures in its own design picture folder (the
        /// caller deletes ProjectImgDir and disposes it); null when no project is stored.
        /// </summary>
        public static GPProject GetProjectFromDb(AlfaModelSource ms)
        {
            GPProject prj = new GPProject();
            return ReadFromDb(ms, prj.DesignImgDirectoryPath);
        }

        /// <summary>
        /// Reads the current project for the running application: its pictures go into the
        /// runtime picture folder (AlfaRunTimeEnv.GPPicturesPhysPath); null when no project is stored.
        /// </summary>
        public static GPProject GetProjectFromDbForRuntime(AlfaModelSource ms)
        {
            return ReadFromDb(ms, AlfaRunTimeEnv.GPPicturesPhysPath);
        }

        /// <summary>
        /// Writes this project as the current project (the xml in PROJECT of the one instance of
        /// RuntimeClassName; the instance is created on the first upload).
        /// </summary>
        public void UploadToDatabase(AlfaModelSource ms)
        {
            AlfaClass cls = ms.FindClassByName(RuntimeClassName);
            if (cls == null)
                throw new AlfaCoreException(String.Format(Tr.Translate("Class {0} has not been found"), RuntimeClassName));

            AlfaInstance inst = GetProjectInstance(ms);
            if (inst == null)
                inst = ms.CreateInstance(cls);
            else
                inst = ms.GetInstanceForUpdate(inst.Reference);

            string sXml;
            using (MemoryStream stream = new MemoryStream(1024))
            {
                AlfaXmlWriter writer = new AlfaXmlWriter(stream, Encoding.UTF8);
                WriteXml(writer);
                writer.Flush();
                stream.Position = 0;
                sXml = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
            inst.PutValue("PROJECT", sXml);
            bChanged = false;
        }

        /// <summary>
        /// The page the profile starts on: the start page named by its GuidePage, else the start
        /// view of that name; null when the profile names none. aProject null stands for the
        /// main runtime project of the model source.
        /// </summary>
        public static GPStartPageBase GetStartPageByProfile(AlfaModelSource ms, AlfaUserProfile aProfile, GPProject aProject)
        {
            if (aProject == null)
                aProject = ms.GPManager.MainRuntimeProject;
            if (aProfile == null || aProject == null || string.IsNullOrEmpty(aProfile.GuidePage))
                return null;
            GPStartPage page = aProject.StartPages.FindByName(aProfile.GuidePage);
            if (page != null)
                return page;
            return aProject.GetViewByName(aProfile.GuidePage);
        }
    }
}
