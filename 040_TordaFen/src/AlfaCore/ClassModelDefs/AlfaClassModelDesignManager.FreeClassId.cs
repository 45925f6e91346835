namespace AlfaCore.ClassModelDefs
{
    public partial class AlfaClassModelDesignManager
    {
        /// <summary>The first class id not used yet in the model source (it counts as used from now on).</summary>
        public int GetFreeClassId()
        {
            return modelSource.GetFreeClassId();
        }
    }
}
