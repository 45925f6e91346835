/*
 * Supplies the property grid's editing and painting for model objects. EditValue picks an editor
 * type from the member attribute's editor kind, builds it by reflection with the shared model
 * source, and fills in its service, descriptor, property and starting value. It then shows the
 * editor as a drop-down or a modal dialog and decides whether the edited value replaces the old
 * one. File and folder kinds use standard dialogs instead. PaintValue and its helper draw a 16x16
 * icon for icon-valued properties. A second class is an icon selector whose gallery list is filled
 * from a fixed array of icon types.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace BellaTra
{
    // Provides the UI for edit Objtypes 
    //-------------------------------------------------------------------
    public class AlfaUIEditor : System.Drawing.Design.UITypeEditor
    {
        // Workspace 
        private AlfaModelSource ms;

        //-------------------------------------------------------------------
        public AlfaUIEditor(AlfaModelSource aMS)
        {
            // The model source is kept for the whole editor's life: every editor built by
            // CreateEditor receives it, and SelectQueryBaseClass asks it for class names.
            ms = aMS;
        }

        //-------------------------------------------------------------------
        private AlfaIDEditor CreateEditor(Type anEditorType)
        {
            // The editor type needs a public constructor taking exactly one AlfaModelSource;
            // otherwise GetConstructor returns null and Invoke throws a NullReferenceException.
            // The cast requires the created object to be an AlfaIDEditor.
            return (AlfaIDEditor)anEditorType.GetConstructor(new Type[] { typeof(AlfaModelSource) }).Invoke(new object[] { ms });
        }

        //-------------------------------------------------------------------
        private AlfaIDEditor CreateEditor(Type anEditorType, string aClassName)
        {
            // Same reflection path, but the type needs a constructor taking (AlfaModelSource,
            // string), and the class name is passed as the second argument.
            return (AlfaIDEditor)anEditorType.GetConstructor(new Type[] { typeof(AlfaModelSource), typeof(string) }).Invoke(new object[] { ms, aClassName});
        }

        // Edit the taret value
        //-------------------------------------------------------------------
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext cntx, IServiceProvider sp, object val)
        {
            // Instance and property descriptor are cast directly, so a context that carries other
            // types throws InvalidCastException here rather than returning the value.
            AlfaObjDescriptor ad = (AlfaObjDescriptor)cntx.Instance;
            AlfaObjPropDescriptor pd  = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;
            // Without the editor service no drop-down or dialog can be shown, so the checks below
            // return the value unchanged.
            IWindowsFormsEditorService wfs = (IWindowsFormsEditorService)sp.GetService(typeof(IWindowsFormsEditorService));

            // no editor found
            if (pd == null)
                return val;

            // No editor found
            if (wfs == null)
                return val;

            // Get Editorclass
            Type et = null;
            
            // Member descriptors with an attribute choose their editor by DesignEditorType; any
            // other descriptor goes to the else branch.
            if (pd is AlfaMemberDescriptor md && md.MemberAttribute != null)
            {
                // A read-only member gets an editor only for the TextEditor kind; every other kind
                // leaves et null, and the value comes back unchanged.
                if (!pd.IsReadOnly || md.MemberAttribute.DesignEditorType == AlfaPropGridEditorTypes.TextEditor)
                {
                    // Type of editor
                    switch (md.MemberAttribute.DesignEditorType)
                    {
                        // Type.GetType with a "Namespace.Type,Assembly" string resolves at run
                        // time and returns null if the type or assembly cannot be found; a null
                        // type then ends the edit with the old value.
                        case AlfaPropGridEditorTypes.TextEditor: et = Type.GetType("BellaTra.AlfaPropGridTextEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.AQLEditorNoInstruction: et = Type.GetType("BellaTra.AlfaSqlBuilderDbViewExDlg,BellaTra"); break;
                        case AlfaPropGridEditorTypes.AQLEditor: et = Type.GetType("BellaTra.AlfaSqlBuilderExDlg,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SQLEditor: et = Type.GetType("BellaTra.AlfaNativeSqlDlg,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SQLEditorNoInstructions: et = Type.GetType("BellaTra.SqlTextEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.MMTagEditor: et = Type.GetType("AlfaDesign.MMTagEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.MMWorkspaceSelector: et = Type.GetType("AlfaDesign.MMWorkspaceSelector,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.PropTypeInfoEditor: et = Type.GetType("AlfaDesign.AlfaDTypeInfoEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.PropAnonymInfoEditor: et = Type.GetType("AlfaDesign.AlfaPropAnonymInfoEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.PropAutoTrInfoEditor: et = Type.GetType("AlfaDesign.AlfaPropAutoTrInfoEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.SelectIconDlg: et = Type.GetType("BellaTra.AlfaPropGridSelectIconEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SelectLargeIconDlg: et = Type.GetType("BellaTra.AlfaPropGridSelectLargeIconEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SelectFreeIconDlg: et = Type.GetType("BellaTra.AlfaPropGridSelectFreeIconEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SelectOriginalImagesDlg: et = Type.GetType("BellaTra.AlfaPropGridSelectOriginalImageEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.SelectSvgImagesDlg: et = Type.GetType("BellaTra.AlfaPropGridSelectSVGImageEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.IconSelector: et = Type.GetType("BellaTra.AlfaPropGridIconSelector,BellaTra"); break;
                        case AlfaPropGridEditorTypes.CheckObjectsDlg: et = Type.GetType("AlfaDesign.AlfaCheckObjectsDlg,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.CheckObjectsWithSortDlg: et = Type.GetType("AlfaDesign.AlfaCheckObjectsWithSortDlg,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.OrderObjectsDlg: et = Type.GetType("AlfaDesign.AlfaOrderObjectsDlg,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.ValueEditor: et = Type.GetType("BellaTra.AlfaPropGridValueEditor,BellaTra"); break;
                        case AlfaPropGridEditorTypes.ByteEnumEditor: et = Type.GetType("AlfaDesign.ByteEnumEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.FontNameEditor: et = Type.GetType("BellaTra.PropGridFontSelector,BellaTra"); break;
                        case AlfaPropGridEditorTypes.NameValueEditor: et = Type.GetType("AlfaDesign.AlfaNameValueEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.ControlSourceEditor: et = Type.GetType("AlfaDesign.AlfaControlSourceEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.ViewSourceEditor: et = Type.GetType("AlfaDesign.AlfaViewSourceEditor,AlfaDesign"); break;
                        // The two dialog kinds are markers: these types are never built by
                        // CreateEditor but handled by SelectOpenFile and SelectFolderBrowser
                        // below.
                        case AlfaPropGridEditorTypes.OpenFileDialog: et = typeof(OpenFileDialog); break;
                        case AlfaPropGridEditorTypes.FolderBrowserDialog: et = typeof(FolderBrowserDialog); break;
                        case AlfaPropGridEditorTypes.CollectionEditor: et = Type.GetType("BellaTra.AlfaCollectionEditor,BellaTra"); break;
                        // For Custom, the assembly-qualified type name is read from the
                        // attribute's EditorWin string.
                        case AlfaPropGridEditorTypes.Custom: et = Type.GetType(((AlfaMemberDescriptor)pd as AlfaMemberDescriptor).MemberAttribute.EditorWin); break;
                        case AlfaPropGridEditorTypes.ConditionUseEditor: et = Type.GetType("AlfaDesign.AlfaConditionUseEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.ConditionsUseEditor: et = Type.GetType("AlfaDesign.AlfaConditionsUseEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.ClassLocalSettingsEditor: et = Type.GetType("AlfaDesign.AlfaClassLocalSettingsEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.LicenseTemplateParameterEditor: et = Type.GetType("AlfaDesign.AlfaLicenseTemplateParametersEditor,AlfaDesign"); break;
                        case AlfaPropGridEditorTypes.PropGroupSelector: et = Type.GetType("BellaTra.PropGridGroupSelector,BellaTra"); break;
                        // Any kind not listed uses the Type object stored in the attribute's
                        // EditorType, which may be null.
                        default: et = md.MemberAttribute.EditorType; break;
                    }
                }
            }
            // Suche EditorenArt
            else if (!pd.IsReadOnly)
                et = Type.GetType("BellaTra.AlfaPropGridMethodEditor,BellaTra");
                
            // No editor found
            if (et == null)
                return val;

            string objClassName;
            // File selection returns straight away with the chosen path, or with the old value if
            // the dialog is not confirmed; val must be a string or null for this cast.
            if (et == typeof(OpenFileDialog))
            {
                string path = (string)val;
                if (SelectOpenFile(pd, ref path))
                {
                    return path;
                }
                
                return val;
            }

            if (et == typeof(FolderBrowserDialog))
            {
                string path = (string)val;
                // Same pattern for folders: the chosen folder on OK, otherwise the old value.
                if (SelectFolderBrowser(pd, ref path))
                {
                    return path;
                }

                return val;
            }

            // For the query editors an empty value is first seeded by choosing a base class.
            // Example: val is "" and the user picks "Customer", so val becomes "BRIRITOR_QUERY_500
            // FIND Customer" before the editor opens. If that choice is cancelled the editor still
            // opens with the empty value.
            if (et == Type.GetType("BellaTra.AlfaSqlBuilderExDlg,BellaTra"))
            {
                string path = (string)val;
                if (string.IsNullOrWhiteSpace(path) && this.SelectQueryBaseClass(pd, ref path))
                {
                    val = path;
                }
            }
            else if (et == Type.GetType("BellaTra.AlfaSqlBuilderDbViewExDlg,BellaTra"))
            {
                string path = (string)val;
                if (string.IsNullOrWhiteSpace(path) && this.SelectQueryBaseClass(pd, ref path))
                {
                    val = path;
                }
            }

            // The class name stays empty unless the edited object is a class or a class-settings
            // object; it only reaches editors built with the two-argument constructor.
            objClassName = "";
            if (ad.BaseObject is AlfaClass)
            {
                objClassName = ((AlfaClass)ad.BaseObject).Name; 
            }

            if (ad.BaseObject is AlfaClassSettings)
            {
                objClassName = ((AlfaClassSettings)ad.BaseObject).ClassName; 
            }

            // Editor erzeugen
            AlfaIDEditor ed = null;
            // These three property names use the two-argument constructor, so their editor types
            // must provide the (AlfaModelSource, string) constructor.
            if (pd.Name == "PropertyAnonymization" || pd.Name == "PropertyAutomatedTranslation")
            {
                ed = (AlfaIDEditor) CreateEditor(et, objClassName);
            }
            else if (pd.Name == "NewObjectButtonView") 
            {
                ed = (AlfaIDEditor) CreateEditor(et, objClassName);
            }
            else 
            {
                ed = (AlfaIDEditor) CreateEditor(et);
            }

            // Defaults setzen
            if (ed == null)
                return val;

            // All four values are set before the editor is shown, so it starts with the service,
            // the owning descriptor, the property and the current value.
            ed.Service = wfs;
            ed.Descriptor = ad;
            ed.Property = pd;
            ed.EditValue = val;

            // Readonly property editor
            if (!pd.IsEditable)
                ed.ReadOnly = true;

            // Property show 
            AlfaMemberDescriptor md3 = pd as AlfaMemberDescriptor;
            // Member descriptors are shown according to EditStyle; other descriptors skip to the
            // method-descriptor check near the end.
            if (md3 != null)
            {
                // The comparison with "DropDown" is exact and case-sensitive; any other style,
                // including null, shows the editor as a modal dialog, which then must be a Form.
                if (md3.MemberAttribute.EditStyle == "DropDown")
                {
                    // A drop-down gives no dialog result, so whatever value the editor holds
                    // afterwards goes straight to the ownership check and is returned.
                    wfs.DropDownControl((Control)ed);
                }
                else
                {
                    DialogResult dr = wfs.ShowDialog((Form)ed);

                    // Hat sich der Wert des Arrays geändert??
                    try
                    {
                        // A string array edited into an ArrayList counts as unchanged when both
                        // have the same count and equal elements in order, ignoring case. Example:
                        // ["A","b"] against ["a","B"] returns the original array, so a case-only
                        // change is not applied.
                        if (ed.EditValue is System.Collections.ArrayList && val is AlfaStrArray)
                        {
                            AlfaStrArray arrOrg = (AlfaStrArray)val;
                            System.Collections.ArrayList arrNew = (System.Collections.ArrayList)ed.EditValue;
                            if (arrOrg.Count == arrNew.Count)
                            {
                                bool eqCont = true;
                                for (int i = 0; i < arrNew.Count; i++)
                                {
                                    if (!String.Equals(arrOrg[i], (string)arrNew[i], StringComparison.OrdinalIgnoreCase))
                                    {
                                        eqCont = false;
                                        break;
                                    }
                                }

                                if (eqCont)
                                    return val;
                            }
                        }
                    }
                    catch (Exception exa)
                    {
                        // Any failure while comparing, such as an element that is not a string, is
                        // only logged, and the general comparison below decides.
                        LogHelper.WriteDebug(LogSubjects.General, exa.Message, exa);
                    }

                    // Wenn die Werte identisch sind
                    if (Equals(val, ed.EditValue))
                    {
                        // When the value compares equal through object.Equals, the original is
                        // returned whatever button closed the dialog.
                        dr = DialogResult.Cancel;
                        return val;
                    }

                    // Veränderung durchführen ?
                    if (dr != DialogResult.OK)
                    {
                        // A changed value is applied only when the dialog ends with OK; any other
                        // result keeps the old value.
                        return val;
                    }
                }

                // Ownerhandling
                if (ad.OwnsValue(md3))
                {
                    // When the descriptor owns this member, it raises its change event with the
                    // old and new value before the new value is returned; otherwise no event is
                    // raised here.
                    ad.CallOnMemberChangeEvent(pd, val, ed.EditValue);
                    return ed.EditValue;
                }
            }

            if (pd is AlfaMethodDescriptor)
            {
                // Method descriptors are shown as a drop-down, matching the DropDown style
                // GetEditStyle reports for them.
                wfs.DropDownControl((Control)ed);
            }

            // Rückgabe
            return ed.EditValue;
        }

        //-------------------------------------------------------------------
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext cntx)
        {
            // A null context means the grid shows no edit button at all.
            if (cntx == null)
                return System.Drawing.Design.UITypeEditorEditStyle.None;

            AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;

            if (pd is AlfaMethodDescriptor)
                return (System.Drawing.Design.UITypeEditorEditStyle.DropDown);

            // Any descriptor that is not a method descriptor is cast to AlfaMemberDescriptor, so
            // other descriptor types throw here.
            if (((AlfaMemberDescriptor)pd).MemberAttribute.EditStyle == "DropDown")
                return (System.Drawing.Design.UITypeEditorEditStyle.DropDown);

            // Every other member gets the "..." button, which matches the ShowDialog branch of
            // EditValue.
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        //-------------------------------------------------------------------
        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext cntx)
        {
            // Whether a value is painted is decided by the object descriptor for each property; a
            // missing instance or property turns painting off.
            AlfaObjDescriptor od = (AlfaObjDescriptor)cntx.Instance;
            if (od == null)
                return false;

            AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)cntx.PropertyDescriptor;
            if (pd == null)
                return false;

            return od.GetPaintValueSupported(pd);
        }

        //-------------------------------------------------------------------
        private bool PaintIcon(PaintValueEventArgs pe)
        {
            // Any error while painting is logged and reported as false, so PaintValue falls back
            // to its own icon lookup.
            try
            {
                // Icon 
                AlfaObjDescriptor od = (AlfaObjDescriptor)pe.Context.Instance;
                AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)pe.Context.PropertyDescriptor;

                AlfaMemberDescriptor md = pd as AlfaMemberDescriptor;
                // Only members flagged HasPicture are handled here, and their value is read as an
                // icon name; a non-string value throws and is caught below.
                if (md != null && md.MemberAttribute.HasPicture)
                {
                    string strIcon = ((string)pe.Value).Trim();

                    if (!String.IsNullOrEmpty(strIcon))
                    {

                        AlfaIcon alfaIcon = od.GetIcon(strIcon);
                        if (alfaIcon != null)
                        {
                            // The icon is scaled to 16x16, and the color of the bottom-left pixel
                            // is treated as the transparent background.
                            Bitmap iconImage = new Bitmap(alfaIcon.Image, new Size(16, 16));

                            //transparent
                            Color transparent = iconImage.GetPixel(0, iconImage.Height - 1);
                            iconImage.MakeTransparent((transparent));

                            // The bitmap is drawn 16 pixels wide at the left of the cell and
                            // stretched to the cell's height.
                            pe.Graphics.DrawImage(iconImage, pe.Bounds.Left, pe.Bounds.Top, 16, pe.Bounds.Height);
                            iconImage.Dispose();

                            return true;
                        }
                    }
                }
            }
            catch (Exception exa)
            {
                LogHelper.WriteDebug(LogSubjects.General, exa.Message, exa);
            }

            return false;
        }

        //-------------------------------------------------------------------
        public override void PaintValue(PaintValueEventArgs pe)
        {
            // Icon
            {
                // The name-based icon path runs first; if it drew something, the value-based
                // lookup below is skipped.
                if (PaintIcon(pe))
                    return;
            }

            // Check Painting 
            AlfaObjDescriptor od = (AlfaObjDescriptor)pe.Context.Instance;
            AlfaObjPropDescriptor pd = (AlfaObjPropDescriptor)pe.Context.PropertyDescriptor;

            // Ggf. AlfaIcon suchen
            string value = (pe.Value as AlfaIcon)?.Name ?? pe.Value as string;
            // The lookup key is the icon's name when the value is an AlfaIcon, the value itself
            // when it is a string, and null otherwise; the descriptor maps it to an icon for this
            // property.
            AlfaIcon icon = od.GetIconForValue(value, pd);
            
            // Ggf. Icon Zeichnen
            if (icon?.Image != null)
            {
                // The same scaling and transparency as PaintIcon, with the bitmap released by the
                // using block.
                using (Bitmap iconImage = new Bitmap(icon.Image, new Size(16, 16)))
                {
                    Color transparent = iconImage.GetPixel(0, iconImage.Height - 1);
                    iconImage.MakeTransparent(transparent);

                    pe.Graphics.DrawImage(iconImage, pe.Bounds.Left, pe.Bounds.Top, 16, pe.Bounds.Height);
                }
            }
        }

        // Dialog für ImportDaten
        private bool SelectOpenFile(AlfaObjPropDescriptor pd, ref string aFileName)
        {
            // Get Parameter
            string filter ="All files (*.*)|*.*";
            // Defaults are all files with the file required to exist; member descriptors replace
            // both from their attribute.
            bool mustExist = true;

            AlfaMemberDescriptor md = pd as AlfaMemberDescriptor;
            if (md != null)
            {
                filter = md.MemberAttribute.FileFilter;
                mustExist = md.MemberAttribute.FileMustExist;
            }
            // Open File Dialog
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = filter;
            ofd.CheckFileExists= mustExist;     // existieren muss die Datei schon
            ofd.RestoreDirectory = true;            // Arbeitsverzeichnis restaurieren

            try
            {
                // aktueller Name 
                FileInfo fi = new FileInfo(aFileName);
                ofd.FileName = fi.Name;
                ofd.InitialDirectory = fi.DirectoryName;
            }
            catch (Exception exa)
            {
                LogHelper.WriteDebug(LogSubjects.General, exa.Message, exa);
            }

            // Zeige Fileselector
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                ofd.Dispose();
                // The ref path changes only on OK; callers use the return value to tell a
                // confirmed choice from a cancelled one.
                aFileName = ofd.FileName;

                return true;
            }
            
            // Cleenup dialog
            ofd.Dispose();
            
            return false;
        }

        // Dialog für Folder Browser 
        private bool SelectFolderBrowser(AlfaObjPropDescriptor pd, ref string aPathName)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // The prompt text goes through Tr.Translate, so it appears in the UI language.
            fbd.Description = Tr.Translate("Select Output Folder for Document");

            // The dialog starts in the current folder only if that folder exists on disk.
            if (System.IO.Directory.Exists(aPathName))
            {
                fbd.SelectedPath = aPathName;
            }

            // Zeige Fileselector
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                fbd.Dispose();
                aPathName = fbd.SelectedPath;

                return true;
            }

            // Cleenup dialog
            fbd.Dispose();

            return false;
        }

        private bool SelectQueryBaseClass(AlfaObjPropDescriptor pd, ref string aSql)
        {
            // Candidate classes come from the owning descriptor first and from all class names in
            // the model source second; if both are null, an AlfaException names the master
            // property's display name or the translated word "Class".
            AlfaStrArray cltext = pd.Owner.GetObjectsForSelector(pd);

            if (cltext == null)
            {
                cltext = ms.GetAllClassNames(false, pd.Owner.IsDesignLight, true, false);
            }

            if (cltext == null)
            {
                string classattribut = Tr.Translate("Class");
                AlfaObjPropDescriptor masterpd = pd.GetMasterProperty();
                if (masterpd != null)
                {
                    classattribut = masterpd.DisplayName;
                }

                throw new AlfaException(string.Format(Tr.Translate("The Briritor query cannot be defined because the {0} attribute is not defined."), classattribut));
            }
            
            // The candidates are sorted before display so the list shows in order.
            cltext.Sort();

            AlfaObjSelectComboDlg aod = new AlfaObjSelectComboDlg();
            aod.Items = cltext;
            aod.SelectionMode = SelectionMode.One;
            aod.ShowDialog();
            aod.Dispose();

            // Zusammenbauen des Strings
            if (aod.DialogResult == DialogResult.OK)
            {
                // Exactly one selected item produces the query text; confirming with no selection
                // throws the same exception as above.
                if (aod.Selection.Count == 1)
                {
                    aSql = "BRIRITOR_QUERY_500 FIND " + aod.Selection[0].ToString();
                
                    return true;
                }

                string classattribut = "Class";
                AlfaObjPropDescriptor masterpd = pd.GetMasterProperty();
                if (masterpd != null)
                {
                    classattribut = masterpd.DisplayName;
                }

                throw new AlfaException(string.Format(Tr.Translate("The Briritor query cannot be defined because the {0} attribute is not defined."), classattribut));
            }

            // Cancelling returns false and leaves aSql unchanged, so the caller keeps its empty
            // value.
            return false;
        }
    }

    //-------------------------------------------------------------------
    public class AlfaPropGridArbitraryIconSelector : AlfaPropGridIconSelector
    {
        /// <summary>
        /// The gallery combo is filled from this array in order; its five entries are all Large.
        /// </summary>
        static readonly AlfaIconType[] _iconTypes =
            new AlfaIconType[]{ AlfaIconType.Large, AlfaIconType.Large, AlfaIconType.Large, AlfaIconType.Large, AlfaIconType.Large };

        //-------------------------------------------------------------------
        public AlfaPropGridArbitraryIconSelector(AlfaModelSource aMS) : base(aMS)
        {}

        //-------------------------------------------------------------------
        protected override void OnLoad(EventArgs e)
        {
            // The edited value is read as an AlfaIcon and may be null when nothing is set yet.
            AlfaIcon editIcon = (AlfaIcon)editValue;

            ComboBox.ObjectCollection comboItems = this.GalleriesComboBoxConrol.Items;
            comboItems.Clear();

            // A null icon gives type byte 0, which is cast to AlfaIconType for the comparison
            // below.
            AlfaIconType editType = (AlfaIconType)(((byte?)editIcon?.IconType) ?? 0);

            // The selected index starts at 0, and the loop keeps the index of the last entry equal
            // to the edited type, so with no match the first entry stays selected.
            int editTypeIndex = 0;
            for (int iconTypeIndex = 0; iconTypeIndex < _iconTypes.Length; iconTypeIndex++)
            {
                AlfaIconType iconTypeItem = _iconTypes[iconTypeIndex];
                comboItems.Add(iconTypeItem);
                if (iconTypeItem == editType)
                {
                    editTypeIndex = iconTypeIndex;
                }
            }

            // The gallery selection is made before base.OnLoad runs.
            this.GalleriesComboBoxConrol.SelectedIndex = editTypeIndex;

            base.OnLoad(e);
        }

        //-------------------------------------------------------------------
        protected override string GetEditIconName()
        {
            // Returns the edited icon's name, or null when no icon is set.
            return ((AlfaIcon)editValue)?.Name;
        }

        //-------------------------------------------------------------------
        protected override void SetEditIcon()
        {
            // The selected list item becomes the new value; with nothing selected the value
            // becomes null.
            editValue = (AlfaIcon)this.IconsListBoxControl.SelectedItem;
        }
    }
}
