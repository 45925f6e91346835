namespace TelbeVo
{
    public partial class GenericControl
    {
        /// <summary>
        /// Adds an "svg" element with the SVG and XLink namespace declarations as the last child and
        /// returns it, as a control of this kind (like CreateControl).
        /// </summary>
        public new GenericControl CreateAttributedSVGControl()
        {
            GenericControl svg = CreateControl("svg");
            svg.SetSVGNameSpaceAttributes();
            return svg;
        }
    }
}
