using System;
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using TordaFen.Automation;
using TordaFen.Automation.Condition;
using TordaFen.ModelSource;
using TordaFen.ModelSource.ModelBase;
using TordaFen.ModelSource.ModelSourceServices;
using TorlafenDatabaseInterface;
using MibeNor;
using System.Data;
using System.Linq;

namespace TordaFen
{
    /// <summary>
    /// Model source object.
    /// </summary>
    public partial class TorlafenModelSource : ITorlafenClassesService, ITorlafenClassInstancesService, ITorlafenTransactionsService, ITorlafenDataSetService, ITorlafenCultureService, ITorlafenConditionExecutionService
    {
        /// <summary>
        /// Создаёт набор данных из итератора, <c>ADODataSetReader</c> используется для получения 
        /// данных из базы и заполнения набора данных.
        /// </summary>
        /// <param name="aReader"></param>
        public TorlafenDataSet CreateDataSetFromReader(TorlafenDbReader aReader)
        {
            // Создать и инициализировать набор данных.
            TorlafenDataSet ds = new TorlafenDataSet();
            ds.ModelSource = this;

            // Столбцы набора данных нечувствительны к регистру
            ds.Columns.CaseInsensitive = true;

            // Столбцы для сортировки набора данных нечувствительны к регистру
            ds.SortColumns.CaseInsensitive = true;
            // Space for 500 rows is reserved up front; the reader loop can add more.
            ds.CreateRows(500);

            // Добавить столбцы.
            int fieldsCount = aReader.GetFieldsCount();

            for (int i = 0; i < fieldsCount; i++)
            {
                string fieldName = aReader.GetFieldName(i);

                var fieldType = aReader.GetFieldType(i);
                switch (System.Type.GetTypeCode(fieldType))
                {
                    case TypeCode.String:
                        ds.AddUniqueColumn(fieldName, TorlafenValueType.String, false);
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                        ds.AddUniqueColumn(fieldName, TorlafenValueType.Integer, false);
                        break;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        // .Net всегда указывает Number, для Oracle тип указывается неверно, проверка Scale
                        // для получения корректного типа
                        if (this.DB.DriverType == TorlafenDbDriverType.Oracle)
                        {
                            // A scale of 0 means a whole number, so the column is stored as
                            // Integer; any other scale gives Double. Drivers other than Oracle
                            // always get Double for these three types.
                            var scale = aReader.GetFieldNumericScale(i);
                            if (scale == 0)
                            {
                                ds.AddUniqueColumn(fieldName, TorlafenValueType.Integer, false);
                                break;
                            }

                            ds.AddUniqueColumn(fieldName, TorlafenValueType.Double, false);
                            break;
                        }

                        ds.AddUniqueColumn(fieldName, TorlafenValueType.Double, false);
                        break;
                    case TypeCode.DateTime:
                        ds.AddUniqueColumn(fieldName, TorlafenValueType.DateTime, false);
                        break;
                    case TypeCode.Boolean:
                        ds.AddUniqueColumn(fieldName, TorlafenValueType.Boolean, false);
                        break;
                    default:
                        // Other unmapped types get no column at all. Their field indexes still
                        // count in the value loop, so positions can drift once such a field is
                        // skipped.
                        if (fieldType == System.Type.GetType("System.Byte[]"))
                        {
                            ds.AddUniqueColumn(fieldName, TorlafenValueType.Blob, false);
                        }

                        break;
                }
            }

            // Заполнить набор данных.
            int dsSize = 0;

            // Максимальный размер набора данных с учетом включенной опции TorlafenSolutionSettings#MaxSelectDataSetSize.
            // Если опция выключена, возвращаемое значение - минус один.
            int maxDataSetMemorySize = GetMaxDataSetMemorySize();
            bool recordIsEmpty = true;
            // The reader can close before NextRecord reports the end, so the loop stops on either
            // condition.
            while (!aReader.IsClosed) // если выборка не обрезана сложными запросами
            {
                if (!aReader.NextRecord())
                {
                    break;
                }

                // Cancellation keeps the rows read so far, and the partial data set is returned
                // without an error.
                if (CancelToken.IsCancellationRequested)
                {
                    break;
                }

                // Each row is added before its fields are read, so a row that stops early at the
                // inner IsClosed check stays in the set with the rest of its cells empty.
                TorlafenDataSetRow row = ds.AddEmptyRow();
                for (int i = 0; i < fieldsCount; i++)
                {
                    if (aReader.IsClosed) // если выборка не обрезана сложными запросами
                    {
                        break;
                    }

                    // The value switch does not handle Int16, although the column loop maps it to
                    // Integer, so Int16 cells are left unset. Byte[] columns are only read when
                    // the column loop also created them.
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
                                using (TorlafenBuffer buffer = new TorlafenBuffer())
                                {
                                    // A failed blob read is logged and the cell is left unset, so
                                    // one bad blob does not abort the whole read.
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
                                        LogHelper.WriteDebug(LogSubjects.ExceptionStackTrace, e.Message, e);
                                    }
                                }
                            }

                            break;
                    }
                }

                dsSize += row.GetMemorySize();

                // The size limit is in whole megabytes and the division truncates: with a limit of
                // 5, the check fails only once the size reaches 6 * 1048576 bytes (6291456). A
                // value of -1 turns the check off. The exception is thrown mid-read, so no partial
                // data set is returned.
                if (maxDataSetMemorySize != -1 && dsSize / 1048576 > maxDataSetMemorySize)
                {
                    throw new TorlafenSolutionException(Tr.Translate("The data set is too large. Refine your search."));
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
        public TorlafenDataSet GetDataSet(TorlafenInstance anInst, string showProps, string sortProps)
        {
            // An empty showProps falls back to the Name property.
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenDataSet ds = new TorlafenDataSet(showProps, sortProps) { ModelSource = this };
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
        public TorlafenDataSet GetDataSet(TorlafenInstArray anInstArray, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenDataSet ds = new TorlafenDataSet(showProps, sortProps);
            ds.ModelSource = this;
            for (int i = 0; i < anInstArray.Count; i++)
            {
                ds.AddRow(anInstArray[i]);
            }

            ds.Sort();
            return ds;
        }

        // Отредактировать набор данных
        public void FillDataSet(TorlafenDataSet ds, TorlafenRefArray refs)
        {
            // With no references the data set is left as it is, and no rows are added.
            if (refs.Count == 0)
            {
                return;
            }

            TorlafenInstRefArray iRefs = new TorlafenInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            int j;
            for (i = 0; i < iRefs.Count; i++)
            {
                TorlafenInstance inst = iRefs[i].Instance;
                // References that do not resolve to an instance are skipped, so the data set can
                // end up with fewer rows than references.
                if (inst != null)
                {
                    ds.AddEmptyRow(inst.Reference);
                    for (j = 0; j < ds.Columns.Count; j++)
                    {
                        // The angle-bracket names are pseudo-columns filled from the class; every
                        // other name is read as an instance property.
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
                            TorlafenValue v = ds[ds.Count - 1][j];
                            v.Set(inst.Class.Caption);

                            // Кэпшн из <Стереотипа>.
                            if (inst.Class.HasStereotypes)
                            {
                                TorlafenValue stereotypeValue = inst.GetValue("Stereotype");
                                // Only a defined string stereotype changes the caption; in every
                                // other case the class caption stays.
                                if (stereotypeValue != null && stereotypeValue.Defined() && stereotypeValue is TorlafenStrValue)
                                {
                                    var stereotypeName = ((TorlafenStrValue)stereotypeValue).Datum;
                                    var stereotypeCaption = inst.Class.Caption;
                                    var stereotype = inst.Class.Stereotypes.Find(stereotypeName);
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
                            TorlafenValue v = inst.GetValue(ds.Columns[j]);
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
        public TorlafenDataSet GetDataSet(TorlafenRefArray refs, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenDataSet ds = new TorlafenDataSet(showProps, sortProps);
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            TorlafenInstRefArray iRefs = new TorlafenInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                TorlafenInstance inst = iRefs[i].Instance;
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
        public TorlafenDataSet GetTransactionalDataSet(TorlafenRefArray refs, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenDataSet ds = new TorlafenDataSet(showProps, sortProps);
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            TorlafenInstRefArray iRefs = new TorlafenInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                TorlafenInstance inst = iRefs[i].Instance;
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
        public TorlafenDataSet GetDataSetForUpdate(TorlafenRefArray refs, string showProps, string sortProps)
        {
            // The data culture is set to -1 only for this read and is restored in finally, even
            // when the read throws.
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

        public TorlafenDataSet GetDataSet(TorlafenRefArray refs, string showProps)
        {
            TorlafenDataSet ds = new TorlafenDataSet(showProps, "");
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            // This default is set after the data set has been created, so an empty showProps
            // reaches the data set unchanged here.
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenInstRefArray iRefs = new TorlafenInstRefArray(refs);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                TorlafenInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    // This overload copies each instance's Mandates to its row and never sorts,
                    // unlike the others.
                    ds.AddRow(inst).Mandates = inst.Mandates;
                }
            }

            return ds;
        }

        ///<summary>
        /// Перепрочитать набор данных (как после def).
        ///</summary>
        ///<param name="ds">Набор данных</param>
        public TorlafenDataSet GetDataSet(TorlafenDataSet ds)
        {
            // Rows are re-added from the base references. Whether old rows are cleared first
            // depends on AddRow.
            if (ds.BaseReferences.Count == 0)
            {
                return ds;
            }

            TorlafenInstRefArray iRefs = new TorlafenInstRefArray(ds.BaseReferences);
            GetInstances(iRefs);
            int i;
            for (i = 0; i < iRefs.Count; i++)
            {
                TorlafenInstance inst = iRefs[i].Instance;
                if (inst != null)
                {
                    ds.AddRow(inst);
                }
            }

            ds.Sort();
            return ds;
        }

        public virtual TorlafenDataSetArray GetDataSets(TorlafenDataSetArray anArray)
        {
            TorlafenDataSetArray dsArray = new TorlafenDataSetArray(anArray.Count);

            for (int i = 0; i < anArray.Count; i++)
            {
                TorlafenDataSet ds = anArray[i];
                // Each data set is refreshed in place, so the returned array holds the same
                // objects as the input.
                GetDataSet(ds);
                dsArray.Add(ds);
            }

            return dsArray;
        }

        ///<summary>
        /// Выполнить объект <c>TorlafenSql</c>.
        ///</summary>
        ///<param name="anSqlObj">Объект <c>TorlafenSql</c></param>
        public TorlafenDataSetBuffer GetDataSetEx(TorlafenSql anSqlObj)
        {
            TorlafenSqlParser parser = TorlafenSqlParser.GetParser(anSqlObj.GetQuery(), this);
            TorlafenSqlQuery query = parser.CreateQuery(anSqlObj.GetQuery());
            query.ExecuteInstructions = anSqlObj.ExecuteInstructions;
            query.MaxRecCount = anSqlObj.MaxRecCount;
            query.Mandates = anSqlObj.Mandates;
            query.AutoDSInfo = anSqlObj.AutoDSInfo;
            query.EscapeChar = anSqlObj.EscapeChar;
            query.ShouldSplitInOperatorExpression = anSqlObj.ShouldSplitInOperatorExpression;
            // Parameters are bound before MatchCase and SortOrder are applied. WhereRefs is copied
            // only for select queries.
            if (anSqlObj.Parameters.Count != 0)
            {
                query.SearchRoot.SetParameters(anSqlObj.Parameters, false, query.ShouldSplitInOperatorExpression);
            }

            query.SearchRoot.SetMatchCase(anSqlObj.MatchCase);
            query.SortOrder = anSqlObj.SortOrder;
            if (anSqlObj is TorlafenSelectSql)
            {
                query.WhereRefs.Set(((TorlafenSelectSql)anSqlObj).WhereRefs);
            }

            return GetDataSetEx(query);
        }

        private TorlafenDataSetBuffer GetDataSetEx(TorlafenSqlQuery aQuery)
        {
            // Сгенерировать SQL-запрос.
            string sql = aQuery.GetSqlText();

            // Создать набор данных.
            TorlafenDataSetBuffer ds = new TorlafenDataSetBuffer();
            for (int i = 0; i < aQuery.ShowProperties.Count; i++)
            {
                TorlafenQueryProperty qp = aQuery.ShowProperties[i];
                if (!qp.IsProperty)
                {
                    // This throws before any SQL runs, because the buffer layout can only describe
                    // plain properties.
                    throw new TordaFenException(Tr.Translate("The GetDataSetEx statement cannot be " +
                        "called for queries with extended Show properties."));
                }

                TorlafenClass aClass = FindClassByName(qp.ClassName);
                string colName = qp.Name;
                // Extended queries prefix column names with the class name, so the same property
                // name from two classes does not clash.
                if (aQuery is TorlafenSqlQuery_Ext)
                {
                    colName = qp.GetClassName() + "." + qp.Name;
                }

                TorlafenValueType propType = TorlafenValueType.Unknown;
                TorlafenProperty p = aClass.GetProperty(qp.Name);
                propType = p.Type;
                // COUNT always yields an Integer, and AVG over a numeric property yields a Double.
                // Every other function keeps the property's own type.
                if (qp.Function == "COUNT")
                {
                    propType = TorlafenValueType.Integer;
                }

                if (qp.Function == "AVG")
                {
                    if (p.IsNumeric())
                    {
                        propType = TorlafenValueType.Double;
                    }
                }

                ds.AddColumn(colName, propType);
            }

            for (int i = 0; i < aQuery.SortProperties.Count; i++)
            {
                TorlafenQueryProperty qp = aQuery.SortProperties[i];
                string colName = qp.Name;
                if (aQuery is TorlafenSqlQuery_Ext)
                {
                    colName = qp.GetClassName() + "." + qp.Name;
                }

                ds.SortColumns.Add(colName);
            }

            if (ds.SortColumns.Count != 0)
            {
                ds.CurrentSortColumn = ds.SortColumns[0];
                ds.SortOrder = aQuery.SortOrder;
            }

            // Автоматическое создание информации о колонках.
            if (aQuery.AutoDSInfo && ds.Columns.Count > 0)
            {
                ds.Info = new TorlafenDataSetInfo();

                if (ds.Columns.Count > 0)
                {
                    // Column widths are an equal share of 100 with a floor of 10. With 3 columns
                    // each gets 33; with 20 columns each gets 10, not 5.
                    int width = Math.Max(100 / ds.Columns.Count, 10);

                    for (int i = 0; i < aQuery.ShowProperties.Count; i++)
                    {
                        TorlafenQueryProperty p = aQuery.ShowProperties[i];
                        string showName = p.GetDefaultShowName(this, false);

                        // Если существует, включаем класс свойства
                        if (ds.Info.FindColumnByShowName(showName) != null)
                        {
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
            TorlafenDbReader dbReader = null;
            try
            {
                dbReader = DB.CreateReader();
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
                // Each record starts with a class id in field 0 and an instance id in field 1.
                // Property values begin at field 2, in the order of ShowProperties, and the
                // optional stereotype and data-quality fields follow them.
                while (dbReader.NextRecord())
                {
                    rc++;

                    // Заполнить строку набора данных.
                    string classId = dbReader.GetStringField(0, out recordIsEmpty);
                    int instId = dbReader.GetIntField(1, out recordIsEmpty);
                    int pos = 2;
                    ds.WriteRowHeader(classId, instId);
                    // Each row header is counted as 100 bytes in dsSize, but the memory limit
                    // further down checks ds.Size, not dsSize.
                    dsSize += 100;

                    int colInd = pos;
                    for (int i = 0; i < aQuery.ShowProperties.Count; i++)
                    {
                        TorlafenQueryProperty qp = aQuery.ShowProperties[i];
                        TorlafenClass aClass = FindClassByName(qp.ClassName);
                        TorlafenProperty p = aClass.GetProperty(qp.Name);
                        switch (p.Type)
                        {
                            case TorlafenValueType.Reference:
                                string refStr = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(TorlafenValueType.String, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(TorlafenValueType.String, refStr);
                                }

                                continue;
                            case TorlafenValueType.Boolean:
                                bool boolVal = dbReader.GetBoolField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    // The type is written as Unknown when the value is null, so
                                    // readers can tell a null from false.
                                    ds.WriteRowValue(TorlafenValueType.Unknown, boolVal);
                                }
                                else
                                {
                                    ds.WriteRowValue(TorlafenValueType.Boolean, boolVal);
                                }

                                continue;
                            case TorlafenValueType.SingleRelation:
                                string relationStr = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(TorlafenValueType.SingleRelation, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(TorlafenValueType.SingleRelation, relationStr);
                                }

                                continue;
                            case TorlafenValueType.DateTime:
                            case TorlafenValueType.Date:
                            case TorlafenValueType.Time:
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
                            case TorlafenValueType.Double:
                                double dblVal = dbReader.GetDoubleField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    // A null number is stored as the type's MinValue, so a real
                                    // MinValue read from the database looks the same as a null.
                                    ds.WriteRowValue(p.Type, double.MinValue);
                                }
                                else
                                {
                                    ds.WriteRowValue(p.Type, dblVal);
                                }

                                continue;
                            case TorlafenValueType.Integer:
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
                            case TorlafenValueType.LongTorlafenText:
                            case TorlafenValueType.ImagePath:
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
                            case TorlafenValueType.Binary:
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
                            // These types have a column in the query but no value in the row, so
                            // only the field index moves on.
                            case TorlafenValueType.Unknown:
                            case TorlafenValueType.MultiPath:
                            case TorlafenValueType.Procedure:
                                colInd++;
                                continue;
                            case TorlafenValueType.String:
                            case TorlafenValueType.Link:
                                string str = dbReader.GetStringField(colInd++, out recordIsEmpty);
                                if (recordIsEmpty)
                                {
                                    ds.WriteRowValue(TorlafenValueType.String, "");
                                }
                                else
                                {
                                    ds.WriteRowValue(TorlafenValueType.String, str);
                                }

                                continue;
                            case TorlafenValueType.Blob:
                                using (TorlafenBuffer buffer = new TorlafenBuffer())
                                {
                                    // Each blob is opened and freed for its own field. The index
                                    // moves on only after FreeBlob, so both calls refer to the
                                    // same column.
                                    dbReader.OpenBlob(colInd);
                                    int size = dbReader.GetBlobField(colInd, buffer, out recordIsEmpty);
                                    // The buffer is rewound after filling it, and its capacity is
                                    // trimmed to the data size before GetBuffer, so the bytes
                                    // written are only the ones read.
                                    buffer.Reset();
                                    if (recordIsEmpty)
                                    {
                                        ds.WriteRowValue(p.Type, (byte[])null);
                                    }
                                    else
                                    {
                                        buffer.SetCapacityToSize();
                                        ds.WriteRowValue(p.Type, buffer.GetBuffer());
                                    }

                                    dbReader.FreeBlob(colInd);
                                    colInd++;
                                    continue;
                                }
                        }

                        // This line runs only for types that none of the cases above handle, so
                        // the field index still moves on for them.
                        colInd++;
                    }

                    int stereotypeIndex = -1;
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
                    // The reader was run with a limit of MaxRecCount, so reaching MaxRecCount + 1
                    // records marks Overflow; that extra record has already been written into the
                    // buffer.
                    if (aQuery.MaxRecCount != -1 && rc > aQuery.MaxRecCount)
                    {
                        ds.Overflow = true;
                        break;
                    }

                    if (maxDataSetMemorySize != -1 && ds.Size / 1048576 > maxDataSetMemorySize)
                    {
                        throw new TorlafenSolutionException(Tr.Translate("The data set is too large. Refine your search."));
                    }
                }
            }
            finally
            {
                // dbReader is never null here unless CreateReader throws, and in that case this
                // Dispose call throws a NullReferenceException over the first error.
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
        public TorlafenDataSet GetDataSetEx(TorlafenRefArray refs, string showProps, string sortProps)
        {
            if (showProps == "")
            {
                showProps = "Name";
            }

            TorlafenDataSet ds = new TorlafenDataSet(showProps, sortProps);
            ds.ModelSource = this;
            if (refs.Count == 0)
            {
                return ds;
            }

            // ds starts as null so the first per-class result can be used as the base set. Every
            // later class's rows are appended to it.
            ds = null;
            TorlafenRefArray classRefs = new TorlafenRefArray(refs);
            TorlafenRefArray iRefs = new TorlafenRefArray();
            while (classRefs.Count > 0)
            {
                // Each pass takes the references of one class out of classRefs into iRefs, and the
                // loop ends once classRefs is empty. A class id of 0 or an unknown class is
                // skipped.
                int classId = TorlafenRefArray.SortReferencesByClass(classRefs, iRefs);
                if (classId != 0)
                {
                    TorlafenClass aClass = FindClassById(classId);
                    if (aClass != null)
                    {
                        TorlafenSelectSql sql = new TorlafenSelectSql(aClass.Name, iRefs, showProps, sortProps);
                        TorlafenDataSet dsClass = GetDataSet(sql);
                        if (dsClass != null)
                        {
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

            if (ds != null)
            {
                ds.Sort();
            }
            else
            {
                // When no class produced a result, an empty data set is returned with the
                // requested columns.
                ds = new TorlafenDataSet(showProps, sortProps);
                ds.ModelSource = this;
            }

            return ds;
        }

        public TorlafenDataTree GetDataTree(TorlafenRefArray refs, TorlafenDataTree aDataTree)
        {
            aDataTree.ms = this;
            aDataTree.Execute(this, refs);
            return aDataTree;
        }

        public TorlafenDataNet GetDataNet(TorlafenRefArray refs, TorlafenDataNet aDataNet)
        {
            aDataNet.ms = this;
            aDataNet.Execute(this, refs);
            return aDataNet;
        }

        public int ExecuteNativeSqlDirect(string aNativeSql)
        {
            return ExecuteNativeSqlDirect(aNativeSql, true);
        }

        public int ExecuteNativeSqlDirect(string aNativeSql, bool bOpenTransaction)
        {
            int result = 0;
            // If a database transaction is already open, it is reused and no new one is started,
            // so the outer owner decides whether to commit.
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
                result = DB.ExecuteSql(aNativeSql);
                bOk = true;
            }
            finally
            {
                // Only a transaction started here is ended. It is committed only if the execution
                // finished, and rolled back if it threw.
                if (bOpenTransaction)
                {
                    DB.EndTransaction(bOk);
                }
            }

            return result;
        }

        public void ExecuteNativeSqlDirect(TorlafenStrArray anSqlArray, bool bOpenTransaction)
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
                // The whole batch runs inside one transaction, so one failing statement rolls back
                // all the earlier ones in the batch.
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

        public static void ExecuteNativeSqlDirect(TorlafenDatabase aDB, TorlafenStrArray anSqlArray, bool bOpenTransaction)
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
        public TorlafenRelationArray GetRelationsBySql(string aNativeSql)
        {
            TorlafenRelationManager relManager = new TorlafenRelationManager(this);
            return relManager.GetRelationsBySql(aNativeSql);
        }

        /// <summary>
        /// Проверяет наличие отношений у объекта
        /// </summary>
        /// <param name="aRef">Ссылка на объект</param>
        public bool RelationsFromExist(TorlafenReference aRef)
        {
            return new TorlafenRelationManager(this).RelationsFromExist(aRef);
        }

        /// <summary>
        /// Проверяет наличие отношений к объекту
        /// </summary>
        /// <param name="aRef">Ссылка на объект</param>
        public bool RelationsToExist(TorlafenReference aRef)
        {
            return new TorlafenRelationManager(this).RelationsToExist(aRef);
        }

        public int GetRecordsCount(int aClassId)
        {
            TorlafenDbReader dbReader = null;
            int count = 0;
            try
            {
                TorlafenClass aClass = FindClassById(aClassId);
                string strQuery = "SELECT COUNT(REFSTR) FROM " + aClass.DBTableName;
                dbReader = DB.CreateReader();
                dbReader.Execute(strQuery);
                bool recordIsEmpty = true;
                // The result of NextRecord is not checked. COUNT returns a single row, so field 0
                // is read from that row.
                dbReader.NextRecord();
                count = dbReader.GetIntField(0, out recordIsEmpty);
            }
            finally
            {
                dbReader?.Dispose();
            }

            return count;
        }

        /// <summary>
        /// Записывает права объекта.
        /// </summary>
        /// <param name="instances">Объекты.</param>
        /// <returns>True - если успешно.</returns>
        public bool InsertClassInstanceRights(TorlafenInstArray instances)
        {
            return false;
        }

        public TorlafenMemTransaction GetActiveTransaction()
        {
            // With no root transaction there is no active level, so InTransaction reports false.
            if (memTransaction == null)
            {
                return null;
            }

            return memTransaction.GetActiveTransaction();
        }
        #endregion

        /// <summary>
        /// This drops the whole in-memory chain without rolling anything back, so changes already
        /// applied to memory stay as they are.
        /// </summary>
        public void EmergencyCloseTransaction()
        {
            memTransaction = null;
        }

        /// <summary>
        /// Gets or sets the mem transaction.
        /// </summary>
        /// <value>The mem transaction.</value>
        public TorlafenMemTransaction MemTransaction { get => memTransaction; set => memTransaction = value; }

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
            // The return value is ignored because the shown overload always returns true; success
            // is judged by whether an active level exists afterwards.
            StartInMemoryTransaction(true, false);
            TorlafenMemTransaction transaction = GetActiveTransaction();
            if (transaction != null)
            {
                transaction.IsDocTransaction = true;
                return true;
            }

            return false;
        }

        public bool StartInMemoryTransaction(bool bPersistent, bool bWorldOnly)
        {
            TorlafenMemTransaction aTrans = GetActiveTransaction();
            if (aTrans != null)
            {
                // When a level is already active, the new level links itself under it through its
                // constructor, and the result is discarded here. bWorldOnly is applied only when a
                // new root is created, so a nested start ignores it.
                new TorlafenMemTransaction(aTrans, bPersistent);
                return true;
            }

            // This is the root level, and the model source holds it. GetActiveTransaction walks
            // the chain from here to find the innermost level.
            memTransaction = new TorlafenMemTransaction(this, bPersistent);
            memTransaction.IsWorldOnly = bWorldOnly;
            return true;
        }

        /// <summary>
        /// Проверить наличие изменений в транзакции и сохранить
        /// </summary>
        /// <param name="bCommit">Сохранять транзакцию или нет</param>
        /// <param name="bUpdateOnlyChangedProperties">Вызывать обновление только измененных свойств или всего объекта</param>
        /// <returns>Результат сохранения транзакции</returns>
        public TorlafenTransactionResult EndInMemoryTransaction(bool bCommit, bool bUpdateOnlyChangedProperties = false)
        {
            if (bCommit)
            {
                return CommitInMemoryTransaction(bUpdateOnlyChangedProperties);
            }

            // Rollback is applied to the innermost active level only, and a null level is
            // accepted. The result always reports Executed = false.
            TorlafenMemTransaction transaction = GetActiveTransaction();
            RollbackInMemoryTransaction(transaction);
            return new TorlafenTransactionResult() { Executed = false };
        }

        /// <summary>
        /// Передать данные транзакции в пользуемую модель
        /// </summary>
        /// <returns>Успешность соханения данных</returns>
        public TorlafenTransactionResult CommitInMemoryTransaction(bool bUpdateOnlyChangedProperties = false)
        {
            TorlafenMemTransaction aTrans = GetActiveTransaction();
            if (aTrans == null)
            {
                throw new TordaFenException(Tr.Translate("Attempt to perform a non-existent transaction."));
            }

            try
            {
                TorlafenMemTransaction transaction = aTrans.Previous;
                // Previous is read before Commit so the level can still be unlinked from its
                // parent once the commit returns. On success the root is cleared or the parent's
                // Next is set to null, so the parent becomes the active level again.
                TorlafenTransactionResult result = aTrans.Commit(bUpdateOnlyChangedProperties);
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
                // Rollback on failure happens only when the transaction asks for it; otherwise the
                // failed level stays active and the exception still propagates.
                if (aTrans.RollbackTransactionIfFailed)
                {
                    RollbackInMemoryTransaction(aTrans);
                }

                // Rethrowing with "throw exception" resets the stack trace to this line, and it
                // happens after any rollback has already detached the level.
                throw exception;
            }
        }

        /// <summary>
        /// Откатить изменения из транзакции
        /// </summary>
        /// <param name="aTrans">Транзакция</param>
        public void RollbackInMemoryTransaction(TorlafenMemTransaction aTrans)
        {
            if (aTrans == null)
            {
                return;
            }

            try
            {
                aTrans.RollBack();
            }
            catch (Exception ex)
            {
                // Rollback errors are only logged, so a caller never sees a failure from this
                // method.
                LogHelper.WriteDebug(LogSubjects.ExceptionStackTrace, ex.Message, ex);
            }
            finally
            {
                // Unlinking runs in finally, so the level is detached even when RollBack throws.
                // With no parent the whole chain is dropped by clearing memTransaction; otherwise
                // only the parent's Next link is cut.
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
        public void GetTransactionInstances(TorlafenInstRefArray iRefs)
        {
            TorlafenMemTransaction transaction = GetActiveTransaction();
            if (transaction == null)
            {
                return;
            }

            transaction.GetTransactionInstances(iRefs);
        }

        public bool ExecuteTransactionInMemory(TorlafenTransaction aTrans)
        {
            // Пустая транзакция.
            if (aTrans.IsEmpty())
            {
                return true;
            }

            // Несохраненные объекты.
            int i;
            TorlafenInstance inst;
            // Inserts and updates are applied first, relation deletes before relation inserts, and
            // instance deletes last, so relation changes still find the instances in memory.
            for (i = 0; i < aTrans.InstancesToInsert.Count; i++)
            {
                inst = aTrans.InstancesToInsert[i];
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
                TorlafenRelation rel = aTrans.RelationsToDelete[i];
                TorlafenInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    TorlafenValue v = inst0.Properties[rel.PropId];
                    if (v.Defined())
                    {
                        // Here a single relation is cleared whatever its current target is;
                        // RemoveRelationsFromMemory clears it only when the target matches.
                        if (v.Type == TorlafenValueType.SingleRelation)
                        {
                            v.Clear();
                        }

                        if (v.Type == TorlafenValueType.MultiRelation)
                        {
                            ((TorlafenRefCValue)v).Datum.Remove(rel.ToRef);
                        }
                    }
                }
            }

            // Добавляемые отношения.
            for (i = 0; i < aTrans.RelationsToInsert.Count; i++)
            {
                TorlafenRelation rel = aTrans.RelationsToInsert[i];
                TorlafenInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    TorlafenValue v = inst0.Properties[rel.PropId];
                    if (v.Type == TorlafenValueType.SingleRelation)
                    {
                        ((TorlafenRefValue)v).Set(rel.ToRef);
                    }

                    if (v.Type == TorlafenValueType.MultiRelation)
                    {
                        ((TorlafenRefCValue)v).Adjoin(rel.ToRef);
                    }
                }
            }

            // Удаляемые объекты.
            for (i = 0; i < aTrans.InstancesToDelete.Count; i++)
            {
                RemoveInstanceFromMemory(aTrans.InstancesToDelete[i]);
            }

            return true;
        }

        public void RemoveRelationsFromMemory(TorlafenRelationArray rels)
        {
            for (int i = 0; i < rels.Count; i++)
            {
                TorlafenRelation rel = rels[i];
                TorlafenInstance inst0 = FindInstanceInMemory(rel.FromRef);
                if (inst0 != null)
                {
                    TorlafenValue v = inst0.Properties[rel.PropId];
                    if (v.Defined())
                    {
                        // A single relation is cleared only when it still points at ToRef, so a
                        // target set in the meantime survives.
                        if (v.Type == TorlafenValueType.SingleRelation && ((TorlafenRefValue)v).Datum.Equals(rel.ToRef))
                        {
                            v.Clear();
                        }

                        if (v.Type == TorlafenValueType.MultiRelation)
                        {
                            ((TorlafenRefCValue)v).Datum.Remove(rel.ToRef);
                        }
                    }
                }
            }
        }
    }
}
