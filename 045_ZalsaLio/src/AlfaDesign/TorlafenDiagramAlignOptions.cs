/*
 * Holds the settings for an alignment: a vertical and a horizontal position alignment, a width and
 * a height size alignment, and integer Width and Height values. Each property is a plain get and
 * set over its field with no checks, so any int, zero or negative included, is stored as given.
 */
namespace AlfaDesign
{
    public class AlfaDiagramAlignOptions
    {

        private AlfaPositionAlignment verAlign;
        private AlfaPositionAlignment horAlign;
        private AlfaSizeAlignment widthAlign;
        private AlfaSizeAlignment heightAlign;
        /// <summary>
        /// Width and Height both start at 5 until a caller sets them.
        /// </summary>
        private int width = 5;
        private int height = 5;

        /// <summary>
        /// Does nothing itself, so every initial value comes from the field declarations.
        /// </summary>
        public AlfaDiagramAlignOptions()
        {

        }

        public AlfaPositionAlignment VerAlign
        {
            get
            {
                return this.verAlign;             
            }

            set
            {
                this.verAlign = value;
            }
        }

        public AlfaPositionAlignment HorAlign
        {
            get
            {
                return this.horAlign;
            }

            set
            {
                this.horAlign = value;
            }
        }

        public AlfaSizeAlignment WidthAlign
        {
            get
            {
                return this.widthAlign;
            }

            set
            {
                this.widthAlign = value;
            }
        }

        public AlfaSizeAlignment HeightAlign
        {
            get
            {
                return this.heightAlign;
            }

            set
            {
                this.heightAlign = value;
            }
        }

        public int Width
        {
            get
            {
                return this.width;
            }

            set
            {
                this.width = value;
            }
        }

        public int Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
            }
        }
    }
}
