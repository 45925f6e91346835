/*
 * Converts between JSON and a flat AlfaDataSet in which every row names an object by ObjID, points
 * to its owner by ParentObjID and ParentPropName, names one property by PropName, flags lists with
 * PropIsList and fills at most one typed value column. ReadGenericDataSet parses a JSON string and
 * walks it recursively through ReadFromJObject, ReadFromJToken, ReadFromJProperty and
 * ReadFromJArray. These share one object counter passed by ref and write rows through AddRow,
 * ReadValue and PutValue. WriteGenericDataSet rebuilds JsonGenericObject trees from such rows,
 * with GetValue choosing each row's value. WriteDataSet is separate and copies any data set cell
 * by cell into a JsonDataSet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore
{
    public class JsonGenericUtils
    {
        #region Ser/de Generic
        /// <summary>
        /// Rows are read in order, so the rows of a root object (blank ParentObjID and
        /// ParentPropName) must be contiguous: a root row whose ObjID differs from the current root
        /// starts a new entry in the result. The first kept row must be a root row, because
        /// parentObj is dereferenced without a null check. A child's rows must come after the row
        /// that gives its parent the property they attach to.
        /// </summary>
        public static List<JsonGenericObject> WriteGenericDataSet(AlfaDataSet ds)
        {
            List<JsonGenericObject> objList = new List<JsonGenericObject>();
            int iRow = 0;
            JsonGenericObject parentObj = null;
            while(iRow < ds.Count)
            {
                AlfaDataSetRow dsRow = ds[iRow];
                // Column indexes are looked up again on every row, so a missing column throws only
                // once a row gets that far, and an empty data set returns an empty list without
                // any check.
                int colIndex = ds.GetColIndex("ObjID");
                if(colIndex < 0)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("Column ObjID not found"));
                }
                string id = dsRow.GetString(colIndex, true);
                if(string.IsNullOrWhiteSpace(id))
                {
                    iRow++;
                    continue;
                }
                colIndex = ds.GetColIndex("PropName");
                if(colIndex < 0)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("Column PropName not found"));
                }
                string propName = dsRow.GetString(colIndex, true);
                if(string.IsNullOrWhiteSpace(propName))
                {
                    iRow++;
                    continue;
                }
                colIndex = ds.GetColIndex("PropIsList");
                if (colIndex < 0)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("Column PropIsList not found"));
                }
                bool propIsList = dsRow.GetBool(colIndex);
                colIndex = ds.GetColIndex("ParentObjID");
                if (colIndex < 0)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("Column ParentObjID not found"));
                }
                string parentObjID = dsRow.GetString(colIndex, true);
                colIndex = ds.GetColIndex("ParentPropName");
                if (colIndex < 0)
                {
                    throw new QuanoLix.AlfaSolutionException(Tr.Translate("Column ParentPropName not found"));
                }
                string parentPropName = dsRow.GetString(colIndex, true);
                if(string.IsNullOrWhiteSpace(parentObjID) && string.IsNullOrWhiteSpace(parentPropName))
                {
                    if(parentObj == null || parentObj.ID != id)
                    {
                        parentObj = new JsonGenericObject();
                        parentObj.ID = id;
                        objList.Add(parentObj);
                    }
                }
                object val = GetValue(ds, dsRow);
                bool hasValue = val != null;
                JsonGenericObject obj = null;
                obj = parentObj.FindById(id);
                if(obj == null)
                {
                    obj = new JsonGenericObject()
                    {
                        ID = id
                    };
                    // A new object is attached only when its parent is found and the parent's
                    // ParentPropName property already holds an object array, which it is appended
                    // to, or a single object or a List<object>, which go through AddValue.
                    JsonGenericObject parentObject = parentObj.FindById(parentObjID);
                    if(parentObject != null)
                    {
                        object parentObjValue = parentObject[parentPropName];
                        JsonGenericObjectArray objectArray = parentObjValue as JsonGenericObjectArray;
                        if(objectArray != null)
                        {
                            objectArray.Add(obj);
                        }
                        else if(parentObjValue is JsonGenericObject || parentObjValue is List<object>)
                        {
                            parentObject.AddValue(parentPropName, obj);
                        }
                    }
                }
                // The four cases depend on hasValue and propIsList. A value on a plain property is
                // set directly, a list row without a value makes an object array, and a list row
                // with a value makes a value array and adds the value. A plain row without a value
                // makes a placeholder object named after the property, which later rows attach to
                // through ParentObjID and ParentPropName. The single & evaluates both bool
                // operands and gives the same result as &&.
                if(hasValue && !propIsList)
                {
                    obj.AddValue(propName, val);
                }
                else if(!hasValue & propIsList)
                {
                    obj.CreateObjectArray(propName);
                }
                else if(hasValue & propIsList)
                {
                    obj.CreateValueArray(propName);
                    obj.AddValue(propName, val);
                }
                else
                {
                    obj.AddValue(propName, new JsonGenericObject() { ID = propName });
                }
                iRow++;
            }
            return objList;
        }

        /// <summary>
        /// Value columns are tried in a fixed order (text, integer, float, date, boolean), and the
        /// first usable one wins, so a row holding both text and an integer returns the text.
        /// Whitespace-only text counts as empty, while int.MinValue and double.MinValue count as no
        /// number, so the integer -2147483648 is never returned as a value. Date and boolean are
        /// parsed from their string form. Returns null when no column is present or usable.
        /// </summary>
        protected static object GetValue(AlfaDataSet ds, AlfaDataSetRow row)
        {
            if(ds.Columns.Contains("ValueText"))
            {
                string sVal = row.GetString(ds.GetColIndex("ValueText"), true);
                if(!string.IsNullOrWhiteSpace(sVal))
                {
                    return sVal;
                }
            }
            if(ds.Columns.Contains("ValueInteger"))
            {
                int iVal = row.GetInt(ds.GetColIndex("ValueInteger"));
                if(iVal != int.MinValue)
                {
                    return iVal;
                }
            }
            if(ds.Columns.Contains("ValueFloat"))
            {
                double dVal = row.GetValueAsDoubleSafe(ds.GetColIndex("ValueFloat"));
                if(dVal != double.MinValue)
                {
                    return dVal;
                }
            }
            if(ds.Columns.Contains("ValueDate"))
            {
                string sVal = row.GetString(ds.GetColIndex("ValueDate"), true);
                DateTime date;
                if(DateTime.TryParse(sVal, out date))
                {
                    return date;
                }
            }
            if(ds.Columns.Contains("ValueBoolean"))
            {
                string sVal = row.GetString(ds.GetColIndex("ValueBoolean"), true);
                bool bVal;
                if(bool.TryParse(sVal, out bVal))
                {
                    return bVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the value into the one column matching its type. Any type not listed, such as the
        /// Time values ReadValue makes from TimeSpan tokens, leaves every value column empty.
        /// </summary>
        protected static void PutValue(AlfaDataSet ds, AlfaDataSetRow row, AlfaValue aVal)
        {
            switch(aVal.Type)
            {
                case QuanoLix.AlfaValueType.Boolean:
                    row.Values[ds.GetColIndex("ValueBoolean")].Set(aVal);
                    break;
                case QuanoLix.AlfaValueType.DateTime:
                    row.Values[ds.GetColIndex("ValueDate")].Set(aVal);
                    break;
                case QuanoLix.AlfaValueType.Real:
                    row.Values[ds.GetColIndex("ValueFloat")].Set(aVal);
                    break;
                case QuanoLix.AlfaValueType.Integer:
                    row.Values[ds.GetColIndex("ValueInteger")].Set(aVal);
                    break;
                case QuanoLix.AlfaValueType.Text:
                    row.Values[ds.GetColIndex("ValueText")].Set(aVal);
                    break;
            }
        }
        #endregion
        #region Ser/de DataSet
        /// <summary>
        /// Each row becomes a JsonDataSetRow whose ID is its Reference string. Each column becomes
        /// a named entry with the cell's value type and raw Datum, in the data set's column order.
        /// </summary>
        public static JsonDataSet WriteDataSet(AlfaDataSet ds)
        {
            JsonDataSet jsonDs = new JsonDataSet();
            foreach(string col in ds.Columns)
            {
                jsonDs.Columns.Add(col);
            }
            for(int iRow = 0; iRow < ds.Rows.Count;  iRow ++)
            {
                AlfaDataSetRow dsRow = ds.Rows[iRow];
                var jsonDsRow = new JsonDataSetRow()
                {
                    ID = dsRow.Reference.ToString()
                };
                jsonDs.Rows.Add(jsonDsRow);
                foreach(string col in ds.Columns)
                {
                    AlfaValue aVal = ds.GetValue(iRow, col);
                    var jsonDsVal = new JsonDataSetVaiue()
                    {
                        Name = col,
                        Type = aVal.Type,
                        Value = aVal.Datum
                    };
                    jsonDsRow.Add(col, jsonDsVal);
                }
            }
            return jsonDs;
        }
        #endregion
        #region Ser from json string
        /// <summary>
        /// The root must be a JSON object or array; any other JSON gives a data set with the
        /// columns and no rows. A root object gets ObjID 1, and array items get their 1-based
        /// position counted over all items, so in [5, {}] the object becomes 2. iObjCount is shared
        /// by the whole parse, so nested IDs stay unique across items: the first nested object in
        /// item 1 gets 1.1, and the next one, even in item 2, gets 2.2.
        /// </summary>
        public static AlfaDataSet ReadGenericDataSet(string json)
        {
            AlfaDataSet ds = new AlfaDataSet();
            ds.AddColumn("ObjID", AlfaValueType.String, false);
            ds.AddColumn("ParentObjID", AlfaValueType.String, false);
            ds.AddColumn("ParentPropName", AlfaValueType.String, false);
            ds.AddColumn("PropName", AlfaValueType.String, false);
            ds.AddColumn("PropIsList", AlfaValueType.Boolean, false);
            ds.AddColumn("ValueInteger", AlfaValueType.Integer, false);
            ds.AddColumn("ValueFloat", AlfaValueType.Real, false);
            ds.AddColumn("ValueDate", AlfaValueType.Date, false);
            ds.AddColumn("ValueText", AlfaValueType.String, false);
            ds.AddColumn("ValueBoolean", AlfaValueType.Boolean, false);
            ds.CreateDefaultInfo();
            // Malformed JSON makes JsonConvert.DeserializeObject throw before any row is added.
            var o = JsonConvert.DeserializeObject(json);
            int iObjCount = 0;
            if(o is JObject)
            {
                JObject anObj = o as JObject;
                // Empty parent columns mark these rows as root rows, which WriteGenericDataSet
                // uses to start a new root object.
                ReadFromJObject(ds, anObj, "1", "", "", ref iObjCount);
            }
            else if(o is JArray)
            {
                JArray anArr = o as JArray;
                for(int iArrVal = 0; iArrVal < anArr.Count; iArrVal ++)
                {
                    JObject jObj = anArr[iArrVal] as JObject;
                    if(jObj != null)
                    {
                        ReadFromJObject(ds, jObj, ((iArrVal + 1).ToString()), "", "", ref iObjCount);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Every property is handed on with the object's own IDs, so all its rows share ObjID,
        /// ParentObjID and ParentPropName and differ only in PropName.
        /// </summary>
        private static void ReadFromJObject(AlfaDataSet ds, JObject anObj, string objID, string parentID, string parentPropName, ref int iObjCount)
        {
            foreach(KeyValuePair<string, JToken> item in anObj)
            {
                string propName = item.Key;
                JToken val = item.Value;
                ReadFromJToken(ds, val, objID, parentID, parentPropName, propName, ref iObjCount);
            }
        }

        /// <summary>
        /// For a nested object, the counter is incremented before the child ID is built. One
        /// valueless row then records the property on the owner, and the child's properties are
        /// written under the new ID with the owner as parent. Example: {"a":1,"b":{"c":"x"}} gives
        /// (ObjID 1, PropName a, ValueInteger 1), (ObjID 1, PropName b, no value) and (ObjID 1.1,
        /// ParentObjID 1, ParentPropName b, PropName c, ValueText x).
        /// </summary>
        private static void ReadFromJToken(AlfaDataSet ds, JToken aToken, string objID, string parentID, string parentPropName, string propName, ref int iObjCount)
        {
            JObject jObj = aToken as JObject;
            if(jObj != null)
            {
                string id = $"{objID}.{iObjCount += 1}";
                AddRow(ds, objID, parentID, parentPropName, propName);
                ReadFromJObject(ds, jObj, id, objID, propName, ref iObjCount);
                return;
            }
            JArray jArr = aToken as JArray;
            if(jArr != null)
            {
                ReadFromJArray(ds, jArr, objID, parentID, parentPropName, propName, ref iObjCount);
                return;
            }
            JProperty jProp = aToken as JProperty;
            if(jProp != null)
            {
                ReadFromJProperty(ds, jProp, objID, parentID, parentPropName, jProp.Name, ref iObjCount);
                return;
            }
            JValue jVal = aToken as JValue;
            if(jVal != null)
            {
                // Every scalar gets a row even when ReadValue returns null or an undefined value,
                // as for JSON null; no value column is filled then, so WriteGenericDataSet turns
                // the row into a placeholder object.
                AlfaDataSetRow dsRow = AddRow(ds, objID, parentID, parentPropName, propName);
                AlfaValue aVal = ReadValue(jVal.Type, jVal.Value);
                if(aVal != null && aVal.Defined())
                {
                    PutValue(ds, dsRow, aVal);
                }
                return;
            }
        }

        /// <summary>
        /// An object value is merged into the current object: its properties become rows of objID
        /// with this property's name as ParentPropName, and no separate row or new ID is made for
        /// the property itself.
        /// </summary>
        private static void ReadFromJProperty(AlfaDataSet ds, JProperty aProp, string objID, string parentID, string parentPropName, string propName, ref int iObjCount)
        {
            JObject jObj = aProp.Value as JObject;
            if (jObj != null)
            {
                ReadFromJObject(ds, jObj, objID, parentID, propName, ref iObjCount);
                return;
            }
            JArray jArr = aProp.Value as JArray;
            if (jArr != null)
            {
                ReadFromJArray(ds, jArr, objID, parentID, parentPropName, aProp.Name, ref iObjCount);
                return;
            }
            AlfaDataSetRow dsRow = AddRow(ds, objID, parentID, parentPropName, aProp.Name);
            AlfaValue aVal = ReadValue(aProp.Type, aProp.Value);
            if(aVal != null && aVal.Defined())
            {
                PutValue(ds, dsRow, aVal);
            }
        }

        /// <summary>
        /// Nested arrays are flattened into the same property by recursing with unchanged IDs.
        /// objectArrayRowAdded is local to each call, so a nested array holding objects writes its
        /// own list row again. An empty array adds no rows at all, so the property is absent when
        /// read back.
        /// </summary>
        private static void ReadFromJArray(AlfaDataSet ds, JArray array, string objID, string parentID, string parentPropName, string propName, ref int iObjCount)
        {
            bool objectArrayRowAdded = false;
            for (int iArrVal = 0; iArrVal < array.Count; iArrVal++)
            {
                JToken tok = array[iArrVal];
                JArray jArr = tok as JArray;
                if (jArr != null)
                {
                    ReadFromJArray(ds, jArr, objID, parentID, parentPropName, propName, ref iObjCount);
                    continue;
                }
                JObject jObj = tok as JObject;
                if (jObj != null)
                {
                    // Objects inside an array get fresh IDs but no row of their own under the
                    // parent. One list row without a value creates the object array on the
                    // parent, and their properties point back through ParentObjID and
                    // ParentPropName.
                    string id = $"{objID}.{iObjCount += 1}";
                    if (!objectArrayRowAdded)
                    {
                        AddRow(ds, objID, parentID, parentPropName, propName, true);
                        objectArrayRowAdded = true;
                    }
                    ReadFromJObject(ds, jObj, id, objID, propName, ref iObjCount);
                    continue;
                }
                JProperty jProp = tok as JProperty;
                if (jProp != null)
                {
                    ReadFromJProperty(ds, jProp, objID, parentID, parentPropName, jProp.Name, ref iObjCount);
                    continue;
                }
                JValue jVal = tok as JValue;
                if (jVal != null)
                {
                    // Scalar array items are written with the object's parent columns and with
                    // PropIsList set, which WriteGenericDataSet reads as list entries of the object.
                    AlfaDataSetRow dsRow = AddRow(ds, objID, parentID, parentPropName, propName, true);
                    AlfaValue aVal = ReadValue(jVal.Type, jVal.Value);
                    if (aVal != null && aVal.Defined())
                    {
                        PutValue(ds, dsRow, aVal);
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns null for token types not listed, such as Null, Object or Array. Integers go
        /// through Int32.TryParse on their text, so a value outside the int range, such as
        /// 3000000000, skips Set and stays as MakeValue left it; callers write it only if Defined()
        /// is true.
        /// </summary>
        private static AlfaValue ReadValue(Newtonsoft.Json.Linq.JTokenType aType, object aVal)
        {
            AlfaValue val = null;
            switch(aType)
            {
                case JTokenType.Boolean:
                    val = AlfaValue.MakeValue(AlfaValueType.Boolean);
                    val.Set(aVal);
                    break;
                case JTokenType.Date:
                    val = AlfaValue.MakeValue(AlfaValueType.DateTime);
                    val.Set(aVal);
                    break;
                case JTokenType.Float:
                    val = AlfaValue.MakeValue(AlfaValueType.Real);
                    val.Set(aVal);
                    break;
                case JTokenType.Integer:
                    val = AlfaValue.MakeValue(AlfaValueType.Integer);
                    int iVal;
                    if (Int32.TryParse(aVal.ToString(), out iVal))
                    {
                        val.Set(iVal);
                    }
                    break;
                case JTokenType.String:
                    val = AlfaValue.MakeValue(AlfaValueType.Text);
                    val.Set(aVal);
                    break;
                case JTokenType.TimeSpan:
                    val = AlfaValue.MakeValue(AlfaValueType.Time);
                    val.Set(aVal);
                    break;
            }
            return val;
        }

        /// <summary>
        /// Fills only the five structural columns; the value columns stay empty until PutValue sets
        /// one of them.
        /// </summary>
        private static AlfaDataSetRow AddRow(AlfaDataSet ds, string objID, string parentObjID, string parentPropName, string propName, bool isList = false)
        {
            AlfaDataSetRow dsRow = ds.AddEmptyRow();
            dsRow.Values[ds.GetColIndex("ObjID")].Set(objID);
            dsRow.Values[ds.GetColIndex("ParentObjID")].Set(parentObjID);
            dsRow.Values[ds.GetColIndex("ParentPropName")].Set(parentPropName);
            dsRow.Values[ds.GetColIndex("PropName")].Set(propName);
            dsRow.Values[ds.GetColIndex("PropIsList")].Set(isList);
            return dsRow;
        }
        #endregion
    }
}
