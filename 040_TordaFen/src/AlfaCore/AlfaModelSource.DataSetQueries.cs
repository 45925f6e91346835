/*
 * Builds AlfaDataSet results either from model queries (AlfaSqlQuery) or from native SQL and
 * stored procedures. A model query is read in one of three ways. A standard query is read
 * directly. An extended query has its column structure built first and is then read directly. The
 * indirect path collects references per class and then fetches their values class by class. The
 * direct readers expect each record to start with a reference string and a mandate integer, then
 * one column per stored show property in order, then optional trailing columns, so the SQL text
 * and these readers must agree on layout. Native SQL and stored procedures hand their reader to
 * CreateDataSetFromReader instead, and every path disposes its reader in a finally block.
 */
using System;
using AlfaCore.NativeSql;
using AlfaCore.NativeSql.Parser;

namespace AlfaCore;

using QuanoLix;
using ModelSource.ModelSourceServices;

public partial class AlfaModelSource : 
  IAlfaClassesService,
  IAlfaClassInstancesService,
  IAlfaTransactionsService,
  IAlfaDataSetService,
  IAlfaCultureService,
  IAlfaConditionExecutionService
{
    #region Methods

    /// <summary>
    /// Returns the data set for an extended SQL query through an indirect and independent way.
    /// This method provides us a way to separate the logic of showing properties which belong to other classes.
    /// It works by executing a query which only retrieves the references orderly by the class id as the first ordering criteria.
    /// </summary>
    /// <param name="aQuery">Query.</param>
    /// <returns>Data set for the given query.</returns>
    private AlfaDataSet GetDataSetIndirectForExtendedQuery(AlfaSqlQuery aQuery)
    {
      // The reference-only SQL returns one reference per class in the query, plus the mandate
      // after the first one, instead of the property values; the values are fetched later per
      // class.
      string sql = aQuery.GetSqlTextReferenceOnly();

      // Get list of unique classes in query
      AlfaStrArray classes = new AlfaStrArray();
      // refArrays is index-aligned with classes: entry k collects the references read for
      // classes[k], with index 0 being the search root and the rest the FromRoot children in
      // order.
      AlfaObjectArray refArrays = new AlfaObjectArray();
      classes.Add(aQuery.SearchRoot.Name);
      refArrays.Add(new AlfaRefArray());
      if (aQuery.FromRoot != null)
      {
        foreach (AlfaSqlItem sqlItem in aQuery.FromRoot.Children)
        {
          classes.Add(sqlItem.Name);
          refArrays.Add(new AlfaRefArray());
        }
      }

      // Create data set
      AlfaDataSet retDataSet = new AlfaDataSet();
      // Columns are named "ClassName.PropertyPath", the same form later matched by GetClassName
      // when values are filled in.
      retDataSet.ModelSource = this;
      for (int colCnt = 0;colCnt < aQuery.ShowProperties.Count;colCnt++)
      {
        AlfaQueryProperty queryProp = aQuery.ShowProperties[colCnt];
        string backendColName = queryProp.GetClassName()+"."+queryProp.Name;
        // A non-property show item (an indicator) takes its type straight from the query and skips
        // the property-path walk below.
        if (!queryProp.IsProperty) // Indicator
        {
          retDataSet.AddColumn(backendColName, queryProp.GetExtendedColumnType(), false);
        }
        else
        {
          AlfaClass aClass = this.FindClassByName(queryProp.ClassName);
          if (aClass == null)
            throw new AlfaCoreException(string.Format(Tr.Translate("Class does not exist {0}"), queryProp.ClassName));
          bool isArray = false;
          // If it is a reference, we must go and get it from their class
          AlfaStrArray propertyPath = new AlfaStrArray(queryProp.Name, '.');
          for (int nameCnt = 0; nameCnt < propertyPath.Count; nameCnt++)
          {
            AlfaProperty property = aClass.GetProperty(propertyPath[nameCnt]);
            if (property == null)
              throw new AlfaCoreException(string.Format(Tr.Translate("The property does not exist {0};{1}."), 
                aClass.Name, propertyPath[nameCnt]));

            // Only the last path segment decides the column type; earlier segments only move
            // aClass or set isArray.
            if (nameCnt == propertyPath.Count-1)
            {
              AlfaValueType newValueType = property.Type;
              if (isArray)
              {
                // A ReferenceArray anywhere earlier in the path turns the final scalar type into
                // its array type, because one row can then reach many values.
                newValueType = AlfaValue.GetArrayValueType(newValueType);
              }

              // Aggregates over container types change the column type: COUNT yields an Integer
              // column and AVG a Real column; other functions keep the container type.
              if (AlfaValue.IsContainer(newValueType))
              {
                if (queryProp.Function == "COUNT")
                {
                  newValueType = AlfaValueType.Integer;
                }
                if (queryProp.Function == "AVG")
                {
                  newValueType = AlfaValueType.Real;
                }
              }

              retDataSet.AddColumn(backendColName, newValueType, false);
            }
            else
            {
              if (property.IsReference())
              {
                // A reference property needs at least one TypeInfo entry naming the target class;
                // only the first entry is used to continue the walk.
                if (property.TypeInfo.Count == 0)
                  throw new AlfaCoreException(string.Format(Tr.Translate("Property does not have  the following " +
                    "value for the TypeInfo attribute: {0};{1}"), aClass.Name, propertyPath[nameCnt]));
                aClass = this.FindClassByName(property.TypeInfo[0]);
                if (aClass == null)
                  throw new AlfaCoreException(string.Format(Tr.Translate("Class does not exist {0}"), property.TypeInfo[0]));
              }
              if (property.Type == AlfaValueType.ReferenceArray)
              {
                isArray = true;
              }
            }
          }
        }
      }

      // Iterate thru the date reader to get a list of all instances
      AlfaDbReader reader = null;
      try
      {
        reader = this.DB.CreateReader();
        // MaxRecCount of -1 means no limit; any other value is passed to the reader as a record
        // limit.
        if (aQuery.MaxRecCount == -1)
          reader.Execute(sql);
        else
          reader.ExecuteWithLimit(sql, aQuery.MaxRecCount);
        bool isNull = true;
        while (reader.NextRecord())
        {
          // colCnt walks the record left to right. With a root and two FROM classes the layout is
          // ref0, mandate, ref1, ref2, so four fields are read per record.
          int colCnt = 0;
          // Iterate thru all the classes
          for (int classCnt = 0; classCnt < refArrays.Count; classCnt++)
          {
            // We need to add the refs and add the empty rows to the ref class
            string instRefStr = reader.GetStringField(colCnt++, out isNull);
            // Each record adds exactly one reference to every class array and one empty row to the
            // data set, so row n and refs[n] of every class refer to the same record.
            AlfaReference instRef = new AlfaReference(instRefStr);
            ((AlfaRefArray)(refArrays[classCnt])).Add(instRef);
            // This is for the base class
            if (classCnt == 0)
            {
              // This is the mandate
              int mandate = reader.GetIntField(colCnt++, out isNull);
              // This builds the empty rows for the columns in the base class
              retDataSet.AddEmptyRow(instRef, mandate);
            }
          }
        }
      }
      finally
      {
        // The reader is disposed even when execution or reading throws; the null check covers a
        // failure in CreateReader itself.
        reader?.Dispose();
      }

      // Iterate thru all the classes
      for (int classCnt = 0; classCnt < refArrays.Count; classCnt++)
      {
        // Get all the rows that match that id
        AlfaRefArray refs = (AlfaRefArray)(refArrays[classCnt]);
        // Gather all the columns that belong to this class
        AlfaQueryPropArray classCols = new AlfaQueryPropArray();
        // colNames holds the property paths of this class's show columns, joined with commas for
        // the per-class GetDataSet call.
        AlfaStrArray colNames = new AlfaStrArray();
        foreach (AlfaQueryProperty queryProp in aQuery.ShowProperties)
          if (queryProp.GetClassName() == classes[classCnt])
          {
            classCols.Add(queryProp);
            colNames.Add(queryProp.Name);
          }
        // One GetDataSet call per class fetches every needed column for all of that class's
        // references at once.
        AlfaDataSet aSet = this.GetDataSet(refs, colNames.ToCommaString());
        for (int refCnt = 0; refCnt < refs.Count; refCnt++)
        {
          foreach (AlfaQueryProperty queryProp in classCols)
          {
            // Values are looked up by reference, not by position, so the order of rows in aSet
            // does not matter.
            AlfaValue value = aSet.GetValueByRowRef(refs[refCnt], queryProp.Name);

            // Check if there is an aggregate function
            if (queryProp.Function != "")
              value = aQuery.Aggregate(queryProp.Function, value);

            // The target column is the show property's position in the query, which matches the
            // order columns were added above; refCnt is the row index by the alignment kept while
            // reading.
            int retColCnt = aQuery.ShowProperties.IndexOf(queryProp);
            retDataSet[refCnt][retColCnt].Set(value);
          }       
        }
      }
      // Default display info is built only when requested and when there is at least one column,
      // which also keeps the division below away from zero.
      if (aQuery.AutoDSInfo && retDataSet.Columns.Count > 0)
      {
        retDataSet.Info = new AlfaDataSetInfo();
        // Each column gets an equal share of 100, but never less than 10: 4 columns give 25 each,
        // while 15 columns give 6, which is raised to 10.
        int fractionCol = System.Math.Max(100 / retDataSet.Columns.Count, 10);
        for (int i = 0; i < aQuery.ShowProperties.Count; i++)
        {
          // Prefixed show names are always used here, so columns from different classes with the
          // same property name stay distinct.
          string name = aQuery.ShowProperties[i].GetDefaultShowName(this, true);
          retDataSet.Info.CreateColInfo(name, i, fractionCol);
        }
      }

      return retDataSet;
    }

    /// <summary>
    /// Maximum data set size in megabytes used by the direct readers; -1 disables their memory
    /// check, so with the value returned here no size exception is thrown.
    /// </summary>
    public int GetMaxDataSetMemorySize()
    {
      return -1;
    }

    /// <summary>
    /// Returns the data set for an extended SQL query.
    /// </summary>
    /// <param name="aQuery">Query.</param>
    /// <returns>Data set corresponding to the selected properties.</returns>
    private AlfaDataSet GetDataSetDirect(AlfaSqlQuery aQuery)
    {
      // Non-standard queries are routed to the extended reader, which builds column types from the
      // query before reading; the rest of this method handles standard queries only.
      if (!aQuery.IsStandardQuery)
        return this.GetDataSetDirectForExtendedQuery(aQuery);

      string sql = aQuery.GetSqlText();

      AlfaDataSet retDataSet = new AlfaDataSet();
      retDataSet.ModelSource = this;

      // Create the columns in the data set
      for (int i = 0; i < aQuery.ShowProperties.Count; i++)
      {
        AlfaQueryProperty showProp = aQuery.ShowProperties[i];
        if (showProp.IsProperty)
        {
          // Standard-query columns are named by the bare property name and typed from the schema
          // property, so the class and property must exist.
          AlfaProperty prop = FindClassByName(showProp.ClassName).GetProperty(showProp.Name);
          retDataSet.AddColumn(showProp.Name, prop.Type, false);
        }
        else
          retDataSet.AddColumn(showProp.Name, showProp.GetExtendedColumnType(), false);
      }

      // Store sort columns
      retDataSet.SortColumns.Clear();
      for (int i = 0; i < aQuery.SortProperties.Count; i++)
      {
        AlfaQueryProperty sortProp = aQuery.SortProperties[i];
        // Sort columns keep bare property names here, matching the column names added above; the
        // first one becomes the current sort column.
        retDataSet.SortColumns.Add(sortProp.Name);
      }
      if (retDataSet.SortColumns.Count != 0)
      {
        retDataSet.CurrentSortColumn = retDataSet.SortColumns[0];
        retDataSet.SortOrder = aQuery.SortOrder;
      }
      
      AlfaDbReader reader = null;
      try
      {
        reader = this.DB.CreateReader();
        if (aQuery.MaxRecCount == -1)
          reader.Execute(sql);
        else
          reader.ExecuteWithLimit(sql, aQuery.MaxRecCount);
        //
        int memorySize = 0;
        // Read once before the loop; -1 skips the per-row memory check.
        int maxMemoryMB = GetMaxDataSetMemorySize();
        bool hasUserTranslations = false;
        bool isNull = true;
        while (reader.NextRecord())
        {
          //
          // Data
          //
          // Reference
          string refStr = reader.GetStringField(0, out isNull);
          // Mandate
          int mandate = reader.GetIntField(1, out isNull);
          //
          AlfaReference reference = new AlfaReference(refStr);
          // Fields 0 and 1 hold the reference and mandate, so property values start at field 2.
          int colCnt = 2;
          AlfaDataSetRow aRow = new AlfaDataSetRow(reference);
          // A fixed 100 bytes per row is added as an estimate of row overhead, on top of each
          // value's own GetMemorySize.
          memorySize += 100;
          aRow.Mandates = mandate;
          //
          // Columns
          for (int i = 0; i < aQuery.ShowProperties.Count; i++)
          {
            // Get Property
            AlfaQueryProperty showProp = aQuery.ShowProperties[i];
            // Indicator columns have no field in the record, so colCnt is not advanced for them;
            // only the column type is recorded in the row.
            if (!showProp.IsProperty) // Not a schema property, so is indicator
            {
              aRow.Values.Add(retDataSet.GetColumnType(i));
            }
            else
            {
              AlfaClass aClass = FindClassByName(showProp.ClassName);
              AlfaProperty prop = aClass.GetProperty(showProp.Name);
              // Get value according to the type
              AlfaValue val = null;
              // Each case reads exactly the fields its type occupies and advances colCnt past
              // them, so a mismatch in any case shifts every later column.
              switch (prop.Type)
              {
                case AlfaValueType.String:
                {
                  string str = reader.GetStringField(colCnt++, out isNull);
                  // A NULL field yields an empty value of the right type rather than a default
                  // such as an empty string or zero.
                  if (isNull)
                    val = new AlfaStrValue();
                  else
                    val = new AlfaStrValue(str);
                }
                  break;
                case AlfaValueType.Memo:
                case AlfaValueType.Text:
                {
                  string str = reader.GetStringField(colCnt++, out isNull);
                  val = prop.MakeValue();
                  if (!isNull)
                  { 
                    // Encrypted text is decrypted before it is stored; NULL fields skip
                    // decryption.
                    if (prop.IsEncrypted)
                      str = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(str); 
                    val.Set(str);
                  }
                  if (aClass.EnableInstanceTranslation && prop.IsTranslatable)
                  {
                    // Translations occupy extra fields after the base text; the reader advances
                    // colCnt by reference past however many it consumes.
                    AlfaTrValue.ReadTranslationsFromRecord(this, val, reader, ref colCnt, true);
                  // Check if we need to re-sort (validation)
                    if (retDataSet.SortColumns.Contains(prop.Name))
                      hasUserTranslations = true;
                  }
                  // Rich text adds its own fields after any translations, and is read with the
                  // same translation setting.
                  if (aClass.GetEffectiveHasRichText(prop))
                  {
                    // Read rich text
                    AlfaTrValue.ReadRichTextTranslationsFromRecord(this, (AlfaTextValue)val,
                      reader, ref colCnt, true, aClass.EnableInstanceTranslation && prop.IsTranslatable);
                  }
                }
                  break;
                case AlfaValueType.Boolean:
                {
                  bool bool_value = reader.GetBoolField(colCnt++, out isNull);
                  if (isNull)
                    val = new AlfaBoolValue();
                  else
                    val = new AlfaBoolValue(bool_value);
                }
                  break;
                case AlfaValueType.Reference:
                {
                  // The reference field is read as a string so NULL can be detected; a parsed
                  // reference that is empty leaves the value unset.
                  string char_value = reader.GetStringField(colCnt++, out isNull); // Read string to check that is not NULL
                  val = new AlfaRefValue();
                  if (!isNull)
                  {
                    AlfaReference instRef = new AlfaReference(char_value);
                    if (!instRef.IsEmpty)
                      val.Set(instRef);
                  }
                }
                  break;
                case AlfaValueType.Date:
                case AlfaValueType.Time:
                case AlfaValueType.DateTime:
                {
                  // Date, Time and DateTime share one reader call; the value object is made for
                  // the specific property type.
                  DateTime date_value = reader.GetDateTimeField(colCnt++, out isNull);
                  val = AlfaValue.MakeValue(prop.Type);
                  if (!isNull)
                    val.Set(date_value);
                }
                  break;
                case AlfaValueType.Real:
                {
                  double real_value = reader.GetDoubleField(colCnt++, out isNull);
                  if (isNull)
                    val = new AlfaRealValue();
                  else
                    val = new AlfaRealValue(real_value);
                }
                  break;
                case AlfaValueType.Integer:
                {
                  int int_value = reader.GetIntField(colCnt++, out isNull);
                  if (isNull)
                    val = new AlfaIntValue();
                  else
                    val = new AlfaIntValue(int_value);
                }
                  break;
                case AlfaValueType.Enum:
                {
                  string enum_value = reader.GetStringField(colCnt++, out isNull);
                  val = prop.MakeValue();
                  if (!isNull)
                  {
                    val.Set(enum_value);
                  }
                }
                  break;
                case AlfaValueType.Url:
                {
                  string str = reader.GetStringField(colCnt++, out isNull);
                  val = prop.MakeValue();
                  if (!isNull)
                    ((AlfaUrlValue)val).SetFromText(str);
                }
                  break;
                case AlfaValueType.Email:
                {
                  string str = reader.GetStringField(colCnt++, out isNull);
                  val = prop.MakeValue();
                  if (!isNull)
                    ((AlfaEmailValue)val).SetFromText(str);
                }
                  break;
                case AlfaValueType.ByteArray:
                {
                  using (AlfaBuffer buf = new AlfaBuffer())
                  {
                    // Blob fields are opened, read into a buffer, and freed; FreeBlob takes the
                    // current index and then advances colCnt past the field.
                    reader.OpenBlob(colCnt);
                    int len = reader.GetBlobField(colCnt, buf, out isNull);
                    buf.Reset();
                    val = AlfaValue.MakeValue(prop.Type);
                    AlfaBufferValue bufVal = (AlfaBufferValue)val;
                    // A blob of 2 bytes or fewer is treated as having no content and leaves the
                    // value empty.
                    if (!isNull && len > 2)
                    {
                      bufVal.Set(buf.GetBytes(buf.Size));
                    }
                    reader.FreeBlob(colCnt++);
                  }
                }
                  break;
                case AlfaValueType.Picture:
                {
                  using (AlfaBuffer buf = new AlfaBuffer())
                  {
                    reader.OpenBlob(colCnt);
                    // The picture is decoded from the buffer only when the field is not NULL; the
                    // returned length is not checked here.
                    reader.GetBlobField(colCnt, buf, out isNull);
                    buf.Reset();
                    val = AlfaValue.MakeValue(prop.Type);
                    if (!isNull)
                    {
                      AlfaPicValue picVal = (AlfaPicValue)val;
                      picVal.GetFromBuffer(buf);
                    }
                    reader.FreeBlob(colCnt++);
                  }
                }
                  break;
                default:
                  // Unlisted types still consume one field so later columns stay aligned.
                  colCnt++;
                  break;
              }
              // Every stored column adds exactly one value, falling back to an empty string value,
              // so each row has one value per column.
              if (val == null)
                val = new AlfaStrValue();
              memorySize += val.GetMemorySize();
              aRow.Values.Add(val);
            }
          }

          // Trailing optional fields come in a fixed order after the property columns: stereotype
          // name, then data-quality severity and score.
          if (aQuery.ReadStereotype)
          {
            // Stereotype name
            string stereotypeName = reader.GetStringField(colCnt++, out isNull);
            if (!isNull)
              aRow.Stereotype = aQuery.SearchRoot.Class.GetStereotypeIndex(stereotypeName);
          }

          if (aQuery.ReadDataQuality)
          {
            // DQ Max. Severity
            string dqMaxSeverity = reader.GetStringField(colCnt++, out isNull);
            if (!isNull)
              aRow.DataQualityMaxSeverity = dqMaxSeverity;
            // DQ Score
            int dqScore = reader.GetIntField(colCnt++, out isNull);
            if (!isNull)
              aRow.DataQualityScore = dqScore;
          }

          // The row is added before the limit check, so an overflowing result holds MaxRecCount +
          // 1 rows.
          retDataSet.Rows.Add(aRow);
          // May be the data set reaches its own limit
          if (aQuery.MaxRecCount != -1 && retDataSet.Count > aQuery.MaxRecCount)
          {
            retDataSet.Overflow = true;
            // Reading stops at the first row over the limit and Overflow tells callers the result
            // was cut short.
            break;
          }
          else
          {
            // May the data set is just too large
            if (maxMemoryMB != -1 && memorySize/(1024 * 1024) > maxMemoryMB)
              throw new AlfaSolutionException(
                Tr.Translate("The data set is too large. Refine your search."));
          }
        }
        // Sorting happens once, after all rows are read and before the reader is disposed.
        if (hasUserTranslations)
          retDataSet.Sort();
      }
      finally
      {
        reader?.Dispose();
      }
      
      // Create the default data info stuff
      if (aQuery.AutoDSInfo && retDataSet.Columns.Count > 0)
      {
        retDataSet.Info = new AlfaDataSetInfo();
        int fractionCol = System.Math.Max(100 / retDataSet.Columns.Count, 10);
        for (int i = 0; i < aQuery.ShowProperties.Count; i++)
        {
          AlfaQueryProperty showProp = aQuery.ShowProperties[i];
          string name = showProp.GetDefaultShowName(this, false);
          // The short show name is tried first; if another column already uses it, this column
          // falls back to the fully prefixed name. The earlier column keeps its short name.
          if (retDataSet.Info.FindColumnByShowName(name) != null)
          {
            // Since we already have a column with the same name, let's set it with all prefixes
            name = showProp.GetDefaultShowName(this, true);
          }
          retDataSet.Info.CreateColInfo(name, i, fractionCol);
        }
      }

      return retDataSet;
    }

    /// <summary>
    /// Builds an empty data set whose columns and sort settings mirror an extended query, so the
    /// reader that follows can choose value types by column. It can also be called on its own to
    /// get the column layout without running the query.
    /// </summary>
    public AlfaDataSet CreateDataSetStructureForExtendedQuery(AlfaSqlQuery aQuery)
    {
      AlfaDataSet retDataSet = new AlfaDataSet();
      retDataSet.ModelSource = this;

      // Collect all indicator showprops
      AlfaInstRefArray indTypeRefs = new AlfaInstRefArray();
      // Create the columns in the data set
      for (int i = 0; i < aQuery.ShowProperties.Count; i++)
      {
        AlfaQueryProperty showProp = aQuery.ShowProperties[i];
        if (!showProp.IsProperty)
        {
          showProp.GetExtendedColumnType();
          // Indicator visualizations are gathered in a first pass so that all their instances can
          // be requested in one GetInstances call before the second pass reads from them.
          if (!showProp.IsSubSelectField)
          {
            IndicatorVisualization indVisualization = this.Solution.GetIndicatorVisualization(showProp.Name);
            if (indVisualization != null)
            {
              indTypeRefs.Add(indVisualization.IndTypeRef);
            }
          }
        }
      }
      // Get all the instances at once
      if (indTypeRefs.Count > 0)
        this.GetInstances(indTypeRefs);

      for (int i = 0; i < aQuery.ShowProperties.Count; i++)
      {
        AlfaQueryProperty showProp = aQuery.ShowProperties[i];
        string backendColName = showProp.GetClassName() + "." + showProp.Name;
        // Columns that match no branch below keep type 0.
        AlfaValueType columnType = 0;
        if (showProp.IsProperty)
        {
          AlfaProperty prop = FindClassByName(showProp.ClassName).GetProperty(showProp.Name);
          columnType = prop.Type;
          // COUNT always gives an Integer column; AVG gives Real only for numeric properties,
          // otherwise the property type is kept.
          if (showProp.Function == "COUNT")
            columnType = AlfaValueType.Integer;
          if (showProp.Function == "AVG" && prop.IsNumeric())
            columnType = AlfaValueType.Real;
        }
        else if (showProp.IsSubSelectField)
        {
          columnType = showProp.SubSelectQueryProperty.ColType;
          // Sub-select fields use their bare name as the column name and take their type from the
          // sub-select definition.
          backendColName = showProp.Name;
        }
        else
        {
          columnType = showProp.GetExtendedColumnType();
          if (showProp.Type == "Indicator")
          {
            IndicatorVisualization indVisualization = this.Solution.GetIndicatorVisualization(showProp.Name);
            if (indVisualization != null)
            {
              // An indicator is shown as a Real column only when its type has no Range and does
              // not hide numbers; otherwise the extended column type stays.
              object indRange = this.GetValue(indVisualization.IndTypeRef, "Range").Datum;
              bool hideNumbers = this.GetBoolValue(indVisualization.IndTypeRef, "HideNumbers").Datum;
              if (indRange == null && !hideNumbers)
                columnType = AlfaValueType.Real;
            }
          }
        }
        retDataSet.AddColumn(backendColName, columnType, false);
      }

      // Store sort columns
      retDataSet.SortColumns.Clear();
      for (int i = 0; i < aQuery.SortProperties.Count; i++)
      {
        AlfaQueryProperty sortProp = aQuery.SortProperties[i];
        // Sort column names use the "ClassName.Property" form so they match the column names built
        // above.
        string sortColName = sortProp.GetClassName() + "." + sortProp.Name;
        retDataSet.SortColumns.Add(sortColName);
      }
      if (retDataSet.SortColumns.Count != 0)
      {
        retDataSet.CurrentSortColumn = retDataSet.SortColumns[0];
        retDataSet.SortOrder = aQuery.SortOrder;
      }

      return retDataSet;
    }

    private AlfaDataSet GetDataSetDirectForExtendedQuery(AlfaSqlQuery aQuery)
    {
      // Column types come from the structure built first, so the switch below is driven by column
      // type rather than by the schema property type.
      AlfaDataSet retDataSet = CreateDataSetStructureForExtendedQuery(aQuery);

      AlfaDbReader reader = null;
      string sql = aQuery.GetSqlText();

      if (aQuery.HasTmpBases)
      {
        // When the query has temporary bases, their preparation text runs in the same batch, ahead
        // of the select and separated by a line break.
        sql = aQuery.BasesParamTmpPreQueryText + "\r\n" + sql;
      }

      try
      {
        reader = this.DB.CreateReader();
        if (aQuery.MaxRecCount == -1)
          reader.Execute(sql);
        else
          reader.ExecuteWithLimit(sql, aQuery.MaxRecCount);
        //
        if (ThreadSleepTime > 0)
        {
          // An optional pause after execution, taken only when ThreadSleepTime is positive.
          System.Threading.Thread.Sleep(ThreadSleepTime);
        }
        int memorySize = 0;
        int maxMemoryMB = GetMaxDataSetMemorySize();
        bool hasUserTranslations = false;
        bool isNull = true;
        while (reader.NextRecord())
        {
          // Reference
          string refStr = reader.GetStringField(0, out isNull);
          // Mandate
          int mandate = reader.GetIntField(1, out isNull);
          //
          AlfaReference reference = new AlfaReference(refStr);
          int colCnt = 2;
          AlfaDataSetRow aRow = new AlfaDataSetRow(reference);
          memorySize += 100;
          aRow.Mandates = mandate;
          //
          // Columns
          for (int i = 0; i < aQuery.ShowProperties.Count; i++)
          {
            // Get Property
            AlfaQueryProperty showProp = aQuery.ShowProperties[i];
            AlfaValue val = null;
            AlfaValueType colType = retDataSet.GetColumnType(i);
            // Indicators that are not sub-select fields have no field in the record; an empty
            // value of the column type holds their place and colCnt is unchanged.
            if (!showProp.IsProperty && !showProp.IsSubSelectField) // Not a schema property, so is indicator
            {
              val = AlfaValue.MakeValue(colType);
              aRow.Values.Add(val);
            }
            else
            {
              AlfaClass aClass = FindClassByName(showProp.ClassName);
              // prop is null when the class is not found or has no such property, for example for
              // sub-select fields; later checks guard on prop before using it or aClass.
              AlfaProperty prop = aClass == null ? null : aClass.GetProperty(showProp.Name);

              // Get value according to the type
              if (prop == null || !prop.IsCalculated) // Calculated properties will not be retrieved from BD.
              {
                // Calculated properties are skipped entirely here and given an empty value in the
                // else branch, so they consume no field either.
                switch (colType)
                {
                  case AlfaValueType.String:
                  {
                    string str = reader.GetStringField(colCnt++, out isNull);
                    if (isNull)
                      val = new AlfaStrValue();
                    else
                      val = new AlfaStrValue(str);
                  }
                    break;
                  case AlfaValueType.Memo:
                  case AlfaValueType.Text:
                  {
                    string str = reader.GetStringField(colCnt++, out isNull);
                    // Schema properties create their own value so property-specific settings
                    // apply; other columns create a plain value of the column type.
                    val = showProp.IsProperty ? prop.MakeValue() : AlfaValue.MakeValue(colType);
                    if (!isNull)
                    {
                      if (prop != null && prop.IsEncrypted)
                        str = QuanoLix.Cryptography.AlfaSymmetricCryptographyManager.DecryptDataFromString(str);
                      val.Set(str);
                    }
                    // A non-null prop implies aClass was found, so aClass is safe to use in this
                    // check.
                    if (prop != null && aClass.EnableInstanceTranslation && prop.IsTranslatable)
                    {
                      AlfaTrValue.ReadTranslationsFromRecord(this, val, reader, ref colCnt, true);
                      // Check if we need to re-sort (validation)
                      if (retDataSet.SortColumns.Contains(showProp.GetClassName() + "." + showProp.Name))
                        hasUserTranslations = true;
                    }
                    if (prop != null && aClass.GetEffectiveHasRichText(prop))
                    {
                      // Read rich text
                      AlfaTrValue.ReadRichTextTranslationsFromRecord(this, (AlfaTextValue)val,
                        reader, ref colCnt, true, aClass.EnableInstanceTranslation && prop.IsTranslatable);
                      // Rich text on a sorted column also requires the final re-sort, the same as
                      // translations.
                      if (retDataSet.SortColumns.Contains(showProp.GetClassName() + "." + showProp.Name))
                        hasUserTranslations = true;
                    }
                  }
                    break;
                  case AlfaValueType.Boolean:
                  {
                    bool bool_value = reader.GetBoolField(colCnt++, out isNull);
                    if (isNull)
                      val = new AlfaBoolValue();
                    else
                      val = new AlfaBoolValue(bool_value);
                  }
                    break;
                  case AlfaValueType.Reference:
                  {
                    string char_value = reader.GetStringField(colCnt++, out isNull); // Read string to check that is not NULL
                    val = new AlfaRefValue();
                    if (!isNull)
                    {
                      AlfaReference instRef = new AlfaReference(char_value);
                      if (!instRef.IsEmpty)
                        val.Set(instRef);
                    }
                  }
                    break;
                  case AlfaValueType.Date:
                  case AlfaValueType.Time:
                  case AlfaValueType.DateTime:
                  {
                    DateTime date_value = reader.GetDateTimeField(colCnt++, out isNull);
                    val = showProp.IsProperty ? AlfaValue.MakeValue(prop.Type) : AlfaValue.MakeValue(colType);
                    if (!isNull)
                      val.Set(date_value);
                  }
                    break;
                  case AlfaValueType.Real:
                  {
                    double real_value = reader.GetDoubleField(colCnt++, out isNull);
                    if (isNull)
                      val = new AlfaRealValue();
                    else
                      val = new AlfaRealValue(real_value);
                  }
                    break;
                  case AlfaValueType.Integer:
                  {
                    int int_value = reader.GetIntField(colCnt++, out isNull);
                    if (isNull)
                      val = new AlfaIntValue();
                    else
                      val = new AlfaIntValue(int_value);
                  }
                    break;
                  case AlfaValueType.Enum:
                  {
                    string enum_value = reader.GetStringField(colCnt++, out isNull);
                    val = showProp.IsProperty ? prop.MakeValue() : AlfaValue.MakeValue(colType);
                    if (!isNull)
                    {
                      val.Set(enum_value);
                    }
                  }
                    break;
                  case AlfaValueType.Url:
                  {
                    string str = reader.GetStringField(colCnt++, out isNull);
                    val = showProp.IsProperty ? prop.MakeValue() : AlfaValue.MakeValue(colType);
                    if (!isNull)
                      ((AlfaUrlValue)val).SetFromText(str);
                  }
                    break;
                  case AlfaValueType.Email:
                  {
                    string str = reader.GetStringField(colCnt++, out isNull);
                    val = showProp.IsProperty ? prop.MakeValue() : AlfaValue.MakeValue(colType);
                    if (!isNull)
                      ((AlfaEmailValue)val).SetFromText(str);
                  }
                    break;
                  case AlfaValueType.ByteArray:
                  {
                    using (AlfaBuffer buf = new AlfaBuffer())
                    {
                      reader.OpenBlob(colCnt);
                      int len = reader.GetBlobField(colCnt, buf, out isNull);
                      buf.Reset();
                      val = showProp.IsProperty ? AlfaValue.MakeValue(prop.Type) : AlfaValue.MakeValue(colType);
                      AlfaBufferValue bufVal = (AlfaBufferValue)val;
                      if (!isNull && len > 2)
                      {
                        bufVal.Set(buf.GetBytes(buf.Size));
                      }
                      reader.FreeBlob(colCnt++);
                    }
                  }
                    break;
                  case AlfaValueType.Picture:
                  {
                    using (AlfaBuffer buf = new AlfaBuffer())
                    {
                      reader.OpenBlob(colCnt);
                      reader.GetBlobField(colCnt, buf, out isNull);
                      buf.Reset();
                      val = showProp.IsProperty ? AlfaValue.MakeValue(prop.Type) : AlfaValue.MakeValue(colType);
                      if (!isNull)
                      {
                        AlfaPicValue picVal = (AlfaPicValue)val;
                        picVal.GetFromBuffer(buf);
                      }
                      reader.FreeBlob(colCnt++);
                    }
                  }
                    break;
                  // Unlisted column types, including type 0, skip one field to keep later columns
                  // aligned.
                  default:
                    colCnt++;
                    break;
                }
                if (val == null)
                  val = new AlfaStrValue();
                memorySize += val.GetMemorySize();
                aRow.Values.Add(val);
              }
              else
              {
                // Calculated properties get an empty value of the column type without reading or
                // advancing colCnt.
                val = AlfaValue.MakeValue(colType);
                aRow.Values.Add(val);
              }
            }
          }
          // Has Hierarchical Sublevels option in DW
          if (aQuery.ReadHasHierarchicalSubLevels && aQuery.HierarchicalDataWorkbenchHasSubLevelsCol != null)
          {
            // The has-sublevels field comes before the stereotype and data-quality fields, so it
            // must be read first to keep them aligned.
            AlfaQueryProperty showProp = aQuery.HierarchicalDataWorkbenchHasSubLevelsCol;
            // A Boolean field is used as is, an Integer counts as true when greater than zero, and
            // any other type just skips its field.
            if (showProp.SubSelectQueryProperty.ColType == AlfaValueType.Boolean)
            {
              bool valueBool = reader.GetBoolField(colCnt++, out isNull);
              if (!isNull)
                aRow.HasHierarchicalSubLevels = valueBool;
            }
            else if (showProp.SubSelectQueryProperty.ColType == AlfaValueType.Integer)
            {
              int valueInt = reader.GetIntField(colCnt++, out isNull);
              if (!isNull)
                aRow.HasHierarchicalSubLevels = (valueInt > 0);
            }
            else
            {
              colCnt++;
            }
          }
          // Stereotype
          if (aQuery.ReadStereotype)
          {
            // Stereotype name
            string stereotypeName = reader.GetStringField(colCnt++, out isNull);
            if (!isNull)
              aRow.Stereotype = aQuery.SearchRoot.Class.GetStereotypeIndex(stereotypeName);
          }
          // Data quality
          if (aQuery.ReadDataQuality)
          {
            // DQ Max. Severity
            string dqMaxSeverity = reader.GetStringField(colCnt++, out isNull);
            if (!isNull)
              aRow.DataQualityMaxSeverity = dqMaxSeverity;
            // DQ Score
            int dqScore = reader.GetIntField(colCnt++, out isNull);
            if (!isNull)
              aRow.DataQualityScore = dqScore;
          }

          // As in the standard reader, the row is added before the limit check, so an overflowing
          // set holds MaxRecCount + 1 rows.
          retDataSet.Rows.Add(aRow);
          // May be the data set reaches its own limit
          if (aQuery.MaxRecCount != -1 && retDataSet.Count > aQuery.MaxRecCount)
          {
            retDataSet.Overflow = true;
            break;
          }
          else
          {
            // May the data set is just too large
            if (maxMemoryMB != -1 && memorySize/(1024 * 1024) > maxMemoryMB)
              throw new AlfaSolutionException(
                Tr.Translate("The data set is too large. Refine your search."));
          }
        }
        // Re-sorting applies when a sort column held translations or rich text, because
        // stored-text order may not match.
        if (hasUserTranslations)
          retDataSet.Sort();
      }
      finally
      {
        reader?.Dispose();
      }

      // Create the default data info stuff
      if (aQuery.AutoDSInfo && retDataSet.Columns.Count > 0)
      {
        // Display info is built by CreateDefaultDataSetInfo, which also handles sub-select
        // visibility.
        retDataSet.Info = CreateDefaultDataSetInfo(aQuery, retDataSet);
      }

      return retDataSet;
    }

    /// <summary>
    /// Builds one column info per visible show property, using the query position as the column
    /// index and linking each info back to its query property.
    /// </summary>
    public AlfaDataSetInfo CreateDefaultDataSetInfo(AlfaSqlQuery aQuery, AlfaDataSet dataSet)
    {
      var retval = new AlfaDataSetInfo();
      // The share is based on all data set columns, including hidden sub-select ones, with a floor
      // of 10: 5 columns give 20 each.
      int fractionCol = System.Math.Max(100 / dataSet.Columns.Count, 10);
      for (int i = 0; i < aQuery.ShowProperties.Count; i++)
      {
        AlfaQueryProperty showProp = aQuery.ShowProperties[i];
        string showName;
        if (showProp.IsSubSelectField)
        {
          // Hidden sub-select fields get no column info, but the index i still counts them, so
          // later infos keep pointing at the matching data set columns.
          if (!showProp.SubSelectQueryProperty.IsVisible)
          {
            // Not visible in the data set, so ignore it
            continue;
          }
          // We won't check for repetitions, because two columns can have the same name
          showName = showProp.Name;
        }
        else
        {
          showName = showProp.GetDefaultShowName(this, true);
        }
        var colInfo = retval.CreateColInfo(showName, i, fractionCol);
        // CreateColInfo may return null, in which case there is no info to link the query property
        // to.
        if (colInfo != null)
          colInfo.QueryProperty = showProp;
      }

      return retval;
    }

    public AlfaDataSet GetDataSetSql(AlfaNativeSql aQuery)
    {
      // -1 means no record limit.
      return GetDataSetSql(aQuery, -1);
    }

    /// <summary>
    /// Get the data set from a native SQL or a stored procedure.
    /// </summary>
    /// <param name="aQuery">Native SQL</param>
    /// <param name="aMaxCount">If != -1, limits the number of records.</param>
    /// <returns>Data set</returns>
    public AlfaDataSet GetDataSetSql(AlfaNativeSql aQuery, int aMaxCount)
    {
      AlfaDataSet retDataSet = null;
      // Only the first tuple element is used; it decides between the stored-procedure and plain
      // SQL paths.
      var (isStoredProcedure, _) = NativeSqlParser.IsStoredProcedure(aQuery.Statement);
      if (isStoredProcedure)
      {
        // The stored-procedure path does not receive aMaxCount, so the limit applies only to plain
        // SQL.
        retDataSet = this.GetDataSetSP(aQuery);
      }
      else
      {
        retDataSet = this.GetDataSetSql(aQuery.Statement, aMaxCount);
      }

      if (aQuery.AutoDSInfo)
        retDataSet.CreateDefaultInfo();

      if (aQuery.ExecuteInstructions)
      {
        // Instructions run only when non-blank, but captions are translated whenever
        // ExecuteInstructions is set.
        if (aQuery.Instructions.Trim() != "")
          retDataSet.ExecuteInstructions(aQuery.Instructions);
        retDataSet.TraslateCaptions();
      }

      return retDataSet;
    }

    public AlfaDataSet GetDataSetSql(string nativeSql)
    {
      // -1 means no record limit.
      return this.GetDataSetSql(nativeSql, -1);
    }

    /// <summary>
    /// Executes a stored procedure named in the statement, with parameters taken from the query
    /// object rather than from the statement text.
    /// </summary>
    public AlfaDataSet GetDataSetSP(AlfaNativeSql aQuery)
    {
      var (sql, retType) = NativeSqlParser.GetSpSql(aQuery.Statement);

      string spName = "";
      // For the in-statement form the name is the text before the first parenthesis: "MyProc(1,
      // 2)" gives "MyProc". A parenthesis missing (index -1) or at position 0 or 1 is rejected.
      if (retType == StoredProcedureType.ExecuteInStatement)
      {
        int parenthesisIndex = sql.IndexOf('(');
        if (parenthesisIndex <= 1)
          throw new AlfaCoreException(string.Format(Tr.Translate("Invalid stored procedure call: {0}"),
            aQuery.Statement));
        spName = sql.Substring(0, parenthesisIndex).Trim();
      }
      else
      {
        // Otherwise the name is the first space-separated token: "MyProc @a = 1" gives "MyProc".
        string[] parts = sql.Split(' ');
        spName = parts[0].Trim();
      }

      NativeSqlParamArray parameters = aQuery.GetParametersAsCollection();

      // Execute the stored procedure.
      AlfaDataSet retDataSet = null;
      AlfaDbReader reader = null;
      try
      {
        reader = this.DB.CreateReader();
        reader.ExecuteSelectStoredProcedure(spName, parameters);
        // The data set's columns come from whatever the reader's result exposes, not from the
        // model.
        retDataSet = this.CreateDataSetFromReader(reader);
      }
      finally
      {
        reader?.Dispose();
      }

      return retDataSet;
    }

    /// <summary>
    /// Runs a select that receives a DataTable, passing the parameter name and type name through to
    /// the reader, and builds the result from the reader's columns.
    /// </summary>
    public AlfaDataSet Run_SelectWithDataTableInput(string selectText, string tmpTableParamName, string typeName, System.Data.DataTable dataTable)
    {
      AlfaDataSet retValue = null;
      AlfaDbReader reader = null;
      try
      {
        reader = this.DB.CreateReader();
        reader.Run_SelectWithDataTableInput(selectText, tmpTableParamName, typeName, dataTable);
        retValue = this.CreateDataSetFromReader(reader);
      }
      finally
      {
        reader?.Dispose();
      }

      return retValue;
    }

    /// <summary>
    /// Runs plain native SQL and builds the data set from the reader's result columns.
    /// </summary>
    public AlfaDataSet GetDataSetSql(string nativeSql, int maxCount)
    {
      AlfaDataSet res = null;
      AlfaDbReader reader = null;
      try
      {
        // The limit is applied by rewriting the SQL through the database layer before execution;
        // -1 leaves the statement unchanged.
        if (maxCount != -1)
          nativeSql = DB.GetSqlWithLimit(nativeSql, maxCount);
        reader = this.DB.CreateReader();
        reader.Execute(nativeSql);
        res = this.CreateDataSetFromReader(reader);
      }
      finally
      {
        reader?.Dispose();
      }
      return res;
    }
    #endregion Methods
}
