/*
 * Base for view-scheme item collections. It keeps entries in a protected Hashtable that derived
 * collections fill, and itself offers only Clear and Count.
 */
using System.Collections;
using System;
using System.Text.Json.Serialization;

namespace QuanoLix
{
    [Serializable]
    public class AlfaViewSchemeItemCollectionBase
    {
        protected System.Collections.Hashtable hash = new Hashtable();

        public AlfaViewSchemeItemCollectionBase()
        {
        }
        public void Clear()
        {
            hash.Clear();
        }

        public int Count
        {
            // Counts hashtable entries, so each key is counted once.
            get{return hash.Count;}
        }

    } // class TorlafenViewSchemeItemCollectionBase
}
