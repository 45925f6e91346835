using System.Collections.Generic;
using System.Drawing;
using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Especificación de estilo para un DataSet a exportar a WordXML
    /// </summary>
    public class AlfaWordXmlStyle
    {
        /// <summary>
        /// Constructor por defecto.
        /// </summary>
        public AlfaWordXmlStyle()
        { 
        }

        /// <summary>
        /// Constructor que parte de unos valores de color de la aplicación.
        /// </summary>
        /// <param name="aScheme">Esquema a considerar</param>
        public AlfaWordXmlStyle(AlfaGuiScheme aScheme)
        {
            // Field initialisers run before this body, so every value the scheme does not supply
            // keeps its default below.
            this.Set(aScheme);
        }

        /// <summary>
        /// Asigna unos valores de estilo que parten de un esquema de diseño 
        /// gráfico de la presentación
        /// </summary>
        /// <param name="aScheme">Esquema a considerar</param>
        public void Set(AlfaGuiScheme aScheme)
        {
            // Only the font and the six colours are copied from the scheme, and the background and
            // header values come from its "1" variants. The name, alignments, header height, cell
            // margin and border settings keep whatever they held before the call. A null scheme
            // throws on this first access, before any field has changed.
            dsFont = aScheme.DSFont;
            dsGridColor = aScheme.DSGridColor;
            dsBackColor = aScheme.DSBackColor1;
            dsBackAlterColor = aScheme.DSBackAlterColor1;
            dsForeColor = aScheme.DSForeColor;
            dsHeaderBackColor = aScheme.DSHeaderBackColor1;
            dsHeaderForeColor = aScheme.DSHeaderForeColor1;
        }

        /// <summary>
        /// Retorna un color en formato hexadecimal
        /// </summary>
        /// <param name="color">Color a considerar</param>
        /// <returns>Cadena con el código hexadecimal del color</returns>
        public string ColorToHexString(Color color)
        {
            // ToArgb packs alpha, red, green and blue into one 32-bit value, and "X8" writes it as
            // eight upper-case hex digits, padded with zeros. Removing the first two drops the
            // alpha byte and leaves RRGGBB. For example, Color.White gives "FFFFFFFF" and then
            // "FFFFFF", and #D0D0D2 gives "FFD0D0D2" and then "D0D0D2". Any transparency is lost,
            // so two colours that differ only in alpha give the same string.
            return color.ToArgb().ToString("X8").Remove(0, 2);
        }

        /// <summary>
        /// These defaults apply to the parameterless constructor, and to every value Set does not
        /// overwrite.
        /// </summary>
        string dsName = "AlfaTable";
        TextAttributes dsFont = new TextAttributes("Arial", 8, FontStyle.Regular);
        Color dsGridColor = ColorTranslator.FromHtml("#D0D0D2");
        Color dsBackColor = Color.White;
        Color dsBackAlterColor = ColorTranslator.FromHtml("#E7ECEE");
        Color dsForeColor = ColorTranslator.FromHtml("#333333");
        Color dsHeaderBackColor = ColorTranslator.FromHtml("#D4DCDD");
        Color dsHeaderForeColor = ColorTranslator.FromHtml("#333333");
        HorizontalAlignment dsHeaderAlignment = HorizontalAlignment.Center;
        int dsHeaderRowHeight = 20;
        int dsCellMargin = 2;
        /// <summary>
        /// A double is used so that fractional widths such as 0.5 can be kept.
        /// </summary>
        double dsBorderWidth = 0.5;
        bool dsHasBorder = true;
        /// <summary>
        /// This field has no initialiser, so it holds the enum's zero value until it is assigned,
        /// unlike the header alignment.
        /// </summary>
        HorizontalAlignment dsDataCellAlignment;

        /// <summary>
        /// Nombre del dataset en la exportación 
        /// </summary>
        public string DsName 
        { 
            get { return dsName; }
            set { dsName = value; }
        }

        /// <summary>
        /// Fuente de la tabla a exportar
        /// </summary>
        public TextAttributes DSFont 
        { 
            get { return dsFont; }
            set { dsFont = value; }
        }

        /// <summary>
        /// Color de las líneas del grid. 
        /// </summary>
        public Color DSGridColor 
        { 
            get { return dsGridColor; }
            set { dsGridColor = value; }
        }

        /// <summary>
        /// Color de fondo de la tabla. 
        /// </summary>
        public Color DSBackColor
        {
            get { return dsBackColor; }
            set { dsBackColor = value; }
        }

        /// <summary>
        /// Color de fondo de línea alterna. 
        /// </summary>
        public Color DSBackAlterColor
        {
            get { return dsBackAlterColor; }
            set { dsBackAlterColor = value; }
        }

        /// <summary>
        /// Color de frente. 
        /// </summary>
        public Color DSForeColor
        {
            get { return dsForeColor; }
            set { dsForeColor = value; }
        }

        /// <summary>
        /// Color de fondo de las cabeceras 
        /// </summary>
        public Color DSHeaderBackColor
        {
            get { return dsHeaderBackColor; }
            set { dsHeaderBackColor = value; }
        }

        /// <summary>
        /// Color de frente de las cabeceras 
        /// </summary>
        public Color DSHeaderForeColor
        {
            get { return dsHeaderForeColor; }
            set { dsHeaderForeColor = value; }
        }

        /// <summary>
        /// Altura de la fila de cabecera 
        /// </summary>
        public int DSHeaderRowHeight
        {
            get { return dsHeaderRowHeight; }
            set { dsHeaderRowHeight = value; }
        }

        /// <summary>
        /// Margen de las celdas 
        /// </summary>
        public int DSCellMargin
        {
            get { return dsCellMargin; }
            set { dsCellMargin = value; }
        }

        /// <summary>
        /// Ancho de bordes 
        /// </summary>
        public double DSBorderWidth
        {
            get { return dsBorderWidth; }
            set { dsBorderWidth = value; }
        }

        /// <summary>
        /// ¿Mostrar bordes?
        /// </summary>
        public bool DSHasBorder
        {
            get { return dsHasBorder; }
            set { dsHasBorder = value; }
        }

        /// <summary>
        /// Alineación de la cabecera 
        /// </summary>
        public HorizontalAlignment DSHeaderAlignment
        {
            get { return dsHeaderAlignment; }
            set { dsHeaderAlignment = value; }
        }

        /// <summary>
        /// Alineación de las celdas de datos 
        /// </summary>
        public HorizontalAlignment DSDataCellAlignment
        {
            get { return dsDataCellAlignment; }
            set { dsDataCellAlignment = value; }
        }
    }
}
