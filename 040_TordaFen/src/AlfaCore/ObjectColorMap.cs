/*
 * Gives each object a display color and caches it by the object's reference string. Colors stored
 * in the database's Color property take precedence, and colors generated from a ColorCollection
 * fill the gaps. dbColorHash caches database values, where a stored Color.Empty means "already
 * looked up, no color". objColorHash caches the color finally handed out for each key.
 * usedColorsHash records every generated or handed-out color by its ARGB value so that new colors
 * avoid repeats while possible. LoadColors fills dbColorHash in bulk, so later GetObjectColor
 * calls for those references issue no per-object query. A model must be set through the
 * constructor or Init before any database lookup can happen.
 */
using System.Collections;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Кэш цветов объектов
    /// </summary>
    public class ObjectColorMap
    {
        private AlfaModelSource ms;

        /// <summary>
        /// Maps a reference string to a boxed Color. A missing key reads as null, which is how "not
        /// cached yet" is detected.
        /// </summary>
        private Hashtable objColorHash = new Hashtable();

        private Hashtable dbColorHash = new Hashtable();

        private ColorCollection colors = new ColorCollection();

        /// <summary>
        /// Turned off once the collection offers no unused color. From then on, colors are taken
        /// without checking for repeats until Clear runs.
        /// </summary>
        private bool bCheckUsedColors = true;

        /// <summary>
        /// Keyed by Color.ToArgb(), so two Color values with the same ARGB count as one used color.
        /// </summary>
        private Hashtable usedColorsHash = new Hashtable();

        /// <summary>
        /// Конструктор
        /// </summary>
        public ObjectColorMap()
        { }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="aMS">Ссылка на модель</param>
        public ObjectColorMap(AlfaModelSource aMS)
        {
            this.ms = aMS;
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="aMS">Ссылка на модель</param>
        public void Init(AlfaModelSource aMS)
        {
            this.ms = aMS;
        }

        /// <summary>
        /// Сброс
        /// </summary>
        public void Clear()
        {
            // Also replaces the color collection and re-enables the used-color check, so color
            // generation starts over.
            this.usedColorsHash.Clear();
            this.objColorHash.Clear();
            this.dbColorHash.Clear();
            this.colors = new ColorCollection();
            this.bCheckUsedColors = true;
        }

        /// <summary>
        /// Удаление из кэша цвета объекта
        /// </summary>
        /// <param name="aRef">Идентификатор объекта</param>
        public void RemoveObjectColor(AlfaReference aRef)
        {
            RemoveObjectColor(aRef.ToRefString());
        }

        /// <summary>
        /// Удаление из кэша цвета объекта
        /// </summary>
        /// <param name="aKeyString">Идентификатор объекта</param>
        public void RemoveObjectColor(string aKeyString)
        {
            // Removes the key from both caches but leaves its color marked as used, so a new color
            // picked later for this key will avoid it.
            this.dbColorHash.Remove(aKeyString);
            this.objColorHash.Remove(aKeyString);
        }

        /// <summary>
        /// Установка цвета объекта в кэше
        /// </summary>
        /// <param name="aRef">Идентификатор объекта</param>
        /// <param name="aColor">Цвет</param>
        public void SetObjectColor(AlfaReference aRef, Color aColor)
        {
            SetObjectColor(aRef.ToRefString(), aColor);
        }

        /// <summary>
        /// Установка цвета объекта в кэше
        /// </summary>
        /// <param name="aKeyString">Идентификатор объекта</param>
        /// <param name="aColor">Цвет</param>
        public void SetObjectColor(string aKeyString, Color aColor)
        {
            // Writing to both caches makes the next GetObjectColor and GetDBColor return this
            // color without a query. The color is not added to the used-color set.
            this.dbColorHash[aKeyString] = aColor;
            this.objColorHash[aKeyString] = aColor;
        }

        /// <summary>
        /// Цвет объекта из части в зависимости от части
        /// </summary>
        /// <param name="aKeyString">Строковый идентификатор объекта</param>
        /// <returns>Цвет объекта</returns>
        public Color GetObjectColor(string aKeyString)
        {
            // Passes the empty reference, so a database lookup for an uncached key uses that empty
            // reference's class id.
            return GetObjectColor(aKeyString, AlfaReference.Empty);
        }

        /// <summary>
        /// Цвет объекта из части в зависимости от части
        /// </summary>
        /// <param name="aRef">Идентификатор объекта</param>
        /// <returns>Цвет объекта</returns>
        public Color GetObjectColor(AlfaReference aRef)
        {
            return GetObjectColor(aRef.ToRefString(), aRef);
        }

        /// <summary>
        /// Цвет объекта в базе данных
        /// </summary>
        /// <param name="aRef">Идентификатор объекта</param>
        /// <returns>Цвет объекта</returns>
        public Color GetDBColor(AlfaReference aRef)
        {
            return GetDBColor(aRef.ToRefString(), aRef);
        }


        /// <summary>
        /// Цвет объекта из части в зависимости от части
        /// </summary>
        /// <param name="aKeyString">Идентификатор объекта</param>
        /// <param name="aRef">Идентификатор объекта</param>
        /// <returns>Цвет объекта</returns>
        public Color GetObjectColor(string aKeyString, AlfaReference aRef)
        {
            // Resolution order: the handed-out cache, then the database color, then a generated
            // color.
            Color color = Color.Empty;
            object oColor = this.objColorHash[aKeyString];
            if (oColor != null)
            {
                color = (Color)oColor;
            }
            else
            {
                // A database color is returned as is without being stored in objColorHash, but
                // dbColorHash already holds it for the next call.
                color = this.GetDBColor(aKeyString, aRef);
            }

            if (color != Color.Empty)
                return color;

            if (color == Color.Empty && this.bCheckUsedColors)
            {
                // Asks for a color not yet in the used set. An empty result is taken as meaning no
                // such color is left.
                color = colors.NextColor(usedColorsHash);
                if (color == Color.Empty)
                {
                    this.bCheckUsedColors = false;
                }
            }

            if (color == Color.Empty)
            {
                // Reached either when the used-color check is off or when it has just failed. Here
                // repeated colors are allowed.
                color = colors.NextColor();
            }

            // Only generated colors reach these lines, so the used set and objColorHash both
            // record what was handed out.
            this.usedColorsHash[color.ToArgb()] = color;
            this.objColorHash[aKeyString] = color;

            return color;
        }

        /// <summary>
        /// Цвет объекта из базы данных
        /// </summary>
        /// <param name="aKeyString">Идентификатор объекта</param>
        /// <param name="aRef">Идентификатор объекта</param>
        /// <returns>Цвет объекта</returns>
        public Color GetDBColor(string aKeyString, AlfaReference aRef)
        {
            Color color = Color.Empty;
            // A cached Color.Empty is boxed and not null, so a key already known to have no
            // database color returns Empty here without a new query.
            object oColor = this.dbColorHash[aKeyString];
            if (oColor != null)
            {
                return (Color)oColor;
            }

            if (this.ms != null)
            {
                // Marking the key as Empty before querying means a missing class, a missing or
                // non-color property, no row, or an unparsable value will not be queried again.
                dbColorHash[aKeyString] = Color.Empty;
                AlfaClass oClass = this.ms.FindClassById(aRef.ClassId);
                if (oClass != null)
                {
                    AlfaProperty prop = oClass.GetProperty("Color");
                    if (prop != null && prop.Type == AlfaValueType.Color)
                    {
                        AlfaSelectSql sql = new AlfaSelectSql(oClass.Name, aRef, "Color");
                        AlfaDataSet ds = ms.GetDataSet(sql);
                        // Only the first row's Color value is used. An empty string leaves the
                        // result as Color.Empty.
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            string scolor = ds.GetString(0, "Color");
                            if (scolor != "")
                            {
                                try
                                {
                                    // ColorTranslator.FromHtml accepts forms such as "#FF0000" or
                                    // a known color name. A parse error is logged and the key
                                    // stays cached as Empty.
                                    color = ColorTranslator.FromHtml(scolor);
                                    dbColorHash[aKeyString] = color;
                                }
                                catch (System.Exception ex)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                                }
                            }
                        }
                    }
                }
            }

            return color;
        }

 
        /// <summary>
        /// Заполнить массив цветов объектов
        /// </summary>
        /// <param name="refs">Ссылки на объекты</param>
        public void LoadColors(AlfaRefArray refs)
        {
            // Without a model nothing is loaded, and the caches are left as they are.
            if (this.ms == null) return;
            AlfaIntArray classIds = refs.GetClassIds();
            for (int i = 0; i < classIds.Count; i++)
            {
                int classId = classIds[i];

                // References are handled per class because each class has its own table and color
                // column.
                AlfaRefArray refsOfClass = refs.GetArrayIfClass(classId, true);

                for (int j = 0; j < refsOfClass.Count; j++)
                {
                    string keyS = refsOfClass[j].ToRefString();
                    // Every requested key not yet cached is pre-marked as Empty, so objects with
                    // no returned row or no color property count as looked up.
                    if (dbColorHash[keyS] == null)
                    {
                        this.dbColorHash[keyS] = Color.Empty;
                    }
                }

                AlfaClass oClass = this.ms.FindClassById(classId);
                if (oClass != null)
                {
                    AlfaProperty prop = oClass.GetProperty("Color");
                    if (prop != null && prop.Type == AlfaValueType.Color)
                    {
                        // Selects REFSTR alongside the class's color column, so each returned row
                        // can be matched back to its cache key.
                        string sql_text =
                                "SELECT REFSTR, " + prop.TechName + " AS Color" + System.Environment.NewLine +
                                "FROM " + oClass.DBTableName + " " + System.Environment.NewLine +
                                "WHERE REFSTR IN ("
                            ;

                        string sql_end = ")";

                        AlfaDataSet dsAll = null;

                        // The reference list is split into several IN lists by the database layer.
                        // Each part is queried separately and the results are merged into one data
                        // set.
                        foreach (string sqlIn in this.ms.DB.GetSizeAwareInExpressions(refsOfClass))
                        {
                            string sql = sql_text + sqlIn + sql_end;

                            AlfaDataSet ds = this.ms.GetDataSetSql(sql);
                            if (dsAll == null)
                            {
                                dsAll = ds;
                            }
                            else
                            {
                                dsAll.MergeDataSet(ds, false);
                            }
                        }

                        // Row references are rebuilt from the REFSTR column so that each row's
                        // Reference gives the key used below.
                        dsAll.SetRowReferenceFromColumn("REFSTR");

                        if (!AlfaDataSet.IsNullOrEmpty(dsAll))
                        {
                            for (int k = 0; k < dsAll.Count; k++)
                            {
                                AlfaReference oRef = dsAll[k].Reference;
                                string scolor = dsAll.GetString(k, "Color");
                                Color color = Color.Empty;
                                if (scolor != "")
                                {
                                    try
                                    {
                                        color = ColorTranslator.FromHtml(scolor);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
                                    }
                                }
                                // An empty or unparsable value stores Color.Empty, the same "no
                                // color" mark that GetDBColor uses.
                                dbColorHash[oRef.ToRefString()] = color;
                            }
                        }
                    }
                }
            }
        }
    }
}
