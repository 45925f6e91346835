/*
 * Describes navigation steps and an ordered list of them. Each step carries a name, a position, an
 * id, a type and a free tag. The list gives typed access, collects the step names in list order,
 * and tells whether a bookmark lies at or after a given step.
 */
using System;
using System.Collections;
using QuanoLix;

namespace PrideRen
{
    public class AlfaNavigationStep
    {
        #region Members

        private object tag = null;
        
        private string name = "";
        /// <summary>
        /// -1 means no position was given; only the two- and three-argument constructors set it.
        /// </summary>
        private int index = -1;
        private string id = "";
        /// <summary>
        /// A new step is a work step unless Type is set.
        /// </summary>
        private AlfaNavigationStepType type = AlfaNavigationStepType.WorkStep;

        #endregion

        #region Construction
        
        public AlfaNavigationStep()
        { }

        public AlfaNavigationStep(string aName)
        {
            name = aName;
        }
        
        public AlfaNavigationStep(string aName, int anIndex)
        {
            name = aName;
            index = anIndex;
        }
        
        public AlfaNavigationStep(string aName, int anIndex, string anId)
        {
            name = aName;
            index = anIndex;
            id = anId;
        }

        #endregion

        #region Public

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public AlfaNavigationStepType Type
        {
            get { return type; }
            set { type = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public override string ToString()
        {
            // Gives for example "Name = Start Index = 0 Id = s1 Type WorkStep"; Enum.GetName
            // supplies the name of the type's enum member.
            string s = string.Format("Name = {0} Index = {1} Id = {2} Type {3}", 
                name, index, id, 
                Enum.GetName(typeof(AlfaNavigationStepType), type));
            
            return s;
        }

        #endregion
    }

    public class AlfaNavigationStepArray : AlfaObjectArray
    {
        #region Construction

        public AlfaNavigationStepArray() : base(4)
        { }
        
        public AlfaNavigationStepArray(int aSize)
            : base(aSize)
        {}

        #endregion

        public AlfaNavigationStep this[int index]
        {
            // The base list is viewed as an ArrayList and each element is cast back; an element of
            // another type makes the getter throw InvalidCastException.
            get { return (AlfaNavigationStep)((ArrayList)this)[index]; }
            set { ((ArrayList)this)[index] = value; }
        }
        
        public AlfaStrArray GetNames()
        {
            AlfaStrArray arr = new AlfaStrArray();
            
            // Names come out in list order, one per step.
            for(int i = 0; i < Count; i++)
                arr.Add(this[i].Name);
            
            return arr;
        }

        #region IsBeforeBookmark
        /// <summary>
        /// Returns true if the navigation step is before one of the bookmarks
        /// </summary>
        public bool IsStepBeforeBookMark(AlfaNavigationStep aStep)
        {
            if (aStep.Type == AlfaNavigationStepType.Bookmark) return true;
            
            // Scans from the step's own position to the end, so a bookmark anywhere after the
            // step, or the step itself, yields true.
            for (int i = IndexOf(aStep); i < Count; i++)
            {
                if (this[i].Type == AlfaNavigationStepType.Bookmark) return true;
            }

            return false;
        }
        #endregion
    }
}
