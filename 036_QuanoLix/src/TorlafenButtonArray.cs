/*
 * Keeps a list of buttons and finds a button by name, id, operation, shortcut, selection state or
 * a caller-supplied test, returning the first match or null. Name lookups ignore case with ordinal
 * rules, and the other lookups use ==. The recursive searches go down through each button's
 * MenuItems, searched with the same method, so the buttons form a menu tree. The name and
 * predicate searches test a button before its submenu, while the "Leaf" searches test the submenu
 * first, so a deeper match wins over its parent. SelectButton and FindSelectedButton work together
 * through each button's Selected property.
 */
using System;
using System.Collections.Generic;



namespace QuanoLix
{
    /// <summary>
    /// Summary description for TorlafenButtonArray.  Holds a collection of <see cref="TorlafenButton"/> objects.
    /// </summary>
    public class AlfaButtonArray : List<AlfaButton>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TorlafenButtonArray"/> class.
        /// </summary>
        public AlfaButtonArray()
            : base(4)
        {
        }

        /// <summary>
        /// Only reserves capacity; the list still starts empty.
        /// </summary>
        public AlfaButtonArray(int aSize)
            : base(aSize)
        {
        }

        /// <summary>
        /// Button lookups return null, so buttons are reference objects: the new list holds the
        /// same buttons as anArray, in the same order, and a change made to a button through one
        /// list shows in the other.
        /// </summary>
        public AlfaButtonArray(AlfaButtonArray anArray)
            : base(anArray.Count)
        {
            for (int i = 0; i < anArray.Count; i++)
            {
                this.Add(anArray[i]);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Finds the button with the specified name.
        /// </summary>
        /// <param name="aName">The name of the button to find.</param>
        /// <returns>The found object; <c>null</c> if the button is not found.</returns>
        public AlfaButton FindByName(string aName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // OrdinalIgnoreCase makes "Save" match "SAVE"; the cast of aName is a no-op.
                if (this[i].Name.Equals((string)aName, StringComparison.OrdinalIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }

        public AlfaButton FindById(string anId)
        {
            // Unlike FindByName, this applies no case folding and compares with ==.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Id == anId)
                {
                    return this[i];
                }
            }
            return null;
        }

        public AlfaButton FindByOperation(ButtonOperation anOper)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Operation == anOper)
                {
                    return this[i];
                }
            }
            return null;
        }

        public void RemoveUnvisibleButtons()
        {
            // Walks backwards so that RemoveAt only shifts elements already checked; a forward
            // loop would skip the element after each removed one.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                if (this[i].Visible == false)
                {
                    this.RemoveAt(i);
                }
            }
        }

        public AlfaButton FindSelectedButton()
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Selected)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Every Selected flag is cleared and then set again only on the button equal to aBtn by
        /// ==, so passing null or a button not in this list leaves nothing selected.
        /// </summary>
        public void SelectButton(AlfaButton aBtn)
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Selected = false;
                if (this[i] == aBtn)
                {
                    this[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// Depth-first and pre-order: for [A with child B "x", C "x"] the search tests A, then B,
        /// and returns B before reaching C.
        /// </summary>
        public AlfaButton FindByNameRecursive(string aName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                AlfaButton szBtn = this[i];
                if (this[i].Name.Equals((string)aName, StringComparison.OrdinalIgnoreCase))
                {
                    return szBtn;
                }

                szBtn = this[i].MenuItems.FindByNameRecursive(aName);
                if (szBtn != null)
                {
                    return szBtn;
                }
            }
            return null;
        }

        /// <summary>
        /// Children are searched before the button itself: if P has operation Op and its child Q
        /// also has Op, Q is returned. Buttons with a null or empty MenuItems are only tested
        /// themselves.
        /// </summary>
        public AlfaButton FindLeafByOperation(ButtonOperation anOper)
        {
            for (int i = 0; i < this.Count; i++)
            {
                AlfaButton szBtn = this[i];
                if (szBtn.MenuItems != null && szBtn.MenuItems.Count > 0)
                {
                    AlfaButton sonBtn = szBtn.MenuItems.FindLeafByOperation(anOper);
                    if (sonBtn != null)
                        return sonBtn;
                }

                if (szBtn.Operation == anOper)
                {
                    return szBtn;
                }
            }
            return null;
        }

        public AlfaButton FindByShortcut(string aShortcut)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Shortcut == aShortcut)
                {
                    return this[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same children-first order as FindLeafByOperation, with shortcuts compared by ==.
        /// </summary>
        public AlfaButton FindLeafByShortcut(string aShortcut)
        {
            for (int i = 0; i < this.Count; i++)
            {
                AlfaButton szBtn = this[i];
                if (szBtn.MenuItems != null && szBtn.MenuItems.Count > 0)
                {
                    AlfaButton sonBtn = szBtn.MenuItems.FindLeafByShortcut(aShortcut);
                    if (sonBtn != null)
                        return sonBtn;
                }

                if (szBtn.Shortcut == aShortcut)
                {
                    return szBtn;
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception thrown while sorting is written to the debug log and is not rethrown.
        /// List.Sort is not stable, so buttons with equal captions may change their relative order.
        /// </summary>
        public void SortByCaption()
        {
            try
            {
                this.Sort((btn1, btn2) => btn1.Caption.CompareTo(btn2.Caption));
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
            }
        }


        /// <summary>
        /// The same pre-order walk as FindByNameRecursive, with aCheckFunc deciding each match; the
        /// first button it accepts is returned.
        /// </summary>
        public AlfaButton FindRecursive(Check aCheckFunc)
        {
            for (int i = 0; i < this.Count; i++)
            {
                AlfaButton szBtn = this[i];
                if (aCheckFunc(this[i]))
                {
                    return szBtn;
                }
                szBtn = this[i].MenuItems.FindRecursive(aCheckFunc);
                if (szBtn != null)
                {
                    return szBtn;
                }
            }
            return null;
        }

        public delegate bool Check(AlfaButton aBtn);
        #endregion
    }
}
