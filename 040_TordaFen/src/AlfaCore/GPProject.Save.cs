namespace AlfaCore
{
    public partial class GPProject
    {
        /// <summary>
        /// Keeps the project's changes for saving: the project holds no model source of its own, so
        /// the guide-pages manager that holds it writes it on its next SaveIntoDatabase (every
        /// changed design project).
        /// </summary>
        public void Save()
        {
            bChanged = true;
        }
    }
}
