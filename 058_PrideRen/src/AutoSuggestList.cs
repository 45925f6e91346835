/*
 * Holds one list of suggestion items as an object array that stays null until filled. A null array
 * and an empty array both count as empty everywhere, except in the indexer, which throws on null.
 * Lookups match by each item's ToString. The virtual fill, fetch and create hooks do nothing here,
 * except FetchNew, which drops the items. They are the points where a derived list supplies its
 * content.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public class AutoSuggestList : IEnumerable<object>
    {
        /// <summary>
        /// One shared instance whose item array is never filled by this class, so it enumerates
        /// nothing and has a Count of 0.
        /// </summary>
        public static AutoSuggestList Empty { get; } = new AutoSuggestList();

        /// <summary>
        /// Backing items; null means no content, and every reader here checks for null before using
        /// the array.
        /// </summary>
        protected object[] listSource;

        public AutoSuggestList()
        {
        }

        public AlfaRefArray SelectedValues = new AlfaRefArray();
        public AlfaReference BaseReference = AlfaReference.Empty;
        public AlfaReference ContextReference = AlfaReference.Empty;

        public void Clear()
        {
            listSource = null;
        }
        public bool IsEmpty()
        {
            return listSource == null || listSource.Length == 0;
        }
        public bool Contains(string aText)
        {
            if (listSource == null) {
                return false;
            }
            for (int i = 0; i < listSource.Length; i++) {
                // Ordinal string equality on each item's ToString; a null item in the array would
                // throw here.
                if (aText == listSource[i].ToString()) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the position of the first item whose text matches, or -1 when nothing matches or
        /// no items are loaded.
        /// </summary>
        public int IndexOf(string aText)
        {
            if (listSource == null) {
                return -1;
            }
            for (int i = 0; i < listSource.Length; i++) {
                if (aText == listSource[i].ToString()) {
                    return i;
                }
            }
            return -1;
        }

        public virtual void CreateNewContent(string fromText)
        {
        }

        public virtual void CreateNewContent(Dictionary<string, string> inputParams)
        {
        }

        /// <summary>
        /// The base version only discards the current items; Count then reads 0.
        /// </summary>
        public virtual void FetchNew(AlfaReference fromId)
        {
            listSource = null;
        }

        public virtual bool IsQueryBased => true;

        public virtual IEnumerable<object> AllSuggestions => Enumerable.Empty<object>();        

        /// <summary>
        /// Yields nothing for a null array instead of throwing.
        /// </summary>
        public IEnumerator<object> GetEnumerator()
        {
            if (listSource == null) {
                yield break;
            }
            foreach (var item in listSource) {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            if (listSource == null) {
                return Enumerable.Empty<object>().GetEnumerator();
            }
            return listSource.GetEnumerator();
        }

        public int Count
        {
            get {
                if (listSource != null) {
                    return listSource.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// Unlike enumeration and Count, this throws when no items are loaded; an index outside the
        /// array throws the array's own range exception.
        /// </summary>
        public object this[int index]
        {
            get {
                if (listSource == null) {
                    throw new PrideRenException(Tr.Translate("AutoSuggestList: listSource is null"));
                }
                return listSource[index];
            }
        }

        public virtual void FillData(string fromText)
        {
        }
        public virtual void FillData(IEnumerable<AlfaReference> objRef)
        {
        }
    }
}
