namespace PrideRen
{
    public partial class AlfaPresentationDiagram
    {
        /// <summary>
        /// The zoom of the diagram (factor, step and limits), as AlfaMatrix and the Gantt diagram expose
        /// theirs; inferred from the converter and the PowerPoint export, which read and set its Factor.
        /// </summary>
        public Zoom Zoom
        {
            get { return zoom; }
        }
    }
}
