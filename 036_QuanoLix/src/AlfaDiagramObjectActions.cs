using System;
using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// Action with a diagram element.
    /// </summary>
    public class AlfaDiagramObjectAction
    {
        /// <summary>
        /// The cursor is stored untyped. Dispose frees it only when the stored object implements
        /// IDisposable.
        /// </summary>
        protected string cursorName = "";
        protected object cursor = null;

        /// <summary>
        /// Defaults are Position and Single. Constructors that take no steps argument keep Single.
        /// </summary>
        protected AlfaDiagramObjectActionType actionType = AlfaDiagramObjectActionType.Position;
        protected AlfaDiagramObjectCreationSteps steps = AlfaDiagramObjectCreationSteps.Single;
        protected string name = "";
        protected object tag;
        protected AlfaButton button;
        /// <summary>
        /// New actions allow all operations unless a caller narrows this.
        /// </summary>
        protected InstOperations operations = InstOperations.All;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public AlfaDiagramObjectAction()
        {
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aSteps">Number of the steps.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectAction(AlfaDiagramObjectActionType anActionType, string aCursorName,
            AlfaDiagramObjectCreationSteps aSteps, string aName)
        {
            // Full constructor: it sets type, steps, cursor name and name together.
            actionType = anActionType;
            steps = aSteps;
            cursorName = aCursorName;
            name = aName;
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectAction(AlfaDiagramObjectActionType anActionType, string aCursorName, string aName)
        {
            // Steps keeps its Single default here.
            actionType = anActionType;
            cursorName = aCursorName;
            name = aName;
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        public AlfaDiagramObjectAction(AlfaDiagramObjectActionType anActionType, string aCursorName)
        {
            // Name stays empty here, so DisplayName returns an empty string unless a derived class
            // overrides it.
            actionType = anActionType;
            cursorName = aCursorName;
        }

        /// <summary>
        /// Action tag.
        /// </summary>
        public object Tag { get { return tag; } set { tag = value; } }

        /// <summary>
        /// Event argument is mouse button.
        /// </summary>
        public AlfaButton Button { get { return button; } set { button = value; } }

        /// <summary>
        /// Name of the cursor.
        /// </summary>
        public string CursorName { get { return cursorName; } set { cursorName = value; } }

        /// <summary>
        /// Cursor.
        /// </summary>
        public object Cursor { get { return cursor; } set { cursor = value; } }

        /// <summary>
        /// Type of the action.
        /// </summary>
        public AlfaDiagramObjectActionType ActionType { get { return actionType; } set { actionType = value; } }

        /// <summary>
        /// Number of steps for action.
        /// </summary>
        public AlfaDiagramObjectCreationSteps Steps { get { return steps; } set { steps = value; } }

        /// <summary>
        /// Name of the action.
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Human readable, localizable name of the action (to be modified in derived classes).
        /// </summary>
        public virtual string DisplayName { get { return name; } }

        /// <summary>
        /// Operations.
        /// </summary>
        public InstOperations Operations { get { return operations; } set { operations = value; } }

        /// <summary>
        /// Resource clean up.
        /// </summary>
        public virtual void Dispose()
        {
            // Only an object implementing IDisposable is disposed. Any other cursor object is left
            // alone.
            if (cursor != null && cursor is IDisposable)
            {
                (cursor as IDisposable).Dispose();
            }
        }
    }

    /// <summary>
    /// Action for modification.
    /// </summary>
    public class AlfaDiagramObjectModifyAction : AlfaDiagramObjectAction
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aSteps">Number of the steps.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectModifyAction(string aCursorName,
            AlfaDiagramObjectCreationSteps aSteps, string aName)
            : base(AlfaDiagramObjectActionType.Modify, aCursorName, aSteps, aName)
        {
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectModifyAction(string aCursorName, string aName)
            : base(AlfaDiagramObjectActionType.Modify, aCursorName, aName)
        {
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        /// <param name="aCursorName">The name of the cursor.</param>
        public AlfaDiagramObjectModifyAction(string aCursorName)
            : base(AlfaDiagramObjectActionType.Modify, aCursorName)
        {
        }
    }

    /// <summary>
    /// Action with a diagram element and image.
    /// </summary>
    public class AlfaDiagramObjectImageAction : AlfaDiagramObjectAction
    {
        /// <summary>
        /// Color.Empty means that no background color has been chosen for the image.
        /// </summary>
        protected string imageName = "";
        protected Image image;
        protected Color imageBackColor = Color.Empty;

        /// <summary>
        /// The name of the image.
        /// </summary>
        public string ImageName { get { return imageName; } set { imageName = value; } }

        /// <summary>
        /// The image object.
        /// </summary>
        public Image Image { get { return image; } set { image = value; } }

        /// <summary>
        /// Background color for image.
        /// </summary>
        public Color ImageBackColor { get { return imageBackColor; } set { imageBackColor = value; } }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aSteps">Number of the steps.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectImageAction(AlfaDiagramObjectActionType anActionType, string anImageName, string aCursorName,
            AlfaDiagramObjectCreationSteps aSteps, string aName)
            : base(anActionType, aCursorName, aSteps, aName)
        {
            imageName = anImageName;
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectImageAction(AlfaDiagramObjectActionType anActionType, string anImageName, string aCursorName,
            string aName)
            : base(anActionType, aCursorName, aName)
        {
            imageName = anImageName;
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        /// <param name="anActionType">Type of the action.</param>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        public AlfaDiagramObjectImageAction(AlfaDiagramObjectActionType anActionType, string anImageName, string aCursorName)
            : base(anActionType, aCursorName)
        {
            imageName = anImageName;
        }

        /// <summary>
        /// Resource clean up.
        /// </summary>
        public override void Dispose()
        {
            // The base class disposes the cursor first, then the image is disposed here. Both
            // happen only if this action still holds them.
            base.Dispose();
            if (image != null)
            {
                image.Dispose();
            }
        }
    }

    /// <summary>
    /// Action for insertion of the graphical objects.
    /// </summary>
    public class AlfaDiagramObjectCreateAction : AlfaDiagramObjectImageAction
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aSteps">Number of the steps.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectCreateAction(string anImageName, string aCursorName,
            AlfaDiagramObjectCreationSteps aSteps, string aName)
            : base(AlfaDiagramObjectActionType.Create, anImageName, aCursorName, aSteps, aName)
        {
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectCreateAction(string anImageName, string aCursorName, string aName)
            : base(AlfaDiagramObjectActionType.Create, anImageName, aCursorName, aName)
        {
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        public AlfaDiagramObjectCreateAction(string anImageName, string aCursorName)
            : base(AlfaDiagramObjectActionType.Create, anImageName, aCursorName)
        {
        }
    }

    /// <summary>
    /// Action for positioning on existing graphical objects.
    /// </summary>
    public class AlfaDiagramObjectPositionAction : AlfaDiagramObjectImageAction
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aSteps">Number of the steps.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectPositionAction(string anImageName, string aCursorName,
            AlfaDiagramObjectCreationSteps aSteps, string aName)
            : base(AlfaDiagramObjectActionType.Position, anImageName, aCursorName, aSteps, aName)
        {
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        /// <param name="aName">The name.</param>
        public AlfaDiagramObjectPositionAction(string anImageName, string aCursorName, string aName)
            : base(AlfaDiagramObjectActionType.Position, anImageName, aCursorName, aName)
        {
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        /// <param name="anImageName">The name of the image.</param>
        /// <param name="aCursorName">The name of the cursor.</param>
        public AlfaDiagramObjectPositionAction(string anImageName, string aCursorName)
            : base(AlfaDiagramObjectActionType.Position, anImageName, aCursorName)
        {
        }
    }

    /// <summary>
    /// Action for creating a user item.
    /// </summary>
    public class AlfaDiagramUserItemCreateAction : AlfaDiagramObjectCreateAction
    {
        /// <summary>
        /// Both names start empty so that DisplayName falls back to the action name.
        /// </summary>
        protected string groupName = "";
        protected string objectName = "";

        public AlfaDiagramUserItemCreateAction(string anImageName, string aCursorName,
          AlfaDiagramObjectCreationSteps aSteps, string aName)
          : base(anImageName, aCursorName, aSteps, aName)
        {
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        public AlfaDiagramUserItemCreateAction(string anImageName, string aCursorName, string aName)
          : base(anImageName, aCursorName, aName) { }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        public AlfaDiagramUserItemCreateAction(string anImageName, string aCursorName)
          : base(anImageName, aCursorName) { }

        /// <summary>
        /// Constructor from AlfaDiagramObjectImageAction
        /// </summary>
        public AlfaDiagramUserItemCreateAction(AlfaDiagramObjectImageAction anAction)
          : base(anAction.ImageName, anAction.CursorName)
        {
            // The image and cursor are shared with the source action by reference, not copied.
            // Dispose below clears them for that reason.
            image = anAction.Image;
            cursor = anAction.Cursor;
        }

        /// <summary>
        /// Human readable, localizable name of the action.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Fallback order is objectName, then groupName, then name. For example, objectName
                // "" with groupName "G" yields "G". Null and empty are treated alike.
                string sResult = objectName;
                if (string.IsNullOrEmpty(sResult))
                {
                    sResult = groupName;
                }
                if (string.IsNullOrEmpty(sResult))
                {
                    sResult = name;
                }
                return sResult;
            }
        }

        /// <summary>
        /// Name of the source group.
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }

        /// <summary>
        /// Name of the object.
        /// </summary>
        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Resource clean up.
        /// </summary>
        public override void Dispose()
        {
            // The references are cleared before base.Dispose so the shared image and cursor, which
            // belong to the action this one was built from, are not disposed here.
            image = null;
            cursor = null;
            base.Dispose();
        }

        /// <summary>
        /// Source string builded from the group and object names.
        /// </summary>
        public string Source
        {
            get
            {
                // The source string is built from both names, even when one of them is empty.
                return AlfaDiagramSource.GetSourceString(groupName, objectName);
            }
        }
    }

    /// <summary>
    /// Action for creating a user link.
    /// </summary>
    public class AlfaDiagramUserLinkCreateAction : AlfaDiagramObjectCreateAction
    {
        protected string groupName = "";
        protected string objectName = "";

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        public AlfaDiagramUserLinkCreateAction(string anImageName, string aCursorName, string aName)
          : base(anImageName, aCursorName, aName)
        {// The links are always from 2 steps
            // Link creation always uses Multiple steps, which overrides the Single default.
            steps = AlfaDiagramObjectCreationSteps.Multiple;
        }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        public AlfaDiagramUserLinkCreateAction(string anImageName, string aCursorName)
          : base(anImageName, aCursorName)
        {// The links are always from 2 steps
            // Multiple steps are forced here as well.
            steps = AlfaDiagramObjectCreationSteps.Multiple;
        }

        /// <summary>
        /// Constructor from an imake action.
        /// </summary>
        public AlfaDiagramUserLinkCreateAction(AlfaDiagramObjectImageAction anAction)
          : base(anAction.ImageName, anAction.CursorName)
        {
            // The image and cursor are shared by reference, so Dispose must clear them before
            // calling the base class.
            image = anAction.Image;
            cursor = anAction.Cursor;
            // Steps is forced to Multiple regardless of what the source action had.
            steps = AlfaDiagramObjectCreationSteps.Multiple;
            // Unlike the user-item and designed-shape copies, this one also takes over the
            // source's allowed operations. Name is not copied and stays empty.
            operations = anAction.Operations;
        }

        /// <summary>
        /// Human readable, localizable name of the action.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // Same fallback as user items: objectName, then groupName, then name.
                string sResult = objectName;
                if (string.IsNullOrEmpty(sResult))
                {
                    sResult = groupName;
                }
                if (string.IsNullOrEmpty(sResult))
                {
                    sResult = name;
                }
                return sResult;
            }
        }

        /// <summary>
        /// Name of the source group.
        /// </summary>
        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }

        /// <summary>
        /// Name of the object.
        /// </summary>
        public string ObjectName
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Resource clean up.
        /// </summary>
        public override void Dispose()
        {
            // The shared references are dropped so the base Dispose does not free objects owned by
            // the source action.
            image = null;
            cursor = null;
            base.Dispose();
        }

        /// <summary>
        /// Source string builded from the group and object names.
        /// </summary>
        public string Source
        {
            get
            {
                return AlfaDiagramSource.GetSourceString(groupName, objectName);
            }
        }
    }

    /// <summary>
    /// Action for creating a designed shape.
    /// </summary>
    public class AlfaDiagramDesignedShapeCreateAction : AlfaDiagramObjectCreateAction
    {
        /// <summary>
        /// Source doubles as the display name.
        /// </summary>
        protected string source = "";

        public AlfaDiagramDesignedShapeCreateAction(string anImageName, string aCursorName,
          AlfaDiagramObjectCreationSteps aSteps, string aName)
          : base(anImageName, aCursorName, aSteps, aName)
        {
        }

        /// <summary>
        /// Constructor for single steps.
        /// </summary>
        public AlfaDiagramDesignedShapeCreateAction(string anImageName, string aCursorName, string aName)
          : base(anImageName, aCursorName, aName) { }

        /// <summary>
        /// Constructor for modifications.
        /// </summary>
        public AlfaDiagramDesignedShapeCreateAction(string anImageName, string aCursorName)
          : base(anImageName, aCursorName) { }

        /// <summary>
        /// Constructor from AlfaDiagramObjectImageAction
        /// </summary>
        public AlfaDiagramDesignedShapeCreateAction(AlfaDiagramObjectImageAction anAction)
          : base(anAction.ImageName, anAction.CursorName)
        {
            // The image and cursor are shared with the source action, not copied.
            image = anAction.Image;
            cursor = anAction.Cursor;
        }

        /// <summary>
        /// Human readable, localizable name of the action.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // There is no fallback to name. If source was never set, this returns an empty
                // string.
                return source;
            }
        }

        /// <summary>
        /// Resource clean up.
        /// </summary>
        public override void Dispose()
        {
            // The shared references are dropped before base Dispose so the source action's image
            // and cursor stay usable.
            image = null;
            cursor = null;
            base.Dispose();
        }

        /// <summary>
        /// Source string of the designed shape.
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
    }
}
