namespace AlfaCore
{
    public partial class AlfaEnvOptions
    {
        /// <summary>
        /// Moves the product to its next build (revision and customer revision start again at 0)
        /// and saves the options into the database of ms.
        /// </summary>
        public void UpgradeProductBuild(AlfaModelSource ms)
        {
            productInfo.UpgradeProductBuild();
            SaveIntoDatabase(ms);
        }
    }
}
