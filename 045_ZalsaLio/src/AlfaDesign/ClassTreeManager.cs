/*
 * Builds and refreshes a WinForms tree of the class model with six top-level sections: classes,
 * enumerations, property groups, meta-model cultures, API cultures and database views. RescanTree
 * clears everything, adds the "Class Model" root and runs each section builder in turn, after
 * first setting that section's cached root field to null so the builder adds a fresh group node
 * rather than clearing a removed one. Each node's Tag holds either a model object or a string
 * marker, and SetNodeImage picks the icon from that Tag's type and from whether the tree is in
 * design or design-light mode. Context-menu handlers add operations to the model and append nodes
 * without a full rescan, while SaveMetaModel writes pending model changes back to the database.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ClassModelDefs;
using PrideRen;
using BellaTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Forms;

namespace AlfaDesign
{
    public partial class ClassTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Backing field for EnableGenerateCustomEditor; it starts as true.
        /// </summary>
        private bool bEnableGenerateCustomEditor = true;

        /// <summary>
        /// String markers stored in the Tag of grouping nodes so they can be told apart from
        /// model-object nodes; ExpandAllProperties, for example, finds the two property groups by
        /// comparing their Tag against PROPERTIES and CALCULATED_PROPERTIES.
        /// </summary>
        private const String PROPERTIES = "PROPERTIES";
        private const String KEYGROUP = "CLASSKEYS";
        private const String AUDITKEYGROUP = "AUDITKEYS";
        private const String BUTTON_OPERATIONS = "BUTTON_OPERATIONS";
        private const String GENERIC_OPERATIONS = "GENERIC_OPERATIONS";
        private const String DBVIEW_GROUP = "DBVIEW_GROUP";
        private const String CALCULATED_PROPERTIES = "CALCULATED_PROPERTIES";

        /// <summary>
        /// Cached section roots: each Create*Tree builder adds its group node when the field is
        /// null and only clears that node's children when it is not, so RescanTree nulls them after
        /// Nodes.Clear.
        /// </summary>
        private TreeNode root;
        private TreeNode classRoot;
        private TreeNode enumRoot;
        private TreeNode mmCulRoot;
        private TreeNode apiCulRoot;
        private TreeNode dbViewRoot;
        private TreeNode propGrRoot;
        private bool bClassTechNameIntegrated;
        /// <summary>
        /// When true, RebuildClassPropertiesNodes lists properties ordered by Name; when false,
        /// they keep the order of the source collection.
        /// </summary>
        private bool bSortPropertiesByName;

        /// <summary>
        /// Taken from the model source at construction; it supplies the views for CreateDbExtTree,
        /// becomes the Tag of the "Database Views" node and is saved by SaveMetaModel.
        /// </summary>
        public AlfaDbExtManager dbExtManager;


        public ClassTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
            : base(aMS, aTree)
        {
            dbExtManager = aMS.DbExtensionManager;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public bool ClassTechNameIntegrated
        {
            get { return bClassTechNameIntegrated; }
            set { bClassTechNameIntegrated = value; }
        }

        public bool EnableGenerateCustomEditor
        {
            get { return bEnableGenerateCustomEditor; }
            set { bEnableGenerateCustomEditor = value; }
        }

        public TreeNode ClassRoot
        {
            get { return classRoot; }
            set { classRoot = value; }
        }

        private bool HasDatabase
        {
            get { return (ms.DB != null); }
        }

        /// <summary>
        /// Does nothing unless the meta-model manager reports changes, and runs CheckBeforeSave
        /// before writing. Any log lines from the save are shown in a text dialog. The
        /// database-extension manager is saved only inside that changed branch and only when this
        /// is the root manager.
        /// </summary>
        public override void SaveMetaModel()
        {
            AlfaClassModelDesignManager metaMan = MMManager;

            if (metaMan.IsChanged)
            {
                metaMan.CheckBeforeSave();
                AlfaStrArray log = metaMan.SaveIntoDatabase();
                if (log.Count > 0)
                {
                    String txt = log.ToText();
                    AlfaGui.ShowText(Tr.Translate("Saving Meta-Model"), ref txt, false);
                }
                if (IsRootManager)
                {
                    dbExtManager.SaveIntoDatabase();
                }
            }
        }


        /// <summary>
        /// Rebuilds the whole tree in a fixed section order: classes, enumerations, property
        /// groups, cultures, database views. Exceptions are not rethrown; their messages are
        /// collected in errors, and the wait cursor is restored in the outer finally.
        /// </summary>
        public override void RescanTree(Object aSelObj)
        {
            AlfaModelSource ms = AlfaRunTimeEnv.ModelSource;

            Cursor = Cursors.WaitCursor;
            try
            {
                // Clearing first leaves only the errors of this pass in the list.
                errors.Clear();
                // BeginUpdate stops repainting while many nodes are added; the inner finally pairs
                // it with EndUpdate.
                BeginUpdate();
                try
                {

                // Removing all nodes also removes the old section roots, which is why each cached
                // root field is reset to null before its builder runs.
                Nodes.Clear();
                root = Nodes.Add(Tr.Translate("Class Model"));
                root.Tag = "ClassModel";
                root.ImageKey = "Folder_Closed";
                root.SelectedImageKey = "Folder_Open";

                #region Class nodes...
                classRoot = null;
                CreateClassTree(null);
                #endregion

                #region Enumeration nodes...
                enumRoot = null;
                CreateEnumTree(null);
                #endregion

                #region PropertyGroup nodes...
                propGrRoot = null;
                CreatePropGroupTree(null);
                #endregion

                #region MM culture nodes...
                mmCulRoot = null;
                apiCulRoot = null;
                CreateMMCultureTree(null);
                #endregion

                #region DbExtension nodes...
                dbViewRoot = null;
                CreateDbExtTree(null);
                #endregion

                root.Expand();
                }
                finally
                {
                // EndUpdate is called for this pass even when a section builder throws.
                EndUpdate();
                }
                // Every builder above gets null as the selection object, so no node is selected by
                // match here; with a null aSelObj the root is selected, otherwise SelectedNode is
                // left unchanged.
                if (aSelObj == null)
                {
                    SelectedNode = root;
                }
                if (SelectedNode != null)
                {
                    SelectedNode.EnsureVisible();
                }
            }
            catch (Exception e)
            {
                errors.Add(e.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// In design mode only root classes are added, and their subclasses nest under them through
        /// BuildClassNode. In design-light mode every visible class is listed flat and the section
        /// is expanded. In any other mode the section node stays empty.
        /// </summary>
        private void CreateClassTree(object aSelObj)
        {
            if (classRoot == null)
            {
                classRoot = root.Nodes.Add(Tr.Translate("Classes"));
                classRoot.Tag = "Classes";
                classRoot.ImageKey = "Classes";
                classRoot.SelectedImageKey = "Classes";
            }
            else
            {
                classRoot.Nodes.Clear();
            }
            if (IsDesignMode)
            {
                // The collection is sorted by name before the loop so that sibling class nodes
                // appear alphabetically.
                ms.RootClasses.SortByName();
                for (int i = 0; i < ms.RootClasses.Count; i++)
                {
                    AlfaClass aClass = ms.RootClasses[i];
                    CreateClassNode(classRoot, aClass, aSelObj);
                }
            }
            else if (IsDesignLightMode)
            {
                ms.Classes.SortByName();
                for (int i = 0; i < ms.Classes.Count; i++)
                {
                    AlfaClass aClass = ms.Classes[i];
                    if (aClass.Visibility == Visibility.Visible)
                    {
                        CreateClassNode(classRoot, aClass, aSelObj);
                    }
                }
                classRoot.Expand();
            }
        }

        /// <summary>
        /// Adds the class node, sets its icon and builds its whole subtree (including child classes
        /// in design mode) before the selection check. A nested child that matches aSelObj is
        /// selected during that build, and the parent does not overwrite it because its own
        /// comparison fails.
        /// </summary>
        public TreeNode CreateClassNode(TreeNode aParent, AlfaClass aClass, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(aClass.Name);
            node.Tag = aClass;
            SetNodeImage(node);
            BuildClassNode(node, aSelObj);
            if ((aSelObj is AlfaClass) && ((AlfaClass)aSelObj == aClass))
            {
                SelectedNode = node;
            }
            return node;
        }

        /// <summary>
        /// Chooses ImageKey by the Tag's runtime type; tags of other kinds (string markers,
        /// operations, property groups) fall through with no type-specific image.
        /// SetRepositoryNodeImage runs afterwards for every node.
        /// </summary>
        internal override void SetNodeImage(TreeNode aNode)
        {
            if (aNode.Tag is AlfaClass)
            {
                AlfaClass aClass = (AlfaClass)aNode.Tag;
                if (IsDesignMode)
                {
                    // In design mode, class icons show whether the class has a table; in other
                    // modes they show its accessibility. An accessibility outside the three
                    // handled cases leaves ImageKey unchanged.
                    if (!aClass.HasTable)
                    {
                        aNode.ImageKey = "ClassWithoutTable";
                    }
                    else
                    {
                        aNode.ImageKey = "ClassWithTable";
                    }
                }
                else
                {
                    switch (aClass.Accessibility)
                    {
                        case AlfaAccessibility.Private:
                            aNode.ImageKey = "ClassPrivate";
                            break;
                        case AlfaAccessibility.Protected:
                            aNode.ImageKey = "ClassProtected";
                            break;
                        case AlfaAccessibility.Public:
                            aNode.ImageKey = "ClassPublic";
                            break;
                    }
                }
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            else if (aNode.Tag is AlfaAuditKey)
            {
                aNode.ImageKey = "AuditKey" + ((AlfaClassKey)aNode.Tag).Accessibility.ToString();
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            else if (aNode.Tag is AlfaClassKey)
            {
                aNode.ImageKey = "ClassKey" + ((AlfaClassKey)aNode.Tag).Accessibility.ToString();
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            else if (aNode.Tag is AlfaProperty)
            {
                // In design mode the nearest enclosing class decides: a name found in that class's
                // own Properties gets "OwnProperty", anything else (or no class found) gets
                // "InheritProperty".
                if (IsDesignMode)
                {
                    AlfaClass aClass = GetPropertyClass(aNode);
                    if (aClass != null && aClass.Properties.Contains(((AlfaProperty)aNode.Tag).Name))
                    {
                        aNode.ImageKey = "OwnProperty";
                    }
                    else
                    {
                        aNode.ImageKey = "InheritProperty";
                    }
                }
                else
                {
                    switch (((AlfaProperty)aNode.Tag).Accessibility)
                    {
                        case AlfaAccessibility.Private:
                            aNode.ImageKey = "PropertyPrivate";
                            break;
                        case AlfaAccessibility.Protected:
                            aNode.ImageKey = "PropertyProtected";
                            break;
                        case AlfaAccessibility.Public:
                            aNode.ImageKey = "PropertyPublic";
                            break;
                    }
                }
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            else if (aNode.Tag is AlfaEnum)
            {
                switch (((AlfaEnum)aNode.Tag).Accessibility)
                {
                    case AlfaAccessibility.Private:
                        aNode.ImageKey = "EnumPrivate";
                        break;
                    case AlfaAccessibility.Protected:
                        aNode.ImageKey = "EnumProtected";
                        break;
                    case AlfaAccessibility.Public:
                        aNode.ImageKey = "EnumPublic";
                        break;
                }
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            else if (aNode.Tag is AlfaMMCulture)
            {
                aNode.ImageKey = "MMCulture";
                aNode.SelectedImageKey = "MMCulture";
            }
            else if (aNode.Tag is AlfaApiCulture)
            {
                aNode.ImageKey = "APICulture";
                aNode.SelectedImageKey = "APICulture";
            }
            else if (aNode.Tag is AlfaDbView)
            {
                // The accessibility name is appended to the key, so a Public view gets
                // "DatabaseViewPublic".
                aNode.ImageKey = "DatabaseView" + ((AlfaDbView)aNode.Tag).Accessibility.ToString();
                aNode.SelectedImageKey = aNode.ImageKey;
            }
            SetRepositoryNodeImage(aNode);
        }


        /// <summary>
        /// Walks upward starting at the node itself and returns the first class Tag found, or null
        /// at the top. For a property node, that is the class node whose Properties group holds it.
        /// </summary>
        private AlfaClass GetPropertyClass(TreeNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaClass)
                {
                    return (AlfaClass)aNode.Tag;
                }
                aNode = aNode.Parent;
            }
            return null;
        }

        /// <summary>
        /// Same upward walk as GetPropertyClass, but returns the class's tree node rather than its
        /// model object.
        /// </summary>
        private TreeNode GetClassNode(TreeNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is AlfaClass)
                {
                    return aNode;
                }
                aNode = aNode.Parent;
            }
            return null;
        }

        /// <summary>
        /// Only direct children of aNode whose Tag is one of the two property markers are fully
        /// expanded. Calling Equals on the constant returns false for null or non-string tags.
        /// </summary>
        private void ExpandAllProperties(TreeNode aNode)
        {
            IEnumerable<TreeNode> toExpand = aNode.Nodes.Cast<TreeNode>().
                     Where(nd => PROPERTIES.Equals(nd.Tag) || CALCULATED_PROPERTIES.Equals(nd.Tag));
            foreach (var nd in toExpand)
            {
                nd.ExpandAll();
            }
        }

        /// <summary>
        /// Rebuilds a class node's children from scratch in this order: Properties, Calculated
        /// Properties, the key group, the audit key group, Generic Operations (only for classes
        /// with a table), then child classes in design mode.
        /// </summary>
        private void BuildClassNode(TreeNode aClassNode, Object aSelObj)
        {
            aClassNode.Nodes.Clear();
            AlfaClass aClass = (AlfaClass)aClassNode.Tag;

            TreeNode propsNode = aClassNode.Nodes.Add(Tr.Translate("Properties"));
            propsNode.Tag = PROPERTIES;
            propsNode.ImageKey = "Properties";
            propsNode.SelectedImageKey = "Properties";
            RebuildClassPropertiesNodes(propsNode, aClass, aClass.MaterialProperties);

            TreeNode calculatedPropsNode = aClassNode.Nodes.Add(Tr.Translate("Calculated Properties"));
            calculatedPropsNode.Tag = CALCULATED_PROPERTIES;
            calculatedPropsNode.ImageKey = "Properties";
            calculatedPropsNode.SelectedImageKey = "Properties";
            RebuildClassPropertiesNodes(calculatedPropsNode, aClass, aClass.CalculatedProperties);


            for (Int32 i = 0; i < aClass.Keys.Count; i++)
            {
                AlfaClassKey key = aClass.Keys[i];
                // Outside design mode, keys that are not Visible get no node. The key group is
                // created only with its first key, so a class without shown keys has no group
                // node.
                if (IsDesignMode || key.Visibility == Visibility.Visible)
                {
                    CreateKeyNode(aClassNode, key);
                }
            }
            // For audited classes, the system indexes from DBAuditManager are listed before the
            // class's own audit keys, and both go into the same group node.
            if (aClass.Audit)
            {
                AlfaAuditKeyArray systems = DBAuditManager.GetSystemIndexes(aClass);
                for (Int32 i = 0; i < systems.Count; i++)
                {
                    AlfaAuditKey key = systems[i];
                    CreateAuditKeyNode(aClassNode, key);
                }
                for (Int32 i = 0; i < aClass.AuditKeys.Count; i++)
                {
                    AlfaAuditKey key = aClass.AuditKeys[i];
                    CreateAuditKeyNode(aClassNode, key);
                }
            }
            if (aClass.HasTable)
            {
                #region Operations...
                TreeNode oper2Node = aClassNode.Nodes.Add(Tr.Translate("Generic Operations"));
                oper2Node.Tag = GENERIC_OPERATIONS;
                oper2Node.ImageKey = "Operations";
                oper2Node.SelectedImageKey = "Operations";
                // Passing true limits this group to generic operations.
                RebuildClassOperationNodes(oper2Node, aClass, true);
                #endregion

            }
            if (IsDesignMode)
            {
                // The children are sorted by name, and the recursion through CreateClassNode
                // builds each subclass's full subtree beneath this class.
                aClass.Children.SortByName();
                for (Int32 i = 0; i < aClass.Children.Count; i++)
                {
                    AlfaClass aChild = aClass.Children[i];
                    CreateClassNode(aClassNode, aChild, aSelObj);
                }
            }
        }

        /// <summary>
        /// Clears the group and adds one node per property that passes the visibility filter.
        /// Example: in design-light mode, three properties with one Hidden give two nodes; in
        /// design mode all three appear.
        /// </summary>
        private void RebuildClassPropertiesNodes(TreeNode aPropsNode, AlfaClass aClass, IEnumerable<AlfaProperty> collectionSource)
        {
            aPropsNode.Nodes.Clear();

            IEnumerable<AlfaProperty> propCol = collectionSource.Where(prop => IsDesignMode || prop.Visibility == Visibility.Visible);
            if (bSortPropertiesByName)
            {
                propCol = propCol.OrderBy(prop => prop.Name);
            }

            foreach (AlfaProperty prop in propCol)
            {
                CreatePropertyNode(aPropsNode, aClass, prop);
            }
        }

        /// <summary>
        /// Searches the subtree recursively and removes the nodes tagged with the given class. It
        /// does not descend into a node it removes, since that node's children go with it.
        /// </summary>
        private void DeleteClassNodes(TreeNode aParentNode, AlfaClass aClass)
        {
            for (Int32 i = 0; i < aParentNode.Nodes.Count; i++)
            {
                TreeNode child = aParentNode.Nodes[i];
                if (child.Tag != null && child.Tag is AlfaClass && (AlfaClass)child.Tag == aClass)
                {
                    child.Remove();
                }
                else
                {
                    DeleteClassNodes(child, aClass);
                }
            }
        }

        private TreeNode CreatePropertyNode(TreeNode aParentNode, AlfaClass aClass, AlfaProperty aProp)
        {
            TreeNode node = aParentNode.Nodes.Add(aProp.Name);
            node.Tag = aProp;
            SetNodeImage(node);
            // Mandatory properties are drawn red on yellow so they stand out in the list.
            if (aProp.Mandatory)
            {
                node.BackColor = System.Drawing.Color.Yellow;
                node.ForeColor = System.Drawing.Color.Red;
            }
            return node;
        }

        /// <summary>
        /// GetKeyGroupNode looks for an existing key group under the class, so each class gets at
        /// most one group from this method, created on its first key.
        /// </summary>
        private TreeNode CreateKeyNode(TreeNode classNode, AlfaClassKey aKey)
        {
            AlfaClass aClass = (AlfaClass)classNode.Tag;
            TreeNode keyGr = GetKeyGroupNode(classNode);
            if (keyGr == null)
            {
                keyGr = classNode.Nodes.Add(Tr.Translate("Class Key Group"));
                keyGr.Tag = KEYGROUP;
                keyGr.ImageKey = "Folder_Closed";
                keyGr.SelectedImageKey = "Folder_Closed";
            }
            TreeNode node = keyGr.Nodes.Add(aKey.Name);
            node.Tag = aKey;
            SetNodeImage(node);
            return node;
        }

        /// <summary>
        /// Same lazy-group pattern as CreateKeyNode, using the audit-key group and its marker.
        /// </summary>
        private TreeNode CreateAuditKeyNode(TreeNode classNode, AlfaAuditKey aKey)
        {
            AlfaClass aClass = (AlfaClass)classNode.Tag;
            TreeNode auditGr = GetAuditKeyGroupNode(classNode);
            if (auditGr == null)
            {
                auditGr = classNode.Nodes.Add(Tr.Translate("Audit Key Group"));
                auditGr.Tag = AUDITKEYGROUP;
                auditGr.ImageKey = "Folder_Closed";
                auditGr.SelectedImageKey = "Folder_Closed";
            }
            TreeNode node = auditGr.Nodes.Add(((AlfaClassKey)aKey).Name);
            node.Tag = aKey;
            SetNodeImage(node);
            return node;
        }


        /// <summary>
        /// In design-light mode Hidden operations are skipped. The second test keeps only
        /// operations whose Generic flag equals bGeneric, so a true argument lists generic
        /// operations and false lists the rest.
        /// </summary>
        private void RebuildClassOperationNodes(TreeNode aOperNode, AlfaClass aClass, Boolean bGeneric)
        {
            aOperNode.Nodes.Clear();
            for (Int32 i = 0; i < aClass.Operations.Count; i++)
            {
                ClassOperation oper = aClass.Operations[i];
                if (!IsDesignLightMode || oper.Visibility != Visibility.Hidden)
                {
                    if ((bGeneric && oper.Generic) || (!bGeneric && !oper.Generic))
                    {
                        CreateOperationNode(aOperNode, oper);
                    }
                }
            }
        }

        private TreeNode CreateOperationNode(TreeNode aParentNode, ClassOperation aOper)
        {
            _ = aParentNode.Parent.Tag;
            // The caption falls back to Name when it is null or whitespace. A new operation from
            // CmCreateOperation therefore reads "ClassOperation: New Operation" when the
            // unique-name helper returns that name unchanged.
            String caption = String.IsNullOrWhiteSpace(aOper.Caption) ? aOper.Name : aOper.Caption;
            TreeNode node = aParentNode.Nodes.Add(aOper.Type.ToString() + ": " + caption);
            node.Tag = aOper;
            SetNodeImage(node);
            return node;
        }

        /// <summary>
        /// Expects the selected node to be an operations group whose parent node is tagged with the
        /// class. It creates a generic operation with a name made unique within the class; it is
        /// Public in design-light mode and Private otherwise. The node is appended without a
        /// rescan, and errors are shown in a dialog rather than thrown.
        /// </summary>
        private void CmCreateOperation(AlfaUniEntry entry)
        {
            try
            {
                TreeNode opNode = SelectedNode;
                AlfaClass aClass = opNode.Parent.Tag as AlfaClass;

                ClassOperation op = new ClassOperation();
                op.Generic = true;
                op.Access = ButtonAccessRight.Access;
                op.Type = ButtonOperation.ClassOperation;
                op.Name = aClass.GetGenericOperationUniqueName("New Operation");
                op.Accessibility = IsDesignLightMode ? AlfaAccessibility.Public : AlfaAccessibility.Private;

                aClass.Operations.Add(op);
                // Flags the expand manager as changed after the operation is added to the model.
                ms.ExpandManager.Changed = true;

                BeginUpdate();
                CreateOperationNode(opNode, op);
                EndUpdate();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        private void CmCreateDefaultOperations(AlfaUniEntry entry)
        {
            try
            {
                TreeNode opNode = SelectedNode;
                AlfaClass aClass = opNode.Parent.Tag as AlfaClass;

                // The count is taken before the service runs so that the loop below touches only
                // the operations it appended. Example: 3 existing plus 4 created gives indices 3
                // to 6.
                Int32 nCnt = aClass.Operations.Count;

                var opCreator = ms.ServiceProvider.GetRequiredService<IClassOperationCreateService>();
                opCreator.CreateDefaultClassOperations(new List<string>() {aClass.Name});

                ms.ExpandManager.Changed = true;

                BeginUpdate();
                for (Int32 i = nCnt; i < aClass.Operations.Count; i++)
                {
                    ClassOperation oper = aClass.Operations[i];
                    oper.Accessibility = IsDesignLightMode ? AlfaAccessibility.Public : AlfaAccessibility.Private;
                    CreateOperationNode(opNode, oper);
                    // Each new operation also marks its class as changed in the meta-model
                    // manager.
                    MMManager.SetClassChanged(aClass);
                }
                EndUpdate();
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Sorts the enumerations and adds a node for each; outside design mode, enumerations that
        /// are not Visible are left out.
        /// </summary>
        private void CreateEnumTree(object aSelObj)
        {
            AlfaModelSource aMS = MS;
            if (enumRoot == null)
            {
                enumRoot = root.Nodes.Add(Tr.Translate("Enumerations"));
                enumRoot.Tag = "Enums";
                enumRoot.ImageKey = "Enums";
                enumRoot.SelectedImageKey = "Enums";
            }
            else
            {
                enumRoot.Nodes.Clear();
            }
            AlfaEnumManager pListMan = aMS.EnumManager;
            pListMan.Enums.Sort();
            for (Int32 i = 0; i < pListMan.Enums.Count; i++)
            {
                AlfaEnum anEnum = pListMan.Enums[i];
                if (IsDesignMode || anEnum.Visibility == Visibility.Visible)
                {
                    CreateEnumNode(enumRoot, anEnum, aSelObj);
                }
            }
        }

        /// <summary>
        /// The enum node is checked for selection before its item nodes are added. Each item node
        /// gets the enum's value type so that it can choose its label.
        /// </summary>
        public TreeNode CreateEnumNode(TreeNode aParent, AlfaEnum anEnum, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(anEnum.Name);
            node.Tag = anEnum;
            SetNodeImage(node);
            if (aSelObj == anEnum)
            {
                SelectedNode = node;
            }
            for (Int32 i = 0; i < anEnum.Items.Count; i++)
            {
                CreateEnumItemNode(node, anEnum.Items[i], aSelObj, anEnum.EnumerationValuePropertyType);
            }
            return node;
        }

        private void CreateEnumItemNode(TreeNode aParentNode, AlfaEnumItem anItem, Object aSelObj, EnumerationValuePropertyType enumerationValuePropertyType)
        {
            // Labels start as the native value. For string-valued enums with a non-blank caption,
            // the caption is appended: native value "A" with caption "Active" shows "A - Active".
            TreeNode node = aParentNode.Nodes.Add(anItem.NativeValue);
            if (enumerationValuePropertyType == EnumerationValuePropertyType.String
                && !string.IsNullOrWhiteSpace(anItem.Caption))
            {
                node.Text = anItem.NativeValue + " - " + anItem.Caption;
            }

            node.Tag = anItem;
            node.ImageKey = "OwnProperty";
            node.SelectedImageKey = "OwnProperty";
        }

        /// <summary>
        /// Refreshes an existing enum node in place: it updates the text, rebuilds the item nodes
        /// and then restores the expanded or collapsed state captured before Nodes.Clear.
        /// </summary>
        public void RescanEnumNode(TreeNode aNode)
        {
            AlfaEnum anEnum = (AlfaEnum)aNode.Tag;
            aNode.Text = anEnum.Name;
            Boolean bExpanded = aNode.IsExpanded;
            aNode.Nodes.Clear();
            for (Int32 i = 0; i < anEnum.Items.Count; i++)
            {
                CreateEnumItemNode(aNode, anEnum.Items[i], null, anEnum.EnumerationValuePropertyType);
            }
            if (bExpanded)
            {
                aNode.Expand();
            }
            else
            {
                aNode.Collapse();
            }
        }
        /// <summary>
        /// Lists the sorted property groups, filtered by visibility outside design mode. The
        /// section node uses an empty image key.
        /// </summary>
        private void CreatePropGroupTree(object aSelObj)
        {
            AlfaModelSource aMS = MS;
            if (propGrRoot == null)
            {
                propGrRoot = root.Nodes.Add(Tr.Translate("Property Groups"));
                propGrRoot.Tag = "AlfaPropertyGroup";
                propGrRoot.ImageKey = "";
                propGrRoot.SelectedImageKey = "";
            }
            else
            {
                propGrRoot.Nodes.Clear();
            }

            aMS.ClassModelManager.PropertyGroups.Sort();
            foreach (AlfaPropertyGroup propGroup in aMS.ClassModelManager.PropertyGroups)
            {
                if (IsDesignMode || propGroup.Visibility == Visibility.Visible)
                {
                    CreatePropGroupNode(propGrRoot, propGroup, aSelObj);
                }
            }
        }

        private TreeNode CreatePropGroupNode(TreeNode aParent, AlfaPropertyGroup aGroup, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(aGroup.Name);
            node.Tag = aGroup;
            SetNodeImage(node);
            if (aSelObj == aGroup)
            {
                SelectedNode = node;
            }
            return node;
        }

        /// <summary>
        /// Builds two sibling sections under the root, meta-model cultures and API cultures, each
        /// following the same create-or-clear rule from the same multi-culture manager.
        /// </summary>
        private void CreateMMCultureTree(object aSelObj)
        {
            if (mmCulRoot == null)
            {
                mmCulRoot = root.Nodes.Add(Tr.Translate("Cultures"));
                mmCulRoot.Tag = "Cultures";
                mmCulRoot.ImageKey = "Folder_Closed";
                mmCulRoot.SelectedImageKey = "Folder_Open";
            }
            else
            {
                mmCulRoot.Nodes.Clear();
            }

            AlfaMultiCultureManager mcMan = ms.SourceManager.MultiCultureManager;

            for (Int32 i = 0; i < mcMan.MMCultures.Count; i++)
            {
                AlfaMMCulture mmCul = mcMan.MMCultures[i];
                CreateMMCultureNode(mmCulRoot, mmCul, aSelObj);
            }
            if (apiCulRoot == null)
            {
                apiCulRoot = root.Nodes.Add(Tr.Translate("API Cultures"));
                apiCulRoot.Tag = "ApiCultures";
                apiCulRoot.ImageKey = "Folder_Closed";
                apiCulRoot.SelectedImageKey = "Folder_Open";
            }
            else
            {
                apiCulRoot.Nodes.Clear();
            }

            for (Int32 i = 0; i < mcMan.ApiCultures.Count; i++)
            {
                AlfaApiCulture mmCul = mcMan.ApiCultures[i];
                CreateApiCultureNode(apiCulRoot, mmCul, aSelObj);
            }
        }

        private TreeNode CreateApiCultureNode(TreeNode aParent, AlfaApiCulture mmCul, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(mmCul.Name);
            node.Tag = mmCul;
            SetNodeImage(node);
            if (aSelObj == mmCul)
            {
                SelectedNode = node;
            }
            return node;
        }

        private TreeNode CreateMMCultureNode(TreeNode aParent, AlfaMMCulture mmCul, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(mmCul.DisplayName);
            node.Tag = mmCul;
            SetNodeImage(node);
            if (aSelObj == mmCul)
            {
                SelectedNode = node;
            }
            // The culture whose base matches the model source's current culture is marked with a
            // suffix. DataCulture -1 shows "All", the Invariant value shows "None", and any other
            // value is read as a culture identifier. For example, 1033 gives "... * [Thread:<name>
            // Data:en-US]".
            if (MS.MMCulture == mmCul.BaseCulture)
            {
                node.Text = node.Text + " * [Thread:" + mmCul.Name + " Data:";
                if (MS.DataCulture == -1)
                {
                    node.Text += "All]";
                }
                else if (MS.DataCulture == AlfaMultiCultureManager.Invariant)
                {
                    node.Text += "None]";
                }
                else
                {
                    // An identifier that CultureInfo does not know throws here; during RescanTree
                    // the message ends up in errors.
                    node.Text = node.Text + (new CultureInfo(MS.DataCulture)).Name + "]";
                }
            }
            return node;
        }

        /// <summary>
        /// The section node's Tag is the extension manager itself rather than a string marker.
        /// Outside design mode, views that are not Visible are skipped.
        /// </summary>
        private void CreateDbExtTree(object aSelObj)
        {
            if (this.dbViewRoot == null)
            {
                this.dbViewRoot = root.Nodes.Add(Tr.Translate("Database Views"));
                this.dbViewRoot.Tag = this.dbExtManager;
                this.dbViewRoot.ImageKey = "Folder_Closed";
                this.dbViewRoot.SelectedImageKey = "Folder_Open";
            }
            else
            {
                this.dbViewRoot.Nodes.Clear();
            }
            for (Int32 i = 0; i < this.dbExtManager.Views.Count; i++)
            {
                AlfaDbView dbView = this.dbExtManager.Views[i];
                if (IsDesignMode || dbView.Visibility == Visibility.Visible)
                {
                    CreateDBViewNode(this.dbViewRoot, dbView, aSelObj);
                }
            }
        }

        private TreeNode CreateDBViewNode(TreeNode aParent, AlfaDbView dbView, Object aSelObj)
        {
            TreeNode node = aParent.Nodes.Add(dbView.Name);
            node.Tag = dbView;
            SetNodeImage(node);
            TreeNode qD = null;
            // The helper adds child nodes for the view's class-property usage information and
            // returns through qD a node to select, if any.
            SemanticAnalyzerNodesHelper.CreateSemanticAnalyzerNode(node, dbView.ClassPropertiesUsageInfo, aSelObj, ms, ref qD, true);
            if (qD != null)
            {
                SelectedNode = qD;
            }

            // This check runs after the helper's selection, so a match on the view itself takes
            // precedence and is scrolled into view.
            if (aSelObj == dbView)
            {
                SelectedNode = node;
                SelectedNode.EnsureVisible();
            }
            return node;
        }
    }
}
