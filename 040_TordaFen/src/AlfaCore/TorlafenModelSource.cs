/*
 * Turns database reader output and lists of instance references into in-memory data sets, runs
 * native SQL statements inside an optional database transaction, and manages a chain of nested
 * in-memory transactions. Data set builders either read rows straight from an AlfaDbReader, typing
 * each column from the reader's field type, or load instances through GetInstances and add one row
 * per loaded instance. GetDataSetEx parses an AlfaSql into an AlfaSqlQuery and streams each record
 * into an AlfaDataSetBuffer, aborting when GetMaxDataSetMemorySize is exceeded. The memTransaction
 * field holds the outermost in-memory transaction; start, commit, rollback and emergency close all
 * read or reset it, and nested transactions hang off it through Previous and Next links.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore.ModelSource;
using AlfaCore.ModelSource.ModelSourceServices;
using MibeNor;
using System.Data;
using System.Linq;

namespace AlfaCore
{
    /// <summary>
    /// Model source object.
    /// </summary>
    public partial class AlfaModelSource : IAlfaClassesService, IAlfaClassInstancesService, IAlfaTransactionsService, IAlfaDataSetService, IAlfaCultureService, IAlfaConditionExecutionService
    {
        /// <summary>
        /// Создаёт набор данных из итератора, <c>ADODataSetReader</c> используется для получения 
        /// данных из базы и заполнения набора данных.
        /// </summary>
        /// <param name="aReader"></param>
        public AlfaDataSet CreateDataSetFromReader(AlfaDbReader aReader)
        {
            // Создать и инициализировать набор данных.
            AlfaDataSet ds = new AlfaDataSet();
            // The data set is tied to this model source before any column or row exists, so
            // anything it does later through ModelSource sees this instance.
            ds.ModelSource = this;

            // Столбцы набора данных нечувствительны к регистру
            ds.Columns.CaseInsensitive = true;

            // Столбцы для сортировки набора данных нечувствительны к регистру
            ds.SortColumns.CaseInsensitive = true;
            ds.CreateRows(500);

            // Добавить столбцы.
            int fieldsCount = aReader.GetFieldsCount();

            // First pass over the reader's schema builds the columns; the second pass further down
            // reads the records. A field whose .NET type matches none of the cases below, and is
            // not a byte array, gets no column at all.
            for (int i = 0; i < fieldsCount; i++)
            {
                string fieldName = aReader.GetFieldName(i);

                var fieldType = aReader.GetFieldType(i);
                // The switch works on the TypeCode of the field's .NET type, so Int16, Int32 and
                // Int64 all become Integer columns, and Single, Double and Decimal become Real
                // columns unless the Oracle branch below decides otherwise.
                switch (System.Type.GetTypeCode(fieldType))
                {
                    case TypeCode.String:
                        ds.AddUniqueColumn(fieldName, AlfaValueType.String, false);
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        ds.AddUniqueColumn(fieldName, AlfaValueType.Integer, false);
                        break;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        // .Net всегда указывает Number, для Oracle тип указывается неверно, проверка Scale
                        // для получения корректного типа
                        if (this.DB.DriverType == AlfaDbDriverType.Oracle)
                        {
                            var scale = aReader.GetFieldNumericScale(i);
                            // With a scale of 0 the numeric field holds no fractional digits, so
                            // it is typed Integer; for example a NUMBER(10,0) field gives an
                            // Integer column, while a scale of 2 falls through to Real.
                            if (scale == 0)
                            {
                                ds.AddUniqueColumn(fieldName, AlfaValueType.Integer, false);
                                break;
                            }

                            ds.AddUniqueColumn(fieldName, AlfaValueType.Real, false);
                            break;
                        }

                        // Non-Oracle drivers always map floating and decimal fields to Real,
                        // without looking at the scale.
                        ds.AddUniqueColumn(fieldName, AlfaValueType.Real, false);
                        break;
                    case TypeCode.DateTime:
                        ds.AddUniqueColumn(fieldName, AlfaValueType.DateTime, false);
                        break;
                    case TypeCode.Boolean:
                        ds.AddUniqueColumn(fieldName, AlfaValueType.Boolean, false);
                        break;
                    default:
                        // Byte arrays have TypeCode.Object, so they cannot be told apart by
                        // TypeCode and are matched by comparing the Type itself; any other
                        // Object-typed field is skipped.
                        if (fieldType == System.Type.GetType("System.Byte[]"))
                        {
                            ds.AddUniqueColumn(fieldName, AlfaValueType.ByteArray, false);
                        }

                        break;
                }
            }

            // Заполнить набор данных.
            int dsSize = 0;

            // Максимальный размер набора данных с учетом включенной опции TorlafenSolutionSettings#MaxSelectDataSetSize.
            // Если опция выключена, возвращаемое значение - минус один.
            int maxDataSetMemorySize = GetMaxDataSetMemorySize();
            // Shared out flag for every Get*Field call below; each call overwrites it, and a cell
            // is set only when the reader says the field is not empty, so empty fields leave the
            // row value undefined.
            bool recordIsEmpty = true;
            while (!aReader.IsClosed) // если выборка не обрезана сложными запросами
            {
                // Reading stops at the first NextRecord that returns false, so an empty result
                // gives a data set with columns but no rows.
                if (!aReader.NextRecord())
                {
                    break;
                }

                // A requested cancellation ends reading quietly and returns whatever rows were
                // already added, instead of throwing.
                if (CancelToken.IsCancellationRequested)
                {
                    break;
                }

                // Row cells are addressed by the reader's field index i, so row[i] is the cell for
                // field i as produced by the column pass above.
                AlfaDataSetRow row = ds.AddEmptyRow();
                for (int i = 0; i < fieldsCount; i++)
                {
                    // Checked per field as well as per record, so a reader closed in the middle of
                    // a record leaves the rest of that row's cells undefined and the outer while
                    // loop then stops.
                    if (aReader.IsClosed) // если выборка не обрезана сложными запросами
                    {
                        break;
                    }

                    // The field type is asked again per record rather than cached from the column
                    // pass; the value getter chosen here must match the reader's reported type.
                    var fieldType = aReader.GetFieldType(i);
                    switch (System.Type.GetTypeCode(fieldType))
                    {
                        case TypeCode.String:
                            string str;
                            str = aReader.GetStringField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(str);
                            }

                            break;
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            int intValue;
                            intValue = aReader.GetIntField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(intValue);
                            }

                            break;
                        case TypeCode.Single:
                            float floatValue;
                            floatValue = aReader.GetSingleField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(floatValue);
                            }

                            break;
                        case TypeCode.Double:
                        // Decimal values are read through GetDoubleField and stored as double, so
                        // the row value is a double even for decimal fields.
                        case TypeCode.Decimal:
                            double doubleValue;
                            doubleValue = aReader.GetDoubleField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(doubleValue);
                            }

                            break;
                        case TypeCode.DateTime:
                            DateTime dateTime;
                            dateTime = aReader.GetDateTimeField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(dateTime);
                            }

                            break;
                        case TypeCode.Boolean:
                            bool boolValue;
                            boolValue = aReader.GetBoolField(i, out recordIsEmpty);
                            if (!recordIsEmpty)
                            {
                                row[i].Set(boolValue);
                            }

                            break;
                        default:
                            if (fieldType == System.Type.GetType("System.Byte[]"))
                            {
                                // The buffer is disposed after each blob field; only the first
                                // length bytes are copied into the row, so the cell gets exactly
                                // the blob's size.
                                using (AlfaBuffer buffer = new AlfaBuffer())
                                {
                                    try
                                    {
                                        int length = aReader.GetBlobField(i, buffer, out recordIsEmpty);
                                        if (!recordIsEmpty)
                                        {
                                            row[i].Set(buffer.GetBytes(length));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A failing blob read is logged at debug level and
                                        // swallowed, leaving that cell undefined while the rest of
                                        // the row and later rows are still read.
                                        LogHelper.WriteDebug(LogSubjects.Exception, e.Message, e);
                                    }
                                }
                            }

                            break;
                    }
                }

                // The running total adds each row's own reported memory size, so the limit check
                // below covers every row added so far.
                dsSize += row.GetMemorySize();

                // Integer division turns bytes into whole mebibytes; for example with a limit of 2
                // and dsSize of 3,200,000 bytes, 3,200,000 / 1048576 = 3, which is greater than 2
                // and throws. A value of -1 from GetMaxDataSetMemorySize disables the check.
                if (maxDataSetMemorySize != -1 && dsSize / 1048576 > maxDataSetMemorySize)
                {
                    throw new AlfaSolutionException(Tr.Translate("The data set is too large. Refine your search."));
                }
            }
            return ds;
        }

        /// <summary>
        /// Получить набор строк по атрибуту с объектом
        /// </summary>
        /// <param name="anInst">Объект</param>
        /// <param name="showProps">Показываемые свойства объекта</param>
        /// <param name="sortProps">Свойства объекта по которым производится сортировка</param>
        /// <returns>Набор данных</returns>
        public AlfaDataSet GetDataSet(AlfaInstance anInst, string showProps, string sortProps)
        {
            // An empty showProps falls back to the single Name property, so the data set always
            // has at least one shown column.
            if (showProps == "")
            {
                showProps = "Name";
            }

            // The single instance becomes the only row; Sort is still called so the data set's
            // sort state is set up from sortProps.
            AlfaDataSet ds = new AlfaDataSet(showProps, sortProps) { ModelSource = this };
            ds.AddRow(anInst);
            ds.Sort();
            return ds;
        }

        /// <summary>
        /// Получить набор строк по массиву объектов
        /// </summary>
        /// <param name="anInstArray">Массив объектов</param>
        /// <param name="showProps">Показываемые свойства объекта</param>
        /// <param name="sortProps">Свойства объекта по которым производится сортировка</param>
        /// <returns>Набор данных</returns>
        public AlfaDataSet GetDataSet(AlfaInstArray anInstArray, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            AlfaDataSet ds = new AlfaDataSet(showProps, sortProps);
            ds.ModelSource = this;
            // One row per array element, in array order, and then the whole set is sorted by
            // sortProps.
            for (int i = 0; i < anInstArray.Count; i++)
            {
                ds.AddRow(anInstArray[i]);
            }

            ds.Sort();
            return ds;
        }

        // Отредактировать набор данных
        public void FillDataSet(AlfaDataSet ds, AlfaRefArray refs)
        {
            // Nothing to load, so the data set is left exactly as it was.
            if (refs.Count == 0)
            {
                return;
            }

            AlfaInstRefArray iRefs = new AlfaInstRefArray(refs);
            // GetInstances fills each entry's Instance in place; an entry whose Instance stays
            // null is skipped below.
            GetInstances(iRefs);
            int i;
            int j;
            for (i = 0; i < iRefs.Count; i++)
            {
                AlfaInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    // The new row is the last one, which is why the cells below are reached
                    // through ds[ds.Count - 1].
                    ds.AddEmptyRow(inst.Reference);
                    for (j = 0; j < ds.Columns.Count; j++)
                    {
                        // Column names in angle brackets are pseudo-columns computed from the
                        // instance's class rather than read as properties; any other name is
                        // looked up with inst.GetValue.
                        if (ds.Columns[j] == "<ClassName>")
                        {
                            ds[ds.Count - 1][j].Set(inst.Class.Name);
                        }
                        else if (ds.Columns[j] == "<ClassCaption>")
                        {
                            ds[ds.Count - 1][j].Set(inst.Class.Caption);
                        }
                        else if (ds.Columns[j] == "<ClassStereotypeCaption>")
                        {
                            // The class caption is written first as a fallback, so the cell holds
                            // it when the class has no stereotypes or the instance's Stereotype
                            // value is missing, undefined or not a string.
                            AlfaValue v = ds[ds.Count - 1][j];
                            v.Set(inst.Class.Caption);

                            // Кэпшн из <Стереотипа>.
                            if (inst.Class.HasStereotypes)
                            {
                                AlfaValue stereotypeValue = inst.GetValue("Stereotype");
                                if (stereotypeValue != null && stereotypeValue.Defined() && stereotypeValue is AlfaStrValue)
                                {
                                    var stereotypeName = ((AlfaStrValue)stereotypeValue).Datum;
                                    var stereotypeCaption = inst.Class.Caption;
                                    var stereotype = inst.Class.Stereotypes.Find(stereotypeName);
                                    // A stereotype that is not found, or has an empty or null
                                    // caption, leaves stereotypeCaption at the class caption, so
                                    // the cell is never set to an empty caption from here.
                                    if (stereotype != null && !stereotype.Caption.IsEmptyOrNull())
                                    {
                                        stereotypeCaption = stereotype.Caption;
                                    }

                                    v.Set(stereotypeCaption);
                                }
                            }
                        }
                        else
                        {
                            AlfaValue v = inst.GetValue(ds.Columns[j]);
                            // Missing or undefined property values leave the cell undefined
                            // instead of writing an empty value.
                            if (v != null && v.Defined())
                            {
                                ds[ds.Count - 1][j].Set(v);
                            }
                        }
                    }
                }
            }
        }

        // Получить набор данных по массиву ссылок на объекты
        public AlfaDataSet GetDataSet(AlfaRefArray refs, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            AlfaDataSet ds = new AlfaDataSet(showProps, sortProps);
            ds.ModelSource = this;
            // With no references the data set is returned with its columns but no rows, and
            // unsorted.
            if (refs.Count == 0)
            {
                return ds;
            }

            AlfaInstRefArray iRefs = new AlfaInstRefArray(refs);
            // References are resolved in one GetInstances call; the rows are then added in
            // reference order and sorted at the end.
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                AlfaInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    ds.AddRow(inst);
                }
            }

            ds.Sort();
            return ds;
        }

        ///<summary>
        /// Получить набор данных по массиву ссылок на объекты
        ///</summary>
        ///<param name="refs">Массив ссылок</param>
        ///<param name="showProps">Имена свойств отображаемых в наборе данных</param>
        ///<param name="sortProps">Имена свойств отображаемых в наборе данных по которым производить сортировку.
        /// <remarks>
        /// Тип параметра string выбран для того, чтобы не создавать отдельного
        /// массива строк в сценариях, которые работают с набором данных.
        /// Строка может быть разбита на подстроки с помощью TorlafenStrArray.Parse(string, string)
        /// </remarks>
        ///</param>
        public AlfaDataSet GetTransactionalDataSet(AlfaRefArray refs, string showProps, string sortProps)
        {
            // Builds its result exactly like GetDataSet(AlfaRefArray, string, string), defaulting
            // showProps to Name, skipping references that do not load and sorting the rows.
            if (showProps == "")
            {
                showProps = "Name";
            }

            AlfaDataSet ds = new AlfaDataSet(showProps, sortProps);
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            AlfaInstRefArray iRefs = new AlfaInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                AlfaInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    ds.AddRow(inst);
                }
            }

            ds.Sort();
            return ds;
        }

        /// <summary>
        /// Возвращает юзернейм DataCulture к указанному значению, выполняет запрос объектов для обновления и возвращает
        /// юзернейм к предыдущему значению.
        /// </summary>
        /// <param name="refs">Массив ссылок</param>
        /// <param name="showProps">Имена свойств отображаемых в наборе данных</param>
        /// <param name="sortProps">Имена свойств отображаемых в наборе данных по которым производить сортировку.</param>
        /// <remarks>
        /// Тип параметра string выбран для того, чтобы не создавать отдельного
        /// массива строк в сценариях, которые работают с набором данных.
        /// Строка может быть разбита на подстроки с помощью TorlafenStrArray.Parse(string, string)
        /// </remarks>
        public AlfaDataSet GetDataSetForUpdate(AlfaRefArray refs, string showProps, string sortProps)
        {
            // SetDataCulture returns the culture that was in effect, and the finally block
            // restores it even when GetDataSet throws, so the switch to -1 lasts only for this one
            // query.
            int previousUserCulture = SetDataCulture(-1);
            try
            {
                return GetDataSet(refs, showProps, sortProps);
            }
            finally
            {
                SetDataCulture(previousUserCulture);
            }
        }

        public AlfaDataSet GetDataSet(AlfaRefArray refs, string showProps)
        {
            // The data set is built from showProps as passed, before the Name fallback below, and
            // with no sort properties, so this overload never sorts.
            AlfaDataSet ds = new AlfaDataSet(showProps, "");
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            if (showProps == "")
            {
                showProps = "Name";
            }

            AlfaInstRefArray iRefs = new AlfaInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                AlfaInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    // Each row also takes the instance's Mandates, which the other reference-based
                    // overloads do not copy.
                    ds.AddRow(inst).Mandates = inst.Mandates;
                }
            }

            return ds;
        }

        ///<summary>
        /// Перепрочитать набор данных (как после def).
        ///</summary>
        ///<param name="ds">Набор данных</param>
        public AlfaDataSet GetDataSet(AlfaDataSet ds)
        {
            // Reloads the instances named by the data set's BaseReferences and adds them as rows
            // to the same data set, which is then returned; an empty BaseReferences returns it
            // untouched.
            if (ds.BaseReferences.Count == 0)
            {
                return ds;
            }

            // A new AlfaInstRefArray is built from BaseReferences so GetInstances can attach
            // loaded instances without touching the data set's own list.
            AlfaInstRefArray iRefs = new AlfaInstRefArray(ds.BaseReferences);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                AlfaInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    ds.AddRow(inst);
                }
            }

            ds.Sort();
            return ds;
        }

        /// <summary>
        /// The data sets in the input are refreshed in place and the same objects are collected
        /// into a new array of the same count, in the same order.
        /// </summary>
        public virtual AlfaDataSetArray GetDataSets(AlfaDataSetArray anArray)
        {
            AlfaDataSetArray dsArray = new AlfaDataSetArray(anArray.Count);

            for (int i = 0; i < anArray.Count; i++)
            {
                AlfaDataSet ds = anArray[i];
                // The return value is not needed because GetDataSet(AlfaDataSet) fills and returns
                // the very object it is given.
                GetDataSet(ds);
                dsArray.Add(ds);
            }

            return dsArray;
        }

        ///<summary>
        /// Выполнить объект <c>TorlafenSql</c>.
        ///</summary>
        ///<param name="anSqlObj">Объект <c>TorlafenSql</c></param>
        public AlfaDataSetBuffer GetDataSetEx(AlfaSql anSqlObj)
        {
            // The query text is used twice: once to pick a parser for this model source and once
            // to build the parsed query.
            AlfaSqlParser parser = AlfaSqlParser.GetParser(anSqlObj.GetQuery(), this);
            AlfaSqlQuery query = parser.CreateQuery(anSqlObj.GetQuery());
            // Each run setting of the AlfaSql is copied onto the parsed query so that GetSqlText
            // and the execution below see the same limits, mandates and escaping as the caller
            // set.
            query.ExecuteInstructions = anSqlObj.ExecuteInstructions;
            query.MaxRecCount = anSqlObj.MaxRecCount;
            query.Mandates = anSqlObj.Mandates;
            query.AutoDSInfo = anSqlObj.AutoDSInfo;
            query.EscapeChar = anSqlObj.EscapeChar;
            query.ShouldSplitInOperatorExpression = anSqlObj.ShouldSplitInOperatorExpression;
            // Parameters are bound only when there are some, so a query without parameters keeps
            // its search tree as parsed.
            if (anSqlObj.Parameters.Count != 0)
            {
                query.SearchRoot.SetParameters(anSqlObj.Parameters, false, query.ShouldSplitInOperatorExpression);
            }

            query.SearchRoot.SetMatchCase(anSqlObj.MatchCase);
            // An AlfaSql that names no sort order (None) keeps the one parsed from its SORT.
            if (anSqlObj.SortOrder != SqlSortOrder.None)
                query.SortOrder = anSqlObj.SortOrder;
            // Only select statements carry a WhereRefs list; other AlfaSql kinds run without it.
            if (anSqlObj is AlfaSelectSql)
            {
                query.WhereRefs.Set(((AlfaSelectSql)anSqlObj).WhereRefs);
            }

            return GetDataSetEx(query);
        }

        /// <summary>
        /// Generates SQL from the query, writes a buffer header, streams each record into the
        /// buffer as a row header followed by typed values, a stereotype index and data quality,
        /// then rewrites the header with the final row count.
        /// </summary>
        private AlfaDataSetBuffer GetDataSetEx(AlfaSqlQuery aQuery)
        {
            // Сгенерировать SQL-запрос.
            string sql = aQuery.GetSqlText();

            // Создать набор данных.
            AlfaDataSetBuffer ds = new AlfaDataSetBuffer();
            // Columns follow ShowProperties one to one, and the same order is used when reading
            // each record below, so the two loops must stay in step.
            for (int i = 0; i < aQuery.ShowProperties.Count; i++)
            {
                AlfaQueryProperty qp = aQuery.ShowProperties[i];
                // Only plain properties can become buffer columns; any extended show property
                // stops the whole call with an exception before SQL runs.
                if (!qp.IsProperty)
                {
                    throw new AlfaCoreException(Tr.Translate("The GetDataSetEx statement cannot be " +
                        "called for queries with extended Show properties."));
                }

                AlfaClass aClass = FindClassByName(qp.ClassName);
                string colName = qp.Name;
                // Extended queries can show properties from several classes, so their column names
                // are prefixed with the class name, for example Person.Name instead of Name.
                if (aQuery is AlfaSqlQuery_Ext)
                {
                    colName = qp.GetClassName() + "." + qp.Name;
                }

                AlfaValueType propType = AlfaValueType.Unknown;
                AlfaProperty p = aClass.GetProperty(qp.Name);
                propType = p.Type;
                // Aggregates change the column type: COUNT always yields Integer, and AVG of a
                // numeric property yields Real, so an AVG over an Integer property still gets a
                // Real column while AVG over a non-numeric property keeps the property's own type.
                if (qp.Function == "COUNT")
                {
                    propType = AlfaValueType.Integer;
                }

                if (qp.Function == "AVG")
                {
                    if (p.IsNumeric())
                    {
                        propType = AlfaValueType.Real;
                    }
                }

                ds.AddColumn(colName, propType);
            }

            // Sort columns use the same naming as the show columns, so a sort column name matches
            // a show column name when the same property is both shown and sorted.
            for (int i = 0; i < aQuery.SortProperties.Count; i++)
            {
                AlfaQueryProperty qp = aQuery.SortProperties[i];
                string colName = qp.Name;
                if (aQuery is AlfaSqlQuery_Ext)
                {
                    colName = qp.GetClassName() + "." + qp.Name;
                }

                ds.SortColumns.Add(colName);
            }

            // Only the first sort column becomes the current one, and the query's sort order is
            // applied only when at least one sort column exists.
            if (ds.SortColumns.Count != 0)
            {
                ds.CurrentSortColumn = ds.SortColumns[0];
                ds.SortOrder = aQuery.SortOrder;
            }

            // Автоматическое создание информации о колонках.
            if (aQuery.AutoDSInfo && ds.Columns.Count > 0)
            {
                ds.Info = new AlfaDataSetInfo();

                if (ds.Columns.Count > 0)
                {
                    // Each column gets an equal share of a width of 100, but never less than 10;
                    // for example 3 columns give 33 each, while 15 columns give 100 / 15 = 6,
                    // raised to 10.
                    int width = Math.Max(100 / ds.Columns.Count, 10);

                    for (int i = 0; i < aQuery.ShowProperties.Count; i++)
                    {
                        AlfaQueryProperty p = aQuery.ShowProperties[i];
                        string showName = p.GetDefaultShowName(this, false);

                        // Если существует, включаем класс свойства
                        if (ds.Info.FindColumnByShowName(showName) != null)
                        {
                            // When the short show name is already taken by an earlier column, the
                            // name including the property's class is used instead, so two Name
                            // properties from different classes get distinct captions.
                            showName = p.GetDefaultShowName(this, true);
                        }

                        ds.Info.CreateColInfo(showName, i, width);
                    }
                }
            }

            // Создать заголовок набора данных.
            ds.WriteDataSetHeader();

            // Выполнить запрос в БД.
            int rc = 0;
            // The reader starts as null so the finally block knows what to dispose.
            AlfaDbReader dbReader = null;
            try
            {
                dbReader = DB.CreateReader();
                // A MaxRecCount of -1 means no limit; any other value is handed to the driver
                // through ExecuteWithLimit.
                if (aQuery.MaxRecCount == -1)
                {
                    dbReader.Execute(sql);
                }
                else
                {
                    dbReader.ExecuteWithLimit(sql, aQuery.MaxRecCount);
                }

                int dsSize = 0;

                // Максимальный размер набора данных с учетом включенной опции TorlafenSolutionSettings#MaxSelectDataSetSize.
                // Если опция выключена, возвращаемое значение - минус один.
                int maxDataSetMemorySize = GetMaxDataSetMemorySize();
                bool recordIsEmpty = true;
                while (dbReader.NextRecord())
                {
                    rc++;

                    // Заполнить строку набора данных.
                    string classId = dbReader.GetStringField(0, out recordIsEmpty);
                    // Each record starts with two fixed fields, the class id as a string at index
                    // 0 and the instance id as an integer at index 1, so property values begin at
                    // index 2.
                    int instId = dbReader.GetIntField(1, out recordIsEmpty);
                    int pos = 2;
                    ds.WriteRowHeader(classId, instId);
                    dsSize += 100;

                    int colInd = pos;
                    // colInd moves forward exactly once per show property, whichever branch is
                    // taken, so the reader position stays aligned with the column order used in
                    // the SELECT.
                    for (int i = 0; i < aQuery.ShowProperties.Count; i++)
                    {
                        AlfaQueryProperty qp = aQuery.ShowProperties[i];
                        AlfaClass aClass = FindClassByName(qp.ClassName);
                        AlfaProperty p = aClass.GetProperty(qp.Name);
                        // The switch is on the property's own type, not on the column type set
                        // earlier, so COUNT and AVG values are still read with the property type's
                        // getter. Every listed case ends with continue; the increment after the
                        // switch is reached only for types not listed here.
                        switch (p.Type)
                        {
                            case AlfaValueType.Reference:
                                string refStr = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(AlfaValueType.String, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(AlfaValueType.String, refStr);
                                }

                                continue;
                            case AlfaValueType.Boolean:
                                bool boolVal = dbReader.GetBoolField(colInd++, out recordIsEmpty);
                                // An empty boolean is written with type Unknown so it can be told
                                // apart from a stored false.
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(AlfaValueType.Unknown, boolVal);
                                }
                                else
                                {
                                    ds.WriteRowValue(AlfaValueType.Boolean, boolVal);
                                }

                                continue;
                            case AlfaValueType.SingleRelation:
                                string relationStr = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(AlfaValueType.SingleRelation, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(AlfaValueType.SingleRelation, relationStr);
                                }

                                continue;
                            case AlfaValueType.DateTime:
                            case AlfaValueType.Date:
                            case AlfaValueType.Time:
                                DateTime dtVal = dbReader.GetDateTimeField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(p.Type, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, dtVal);
                                }

                                continue;
                            case AlfaValueType.Real:
                                double dblVal = dbReader.GetDoubleField(colInd++, out recordIsEmpty);
                                // Empty numbers are written as the minimum value of their type,
                                // double.MinValue for Real and int.MinValue for Integer, in place
                                // of a null.
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(p.Type, double.MinValue);
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, dblVal);
                                }

                                continue;
                            case AlfaValueType.Integer:
                                int intVal = dbReader.GetIntField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(p.Type, int.MinValue);
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, intVal);
                                }

                                continue;
                            case AlfaValueType.Text:
                            case AlfaValueType.Url:
                                string pathVal = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(p.Type, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, pathVal);
                                }

                                continue;
                            case AlfaValueType.Bindata:
                                string strVal = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(p.Type, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, strVal);
                                }

                                continue;
                            case AlfaValueType.Unknown:
                            case AlfaValueType.Path:
                            case AlfaValueType.Procedure:
                                // These types read nothing but still consume their SELECT column,
                                // keeping later properties at the right index.
                                colInd++;
                                continue;
                            case AlfaValueType.String:
                                string str = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(AlfaValueType.String, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(AlfaValueType.String, str);
                                }

                                continue;
                            case AlfaValueType.ByteArray:
                                using (AlfaBuffer buffer = new AlfaBuffer())
                                {
                                    // The blob is opened before it is read and freed after the
                                    // value is written, and the same colInd is used for all three
                                    // calls before it moves on.
                                    dbReader.OpenBlob(colInd);
                                    int size = dbReader.GetBlobField(colInd, buffer, out recordIsEmpty);
                                    // Reset is called right after the read and before the buffer's
                                    // contents are taken; an empty blob is written as a null byte
                                    // array.
                                    buffer.Reset();
                                    if (recordIsEmpty)
                                    {
                                        ds.WriteRowValue(p.Type, (byte[])null);
                                    }
                                    else
                                    {
                                        // Trimming the capacity to the data size makes GetBuffer
                                        // return exactly the blob's bytes.
                                        buffer.SetCapacityToSize();
                                        ds.WriteRowValue(p.Type, buffer.GetBuffer());
                                    }

                                    dbReader.FreeBlob(colInd);
                                    colInd++;
                                    continue;
                                }
                        }

                        colInd++;
                    }

                    // A stereotype index of -1 is written when the query does not read stereotypes
                    // or the stereotype field is empty.
                    int stereotypeIndex = -1;
                    // The stereotype and data quality fields follow all show property columns, in
                    // that order, so they are read only after the property loop has moved colInd
                    // past them.
                    if (aQuery.ReadStereotype)
                    {
                        string stereotype = dbReader.GetStringField(colInd++, out recordIsEmpty);
                        if (!recordIsEmpty)
                        {
                            stereotypeIndex = aQuery.SearchRoot.Class.GetStereotypeIndex(stereotype);
                        }
                    }

                    ds.WriteRowSterotype(stereotypeIndex);

                    // Качество данных по умолчанию.
                    int dataQuality = 100;
                    // Defaults of 100 and an empty comment are written when the query does not
                    // read data quality or the fields are empty; each field is checked on its own.
                    string dataQualityComment = "";
                    if (aQuery.ReadDataQuality)
                    {
                        string comment = dbReader.GetStringField(colInd++, out recordIsEmpty);
                        if (!recordIsEmpty)
                        {
                            dataQualityComment = comment;
                        }

                        int dq = dbReader.GetIntField(colInd++, out recordIsEmpty);
                        if (!recordIsEmpty)
                        {
                            dataQuality = dq;
                        }
                    }

                    ds.WriteRowDataQuality(dataQualityComment, dataQuality);
                    // The row that takes the count past MaxRecCount has already been written when
                    // Overflow is set; for example with a limit of 50, the 51st record is written,
                    // Overflow becomes true and rc ends at 51.
                    if (aQuery.MaxRecCount != -1 && rc > aQuery.MaxRecCount)
                    {
                        ds.Overflow = true;
                        break;
                    }

                    // The buffer's own Size is compared in whole mebibytes against the configured
                    // limit, and -1 turns the check off, as in CreateDataSetFromReader.
                    if (maxDataSetMemorySize != -1 && ds.Size / 1048576 > maxDataSetMemorySize)
                    {
                        throw new AlfaSolutionException(Tr.Translate("The data set is too large. Refine your search."));
                    }
                }
            }
            finally
            {
                // The reader is disposed whether reading ends normally, breaks on overflow or
                // throws on the size limit.
                dbReader.Dispose();
            }

            // Записать счетчик строк набора данных.
            ds.RowCount = rc;

            // Перезаписать заголовок набора данных.
            ds.WriteDataSetHeader();

            return ds;
        }

        /// <summary>
        /// Получить набор данных по ссылкам
        /// </summary>
        /// <param name="refs">Массив ссылок</param>
        /// <param name="showProps">Имена свойств отображаемых в наборе данных</param>
        /// <param name="sortProps">Имена свойств отображаемых в наборе данных по которым производить сортировку.
        /// <remarks><para>Тип параметра string выбран для того, чтобы не создавать отдельного
        /// массива строк в сценариях, которые работают с набором данных.
        /// Строка может быть разбита на подстроки с помощью TorlafenStrArray.Parse(string, string)</para>
        /// </remarks></param>
        public AlfaDataSet GetDataSetEx(AlfaRefArray refs, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            AlfaDataSet ds = new AlfaDataSet(showProps, sortProps);
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            // The empty data set only served the early return; from here ds stays null until the
            // first per-class result arrives.
            ds = null;
            // A copy is consumed by the loop, so the caller's refs array is not changed.
            AlfaRefArray classRefs = new AlfaRefArray(refs);
            AlfaRefArray iRefs = new AlfaRefArray();
            // The loop ends only when classRefs becomes empty, so SortReferencesByClass must move
            // the references it places in iRefs out of classRefs on every pass.
            while (classRefs.Count > 0)
            {
                int classId = AlfaRefArray.SortReferencesByClass(classRefs, iRefs);
                // A class id of 0 or an unknown class skips that group, and its references add no
                // rows.
                if (classId != 0)
                {
                    AlfaClass aClass = FindClassById(classId);
                    if (aClass != null)
                    {
                        // One select per class fetches all that class's references at once with
                        // the requested show and sort properties.
                        AlfaSelectSql sql = new AlfaSelectSql(aClass.Name, iRefs, showProps, sortProps);
                        AlfaDataSet dsClass = GetDataSet(sql);
                        if (dsClass != null)
                        {
                            // The first class result becomes the combined data set itself, and
                            // later non-empty class results are appended to it.
                            if (ds == null)
                            {
                                ds = dsClass;
                            }
                            else
                            {
                                if (dsClass.Count > 0)
                                {
                                    ds.AddDataSet(dsClass, false);
                                }
                            }
                        }
                    }
                }
            }

            // Rows from different classes are merged unsorted, so one final Sort orders the
            // combined set; if no class yielded a data set, an empty one with the requested
            // columns is returned.
            if (ds != null)
            {
                ds.Sort();
            }
            else
            {
                ds = new AlfaDataSet(showProps, sortProps);
                ds.ModelSource = this;
            }

            return ds;
        }

        public AlfaDataTree GetDataTree(AlfaRefArray refs, AlfaDataTree aDataTree)
        {
            // The tree is bound to this model source before Execute runs, and the same object that
            // was passed in is returned.
            aDataTree.ms = this;
            aDataTree.Execute(this, refs);
            return aDataTree;
        }

        public AlfaDataNet GetDataNet(AlfaRefArray refs, AlfaDataNet aDataNet)
        {
            // Same pattern as GetDataTree: bind, execute with the references, and return the
            // caller's own object.
            aDataNet.ms = this;
            aDataNet.Execute(this, refs);
            return aDataNet;
        }

        public int ExecuteNativeSqlDirect(string aNativeSql)
        {
            // Resolves to the three-parameter overload with asLogString left false, so the
            // statement is run inside its own transaction and is not logged.
            return ExecuteNativeSqlDirect(aNativeSql, true);
        }

        /// <summary>
        /// With asLogString the statement is written to the database log before it runs.
        /// </summary>
        public int ExecuteNativeSqlDirect(string aNativeSql, bool bOpenTransaction = true, bool asLogString = false)
        {
            int result = 0;
            if (asLogString)
            {
                LogHelper.WriteInfo(LogSubjects.Database, aNativeSql);
            }
            // When the database already has an open transaction the statement joins it, whatever
            // bOpenTransaction says, so this method never starts or ends a transaction it does not
            // own.
            if (DB.Transaction != null)
            {
                bOpenTransaction = false;
            }

            if (bOpenTransaction)
            {
                DB.StartTransaction();
            }

            // bOk turns true only after ExecuteSql returns, so EndTransaction commits on success
            // and rolls back when ExecuteSql throws, and the exception still reaches the caller.
            bool bOk = false;
            try
            {
                result = DB.ExecuteSql(aNativeSql);
                bOk = true;
            }
            finally
            {
                if (bOpenTransaction)
                {
                    DB.EndTransaction(bOk);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the statements in array order in one transaction; if one fails, the later ones are
        /// not run and an owned transaction is ended with bOk false, undoing the earlier ones.
        /// </summary>
        public void ExecuteNativeSqlDirect(AlfaStrArray anSqlArray, bool bOpenTransaction)
        {
            if (DB.Transaction != null)
            {
                bOpenTransaction = false;
            }

            if (bOpenTransaction)
            {
                DB.StartTransaction();
            }

            bool bOk = false;
            try
            {
                for (int i = 0; i < anSqlArray.Count; i++)
                {
                    DB.ExecuteSql(anSqlArray[i]);
                }

                bOk = true;
            }
            finally
            {
                if (bOpenTransaction)
                {
                    DB.EndTransaction(bOk);
                }
            }
        }

        /// <summary>
        /// Static form of the array overload that works on a given database instead of this model
        /// source's DB, with the same rule of joining an already open transaction.
        /// </summary>
        public static void ExecuteNativeSqlDirect(AlfaDatabase aDB, AlfaStrArray anSqlArray, bool bOpenTransaction)
        {
            if (aDB.Transaction != null)
            {
                bOpenTransaction = false;
            }

            if (bOpenTransaction)
            {
                aDB.StartTransaction();
            }

            bool bOk = false;
            try
            {
                for (int i = 0; i < anSqlArray.Count; i++)
                {
                    aDB.ExecuteSql(anSqlArray[i]);
                }

                bOk = true;
            }
            finally
            {
                if (bOpenTransaction)
                {
                    aDB.EndTransaction(bOk);
                }
            }
        }

        #region ITorlafenTransactionsService

        /// <summary>
        /// Получить массив отношений по передаваемому условию
        /// </summary>
        /// <param name="aNativeSql">Условие</param>
        public AlfaRelationArray GetRelationsBySql(string aNativeSql)
        {
            // A new relation manager is created per call, so no relation state is kept between
            // calls.
            AlfaRelationManager relManager = new AlfaRelationManager(this);
            return relManager.GetRelationsBySql(aNativeSql);
        }

        /// <summary>
        /// Проверяет наличие отношений у объекта
        /// </summary>
        /// <param name="aRef">Ссылка на объект</param>
        public bool RelationsFromExist(AlfaReference aRef)
        {
            return new AlfaRelationManager(this).RelationsFromExist(aRef);
        }

        /// <summary>
        /// Проверяет наличие отношений к объекту
        /// </summary>
        /// <param name="aRef">Ссылка на объект</param>
        public bool RelationsToExist(AlfaReference aRef)
        {
            return new AlfaRelationManager(this).RelationsToExist(aRef);
        }

        public int GetRecordsCount(int aClassId)
        {
            AlfaDbReader dbReader = null;
            int count = 0;
            try
            {
                AlfaClass aClass = FindClassById(aClassId);
                // The count covers every row of the class's table; reader setup happens inside the
                // try so the finally block handles a reader that was never created.
                string strQuery = "SELECT COUNT(REFSTR) FROM " + aClass.DBTableName;
                dbReader = DB.CreateReader();
                dbReader.Execute(strQuery);
                bool recordIsEmpty = true;
                // COUNT always returns one record, so the result of NextRecord is not checked
                // before field 0 is read.
                dbReader.NextRecord();
                count = dbReader.GetIntField(0, out recordIsEmpty);
            }
            finally
            {
                // The null-conditional call covers a failure before the reader was created, such
                // as in FindClassById.
                dbReader?.Dispose();
            }

            return count;
        }

        /// <summary>
        /// Записывает права объекта.
        /// </summary>
        /// <param name="instances">Объекты.</param>
        /// <returns>True - если успешно.</returns>
        public bool InsertClassInstanceRights(AlfaInstArray instances)
        {
            return false;
        }

        public AlfaMemTransaction GetActiveTransaction()
        {
            // With no outermost transaction there is nothing to ask, so null means no in-memory
            // transaction is open.
            if (memTransaction == null)
            {
                return null;
            }

            return memTransaction.GetActiveTransaction();
        }
        #endregion

        /// <summary>
        /// Drops the whole transaction chain by clearing memTransaction without calling RollBack,
        /// so no undo step runs and GetActiveTransaction returns null afterwards.
        /// </summary>
        public void EmergencyCloseTransaction()
        {
            memTransaction = null;
        }

        /// <summary>
        /// Gets or sets the mem transaction.
        /// </summary>
        /// <value>The mem transaction.</value>
        public AlfaMemTransaction MemTransaction { get => memTransaction; set => memTransaction = value; }

        /// <summary>
        /// True exactly when GetActiveTransaction finds an active transaction, nested or not.
        /// </summary>
        public bool InTransaction()
        {
            if (GetActiveTransaction() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Начинает транзакцию.
        /// </summary>
        /// <param name="bPersistent">Является ли транзакция персистентной.</param>
        /// <returns>True - успешно.</returns>
        public bool StartInMemoryTransaction(bool bPersistent)
        {
            return StartInMemoryTransaction(bPersistent, false);
        }

        /// <summary>
        /// Начинает транзакцию с документом.
        /// </summary>
        /// <returns>True - успешно.</returns>
        public bool StartIDocTransaction()
        {
            // The active transaction is marked as a document transaction after starting; when one
            // was already open, the transaction marked is the one GetActiveTransaction returns.
            StartInMemoryTransaction(true, false);
            AlfaMemTransaction transaction = GetActiveTransaction();
            if (transaction != null)
            {
                transaction.IsDocTransaction = true;
                return true;
            }

            return false;
        }

        public bool StartInMemoryTransaction(bool bPersistent, bool bWorldOnly)
        {
            // If a transaction is open, the new one is built on top of it; memTransaction keeps
            // holding the outermost one, and the new object is not stored here, so later calls
            // reach it through GetActiveTransaction.
            AlfaMemTransaction aTrans = GetActiveTransaction();
            if (aTrans != null)
            {
                new AlfaMemTransaction(aTrans, bPersistent);
                return true;
            }

            // Only the outermost transaction is stored in memTransaction and gets the IsWorldOnly
            // flag; nested ones receive bWorldOnly nowhere in this method.
            memTransaction = new AlfaMemTransaction(this, bPersistent);
            memTransaction.IsWorldOnly = bWorldOnly;
            return true;
        }

        /// <summary>
        /// Проверить наличие изменений в транзакции и сохранить
        /// </summary>
        /// <param name="bCommit">Сохранять транзакцию или нет</param>
        /// <param name="bUpdateOnlyChangedProperties">Вызывать обновление только измененных свойств или всего объекта</param>
        /// <returns>Результат сохранения транзакции</returns>
        public AlfaTransactionResult EndInMemoryTransaction(bool bCommit, bool bUpdateOnlyChangedProperties = false)
        {
            if (bCommit)
            {
                return CommitInMemoryTransaction(bUpdateOnlyChangedProperties);
            }

            // Rolling back acts on the active, innermost transaction only; the result reports
            // Executed false, and with no open transaction RollbackInMemoryTransaction simply
            // returns.
            AlfaMemTransaction transaction = GetActiveTransaction();
            RollbackInMemoryTransaction(transaction);
            return new AlfaTransactionResult() { Executed = false };
        }

        /// <summary>
        /// Передать данные транзакции в пользуемую модель
        /// </summary>
        /// <returns>Успешность соханения данных</returns>
        public AlfaTransactionResult CommitInMemoryTransaction(bool bUpdateOnlyChangedProperties = false)
        {
            // Committing with nothing open throws rather than returning a result.
            AlfaMemTransaction aTrans = GetActiveTransaction();
            if (aTrans == null)
            {
                throw new AlfaCoreException(Tr.Translate("Attempt to perform a non-existent transaction."));
            }

            try
            {
                // Previous is read before Commit runs, and after a successful commit it decides
                // how the chain is cut: no previous transaction clears memTransaction, otherwise
                // only the link to the committed one is removed, making the previous one active
                // again.
                AlfaMemTransaction transaction = aTrans.Previous;
                AlfaTransactionResult result = aTrans.Commit(bUpdateOnlyChangedProperties);
                if (transaction == null)
                {
                    memTransaction = null;
                }
                else
                {
                    transaction.Next = null;
                }

                return result;
            }
            catch (Exception exception)
            {
                // When Commit throws, the transaction is rolled back only if it asks for that;
                // either way the exception is passed on to the caller.
                if (aTrans.RollbackTransactionIfFailed)
                {
                    RollbackInMemoryTransaction(aTrans);
                }

                throw exception;
            }
        }

        /// <summary>
        /// Откатить изменения из транзакции
        /// </summary>
        /// <param name="aTrans">Транзакция</param>
        public void RollbackInMemoryTransaction(AlfaMemTransaction aTrans)
        {
            if (aTrans == null)
            {
                return;
            }

            try
            {
                // Errors during rollback are logged and not rethrown, and the finally block still
                // unlinks the transaction, so the chain is always shortened by one.
                aTrans.RollBack();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Exception, ex.Message, ex);
            }
            finally
            {
                // Same unlinking rule as in CommitInMemoryTransaction: an outermost transaction
                // clears memTransaction, a nested one is cut off from its previous transaction.
                if (aTrans.Previous == null)
                {
                    memTransaction = null;
                }
                else
                {
                    aTrans.Previous.Next = null;
                }
            }
        }

        /// <summary>
        /// Проверяет существование объекта в транзакции и возвращает значение в случае нахождения.
        /// </summary>
        /// <param name="iRefs">Объекты.</param>
        public void GetTransactionInstances(AlfaInstRefArray iRefs)
        {
            // Without an open in-memory transaction the references are left as they are.
            AlfaMemTransaction transaction = GetActiveTransaction();
            if (transaction == null)
            {
                return;
            }

            transaction.GetTransactionInstances(iRefs);
        }

        /// <summary>
        /// Applies a database transaction to the instances held in memory, in a fixed order:
        /// inserted and updated instances first, then removed relations, then added relations, and
        /// deleted instances last, so relation changes still find their source instances in memory.
        /// Always returns true.
        /// </summary>
        public bool ExecuteTransactionInMemory(AlfaTransaction aTrans)
        {
            // Пустая транзакция.
            if (aTrans.IsEmpty())
            {
                return true;
            }

            // Несохраненные объекты.
            int i;
            AlfaInstance inst;
            for (i = 0; i < aTrans.InstancesToInsert.Count; i++)
            {
                inst = aTrans.InstancesToInsert[i];
                // Inserted and updated instances are both added the same way, with the second
                // argument true in both cases.
                AddInstanceIntoMemory(inst, true);
            }

            // Измененные объекты.
            for (i = 0; i < aTrans.InstancesToUpdate.Count; i++)
            {
                inst = aTrans.InstancesToUpdate[i];
                AddInstanceIntoMemory(inst, true);
            }

            // Удаляемые отношения.
            for (i = 0; i < aTrans.RelationsToDelete.Count; i++)
            {
                AlfaRelation rel = aTrans.RelationsToDelete[i];
                // Relations whose source instance is not in memory are skipped.
                AlfaInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    AlfaValue v = inst0.Properties[rel.PropId];
                    if (v.Defined())
                    {
                        // A single relation is cleared without comparing its target with
                        // rel.ToRef, unlike RemoveRelationsFromMemory, which clears it only when
                        // it points to that target.
                        if (v.Type == AlfaValueType.SingleRelation)
                        {
                            v.Clear();
                        }

                        if (v.Type == AlfaValueType.ReferenceArray)
                        {
                            ((AlfaRefCValue)v).Datum.Remove(rel.ToRef);
                        }
                    }
                }
            }

            // Добавляемые отношения.
            for (i = 0; i < aTrans.RelationsToInsert.Count; i++)
            {
                AlfaRelation rel = aTrans.RelationsToInsert[i];
                AlfaInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    AlfaValue v = inst0.Properties[rel.PropId];
                    // The value type decides how the target is attached: a single relation is
                    // overwritten with the new target, and a reference array gets it added.
                    if (v.Type == AlfaValueType.SingleRelation)
                    {
                        ((AlfaRefValue)v).Set(rel.ToRef);
                    }

                    if (v.Type == AlfaValueType.ReferenceArray)
                    {
                        ((AlfaRefCValue)v).Adjoin(rel.ToRef);
                    }
                }
            }

            // Удаляемые объекты.
            for (i = 0; i < aTrans.InstancesToDelete.Count; i++)
            {
                // Deletions run last so that relation removals and inserts above can still find
                // their source instances.
                RemoveInstanceFromMemory(aTrans.InstancesToDelete[i]);
            }

            return true;
        }

        /// <summary>
        /// Removes the given relations from the in-memory source instances only; nothing is written
        /// to the database.
        /// </summary>
        public void RemoveRelationsFromMemory(AlfaRelationArray rels)
        {
            for (int i = 0; i < rels.Count; i++)
            {
                AlfaRelation rel = rels[i];
                AlfaInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    AlfaValue v = inst0.Properties[rel.PropId];
                    if (v.Defined())
                    {
                        // A single relation is cleared only when it currently points at the
                        // relation's target, so a property that was already moved to another
                        // object is left alone.
                        if (v.Type == AlfaValueType.SingleRelation && ((AlfaRefValue)v).Datum.Equals(rel.ToRef))
                        {
                            v.Clear();
                        }

                        if (v.Type == AlfaValueType.ReferenceArray)
                        {
                            ((AlfaRefCValue)v).Datum.Remove(rel.ToRef);
                        }
                    }
                }
            }
        }
    }
}
