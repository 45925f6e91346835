/*
 * Turns JSON text, parsed with Newtonsoft.Json, into a tree of AlfaJsonObject nodes. A property
 * with a scalar value becomes a string attribute and, when it has a value, a typed AlfaValue; a
 * nested object becomes a child node named after its property; objects inside an array become
 * children named after the array's property and are also grouped in Arrays.
 * AlfaJsonObjectArray.ReadJson is the entry point: it parses under the en-GB culture, builds one
 * top-level node per root object, or per object in a root array, and then sets each top-level
 * node's Operation from its "_operation" attribute. Reading recurses through ReadFromJObject,
 * ReadFromJToken, ReadFromJArray and ReadFromJProperty.
 */
using System;
using System.Collections.Generic;
using MibeNor;
using Microsoft.Bot.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;

namespace AlfaCore.Rest.v1
{
    public class AlfaJsonObject : QuanoLix.IAlfaJsonSerializable
    {
        string name = "";
        private AlfaClass alfaClass;
        private Hashtable alfaProps;
        /// <summary>
        /// Keyed like Attributes; a JSON null gets an empty string in Attributes and no entry here,
        /// and a token type ReadValue does not map is stored as null.
        /// </summary>
        public Dictionary<string, AlfaValue> TypedAttributes = new Dictionary<string, AlfaValue>();

        /// <summary>
        /// Assigning through the indexer replaces the value, so a repeated name keeps the last one;
        /// the array "ids": [1, 2] leaves attributes["ids"] as "2".
        /// </summary>
        NameValueCollection attributes = new NameValueCollection();
        List<AlfaJsonObject> children = new List<AlfaJsonObject>();
        /// <summary>
        /// Stays Create unless ReadJson finds a recognized "_operation" on a top-level node.
        /// </summary>
        RestOperation operation = RestOperation.Create;

        /// <summary>
        /// Maps an array's property name to the objects found in that array; AddToArray is its only
        /// writer here.
        /// </summary>
        public Dictionary<string, List<AlfaJsonObject>> Arrays = new Dictionary<string, List<AlfaJsonObject>>();
        public QuanoLix.AlfaReference Reference { get; set; } = null;
        /// <summary>
        /// Set only on nodes built from array elements, and empty on all other nodes.
        /// </summary>
        public string ArrayName = "";

        public AlfaJsonObject()
        {

        }
        public AlfaJsonObject(string aName)
        {
            name = aName;
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public NameValueCollection Attributes
        {
            get { return attributes; }
        }
        public List<AlfaJsonObject> Children
        {
            get { return children; }
        }
        /// <summary>
        /// Groups by anObj.ArrayName and creates the list on first use, so ArrayName must already
        /// be set when this is called, as ReadFromJArray does.
        /// </summary>
        public void AddToArray(AlfaJsonObject anObj)
        {
            List<AlfaJsonObject> array;
            if (!Arrays.ContainsKey(anObj.ArrayName))
            {
                array = new List<AlfaJsonObject>();
                Arrays.Add(anObj.ArrayName, array);
            }
            else
            {
                array = Arrays[anObj.ArrayName];
            }
            array.Add(anObj);
        }
        public AlfaClass Class
        {
            get { return alfaClass; }
            set { alfaClass = value; }
        }
        public Hashtable Properties
        {
            get { return alfaProps; }
            set { alfaProps = value; }
        }
        public RestOperation Operation
        {
            get
            {
                return operation;
            }
            set
            {
                operation = value;
            }
        }

        /// <summary>
        /// Every element is stored under the array's own name, and nested arrays recurse with the
        /// same name, so "m": [[{...}]] yields a child named "m". Each object element is added both
        /// to children and to Arrays.
        /// </summary>
        public void ReadFromJArray(string aName, JArray array)
        {
            for (int i = 0; i < array.Count; i++)
            {
                JToken token = array[i];
                if (token is JArray)
                {
                    ReadFromJArray(aName, (JArray)token);
                }
                if (token is JObject)
                {
                    AlfaJsonObject aChild = new AlfaJsonObject(aName);
                    aChild.ReadFromJObject((JObject)token);
                    children.Add(aChild);
                    aChild.ArrayName = aName;
                    AddToArray(aChild);
                }
                else if (token is JProperty)
                {
                    ReadFromJProperty((JProperty)token);
                }
                else if (token is JValue)
                {
                    JValue val = token as JValue;
                    // A JSON null has a null Value, so it is stored as an empty string with no
                    // typed entry.
                    if (val.Value != null)
                    {
                        attributes[aName] = val.Value.ToString();
                        TypedAttributes[aName] = ReadValue(val.Type, val.Value);
                    }
                    else
                    {
                        attributes[aName] = "";
                    }
                }
            }
        }
        /// <summary>
        /// Maps a JSON token type to a typed AlfaValue and returns null for Undefined, Null and
        /// every type without a case. A TimeSpan is kept as its string form.
        /// </summary>
        private AlfaValue ReadValue(Newtonsoft.Json.Linq.JTokenType aType, object aVal)
        {
            AlfaValue val = null;
            switch (aType)
            {
                case Newtonsoft.Json.Linq.JTokenType.Boolean:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.Boolean);
                    val.Set(aVal);
                    break;
                case Newtonsoft.Json.Linq.JTokenType.Date:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.DateTime);
                    val.Set(aVal);
                    break;
                case Newtonsoft.Json.Linq.JTokenType.Float:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.Real);
                    val.Set(aVal);
                    break;
                case Newtonsoft.Json.Linq.JTokenType.Integer:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.Integer);
                    int intVal;
                    // Integers go through int.TryParse on the text, so a value outside the int
                    // range, such as 3000000000, fails and the value is left as MakeValue created
                    // it.
                    if (int.TryParse(aVal.ToString(), out intVal))
                    {
                        val.Set(intVal);
                    }
                    break;
                case Newtonsoft.Json.Linq.JTokenType.String:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.String);
                    val.Set(aVal);
                    break;
                case Newtonsoft.Json.Linq.JTokenType.TimeSpan:
                    val = AlfaValue.MakeValue(QuanoLix.AlfaValueType.String);
                    val.Set(aVal.ToString());
                    break;
                case Newtonsoft.Json.Linq.JTokenType.Undefined:
                    break;
                case Newtonsoft.Json.Linq.JTokenType.Null:
                    break;
                default:
                    break;
            }
            return val;
        }
        /// <summary>
        /// Visits the properties in document order, and each one is handled by ReadFromJToken under
        /// its property name.
        /// </summary>
        public void ReadFromJObject(JObject jObj)
        {
            IEnumerator<KeyValuePair<string, JToken>> iter = jObj.GetEnumerator();
            while (iter.MoveNext())
            {
                KeyValuePair<string, JToken> pair = iter.Current;
                string aName = pair.Key;
                JToken token = pair.Value;
                ReadFromJToken(aName, token);
            }

        }
        /// <summary>
        /// Dispatches on the token's kind: an object becomes a named child, an array is read
        /// element by element under the same name, and a scalar becomes an attribute.
        /// </summary>
        void ReadFromJToken(string aName, JToken aToken)
        {
            if (aToken is JObject)
            {
                AlfaJsonObject aChild = new AlfaJsonObject(aName);
                aChild.ReadFromJObject((JObject)aToken);
                children.Add(aChild);
            }
            else if (aToken is JArray)
            {
                JArray array = aToken as JArray;
                this.ReadFromJArray(aName, array);
            }
            else if (aToken is JProperty)
            {
                JProperty prop = aToken as JProperty;
                ReadFromJProperty(prop);
            }
            else if (aToken is JValue)
            {
                JValue val = aToken as JValue;
                if (val.Value != null)
                {
                    attributes[aName] = val.Value.ToString();
                    TypedAttributes[aName] = ReadValue(val.Type, val.Value);
                }
                else
                {
                    attributes[aName] = "";
                }
            }
        }
        /// <summary>
        /// Works like ReadFromJToken but takes the name from the property itself, and everything
        /// that is neither an object nor an array goes through the attribute branch.
        /// </summary>
        public void ReadFromJProperty(JProperty aProp)
        {
            if (aProp.Value is JObject)
            {
                AlfaJsonObject aChild = new AlfaJsonObject(aProp.Name);
                aChild.ReadFromJObject((JObject)aProp.Value);
                children.Add(aChild);
            }
            else if (aProp.Value is JArray)
            {
                JArray array = aProp.Value as JArray;
                this.ReadFromJArray(aProp.Name, array);
            }
            else
            {
                attributes[aProp.Name] = aProp.Value.ToString();
                TypedAttributes[aProp.Name] = ReadValue(aProp.Type, aProp.Value);
            }
        }
        /// <summary>
        /// Searches direct children only, ignoring case under the invariant culture, and returns
        /// the first match or null.
        /// </summary>
        public AlfaJsonObject FindFirstChild(string aName)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return children[i];
                }
            }
            return null;
        }

        public void WriteJson(QuanoLix.AlfaJsonWriter aWriter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads up to the end of the current object, then always throws NotSupportedException.
        /// </summary>
        public void ReadJson(QuanoLix.AlfaJsonReader aReader)
        {
            while (aReader.Read() && !aReader.IsObjectEnd)
            {
                if (aReader.IsProperty)
                {
                    String strVal = aReader.Value.ToString();
                }

            }
            throw new NotSupportedException();
        }

    }
    public class AlfaJsonObjectArray : QuanoLix.AlfaObjectArray
    {
        public AlfaJsonObjectArray() : base(4)
        {
        }
        public AlfaJsonObjectArray(int aSize) : base(aSize)
        {
        }
        /// <summary>
        /// Casts the stored element, so an element that is not an AlfaJsonObject throws
        /// InvalidCastException.
        /// </summary>
        public new AlfaJsonObject this[int index]
        {
            get
            {
                return (AlfaJsonObject)((ArrayList)this)[index];
            }
            set
            {
                ((ArrayList)this)[index] = value;
            }
        }
        /// <summary>
        /// Matches names while ignoring case; top-level nodes from ReadJson have an empty Name, so
        /// FindByName("") returns the first of them.
        /// </summary>
        public AlfaJsonObject FindByName(string aName)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return this[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true only when the root is a JSON array; non-object elements of that array are
        /// skipped, and a scalar root adds nothing and returns false. New nodes are appended to any
        /// existing contents, and the operation pass runs over every item.
        /// </summary>
        public bool ReadJson(string anJson)
        {
            CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
            bool isArray = false;
            try
            {
                // Parsed values are turned into strings under this culture; an en-GB DateTime, for
                // example, becomes a "dd/MM/yyyy HH:mm:ss" attribute. The finally block restores
                // the thread's culture even when parsing throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                var des = JsonConvert.DeserializeObject(anJson);
                if (des is JObject)
                {
                    var obj = des as JObject;
                    AlfaJsonObject alfaObj = new AlfaJsonObject();
                    Add(alfaObj);
                    alfaObj.ReadFromJObject(obj);
                }
                else if (des is JArray)
                {
                    isArray = true;
                    var arr = des as JArray;
                    for (int i = 0; i < arr.Count; i++)
                    {
                        if (arr[i] is JObject)
                        {
                            AlfaJsonObject alfaObj = new AlfaJsonObject();
                            alfaObj.ReadFromJObject((JObject)arr[i]);
                            Add(alfaObj);
                        }
                    }
                }
                for (int i = 0; i < Count; i++)
                {
                    AlfaJsonObject aObj = this[i];
                    // Only a scalar "_operation" on a top-level node is read, and it is matched
                    // without regard to case; a missing or unrecognized value leaves Operation
                    // unchanged, and nested nodes are never checked.
                    string anOp = aObj.Attributes["_operation"];
                    if (!String.IsNullOrEmpty(anOp) && anOp.Equals("delete", StringComparison.InvariantCultureIgnoreCase))
                    {
                        aObj.Operation = RestOperation.Delete;
                    }
                    else if (!String.IsNullOrEmpty(anOp) && anOp.Equals("update", StringComparison.InvariantCultureIgnoreCase))
                    {
                        aObj.Operation = RestOperation.Update;
                    }
                    else if (!String.IsNullOrEmpty(anOp) && anOp.Equals("create", StringComparison.InvariantCultureIgnoreCase))
                    {
                        aObj.Operation = RestOperation.Create;
                    }
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
            return isArray;
        }
    }
}
