/*
 * Small types for document handling: a search pattern with a case option that compares by value,
 * and per-user-group rights held in a typed array with lookup helpers.
 */
using System;
using QuanoLix;
#nullable disable

namespace AlfaCore
{
    /// <summary>
    /// Fixed once built. Two patterns are equal when both text and case flag match, and GetHashCode
    /// agrees with that, treating a null pattern like an empty one, so instances can serve as
    /// dictionary keys.
    /// </summary>
    [Serializable]
    public class DocSearchPattern
    {
        private bool bMatchCase = false;
        private string pattern = "";

        public DocSearchPattern(string aPattern, bool matchCase)
        {
            pattern = aPattern;
            bMatchCase = matchCase;
        }

        public string Pattern
        {
            get { return pattern; }
        }

        public bool MatchCase
        {
            get { return bMatchCase; }
        }

        public override bool Equals(object obj)
        {
            DocSearchPattern asp = obj as DocSearchPattern;
            if (asp == null)
                return false;
            return pattern == asp.pattern && bMatchCase == asp.bMatchCase;
        }

        public override int GetHashCode()
        {
            return (pattern ?? "").GetHashCode() ^ bMatchCase.GetHashCode();
        }

    }


    /// <summary>
    /// Pairs a user group reference with the rights granted to it; the default constructor gives an
    /// empty reference with all rights.
    /// </summary>
    public class IDocUserRights
    {
        private AlfaReference userGroup = AlfaReference.Empty;
        private IDocRights rights = IDocRights.All;
        public IDocUserRights() { }
        public IDocUserRights(AlfaReference aUserGroup, IDocRights aRights)
        {
            userGroup = aUserGroup;
            rights = aRights;
        }

        public AlfaReference UserGroup
        {
            get { return userGroup; }
            set { userGroup = value; }
        }

        public IDocRights Rights
        {
            get { return rights; }
            set { rights = value; }
        }
    }

    public class IDocUserRightsArray : AlfaObjectArray
    {
        public IDocUserRightsArray() : base(4) { }
        public IDocUserRightsArray(int aSize) : base(aSize) { }
        public new IDocUserRights this[int index]
        {
            get { return (IDocUserRights)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Returns the first entry whose group equals aRef, or null when none does.
        /// </summary>
        public IDocUserRights FindByUserGroup(AlfaReference aRef)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].UserGroup.Equals(aRef))
                    return this[i];
            return null;
        }

        /// <summary>
        /// Scans this array in order and returns the first entry whose group appears in aRefs. When
        /// several listed groups match, the entry order here decides which rights apply, not the
        /// order of aRefs.
        /// </summary>
        public IDocUserRights FindByUserGroups(AlfaRefArray aRefs)
        {
            for (int i = 0; i < Count; i++)
                if (aRefs.Contains(this[i].UserGroup))
                    return this[i];
            return null;
        }

        /// <summary>
        /// Static so it can be called with a null array; null and zero entries both count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(IDocUserRightsArray anArray)
        {
            if (anArray == null || anArray.Count == 0)
                return true;
            return false;
        }
    }
}
