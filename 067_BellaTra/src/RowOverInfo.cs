/*
 * Holds a row with start and end values. IsEmpty is true whenever start equals end, which is the
 * case both for a new instance (-1, -1) and after Clear (0, 0).
 */
namespace BellaTra
{
    public class RowOverInfo
    {
        private int start = -1;
        private int end = -1;
        private int row = -1;

        public RowOverInfo() { }

        public int Start { get { return start; } set { start = value; } }
        public int End { get { return end; } set { end = value; } }
        public int Row { get { return row; } set { row = value; } }

        public void Clear()
        {
            row = -1;
            start = 0;
            end = 0;
        }

        public bool IsEmpty { get { return start == end; } }

    }
}
