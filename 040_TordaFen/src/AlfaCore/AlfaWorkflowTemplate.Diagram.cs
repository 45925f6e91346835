namespace AlfaCore
{
    public partial class AlfaWorkflowTemplate
    {
        private string diagramXml = "";

        /// <summary>
        /// The template's workflow diagram as XML (AlfaDiagram.ToXmlString), as the workflow designer
        /// writes it and the workflow views read it back; "" while the template has no diagram.
        /// </summary>
        public string DiagramXml
        {
            get { return diagramXml; }
            set { diagramXml = value ?? ""; }
        }
    }
}
