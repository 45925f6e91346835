/*
 * Supplies the property-grid descriptors for decision trees, their nodes and their branches. Each
 * is built on AlfaObjDescriptor with a caption and the type string of its design template.
 * ChangeMember runs name checks before delegating to base.ChangeMember, and a check that throws
 * ArgumentException leaves before the base call. Value lists come from the model: class names and
 * groups for the tree, the class's stereotypes for the Stereotypes editor, and non-container class
 * properties for the Values names. Node and branch descriptors keep the owning DecisionTreeDef
 * passed to their constructors, and the branch descriptor reads its class name from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using PrideRen;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
    /// <summary>
    /// A presentation descriptor for the TorlafenPropertyGrid.
    /// </summary>
    public class DecisionTreeDefDescriptor : AlfaObjDescriptor, IAlfaNameValueCollectionDescriptor
    {
        /// <summary>
        /// Binds the tree to DecisionTreeDefTemplate through the type string, so a rename of that
        /// class or its assembly must be mirrored here.
        /// </summary>
        public DecisionTreeDefDescriptor(IAlfaPropertyGrid aGrid, DecisionTreeDef anObj)
            : base(aGrid, anObj, "Decision Tree Definition", "ZendeLin.DecisionTreeDefTemplate,ZendeLin")
        {
        }

        /// <summary>
        /// Performs member changed operations.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            // Member names are compared exactly with the second argument of the template's
            // AlfaDMember attributes.
            if (md.Name == "Name")
            {
                CheckName(md, (string)aVal);
            }
            if (md.Name == "Accessibility")
            {
                CheckAccessibility((AlfaAccessibility)aVal);
            }

            // Reached only when the checks above did not throw, so a duplicate name is never
            // passed on to the base.
            return base.ChangeMember(md, aVal);
        }        

        // Checks if name was changed and reports
        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            // The new name is looked up in the view manager's DecisionTrees collection.
            DecisionTreeDef dt = grid.ModelSource.ViewManager.DecisionTrees.FindByName(aName);
            // Finding the tree itself is allowed, so re-entering the current name passes. For a
            // tree named Approve, setting Approve again finds baseObject and throws nothing.
            if (dt != null && dt != baseObject)
            {
                throw new ArgumentException(Tr.Translate("A decision tree with the same name already exists. Please define a unique name for the selected decision tree."), 
                    Tr.Translate("Name"));
            }

            // The shared name check runs only after the uniqueness test, with the same arguments
            // the node descriptor uses.
            MMDesignUtils.CheckName(aName, false, 128);
        }

        private void CheckAccessibility(AlfaAccessibility newAcs)
        {
        }

        /// <summary>
        /// Gets object list.
        /// </summary>
        /// <param name="pd">The property descriptor to get the list for.</param>
        /// <param name="attrArray">The list to fill.</param>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            DecisionTreeDef enabledAttrArray = (DecisionTreeDef)baseObject;            

            // The two lists have different roles: attrArray receives the tree's current
            // stereotypes, while the return value holds the names the editor can choose from.
            if (pd.Name == "Stereotypes")
            {
                ArrayExtensions.AddRange(attrArray, enabledAttrArray.Stereotypes);
                AlfaStrArray classBaseClasses = new AlfaStrArray();
                // With no matching class, or a class without stereotypes, the choice list stays
                // empty while attrArray still gets the current selection. Example: a tree whose
                // class has stereotypes A and B and which already uses A gets attrArray [A] and
                // returns [A, B].
                AlfaClass cls = grid.ModelSource.FindClassByName(enabledAttrArray.ClassName);
                if (cls != null && cls.Stereotypes != null)
                    classBaseClasses = cls.Stereotypes.GetNames();
                return classBaseClasses;
            }            

            // Any other member gets an empty list, and attrArray is left untouched.
            return new AlfaStrArray();
        }

        /// <summary>
        /// Sets object list.
        /// </summary>
        /// <param name="pd">The property descriptor to get the list for.</param>
        /// <param name="resArray">The fill to take the attributes from.</param>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            DecisionTreeDef enabledAttrArray = (DecisionTreeDef)baseObject;

            if (pd.Name == "Stereotypes")
            {
                // Items are copied in the editor's order into a fresh array; an empty result gives
                // an empty array, not null.
                AlfaStrArray attrArray = new AlfaStrArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    attrArray.AddItem(resArray[i]);
                }
                return attrArray;
            }

            // Every member other than Stereotypes yields null.
            return null;
        }

        /// <summary>
        /// Tells PropertyGrid if the property with metadata has value list.
        /// </summary>
        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            // Both members carry HasConverter in the template; here they are declared to have a
            // value list, which GetMemberCollection serves.
            if (md.Name == "ClassName" || md.Name == "Group")
            {
                return true;
            }

            return base.HasMemberCollection(md);
        }
        /// <summary>
        /// Tells PropertyGrid if the property with metadata can contain own data
        /// or has value list only.
        /// </summary>
        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Group accepts text outside the list, so a new group name can be entered, while
            // ClassName is limited to the listed classes.
            if (md.Name == "Group")
            {
                return false;
            }

            if (md.Name == "ClassName")
            {
                return true;
            }

            return base.IsMemberCollectionExclusive(md);
        }

        public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == "Group")
            {
                AlfaStrArray groupList = grid.ModelSource.ViewManager.DecisionTrees.GetGroups();
                //for no grup in explorer
                groupList.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(groupList);
            }
            if (md.Name == "ClassName")
            {
                AlfaStrArray classList = grid.ModelSource.GetAllClassNames(false, IsDesignLight, false, false);
                // Sorting happens before the blank is inserted so the empty entry stays first:
                // [Risk, Asset] becomes ["", Asset, Risk].
                classList.Sort();
                classList.Insert(0, "");
                return new TypeConverter.StandardValuesCollection(classList);
            }
            return base.GetMemberCollection(md);
        }
        /// <summary>
        /// Tells PropertyGrid if the property with metadata can contain own data
        //  or has value list only.
        /// </summary>
        public override bool OwnsValue(AlfaMemberDescriptor md)
        {
            // Values is served through IAlfaNameValueCollectionDescriptor, with its names coming
            // from GetNameList below.
            if (md.Name == "Values")
                return true;

            return base.OwnsValue(md);			
        }       
        
        /// <summary>
        /// Builds the names offered for Values. Other members, a blank ClassName or a class that
        /// cannot be found all give an empty list.
        /// </summary>
        public AlfaStrArray GetNameList(AlfaObjPropDescriptor pd)
        {
            AlfaStrArray res = new AlfaStrArray();
            DecisionTreeDef treeDef = (DecisionTreeDef)baseObject;

            if (pd.Name == "Values")
            {
                if (treeDef.ClassName != "")
                {
                    AlfaClass cls = grid.ModelSource.FindClassByName(treeDef.ClassName);
                    if (cls != null)
                    {
                        for (int j = 0; j < cls.GlobalProperties.Count; j++)
                        {
                            AlfaProperty property = cls.GlobalProperties[j] as AlfaProperty;
                            // A StereotypeSelector tree leaves its class's Stereotype property out
                            // of the list; other tree types keep it.
                            if (property.Name == "Stereotype" && treeDef.Type == DecisionTreeType.StereotypeSelector) 
                            {
                                continue;
                            }
                            // Container properties are never offered, and the order follows
                            // GlobalProperties. Example: with Name, Stereotype and a container
                            // Children, a StereotypeSelector tree gets [Name].
                            if (!property.IsContainer())
                            {
                                res.Add(property.Name);
                            }
                        }
                    }
                }
            }

            return res;
        }
    }

    /// <summary>
    /// A presentation descriptor for the TorlafenPropertyGrid.
    /// </summary>
    public class DecisionTreeNodeDefDescriptor : AlfaObjDescriptor
    {
        private DecisionTreeDef decisionTree;

        /// <summary>
        /// Binds the node to DecisionTreeNodeDefTemplate through the type string and keeps aTree in
        /// decisionTree.
        /// </summary>
        public DecisionTreeNodeDefDescriptor(IAlfaPropertyGrid aGrid, DecisionTreeDef aTree, DecisionTreeNodeDef anObj)
            : base(aGrid, anObj, "Decision Tree Node Definition", "ZendeLin.DecisionTreeNodeDefTemplate,ZendeLin")
        {
            decisionTree = aTree;
        }

        /// <summary>
        /// Performs member changed operations.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name.Equals("Name"))
            {
                // Node names get only the shared name check; unlike trees and branches, no
                // uniqueness lookup is made here.
                MMDesignUtils.CheckName((String)aVal, false, 128);
            }
            return base.ChangeMember(md, aVal);
        }

        /// <summary>
        /// Gets object list.
        /// </summary>
        /// <param name="pd">The property descriptor to get the list for.</param>
        /// <param name="attrArray">The list to fill.</param>
        public override IList GetObjectsForCollectionEditor(AlfaObjPropDescriptor pd, IList attrArray)
        {
            DecisionTreeNodeDef enabledAttrArray = (DecisionTreeNodeDef)baseObject;
            if (pd.Name == "Branches")
            {
                
                // The node's own Branches collection is returned and attrArray is not filled,
                // unlike the tree descriptor's handling of Stereotypes.
                return enabledAttrArray.Branches;
            }

            return new AlfaStrArray();
        }

        /// <summary>
        /// Sets object list.
        /// </summary>
        /// <param name="pd">The property descriptor to get the list for.</param>
        /// <param name="resArray">The fill to take the attributes from.</param>
        public override object SetObjectsFromCollectionEditor(AlfaObjPropDescriptor pd, IList resArray)
        {
            if (pd.Name == "Branches")
            {
                // A new DecisionTreeBranchDefArray is built in the edited order. Each item is
                // cast, so an item of another type raises InvalidCastException.
                DecisionTreeBranchDefArray attrArray = new DecisionTreeBranchDefArray();
                for (int i = 0; i < resArray.Count; i++)
                {
                    attrArray.Add((DecisionTreeBranchDef)resArray[i]);
                }
                return attrArray;
            }
            // Members other than Branches yield null.
            return null;
        }
    }

    /// <summary>
    /// A presentation descriptor for the TorlafenPropertyGrid.
    /// </summary>
    public class DecisionTreeBranchDefDescriptor : AlfaObjDescriptor, IAlfaNameValueCollectionDescriptor
    {
        private DecisionTreeDef decisionTree;

        /// <summary>
        /// The owning tree supplies ClassName for GetNameList, since the branch template has no
        /// class member of its own.
        /// </summary>
        public DecisionTreeBranchDefDescriptor(IAlfaPropertyGrid aGrid, DecisionTreeDef aTree, DecisionTreeBranchDef anObj)
            : base(aGrid, anObj, "Decision Tree Branch Definition", "ZendeLin.DecisionTreeBranchDefTemplate,ZendeLin")
        {
            decisionTree = aTree;
        }

        /// <summary>
        /// Performs member changed operations.
        /// </summary>
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == "Name")
            {
                CheckName(md, (string)aVal);
            }
            return base.ChangeMember(md, aVal);
        }
        // Checks if name was changed and reports
        public void CheckName(AlfaMemberDescriptor md, string aName)
        {
            // Duplicates are searched through the branch's FromNode.FindBranch, not the tree-wide
            // lookup used for tree names. Matching the branch itself lets the current name be
            // re-entered.
            DecisionTreeBranchDef dtn = ((DecisionTreeBranchDef)baseObject).FromNode.FindBranch(aName);
            if (dtn != null && dtn != baseObject)
            {
                throw new ArgumentException(Tr.Translate("A decision tree branch with the same name already exists. Please define a unique name for the selected decision tree branch."), Tr.Translate("Name"));
            }

            // Uses the two-argument overload, unlike the tree and node checks.
            MMDesignUtils.CheckName(aName, false);
        }

        /// <summary>
        /// Tells PropertyGrid if the property with metadata can contain own data
        //  or has value list only.
        /// </summary>
        public override bool OwnsValue(AlfaMemberDescriptor md)
        {
            if (md.Name == "Values")
                return true;

            return base.OwnsValue(md);			
        }       

        public AlfaStrArray GetNameList(AlfaObjPropDescriptor pd)
        {
            AlfaStrArray res = new AlfaStrArray();

            if (pd.Name == "Values")
            {
                // Builds the same list as the tree's Values names from the owning tree's class,
                // except that the Stereotype property is never skipped.
                if (decisionTree.ClassName != "")
                {
                    AlfaClass cls = grid.ModelSource.FindClassByName(decisionTree.ClassName);
                    if (cls != null)
                    {
                        for (int j = 0; j < cls.GlobalProperties.Count; j++)
                        {
                            AlfaProperty property = cls.GlobalProperties[j] as AlfaProperty;

                            if (!property.IsContainer())
                            {
                                res.Add(property.Name);
                            }
                        }
                    }
                }
            }

            return res;
        }
    }
}
