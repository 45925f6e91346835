namespace AlfaCore
{
    public partial class ADIF_StandardImportServer
    {
        /// <summary>
        /// The import servers are not recorded per alias, so their number is unknown: -1, as the
        /// event and e-mail servers answer.
        /// </summary>
        protected override int GetActiveServerCount(string sAliasName)
        {
            return -1;
        }
    }
}
