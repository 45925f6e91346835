using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaDiagramManager
    {
        /// <summary>
        /// The stored diagrams (the DIAGRAM_CLASS rows of TYPE_DIAGRAM), each as its reference with
        /// its name; empty when the model has no diagram class.
        /// </summary>
        public AlfaRefImageArray GetDiagramNodes()
        {
            AlfaRefImageArray result = new AlfaRefImageArray();
            if (ms.FindClassByName(DIAGRAM_CLASS) == null)
                return result;
            AlfaDataSet ds = ms.GetDataSet(new AlfaSql(DIAGRAM_CLASS, PROP_NAME + "," + PROP_TYPE, PROP_NAME));
            for (int i = 0; i < ds.Count; i++)
            {
                if (ds.GetString(i, PROP_TYPE) == TYPE_DIAGRAM)
                    result.Add(new AlfaRefImage(ds[i].Reference, ds.GetString(i, PROP_NAME)));
            }
            return result;
        }

        /// <summary>
        /// Deletes the stored diagrams of aRefs in one transaction and reads the diagram model
        /// again, so that the deleted diagrams leave their groups.
        /// </summary>
        public void DeleteDiagramNodes(AlfaRefArray aRefs)
        {
            ms.DeleteInstances(aRefs);
            ReadFromDatabase();
        }
    }
}
