using QuanoLix;

namespace PrideRen
{
    public partial class DiagramBaseEngine
    {
        /// <summary>
        /// Checks every user item of a loaded diagram against its node definition: an item whose
        /// user picture is missing gets the definition's source (see UpdateShapeAttributes; done
        /// while the diagram checks user item images, or for items of a standard group).
        /// </summary>
        public override void CheckDiagramUserItems()
        {
            for (int i = 0; i < diagram.Objects.Count; i++)
            {
                AlfaDiagramUserItem item = diagram.Objects[i] as AlfaDiagramUserItem;
                if (item != null)
                    UpdateShapeAttributes(item);
            }
        }
    }
}
