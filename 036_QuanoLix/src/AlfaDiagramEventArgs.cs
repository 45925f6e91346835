/*
 * Event-argument classes that carry a diagram element, an array of elements, a point, a bounding
 * box, an operation name or plain objects to event handlers. Every class except
 * AlfaDiagramOperationEventArgs has a writable flag that starts true and that a handler can set to
 * false. The flag is spelled Ok in the common, common-object and point arguments but OK in the
 * element and array arguments. The box and action arguments inherit OK from their bases.
 */
using System;

namespace QuanoLix
{
    public class AlfaDiagramCommonEventArgs : System.EventArgs
    {
        protected object argument;
        /// <summary>
        /// Starts true, so the flag reads true unless some handler clears it.
        /// </summary>
        protected bool bOk = true;

        public AlfaDiagramCommonEventArgs(object anArgument)
        {
            argument = anArgument;
        }

        public object Argument { get { return argument; } }
        public bool Ok { get { return bOk; } set { bOk = value; } }
    }

    public class AlfaDiagramCommonObjectEventArgs : System.EventArgs
    {
        /// <summary>
        /// Both fields are untyped, so handlers must cast Item and Argument themselves.
        /// </summary>
        protected Object argument;
        protected Object item;
        protected bool bOk = true;

        public AlfaDiagramCommonObjectEventArgs(Object anItem, Object anArgument)
        {
            item = anItem;
            argument = anArgument;
        }

        public Object Item { get { return item; } }
        public Object Argument { get { return argument; } }
        public bool Ok { get { return bOk; } set { bOk = value; } }
    }

    public class AlfaDiagramObjectEventArgs : System.EventArgs
    {
        protected AlfaDiagramObject item;
        /// <summary>
        /// Defaults to false, because the constructor leaves it alone; only the SemanticChanged
        /// setter changes it.
        /// </summary>
        protected bool bSemanticChanged;
        /// <summary>
        /// The box and single-element action arguments derive from this class and share this flag.
        /// </summary>
        protected bool bOK = true;

        public AlfaDiagramObjectEventArgs(AlfaDiagramObject anItem)
        {
            item = anItem;
        }

        public AlfaDiagramObject Item { get { return item; } }
        public bool OK { get { return bOK; } set { bOK = value; } }
        public bool SemanticChanged { get { return bSemanticChanged; } set { bSemanticChanged = value; } }
    }

    public class AlfaDiagramObjectArrayEventArgs : System.EventArgs
    {
        protected AlfaDiagramObjectArray items;
        protected bool bOK = true;

        public AlfaDiagramObjectArrayEventArgs(AlfaDiagramObjectArray anItems)
        {
            items = anItems;
        }

        public AlfaDiagramObjectArray Items { get { return items; } }
        public bool OK { get { return bOK; } set { bOK = value; } }
    }

    public class AlfaDiagramObjectBoxEventArgs : AlfaDiagramObjectEventArgs
    {
        /// <summary>
        /// The Empty initializer never survives construction, because the only constructor
        /// overwrites the field with aBox.
        /// </summary>
        protected AlfaDRect box = AlfaDRect.Empty;

        public AlfaDiagramObjectBoxEventArgs(AlfaDiagramObject anItem, AlfaDRect aBox)
            : base(anItem)
        {
            box = aBox;
        }

        public AlfaDRect Box { get { return box; } }
    }

    public class AlfaDiagramOperationEventArgs : EventArgs
    {
        string operation;
        /// <summary>
        /// Stays null when the one-parameter constructor is used, so Argument can be null.
        /// </summary>
        Object argument;

        public AlfaDiagramOperationEventArgs(string anOperation)
        { operation = anOperation; }

        public AlfaDiagramOperationEventArgs(string anOperation, Object anArgument)
        {
            operation = anOperation;
            argument = anArgument;
        }

        public string Operation { get { return operation; } }
        public Object Argument { get { return argument; } }
    }

    public class AlfaDiagramPointEventArgs : System.EventArgs
    {
        /// <summary>
        /// The Empty initializer is always replaced by the constructor argument.
        /// </summary>
        protected AlfaDPoint point = AlfaDPoint.Empty;
        protected bool bOk = true;

        public AlfaDiagramPointEventArgs(AlfaDPoint aPoint)
        {
            point = aPoint;
        }

        public AlfaDPoint Point { get { return point; } }
        public bool Ok { get { return bOk; } set { bOk = value; } }
    }

    public class AlfaDiagramObjectActionEventArgs : AlfaDiagramObjectEventArgs
    {
        /// <summary>
        /// The null initializer is always overwritten by the constructor, though anAction itself
        /// may be null.
        /// </summary>
        protected AlfaDiagramObjectAction action = null;

        public AlfaDiagramObjectActionEventArgs(AlfaDiagramObject anItem, AlfaDiagramObjectAction anAction) :
            base(anItem)
        {
            action = anAction;
        }

        public AlfaDiagramObjectAction Action { get { return action; } }
    }

    public class AlfaDiagramObjectArrayActionEventArgs : AlfaDiagramObjectArrayEventArgs
    {
        /// <summary>
        /// Same pattern as the single-element action argument, but paired with an array of
        /// elements.
        /// </summary>
        protected AlfaDiagramObjectAction action = null;

        public AlfaDiagramObjectArrayActionEventArgs(AlfaDiagramObjectArray anItems, AlfaDiagramObjectAction anAction) :
            base(anItems)
        {
            action = anAction;
        }

        public AlfaDiagramObjectAction Action { get { return action; } }
    }
}
