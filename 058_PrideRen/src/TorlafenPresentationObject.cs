/*
 * Decides which buttons and item operations are enabled for a selection by matching each selected
 * item's class ancestry and categories against the button. It maps classes to presentation item
 * definitions from `objDef`, walking up the parent classes when there is no direct entry. It
 * derives default icons and display images, and turns plain edit events into wizard edits where a
 * wizard is configured. Most methods resolve classes through `ms`. The selection methods return
 * empty results in this class, and subclasses can override them.
 */
using System;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;

namespace PrideRen
{
    public partial class AlfaPresentationObject : IPresentationObject, IDisposable
    {
        /// <summary>
        /// An empty or whitespace ApplyToClass accepts any selection. Otherwise every selected item
        /// needs its class, or one of that class's parents, named in the comma-separated list. One
        /// miss rejects the whole selection. For example, with "Doc,Folder", an item whose class id
        /// no longer resolves leaves cb false and the method returns false.
        /// </summary>
        public bool CheckButtonClasses(AlfaButton aBtn, POSelectionArray aSelection)
        {
            if (aBtn.ApplyToClass.Trim() == "")
                return true;

            // A button limited by class stays disabled when nothing is selected.
            // CheckButtonCategories instead accepts an empty selection.
            if (aSelection.Count == 0)
                return false;

            AlfaStrArray classList = new AlfaStrArray(aBtn.ApplyToClass.Trim(), ',');
            for (int i = 0; i < aSelection.Count; i++)
            {
                bool cb = false;
                // An item whose class id cannot be found counts as a non-match.
                AlfaClass cpath = ms.FindClassById(aSelection[i].Reference.ClassId);
                if (cpath != null)
                {
                    AlfaClassArray cArr = new AlfaClassArray();
                    cpath.GetAllParents(cArr);
                    for (int j = 0; j < cArr.Count; j++)
                    {
                        if (classList.Contains(cArr[j].Name))
                        {
                            cb = true;
                            break;
                        }
                    }
                }

                if (!cb)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A button with no categories accepts anything. Otherwise each selected item must share at
        /// least one category with the button, and an empty selection passes.
        /// </summary>
        public bool CheckButtonCategories(AlfaButton aBtn, POSelectionArray aSelection)
        {
            if (aBtn.Categories.Count == 0)
                return true;

            for (int i = 0; i < aSelection.Count; i++)
            {
                var intersect = aSelection[i].Categories.Intersection(aBtn.Categories);
                if (intersect.Count == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each entry in objDef.Parameters is split on spaces, and only entries with exactly two
        /// tokens are read. For aParamName "Mode", the entry "Mode Tree" returns "Tree", while
        /// "Mode" or "Mode a b" are skipped. The first match wins, and no match gives "".
        /// </summary>
        public string GetParameterValue(string aParamName)
        {
            AlfaStrArray paramlist = new AlfaStrArray(objDef.Parameters);

            for (int i = 0; i < paramlist.Count; i++)
            {
                AlfaStrArray p = new AlfaStrArray(paramlist[i], ' ');

                if (p.Count == 2 && p[0] == aParamName)
                {
                    return p[1];
                }
            }

            return "";
        }

        /// <summary>
        /// An empty reference or an unknown class id gives null. Otherwise the work goes to the
        /// AlfaClass overload.
        /// </summary>
        public AlfaPresentationItemDef GetItemDef(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
                return null;

            AlfaClass cpath = ms.FindClassById(aRef.ClassId);
            if (cpath == null)
                return null;

            return GetItemDef(cpath);
        }

        public AlfaPresentationItemDef GetItemDef(string aClassName)
        {
            AlfaClass cpath = ms.FindClassByName(aClassName);
            if (cpath == null)
                return null;

            return GetItemDef(cpath);
        }

        /// <summary>
        /// An item entry named after the class itself wins. Failing that, entries for the parent
        /// classes are tried in the order GetAllParents returns them. The result is null when none
        /// match.
        /// </summary>
        public AlfaPresentationItemDef GetItemDef(AlfaClass aClass)
        {
            AlfaPresentationItemDef itemdef = objDef.Items.FindByName(aClass.Name);
            if (itemdef != null)
                return itemdef;

            AlfaClassArray cArr = new AlfaClassArray();
            aClass.GetAllParents(cArr);
            // The class's own name was already looked up above, so the first entry of the parent
            // list is dropped before searching.
            cArr.RemoveAt(0);
            for (int i = 0; i < cArr.Count; i++)
            {
                itemdef = objDef.Items.FindByName(cArr[i].Name);
                if (itemdef != null)
                    return itemdef;
            }

            return null;
        }

        /// <summary>
        /// Returns a new array holding the definition's methods, so callers can add or remove
        /// entries without changing objDef.Methods. A null Methods gives an empty array.
        /// </summary>
        public virtual AlfaMethodArray GetExecutableMethods()
        {
            AlfaMethodArray ret = new AlfaMethodArray();

            if (objDef.Methods != null)
            {
                for (int i = 0; i < objDef.Methods.Count; i++)
                    ret.Add(objDef.Methods[i]);
            }

            return ret;
        }

        public string GetDefaultIcon(AlfaReference aRef)
        {
            return GetDefaultIcon(aRef, -1);
        }

        /// <summary>
        /// An item definition's non-empty Picture takes priority. Otherwise the picture comes from
        /// the class settings for the class-and-stereotype name, and that picture may itself be
        /// empty. An empty reference, an unknown class or missing settings give "".
        /// </summary>
        public string GetDefaultIcon(AlfaReference aRef, int iStereotype)
        {
            if (aRef.IsEmpty)
                return "";

            AlfaClass cpath = ms.FindClassById(aRef.ClassId);
            if (cpath == null)
                return "";

            AlfaPresentationItemDef itemdef = objDef.Items.FindByName(cpath.Name);
            if (itemdef != null && itemdef.Picture != "")
                return itemdef.Picture;

            //get class default icon
            string stereotypename = ms.GetClassAndStereotypeName(aRef, iStereotype);
            AlfaClassSettings classsettings = ms.Solution.GetClassSettings(stereotypename, false);
            if (classsettings != null)
            {
                return classsettings.Picture;
            }
            return "";
        }

        /// <summary>
        /// Image properties come from the item definition when set, otherwise from the class
        /// default. They are evaluated for this single reference through a data set. If no data set
        /// is returned, the instance's defined "Name" value is used, else "".
        /// </summary>
        public string GetDefaultImage(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
                return "";

            AlfaClass cpath = ms.FindClassById(aRef.ClassId);
            if (cpath == null)
                return "";

            AlfaPresentationItemDef itemdef = objDef.Items.FindByName(cpath.Name);
            string properties = "";
            if (itemdef != null && itemdef.ImageProperties != "")
                properties = itemdef.ImageProperties;
            else
                properties = ms.Solution.GetClassImageProperties(cpath.Name);    //class default

            AlfaRefArray refs = new AlfaRefArray();
            refs.Add(aRef);

            AlfaDataSet ds = ms.GetDataSet(refs, properties, "");
            if (ds != null)
            {
                // Row 0 is the only row, because refs holds just aRef.
                return ds.GetRefImage(0, " ").Image;
            }

            AlfaValue v = ms.GetValue(aRef, "Name");    //default
            if (v != null && v.Defined())
                return v.ToString();

            return "";
        }

        /// <summary>
        /// Outside Build mode only Show and Navigate can be enabled. In Build mode, Navigate is
        /// also enabled by CanShow, and Refresh is always allowed. Any other operation, a missing
        /// item definition or an empty reference returns false.
        /// </summary>
        public virtual bool EnableItemOperation(AlfaReference aRef, ButtonOperation anOperation)
        {
            if (aRef.IsEmpty)
                return false;

            AlfaPresentationItemDef itemdef = GetItemDef(aRef);
            if (itemdef == null)
                return false;

            if (viewMode != AppViewMode.Build)
            {
                if (anOperation == ButtonOperation.Show)
                    return itemdef.CanShow;

                if (anOperation == ButtonOperation.Navigate)
                    return itemdef.CanNavigate;
            }
            else
            {
                switch (anOperation)
                {
                    case ButtonOperation.Edit:
                        return itemdef.CanEdit;

                    case ButtonOperation.ShowUsage:
                        return itemdef.CanShowUsage;

                    case ButtonOperation.Navigate:
                        return itemdef.CanNavigate || itemdef.CanShow;

                    case ButtonOperation.Show:
                        return itemdef.CanShow;

                    case ButtonOperation.Delete:
                        return itemdef.CanDelete;

                    case ButtonOperation.Detach:
                        return itemdef.CanDetach;

                    case ButtonOperation.Refresh:
                        return true;
                }
            }

            return false;
        }

        public virtual AlfaRefArray GetSelection()
        {
            return new AlfaRefArray();
        }

        /// <summary>
        /// Defaults to GetSelection, so a subclass that overrides only GetSelection also changes
        /// toolbar enabling.
        /// </summary>
        public virtual AlfaRefArray GetSelectionForEnablingToolbarButtons()
        {
            return GetSelection();
        }

        public virtual POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            return new POSelectionArray();
        }

        public virtual void SetSelection(AlfaRefArray aSel)
        {
        }

        public virtual void AddSelectedItemToClipboard(PresentationEvent e)
        {
        }

        public virtual void ClearClipboard()
        {
            clipboard.Clear();
        }

        /// <summary>
        /// Always throws. The error state is cleared first, so the next failure does not pick up
        /// this one's data. A stored exception is wrapped; otherwise the stored message and stack
        /// are passed on.
        /// </summary>
        protected void ThrowNewException()
        {
            Exception inner = errorState.Exception;
            if (inner != null)
            {
                errorState.Clear();
                throw new AlfaSolutionException(inner);
            }

            string message = errorState.Message;
            string stack = errorState.ErrorStack;
            errorState.Clear();
            throw new AlfaSolutionException(message, stack);
        }

        public virtual void RecreateEvent(PresentationEvent e)
        {
        }

        /// <summary>
        /// Changes an Edit event into WizardEdit only when several conditions hold. Either stacked
        /// wizards are allowed or there is no wizard parent, and the definition allows wizard
        /// overload. The action must name no view, and the item definition must have no EditView. A
        /// wizard view must also be found.
        /// </summary>
        public virtual void CheckForWizardOperations(PresentationEvent e)
        {
            if(!ms.Alias.ServerOptions.StackedWizards && HasWizardParent())
                return;

            if (!objDef.AllowWizardOverload)
                return;

            if (e.SubType == ButtonOperation.Edit)
            {
                AlfaActionInfo info = e.ActionInfo;
                if (info == null || info.View != "")
                    return;

                AlfaPresentationItemDef itemdef = GetItemDef(info.Reference);
                if (itemdef != null && itemdef.EditView != "")
                    return;

                string wizardview = "";
                if (itemdef != null)
                    wizardview = itemdef.WizardView;

                // Without an item-level wizard, the class default editor must be Wizard, and the
                // class's wizard is then used. The instance read here is kept on the ActionInfo.
                if (wizardview.IsEmptyOrNull())
                {
                    e.ActionInfo.Instance = ReadInstance(info.Reference);
                    if(e.ActionInfo.Instance == null)
                        throw new PrideRenException(Tr.Translate("Instance has not been found."));

                    string classname = e.ActionInfo.Instance.ClassAndStereotypeName;
                    if (ms.Solution.GetClassDefaultEditorType(classname) != DefaultEditorType.Wizard)
                        return;

                    wizardview = ms.Solution.GetClassWizard(classname);
                }

                //switch to wizard start
                if (String.IsNullOrEmpty(wizardview))
                    return;

                // Both the event and its action info are switched, so they report the same
                // operation.
                e.SubType = ButtonOperation.WizardEdit;
                e.ActionInfo.SetOperation(ButtonOperation.WizardEdit);
            }
        }

        /// <summary>
        /// A button's ApplyTo picks the objects. "System" gives none, "Selection" and
        /// "SingleSelection" give the full current selection, and "BaseInstance" gives the base
        /// reference. Unknown values give an empty array. Without a button the selection is used.
        /// </summary>
        public virtual AlfaRefArray GetOperationObjects(AlfaActionInfo anInfo)
        {
            AlfaRefArray ret = new AlfaRefArray();

            if (anInfo.Button != null)
            {
                switch (anInfo.Button.ApplyTo)
                {
                    case "System":
                        break;

                    case "Selection":
                    case "SingleSelection":
                        ret = GetSelection();
                        break;

                    case "BaseInstance":
                        ret.Add(BaseReference);
                        break;
                }
            }
            else
            {
                ret = GetSelection();
            }

            return ret;
        }
    }
}
