using System;
using System.Collections.Generic;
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
            GPProject prj = new GPProject();
            return prj.GetFromDb(ms, aImgDir) ? prj : null;
        }

        /// <summary>
        /// Reads the current project from the database into this one, its pictures going into
        /// aImgDir; false when no project is stored.
        /// </summary>
        public bool GetFromDb(AlfaModelSource ms, string aImgDir)
        {
            string sXml = GetProjectXml(GetProjectInstance(ms));
            if (sXml == null)
                return false;
            Directory.CreateDirectory(aImgDir);
            GetImagesFromResource(aImgDir);
            WriteImagesToDisk = true;
            ProjectImgDir = aImgDir;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sXml)))
                ReadXml(stream);
            IsLoaded = true;
            return true;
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

        /// <summary>
        /// Every text of the project's nodes that is shown to the user: start pages and start
        /// views (top menu, search field, welcome pane, navigator), all topics and the personal
        /// info topic. Blank texts are left out. Each node's context is its owners' path below
        /// aContext: "type" + aContextSeparator + "name" parts joined by anEntrySeparator.
        /// </summary>
        public List<GPStringForTranslation> GetStringsForTranslationWithContext(string aContext, string anEntrySeparator, string aContextSeparator)
        {
            TranslationWalker walker = new TranslationWalker(anEntrySeparator, aContextSeparator);
            for (int i = 0; i < StartPages.Count; i++)
            {
                GPStartPage page = StartPages[i];
                string pagePath = walker.Child(aContext, "GPStartPage", page.Name);
                walker.AddStartPageBase(pagePath, page);
                if (page.WelcomePane != null)
                {
                    GPWelcomePane pane = page.WelcomePane;
                    string type = walker.Type(pagePath, "GPWelcomePane");
                    walker.Add(type, pane.Name, pane.Name, VocEntryTechInfo.GPWelcomePaneName);
                    walker.Add(type, pane.Name, pane.Description, VocEntryTechInfo.GPWelcomePaneDescription);
                    walker.Add(type, pane.Name, pane.Tooltip, VocEntryTechInfo.GPWelcomePaneToolTip);
                    walker.Add(type, pane.Name, pane.LogoAlt, VocEntryTechInfo.GPWelcomePaneLogoAlt);
                    walker.Add(type, pane.Name, pane.NamePictureAlt, VocEntryTechInfo.GPWelcomePaneNamePictureAlt);
                }
                if (page.Navigator != null)
                    walker.AddNavigatorItems(walker.Child(pagePath, "GPNavigator", page.Navigator.DisplayName), page.Navigator.Items);
            }
            for (int i = 0; i < StartViews.Count; i++)
            {
                GPStartView view = StartViews[i];
                walker.AddStartPageBase(walker.Child(aContext, "GPStartView", view.Name), view);
            }
            GPTopicArray topics = AllTopics.GetTopics();
            for (int i = 0; i < topics.Count; i++)
                walker.AddTopic(aContext, topics[i]);
            walker.AddTopic(aContext, PersonalInfoTopic);
            return walker.Result;
        }

        /// <summary>
        /// Collects the texts; topics shared by several owners are collected once.
        /// </summary>
        private class TranslationWalker
        {
            private readonly string entrySeparator;
            private readonly string contextSeparator;
            private readonly HashSet<GPTopicBase> visitedTopics = new HashSet<GPTopicBase>();

            public readonly List<GPStringForTranslation> Result = new List<GPStringForTranslation>();

            public TranslationWalker(string anEntrySeparator, string aContextSeparator)
            {
                entrySeparator = anEntrySeparator ?? "";
                contextSeparator = aContextSeparator ?? "";
            }

            public string Type(string aPath, string aNodeType)
            {
                return string.IsNullOrEmpty(aPath) ? aNodeType : aPath + entrySeparator + aNodeType;
            }

            public string Child(string aPath, string aNodeType, string aName)
            {
                return Type(aPath, aNodeType) + contextSeparator + aName;
            }

            public void Add(string aContextType, string aContextName, string aText, VocEntryTechInfo aTechInfo)
            {
                if (string.IsNullOrWhiteSpace(aText))
                    return;
                Result.Add(new GPStringForTranslation(aContextType, aContextName ?? "", aText, aTechInfo));
            }

            public void AddStartPageBase(string aPagePath, GPStartPageBase aPage)
            {
                if (aPage.TopMenu != null)
                    AddTopMenuItems(Type(aPagePath, "GPTopMenu"), aPage.TopMenu.Items);
                if (aPage.SearchField != null)
                {
                    string type = Type(aPagePath, "GPSearch");
                    Add(type, aPage.SearchField.DisplayName, aPage.SearchField.Text, VocEntryTechInfo.GPSearchText);
                    Add(type, aPage.SearchField.DisplayName, aPage.SearchField.Tooltip, VocEntryTechInfo.GPSearchTooltip);
                }
            }

            private void AddTopMenuItems(string aParentPath, GPTopMenuItemArray anItems)
            {
                for (int i = 0; i < anItems.Count; i++)
                {
                    GPTopMenuItem item = anItems[i];
                    Add(Type(aParentPath, "GPTopMenuItem"), item.Text, item.Text, VocEntryTechInfo.GPLinkText);
                    AddTopMenuItems(Child(aParentPath, "GPTopMenuItem", item.Text), item.Items);
                }
            }

            public void AddNavigatorItems(string aParentPath, GPNavigatorItemArray anItems)
            {
                for (int i = 0; i < anItems.Count; i++)
                {
                    GPNavigatorItem item = anItems[i] as GPNavigatorItem;
                    if (item != null)
                    {
                        Add(Type(aParentPath, "GPNavigatorItem"), item.Text, item.Text, VocEntryTechInfo.GPNavigatorItemText);
                        string itemPath = Child(aParentPath, "GPNavigatorItem", item.Text);
                        AddNavigatorItems(itemPath, item.Items);
                        for (int j = 0; j < item.Topics.Count; j++)
                            AddTopic(itemPath, item.Topics[j]);
                    }
                    else
                    {
                        GPLink link = anItems[i] as GPLink;
                        if (link != null)
                            Add(Type(aParentPath, link.GetType().Name), link.Text, link.Text, VocEntryTechInfo.GPLinkText);
                    }
                }
            }

            public void AddTopic(string aParentPath, GPTopicBase aTopic)
            {
                if (aTopic == null || !visitedTopics.Add(aTopic))
                    return;
                bool bPersonal = aTopic is GPPersonalInfoTopic;
                string type = Type(aParentPath, bPersonal ? "GPPersonalInfoTopic" : "GPTopic");
                Add(type, aTopic.Name, aTopic.Header, bPersonal ? VocEntryTechInfo.GPPersonalInfoTopicHeader : VocEntryTechInfo.GPTopicHeader);
                Add(type, aTopic.Name, aTopic.TopicText, bPersonal ? VocEntryTechInfo.GPPersonalInfoTopicText : VocEntryTechInfo.GPTopicText);
                Add(type, aTopic.Name, aTopic.PictureAlt, VocEntryTechInfo.GPTopicPictureAlt);

                string topicPath = Child(aParentPath, bPersonal ? "GPPersonalInfoTopic" : "GPTopic", aTopic.Name);
                GPTopic topic = aTopic as GPTopic;
                if (topic != null)
                {
                    for (int i = 0; i < topic.Links.Count; i++)
                        Add(Type(topicPath, topic.Links[i].GetType().Name), topic.Links[i].Text, topic.Links[i].Text, VocEntryTechInfo.GPLinkText);
                    for (int i = 0; i < topic.Topics.Count; i++)
                        AddTopic(topicPath, topic.Topics[i]);
                }
                GPPersonalInfoTopic personal = aTopic as GPPersonalInfoTopic;
                if (personal != null)
                {
                    for (int i = 0; i < personal.Links.Count; i++)
                        Add(Type(topicPath, "GPPersonalInfoLink"), personal.Links[i].Text, personal.Links[i].Text, VocEntryTechInfo.GPLinkText);
                }
            }
        }
    }
}
