namespace PrideRen
{
    public partial class AlfaPresentationBusinessGraphics
    {
        /// <summary>
        /// The zoom behind ResetZoom/ZoomIn/ZoomOut, exposed as AlfaMatrix and the Gantt diagram expose
        /// theirs; inferred from TechnologyAdoptionPhaseDiagramGraphicsConverter, which reads its Factor.
        /// </summary>
        public Zoom Zoom
        {
            get { return zoom; }
        }
    }
}
