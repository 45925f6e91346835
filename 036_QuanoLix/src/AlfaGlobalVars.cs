/*
 * Keeps a named, time-stamped set of variables that can be chained to a parent, forming scopes
 * where a lookup by name falls through to the enclosing set when the key is missing here. Children
 * are created from a parent with CreateNext, and sets compare by their Time value.
 */
using System;
using System.Collections.Specialized;

namespace QuanoLix
{
	public class AlfaGlobalVars : NameObjectCollectionBase,IComparable
	{
		private AlfaGlobalVars parent = null;
        private string name = "";
        private DateTime time = DateTime.MinValue;

        public AlfaGlobalVars(string aName)
		{
            name = aName;
        }
        
        public AlfaGlobalVars Parent { get {return parent;}}
		public string Name { get { return name; } }
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public AlfaGlobalVars CreateNext(string aName) 
        {
            AlfaGlobalVars child = new AlfaGlobalVars(aName);
            child.parent = this;
            return child;
        }

        public int CompareTo(object anObj)
        {
            AlfaGlobalVars other = anObj as AlfaGlobalVars;
            return time.CompareTo(other.time);
        }

        public object this[int index]
		{
			get { return BaseGet(index) ; }
		}
		public object this[string key] 
		{
			set { BaseSet(key, value) ; }
			// Both a missing key and a key stored with null fall through to the parent,
			// recursively up the chain; the int indexer never looks at the parent.
			get 
			{ 
				object obj;
				obj = BaseGet(key);
				if (obj == null && parent != null) return parent[key];
				return obj;
			}
		}

		public string[] AllKeys{get{return BaseGetAllKeys();}}
		public Array AllValues{get{return BaseGetAllValues();}}
		public string[] AllStringValues{get{return (string[])BaseGetAllValues(Type.GetType("System.String"));}}
		public bool HasKeys{get{return BaseHasKeys();}}
		public void Remove(string key){BaseRemove(key);}
		public void Remove(int index){BaseRemoveAt(index);}
		public void Clear(){BaseClear();}
        public void Remove(string aKey, bool bRemoveFromParents)
        {
            Remove(aKey);
            // Removal walks up every ancestor, so the name disappears from the whole chain, not
            // only from this set.
            if (bRemoveFromParents && parent != null) parent.Remove(aKey, bRemoveFromParents);
        }

        public void Set(AlfaGlobalVars aGlobals)
        {
            Clear();
            if (aGlobals == null) return;
            // Only keys stored directly in aGlobals are copied, but each value is read through its
            // indexer, so a null value there is replaced by its nearest ancestor's value; this
            // set's own parent stays unchanged.
            string[] aKeys = aGlobals.AllKeys;
            for (int i = 0; i < aKeys.Length; i++)
                this[aKeys[i]] = aGlobals[aKeys[i]];

        }

    }
}
