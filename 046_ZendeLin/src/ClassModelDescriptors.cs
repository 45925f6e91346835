/*
 * Defines the property-grid templates for a class's operation list and for a single class
 * operation, and a descriptor that connects the operation list to a collection editor. The
 * descriptor gives the editor the names of the class's operations. When the editor returns a list
 * of names, the descriptor finds each one in the class's operations and builds a new
 * ClassOperations in that order. Members other than SortedOperations get an empty AlfaStrArray
 * from the getter and null from the setter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using QuanoLix;
using PrideRen;
using MibeNor;
using AlfaCore;
using AlfaCore.ClassModelDefs;

namespace ZendeLin
{
    /// <summary>
    /// Template named by type string in AlfaClassOperationDescriptor's base call; its one field
    /// supplies the grid entry for ordering a class's operations.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class AlfaClassOperationTemplate
    {
        /// <summary>
        /// The member name SortedOperations is the string both collection-editor overrides compare
        /// with pd.Name, so renaming it here alone stops the editor from receiving operation names.
        /// </summary>
        [AlfaDMemberAttribute("Sort Class Operations", "SortedOperations",
                                IsEditable = false, 
                                DesignEditorType = AlfaPropGridEditorTypes.CheckObjectsDlg,
                                Description = "To sort the class operations.")]
        public ClassOperations sortedClassOperations = null;
    }

    /// <summary>
    /// Descriptor for an AlfaClass that turns its operations into a list of names for a collection
    /// editor, and turns the edited name list back into operations.
    /// </summary>
    public class AlfaClassOperationDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// The same class object given to the base constructor, kept typed so both overrides can
        /// read its Operations.
        /// </summary>
        private AlfaClass _pClass;

        #region Constructors
        public AlfaClassOperationDescriptor(IAlfaPropertyGrid aGrid, AlfaClass aClass)
            : base(aGrid, aClass, "Briritor Class", "ZendeLin.AlfaClassOperationTemplate,ZendeLin")
        {
            _pClass = aClass;
        }
        #endregion Constructors

        #region SCMM

        /// <summary>
        /// Builds the editor's item list for SortedOperations by copying each operation's Name in
        /// the class's current order.
        /// </summary>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
           
                if (pd.Name == "SortedOperations")
                {
                    // an array list with op names
                    ArrayList tmp = new ArrayList();
                    // Only names go to the editor; SetObjectsFromCollectionEditor maps them back
                    // to operations by name, so the two methods must agree on the item type.
                    _pClass.Operations.ForEach(op => tmp.Add(op.Name));
                    
                    return tmp;
                }
            // Any other member gets an empty string array rather than null.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Rebuilds the operation order from the names the editor returns for SortedOperations.
        /// </summary>
        public override Object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
                if (pd.Name == "SortedOperations")
                {
                    ClassOperations newOps = new ClassOperations();

                    // Each item is matched with object.Equals against operation names. For
                    // example, operations A, B, C with editor result C, A, B give newOps C, A, B.
                    foreach (var item in resArray)
                    {
                        // find underlying operation
                        ClassOperation op = _pClass.Operations.Find(o => object.Equals(o.Name,item));
                        // Each returned item adds one entry, so newOps has exactly as many entries
                        // as resArray, in the editor's order.
                        newOps.Add(op);
                    }
                    // A new collection is returned; _pClass.Operations itself is not reordered by
                    // this method.
                    return newOps;
                }
            return null;
        }
        #endregion SCMM

    }

    /// <summary>
    /// Template listing the grid entries for one class operation; each attribute gives the caption,
    /// the member name, how it is edited in Expand, and its group and help text.
    /// </summary>
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public class ClassOperationTemplate
    {
        [AlfaDMemberAttribute("Generic", "Generic", IsReadOnly = true, ShowInExpand = false,
                                Description = "")]
        public bool bGeneric = false;

        [AlfaDMemberAttribute("Comment", "Comment", ShowInExpand = true, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string Comment = null;

        [AlfaDMemberAttribute("Name", "Name", ShowInExpand = true,
                                EditInExpand = ExpandEditModes.All,
                                Description = "")]
        public string name = null;

        [AlfaDMemberAttribute("Caption", "Caption", ShowInExpand = true,
                                EditInExpand = ExpandEditModes.All,
                                Description = "")]
        public string caption = null;

        [AlfaDMemberAttribute("Confirm Message", "ConfirmMessage",
                        EditInExpand = ExpandEditModes.All, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
        public string confirmMessage = null;

        /// <summary>
        /// The caption Type is bound to the member Type_Design rather than Type, and its values
        /// come through a converter.
        /// </summary>
        [AlfaDMemberAttribute("Type", "Type_Design", ShowInExpand = true,
        EditInExpand = ExpandEditModes.All, HasConverter=true,
                        Description = "")]
        public string type = null;

        /// <summary>
        /// Shown in Expand but read-only there, unlike the neighbouring entries, which use
        /// ExpandEditModes.All.
        /// </summary>
        [AlfaDMemberAttribute("Access in User Interface", "Access", ShowInExpand = true,
                                EditInExpand = ExpandEditModes.ReadOnly,
                                    Description = "")]
        public ButtonAccessRight access;

        [AlfaDMemberAttribute("Transaction","Transaction", ShowInExpand = true, EditInExpand = ExpandEditModes.All,
                        Description = "")]
        public bool bTrans;

        [AlfaDMemberAttribute("Accessibility","Accessibility")]
        public AlfaAccessibility accessibility;

        [AlfaDMemberAttribute("Visibility","Visibility")]
        public Visibility visibility;

        /// <summary>
        /// Context, source and target classes share the ClassOperSources type, while the relation
        /// class below is a plain string; all four use converters.
        /// </summary>
        [AlfaDMemberAttribute("Base Context Class", "ContextClass", ShowInExpand = true,
        HasConverter=true, EditInExpand = ExpandEditModes.All,
                        Description = "Define a context class if the button shall only be displayed in a view with a base class that is the same as the context class.")]
        public ClassOperSources cntxClass;

        [AlfaDMemberAttribute("Source Class", "SourceClass", ShowInExpand = true,
        HasConverter=true, EditInExpand = ExpandEditModes.All,
                        Description = "If the button opens an editor, selector, or navigation target,  specify the object class for which the editor, selector, or view opens.")]
        public ClassOperSources srcClass;

        [AlfaDMemberAttribute("Target Class", "TargetClass", ShowInExpand = true,
        HasConverter=true, EditInExpand = ExpandEditModes.All,
                        Description = "If the button creates or deletes an object, specify the object class that is created or deleted.")]
        public ClassOperSources trgClass;

        [AlfaDMemberAttribute("Relation Class", "RelationClass",
                        ShowInExpand = true, HasConverter = true, EditInExpand = ExpandEditModes.All,
                        Description = "For operations that add or delete relations, specify the object class with the property that determines the relation.")]
        public string relClass;

        [AlfaDMemberAttribute("Relation Property", "RelationProp",
                        Description = "For operations that add or delete relations, specify the object class property that determines the relation.",
                        ShowInExpand = true, HasConverter = true, EditInExpand = ExpandEditModes.All)]
        public string relProp;

        /// <summary>
        /// The caption Parameter is bound to the member View; together with Arguments it forms the
        /// Views group.
        /// </summary>
        [AlfaDMemberAttribute("Parameter", "View", Description = "Provide a parameter value. For testing.",
                            IsEditable = true, HasConverter = true, Group = "Views", EditInExpand = ExpandEditModes.All)]
        public string parameter;


        /// <summary>
        /// Unlike Parameter, this entry has no converter, so arguments are entered as free text.
        /// </summary>
        [AlfaDMemberAttribute("Arguments", "Arguments", Description = "Provide arguments for the selected Parameter. For testing.", 
                            IsEditable = true, HasConverter = false, Group = "Views", EditInExpand = ExpandEditModes.All)]
        public string arguments;

        /// <summary>
        /// First entry of the object-based context group; the selection-based mode below sits in
        /// its own group.
        /// </summary>
        [AlfaDMemberAttribute("Enabled", "ObjectBasedMode", Group = "Object-Based Operation Context", ShowInExpand = true,
                                EditInExpand = ExpandEditModes.All,
                                 Description = "Select Disable to optionally hide the button from class-based content areas of the object class.")]
        public ClassOperObjectBasedModes objMode;

        [AlfaDMemberAttribute("Source", "SelectionBasedMode", ShowInExpand = true, Group = "Selection-Based Operation Context",
                                EditInExpand = ExpandEditModes.All,
                                Description = "Define when the button shall be active. Single = a single object is selected, Multiple = multiple objects are selected, Disabled = button is never active, or System = button is always active.")]
        public ClassOperSelectionModes selMode;

        /// <summary>
        /// Stored as an int but shown as a picture and edited with the icon selector.
        /// </summary>
        [AlfaDMemberAttribute("Icon", "Picture", Group = "User Interface", EditInExpand = ExpandEditModes.All,
                IsEditable = true, HasPicture = true, DesignEditorType = AlfaPropGridEditorTypes.IconSelector,
                Description = "Defines the name of the icon. For testing.")]
        public int icon;

        [AlfaDMemberAttribute("Button Location",
                "Location", Description = "Select one of the predefined values.",
                                EditInExpand = ExpandEditModes.All, Group = "User Interface", IsEditable = true)]
        public ButtonLocation btnLoc;
    }
}
