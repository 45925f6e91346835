/*
 * Builds JSON objects as name-to-value dictionaries. A value can be a scalar, a List<object>, a
 * nested object or a JsonGenericObjectArray, and FindById searches the nesting for an ID.
 */
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using Newtonsoft.Json;

namespace AlfaCore {
    public class JsonGenericObject : Dictionary<string, object> {
        /// <summary>
        /// Kept out of serialized output.
        /// </summary>
        [JsonIgnore]
        public string ID = "";

        public override string ToString() {
            return this.ID;
        }

        /// <summary>
        /// The hash depends only on ID, and Equals is not overridden.
        /// </summary>
        public override int GetHashCode() {
            return this.ID.GetHashCode();
        }

        /// <summary>
        /// Adds a new name, appends to a list value, and otherwise replaces the old value. Repeated
        /// values for one name collect only after CreateValueArray has made a list.
        /// </summary>
        public void AddValue(string aName, object obj) {
            if (!this.ContainsKey(aName)) {
                Add(aName, obj);
            } else {
                if (this[aName] is List<object> list) {
                    list.Add(obj);
                } else {
                    this[aName] = obj;
                }
            }
        }

        /// <summary>
        /// Returns the existing list, or stores a new empty one. Any non-list value under that name
        /// is discarded.
        /// </summary>
        public List<object> CreateValueArray(string aName) {
            List<object> list = null;
            if (this.ContainsKey(aName)) {
                list = this[aName] as List<object>;
            }
            if (list == null) {
                list = new List<object>();
                this[aName] = list;
            }
            return list;
        }

        public JsonGenericObjectArray CreateObjectArray(string aName) {
            JsonGenericObjectArray objs = null;
            if (this.ContainsKey(aName)) {
                objs = this[aName] as JsonGenericObjectArray;
            }
            if (objs == null) {
                objs = new JsonGenericObjectArray();
                this[aName] = objs;
            }
            return objs;
        }

        /// <summary>
        /// Checks this object, then the IDs of direct child objects without searching below them,
        /// and then recurses fully through child arrays.
        /// </summary>
        public JsonGenericObject FindById(string id) {
            if (this.ID == id) {
                return this;
            }
            var children = this.GetEnumerator();
            while (children.MoveNext()) {
                if (children.Current.Value is JsonGenericObject ch) {
                    if (ch.ID == id) {
                        return ch;
                    }
                } else if (children.Current.Value is JsonGenericObjectArray chArray) { 
                    var child = chArray.FindById(id);
                    if (child != null) {
                        return child;
                    }
                }
            }
            return null;
        }

        public string ToJson() {
            return JsonUtils.SerializeObject(this, true, false);
            
        }

    }


    public class JsonGenericObjectArray : List<JsonGenericObject> {

        /// <summary>
        /// Searches the elements in list order and returns the first match.
        /// </summary>
        public JsonGenericObject FindById(string id) {
            for (int i = 0; i < this.Count; i++) {
                var res = this[i].FindById(id);
                if (res != null) {
                    return res;
                }
            }
            return null;
        }
    }
}
