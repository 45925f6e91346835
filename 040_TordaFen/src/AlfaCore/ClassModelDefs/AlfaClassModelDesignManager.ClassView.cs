namespace AlfaCore.ClassModelDefs
{
    public partial class AlfaClassModelDesignManager
    {
        /// <summary>
        /// Whether the class model that the class tree shows (classes, enums, property groups) has
        /// changes not yet saved; the design trees ask it before they save or reload.
        /// </summary>
        public bool IsClassViewChanged()
        {
            return ClassChanged || EnumChanged || PropertyGroupChanged;
        }
    }
}
