namespace ZalsaLio
{
    public class TorlafenDiagramAlignOptions
    {

        /// <summary>
        /// The four alignment fields start at their enum's zero value until a setter changes them.
        /// </summary>
        private TorlafenPositionAlignment verAlign;
        private TorlafenPositionAlignment horAlign;
        private TorlafenSizeAlignment widthAlign;
        private TorlafenSizeAlignment heightAlign;
        /// <summary>
        /// Width and height both start at 5. The setters do no range check, so zero or negative
        /// values are kept as given.
        /// </summary>
        private int width = 5;
        private int height = 5;

        /// <summary>
        /// Has an empty body, so a new instance holds only the field defaults above.
        /// </summary>
        public TorlafenDiagramAlignOptions()
        {

        }

        public TorlafenPositionAlignment VerAlign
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

        public TorlafenPositionAlignment HorAlign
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

        public TorlafenSizeAlignment WidthAlign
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

        public TorlafenSizeAlignment HeightAlign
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
