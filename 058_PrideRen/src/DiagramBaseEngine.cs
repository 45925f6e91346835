/*
 * Drives a diagram that is bound to model objects. It builds toolbox and action buttons from the
 * diagram definition, and answers which node, connection and group definition applies to a class,
 * object or button. It also turns user edits into relations on the model source: adding nodes,
 * drawing links, moving items between groups, deleting, copying and pasting. Most lookups walk
 * diagramDef.Nodes and diagramDef.Connections in order and return the first match. Model changes
 * run between StartTransaction or StartInMemoryTransaction and EndTransaction, while pObject
 * receives handler events and GetEngineActionExecutor picks the executor for rescans, net
 * generation and substitution.
 */
using AlfaCore;
using QuanoLix;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using QuanoLix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using System.Reflection;

namespace PrideRen
{
    public partial class DiagramBaseEngine : AlfaEmptySemanticEngine
    {
        /// <summary>
        /// Takes the model source from the diagram. When a definition is present, it builds a
        /// presentation editor for this diagram instance and may rename the diagram after its owner
        /// object.
        /// </summary>
        public DiagramBaseEngine(AlfaDiagram aDiagram) : base(aDiagram)
        {
            ms = (AlfaModelSource)diagram.ModelSource;

            if (diagram != null && diagram.DiagramDef != null)
            {
                // Makes the editor prefix unique per diagram instance and independent of the
                // current culture. For example, class id 12 and instance id 345 give
                // "APDE_12_345".
                string prefix = "APDE_" + diagram.Reference.ClassId.ToString(CultureInfo.InvariantCulture) + "_" + diagram.Reference.InstanceId.ToString(CultureInfo.InvariantCulture);
                // The editor gets its own globals named "RuntimeDiagram". It becomes pObject, so
                // root button, button list and handler events all route through it.
                AlfaPresentationDiagramEditor presentationEditor = new AlfaPresentationDiagramEditor(ms, new AlfaGlobalVars("RuntimeDiagram"), prefix);
                this.pObject = presentationEditor;
                
                // The diagram and its base reference are handed to the editor first, so
                // CheckShowMode runs with both in place.
                presentationEditor.Diagram = diagram;
                presentationEditor.SetBaseReference(diagram.BaseReference);
                presentationEditor.CheckShowMode();

                // The diagram then reads the same globals object as the editor, so a variable set
                // on one side is seen by the other.
                diagram.Globals = presentationEditor.Globals;

                // Renaming is only considered for diagrams attached to a base object; a diagram
                // with an empty base reference keeps its stored name.
                if (!diagram.BaseReference.IsEmpty)
                {
                    bool checkDependency = false;

                    // MasterName always takes the owner's name. PrimaryMasterName takes it only
                    // for the primary diagram. Any other dependency leaves checkDependency false
                    // and the name untouched.
                    switch (diagram.DiagramDef.NameDependency)
                    {
                        case DiagramNameDependency.MasterName: { checkDependency = true; break; }
                        case DiagramNameDependency.PrimaryMasterName: { checkDependency = diagram.Primary; break; }
                    }

                    if (checkDependency)
                    {
                        string objectName = AlfaDiagramManager.GetObjectName(ms, diagram.BaseReference);
                        // A null or empty owner name keeps the diagram's current name instead of
                        // blanking it.
                        if (!string.IsNullOrEmpty(objectName))
                        {
                            diagram.Name = objectName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases nothing of its own; disposal is left entirely to the base engine.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Model source taken from the diagram in the constructor. Nearly every class lookup,
        /// relation change and transaction here goes through it.
        /// </summary>
        protected AlfaModelSource ms;
        protected AlfaRefImageArray refBuffer = new AlfaRefImageArray();
        public AlfaRefImageArray RefBuffer { get { return refBuffer; } }
        public AlfaModelSource ModelSource { get { return ms; } }
        /// <summary>
        /// Cache of aggregate node definitions. It is assigned only inside GetAggregateNodeDefs,
        /// which returns it unchanged on later calls.
        /// </summary>
        protected AlfaAggregateNodeDefArray aggrNodeDefs;
        /// <summary>
        /// Presentation editor created in the constructor. When it is null, the button getters fall
        /// back to the base engine.
        /// </summary>
        protected AlfaPresentationObject pObject;
        
        /// <summary>
        /// Designer settings loaded on first use by CheckDesignerInfo and then kept for the
        /// engine's lifetime.
        /// </summary>
        protected DiagramDesignerInfo designerInfo;

        /// <summary>
        /// When true, CanLeaveGroup and CanComeInGroup also require edit rights on the group or the
        /// moved object through HasEditRights.
        /// </summary>
        protected bool bCheckRightsInAction = true;

        /// <summary>
        /// The setter accepts only an AlfaPresentationDiagramEditor; any other value is ignored
        /// without error and pObject keeps its old value.
        /// </summary>
        public override object PresentationObject { get { return pObject; } set { if (value is AlfaPresentationDiagramEditor) pObject = (AlfaPresentationDiagramEditor)value; } }

        /// <summary>
        /// Item source that marks legend nodes. Such nodes skip AddNodeSemantic, are refused by
        /// DeleteDesignerObject, and are left out of GetAvailableDefsAsStringObjects for
        /// USERPROJECT definitions.
        /// </summary>
        public const string ChangeLegendItemName = "SystemItems:ChangeLegend";
        /// <summary>
        /// Prepended to an object's short name to form the icon key of standard buttons, e.g.
        /// "Standard " followed by the short name.
        /// </summary>
        public const string StandardIconPrefix = "Standard ";
        
        /// <summary>
        /// Returns the editor's root button when an editor exists, otherwise whatever the base
        /// engine provides.
        /// </summary>
        public override AlfaButton GetRootButton()
        {
            if (pObject != null)
            {
                return pObject.RootButton;
            }
            return base.GetRootButton();
        }

        /// <summary>
        /// Rebuilds the editor's root button and returns the new instance. Without an editor, the
        /// base engine decides.
        /// </summary>
        public override AlfaButton RecreateRootButton()
        {
            if (pObject != null)
            {
                pObject.RecreateRootButton();
                return pObject.RootButton;
            }
            return base.RecreateRootButton();
        }

        /// <summary>
        /// Returns the editor's top-level buttons. GetOperationButtons walks the same list
        /// recursively.
        /// </summary>
        public override AlfaButtonArray GetAvailableButtons()
        {
            if (pObject != null)
            {
                return pObject.Buttons;
            }
            return base.GetAvailableButtons();
        }

        /// <summary>
        /// Rebuilds the action buttons from the custom actions enabled by the definition. Nothing
        /// is created when there is no definition or it enables no custom action.
        /// </summary>
        public override void CreateCustomActionButtons()
        {
            if (diagramDef == null || diagramDef.CustomActions.Count == 0)
                return;

            AlfaButtonArray buttons = ActionButtons;
            // Clearing first means repeated calls replace the buttons instead of appending
            // duplicates.
            buttons.Clear();

            // Пройдемся по фиксированному порядку, чтобы сохранить последовательность действий,
            // как для Инструментов
            DiagramDesignerInfo info = DiagramDesignerInfo.GetFromDB(ms.Context);
            foreach (DiagramDesignerInfo.CustomAction ca in info.Customactions)
            {
                // Designer info fixes the order. Actions it lists but the definition does not
                // enable are skipped, and enabled actions missing from designer info get no
                // button.
                if (!diagramDef.CustomActions.Contains(ca.Name))
                    continue;

                AlfaButton button = new AlfaButton() { Name = ca.Name, Caption = Tr.TranslateMM(ca.Caption) };
                // Ids come from the count before Add, so they run from "ddc-custom-action-0"
                // upward with no gaps. ExecuteCustomAction later finds buttons by these ids.
                button.Id = "ddc-custom-action-" + buttons.Count().ToString(CultureInfo.InvariantCulture);
                buttons.Add(button);
            }
        }

        /// <summary>
        /// Builds the toolbox in a fixed order. Base buttons come first, then standard and
        /// designed-shape buttons, then custom actions, and finally custom class buttons under a
        /// "__custom__" child of the root.
        /// </summary>
        public override void CreateDiagramButtons()
        {
            base.CreateDiagramButtons();

            CreateDiagramStandardButtons();
            CreateCustomActionButtons();

            // Standard buttons and custom actions already exist at this point; only the custom
            // class buttons depend on HasCustomButtons.
            if (diagramDef == null || !diagramDef.HasCustomButtons())
                return;

            // создадим список кнопок
            AlfaDiagramManager dm = (AlfaDiagramManager)diagram.DiagramManager;
            AlfaDiagramObjectActionArray acts = new AlfaDiagramObjectActionArray();
            // The object provider fills acts, passed by ref, with its creation actions. Two of
            // them supply fallback images below.
            dm.ObjectProvider.GetObjectCreateActions(ref acts);

            AlfaDiagramObjectImageAction uiAction = (AlfaDiagramObjectImageAction)acts.FindByName("User Item");
            AlfaDiagramObjectImageAction ulAction = (AlfaDiagramObjectImageAction)acts.FindByName("User Link");
            // Custom buttons need both the "User Item" and the "User Link" action for fallback
            // images and action creation; if either is missing, no custom button is built.
            if (uiAction == null || ulAction == null)
                return;

            AlfaButton rootButton = GetRootButton();

            // One counter numbers the whole custom tree. The "__custom__" root takes "B_0" and
            // each created button takes the next value.
            int count = 0;

            AlfaButton customRootButton = rootButton.CreateChildButton();
            customRootButton.Name = "__custom__";
            customRootButton.Id = "B_" + count.ToString();
            count++;

            for (int i = 0; i < diagramDef.CustomButtons.Count; i++)
            {
                AlfaButtonDescription def = diagramDef.CustomButtons[i];
                
                // Standard and designed-shape entries are built by CreateDiagramStandardButtons,
                // so they are skipped here to avoid duplicates.
                if (def.IsStandard || def.IsDesignedShape) // Кнопка, указанная вручную, или Кнопка договано-нарисованная фигура
                    continue;
                
                string itemName = def.ShapeTemplate;
                // Entries whose shape template has no toolbox item produce no button.
                AlfaDiagram toolboxItem = dm.GetToolboxItem(itemName);
                if (toolboxItem == null)
                    continue;

                AlfaDiagramArray items = null;
                // With ExpandDerivatives, the derivative items come first and the toolbox item
                // itself is appended last. Otherwise the list holds only the toolbox item.
                if (def.ExpandDerivatives)
                {
                    items = ms.DiagramManager.GetDerivativeItems(itemName);
                }
                else
                {
                    items = new AlfaDiagramArray();
                }
                items.Add(toolboxItem); // + shape + derivative 

                foreach (AlfaDiagram para in items)
                {
                    // The base item always gets a button. A derivative gets one only when its
                    // ShowWithBaseItem flag is set.
                    if (para == toolboxItem || para.ShowWithBaseItem)
                    {
                        string caption = "";
                        string hint = "";
                        string picture = "";
                        // Only the base item uses the caption, hint and picture written in the
                        // button description. When no picture is given, it tries the picture of
                        // the selected class's settings.
                        if (para == toolboxItem)
                        {
                            caption = def.Caption;
                            hint = def.Hint;
                            picture = def.Picture;
                            if (picture.IsEmptyOrNull() && !def.SelectedClass.IsEmptyOrNull())
                            {
                                AlfaClassSettings cs = ms.Solution.GetClassSettings(def.SelectedClass, false);
                                picture = cs?.Picture;
                            }
                        }
                        // Empty values fall back to the item's own display name, hint and icon.
                        // This is how derivatives get all three.
                        if (caption == "")
                        {
                            caption = para.DisplayName;
                        }
                        if (hint == "")
                        {
                            hint = para.Hint;
                        }
                        if (picture.IsEmptyOrNull())
                        {
                            picture = para.Icon;
                        }
                        Image image = null;
                        // A picture name is first mapped through the "Picture" view map entry. The
                        // resulting name is then looked up among the small icons.
                        if (picture != "")
                        {
                            AlfaViewMapEntry ve = ms.Solution.GetViewMapEntry("Picture", picture);
                            if (ve != null)
                                picture = ve.Target;

                            AlfaIcon ico = (AlfaIcon)ms.IconManager.SmallIcons[picture];
                            if (ico != null)
                            {
                                image = ico.Image;
                            }
                        }
                        // Without an icon image, user nodes borrow the "User Item" image and
                        // everything else borrows the "User Link" image, so every button has an
                        // image.
                        if (image == null)
                        {
                            if (para.UserNode)
                                image = uiAction.Image;
                            else
                                image = ulAction.Image;
                        }

                        caption = Tr.TranslateMM(caption);
                        hint = Tr.TranslateMM(hint);

                        // Maps Create and Save to the matching instance operation; every other
                        // button operation is treated as Add.
                        InstOperations operation = InstOperations.Add;
                        switch (def.Operation)
                        {
                            case ButtonOperation.Create: operation = InstOperations.Create; break;
                            case ButtonOperation.Save: operation = InstOperations.Save; break;
                        }
                        // The displayed image combines the icon with a marker for the operation.
                        // The action built from the item carries that composite image.
                        Image image2 = CreateActionCompositeImage(image, operation);
                        AlfaDiagramObjectImageAction action = CreateToolboxItemAction(para, image2, uiAction, ulAction);
                        
                        string objSelector = def.ObjSelector;
                        // An explicit object selector wins; otherwise the solution's selector for
                        // the button's class is used.
                        if (string.IsNullOrEmpty(objSelector))
                        {
                            objSelector = ms.Solution.GetClassSelector(def.ClassName);
                        }

                        AlfaButton button = customRootButton.CreateChildButton();
                        button.ClassName = def.ClassName;
                        button.ObjectSelector = objSelector;
                        button.EditAfterCreate = def.EditAfterCreate;
                        button.MultiSelect = def.MultiSelect;
                        button.ShowStereotypeDlg = def.ShowStereotypeDlg;
                        button.Name = para.ItemName; button.Caption = caption; button.Hint = hint;
                        button.Id = "B_" + count.ToString();
                        // Tag holds the creation action that GetOperationButtons inspects. Tag1
                        // holds the description that AddRelationToBase reads. Parameters holds the
                        // qualified item name used as item source when nodes are created.
                        button.Tag = action;
                        button.Tag1 = def;
                        button.Image = action.Image;
                        button.Picture = picture;
                        button.Operation = def.Operation;
                        button.ApplyTo = "System";
                        button.SelectedClass = def.SelectedClass;
                        button.Parameters = para.GetQualifiedName();
                        // The action keeps a back reference to its button, so either side can
                        // reach the other.
                        action.Button = button;

                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the "__std__" branch from definition buttons that are standard shapes or
        /// designer-drawn shapes. Returns without adding the branch when no toolbox item is
        /// available.
        /// </summary>
        public override void CreateDiagramStandardButtons()
        {
            AlfaButtonDescriptionArray toolboxItems = GetAvailableStandardToolboxItems();

            if (toolboxItems.Count == 0)
                return;

            AlfaDiagramManager dm = (AlfaDiagramManager)diagram.DiagramManager;
            AlfaButton btn = GetRootButton().CreateChildButton();
            btn.Name = "__std__";
            // These flags merge line with polygon and ellipse with circle. For example, polygon,
            // line and circle in that order yield one Line button and one Ellipse button.
            bool bl = false, be = false;
            // Shared by "SB_" and "DSB_" ids and advanced only when a button is actually made.
            // Line, polygon, rectangle therefore give SB_0 and SB_1.
            int count = 0;
            for (int i = 0; i < toolboxItems.Count; i++)
            {
                AlfaButtonDescription def = toolboxItems[i];
                if (!def.IsStandard && !def.IsDesignedShape) // Кнопка, указанная вручную, или Кнопка договано-нарисованная фигура
                    continue;

                if (def.IsStandard)
                {
                    string name = def.Name;
                    if (name == AlfaDiagramLine.Name || name == AlfaDiagramPolygon.Name)
                    {
                        if (bl)
                            continue;
                        // The kept button is always named Line, even when the polygon entry came
                        // first.
                        name = AlfaDiagramLine.Name; bl = true;
                    }
                    else if (name == AlfaDiagramEllipse.Name || name == AlfaDiagramCircle.Name)
                    {
                        if (be)
                            continue;
                        name = AlfaDiagramEllipse.Name; be = true;
                    }
                    // Captions and hints come from the object provider. An empty hint repeats the
                    // caption.
                    string caption = AlfaDiagramObjectProvider.GetTranslatedCaption(name);
                    string hint = AlfaDiagramObjectProvider.GetTranslatedHint(name);
                    if (string.IsNullOrEmpty(hint))
                        hint = caption;
                    // A template object is created only to read its short name for the icon key.
                    AlfaDiagramObject obj = diagram.CreateObjectTemplate(name);

                    AlfaButton button = btn.CreateChildButton();
                    button.Name = name; button.Caption = caption; button.Hint = hint;
                    button.Id = "SB_" + count.ToString();
                    button.Picture = StandardIconPrefix + obj.ObjectNameShort;
                    // Standard buttons use the AddBlock operation, and Tag and Parameters both
                    // carry the shape name.
                    button.Operation = ButtonOperation.AddBlock;
                    button.ApplyTo = "System";
                    button.Tag = name;
                    button.Parameters = name;
                }
                else // Кнопка договано-нарисованная фигура
                {
                    // Designer-drawn shapes are looked up as toolbox items by their template name.
                    // Entries without a toolbox item are skipped without using a counter value.
                    string name = def.ShapeTemplate;
                    AlfaDiagram toolboxItem = dm.GetToolboxItem(name);
                    if (toolboxItem == null)
                        continue;

                    string baseItem = toolboxItem.BaseItem;

                    string caption = def.Caption;
                    string hint = def.Hint;
                    string picture = def.Picture;

                    if (caption == "")
                    {
                        caption = toolboxItem.DisplayName;
                    }
                    if (hint == "")
                    {
                        hint = toolboxItem.Hint;
                    }
                    if (picture.IsEmptyOrNull())
                    {
                        picture = toolboxItem.Icon;
                    }

                    // Caption and hint are translated before the emptiness test, so an entry that
                    // is still empty after translation falls back to the base item's caption and
                    // hint.
                    caption = Tr.TranslateMM(caption);
                    hint = Tr.TranslateMM(hint);

                    if (caption.IsEmptyOrNull())
                        caption = AlfaDiagramObjectProvider.GetTranslatedCaption(baseItem);
                    if (hint.IsEmptyOrNull())
                        hint = AlfaDiagramObjectProvider.GetTranslatedHint(baseItem);

                    // When neither the entry nor the toolbox item names a picture, custom shapes
                    // use the user item icon. Other shapes use the icon of their base item's
                    // template, if one can be created.
                    if (picture.IsEmptyOrNull())
                    {
                        if (baseItem == "SystemItems:CustomShape")
                        {
                            picture = StandardIconPrefix + AlfaDiagramUserItem.ShortName;
                        }
                        else
                        {
                            AlfaDiagramObject obj = diagram.CreateObjectTemplate(baseItem);
                            if (obj != null)
                                picture = StandardIconPrefix + obj.ObjectNameShort;
                        }
                    }
                    // The action is created with empty names. Shapes that are user links are
                    // placed in multiple steps instead of one click.
                    AlfaDiagramObjectImageAction action = new AlfaDiagramDesignedShapeCreateAction("", "");
                    if (toolboxItem.UserLink)
                        action.Steps = AlfaDiagramObjectCreationSteps.Multiple;

                    AlfaButton button = btn.CreateChildButton();
                    button.Name = toolboxItem.ItemName; button.Caption = caption; button.Hint = hint;
                    button.Id = "DSB_" + count.ToString();
                    button.Tag = action;
                    button.Tag1 = def;
                    button.Picture = picture;
                    button.Parameters = toolboxItem.GetQualifiedName();
                    action.Button = button;
                }

                count++;
            }
        }

        /// <summary>
        /// Collects, depth-first, every button in the editor's tree whose Tag is an image action
        /// that allows Add according to CreateOperationsWrapper. An engine without an editor or
        /// buttons yields an empty array.
        /// </summary>
        public AlfaButtonArray GetOperationButtons(InstOperations anOperation)
        {
            AlfaButtonArray buttons = new AlfaButtonArray();
            if (pObject != null && pObject.Buttons != null)
            {
                for (int n = 0; n < pObject.Buttons.Count; n++)
                {
                    AlfaButton button = pObject.Buttons[n];
                    GetOperationButtons(button, anOperation, buttons);
                }
            }
            return buttons;
        }
        /// <summary>
        /// Checks the button itself, then recurses into each of its menu items, so nested toolbox
        /// branches are included.
        /// </summary>
        protected void GetOperationButtons(AlfaButton aButton, InstOperations anOperation, AlfaButtonArray buttons)
        {
            if (aButton.Tag != null && (aButton.Tag is AlfaDiagramObjectImageAction))
            {
                AlfaDiagramObjectImageAction action = (AlfaDiagramObjectImageAction)aButton.Tag;
                CreateOperationsWrapper wrapper = new CreateOperationsWrapper(action.Operations);
                if (wrapper.Add)
                {
                    buttons.Add(aButton);
                }
            }
            for (int n = 0; n < aButton.MenuItems.Count; n++)
            {
                AlfaButton menuBtn = aButton.MenuItems[n];
                GetOperationButtons(menuBtn, anOperation, buttons);
            }
        }
        /// <summary>
        /// Builds a detached user item or user link from the group and object names of the button's
        /// create action. Any other Tag, or none, gives null, and the object is never added to the
        /// diagram.
        /// </summary>
        public AlfaDiagramObject CreateTemporaryObject(AlfaButton aButton)
        {
            if (aButton.Tag != null)
            {
                if ((aButton.Tag is AlfaDiagramUserItemCreateAction) ||
                     (aButton.Tag is AlfaDiagramUserLinkCreateAction))
                {
                    if (aButton.Tag is AlfaDiagramUserItemCreateAction)
                    {
                        AlfaDiagramUserItemCreateAction action = (AlfaDiagramUserItemCreateAction)aButton.Tag;
                        return new AlfaDiagramUserItem() { GroupName = action.GroupName, ItemName = action.ObjectName };
                    }
                    else if (aButton.Tag is AlfaDiagramUserLinkCreateAction)
                    {
                        AlfaDiagramUserLinkCreateAction action = (AlfaDiagramUserLinkCreateAction)aButton.Tag;
                        return new AlfaDiagramUserLink() { GroupName = action.GroupName, ItemName = action.ObjectName };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Group actualization is done by whichever executor GetEngineActionExecutor chooses, so a
        /// definition can supply its own.
        /// </summary>
        public bool ActualizeGroup(AlfaDiagramNode aNode)
        {
            return GetEngineActionExecutor(DiagramEngineActionType.ActualizeGroup).ActualizeGroup(aNode);
        }

        public void Synchronize()
        {
            GetEngineActionExecutor(DiagramEngineActionType.Rescan).Synchronize();
        }

        /// <summary>
        /// Empty references count as editable. The result is false only when every non-empty
        /// reference fails CanEditInstance. For example, an editable group with a read-only node
        /// still returns true.
        /// </summary>
        protected bool HasEditRights(AlfaReference aFirstRef, AlfaReference aSecondRef)
        {
            AlfaInstanceAccessor ia = new AlfaInstanceAccessor(ms);

            bool firstRef = true, secondRef = true;

            if (!aFirstRef.IsEmpty)
                firstRef = ia.CanEditInstance(aFirstRef);

            if (!aSecondRef.IsEmpty)
                secondRef = ia.CanEditInstance(aSecondRef);

            if (!firstRef && !secondRef)
                return false;

            return true;
        }

        #region Rescan
        /// <summary>
        /// Runs the engine's rescan method, then the diagram's. In layout mode each object rescans
        /// itself; otherwise the chosen executor rescans the diagram. PostRescan and the view
        /// refresh follow.
        /// </summary>
        public override void Rescan()
        {
            StartRescan();
            diagram.ExecuteRescanMethod();
            if (diagram.LayoutMode)
            {
                for (int n = 0; n < diagram.Objects.Count; n++)
                {
                    diagram.Objects[n].Rescan();
                }
            }
            else
            {
                GetEngineActionExecutor(DiagramEngineActionType.Rescan).Rescan();
            }
            PostRescan();
            RescanView();
        }
        public void StartRescan()
        {
            ExecuteRescanMethod();
        }
        /// <summary>
        /// Shape properties are refilled only when neither handler nor object rescan properties are
        /// set and a manager exists. The post-rescan method and decoration updates run in every
        /// case.
        /// </summary>
        public virtual void PostRescan()
        {
            if (!diagram.HandlerRescanProperties && !diagram.ObjectRescanProperties && diagram.DiagramManager != null)
            {
                diagram.DiagramManager.FillDiagramShapeProperties(diagram, true); // заполним для следующего раза
            }
            ExecutePostRescanMethod();
            UpdateConnectionDecorations();
            UpdateNodeDecorations();
        }
        /// <summary>
        /// Builds the aggregate node definitions once. Node definitions are kept with the groups
        /// their classes can support, then the connection properties are collected that touch each
        /// node class.
        /// </summary>
        public AlfaAggregateNodeDefArray GetAggregateNodeDefs()
        {
            if (aggrNodeDefs != null)
                return aggrNodeDefs;

            aggrNodeDefs = new AlfaAggregateNodeDefArray(ms);
            // One child-node threshold from the model source is applied to every aggregate
            // definition.
            int sumSubNodes = AlfaAggregateNodeDef.GetGeneralChildNodeThreshold(ms);
            AlfaNodeDescriptionArray defs = diagramDef.Nodes;
            for (int i = 0; i < defs.Count; i++)
            {
                AlfaNodeDescription nDef = defs[i];
                // Disabled definitions and definitions whose class is not in the model are left
                // out of the cache entirely.
                if (IsDisabledDef(nDef))
                    continue;
                AlfaClass aClass = ms.FindClassByName(nDef.ClassName);
                if (aClass == null)
                    continue;
                AlfaAggregateNodeDef aggrDef = new AlfaAggregateNodeDef();
                aggrDef.ClassName = nDef.ClassName;
                aggrDef.NodeDef = nDef;
                aggrDef.SetChildNodeThreshold(sumSubNodes);
                for (int j = 0; j < nDef.Groups.Count; j++)
                {
                    AlfaNodeGroup aGroup = nDef.Groups[j];
                    bool bl = false;
                    switch (aGroup.GroupType)
                    {
                        // Only the first segment of a dotted path is checked. For example,
                        // "Owner.Name" keeps the group when the class has "Owner".
                        case NodeGroupType.PropertyBased:
                            {
                                string prop = aGroup.Property;
                                int ind = prop.IndexOf(".");
                                if (ind != -1)
                                    prop = prop.Substring(0, ind);
                                if (aClass.HasProperty(prop))
                                    bl = true;
                                break;
                            }
                        // A back-property group is kept when the group's class exists and owns the
                        // back property.
                        case NodeGroupType.BackPropertyBased:
                            {
                                AlfaClass gClass = ms.FindClassByName(aGroup.ClassName);
                                if (gClass != null)
                                {
                                    if (gClass.HasProperty(aGroup.BackProperty))
                                        bl = true;
                                }
                                break;
                            }
                        case NodeGroupType.QueryBased:
                        case NodeGroupType.NativeSqlBased:
                            {
                                // This continue skips to the next group in the for loop, so a
                                // query group with an empty query is dropped.
                                if (aGroup.Query == "")
                                    continue;
                                AlfaClass gClass = ms.FindClassByName(aGroup.ClassName);
                                if (gClass != null)
                                {
                                    if (aGroup.Query != "")
                                        bl = true;
                                }
                                break;
                            }
                    }
                    if (bl)
                    {
                        aggrDef.Groups.Add(aGroup);
                    }
                }
                aggrDef.NodeClass = aClass;
                aggrNodeDefs.Add(aggrDef);
            }
            // Выборка подходящих отношений из конекшеноов
            for (int i = 0; i < aggrNodeDefs.Count; i++)
            {
                AlfaAggregateNodeDef aggrDef = aggrNodeDefs[i];
                AlfaClass aClass = aggrDef.NodeClass;
                AlfaConnectionDescriptionArray connDefs = diagramDef.Connections;
                for (int j = 0; j < connDefs.Count; j++)
                {
                    AlfaConnectionDescription conn = connDefs[j];
                    if (IsDisabledDef(conn))
                        continue;
                    // Connections marked CommitedIsolation add no properties here.
                    if (conn.CommitedIsolation)
                        continue;
                    if (aClass.HasParent(conn.FromClass))
                    {
                        if (conn.OutputProperty != "" && aClass.HasProperty(conn.OutputProperty))
                        {
                            aggrDef.OutputProps.Add(conn.OutputProperty);
                        }
                    }
                    if (aClass.HasParent(conn.ToClass))
                    {
                        if (conn.InputProperty != "" && aClass.HasProperty(conn.InputProperty))
                        {
                            aggrDef.InputProps.Add(conn.InputProperty);
                        }
                    }
                }
            }
            // The show properties are built only after all inputs and outputs are known.
            aggrNodeDefs.CreateShowProps();
            return aggrNodeDefs;
        }
        /// <summary>
        /// Lets other engine-side code run the rescan method for a single object with a given
        /// method container.
        /// </summary>
        internal bool ExecuteObjectRescanMethod(IAlfaMethodContainer mContainer, AlfaDiagramObject obj)
        {
            return OnRescanMethod(mContainer, obj);
        }
        #endregion

        #region Connections
        /// <summary>
        /// Creates a semantic link between two nodes, with one port on each node, and records every
        /// step in the undo manager. Only the two port relation commands are executed here. Returns
        /// null when the diagram creates no link.
        /// </summary>
        public AlfaDiagramLink CreateConnection(AlfaDiagramNode fromNode,
                                                AlfaDiagramNode toNode,
                                                AlfaConnectionDescription con,
                                                AlfaReference linkRef)
        {
            // The link is created with an empty item source and id -1 before its connection
            // definition is attached.
            AlfaDiagramUserLink link = (AlfaDiagramUserLink)diagram.CreateUserLink(fromNode, toNode, linkRef, "", -1);
            
            if (link != null)
            {
                link.ConDef = con;
                link.SetDefSource(con);

                AlfaDiagramCommand cmd;

                AlfaDiagramPort fromPort = fromNode.CreatePort();
                AlfaDiagramPort toPort = toNode.CreatePort();

                cmd = new AlfaDiagramCommandCreatePort(diagram, fromNode, fromPort);
                diagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandCreatePort(diagram, toNode, toPort);
                diagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandCreate(diagram, link);
                diagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkRelation(diagram, fromNode, link, true, true);
                diagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkRelation(diagram, toNode, link, false, true);
                diagram.UndoManager.AddCommand(cmd);
                cmd = new AlfaDiagramCommandLinkPortRelation(diagram, link,
                                                    fromPort, true, true);
                diagram.UndoManager.AddCommand(cmd);
                cmd.Execute();
                cmd = new AlfaDiagramCommandLinkPortRelation(diagram, link,
                                                    toPort, false, true);
                diagram.UndoManager.AddCommand(cmd);
                cmd.Execute();

                // Replaces any points the link already had with an initial route.
                link.Points.Clear();
                AlfaDRect rect = fromNode.Box;
                // A self link becomes a loop under the node. For a box with left 0, top 0, right
                // 100 and bottom 40, the points are (98,20), (98,50), (2,50), (2,20).
                if (fromNode == toNode)
                {
                    double h = rect.Height;
                    link.Points.Add(new AlfaDPoint(rect.Right - 2, rect.Top + h / 2));
                    link.Points.Add(new AlfaDPoint(rect.Right - 2, rect.Bottom + 10));
                    link.Points.Add(new AlfaDPoint(rect.Left + 2, rect.Bottom + 10));
                    link.Points.Add(new AlfaDPoint(rect.Left + 2, rect.Top + h / 2));
                }
                else
                {
                    // Between two nodes, the link runs from one rounded box center to the other.
                    AlfaDPoint center = rect.Center;
                    center.Round();
                    link.Points.Add(center);
                    center = toNode.Box.Center;
                    center.Round();
                    link.Points.Add(center);
                }

                // The connection's rescan method runs before the link rescans itself. The link is
                // then rerouted when the diagram uses straight connections, its ports are
                // repositioned and the diagram is flagged as modified.
                OnRescanMethod(con, link);
                
                link.Rescan();
                if (diagram.Attributes.StraitConnection)
                {
                    link.ReconfigureLink();                    
                }
                link.UpdatePortLocations();
                diagram.Modified = true;
                UpdateConnectionDecorations(con, link);
            }
            return link;
        }

        /// <summary>
        /// Returns the decorations already stored on the link, or null when it has none.
        /// </summary>
        public LinkDecorationArray GetLinkDecorations(AlfaConnectionDescription con, AlfaDiagramLink link)
        {
            if (link.Decorations != null)
                return link.Decorations;

            return null;
        }

        /// <summary>
        /// Applies each stored decoration to the link as a "Text Box". Links without decorations
        /// are left alone.
        /// </summary>
        public override void UpdateConnectionDecorations(AlfaConnectionDescription con, AlfaDiagramLink link)
        {
            var dArr = GetLinkDecorations(con, link);
            if (dArr == null)
                return;

            for (int i = 0; i < dArr.Count; i++)
            {
                LinkDecoration d = dArr[i];
                diagram.SetLinkDecoration(link, d, "Text Box");
            }
        }
        #endregion

        /// <summary>
        /// Returns all button names from the definition; without a definition the result is null
        /// rather than empty.
        /// </summary>
        public override AlfaStrArray GetAvailableStandardItems()
        {
            if (diagramDef != null)
            {
                return diagramDef.Buttons.GetAllNames();
            }
            return null;
        }

        /// <summary>
        /// Unlike the other definition getters, this one defers to the base engine when there is no
        /// definition.
        /// </summary>
        public override AlfaButtonDescriptionArray GetAvailableStandardToolboxItems()
        {
            if (diagramDef != null)
            {
                return diagramDef.Buttons;
            }
            return base.GetAvailableStandardToolboxItems();
        }

        public override AlfaToolboxItemDescriptionArray GetAvailableToolboxItems()
        {
            if (diagramDef != null)
            {
                return diagramDef.ToolboxItems;
            }
            return null;
        }

        /// <summary>
        /// Brings a user item's shape in line with its node definition's source. It acts only when
        /// the manager reports that the item's current source does not match that definition. The
        /// background shape is then copied from the matching toolbox diagram, if that diagram shows
        /// one.
        /// </summary>
        protected void UpdateShapeAttributes(AlfaDiagramNode node)
        {
            if (node is AlfaDiagramUserItem)
            {
                AlfaDiagramUserItem item = (AlfaDiagramUserItem)node;
                AlfaNodeDescription def = node.NodeDef;

                // The check runs when the diagram validates user item images, or for items in a
                // standard group.
                if (diagram.CheckUserItemImage || AlfaDiagramUserItem.IsStandard(item.GroupName))
                {
                    if (def != null && def.Source != null
                        && !diagram.DiagramManager.HasUserItem(def, item.ItemSource))
                    {
                        item.ItemSource = def.Source.ItemSource;

                        AlfaDiagram a = item.FindToolboxDiagram();
                        if (a != null && a.VisibleBackgroundShape)
                        {
                            // The background is hidden when the toolbox diagram keeps its original
                            // shape rendering.
                            item.VisibleBackgroundShape = !a.KeepOriginalShapeRendering;
                            item.SetShapeAttributes(a.BackgroundShape);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first node definition, then the first connection definition, whose class
        /// equals the given class or is an ancestor when UseSubclasses is set. Its Edit flag
        /// decides, and no match means false. Disabled definitions are not skipped in these three
        /// permission checks.
        /// </summary>
        public bool CanEditObject(AlfaClass aClass)
        {
            AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription descr = ndescrs[i];
                if (aClass.Name == descr.ClassName || (descr.UseSubclasses && aClass.HasParent(descr.ClassName)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Edit) != 0;
                }
            }
            AlfaConnectionDescriptionArray cndescrs = diagramDef.Connections;
            for (int i = 0; i < cndescrs.Count; i++)
            {
                AlfaConnectionDescription descr = cndescrs[i];
                if (aClass.Name == descr.LinkClass || (descr.UseSubclasses && aClass.HasParent(descr.LinkClass)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Edit) != 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Same first-match search as CanEditObject, but reads the Show flag.
        /// </summary>
        public bool CanShowObject(AlfaClass aClass)
        {
            AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription descr = ndescrs[i];
                if (aClass.Name == descr.ClassName || (descr.UseSubclasses && aClass.HasParent(descr.ClassName)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Show) != 0;
                }
            }
            AlfaConnectionDescriptionArray cndescrs = diagramDef.Connections;
            for (int i = 0; i < cndescrs.Count; i++)
            {
                AlfaConnectionDescription descr = cndescrs[i];
                if (aClass.Name == descr.LinkClass || (descr.UseSubclasses && aClass.HasParent(descr.LinkClass)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Show) != 0;
                }
            }
            return false;
        }
        /// <summary>
        /// Same first-match search, reading the Navigate flag. CreateNavigationEvent relies on it.
        /// </summary>
        public bool CanNavigateObject(AlfaClass aClass)
        {
            AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription descr = ndescrs[i];
                if (aClass.Name == descr.ClassName || (descr.UseSubclasses && aClass.HasParent(descr.ClassName)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Navigate) != 0;
                }
            }
            AlfaConnectionDescriptionArray cndescrs = diagramDef.Connections;
            for (int i = 0; i < cndescrs.Count; i++)
            {
                AlfaConnectionDescription descr = cndescrs[i];
                if (aClass.Name == descr.LinkClass || (descr.UseSubclasses && aClass.HasParent(descr.LinkClass)))
                {
                    return (descr.ItemOperations & DiagramItemOperations.Navigate) != 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts from the plain rectangle image. The first enabled matching definition that has a
        /// source image or at least one image wins; matching definitions with neither are passed
        /// over.
        /// </summary>
        public override AlfaDiagramObjectImage GetNodeImage(AlfaReference aRef)
        {
            AlfaDiagramObjectImage image = AlfaDiagramUserItem.RectangleNodeImage;
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass != null)
            {
                AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;
                for (int i = 0; i < ndescrs.Count; i++)
                {
                    AlfaNodeDescription descr = ndescrs[i];
                    if (IsDisabledDef(descr))
                        continue;
                    if (aClass.Name == descr.ClassName || (descr.UseSubclasses && aClass.HasParent(descr.ClassName)))
                    {
                        if (descr.Source != null)
                        {
                            image = descr.Source;
                            break;
                        }
                        else if (descr.Images.Count > 0)
                        {
                            image = descr.Images[0];
                            break;
                        }
                    }
                }
            }
            return image;
        }
        /// <summary>
        /// Non-semantic objects have no node definition. For user items the lookup key is the item
        /// source; for other objects it is the object name.
        /// </summary>
        public AlfaNodeDescription GetNodeDescription(AlfaDiagramObject anObject)
        {
            if (!anObject.IsSemanticNode)
                return null;

            string itemSource = "";
            if (anObject is AlfaDiagramUserItem)
            {
                itemSource = ((AlfaDiagramUserItem)anObject).ItemSource;
            }
            else
            {
                itemSource = anObject.ObjectName;
            }
            return GetNodeDescription(itemSource);
        }

        /// <summary>
        /// An exact class name match wins. Otherwise both names are parsed and the first definition
        /// whose class is an ancestor of the button's class is taken. An unknown class gives null.
        /// </summary>
        public override AlfaNodeDescription GetNodeDescription(AlfaButton aBtn)
        {
            foreach (AlfaNodeDescription def in diagramDef.Nodes)
            {
                if (def.ClassName == aBtn.ClassName)
                    return def;
            }

            string tmp = "";
            string className = AlfaClass.ParseClassName(aBtn.ClassName, ref tmp);
            AlfaClass aClass = ms.FindClassByName(className);
            if (aClass == null)
                return null;

            foreach (AlfaNodeDescription def in diagramDef.Nodes)
            {
                string def_cls = AlfaClass.ParseClassName(def.ClassName, ref tmp);
                if (aClass.HasParent(def_cls))
                    return def;
            }

            return null;
        }

        /// <summary>
        /// First tries definitions whose user item matches the object's source, requiring class
        /// ancestry when objClass is given. It then falls back to class ancestry alone. Disabled
        /// definitions are skipped in both passes.
        /// </summary>
        public AlfaNodeDescription GetNodeDescription(AlfaDiagramObject anObject, AlfaClass objClass)
        {
            AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;

            if (anObject != null)
            {
                if (!anObject.IsSemanticNode)
                    return null;

                string itemSource = "";
                if (anObject is AlfaDiagramUserItem)
                {
                    itemSource = ((AlfaDiagramUserItem)anObject).ItemSource;
                }
                else
                {
                    itemSource = anObject.ObjectName;
                }

                for (int i = 0; i < ndescrs.Count; i++)
                {
                    AlfaNodeDescription descr = ndescrs[i];
                    if (IsDisabledDef(descr))
                        continue;
                    if (diagram.DiagramManager.HasUserItem(descr, itemSource))
                    {
                        if (objClass != null)
                        {
                            if (objClass.HasParent(descr.ClassName))
                            {
                                return descr;
                            }
                        }
                        else
                        {
                            return descr;
                        }
                    }
                }
            }
            if (objClass != null)
            {
                for (int i = 0; i < ndescrs.Count; i++)
                {
                    AlfaNodeDescription descr = ndescrs[i];
                    if (IsDisabledDef(descr))
                        continue;
                    if (objClass.HasParent(descr.ClassName))
                    {
                        return descr;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Resolves the link's item source and class. A link that is an AlfaDiagramRelation is
        /// matched under the stricter relation rules of the string overload.
        /// </summary>
        public AlfaConnectionDescription GetConnectionDescription(AlfaDiagramLink aLink, AlfaClass fromClass, AlfaClass toClass)
        {
            string itemSource = "";
            if (aLink is AlfaDiagramUserLink)
            {
                itemSource = ((AlfaDiagramUserLink)aLink).LinkSource;
            }
            else
            {
                itemSource = ((AlfaDiagramObject)aLink).ObjectName;
            }
            AlfaClass linkClass = ms.FindClassById(aLink.ObjRef.ClassId);
            bool bRelation = aLink is AlfaDiagramRelation;
            return GetConnectionDescription(itemSource, bRelation, linkClass, fromClass, toClass);
        }

        /// <summary>
        /// Returns the first enabled, explicit definition whose user link matches itemSource and
        /// whose from and to classes are ancestors of the given ones. A link class is compared only
        /// when both the definition and the link have one. Either class null gives null.
        /// </summary>
        public AlfaConnectionDescription GetConnectionDescription(string itemSource, bool bRelation, AlfaClass linkClass,
                                                                            AlfaClass fromClass, AlfaClass toClass)
        {
            AlfaConnectionDescriptionArray cndevs = diagramDef.Connections;
            for (int i = 0; i < cndevs.Count; i++)
            {
                AlfaConnectionDescription descr = cndevs[i];
                if (IsDisabledDef(descr))
                    continue;
                if (descr.Implicit)
                    continue;
                if (diagram.DiagramManager.HasUserLink(descr, itemSource))
                {
                    if (fromClass == null || toClass == null)
                        continue;

                    if (bRelation && (!fromClass.HasParent(descr.FromClass) || !toClass.HasParent(descr.ToClass)))
                    {
                        continue;
                    }
                    if (descr.LinkClass != "" && linkClass != null)
                    {
                        if (!linkClass.HasParent(descr.LinkClass))
                        {
                            continue;
                        }
                    }
                    if (fromClass.HasParent(descr.FromClass) && toClass.HasParent(descr.ToClass))
                    {
                        return descr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by classes rather than by item source. A relation needs a definition without
        /// link class whose source is unset or prints as the button's Parameters. Other links are
        /// filtered by link class ancestry and then by from and to ancestry.
        /// </summary>
        public AlfaConnectionDescription GetConnectionDescription(AlfaButton aBtn, bool bRelation, 
                                                                              AlfaClass fromClass, AlfaClass toClass)
        {
            AlfaClass linkClass = ms.FindClassByName(aBtn.ClassName);
            string itemSource = aBtn.Parameters;

            AlfaConnectionDescriptionArray cndevs = diagramDef.Connections;
            for (int i = 0; i < cndevs.Count; i++)
            {
                AlfaConnectionDescription descr = cndevs[i];
                if (IsDisabledDef(descr))
                    continue;
                if (descr.Implicit)
                    continue;

                if (fromClass == null || toClass == null)
                    continue;

                if (bRelation)
                {
                    if (descr.LinkClass == "" && fromClass.HasParent(descr.FromClass) && toClass.HasParent(descr.ToClass) 
                        && (descr.Source == null || descr.Source.ToString() == itemSource))
                        return descr;
                }
                else
                {
                    if (descr.LinkClass != "" && linkClass != null)
                    {
                        if (!linkClass.HasParent(descr.LinkClass))
                            continue;
                    }
                    if (fromClass.HasParent(descr.FromClass) && toClass.HasParent(descr.ToClass))
                    {
                        return descr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches definitions for the group's exact class first, then definitions with
        /// UseSubclasses whose class is an ancestor. Within a definition, the first group whose
        /// class is an ancestor of objClass is returned. A null objClass takes the first group.
        /// </summary>
        public AlfaNodeGroup GetNodeGroup(AlfaClass groupClass, AlfaClass objClass)
        {
            AlfaNodeDescriptionArray ndescrs = diagramDef.Nodes;
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription descr = ndescrs[i];
                if (IsDisabledDef(descr))
                    continue;
                if (groupClass.Name == descr.ClassName)
                {
                    for (int j = 0; j < descr.Groups.Count; j++)
                    {
                        AlfaNodeGroup group = descr.Groups[j];
                        if (objClass == null)
                            return group;
                        if (objClass.HasParent(group.ClassName))
                            return group;
                    }
                }
            }
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription descr = ndescrs[i];
                if (IsDisabledDef(descr))
                    continue;
                if (descr.UseSubclasses && groupClass.HasParent(descr.ClassName))
                {
                    for (int j = 0; j < descr.Groups.Count; j++)
                    {
                        AlfaNodeGroup group = descr.Groups[j];
                        if (objClass == null)
                            return group;
                        if (objClass.HasParent(group.ClassName))
                            return group;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Both objects must be semantic nodes with classes known to the model; otherwise there is
        /// no group and the result is null.
        /// </summary>
        public AlfaNodeGroup GetNodeGroup(AlfaDiagramObject group, AlfaDiagramObject anObject)
        {
            if (!anObject.IsSemanticNode || !group.IsSemanticNode)
                return null;
            AlfaClass objClass = ms.FindClassById(anObject.ObjRef.ClassId);
            AlfaClass groupClass = ms.FindClassById(group.ObjRef.ClassId);
            if (objClass == null || groupClass == null)
                return null;
            return GetNodeGroup(groupClass, objClass);
        }

        /// <summary>
        /// Follows InnerException to the end and returns the innermost exception, or the given one
        /// when it has no inner exception.
        /// </summary>
        protected Exception GetException(Exception ex)
        {
            while (true)
            {
                if (ex.InnerException == null)
                {
                    return ex;
                }
                else
                {
                    ex = ex.InnerException;
                }
            }
        }

        /// <summary>
        /// Builds a display string for a reference. The show properties of the first enabled node
        /// definition for its class are used, or else those of the first connection definition with
        /// that link class. Without show properties the default reference image is used. Any
        /// failure yields an empty string.
        /// </summary>
        public override string GetReferenceImage(AlfaReference aRef)
        {
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass == null)
                return "";
            string show = "";
            bool bl = false;
            for (int i = 0; i < diagramDef.Nodes.Count; i++)
            {
                AlfaNodeDescription def = diagramDef.Nodes[i];
                if (!IsDisabledDef(def) && def.ClassName == aClass.Name)
                {
                    show = def.ShowProperties;
                    bl = true;
                    break;
                }
            }
            if (!bl)
            {
                for (int i = 0; i < diagramDef.Connections.Count; i++)
                {
                    AlfaConnectionDescription def = diagramDef.Connections[i];
                    if (!IsDisabledDef(def) && def.LinkClass == aClass.Name)
                    {
                        show = def.ShowProperties;
                        bl = true;
                        break;
                    }
                }
            }
            AlfaRefImage refimage = null;
            if (show == "")
            {
                refimage = ms.GetRefImage(aRef);
            }
            else
            {
                AlfaDataSet ds = ms.GetDataSet(new AlfaRefArray(aRef), show, "");
                // The dataset result is used only when exactly one row comes back for the single
                // reference.
                if (ds != null && ds.Count == 1)
                {
                    refimage = ds.GetRefImage(0, " ");
                }
            }
            if (refimage != null)
                return refimage.Image;
            else
                return "";
        }

        /// <summary>
        /// Fills refHash for every key with a display string, batching queries by class. Keys whose
        /// image cannot be found get an empty string, so callers never see a missing value.
        /// </summary>
        public override void GetReferenceImages(Hashtable refHash)
        {
            AlfaRefArray withoutShow = new AlfaRefArray();
            Dictionary<AlfaReference, string> showsInfo = new Dictionary<AlfaReference, string>();

            // Grouping by class id lets one show expression and one query serve all references of
            // the same class.
            foreach (IGrouping<int, AlfaReference> grp in refHash.Keys.Cast<AlfaReference>().GroupBy(aRef => aRef.ClassId))
            {
                string className = ms.FindClassById(grp.Key)?.Name;
                if (className == null)
                {
                    foreach (AlfaReference aRef in grp)
                        refHash[aRef] = string.Empty;
                    continue;
                }

                // Node definitions come before connection definitions. The first match decides
                // even when its show properties are empty, which sends the class to the plain
                // image batch.
                string show = diagramDef?.Nodes.Cast<AlfaNodeDescription>()
                                               .Where(n => !IsDisabledDef(n))
                                               .Where(n => n.ClassName == className)
                                               .Select(n => n.ShowProperties)
                                               .Concat(diagramDef?.Connections.Cast<AlfaConnectionDescription>()
                                               .Where(c => !IsDisabledDef(c))
                                               .Where(c => c.LinkClass == className)
                                               .Select(c => c.ShowProperties))
                                               .FirstOrDefault();

                if (show.IsEmptyOrNull())
                {
                    foreach (AlfaReference aRef in grp)
                        withoutShow.Add(aRef); // GetRefImages с пустым общим show
                    continue;
                }

                foreach (AlfaReference aRef in grp)
                    showsInfo.Add(aRef, show);
            }

            if (withoutShow.Count > 0)
            {
                // One batched call covers all references without show properties. Each returned
                // reference is removed from withoutShow, so only those with no image remain
                // afterwards.
                foreach (AlfaRefImage refImage in ms.GetRefImages(withoutShow, " ").Cast<AlfaRefImage>())
                {
                    refHash[refImage.Reference] = refImage.Image ?? string.Empty;
                    withoutShow.Remove(refImage.Reference);
                }

                foreach (AlfaReference aRef in withoutShow.Cast<AlfaReference>()) // заполняем оставшиеся null, чтобы не было повторных попыток
                {
                    refHash[aRef] = string.Empty;
                }
            }

            if (showsInfo.Any())
            {
                HashSet<AlfaReference> appliedRefs = new HashSet<AlfaReference>();
                
                // References are regrouped by class. All entries of a class carry the same show
                // string, so the first one is used for the class's single dataset query.
                foreach (IGrouping<int, KeyValuePair<AlfaReference, string>> cr in 
                         showsInfo.GroupBy(kvp => kvp.Key.ClassId))
                {
                    AlfaRefArray grp = new AlfaRefArray();
                    string show = null;
                    foreach (KeyValuePair<AlfaReference, string> kvp in cr)
                    {
                        grp.Add(kvp.Key);
                        if (show == null)
                            show = kvp.Value;
                    }

                    AlfaDataSet ds = ms.GetDataSet(grp, show, "");

                    if (ds != null)
                    {
                        foreach (AlfaRefImage refImage in ds.GetRefImages().Cast<AlfaRefImage>())
                        {
                            refHash[refImage.Reference] = refImage.Image ?? string.Empty;
                            appliedRefs.Add(refImage.Reference);
                        }
                    }
                }

                // References the datasets did not return are marked empty as well.
                foreach (AlfaReference aRef in showsInfo.Keys.Where(k => !appliedRefs.Contains(k))) // не нашлось
                {
                    refHash[aRef] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Builds navigation hints for diagram references. Name, primary flag and master object are
        /// read per class, master images are fetched in one call, and each reference becomes
        /// "Navigate to {diagram} for {owner}" or "Navigate to {diagram}". Unknown classes and
        /// empty results get the unknown-diagram text.
        /// </summary>
        public override void GetNavigationElementHints(Hashtable refHash)
        {
            Dictionary<int, AlfaDataSet> dataSets = new Dictionary<int, AlfaDataSet>();

            RefHashArray masterObjectsRefs = new RefHashArray();

            AlfaClass aGenDiagramClass = ms.FindClassByName("ReportDiagram");

            foreach (IGrouping<int, AlfaReference> grp in refHash.Keys.Cast<AlfaReference>().GroupBy(aRef => aRef.ClassId))
            {
                AlfaClass aClass = ms.FindClassById(grp.Key);
                if (aClass == null)
                {
                    foreach (AlfaReference aRef in grp)
                        refHash[aRef] = Tr.Translate("Navigate to unknown diagram");
                    continue;
                }

                string className = aClass.Name;
                AlfaRefArray refArray = new AlfaRefArray();
                foreach (AlfaReference aRef in grp)
                {
                    refArray.Add(aRef);
                }
                AlfaDataSet aDataSet = null;
                // запрашиваем список диаграмм
                string atts = "NAME,PRIMARY,MASTEROBJECT";
                // Rows of the "ReportDiagram" class also read DIAGRAMDEF, because for them the
                // definition name comes from that column rather than from the class.
                if (aClass.Id == aGenDiagramClass.Id) // дополнительно запрашиваем диаграммы дизайнера для формирования навигации
                    atts += ",DIAGRAMDEF";

                AlfaSelectSql a = new AlfaSelectSql(className, refArray, atts);

                aDataSet = ms.GetDataSet(a);
                if (AlfaDataSet.IsNullOrEmpty(aDataSet))
                {
                    foreach (AlfaReference aRef in refArray)
                    {
                        refHash[aRef] = Tr.Translate("Navigate to unknown diagram");
                    }
                    continue;
                }
                // Empty master references are dropped before being gathered for the single image
                // query below.
                AlfaRefArray refs = aDataSet.GetColumnRefArray("MASTEROBJECT");
                refs.RemoveEmpty();
                masterObjectsRefs.Adjoin(refs);
                dataSets[aClass.Id] = aDataSet;
            }
            // Запрашиваем заголовки для объектов-владельцев
            AlfaDataSet ioDataSet = ms.GetRefImagesDataSet(masterObjectsRefs.RefArray, " ");

            // Создаем словарь-кэш полученных заголовков, чтобы мгновенно перебрать объекты
            Dictionary<AlfaReference, string> imageHash = new Dictionary<AlfaReference, string>(); 

            for (int i = 0; i < ioDataSet.Count; i++)
            {
                AlfaReference aRef = ioDataSet[i].Reference;
                int stereotype = ioDataSet[i].Stereotype;
                string image = ioDataSet[i].GetString(0, true);

                AlfaClass aClass = ms.FindClassById(aRef.ClassId);
                if (aClass != null)
                {
                    string classCaption = Tr.TranslateMM(aClass.Caption);
                    AlfaStereotype aStereotype = null;
                    // A stereotype index outside the class's list is ignored. A valid stereotype's
                    // caption replaces the class caption. For example, caption "Process" and image
                    // "Billing" give "Process 'Billing'".
                    if (stereotype >= 0 && stereotype < aClass.Stereotypes.Count)
                    {
                        aStereotype = aClass.Stereotypes[stereotype];
                    }
                    if (aStereotype != null)
                    {
                        classCaption = Tr.TranslateMM(aStereotype.Caption);
                    }
                    image = string.Format("{0} '{1}'", classCaption, image);
                }
                imageHash[aRef] = image;
            }
            // Записываем окончательные варианты подсказок в refHash
            string format1 = Tr.Translate("Navigate to {0} for {1}");
            string format2 = Tr.Translate("Navigate to {0}");
            foreach (int classId in dataSets.Keys)
            {
                AlfaDataSet aDataSet = dataSets[classId];
                AlfaClass aClass = ms.FindClassById(classId);
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    AlfaReference aRef = aDataSet[i].Reference;
                    string name = aDataSet.GetString(i, "NAME");
                    bool primary = aDataSet.GetBool(i, "PRIMARY");
                    AlfaReference master = aDataSet.GetReference(i, "MASTEROBJECT");

                    string className = aClass.Name;
                    if (classId == aGenDiagramClass.Id)
                        className = aDataSet.GetString(i, "DIAGRAMDEF"); // класс дефа диаграммы

                    AlfaDiagramDescription diagramDef = ms.DiagramManager.GetDiagramDef(className);
                    // && binds before ||. The name is appended when there is no definition, when
                    // the definition uses OwnName, or for a non-primary PrimaryMasterName diagram.
                    // A primary MasterName diagram therefore shows only the definition caption.
                    bool appendName = diagramDef == null || diagramDef.NameDependency == DiagramNameDependency.OwnName
                                      || diagramDef.NameDependency == DiagramNameDependency.PrimaryMasterName 
                                         && !primary;

                    string dnames = ""; // текст для отображения в заголовке диаграммы
                    if (diagramDef != null)
                    {
                        dnames = Tr.TranslateMM(diagramDef.Caption); // необходимо транслировать
                    }

                    if (appendName)
                    {
                        dnames = dnames + " " + name;
                    }

                    string text = "";
                    string masterOwner = ""; // название объекта-владельца
                    // The owner appears in the hint only when the master reference is set and its
                    // image was fetched.
                    if (!master.IsEmpty && imageHash.TryGetValue(master, out masterOwner))
                    {
                        text = string.Format(format1, dnames, masterOwner); // MasterOwnerImage не транслируется языком модели
                    }
                    else
                    {
                        text = string.Format(format2, dnames);// "в диаграмму 'xxx'"
                    }
                    refHash[aRef] = text;
                }
            }
        }

        /// <summary>
        /// Resolves the class by id; an unknown id gives null.
        /// </summary>
        public override List<AlfaDiagramObjectImage> GetClassImages(int classId, bool bNode)
        {
            AlfaClass aClass = ms.FindClassById(classId);
            if (aClass == null)
                return null;

            return GetClassImages(aClass.Name, bNode);
        }

        /// <summary>
        /// Returns a new list holding the first matching enabled definition's images, plus its
        /// source image at the end when present. The copy keeps callers from changing the
        /// definition's own list. Returns null when no definition matches.
        /// </summary>
        public override List<AlfaDiagramObjectImage> GetClassImages(string className, bool bNode)
        {
            if (bNode)
            {
                for (int i = 0; i < diagramDef.Nodes.Count; i++)
                {
                    AlfaNodeDescription def = diagramDef.Nodes[i];
                    if (IsDisabledDef(def))
                        continue;
                    if (def.ClassName == className)
                    {
                        List<AlfaDiagramObjectImage> images = new List<AlfaDiagramObjectImage>(def.Images);
                        if (def.Source != null)
                        {
                            images.Add(def.Source);
                        }
                        return images;
                    }
                }
            }
            else
            {
                for (int i = 0; i < diagramDef.Connections.Count; i++)
                {
                    AlfaConnectionDescription def = diagramDef.Connections[i];
                    if (IsDisabledDef(def))
                        continue;
                    if (def.LinkClass == className)
                    {
                        List<AlfaDiagramObjectImage> images = new List<AlfaDiagramObjectImage>(def.Images);
                        if (def.Source != null)
                        {
                            images.Add(def.Source);
                        }
                        return images;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds nodes only for references not yet on the diagram. The given array must be an
        /// AlfaRefArray, or an exception is thrown.
        /// </summary>
        public override void AddNodes(ArrayList aRefs, AlfaDPoint startPoint, bool bSkipDuplicated)
        {
            if (!(aRefs is AlfaRefArray))
            {
                throw new PrideRenException(Tr.Translate("The parameter does not have the type ReferenceArray."));
            }
            AlfaRefArray refs = (AlfaRefArray)aRefs;
            if (refs.Count == 0)
                return;

            // Walking backwards lets RemoveAt run without shifting entries still to be checked.
            // The caller's array is modified in place.
            for (int i = refs.Count - 1; i >= 0; i--)
            {
                IAlfaDiagramObject new_node = diagram.FindNode(refs[i]);
                if (new_node != null)
                {
                    refs.RemoveAt(i);
                }
            }
            if (refs.Count == 0)
                return;

            CreateDiagramNodes(refs, startPoint);
        }

        /// <summary>
        /// Creates one user item per reference at the origin, records each creation for undo and
        /// tracks the widest and tallest box. The nodes are then laid out from startPoint with gaps
        /// of 10. References yielding no node are left out of the result.
        /// </summary>
        public AlfaDiagramObjectArray CreateDiagramNodes(AlfaRefArray refs, AlfaDPoint startPoint)
        {
            AlfaDSize maxNodeSize = AlfaDSize.Empty;
            AlfaDPoint zeroPoint = new AlfaDPoint(0, 0);
            AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray(refs.Count);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference aRef = refs[i];
                AlfaDiagramNode node = diagram.CreateUserItem(aRef, zeroPoint);
                if (node != null)
                {
                    AlfaDiagramCommand cmd = new AlfaDiagramCommandCreate(diagram, node);
                    diagram.UndoManager.AddCommand(cmd);
                    AlfaDSize nsize = node.Box.Size;
                    if (maxNodeSize.Width < nsize.Width)
                    {
                        maxNodeSize.Width = nsize.Width;
                    }
                    if (maxNodeSize.Height < nsize.Height)
                    {
                        maxNodeSize.Height = nsize.Height;
                    }
                    nodes.Add(node);
                }
            }
            if (nodes.Count == 0)
                return nodes;

            double horIndent = 10;
            double verIndent = 10;
            // The grid is about square. For example, 5 nodes give ceil(sqrt 5) = 3 columns and 5 /
            // 3 = 1 remainder 2, so 2 rows.
            int maxHorCount = (int)Math.Ceiling(Math.Sqrt(nodes.Count));
            int maxVerCount = 1;
            if (maxHorCount > 0)
            {
                maxVerCount = nodes.Count / maxHorCount;
                if (nodes.Count % maxHorCount != 0)
                    maxVerCount++;
            }
            int curVer = 0;
            int curHor = 0;
            // When the whole grid would cross the diagram's width or height, maxHorCount becomes
            // -1 and rows instead wrap by available width.
            if (startPoint.X + maxHorCount * maxNodeSize.Width + (maxHorCount - 1) * horIndent > diagram.Width ||
                startPoint.Y + maxVerCount * maxNodeSize.Height + (maxVerCount - 1) * verIndent > diagram.Height)
            {
                maxHorCount = -1;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaDiagramObject node = nodes[i];
                // In wrap mode a node starts a new row when it would cross the right edge. When
                // rows also pass the bottom, placement restarts at the top row, moved one unit
                // right and down so later nodes do not sit exactly on earlier ones.
                if (maxHorCount == -1 && curHor > 0 &&
                        startPoint.X + curHor * (maxNodeSize.Width + horIndent) + maxNodeSize.Width >
                        diagram.Width)
                {
                    curHor = 0;
                    curVer++;
                    if (startPoint.Y + curVer * (maxNodeSize.Height + verIndent) + maxNodeSize.Height > diagram.Height)
                    {
                        curVer = 0;
                        startPoint.X += 1;
                        startPoint.Y += 1;
                    }
                }

                // Each cell is offset by whole cell sizes. With a 80 by 40 maximum, column 2 of
                // row 1 is shifted by startPoint plus (180, 50).
                AlfaDSize shift = new AlfaDSize(startPoint.X, startPoint.Y);
                shift.Width += curHor * (maxNodeSize.Width + horIndent);
                shift.Height += curVer * (maxNodeSize.Height + verIndent);
                node.Shift(ref shift);

                curHor++;
                if (maxHorCount != -1 && curHor >= maxHorCount)
                {
                    curHor = 0;
                    curVer++;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Lays nodes out from the second column of the first row, leaving the first cell free.
        /// </summary>
        public void MoveDiagramNodes(AlfaDiagramObjectArray nodes, AlfaDRect orgRect)
        {
            int curVer = 0;
            int curHor = 1;
            MoveDiagramNodes(nodes, orgRect, curVer, curHor);
        }
        /// <summary>
        /// Places nodes in cells 5 larger than orgRect, starting at orgRect's top-left and the
        /// given row and column. The column count is ceil(sqrt(n + 1)), so 3 nodes give 2 columns.
        /// For example, a 100 by 50 rect at (10,20) puts column 1 of row 0 at (115,20).
        /// </summary>
        public void MoveDiagramNodes(AlfaDiagramObjectArray nodes, AlfaDRect orgRect, int itRow, int itCol)
        {
            if (nodes.Count == 0)
                return;

            AlfaDSize maxNodeSize = orgRect.Size;
            AlfaDPoint zeroPoint = orgRect.TopLeft;

            maxNodeSize.Width += 5;
            maxNodeSize.Height += 5;
            int maxHorCount = (int)Math.Ceiling(Math.Sqrt(nodes.Count + 1));
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaDiagramObject node = nodes[i];
                AlfaDSize shift = new AlfaDSize(zeroPoint.X, zeroPoint.Y);
                shift.Width += itCol * maxNodeSize.Width;
                shift.Height += itRow * maxNodeSize.Height;
                node.Shift(ref shift);
                // Each moved node registers its update rectangles so the old and new areas are
                // redrawn.
                node.AddBackUpdateRectangles();

                itCol++;
                if (itCol >= maxHorCount)
                {
                    itCol = 0;
                    itRow++;
                }
            }
        }

        /// <summary>
        /// Aggregate groups always release their items; layout mode never does. Otherwise the
        /// object's own flag decides, followed by edit rights when rights checking is on.
        /// </summary>
        protected virtual bool CanLeaveGroup(AlfaDiagramObject group, AlfaDiagramObject anObject)
        {
            if (group.IsAggregate)
                return true;

            if (diagram.LayoutMode)
                return false;

            if (!anObject.CanLeaveGroup)
            {
                return false;
            }
            if (bCheckRightsInAction)
            {
                AlfaReference groupRef = group.ObjRef;
                AlfaReference nodeRef = anObject.ObjRef;
                return HasEditRights(groupRef, nodeRef);
            }
            return true;
        }
        /// <summary>
        /// Entry requires a matching node group definition. Aggregate groups accept anything,
        /// layout mode accepts nothing, and the object's own flag can forbid entry. Edit rights are
        /// checked last when rights checking is on.
        /// </summary>
        public virtual bool CanComeInGroup(AlfaDiagramObject group, AlfaDiagramObject anObject)
        {
            if (group == null)
                return false;

            if (group.IsAggregate)
                return true;

            if (diagram.LayoutMode)
                return false;

            if (!anObject.CanComeInGroup)
            {
                return false;
            }

            AlfaNodeGroup ngroup = GetNodeGroup(group, anObject);
            if (ngroup != null)
            {
                // For back-property groups, entry is refused when either object has no reference,
                // or when the object is already among those reached recursively from the group
                // through the back property. Lookup failures are logged and also refuse entry.
                if (ngroup.BackProperty != "")
                {
                    try
                    {
                        if (group.ObjRef.IsEmpty || anObject.ObjRef.IsEmpty)
                        {
                            return false;
                        }
                        AlfaRefArray refs = ms.Context.GetAllObjectsRecursive(group.ObjRef, ngroup.BackProperty);
                        if (refs.Contains(anObject.ObjRef))
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
                        return false;
                    }
                }
                if (bCheckRightsInAction)
                {
                    AlfaReference groupRef = group.ObjRef;
                    AlfaReference nodeRef = anObject.ObjRef;
                    return HasEditRights(groupRef, nodeRef);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Describes the relation change that a batch of group moves would make, before the move
        /// happens. The result holds the property caption, a short name of the affected objects and
        /// the group's info message. It is null when no allowed move touches a property.
        /// </summary>
        public Tuple<string, string, string> GetMoveInfoOfSemanticChanges(List<DCommand> moveObjs)
        {
            List<DCommand> aCorrectMoveObjs = new List<DCommand>();
            for (int i = 0; i < moveObjs.Count; i++)
            {
                DCommand aCommand = moveObjs[i];
                bool continueToMove = true;
                // ov, nv and obj are ids in the diagram's id table for the old group, the new
                // group and the moved object; an id that resolves to nothing means no group on
                // that side.
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.ov];
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.nv];
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.obj];
                if (objAlfaDiagramObject != null)
                {
                    if (ovAlfaDiagramObject != null)
                    {
                        continueToMove = CanLeaveGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                    }
                    if (continueToMove && nvAlfaDiagramObject != null)
                    {
                        if (!objAlfaDiagramObject.CanComeInGroup)
                        {
                            continueToMove = false;
                        }
                        else
                        {
                            continueToMove = CanComeInGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                        }
                    }
                    if (continueToMove)
                    {
                        aCorrectMoveObjs.Add(aCommand);
                    }
                }
            }
            if (aCorrectMoveObjs.Count == 0)
            {
                return null;
            }

            Tuple<string, string> resultByNodeGroup = null;

            RefHashArray nodeRefs = new RefHashArray();
            for (int i = 0; i < aCorrectMoveObjs.Count; i++)
            {
                DCommand aCommand = aCorrectMoveObjs[i];
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.ov];
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.nv];
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.obj];
                if (ovAlfaDiagramObject != null)
                {
                    AlfaNodeGroup aNodeGroup = GetNodeGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                    if (aNodeGroup != null)
                    {
                        // Groups with neither property nor back property change no relation, so
                        // they add nothing to the summary.
                        if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                        {
                            // With a forward property the group's object holds the relation, so
                            // its reference is collected. With a back property the moved object
                            // holds it. Only the first group found supplies the property and
                            // message.
                            if (aNodeGroup.Property != "")
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.Property, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(ovAlfaDiagramObject.ObjRef);
                            }
                            else
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.BackProperty, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(objAlfaDiagramObject.ObjRef);
                            }
                        }
                    }
                }
                if (nvAlfaDiagramObject != null)
                {
                    AlfaNodeGroup aNodeGroup = GetNodeGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                    if (aNodeGroup != null)
                    {
                        if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                        {
                            if (aNodeGroup.Property != "")
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.Property, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(nvAlfaDiagramObject.ObjRef);
                            }
                            else
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.BackProperty, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(objAlfaDiagramObject.ObjRef);
                            }
                        }
                    }
                }
            }

            if (resultByNodeGroup == null)
            {
                return null;
            }

            // The property caption comes from the class of the first collected reference, since
            // that object holds the relation.
            AlfaReference aRef = nodeRefs.RefArray[0];
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass == null)
            {
                return null;
            }
            string propertyName = resultByNodeGroup.Item1;
            AlfaProperty prop = aClass.GetProperty(propertyName);
            if (prop != null)
            {
                propertyName = ms.Context.GetPropertyCaption(aClass, prop, true);
            }
            string msg = resultByNodeGroup.Item2;
            if (!string.IsNullOrEmpty(msg))
            {
                msg = Tr.TranslateMM(msg);
            }

            string oName = ms.GetRefImage(aRef).Image;

            if (oName == "")
                oName = string.Format(Tr.Translate("{0} object(s)", nodeRefs.Count));
            else
            {
                // The first object's image is quoted and the others are counted. For example,
                // "Alpha" with 3 collected references gives "'Alpha',(2)...".
                oName = "'" + oName + "'";
                if (nodeRefs.Count > 1)
                {
                    oName = oName + "," + string.Format("({0})...", (nodeRefs.Count - 1));
                }
            }

            return new Tuple<string, string, string>(propertyName, oName, msg);
        }

        /// <summary>
        /// Filters the moves the way GetMoveInfoOfSemanticChanges does, then applies the accepted
        /// ones in one in-memory transaction. Returns true only when the committed transaction
        /// holds changes.
        /// </summary>
        public bool EndMove(List<DCommand> moveObjs)
        {
            List<DCommand> moveObjsClear = new List<DCommand>();
            for (int i = 0; i < moveObjs.Count; i++)
            {
                DCommand aCommand = moveObjs[i];
                bool continueToMove = true;
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.ov];
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.nv];
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.obj];
                // A command whose object is gone, or a refused move that had an old group, gets
                // inv set to 1. A refused move without an old group is dropped without that mark.
                if (objAlfaDiagramObject == null)
                {
                    aCommand.inv = 1;
                }                
                if (ovAlfaDiagramObject != null)
                {
                    continueToMove = CanLeaveGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                }
                if (continueToMove && nvAlfaDiagramObject != null)
                {
                    if (!objAlfaDiagramObject.CanComeInGroup)
                    {
                        continueToMove = false;
                    }
                    else
                    {
                        continueToMove = CanComeInGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                    }
                }
                if (continueToMove)
                {
                    moveObjsClear.Add(aCommand);
                }
                else
                {
                    if (ovAlfaDiagramObject != null)
                    {
                        aCommand.inv = 1;
                    }
                }
            }
            if (moveObjsClear.Count == 0)
            {
                return false;
            }
            bool aResult = false;
            // The finally block ends the transaction even if a relation call throws; complete is
            // then still false, so EndTransaction gets commit false.
            ms.StartInMemoryTransaction(true);
            bool complete = false;
            try
            {
                for (int i = 0; i < moveObjsClear.Count; i++)
                {
                    DCommand aCommand = moveObjsClear[i];
                    AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.ov];
                    AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.nv];
                    AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)diagram.IdHash[aCommand.obj];
                    if (ovAlfaDiagramObject != null)
                    {
                        // The old membership goes first. For a forward property the relation is
                        // stored on the group pointing at the object; for a back property it is
                        // stored on the object pointing at the group.
                        ovAlfaDiagramObject.RemoveGroupItem(objAlfaDiagramObject);
                        AlfaNodeGroup aNodeGroup = GetNodeGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                        if (aNodeGroup != null)
                        {
                            if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                            {
                                if (aNodeGroup.Property != "")
                                {
                                    ms.RemoveRelation(ovAlfaDiagramObject.ObjRef, aNodeGroup.Property, objAlfaDiagramObject.ObjRef);
                                }
                                else
                                {
                                    ms.RemoveRelation(objAlfaDiagramObject.ObjRef, aNodeGroup.BackProperty, ovAlfaDiagramObject.ObjRef);
                                }
                            }
                        }
                    }
                    if (nvAlfaDiagramObject != null)
                    {
                        // The new membership mirrors the removal: group to object for a forward
                        // property, object to group for a back property.
                        nvAlfaDiagramObject.AddGroupItem(objAlfaDiagramObject);
                        AlfaNodeGroup aNodeGroup = GetNodeGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                        if (aNodeGroup != null)
                        {
                            if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                            {
                                if (aNodeGroup.Property != "")
                                {
                                    ms.AddRelation(nvAlfaDiagramObject.ObjRef, aNodeGroup.Property, objAlfaDiagramObject.ObjRef);
                                }
                                else
                                {
                                    ms.AddRelation(objAlfaDiagramObject.ObjRef, aNodeGroup.BackProperty, nvAlfaDiagramObject.ObjRef);
                                }
                            }
                        }
                    }
                }
                complete = true;
            }
            finally
            {
                aResult = EndTransaction(complete);
            }
            return aResult;
        }

        // проверяет на возможность удаления из родительской группы и помещения в новую
        public Tuple<string, string, string> GetMoveInfoOfSemanticChanges(List<DiagramDesignerCommand> moveObjs) 
        {
            List<DiagramDesignerCommand> moveObjsClear = new List<DiagramDesignerCommand>();
            for (int i = 0; i < moveObjs.Count; i++)
            {
                DiagramDesignerCommand aCommand = moveObjs[i];
                bool continueToMove = true;
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.OV);
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.NV);
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.Obj);
                if (objAlfaDiagramObject != null)
                {
                    if (ovAlfaDiagramObject != null)
                    {
                        continueToMove = CanLeaveGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                    }
                    if (continueToMove && nvAlfaDiagramObject != null)
                    {
                        if (!objAlfaDiagramObject.CanComeInGroup)
                        {
                            continueToMove = false;
                        }
                        else
                        {
                            continueToMove = CanComeInGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                        }
                    }
                    if (continueToMove)
                    {
                        moveObjsClear.Add(aCommand);
                    }
                }
            }
            if (moveObjsClear.Count == 0)
            {
                return null;
            }

            Tuple<string, string> resultByNodeGroup = null;

            RefHashArray nodeRefs = new RefHashArray();
            for (int i = 0; i < moveObjsClear.Count; i++)
            {
                DiagramDesignerCommand aCommand = moveObjsClear[i];
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.OV);
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.NV);
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.Obj);
                if (ovAlfaDiagramObject != null)
                {
                    AlfaNodeGroup aNodeGroup = GetNodeGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                    if (aNodeGroup != null)
                    {
                        if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                        {
                            if (aNodeGroup.Property != "")
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.Property, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(ovAlfaDiagramObject.ObjRef);
                            }
                            else
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.BackProperty, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(objAlfaDiagramObject.ObjRef);
                            }
                        }
                    }
                }
                if (nvAlfaDiagramObject != null)
                {
                    AlfaNodeGroup aNodeGroup = GetNodeGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                    if (aNodeGroup != null)
                    {
                        if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                        {
                            if (aNodeGroup.Property != "")
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.Property, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(nvAlfaDiagramObject.ObjRef);
                            }
                            else
                            {
                                if (resultByNodeGroup == null)
                                {
                                    resultByNodeGroup = new Tuple<string, string>(aNodeGroup.BackProperty, aNodeGroup.InfoMessage);
                                }
                                nodeRefs.Adjoin(objAlfaDiagramObject.ObjRef);
                            }
                        }
                    }
                }
            }

            if (resultByNodeGroup == null)
            {
                return null;
            }

            AlfaReference aRef = nodeRefs.RefArray[0];
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass == null)
            {
                return null;
            }
            string propertyName = resultByNodeGroup.Item1;
            AlfaProperty prop = aClass.GetProperty(propertyName);
            if (prop != null)
            {
                propertyName = ms.Context.GetPropertyCaption(aClass, prop, true);
            }
            string msg = resultByNodeGroup.Item2;
            if (!string.IsNullOrEmpty(msg))
            {
                msg = Tr.TranslateMM(msg);
            }

            string oName = ms.GetRefImage(aRef).Image;

            if (oName == "")
                oName = string.Format(Tr.Translate("{0} object(s)", nodeRefs.Count));
            else
            {
                oName = "'" + oName + "'";
                if (nodeRefs.Count > 1)
                {
                    oName = oName + "," + string.Format("({0})...", (nodeRefs.Count - 1));
                }

            }

            return new Tuple<string, string, string>(propertyName, oName, msg);
        }

        /// <summary>
        /// Designer-command version of EndMove. Filtering, inv marking, remove-then-add order and
        /// the single transaction are the same as in the DCommand overload.
        /// </summary>
        public bool EndMove(List<DiagramDesignerCommand> moveObjs) 
        {
            // вытаскиваем ненужное
            List<DiagramDesignerCommand> moveObjsClear = new List<DiagramDesignerCommand>();
            for (int i = 0; i < moveObjs.Count; i++)
            {
                DiagramDesignerCommand aCommand = moveObjs[i];
                bool continueToMove = true;
                AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.OV);
                AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.NV);
                AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.Obj);
                if (objAlfaDiagramObject == null)
                {
                    aCommand.Inv = 1;
                }
                if (ovAlfaDiagramObject != null)
                {
                    continueToMove = CanLeaveGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                }
                if (continueToMove && nvAlfaDiagramObject != null)
                {
                    if (!objAlfaDiagramObject.CanComeInGroup)
                    {
                        continueToMove = false;
                    }
                    else
                    {
                        continueToMove = CanComeInGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                    }
                }
                if (continueToMove)
                {
                    moveObjsClear.Add(aCommand);
                }
                else
                {
                    if (ovAlfaDiagramObject != null)
                    {
                        aCommand.Inv = 1;
                    }
                }
            }
            if (moveObjsClear.Count == 0)
            {
                return false;
            }
            bool aResult = false;
            ms.StartInMemoryTransaction(true);
            bool complete = false;
            try
            {
                for (int i = 0; i < moveObjsClear.Count; i++)
                {
                    DiagramDesignerCommand aCommand = moveObjsClear[i];
                    AlfaDiagramObject ovAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.OV);
                    AlfaDiagramObject nvAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.NV);
                    AlfaDiagramObject objAlfaDiagramObject = (AlfaDiagramObject)GetFromIdHash(aCommand.Obj);
                    if (ovAlfaDiagramObject != null)
                    {
                        ovAlfaDiagramObject.RemoveGroupItem(objAlfaDiagramObject);
                        AlfaNodeGroup aNodeGroup = GetNodeGroup(ovAlfaDiagramObject, objAlfaDiagramObject);
                        if (aNodeGroup != null)
                        {
                            if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                            {
                                if (aNodeGroup.Property != "")
                                {
                                    ms.RemoveRelation(ovAlfaDiagramObject.ObjRef, aNodeGroup.Property, objAlfaDiagramObject.ObjRef);
                                }
                                else
                                {
                                    ms.RemoveRelation(objAlfaDiagramObject.ObjRef, aNodeGroup.BackProperty, ovAlfaDiagramObject.ObjRef);
                                }
                            }
                        }
                    }
                    if (nvAlfaDiagramObject != null)
                    {
                        nvAlfaDiagramObject.AddGroupItem(objAlfaDiagramObject);
                        AlfaNodeGroup aNodeGroup = GetNodeGroup(nvAlfaDiagramObject, objAlfaDiagramObject);
                        if (aNodeGroup != null)
                        {
                            if (!(aNodeGroup.Property == "" && aNodeGroup.BackProperty == ""))
                            {
                                if (aNodeGroup.Property != "")
                                {
                                    ms.AddRelation(nvAlfaDiagramObject.ObjRef, aNodeGroup.Property, objAlfaDiagramObject.ObjRef);
                                }
                                else
                                {
                                    ms.AddRelation(objAlfaDiagramObject.ObjRef, aNodeGroup.BackProperty, nvAlfaDiagramObject.ObjRef);
                                }
                            }
                        }
                    }
                }
                complete = true;
            }
            finally
            {
                aResult = EndTransaction(complete);
            }
            return aResult;
        }

        #region Copy/Paste/Delete

        /// <summary>
        /// Serializes the given objects and the links between them into a buffer. Copied items are
        /// moved so their bounding box starts at 0,0, written out, then moved back. Returns null
        /// for an empty selection or when nothing valid is left to copy.
        /// </summary>
        public AlfaBuffer CreateClipInfo(AlfaDiagramObjectArray objs)
        {
            if (objs.Count == 0)
                return null;

            // After enumeration, every diagram object with a clip number other than -1 is copied,
            // not only the objects passed in.
            int clipNumber = 0;
            for (int i = 0; i < objs.Count; i++)
            {
                objs[i].ClipboardEnumerate(ref clipNumber);
            }

            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                // Objects that fail validation lose their clip number and stay out of the copy.
                if (obj.ClipNumber != -1 && !obj.IsValid(AlfaDiagramObjectCheck.None))
                {
                    obj.ClipNumber = -1;
                }
            }

            AlfaDiagramClipInfo clipInfo = new AlfaDiagramClipInfo();

            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (obj.ClipNumber != -1)
                {
                    clipInfo.Objects.Add(obj);
                    if (obj is AlfaDiagramLink)
                    {
                        AlfaDiagramLink link = (AlfaDiagramLink)obj;
                        // A port is copied only when its end object is also copied, so the pasted
                        // link never refers to a node outside the copy.
                        if (link.From != null && link.From.ClipNumber != -1 &&
                                                link.FromPort != null)
                        {
                            clipInfo.Ports.Add(link.FromPort);
                        }
                        if (link.To != null && link.To.ClipNumber != -1 &&
                                                link.ToPort != null)
                        {
                            clipInfo.Ports.Add(link.ToPort);
                        }
                    }
                }
            }
            if (clipInfo.Objects.Count == 0)
                return null;
            // The temporary diagram shares this diagram's reference and settings but holds only
            // the copied objects and ports.
            AlfaDiagram aDiagram = new AlfaDiagram(diagram);
            aDiagram.Reference = diagram.Reference;
            AlfaDRect brect = AlfaDRect.Empty;
            for (int i = 0; i < clipInfo.Objects.Count; i++)
            {
                AlfaDiagramObject obj = clipInfo.Objects[i];
                aDiagram.Objects.Add(obj);
                if (i == 0)
                {
                    brect = obj.OccupiedRectangle();
                }
                else
                {
                    // |= unions the rectangles, so brect ends as the box around all copied
                    // objects.
                    brect |= obj.OccupiedRectangle();
                }
            }
            clipInfo.Rect = brect;
            foreach (AlfaDiagramPort port in clipInfo.Ports)
            {
                // Ports continue the same clip numbering after the objects.
                port.ClipboardEnumerate(ref clipNumber);
                aDiagram.Ports.Add(port);
            }
            aDiagram.Format = AlfaDiagramFormat.CustomFormatName;
            aDiagram.FormatSize = (Size)brect.Size;
            aDiagram.CustomFormatSize = (Size)brect.Size;
            // For example, a box at left 100, top 50 with size 200 by 80 gives a shift of
            // (-100,-50) and a custom format of 200 by 80.
            AlfaDSize shift = new AlfaDSize(-brect.Left, -brect.Top);
            foreach (AlfaDiagramObject obj in clipInfo.Objects)
            {
                obj.Shift(ref shift);
            }
            foreach (AlfaDiagramPort port in clipInfo.Ports)
            {
                port.Shift(ref shift);
            }
            AlfaBuffer aBuffer = new AlfaBuffer();
            aDiagram.PutIntoBuffer(aBuffer);
            // The negated shift puts every object and port back in its place on the live diagram.
            shift.Width = -shift.Width;
            shift.Height = -shift.Height;
            foreach (AlfaDiagramObject obj in clipInfo.Objects)
            {
                obj.Shift(ref shift);
            }
            foreach (AlfaDiagramPort port in clipInfo.Ports)
            {
                port.Shift(ref shift);
            }
            diagram.ResetClipNumbers();
            // The lists are emptied before Dispose because their objects and ports still belong to
            // the live diagram.
            aDiagram.Objects.Clear();
            aDiagram.Ports.Clear();
            aDiagram.Dispose();
            return aBuffer;
        }

        /// <summary>
        /// XML version of CreateClipInfo. Ports are not collected, so only objects and their
        /// positions relative to the bounding box are written. Empty input or nothing valid gives
        /// an empty string.
        /// </summary>
        public string CreateStringClipInfo(AlfaDiagramObjectArray objs)
        {
            if (objs.Count == 0)
                return "";

            int clipNumber = 0;
            for (int i = 0; i < objs.Count; i++)
            {
                objs[i].ClipboardEnumerate(ref clipNumber);
            }

            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (obj.ClipNumber != -1 && !obj.IsValid(AlfaDiagramObjectCheck.None))
                {
                    obj.ClipNumber = -1;
                }
            }

            AlfaDiagramClipInfo clipInfo = new AlfaDiagramClipInfo();

            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = diagram.Objects[i];
                if (obj.ClipNumber != -1)
                {
                    clipInfo.Objects.Add(obj);
                }
            }
            if (clipInfo.Objects.Count == 0)
                return "";
            AlfaDiagram aDiagram = new AlfaDiagram(diagram);
            aDiagram.Reference = diagram.Reference;
            AlfaDRect brect = AlfaDRect.Empty;
            for (int i = 0; i < clipInfo.Objects.Count; i++)
            {
                AlfaDiagramObject obj = clipInfo.Objects[i];
                aDiagram.Objects.Add(obj);
                if (i == 0)
                {
                    brect = obj.OccupiedRectangle();
                }
                else
                {
                    brect |= obj.OccupiedRectangle();
                }
            }
            clipInfo.Rect = brect;
            aDiagram.Format = AlfaDiagramFormat.CustomFormatName;
            aDiagram.FormatSize = (Size)brect.Size;
            aDiagram.CustomFormatSize = (Size)brect.Size;
            AlfaDSize shift = new AlfaDSize(-brect.Left, -brect.Top);
            for (int i = 0; i < clipInfo.Objects.Count; i++)
            {
                AlfaDiagramObject obj = clipInfo.Objects[i];
                obj.Shift(ref shift);
            }
            string result = aDiagram.ToXmlString();
            shift.Width = -shift.Width;
            shift.Height = -shift.Height;
            for (int i = 0; i < clipInfo.Objects.Count; i++)
            {
                AlfaDiagramObject obj = clipInfo.Objects[i];
                obj.Shift(ref shift);
            }
            diagram.ResetClipNumbers();
            aDiagram.Objects.Clear();
            aDiagram.Dispose();
            return result;
        }

        /// <summary>
        /// Reads objects and ports from a buffer and adds them to this diagram as new items with
        /// fresh unique ids. Each addition is recorded for undo and the diagram is flagged as
        /// modified. Returns the pasted objects, or null for a null buffer.
        /// </summary>
        public AlfaDiagramObjectArray PasteNativeObjects(AlfaBuffer aBuffer)
        {
            if (aBuffer == null)
                return null;
            // The buffer is rewound so reading starts from its beginning even if it was read
            // before.
            aBuffer.Reset();
            AlfaDiagram aDiagram = new AlfaDiagram(diagram);
            aDiagram.GetFromBuffer(aBuffer);
            AlfaDiagramObjectArray nativeObjs = new AlfaDiagramObjectArray(aDiagram.Objects.Count);
            AlfaDRect newBRect = AlfaDRect.Empty;
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = aDiagram.Objects[i];
                diagram.SetOwner(obj);
                obj.State = diagram.State;
                obj.New = true;
                obj.UniqueId = diagram.GetUniqueId();
                diagram.Objects.Add(obj);
                AlfaDiagramCommand cmd = new AlfaDiagramCommandCreate(diagram, obj);
                diagram.UndoManager.AddCommand(cmd);
                diagram.Modified = true;
                if (i == 0)
                {
                    newBRect = obj.OccupiedRectangle();
                }
                else
                {
                    newBRect |= obj.OccupiedRectangle();
                }
                nativeObjs.Add(obj);
            }

            for (int i = 0; i < aDiagram.Ports.Count; i++)
            {
                AlfaDiagramPort port = (AlfaDiagramPort)aDiagram.Ports[i];
                port.Owner = diagram;
                port.UniqueId = diagram.GetUniqueId();
                port.ClipNumber = -1;
                diagram.Ports.Add(port);
                // Each pasted port is re-owned by this diagram, gets a fresh id and its clip
                // number cleared, and has its creation recorded for undo.
                AlfaDiagramCommand cmd = new AlfaDiagramCommandCreatePort(diagram, port.PortOwner, port);
                diagram.UndoManager.AddCommand(cmd);
            }
            for (int i = 0; i < nativeObjs.Count; i++)
            {
                nativeObjs[i].ClipNumber = -1;
            }
            // The temporary diagram's lists are emptied before disposal, since their objects and
            // ports now belong to this diagram.
            aDiagram.Ports.Clear();
            aDiagram.Objects.Clear();
            aDiagram.Dispose();
            return nativeObjs;
        }

        /// <summary>
        /// XML version of PasteNativeObjects without ports. Null or empty content gives null.
        /// </summary>
        public AlfaDiagramObjectArray PasteXmlObjects(string aContent)
        {
            if (string.IsNullOrEmpty(aContent))
                return null;
            AlfaDiagram aDiagram = new AlfaDiagram(diagram);
            aDiagram.ReadXml(aContent);
            AlfaDiagramObjectArray nativeObjs = new AlfaDiagramObjectArray(aDiagram.Objects.Count);
            AlfaDRect newBRect = AlfaDRect.Empty;
            Hashtable usedNames = diagram.CreateDesignNameHash();
            for (int i = 0; i < aDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject obj = aDiagram.Objects[i];
                diagram.SetOwner(obj);
                obj.State = diagram.State;
                obj.New = true;
                obj.UniqueId = diagram.GetUniqueId();
                diagram.Objects.Add(obj);
                // In a toolbox diagram each pasted object gets a design name not yet used.
                // usedNames is updated after each one, so two pasted objects with the same prefix
                // still get different names.
                if (diagram.IsToolbox)
                {
                    obj.DesignName = diagram.GetUniqueDesignName(obj.GetDesignNamePrefix(), usedNames);
                    usedNames[obj.DesignName] = obj;
                }
                AlfaDiagramCommand cmd = new AlfaDiagramCommandCreate(diagram, obj);
                diagram.UndoManager.AddCommand(cmd);
                diagram.Modified = true;
                if (i == 0)
                {
                    newBRect = obj.OccupiedRectangle();
                }
                else
                {
                    newBRect |= obj.OccupiedRectangle();
                }
                nativeObjs.Add(obj);
            }

            for (int i = 0; i < nativeObjs.Count; i++)
            {
                nativeObjs[i].ClipNumber = -1;
            }
            aDiagram.Objects.Clear();
            aDiagram.Dispose();
            return nativeObjs;
        }

        /// <summary>
        /// Removes an object's model counterpart by sending the presentation editor an action event
        /// with the given operation, such as Delete or Detach, and the object as argument. It runs
        /// in its own transaction and reports whether a non-empty transaction was committed.
        /// </summary>
        public bool RemoveObjectSemantic(AlfaDiagramObject anObj, ButtonOperation anOperation)
        {
            bool aResult = false;
            StartTransaction();
            bool complete = false;
            try
            {
                PresentationEvent evt = new PresentationEvent();
                evt.Type = PresentationEventType.Action;
                AlfaButton aBtn = new AlfaButton(); aBtn.Operation = anOperation;
                evt.ActionInfo = new AlfaActionInfo(aBtn);
                evt.ActionInfo.Argument = anObj;
                pObject.ExecuteEvent(evt);

                complete = true;
            }
            finally
            {
                aResult = EndTransaction(complete);
            }
            return aResult;
        }
        
        // основное создание узла
        public bool AddClassNodes(AlfaButton aBtn, AlfaDRect aRect, AlfaRefArray refs, int anId)
        {
            string itemSource = aBtn.Parameters;
            AlfaDiagramObject groupOwner = FindGroupOwnerForNode(aRect);
            AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray();
            AlfaDRect aRect2 = new AlfaDRect(new AlfaDPoint(0, 0), aRect.Size);
            for (int i = 0; i < refs.Count; i++)
            {
                // Only the first item keeps the given id. For example, anId 42 with 3 references
                // gives 42 and then two new unique ids; -1 is passed unchanged to every item.
                if (anId != -1 && i > 0)
                    anId = diagram.GetUniqueId();
                AlfaDiagramUserItem un = diagram.CreateUserItem(refs[i], itemSource, aRect2, false, anId);
                // создается команда
                AlfaDiagramCommandCreate uc = new AlfaDiagramCommandCreate(diagram, un);
                diagram.UndoManager.AddCommand(uc);
                nodes.Add(un);
                AlfaClass aClass = ms.FindClassById(un.ObjRef.ClassId);
                // The definition from the button is preferred; otherwise it is looked up from the
                // new item and its class.
                un.NodeDef = GetNodeDescription(aBtn);
                if (un.NodeDef == null)
                    un.NodeDef = GetNodeDescription(un, aClass);
                UpdateShapeAttributes(un);
            }

            bool aResult = false;
            // Legend items skip the semantic step, so for them the method returns false and no
            // group membership is added.
            if (itemSource != ChangeLegendItemName)
            {
                aResult = AddNodeSemantic(nodes, groupOwner);
                for (int i = 0; i < nodes.Count; i++)
                {
                    AlfaDiagramObject node = nodes[i];
                    if (node.GroupOwner != null)
                    {
                        // Only nodes that AddNodeSemantic placed in the group are added to the
                        // group owner's items.
                        groupOwner.AddGroupItem(node);
                    }
                }
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].Rescan();
            }

            // Starts at row 0 and column 0, so the first node lands at the rect's top-left.
            MoveDiagramNodes(nodes, aRect, 0, 0);
            
            if (groupOwner != null)
            {
                groupOwner.AdjustPositionToGroup();
            }

            diagram.State.Selected.Clear();

            foreach (AlfaDiagramObject obj in nodes)
            {
                diagram.State.Selected.Add(obj);
            }

            return aResult;
        }
        /// <summary>
        /// In one transaction, each object first enters the group when allowed. Then the
        /// OnAddInstance handler runs for it with an AddBlock button. The result is
        /// EndTransaction's report.
        /// </summary>
        bool AddNodeSemantic(AlfaDiagramObjectArray objs, AlfaDiagramObject aGroupOwner)
        {
            AlfaActionInfo info = new AlfaActionInfo(new AlfaButton() { Operation = ButtonOperation.AddBlock });
            object[] aParams = null;

            bool completed = false;
            StartTransaction();
            bool complete = false;
            try
            {
                for (int i = 0; i < objs.Count; i++)
                {
                    AlfaDiagramObject obj = objs[i];
                    if (aGroupOwner != null && CanComeInGroup(aGroupOwner, obj))
                    {
                        ExecuteComeInGroup(aGroupOwner, obj);
                        obj.GroupOwner = aGroupOwner;
                    }
                    info.Argument = obj;
                    pObject.ExecuteHandlerEvent("OnAddInstance", info, aParams);
                }

                complete = true;
            }
            finally
            {
                completed = EndTransaction(complete);
            }
            return completed;
        }
        // основная процедура создание связи по определению
        public bool CreateRelationSemantic(AlfaButton aBtn, AlfaDiagramLink aLink)
        {
            string itemSource = aBtn.Parameters;
            AlfaConnectionDescription def = (AlfaConnectionDescription)aLink.ConDef;
            if (def == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Connection description for item '{0}' has not been found."), itemSource));
            }
            AlfaReference fromRef = AlfaReference.Empty;
            AlfaReference toRef = AlfaReference.Empty;
            if (aLink.From != null)
            {
                fromRef = aLink.From.ObjRef;
            }
            if (aLink.To != null)
            {
                toRef = aLink.To.ObjRef;
            }
            if (fromRef.IsEmpty || toRef.IsEmpty)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot create relation '{0}' between unknown objects."),
                                                        def.ShowName));
            }
            AlfaClass fromClass = ms.FindClassById(fromRef.ClassId);
            AlfaClass toClass = ms.FindClassById(toRef.ClassId);
            if (fromClass == null || toClass == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot create relation '{0}' between unknown object classes."),
                                                        def.ShowName));
            }
            // A side becomes true when its property exists on its class. A side becomes false when
            // the other side's property names it as back reference, so one write suffices. For
            // example, output "Children" with back reference "Parent", equal to the input
            // property, writes only from.Children.
            bool? fromLink = null;
            bool? toLink = null;
            if (def.OutputProperty != "")
            {
                AlfaProperty aProp = fromClass.GetProperty(def.OutputProperty);
                if (aProp != null)
                {
                    if (aProp.BackReference != "" && aProp.BackReference == def.InputProperty)
                    {
                        toLink = false;
                    }
                    fromLink = true;
                }
            }
            // The input side is examined only when the output side did not already settle it.
            if (toLink == null && def.InputProperty != "")
            {
                AlfaProperty aProp = toClass.GetProperty(def.InputProperty);
                if (aProp != null)
                {
                    if (aProp.BackReference != "" && aProp.BackReference == def.OutputProperty)
                    {
                        fromLink = false;
                    }
                    toLink = true;
                }
            }
            if ((fromLink == null || fromLink == false) && (toLink == null || toLink == false))
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot create relation '{0}' by unknown relation properties."),
                    def.ShowName));
            }

            bool aResult = false;
            StartTransaction();
            bool complete = false;
            try
            {
                // Either one or both sides are written, depending on the flags set above.
                if (fromLink == true)
                    ms.AddRelation(fromRef, def.OutputProperty, toRef);
                if (toLink == true)
                    ms.AddRelation(toRef, def.InputProperty, fromRef);

                AlfaActionInfo info = new AlfaActionInfo(aBtn);
                object[] aParams = null;
                info.Argument = aLink;
                pObject.ExecuteHandlerEvent("OnCreateInstance", info, aParams);
                complete = true;
            }
            finally
            {
                aResult = EndTransaction(complete);
            }
            return aResult;
        }
        // копируем объект по классу
        public bool CreateAsCopyClassNodes(AlfaButton aBtn, AlfaDRect aRect, AlfaRefArray refs, int anId)
        {
            string itemSource = aBtn.Parameters;
            AlfaDiagramObject groupOwner = FindGroupOwnerForNode(aRect);
            AlfaNodeDescription def = GetNodeDescription(aBtn);
            if (def == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Node description for item {0} has not been found ."), itemSource));
            }
            AlfaClass aClass = ms.FindClassByName(def.ClassName);
            if (aClass == null)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("Class not found for item {0}."), itemSource));
            }
            AlfaDiagramObjectArray nodes = new AlfaDiagramObjectArray();
            AlfaDRect aRect2 = new AlfaDRect(new AlfaDPoint(0, 0), aRect.Size);
            AlfaActionInfo aInfo = new AlfaActionInfo(aBtn);

            bool aResult = false;
            StartTransaction();
            bool complete = false;
            try
            {
                for (int i = 0; i < refs.Count; i++)
                {
                    AlfaInstance aDupInst = ms.CreateInstance(aClass);
                    if (anId != -1 && i > 0)
                        anId = diagram.GetUniqueId();

                    AlfaDiagramUserItem un = diagram.CreateUserItem(aDupInst.Reference, itemSource, aRect2, false, anId);
                    un.NodeDef = def;
                    AlfaDiagramCommandCreate uc = new AlfaDiagramCommandCreate(diagram, un);
                    diagram.UndoManager.AddCommand(uc);
                    nodes.Add(un);
                    UpdateShapeAttributes(un);
                    aInfo.Argument = un;
                    aInfo.Instance = aDupInst;
                    // The group owner is set before the handler runs. Only if the handler clears
                    // it, and the group accepts the node, does ExecuteComeInGroup add the
                    // relation.
                    un.GroupOwner = groupOwner;
                    pObject.ExecuteActionEvent("OnDuplicateInstance", aInfo, refs[i]);//Не валидированный action
                    if (groupOwner != null && un.GroupOwner == null && CanComeInGroup(groupOwner, un))
                    {
                        ExecuteComeInGroup(groupOwner, un);
                        un.GroupOwner = groupOwner;
                    }
                }

                complete = true;
            }
            finally
            {
                aResult = EndTransaction(complete);
            }
            // Group items are attached only after the transaction has ended, whatever its outcome.
            for (int i = 0; i < nodes.Count; i++)
            {
                AlfaDiagramObject node = nodes[i];
                if (node.GroupOwner != null)
                {
                    groupOwner.AddGroupItem(node);
                }
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].Rescan();
            }

            MoveDiagramNodes(nodes, aRect, 0, 0);

            if (groupOwner != null)
            {
                groupOwner.AdjustPositionToGroup();
            }

            diagram.State.Selected.Clear();

            foreach (AlfaDiagramObject obj in nodes)
            {
                diagram.State.Selected.Add(obj);
            }

            return aResult;
        }

        /// <summary>
        /// Opens the in-memory transaction that EndTransaction must close.
        /// </summary>
        protected void StartTransaction()
        {
            ms.StartInMemoryTransaction(true);
        }
        /// <summary>
        /// When committing, the active transaction is converted into a database transaction before
        /// the in-memory one is ended. The result is true only if that conversion produced changes.
        /// A non-committing end always returns false.
        /// </summary>
        protected bool EndTransaction(bool bCommit)
        {
            bool aResult = false;
            if (bCommit)
            {
                AlfaTransaction aTr = new AlfaTransaction();
                ms.GetActiveTransaction().CreateDBTransaction(aTr);
                aResult = !aTr.IsEmpty();
            }
            ms.EndInMemoryTransaction(bCommit, false);
            return aResult;
        }

        /// <summary>
        /// Writes the relation that puts an object into a group and records the group definition on
        /// the node. A null group gives false. A missing definition, or one with neither property,
        /// returns true without any change.
        /// </summary>
        public bool ExecuteComeInGroup(AlfaDiagramObject aGroup, AlfaDiagramObject anObject)
        {
            if (aGroup == null)
                return false;

            AlfaNodeGroup def = GetNodeGroup(aGroup, anObject);

            if (def == null)
                return true;

            if (def.Property == "" && def.BackProperty == "")
                return true;

            if (def.Property != "")
            {
                ms.AddRelation(aGroup.ObjRef, def.Property, anObject.ObjRef);
            }
            else
            {
                ms.AddRelation(anObject.ObjRef, def.BackProperty, aGroup.ObjRef);
            }
            ((AlfaDiagramNode)anObject).NodeGroup = def;
            return true;
        }

        /// <summary>
        /// Links a newly created object to the diagram's base object through the property named by
        /// the button description's RelationToBase. Nothing happens without a base reference, an
        /// object, a description, or a reference property of that name on the object's class.
        /// </summary>
        public void AddRelationToBase(AlfaButton aBtn, AlfaReference anObjRef)
        {
            if (diagram == null || diagram.BaseReference.IsEmpty)
                return;
            if (anObjRef.IsEmpty)
                return;
            if (aBtn == null ||
                aBtn.Tag1 == null ||
                !(aBtn.Tag1 is AlfaButtonDescription))
                return;
            AlfaButtonDescription def = aBtn.Tag1 as AlfaButtonDescription;
            if (def.RelationToBase.IsEmptyOrNull())
                return;
            AlfaClass aClass = ms.FindClassById(anObjRef.ClassId);
            if (aClass == null)
                return;
            AlfaProperty aProp = aClass.GetProperty(def.RelationToBase);
            if (aProp == null || !aProp.IsReference())
                return;
            ms.AddRelation(anObjRef, def.RelationToBase, diagram.BaseReference);
        }

        /// <summary>
        /// Runs the OnExecuteAction handler for the action button with the given id. A handler
        /// failure becomes an exception carrying the editor's error message. An unknown id does
        /// nothing and still returns true.
        /// </summary>
        public bool ExecuteCustomAction(string aCommandId)
        {
            AlfaButton btn = ActionButtons.FindById(aCommandId);
            if (btn != null)
            {
                AlfaActionInfo info = new AlfaActionInfo(btn);
                if(!pObject.ExecuteHandlerEvent("OnExecuteAction", info, null))
                {
                    throw new AlfaSolutionException(pObject.ErrorState.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a Navigate event when the definition allows navigation for the reference's class
        /// and OnBeforeNavigate succeeds; a failing handler throws with the editor's message.
        /// Navigation not allowed gives null, and an unknown class throws.
        /// </summary>
        public PresentationEvent CreateNavigationEvent(AlfaReference aRef)
        {
            AlfaClass navClass = ms.FindClassById(aRef.ClassId);
            if (navClass == null)
            {
                throw new AlfaSolutionException(Tr.Translate("Class for reference has not been found."));
            }
            if (CanNavigateObject(navClass))
            {
                AlfaActionInfo info = new AlfaActionInfo("Navigate", ButtonOperation.Navigate);
                info.Reference = aRef;
                if (!pObject.ExecuteHandlerEvent("OnBeforeNavigate", info, null))
                {
                    throw new AlfaSolutionException(pObject.ErrorState.Message);
                }
                return new PresentationEvent() { Type = PresentationEventType.Navigate, ActionInfo = info };
            }
            return null;
        }

        /// <summary>
        /// True only when the node's group owner has a model class, a group definition applies, and
        /// the owner's Property value does not contain aRef. Every other case gives false.
        /// </summary>
        public bool IsOutsideOfNodeGroup(AlfaDiagramObject aNode, AlfaReference aRef)
        {
            if (aNode.GroupOwner != null && aNode.GroupOwner.ObjRef.ClassId != 0)
            {
                AlfaNodeGroup def = GetNodeGroup(aNode.GroupOwner, aNode);
                if (def != null)
                {
                    AlfaValue aValue = ms.GetValue(aNode.GroupOwner.ObjRef, def.Property);
                    if (aValue != null)
                    {
                        return !aValue.GetReferences().Contains(aRef);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Offers the enabled, explicit connections marked for net generation, sorted by show name.
        /// Defaults are one level, horizontal, with distances of 5.
        /// </summary>
        public AlfaDiagramNetOptions GetGenerateNetOptions()
        {
            AlfaConnectionDescriptionArray connections = new AlfaConnectionDescriptionArray();
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                AlfaConnectionDescription def = diagramDef.Connections[i];
                if (IsDisabledDef(def))
                    continue;
                if (def.Implicit)
                    continue;
                if (def.GenerateNetAvailable)
                {
                    connections.Add(def);
                }
            }
            connections.SortByShowName();
            return new AlfaDiagramNetOptions()
            {
                AvailableConnections = connections,
                HorDistance = 5,
                VerDistance = 5,
                Levels = 1,
                Horizontal = true,
                Reverse = false
            };
        }

        /// <summary>
        /// With exactly one selected object, distances become 1.5 times its size. For example, a
        /// 120 by 60 object gives 180 and 90 after truncation.
        /// </summary>
        public AlfaDiagramNetOptions GetGenerateNetOptions(AlfaDiagramObjectArray objects)
        {
            AlfaDiagramNetOptions options = GetGenerateNetOptions();
            if (objects.Count == 1)
            {
                AlfaDRect aRect = objects[0].OccupiedRectangle();
                options.HorDistance = (int)(aRect.Width * 1.5);
                options.VerDistance = (int)(aRect.Height * 1.5);
            }
            return options;
        }

        public void GenerateNet(AlfaDiagramObject anObject, AlfaDiagramNetOptions options)
        {
            // A definition method named OnGenerateNet replaces the built-in generation entirely.
            // It receives the diagram, the root object and the options.
            if (HasMethod("OnGenerateNet"))
            {
                object[] paramss = new object[3];
                paramss[0] = diagram;
                paramss[1] = anObject;
                paramss[2] = options;
                ExecuteMethod("OnGenerateNet", paramss, null);
                return;
            }
            DiagramEngineActionExecutor aExecutor = GetEngineActionExecutor(DiagramEngineActionType.GenerateNet);
            aExecutor.InitGenNet(options);
            AlfaClass aClass = ms.FindClassById(anObject.ObjRef.ClassId);
            // The built-in generation needs at least one connection for the root node's class,
            // otherwise it throws.
            if (aExecutor.GenNetNodeConnections.Find(aClass) == null)
            {
                throw new AlfaSolutionException(Tr.Translate("No connections for the root node."));
            }
            aExecutor.GenerateNet(anObject);
        }

        public AlfaDiagramGenDefObjectsOptions GetGenerateDefObjectsOptions()
        {
            var connections = new AlfaConnectionDescriptionArray();
            for (int i = 0; i < diagramDef.Connections.Count; i++)
            {
                var def = diagramDef.Connections[i];
                if (IsDisabledDef(def))
                    continue;
                if (def.Implicit)
                    continue;
                if (def.GenerateNetAvailable)
                {
                    connections.Add(def);
                }
            }
            connections.SortByShowName();
            var result = new AlfaDiagramGenDefObjectsOptions();
            result.Horizontal = true;
            // Only queries whose report exists are offered. The caption is the translated report
            // caption, or the report name when the caption is empty.
            foreach (AlfaDiagramQueryDescription qDef in diagramDef.Queries)
            {
                AlfaReport aReport = ms.ReportManager.GetReport(qDef.Name);
                if (aReport != null)
                {
                    string caption = !string.IsNullOrEmpty(aReport.Caption) ? Tr.TranslateMM(aReport.Caption) : aReport.Name;
                    result.AvailableQueryReports.Add(new Tuple<string, string>(qDef.Name, caption));
                }
            }
            // Reports are sorted by caption, with ties broken by report name, so equal captions
            // keep a stable order.
            result.AvailableQueryReports.Sort((m1, m2) =>
            {
                int res = m1.Item2.CompareTo(m2.Item2);
                if (res == 0)
                {
                    res = m1.Item1.CompareTo(m2.Item1);
                }
                return res;
            });

            return result;
        }

        /// <summary>
        /// Uses every query of the definition when default object generation is enabled for the
        /// diagram; otherwise returns null without generating.
        /// </summary>
        public override AlfaDiagramObjectArray GenerateDefaultObjects()
        {
            if (!diagram.GenerateDefaultObjectsEnabled)
                return null;
            AlfaDiagramGenDefObjectsOptions options = new AlfaDiagramGenDefObjectsOptions();
            foreach (AlfaDiagramQueryDescription qDef in diagramDef.Queries)
            {
                options.QueryReports.Add(qDef.Name);
            }
            return GenerateDefaultObjects(options);
        }

        /// <summary>
        /// The generation executor is initialized with the options just before it generates.
        /// </summary>
        public AlfaDiagramObjectArray GenerateDefaultObjects(AlfaDiagramGenDefObjectsOptions options)
        {
            DiagramEngineActionExecutor aExecutor = GetEngineActionExecutor(DiagramEngineActionType.GenerateDefaultObjects);
            aExecutor.InitGenDefObjects(options);
            return aExecutor.GenerateDefaultObjects();
        }

        /// <summary>
        /// Lists every node definition, each of its groups as "Object in Group", and every
        /// connection definition, each with a readable caption, sorted. Without a diagram
        /// definition the list is empty.
        /// </summary>
        public AlfaToStringArray GetAvailableDefsAsStringObjects()
        {
            AlfaToStringArray result = new AlfaToStringArray();
            if (diagram.DiagramDef == null)
            {
                return result;
            }

            IAlfaContext aContext = ms.Context;
            AlfaToString toStr = null;
            AlfaNodeDescriptionArray ndescrs = diagram.DiagramDef.Nodes;
            for (int i = 0; i < ndescrs.Count; i++)
            {
                AlfaNodeDescription ndef = ndescrs[i];
                // USERPROJECT definitions whose source or single image is the legend item are left
                // out.
                if (ndef.ClassName == "USERPROJECT")
                {
                    if ((ndef.Source != null && ndef.Source.ItemSource == ChangeLegendItemName) ||
                          (ndef.Images.Count == 1 && ndef.Images[0].ItemSource == ChangeLegendItemName))
                        continue;
                }
                toStr = new AlfaToString(ndef, aContext.GetClassCaption(ndef.ClassName));
                result.Add(toStr);
                for (int j = 0; j < ndef.Groups.Count; j++)
                {
                    AlfaNodeGroup gdef = ndef.Groups[j];
                    string oCaption = aContext.GetClassCaption(gdef.ClassName);
                    string gCaption = aContext.GetClassCaption(gdef.GroupClassName);
                    string show = string.Format(Tr.Translate("{0} in {1}"), oCaption, gCaption);
                    toStr = new AlfaToString(gdef, show);
                    result.Add(toStr);
                }
            }
            AlfaConnectionDescriptionArray cndescrs = diagram.DiagramDef.Connections;
            for (int i = 0; i < cndescrs.Count; i++)
            {
                var cndef = cndescrs[i];
                string show = GetDefCaption(cndef);
                toStr = new AlfaToString(cndef, show);
                result.Add(toStr);
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Uses the translated caption when present. Otherwise it builds "From --&gt; To" with "
        /// [Link]" when a link class exists, and implicit connections become "Aggregate
        /// Connections: Link" instead.
        /// </summary>
        public string GetDefCaption(AlfaConnectionDescription conDef)
        {
            IAlfaContext aContext = ms.Context;
            string show = Tr.TranslateMM(conDef.Caption);
            if (show.IsEmptyOrNull())
            {
                string fromCaption = aContext.GetClassCaption(conDef.FromClass);
                string toCaption = aContext.GetClassCaption(conDef.ToClass);
                show = string.Format("{0} --> {1}", fromCaption, toCaption);
                if (!conDef.LinkClass.IsEmptyOrNull())
                {
                    show += " [" + aContext.GetClassCaption(conDef.LinkClass) + "]";
                }
                if (conDef.Implicit)
                {
                    show = Tr.Translate("Aggregate Connections") + ": " + aContext.GetClassCaption(conDef.LinkClass);
                }
            }
            return show;
        }

        /// <summary>
        /// Returns the selected references that already have an object on the diagram, in selection
        /// order. Objects without a reference are not indexed.
        /// </summary>
        public AlfaRefArray GetDuplicatedReferences(AlfaRefArray selRefs)
        {
            AlfaRefArray result = new AlfaRefArray(selRefs.Count);
            Hashtable cashHash = new Hashtable();
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                var obj = diagram.Objects[i];
                if (!obj.ObjRef.IsEmpty)
                {
                    cashHash[obj.ObjRef] = obj;
                }
            }
            for (int i = 0; i < selRefs.Count; i++)
            {
                AlfaReference aRef = selRefs[i];
                if (cashHash[aRef] != null)
                {
                    result.Add(aRef);
                }
            }
            return result;
        }

        /// <summary>
        /// Rescans a designer diagram against freshly loaded data. Persistent instances are dropped
        /// from memory, layout mode is turned off and user item property tracking on during the
        /// rescan. Both flags are restored in finally even if the rescan throws.
        /// </summary>
        public virtual void RescanDesignerDiagram()
        {
            bool oldLayout = diagram.LayoutMode;
            bool oldTrack = diagram.TrackUserItemProperties;
            diagram.LayoutMode = false;
            diagram.TrackUserItemProperties = true;
            try
            {
                ms.RemoveAllPersistentInstancesFromMemory();
                diagram.Dirty = true;
                diagram.Rescan();
            }
            finally
            {
                diagram.LayoutMode = oldLayout;
                diagram.TrackUserItemProperties = oldTrack;
            }
        }

        /// <summary>
        /// Deletes the model side of a designer object only when the diagram keeps semantic
        /// integrity; otherwise it returns false. Links and semantic nodes take separate paths, and
        /// legend items are refused.
        /// </summary>
        public virtual bool DeleteDesignerObject(AlfaDiagramObject anObject)
        {
            bool result = false;
            if (!diagram.KeepSemanticIntegrity)
                return result;
            if (anObject.IsLink)
            {
                result = DeleteDesignerConnection((AlfaDiagramLink)anObject);
            }

            if (anObject.IsSemanticNode)
            {
                AlfaDiagramUserItem item = anObject as AlfaDiagramUserItem;
                if (item != null && item.ItemSource == ChangeLegendItemName)
                    return false;
                result = DeleteDesignerSemanticNode(anObject);
            }
            return result;
        }

        /// <summary>
        /// Throws when the node allows neither delete nor detach. Returns false for an empty
        /// reference, an unknown class, a missing definition, a non-semantic node, or a definition
        /// allowing detach but not delete. Otherwise it deletes through RemoveObjectSemantic.
        /// </summary>
        protected bool DeleteDesignerSemanticNode(AlfaDiagramObject aNode)
        {
            if (!aNode.CanDelete && !aNode.CanDetach)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The node {0} cannot be deleted by a user."),
                                                               GetDesignerDiagramObjectImage(aNode)));
            }
            AlfaReference aRef = aNode.ObjRef;
            if (aRef.IsEmpty)
                return false;
            AlfaClass aClass = ms.FindClassById(aRef.ClassId);
            if (aClass == null)
                return false;
            AlfaNodeDescription aNodeDef = GetNodeDescription(aNode, aClass);
            if (aNodeDef == null)
                return false;
            if (!aNode.IsSemantic)
                return false;
            if ((aNodeDef.ItemOperations & DiagramItemOperations.Delete) == 0 && (aNodeDef.ItemOperations & DiagramItemOperations.Detach) != 0)
            {
                return false;
            }
            return RemoveObjectSemantic(aNode, ButtonOperation.Delete);
        }

        /// <summary>
        /// Throws for implicit links, for links that allow neither delete nor detach, and for
        /// definitions that allow neither. Returns false when an end's class is unknown or no
        /// definition is found. A definition found by lookup is cached on the link.
        /// </summary>
        protected bool DeleteDesignerConnection(AlfaDiagramLink aLink)
        {
            if (!aLink.IsSemantic)
                return false;
            if (aLink.CheckPersistentFlags(AlfaDiagramObjectPersistentState.ImplicitLink))
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The implicit link {0} cannot be deleted by a user."),
                                                GetDesignerDiagramObjectImage(aLink)));
            }
            if (!aLink.CanDelete && !aLink.CanDetach)
            {
                throw new AlfaSolutionException(string.Format(Tr.Translate("The link {0} cannot be deleted by a user."),
                                                            GetDesignerDiagramObjectImage(aLink)));
            }
            AlfaClass fromClass = null, toClass = null;
            AlfaReference fromRef = AlfaReference.Empty, toRef = AlfaReference.Empty;
            if (aLink.From != null)
            {
                fromRef = aLink.From.ObjRef;
                fromClass = ms.FindClassById(fromRef.ClassId);
            }
            if (aLink.To != null)
            {
                toRef = aLink.To.ObjRef;
                toClass = ms.FindClassById(toRef.ClassId);
            }
            if (!fromRef.IsEmpty && fromClass == null)
                return false;
            if (!toRef.IsEmpty && toClass == null)
                return false;
            AlfaConnectionDescription linkDef = aLink.ConDef;
            if (linkDef == null)
            {
                linkDef = GetConnectionDescription(aLink, fromClass, toClass);
                aLink.ConDef = linkDef;
            }
            if (linkDef == null)
                return false;

            if ((linkDef.ItemOperations & DiagramItemOperations.Delete) == 0 && (linkDef.ItemOperations & DiagramItemOperations.Detach) == 0)
            {
                throw new AlfaSolutionException(string.Format("The link {0} can't be deleted,\r\n according to diagram definition",
                                               GetDesignerDiagramObjectImage(aLink)));
            }

            return DeleteDesignerConnection(aLink, linkDef, fromRef, toRef);
        }

        /// <summary>
        /// Links without a link class are only relations between their ends, so they are detached
        /// and need both end references. Links with a class are deleted as objects and need their
        /// class to be known.
        /// </summary>
        protected bool DeleteDesignerConnection(AlfaDiagramLink aLink, AlfaConnectionDescription conDef, AlfaReference fromRef, AlfaReference toRef)
        {
            ButtonOperation operation = ButtonOperation.Delete;
            if (conDef.LinkClass == "")
            {
                if (fromRef.IsEmpty || toRef.IsEmpty)
                    return false;
                operation = ButtonOperation.Detach;
            }
            else
            {
                AlfaClass linkClass = ms.FindClassById(aLink.ObjRef.ClassId);
                if (linkClass == null)
                    return false;
                operation = ButtonOperation.Delete;
            }
            return RemoveObjectSemantic(aLink, operation);
        }

        /// <summary>
        /// Builds "From -&gt; To" for links with both ends set, otherwise the object's own
        /// reference image, or an empty string.
        /// </summary>
        private string GetDesignerDiagramObjectImage(AlfaDiagramObject anObj)
        {
            if (anObj.IsLink)
            {
                AlfaDiagramLink alink = (AlfaDiagramLink)anObj;
                if (alink.From != null && !alink.From.ObjRef.IsEmpty &&
                    alink.To != null && !alink.To.ObjRef.IsEmpty)
                {
                    string fromImg = GetReferenceImage(alink.From.ObjRef);
                    string toImg = GetReferenceImage(alink.To.ObjRef);

                    return fromImg + " -> " + toImg;
                }
            }
            if (!anObj.ObjRef.IsEmpty)
            {
                return GetReferenceImage(anObj.ObjRef);
            }
            return "";
        }

        public bool SubstituteNode(AlfaDiagramNode aNode, AlfaReference aRef)
        {
            // The executor returned for SubstituteNode is cast to DiagramSubstituteExecutor before
            // use.
            return (GetEngineActionExecutor(DiagramEngineActionType.SubstituteNode) as DiagramSubstituteExecutor).SubstituteNode(aNode, aRef);
        }

        /// <summary>
        /// A definition method OnGetEngineActionExecutor may supply its own executor; it receives
        /// this engine and the action type. If it throws or returns no executor, the built-in one
        /// is used. SubstituteNode gets a substitute executor, the four listed types a generic one,
        /// and any other type null.
        /// </summary>
        public DiagramEngineActionExecutor GetEngineActionExecutor(DiagramEngineActionType aType)
        {
            DiagramEngineActionExecutor result = null;
            if (diagramDef != null && codeExecutor != null)
            {
                AlfaMethod aMethod = diagramDef.Methods.FindByType("OnGetEngineActionExecutor");
                if (aMethod != null && aMethod.MethodInfo != null)
                {
                    object[] paramss = new object[2];
                    paramss[0] = this;
                    paramss[1] = aType;

                    try
                    {
                        result = codeExecutor.Execute(diagram.Context, aMethod.MethodInfo, paramss, null) as DiagramEngineActionExecutor;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.None, ex.Message, ex);
                    }
                }
            }
            if (result == null)
            {
                switch (aType)
                {
                    case DiagramEngineActionType.SubstituteNode:
                        {
                            result = new DiagramSubstituteExecutor(this);
                            break;
                        }
                    case DiagramEngineActionType.ActualizeGroup:
                    case DiagramEngineActionType.GenerateNet:
                    case DiagramEngineActionType.GenerateDefaultObjects:
                    case DiagramEngineActionType.Rescan:
                        {
                            result = new DiagramEngineActionExecutor(this);
                            break;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds items for references that belong inside an aggregate node. References already in
        /// its group, of unknown class, without an aggregate definition or without a group
        /// definition are skipped. New items hidden by the view settings are hidden with their
        /// contents.
        /// </summary>
        public bool AddSubordinatesNodes(AlfaDiagramNode aNode, AlfaRefArray refs)
        {
            AlfaAggregateNodeDefArray aggrNodeDefs = GetAggregateNodeDefs();
            AlfaNodeDescription descr = aNode.NodeDef;
            AlfaAggregateNodeDef aDef = aggrNodeDefs.Find(descr.ClassName);

            RefHashArray refHash = new RefHashArray();
            for (int i = 0; i < aNode.Group.Count; i++)
            {
                if (!aNode.Group[i].ObjRef.IsEmpty)
                {
                    refHash.Adjoin(aNode.Group[i].ObjRef);
                }
            }
            RefHashArray hiddenRefs = new RefHashArray();

            AlfaRefArray nRefs = new AlfaRefArray(refs.Count);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaReference aRef = refs[i];
                if (refHash.Contains(aRef))
                    continue;
                AlfaClass aClass = ms.FindClassById(aRef.ClassId);
                if (aClass == null)
                    continue;
                AlfaAggregateNodeDef srcDef = aggrNodeDefs.Find(aClass.Name);
                if (srcDef == null)
                    continue;
                AlfaNodeGroup group = GetNodeGroup(aDef.NodeClass, srcDef.NodeClass);
                if (group == null)
                    continue;

                nRefs.Add(aRef);
                if (!diagram.ViewSettings.IsVisible(group))
                {
                    hiddenRefs.Adjoin(aRef);
                }
            }
            if (nRefs.Count > 0)
            {
                AlfaDRect dRect = new AlfaDRect(0, 0, 0, 0);
                for (int i = 0; i < nRefs.Count; i++)
                {
                    AlfaDiagramObject aObj = diagram.CreateUserItem(nRefs[i], "", dRect, false, -1);
                    if (aObj != null)
                    {
                        AlfaDiagramCommand aCmd = new AlfaDiagramCommandCreate(diagram, aObj);
                        diagram.UndoManager.AddCommand(aCmd);

                        aNode.AddGroupItem(aObj);
                        if (hiddenRefs.Contains(nRefs[i]))
                        {
                            aObj.HideInternalCascade();
                        }
                    }
                }
                // The node is marked once any reference qualified, even if no item could be
                // created. The method returns true in every case.
                aNode.Marked = true;
            }
            return true;
        }

        /// <summary>
        /// Empty hook that subclasses can override to react before an object is created.
        /// </summary>
        public virtual void OnCreating(object sender, AlfaDiagramObjectActionEventArgs e)
        {
        }
        /// <summary>
        /// Raises OnAfterCreate with the created item when a presentation editor exists.
        /// </summary>
        public virtual void OnCreated(object sender, AlfaDiagramObjectEventArgs e)
        {
            if (pObject != null)
            {
                AlfaActionInfo info = new AlfaActionInfo();
                info.Argument = e.Item;
                pObject.ExecuteHandlerEvent("OnAfterCreate", info, null);
            }
        }
        /// <summary>
        /// Loads designer info only on first use; later calls reuse the loaded value.
        /// </summary>
        void CheckDesignerInfo()
        {
            if (designerInfo == null)
            {
                designerInfo = DiagramDesignerInfo.GetFromDB(ms.Context);
            }
        }
        /// <summary>
        /// Returns true unless designer info has an entry for the class with node creation
        /// disabled. Classes without an entry can be created.
        /// </summary>
        public bool CreateNodeEnabled(string aClassName)
        {
            // Проверим отключение создания объекта на диаграмме, ставится в DiagramDesigner
            CheckDesignerInfo();
            bool createDisabled = true;
            DiagramDesignerInfo.ClassEntry cems;
            if (designerInfo.Classes.TryGetValue(aClassName, out cems))
            {
                createDisabled = !cems.NodeDisabled; // Create enabled;
            }
            return createDisabled;
        }

        /// <summary>
        /// Same rule as CreateNodeEnabled, using the connection flag of the class entry.
        /// </summary>
        public bool CreateConnectionEnabled(string aClassName)
        {
            CheckDesignerInfo();
            bool createDisabled = true;
            DiagramDesignerInfo.ClassEntry cems;
            if (designerInfo.Classes.TryGetValue(aClassName, out cems))
            {
                createDisabled = !cems.ConnectionDisabled; // Create enabled;
            }
            return createDisabled;
        }

        /// <summary>
        /// AlwaysEditAfterCreate can only switch the flag on. A true argument is never turned
        /// false.
        /// </summary>
        public bool GetEditAfterCreateFlag(string aClassName, bool bEditAfterCreate)
        {
            CheckDesignerInfo();
            DiagramDesignerInfo.ClassEntry cems;
            if (designerInfo.Classes.TryGetValue(aClassName, out cems))
            {
                if (cems.AlwaysEditAfterCreate)
                    bEditAfterCreate = true;
            }
            return bEditAfterCreate;
        }

        /// <summary>
        /// Throws unless the target group object's class inherits from one of the classes that may
        /// contain anObjClass. A null or non-semantic group always throws, listing the allowed
        /// container captions in the message.
        /// </summary>
        public void CheckGroupItemCreation(AlfaClass anObjClass, AlfaDiagramObject aGroupObj)
        {
            if (diagramDef == null)
                return;

            AlfaClass groupClass = null;
            if (aGroupObj != null && aGroupObj.IsSemanticNode)
            {
                groupClass = ms.FindClassById(aGroupObj.ObjRef.ClassId);
            }
            AlfaClassArray possClasses = GetPossibleGroupClasses(anObjClass);
            bool exist = false;
            if (groupClass != null)
            {
                for (int j = 0; j < possClasses.Count; j++)
                {
                    if (groupClass.HasParent(possClasses[j].Name))
                    {
                        exist = true;
                        break;
                    }
                }
            }
            if (!exist)
            {
                string captions = "";
                for (int i = 0; i < possClasses.Count; i++)
                {
                    AlfaClass aClass = possClasses[i];
                    if (i > 0)
                    {
                        captions += ", ";
                    }
                    captions += Tr.TranslateMM(aClass.Caption);
                }
                throw new AlfaSolutionException(string.Format(Tr.Translate("A node '{0}' can be created only inside '{1}'"),
                                                    Tr.TranslateMM(anObjClass.Caption), captions));
            }
        }
        /// <summary>
        /// Returns, once each, the classes of enabled node definitions that have a group accepting
        /// objClass or one of its ancestors. Definitions whose class is not in the model are
        /// skipped.
        /// </summary>
        public AlfaClassArray GetPossibleGroupClasses(AlfaClass objClass)
        {
            AlfaClassArray result = new AlfaClassArray();

            for (int i = 0; i < diagramDef.Nodes.Count; i++)
            {
                AlfaNodeDescription nodeDescr = diagramDef.Nodes[i];
                if (IsDisabledDef(nodeDescr))
                    continue;
                bool bl = false;
                for (int j = 0; j < nodeDescr.Groups.Count; j++)
                {
                    AlfaNodeGroup groupDef = nodeDescr.Groups[j];
                    if (objClass.HasParent(groupDef.ClassName))
                    {
                        bl = true; // on adjoin
                        break;
                    }
                }
                if (bl)
                {
                    AlfaClass aClass = ms.FindClassByName(nodeDescr.ClassName);
                    if (aClass != null)
                    {
                        result.Adjoin(aClass);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for a null or empty id, otherwise whatever the diagram's id table holds for
        /// that id.
        /// </summary>
        private object GetFromIdHash(string anId)
        {
            if (anId == null || anId == "")
            {
                return null;
            }
            return diagram.IdHash[anId];
        }

        #endregion
    }
}
