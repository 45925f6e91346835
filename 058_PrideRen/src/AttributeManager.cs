////////////////////////////////////////////////////////////////////////////////
// File: TorlafenAttributeDataSet.cs
using System;
using System.Globalization;
using System.Web;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using Microsoft.Extensions.Primitives;
using System.Linq;
////////////////////////////////////////////////////////////////////////////////
using AlfaCore;
using QuanoLix;

////////////////////////////////////////////////////////////////////////////////
// PrideRen assembly
namespace PrideRen
{
    ////////////////////////////////////////////////////////////////////////////////
    // Менеджер атрибутов Диаджи. Хранит кэш типов атрибутов, приводит представление к виду
    // удобному для вывода на экран редактором PropertyGrid
    public class AttributeManager
    {
        /// <summary>
        /// Keeps the context for later queries and lookups; the attribute definition tables are
        /// static and shared by every instance, while the reference image cache belongs to this
        /// instance only.
        /// </summary>
        public AttributeManager(IAlfaContext aCntx)
        {
            cntx = aCntx;
        }
        ////////////////////////////////////////////////////////////////////////////////
        private IAlfaContext Cntx
        {
            get
            {
                return cntx;
            }
        } // Cntx
        /// <summary>
        /// Returns the live cache that GetRefImages fills, which maps object references to their
        /// display strings; callers see entries added by earlier calls on this same manager.
        /// </summary>
        public Hashtable ObjImageHash
        {
            get
            {
                return objImageHash;
            }
        } // ObjImageHash
        ////////////////////////////////////////////////////////////////////////////////
        public static void Reset()
        {
            // Setting lastUpdate back to MinValue makes the next GetAttributeDef call reload both
            // definition tables from the model. The tables keep their old contents until that
            // reload clears them.
            lock (_staticLock)
            {
                lastUpdate = DateTime.MinValue;
            }
        } // Reset
        /// <summary>
        /// Returns the shared name-to-definition table itself, not a copy. It is empty until some
        /// GetAttributeDef call has triggered the first load.
        /// </summary>
        public static Hashtable NameDefHash
        {
            get
            {
                return nameDefHash;
            }
        } // NameDefHash
        ////////////////////////////////////////////////////////////////////////////////
        // private
        private static void ReadBasicInformation(IAlfaContext aCntx)
        {
            // Callers such as GetAttributeDef already hold _staticLock; taking it again here works
            // because C# monitors are re-entrant.
            lock (_staticLock)
            {
                // A value other than MinValue means a load has already succeeded, so the cached
                // tables are used as they stand until Reset is called.
                if (lastUpdate != DateTime.MinValue)
                {
                    // как минимум второй раз попали в метод
                    return;
                }
                try
                {
                    // Both tables are cleared first so that a reload after Reset does not mix old
                    // and new definitions.
                    nameDefHash.Clear();
                    refDefHash.Clear();
                    AlfaSql sql = new AlfaSql("AttributeDef", "", "");
                    AlfaDataSet ds = aCntx.GetDataSet(sql);
                    // The query's row references are gathered first and then resolved in one
                    // GetActualInstances call. Entries that come back with a null Instance are
                    // skipped below.
                    AlfaInstRefArray defRefs = new AlfaInstRefArray(ds.GetRowsReferences());
                    aCntx.ModelSource.GetActualInstances(defRefs);
                    for (int i = 0; i < defRefs.Count; i++)
                    {
                        AlfaInstRef aRef = defRefs[i];
                        if (aRef.Instance != null)
                        {
                            AttributeDef attr = new AttributeDef();
                            attr.GetFromInstance(aRef.Instance);
                            // Definitions with an empty Name are left out of both tables, so
                            // neither lookup can find them.
                            if (!string.IsNullOrEmpty(attr.Name))
                            {
                                // Hashtable.Add throws on a repeated key. That exception lands in
                                // the catch below, and lastUpdate then stays at MinValue.
                                nameDefHash.Add(attr.Name, attr);
                                refDefHash.Add(attr.Reference, attr);
                            }
                        }
                    }
                    // lastUpdate is only stamped after the whole loop succeeds. After a failure it
                    // stays at MinValue, so the next lookup tries the load again.
                    lastUpdate = DateTime.Now;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
            }
        } // ReadBasicInformation
        /// <summary>
        /// A lenient wrapper around ParseSize(string). An empty string returns aDefSize, and any
        /// parse failure is logged and also returns aDefSize, so this overload never throws for bad
        /// text.
        /// </summary>
        public static Size ParseSize(string aSizeStr, Size aDefSize)
        {
            Size aResult = aDefSize;
            if (aSizeStr != "")
            {
                try
                {
                    aResult = ParseSize(aSizeStr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
            }
            return aResult;
        } // ParseSize
        public static Size ParseSize(string aSizeStr)
        {
            // An empty string yields a 0x0 size without error. A missing or unparsable part throws
            // PrideRenException naming the failing field.
            Size aResult = new Size();
            if (aSizeStr != "")
            {
                // The input is cut into comma-separated parts and each part is trimmed before
                // parsing, so "10, 20" and "10,20" give the same size.
                AlfaStrArray aValues = new AlfaStrArray(aSizeStr, ',');
                // отрезаем крайние пробелы
                for (int i = 0; i < aValues.Count; i++)
                {
                    aValues[i] = aValues[i].Trim();
                }
                if (aValues.Count > 0)
                {
                    try
                    {
                        aResult.Width = int.Parse(aValues[0], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Size Width"));
                    }
                    // With a single number the size becomes square: "16" gives 16x16. A second
                    // part, if present, then overrides the height, and any parts after the second
                    // are ignored.
                    aResult.Height = aResult.Width;
                }
                if (aValues.Count > 1)
                {
                    try
                    {
                        // Example: "32,24" gives Width 32 and Height 24. Parsing uses the
                        // invariant culture, so the result does not depend on the user's locale.
                        aResult.Height = int.Parse(aValues[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Size Height"));
                    }
                }
            }
            return aResult;
        } // ParseSize
        /// <summary>
        /// A lenient wrapper around ParseRectangle(string). An empty string returns aDefRect, and a
        /// failure is logged and returns aDefRect as well.
        /// </summary>
        public static Rectangle ParseRectangle(string aRectStr, Rectangle aDefRect)
        {
            Rectangle aResult = aDefRect;
            if (aRectStr != "")
            {
                try
                {
                    aResult = ParseRectangle(aRectStr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
            }
            return aResult;
        } // ParseRectangle
        public static Rectangle ParseRectangle(string aRectStr)
        {
            // An empty string yields Rectangle.Empty. Any other bad input throws PrideRenException.
            Rectangle aResult = Rectangle.Empty;
            if (aRectStr != "")
            {
                AlfaStrArray aValues = new AlfaStrArray(aRectStr, ',');
                // The string must have exactly four comma-separated parts, in the order X, Y,
                // Width, Height. Example: "5, 10, 200, 80" gives X 5, Y 10, Width 200, Height 80.
                if (aValues.Count != 4)
                {
                    throw new PrideRenException(Tr.Translate("Invalid Value") + ": " + Tr.Translate("Rectangle Parameters Count"));
                }
                // отрезаем крайние пробелы
                for (int i = 0; i < aValues.Count; i++)
                {
                    aValues[i] = aValues[i].Trim();
                }
                // Once the count check above has passed, every one of these Count guards holds.
                // Each field has its own try block so the exception names the part that failed.
                if (aValues.Count > 0)
                {
                    try
                    {
                        aResult.X = int.Parse(aValues[0], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Rectangle X"));
                    }
                }
                if (aValues.Count > 1)
                {
                    try
                    {
                        aResult.Y = int.Parse(aValues[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Rectangle Y"));
                    }
                }
                if (aValues.Count > 2)
                {
                    try
                    {
                        aResult.Width = int.Parse(aValues[2], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Rectangle Width"));
                    }
                }
                if (aValues.Count > 3)
                {
                    try
                    {
                        aResult.Height = int.Parse(aValues[3], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new PrideRenException(Tr.Translate("Invalid value") + ": " + Tr.Translate("Rectangle Height"));
                    }
                }
            }
            return aResult;
        } // ParseRectangle
        /// <summary>
        /// Hands the actual parsing to AlfaXMLUtils.ParseEdgeRectangle. An empty string returns
        /// aDefRect, and any exception is logged and also returns aDefRect.
        /// </summary>
        public static Rectangle ParseEdgeRectangle(string aRectStr, Rectangle aDefRect)
        {
            Rectangle aResult = aDefRect;
            if (aRectStr != "")
            {
                try
                {
                    aResult = AlfaXMLUtils.ParseEdgeRectangle(aRectStr);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                }
            }
            return aResult;
        } // ParseEdgeRectangle
        /// <summary>
        /// Loads the definition tables on first use and then looks the reference up in refDefHash.
        /// An unknown reference returns null, because the Hashtable indexer returns null for a
        /// missing key.
        /// </summary>
        public AttributeDef GetAttributeDef(AlfaReference aRef)
        {
            AttributeDef aResult;
            lock (_staticLock)
            {
                // The load and the lookup happen under one lock, so a concurrent Reset and reload
                // cannot clear the table between these two steps.
                ReadBasicInformation(Cntx);
                aResult = (AttributeDef)refDefHash[aRef];
            }
            return aResult;
        } // GetAttributeDef
        /// <summary>
        /// Works the same way as the reference overload but looks up by name in nameDefHash. A name
        /// that is not known returns null.
        /// </summary>
        public AttributeDef GetAttributeDef(string aName)
        {
            AttributeDef aResult;
            lock (_staticLock)
            {
                ReadBasicInformation(Cntx);
                aResult = (AttributeDef)nameDefHash[aName];
            }
            return aResult;
        } // GetAttributeDef
        /// <summary>
        /// Keeps the input order and silently drops references that have no known definition, so
        /// the result can be shorter than attrDefRefs.
        /// </summary>
        public AttributeDefArray GetAttributeDefs(AlfaRefArray attrDefRefs)
        {
            AttributeDefArray aResult = new AttributeDefArray(attrDefRefs.Count);
            for (int i = 0; i < attrDefRefs.Count; i++)
            {
                AlfaReference aRef = attrDefRefs[i];
                AttributeDef aDef = GetAttributeDef(aRef);
                if (aDef != null)
                {
                    aResult.Add(aDef);
                }
            }
            return aResult;
        } // GetAttributeDefs
        ////////////////////////////////////////////////////////////////////////////////
        public AttributeValueArray GetAttributeValues(AlfaReference aSemObject, AlfaRefArray defAttrs)
        {
            // Loads every stored AttributeValue whose Object relation contains the given object,
            // with all value columns, and turns the rows into typed values through
            // GetAttributeValues(AlfaDataSet).
            AlfaSql sql = new AlfaSql("AttributeValue", "AttrDef,Object,TextValue,RefValue,NumValue,DateValue,RefArrayValue", "");
            sql.Where = " Object Contains " + aSemObject.ToSqlString();
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            AttributeValueArray aResult = GetAttributeValues(ds);
            // For each requested definition that has no stored value yet, a fresh value is created
            // from the definition and appended. The result therefore covers both stored and
            // expected attributes, and definitions that cannot be found are skipped.
            if (defAttrs != null)
            {
                for (int i = 0; i < defAttrs.Count; i++)
                {
                    AlfaReference aDefRef = defAttrs[i];
                    AttributeValue aValue = aResult.FindByDefReference(aDefRef);
                    if (aValue == null)
                    {
                        AttributeDef aDef = GetAttributeDef(aDefRef);
                        if (aDef != null)
                        {
                            aValue = aDef.CreateValue(aSemObject);
                            aResult.Add(aValue);
                        }
                    }
                }
            }
            return aResult;
        } // GetAttributeValues
        public AttributeValueArray GetAttributeDefValues(AlfaReference anAttrDefRef, AlfaRefArray semObjects)
        {
            // An empty object list returns an empty array without sending a query.
            if (semObjects.Count == 0)
            {
                return new AttributeValueArray();
            }
            AlfaSql sql = new AlfaSql("AttributeValue", "AttrDef,Object,TextValue,RefValue,NumValue,DateValue,RefArrayValue", "");
            // The filter keeps rows whose AttrDef matches the one definition and whose Object
            // matches any of the given objects, which gives one definition's values across many
            // objects.
            sql.Where = "(AND " +
                        " AttrDef Contains " + anAttrDefRef.ToSqlString() +
                        " Object ContainsOR " + semObjects.ToSqlString() +
                        ")";
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            AttributeValueArray aResult = GetAttributeValues(ds);
            return aResult;
        } // GetAttributeDefValues
        public AttributeValueArray GetAttributeValues(AlfaRefArray valRefs)
        {
            // An empty reference list returns an empty array without sending a query. Otherwise
            // the listed AttributeValue instances are fetched directly by reference.
            if (valRefs.Count == 0)
            {
                return new AttributeValueArray();
            }
            AlfaSql sql = new AlfaSelectSql("AttributeValue", valRefs, "AttrDef,Object,TextValue,RefValue,NumValue,DateValue,RefArrayValue", "");
            AlfaDataSet ds = Cntx.GetDataSet(sql);
            AttributeValueArray aResult = GetAttributeValues(ds);
            return aResult;
        } // GetAttributeValues
        /// <summary>
        /// Converts AttributeValue rows into typed values. Each row's AttrDef is resolved through
        /// the shared definition cache, and rows whose definition is unknown are dropped.
        /// </summary>
        public AttributeValueArray GetAttributeValues(AlfaDataSet ds)
        {
            AttributeValueArray aResult = new AttributeValueArray(100);
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference attrDefRef = ds.GetReference(i, "AttrDef");
                AttributeDef attrDef = GetAttributeDef(attrDefRef);
                if (attrDef != null)
                {
                    AttributeValue val = new AttributeValue(attrDef);
                    val.Reference = ds[i].Reference;
                    val.SemObject = ds.GetReference(i, "Object");
                    // Only one storage column is read per value, chosen by the definition's type
                    // in the order Date, numeric, Text, reference. For any other type the value
                    // keeps whatever its constructor set.
                    if (attrDef.IsDate)
                    {
                        val.DateValue = ds.GetDate(i, "DateValue");
                    }
                    else if (attrDef.IsNumeric)
                    {
                        val.NumValue = ds.GetReal(i, "NumValue");
                    }
                    else if (attrDef.IsText)
                    {
                        val.TextValue = ds.GetString(i, "TextValue");
                    }
                    else if (attrDef.IsReference)
                    {
                        // A single reference is read from the RefValue column and added only when
                        // it is non-empty. Multiple references come from RefArrayValue and replace
                        // the whole list.
                        if (attrDef.IsSingleReference)
                        {
                            AlfaReference refVal = ds.GetReference(i, "RefValue");
                            if (!refVal.IsEmpty)
                            {
                                val.RefValue.Add(refVal);
                            }
                        }
                        else
                        {
                            val.RefValue = ds.GetRefArray(i, "RefArrayValue");
                        }
                    }
                    aResult.Add(val);
                }
            }
            return aResult;
        } // GetAttributeValues
        /// <summary>
        /// Builds fresh, unsaved values for the object. One is made per listed definition; a
        /// definition listed twice yields one value, because FindByDefReference finds the first
        /// one, and definitions that cannot be resolved are skipped.
        /// </summary>
        public AttributeValueArray CreateAttributeValues(AlfaReference aSemObject, AlfaRefArray defAttrs)
        {
            AttributeValueArray aResult = new AttributeValueArray(100);
            for (int i = 0; i < defAttrs.Count; i++)
            {
                AlfaReference aDefRef = defAttrs[i];
                AttributeValue aValue = aResult.FindByDefReference(aDefRef);
                if (aValue == null)
                {
                    AttributeDef aDef = GetAttributeDef(aDefRef);
                    if (aDef != null)
                    {
                        aValue = aDef.CreateValue(aSemObject);
                        aResult.Add(aValue);
                    }
                }
            }
            return aResult;
        } // CreateAttributeValues
        ////////////////////////////////////////////////////////////////////////////////
        public AlfaDataSet CreateEmptyAttributesDataSet()
        {
            // Builds the grid data set with a fixed column set. SetRowValue and SaveChanges look
            // these columns up by name: ValueImage holds the displayed text, while NumValue,
            // DateValue and RefValueRef hold the typed values that SaveChanges reads back.
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Caption", AlfaValueType.String, false);
            ds.AddColumn("TypeCaption", AlfaValueType.String, false);
            ds.AddColumn("ValueRef", AlfaValueType.Reference, false);
            ds.AddColumn("ValueImage", AlfaValueType.String, false);
            ds.AddColumn("NumValue", AlfaValueType.Real, false);
            ds.AddColumn("DateValue", AlfaValueType.Date, false);
            ds.AddColumn("RefValueRef", AlfaValueType.Reference, false);
            // The set is marked as a tree with TreeLevel 2, so multi-valued attributes can show
            // their items as sub-rows under the attribute row.
            ds.IsTree = true;
            ds.Info = new AlfaDataSetInfo();
            ds.Info.TreeLevel = 2;
            CreateColInfos(ds, true);
            return ds;
        } // CreateEmptyAttributesDataSet
        /// <summary>
        /// Rebuilds the visible column descriptions from scratch. The Info object is created if
        /// missing, and Name and Value are always shown, with Type only when asked for. The widths
        /// are 50, 20 and 40.
        /// </summary>
        public void CreateColInfos(AlfaDataSet ds, bool bWithTypeColumn)
        {
            AlfaDataSetInfo info = ds.Info;
            if (info == null)
            {
                info = new AlfaDataSetInfo();
                ds.Info = info;
            }
            info.Columns.Clear();
            ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Caption"), 50);
            if (bWithTypeColumn)
            {
                ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("TypeCaption"), 20);
            }
            ds.Info.CreateColInfo(Tr.Translate("Value"), ds.GetColIndex("ValueImage"), 40);
        } // CreateColInfos
        /// <summary>
        /// Fills a new grid with one row per visible value. The row reference is the definition
        /// reference, Caption and TypeCaption come from the definition, and the value cells are
        /// filled by SetRowValue.
        /// </summary>
        public AlfaDataSet CreateAttributesDataSet(AttributeValueArray values, bool bReadOnly)
        {
            // предпроцессинг по типу atSingleReference and atReference
            RefHashArray refArray = new RefHashArray();
            // All reference targets and range items are gathered first and resolved in one batch,
            // which fills objImageHash. The later GetRefImages calls inside SetRowValue are then
            // answered from the cache.
            values.GetRefRangeReferences(refArray);
            values.GetRefValueReferences(refArray);
            GetRefImages(refArray.RefArray, true);

            AlfaDataSet ds = CreateEmptyAttributesDataSet();
            for (int i = 0; i < values.Count; i++)
            {
                AttributeValue aValue = values[i];
                if (aValue.Visible)
                {
                    AttributeDef aDef = aValue.Def;
                    AlfaDataSetRow aValueRow = ds.AddEmptyRow(aDef.Reference);
                    ds.SetValue(aValueRow, "Caption", aDef.Caption);
                    ds.SetValue(aValueRow, "TypeCaption", aDef.TypeCaption);
                    SetRowValue(ds, aValueRow, aValue, bReadOnly);
                }
            }
            // All rows start collapsed, so sub-rows of multi-valued attributes stay hidden until
            // expanded.
            ds.CollapseAllRows();
            return ds;
        } // CreateAttributesDataSet
        /// <summary>
        /// Appends a blank row tagged with a synthetic single-reference value whose ControlInfo is
        /// "Class:AttributeDef". When editable, it gets an editor on the Caption column instead of
        /// the value column.
        /// </summary>
        public void CreateSuggestorRow(AlfaDataSet ds, bool bReadOnly)
        {
            AttributeValue val = new AttributeValue(new AttributeDef() { Type = AttributeType.atSingleReference, ControlInfo = "Class:AttributeDef" });
            int colIndex = ds.GetColIndex("Caption");
            AlfaDataSetRow aValueRow = ds.AddEmptyRow();
            aValueRow.Tag = val;
            ds.SetValue(aValueRow, "Caption", "");
            ds.SetValue(aValueRow, "TypeCaption", "");
            if (!bReadOnly) aValueRow.CreateCellInfo(colIndex, bReadOnly);
        } // CreateSuggestorRow
        /// <summary>
        /// Updates an existing grid in place, matching rows to values by definition name instead of
        /// rebuilding it. Expansion state is kept, new visible values are inserted, and rows whose
        /// value has become invisible are removed.
        /// </summary>
        public void UpdateAttributesDataSetByDefName(AlfaDataSet ds, AttributeValueArray values, bool bReadOnly)
        {
            // предпроцессинг по типу atSingleReference and atReference
            RefHashArray refArray = new RefHashArray();
            values.GetRefRangeReferences(refArray);
            values.GetRefValueReferences(refArray);
            GetRefImages(refArray.RefArray, true);

            // Maps each definition name to its first tagged row. Later rows with the same name are
            // ignored, so only that first row gets updated.
            Hashtable hash = new Hashtable();
            int prevIndex;
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow row = ds[i];
                if (row.Tag != null && row.Tag is AttributeValue)
                {
                    AttributeValue val = (AttributeValue)row.Tag;
                    if (hash[val.Def.Name] == null)
                    {
                        hash.Add(val.Def.Name, row);
                    }
                }
            }
            prevIndex = -1;
            for (int i = 0; i < values.Count; i++)
            {
                AttributeValue aValue = values[i];
                AttributeDef aDef = aValue.Def;
                AlfaDataSetRow aValueRow = (AlfaDataSetRow)hash[aDef.Name];
                int index = -1;
                if (aValueRow == null) // новая строка
                {
                    if (!aValue.Visible) continue;
                    // A new row goes right after the row handled for the previous value, so
                    // inserted rows follow the order of values. Example: if the previous value sat
                    // at index 3, the new row is inserted at 4; if no value has been handled yet,
                    // it goes to index 0.
                    index = prevIndex + 1;
                    aValueRow = ds.InsertRow(index);
                }
                else
                {
                    index = ds.Rows.IndexOfObject(aValueRow);
                    if (!aValue.Visible) // нужно удалить строку
                    {
                        // The row is collapsed before it is removed so that its displayed sub-rows
                        // leave the grid together with it.
                        ds.CollapseRow(index);
                        ds.Rows.RemoveAt(index);
                        continue;
                    }
                    // Existing rows are flagged Changed so the grid knows to redraw them.
                    aValueRow.Changed = true;
                }
                bool bWasExpanded = aValueRow.IsExpanded;
                // The row is collapsed before its sub-rows are cleared, and expanded again after
                // SetRowValue rebuilds them. This keeps the displayed sub-rows in step with the
                // new data.
                if (bWasExpanded)
                {
                    ds.CollapseRow(index);
                }
                if (aValueRow.Rows != null)
                {
                    aValueRow.Rows.Clear();
                }
                ds.SetValue(aValueRow, "Caption", aDef.Caption);
                ds.SetValue(aValueRow, "TypeCaption", aDef.TypeCaption);
                SetRowValue(ds, aValueRow, aValue, bReadOnly);
                if (bWasExpanded)
                {
                    ds.ExpandRow(index);
                }
                // A row left with no sub-rows is forced to a leaf state, so the grid does not
                // offer an expander for it.
                if (aValueRow.Rows == null || aValueRow.Rows.Count == 0)
                {
                    aValueRow.IsExpanded = false;
                    aValueRow.HasChildren = false;
                }
                prevIndex = index;
            }
        }
        /// <summary>
        /// Writes one value into its grid row according to the definition's type, tags the row with
        /// the value for SaveChanges, and marks it Removable. Editors are attached to the
        /// ValueImage column only when bReadOnly is false.
        /// </summary>
        private void SetRowValue(AlfaDataSet ds, AlfaDataSetRow aValueRow, AttributeValue aValue, bool bReadOnly)
        {
            aValueRow.Tag = aValue;
            aValueRow.Category = "Removable";
            AttributeDef aDef = aValue.Def;
            AlfaReference aDefRef = aDef.Reference;
            int imageColIndex = ds.GetColIndex("ValueImage");
            AttributeType valueType = aDef.Type;
            switch (valueType)
            {
                case AttributeType.atSingleReference:
                    {
                        // в данном контроле представляем только один объект
                        // с одним атрибутом объектной ссылки (моновыбор)
                        AlfaRefArray valueRefs = aValue.RefValue;
                        AlfaRefImageArray images = GetRefImages(valueRefs, true);
                        // A single-valued reference shows its first resolved image in the row.
                        // References that GetRefImages could not resolve are left out of the
                        // images list, so such a value leaves the cells blank.
                        if (!aDef.MultipleValues)
                        {
                            // одиночное значение
                            if (images.Count > 0) // если значение установлено (=не нулевое)
                            {
                                AlfaRefImage aRefImage = images[0];
                                ds.SetValue(aValueRow, "ValueImage", aRefImage.Image);
                                ds.SetValue(aValueRow, "RefValueRef", aRefImage.Reference);
                            }
                        }
                        else
                        {
                            // множественные значения
                            for (int i2 = 0; i2 < images.Count; i2++)
                            {
                                AlfaRefImage aRefImage = images[i2];
                                // Each item becomes a sub-row whose reference keeps the
                                // definition's class and instance ids and carries a 1-based
                                // position, which RemoveAttributeValues reads back through
                                // CompanyId. Example: the third item gets position 3.
                                AlfaReference aRef = new AlfaReference(aDefRef.ClassId, aDefRef.InstanceId, i2 + 1);
                                AlfaDataSetRow aSubValueRow = aValueRow.CreateSubRow();
                                aSubValueRow.Reference = aRef;
                                ds.SetValue(aSubValueRow, "ValueImage", aRefImage.Image);
                                ds.SetValue(aSubValueRow, "RefValueRef", aRefImage.Reference);
                            }
                            SetRowCategory(aValueRow.Rows, "RefItem");
                        }
                        if (!bReadOnly)
                        {
                            aValueRow.CreateCellInfo(imageColIndex, bReadOnly);
                        }
                    }
                    break;
                case AttributeType.atReference:
                    {
                        // объектная ссылка со сложным набором значений (например, способ доставки)
                        AlfaRefArray valueRefs = aValue.RefValue;
                        // A range stored on the definition is used as it is. Otherwise a choice
                        // list is built from RefRange images, and those are only fetched when
                        // editing, so in read-only mode no list is built.
                        AlfaDataSet rangeDS = aDef.Range;
                        AlfaRefImageArray refRangeImages = null;
                        AlfaRefImage emptyRefImage = new AlfaRefImage();
                        if (!bReadOnly)
                        {
                            refRangeImages = GetRefImages(aDef.RefRange, true);
                        }
                        AlfaRefImageArray valueImages = GetRefImages(valueRefs, true);
                        if (!aDef.MultipleValues)
                        {
                            if (refRangeImages != null)
                            {
                                // An empty image is appended to the single-value choice list so
                                // that the list includes an empty entry.
                                refRangeImages.Add(emptyRefImage);
                            }
                            if (rangeDS == null)
                            {
                                rangeDS = CreateRefImageDataSet(refRangeImages, false);
                            }
                            AlfaRefImage currVal = emptyRefImage;
                            if (valueImages.Count > 0)
                            {
                                currVal = valueImages[0];
                                ds.SetValue(aValueRow, "ValueImage", currVal.Image);
                                ds.SetValue(aValueRow, "RefValueRef", currVal.Reference);
                            }
                            // The editor is attached only when editing and a range exists. Without
                            // a range the single-valued cell stays display-only.
                            if (!bReadOnly && rangeDS != null)
                            {
                                aValueRow.CreateCellInfo(imageColIndex, rangeDS);
                            }
                        }
                        else
                        {
                            if (rangeDS == null)
                            {
                                rangeDS = CreateRefImageDataSet(refRangeImages, false);
                            }
                            if (!bReadOnly)
                            {
                                aValueRow.CreateCellInfo(imageColIndex, rangeDS);
                            }
                            // множественные значения
                            for (int i2 = 0; i2 < valueImages.Count; i2++)
                            {
                                AlfaRefImage aRefImage = valueImages[i2];
                                AlfaReference aRef = new AlfaReference(aDefRef.ClassId, aDefRef.InstanceId, i2 + 1);
                                AlfaDataSetRow aSubValueRow = aValueRow.CreateSubRow();
                                aSubValueRow.Reference = aRef;
                                ds.SetValue(aSubValueRow, "ValueImage", aRefImage.Image);
                                ds.SetValue(aSubValueRow, "RefValueRef", aRefImage.Reference);
                            }
                            SetRowCategory(aValueRow.Rows, "RefItem");
                            // For multi-valued references the parent's value cell shows an
                            // availability text made from the number of chosen items and the size
                            // of the range. An empty or missing range counts as 0.
                            int rangeCount = 0;
                            if (!AlfaDataSet.IsNullOrEmpty(rangeDS))
                            {
                                rangeCount = rangeDS.Count;
                            }
                            aValueRow.Values[imageColIndex].Set(AlfaDataSet.GetAvailabilityText(valueImages.Count, rangeCount));
                        }
                    }
                    break;
                case AttributeType.atComplexReference:
                    {
                        string aStrVal = aValue.TextValue;
                        // The choice list for string values comes from the definition's Range, or
                        // else from the text lines of ControlInfo. It is built only when editing,
                        // so in read-only mode rangeDS stays null unless the definition supplies
                        // one.
                        AlfaDataSet rangeDS = aDef.Range;
                        if (!bReadOnly)
                        {
                            if (rangeDS == null)
                            {
                                string aControlInfo = aDef.ControlInfo;
                                AlfaStrArray aVals = new AlfaStrArray();
                                aVals.SetFromText(aControlInfo);
                                rangeDS = Cntx.CreateStringDataSet(aVals, false, false, false);
                            }
                            aValueRow.CreateCellInfo(imageColIndex, rangeDS);
                        }
                        if (!aDef.MultipleValues)
                        {
                            // The raw text is set first. If it equals the first-column string of
                            // some range row, it is then replaced by that range value, and
                            // otherwise the raw text stays.
                            aValueRow.Values[imageColIndex].Clear();
                            aValueRow.Values[imageColIndex].Set(aStrVal);
                            if (rangeDS != null)
                            {
                                SetStringRangeValue(aValueRow.Values[imageColIndex], aStrVal, rangeDS);
                            }
                        }
                        else
                        {
                            // множественные значения
                            // значения хранятся в текстовом формате через запятую
                            AlfaStrArray aStrArray = new AlfaStrArray(aStrVal, ',');
                            for (int i2 = 0; i2 < aStrArray.Count; i2++)
                            {
                                string aStrValue = aStrArray[i2];
                                AlfaReference aRef = new AlfaReference(aDefRef.ClassId, aDefRef.InstanceId, i2 + 1);
                                AlfaDataSetRow aSubValueRow = aValueRow.CreateSubRow();
                                aSubValueRow.Reference = aRef;
                                aSubValueRow.Values[imageColIndex].Set(aStrValue);
                                if (rangeDS != null)
                                {
                                    SetStringRangeValue(aSubValueRow.Values[imageColIndex], aStrValue, rangeDS);
                                }
                            }
                            SetRowCategory(aValueRow.Rows, "StringItem");
                            int rangeCount = 0;
                            if (!AlfaDataSet.IsNullOrEmpty(rangeDS))
                            {
                                rangeCount = rangeDS.Count;
                            }
                            aValueRow.Values[imageColIndex].Set(AlfaDataSet.GetAvailabilityText(aStrArray.Count, rangeCount));
                        }
                    }
                    break;
                case AttributeType.Date:
                    {
                        // The displayed text comes from GetGridString. The typed date goes into
                        // DateValue, which is the column SaveChanges reads, not the displayed
                        // text.
                        string aGridStr = aValue.GetGridString();
                        ds.SetValue(aValueRow, "ValueImage", aGridStr);
                        ds.SetValue(aValueRow, "DateValue", aValue.DateValue);
                        if (!bReadOnly)
                        {
                            aValueRow.CreateCellInfo(imageColIndex, bReadOnly);
                        }
                    }
                    break;
                case AttributeType.Integer:
                case AttributeType.Real:
                    {
                        // Integer and Real share one path: the displayed text goes to ValueImage
                        // and the raw number to NumValue, which is the column SaveChanges reads
                        // back.
                        string aGridStr = aValue.GetGridString();
                        ds.SetValue(aValueRow, "ValueImage", aGridStr);
                        ds.SetValue(aValueRow, "NumValue", aValue.NumValue);
                        if (!bReadOnly)
                        {
                            aValueRow.CreateCellInfo(imageColIndex, bReadOnly);
                        }
                    }
                    break;
                case AttributeType.Text:
                    {
                        string aStrVal = aValue.TextValue;
                        AlfaStrArray aMemoRows = new AlfaStrArray();
                        aMemoRows.SetFromText(aStrVal);
                        // Multi-line text makes the row taller by its line count. Example: text
                        // with three lines sets Height to 3, while single-line text keeps the
                        // default height.
                        if (aMemoRows.Count > 1)
                        {
                            aValueRow.Height = aMemoRows.Count;
                        }
                        ds.SetValue(aValueRow, "ValueImage", aStrVal);
                        if (!bReadOnly)
                        {
                            aValueRow.CreateCellInfo(imageColIndex, bReadOnly);
                        }
                    }
                    break;
                default:
                    {
                        string aStrVal = aValue.TextValue;
                        ds.SetValue(aValueRow, "ValueImage", aStrVal);
                        if (!bReadOnly)
                        {
                            aValueRow.CreateCellInfo(imageColIndex, bReadOnly);
                        }
                    }
                    break;
            }
        } // SetRowValue
        ////////////////////////////////////////////////////////////////////
        // сохранение для объекта в аргументе 1, примененного интерфейсного типа в формате DataSet
        public void SaveChanges(AlfaReference aSemObject, AlfaDataSet currDS, AttributeValueArray prevValues)
        {
            // Saves to storage: a shortcut for the full overload with bInstanceSave set to true.
            SaveChanges(aSemObject, currDS, prevValues, true);
        } // SaveChanges
        // сохранение для объекта в аргументе 1, примененного интерфейсного типа в формате DataSet или только проверка
        public void SaveChanges(AlfaReference aSemObject, AlfaDataSet currDS, AttributeValueArray prevValues,
                                bool bInstanceSave)
        {
            // With bInstanceSave false, only the in-memory values tagged on the rows are updated.
            // With true, the changes are also written to the model through the context. The hash
            // maps each already-stored previous value's definition reference to its index in
            // prevValues; Hashtable.Add throws if two stored values share a definition.
            Hashtable hash = new Hashtable();
            if (bInstanceSave)
            {
                for (int i = 0; i < prevValues.Count; i++)
                {
                    AttributeValue aValue = prevValues[i];
                    if (aValue.Def != null && !aValue.Reference.IsEmpty)
                    {
                        hash.Add(aValue.Def.Reference, i);
                    }
                }
            }
            int refColIndex = currDS.GetColIndex("RefValueRef");
            int imageColIndex = currDS.GetColIndex("ValueImage");
            RefHashArray valueRefs = new RefHashArray();
            for (int i = 0; i < currDS.Count; i++)
            {
                AlfaReference aValueRef = currDS[i].Reference;
                // Only top-level attribute rows have CompanyId 0; item sub-rows carry their
                // position there and are read through their parent below. The references of
                // top-level rows, which are definition references, are collected for the deletion
                // pass at the end.
                if (aValueRef.CompanyId == 0)
                {
                    // значения колонок с числом > 0 - соответствующие строки добавлены пользователем
                    valueRefs.Adjoin(aValueRef);
                    AlfaDataSetRow aRow = currDS[i];
                    if (aRow.Tag != null && aRow.Tag is AttributeValue)
                    {
                        AttributeValue aValue = (AttributeValue)aRow.Tag;
                        AlfaReference aRef = aValue.Reference;
                        AlfaInstance rowInstance = null;
                        if (bInstanceSave)
                        {
                            if (aRef.IsEmpty) // создаем новый экземпляр
                            {
                                // A row value with no stored reference but a previously stored
                                // value for the same definition reuses that stored instance. The
                                // row is retagged so later comparisons use the stored state, and
                                // no duplicate is created.
                                if (hash[aValueRef] != null)
                                {
                                    int aIndex = (int)hash[aValueRef];
                                    aValue = prevValues[aIndex];
                                    aRef = aValue.Reference;
                                    aRow.Tag = aValue;
                                    rowInstance = Cntx.GetInstanceForUpdate(aRef);
                                }
                                else
                                {
                                    // Otherwise a new AttributeValue instance is created and
                                    // linked to its definition and its object, the same two
                                    // relations that the load queries filter on.
                                    rowInstance = Cntx.CreateInstance("AttributeValue");
                                    aRef = rowInstance.Reference;
                                    // устанавливаем связь к atDef
                                    Cntx.AddRelation(aRef, "AttrDef", aValueRef);
                                    // устанавливаем ссылку на *** объект
                                    Cntx.AddRelation(aRef, "Object", aSemObject);
                                }
                            }
                            else
                            {
                                // иначе запрашиваем информацию об экземпляре
                                rowInstance = Cntx.GetInstanceForUpdate(aRef);
                            }
                            // In save mode a row whose instance could not be obtained is skipped.
                            // In check-only mode rowInstance stays null and the values are still
                            // updated in memory.
                            if (rowInstance == null)
                            {
                                continue;
                            }
                        }
                        AttributeType valueType = aValue.Def.Type;
                        switch (valueType)
                        {
                            case AttributeType.atSingleReference:
                            case AttributeType.atReference:
                                {
                                    AlfaRefArray prevRefs = aValue.RefValue;
                                    if (!aValue.Def.MultipleValues)
                                    {
                                        AlfaReference setRef = AlfaReference.Empty;
                                        AlfaReference prevRef = AlfaReference.Empty;
                                        if (prevRefs.Count > 0)
                                        {
                                            prevRef = prevRefs[0];
                                        }
                                        // Single reference: the row's RefValueRef is compared with
                                        // the first previous reference. If they are equal, nothing
                                        // is written, and each continue in this switch moves on to
                                        // the next row, not just out of the switch.
                                        setRef = aRow.GetReference(refColIndex);
                                        if (setRef.Equals(prevRef))
                                        {
                                            continue;
                                        }
                                        // The old relation is removed before the new one is added.
                                        // An empty new reference therefore just clears the value.
                                        if (!prevRef.IsEmpty)
                                        {
                                            aValue.RefValue.Clear();
                                            if (bInstanceSave)
                                            {
                                                Cntx.RemoveRelation(aRef, "RefValue", prevRef);
                                            }
                                        }
                                        if (setRef.IsEmpty)
                                        {
                                            continue;
                                        }
                                        aValue.RefValue.Add(setRef);
                                        if (!bInstanceSave) continue;
                                        Cntx.AddRelation(aRef, "RefValue", setRef);
                                    }
                                    else
                                    {
                                        // множественные значения
                                        AlfaRefArray currRefs = new AlfaRefArray();
                                        if (aRow.Rows != null)
                                        {
                                            for (int s = 0; s < aRow.Rows.Count; s++)
                                            {
                                                AlfaReference setRef = aRow.Rows[s].GetReference(refColIndex);
                                                currRefs.Add(setRef);
                                            }
                                        }
                                        // The two sides are compared as sets. Example: previous
                                        // {A, B} and current {B, C} remove A and add C through
                                        // RefArrayValue relations, while the in-memory list is
                                        // edited to match.
                                        if (bInstanceSave)
                                        {
                                            AlfaRefArray aDiff = null;
                                            // проверяем на наличие удаленных элементов
                                            aDiff = prevRefs.Difference(currRefs);
                                            for (int i2 = 0; i2 < aDiff.Count; i2++)
                                            {
                                                AlfaReference removedRef = aDiff[i2];
                                                aValue.RefValue.Remove(removedRef);
                                                Cntx.RemoveRelation(aRef, "RefArrayValue", removedRef);
                                            }
                                            // проверяем на наличие элементов с новыми значениями
                                            aDiff = currRefs.Difference(prevRefs);
                                            for (int i2 = 0; i2 < aDiff.Count; i2++)
                                            {
                                                AlfaReference addRef = aDiff[i2];
                                                aValue.RefValue.Add(addRef);
                                                Cntx.AddRelation(aRef, "RefArrayValue", addRef);
                                            }
                                        }
                                        else // нет необходимости проверять на наличие удаленных или добавленнных элементов
                                        {
                                            // In check-only mode the row's list simply replaces
                                            // the value's list, since no relations need to change.
                                            aValue.RefValue = currRefs;
                                        }
                                    }
                                }
                                break;
                            case AttributeType.atComplexReference:
                                {
                                    if (!aValue.Def.MultipleValues)
                                    {
                                        // A single complex value is taken from the displayed
                                        // ValueImage text, without any conversion.
                                        string aStrVal = currDS[i].GetString(imageColIndex, false);
                                        aValue.TextValue = aStrVal;
                                        if (!bInstanceSave) continue;
                                        Cntx.PutValue(rowInstance, "TextValue", aStrVal);
                                    }
                                    else
                                    {
                                        // множественные значения
                                        AlfaStrArray currVals = new AlfaStrArray();
                                        if (aRow.Rows != null)
                                        {
                                            for (int s = 0; s < aRow.Rows.Count; s++)
                                            {
                                                string aStrVal = aRow.Rows[s].GetString(imageColIndex, false);
                                                currVals.Add(aStrVal);
                                            }
                                        }
                                        // значения хранятся в текстовом формате через запятую
                                        string aStrVals = currVals.ToCommaString();
                                        aValue.TextValue = aStrVals;
                                        if (!bInstanceSave) continue;
                                        Cntx.PutValue(rowInstance, "TextValue", aStrVals);
                                    }
                                }
                                break;
                            case AttributeType.Real:
                            case AttributeType.Integer:
                                {
                                    // Double.MinValue is the empty marker here: the stored
                                    // NumValue is cleared instead of being written as that number.
                                    double aValue2 = currDS.GetReal(i, "NumValue");
                                    aValue.NumValue = aValue2;
                                    if (!bInstanceSave) continue;
                                    if (aValue2 == Double.MinValue)
                                    {
                                        Cntx.ClearValue(rowInstance, "NumValue");
                                    }
                                    else
                                    {
                                        Cntx.PutValue(rowInstance, "NumValue", aValue2);
                                    }
                                }
                                break;
                            case AttributeType.Date:
                                {
                                    DateTime aValue2 = currDS.GetDate(i, "DateValue");
                                    aValue.DateValue = aValue2;
                                    if (!bInstanceSave) continue;
                                    // In the same way, DateTime.MinValue clears the stored
                                    // DateValue instead of saving it.
                                    if (aValue2 == DateTime.MinValue)
                                    {
                                        Cntx.ClearValue(rowInstance, "DateValue");
                                    }
                                    else
                                    {
                                        Cntx.PutValue(rowInstance, "DateValue", aValue2);
                                    }
                                }
                                break;
                            default:
                                {
                                    // Every other type is saved as the displayed ValueImage text
                                    // in TextValue.
                                    string aStrVal = currDS.GetString(i, "ValueImage");
                                    aValue.TextValue = aStrVal;
                                    if (bInstanceSave)
                                    {
                                        Cntx.PutValue(rowInstance, "TextValue", aStrVal);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // проверяем счется ли удаленными значения атрибутов
            if (bInstanceSave)
            {
                // Any previously stored definition whose reference is missing from the top-level
                // rows has had its row removed from the grid, so that value's instance is deleted.
                IDictionaryEnumerator orig = hash.GetEnumerator();
                RefHashArray removedRefs = new RefHashArray();
                while (orig.MoveNext())
                {
                    AlfaReference aDefRef = (AlfaReference)orig.Key;
                    int aIndex = (int)orig.Value;
                    // значит было отображено для этого объекта и удалено из сетки
                    if (!valueRefs.Contains(aDefRef))
                    {
                        AttributeValue aValue = prevValues[aIndex];
                        if (!aValue.Reference.IsEmpty)
                        {
                            Cntx.DeleteInstance(aValue.Reference);
                            removedRefs.Adjoin(aValue.Reference);
                        }
                    }
                }
            }
        } // SaveChanges
        // Размещает значения атрибутов, отображенные в наборе данных, в массиве интерфейсных типов
        // Вызывается из метода SaveSheetValues() после проверок и до применения атрибутных значений к объектам
        public void GetDataSetValues(AlfaDataSet ds, AttributeValueArray values)
        {
            // Appends the value tagged on each row, in row order, to the caller's array. Rows
            // without an AttributeValue tag, such as untagged item rows, add nothing.
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaDataSetRow aRow = ds[i];
                if (aRow.Tag != null && aRow.Tag is AttributeValue)
                {
                    AttributeValue aValue = (AttributeValue)aRow.Tag;
                    values.Add(aValue);
                }
            }
        } // GetDataSetValues
        /// <summary>
        /// Looks for the first range row whose first column is a defined string equal to aStrVal
        /// and copies that range value into the cell. If none matches, the cell is left unchanged.
        /// </summary>
        private void SetStringRangeValue(AlfaValue aValue, string aStrVal, AlfaDataSet dsRange)
        {
            for (int i = 0; i < dsRange.Count; i++)
            {
                AlfaValue rangeValue = dsRange[i].Values[0];
                if ((rangeValue is AlfaStrValue) && (rangeValue.Defined()))
                {
                    if (((AlfaStrValue)rangeValue).Datum == aStrVal)
                    {
                        aValue.Set(rangeValue);
                        return;
                    }
                }
            }
        } // SetStringRangeValue
        /// <summary>
        /// Resolves references to display strings through the per-instance cache. Only references
        /// missing from the cache are fetched, all in one GetRefImages call, and the results are
        /// added to the cache.
        /// </summary>
        public AlfaRefImageArray GetRefImages(AlfaRefArray objRefs, bool bCheckEmptyImage)
        {
            AlfaRefImageArray objImages = new AlfaRefImageArray();
            AlfaRefArray newRefs = new AlfaRefArray();
            for (int i = 0; i < objRefs.Count; i++)
            {
                AlfaReference aRef = objRefs[i];
                if (objImageHash[aRef] == null)
                {
                    newRefs.Add(aRef);
                }
            }
            if (newRefs.Count > 0)
            {
                AlfaRefImageArray newImages = Cntx.ModelSource.GetRefImages(newRefs, " ");
                for (int i = 0; i < newImages.Count; i++)
                {
                    AlfaReference aRef = newImages[i].Reference;
                    string aImage = newImages[i].Image;
                    if (objImageHash[aRef] == null)
                    {
                        objImageHash.Add(aRef, aImage);
                    }
                }
            }
            // The result follows the order of objRefs and includes duplicates, but references with
            // no cached image are left out. When bCheckEmptyImage is set, an empty image is shown
            // as the translated "Unknown object".
            for (int i = 0; i < objRefs.Count; i++)
            {
                AlfaReference aRef = objRefs[i];
                string aImage = (string)objImageHash[aRef];
                if (aImage != null)
                {
                    AlfaRefImage aRefImage = new AlfaRefImage(aRef, aImage);
                    if (bCheckEmptyImage && aImage == "")
                    {
                        aRefImage.Image = Tr.Translate("Unknown object");
                    }
                    objImages.Add(aRefImage);
                }
            }
            return objImages;
        } // GetRefImages
        /// <summary>
        /// Turns images into a selectable list: one row per image, keyed by its reference, with the
        /// image in Name and optionally the class caption. A null input returns null, which callers
        /// treat as having no range.
        /// </summary>
        public AlfaDataSet CreateRefImageDataSet(AlfaRefImageArray refImages, bool bAddClassColumn)
        {
            if (refImages == null) return null;
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false);
            if (bAddClassColumn)
            {
                ds.AddColumn("Class", AlfaValueType.String, false);
            }
            int nameColIndex = ds.GetColIndex("Name");
            int classColIndex = ds.GetColIndex("Class");
            for (int i = 0; i < refImages.Count; i++)
            {
                AlfaRefImage refImage = refImages[i];
                AlfaDataSetRow aRow = ds.AddEmptyRow(refImage.Reference);
                aRow[nameColIndex].Set(refImage.Image);
                if (bAddClassColumn)
                {
                    string aClassCaption = Cntx.GetClassCaption(refImage.Reference);
                    aRow[classColIndex].Set(aClassCaption);
                }
            }
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(Tr.Translate("Name"), nameColIndex, 100);
            if (bAddClassColumn)
            {
                ds.Info.CreateColInfo(Tr.Translate("Class"), classColIndex, 30);
            }
            return ds;
        } // CreateRefImageDataSet
        /// <summary>
        /// Removes the grid rows at the given indexes and returns the definition references of
        /// attributes removed as a whole. Removing a single item of a multi-valued attribute
        /// changes only that attribute's sub-rows.
        /// </summary>
        public AlfaRefArray RemoveAttributeValues(AlfaDataSet ds, AlfaIntArray indexes)
        {
            // в аргументе 2 - индексы отображенных в наборе данных значений атрибутов к удалению
            AlfaRefArray aResult = new AlfaRefArray();
            int imageColIndex = ds.GetColIndex("ValueImage");
            // The indexes are sorted and walked from highest to lowest, so removing a row never
            // shifts an index that is still waiting to be processed.
            indexes.Sort();
            // удаление в обратном порядке
            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                int aIndex = indexes[i];
                AlfaDataSetRow aRow = ds.Rows[aIndex];
                // A selected sub-row is handled through its parent attribute row, and the selected
                // row's own CompanyId then tells which item it is.
                if (aRow.Parent != null)
                {
                    aRow = aRow.Parent;
                }
                AlfaReference aRef = aRow.Reference;
                if (aRow.Tag != null && aRow.Tag is AttributeValue)
                {
                    AttributeValue aValue = (AttributeValue)aRow.Tag;
                    AttributeType valueType = aValue.Def.Type;
                    switch (valueType)
                    {
                        case AttributeType.atComplexReference:
                        case AttributeType.atReference:
                        case AttributeType.atSingleReference:
                            {
                                // Position 0 marks the attribute row itself, so the whole
                                // attribute goes: it is collapsed first so its displayed sub-rows
                                // are removed too, and then the row itself is removed.
                                int subIndex = ds.Rows[aIndex].Reference.CompanyId;
                                if (subIndex == 0)
                                {
                                    aResult.Add(aRef);
                                    if (aRow.IsExpanded)
                                    {
                                        ds.CollapseRow(aIndex);
                                    }
                                    ds.Rows.RemoveAt(aIndex);
                                }
                                else
                                {
                                    // Item positions are 1-based. Example: position 2 removes
                                    // Rows[1] from the parent. When the parent is expanded, the
                                    // item's displayed copy at aIndex is also removed from the
                                    // grid's row list.
                                    if (subIndex >= 1 && subIndex <= aRow.Rows.Count)
                                    {
                                        aRow.Rows.RemoveAt(subIndex - 1);
                                        if (aRow.IsExpanded)
                                        {
                                            ds.Rows.RemoveAt(aIndex);
                                        }
                                    }
                                    if (aRow.Rows == null || aRow.Rows.Count == 0)
                                    {
                                        aRow.IsExpanded = false;
                                        aRow.HasChildren = false;
                                    }
                                    else // NOTE: while deleting a sub element - rewrite sub items references
                                    {
                                        // Items after the removed one are renumbered so that
                                        // positions stay continuous. Example: after removing item
                                        // 2 of 4, the old items 3 and 4 become 2 and 3.
                                        for (int k = subIndex - 1; k < aRow.Rows.Count; k++)
                                        {
                                            aRow.Rows[k].Reference = new AlfaReference(aRef.ClassId, aRef.InstanceId, k + 1);
                                        }
                                    }
                                    if (valueType == AttributeType.String || valueType == AttributeType.atReference)
                                    {
                                        AlfaDataSetCellInfo aCellInfo = aRow.GetCellInfo(imageColIndex);
                                        int rangeCount = 0;
                                        int aRowSubCount = 0;
                                        if (aCellInfo != null)
                                        {
                                            if (!AlfaDataSet.IsNullOrEmpty(aCellInfo.Range))
                                            {
                                                rangeCount = aCellInfo.Range.Count;
                                            }
                                            if (aRow.Rows != null)
                                            {
                                                aRowSubCount = aRow.Rows.Count;
                                            }
                                        }
                                        aRow.Values[imageColIndex].Set(AlfaDataSet.GetAvailabilityText(aRowSubCount, rangeCount));
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                // Rows of all other types are removed directly, and their
                                // reference is returned as a removed attribute.
                                ds.Rows.RemoveAt(aIndex);
                                aResult.Add(aRef);
                            }
                            break;
                    }
                }
            }
            return aResult;
        } // RemoveAttributeValues
        /// <summary>
        /// Sets the same category on every row given. A null collection, as for a row with no
        /// sub-rows, is accepted and does nothing.
        /// </summary>
        public void SetRowCategory(AlfaDataSetRowArray rows, string aCategory)
        {
            if (rows == null) return;
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Category = aCategory;
            }
        } // SetRowCategory
        /// <summary>
        /// Builds fresh values for the definitions, lays them out in an editable grid and saves
        /// them right away. For each row whose value still has an empty Reference, SaveChanges
        /// creates a new stored instance.
        /// </summary>
        public void CreateAttributeValueInstances(AlfaReference aSemObject, AlfaRefArray attrDefs)
        {
            AttributeValueArray values = CreateAttributeValues(aSemObject, attrDefs);
            AlfaDataSet ds = CreateAttributesDataSet(values, false);
            SaveChanges(aSemObject, ds, values);
        } // CreateAttributeValueInstances
        /// <summary>
        /// Marks as Unremovable each row whose tagged value's definition is in attrDefs, overriding
        /// the Removable category set by SetRowValue. Rows without a value or definition are left
        /// alone.
        /// </summary>
        public void SetUnremovableRows(AlfaDataSetRowArray rows, AlfaRefArray attrDefs)
        {
            if (rows == null) return;
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaDataSetRow aRow = rows[i];
                AttributeValue aValue = AttributeValue.GetValueObject(aRow);
                if (aValue != null && aValue.Def != null)
                {
                    AlfaReference aRef = aValue.Def.Reference;
                    if (!aRef.IsEmpty && attrDefs.Contains(aRef))
                    {
                        aRow.Category = "Unremovable";
                    }
                }
            }
        } // SetUnremovableRows
        ////////////////////////////////////////////////////////////////////
        protected IAlfaContext cntx;
        /// <summary>
        /// Per-instance cache from object reference to display string. It only grows, and it is
        /// filled by GetRefImages.
        /// </summary>
        protected Hashtable objImageHash = new Hashtable();
        /// <summary>
        /// Definition tables shared by all managers. They are filled together by
        /// ReadBasicInformation and read under _staticLock.
        /// </summary>
        protected static Hashtable nameDefHash = new Hashtable();
        protected static Hashtable refDefHash = new Hashtable();
        /// <summary>
        /// MinValue means the definition tables still have to be loaded; any other value means a
        /// load has succeeded.
        /// </summary>
        protected static DateTime lastUpdate = DateTime.MinValue;
        protected static int refreshTime = 5; // min
        /// <summary>
        /// Guards the static tables and lastUpdate across all instances and threads.
        /// </summary>
        private static object _staticLock = new object();
    } // AttributeManager
      ////////////////////////////////////////////////////////////////////
}
////////////////////////////////////////////////////////////////////////////////
