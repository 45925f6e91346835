using QuanoLix;
using AlfaCore;
using System;
using System.Windows.Forms;

namespace BellaTra
{
    // Класс-помощник, представляющий геометрию браузерной части из одного или двух браузеров (фиксированная часть + прокручиваемая часть).
    internal class BrowserGeometry
    {
        private bool bShowRowNumbers;
        private bool bIsTree;
        private int colCount;
        private int frozenCount;
        private AlfaIntArray colWidths = new AlfaIntArray();

        // конструктор для инициализации
        internal BrowserGeometry()
        { }

        // показывать номера записей
        internal bool HasRowNumbers
        {
            get
            {
                return bShowRowNumbers;
            }
            set
            {
                bShowRowNumbers = value;
            }
        }

        // дерево
        internal bool IsTree
        {
            get
            {
                return bIsTree;
            }
            set
            {
                bIsTree = value;
            }
        }

        // количество видимых колонок
        internal int ColCount
        {
            get
            {
                return colCount;
            }
            set
            {
                colCount = value;
            }
        }

        // количество фиксированных колонок
        internal int FrozenCount
        {
            get
            {
                return frozenCount;
            }
            set
            {
                frozenCount = value;
            }
        }

        // ширины колонок
        internal AlfaIntArray ColWidths
        {
            get
            {
                return colWidths;
            }
        }

        // сравнение геометрий
        public override bool Equals(object obj)
        {
            // Equals throws instead of returning false when the argument is null or not a
            // BrowserGeometry, so these objects cannot be compared against arbitrary values.
            if (!(obj is BrowserGeometry))
            {
                throw new Exception(Tr.Translate("Invalid cast to Browser Geometry"));
            }

            BrowserGeometry cast = (BrowserGeometry)obj;

            // Column widths are not compared, so two geometries with the same counts and flags are
            // equal even when their widths differ.
            return this.colCount == cast.colCount &&
                this.frozenCount == cast.frozenCount &&
                this.bShowRowNumbers == cast.bShowRowNumbers &&
                this.bIsTree == cast.IsTree;
        }

        // для безопасности
        public override int GetHashCode()
        {
            // The hash comes from object identity while Equals compares fields, so equal
            // geometries can hash differently; do not use them as dictionary keys.
            return base.GetHashCode();
        }

        // сброшена в начальный вид, или нет?
        public bool Initialized
        {
            get
            {
                // Set always clears the widths, so a geometry counts as initialized only after
                // widths are filled in later.
                return this.colWidths.Count > 0; // если ширины колонок рассчитаны, то геометрия считается установленной
            }
        }
        /// <summary>
        /// Returns true when the data set would need a different layout from the current one,
        /// judged by column counts, row numbering and tree mode only.
        /// </summary>
        public bool Changed(AlfaDataSet dataSet)
        {
            BrowserGeometry geom2 = new();
            geom2.Set(dataSet);
            return !Equals(geom2);
        }

        // установка геометрии браузера по обзорной части датасета
        public void Set(AlfaDataSet dataSet)
        {
            // With a null data set the fields keep their previous values, but the widths are still
            // cleared below.
            if (dataSet != null)
            {
                this.bShowRowNumbers = false;
                this.colCount = 0;
                this.frozenCount = 0;
                this.IsTree = dataSet.IsTree;

                AlfaDataSetInfo info = dataSet.Info;
                if (info != null)
                {
                    this.bShowRowNumbers = info.ShowRowNumbers;
                    // Only the end columns are counted as visible, so ColCount can be smaller than
                    // the data set's full column list.
                    AlfaDataSetColInfoArray endCols = info.GetEndColumns(); // в браузер всегда выводим лишь хвостовые колонки
                    this.colCount = endCols.Count;

                    this.frozenCount = info.FixedColCount; // фиксированные хвостовые колонки теперь не во всех датасетах дерева, а стабильно лишь в специализированном датасете дерева
                }
                else
                {
                    // до заведения аналитики
                    this.colCount = dataSet.Columns.Count;
                }
            }

            this.colWidths.Clear();
        }
    }
}
