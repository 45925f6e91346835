/*
 * Handles the file editor view of a property grid. On entering the view, it copies the edited
 * member's file filter onto the view's first "FileSelector" control. On exiting with a positive
 * result, it takes the uploaded files held in that control's UserData and stores each one with a
 * supported image extension as a private icon under a unique name. It then writes the icon name
 * into the grid's LastEditedValue. Both methods return early when the view was not opened by a
 * property grid.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.UIThemes;
using PrideRen;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace ZendeLin.PropGridCodeHandlers
{
    [AlfaClass("EditorHandler")]
    public class PropGridFileUploadHandler : AlfaExecutable
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.AlfaView aView)
        {
            // Only a property-grid activator carries the member attribute that supplies the
            // filter, so any other view is left unchanged.
            if (aView.Activator is not AlfaPresentationPropertyGrid propGrid)
            {
                return;
            }

            string fileFilter = propGrid.CurrentMember.MemberAttribute.FileFilter;

            // With no filter set, the selector keeps its own accepted-file setting.
            if (String.IsNullOrEmpty(fileFilter))
            {
                return;
            }

            // The traversal's first control of type "FileSelector" is the only one that gets the
            // filter.
            AlfaControl aC = aView.TraverseControls().FirstOrDefault(ctrl => ctrl.Type == "FileSelector");
            if (aC != null)
            {
                aC.AcceptFiles = fileFilter;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(AlfaView aView, bool bRes)
        {
            // A false bRes skips all upload processing.
            if (!bRes)
            {
                return;
            }
            // view is defined from database 
            AlfaPresentationPropertyGrid propGrid = aView.Activator as AlfaPresentationPropertyGrid;

            if (propGrid == null)
            {
                return;
            }

            //this is set on control when cunde request is being procesed
            UploadedFilesArray lfUploadFiles = aView.TraverseControls().FirstOrDefault(ctrl => ctrl.Type == "FileSelector")?.UserData as UploadedFilesArray;
            if (lfUploadFiles == null || lfUploadFiles.Count == 0)
            {
                return;
            }

            foreach (UploadedFile lf in lfUploadFiles)
            {
                System.Drawing.Imaging.ImageFormat format = AlfaImage.ParseImageFormat(Path.GetExtension(lf.FileName));

                object iconData = null;


                //get name
                FileInfo fi = new FileInfo(lf.FileName);
                // ".svg" in any letter case is stored as SVG, and every other extension as
                // OriginalImage; for example "logo.PNG" becomes OriginalImage.
                AlfaIconType iconType = AlfaIconType.SVG;
                if (!fi.Extension.Equals(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    iconType = AlfaIconType.OriginalImage;
                }

                // A file whose extension is not in the supported list is skipped without being
                // read.
                if (UIThemeUtility.GetSupportedImageExtensionTypes().Any(s => s.Equals(fi.Extension, StringComparison.OrdinalIgnoreCase)))
                {
                    //get data
                    iconData = File.ReadAllBytes(lf.PhysFilePath);

                    //try to get the same name on database and increment number

                    //resolve name by properties
                    string icoName = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);

                    // The unique name is derived from the file name without its extension, so
                    // "logo.png" gives "logo", paired with the chosen icon type.
                    AlfaIconManager iconman = new AlfaIconManager(this.Cntx.ModelSource);
                    AlfaIcon icon = iconman.AddIcon(iconman.GetUniqueName(icoName, iconType), lf.FileName, iconData, iconType, true, AlfaAccessibility.Private);
                    UIStyleAttributeDictionaryDescriptor style = (UIStyleAttributeDictionaryDescriptor)propGrid.SelectedObject;

                    // return icon name
                    string relStrAValue = icon.Name;
                    // With several uploads, each stored icon overwrites LastEditedValue, so the
                    // grid ends up with the name of the last one.
                    propGrid.LastEditedValue = relStrAValue;
                }
            }

        }
    }
}
