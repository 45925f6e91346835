namespace QuanoLix
{
    /// <summary>
    /// The backup configuration of a configuration set: the one stored under ID_BACKUP ("Custom"),
    /// which keeps the definition's own settings while another configuration is active.
    /// </summary>
    public partial class DefConfigSet
    {
        /// <summary>
        /// The configuration stored under ID_BACKUP; null when there is none. Setting null removes
        /// it; setting a configuration stores it under ID_BACKUP whatever its own ID.
        /// </summary>
        public DefConfig Backup
        {
            get
            {
                return FindById(ID_BACKUP);
            }
            set
            {
                if (value == null)
                {
                    _cnfgs.Remove(ID_BACKUP);
                    return;
                }
                _cnfgs[ID_BACKUP] = value;
            }
        }
    }
}
