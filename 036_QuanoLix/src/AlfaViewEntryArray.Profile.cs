namespace QuanoLix
{
    public partial class AlfaViewEntryArray
    {
        /// <summary>The first object-profile entry (type Profile), or null when there is none.</summary>
        public AlfaViewEntry GetProfile()
        {
            for (int i = 0; i < Count; i++)
            {
                AlfaViewEntry entry = this[i];
                if (entry != null && entry.IsProfile)
                    return entry;
            }
            return null;
        }
    }
}
