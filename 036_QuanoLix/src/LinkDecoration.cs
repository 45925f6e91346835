/*
 * Keeps the text decorations of a diagram link. When a decoration is built from a position, its id
 * is that position's integer value. LinkDecorationArray finds decorations by id, and SetDecoration
 * either updates the entry with that id or appends a new one. ToStandardPosition maps the Pure
 * positions onto their plain counterparts.
 */
using System.Collections.Generic;
using System.Drawing;

namespace QuanoLix
{
    public class LinkDecoration : DiagramObjectDecoration
    {
        public LinkDecoration() { }

        public LinkDecoration(int anId) : base(anId) { }

        /// <summary>
        /// The id given to the base is the position's integer value, so FindById((int)aPosition)
        /// finds this decoration.
        /// </summary>
        public LinkDecoration(AlfaDecorationPosition aPosition, string aText) : base((int)aPosition)
        {
            position = aPosition;
            text = aText;
        }

        public LinkDecoration(AlfaDecorationPosition aPosition, string aText, Color aBackColor) : base((int)aPosition)
        {
            position = aPosition;
            text = aText;
            backColor = aBackColor;
        }

        /// <summary>
        /// No base constructor is named, so the parameterless one runs before Set is applied with
        /// aDec.
        /// </summary>
        public LinkDecoration(LinkDecoration aDec) 
        {
            Set(aDec);
        }

        public LinkDecoration(DecorationDescription aDec, string aText) : base(aDec, aText) { }


        //-----------------------------------------------------------------------------
        public static AlfaDecorationPosition ToStandardPosition(AlfaDecorationPosition aDecorPosition )
        {
            AlfaDecorationPosition resPos = aDecorPosition;

            // For example, PureEnd becomes End; every value without a case here comes back
            // unchanged.
            switch (aDecorPosition)
            {
                case AlfaDecorationPosition.PureStart:
                    resPos = AlfaDecorationPosition.Start;
                    break;

                case AlfaDecorationPosition.PureCenter:
                    resPos = AlfaDecorationPosition.Center;
                    break;

                case AlfaDecorationPosition.PureEnd:
                    resPos = AlfaDecorationPosition.End;
                    break;

                default:
                    break;
            }

            return resPos;
        }
        //-----------------------------------------------------------------------------
    }
    //=========================================================================
    public class LinkDecorationArray : List<LinkDecoration>
    {
        public LinkDecorationArray() { }

        public LinkDecorationArray(int capacity) : base(capacity) { }

        /// <summary>
        /// A linear scan that returns the first decoration with the id, or null when none has it.
        /// </summary>
        public LinkDecoration FindById(int id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Id == id )
                    return this[i];
            }
            return null;
        }
        //--------------------------------------------------------------------------
        /// <summary> SetDecoration
        /// id = (int)ADecositionPosition
        /// </summary>
        public LinkDecoration SetDecoration(AlfaDecorationPosition aPosition, string aText)
        {
            // The position's integer value serves as the id, so a decoration set at PureStart and
            // one set at Start get separate ids, though ToStandardPosition maps both to Start.
            return SetDecoration((int)aPosition, aPosition, aText);
        }
        //--------------------------------------------------------------------------
        public LinkDecoration SetDecoration(int anId, AlfaDecorationPosition aPosition, string aText)
        { 
            LinkDecoration retLinkDecoration = FindById(anId);

            // A missing id creates a decoration holding only that id; position and text are then
            // assigned to new and existing entries alike.
            if (retLinkDecoration == null)
            {
                retLinkDecoration = new LinkDecoration(anId);
                this.Add(retLinkDecoration);
            }
            retLinkDecoration.Position = aPosition;
            retLinkDecoration.Text = aText;

            return retLinkDecoration;
        }
        //--------------------------------------------------------------------------
        public LinkDecoration SetDecoration( LinkDecoration aDec)
        {
            LinkDecoration retLinkDecoration = FindById(aDec.Id);

            // A new id adds aDec itself, not a copy, to the list. An existing entry keeps its
            // identity and is updated through Set. The object returned is always the one held in
            // the list.
            if (retLinkDecoration == null)
            {
                retLinkDecoration = aDec;
                this.Add(retLinkDecoration);
            }
            else
                retLinkDecoration.Set(aDec);

            return retLinkDecoration;
        }
        //--------------------------------------------------------------------------

    }
}
