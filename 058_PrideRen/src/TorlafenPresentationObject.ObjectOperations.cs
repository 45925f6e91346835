/*
 * Builds the per-object operation menus and button sets of a presentation object, and produces its
 * design-time diagnostic text. Object association operations are read from the model source and
 * filtered to the selected instance's class, with its stereotype and optionally its subclasses.
 * HasObjectOperations caches them in currentObjectOperations, and GetObjectAssociationsTypes later
 * turns them into apply or delete items, checked against the current user's existing associations.
 * Other methods add or prune children of rootButton: workflow entries, filter and data capture
 * buttons, wizard and diagram designer buttons, and the inplace selector button. The inplace
 * selector is created and closed through a pair of methods that keep its settings in ipsSettings
 * across recreations.
 */
using QuanoLix;
using AlfaCore;
using MibeNor;
using ObdaLix;
using ObveVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace PrideRen
{
    public partial class AlfaPresentationObject : IPresentationObject, IDisposable
    {
        /// <summary>
        /// Returns the association operation groups whose items apply to the given class. An empty
        /// className gives an empty list. Groups left with no matching item are dropped, so the
        /// result never holds an empty group.
        /// </summary>
        private List<ObjectAssociationGroupInfo> GetObjectOperations(string className, string classStereotype)
        {
            List<ObjectAssociationGroupInfo> groups = new List<ObjectAssociationGroupInfo>();
            if (!string.IsNullOrEmpty(className))
            {
                // Items can name a class either plainly or as "Class:Stereotype". For class Server
                // with stereotype Linux, the key is "Server:Linux", and the plain "Server" is also
                // accepted below.
                string classStereotypeName = className;
                bool bStereotype = false;
                if (!string.IsNullOrEmpty(classStereotype))
                {
                    classStereotypeName += ":" + classStereotype;
                    bStereotype = true;
                }
                // Shared across all groups, so an operation name is kept only in the first group
                // that offers it. Later groups never repeat it.
                List<ObjectAssociationsManager.ObjectAssociationTypes> sysUniqueTypes = new List<ObjectAssociationsManager.ObjectAssociationTypes>();
                // A null result means no configuration, and the method then returns the empty
                // list.
                List<ObjectAssociationGroup> operGroups = ObjectAssociationsManager.ReadObjectAssociationInfo(ms);
                if (operGroups != null)
                {
                    for (int i = 0; i < operGroups.Count; i++)
                    {
                        List<ObjectAssociationItem> operItems = operGroups[i].Items;
                        // A fresh group copies only the header of the configured group, so the
                        // configured Items list is never changed here.
                        ObjectAssociationGroupInfo newGroup = new ObjectAssociationGroupInfo(operGroups[i].Caption, operGroups[i].Name, operGroups[i].Icon, operGroups[i].Tooltip, operGroups[i].EnableForReadOnly);
                        for (int j = 0; j < operItems.Count; j++)
                        {
                            ObjectAssociationItem operItem = operItems[j];
                            if (operItem == null)
                            {
                                continue;
                            }
                            // ApplicableClasses is a comma-separated list, and each entry is
                            // compared whole against the two class keys.
                            AlfaStrArray classesStrArr = new AlfaStrArray(operItem.ApplicableClasses, ",");                            
                            if (!classesStrArr.Contains(classStereotypeName) && !classesStrArr.Contains(className))
                            {
                                // Items that don't name the class directly still match through a
                                // subclass relation when ApplyToSubclasses is set. The listed
                                // classes are expanded into their subclasses, and the check is
                                // repeated against that set.
                                if (operItem.ApplyToSubclasses)
                                {
                                    AlfaStrArray classesSubClassesStrArr = GetSubclasses(classesStrArr, bStereotype);
                                    if (!classesSubClassesStrArr.Contains(classStereotypeName) && !classesSubClassesStrArr.Contains(className))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Deduplication is by operation name, not by item identity. A second
                            // item with the same Name is skipped even if it sits in a different
                            // group.
                            if (!sysUniqueTypes.Contains(operItem.Name))
                            {
                                sysUniqueTypes.Add(operItem.Name);
                                newGroup.Items.Add(operItem);
                            }
                        }
                        if (newGroup.Items.Count > 0)
                        {
                            groups.Add(newGroup);
                        }
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// Collects the names of all subclasses of the listed classes, keeping only classes that
        /// resolve in the model and have a table. Names appear once each, in first-seen order.
        /// Empty entries in the input are ignored.
        /// </summary>
        private AlfaStrArray GetSubclasses(AlfaStrArray classes, bool bStereotype)
        {
            AlfaStrArray retValue = new AlfaStrArray();
            for (int i = 0; i < classes.Count; i++)
            {
                if (!string.IsNullOrEmpty(classes[i]))
                {
                    // bStereotype is passed on so that the subclass names come back in the same
                    // form, with or without stereotype, as the key being matched in
                    // GetObjectOperations.
                    AlfaStrArray subClassesStrArr = ModelSource.GetAllSubClassesNames(classes[i], bStereotype);
                    for (int j = 0; j < subClassesStrArr.Count; j++)
                    {
                        AlfaClass subClass = ModelSource.FindClassByName(subClassesStrArr[j]);
                        // Subclasses without a table, or whose name no longer resolves, are left
                        // out, so they can never match an operation through ApplyToSubclasses.
                        if (subClass != null && subClass.HasTable)
                        {
                            if (!retValue.Contains(subClassesStrArr[j]))
                            {
                                retValue.Add(subClassesStrArr[j]);
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Refreshes currentObjectOperations for the instance behind baseReference and reports
        /// whether any operation applies. The field is reset first, so an empty reference or an
        /// instance that cannot be loaded leaves it as an empty list rather than keeping older
        /// results.
        /// </summary>
        private bool HasObjectOperations()
        {
            bool bRetValue = false;
            currentObjectOperations = new List<ObjectAssociationGroupInfo>();
            if (!AlfaReference.IsNullOrEmpty(baseReference))
            {
                AlfaInstance selected = ms.GetInstance(baseReference);
                if (selected != null)
                {
                    // Operations are chosen by the instance's own class name and stereotype name.
                    // The two strings become the plain and "Class:Stereotype" keys in
                    // GetObjectOperations.
                    currentObjectOperations = GetObjectOperations(selected.Class.Name, selected.StereotypeName);
                    if (currentObjectOperations != null && currentObjectOperations.Count>0)
                    {
                        bRetValue = true;
                    }
                    else
                    {
                        // Keeps the field non-null, so GetObjectAssociationsTypes can iterate it
                        // without a null check.
                        currentObjectOperations = new List<ObjectAssociationGroupInfo>();
                    }
                }
            }
            return bRetValue;
        }

        /// <summary>
        /// Turns the cached operations into menu items for the current user and object. A type the
        /// user has not yet applied becomes an apply item. A type already applied whose item allows
        /// Delete becomes a delete item that carries the references of the existing associations.
        /// It reads currentObjectOperations, so it shows whatever HasObjectOperations stored last.
        /// </summary>
        protected virtual List<ObjectAssociationGroupInfo> GetObjectAssociationsTypes()
        {
            List<ObjectAssociationGroupInfo> retValue = new List<ObjectAssociationGroupInfo>();
            if (!baseReference.IsEmpty && view != null)
            {
                // Only diagram, grid and ER views get association items. Any other view type, a
                // null view or an empty base reference yields an empty list.
                if (view.ViewType == AlfaViewType.Diagram || view.ViewType == AlfaViewType.Grid || view.ViewType == AlfaViewType.ERView)
                {
                    ms.FindClassById(baseReference.ClassId);
                    List<ObjectAssociationGroupInfo> operGroups = currentObjectOperations;
                    // Loads the ObjectAssociations rows that contain this object and the current
                    // user. Each row's Type column is matched against operation names below.
                    AlfaSql association_Sql = new AlfaSql("ObjectAssociations", "Type,User,Comment");
                    association_Sql.Where = " ( AND Object CONTAINS '" + baseReference.ToString() + "' User CONTAINS '" + ms.User.Reference.ToString() + "' ) ";
                    AlfaDataSet ds = ms.GetDataSet(association_Sql);
                    for (int i = 0; i < operGroups.Count; i++)
                    {
                        ObjectAssociationGroupInfo operGroup = operGroups[i];
                        ObjectAssociationGroupInfo newGroup = new ObjectAssociationGroupInfo(operGroup.Caption, operGroup.Name, operGroup.Icon, operGroup.Tooltip, operGroup.EnableForReadOnly);
                        for (int j = 0; j < operGroup.Items.Count; j++)
                        {
                            // Each item is copied before flags are set, so the cached items in
                            // currentObjectOperations keep their original state between calls.
                            ObjectAssociationItem newItem = new ObjectAssociationItem(operGroup.Items[j]);
                            newItem.IsDeleteItem = false;
                            string sTypeName = newItem.Name.ToString();
                            // Operation names are compared as strings with the stored Type values,
                            // using the enum's ToString form.
                            bool bExist = ds.GetColumnStrArray("Type").Contains(sTypeName);
                            bool bExistAdditional = false;
                            // An operation is offered for applying only while no association of
                            // its type exists yet. Like and Dislike block each other,
                            // so a user holding either vote is not offered the opposite one.
                            if (!bExist)
                            {
                                if (sTypeName == ObjectAssociationsManager.ObjectAssociationTypes.Like.ToString())
                                {
                                    bExistAdditional = ds.GetColumnStrArray("Type").Contains(ObjectAssociationsManager.ObjectAssociationTypes.Dislike.ToString());
                                }
                                else if (sTypeName == ObjectAssociationsManager.ObjectAssociationTypes.Dislike.ToString())
                                {
                                    bExistAdditional = ds.GetColumnStrArray("Type").Contains(ObjectAssociationsManager.ObjectAssociationTypes.Like.ToString());
                                }
                                if (!bExist && !bExistAdditional)
                                {
                                    newGroup.ViewItems.Add(newItem);
                                }
                            }
                            else if ((bExist == true) && (newItem.Delete == true))
                            {
                                // A type already applied produces a delete item only when the
                                // configured item allows deletion. Otherwise the operation is left
                                // out of the menu entirely.
                                ObjectAssociationItem newItemDel = new ObjectAssociationItem(newItem);
                                string sRef = "";
                                // All rows of this type are joined as comma-separated reference
                                // strings. For two Vote rows whose references print as R1 and R2,
                                // ReferencesDelete becomes "R1,R2".
                                for (int k = 0; k < ds.Count; k++)
                                {
                                    if (ds.GetString(k, "Type") == sTypeName)
                                    {
                                        if (!string.IsNullOrWhiteSpace(sRef))
                                        {
                                            sRef += ",";
                                        }
                                        else if (sTypeName == ObjectAssociationsManager.ObjectAssociationTypes.Vote.ToString() && !string.IsNullOrEmpty(newItemDel.IconGallery))
                                        {
                                            // The row's stored Vote value is used as an icon name
                                            // within the item's icon gallery. A missing gallery or
                                            // icon leaves VotePicture unset.
                                            string voteValue = ms.Context.GetStrValue(ds[k].Reference, "Vote");
                                            AlfaIconGroupDef groupDef = ms.ViewManager.IconGroups.FindByName(newItemDel.IconGallery);
                                            if(groupDef != null)
                                            {
                                                AlfaIconDef iconDef = groupDef.Icons.FindByName(voteValue);
                                                if(iconDef != null)
                                                {
                                                    newItemDel.VotePicture = iconDef.Picture;
                                                }
                                            }
                                        }
                                        sRef += ds[k].Reference.ToString();
                                    }
                                }
                                newItemDel.ReferencesDelete = sRef;
                                newItemDel.IsDeleteItem = true;
                                newGroup.ViewItems.Add(newItemDel);
                            }
                        }
                        // Groups that end up with no offered items are left out of the result.
                        if (newGroup.ViewItems.Count > 0)
                        {
                            retValue.Add(newGroup);
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Never returns null. A null list of export formats becomes an empty sequence.
        /// </summary>
        public IEnumerable<string> EnumerateExportFormats()
        {
            return GetExportFormatTypes()?.AsEnumerable() ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Resolves each view entry to its graphic view definition. It keeps only definitions of
        /// type GraphicView that the solution does not exclude, in input order. Entries that don't
        /// resolve are skipped.
        /// </summary>
        public static AlfaViewDefArray FilterViews(AlfaModelSource ms, AlfaViewEntryArray views)
        {
            AlfaViewDefArray retValue = new AlfaViewDefArray();
            if (views.Count == 0)
            { return retValue; }
            for (int i = 0; i < views.Count; i++)
            {
                AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(views[i]);
                if (viewDef != null && viewDef.Type == AlfaViewDef.Types.GraphicView)
                {
                    if (!ms.Solution.IsViewExcluded(viewDef))
                    {
                        retValue.Add(viewDef);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the text between the opening body tag and the closing body tag. The search
        /// ignores case, but the returned text keeps the original casing. For "&lt;html&gt;&lt;BODY
        /// class='x'&gt;Hi&lt;/body&gt;&lt;/html&gt;" the scan stops just after the '&gt;' of the
        /// body tag, and the result is "Hi". html must not be null.
        /// </summary>
        public static string GetHtmlBody(string html)
        {
            // A lowered copy is used only to locate tags. Substring positions are then applied to
            // the original string, which works because invariant lowering keeps each character at
            // the same index here.
            string srcStr = html.ToLowerInvariant();
            int pos = srcStr.IndexOf("<body");
            if (pos >= 0)
            {
                pos += "<body".Length;
                char ch = '\0';
                // Skips past the attributes of the body tag, up to and including its closing '>'.
                // The position ends one character beyond it.
                while (ch != '>')
                {
                    if (pos >= srcStr.Length)
                    {
                        break;
                    }
                    ch = srcStr[pos++];
                }
                // If no '>' follows, or it is the last character, pos equals the length, and the
                // original html is returned whole.
                if (pos < srcStr.Length)
                {
                    html = html.Substring(pos);
                    // The lowered copy is rebuilt because html was just cut. Otherwise the closing
                    // tag's index would refer to the old string.
                    srcStr = html.ToLowerInvariant();
                    pos = srcStr.IndexOf("</body>");
                    // Without a closing body tag, everything after the opening tag is returned.
                    if (pos >= 0)
                    {
                        html = html.Substring(0, pos);
                    }
                }
            }

            return html;
        }

        /// <summary>
        /// Builds a multi-line plain-text design report. It covers the definition name and group,
        /// the control parameters, the nearest enclosing AlfaObjectView, code and method details
        /// for this object, its view and its control, the raw XML definition, and the context and
        /// base instances. Lines end in CRLF.
        /// </summary>
        public virtual string GetDesignInfo()
        {
            string retValue = objDef.Name;
            if (objDef.Group != "")
            {
                retValue += " Group = " + objDef.Group;
            }
            if(!string.IsNullOrWhiteSpace(controlParameters))
            {
                retValue += "\r\n ControlParams = " + controlParameters;
            }
            retValue += "\r\n";

            PresentationObjectArray ctrls = new PresentationObjectArray();
            GetParentObjects(ctrls);
            string parentCtrl = "";
            // Index 0 is skipped, and the first TorlafenObjectView after it is reported as the
            // parent.
            for (int i = 1; i < ctrls.Count; i++)
            {
                if (ctrls[i] is AlfaObjectView)
                {
                    parentCtrl = ((AlfaObjectView)ctrls[i]).Name;
                    break;
                }
            }
            if (parentCtrl != "")
            {
                retValue += parentCtrl + "\r\n";
            }

            retValue += "\r\n";

            // Passes this object's own definition. The view section below reuses the same helper
            // with the view's definition.
            retValue += GetDesignCodeInfo(objDef);

            retValue += "============================================\r\n";

            if (view?.ObjectDef != null)
            {
                retValue += "View: " + view.ObjectDef.Name + "\r\n";
                retValue += GetDesignCodeInfo(view.ObjectDef);
            }
            if(control != null)
            {
                retValue += "\r\n";
                retValue += "Control: " + control.ControlDef.Name + "\r\n";
                if (control.ControlDef.Methods != null && control.ControlDef.Methods.Count > 0)
                {
                    retValue += "Methods:\r\n";
                    for (int i = 0; i < control.ControlDef.Methods.Count; i++)
                    {
                        AlfaMethod meth = control.ControlDef.Methods[i];
                        string activeStr = "true";
                        // A method counts as active only when its MethodInfo was resolved. A
                        // configured method whose code was not found is reported as Active =
                        // false.
                        if(meth.MethodInfo == null)
                        {
                            activeStr = "false";
                        }
                        retValue += "    Name = " + meth.Name + " Type = " + meth.Type + " Active = " + activeStr + "\r\n";
                    }
                }
            }
            if (objDef.XmlDef != "")
            {
                retValue += "============================================\r\n";
                retValue += "\r\n";
                retValue += "Xml:\r\n";
                retValue += objDef.XmlDef;
                retValue += "\r\n";
            }
            retValue += GetDesignContextInfo();
            return retValue;
        }

        /// <summary>
        /// Describes the code behind a presentation definition. It shows the runtime type of this
        /// object, the configured assembly and class, and the full base-type chain of that class as
        /// resolved through the assembly manager, followed by the definition's methods and whether
        /// each resolved. Note that "Code Class" always reports GetType() of this object, even when
        /// another object's definition is passed in.
        /// </summary>
        protected virtual string GetDesignCodeInfo(AlfaPresentationDef anObjDef)
        {
            string retValue = "";

            retValue += "Code Class = " + GetType().ToString() + "\r\n";
            if (anObjDef.AssemblyName != "")
            {
                retValue += "Assembly = " + anObjDef.AssemblyName + "\r\n";
            }
            else
            {
                retValue += "Assembly = <undefined>\r\n";
            }
            if (anObjDef.AssemblyClass != "")
            {
                retValue += "Class = " + anObjDef.AssemblyClass;
                Type myType = ms.AssemblyManager.GetClass(anObjDef.AssemblyName, anObjDef.AssemblyClass);
                if (myType == null)
                {
                    // The marker is appended right after the class name without a line break. With
                    // a null type the base-type loop below does not run, and the following line
                    // break ends the entry.
                    retValue += "<class not found>";
                }
                // Walks up the inheritance chain and prints each base type on its own indented
                // line. The configured class itself appears only through its name above, and the
                // chain ends once BaseType returns null, that is after System.Object.
                while (myType != null)
                {
                    myType = myType.BaseType;
                    if (myType != null)
                    {
                        retValue += "\r\n             " + myType.FullName;
                    }
                }
                retValue += "\r\n";
            }
            else
            {
                retValue += "Class = <undefined>\r\n";
            }

            if (anObjDef.Methods != null && anObjDef.Methods.Count > 0)
            {
                retValue += "Methods:\r\n";
                for (int i = 0; i < anObjDef.Methods.Count; i++)
                {
                    AlfaMethod meth = anObjDef.Methods[i];
                    string activeStr = "true";
                    if (meth.MethodInfo == null)
                    {
                        activeStr = "false";
                    }
                    retValue += "    Name = " + meth.Name + " Type = " + meth.Type + " Active = " + activeStr + "\r\n";
                }
            }

            return retValue;
        }

        /// <summary>
        /// Reports the context instance and the base instance, each either as its debug image, as
        /// its reference with a not-found marker, or as undefined when the reference is empty.
        /// ReadInstance is used so that a reference with a negative instance id can still show a
        /// temporary instance.
        /// </summary>
        protected virtual string GetDesignContextInfo()
        {
            string retValue = "";

            AlfaReference contRef = ContextReference;
            if (!contRef.IsEmpty)
            {
                retValue = "============================================\r\n";
                retValue += "Context Instance: ";
                AlfaInstance contInst = ReadInstance(contRef);
                if (contInst != null)
                {
                    retValue += contInst.DebugImage() + "\r\n";
                }
                else
                {
                    retValue += contRef.ToString() + " <instance not found>\r\n";
                }
            }
            else
            {
                // When the context reference is empty no separator line is added, so this line
                // follows the previous section directly.
                retValue += "Context Instance: <undefined>\r\n";
            }

            AlfaReference baseRef = baseReference;
            if (!baseRef.IsEmpty)
            {
                retValue += "============================================\r\n";
                retValue += "Base Instance: ";
                AlfaInstance baseInst = ReadInstance(baseRef);
                if (baseInst != null)
                {
                    retValue += baseInst.DebugImage() + "\r\n";
                }
                else
                {
                    retValue += baseRef.ToString() + " <instance not found>\r\n";
                }
            }
            else
            {
                retValue += "Base Instance: <undefined>\r\n";
            }

            return retValue;
        }

        /// <summary>
        /// The default implementation does nothing.
        /// </summary>
        protected virtual void SelectAllItems(bool bFlag)
        {
        }
        /// <summary>
        /// Prunes wizard-operation buttons from the button tree. When stacked wizards are off and
        /// any parent object is an AlfaWizard, every wizard-operation button is removed. Otherwise,
        /// when the definition asks for button rescanning, only those whose GetButtonWizard result
        /// is empty are removed.
        /// </summary>
        public void FilterWizardButton()
        {
            bool wizardExist = false;
            if (!ms.Alias.ServerOptions.StackedWizards)
            {
                PresentationObjectArray ctrls = new PresentationObjectArray();
                GetParentObjects(ctrls);
                for (int i = 0; i < ctrls.Count; i++)
                {
                    if (ctrls[i] is AlfaWizard)
                    {
                        wizardExist = true;
                        break;
                    }
                }
            }
            // Buttons are first collected into a separate array, so removing them from the tree
            // does not shift the indices of this loop.
            AlfaButtonArray btns = new AlfaButtonArray();
            rootButton.GetAllChildren(btns);
            for (int i = 0; i < btns.Count; i++)
            {
                AlfaButton btn = btns[i];
                if (!btn.IsWizardOperation)
                {
                    continue;
                }
                if (wizardExist)
                {
                    rootButton.RemoveChildButton(btn);
                }
                else if (objDef.ButtonsAutoRescan)
                {
                    string wizardStr = GetButtonWizard(btn);
                    if (wizardStr == "")
                    {
                        rootButton.RemoveChildButton(btn);
                    }
                }
            }
        }
        /// <summary>
        /// Fills a workflow group button with one child per applicable workflow template for the
        /// current object. It returns true when at least one entry was added. The group is an
        /// existing top-level ProcessWorkflow button whose Parameters is not SYSTEM (compared
        /// case-insensitively) and which carries no workflow info with a ClassOperation. Only an
        /// AlfaPresentationProfile creates a new group when none exists.
        /// </summary>
        public bool CreateWorkflowButton()
        {
            AlfaButtonArray btns = rootButton.MenuItems;
            AlfaButton workflowGroup = null;
            for (int i = 0; i < btns.Count; i++)
            {
                if (btns[i].Operation == ButtonOperation.ProcessWorkflow && (String.IsNullOrWhiteSpace(btns[i].Parameters) || btns[i].Parameters.ToUpper() != "SYSTEM"))
                {
                    AlfaWorkflowInfo wfInfo = btns[i].Tag as AlfaWorkflowInfo;
                    if (wfInfo == null || (wfInfo.ClassOperation) == null)
                    {
                        workflowGroup = btns[i];
                        break;
                    }
                }
            }
            if(workflowGroup == null && !(this is AlfaPresentationProfile))
            {
                return false;
            }
            if (workflowGroup == null)
            {
                workflowGroup = rootButton.CreateChildButton();
                workflowGroup.Type = AlfaButtonType.Action;
                workflowGroup.Operation = ButtonOperation.ProcessWorkflow;
                workflowGroup.ApplyTo = ClassOperSources.System.ToString();
                workflowGroup.Name = "Workflow";
                workflowGroup.Caption = "Workflow";
                workflowGroup.Picture = "Workflow";
            }
            // Templates are loaded for the current user with an unspecified use case. Each one
            // must then pass the workspace match and the class checks below.
            List<AlfaWorkflowTemplate> workFlows = AlfaWorkflowManager.GetUserWorkflowTemplates(ms, ms.User, MMUseCaseManager.UseCases.Unspecified);
            // A template matches when its base class equals either the class name with stereotype
            // or the plain class name. This lets templates be written at either level.
            string mmClass = ms.GetClassAndStereotypeName(baseReference);
            string mmClassWithoutStereotype = ms.GetClassName(baseReference);
            int cnt = 0;
            // Stays false when there is no rights manager. Only templates whose ObjectPermission
            // is WriteAccess then pass the permission check.
            bool bLicWriteAccess = false;
            if(ms.RightsManager != null) { 
                bLicWriteAccess = ms.RightsManager.HasEditRights(baseReference);
            }
            for (int i = 0; i < workFlows.Count; i++)
            {
                AlfaWorkflowTemplate currenFlow = workFlows[i];
                if (!ms.Solution.IsMatchWorkspaces(currenFlow, ""))
                {
                    continue;
                }
                if (currenFlow.CanStartForExistingObject)
                {
                    if (currenFlow.StartBaseClass.Equals(mmClass) || currenFlow.StartBaseClass.Equals(mmClassWithoutStereotype))
                    {
                        // This continue skips the whole template, so a template failing this check
                        // adds no new-object button either. The new-object branch applies the same
                        // check.
                        if (!bLicWriteAccess && currenFlow.ObjectPermission != AlfaWorkflowTemplate.Permissions.WriteAccess)
                        {
                            continue;
                        }
                        // One template can add two buttons with the same Name and Id, one for an
                        // existing object and one for a new one. The flag given to
                        // TorlafenWorkflowInfo tells them apart.
                        AlfaButton newWFButt = workflowGroup.CreateChildButton();
                        newWFButt.Tag = new AlfaWorkflowInfo(currenFlow, false);
                        newWFButt.Operation = ButtonOperation.ProcessWorkflow;
                        newWFButt.ApplyTo = workflowGroup.ApplyTo;
                        newWFButt.Name = currenFlow.Name;
                        newWFButt.Caption = Tr.TranslateMM(workFlows[i].CaptionForExistingObject);
                        newWFButt.Id = currenFlow.Reference.ToSqlString();
                        newWFButt.DisableInShowMode = false;
                        cnt++;
                    }
                }
                if (currenFlow.CanStartForNewObject)
                {
                    if (currenFlow.SourceBaseClass.Equals(mmClass) || currenFlow.SourceBaseClass.Equals(mmClassWithoutStereotype))
                    {
                        if (!bLicWriteAccess && currenFlow.ObjectPermission != AlfaWorkflowTemplate.Permissions.WriteAccess)
                        {
                            continue;
                        }
                        AlfaButton newWFButt = workflowGroup.CreateChildButton();
                        newWFButt.Tag = new AlfaWorkflowInfo(currenFlow, true);
                        newWFButt.Operation = ButtonOperation.ProcessWorkflow;
                        newWFButt.ApplyTo = workflowGroup.ApplyTo;
                        newWFButt.Name = currenFlow.Name;
                        newWFButt.Caption = Tr.TranslateMM(workFlows[i].CaptionForNewObject);
                        newWFButt.Id = currenFlow.Reference.ToSqlString();
                        newWFButt.DisableInShowMode = false;
                        cnt++;
                    }
                }
            }
            // Children are sorted by their translated caption. Entries for existing and new
            // objects of one template end up wherever their captions place them.
            workflowGroup.MenuItems.SortByCaption();
            if (cnt == 0)
            {
                // An empty group is removed even when it already existed, so no empty Workflow
                // menu remains.
                rootButton.RemoveChildButton(workflowGroup);
                return false;
            }
            else
            {
                workflowGroup.DisableInShowMode = false;
            }
            return true;
        }
        /// <summary>
        /// Adds a filter button whose hint is the view's filter summary. view must be set, since it
        /// is used without a check. ApplyTo is empty, unlike the system-scoped dashboard filter
        /// button below.
        /// </summary>
        private void CreateShowViewFilterButton()
        {
            CockpitEmbeddedFilteSummaryDef summary = new CockpitEmbeddedFilteSummaryDef();
            view.GetFilterSummaryForCockpitEmbeddedView(summary);
            AlfaButton filterBtn = rootButton.CreateChildButton();
            filterBtn.Operation = ButtonOperation.ShowViewFilter;
            filterBtn.Name = Name + "_sow_filter_btn";
            filterBtn.Id = Id + "_sfb";
            filterBtn.Picture = "torlafen torlafen-icon-filter";
            filterBtn.Caption = Tr.Translate("Filter");
            filterBtn.ApplyTo = "";
            filterBtn.Hint = summary.Summary;
            filterBtn.DisableInShowMode = false;
        }
        /// <summary>
        /// Adds the standard dashboard filter button, scoped to System. The Name and Id suffixes
        /// keep it apart from the view filter button of the same object.
        /// </summary>
        private void CreateDwbFilterButton()
        {
            AlfaButton filterBtn = rootButton.CreateChildButton();
            filterBtn.Operation = ButtonOperation.ShowDwbFilter;
            filterBtn.Name = Name + "_dwb_filter_btn";
            filterBtn.Id = Id + "_dwb_fb";
            filterBtn.Picture = "torlafen torlafen-icon-filter";
            filterBtn.Caption = Tr.Translate("Filter");
            filterBtn.ApplyTo = "System";
            filterBtn.DisableInShowMode = false;
            filterBtn.IsStandard = true;
        }

        /// <summary>
        /// Adds the Capture Data group when the view belongs to a report whose data capture options
        /// enable at least one of template creation, upload or a status report. The group is kept
        /// in the dataCaptureBtn field. Its children are created only for the options that are on.
        /// </summary>
        private void CreateDataCaptureButton()
        {
            if(view != null && view.ViewDef != null)
            {
                AlfaReport report = view.ViewDef.OwnerTag as AlfaReport;
                if(report != null && report.DataCaptureInfo != null)
                {
                    if(report.DataCaptureInfo.EnableDataCaptureTemplateCreate ||
                       report.DataCaptureInfo.EnableDataCaptureUpload ||
                       !string.IsNullOrWhiteSpace(report.DataCaptureInfo.DataCaptureTemplateStatusReport))
                    {
                        dataCaptureBtn = rootButton.CreateChildButton();
                        dataCaptureBtn.IsStandard = true;
                        dataCaptureBtn.DisableInShowMode = false;
                        dataCaptureBtn.Operation = ButtonOperation.ShowGroup;
                        dataCaptureBtn.Name = "DataCapture";
                        dataCaptureBtn.Picture = "DataCaptureTemplate";
                        dataCaptureBtn.Caption = Tr.Translate("Capture Data");
                        dataCaptureBtn.Hint = Tr.Translate("");
                        // Template creation adds two actions, generate and download. Both carry
                        // the capture settings in Tag1 and use the report's own ApplyTo.
                        if (report.DataCaptureInfo.EnableDataCaptureTemplateCreate)
                        {
                            AlfaButton downloadTemplateBtn = dataCaptureBtn.CreateChildButton();
                            downloadTemplateBtn.DisableInShowMode = true;
                            downloadTemplateBtn.ApplyTo = report.DataCaptureInfo.ApplyTo;
                            downloadTemplateBtn.Name = "DataCapture_GenerateTemplate";
                            downloadTemplateBtn.Type = AlfaButtonType.Action;
                            downloadTemplateBtn.Operation = ButtonOperation.DataCapture_GenerateTemplate;
                            downloadTemplateBtn.Caption = Tr.Translate("Generate XLSX File");
                            downloadTemplateBtn.Tag1 = report.DataCaptureInfo;
                            AlfaButton downloadTemplateLinkBtn = dataCaptureBtn.CreateChildButton();
                            downloadTemplateLinkBtn.DisableInShowMode = true;
                            downloadTemplateLinkBtn.ApplyTo = report.DataCaptureInfo.ApplyTo;
                            downloadTemplateLinkBtn.Name = "DataCapture_DownloadTemplate";
                            downloadTemplateLinkBtn.Type = AlfaButtonType.Action;
                            downloadTemplateLinkBtn.Operation = ButtonOperation.DataCapture_DownloadTemplate;
                            downloadTemplateLinkBtn.Caption = Tr.Translate("Download XLSX File");
                            downloadTemplateLinkBtn.Tag1 = report.DataCaptureInfo;
                        }
                        if(report.DataCaptureInfo.EnableDataCaptureUpload)
                        {
                            AlfaButton uploadTemplateBtn = dataCaptureBtn.CreateChildButton();
                            uploadTemplateBtn.DisableInShowMode = true;
                            uploadTemplateBtn.ApplyTo = "Action";
                            uploadTemplateBtn.Name = "DataCapture_UploadTemplate";
                            uploadTemplateBtn.Type = AlfaButtonType.Action;
                            uploadTemplateBtn.Operation = ButtonOperation.DataCapture_UploadTemplate;
                            uploadTemplateBtn.Caption = Tr.Translate("Import Data from XLSX File");
                            uploadTemplateBtn.Tag1 = report.DataCaptureInfo;
                        }
                        if (!string.IsNullOrWhiteSpace(report.DataCaptureInfo.DataCaptureTemplateStatusReport))
                        {
                            // The status report is looked up by the configured name, and its
                            // button opens it as a "Report:" view. If the lookup fails, no button
                            // is added for it.
                            AlfaReport statusReport = ms.ReportManager.GetReport(report.DataCaptureInfo.DataCaptureTemplateStatusReport);
                            if(statusReport != null)
                            {
                                AlfaButton openTemplateStatusReport = dataCaptureBtn.CreateChildButton();
                                openTemplateStatusReport.DisableInShowMode = true;
                                openTemplateStatusReport.ApplyTo = report.DataCaptureInfo.ApplyTo;
                                openTemplateStatusReport.Name = "DataCaptureTemplateStatusReport";
                                openTemplateStatusReport.Type = AlfaButtonType.Action;
                                openTemplateStatusReport.Operation = ButtonOperation.OpenView;
                                openTemplateStatusReport.View = "Report:" + statusReport.Reference?.ToString();
                                openTemplateStatusReport.Caption = Tr.Translate("Open Data Capture Status Report");
                                openTemplateStatusReport.Tag1 = report.DataCaptureInfo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets actionButton only in cockpit GUI mode, outside any wizard, and only when both the
        /// definition and the user's settings allow an action button. The field is cleared first,
        /// so every early return leaves it null.
        /// </summary>
        public virtual void CreateActionButton()
        {
            actionButton = null;
            if (HasWizardParent())
            {
                return;
            }
            if (ms.GuiMode != AlfaGuiMode.Cockpit)
            {
                return;
            }
            if (!objDef.HasActionButton)
            {
                return;
            }
            if (!ms.User.UserSettings.ShowActionButton)
            {
                return;
            }
            AlfaButton alfaButton = new AlfaButton();
            alfaButton.Name = "Action";
            alfaButton.Caption = Tr.Translate("Action");
            actionButton = alfaButton;
        }

        /// <summary>
        /// Walks the Parent chain starting with this object itself, so an object that is itself an
        /// AlfaWizard also returns true.
        /// </summary>
        public bool HasWizardParent()
        {
            IPresentationObject currentObj = this;
            do
            {
                if (currentObj is AlfaWizard)
                {
                    return true;
                }
                currentObj = currentObj.Parent;
            } while (currentObj != null);

            return false;
        }

        /// <summary>
        /// An inplace selector is possible only outside design mode, in a view that is not a
        /// debugger, and when at least one button qualifies as a selector button.
        /// </summary>
        protected bool CanHaveInplaceSelector()
        {
            if (view == null) { return false; }
            if (viewMode == AppViewMode.Design) { return false; }
            // No inplace selector for Debugger
            if (view.ViewType == AlfaViewType.Debugger) { return false; }
            if (GetInplaceSelectorButtons().Count == 0) { return false; }
            return true;
        }

        /// <summary>
        /// Replaces any existing selector with a new one seeded from the settings that
        /// CloseInplaceSelector saved last. In design mode of either the application or the object
        /// view, the old selector is still disposed, the field stays null and false is returned.
        /// Init runs only when bInit is set.
        /// </summary>
        public virtual bool CreateInplaceSelector(bool bInit)
        {
            if (inplaceSelector != null)
            {
                inplaceSelector.Dispose();
                inplaceSelector = null;
            }
            if (viewMode == AppViewMode.Design || ObjectViewMode == ObjectViewMode.Design)
            {
                return false;
            }
            inplaceSelector = new AlfaInplaceSelector(this);
            inplaceSelector.IPSRunTimeSettings = ipsSettings;
            if (bInit)
            {
                inplaceSelector.Init();
            }
            return true;
        }

        /// <summary>
        /// Saves the selector's settings into ipsSettings before disposing it, so the next
        /// CreateInplaceSelector restores them. Calling it with no selector open changes nothing.
        /// </summary>
        public virtual void CloseInplaceSelector()
        {
            if (inplaceSelector != null)
            {
                ipsSettings = inplaceSelector.GetSelectorSettings();
                inplaceSelector.Dispose();
                inplaceSelector = null;
            }
        }

        /// <summary>
        /// Returns every button in the tree that is visible along its whole parent chain, has a
        /// non-blank InplaceSelector and applies exactly to "BaseInstance". Removal runs from the
        /// end so that RemoveAt does not shift the entries still to be checked.
        /// </summary>
        public AlfaButtonArray GetInplaceSelectorButtons()
        {
            AlfaButtonArray selectorBtns = new AlfaButtonArray();
            rootButton.GetAllChildren(selectorBtns);
            for (int i = selectorBtns.Count - 1; i >= 0; i--)
            {
                if (!IsButtonVisible(selectorBtns[i])
                    || selectorBtns[i].InplaceSelector.Trim() == "" || selectorBtns[i].ApplyTo != "BaseInstance")
                {
                    selectorBtns.RemoveAt(i);
                }
            }
            return selectorBtns;
        }

        /// <summary>
        /// A button counts as visible only if it and every ancestor are Visible. The recursion
        /// stops at a button with no parent.
        /// </summary>
        protected bool IsButtonVisible(AlfaButton aBtn)
        {
            if (!aBtn.Visible) { return false; }
            if (aBtn.Parent == null) { return true; }
            return IsButtonVisible(aBtn.Parent);
        }

        /// <summary>
        /// Hides the ShowInplaceSelector button when no selector buttons qualify, and otherwise
        /// enables it if any of them is enabled. It never sets Visible back to true.
        /// </summary>
        protected void RescanInplaceSelectorButton()
        {
            AlfaButton selectBtn = rootButton.FindButtonByName("ShowInplaceSelector");
            if (selectBtn != null)
            {
                AlfaButtonArray selectorBtns = GetInplaceSelectorButtons();
                if (selectorBtns.Count == 0)
                {
                    selectBtn.Visible = false;
                    return;
                }
                bool bEnabled = false;
                for (int i = 0; i < selectorBtns.Count; i++)
                {
                    if (selectorBtns[i].Enabled) { bEnabled = true; break; }
                }
                selectBtn.Enabled = bEnabled;
            }
        }

        /// <summary>
        /// Loads an instance through the model source. If the lookup fails and the reference has a
        /// negative instance id, it creates a temporary instance of the referenced class with that
        /// id. It returns null for an empty reference or an unknown class.
        /// </summary>
        private AlfaInstance ReadInstance(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
            { return null; }
            AlfaInstance retInst = ms.GetInstance(aRef);
            if (retInst == null && aRef.InstanceId < 0)
            {
                AlfaClass cls = ms.FindClassById(aRef.ClassId);
                if (cls == AlfaClass.Null)
                { return null; }
                retInst = ms.CreateTmpInstance(cls, aRef.InstanceId);
            }
            return retInst;
        }

        /// <summary>
        /// Works like ReadInstance, but loads through GetActualInstance before falling back to a
        /// temporary instance.
        /// </summary>
        protected AlfaInstance ReadActualInstance(AlfaReference aRef)
        {
            if (aRef.IsEmpty)
            { return null; }
            AlfaInstance retInst = ms.GetActualInstance(aRef);
            if (retInst == null && aRef.InstanceId < 0)
            {
                AlfaClass cls = ms.FindClassById(aRef.ClassId);
                if (cls == AlfaClass.Null)
                { return null; }
                retInst = ms.CreateTmpInstance(cls, aRef.InstanceId);
            }
            return retInst;
        }

        /// <summary>
        /// On a server only, removes leaf OpenDiagramDesigner buttons unless the view is in edit
        /// mode and the user has diagram designer access. Buttons without a parent stay in place.
        /// Backward iteration over the collected array keeps removals from disturbing the loop.
        /// </summary>
        public void FilterWebServiceButtons()
        {
            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Server)
            { return; }
            if (rootButton == null)
            { return; }
            AlfaButtonArray btns = new AlfaButtonArray();
            rootButton.GetEndChildren(btns);
            for (int i = btns.Count - 1; i >= 0; i--)
            {
                AlfaButton aBtn = btns[i];
                if (aBtn.Operation != ButtonOperation.OpenDiagramDesigner)
                { continue; }
                if ((viewMode != AppViewMode.Edit) || !ms.User.HasDiagramDesignerAccess)
                {
                    if (aBtn.Parent != null)
                    {
                        aBtn.Parent.MenuItems.Remove(aBtn);
                    }
                }
            }
        }
    }
}
