/*
 * Checks whether the class model in ms can be turned into database tables and columns, by trying
 * to create them and recording what fails. CheckClassModel visits every class that has a table and
 * probes the class table through TryClass. It then probes each global property once without a
 * culture, once per data culture when the property is translatable, and once per rich-text culture
 * named by the static culture helpers. Each probe's result goes into one dataset row, with the
 * exception text and a yellow highlight when it fails. The TryDB methods build their own CREATE
 * TABLE statements and run them in an internal transaction ended with false, unless bIntegrated
 * says the caller already holds one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using System.Globalization;

namespace AlfaCore
{
    public class DBSchemeManager
    {
        /// <summary>
        /// Model source that supplies the classes, the culture settings, the database and the
        /// TryClassTable and TryPropertyField probes; the constructor sets it once.
        /// </summary>
        private AlfaModelSource ms;

        /// <summary>
        /// Put after a culture id to form rich-text column suffixes, e.g. 1049 gives "1049RT" in
        /// GetRichTextFieldDbSuffix.
        /// </summary>
        public const string RichTextFieldSuffix = "RT";
        public const string PlainTextFieldSuffix = "PT";

        /// <summary>
        /// Lists the culture ids that get a rich-text column. The default culture comes first, and
        /// falls back to 1033 when it is -1 or the invariant culture; the supported ids are added
        /// only when translatable. Non-positive ids and the invariant id are then dropped and
        /// duplicates removed, keeping first occurrences. Example: default -1, translatable,
        /// supported [-1, 1049, 1033] gives 1033, -1, 1049, 1033, which filters to 1033, 1049.
        /// </summary>
        public static IEnumerable<int> GetRichTextCultureIds(AlfaIntArray aSupportedCids, bool bIsTranslatable, int defaultMMCulture)
        {
            var colNames = new AlfaIntArray();
            if (defaultMMCulture == -1 || defaultMMCulture == CultureInfo.InvariantCulture.LCID)
                defaultMMCulture = 1033;

            colNames.Add(defaultMMCulture);
            if (bIsTranslatable)
                colNames.AddRange(aSupportedCids);

            return colNames.Cast<int>().Where(cid => cid > 0 && cid != CultureInfo.InvariantCulture.LCID).Distinct(); //multicultural postfieldnames
        }

        /// <summary>
        /// Builds the rich-text column names for one property: the neutral name plus the
        /// AlfaTranslationManager suffix for each id from GetRichTextCultureIds. The default is
        /// normalized here as well, because the suffix call receives it directly and not only
        /// through GetRichTextCultureIds.
        /// </summary>
        public static IEnumerable<string> GetRichTextFieldNames(string aCultureNeutralFieldName, AlfaIntArray aSupportedCids, bool bIsTranslatable, int defaultMMCulture)
        {
            if (defaultMMCulture == -1 || defaultMMCulture == CultureInfo.InvariantCulture.LCID)
                defaultMMCulture = 1033;

            return GetRichTextCultureIds(aSupportedCids, bIsTranslatable, defaultMMCulture).Select(cid => aCultureNeutralFieldName + AlfaTranslationManager.GetDBColNameRTSufix(defaultMMCulture, cid));
        }

        /// <summary>
        /// Returns the culture id as invariant-formatted digits plus RichTextFieldSuffix, mapping
        /// the invariant culture to 1033, so the thread culture cannot change the digits. Unlike
        /// the helpers above, it does not remap -1, which yields "-1RT".
        /// </summary>
        public static string GetRichTextFieldDbSuffix(int aDataCulture)
        {
            return ((aDataCulture == CultureInfo.InvariantCulture.LCID ? 1033 : aDataCulture).ToString(CultureInfo.InvariantCulture) + RichTextFieldSuffix);
        }

        public DBSchemeManager(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        //Создает и заполняет dataset с информацией о классах схемы
        //В записях указываются проблемы с таблицами и полями если таковые есть
        public AlfaDataSet CheckClassModel()
        {
            // Returns one row per class table and one per probed property column, sorted before
            // return. Class rows carry only names, and a failed class probe skips all of that
            // class's properties. The TechName of each class and global property is upper-cased
            // and written back into the model as a side effect.
            AlfaDataSet ds;
            ds = new AlfaDataSet();
            ds.AddColumn("Class", AlfaValueType.String, true);
            ds.AddColumn("ClassTechName", AlfaValueType.String, false);
            ds.AddColumn("Property", AlfaValueType.String, true);
            ds.AddColumn("PropertyTechName", AlfaValueType.String, false);
            ds.AddColumn("Language", AlfaValueType.Integer, false);
            ds.AddColumn("Exception", AlfaValueType.Bindata, false);
            ds.AddColumn("Sql", AlfaValueType.Bindata, false);

            // -1 is put at index 0 to stand for the culture-neutral column, so each property is
            // probed without a suffix first and then for each data culture.
            AlfaIntArray aCultureIds = ms.SourceManager.MultiCultureManager.DataCultures;
            aCultureIds.AddAt(-1, 0);

            for (int i = 0; i < ms.Classes.Count; i++)
            {
                var aClass = ms.Classes[i];
                aClass.TechName = aClass.TechName.ToUpperInvariant();

                if (aClass.HasTable)
                {
                    ds.AddEmptyRow();
                    ds.PutValue(ds.Count - 1, "Class", aClass.Name);
                    ds.PutValue(ds.Count - 1, "ClassTechName", aClass.TechName);
                    try
                    {
                        TryClass(aClass, aClass.TechName);
                    }
                    catch (Exception e)
                    {
                        ds[ds.Count - 1].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Yellow);
                        ds.PutValue(ds.Count - 1, "Exception", e.Message);
                        // Without a usable class table the property loop for this class is
                        // skipped, leaving only the highlighted class row.
                        continue;
                    }
                    AlfaPropertyArray aProps = aClass.GlobalProperties;
                    for (int j = 0; j < aProps.Count; j++)
                    {
                        var aProp = aProps[j];
                        aProp.TechName = aProp.TechName.ToUpperInvariant();

                        foreach (int cid in aCultureIds)
                        {
                            // The neutral column (-1) is always probed; per-culture columns are
                            // probed only when the property is translatable and the class also
                            // allows instance translation. Example: cultures [-1, 1049, 1033] on a
                            // non-translatable property probe one column.
                            if (cid == -1 || (aProp.IsTranslatable && aClass.EnableInstanceTranslation))
                            {
                                string anSql = string.Empty;
                                // The local function closes over aProp, cid and anSql so the
                                // shared row helper can run either probe as a parameterless
                                // Action; cid is a new variable in each foreach pass, so each
                                // closure keeps its own value.
                                void TryProps()
                                {
                                    TryProperty(aProp, cid, ref anSql);
                                }
                                AddRecordToDataSetAndExecuteTryMethod(ds, aClass, aProp, cid, TryProps);
                            }
                        }
                        // Rich-text columns are probed with their own culture list;
                        // GetRichTextCultureIds drops the -1 entry because only positive ids pass
                        // its filter.
                        if (aClass.GetEffectiveHasRichText(aProp))
                        {
                            var defaultCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
                            foreach (int cid in GetRichTextCultureIds(aCultureIds, aClass.EnableInstanceTranslation && aProp.IsTranslatable, defaultCulture))
                            {
                                string anSql = string.Empty;
                                void TryRichTextProps()
                                {
                                    TryRichTextProperty(aProp, cid, ref anSql);
                                }
                                AddRecordToDataSetAndExecuteTryMethod(ds, aClass, aProp, cid, TryRichTextProps);
                            }
                        }
                    }
                }
                
            }
            ds.Sort();
            return ds;

            // Appends a row for the property, runs the probe, and fills Language only on success
            // and only for a real culture. Every exception is caught, so one bad column never
            // stops the scan; that row is highlighted and gets the message.
            void AddRecordToDataSetAndExecuteTryMethod(AlfaDataSet aDs, AlfaClass aClass, AlfaProperty aProp, int aCultureId, Action aTryMethod)
            {
                aDs.AddEmptyRow();
                int row = aDs.Count - 1; 
                aDs.PutValue(row, "Class", aClass.Name);
                aDs.PutValue(row, "Property", aProp.Name);
                aDs.PutValue(row, "PropertyTechName", aProp.TechName);
                string sql = "";
                try
                {
                    aTryMethod.Invoke();
                    if (aCultureId != -1)
                        aDs.PutValue(row, "Language", aCultureId);
                }
                catch (Exception e)
                {
                    aDs[row].RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Yellow);
                    aDs.PutValue(row, "Exception", e.Message);
                    aDs.PutValue(row, "Sql", sql);
                }
            }
        }

        /// <summary>
        /// Hands the class-table probe to the model source, which identifies the class by id.
        /// </summary>
        public void TryClass(AlfaClass aClass, string aTableName)
        {
            ms.TryClassTable(aClass.Id, aTableName);
        }

        /// <summary>
        /// Checks whether a table named aTableName, with the fixed system columns and a primary key
        /// on REFSTR, can be created, and then drops it again. Any table of that name is dropped
        /// first. Errors from both drops are only logged, while a failing CREATE reaches the caller
        /// after the finally block ends the transaction. Without bIntegrated the work runs in an
        /// internal transaction ended with false.
        /// </summary>
        public void TryDBClassTable(int aClassId, string aTableName, bool bIntegrated)
        {
            if (ms.DB == null)
                throw new AlfaCoreException(Tr.Translate("No database to check class table name"));

            if (!bIntegrated)
                ms.DB.StartTransactionInternal();
            try
            {
                try
                {
                    ms.DB.DeleteTableIfExists(aTableName);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }

                string sql = "CREATE TABLE " + aTableName + " (";

                sql = sql + "REFSTR " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 16, true) + ",";
                sql = sql + "INSTGUID " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true) + ",";
                sql = sql + "INTERNALREFS " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true) + ",";
                sql = sql + "LASTUPDATE " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true) + ",";
                sql = sql + "MANDATEMASK " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true) + ",";

                // The constraint name comes from the class id, e.g. class 42 gives PK_42, not from
                // the table name.
                string sPKName = "PK_" + aClassId.ToString();
                sql = sql + "CONSTRAINT " + sPKName + " PRIMARY KEY(REFSTR)";


                sql = sql + ")";

                ms.DB.ExecuteSql(sql);

                try
                {
                    ms.DB.DeleteTableIfExists(aTableName);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }
            }
            finally
            {
                if (!bIntegrated)
                    ms.DB.EndTransactionInternal(false);
            }
        }

        /// <summary>
        /// Column name for a plain property: the upper-cased TechName, or Name when TechName is
        /// empty, followed by "_" and the culture id unless the id is -1. Example: TechName "title"
        /// with culture 1049 gives TITLE_1049.
        /// </summary>
        private string GetTechName(AlfaProperty aProp, int aCID)
        {
            string sPropName;
            //имя поля
            sPropName = aProp.TechName.ToUpperInvariant();
            if (sPropName == "")
                sPropName = aProp.Name.ToUpperInvariant();

            if (aCID != -1)
                sPropName = sPropName + "_" + aCID.ToString();

            return sPropName;

        }

        /// <summary>
        /// Chooses the name the same way as GetTechName but also accepts a null TechName, and
        /// appends the AlfaTranslationManager suffix instead of "_" plus the id.
        /// </summary>
        private static string GetRichTextPropTechName(AlfaProperty aProp, int aCID, int defaultMMCulture)
        {
            //имя поля
            var aPropertyName = string.IsNullOrEmpty(aProp.TechName) ? aProp.Name : aProp.TechName;
            var aPropertyTechName = aPropertyName.ToUpperInvariant();

            return GetRichTextPropDBFieldName(aPropertyTechName, aCID, defaultMMCulture);
        }

        public static string GetRichTextPropDBFieldName(string aPropTechName, int aCID, int defaultMMCulture)
        {
            string sFieldNameSufix = AlfaTranslationManager.GetDBColNameRTSufix(defaultMMCulture, aCID);

            return aPropTechName + sFieldNameSufix;
        }

        /// <summary>
        /// Unlike TryProperty, it applies no persistence or type checks before probing.
        /// </summary>
        public void TryRichTextProperty(AlfaProperty aProp, int aCID, ref string aSql)
        {
            var defaultCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            string sPropName = GetRichTextPropTechName(aProp, aCID, defaultCulture);

            ms.TryPropertyField(sPropName, aProp.Type, aProp.Size, ref aSql);
        }

        /// <summary>
        /// Skips non-persistent, static, calculated and Unknown-typed properties without touching
        /// aSql, so for these CheckClassModel records a row with no exception.
        /// </summary>
        public void TryProperty(AlfaProperty aProp, int aCID, ref string aSql)
        {
            //не персистентное свойство не нужно создавать в представлении
            //только реальные свойства должны создаваться в представлении
            if (!aProp.IsPersistent || aProp.IsStatic || aProp.IsCalculated)
                return;

            //Это свойство этого не мне при создании таблиц и хранимых процедур, но мне придется пропустить создание в базе данных
            if (aProp.Type == AlfaValueType.Unknown)
                return;

            string sPropName = GetTechName(aProp, aCID);

            ms.TryPropertyField(sPropName, aProp.Type, aProp.Size, ref aSql);
        }

        /// <summary>
        /// Uses the same filter as TryProperty except that calculated properties are still probed;
        /// the probe runs through TryDBPropertyField instead of the model source.
        /// </summary>
        public void TryDBProperty(AlfaProperty aProp, int aCID, ref string aSql, bool bIntegrated)
        {
            //не персистентное свойство не нужно создавать в представлении
            //только реальные свойства должны создаваться в представлении
            if ((!aProp.IsPersistent) || (aProp.IsStatic))
                return;

            //Это свойство этого не мне при создании таблиц и хранимых процедур, но мне придется пропустить создание в базе данных
            if (aProp.Type == AlfaValueType.Unknown)
                return;


            string sPropName = GetTechName(aProp, aCID);

            TryDBPropertyField(sPropName, aProp.Type, aProp.Size, ref aSql, bIntegrated);
        }

        /// <summary>
        /// Rich-text counterpart of TryDBProperty: the filters are the same, but the column name
        /// comes from GetRichTextPropTechName using the default culture's base culture.
        /// </summary>
        public void TryDBRichTextProperty(AlfaProperty aProp, int aCID, ref string aSql, bool bIntegrated)
        {
            //не персистентное свойство не нужно создавать в представлении
            //только реальные свойства должны создаваться в представлении
            if ((!aProp.IsPersistent) || (aProp.IsStatic))
                return;

            //Это свойство этого не мне при создании таблиц и хранимых процедур, но мне придется пропустить создание в базе данных
            if (aProp.Type == AlfaValueType.Unknown)
                return;


            var defaultCulture = ms.MultiCultureManager.DefaultCulture.BaseCulture;
            string sPropName = GetRichTextPropTechName(aProp, aCID, defaultCulture);

            TryDBPropertyField(sPropName, aProp.Type, aProp.Size, ref aSql, bIntegrated);
        }

        /// <summary>
        /// Creates and drops the test table ALFA_TEST_1, holding REFSTR and one column named
        /// aFieldName, to see whether the database accepts that name and type. aSql receives the
        /// statement before it runs, so a caller can report the exact SQL that failed. Unknown
        /// types return at once, before the database check.
        /// </summary>
        public void TryDBPropertyField(string aFieldName, AlfaValueType aPropType, int aPropSize, ref string aSql, bool bIntegrated)
        {
            if (aPropType == AlfaValueType.Unknown)
                return;

            if (ms.DB == null)
                throw new AlfaCoreException(Tr.Translate("No database to check property field name"));

            if (!bIntegrated)
                ms.DB.StartTransactionInternal();
            try
            {
                string sName;
                sName = "ALFA_TEST_1";

                try
                {
                    ms.DB.DeleteTableIfExists(sName);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }

                string sql = "CREATE TABLE " + sName + " (";

                sql = sql + "REFSTR " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 16, true) + ",";

                //создание колонки
                int iPropSize;
                string sPropName;
                string sType;
                string sSizeType;
                iPropSize = aPropSize;
                sPropName = aFieldName;
                sType = "";
                sSizeType = "";

                // Maps the model type to a database column type; DateTime, Date and KeyValue all
                // use the Date column type, and any type not listed falls back to Blob.
                switch (aPropType)
                {
                    case AlfaValueType.Integer:
                        sType = ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Integer, 0, true);
                        sql = sql + sPropName + " " + sType;
                        break;
                    case AlfaValueType.Real:
                        sType = ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Double, 0, true);
                        sql = sql + sPropName + " " + sType;
                        break;
                    case AlfaValueType.String:
                        // String columns are sized one above the property size, e.g. Size 50 asks
                        // for 51.
                        sSizeType = ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.UnicodeString, iPropSize + 1, true);
                        sql = sql + sPropName + " " + sSizeType;
                        break;
                    case AlfaValueType.Guid:    //atGUID
                        sSizeType = ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 33, true);
                        sql = sql + sPropName + " " + sSizeType;
                        break;
                    case AlfaValueType.atCLSID:    //atCLSID
                        sql = sql + sPropName + " " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.String, 32, true);
                        break;
                    case AlfaValueType.DateTime:    //atDateTime
                    case AlfaValueType.Date:    //atDate
                    case AlfaValueType.KeyValue: //atBoundDictContent
                        sql = sql + sPropName + " " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Date, 0, true);
                        break;
                    case AlfaValueType.Boolean:    //atBoolean
                        sql = sql + sPropName + " " + ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Bool, 0, true);
                        break;
                    default:
                        sSizeType = ms.DB.GetColumnTypeSqlName(AlfaDbColumnType.Blob, 0, true);
                        sql = sql + sPropName + " " + sSizeType;
                        break;
                }


                sql = sql + ")";

                aSql = sql;

                ms.DB.ExecuteSql(sql);

                try
                {
                    ms.DB.DeleteTableIfExists(sName);
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                }

            }
            finally
            {
                if (!bIntegrated)
                    ms.DB.EndTransactionInternal(false);
            }
        }
    }
}
