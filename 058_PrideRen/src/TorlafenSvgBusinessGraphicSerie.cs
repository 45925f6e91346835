using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// Represents a serie inside a business graphic.
    /// </summary>
    public class AlfaSvgBusinessGraphicSerie
    {
        /// <summary>
        /// Serie name.
        /// </summary>
        protected string name = "";

        /// <summary>
        /// Serie color.
        /// </summary>
        protected Color color = Color.Empty;

        /// <summary>
        /// TorlafenDocs reference.
        /// </summary>
        protected QuanoLix.AlfaReference reference = QuanoLix.AlfaReference.Empty;

        /// <summary>
        /// For logic TorlafenDocs programming
        /// </summary>
        protected string view = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public AlfaSvgBusinessGraphicSerie()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aName">Name of the serie.</param>
        public AlfaSvgBusinessGraphicSerie(string aName)
        {
            // The name is stored as given. No check is made for null or empty.
            this.name = aName;
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the color to use for the serie.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Gets or sets the TorlafenDocs reference.
        /// </summary>
        public QuanoLix.AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// Gets or sets the TorlafenDocs view for the reference.
        /// </summary>
        public string View
        {
            get { return view; }
            set { view = value; }
        }
    }
}
