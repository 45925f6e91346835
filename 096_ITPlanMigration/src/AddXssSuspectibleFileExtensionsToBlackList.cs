/*
 * Blacklists three file extensions in the model's file-extension lists. Only if that changed the
 * lists, it stores the whole lists object as UTF-8 XML in the FileExtensionLists XML object
 * definition. When the view manager has no such definition, one is first created as a private,
 * cached object in the Administration group; the definition is then marked changed and saved.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ITPlanMigration
{
    [AlfaClass("ScriptHandler")]
    public class AddXssSuspectibleFileExtensionsToBlackList : AlfaExecutable
    {
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
        public void Do(AlfaMMDesignHelper aHelper)
        {
            string[] extensionsArr = new string[] { ".wsdl", ".html", ".svg" };
            AlfaModelSource ms = Cntx.ModelSource;
            FileExtensionLists fileExtensionsTechLists = DownloadManager.GetFileExtensionList(ms);
            bool updateRequired = false;
            foreach (string extension in extensionsArr)
            {
                // The |= keeps the flag true once any extension reports a change, and
                // AddToBlackList is still called for every extension.
                updateRequired |= fileExtensionsTechLists.AddToBlackList(extension);
            }

            if (!updateRequired)
                return;

            AlfaViewManager viewManager = ms.ViewManager;
            AlfaXmlObject defFreema = (AlfaXmlObject)viewManager.GetXmlObjectDef("FileExtensionLists");
            if (defFreema == null)
            {
                defFreema = new AlfaXmlObject()
                {
                    Name = "FileExtensionLists",
                    Accessibility = AlfaAccessibility.Private,
                    Group = "Administration",
                    CachedDef = true,
                    Visibility = default(Visibility)
                };
                // The definition is registered before its XmlDef is set; its content is filled in
                // and saved below.
                viewManager.AddObject(defFreema);
            }

            string fileExtensionListAsXml = XmlSerializableUtils.SerializeToXml(fileExtensionsTechLists, Encoding.UTF8);
            defFreema.XmlDef = fileExtensionListAsXml;
            defFreema.Changed = true;
            viewManager.SaveIntoDatabase(defFreema);
        }
    }
}
