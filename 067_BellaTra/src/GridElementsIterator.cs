namespace BellaTra
{
    /// <summary>
    /// Итератор по элементам столбцов или строк <see cref="GridDimention"/>
    /// </summary>
    public abstract class GridElementsIterator
    {
        /// <summary>
        /// Коллекция параметров измерения
        /// </summary>
        protected SimpleGridDimention dimention;
        /// <summary>
        /// Текущее положение итератора, от 0 до кол-ва строк или столбцов
        /// </summary>
        protected int pos;
        /// <summary>
        /// Сумма предыдущих элементов (без учета замороженных и заголовков)
        /// Для того, чтобы рассчитать полную позицию в координата модели данных  <see cref="GridSegment"/>
        /// </summary>
        protected int sum;

        /// <summary>
        /// Перепрыгивает на следующую позицию (строку или столбец)
        /// </summary>
        /// <param name="seg">Результирующий сегмент - указатель на координаты в модели данных и указатель на код элемента <see cref="GridSegment"/></param>
        /// <param name="offset">Смещение элемента от начала его секции</param>
        /// <returns>
        /// 0 - успешный переход, 
        /// -1 - Итератор в очень начале 
        /// 1 - Итератор в самом конце
        /// </returns>
        public abstract int GetNext(ref GridSegment seg, out int offset);

        public GridElementsIterator(SimpleGridDimention aDimention)
        {
            // The constructor calls Reset, which reads the dimension, so the dimension must be
            // stored before the first GetNext or GetOffset call.
            Reset(aDimention);
        }

        public void Reset()
        {
            this.pos = 0;
            // With no dimension, or when headers exist, iteration starts at zero. Without headers,
            // position zero would point at a non-scrollable element.
            if (dimention != null && dimention.HeadersElCount == 0)
            {
                // Frozen elements take precedence. When any are frozen, iteration starts at the
                // frozen section's first scrollable index, not the dimension's own.
                if (dimention.Frozen.Count > 0)
                {
                    this.pos = this.dimention.Frozen.FirstScroll;
                }
                else
                {
                    this.pos = this.dimention.FirstScroll;
                }
            }

            // The running sum is cleared on every reset because it counts sizes only from the
            // start position onward.
            this.sum = 0;
        }

        public void Reset(SimpleGridDimention aDimention)
        {
            // The dimension is replaced before Reset so the start position is computed for the new
            // dimension.
            this.dimention = aDimention;
            Reset();
        }

        /// <summary>
        /// Получить смещение итератора от начала без сохранения внутреннего состояния
        /// </summary>
        /// <param name="pos">Позиция</param>
        /// <returns>Смещение (см. <see cref="GetNext(ref GridSegment, out int)"/>) или -1 если в случае ошибки</returns>
        public abstract int GetOffset(int pos);
    }
}
